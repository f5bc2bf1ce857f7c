// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): the classes of the
// structural members, joints, grids, loads, nodes, supports and patterns (see ExchangeModelMembers.cs).
using System.Collections.Generic;

namespace ADVANCEEXCHANGEMODELLib16
{
    public class GREXBeamClass : GREXBeam
    {
        private readonly List<IGREXCutOut> _cutOuts = new List<IGREXCutOut>();
        private readonly List<GREXHole> _holes = new List<GREXHole>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public GREXGeometryPoint CADStart { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryPoint CADEnd { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryVector CADBulge { get; set; } = new GREXGeometryVectorClass();
        public GREXGeometryVector AnalyticBulge { get; set; } = new GREXGeometryVectorClass();
        public GREXGeometryVector Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };
        public IGREXSection SectionStart { get; set; }
        public IGREXSection SectionEnd { get; set; }
        public GREXGeometryTorsor ReleaseStart { get; set; }
        public GREXGeometryTorsor ReleaseEnd { get; set; }
        public int IsMirrored { get; set; }
        public eReferenceAxis ReferenceAxis { get; set; } = eReferenceAxis.eMidSys;
        public double CutBackStart { get; set; }
        public double CutBackEnd { get; set; }
        public double OffsetOnX { get; set; }
        public double OffsetOnY { get; set; }

        public int NbOfCutOuts => _cutOuts.Count;
        public int NbOfHoles => _holes.Count;
        public void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) _cutOuts.Add(cutOut); }
        public void AddHole(GREXHole hole) { if (hole != null) _holes.Add(hole); }
        public IGREXCutOut get_CutOut(int index) => _cutOuts[index];
        public GREXHole get_Hole(int index) => _holes[index];
    }

    public class GREXColumnClass : GREXColumn
    {
        private readonly List<IGREXCutOut> _cutOuts = new List<IGREXCutOut>();
        private readonly List<GREXHole> _holes = new List<GREXHole>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public GREXGeometryPoint CADStart { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryPoint CADEnd { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryVector CADBulge { get; set; } = new GREXGeometryVectorClass();
        public GREXGeometryVector AnalyticBulge { get; set; } = new GREXGeometryVectorClass();
        public GREXGeometryVector Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };
        public IGREXSection SectionStart { get; set; }
        public IGREXSection SectionEnd { get; set; }
        public GREXGeometryTorsor ReleaseStart { get; set; }
        public GREXGeometryTorsor ReleaseEnd { get; set; }
        public int IsMirrored { get; set; }
        public eReferenceAxis ReferenceAxis { get; set; } = eReferenceAxis.eMidSys;
        public double CutBackStart { get; set; }
        public double CutBackEnd { get; set; }
        public double OffsetOnX { get; set; }
        public double OffsetOnY { get; set; }
        public int RigidLinks { get; set; }

        public int NbOfCutOuts => _cutOuts.Count;
        public int NbOfHoles => _holes.Count;
        public void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) _cutOuts.Add(cutOut); }
        public void AddHole(GREXHole hole) { if (hole != null) _holes.Add(hole); }
        public IGREXCutOut get_CutOut(int index) => _cutOuts[index];
        public GREXHole get_Hole(int index) => _holes[index];
    }

    /// <summary>A segment without a normal of its own takes the member's normal.</summary>
    public class GREXPolyBeamClass : GREXPolyBeam
    {
        private readonly List<IGREXCutOut> _cutOuts = new List<IGREXCutOut>();
        private readonly List<GREXHole> _holes = new List<GREXHole>();

        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<double> _bulges = new List<double>();
        private readonly List<GREXGeometryVector> _segmentNormals = new List<GREXGeometryVector>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public GREXGeometryPoint CADStart { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryPoint CADEnd { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryVector CADBulge { get; set; } = new GREXGeometryVectorClass();
        public GREXGeometryVector AnalyticBulge { get; set; } = new GREXGeometryVectorClass();
        public GREXGeometryVector Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };
        public IGREXSection SectionStart { get; set; }
        public IGREXSection SectionEnd { get; set; }
        public GREXGeometryTorsor ReleaseStart { get; set; }
        public GREXGeometryTorsor ReleaseEnd { get; set; }
        public int IsMirrored { get; set; }
        public eReferenceAxis ReferenceAxis { get; set; } = eReferenceAxis.eMidSys;
        public double CutBackStart { get; set; }
        public double CutBackEnd { get; set; }
        public double OffsetOnX { get; set; }
        public double OffsetOnY { get; set; }

        public int NbOfCutOuts => _cutOuts.Count;
        public int NbOfHoles => _holes.Count;
        public void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) _cutOuts.Add(cutOut); }
        public void AddHole(GREXHole hole) { if (hole != null) _holes.Add(hole); }
        public IGREXCutOut get_CutOut(int index) => _cutOuts[index];
        public GREXHole get_Hole(int index) => _holes[index];

        public int NbOfPoints => _points.Count;
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public double get_Bulge(int index) => index < _bulges.Count ? _bulges[index] : 0.0;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddBulge(double bulge) => _bulges.Add(bulge);
        public GREXGeometryVector get_SegmentNormal(int index) => index < _segmentNormals.Count ? _segmentNormals[index] : Normal;
        public void AddSegmentNormal(GREXGeometryVector normal) => _segmentNormals.Add(normal);
    }

    public class GREXPlateClass : GREXPlate
    {
        private readonly List<IGREXCutOut> _cutOuts = new List<IGREXCutOut>();
        private readonly List<GREXHole> _holes = new List<GREXHole>();

        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<double> _bulges = new List<double>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public double Thickness { get; set; }
        public double Offset { get; set; }
        public GREXGeometryVector Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };

        public int NbOfPoints => _points.Count;
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public double get_Bulge(int index) => index < _bulges.Count ? _bulges[index] : 0.0;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddBulge(double bulge) => _bulges.Add(bulge);

        public int NbOfCutOuts => _cutOuts.Count;
        public int NbOfHoles => _holes.Count;
        public void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) _cutOuts.Add(cutOut); }
        public void AddHole(GREXHole hole) { if (hole != null) _holes.Add(hole); }
        public IGREXCutOut get_CutOut(int index) => _cutOuts[index];
        public GREXHole get_Hole(int index) => _holes[index];
    }

    public class GREXFoldedPlateClass : GREXFoldedPlate
    {
        private readonly List<IGREXCutOut> _cutOuts = new List<IGREXCutOut>();
        private readonly List<GREXHole> _holes = new List<GREXHole>();

        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<double> _bulges = new List<double>();
        private readonly List<GREXPlateFold> _folds = new List<GREXPlateFold>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public double Thickness { get; set; }
        public double Offset { get; set; }
        public GREXGeometryVector Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };
        public int MainFoldID { get; set; }

        public int NbOfPoints => _points.Count;
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public double get_Bulge(int index) => index < _bulges.Count ? _bulges[index] : 0.0;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddBulge(double bulge) => _bulges.Add(bulge);

        public int NbOfCutOuts => _cutOuts.Count;
        public int NbOfHoles => _holes.Count;
        public void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) _cutOuts.Add(cutOut); }
        public void AddHole(GREXHole hole) { if (hole != null) _holes.Add(hole); }
        public IGREXCutOut get_CutOut(int index) => _cutOuts[index];
        public GREXHole get_Hole(int index) => _holes[index];

        public int NbOfFolds => _folds.Count;
        public void AddFold(GREXPlateFold fold) { if (fold != null) _folds.Add(fold); }
        public GREXPlateFold get_Fold(int index) => _folds[index];
    }

    public class GREXPlateFoldClass : GREXPlateFold
    {
        private readonly List<IGREXCutOut> _cutOuts = new List<IGREXCutOut>();
        private readonly List<GREXHole> _holes = new List<GREXHole>();

        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<double> _bulges = new List<double>();
        private readonly List<GREXPlateFoldRelation> _relations = new List<GREXPlateFoldRelation>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public double Thickness { get; set; }
        public double Offset { get; set; }
        public GREXGeometryVector Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };

        public int NbOfPoints => _points.Count;
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public double get_Bulge(int index) => index < _bulges.Count ? _bulges[index] : 0.0;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddBulge(double bulge) => _bulges.Add(bulge);

        public int NbOfCutOuts => _cutOuts.Count;
        public int NbOfHoles => _holes.Count;
        public void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) _cutOuts.Add(cutOut); }
        public void AddHole(GREXHole hole) { if (hole != null) _holes.Add(hole); }
        public IGREXCutOut get_CutOut(int index) => _cutOuts[index];
        public GREXHole get_Hole(int index) => _holes[index];

        public int NbOfFoldRelations => _relations.Count;
        public void AddFoldRelation(GREXPlateFoldRelation relation) { if (relation != null) _relations.Add(relation); }
        public GREXPlateFoldRelation get_FoldRelation(int index) => _relations[index];
    }

    public class GREXPlateFoldRelationClass : GREXPlateFoldRelation
    {
        public int ID { get; set; }
        public double Radius { get; set; }
        public GREXGeometryPoint StartPoint { get; set; } = new GREXGeometryPointClass();
        public GREXPlateFold Fold1 { get; set; }
    }

    public class GREXSlabClass : GREXSlab
    {
        private readonly List<IGREXCutOut> _cutOuts = new List<IGREXCutOut>();
        private readonly List<GREXHole> _holes = new List<GREXHole>();

        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<double> _bulges = new List<double>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public double Thickness { get; set; }
        public double Offset { get; set; }
        public GREXGeometryVector Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };

        public int NbOfPoints => _points.Count;
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public double get_Bulge(int index) => index < _bulges.Count ? _bulges[index] : 0.0;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddBulge(double bulge) => _bulges.Add(bulge);

        public int NbOfCutOuts => _cutOuts.Count;
        public int NbOfHoles => _holes.Count;
        public void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) _cutOuts.Add(cutOut); }
        public void AddHole(GREXHole hole) { if (hole != null) _holes.Add(hole); }
        public IGREXCutOut get_CutOut(int index) => _cutOuts[index];
        public GREXHole get_Hole(int index) => _holes[index];

        public IReadOnlyList<IGREXCutOut> CutOut => _cutOuts;
        public IReadOnlyList<GREXHole> Hole => _holes;
    }

    /// <summary>A straight wall has a zero cylinder radius.</summary>
    public class GREXWallClass : GREXWall
    {
        private readonly List<IGREXCutOut> _cutOuts = new List<IGREXCutOut>();
        private readonly List<GREXHole> _holes = new List<GREXHole>();

        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<double> _bulges = new List<double>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public double Thickness { get; set; }
        public double Offset { get; set; }
        public GREXGeometryVector Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };
        public double CylinderRadius { get; set; }
        public GREXGeometryPoint CADStartPoint { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryPoint CADEndPoint { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryPoint AxeOrigin { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryVector AxeDirection { get; set; } = new GREXGeometryVectorClass { z = 1.0 };

        public int NbOfPoints => _points.Count;
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public double get_Bulge(int index) => index < _bulges.Count ? _bulges[index] : 0.0;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddBulge(double bulge) => _bulges.Add(bulge);

        public int NbOfCutOuts => _cutOuts.Count;
        public int NbOfHoles => _holes.Count;
        public void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) _cutOuts.Add(cutOut); }
        public void AddHole(GREXHole hole) { if (hole != null) _holes.Add(hole); }
        public IGREXCutOut get_CutOut(int index) => _cutOuts[index];
        public GREXHole get_Hole(int index) => _holes[index];
    }

    public class GREXFootingCClass : GREXFootingC
    {
        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public GREXGeometryPoint CADStart { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryPoint CADEnd { get; set; } = new GREXGeometryPointClass();
        public IGREXSection SectionStart { get; set; }

        /// <summary>The wall the footing carries; none when not given.</summary>
        public GREXWall Wall { get; set; }
    }

    /// <summary>An isolated footing: a block of the given width, length and height placed at its origin.</summary>
    public class GREXFootingIClass : GREXFootingI
    {
        private double _width, _length, _height;

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }
        public GREXGeometryPoint Origin { get; set; } = new GREXGeometryPointClass();
        public double Angle { get; set; }

        public void put_Volume(double width, double length, double height)
        {
            _width = width;
            _length = length;
            _height = height;
        }

        public void get_Volume(out double width, out double length, out double height)
        {
            width = _width;
            length = _length;
            height = _height;
        }
    }

    public class GREXSpecialPartClass : GREXSpecialPart
    {
        private string _externalReference = string.Empty;

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }
        public string Role { get; set; } = string.Empty;
        public string Folder { get; set; } = string.Empty;
        public string Coating { get; set; } = string.Empty;
        public string Phase { get; set; } = string.Empty;
        public string PostIt { get; set; } = string.Empty;
        public GREXMaterial Material { get; set; }
        public GREXLevel Level { get; set; }

        /// <summary>Links the object to an external file (e.g. a solid) by the token the model gave for it.</summary>
        public void LinkExternalReference(string tokenKey) => _externalReference = tokenKey ?? string.Empty;
    }

    /// <summary>
    /// A joint: the members it links and its named parameters (strings, numbers or whole numbers, in the order first
    /// given), e.g. "CreatedObjects", a comma-separated list of the ids of the objects the joint made.
    /// </summary>
    public class GREXJointClass : GREXJoint
    {
        private readonly List<object> _links = new List<object>();
        private readonly List<string> _parameterNames = new List<string>();
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public int ID { get; set; }
        public string InternalName { get; set; } = string.Empty;
        public eApprovalStatus ApprovalStatus { get; set; }
        public int NbOfLinks => _links.Count;
        public void AddLink(IGREXObject link) { if (link != null) _links.Add(link); }
        public object get_Link(int index) => _links[index];
        public void put_StringParameter(string name, string value) => Put(name, value ?? string.Empty);
        public void put_DoubleParameter(string name, double value) => Put(name, value);
        public void put_IntParameter(string name, int value) => Put(name, value);

        /// <summary>A parameter as text (numbers in invariant form); an unknown parameter reads as an empty string.</summary>
        public string get_StringParameter(string name) =>
            _parameters.TryGetValue(name, out var value) ? System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

        public int NbOfParameters => _parameterNames.Count;
        public string get_ParameterName(int index) => _parameterNames[index];

        /// <summary>The parameter's value as it was given (string, double or int); null for an unknown one.</summary>
        public object get_Parameter(string name) => _parameters.TryGetValue(name, out var value) ? value : null;

        private void Put(string name, object value)
        {
            if (!_parameters.ContainsKey(name))
                _parameterNames.Add(name);
            _parameters[name] = value;
        }
    }

    public class GREXGridLineClass : GREXGridLine
    {
        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public GREXGeometryPoint Start { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryPoint End { get; set; } = new GREXGeometryPointClass();
    }

    public class GREXGridClass : GREXGrid
    {
        private readonly List<IGREXGridLine> _linesX = new List<IGREXGridLine>();
        private readonly List<IGREXGridLine> _linesY = new List<IGREXGridLine>();

        public int ID { get; set; }
        public int NbOfXGridLines => _linesX.Count;
        public int NbOfYGridLines => _linesY.Count;
        public void AddGridLineX(IGREXGridLine line) { if (line != null) _linesX.Add(line); }
        public void AddGridLineY(IGREXGridLine line) { if (line != null) _linesY.Add(line); }
        public object get_GridLineX(int index) => _linesX[index];
        public object get_GridLineY(int index) => _linesY[index];
    }

    public class GREXLoadClass : GREXLoad
    {
        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<GREXGeometryTorsor> _torsors = new List<GREXGeometryTorsor>();

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public string LoadCase { get; set; } = string.Empty;
        public eLoadNature LoadNature { get; set; }
        public eLoadOrientation LoadOrientation { get; set; }
        public int NbOfPoints => _points.Count;
        public int NbOfTorsors => _torsors.Count;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddTorsor(GREXGeometryTorsor torsor) => _torsors.Add(torsor);
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public GREXGeometryTorsor get_Torsor(int index) => _torsors[index];
    }

    public class GREXEffortClass : GREXEffort
    {
        public string LoadCase { get; set; } = string.Empty;
        public int LoadCaseNumber { get; set; }
        public IGREXObject Link { get; set; }
        public GREXGeometryTorsor Torsor { get; set; } = new GREXGeometryTorsorClass();
    }

    public class GREXNodeClass : GREXNode
    {
        private readonly List<IGREXObject> _links = new List<IGREXObject>();
        private readonly List<eNodeRelation> _relations = new List<eNodeRelation>();
        private readonly List<KeyValuePair<int, GREXEffort>> _efforts = new List<KeyValuePair<int, GREXEffort>>();

        public int ID { get; set; }
        public GREXGeometryPoint Origin { get; set; } = new GREXGeometryPointClass();
        public void AddLink(IGREXObject link) { if (link != null) _links.Add(link); }
        public void AddNodeRelation(eNodeRelation relation) => _relations.Add(relation);
        public void AddEffort(int loadCaseNumber, GREXEffort effort) => _efforts.Add(new KeyValuePair<int, GREXEffort>(loadCaseNumber, effort));
    }

    /// <summary>A point, line or area support given by its points and bulges.</summary>
    public class GREXSupportClass : IGREXObject
    {
        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<double> _bulges = new List<double>();

        public int ID { get; set; }

        /// <summary>The release (stiffness) values of the support.</summary>
        public GREXGeometryTorsor Release { get; set; } = new GREXGeometryTorsorClass();

        public int NbOfPoints => _points.Count;
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public double get_Bulge(int index) => index < _bulges.Count ? _bulges[index] : 0.0;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddBulge(double bulge) => _bulges.Add(bulge);
    }

    public class GREXBoltPatternClass : GREXBoltPattern
    {
        private readonly List<IGREXMember> _connected = new List<IGREXMember>();

        public int ID { get; set; }
        public GREXCoordinateSystem CoordinateSystem { get; set; } = new GREXCoordinateSystemClass();
        public string Material { get; set; } = string.Empty;
        public double Diameter { get; set; }
        public double Length { get; set; }
        public ePlaceOfAssembly PlaceOfAssembly { get; set; }
        public int NumberOnX { get; set; } = 1;
        public int NumberOnY { get; set; } = 1;
        public double DistanceOnX { get; set; }
        public double DistanceOnY { get; set; }
        public string Norm { get; set; } = string.Empty;
        public string BoltSet { get; set; } = string.Empty;

        public int NbOfConnectedObjects => _connected.Count;
        public void AddConnectedObject(IGREXMember member) { if (member != null) _connected.Add(member); }
        public IGREXMember get_ConnectedObject(int index) => _connected[index];
    }

    public class GREXAnchorPatternClass : GREXAnchorPattern
    {
        private readonly List<IGREXMember> _connected = new List<IGREXMember>();

        private readonly List<GREXGeometryPoint> _locations = new List<GREXGeometryPoint>();
        private readonly List<GREXGeometryVector> _orientationVectors = new List<GREXGeometryVector>();

        public int ID { get; set; }
        public GREXCoordinateSystem CoordinateSystem { get; set; } = new GREXCoordinateSystemClass();
        public string Material { get; set; } = string.Empty;
        public double Diameter { get; set; }
        public double Length { get; set; }
        public ePlaceOfAssembly PlaceOfAssembly { get; set; }
        public int NumberOnX { get; set; } = 1;
        public int NumberOnY { get; set; } = 1;
        public double DistanceOnX { get; set; }
        public double DistanceOnY { get; set; }
        public string AnchorType { get; set; } = string.Empty;
        public string AnchorSet { get; set; } = string.Empty;
        public eOrientationType Orientation { get; set; }
        public void AddLocation(GREXGeometryPoint location) => _locations.Add(location);
        public void AddOrientationVector(GREXGeometryVector vector) => _orientationVectors.Add(vector);

        public int NbOfConnectedObjects => _connected.Count;
        public void AddConnectedObject(IGREXMember member) { if (member != null) _connected.Add(member); }
        public IGREXMember get_ConnectedObject(int index) => _connected[index];
    }

    public class GREXWeldClass : GREXWeld
    {
        private readonly List<IGREXMember> _connected = new List<IGREXMember>();

        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();

        public int ID { get; set; }

        /// <summary>The weld's reference point.</summary>
        public GREXGeometryPoint Point { get; set; } = new GREXGeometryPointClass();

        /// <summary>Adds a point of the weld line.</summary>
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);

        public string AdditionalData { get; set; } = string.Empty;
        public int FaceType { get; set; }
        public int WeldType { get; set; }
        public string WeldPreparation { get; set; } = string.Empty;
        public ePlaceOfAssembly PlaceOfAssembly { get; set; }
        public double Thickness { get; set; }

        public int NbOfConnectedObjects => _connected.Count;
        public void AddConnectedObject(IGREXMember member) { if (member != null) _connected.Add(member); }
        public IGREXMember get_ConnectedObject(int index) => _connected[index];
    }
}
