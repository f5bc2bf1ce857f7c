// Stand-in for the host application's structural sections (Autodesk.Revit.DB.Structure.StructuralSections): the
// section of a family type, read from the type's section parameters, and the definition data of a placed member.
// A plain stand-in of a host program: it gives back what the type and the instance hold.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure.StructuralSections
{
    /// <summary>The shape of a family's structural section (a family file may name it in its StructuralSectionShape attribute).</summary>
    public enum StructuralSectionShape
    {
        /// <summary>
        /// This enumeration lists only a few shapes, while Revit's names many more.
        /// </summary>
        NotDefined = 0,
        W = 1,
        Tee = 2,
        WT = 3,
        Angle = 4,
        I_ParallelFlange = 5,
        I_ParallelFlangeNotTapered = 6,
        I_TaperedFlange = 7,
        I_WithFilletSteel__W__AISC_ = 8,
        I_Asymmetric_ = 9
    }

    /// <summary>The general kind of a section, which gives the class of its StructuralSection.</summary>
    public enum StructuralSectionGeneralShape
    {
        Unknown = 0,
        GeneralI = 1,
        GeneralT = 2,
        GeneralH = 3,
        GeneralR = 4,
        GeneralF = 5,
        GeneralS = 6,
        GeneralW = 7,
        GeneralU = 8,
        GeneralC = 9,
        GeneralLA = 10,
        GeneralLZ = 11,
        GeneralCEx = 12
    }

    public enum StructuralSectionErrorCode
    {
        Success = 0,
        InvalidElement = 1
    }

    /// <summary>The section of a family type; its values are the type's section parameters.</summary>
    public class StructuralSection
    {
        private readonly FamilySymbol _symbol;

        internal StructuralSection(FamilySymbol symbol) { _symbol = symbol; }

        public bool IsValidObject => _symbol.Document != null && _symbol.Document.GetElement(_symbol.Id) == _symbol;
        public StructuralSectionShape StructuralSectionShape => _symbol.Family.StructuralSectionShape;
        public StructuralSectionGeneralShape StructuralSectionGeneralShape => _symbol.Family.StructuralSectionGeneralShape;

        public double SectionArea => Value(BuiltInParameter.STRUCTURAL_SECTION_AREA);
        public double ShearAreaStrongAxis => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_SHEAR_AREA_STRONG_AXIS);
        public double ShearAreaWeakAxis => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_SHEAR_AREA_WEAK_AXIS);
        public double ElasticModulusStrongAxis => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_ELASTIC_MODULUS_STRONG_AXIS);
        public double ElasticModulusWeakAxis => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_ELASTIC_MODULUS_WEAK_AXIS);
        public double PlasticModulusStrongAxis => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_PLASTIC_MODULUS_STRONG_AXIS);
        public double PlasticModulusWeakAxis => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_PLASTIC_MODULUS_WEAK_AXIS);
        public double MomentOfInertiaStrongAxis => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_MOMENT_OF_INERTIA_STRONG_AXIS);
        public double MomentOfInertiaWeakAxis => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_MOMENT_OF_INERTIA_WEAK_AXIS);
        public double CentroidHorizontal => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_HORIZ);
        public double CentroidVertical => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_VERTICAL);
        public double Perimeter => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_PERIMETER);
        public double NominalWeight => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_NOMINAL_WEIGHT);
        public double PrincipalAxesAngle => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_ALPHA);

        internal double Value(BuiltInParameter parameter) => _symbol.get_Parameter(parameter)?.AsDouble() ?? 0.0;

        /// <summary>The section class of the family's shape: welded I for asymmetric I shapes, else by general shape.</summary>
        internal static StructuralSection Of(FamilySymbol symbol)
        {
            if (symbol.Family.StructuralSectionShape == StructuralSectionShape.I_Asymmetric_)
                return new StructuralSectionIWelded(symbol);
            switch (symbol.Family.StructuralSectionGeneralShape)
            {
                case StructuralSectionGeneralShape.GeneralI: return new StructuralSectionGeneralI(symbol);
                case StructuralSectionGeneralShape.GeneralT: return new StructuralSectionGeneralT(symbol);
                case StructuralSectionGeneralShape.GeneralU: return new StructuralSectionGeneralU(symbol);
                case StructuralSectionGeneralShape.GeneralW: return new StructuralSectionGeneralW(symbol);
                case StructuralSectionGeneralShape.GeneralR: return new StructuralSectionGeneralR(symbol);
                case StructuralSectionGeneralShape.GeneralF: return new StructuralSectionGeneralF(symbol);
                case StructuralSectionGeneralShape.GeneralLZ: return new StructuralSectionGeneralLZ(symbol);
                case StructuralSectionGeneralShape.GeneralS: return new StructuralSectionGeneralS(symbol);
                case StructuralSectionGeneralShape.GeneralC: return new StructuralSectionGeneralC(symbol);
                case StructuralSectionGeneralShape.GeneralCEx: return new StructuralSectionGeneralCEx(symbol);
                case StructuralSectionGeneralShape.GeneralLA: return new StructuralSectionGeneralLA(symbol);
                case StructuralSectionGeneralShape.GeneralH: return new StructuralSectionGeneralH(symbol);
                default: return new StructuralSection(symbol);
            }
        }
    }

    /// <summary>An I section.</summary>
    public class StructuralSectionGeneralI : StructuralSection
    {
        internal StructuralSectionGeneralI(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double FlangeThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGETHICKNESS);
        public double WebThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
        public double WebFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBFILLET);
        public double FlangeFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGEFILLET);
        public double BoltSpacing => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_BOLT_SPACING);
        public double BoltSpacingTwoRows => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_BOLT_SPACING_TWO_ROWS);
        public double BoltSpacingBetweenRows => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_BOLT_SPACING_BETWEEN_ROWS);
        public double SlopedFlangeAngle => Value(BuiltInParameter.STEEL_SECTION_DES_HEIGTH);
    }

    /// <summary>A welded I section with flanges of their own sizes.</summary>
    public class StructuralSectionIWelded : StructuralSection
    {
        internal StructuralSectionIWelded(FamilySymbol symbol) : base(symbol) { }

        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double WebThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
        public double TopFlangeWidth => Value(BuiltInParameter.STRUCTURAL_SECTION_IWELDED_TOPFLANGEWIDTH);
        public double BottomFlangeWidth => Value(BuiltInParameter.STRUCTURAL_SECTION_IWELDED_BOTTOMFLANGEWIDTH);
        public double TopFlangeThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_IWELDED_TOPFLANGETHICKNESS);
        public double BottomFlangeThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_IWELDED_BOTTOMFLANGETHICKNESS);
    }

    /// <summary>A tee.</summary>
    public class StructuralSectionGeneralT : StructuralSection
    {
        internal StructuralSectionGeneralT(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double WebThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
        public double FlangeThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGETHICKNESS);
        public double WebFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBFILLET);
        public double FlangeFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGEFILLET);
        public double SlopedFlangeAngle => Value(BuiltInParameter.STEEL_SECTION_DES_HEIGTH);
    }

    /// <summary>A channel.</summary>
    public class StructuralSectionGeneralU : StructuralSection
    {
        internal StructuralSectionGeneralU(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double FlangeThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGETHICKNESS);
        public double WebThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
        public double WebFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBFILLET);
        public double FlangeFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGEFILLET);
        public double BoltSpacing => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_BOLT_SPACING);
        public double SlopedFlangeAngle => Value(BuiltInParameter.STEEL_SECTION_DES_HEIGTH);
    }

    /// <summary>An angle with fillets and work lines.</summary>
    public class StructuralSectionGeneralW : StructuralSection
    {
        internal StructuralSectionGeneralW(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double FlangeThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGETHICKNESS);
        public double WebThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
        public double WebFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBFILLET);
        public double FlangeFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGEFILLET);
        public double EdgeFillet => Value(BuiltInParameter.STEEL_SECTION_DES_SIDE_ROUND);
        public double WorkLineLeft => Value(BuiltInParameter.STEEL_SECTION_WORKLINED_LEFT);
        public double WorkLineRight => Value(BuiltInParameter.STEEL_SECTION_WORKLINED_RIGHT);
        public double WorkLineWidth => Value(BuiltInParameter.STEEL_SECTION_WORKLINEW);
    }

    /// <summary>A round tube.</summary>
    public class StructuralSectionGeneralR : StructuralSection
    {
        internal StructuralSectionGeneralR(FamilySymbol symbol) : base(symbol) { }

        public double Diameter => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_DIAMETER);
        public double WallNominalThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
    }

    /// <summary>A flat bar.</summary>
    public class StructuralSectionGeneralF : StructuralSection
    {
        internal StructuralSectionGeneralF(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
    }

    /// <summary>A Z section; its bottom flange width and lip length are the parameters the add-in writes them to (GENERIC_WIDTH1, GENERIC_START_LEVEL).</summary>
    public class StructuralSectionGeneralLZ : StructuralSection
    {
        internal StructuralSectionGeneralLZ(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double WallNominalThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
        public double InnerFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
        public double BottomFlangeWidth => Value(BuiltInParameter.GENERIC_WIDTH1);
        public double LipLength => Value(BuiltInParameter.GENERIC_START_LEVEL);
    }

    /// <summary>A solid round bar.</summary>
    public class StructuralSectionGeneralS : StructuralSection
    {
        internal StructuralSectionGeneralS(FamilySymbol symbol) : base(symbol) { }

        public double Diameter => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_DIAMETER);
    }

    /// <summary>A C section; the lip length is the parameter the add-in writes it to (GENERIC_START_LEVEL).</summary>
    public class StructuralSectionGeneralC : StructuralSection
    {
        internal StructuralSectionGeneralC(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double WallNominalThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
        public double InnerFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
        public double LipLength => Value(BuiltInParameter.GENERIC_START_LEVEL);
    }

    /// <summary>A C section with folded lips; the fold length is the parameter the add-in writes it to (STEEL_SECTION_DES_DIAMETER).</summary>
    public class StructuralSectionGeneralCEx : StructuralSection
    {
        internal StructuralSectionGeneralCEx(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double WallNominalThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
        public double InnerFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
        public double LipLength => Value(BuiltInParameter.GENERIC_START_LEVEL);
        public double FoldLength => Value(BuiltInParameter.STEEL_SECTION_DES_DIAMETER);
    }

    /// <summary>An angle of thin wall; the lip length is the parameter the add-in writes it to (GENERIC_START_LEVEL).</summary>
    public class StructuralSectionGeneralLA : StructuralSection
    {
        internal StructuralSectionGeneralLA(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double WallNominalThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
        public double InnerFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
        public double LipLength => Value(BuiltInParameter.GENERIC_START_LEVEL);
    }

    /// <summary>A hollow section (tube).</summary>
    public class StructuralSectionGeneralH : StructuralSection
    {
        internal StructuralSectionGeneralH(FamilySymbol symbol) : base(symbol) { }

        public double Width => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
        public double Height => Value(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
        public double WallNominalThickness => Value(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
        public double InnerFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
        public double OuterFillet => Value(BuiltInParameter.STRUCTURAL_SECTION_HSS_OUTERFILLET);
    }

    /// <summary>How a placed member lies: its curve, the section's up direction, justification, offsets and
    /// shortenings, as its location and parameters hold them.</summary>
    public class StructuralElementDefinitionData
    {
        public Curve Curve { get; internal set; }
        public Curve CenterCurve { get; internal set; }
        public bool IsMirrored { get; internal set; }
        public XYZ Normal { get; internal set; }
        public YJustification YJust { get; internal set; }
        public ZJustification ZJust { get; internal set; }
        public double YOffset { get; internal set; }
        public double ZOffset { get; internal set; }
        public double StartShortening { get; internal set; }
        public double EndShortening { get; internal set; }
    }

    public static class StructuralSectionUtils
    {
        public static StructuralSection GetStructuralSection(Document document, ElementId elementId)
        {
            var element = document.GetElement(elementId);
            var symbol = element as FamilySymbol ?? (element as FamilyInstance)?.Symbol;
            if (symbol?.Family == null || !symbol.CanHaveStructuralSection() || symbol.Family.StructuralSectionShape == StructuralSectionShape.NotDefined
                && symbol.Family.StructuralSectionGeneralShape == StructuralSectionGeneralShape.Unknown)
                return null;
            return StructuralSection.Of(symbol);
        }

        /// <summary>The definition data of a beam, brace or column placed along a curve.</summary>
        public static StructuralSectionErrorCode GetStructuralElementDefinitionData(Document document, ElementId elementId, out StructuralElementDefinitionData data)
        {
            data = null;
            var instance = document.GetElement(elementId) as FamilyInstance;
            var curve = (instance?.Location as LocationCurve)?.Curve;
            if (curve == null || instance.StructuralType == StructuralType.NonStructural || instance.StructuralType == StructuralType.Footing)
                return StructuralSectionErrorCode.InvalidElement;

            Func<BuiltInParameter, double> number = p => instance.get_Parameter(p)?.AsDouble() ?? 0.0;
            Func<BuiltInParameter, int> integer = p => instance.get_Parameter(p)?.AsInteger() ?? 0;
            XYZ start = curve.GetEndPoint(0), end = curve.GetEndPoint(1);
            // The member axis runs from end to start; up is the global Z made square to it.
            XYZ axis = start.Subtract(end).Normalize();
            XYZ up = axis.CrossProduct(XYZ.BasisZ).CrossProduct(axis);
            if (up.IsZeroLength())
                up = XYZ.BasisX;
            up = up.Normalize();
            double angle = number(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
            XYZ normal = up.Multiply(Math.Cos(angle)).Add(axis.CrossProduct(up).Multiply(Math.Sin(angle))).Normalize();
            bool framing = instance.StructuralType != StructuralType.Column;
            // Curve and CenterCurve are both the location curve here, with no justification or
            // offset applied, unlike Revit, whose CenterCurve follows the section's center.
            data = new StructuralElementDefinitionData
            {
                Curve = curve,
                CenterCurve = curve,
                IsMirrored = instance.Mirrored,
                Normal = normal,
                YJust = framing ? (YJustification)integer(BuiltInParameter.Y_JUSTIFICATION) : YJustification.Center,
                ZJust = framing ? (ZJustification)integer(BuiltInParameter.Z_JUSTIFICATION) : ZJustification.Center,
                YOffset = framing ? number(BuiltInParameter.Y_OFFSET_VALUE) : 0.0,
                ZOffset = framing ? number(BuiltInParameter.Z_OFFSET_VALUE) : 0.0,
                StartShortening = -number(framing ? BuiltInParameter.START_EXTENSION : BuiltInParameter.STRUCTURAL_BEGIN_EXTENSION),
                EndShortening = -number(framing ? BuiltInParameter.END_EXTENSION : BuiltInParameter.STRUCTURAL_END_EXTENSION)
            };
            return StructuralSectionErrorCode.Success;
        }
    }
}
