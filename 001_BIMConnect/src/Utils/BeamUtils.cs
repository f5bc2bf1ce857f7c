/*
 * Applies placement data from a FamilyProfileData or from explicit points to a Revit beam
 * FamilyInstance by writing its built-in parameters through ParameterUtils.SetParameterValue.
 * SetOptions chains level and end elevations, rotation, justification and mirroring in that order,
 * while releases and extensions are applied by their own calls. Every method starts with the same
 * guard: a null argument or an element that is not a beam makes it return silently, with no error
 * and nothing changed. The methods share no state, so each can also be called alone.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.FamilyProfile;
using Autodesk.FamilyMapping.Utils;

using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Geometry;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Profiles;

namespace BIMConnect.Utils
{
    public static class BeamUtils
    {
        /// <summary>
        /// The level step runs first because the end elevations it writes are offsets measured from
        /// the reference level it sets in the same step. Rotation, justification and mirroring do
        /// not depend on that level.
        /// </summary>
        public static void SetOptions(this FamilyInstance element, UIApplication app, FamilyProfileData data)
        {
            if (element == null || app == null || data == null || !element.IsBeam())
            {
                return;
            }
            SetLevels(element, app, data.StartPoint, data.EndPoint);
            SetRotation(element, data.Angle);
            SetJustifications(element, data);
            SetMirror(element, data);
        }

        public static void SetRotation(FamilyInstance element, double angle)
        {
            if (element == null || !element.IsBeam())
            {
                return;
            }
            // The angle is stored exactly as given, with no unit conversion here, so the caller
            // must already supply it in the units this Revit parameter holds.
            Parameter rotation = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
            ParameterUtils.SetParameterValue(ref rotation, angle);
        }

        public static void SetJustifications(FamilyInstance element, FamilyProfileData data)
        {
            if (element == null || data == null || !element.IsBeam())
            {
                return;
            }
            // Each of the five parameters is fetched and written on its own, so a missing
            // parameter on one family does not stop the others from being set.
            Parameter justificationOnYZ = null;
            Parameter justificationOnY = null;
            Parameter justificationOnZ = null;
            Parameter offsetOnY = null;
            Parameter offsetOnZ = null;

            justificationOnYZ = element.get_Parameter(BuiltInParameter.YZ_JUSTIFICATION);
            // Only the enum's numeric value reaches Revit, so the numbering of the justification
            // enums on FamilyProfileData must line up with the integer codes these parameters
            // accept.
            ParameterUtils.SetParameterValue(ref justificationOnYZ, (int)data.JustificationOnYZ);

            justificationOnY = element.get_Parameter(BuiltInParameter.Y_JUSTIFICATION);
            ParameterUtils.SetParameterValue(ref justificationOnY, (int)data.JustificationOnY);

            justificationOnZ = element.get_Parameter(BuiltInParameter.Z_JUSTIFICATION);
            ParameterUtils.SetParameterValue(ref justificationOnZ, (int)data.JustificationOnZ);

            offsetOnY = element.get_Parameter(BuiltInParameter.Y_OFFSET_VALUE);
            // The offsets are passed through unchanged, so they must already be in Revit's length
            // units.
            ParameterUtils.SetParameterValue(ref offsetOnY, data.OffsetOnY);

            offsetOnZ = element.get_Parameter(BuiltInParameter.Z_OFFSET_VALUE);
            ParameterUtils.SetParameterValue(ref offsetOnZ, data.OffsetOnZ);
        }

        public static void SetMirror(FamilyInstance element, FamilyProfileData options)
        {
            if (element == null || options == null || !element.IsBeam())
            {
                return;
            }
            // flipFacing toggles the current state, so calling this twice on a mirrored profile
            // flips the beam back. A profile that is not mirrored never unflips a beam that is
            // already flipped.
            if (options.IsMirrored && element.CanFlipFacing)
            {
                element.flipFacing();
            }
        }

        /// <summary>
        /// Unlike SetLevels, each end is measured against the level found for its own Z, and the
        /// reference level parameter is not touched. The two end offsets can therefore refer to
        /// different levels.
        /// </summary>
        public static void SetElevation(FamilyInstance element, UIApplication app, XYZ startPoint, XYZ endPoint)
        {
            if (element == null || app == null || startPoint == null || endPoint == null || !element.IsBeam())
            {
                return;
            }

            double elevation = 0.0;
            Parameter elevationParameter = null;

            var startLevel = RevitLevels.GetRevitLevel(app, startPoint.Z, startPoint.Z);

            if (startLevel != null)
            {
                // For example, a start Z of 3.5 with a level at 3.0 stores 0.5. If no level is
                // found, that end keeps its current value.
                elevation = startPoint.Z - startLevel.ProjectElevation;

                elevationParameter = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
                ParameterUtils.SetParameterValue(ref elevationParameter, elevation);
            }

            var endLevel = RevitLevels.GetRevitLevel(app, endPoint.Z, endPoint.Z);
            if (endLevel != null)
            {
                elevation = endPoint.Z - endLevel.ProjectElevation;

                elevationParameter = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);
                ParameterUtils.SetParameterValue(ref elevationParameter, elevation);
            }
        }

        /// <summary>
        /// The single reference level is chosen from the start point's Z, and both end offsets are
        /// computed against it. If no level is found, or the element has no reference level
        /// parameter, nothing is written at all.
        /// </summary>
        public static void SetLevels(FamilyInstance element, UIApplication app, XYZ startPoint, XYZ endPoint)
        {
            if (element == null || app == null || startPoint == null || endPoint == null || !element.IsBeam())
            {
                return;
            }
            var level = RevitLevels.GetRevitLevel(app, startPoint.Z, startPoint.Z);

            if (level != null)
            {
                var parameter = element.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                if (parameter != null)
                {
                    // The level id is written before the offsets so that they are stored relative
                    // to the same level they were computed from.
                    ParameterUtils.SetParameterValue(ref parameter, level.Id);
                    double heightOffset = 0.0;
                    heightOffset = startPoint.Z - level.ProjectElevation;
                    Parameter startElevation = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
                    ParameterUtils.SetParameterValue(ref startElevation, heightOffset);

                    // With a level at 3.0, a start Z of 3.5 and an end Z of 4.0, the ends get 0.5
                    // and 1.0, which gives a sloped beam.
                    heightOffset = endPoint.Z - level.ProjectElevation;
                    Parameter endElevation = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);
                    ParameterUtils.SetParameterValue(ref endElevation, heightOffset);
                }
            }
        }

        /// <summary>
        /// Releases are written to the beam's analytical model, not to the physical element. If
        /// there is no analytical model, nothing happens, and an end whose torsor is null keeps its
        /// current release settings.
        /// </summary>
        public static void SetReleases(this FamilyInstance element, GREXGeometryTorsor releaseStart, GREXGeometryTorsor releaseEnd)
        {
            if (element == null || !element.IsBeam())
            {
                return;
            }
            Parameter release = null;
            
            AnalyticalModel analyticalModel = element.GetAnalyticalModel();
            if (analyticalModel != null)
            {
                if (releaseStart != null)
                {
                    release = analyticalModel.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_RELEASE_TYPE);
                    if (release != null)
                    {
                        // The end's release type parameter is written before
                        // RevitReleases.SetReleasesToRevit is handed the torsor for that end.
                        release.Set(3);
                    }
                    RevitReleases.SetReleasesToRevit(analyticalModel, releaseStart, RevitReleases.ReleaseStart);
                }
                if (releaseEnd != null)
                {
                    release = analyticalModel.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_RELEASE_TYPE);
                    if (release != null)
                    {
                        release.Set(3);
                    }
                    RevitReleases.SetReleasesToRevit(analyticalModel, releaseEnd, RevitReleases.ReleaseEnd);
                }
            }
        }

        public static void SetExtensions(this FamilyInstance element, FamilyProfileData data)
        {
            if (element == null || data == null || !element.IsBeam())
            {
                return;
            }
            Parameter parameter = null;
            // An extension equal to zero under RevitLinkUtils.ISEQUAL is skipped, which leaves the
            // existing parameter as it is rather than resetting it.
            if (!RevitLinkUtils.ISEQUAL(data.StartExtension, 0.0))
            {
                parameter = element.get_Parameter(BuiltInParameter.START_EXTENSION);
                // The sign is inverted: a StartExtension of 0.2 becomes a START_EXTENSION of -0.2.
                ParameterUtils.SetParameterValue(ref parameter, -data.StartExtension);
            }
            if (!RevitLinkUtils.ISEQUAL(data.EndExtension, 0.0))
            {
                parameter = element.get_Parameter(BuiltInParameter.END_EXTENSION);
                ParameterUtils.SetParameterValue(ref parameter, -data.EndExtension);
            }
        }
    }
}
