// Stand-in for the host's steel add-on (RvtDwgAddon): how steel objects and host elements are tied. The host keeps,
// per element, the unique id of its steel object (SteelElementProperties); the add-on creates the host element of
// a new standalone steel object, and the steel member of a host beam or column that got fabrication information.
using System;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Profiles;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;

namespace RvtDwgAddon
{
    internal static class HostLink
    {
        private const double MillimetersPerFoot = 304.8;

        // Host categories of steel connection elements.
        private const int CategoryWelds = -2009046;
        private const int CategoryBolts = -2009041;
        private const int CategoryAnchors = -2009039;
        private const int CategoryPlates = -2009038;

        /// <summary>
        /// Plates (not the folds of a folded plate), bolt and anchor patterns and weld points stand
        /// alone in the host model; members, features and joints are tied to host elements the
        /// project makes.
        /// </summary>
        internal static bool NeedsHostElement(FilerObject filerObject)
        {
            bool standalone = (filerObject is Plate && !(filerObject is PlateFold)) || filerObject is ScrewBoltPattern || filerObject is WeldPattern;
            return standalone && SteelElementProperties.GetReference(filerObject.Database.Document.HostDocument, filerObject.GetUniqueId()) == null;
        }

        /// <summary>
        /// Adds an element of the matching steel connection category to the document (which must
        /// be modifiable) and links it to the steel object. A plate's element has a structural
        /// material, not yet set.
        /// </summary>
        internal static Element CreateHostElement(Document doc, FilerObject filerObject)
        {
            int category = filerObject is AnchorPattern ? CategoryAnchors
                : filerObject is ScrewBoltPattern ? CategoryBolts
                : filerObject is WeldPattern ? CategoryWelds
                : CategoryPlates;
            var element = doc.AddElement(new Element { Category = doc.Settings.Categories.get_Item((BuiltInCategory)category) });
            if (category == CategoryPlates)
            {
                element.AddParameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM.ToString(), StorageType.ElementId, BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
            }
            SteelElementProperties.AddToElement(element, filerObject.GetUniqueId(), true);
            return element;
        }

        /// <summary>
        /// The steel member of the family instance linked to the unique id: along its location
        /// curve, or of no length at its location point, in millimeters; its profile is named after
        /// the instance's family and type. Null for other elements.
        /// </summary>
        internal static FilerObject CreateForHostElement(Document doc, Guid uniqueId)
        {
            Reference reference = SteelElementProperties.GetReference(doc, uniqueId);
            var instance = reference == null ? null : doc.GetElement(reference) as FamilyInstance;
            if (instance == null)
            {
                return null;
            }
            Point3d start;
            Point3d end;
            if (instance.Location is LocationCurve locationCurve)
            {
                start = ToMillimeters(locationCurve.Curve.GetEndPoint(0));
                end = ToMillimeters(locationCurve.Curve.GetEndPoint(1));
            }
            else if (instance.Location is LocationPoint locationPoint)
            {
                start = ToMillimeters(locationPoint.Point);
                end = new Point3d(start);
            }
            else
            {
                return null;
            }
            var profile = new ProfileType(instance.Symbol.FamilyName + ProfileType.NameSeparator + instance.Symbol.Name, null);
            var beam = new Beam(start, end, UpwardNormal(end.Subtract(start)), profile);
            beam.SetUniqueId(uniqueId);
            beam.WriteToDb();
            return beam;
        }

        /// <summary>
        /// World Z made square to the axis; world X for vertical or zero axes.
        /// </summary>
        private static Vector3d UpwardNormal(Vector3d axis)
        {
            Vector3d unit = new Vector3d(axis).Normalize();
            if (unit.IsZeroLength() || unit.IsParallelTo(Vector3d.kZAxis))
            {
                return Vector3d.kXAxis;
            }
            Vector3d z = Vector3d.kZAxis;
            return (z - unit * z.DotProduct(unit)).Normalize();
        }

        private static Point3d ToMillimeters(XYZ point)
        {
            return new Point3d(point.X * MillimetersPerFoot, point.Y * MillimetersPerFoot, point.Z * MillimetersPerFoot);
        }
    }
}
