/*
 * Builds the profile data for one column from its geometry and mapping info. It computes the
 * mirror flag and a combined rotation angle that depends on the column's direction, swaps the
 * cutbacks for columns drawn downward, and takes physical end points from ProfileHelper. The
 * result is returned unchanged by GetProfileData, or null if an input was null.
 */
using System;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Utils;
using Autodesk.FamilyMapping.FamilyProfile;

namespace BIMConnect.Utils
{
    public class GTCColumnProfileData : IFamilyProfileDataProvider
    {
        private FamilyProfileData _data;

        public GTCColumnProfileData(IGREXColumn column, IFamilyProfileInfo info)
        {
            if (column == null || info == null)
            {
                return;
            }

            _data = new FamilyProfileData();

            var start = column.CADStart.ToXYZ();
            var end = column.CADEnd.ToXYZ();

            // Same parity rule as for beams: mirrored when exactly one of the column flag and the
            // mapping flag is set.
            var isMirrored = (column.IsMirrored + Convert.ToInt32(info.IsMirror)) % 2 != 0;

            var offsetRotation = 0d;
            // A mirrored column gets a half-turn correction unless its start section is an
            // IGREXSectionType.
            if (column.SectionStart is IGREXSectionType)
            {
                // SectionType doesn't matter, profile is always normalized
                offsetRotation = 0;
            }
            else if (isMirrored)
            {
                offsetRotation = Math.PI;
            }

            var angle = RevitLinkUtils.GetRotation(column) - offsetRotation;
            var addAngle = info.Angle.ToRadians() + angle;
            // A column drawn top-down has its whole angle negated, mapping angle included.
            if (start.Z > end.Z)
            {
                addAngle *= -1;
            }

            // A column whose axis is not parallel to Z gets a further quarter turn subtracted.
            if (!start.Subtract(end).IsParallelTo(XYZ.BasisZ))
            {
                addAngle -= Math.PI/2.0;
            }

            addAngle %= 2.0*Math.PI;
            // Snaps values within 0.0001 of ±2π to 0. For example, 6.28315 becomes 0, since its
            // distance from 2π is about 3.5e-5.
            if (Math.Abs(Math.Abs(addAngle) - 2.0 * Math.PI) <= 0.0001)
            {
                // Fix lack of precision with double
                addAngle = 0;
            }

            var cutBackStart = column.CutBackStart;
            var cutBackEnd = column.CutBackEnd;
            // For a downward-drawn column the cutbacks are swapped, so each extension follows the
            // swapped orientation.
            if (start.Z > end.Z)
            {
                RevitLinkUtils.SwapValues(ref cutBackStart, ref cutBackEnd); // swap
            }
            var profileHelper = new ProfileHelper(column); 
            _data.Angle = addAngle;
            _data.IsMirrored = isMirrored;
            _data.Normal = column.Normal.ToXYZ();

            _data.StartExtension = (cutBackStart).MeterToFeet();
            _data.EndExtension = (cutBackEnd).MeterToFeet();

            _data.StartPoint = profileHelper.GetPhysStartPoint().ToXYZ().MeterToFeet();
            _data.EndPoint = profileHelper.GetPhysEndPoint().ToXYZ().MeterToFeet();

            // The reference axis is copied from the column without the angle-based rotation that
            // beams receive.
            _data.ReferenceAxis = (Autodesk.FamilyMapping.GeomRefAxis)column.ReferenceAxis;
        }

        public FamilyProfileData GetProfileData()
        {
            return _data;
        }
    }
}
