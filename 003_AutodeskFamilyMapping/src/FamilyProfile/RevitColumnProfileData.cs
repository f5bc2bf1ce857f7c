/*
 * Builds a FamilyProfileData for a column family instance. In dynamic mode it uses section
 * definition data that has a center curve; otherwise it uses the instance's own parameters and
 * location. Unlike the beam provider, the dynamic path fixes the reference axis at kContourCenter,
 * and the static path reads no justification or offsets.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB.Steel;

namespace Autodesk.FamilyMapping.FamilyProfile
{
    public class RevitColumnProfileData : IFamilyProfileDataProvider
    {
        private FamilyProfileData _data;

        public RevitColumnProfileData(Element element, Document doc, IFamilyProfileInfo info, bool isDynamic, bool bIgnoreCutbacks)
        {
            _data = new FamilyProfileData();

            if (element == null || info == null || !(element is FamilyInstance))
            {
                return;
            }

                // In case of dynamic segmentation.
            bool bRevitDynamic = false;

            if (isDynamic)
            {
                StructuralElementDefinitionData defData;
                StructuralSectionErrorCode error = StructuralSectionUtils.GetStructuralElementDefinitionData(doc, element.Id, out defData);
                // Column dynamic data depends on CenterCurve, and the end points come from it
                // rather than from Curve.
                if (StructuralSectionErrorCode.Success == error && defData != null && null != defData.CenterCurve)
                {
                    bRevitDynamic = true;

                    FamilyInstance rf = element as FamilyInstance;

                    _data.IsMirrored = defData.IsMirrored;
                    _data.Normal = defData.Normal;
                    _data.ReferenceAxis = GeomRefAxis.kContourCenter;

                    _data.StartPoint = defData.CenterCurve.GetEndPoint(0);
                    _data.EndPoint = defData.CenterCurve.GetEndPoint(1);

                    // Shortening is copied only when no steel element properties exist.
                    if( null == SteelElementProperties.GetSteelElementProperties(rf) )
                    {
                        // New dynamic structural family does not support extension parameters.
                        _data.StartExtension = defData.StartShortening;
                        _data.EndExtension = defData.EndShortening;
                    }
                }
            }

                // In case of static segmentation or the dynamic segmentation API is unable to return right data.
            if (!bRevitDynamic || !isDynamic)
            {
                FamilyInstance rf = element as FamilyInstance;

                // Instances that are not columns return here with the defaults.
                if (!rf.IsColumn())
                {
                    return;
                }

                // A mirrored column starts at π before the rotation is subtracted. Mirrored with
                // an info.Angle of 90, the result is π - π/2 = π/2; unmirrored, it is -π/2.
                double pre_angle = 0.0;
                if (rf.Mirrored)
                {
                    pre_angle = Math.PI;
                }
                double angle = pre_angle - info.Angle.ToRadians();
                angle = angle % (2.0 * Math.PI);
                _data.Angle = angle;

                // we need to retrieve angle cutbacks for the inclined column element
                if (!bIgnoreCutbacks && rf.IsSlantedColumn)
                {
                    // Only slanted columns read extensions, and unlike beams the values are used
                    // without negation; vertical columns keep 0.
                    Parameter parameter = rf.get_Parameter(BuiltInParameter.SLANTED_COLUMN_BASE_EXTENSION);
                    _data.StartExtension = parameter.GetParameterValue<double>();

                    parameter = rf.get_Parameter(BuiltInParameter.SLANTED_COLUMN_TOP_EXTENSION);
                    _data.EndExtension = parameter.GetParameterValue<double>();
                }

                // get the global coordinates of the column end locations
                XYZ ptStart, ptEnd;
                Utilities.GetEndPoints(rf, element.Document, out ptStart, out ptEnd);

                // Uses the same XOR of the instance and info mirror flags as the beam provider.
                _data.IsMirrored = (Convert.ToInt32(rf.Mirrored) + Convert.ToInt32(info.IsMirror)) % 2 != 0;

                // Uses the angle that already includes the π mirror term.
                _data.Normal = Utilities.GetNormalFromAngle(rf, doc, _data.Angle);

                _data.StartPoint = ptStart;
                _data.EndPoint = ptEnd;
            }
        }

        public FamilyProfileData GetProfileData()
        {
            return _data;
        }
    }
}
