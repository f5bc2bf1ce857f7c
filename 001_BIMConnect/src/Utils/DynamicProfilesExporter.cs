/*
 * Builds an exchange-model section type from the structural section of a Revit family symbol.
 * ExportProfile checks the family-mapping setting and the id, reads the section from the active
 * document and passes it to CreateDynamicProfType, then names the result after the symbol and its
 * family. CreateDynamicProfType picks a builder first by the specific section shape and, if that
 * gives nothing, by the general shape, then adds design parameters. Each builder casts the section
 * to its concrete class and copies dimensions converted from Revit internal units to metres. A
 * failed cast or read is caught and returns null, so every failure surfaces as a null type.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BIMConnect.Utils
{
    public partial class DynamicProfilesExporter
    {
        #region sections standar parameters
        /// <summary>
        /// Pairs each design property name with a display unit: areas in square millimetres,
        /// section moduli in cubic millimetres, moments of inertia in millimetres to the fourth
        /// power, centroids in millimetres and the angle in radians.
        /// </summary>
        static Dictionary<string, DisplayUnitType> _designMap = new Dictionary<string, DisplayUnitType>()
        {
            {"SectionArea" ,DisplayUnitType.DUT_SQUARE_MILLIMETERS},
            {"ShearAreaStrongAxis" ,DisplayUnitType.DUT_SQUARE_MILLIMETERS},
            {"ShearAreaWeakAxis" ,DisplayUnitType.DUT_SQUARE_MILLIMETERS},
            {"ElasticModulusStrongAxis" ,DisplayUnitType.DUT_CUBIC_MILLIMETERS},
            {"ElasticModulusWeakAxis" ,DisplayUnitType.DUT_CUBIC_MILLIMETERS},
            {"PlasticModulusStrongAxis" ,DisplayUnitType.DUT_CUBIC_MILLIMETERS},
            {"PlasticModulusWeakAxis" ,DisplayUnitType.DUT_CUBIC_MILLIMETERS},
            {"MomentOfInertiaStrongAxis" ,DisplayUnitType.DUT_MILLIMETERS_TO_THE_FOURTH_POWER},
            {"MomentOfInertiaWeakAxis" ,DisplayUnitType.DUT_MILLIMETERS_TO_THE_FOURTH_POWER},
            {"CentroidHorizontal" ,DisplayUnitType.DUT_MILLIMETERS},
            {"CentroidVertical" ,DisplayUnitType.DUT_MILLIMETERS},
            {"Perimeter" ,DisplayUnitType.DUT_SQUARE_METERS_PER_METER},
            {"NominalWeight" ,DisplayUnitType.DUT_KILOGRAMS_FORCE_PER_METER},
            {"PrincipalAxesAngle" ,DisplayUnitType.DUT_RADIANS},

        };
        /// <summary>
        /// These names repeat the keys of _designMap, so renaming a property means changing both
        /// places.
        /// </summary>
        const string SECTION_AREA = "SectionArea";
        const string SHEAR_AREA_STRONG_AXIS = "ShearAreaStrongAxis";
        const string SHEAR_AREA_WEAK_AXIS = "ShearAreaWeakAxis";
        const string ELASTIC_MODULUS_STRONG_AXIS = "ElasticModulusStrongAxis";
        const string ELASTIC_MODULUS_WEAK_AXIS = "ElasticModulusWeakAxis";
        const string PLASTIC_MODULUS_STRONG_AXIS = "PlasticModulusStrongAxis";
        const string PLASTIC_MODULUS_WEAK_AXIS = "PlasticModulusWeakAxis";
        const string MOMENT_OF_INERTIA_STRONG_AXIS = "MomentOfInertiaStrongAxis";
        const string MOMENT_OF_INERTIA_WEAK_AXIS = "MomentOfInertiaWeakAxis";
        const string CENTROID_HORIZONTAL = "CentroidHorizontal";
        const string CENTROID_VERTICAL = "CentroidVertical";
        const string PERIMETER = "Perimeter";
        const string NOMINAL_WEIGHT = "NominalWeight";
        const string PRINCIPAL_AXES_ANGLE = "PrincipalAxesAngle";
        #endregion

        #region export profiles
        /// <summary>
        /// Returns null when mapping is off, when id is null, when the element has no structural
        /// section, or when no builder succeeds.
        /// </summary>
        public static IGREXSectionType ExportProfile(ElementId id)
        {
            // With family mapping disabled, no section type is produced whatever the id.
            if (BIMConnectSettings.AllowFamilyMapping == false)
            {
                //no creation of new profiles
                return null;
            }

            if (id == null)
            {
                return null;
            }

            // The section is read from the active document of the running application, so id must
            // belong to that document.
            var doc = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);

            //get profile
            var section = StructuralSectionUtils.GetStructuralSection(doc, id);
            if (section != null)
            {
                var type = CreateDynamicProfType(section, doc);
                if (type != null)
                {
                    //set standard
                    var symbol = doc.GetElement(id) as FamilySymbol;
                    // id is expected to name a FamilySymbol, because the result of the as-cast is
                    // used without a null check. Name takes the symbol name and Standard takes the
                    // family name.
                    type.Name = symbol.Name;
                    type.Standard = symbol.Family.Name;
                    type.Family = eSectionFamily.eSectionFamily_Parametric; //only steel section are supported

                    return type;
                }
            }

            return null;
        }

        static IGREXSectionType CreateDynamicProfType(StructuralSection rvtSection, Document doc)
        {
            // A null or already invalidated section gives null before any shape is examined.
            if (rvtSection == null || rvtSection.IsValidObject == false)
            {
                return null;
            }

            IGREXSectionType type = null;

            //create profiles T
            switch (rvtSection.StructuralSectionShape)
            {
                case StructuralSectionShape.I_WithFilletSteel__W__AISC_:
                    {
                        type = CreateIProfile(rvtSection);
                        break;
                    }
                case StructuralSectionShape.I_Asymmetric_:
                    {
                        type = CreateIAsymProfile(rvtSection);
                        break;
                    }
                case StructuralSectionShape.I_ParallelFlange: //I profile
                case StructuralSectionShape.I_ParallelFlangeNotTapered: //I profile
                case StructuralSectionShape.I_TaperedFlange: //I profile
                    {
                        type = null;
                        break;
                    }
                default:
                    { break; };
            }

            // The general shape is consulted whenever the first switch gave null, including when a
            // dedicated builder failed. For example, a tapered-flange section whose general shape
            // is GeneralI ends up in CreateIProfile. An unlisted general shape leaves type null.
            if (type == null)
            {
                //create profile types
                switch (rvtSection.StructuralSectionGeneralShape)
                {
                    case StructuralSectionGeneralShape.GeneralI:
                        {
                            type = CreateIProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralT:
                        {
                            type = CreateTProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralU:
                        {
                            type = CreateUProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralW:
                        {
                            type = CreateWProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralLA:
                        {
                            type = CreateLAProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralH: //Steel tubes
                        {
                            type = CreateHProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralR: // Pile Profile
                        {
                             type = CreateRProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralF:
                        {
                            type = CreateFProfile( rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralC:
                        {
                            type = CreateCorUProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralCEx:
                        {
                            type = CreateCExProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralLZ:
                        {
                            type = CreateLZProfile(rvtSection);
                            break;
                        }
                    case StructuralSectionGeneralShape.GeneralS:
                        {
                            type = CreateSProfile(rvtSection);
                            break;
                        }
                    default: break;
                }
            }

            // Design parameters are added only to a built type, so a null result is returned
            // unchanged.
            if(type!=null)
            {
                //Design parameters
                AddDesignParameters(rvtSection, type);
            }

            return type;
        }

        #region profiles
        static IGREXSectionTypeCEx CreateCExProfile(StructuralSection rvtSection)
        {
            try
            {
                // The cast throws if the section is not a StructuralSectionGeneralCEx, and the
                // catch below turns that into a null result.
                var section = (StructuralSectionGeneralCEx)rvtSection;

                GREXSectionTypeCExClass type = new GREXSectionTypeCExClass();

                // Revit stores lengths in feet internally, so each dimension is converted to
                // metres; for example, a Height of 1.0 becomes 0.3048.
                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                type.Tf = UnitUtils.ConvertFromInternalUnits(section.WallNominalThickness, DisplayUnitType.DUT_METERS);
                // One wall thickness serves web and flange, so Tw and H2 copy Tf, H3 is zero and
                // all three fillet radii copy the inner fillet.
                type.Tw = type.Tf;
                type.H1 = UnitUtils.ConvertFromInternalUnits(section.LipLength, DisplayUnitType.DUT_METERS);
                type.H2 = type.Tf;
                type.H3 = 0.0;
                type.B1 = UnitUtils.ConvertFromInternalUnits(section.FoldLength, DisplayUnitType.DUT_METERS);
                type.R1 = UnitUtils.ConvertFromInternalUnits(section.InnerFillet, DisplayUnitType.DUT_METERS);
                type.R2 = type.R1;
                type.R3 = type.R1;
                // E is the horizontal centroid offset of the section.
                type.E = UnitUtils.ConvertFromInternalUnits(section.CentroidHorizontal, DisplayUnitType.DUT_METERS);

                type.Class = "C";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        /// <summary>
        /// Declared as the base interface because it yields either a U or a C class.
        /// </summary>
        static IGREXSectionType CreateCorUProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralC)rvtSection;

                // double.Epsilon is the smallest positive double, so this test is true only for a
                // lip length of exactly zero. An unlipped section becomes a U profile and a lipped
                // one becomes a C profile.
                if (Math.Abs(section.LipLength) < double.Epsilon)
                {
                    //lib from cold formd U section to section general U
                    double revit_H = 0.0, revit_B = 0.0, revit_Tw = 0.0, revit_Tf = 0.0, revit_R1 = 0.0;
                    double revit_H1 = 0.0, revit_H2 = 0.0, revit_H3 = 0.0, revit_H4 = 0.0, revit_w1 = 0.0;

                    revit_H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                    revit_B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);

                    revit_Tw = UnitUtils.ConvertFromInternalUnits(section.WallNominalThickness, DisplayUnitType.DUT_METERS);
                    revit_Tf = UnitUtils.ConvertFromInternalUnits(section.WallNominalThickness, DisplayUnitType.DUT_METERS);
                    revit_R1 = UnitUtils.ConvertFromInternalUnits(section.InnerFillet, DisplayUnitType.DUT_METERS);

                    revit_H1 = 0.0;
                    // revit_H2 is the inner fillet plus the web thickness; for example, R1 = 0.005
                    // m and Tw = 0.004 m give 0.009 m.
                    revit_H2 = revit_R1 + revit_Tw;
                    revit_H3 = UnitUtils.ConvertFromInternalUnits(section.CentroidHorizontal, DisplayUnitType.DUT_METERS);
                    revit_H4 = 0.0;
                    revit_w1 = 0.0;

                    GREXSectionTypeUClass type = new GREXSectionTypeUClass();

                    type.H = revit_H;
                    type.B = revit_B;
                    // W1 is overwritten with zero below, so this value does not last.
                    type.W1 = revit_B;
                    type.Tw = revit_Tw;
                    type.Tf = revit_Tf;
                    type.R1 = revit_R1;
                    // The locals and properties cross over: R2 takes revit_H1 (zero), type.H3
                    // takes revit_H4 (zero) and type.H4 takes revit_H2, the fillet-plus-thickness
                    // value.
                    type.R2 = revit_H1;
                    type.E = revit_H3;
                    type.H3 = revit_H4;
                    type.H4 = revit_H2;
                    type.W1 = revit_w1;

                    type.Class = "U";

                    return type;
                }
                else
                {
                    GREXSectionTypeCClass type = new GREXSectionTypeCClass();

                    // The lipped branch uses one wall thickness for Tf, Tw and H2, the lip length
                    // for H1 and the inner fillet for R.
                    type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                    type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                    type.Tf = UnitUtils.ConvertFromInternalUnits(section.WallNominalThickness, DisplayUnitType.DUT_METERS);
                    type.Tw = type.Tf;
                    type.H1 = UnitUtils.ConvertFromInternalUnits(section.LipLength, DisplayUnitType.DUT_METERS);
                    type.H2 = type.Tf;
                    type.R = UnitUtils.ConvertFromInternalUnits(section.InnerFillet, DisplayUnitType.DUT_METERS);
                    type.E = UnitUtils.ConvertFromInternalUnits(section.CentroidHorizontal, DisplayUnitType.DUT_METERS);
                    type.Class = "C";

                    return type;
                }
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;

        }

        static IGREXSectionTypeLA CreateLAProfile(StructuralSection rvtSection)
        {
            try
            {
                var section = (StructuralSectionGeneralLA)rvtSection;

                GREXSectionTypeLAClass type = new GREXSectionTypeLAClass();

                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);

                // Both legs share the wall thickness, so H2 and Tw copy Tf.
                type.Tf = UnitUtils.ConvertFromInternalUnits(section.WallNominalThickness, DisplayUnitType.DUT_METERS);
                type.H2 = type.Tf;
                type.Tw = type.Tf;

                type.R = UnitUtils.ConvertFromInternalUnits(section.InnerFillet, DisplayUnitType.DUT_METERS);
                type.H1 = UnitUtils.ConvertFromInternalUnits(section.LipLength, DisplayUnitType.DUT_METERS);

                // eX and eY take the horizontal and vertical centroid offsets, both in metres.
                type.eX = UnitUtils.ConvertFromInternalUnits(section.CentroidHorizontal, DisplayUnitType.DUT_METERS);
                type.eY = UnitUtils.ConvertFromInternalUnits(section.CentroidVertical, DisplayUnitType.DUT_METERS);

                type.Class = "W";
                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }

        static IGREXSectionTypeH CreateHProfile(StructuralSection rvtSection)
        {
            try
            {
                // As in the other builders, a section of another class makes the cast throw, and
                // the method returns null.
                var section = (StructuralSectionGeneralH)rvtSection;

                GREXSectionTypeHClass type = new GREXSectionTypeHClass();

                type.H = UnitUtils.ConvertFromInternalUnits(section.Height, DisplayUnitType.DUT_METERS);
                type.B = UnitUtils.ConvertFromInternalUnits(section.Width, DisplayUnitType.DUT_METERS);
                // R1 takes the outer fillet, R2 the inner fillet of the tube, and S the wall
                // thickness.
                type.R1 = UnitUtils.ConvertFromInternalUnits(section.OuterFillet, DisplayUnitType.DUT_METERS);
                type.R2 = UnitUtils.ConvertFromInternalUnits(section.InnerFillet, DisplayUnitType.DUT_METERS);
                type.S = UnitUtils.ConvertFromInternalUnits(section.WallNominalThickness, DisplayUnitType.DUT_METERS);

                type.Class = "H";

                return type;
            }
            catch (System.Exception ex)
            {
                //the section is not a valid type to get data
            }
            return null;
        }
        #endregion

        #endregion
    }
}
