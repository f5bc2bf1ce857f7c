/*
 * Holds one structural member's placement profile: justification, offsets, end extensions,
 * rotation, mirroring and end points. The beam and column providers fill it in, and callers get it
 * back through GetProfileData.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.FamilyMapping.FamilyProfile
{
    public class FamilyProfileData
    {
        /// <summary>
        /// The defaults describe an unrotated, unmirrored member justified at its origin, with no
        /// offsets or extensions. MidPoint stays null until a provider sets it, so readers must
        /// allow for null.
        /// </summary>
        public FamilyProfileData()
        {
            JustificationOnY = YJustification.Origin;
            JustificationOnZ = ZJustification.Origin;
            JustificationOnYZ = YZJustificationOption.Uniform;
            ReferenceAxis = GeomRefAxis.kSysSys;

            OffsetOnY = 0.0;
            OffsetOnZ = 0.0;

            StartExtension = 0.0;
            EndExtension = 0.0;

            Angle = 0.0;
            IsMirrored = false;

            Normal = new XYZ();
            StartPoint = new XYZ();
            EndPoint = new XYZ();
            MidPoint = null;
        }

        public YZJustificationOption JustificationOnYZ { get; set; }
        public YJustification JustificationOnY { get; set; }
        public ZJustification JustificationOnZ { get; set; }
        public GeomRefAxis ReferenceAxis { get; set; }

        public double OffsetOnY { get; set; }
        public double OffsetOnZ { get; set; }

        public double StartExtension { get; set; }
        public double EndExtension { get; set; }
 
        public double Angle { get; set; }
        public bool IsMirrored { get; set; }

        public XYZ Normal { get; set; }
        public XYZ StartPoint { get; set; }
        public XYZ EndPoint { get; set; }
        public XYZ MidPoint { get; set; }  
    }
}
