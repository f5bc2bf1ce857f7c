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

        public static double FeetToMeter(this double value)
        {
            return value / FeetPerMeter;
        }

        public static Polyline3d MeterToMM(this Polyline3d polyline)
        {
            return polyline.TransformBy(new Matrix3d().SetToScaling(1000.0, new Point3d()));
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

        /// <summary>The outline of an exchange model surface, its points in order.</summary>
        public static Polyline3d ToPolyline(this IGREXSurface surface)
        {
            var polyline = new Polyline3d();
            for (int i = 0; i < surface.NbOfPoints; i++)
            {
                polyline.Append(surface.get_Point(i).ToPoint3d());
            }
            return polyline;
        }

        /// <summary>True when the two vectors are parallel or opposite: the sine of their angle is below the tolerance.</summary>
        public static bool IsParallelTo(this XYZ vector, XYZ other, double tolerance)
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
    }
}
