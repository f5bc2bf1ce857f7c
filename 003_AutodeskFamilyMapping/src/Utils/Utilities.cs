using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace Autodesk.FamilyMapping.Utils
{
    public static class Utilities
    {
        /// <summary>Default tolerance of ISEQUAL.</summary>
        private const double Tolerance = 1e-9;

        /// <summary>Every element of class T in the active document; none without one.</summary>
        public static List<T> GetElementsFromModel<T>(UIApplication app) where T : Element
        {
            var doc = app?.ActiveUIDocument?.Document;
            return doc == null ? new List<T>() : GetElementsFromModel<T>(doc);
        }

        public static List<T> GetElementsFromModel<T>(Document doc) where T : Element
        {
            return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();
        }

        /// <summary>True when the two values differ by no more than the tolerance.</summary>
        public static bool ISEQUAL(this double first, double second, double tolerance = Tolerance)
        {
            return Math.Abs(first - second) <= tolerance;
        }

        public static double ToRadians(this double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>A structural framing instance.</summary>
        public static bool IsBeam(this FamilyInstance instance)
        {
            return IsOfCategory(instance, BuiltInCategory.OST_StructuralFraming);
        }

        /// <summary>A structural column instance, vertical or slanted.</summary>
        public static bool IsColumn(this FamilyInstance instance)
        {
            return IsOfCategory(instance, BuiltInCategory.OST_StructuralColumns);
        }

        /// <summary>
        /// The reference axis of the section grid (GeomRefAxis) that a host justification stands for: Top, Center
        /// or Origin, Bottom give the upper, middle and lower row; Left, Center or Origin, Right the left, middle and
        /// right column, swapped when the member is mirrored. Origin across and Center upright is the contour
        /// center.
        /// </summary>
        public static GeomRefAxis ConvertToGeomRefAxis(bool isMirrored, YJustification yJustification, ZJustification zJustification)
        {
            if (yJustification == YJustification.Origin && zJustification == ZJustification.Center)
                return GeomRefAxis.kContourCenter;

            int row = zJustification == ZJustification.Top ? 0 : zJustification == ZJustification.Bottom ? 2 : 1;
            int column = 1;
            if (yJustification == YJustification.Left)
                column = isMirrored ? 2 : 0;
            else if (yJustification == YJustification.Right)
                column = isMirrored ? 0 : 2;
            return (GeomRefAxis)(row * 3 + column);
        }

        /// <summary>
        /// Turns a reference axis of the section grid with the section: each quarter turn of the angle (in
        /// degrees) moves it one place clockwise around the middle, e.g. 90 takes kUpperLeft to kUpperRight and
        /// kUpperSys to kMidRight. Angles that are not a whole number of quarter turns, the middle and the contour
        /// center leave it as it is.
        /// </summary>
        public static void RotateReferenceAxis(double angle, ref GeomRefAxis axis)
        {
            if (axis == GeomRefAxis.kSysSys || axis == GeomRefAxis.kContourCenter)
                return;
            double quarters = angle / 90.0;
            if (!ISEQUAL(quarters, Math.Round(quarters), 1e-6))
                return;
            int turns = (((int)Math.Round(quarters)) % 4 + 4) % 4;

            // Grid position relative to the middle: x to the right, y upwards.
            int index = (int)axis;
            int x = index % 3 - 1;
            int y = 1 - index / 3;
            for (int i = 0; i < turns; i++)
            {
                int turnedX = y;
                y = -x;
                x = turnedX;
            }
            axis = (GeomRefAxis)((1 - y) * 3 + (x + 1));
        }

        /// <summary>
        /// The physical end points of a beam or column: the ends of its location curve, or for a column placed by
        /// a point the point at the heights of its base and top (level elevation plus offset). Both are the origin
        /// for an instance without location.
        /// </summary>
        public static void GetEndPoints(FamilyInstance instance, Document doc, out XYZ startPoint, out XYZ endPoint)
        {
            startPoint = new XYZ();
            endPoint = new XYZ();
            if (instance == null)
                return;

            if (instance.Location is LocationCurve)
            {
                var curve = (instance.Location as LocationCurve).Curve;
                startPoint = curve.GetEndPoint(0);
                endPoint = curve.GetEndPoint(1);
            }
            else if (instance.Location is LocationPoint)
            {
                var point = (instance.Location as LocationPoint).Point;
                double baseZ = LevelHeight(instance, doc ?? instance.Document, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM,
                                           BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, point.Z);
                double topZ = LevelHeight(instance, doc ?? instance.Document, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM,
                                          BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, baseZ);
                startPoint = new XYZ(point.X, point.Y, baseZ);
                endPoint = new XYZ(point.X, point.Y, topZ);
            }
        }

        public static void GetEndPoints(this FamilyInstance instance, out XYZ startPoint, out XYZ endPoint)
        {
            GetEndPoints(instance, instance?.Document, out startPoint, out endPoint);
        }

        /// <summary>The middle of a curved member's location arc; null for a straight member.</summary>
        public static XYZ GetMidPoint(FamilyInstance instance)
        {
            var location = instance?.Location as LocationCurve;
            if (location == null || !(location.Curve is Arc))
                return null;
            return location.Curve.Evaluate(0.5, true);
        }

        /// <summary>
        /// The upward direction of a member's section, turned by the member's own rotation and the given angle (in
        /// radians) counter-clockwise around the member axis taken from end to start. Unturned it is the global Z
        /// made square to the axis, or the global X for a vertical member.
        /// </summary>
        public static XYZ GetNormalFromAngle(FamilyInstance instance, Document doc, double angle)
        {
            XYZ startPoint, endPoint;
            GetEndPoints(instance, doc, out startPoint, out endPoint);
            var direction = startPoint.Subtract(endPoint).Normalize();
            if (direction.IsZeroLength())
                return XYZ.BasisZ;

            var reference = direction.CrossProduct(XYZ.BasisZ).CrossProduct(direction);
            if (reference.GetLength() < 1e-8)
                reference = XYZ.BasisX;
            reference = reference.Normalize();

            double total = OwnRotation(instance) + angle;
            return reference.Multiply(Math.Cos(total)).Add(direction.CrossProduct(reference).Multiply(Math.Sin(total))).Normalize();
        }

        /// <summary>
        /// The turn the instance itself carries: the cross-section rotation of beams and slanted columns, and the
        /// location rotation of a vertical column, which runs the other way.
        /// </summary>
        private static double OwnRotation(FamilyInstance instance)
        {
            if (instance.Location is LocationPoint && !instance.IsSlantedColumn)
                return -(instance.Location as LocationPoint).Rotation;
            var parameter = instance.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
            return parameter.GetParameterValue<double>();
        }

        private static double LevelHeight(FamilyInstance instance, Document doc, BuiltInParameter levelParameter,
                                          BuiltInParameter offsetParameter, double withoutLevel)
        {
            var levelId = instance.get_Parameter(levelParameter).GetParameterValue<ElementId>();
            var level = doc == null || levelId == null ? null : doc.GetElement(levelId) as Level;
            if (level == null)
                return withoutLevel;
            return level.ProjectElevation + instance.get_Parameter(offsetParameter).GetParameterValue<double>();
        }

        private static bool IsOfCategory(Element element, BuiltInCategory category)
        {
            return element?.Category != null && element.Category.Id.IntegerValue == (int)category;
        }
    }
}
