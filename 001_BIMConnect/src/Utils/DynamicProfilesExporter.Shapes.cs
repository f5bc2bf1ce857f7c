using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;

namespace BIMConnect.Utils
{
    public partial class DynamicProfilesExporter
    {
        #region profiles
        /// <summary>
        /// Each shape reads back the section parameters that RevitSymbols writes when it builds a
        /// family type from an exchange section of the same shape. Lengths are converted to metres
        /// and angles to decimal degrees. A section of another class makes the cast throw, and the
        /// result is null.
        /// </summary>
        static IGREXSectionTypeI CreateIProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralI)rvtSection;

                GREXSectionTypeIClass type = new GREXSectionTypeIClass();

                type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.Tf = UnitUtils.ConvertFromInternalUnits(section.FlangeThickness, DisplayUnitType.DUT_METERS);
                type.Tw = UnitUtils.ConvertFromInternalUnits(section.WebThickness, DisplayUnitType.DUT_METERS);
                type.R1 = UnitUtils.ConvertFromInternalUnits(section.WebFillet, DisplayUnitType.DUT_METERS);
                type.R2 = UnitUtils.ConvertFromInternalUnits(section.FlangeFillet, DisplayUnitType.DUT_METERS);
                type.W1 = UnitUtils.ConvertFromInternalUnits(section.BoltSpacing, DisplayUnitType.DUT_METERS);
                type.W2 = UnitUtils.ConvertFromInternalUnits(section.BoltSpacingTwoRows, DisplayUnitType.DUT_METERS);
                type.W3 = UnitUtils.ConvertFromInternalUnits(section.BoltSpacingBetweenRows, DisplayUnitType.DUT_METERS);
                // H3 is the flange slope, an angle in decimal degrees, not a length.
                type.H3 = UnitUtils.ConvertFromInternalUnits(section.SlopedFlangeAngle, DisplayUnitType.DUT_DECIMAL_DEGREES);

