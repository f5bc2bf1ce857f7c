using System;
using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Unit conversions and conversions between the host's, the steel modeler's and the exchange model's
    /// geometry types. The exchange model works in meters, the host in feet.
    /// </summary>
    public static class ExtensionMethods
    {
        private const double FeetPerMeter = 1.0 / 0.3048;

        /// <summary>
        /// The host languages the steel modeler ships data for, with the name of the data folder of each.
        /// </summary>
        public static readonly Dictionary<LanguageType, string> SupportedLanguages = new Dictionary<LanguageType, string>
        {
            { LanguageType.English_USA, "ENU" },
            { LanguageType.English_GB, "ENG" },
            { LanguageType.French, "FRA" },
            { LanguageType.German, "DEU" },
            { LanguageType.Italian, "ITA" },
            { LanguageType.Spanish, "ESP" },
            { LanguageType.Polish, "PLK" },
            { LanguageType.Czech, "CSY" },
            { LanguageType.Hungarian, "HUN" },
            { LanguageType.Russian, "RUS" },
            { LanguageType.Japanese, "JPN" },
            { LanguageType.Chinese_Simplified, "CHS" }
        };

        private const double MMPerFoot = 304.8;

        public static double FeetToMeter(this double value)
        {
            return value / FeetPerMeter;
        }

        public static double MeterToFeet(this double value)
        {
            return value * FeetPerMeter;
        }

        public static double FeetToMM(this double value)
        {
            return value * MMPerFoot;
        }

        public static double MMToFeet(this double value)
        {
            return value / MMPerFoot;
        }

        public static double MeterToMM(this double value)
        {
            return value * 1000.0;
        }

        public static double MMToMeter(this double value)
        {
            return value / 1000.0;
        }

        public static double FeetCubeToMeterCube(this double value)
        {
            return value / (FeetPerMeter * FeetPerMeter * FeetPerMeter);
        }

        public static XYZ FeetToMeter(this XYZ value) => value * FeetToMeter(1.0);
        public static XYZ MeterToFeet(this XYZ value) => value * MeterToFeet(1.0);
        public static XYZ MMToFeet(this XYZ value) => value * MMToFeet(1.0);

        public static Point3d FeetToMeter(this Point3d value) => Scale(value, FeetToMeter(1.0));
        public static Point3d MeterToFeet(this Point3d value) => Scale(value, MeterToFeet(1.0));
        public static Point3d FeetToMM(this Point3d value) => Scale(value, FeetToMM(1.0));
        public static Point3d MMToFeet(this Point3d value) => Scale(value, MMToFeet(1.0));
        public static Point3d MeterToMM(this Point3d value) => Scale(value, MeterToMM(1.0));
        public static Point3d MMToMeter(this Point3d value) => Scale(value, MMToMeter(1.0));

        public static Polyline3d FeetToMeter(this Polyline3d value) => Scale(value, FeetToMeter(1.0));
        public static Polyline3d MeterToFeet(this Polyline3d value) => Scale(value, MeterToFeet(1.0));
        public static Polyline3d FeetToMM(this Polyline3d value) => Scale(value, FeetToMM(1.0));
        public static Polyline3d MMToFeet(this Polyline3d value) => Scale(value, MMToFeet(1.0));
        public static Polyline3d MeterToMM(this Polyline3d value) => Scale(value, MeterToMM(1.0));
        public static Polyline3d MMToMeter(this Polyline3d value) => Scale(value, MMToMeter(1.0));

        /// <summary>Unit conversions of a coordinate system change its origin only; its axes keep their length.</summary>
        public static Matrix3d FeetToMeter(this Matrix3d value) => Scale(value, FeetToMeter(1.0));
        public static Matrix3d MeterToFeet(this Matrix3d value) => Scale(value, MeterToFeet(1.0));
        public static Matrix3d FeetToMM(this Matrix3d value) => Scale(value, FeetToMM(1.0));
        public static Matrix3d MMToFeet(this Matrix3d value) => Scale(value, MMToFeet(1.0));
        public static Matrix3d MeterToMM(this Matrix3d value) => Scale(value, MeterToMM(1.0));
        public static Matrix3d MMToMeter(this Matrix3d value) => Scale(value, MMToMeter(1.0));

        private static Point3d Scale(Point3d point, double factor)
        {
            return new Point3d(point.x * factor, point.y * factor, point.z * factor);
        }

        private static Polyline3d Scale(Polyline3d polyline, double factor)
        {
            return new Polyline3d(polyline).TransformBy(new Matrix3d().SetToScaling(factor, new Point3d()));
        }

        private static Matrix3d Scale(Matrix3d matrix, double factor)
        {
            matrix.GetCoordSystem(out Point3d origin, out Vector3d x, out Vector3d y, out Vector3d z);
            return new Matrix3d().SetCoordSystem(Scale(origin, factor), x, y, z);
        }

        public static GREXGeometryPoint ToGeometryPoint(this XYZ point)
        {
            return new GREXGeometryPointClass { x = point.X, y = point.Y, z = point.Z };
        }

        public static GREXGeometryPoint ToGeometryPoint(this Point3d point)
        {
            return new GREXGeometryPointClass { x = point.x, y = point.y, z = point.z };
        }

        public static GREXGeometryVector ToGeometryVector(this XYZ vector)
        {
            return new GREXGeometryVectorClass { x = vector.X, y = vector.Y, z = vector.Z };
        }

        public static GREXGeometryVector ToGeometryVector(this Vector3d vector)
        {
            return new GREXGeometryVectorClass { x = vector.x, y = vector.y, z = vector.z };
        }

        public static Vector3d ToVector3d(this GREXDirection vector)
        {
            return new Vector3d(vector.x, vector.y, vector.z);
        }

        /// <summary>The coordinate system as a matrix: its z axis is x cross y.</summary>
        public static Matrix3d ToMatrix3d(this GREXCoordinateSystem cs)
        {
            Vector3d x = cs.Xaxis.ToVector3d(), y = cs.Yaxis.ToVector3d();
            return new Matrix3d().SetCoordSystem(cs.Origin.ToPoint3d(), x, y, x.CrossProduct(y));
        }

        public static GREXCoordinateSystem ToCoordinateSystem(this Matrix3d matrix)
        {
            matrix.GetCoordSystem(out Point3d origin, out Vector3d x, out Vector3d y, out Vector3d z);
            return new GREXCoordinateSystemClass { Origin = origin.ToGeometryPoint(), Xaxis = x.ToGeometryVector(), Yaxis = y.ToGeometryVector() };
        }

        public static GREXCoordinateSystem TransformBy(this GREXCoordinateSystem cs, Matrix3d matrix)
        {
            return cs.ToMatrix3d().TransformBy(matrix).ToCoordinateSystem();
        }

        public static Point3d ToPoint3d(this XYZ point)
        {
            return new Point3d(point.X, point.Y, point.Z);
        }

        public static Point3d ToPoint3d(this GREXGeometryPoint point)
        {
            return new Point3d(point.x, point.y, point.z);
        }

        public static Vector3d ToVector3d(this XYZ vector)
        {
            return new Vector3d(vector.X, vector.Y, vector.Z);
        }

        public static XYZ ToXYZ(this Point3d point)
        {
            return new XYZ(point.x, point.y, point.z);
        }

        public static XYZ ToXYZ(this Vector3d vector)
        {
            return new XYZ(vector.x, vector.y, vector.z);
        }

        public static XYZ ToXYZ(this GREXGeometryPoint point)
        {
            return new XYZ(point.x, point.y, point.z);
        }

        public static XYZ ToXYZ(this GREXGeometryVector vector)
        {
            return new XYZ(vector.x, vector.y, vector.z);
        }

        /// <summary>The outline of an exchange model surface, closed, each point followed by the bulge of its segment.</summary>
        public static Polyline3d ToPolyline(this IGREXSurface surface)
        {
            return ToPolyline(surface.NbOfPoints, surface.get_Point, surface.get_Bulge, surface.Normal.ToVector3d());
        }

        /// <summary>The outline of an exchange model section in its own plane.</summary>
        public static Polyline3d ToPolyline(this IGREXSection section)
        {
            return ToPolyline(section.NbOfPoints, section.get_Point, section.get_Bulge, Vector3d.kZAxis);
        }

        /// <summary>The outline made of the curves in order: lines and arcs, closed.</summary>
        public static Polyline3d ToPolyline(this CurveArray curves)
        {
            var polyline = new Polyline3d(true);
            foreach (Curve curve in curves)
            {
                Point3d start = curve.GetEndPoint(0).ToPoint3d();
                if (curve is Arc arc)
                    polyline.Append(start, new VertexInfo(arc.Radius, arc.Center.ToPoint3d(), arc.Normal.ToVector3d()));
                else
                    polyline.Append(start);
            }
            return polyline;
        }

        /// <summary>Adds the outline's points to an exchange model surface, each followed by the bulge of its segment.</summary>
        public static void AddPolyline(this IGREXSurface surface, Polyline3d polyline)
        {
            Point3d[] vertices = polyline.Vertices;
            VertexInfo[] infos = polyline.VertexInformation;
            for (int i = 0; i < vertices.Length; i++)
            {
                surface.AddPoint(vertices[i].ToGeometryPoint());
                surface.AddBulge(infos[i].GetBulge(vertices[i], vertices[(i + 1) % vertices.Length], polyline.Normal));
            }
        }

        /// <summary>The host curve loop of a closed outline: a line or an arc per segment.</summary>
        public static CurveLoop ToCurveLoop(this Polyline3d polyline)
        {
            var loop = new CurveLoop();
            Point3d[] vertices = polyline.Vertices;
            VertexInfo[] infos = polyline.VertexInformation;
            Vector3d normal = polyline.Normal;
            for (int i = 0; i < vertices.Length; i++)
            {
                Point3d start = vertices[i], end = vertices[(i + 1) % vertices.Length];
                double bulge = infos[i].GetBulge(start, end, normal);
                if (bulge == 0.0)
                {
                    loop.Append(Line.CreateBound(start.ToXYZ(), end.ToXYZ()));
                    continue;
                }
                // The arc's middle lies off the chord's middle by the sagitta, bulge times half the chord.
                Vector3d chord = end.Subtract(start);
                Point3d middle = start + chord * 0.5 + chord.CrossProduct(normal).Normalize() * (bulge * chord.GetLength() / 2.0);
                loop.Append(Arc.Create(start.ToXYZ(), end.ToXYZ(), middle.ToXYZ()));
            }
            return loop;
        }

        public static CurveArray ToCurveArray(this IEnumerable<Curve> loop)
        {
            var curves = new CurveArray();
            foreach (Curve curve in loop)
                curves.Append(curve);
            return curves;
        }

        private static Polyline3d ToPolyline(int count, Func<int, GREXGeometryPoint> point, Func<int, double> bulge, Vector3d normal)
        {
            var polyline = new Polyline3d(true);
            for (int i = 0; i < count; i++)
            {
                Point3d start = point(i).ToPoint3d();
                polyline.Append(start, new VertexInfo(start, point((i + 1) % count).ToPoint3d(), normal, bulge(i)));
            }
            return polyline;
        }

        /// <summary>True when the two vectors are parallel or opposite: the sine of their angle is below the tolerance.</summary>
        public static bool IsParallelTo(this XYZ vector, XYZ other, double tolerance = 1e-9)
        {
            var lengths = vector.GetLength() * other.GetLength();
            return lengths > 0 && vector.CrossProduct(other).GetLength() / lengths < tolerance;
        }

        /// <summary>The angle from this vector to the other, counter-clockwise around the reference axis, in [0, 2π).</summary>
        public static double GetAngleWithReference(this XYZ vector, XYZ other, XYZ reference)
        {
            return vector.ToVector3d().GetAngleTo(other.ToVector3d(), reference.ToVector3d());
        }

        /// <summary>The solids of the element's geometry; empty ones only when includeEmpty is set.</summary>
        public static List<Solid> GetSolids(this Element element, Options options, bool includeEmpty)
        {
            var geometry = element.get_Geometry(options);
            if (geometry == null)
            {
                return new List<Solid>();
            }
            return geometry.OfType<Solid>().Where(s => includeEmpty || s.Volume > 0).ToList();
        }

        /// <summary>The unique id of the referenced element; empty when it is not in the document.</summary>
        public static string GetUniqueId(this Reference reference, Document doc)
        {
            var element = doc?.GetElement(reference);
            return element == null ? string.Empty : element.UniqueId;
        }

        /// <summary>The category of the referenced element or subelement; null when it is not in the document.</summary>
        public static Category GetCategory(this Reference reference, Document doc)
        {
            if (reference == null || doc == null)
                return null;
            return reference.IsSubelement() ? doc.GetSubelement(reference)?.Category : doc.GetElement(reference)?.Category;
        }

        /// <summary>A beam whose axis runs along z.</summary>
        public static bool IsVertical(this IGREXBeam beam)
        {
            return beam.CADEnd.ToXYZ().Subtract(beam.CADStart.ToXYZ()).IsParallelTo(XYZ.BasisZ);
        }

        /// <summary>A wall whose location line is an arc.</summary>
        public static bool IsCylindricalWall(this Element element)
        {
            return element is Wall && (element.Location as LocationCurve)?.Curve is Arc;
        }

        public static bool IsFooting(this FamilyInstance instance)
        {
            return instance.StructuralType == Autodesk.Revit.DB.Structure.StructuralType.Footing;
        }

        /// <summary>A plate of the older kind: an instance of one of the add-in's own "plate_" families.</summary>
        public static bool IsOldSteelPlate(this Element element)
        {
            return (element as FamilyInstance)?.Symbol?.FamilyName.StartsWith(Objects.RevitPlateObsolete.FamilyPlate) == true;
        }

        public static bool IsConcreteBeam(this FamilyInstance instance)
        {
            return Autodesk.FamilyMapping.Utils.Utilities.IsBeam(instance) && instance.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.Concrete;
        }

        public static bool IsConcreteColumn(this FamilyInstance instance)
        {
            return Autodesk.FamilyMapping.Utils.Utilities.IsColumn(instance) && instance.StructuralMaterialType == Autodesk.Revit.DB.Structure.StructuralMaterialType.Concrete;
        }

        /// <summary>The first planar face of the solid whose normal is the given one, within the tolerance.</summary>
        public static PlanarFace GetPlanarFace(this Solid solid, XYZ normal, double tolerance)
        {
            return solid.Faces.OfType<PlanarFace>().FirstOrDefault(f => f.FaceNormal.IsAlmostEqualTo(normal, tolerance));
        }

        public static T GetPropertyValue<T>(this object obj, string name)
        {
            return (T)obj.GetType().GetProperty(name).GetValue(obj);
        }

        public static void SetPropertyValue<T>(this object obj, string name, T value)
        {
            obj.GetType().GetProperty(name).SetValue(obj, value);
        }

        /// <summary>The plane of a planar face, as a plane of the steel modeler.</summary>
        public static Autodesk.AdvanceSteel.Geometry.Plane AsPlane(this Face face)
        {
            var planar = face as PlanarFace;
            return planar == null ? null : new Autodesk.AdvanceSteel.Geometry.Plane(planar.Origin.ToPoint3d(), planar.FaceNormal.ToVector3d());
        }

        /// <summary>The face a host's openings are cut in: a wall's exterior side, a floor's bottom, else the top of its solid.</summary>
        public static Face GetHostFace(this HostObject host)
        {
            if (host is Wall || host is Floor)
            {
                Reference side = host is Wall ? HostObjectUtils.GetSideFaces(host, ShellLayerType.Exterior).FirstOrDefault()
                                              : HostObjectUtils.GetBottomFaces(host).FirstOrDefault();
                return side == null ? null : host.GetGeometryObjectFromReference(side) as Face;
            }
            return host.GetSolids(new Options(), false).Select(s => s.GetPlanarFace(XYZ.BasisZ, 0.01)).FirstOrDefault(f => f != null);
        }

        /// <summary>The curve of the element's analytical model; null without one.</summary>
        public static Curve GetAnalyticalCurve(this Element element)
        {
            return element.GetAnalyticalModel()?.GetCurve();
        }

        /// <summary>Starts a command: see RevitLinkUtils.InitApplication.</summary>
        public static Autodesk.Revit.UI.Result InitApplication(this Autodesk.Revit.UI.UIApplication app, bool ignoreTasksInProgress)
        {
            return RevitLinkUtils.InitApplication(app, ignoreTasksInProgress);
        }

        /// <summary>True while the steel add-on runs tasks on the document; false for no document.</summary>
        public static bool IsAnyTaskInProgress(this Document doc)
        {
            return TransactionManager.IsAnyTaskInProgress(doc);
        }

        /// <summary>The document's type for the object, found or created: see RevitSymbols.GetOrCreateSymbol.</summary>
        public static T GetOrCreateSymbol<T>(this Autodesk.Revit.UI.UIApplication app, Objects.RevitObject obj) where T : class
        {
            return RevitSymbols.GetOrCreateSymbol<T>(app, obj);
        }

        /// <summary>Every element of class T in the active document.</summary>
        public static List<T> GetElementsFromModel<T>(this Autodesk.Revit.UI.UIApplication app) where T : Element
        {
            return Autodesk.FamilyMapping.Utils.Utilities.GetElementsFromModel<T>(app);
        }

        /// <summary>
        /// The parameter holding the element's material: its structural material, else the first parameter whose
        /// value is a material of the document; null when it has none.
        /// </summary>
        public static Parameter GetMaterialParameter(this Element element)
        {
            if (element == null)
                return null;
            return element.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)
                   ?? element.Parameters.FirstOrDefault(p => p.StorageType == StorageType.ElementId && element.Document?.GetElement(p.AsElementId()) is Material);
        }

        /// <summary>The symbols shown after a value in a display unit; units not listed show the number alone.</summary>
        private static readonly Dictionary<DisplayUnitType, string> UnitSymbols = new Dictionary<DisplayUnitType, string>
        {
            { DisplayUnitType.DUT_METERS, " m" },
            { DisplayUnitType.DUT_CENTIMETERS, " cm" },
            { DisplayUnitType.DUT_MILLIMETERS, " mm" },
            { DisplayUnitType.DUT_DECIMAL_FEET, "'" },
            { DisplayUnitType.DUT_DECIMAL_INCHES, "\"" },
            { DisplayUnitType.DUT_DECIMAL_DEGREES, "\u00B0" }
        };

        /// <summary>A length of the exchange model (meters) as text in the document's length unit, to two decimals.</summary>
        public static string FormatLength(this double value, Document doc)
        {
            return Format(value.MeterToFeet(), UnitType.UT_Length, doc);
        }

        /// <summary>An angle in radians as text in the document's angle unit, to two decimals.</summary>
        public static string FormatAngle(this double value, Document doc)
        {
            return Format(value, UnitType.UT_Angle, doc);
        }

        /// <summary>The x and y of a point of the exchange model (meters) as lengths of the document, with the separator between.</summary>
        public static string Format2D(this XYZ point, Document doc, string separator)
        {
            return point.X.FormatLength(doc) + separator + point.Y.FormatLength(doc);
        }

        /// <summary>A value in the host's internal units as text in the unit the document shows values of that type in.</summary>
        private static string Format(double internalValue, UnitType unitType, Document doc)
        {
            DisplayUnitType unit = doc.GetUnits().GetFormatOptions(unitType).DisplayUnits;
            double value = Math.Round(UnitUtils.ConvertFromInternalUnits(internalValue, unit), 2);
            string symbol;
            UnitSymbols.TryGetValue(unit, out symbol);
            // Rounding may leave a negative zero, which would print as "-0".
            return (value == 0.0 ? 0.0 : value).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + symbol;
        }
    }
}
