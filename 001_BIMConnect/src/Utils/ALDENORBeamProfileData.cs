/*
 * Builds the profile data for one beam and its mapping info, all in a single FamilyProfileData
 * exposed through GetProfileData. The constructor sets the mirror flag and normal, then fills the
 * reference axis, angle, offsets with justifications, and extensions. Lengths read from the beam
 * are converted from meters to feet.
 */
using System;
using Autodesk.Revit.DB.Structure;
using Autodesk.FamilyMapping.FamilyProfile;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Utils;
using Autodesk.FamilyMapping;

namespace BIMConnect.Utils
{
    public class GTCBeamProfileData : IFamilyProfileDataProvider
    {
        /// <summary>
        /// Stays null when the constructor gets a null beam or info, so GetProfileData then returns
        /// null.
        /// </summary>
        private FamilyProfileData m_Data;

        public GTCBeamProfileData(IGREXBeam beam, IFamilyProfileInfo info)
        {
            if (null == beam || null == info)
            {
                return;
            }

            m_Data = new FamilyProfileData();
            // Mirroring is the parity of both flags. For example, beam IsMirrored 1 plus info
            // IsMirror true gives 2 % 2 = 0, so the result is not mirrored. Either flag alone
            // gives mirrored.
            m_Data.IsMirrored = (beam.IsMirrored + Convert.ToInt32(info.IsMirror))%2 != 0;
            m_Data.Normal = beam.Normal.ToXYZ();

            // SetRefAxis must run before SetOffsetsAndJustifications, because the justifications
            // are derived from m_Data.ReferenceAxis.
            SetRefAxis(beam, info);
            SetAngle(beam, info);
            SetOffsetsAndJustifications(beam, info);
            SetExtensions(beam);
        }

        public FamilyProfileData GetProfileData()
        {
            return m_Data;
        }

        private void SetAngle(IGREXBeam beam, IFamilyProfileInfo info)
        {
            // The beam's own rotation and the mapping angle are summed in radians; info.Angle is
            // in degrees.
            double angle = RevitLinkUtils.GetRotation(beam) + info.Angle.ToRadians();
            var start = beam.CADStart.ToXYZ();
            var end = beam.CADEnd.ToXYZ();
            if (beam.IsVertical())
            {
                // A vertical beam drawn upward, with its start below its end, gets a half turn
                // subtracted from its angle.
                if (start.Z < end.Z)
                {
                    angle -= Math.PI;
                }
            }

            // C# % keeps the sign of the dividend, so the angle ends up in (-2π, 2π), not [0, 2π).
            // For example, -π stays -π.
            angle %= (2.0*Math.PI);
            m_Data.Angle = angle;
            
            m_Data.StartPoint = beam.CADStart.ToXYZ().MeterToFeet();
            m_Data.EndPoint = beam.CADEnd.ToXYZ().MeterToFeet();

            var midPoint = RevitLinkUtils.GetMidPoint(beam);
            // MidPoint is left unset when the beam yields no midpoint.
            if (midPoint != null)
                m_Data.MidPoint = midPoint.MeterToFeet();
        }

        private void SetOffsetsAndJustifications(IGREXBeam beam, IFamilyProfileInfo info)
        {
            IGREXObject4 beamObject = beam as IGREXObject4;

            // Read the reference offsets from the beam.
            m_Data.OffsetOnY = beamObject.OffsetOnX.MeterToFeet();
            // The beam's X offset feeds the profile's Y offset, and its Y offset feeds the
            // profile's Z offset.
            m_Data.OffsetOnZ = beamObject.OffsetOnY.MeterToFeet();

            // fix reference offsets
            if (info.HasRecord == false)
            {
                // Without a mapping record the Y offset changes sign; otherwise a mirrored profile
                // (beam or mapping mirrored, not both) flips the Z offset.
                m_Data.OffsetOnY *=  -1.0d;
            }
            else if (m_Data.IsMirrored)
            {
                m_Data.OffsetOnZ *=  -1.0d;
            }

            // Convert Ref Axis to Justification.
            YJustification YJustification;
            ZJustification ZJustification;
            // The justification depends on both the final mirror flag and the reference axis
            // already rotated by SetRefAxis.
            RevitLinkUtils.ConvertRefAxis2Justification(m_Data.IsMirrored, m_Data.ReferenceAxis, out YJustification, out ZJustification);
            m_Data.JustificationOnY = YJustification;
            m_Data.JustificationOnZ = ZJustification;
        }

        private void SetRefAxis(IGREXBeam beam, IFamilyProfileInfo info)
        {
            GeomRefAxis axis = (GeomRefAxis)beam.ReferenceAxis;
            // Only mapping angles of 90, 180 or 270 degrees, within 1e-9, rotate the reference
            // axis. Any other angle, such as 45 or 0, keeps the beam's axis.
            if (RevitLinkUtils.ISEQUAL(info.Angle, 90, 1e-9) ||
                RevitLinkUtils.ISEQUAL(info.Angle, 180, 1e-9) ||
                RevitLinkUtils.ISEQUAL(info.Angle, 270, 1e-9))
            {
                Utilities.RotateReferenceAxis(info.Angle, ref axis);
            }

            m_Data.ReferenceAxis = axis;
        }

        private void SetExtensions(IGREXBeam beam)
        {
            // The beam's start and end cutbacks are stored as the profile's extensions, in feet.
            m_Data.StartExtension = beam.CutBackStart.MeterToFeet();
            m_Data.EndExtension = beam.CutBackEnd.MeterToFeet();
        }
    }
}
