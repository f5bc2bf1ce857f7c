/*
 * Declares the contract for objects that produce a FamilyProfileData, and the per-instance values
 * the providers read to build it: mirror flags, a rotation angle in degrees and the center-origin
 * offsets.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.FamilyMapping.FamilyProfile
{
    public interface IFamilyProfileDataProvider
    {
        FamilyProfileData GetProfileData();
    }

    public interface IFamilyProfileInfo
    {
        bool IsMirror { get; }
        bool IsOldFamily { get; }
        bool HasRecord { get; }
        double Angle { get; }
        double OffsetYCenterOrigin { get; }
        double OffsetZCenterOrigin { get; }
    }
}
