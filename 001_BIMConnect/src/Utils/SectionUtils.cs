/*
 * Builds an Advance Steel exchange section (IGREXSection) from a Revit FamilyInstance so
 * structural framing can be exported with a named profile or with explicit geometry. Create tries
 * three sources in order: a catalog-based family mapping, the dynamic profile exporter, then a GTC
 * name mapping that always yields a section, falling back to the Revit family and type names. For
 * concrete beams and columns it then reads dimension parameters from the FamilySymbol, chosen by
 * type-name prefix or family name, and writes them as named double parameters or as a
 * point-and-bulge contour. Lengths read from Revit are converted from feet to meters before they
 * are written.
 */
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Autodesk.FamilyMapping.Mapping;
using Autodesk.FamilyMapping.Utils;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ADVANCEEXCHANGEMODELLib16;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Stateless helper: every member is static and works only on the FamilySymbol and IGREXSection
    /// passed in.
    /// </summary>
    public class SectionUtils
    {
        /// <summary>
        /// Parameter key under which Create stores the Revit application prefix as an integer on
        /// each section it returns.
        /// </summary>
        public const string ApplicationPrefix = "ApplicationPrefix";
        public const string RevitId = "RevitId";

        /// <summary>
        /// Returns null only when the element or its symbol is null; otherwise the GTC step at the
        /// end of the chain always produces a section, so the later property writes have an object
        /// to act on. objectType and countryLibrary are used only by that last GTC lookup.
        /// </summary>
        public static IGREXSection Create(FamilyInstance element, Autodesk.FamilyMapping.SyncObjectType objectType, Autodesk.FamilyMapping.Country countryLibrary)
        {
            if (null == element || null == element.Symbol || null == element.Symbol)
                return null;

            // The sources are tried in order and the first non-null result wins, so a
            // catalog-mapped profile takes precedence over a dynamic profile, which takes
            // precedence over the GTC name lookup.
            var section = ExportUsingFamilyMapping(element);

            if (null == section)
            {
                section = DynamicProfilesExporter.ExportProfile(element.Symbol.Id);
            }

            if (null == section)
            {
                section = ExportUsingGTCMapping(element, objectType, countryLibrary);
            }

            section.put_IntParameter(ApplicationPrefix, (int)Autodesk.FamilyMapping.SyncPrefix.Revit);
            // Sections whose Standard was left empty take their Class string instead, e.g. "I" or
            // "R", so the field is never empty when ExportSectionClass or a shape exporter has set
            // a class.
            if (string.IsNullOrEmpty(section.Standard))
                section.Standard = section.Class;

            // Runs after Class and Standard are settled, so for concrete members the parametric
            // shape exporters can overwrite Class, the dimension parameters and Family.
            if (element.IsConcreteBeam() || element.IsConcreteColumn())
                SectionUtils.ExportParametricInfo(element.Symbol, section);

            return section;
        }

        /// <summary>
        /// Yields a section only when the family-mapping setting is on and both catalog fields are
        /// filled in; any missing piece returns null so Create moves on to the next source.
        /// </summary>
        private static IGREXSection ExportUsingFamilyMapping(FamilyInstance element)
        {
            if (!BIMConnectSettings.AllowFamilyMapping)
            {
                return null;
            }

            IGREXSection section = null;

            var fs = element.Symbol;
            // The catalog name is read from the Family while the part number is read from the
            // FamilySymbol; both must be present and non-empty to attempt a mapping.
            var fsCatParam = fs.Family.get_Parameter(BuiltInParameter.FAMILY_CATALOG_NAME);
            var fsPartNoParam = fs.get_Parameter(BuiltInParameter.FAMILY_CATALOG_ENTERPRISE_NAME);

            if (fsCatParam != null && fsPartNoParam != null && !string.IsNullOrEmpty(fsCatParam.AsString()) && !string.IsNullOrEmpty(fsPartNoParam.AsString()))
            {
                var revitFamilyName = fsCatParam.GetParameterValue<string>();
                var revitTypeName = fsPartNoParam.GetParameterValue<string>();

                // Two-step translation: the Revit catalog pair is first mapped to an Advance Steel
                // family and type, then that pair is mapped to GTC names.
                MappingUtils.GetASProfileForRevit(revitFamilyName, revitTypeName, out string asFamilyName, out string asTypeName);
                // If the first mapping finds no Advance Steel profile the method returns null even
                // though the catalog fields were present.
                if (!string.IsNullOrEmpty(asFamilyName) && !string.IsNullOrEmpty(asTypeName))
                {
                    MappingUtils.GetGTCProfileForAS(asFamilyName, asTypeName, out string gtcFamilyName, out string gtcTypeName);

                    section = new GREXSectionClass();
                    section.Name = gtcTypeName;
                    section.Standard = gtcFamilyName;
                    section.Family = eSectionFamily.eSectionFamily_I;
                    // InternalName carries the Advance Steel family and type joined by a fixed
                    // separator string, so both parts travel in one field.
                    section.InternalName = asFamilyName + "#@§@#" + asTypeName;
                    ExportSectionClass(element.Symbol, section);

                }
            }
            
            return section;
        }

        /// <summary>
        /// Never returns null, which is why Create can use it as the last fallback.
        /// </summary>
        private static IGREXSection ExportUsingGTCMapping(FamilyInstance element, Autodesk.FamilyMapping.SyncObjectType objectType, Autodesk.FamilyMapping.Country countryLibrary)
        {
            var section = new GREXSectionClass();
            // A successful lookup gives a named library profile; otherwise the section keeps the
            // raw Revit family and type names and is marked as Other.
            if (MappingUtils.GetGTCProfileForRevit(element.Symbol.Family.Name, element.Symbol.Name, objectType, countryLibrary, Autodesk.FamilyMapping.RevitVersion.Current, out string gtcFamilyName, out string gtcTypeName))
            {
                section.Name = gtcTypeName;
                section.Standard = gtcFamilyName;
                section.Family = eSectionFamily.eSectionFamily_I;
            }
            else
            {
                section.Name = element.Symbol.Name;
                section.Standard = element.Symbol.Family.Name;
                section.Family = eSectionFamily.eSectionFamily_Other;
                // Non-concrete members get their contour traced from the symbol geometry here;
                // concrete members are left without points because Create later sends them through
                // ExportParametricInfo, which builds their shape itself.
                if (!element.IsConcreteBeam() && !element.IsConcreteColumn())
                {
                    ExportSectionPoints(element.Symbol, section);
                }
            }

            ExportSectionClass(element.Symbol, section);

            return section;
        }

        private static bool ExportWSection(FamilySymbol symbol, IGREXSection section)
        {
            Parameter paramBF = RevitLinkUtils.ParameterByName(symbol, "bf");
            if (null == paramBF)
                return false;

            Parameter paramTW = RevitLinkUtils.ParameterByName(symbol, "tw");
            if (null == paramTW)
                return false;

            Parameter paramD = RevitLinkUtils.ParameterByName(symbol, "d");
            if (null == paramD)
                return false;

            Parameter paramTF = RevitLinkUtils.ParameterByName(symbol, "tf");
            if (null == paramTF)
                return false;

            // Zeroing every parameter first means keys this shape does not set, such as the flange
            // distances and chamfer radii, are written as 0 rather than left unset.
            PutSectionParameters(section);
            double width = paramBF.AsDouble().FeetToMeter();
            double webWidth = paramTW.AsDouble().FeetToMeter();
            double webHeight = paramD.AsDouble().FeetToMeter();
            double flangeHeight = paramTF.AsDouble().FeetToMeter();
            double flangeWidth = (width - webWidth) / 2;
            section.put_DoubleParameter("TopLeftFlangeWidth", flangeWidth);
            section.put_DoubleParameter("TopRightFlangeWidth", flangeWidth);
            section.put_DoubleParameter("BottomLeftFlangeWidth", flangeWidth);
            section.put_DoubleParameter("BottomRightFlangeWidth", flangeWidth);

            section.put_DoubleParameter("WebWidth", webWidth);
            section.put_DoubleParameter("WebHeight", webHeight);

            section.put_DoubleParameter("TopLeftFlangeHeight", flangeHeight);
            section.put_DoubleParameter("TopRightFlangeHeight", flangeHeight);
            section.put_DoubleParameter("BottomLeftFlangeHeight", flangeHeight);
            section.put_DoubleParameter("BottomRightFlangeHeight", flangeHeight);

            section.Class = "I";

            return true;
        }

        /// <summary>
        /// Like ExportWSection but with separate top and bottom flange widths: bf_t 0.3 m, bf_b 0.2
        /// m and tw 0.01 m give 0.145 m for each top flange and 0.095 m for each bottom flange. The
        /// flange thickness tf is shared by all four.
        /// </summary>
        private static bool ExportWRFSection(FamilySymbol symbol, IGREXSection section)
        {
            Parameter paramBFT = RevitLinkUtils.ParameterByName(symbol, "bf_t");
            if (null == paramBFT)
                return false;

            Parameter paramBFB = RevitLinkUtils.ParameterByName(symbol, "bf_b");
            if (null == paramBFB)
                return false;

            Parameter paramTW = RevitLinkUtils.ParameterByName(symbol, "tw");
            if (null == paramTW)
                return false;

            Parameter paramD = RevitLinkUtils.ParameterByName(symbol, "d");
            if (null == paramD)
                return false;

            Parameter paramTF = RevitLinkUtils.ParameterByName(symbol, "tf");
            if (null == paramTF)
                return false;

            PutSectionParameters(section);
            double widthTop = paramBFT.AsDouble().FeetToMeter();
            double widthBottom = paramBFB.AsDouble().FeetToMeter();
            double webWidth = paramTW.AsDouble().FeetToMeter();
            double webHeight = paramD.AsDouble().FeetToMeter();
            double flangeHeight = paramTF.AsDouble().FeetToMeter();
            double flangeWidthTop = (widthTop - webWidth) / 2;
            double flangeWidthBottom = (widthBottom - webWidth) / 2;
            section.put_DoubleParameter("TopLeftFlangeWidth", flangeWidthTop);
            section.put_DoubleParameter("TopRightFlangeWidth", flangeWidthTop);
            section.put_DoubleParameter("BottomLeftFlangeWidth", flangeWidthBottom);
            section.put_DoubleParameter("BottomRightFlangeWidth", flangeWidthBottom);

            section.put_DoubleParameter("WebWidth", webWidth);
            section.put_DoubleParameter("WebHeight", webHeight);

            section.put_DoubleParameter("TopLeftFlangeHeight", flangeHeight);
            section.put_DoubleParameter("TopRightFlangeHeight", flangeHeight);
            section.put_DoubleParameter("BottomLeftFlangeHeight", flangeHeight);
            section.put_DoubleParameter("BottomRightFlangeHeight", flangeHeight);

            section.Class = "I";

            return true;
        }

        /// <summary>
        /// Angle layout: all three parameters b, d and t must exist. The web is the leg of
        /// thickness t and height d, and only the top-right flange gets a width, b - t, e.g. b 0.1
        /// m and t 0.01 m give 0.09 m; the bottom flanges stay at the zeros written by
        /// PutSectionParameters.
        /// </summary>
        private static bool ExportLSection(FamilySymbol symbol, IGREXSection section)
        {
            Parameter paramB = RevitLinkUtils.ParameterByName(symbol, "b");
            Parameter paramD = RevitLinkUtils.ParameterByName(symbol, "d");
            Parameter paramT = RevitLinkUtils.ParameterByName(symbol, "t");

            if (null == paramB || null == paramD || null == paramT)
                return false;

            PutSectionParameters(section);
            double width = paramB.AsDouble().FeetToMeter();
            double height = paramD.AsDouble().FeetToMeter();
            double thickness = paramT.AsDouble().FeetToMeter();

            section.put_DoubleParameter("WebWidth", thickness);
            section.put_DoubleParameter("WebHeight", height);

            section.put_DoubleParameter("TopRightFlangeWidth", width - thickness);
            section.put_DoubleParameter("TopRightFlangeHeight", thickness);
            section.put_DoubleParameter("TopLeftFlangeHeight", thickness);

            // This sets Class "W", the same string ExportSectionClass uses for the Angle
            // structural shape.
            section.Class = "W";

            return true;
        }

        /// <summary>
        /// Tee layout: same inputs as ExportWSection, but only the two top flanges are filled, each
        /// (bf - tw) / 2 wide and tf thick.
        /// </summary>
        private static bool ExportWTSection(FamilySymbol symbol, IGREXSection section)
        {
            Parameter paramBF = RevitLinkUtils.ParameterByName(symbol, "bf");
            if (null == paramBF)
                return false;

            Parameter paramTW = RevitLinkUtils.ParameterByName(symbol, "tw");
            if (null == paramTW)
                return false;

            Parameter paramD = RevitLinkUtils.ParameterByName(symbol, "d");
            if (null == paramD)
                return false;

            Parameter paramTF = RevitLinkUtils.ParameterByName(symbol, "tf");
            if (null == paramTF)
                return false;

            PutSectionParameters(section);
            double width = paramBF.AsDouble().FeetToMeter();
            double webWidth = paramTW.AsDouble().FeetToMeter();
            double flangeHeight = paramTF.AsDouble().FeetToMeter();
            double webHeight = paramD.AsDouble().FeetToMeter();
            section.put_DoubleParameter("WebWidth", webWidth);
            section.put_DoubleParameter("WebHeight", webHeight);

            double flangeWidth = (width - webWidth) / 2;
            section.put_DoubleParameter("TopLeftFlangeWidth", flangeWidth);
            section.put_DoubleParameter("TopRightFlangeWidth", flangeWidth);
            section.put_DoubleParameter("TopLeftFlangeHeight", flangeHeight);
            section.put_DoubleParameter("TopRightFlangeHeight", flangeHeight);
            section.Class = "T";

            return true;
        }

        /// <summary>
        /// HP shapes use the same parameter names and symmetric layout as W shapes, so this
        /// delegates directly.
        /// </summary>
        private static bool ExportHPSection(FamilySymbol symbol, IGREXSection section)
        {
            return ExportWSection(symbol, section);
        }

        /// <summary>
        /// Accepts either d or b as the diameter, preferring d; fails only when both are absent.
        /// The diameter goes into both WebWidth and WebHeight.
        /// </summary>
        private static bool ExportRoundBarSection(FamilySymbol symbol, IGREXSection section)
        {
            double diameter = 0.0;
            //could not have diameter!
            Parameter paramD = RevitLinkUtils.ParameterByName(symbol, "d");
            if (null == paramD)
            {
                Parameter paramB = RevitLinkUtils.ParameterByName(symbol, "b");
                if (null == paramB)
                    return false;
                diameter = paramB.AsDouble().FeetToMeter();
            }
            else
            {
                diameter = paramD.AsDouble().FeetToMeter();
            }

            PutSectionParameters(section);
            section.put_DoubleParameter("WebWidth", diameter);
            section.put_DoubleParameter("WebHeight", diameter);
            section.Class = "D";
            // The name is rebuilt from the diameter in meters rounded to two places, e.g. 0.0254
            // becomes "D0.03".
            section.Name = "D" + Math.Round(diameter, 2);
            return true;
        }

        /// <summary>
        /// Solid rectangle from b (width) and d (height), both required; Class "R".
        /// </summary>
        private static bool ExportPlateSection(FamilySymbol symbol, IGREXSection section)
        {
            Parameter paramB = RevitLinkUtils.ParameterByName(symbol, "b");
            if (null == paramB)
                return false;

            Parameter paramD = RevitLinkUtils.ParameterByName(symbol, "d");
            if (null == paramD)
                return false;

            PutSectionParameters(section);
            double height = paramD.AsDouble().FeetToMeter();
            double width = paramB.AsDouble().FeetToMeter();
            section.put_DoubleParameter("WebWidth", width);
            section.put_DoubleParameter("WebHeight", height);
            section.Class = "R";
            return true;
        }

        /// <summary>
        /// Hollow rectangle: b is the width, Ht the height and t the wall thickness, stored as
        /// HollowWidth. Missing any of the three returns false.
        /// </summary>
        private static bool ExportHSSSection(FamilySymbol symbol, IGREXSection section)
        {
            Parameter paramB = RevitLinkUtils.ParameterByName(symbol, "b");
            if (null == paramB)
                return false;

            Parameter paramT = RevitLinkUtils.ParameterByName(symbol, "t");
            if (null == paramT)
                return false;

            Parameter paramH = RevitLinkUtils.ParameterByName(symbol, "Ht");
            if (null == paramH)
                return false;

            PutSectionParameters(section);
            double width = paramB.AsDouble().FeetToMeter();
            double thickness = paramT.AsDouble().FeetToMeter();
            double height = paramH.AsDouble().FeetToMeter();
            section.put_DoubleParameter("WebWidth", width);
            section.put_DoubleParameter("WebHeight", height);
            section.put_DoubleParameter("HollowWidth", thickness);
            section.Class = "R";
            return true;
        }

        /// <summary>
        /// Inverted-tee layout read from b, h, Seat and h1. Seat is taken as each flange width, so
        /// the web is b minus two seats, and each flange height is h - h1; e.g. b 0.3, Seat 0.05, h
        /// 0.6 and h1 0.2 give web width 0.2 and flange height 0.4.
        /// </summary>
        private static bool ExportITSection(FamilySymbol symbol, IGREXSection section)
        {
            Parameter paramB = RevitLinkUtils.ParameterByName(symbol, "b");
            if (null == paramB)
                return false;

            Parameter paramH = RevitLinkUtils.ParameterByName(symbol, "h");
            if (null == paramH)
                return false;

            Parameter paramTF = RevitLinkUtils.ParameterByName(symbol, "Seat");
            if (null == paramTF)
                return false;

            Parameter paramTP = RevitLinkUtils.ParameterByName(symbol, "h1");
            if (null == paramTP)
                return false;

            PutSectionParameters(section);
            double width = paramB.AsDouble().FeetToMeter();
            double height = paramH.AsDouble().FeetToMeter();
            double flangeWidth = paramTF.AsDouble().FeetToMeter();
            double flangeHeight = paramTP.AsDouble().FeetToMeter();
            section.put_DoubleParameter("WebWidth", width - (2 * flangeWidth));
            section.put_DoubleParameter("WebHeight", height);
            section.put_DoubleParameter("TopLeftFlangeWidth", flangeWidth);
            section.put_DoubleParameter("TopRightFlangeWidth", flangeWidth);
            section.put_DoubleParameter("TopLeftFlangeHeight", height - flangeHeight);
            section.put_DoubleParameter("TopRightFlangeHeight", height - flangeHeight);

            section.Class = "T";

            return true;
        }

        /// <summary>
        /// Same inputs and arithmetic as ExportITSection, but only the left flange is written; the
        /// right flange width and height are set to 0, giving a one-sided ledge.
        /// </summary>
        private static bool ExportLBSection(FamilySymbol symbol, IGREXSection section)
        {
            Parameter paramB = RevitLinkUtils.ParameterByName(symbol, "b");
            if (null == paramB)
                return false;

            Parameter paramH = RevitLinkUtils.ParameterByName(symbol, "h");
            if (null == paramH)
                return false;

            Parameter paramTF = RevitLinkUtils.ParameterByName(symbol, "Seat");
            if (null == paramTF)
                return false;

            Parameter paramTP = RevitLinkUtils.ParameterByName(symbol, "h1");
            if (null == paramTP)
                return false;

            PutSectionParameters(section);
            double width = paramB.AsDouble().FeetToMeter();
            double height = paramH.AsDouble().FeetToMeter();
            double flangeWidth = paramTF.AsDouble().FeetToMeter();
            double flangeHeight = paramTP.AsDouble().FeetToMeter();
            section.put_DoubleParameter("WebWidth", width - (2 * flangeWidth));
            section.put_DoubleParameter("WebHeight", height);
            section.put_DoubleParameter("TopLeftFlangeWidth", flangeWidth);
            section.put_DoubleParameter("TopRightFlangeWidth", 0);
            section.put_DoubleParameter("TopLeftFlangeHeight", height - flangeHeight);
            section.put_DoubleParameter("TopRightFlangeHeight", 0);

            section.Class = "T";

            return true;
        }

        /// <summary>
        /// Takes the size from parameters b and h (or d when h is absent) when both exist;
        /// otherwise it parses the type name. Only the name path treats its numbers as millimeters
        /// and orders them so the width is never larger than the height.
        /// </summary>
        private static bool ExportRectangularSection(FamilySymbol symbol, IGREXSection section)
        {
            bool returnResult = false;
            bool hasWidth = false;
            bool hasHeight = false;
            // The 0.2 starting width is replaced by either a parameter value or a parsed number
            // before it is used.
            double actualWidth = 0.2;
            double actualHeight = 0;

            Parameter paramB = RevitLinkUtils.ParameterByName(symbol, "b");
            if (null != paramB)
            {
                actualWidth = paramB.AsDouble().FeetToMeter();
                hasWidth = true;
            }

            Parameter paramH = RevitLinkUtils.ParameterByName(symbol, "h");
            if (null != paramH)
            {
                actualHeight = paramH.AsDouble().FeetToMeter();
                hasHeight = true;
            }
            else
            {
                paramH = RevitLinkUtils.ParameterByName(symbol, "d");
                if (null != paramH)
                {
                    actualHeight = paramH.AsDouble().FeetToMeter();
                    hasHeight = true;
                }
            }

            // Parameter values are already in meters here, so they go straight to
            // ExportRectangularSectionParams without reordering.
            if (hasHeight && hasWidth)
            {
                ExportRectangularSectionParams(symbol, actualWidth, actualHeight, section);
                return true;
            }

            // From here on the parameter results are discarded and only numbers parsed from the
            // type name count.
            hasWidth = false;
            hasHeight = false;
            var symbolName = symbol.Name.ToUpperInvariant();
            // Matches a leading "digits X digits" pattern in the uppercased name, e.g. "300 X 600
            // C" gives 300 and 600; decimals do not match because the character after the first
            // digits must be whitespace or X.
            Regex sizeEx = new Regex(@"^(\d\d*)\s*[xX]\s*(\d\d*)\s*\w*");
            var rectMatch = sizeEx.Match(symbolName);
            if (rectMatch.Success)
            {
                if (rectMatch.Groups.Count < 3)
                {
                    returnResult = false;
                }
                else
                {
                    System.Text.RegularExpressions.Group groupW = rectMatch.Groups[1];
                    System.Text.RegularExpressions.Group groupH = rectMatch.Groups[2];

                    if (!hasWidth)
                    {
                        // A failed parse leaves 0, which counts as not found, so a size of zero in
                        // the name makes the method return false.
                        double.TryParse(groupW.ToString(), out actualWidth);
                        if (!actualWidth.ISEQUAL(0))
                        {
                            hasWidth = true;
                        }
                    }

                    if (!hasHeight)
                    {
                        double.TryParse(groupH.ToString(), out actualHeight);
                        if (!actualHeight.ISEQUAL(0))
                        {
                            hasHeight = true;
                        }
                    }
                }
            }

            if (hasWidth && hasHeight)
            {
                // Swap so the smaller number becomes the width: a name "600X300" gives width 300
                // and height 600, then 0.3 m by 0.6 m after dividing by 1000.
                if (actualWidth > actualHeight)
                {
                    double temp = actualWidth;
                    actualWidth = actualHeight;
                    actualHeight = temp;
                }
                ExportRectangularSectionParams(symbol, actualWidth / 1000, actualHeight / 1000, section);
                return true;
            }
            return returnResult;
        }

        /// <summary>
        /// Writes a circle from parameter b, treated as the diameter (0.2 m if b is missing), as
        /// two points on the Y axis at plus and minus the radius, each with a bulge equal to the
        /// radius. It does not call PutSectionParameters and always returns true.
        /// </summary>
        private static bool ExportCircularSection(FamilySymbol symbol, IGREXSection section)
        {
            double width = 0.2;
            Parameter paramB = RevitLinkUtils.ParameterByName(symbol, "b");
            if (null != paramB)
            {
                width = paramB.AsDouble().FeetToMeter();
            }

            double actualRadius = 0.5 * width;

            section.Class = "D";
            section.put_DoubleParameter("WebWidth", width);
            var p1 = new XYZ(0, -actualRadius, 0).ToGeometryPoint();
            section.AddPoint(p1);
            var p2 = new XYZ(0, actualRadius, 0).ToGeometryPoint();
            section.AddPoint(p2);
            section.AddBulge(actualRadius);
            section.AddBulge(actualRadius);

            return true;
        }

        /// <summary>
        /// Values of zero or less are replaced by 0.2 m width and 0.5 m height before use. Besides
        /// WebWidth and WebHeight it writes a four-point contour in the YZ plane centered on the
        /// origin, width along Y and height along Z, with one zero bulge per point for straight
        /// edges; it also overwrites Standard with the Revit family name.
        /// </summary>
        private static void ExportRectangularSectionParams(FamilySymbol symbol, double width, double height, IGREXSection section)
        {
            width = width <= 0.0 ? 0.2 : width;
            height = height <= 0.0 ? 0.5 : height;
            double halfWidth = 0.5 * width;
            double halfHeight = 0.5 * height;

            section.Standard = symbol.Family.Name;
            section.Class = "R";
            section.put_DoubleParameter("WebWidth", width);
            section.put_DoubleParameter("WebHeight", height);

            var p1 = new XYZ(0, -halfWidth, halfHeight).ToGeometryPoint();
            section.AddPoint(p1);
            var p2 = new XYZ(0, -halfWidth, -halfHeight).ToGeometryPoint();
            section.AddPoint(p2);
            var p3 = new XYZ(0, halfWidth, -halfHeight).ToGeometryPoint();
            section.AddPoint(p3);
            var p4 = new XYZ(0, halfWidth, halfHeight).ToGeometryPoint();
            section.AddPoint(p4);

            section.AddBulge(0.0);//line
            section.AddBulge(0.0);//line 
            section.AddBulge(0.0);//line
            section.AddBulge(0.0);//line
        }

        /// <summary>
        /// Writes all seventeen dimension keys as 0.0 so a later shape exporter only has to set the
        /// keys it uses. A null section is ignored.
        /// </summary>
        private static void PutSectionParameters(IGREXSection section)
        {
            if (null == section)
                return;

            section.put_DoubleParameter("WebHeight", 0.0);
            section.put_DoubleParameter("WebWidth", 0.0);
            section.put_DoubleParameter("TopLeftFlangeWidth", 0.0);
            section.put_DoubleParameter("TopRightFlangeWidth", 0.0);
            section.put_DoubleParameter("TopLeftFlangeHeight", 0.0);
            section.put_DoubleParameter("TopRightFlangeHeight", 0.0);
            section.put_DoubleParameter("TopLeftFlangeDist", 0.0);
            section.put_DoubleParameter("TopRightFlangeDist", 0.0);
            section.put_DoubleParameter("BottomLeftFlangeWidth", 0.0);
            section.put_DoubleParameter("BottomRightFlangeWidth", 0.0);
            section.put_DoubleParameter("BottomLeftFlangeHeight", 0.0);
            section.put_DoubleParameter("BottomRightFlangeHeight", 0.0);
            section.put_DoubleParameter("BottomLeftFlangeDist", 0.0);
            section.put_DoubleParameter("BottomRightFlangeDist", 0.0);
            section.put_DoubleParameter("WebChamferRadius", 0.0);
            section.put_DoubleParameter("FlangeChamferRadius", 0.0);
            section.put_DoubleParameter("HollowWidth", 0.0);
        }

        /// <summary>
        /// Chooses a shape exporter from the uppercased type name, and from the family name only
        /// when no name rule applies. Order matters: WRF and WT are tested before the plain W rule,
        /// and the L rule runs before LB, so a name such as "WT8X13" or "L4X4" never reaches a
        /// later branch. Family is set to Parametric only when the chosen exporter returns true.
        /// </summary>
        private static void ExportParametricInfo(FamilySymbol symbol, IGREXSection section)
        {
            bool exportSuccess = false;
            var symbolName = symbol.Name.ToUpperInvariant();

            // The name rules need an X somewhere in the name, e.g. "W12X26"; IndexOf(...) == 0
            // means the prefix starts the name.
            if (symbolName.Length > 2 && symbolName.IndexOf("WRF") == 0 && symbolName.Contains("X"))
            {
                exportSuccess = ExportWRFSection(symbol, section);
            }
            else if (symbolName.Length > 2 && symbolName[0] == 'L' && symbolName.Contains("X"))
            {
                exportSuccess = ExportLSection(symbol, section);
            }
            else if (symbolName.Length > 2 && symbolName.IndexOf("WT") == 0 && symbolName.Contains("X"))
            {
                exportSuccess = ExportWTSection(symbol, section);
            }
            else if (symbolName.Length > 2 && symbolName.IndexOf("HP") == 0 && symbolName.Contains("X"))
            {
                exportSuccess = ExportHPSection(symbol, section);
            }
            else if (symbolName.Length > 2 && symbolName.IndexOf("HSS") == 0 && symbolName.Contains("X"))
            {
                exportSuccess = ExportHSSSection(symbol, section);
            }
            else if (symbolName.Length >= 2 && symbolName[0] == 'W' && symbolName.Contains("X"))
            {
                exportSuccess = ExportWSection(symbol, section);
            }
            else if (symbolName.Contains("IT"))
            {
                exportSuccess = ExportITSection(symbol, section);
            }
            else if (symbolName.Contains("LB"))
            {
                exportSuccess = ExportLBSection(symbol, section);
            }
            else
            {
                // Family-name rules: PLATE and ROUND are tested first, then the parameter-based
                // rectangle test, then the circle test, which only needs b and so must follow the
                // rectangle test.
                var familyName = symbol.Family.Name.ToUpperInvariant();
                if (familyName.Contains("PLATE"))
                {
                    exportSuccess = ExportPlateSection(symbol, section);
                }
                else if (familyName.Contains("ROUND"))
                {
                    exportSuccess = ExportRoundBarSection(symbol, section);
                }
                else if (IsRectangular(symbol))
                {
                    exportSuccess = ExportRectangularSection(symbol, section);
                }
                else if (IsCircular(symbol))
                {
                    exportSuccess = ExportCircularSection(symbol, section);
                }
                // Only the family-name branch falls back to the geometric contour; a failed
                // name-based exporter leaves the section without points.
                if (!exportSuccess)
                {
                    SectionUtils.ExportSectionPoints(symbol, section);
                }
            }
            if (exportSuccess)
                section.Family = eSectionFamily.eSectionFamily_Parametric;
        }

        /// <summary>
        /// Traces the first section contour of the symbol and appends each vertex, converted to
        /// meters, with the bulge of the edge to the next vertex. The index wraps, so with 4
        /// vertices the last edge runs from vertex 3 back to vertex 0 and the contour is closed.
        /// </summary>
        private static void ExportSectionPoints(FamilySymbol symbol, IGREXSection section)
        {
            // Does nothing when the section already has points, so a contour written earlier is
            // never extended or duplicated.
            if (null == section || null == symbol || section.NbOfPoints > 0)
                return;
            Polyline3d sectionContour = RevitGeometryUtils.GetSectionContours(symbol).FirstOrDefault();
            if (sectionContour != null && sectionContour.IsValid)
            {
                for (int vIdx = 0; vIdx < sectionContour.VertexCount; ++vIdx)
                {
                    var point = sectionContour.Vertices[vIdx];
                    var nextPoint = sectionContour.Vertices[(vIdx + 1) % sectionContour.VertexCount];
                    var bulge = sectionContour.VertexInformation[vIdx].GetBulge(point, nextPoint, sectionContour.Normal);
                    section.AddPoint(point.FeetToMeter().ToGeometryPoint());
                    section.AddBulge(bulge);
                }
            }
        }

        /// <summary>
        /// Sets Class only for symbols that support a structural section and only for W, tee (Tee
        /// or WT) and angle shapes; every other shape leaves Class as it was.
        /// </summary>
        private static void ExportSectionClass(FamilySymbol symbol, IGREXSection section)
        {
            if (symbol.CanHaveStructuralSection())
            {
                switch (symbol.Family.StructuralSectionShape)
                {
                    case StructuralSectionShape.W:
                        section.Class = "I";
                        break;

                    case StructuralSectionShape.Tee:
                    case StructuralSectionShape.WT:
                        section.Class = "T";
                        break;

                    case StructuralSectionShape.Angle:
                        section.Class = "W";
                        break;
                }
            }
        }

        /// <summary>
        /// A symbol counts as rectangular when it has b plus either h or d, the same names
        /// ExportRectangularSection reads first.
        /// </summary>
        private static bool IsRectangular(FamilySymbol symbol)
        {
            if (null == symbol || null == symbol.Family)
            {
                return false;
            }

            bool hasWidth = (RevitLinkUtils.ParameterByName(symbol, "b") != null);
            bool hasHeight = (RevitLinkUtils.ParameterByName(symbol, "h") != null || RevitLinkUtils.ParameterByName(symbol, "d") != null);
            return hasWidth && hasHeight;
        }

        /// <summary>
        /// Any symbol with a b parameter passes, so this test only tells shapes apart when called
        /// after IsRectangular has already failed.
        /// </summary>
        private static bool IsCircular(FamilySymbol symbol)
        {
            if (null == symbol || null == symbol.Family)
            {
                return false;
            }
            bool hasWidth = (RevitLinkUtils.ParameterByName(symbol, "b") != null);
            return hasWidth;
        }
    }
}