                type.Class = "I";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// The welded I with unequal flanges: B1/Tf1 are the top flange, B2/Tf2 the bottom one, and
        /// E is the vertical centroid offset.
        /// </summary>
        static IGREXSectionTypeIAsym CreateIAsymProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionIWelded)rvtSection;

                GREXSectionTypeIAsymClass type = new GREXSectionTypeIAsymClass();

                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.Tw = UnitUtils.ConvertFromInternalUnits(section.WebThickness, DisplayUnitType.DUT_METERS);
                type.B1 = UnitUtils.ConvertFromInternalUnits(section.TopFlangeWidth, DisplayUnitType.DUT_METERS);
                type.B2 = UnitUtils.ConvertFromInternalUnits(section.BottomFlangeWidth, DisplayUnitType.DUT_METERS);
                type.Tf1 = UnitUtils.ConvertFromInternalUnits(section.TopFlangeThickness, DisplayUnitType.DUT_METERS);
                type.Tf2 = UnitUtils.ConvertFromInternalUnits(section.BottomFlangeThickness, DisplayUnitType.DUT_METERS);
                type.E = UnitUtils.ConvertFromInternalUnits(section.CentroidVertical, DisplayUnitType.DUT_METERS);

                // The class is "I", as for the symmetric I and for welded sections.
                type.Class = "I";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// For tees the centroid offset E is vertical.
        /// </summary>
        static IGREXSectionTypeT CreateTProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralT)rvtSection;

                GREXSectionTypeTClass type = new GREXSectionTypeTClass();

                type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.Tw = UnitUtils.ConvertFromInternalUnits(section.WebThickness, DisplayUnitType.DUT_METERS);
                type.Tf = UnitUtils.ConvertFromInternalUnits(section.FlangeThickness, DisplayUnitType.DUT_METERS);
                type.R1 = UnitUtils.ConvertFromInternalUnits(section.WebFillet, DisplayUnitType.DUT_METERS);
                type.R2 = UnitUtils.ConvertFromInternalUnits(section.FlangeFillet, DisplayUnitType.DUT_METERS);
                type.H3 = UnitUtils.ConvertFromInternalUnits(section.SlopedFlangeAngle, DisplayUnitType.DUT_DECIMAL_DEGREES);
                type.E = UnitUtils.ConvertFromInternalUnits(section.CentroidVertical, DisplayUnitType.DUT_METERS);

                type.Class = "T";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// For channels the centroid offset E is horizontal. The flange slope is read back into H3;
        /// H4 has no section parameter and stays zero.
        /// </summary>
        static IGREXSectionTypeU CreateUProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralU)rvtSection;

                GREXSectionTypeUClass type = new GREXSectionTypeUClass();

                type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.Tf = UnitUtils.ConvertFromInternalUnits(section.FlangeThickness, DisplayUnitType.DUT_METERS);
                type.Tw = UnitUtils.ConvertFromInternalUnits(section.WebThickness, DisplayUnitType.DUT_METERS);
                type.R1 = UnitUtils.ConvertFromInternalUnits(section.WebFillet, DisplayUnitType.DUT_METERS);
                type.R2 = UnitUtils.ConvertFromInternalUnits(section.FlangeFillet, DisplayUnitType.DUT_METERS);
                type.W1 = UnitUtils.ConvertFromInternalUnits(section.BoltSpacing, DisplayUnitType.DUT_METERS);
                type.E = UnitUtils.ConvertFromInternalUnits(section.CentroidHorizontal, DisplayUnitType.DUT_METERS);
                type.H3 = UnitUtils.ConvertFromInternalUnits(section.SlopedFlangeAngle, DisplayUnitType.DUT_DECIMAL_DEGREES);
                type.H4 = 0.0;

                type.Class = "U";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// The angle with fillets and work lines: R3 is the edge fillet, W1 to W3 the work lines,
        /// eY and eZ the horizontal and vertical centroid offsets.
        /// </summary>
        static IGREXSectionTypeW CreateWProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralW)rvtSection;

                GREXSectionTypeWClass type = new GREXSectionTypeWClass();

                type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.Tf = UnitUtils.ConvertFromInternalUnits(section.FlangeThickness, DisplayUnitType.DUT_METERS);
                type.Tw = UnitUtils.ConvertFromInternalUnits(section.WebThickness, DisplayUnitType.DUT_METERS);
                type.R1 = UnitUtils.ConvertFromInternalUnits(section.WebFillet, DisplayUnitType.DUT_METERS);
                type.R2 = UnitUtils.ConvertFromInternalUnits(section.FlangeFillet, DisplayUnitType.DUT_METERS);
                type.R3 = UnitUtils.ConvertFromInternalUnits(section.EdgeFillet, DisplayUnitType.DUT_METERS);
                type.W1 = UnitUtils.ConvertFromInternalUnits(section.WorkLineLeft, DisplayUnitType.DUT_METERS);
                type.W2 = UnitUtils.ConvertFromInternalUnits(section.WorkLineRight, DisplayUnitType.DUT_METERS);
                type.W3 = UnitUtils.ConvertFromInternalUnits(section.WorkLineWidth, DisplayUnitType.DUT_METERS);
                type.eY = UnitUtils.ConvertFromInternalUnits(section.CentroidHorizontal, DisplayUnitType.DUT_METERS);
                type.eZ = UnitUtils.ConvertFromInternalUnits(section.CentroidVertical, DisplayUnitType.DUT_METERS);

                type.Class = "W";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// Round tubes: D is the diameter and T the wall thickness.
        /// </summary>
        static IGREXSectionTypeR CreateRProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralR)rvtSection;

                GREXSectionTypeRClass type = new GREXSectionTypeRClass();

                type.D = UnitUtils.ConvertFromInternalUnits(section.Diameter, DisplayUnitType.DUT_METERS);
                type.T = UnitUtils.ConvertFromInternalUnits(section.WallNominalThickness, DisplayUnitType.DUT_METERS);

                type.Class = "R";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// Flat bars carry only their width and height.
        /// </summary>
        static IGREXSectionTypeF CreateFProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralF)rvtSection;

                GREXSectionTypeFClass type = new GREXSectionTypeFClass();

                type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);

                type.Class = "F";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// The Z section undoes what RevitSymbols writes: the overall width is both flanges minus
        /// one thickness, and the lip length is Dy plus the thickness. Example: width 0.085,
        /// second flange 0.04 and thickness 0.005 give Bf1 0.05; a lip of 0.025 gives Dy 0.02.
        /// </summary>
        static IGREXSectionTypeLZ CreateLZProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralLZ)rvtSection;

                GREXSectionTypeLZClass type = new GREXSectionTypeLZClass();

                double width = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                double lip = UnitUtils.ConvertFromInternalUnits(section.LipLength, DisplayUnitType.DUT_METERS);

                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.Tf = UnitUtils.ConvertFromInternalUnits(section.WallNominalThickness, DisplayUnitType.DUT_METERS);
                type.R = UnitUtils.ConvertFromInternalUnits(section.InnerFillet, DisplayUnitType.DUT_METERS);
                type.Bf2 = UnitUtils.ConvertFromInternalUnits(section.BottomFlangeWidth, DisplayUnitType.DUT_METERS);
                type.Bf1 = width - type.Bf2 + type.Tf;
                type.Dy = lip - type.Tf;

                type.Class = "Z";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// Solid round bars keep their diameter in H.
        /// </summary>
        static IGREXSectionTypeS CreateSProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralS)rvtSection;

                GREXSectionTypeSClass type = new GREXSectionTypeSClass();

                type.H = UnitUtils.ConvertFromInternalUnits(section.Diameter, DisplayUnitType.DUT_METERS);

                type.Class = "S";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }
        #endregion

        #region design parameters
        /// <summary>
        /// Copies the section's design values onto the exchange type, each in the unit _designMap
        /// gives for its name: inertia, shear areas, moduli and the principal axes angle into the
        /// calculated values; area, nominal weight and perimeter into the static values. The
        /// perimeter keeps the map's unit (square metres per metre, that is metres). The centroid
        /// has no calculated value of its own, so both offsets are kept as named values of the
        /// section under their design names.
        /// </summary>
        static void AddDesignParameters(StructuralSection rvtSection, IGREXSectionType type)
        {
            if (rvtSection == null || type == null)
                return;

            GREXSectionCalcValues calcValues = new GREXSectionCalcValuesClass();
            calcValues.Iy = DesignValue(rvtSection.MomentOfInertiaStrongAxis, MOMENT_OF_INERTIA_STRONG_AXIS);
            calcValues.Iz = DesignValue(rvtSection.MomentOfInertiaWeakAxis, MOMENT_OF_INERTIA_WEAK_AXIS);
            calcValues.Avy = DesignValue(rvtSection.ShearAreaStrongAxis, SHEAR_AREA_STRONG_AXIS);
            calcValues.Avz = DesignValue(rvtSection.ShearAreaWeakAxis, SHEAR_AREA_WEAK_AXIS);
            // elastic section moduli
            calcValues.Wy = DesignValue(rvtSection.ElasticModulusStrongAxis, ELASTIC_MODULUS_STRONG_AXIS);
            calcValues.Wz = DesignValue(rvtSection.ElasticModulusWeakAxis, ELASTIC_MODULUS_WEAK_AXIS);
            // plastic section moduli
            calcValues.Wypl = DesignValue(rvtSection.PlasticModulusStrongAxis, PLASTIC_MODULUS_STRONG_AXIS);
            calcValues.Wzpl = DesignValue(rvtSection.PlasticModulusWeakAxis, PLASTIC_MODULUS_WEAK_AXIS);
            calcValues.Alpha = DesignValue(rvtSection.PrincipalAxesAngle, PRINCIPAL_AXES_ANGLE);
            type.SectionCalcValues = calcValues;

            GREXSectionStaticValues staticValues = new GREXSectionStaticValuesClass();
            staticValues.A = DesignValue(rvtSection.SectionArea, SECTION_AREA);
            staticValues.G = DesignValue(rvtSection.NominalWeight, NOMINAL_WEIGHT);
            staticValues.U = DesignValue(rvtSection.Perimeter, PERIMETER);
            type.SectionStaticValues = staticValues;

            type.put_DoubleParameter(CENTROID_HORIZONTAL, DesignValue(rvtSection.CentroidHorizontal, CENTROID_HORIZONTAL));
            type.put_DoubleParameter(CENTROID_VERTICAL, DesignValue(rvtSection.CentroidVertical, CENTROID_VERTICAL));
        }

        /// <summary>
        /// Converts an internal value to the display unit of the named design parameter.
        /// </summary>
        static double DesignValue(double internalValue, string name)
        {
            return UnitUtils.ConvertFromInternalUnits(internalValue, _designMap[name]);
        }
        #endregion
    }
}
