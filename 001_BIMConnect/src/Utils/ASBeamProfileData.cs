using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.FamilyProfile;
using Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Placement of a steel beam read from the beam itself: its physical axis (millimetres) in
    /// feet, the Z axis of its start coordinate system as normal, and its cross-section mirror.
    /// The physical axis already runs through the section's system point and over the real
    /// length, so the reference axis is kSysSys and offsets and extensions stay 0.
    /// </summary>
    public class ASBeamProfileData : IFamilyProfileDataProvider
    {
        private FamilyProfileData m_Data;

        public ASBeamProfileData(Beam beam)
        {
            // With a null beam, m_Data stays null and GetProfileData returns null.
            if (null == beam)
            {
                return;
            }

            m_Data = new FamilyProfileData();

            Matrix3d physCSStart = beam.PhysCSStart;
            Matrix3d physCSEnd = beam.PhysCSEnd;

            m_Data.StartPoint = physCSStart.GetOrigin().MMToFeet().ToXYZ();
            m_Data.EndPoint = physCSEnd.GetOrigin().MMToFeet().ToXYZ();
            // The normal is a direction, so it is not scaled.
            m_Data.Normal = physCSStart.GetZ().ToXYZ();
            m_Data.IsMirrored = beam.IsCrossSectionMirrored;
            m_Data.ReferenceAxis = GeomRefAxis.kSysSys;

            SetMidPoint(beam);
        }

        public FamilyProfileData GetProfileData()
        {
            return m_Data;
        }

        /// <summary>
        /// Only a curved axis gives a midpoint: the point halfway along the arc, on the physical
        /// axis. A straight beam keeps MidPoint null.
        /// </summary>
        private void SetMidPoint(Beam beam)
        {
            Curve3d curve = null;
            beam.GetSystemlineCurve(ref curve, true, true);
            if (curve == null || curve.GetType() != Curve3d.EntityType.kCircArc3d)
            {
                return;
            }

            // The system line is moved onto the physical axis, as the start and end points are.
            Curve3d physCurve;
            curve.Get3dOffset(beam.GetCurrentSys2PhysOffset3d(), out physCurve);
            if (physCurve != null)
            {
                curve = physCurve;
            }

            Point3d start, end;
            if (!curve.HasStartPoint(out start) || !curve.HasEndPoint(out end))
            {
                return;
            }

            double midParam = (curve.GetParamOf(start) + curve.GetParamOf(end)) / 2.0;
            m_Data.MidPoint = curve.EvalPoint(midParam).MMToFeet().ToXYZ();
        }
    }
}
