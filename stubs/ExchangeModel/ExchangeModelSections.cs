// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): cross sections. A
// section is named (standard, class, name) and may carry an outline and named values; a typed section
// (IGREXSectionType*) also carries the sizes of its shape, in metres.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ADVANCEEXCHANGEMODELLib16
{
    /// <summary>
    /// Each section class keeps its names, outline points, bulges and named double and int
    /// parameters in its own private SectionData and forwards those members to it. Typed section
    /// classes add their shape sizes, report a fixed Type and default Family to
    /// eSectionFamily_Parametric. IsEqual goes through SectionData.AreEqual, which finds the
    /// IGREXSectionType-prefixed shape interface by reflection and compares every double property
    /// it declares against a limit of |tolerance|/1000 + 1e-12, so a tolerance of 0.5 allows 0.0005
    /// between sizes. getRefOffset passes a bounding width, height and centroid to
    /// SectionData.RefOffset, which maps the axis to a column (axis % 3) and a row (axis / 3). For
    /// example, column 0 and row 0 with width 0.2 and height 0.3 give x = -0.1 and y = 0.15.
    /// </summary>
    public enum eSectionFamily
    {
        eSectionFamily_I,
        eSectionFamily_Parametric,
        GREXSection_Custom,
        eSectionFamily_Other
    }

    /// <summary>The shape of a typed section: the plain shapes, the shapes built as custom families, and the concrete
    /// shapes.</summary>
    public enum eProfType
    {
        eProfC,
        eProfCEx,
        eProfF,
        eProfH,
        eProfI,
        eProfIAsym,
        eProfLA,
        eProfLZ,
        eProfR,
        eProfS,
        eProfT,
        eProfU,
        eProfW,
        eProfBox,
        eProfC1,
        eProfC2,
        eProfCM,
        eProfD,
        eProfDE,
        eProfG,
        eProfHL,
        eProfI1,
        eProfI2,
        eProfIA,
        eProfISym,
        eProfL,
        eProfL1,
        eProfL2,
        eProfL3,
        eProfL4,
        eProfL5,
        eProfBAka,
        eProfBAnkovka,
        eProfBArmovanie,
        eProfBAz,
        eProfBAzm,
        eProfBBewehrung,
        eProfBBz,
        eProfBEwzm,
        eProfBFeticzut,
        eProfBFlasnv,
        eProfBHaunch,
        eProfBHb,
        eProfBHh,
        eProfBKapaw,
        eProfBKengeri,
        eProfBKerülés,
        eProfBKolpak,
        eProfBKwz,
        eProfBKzm,
        eProfBLiceg,
        eProfBLicmt,
        eProfBLzpo,
        eProfBOsenie,
        eProfBOsustava,
        eProfBOsuszenie,
        eProfBOtwory,
        eProfBPfostwep,
        eProfBPfostzub,
        eProfBPodstawa,
        eProfBPrimainv,
        eProfBProfC,
        eProfBPute,
        eProfBPutrzim,
        eProfBRebar,
        eProfBRebarc,
        eProfBSekundainv,
        eProfBSkhd,
        eProfBSypakut,
        eProfBTseu,
        eProfBVmz,
        eProfBVnk,
        eProfBVnutozw,
        eProfBVnuzew,
        eProfBVvz,
        eProfBVysov,
        eProfBWdbe,
        eProfBWeewh,
        eProfBWenutaw,
        eProfBWewnent,
        eProfBWezutaw,
        eProfBWmennt,
        eProfBWmenw_ew,
        eProfBZg,
        eProfBZgt,
        eProfBchLcsHcs,
        eProfBch_lcs_hcs,
        eProfBeewh,
        eProfBtseu,
        eProfBwewn_ew
    }

    public interface IGREXSection : IGREXObject
    {
        string Name { get; set; }
        string Standard { get; set; }
        string Class { get; set; }
        eSectionFamily Family { get; set; }
        string InternalName { get; set; }
        double Thickness { get; set; }
        double Portioning { get; set; }
        int NbOfPoints { get; }
        GREXGeometryPoint get_Point(int index);
        double get_Bulge(int index);
        void AddPoint(GREXGeometryPoint point);
        void AddBulge(double bulge);
        void put_DoubleParameter(string name, double value);
        double get_DoubleParameter(string name);
        int get_HasParameter(string name);
        void put_IntParameter(string name, int value);
    }

    public interface GREXSection : IGREXSection
    {
    }

    /// <summary>Computed properties of a section (inertia, shear areas, moduli, principal axis angle).</summary>
    public interface GREXSectionCalcValues
    {
        double Iy { get; set; }
        double Iz { get; set; }
        double Avy { get; set; }
        double Avz { get; set; }
        double Wy { get; set; }
        double Wz { get; set; }
        double Wypl { get; set; }
        double Wzpl { get; set; }
        double Alpha { get; set; }
    }

    public class GREXSectionCalcValuesClass : GREXSectionCalcValues
    {
        public double Iy { get; set; }
        public double Iz { get; set; }
        public double Avy { get; set; }
        public double Avz { get; set; }
        public double Wy { get; set; }
        public double Wz { get; set; }
        public double Wypl { get; set; }
        public double Wzpl { get; set; }
        public double Alpha { get; set; }
    }

    /// <summary>Static properties of a section: area, weight per length, perimeter.</summary>
    public interface GREXSectionStaticValues
    {
        double A { get; set; }
        double G { get; set; }
        double U { get; set; }
    }

    public class GREXSectionStaticValuesClass : GREXSectionStaticValues
    {
        public double A { get; set; }
        public double G { get; set; }
        public double U { get; set; }
    }

    /// <summary>
    /// A section of a given shape with its sizes. Its values are absent (null) unless given.
    /// </summary>
    public interface IGREXSectionType : IGREXSection
    {
        eProfType Type { get; }
        GREXSectionCalcValues SectionCalcValues { get; set; }
        GREXSectionStaticValues SectionStaticValues { get; set; }

        /// <summary>1 when the other section has the same shape and the same sizes within the tolerance (in
        /// millimetres), else 0.</summary>
        int IsEqual(IGREXSectionType section, double tolerance);

        /// <summary>Where the reference point lies, seen from the section's system point (the middle of its
        /// bounding box), in metres: x across, y up.</summary>
        GREXGeometryVector getRefOffset(eReferenceAxis axis);
    }

    public class GREXSectionClass : GREXSection
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; }
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
    }

    /// <summary>What every section holds, and the shape arithmetic of the typed sections.</summary>
    internal class SectionData
    {
        public string Name = string.Empty;
        public string Standard = string.Empty;
        public string Class = string.Empty;
        public string InternalName = string.Empty;
        public readonly List<GREXGeometryPoint> Points = new List<GREXGeometryPoint>();
        public readonly List<double> Bulges = new List<double>();
        public readonly Dictionary<string, double> DoubleParameters = new Dictionary<string, double>();
        public readonly Dictionary<string, int> IntParameters = new Dictionary<string, int>();

        public double GetBulge(int index) => index < Bulges.Count ? Bulges[index] : 0.0;

        /// <summary>A named value; an integer one reads as its number, a missing one as 0.</summary>
        public double GetDoubleParameter(string name)
        {
            if (DoubleParameters.TryGetValue(name, out double value))
                return value;
            return IntParameters.TryGetValue(name, out int intValue) ? intValue : 0.0;
        }

        public int HasParameter(string name) => DoubleParameters.ContainsKey(name) || IntParameters.ContainsKey(name) ? 1 : 0;

        /// <summary>
        /// The reference point of a bounding box width × height seen from its middle; the contour centre is the
        /// centroid (centroidX, centroidY), which is the middle unless the shape says otherwise.
        /// </summary>
        public static GREXGeometryVector RefOffset(double width, double height, double centroidX, double centroidY, eReferenceAxis axis)
        {
            var offset = new GREXGeometryVectorClass();
            if (axis == eReferenceAxis.eContourCenter)
            {
                offset.x = centroidX;
                offset.y = centroidY;
                return offset;
            }
            int column = (int)axis % 3;   // left, sys, right
            int row = (int)axis / 3;      // upper, mid, lower
            offset.x = (column - 1) * width / 2.0;
            offset.y = (1 - row) * height / 2.0;
            return offset;
        }

        /// <summary>Same shape, and every size of that shape within the tolerance (millimetres; sizes are in metres).</summary>
        public static bool AreEqual(IGREXSectionType first, IGREXSectionType second, double tolerance)
        {
            if (first == null || second == null || first.Type != second.Type)
                return false;
            Type shape = ShapeInterface(first.GetType());
            if (shape == null || ShapeInterface(second.GetType()) != shape)
                return false;
            double limit = Math.Abs(tolerance) / 1000.0 + 1e-12;
            foreach (PropertyInfo size in shape.GetProperties().Where(p => p.PropertyType == typeof(double)))
            {
                double a = (double)size.GetValue(first, null);
                double b = (double)size.GetValue(second, null);
                if (Math.Abs(a - b) > limit)
                    return false;
            }
            return true;
        }

        /// <summary>The IGREXSectionType* interface that declares the sizes of a section class.</summary>
        private static Type ShapeInterface(Type sectionClass)
        {
            return sectionClass.GetInterfaces().FirstOrDefault(i => i.Name.StartsWith(nameof(IGREXSectionType), StringComparison.Ordinal)
                                                                    && i.Name != nameof(IGREXSectionType));
        }
    }

    /// <summary>A channel.</summary>
    public interface IGREXSectionTypeC : IGREXSectionType
    {
        double B { get; set; }
        double H { get; set; }
        double H1 { get; set; }
        double H2 { get; set; }
        double E { get; set; }
        double R { get; set; }
        double Tf { get; set; }
        double Tw { get; set; }
    }

    /// <summary>A channel with lips.</summary>
    public interface IGREXSectionTypeCEx : IGREXSectionType
    {
        double B { get; set; }
        double B1 { get; set; }
        double H { get; set; }
        double H1 { get; set; }
        double H2 { get; set; }
        double H3 { get; set; }
        double E { get; set; }
        double R1 { get; set; }
        double R2 { get; set; }
        double R3 { get; set; }
        double Tf { get; set; }
        double Tw { get; set; }
    }

    /// <summary>A flat bar.</summary>
    public interface IGREXSectionTypeF : IGREXSectionType
    {
        double B { get; set; }
        double H { get; set; }
    }

    /// <summary>A hollow section.</summary>
    public interface IGREXSectionTypeH : IGREXSectionType
    {
        double B { get; set; }
        double H { get; set; }
        double S { get; set; }
        double R1 { get; set; }
        double R2 { get; set; }
    }

    /// <summary>A I section.</summary>
    public interface IGREXSectionTypeI : IGREXSectionType
    {
        double B { get; set; }
        double H { get; set; }
        double Tf { get; set; }
        double Tw { get; set; }
        double R1 { get; set; }
        double R2 { get; set; }
        double W1 { get; set; }
        double W2 { get; set; }
        double W3 { get; set; }
        double H3 { get; set; }
    }

    /// <summary>A I section with unequal flanges.</summary>
    public interface IGREXSectionTypeIAsym : IGREXSectionType
    {
        double B1 { get; set; }
        double B2 { get; set; }
        double H { get; set; }
        double Tf1 { get; set; }
        double Tf2 { get; set; }
        double Tw { get; set; }
        double E { get; set; }
    }

    /// <summary>A angle.</summary>
    public interface IGREXSectionTypeLA : IGREXSectionType
    {
        double B { get; set; }
        double H { get; set; }
        double H1 { get; set; }
        double H2 { get; set; }
        double Tf { get; set; }
        double Tw { get; set; }
        double R { get; set; }
        double eX { get; set; }
        double eY { get; set; }
    }

    /// <summary>A Z section.</summary>
    public interface IGREXSectionTypeLZ : IGREXSectionType
    {
        double Bf1 { get; set; }
        double Bf2 { get; set; }
        double H { get; set; }
        double Tf { get; set; }
        double R { get; set; }
        double Dy { get; set; }
    }

    /// <summary>A round tube.</summary>
    public interface IGREXSectionTypeR : IGREXSectionType
    {
        double D { get; set; }
        double T { get; set; }
    }

    /// <summary>A square bar.</summary>
    public interface IGREXSectionTypeS : IGREXSectionType
    {
        double H { get; set; }
    }

    /// <summary>A tee.</summary>
    public interface IGREXSectionTypeT : IGREXSectionType
    {
        double B { get; set; }
        double H { get; set; }
        double Tf { get; set; }
        double Tw { get; set; }
        double R1 { get; set; }
        double R2 { get; set; }
        double H3 { get; set; }
        double E { get; set; }
    }

    /// <summary>A channel with sloped flanges.</summary>
    public interface IGREXSectionTypeU : IGREXSectionType
    {
        double B { get; set; }
        double H { get; set; }
        double Tf { get; set; }
        double Tw { get; set; }
        double R1 { get; set; }
        double R2 { get; set; }
        double W1 { get; set; }
        double H3 { get; set; }
        double H4 { get; set; }
        double E { get; set; }
    }

    /// <summary>A wide flange section.</summary>
    public interface IGREXSectionTypeW : IGREXSectionType
    {
        double B { get; set; }
        double H { get; set; }
        double Tf { get; set; }
        double Tw { get; set; }
        double R1 { get; set; }
        double R2 { get; set; }
        double R3 { get; set; }
        double W1 { get; set; }
        double W2 { get; set; }
        double W3 { get; set; }
        double eY { get; set; }
        double eZ { get; set; }
    }

    public class GREXSectionTypeCClass : IGREXSectionTypeC
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfC;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double H { get; set; }
        public double H1 { get; set; }
        public double H2 { get; set; }
        public double E { get; set; }
        public double R { get; set; }
        public double Tf { get; set; }
        public double Tw { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, -B / 2.0 + E, 0.0, axis);
    }

    public class GREXSectionTypeCExClass : IGREXSectionTypeCEx
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfCEx;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double B1 { get; set; }
        public double H { get; set; }
        public double H1 { get; set; }
        public double H2 { get; set; }
        public double H3 { get; set; }
        public double E { get; set; }
        public double R1 { get; set; }
        public double R2 { get; set; }
        public double R3 { get; set; }
        public double Tf { get; set; }
        public double Tw { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, -B / 2.0 + E, 0.0, axis);
    }

    public class GREXSectionTypeFClass : IGREXSectionTypeF
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfF;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double H { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, 0.0, 0.0, axis);
    }

    public class GREXSectionTypeHClass : IGREXSectionTypeH
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfH;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double H { get; set; }
        public double S { get; set; }
        public double R1 { get; set; }
        public double R2 { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, 0.0, 0.0, axis);
    }

    public class GREXSectionTypeIClass : IGREXSectionTypeI
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfI;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double H { get; set; }
        public double Tf { get; set; }
        public double Tw { get; set; }
        public double R1 { get; set; }
        public double R2 { get; set; }
        public double W1 { get; set; }
        public double W2 { get; set; }
        public double W3 { get; set; }
        public double H3 { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, 0.0, 0.0, axis);
    }

    public class GREXSectionTypeIAsymClass : IGREXSectionTypeIAsym
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfIAsym;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B1 { get; set; }
        public double B2 { get; set; }
        public double H { get; set; }
        public double Tf1 { get; set; }
        public double Tf2 { get; set; }
        public double Tw { get; set; }
        public double E { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(System.Math.Max(B1, B2), H, 0.0, 0.0, axis);
    }

    public class GREXSectionTypeLAClass : IGREXSectionTypeLA
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfLA;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double H { get; set; }
        public double H1 { get; set; }
        public double H2 { get; set; }
        public double Tf { get; set; }
        public double Tw { get; set; }
        public double R { get; set; }
        public double eX { get; set; }
        public double eY { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, -B / 2.0 + eX, -H / 2.0 + eY, axis);
    }

    public class GREXSectionTypeLZClass : IGREXSectionTypeLZ
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfLZ;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double Bf1 { get; set; }
        public double Bf2 { get; set; }
        public double H { get; set; }
        public double Tf { get; set; }
        public double R { get; set; }
        public double Dy { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(Bf1 + Bf2 - Tf, H, 0.0, 0.0, axis);
    }

    public class GREXSectionTypeRClass : IGREXSectionTypeR
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfR;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double D { get; set; }
        public double T { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(D, D, 0.0, 0.0, axis);
    }

    public class GREXSectionTypeSClass : IGREXSectionTypeS
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfS;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double H { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(H, H, 0.0, 0.0, axis);
    }

    public class GREXSectionTypeTClass : IGREXSectionTypeT
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfT;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double H { get; set; }
        public double Tf { get; set; }
        public double Tw { get; set; }
        public double R1 { get; set; }
        public double R2 { get; set; }
        public double H3 { get; set; }
        public double E { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, 0.0, 0.0, axis);
    }

    public class GREXSectionTypeUClass : IGREXSectionTypeU
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfU;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double H { get; set; }
        public double Tf { get; set; }
        public double Tw { get; set; }
        public double R1 { get; set; }
        public double R2 { get; set; }
        public double W1 { get; set; }
        public double H3 { get; set; }
        public double H4 { get; set; }
        public double E { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, -B / 2.0 + E, 0.0, axis);
    }

    public class GREXSectionTypeWClass : IGREXSectionTypeW
    {
        private readonly SectionData _data = new SectionData();

        public int ID { get; set; }
        public string Name { get => _data.Name; set => _data.Name = value; }
        public string Standard { get => _data.Standard; set => _data.Standard = value; }
        public string Class { get => _data.Class; set => _data.Class = value; }
        public eSectionFamily Family { get; set; } = eSectionFamily.eSectionFamily_Parametric;
        public string InternalName { get => _data.InternalName; set => _data.InternalName = value; }
        public double Thickness { get; set; }
        public double Portioning { get; set; }
        public eProfType Type => eProfType.eProfW;
        public GREXSectionCalcValues SectionCalcValues { get; set; }
        public GREXSectionStaticValues SectionStaticValues { get; set; }
        public double B { get; set; }
        public double H { get; set; }
        public double Tf { get; set; }
        public double Tw { get; set; }
        public double R1 { get; set; }
        public double R2 { get; set; }
        public double R3 { get; set; }
        public double W1 { get; set; }
        public double W2 { get; set; }
        public double W3 { get; set; }
        public double eY { get; set; }
        public double eZ { get; set; }

        public int NbOfPoints => _data.Points.Count;
        public GREXGeometryPoint get_Point(int index) => _data.Points[index];
        public double get_Bulge(int index) => _data.GetBulge(index);
        public void AddPoint(GREXGeometryPoint point) => _data.Points.Add(point);
        public void AddBulge(double bulge) => _data.Bulges.Add(bulge);
        public void put_DoubleParameter(string name, double value) => _data.DoubleParameters[name] = value;
        public double get_DoubleParameter(string name) => _data.GetDoubleParameter(name);
        public int get_HasParameter(string name) => _data.HasParameter(name);
        public void put_IntParameter(string name, int value) => _data.IntParameters[name] = value;
        public int IsEqual(IGREXSectionType section, double tolerance) => SectionData.AreEqual(this, section, tolerance) ? 1 : 0;
        public GREXGeometryVector getRefOffset(eReferenceAxis axis) => SectionData.RefOffset(B, H, 0.0, 0.0, axis);
    }
}
