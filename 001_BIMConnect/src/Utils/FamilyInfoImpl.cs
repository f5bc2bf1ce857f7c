/*
 * Works out the rotation, mirror flag and center-origin offsets of a section family profile and
 * exposes them through the IFamilyProfileInfo properties. All work happens in the constructor. For
 * a non-dynamic section it either reads rotation and mirror from the mapping data (old-style
 * mapping) or picks a fixed column angle from the section class, and then derives the offsets from
 * the profile extents. A dynamic section leaves every value at its default: angle 0, not mirrored,
 * no record, offsets 0.
 */
using Autodesk.FamilyMapping.FamilyProfile;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Mapping;
using System;

namespace BIMConnect.Utils
{
    public class FamilyInfoImpl : IFamilyProfileInfo
    {
        #region Constructors

        public FamilyInfoImpl(SyncObjectType type, string standard, string name, string sectionClass, 
            bool hasSectionNameKey, bool isDynamic = false)
        {
            _isMirror = 0;
            HasRecord = false;
            IsOldFamily = false;

            if (!isDynamic)
            {
                // The old-style path is taken when the section has no section-name key or the
                // standard/name pair is an old section mapping. HasRecord reports whether the
                // mapping data held rotation and mirror values.
                if (!hasSectionNameKey || RevitLinkUtils.IsOldSectionMapping(standard, name))
                {
                    IsOldFamily = true;

                    // get rotation and isMirror values from XML
                    HasRecord = MappingUtils.GetRotationAndMirror(standard, type, out _angle, out _isMirror);

                    // A column with no recorded rotation falls back to -90 degrees; other types
                    // keep whatever angle the lookup produced.
                    if (!HasRecord && type == SyncObjectType.Column)
                        _angle = -90.0;

                }
                else if (type == SyncObjectType.Column)
                {
                    // Newer mappings rotate a column by +90 degrees only for section classes "W"
                    // and "T". Every other class, for example "HSS", gets -90. Non-column types
                    // keep angle 0.
                    if (sectionClass == "W" || sectionClass == "T")
                    {
                        _angle = 90.0;
                    }
                    else
                    {
                        _angle = -90.0;
                    }
                }

                // Offsets are computed on both mapping paths, so old families get them too.
                CalculateOffsets(standard, name);
            }
        }


        #endregion
        #region Helper

        /// <summary>
        /// If the mapping has no internal name for the section, both offsets stay 0. The native
        /// call returns the profile extents in millimetres, and each one is divided by 1000 and
        /// converted to feet.
        /// </summary>
        private void CalculateOffsets(string sectionStandard, string sectionName)
        {
            // get the internal name from mappings
            MappingUtils.GetSectionInternalName(sectionStandard, sectionName, out string sectionInternalName);
            // and offsets (if they are necessary)
            if (!String.IsNullOrEmpty(sectionInternalName))
            {
                double xInsMinGlobal = 0;
                double xInsMaxGlobal = 0;
                double yInsMinGlobal = 0;
                double yInsMaxGlobal = 0;

                NativeMethods.GetProfileInformation(sectionInternalName, ref xInsMinGlobal, ref xInsMaxGlobal,
                    ref yInsMinGlobal, ref yInsMaxGlobal);

                // mm to feet
                xInsMinGlobal = ExtensionMethods.MeterToFeet(xInsMinGlobal / 1000.0);
                xInsMaxGlobal = ExtensionMethods.MeterToFeet(xInsMaxGlobal / 1000.0);
                yInsMinGlobal = ExtensionMethods.MeterToFeet(yInsMinGlobal / 1000.0);
                yInsMaxGlobal = ExtensionMethods.MeterToFeet(yInsMaxGlobal / 1000.0);

                // Each offset is half of one y extent minus one x extent, all in feet, so they are
                // in the same units as the Revit model.
                OffsetYCenterOrigin = yInsMaxGlobal / 2.0 - xInsMinGlobal;
                OffsetZCenterOrigin = yInsMinGlobal / 2.0 - xInsMaxGlobal;

            }
            
        }
        #endregion Helper

        #region IFamilyProfileInfo
        public double Angle
        {
            get  { return _angle;}
        }

        public bool HasRecord { get; }

        public bool IsMirror
        {
            // Any nonzero value read from the mapping counts as mirrored.
            get { return Convert.ToBoolean(_isMirror); }
        }

        public bool IsOldFamily { get;}

        public double OffsetYCenterOrigin {get; private set;}

        public double OffsetZCenterOrigin { get; private set;}
        #endregion IFamilyProfileInfo

        private int _isMirror;
        private readonly double _angle;
       
    }
}
