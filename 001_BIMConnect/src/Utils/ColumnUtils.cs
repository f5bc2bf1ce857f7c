/*
 * Copies placement data from a mapped family profile onto a Revit structural column: base and top
 * levels with offsets, rotation, end extensions and analytical end releases. Each setter returns
 * early unless the element is a column. SetOptions runs SetLevels before SetRotation. On a
 * vertical column, SetExtensions adds to whatever base and top offsets are already stored, so the
 * result builds on what SetLevels left there, and a second call shifts them again. Slanted columns
 * use their own bend-angle and extension parameters instead.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;


namespace BIMConnect.Utils
{

    public class ColumnUtils
    {
        #region Setters
        public static void SetOptions(FamilyInstance element, UIApplication app, Autodesk.FamilyMapping.FamilyProfile.FamilyProfileData data)
        {
            if (element == null || data == null || !element.IsColumn()) return;

            SetLevels(element, app, data.StartPoint, data.EndPoint);
            SetRotation(element, data.Angle);
        }

        public static void SetRotation(FamilyInstance element, double angle)
        {
            if (element == null || !element.IsColumn()) return;

            // A slanted column keeps its rotation in the bend-direction angle parameter, which is
            // set to the given angle without changing its sign.
            if (element.IsSlantedColumn)
            {
                var param = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
                param.SetParameterValue<double>(angle);
            }
            else
            {
                if (element.Location != null && element.Location is Autodesk.Revit.DB.LocationPoint)
                {
                    Autodesk.Revit.DB.LocationPoint locPoint = element.Location as Autodesk.Revit.DB.LocationPoint;

                    Autodesk.Revit.DB.XYZ startPoint, endPoint;
                    element.GetEndPoints(out startPoint, out endPoint);

                    // The rotation axis runs from the column's start point to its end point, so
                    // the column turns about its own length.
                    Autodesk.Revit.DB.Line axis = Autodesk.Revit.DB.Line.CreateBound(startPoint, endPoint);
                    // Rotate adds to the current rotation, so this is the step from the present
                    // Rotation to the negated target. For example, angle π/2 with a current
                    // Rotation of π/4 gives -3π/4, which leaves the column at -π/2. The C#
                    // remainder keeps the sign of the dividend.
                    double angleToRotate = (angle * -1 - locPoint.Rotation) % (2 * Math.PI);
                    locPoint.Rotate(axis, angleToRotate);
                }
            }
        }

        public static void SetLevels(FamilyInstance element, UIApplication app, XYZ startPoint, XYZ endPoint)
        {
            if (element == null || app == null || startPoint == null || endPoint == null || !element.IsColumn()) return;

            var offset = 0.0;
            Parameter param = null;
            // The base level is picked from the start point's elevation. If no level is found, the
            // base is left unchanged, but the top is still processed.
            var level = RevitLevels.GetRevitLevel(app, startPoint.Z);
            if (level != null)
            {
                param = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                if (param != null)
                {
                    param.SetParameterValue<ElementId>(level.Id);
                    // The offset is measured from the level's project elevation: a start Z of 10.5
                    // on a level at 10.0 gives a base offset of 0.5.
                    offset = startPoint.Z - level.ProjectElevation;
                    param = element.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM);
                    param.SetParameterValue<double>(offset);
                }
            }
            // The top level is found separately from the end point's elevation, so the base and
            // top can land on different levels.
            var level2 = RevitLevels.GetRevitLevel(app, endPoint.Z);
            if (level2 != null)
            {
                param = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                if (param != null)
                {
                    param.SetParameterValue<ElementId>(level2.Id);
                    offset = endPoint.Z - level2.ProjectElevation;
                    param = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                    param.SetParameterValue<double>(offset);
                }
            }
        }

        public static void SetReleases(FamilyInstance element, GREXGeometryTorsor releaseStart, GREXGeometryTorsor releaseEnd)
        {
            if (element == null || !element.IsColumn()) return;

            // Releases go onto the column's analytical model. If there is no analytical model,
            // nothing changes.
            AnalyticalModel analyticalModel = element.GetAnalyticalModel();
            if (analyticalModel != null)
            {
                Parameter param = null;
                if (releaseStart != null)
                {
                    // The start torsor is written to the top end. Its end condition is set to
                    // STROD_END_UFFIXED before the separate releases are applied through
                    // ReleaseTop.
                    param = analyticalModel.get_Parameter(BuiltInParameter.SLAB_ROD_END_CONDITION_TOP);
                    if (param != null)
                    {
                        param.Set((int)STROD_END_CONDITIONS.STROD_END_UFFIXED);
                    }
                    RevitReleases.SetReleasesToRevit(analyticalModel, releaseStart, RevitReleases.ReleaseTop);
                }
                if (releaseEnd != null)
                {
                    // The end torsor is written the same way to the bottom end condition and
                    // ReleaseBottom.
                    param = analyticalModel.get_Parameter(BuiltInParameter.SLAB_ROD_END_CONDITION_BOTTOM);
                    if (param != null)
                    {
                        param.Set((int)STROD_END_CONDITIONS.STROD_END_UFFIXED);
                    }
                    RevitReleases.SetReleasesToRevit(analyticalModel, releaseEnd, RevitReleases.ReleaseBottom);
                }
            }
        }

        public static void SetExtensions(FamilyInstance element, Autodesk.FamilyMapping.FamilyProfile.FamilyProfileData data)
        {
            if (element == null || data == null || !element.IsColumn()) return;

            Parameter param = null;

            if (element.IsSlantedColumn)
            {
                // An extension that ISEQUAL judges to be zero leaves its parameter alone.
                if (!RevitLinkUtils.ISEQUAL(data.StartExtension, 0.0))
                {
                    param = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEGIN_EXTENSION);                    
                    // A slanted column takes the extension negated: a StartExtension of 0.3 sets
                    // the begin extension to -0.3.
                    param.SetParameterValue<double>(-data.StartExtension);
                }
                if (!RevitLinkUtils.ISEQUAL(data.EndExtension, 0.0))
                {
                    param = element.get_Parameter(BuiltInParameter.STRUCTURAL_END_EXTENSION);                    
                    param.SetParameterValue<double>(-data.EndExtension);
                }
            }
            else
            {
                if (!RevitLinkUtils.ISEQUAL(data.StartExtension, 0.0))
                {
                    param = element.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM);
                    // A vertical column shows extensions as level offsets. The base offset rises
                    // by StartExtension, so 0.5 with 0.2 gives 0.7.
                    param.SetParameterValue<double>(param.AsDouble() + data.StartExtension);
                }
                if (!RevitLinkUtils.ISEQUAL(data.EndExtension, 0.0))
                {
                    param = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                    // The top offset drops by EndExtension, so 1.0 with 0.2 gives 0.8. Positive
                    // extensions therefore shorten the column at both ends.
                    param.SetParameterValue<double>(param.AsDouble() - data.EndExtension);
                }
            }
        }
        #endregion
    }
}
