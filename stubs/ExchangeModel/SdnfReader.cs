// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): the reader of SDNF
// files (Steel Detailing Neutral Format 2.0 and 3.x), a text format made of packets:
//   Packet 00  title: quoted names, the SDNF version ("3.0"; a file without one is 2.0) and the units
//              (length unit first: millimeters, centimeters, meters, inches or feet; the force unit is not used)
//   Packet 10  linear members    Packet 20  plates    Packet 22  holes in plates    (other packets are skipped)
// Each packet may start with the number of its records. A record starts with a line whose first token is a bare
// integer (the id) and which holds quoted strings; the lines up to the next such line belong to it.
//   Member:  id [cardinal point] [status] "class" ["type"] ["piece mark"] "grade"
//            "section size" ["specification"] [mirror-x mirror-y] [rotation in degrees]
//            [mirror-x mirror-y rotation]             (when not given on the size line)
//            x1 y1 z1 x2 y2 z2                        (end points)
//            [vx vy vz]                               (orientation: the direction of the section's height)
//            [dx1 dy1 dz1 dx2 dy2 dz2]                (offsets of the ends)
//            ["start releases" "end releases"]        (6 flags each, for Fx Fy Fz Mx My Mz: 1 or R = released;
//                                                      or 12 numbers)
//            [cut-back-start cut-back-end]
//   Plate:   id [cardinal point] [status] ["class"] ["type"] ["piece mark"] "grade" thickness [number of vertices]
//            x y z ... (the vertices, any number per line)
//   Hole:    plate-id [hole-id] ["Round"|"Slot"|"Polygon"] then: Round: diameter, centre x y z;
//            Slot: width length, centre x y z, direction x y z; Polygon: [number of vertices], the vertices.
// A member of class Column is a column, of class Beam a beam; any other is a column when it stands vertical.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ADVANCEEXCHANGEMODELLib16
{
    internal class SdnfReader
    {
        private class Token
        {
            public string Text;
            public bool Quoted;
        }

        private class Line
        {
            public int Number;
            public List<Token> Tokens = new List<Token>();

            public bool IsRecordStart => Tokens.Count > 1 && !Tokens[0].Quoted && int.TryParse(Tokens[0].Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)
                                         && Tokens.Any(t => t.Quoted);
        }

        private class Packet
        {
            public int Number;
            public int LineNumber;
            public List<Line> Lines = new List<Line>();
        }

        /// <summary>A plate read from packet 20 and the coordinate system its features are given in.</summary>
        private class PlateFrame
        {
            public GREXPlateClass Plate;
            public double[] Origin, X, Y, Z;
        }

        private static readonly Dictionary<string, double> LengthUnits = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "millimeters", 0.001 }, { "millimetres", 0.001 }, { "millimeter", 0.001 }, { "millimetre", 0.001 }, { "mm", 0.001 },
            { "centimeters", 0.01 }, { "centimetres", 0.01 }, { "centimeter", 0.01 }, { "centimetre", 0.01 }, { "cm", 0.01 },
            { "meters", 1.0 }, { "metres", 1.0 }, { "meter", 1.0 }, { "metre", 1.0 }, { "m", 1.0 },
            { "inches", 0.0254 }, { "inch", 0.0254 }, { "in", 0.0254 },
            { "feet", 0.3048 }, { "foot", 0.3048 }, { "ft", 0.3048 }
        };

        private static readonly HashSet<string> ForceUnits = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "newtons", "newton", "n", "kilonewtons", "kilonewton", "kn", "kips", "kip", "pounds", "pound", "lbf", "lb",
            "kilograms", "kgf", "kg", "tonnes", "tons"
        };

        private static readonly Regex VersionPattern = new Regex(@"^[23]\.\d+$");

        /// <summary>Dates and times in the title ("Tue Jun 10 10:14:51 1997", "1997-06-10").</summary>
        private static readonly Regex DatePattern = new Regex(@":|^[\d/.\- ]+$");

        private readonly GREXModel _model;
        private readonly string _fileName;
        private readonly Dictionary<string, GREXMaterialClass> _materials = new Dictionary<string, GREXMaterialClass>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, GREXSectionClass> _sections = new Dictionary<string, GREXSectionClass>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, PlateFrame> _plates = new Dictionary<int, PlateFrame>();
        private readonly List<IGREXObject> _features = new List<IGREXObject>();
        private string _projectName;
        private double _unit;

        public SdnfReader(GREXModel model, string fileName)
        {
            _model = model;
            _fileName = fileName;
        }

        /// <summary>Reads the file into the model and returns the SDNF version it gives.</summary>
        public string Read()
        {
            if (_model == null)
                throw new GREXReadException("No exchange model to read into.");
            if (string.IsNullOrEmpty(_fileName) || !File.Exists(_fileName))
                throw new GREXReadException("The SDNF file does not exist: " + _fileName);

            string headerVersion;
            List<Packet> packets = Split(ReadLines(out headerVersion));
            Packet title = packets.FirstOrDefault(p => p.Number == 0);
            if (title == null)
                throw new GREXReadException("This is not an SDNF file: it has no title packet (Packet 00).");
            string version = ReadTitle(title) ?? headerVersion ?? "2.0";

            // The model is changed only once the whole file has been read.
            var objects = new List<IGREXObject>();
            foreach (Packet packet in packets.Where(p => p.Number == 10))
                objects.AddRange(ReadMembers(packet));
            foreach (Packet packet in packets.Where(p => p.Number == 20))
                objects.AddRange(ReadPlates(packet));
            foreach (Packet packet in packets.Where(p => p.Number == 22))
                ReadHoles(packet);

            if (_projectName != null)
                _model.ProjectName = _projectName;
            foreach (GREXMaterialClass material in _materials.Values)
                _model.AddObject(material);
            foreach (GREXSectionClass section in _sections.Values)
                _model.AddObject(section);
            foreach (IGREXObject obj in objects)
                _model.AddObject(obj);
            // Holes and cut-outs have ids but are not objects of the model list: their plate holds them.
            foreach (IGREXObject feature in _features)
                feature.ID = _model.GenerateNextID();
            return version;
        }

        #region Lines and packets

        private List<Line> ReadLines(out string headerVersion)
        {
            headerVersion = null;
            var lines = new List<Line>();
            string[] text;
            try
            {
                text = File.ReadAllLines(_fileName);
            }
            catch (Exception ex)
            {
                throw new GREXReadException("The SDNF file cannot be read: " + ex.Message, ex);
            }
            for (int i = 0; i < text.Length; i++)
            {
                string raw = text[i].Trim();
                if (raw.Length == 0)
                    continue;
                if (raw.StartsWith("#", StringComparison.Ordinal) || raw.StartsWith("//", StringComparison.Ordinal))
                {
                    // A comment such as "# SDNF 3.0" may name the version.
                    Match m = Regex.Match(raw, @"SDNF\D*([23]\.\d+)", RegexOptions.IgnoreCase);
                    if (m.Success && headerVersion == null)
                        headerVersion = m.Groups[1].Value;
                    continue;
                }
                var line = new Line { Number = i + 1 };
                Tokenize(raw, line);
                if (line.Tokens.Count > 0)
                    lines.Add(line);
            }
            return lines;
        }

        private void Tokenize(string raw, Line line)
        {
            int pos = 0;
            while (pos < raw.Length)
            {
                char c = raw[pos];
                if (char.IsWhiteSpace(c) || c == ',')
                {
                    pos++;
                    continue;
                }
                if (c == '"')
                {
                    int end = raw.IndexOf('"', pos + 1);
                    if (end < 0)
                        throw Error(line.Number, "a quoted string is not closed");
                    line.Tokens.Add(new Token { Text = raw.Substring(pos + 1, end - pos - 1).Trim(), Quoted = true });
                    pos = end + 1;
                    continue;
                }
                var sb = new StringBuilder();
                while (pos < raw.Length && !char.IsWhiteSpace(raw[pos]) && raw[pos] != ',' && raw[pos] != '"')
                    sb.Append(raw[pos++]);
                line.Tokens.Add(new Token { Text = sb.ToString(), Quoted = false });
            }
        }

        private List<Packet> Split(List<Line> lines)
        {
            var packets = new List<Packet>();
            Packet current = null;
            foreach (Line line in lines)
            {
                if (!line.Tokens[0].Quoted && line.Tokens[0].Text.Equals("Packet", StringComparison.OrdinalIgnoreCase))
                {
                    if (line.Tokens.Count < 2 || !int.TryParse(line.Tokens[1].Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                        throw Error(line.Number, "a packet has no number");
                    current = new Packet { Number = number, LineNumber = line.Number };
                    packets.Add(current);
                    continue;
                }
                if (current == null)
                    throw Error(line.Number, "text before the first packet");
                current.Lines.Add(line);
            }
            return packets;
        }

        /// <summary>The records of a packet: each record's first line and the lines that follow it.</summary>
        private List<KeyValuePair<Line, List<Line>>> Records(Packet packet, string what)
        {
            var records = new List<KeyValuePair<Line, List<Line>>>();
            int index = 0;
            int expected = -1;
            // The packet may begin with the number of its records.
            if (packet.Lines.Count > 0 && packet.Lines[0].Tokens.Count == 1 && !packet.Lines[0].Tokens[0].Quoted
                && int.TryParse(packet.Lines[0].Tokens[0].Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out expected))
                index = 1;
            else
                expected = -1;
            for (; index < packet.Lines.Count; index++)
            {
                Line line = packet.Lines[index];
                if (line.IsRecordStart)
                    records.Add(new KeyValuePair<Line, List<Line>>(line, new List<Line>()));
                else if (records.Count == 0)
                    throw Error(line.Number, "a " + what + " record was expected (an id followed by quoted values)");
                else
                    records[records.Count - 1].Value.Add(line);
            }
            if (expected >= 0 && expected != records.Count)
                throw Error(packet.LineNumber, "packet " + packet.Number.ToString("00") + " announces " + expected + " records but holds " + records.Count);
            return records;
        }

        #endregion

        #region Packet 00: title

        /// <summary>Reads the names, the version and the length unit; returns the version, or null when not given.</summary>
        private string ReadTitle(Packet title)
        {
            string version = null;
            var names = new List<string>();
            foreach (Token token in title.Lines.SelectMany(l => l.Tokens))
            {
                if (VersionPattern.IsMatch(token.Text))
                {
                    if (version == null)
                        version = token.Text;
                }
                else if (LengthUnits.TryGetValue(token.Text, out double factor))
                {
                    if (_unit == 0.0)
                        _unit = factor;
                }
                else if (token.Quoted && token.Text.Length > 0 && !ForceUnits.Contains(token.Text) && !DatePattern.IsMatch(token.Text))
                {
                    names.Add(token.Text);
                }
            }
            if (_unit == 0.0)
                throw Error(title.LineNumber, "the title packet gives no length unit (millimeters, meters, inches, feet ...)");
            // Company name first, then the structure (project) name.
            if (names.Count > 1)
                _projectName = names[1];
            else if (names.Count == 1)
                _projectName = names[0];
            return version;
        }

        #endregion

        #region Packet 10: linear members

        private IEnumerable<IGREXObject> ReadMembers(Packet packet)
        {
            var members = new List<IGREXObject>();
            foreach (var record in Records(packet, "member"))
                members.Add(ReadMember(record.Key, record.Value));
            return members;
        }

        private IGREXObject ReadMember(Line head, List<Line> body)
        {
            // id [cardinal] [status] "class" ["type"] ["piece mark"] "grade"
            int id = ParseInt(head, head.Tokens[0]);
            List<string> ints = head.Tokens.Skip(1).TakeWhile(t => !t.Quoted).Select(t => t.Text).ToList();
            int cardinal = ints.Count > 0 ? ParseInt(head, ints[0]) : 5;
            List<string> strings = head.Tokens.Where(t => t.Quoted).Select(t => t.Text).ToList();
            string memberClass = strings[0];
            string type = strings.Count >= 4 ? strings[1] : string.Empty;
            string pieceMark = strings.Count >= 3 ? strings[strings.Count - 2] : string.Empty;
            string grade = strings.Count >= 2 ? strings[strings.Count - 1] : string.Empty;

            if (body.Count == 0 || !body[0].Tokens[0].Quoted)
                throw Error(head.Number, "member " + id + " has no section size");
            Line sizeLine = body[0];
            string size = sizeLine.Tokens[0].Text;
            string specification = sizeLine.Tokens.Skip(1).FirstOrDefault(t => t.Quoted)?.Text ?? string.Empty;
            double mirrorX = 0, mirrorY = 0, rotation = 0;
            ReadPlacement(sizeLine, Numbers(sizeLine, sizeLine.Tokens.Where(t => !t.Quoted)), ref mirrorX, ref mirrorY, ref rotation);

            double[] ends = null, orientation = null, offsets = null, cutBacks = null;
            bool[] releases = null;
            foreach (Line line in body.Skip(1))
            {
                if (line.Tokens.All(t => t.Quoted))
                {
                    releases = ReadReleases(line, line.Tokens.Select(t => t.Text).ToList());
                    continue;
                }
                double[] values = Numbers(line, line.Tokens);
                if (ends == null)
                {
                    if (values.Length == 6)
                        ends = values;
                    else
                        ReadPlacement(line, values, ref mirrorX, ref mirrorY, ref rotation);
                }
                else if (values.Length == 3 && orientation == null && offsets == null)
                    orientation = values;
                else if (values.Length == 6 && offsets == null)
                    offsets = values;
                else if (values.Length == 12 && releases == null)
                    releases = ReadReleases(line, values.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToList());
                else if (values.Length == 2 && cutBacks == null)
                    cutBacks = values;
                else
                    throw Error(line.Number, "member " + id + ": a line of " + values.Length + " numbers is not understood");
            }
            if (ends == null)
                throw Error(head.Number, "member " + id + " has no end points");

            double[] start = Scale(new[] { ends[0], ends[1], ends[2] });
            double[] end = Scale(new[] { ends[3], ends[4], ends[5] });
            if (offsets != null)
            {
                start = Add(start, Scale(new[] { offsets[0], offsets[1], offsets[2] }));
                end = Add(end, Scale(new[] { offsets[3], offsets[4], offsets[5] }));
            }
            double[] axis = Sub(end, start);
            double length = Norm(axis);
            if (length < 1e-9)
                throw Error(head.Number, "member " + id + " has no length");
            axis = Mul(axis, 1.0 / length);
            bool vertical = Math.Sqrt(axis[0] * axis[0] + axis[1] * axis[1]) < Math.Sin(Math.PI / 180.0);

            bool isColumn;
            if (memberClass.IndexOf("column", StringComparison.OrdinalIgnoreCase) >= 0)
                isColumn = true;
            else if (memberClass.IndexOf("beam", StringComparison.OrdinalIgnoreCase) >= 0)
                isColumn = false;
            else
                isColumn = vertical;

            // A mirror about the section's X axis is a mirror about its Y axis turned half a turn.
            double angle = rotation * Math.PI / 180.0 + (mirrorX != 0 ? Math.PI : 0.0);
            bool mirrored = (mirrorX != 0) != (mirrorY != 0);
            double[] normal = MemberNormal(axis, orientation, vertical, angle);

            IGREXLine member = isColumn ? (IGREXLine)new GREXColumnClass() : new GREXBeamClass();
            member.Name = string.IsNullOrEmpty(pieceMark) ? id.ToString(CultureInfo.InvariantCulture) : pieceMark;
            member.Number = id;
            member.Material = Material(grade);
            IGREXSection section = Section(size, specification, type);
            member.SectionStart = section;
            member.SectionEnd = section;
            member.CADStart = Point(start);
            member.CADEnd = Point(end);
            member.Normal = Vector(normal);
            member.IsMirrored = mirrored ? 1 : 0;
            member.ReferenceAxis = ReferenceAxis(cardinal);
            member.ReleaseStart = Torsor(releases, 0);
            member.ReleaseEnd = Torsor(releases, 6);
            if (cutBacks != null)
            {
                member.CutBackStart = cutBacks[0] * _unit;
                member.CutBackEnd = cutBacks[1] * _unit;
            }
            return member;
        }

        /// <summary>One number: the rotation; two: the mirrors; three: the mirrors and the rotation.</summary>
        private static void ReadPlacement(Line line, double[] values, ref double mirrorX, ref double mirrorY, ref double rotation)
        {
            switch (values.Length)
            {
                case 0:
                    break;
                case 1:
                    rotation = values[0];
                    break;
                case 2:
                    mirrorX = values[0];
                    mirrorY = values[1];
                    break;
                case 3:
                    mirrorX = values[0];
                    mirrorY = values[1];
                    rotation = values[2];
                    break;
                default:
                    throw Error(line.Number, "a line of " + values.Length + " numbers is not understood before the end points");
            }
        }

        /// <summary>Twelve flags (start then end, each Fx Fy Fz Mx My Mz) from two codes of six or twelve values.</summary>
        private static bool[] ReadReleases(Line line, List<string> codes)
        {
            var flags = new List<bool>();
            foreach (string code in codes)
            {
                string compact = code.Replace(" ", string.Empty);
                foreach (char c in compact)
                {
                    if ("1RrYy".IndexOf(c) >= 0)
                        flags.Add(true);
                    else if ("0FfNn".IndexOf(c) >= 0)
                        flags.Add(false);
                    else
                        throw Error(line.Number, "a release code holds '" + c + "'");
                }
            }
            if (flags.Count != 12)
                throw Error(line.Number, "the releases give " + flags.Count + " flags instead of 12");
            return flags.ToArray();
        }

        /// <summary>The direction of the section's height: the orientation given (or the vertical, or X for a vertical
        /// member), made square to the axis and turned about the axis by the angle.</summary>
        private static double[] MemberNormal(double[] axis, double[] orientation, bool vertical, double angle)
        {
            double[] up = null;
            if (orientation != null && Norm(orientation) > 1e-9)
            {
                double[] o = Mul(orientation, 1.0 / Norm(orientation));
                if (Math.Abs(Dot(o, axis)) < 1.0 - 1e-6)
                    up = o;
            }
            if (up == null)
                up = vertical ? new[] { 1.0, 0.0, 0.0 } : new[] { 0.0, 0.0, 1.0 };
            up = Sub(up, Mul(axis, Dot(up, axis)));
            up = Mul(up, 1.0 / Norm(up));
            double[] side = Cross(axis, up);
            return Add(Mul(up, Math.Cos(angle)), Mul(side, Math.Sin(angle)));
        }

        /// <summary>SDNF cardinal points: 1-3 bottom, 4-6 middle, 7-9 top (left, centre, right); 10 the centroid.</summary>
        private static eReferenceAxis ReferenceAxis(int cardinal)
        {
            switch (cardinal)
            {
                case 1: return eReferenceAxis.eLowerLeft;
                case 2: return eReferenceAxis.eLowerSys;
                case 3: return eReferenceAxis.eLowerRight;
                case 4: return eReferenceAxis.eMidLeft;
                case 6: return eReferenceAxis.eMidRight;
                case 7: return eReferenceAxis.eUpperLeft;
                case 8: return eReferenceAxis.eUpperSys;
                case 9: return eReferenceAxis.eUpperRight;
                case 10: return eReferenceAxis.eContourCenter;
                default: return eReferenceAxis.eMidSys;
            }
        }

        /// <summary>A released direction holds 1, a fixed one 0; no releases given means fixed ends.</summary>
        private static GREXGeometryTorsor Torsor(bool[] releases, int first)
        {
            var torsor = new GREXGeometryTorsorClass();
            if (releases != null)
            {
                torsor.Fx = releases[first] ? 1.0 : 0.0;
                torsor.Fy = releases[first + 1] ? 1.0 : 0.0;
                torsor.Fz = releases[first + 2] ? 1.0 : 0.0;
                torsor.Mx = releases[first + 3] ? 1.0 : 0.0;
                torsor.My = releases[first + 4] ? 1.0 : 0.0;
                torsor.Mz = releases[first + 5] ? 1.0 : 0.0;
            }
            return torsor;
        }

        #endregion

        #region Packet 20: plates

        private IEnumerable<IGREXObject> ReadPlates(Packet packet)
        {
            var plates = new List<IGREXObject>();
            foreach (var record in Records(packet, "plate"))
                plates.Add(ReadPlate(record.Key, record.Value));
            return plates;
        }

        private IGREXObject ReadPlate(Line head, List<Line> body)
        {
            // id [cardinal] [status] ["class"] ["type"] ["piece mark"] "grade" thickness [vertex count]
            int id = ParseInt(head, head.Tokens[0]);
            int lastQuoted = head.Tokens.FindLastIndex(t => t.Quoted);
            List<string> strings = head.Tokens.Where(t => t.Quoted).Select(t => t.Text).ToList();
            string grade = strings[strings.Count - 1];
            string pieceMark = strings.Count >= 2 ? strings[strings.Count - 2] : string.Empty;
            double[] trailing = Numbers(head, head.Tokens.Skip(lastQuoted + 1));
            var numbers = new List<double>(body.SelectMany(l => Numbers(l, l.Tokens)));
            if (trailing.Length == 0)
            {
                // The thickness (and count) may stand on the next line.
                if (body.Count == 0)
                    throw Error(head.Number, "plate " + id + " has no thickness");
                trailing = Numbers(body[0], body[0].Tokens);
                numbers = new List<double>(body.Skip(1).SelectMany(l => Numbers(l, l.Tokens)));
                if (trailing.Length > 2)
                    throw Error(head.Number, "plate " + id + " has no thickness");
            }
            double thickness = trailing[0] * _unit;
            if (thickness <= 0.0)
                throw Error(head.Number, "plate " + id + " has no thickness");
            int count = trailing.Length > 1 ? (int)trailing[1] : numbers.Count / 3;
            if (numbers.Count != count * 3)
                throw Error(head.Number, "plate " + id + ": the vertices do not come as " + count + " points of three coordinates");
            if (count < 3)
                throw Error(head.Number, "plate " + id + " has fewer than three vertices");

            var vertices = new List<double[]>();
            for (int i = 0; i < count; i++)
                vertices.Add(Scale(new[] { numbers[3 * i], numbers[3 * i + 1], numbers[3 * i + 2] }));
            // The vertices may repeat the first one at the end.
            if (vertices.Count > 3 && Norm(Sub(vertices[0], vertices[vertices.Count - 1])) < 1e-9)
                vertices.RemoveAt(vertices.Count - 1);
            double[] normal = PolygonNormal(vertices);
            if (normal == null)
                throw Error(head.Number, "plate " + id + " has no area");

            var plate = new GREXPlateClass
            {
                Name = string.IsNullOrEmpty(pieceMark) ? id.ToString(CultureInfo.InvariantCulture) : pieceMark,
                Number = id,
                Material = Material(grade),
                Thickness = thickness,
                // The vertices give the middle plane of the plate.
                Offset = -thickness / 2.0,
                Normal = Vector(normal)
            };
            foreach (double[] vertex in vertices)
            {
                plate.AddPoint(Point(vertex));
                plate.AddBulge(0.0);
            }

            // The features of the plate are given in the system of its lower face: origin at the first vertex,
            // X towards the second one, Z along the normal.
            double[] origin = Add(vertices[0], Mul(normal, plate.Offset));
            double[] x = Sub(vertices[1], vertices[0]);
            x = Sub(x, Mul(normal, Dot(x, normal)));
            x = Mul(x, 1.0 / Norm(x));
            _plates[id] = new PlateFrame { Plate = plate, Origin = origin, X = x, Y = Cross(normal, x), Z = normal };
            return plate;
        }

        /// <summary>The unit normal of a polygon by Newell's method (counter-clockwise seen from its tip); null when flat.</summary>
        private static double[] PolygonNormal(List<double[]> vertices)
        {
            var n = new double[3];
            for (int i = 0; i < vertices.Count; i++)
            {
                double[] a = vertices[i], b = vertices[(i + 1) % vertices.Count];
                n[0] += (a[1] - b[1]) * (a[2] + b[2]);
                n[1] += (a[2] - b[2]) * (a[0] + b[0]);
                n[2] += (a[0] - b[0]) * (a[1] + b[1]);
            }
            double length = Norm(n);
            return length < 1e-12 ? null : Mul(n, 1.0 / length);
        }

        #endregion

        #region Packet 22: holes in plates

        private void ReadHoles(Packet packet)
        {
            foreach (var record in Records(packet, "hole"))
                ReadHole(record.Key, record.Value);
        }

        private void ReadHole(Line head, List<Line> body)
        {
            int plateId = ParseInt(head, head.Tokens[0]);
            if (!_plates.TryGetValue(plateId, out PlateFrame frame))
                throw Error(head.Number, "a hole is given for plate " + plateId + ", which the file does not hold");
            int keywordIndex = head.Tokens.FindIndex(t => t.Quoted);
            string shape = head.Tokens[keywordIndex].Text;
            double[] parameters = Numbers(head, head.Tokens.Skip(keywordIndex + 1));
            double[] numbers = body.SelectMany(l => Numbers(l, l.Tokens)).ToArray();
            GREXPlateClass plate = frame.Plate;

            if (shape.StartsWith("round", StringComparison.OrdinalIgnoreCase) || shape.StartsWith("circ", StringComparison.OrdinalIgnoreCase))
            {
                double[] all = parameters.Concat(numbers).ToArray();
                if (all.Length != 4)
                    throw Error(head.Number, "a round hole needs a diameter and a centre");
                var hole = new GREXHoleClass
                {
                    Type = eHoleType.kRoundHole,
                    Diameter = all[0] * _unit,
                    Depth = plate.Thickness,
                    CoordinateSystem = LocalSystem(frame, Scale(new[] { all[1], all[2], all[3] }), null)
                };
                hole.AddLocation(new GREXGeometryPointClass());
                plate.AddHole(hole);
                _features.Add(hole);
            }
            else if (shape.StartsWith("slot", StringComparison.OrdinalIgnoreCase))
            {
                double[] all = parameters.Concat(numbers).ToArray();
                if (all.Length != 8)
                    throw Error(head.Number, "a slotted hole needs a width, a length, a centre and a direction");
                double width = all[0] * _unit, length = all[1] * _unit;
                var hole = new GREXHoleClass
                {
                    Type = eHoleType.HT_SLOTTED,
                    Diameter = width,
                    // The straight part of the slot, between the centres of its round ends.
                    Length = Math.Max(0.0, length - width),
                    Depth = plate.Thickness,
                    CoordinateSystem = LocalSystem(frame, Scale(new[] { all[2], all[3], all[4] }), new[] { all[5], all[6], all[7] })
                };
                hole.AddLocation(new GREXGeometryPointClass());
                plate.AddHole(hole);
                _features.Add(hole);
            }
            else if (shape.StartsWith("poly", StringComparison.OrdinalIgnoreCase) || shape.StartsWith("rect", StringComparison.OrdinalIgnoreCase))
            {
                int count = parameters.Length > 0 ? (int)parameters[0] : numbers.Length / 3;
                if (numbers.Length != count * 3 || count < 3)
                    throw Error(head.Number, "a polygonal hole needs at least three vertices of three coordinates");
                var contour = new GREXContourClass();
                for (int i = 0; i < count; i++)
                {
                    double[] local = Local(frame, Scale(new[] { numbers[3 * i], numbers[3 * i + 1], numbers[3 * i + 2] }));
                    contour.AddPoint(new GREXGeometryPointClass { x = local[0], y = local[1], z = 0.0 });
                    contour.AddBulge(0.0);
                }
                plate.AddCutOut(contour);
                _features.Add(contour);
            }
            else
            {
                throw Error(head.Number, "the hole shape \"" + shape + "\" is not known (Round, Slot or Polygon)");
            }
        }

        /// <summary>Coordinates in the plate's feature system, on its lower face.</summary>
        private static double[] Local(PlateFrame frame, double[] point)
        {
            double[] d = Sub(point, frame.Origin);
            return new[] { Dot(d, frame.X), Dot(d, frame.Y), 0.0 };
        }

        /// <summary>A system in the plate's feature system at the given point, its X along the direction (in the plate's
        /// plane) when one is given.</summary>
        private static GREXCoordinateSystem LocalSystem(PlateFrame frame, double[] point, double[] direction)
        {
            double[] x = { 1.0, 0.0, 0.0 };
            if (direction != null)
            {
                double dx = Dot(direction, frame.X), dy = Dot(direction, frame.Y);
                double length = Math.Sqrt(dx * dx + dy * dy);
                if (length > 1e-12)
                    x = new[] { dx / length, dy / length, 0.0 };
            }
            return new GREXCoordinateSystemClass
            {
                Origin = Point(Local(frame, point)),
                Xaxis = Vector(x),
                Yaxis = Vector(new[] { -x[1], x[0], 0.0 })
            };
        }

        #endregion

        #region Shared objects and values

        /// <summary>One material per grade, steel.</summary>
        private GREXMaterial Material(string grade)
        {
            if (string.IsNullOrEmpty(grade))
                return null;
            if (!_materials.TryGetValue(grade, out GREXMaterialClass material))
            {
                material = new GREXMaterialClass { Name = grade, MaterialType = eMaterialType.eMaterial_Steel };
                _materials.Add(grade, material);
            }
            return material;
        }

        /// <summary>One section per size and specification: a library section, its class the member type given (or the
        /// letters the size starts with).</summary>
        private IGREXSection Section(string size, string specification, string type)
        {
            string key = specification + "|" + size;
            if (!_sections.TryGetValue(key, out GREXSectionClass section))
            {
                string sectionClass = string.IsNullOrEmpty(type) ? new string(size.TakeWhile(char.IsLetter).ToArray()).ToUpperInvariant() : type;
                section = new GREXSectionClass
                {
                    Name = size,
                    Standard = specification,
                    Class = sectionClass,
                    Family = eSectionFamily.eSectionFamily_I
                };
                _sections.Add(key, section);
            }
            return section;
        }

        private double[] Scale(double[] v) => Mul(v, _unit);

        private static double[] Numbers(Line line, IEnumerable<Token> tokens)
        {
            var values = new List<double>();
            foreach (Token token in tokens)
            {
                if (token.Quoted || !double.TryParse(token.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    throw Error(line.Number, "\"" + token.Text + "\" is not a number");
                values.Add(value);
            }
            return values.ToArray();
        }

        private static int ParseInt(Line line, Token token) => ParseInt(line, token.Text);

        private static int ParseInt(Line line, string text)
        {
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                throw Error(line.Number, "\"" + text + "\" is not a whole number");
            return value;
        }

        private static GREXGeometryPoint Point(double[] v) => new GREXGeometryPointClass { x = v[0], y = v[1], z = v[2] };

        private static GREXGeometryVector Vector(double[] v) => new GREXGeometryVectorClass { x = v[0], y = v[1], z = v[2] };

        private static double[] Add(double[] a, double[] b) => new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };

        private static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };

        private static double[] Mul(double[] a, double f) => new[] { a[0] * f, a[1] * f, a[2] * f };

        private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];

        private static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };

        private static double Norm(double[] a) => Math.Sqrt(Dot(a, a));

        private static GREXReadException Error(int lineNumber, string message) => new GREXReadException("SDNF file, line " + lineNumber + ": " + message + ".");

        #endregion
    }
}
