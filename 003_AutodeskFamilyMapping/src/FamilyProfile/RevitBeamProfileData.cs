/*
 * Builds a FamilyProfileData for a beam family instance. In dynamic mode it uses Revit's
 * structural section definition data, provided that data has a curve; otherwise it reads the
 * instance's built-in justification, offset and extension parameters. The constructor does all the
 * work and stores the result, and GetProfileData only returns it. Both paths derive a GeomRefAxis
 * from the Y and Z justification and rotate it for quarter-turn angles. A null element or info, or
 * an element that is not a FamilyInstance, leaves the defaults in place.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Autodesk.Revit.UI;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB.Steel;

namespace Autodesk.FamilyMapping.FamilyProfile
{
    public class RevitBeamProfileData : IFamilyProfileDataProvider
    {
        /// <summary>
        /// The constructor fills this once, and GetProfileData returns the same object, so a caller
        /// that modifies it changes what later calls return.
        /// </summary>
        private FamilyProfileData _data;

        public RevitBeamProfileData(Element element, Document doc, IFamilyProfileInfo info, bool isDynamic, bool bIgnoreCutbacks)
        {
            _data = new FamilyProfileData();

            // Returns with the default profile, rather than throwing, when there is nothing usable
            // to read.
            if (element == null || info == null || !(element is FamilyInstance))
            {
                return;
            }

            // In case of dynamic segmentation.
            bool bRevitDynamic = false;

            // bRevitDynamic records whether the section definition data was usable. If it was not,
            // the static path below runs even in dynamic mode.
            if (isDynamic)
            {
                StructuralElementDefinitionData defData;
                StructuralSectionErrorCode error = StructuralSectionUtils.GetStructuralElementDefinitionData(doc, element.Id, out defData);
                // The dynamic path is taken only when the lookup succeeds and yields a curve; any
                // other error code falls through to parameter reading.
                if (StructuralSectionErrorCode.Success == error && defData != null && null != defData.Curve)
                {
                    bRevitDynamic = true;

                    SteelElementProperties steelElementProperties = SteelElementProperties.GetSteelElementProperties(element as FamilyInstance);

                    // Since Revit returns flipped YJustification for structural framings, we also need to consider mirror here.
                    int iMirrorFactor = defData.IsMirrored && steelElementProperties != null ? -1 : 1;

                    // For a mirrored steel element the mirror factor is -1, so Normal and the Z
                    // offset are negated. Non-steel or unmirrored elements keep a factor of 1.
                    _data.IsMirrored = defData.IsMirrored;
                    _data.Normal = defData.Normal * iMirrorFactor;
                    _data.StartPoint = defData.Curve.GetEndPoint(0);
                    _data.EndPoint = defData.Curve.GetEndPoint(1);

                    // Only an arc center curve gets a midpoint, sampled at normalized parameter
                    // 0.5 of Curve; straight members keep MidPoint null.
                    if (defData.CenterCurve is Arc)
                    {
                        _data.MidPoint = defData.Curve.Evaluate(0.5, true);
                    }

                    GeomRefAxis ga = Utilities.ConvertToGeomRefAxis(defData.IsMirrored, defData.YJust, defData.ZJust);
                    // Uses a tolerance of 0.0001 degrees, and only quarter turns rotate the
                    // reference axis. At 45 degrees, for example, the justification-derived axis
                    // stays unchanged.
                    if (Utilities.ISEQUAL(info.Angle, 90.0, 0.0001) ||
                            Utilities.ISEQUAL(info.Angle, 180.0, 0.0001) ||
                            Utilities.ISEQUAL(info.Angle, 270.0, 0.0001))
                    {
                        Utilities.RotateReferenceAxis(info.Angle, ref ga);
                    }

                    _data.ReferenceAxis = ga;
                    _data.OffsetOnY = defData.YOffset;
                    _data.OffsetOnZ = defData.ZOffset * iMirrorFactor;

                    // Shortening values are copied only for non-steel elements; steel elements
                    // keep the zero defaults.
                    if (steelElementProperties == null)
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
                FamilyInstance fi = element as FamilyInstance;
                
                // Instances that are not beams return here. Nothing has been set on this branch
                // yet, so the profile keeps its defaults.
                if (!fi.IsBeam())
                {
                   return;
                }

                // The angle is converted to radians, negated and reduced modulo 2π. An info.Angle
                // of 90 gives about -1.5708, and 450 gives the same value, because % keeps the
                // sign of the dividend.
                _data.Angle = -info.Angle.ToRadians() % (2.0 * Math.PI);

                Parameter parameter = null;
                // Revit extensions are negated, so a positive Revit extension becomes a negative
                // value here. When bIgnoreCutbacks is set, both extensions stay 0.
                if( !bIgnoreCutbacks )
                {
                    parameter = fi.get_Parameter(BuiltInParameter.START_EXTENSION);
                    _data.StartExtension = -(parameter.GetParameterValue<double>());

                    parameter = fi.get_Parameter(BuiltInParameter.END_EXTENSION);
                    _data.EndExtension = -(parameter.GetParameterValue<double>());
                }

                // Both Revit and BOCAD take the section profile along with its local X axis pointing in the reverse direction.
                // That's the reason why numerical criteria are flipped in the beam case, as opposed to the column case.
                parameter = fi.get_Parameter(BuiltInParameter.YZ_JUSTIFICATION);
                _data.JustificationOnYZ = (YZJustificationOption)parameter.GetParameterValue<int>();

                // Independent justification reads the START_ Y and Z parameters; any other option
                // reads the single Y and Z parameters.
                if (_data.JustificationOnYZ == YZJustificationOption.Independent)
                {
                    parameter = fi.get_Parameter(BuiltInParameter.START_Y_JUSTIFICATION);
                    _data.JustificationOnY = (YJustification)parameter.GetParameterValue<int>();
                    parameter = fi.get_Parameter(BuiltInParameter.START_Z_JUSTIFICATION);
                    _data.JustificationOnZ = (ZJustification)parameter.GetParameterValue<int>();

                    parameter = fi.get_Parameter(BuiltInParameter.START_Y_OFFSET_VALUE);
                    _data.OffsetOnY = parameter.GetParameterValue<double>();
                    parameter = fi.get_Parameter(BuiltInParameter.START_Z_OFFSET_VALUE);
                    _data.OffsetOnZ = parameter.GetParameterValue<double>();
                }
                else
                {
                    parameter = fi.get_Parameter(BuiltInParameter.Y_JUSTIFICATION);
                    _data.JustificationOnY = (YJustification)parameter.GetParameterValue<int>();
                    parameter = fi.get_Parameter(BuiltInParameter.Z_JUSTIFICATION);
                    _data.JustificationOnZ = (ZJustification)parameter.GetParameterValue<int>();

                    parameter = fi.get_Parameter(BuiltInParameter.Y_OFFSET_VALUE);
                    _data.OffsetOnY = parameter.GetParameterValue<double>();
                    parameter = fi.get_Parameter(BuiltInParameter.Z_OFFSET_VALUE);
                    _data.OffsetOnZ = parameter.GetParameterValue<double>();
                }

                // Without a record, only the Y offset is negated. With a record, the Z offset is
                // negated when either the instance or the info reports a mirror.
                if (info.HasRecord == false)
                {
                    _data.OffsetOnY *= -1.0;
                }
                else
                {
                   if (fi.Mirrored || info.IsMirror)
                   {
                      _data.OffsetOnZ *= -1.0;
                   }
                }

                // When exactly one axis is centered, the matching center-origin offset is applied.
                // Y subtracts it for a mirror and adds it otherwise; Z always adds it. If both
                // axes or neither axis is centered, the offsets are left alone.
                if ((_data.JustificationOnY == YJustification.Center) && (_data.JustificationOnZ != ZJustification.Center))
                {
                    if (fi.Mirrored || info.IsMirror)
                    {
                        _data.OffsetOnY -= info.OffsetYCenterOrigin;
                    }
                    else
                    {
                        _data.OffsetOnY += info.OffsetYCenterOrigin;
                    }
                }
                else if ((_data.JustificationOnZ == ZJustification.Center) &&
                         (_data.JustificationOnY != YJustification.Center))
                {
                    _data.OffsetOnZ += info.OffsetZCenterOrigin;
                }

                // Convert between Revit enums and FamilyMapping GeomRefAxis enum
                GeomRefAxis ga = Utilities.ConvertToGeomRefAxis(fi.Mirrored, _data.JustificationOnY, _data.JustificationOnZ);
                // Follows the same quarter-turn rule as the dynamic path, but the axis here is
                // derived from the instance's own Mirrored flag, not from the combined mirror
                // computed below.
                if (Utilities.ISEQUAL(info.Angle, 90.0, 0.0001) ||
                    Utilities.ISEQUAL(info.Angle, 180.0, 0.0001) ||
                    Utilities.ISEQUAL(info.Angle, 270.0, 0.0001))
                {
                   Utilities.RotateReferenceAxis(info.Angle, ref ga);
                }
                _data.ReferenceAxis = ga;

                // The mirror state is the XOR of the two flags: a mirror in only one source counts
                // as mirrored, while mirrors in both sources cancel out.
                _data.IsMirrored = (Convert.ToInt32(fi.Mirrored) + Convert.ToInt32(info.IsMirror)) % 2 != 0 ;

                // Normal must be computed after Angle is set, because it is derived from that
                // radian angle.
                _data.Normal = Utilities.GetNormalFromAngle(fi, doc, _data.Angle);

                // Get the beam/column end locations
                XYZ ptStart, ptEnd;
                Utilities.GetEndPoints(fi, fi.Document, out ptStart, out ptEnd);
                _data.StartPoint = ptStart;
                _data.EndPoint = ptEnd;

                _data.MidPoint = Utilities.GetMidPoint(fi);
                
            }
        }

        public FamilyProfileData GetProfileData()
        {
            return _data;
        }
    }
}
