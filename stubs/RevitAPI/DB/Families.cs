// Stand-in for the host application's families (Autodesk.Revit.DB): families, their types and instances, the
// family manager of a family document, and the family files, which the stand-in keeps in a plain XML form of its
// own: a plain stand-in of a host program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;

namespace Autodesk.Revit.DB
{
    public class Family : Element
    {
        private readonly List<FamilySymbol> _symbols = new List<FamilySymbol>();
        private string _familyName = string.Empty;

        public override string Name
        {
            get { return _familyName; }
            set { Document?.CheckModifiable(); _familyName = value ?? string.Empty; }
        }

        /// <summary>The family's category; its types and their instances follow it.</summary>
        public Category FamilyCategory
        {
            get { return Category; }
            set
            {
                Document?.CheckModifiable();
                Category = value;
                foreach (var symbol in _symbols)
                    symbol.Category = value;
                if (Document != null)
                    foreach (var instance in Document.Elements.OfType<FamilyInstance>().Where(i => i.Symbol != null && i.Symbol.Family == this))
                        instance.Category = value;
            }
        }

        /// <summary>What the family's members are made of (a family file may name it in its StructuralMaterialType attribute).</summary>
        internal StructuralMaterialType StructuralMaterialType { get; set; }

        /// <summary>The number of placement points of an adaptive family (a family file may give it in its
        /// AdaptivePoints attribute); zero for other families.</summary>
        internal int AdaptivePointCount { get; set; }

        /// <summary>The shape of the family's structural section.</summary>
        public StructuralSectionShape StructuralSectionShape { get; internal set; }

        /// <summary>The general kind of the family's section; given by the family file or following from the shape.</summary>
        internal StructuralSectionGeneralShape StructuralSectionGeneralShape { get; set; }

        internal IEnumerable<FamilySymbol> Symbols => _symbols.Where(s => s.Document != null && s.Document.GetElement(s.Id) == s);

        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(Symbols.Select(s => s.Id));

        internal void AddSymbol(FamilySymbol symbol) => _symbols.Add(symbol);

        internal void SetFamilyName(string name) => _familyName = name ?? string.Empty;
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family)
        {
            Family = family;
            Category = family.Category;
            family.AddSymbol(this);
        }

        public Family Family { get; private set; }
        public override string FamilyName => Family?.Name ?? string.Empty;

        /// <summary>Structural framing and column types can have a structural section.</summary>
        public bool CanHaveStructuralSection()
        {
            var id = Category?.Id.IntegerValue;
            return id == (int)BuiltInCategory.OST_StructuralFraming || id == (int)BuiltInCategory.OST_StructuralColumns;
        }

        /// <summary>A type must be active before instances of it are placed; loaded types start inactive.</summary>
        public bool IsActive { get; private set; }

        public void Activate()
        {
            Document?.CheckModifiable();
            IsActive = true;
        }

        public override ElementType Duplicate(string name)
        {
            var copy = (FamilySymbol)base.Duplicate(name);
            copy.Family.AddSymbol(copy);
            return copy;
        }
    }

    public class FamilyInstance : Element
    {
        private bool _facingFlipped;

        private FamilySymbol _symbol;

        public FamilyInstance(FamilySymbol symbol)
        {
            _symbol = symbol;
            Category = symbol.Category;
            TypeId = symbol.Id;
        }

        /// <summary>The instance's type; setting it changes the type of the instance.</summary>
        public FamilySymbol Symbol
        {
            get { return _symbol; }
            set
            {
                Document?.CheckModifiable();
                _symbol = value ?? throw new Exceptions.ArgumentNullException("value");
                TypeId = value.Id;
            }
        }
        public Element Host { get; internal set; }

        /// <summary>An instance is named after its type.</summary>
        public override string Name
        {
            get { return Symbol?.Name ?? base.Name; }
            set { base.Name = value; }
        }
        public StructuralType StructuralType { get; internal set; } = StructuralType.NonStructural;

        /// <summary>The material kind of the instance's family.</summary>
        public StructuralMaterialType StructuralMaterialType => Symbol?.Family?.StructuralMaterialType ?? StructuralMaterialType.Undefined;

        /// <summary>True after an odd number of mirrorings.</summary>
        public bool Mirrored { get; internal set; }

        public bool CanFlipFacing => true;
        public bool FacingFlipped => _facingFlipped;

        /// <summary>The direction the instance faces: its transform's Y axis, reversed when flipped.</summary>
        public XYZ FacingOrientation
        {
            get
            {
                XYZ facing = GetTotalTransform().BasisY;
                return _facingFlipped ? facing.Negate() : facing;
            }
        }

        /// <summary>A column whose location is a curve that is not vertical.</summary>
        public bool IsSlantedColumn
        {
            get
            {
                var curve = (Location as LocationCurve)?.Curve;
                if (StructuralType != StructuralType.Column || curve == null)
                    return false;
                XYZ axis = curve.GetEndPoint(1).Subtract(curve.GetEndPoint(0));
                return new XYZ(axis.X, axis.Y, 0.0).GetLength() > 1e-9;
            }
        }

        /// <summary>The placement points of an adaptive component.</summary>
        internal List<ElementId> PlacementPoints { get; } = new List<ElementId>();

        /// <summary>The direction given when the instance was placed on a host or with a reference direction.</summary>
        internal XYZ ReferenceDirection { get; set; }

        public SweptProfile SweptProfile { get; set; }

        /// <summary>Whether the ends of a framing member extend to the members they meet; null for other instances.</summary>
        public IExtension ExtensionUtility =>
            StructuralType == StructuralType.Beam || StructuralType == StructuralType.UnknownFraming ? _extension ?? (_extension = new FramingExtension(this)) : null;

        private IExtension _extension;

        public bool flipFacing()
        {
            Document?.CheckModifiable();
            _facingFlipped = !_facingFlipped;
            return true;
        }

        /// <summary>The instance's coordinate system: the location point turned by its rotation, or the start of the
        /// location curve with X along the curve.</summary>
        public Transform GetTotalTransform()
        {
            var transform = Transform.Identity;
            if (Location is LocationPoint point)
            {
                XYZ x = ReferenceDirection != null && !ReferenceDirection.IsZeroLength()
                    ? ReferenceDirection.Normalize()
                    : new XYZ(Math.Cos(point.Rotation), Math.Sin(point.Rotation), 0.0);
                transform = Transform.CreateCoordinateSystem(point.Point, x, XYZ.BasisZ);
            }
            else if (Location is LocationCurve location)
            {
                XYZ start = location.Curve.GetEndPoint(0);
                XYZ x = location.Curve.GetEndPoint(1).Subtract(start).Normalize();
                transform = Transform.CreateCoordinateSystem(start, x, XYZ.BasisZ);
            }
            if (Mirrored)
                transform.BasisX = transform.BasisX.Negate();
            return transform;
        }

        /// <summary>The geometry of the instance's type, in the type's own coordinates.</summary>
        public GeometryElement GetOriginalGeometry(Options options) => Symbol?.get_Geometry(options);

        public bool HasSweptProfile() => SweptProfile != null;
        public SweptProfile GetSweptProfile() => SweptProfile;

        internal override bool DependsOn(Element element) => Host == element;
    }

    public static class AdaptiveComponentInstanceUtils
    {
        public static bool IsAdaptiveFamilySymbol(FamilySymbol familySymbol) => familySymbol?.Family != null && familySymbol.Family.AdaptivePointCount > 0;

        /// <summary>An instance of an adaptive type with its placement points, all at the origin until they are moved.</summary>
        public static FamilyInstance CreateAdaptiveComponentInstance(Document doc, FamilySymbol famSymbol)
        {
            if (!IsAdaptiveFamilySymbol(famSymbol))
                throw new Exceptions.ArgumentException("The type is not an adaptive component.");
            var instance = Creation.InstancePlacement.Place(doc, famSymbol, new LocationPoint(XYZ.Zero), null, StructuralType.NonStructural, null, null);
            for (int i = 0; i < famSymbol.Family.AdaptivePointCount; i++)
                instance.PlacementPoints.Add(doc.AddElement(new ReferencePoint { Owner = instance }).Id);
            return instance;
        }

        public static IList<ElementId> GetInstancePlacementPointElementRefIds(FamilyInstance famInst) => famInst.PlacementPoints.ToList();
    }

    public interface IExtension
    {
        void set_Extended(int end, bool extended);
    }

    internal class FramingExtension : IExtension
    {
        private readonly Element _owner;
        private readonly bool[] _extended = new bool[2];

        public FramingExtension(Element owner) { _owner = owner; }

        public void set_Extended(int end, bool extended)
        {
            _owner.Document?.CheckModifiable();
            _extended[End(end)] = extended;
        }

        private static int End(int end)
        {
            if (end != 0 && end != 1)
                throw new Exceptions.ArgumentOutOfRangeException("end", "The end must be 0 or 1.");
            return end;
        }
    }

    /// <summary>An annotation placed in a view (a tag or symbol), not a model element.</summary>
    public class AnnotationSymbol : FamilyInstance
    {
        internal AnnotationSymbol(FamilySymbol symbol) : base(symbol) { }
    }

    public class SweptProfile
    {
        private readonly Profile _profile;

        public SweptProfile(Profile profile) { _profile = profile; }

        public Profile GetSweptProfile() => _profile;
    }

    public class Profile
    {
        public CurveArray Curves { get; set; } = new CurveArray();
    }

    /// <summary>The types and parameters of a family document.</summary>
    public class FamilyManager
    {
        private readonly Document _doc;
        private readonly List<FamilyType> _types = new List<FamilyType>();
        private readonly List<FamilyParameter> _parameters = new List<FamilyParameter>();

        internal FamilyManager(Document doc) { _doc = doc; }

        internal FamilyType CurrentType { get; private set; }

        internal IEnumerable<FamilyType> Types => _types;
        internal IEnumerable<FamilyParameter> FamilyParameters => _parameters;

        public FamilyType NewType(string typeName)
        {
            _doc.CheckModifiable();
            if (string.IsNullOrEmpty(typeName) || _types.Any(t => t.Name == typeName))
                throw new Exceptions.ArgumentException("The type name is empty or already used: " + typeName);
            var type = new FamilyType(typeName);
            _types.Add(type);
            return CurrentType = type;
        }

        public FamilyParameter AddParameter(string parameterName, BuiltInParameterGroup parameterGroup, ParameterType parameterType, bool isInstance)
        {
            _doc.CheckModifiable();
            if (string.IsNullOrEmpty(parameterName) || _parameters.Any(p => p.Definition.Name == parameterName))
                throw new Exceptions.ArgumentException("The parameter name is empty or already used: " + parameterName);
            var parameter = new FamilyParameter(parameterName, parameterType, isInstance);
            _parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Takes a loaded type's parameters as a family type (for Document.EditFamily).</summary>
        internal void AddTypeFrom(FamilySymbol symbol)
        {
            var type = new FamilyType(symbol.Name);
            foreach (var parameter in symbol.Parameters.Where(p => p.HasValue))
            {
                var familyParameter = _parameters.FirstOrDefault(p => p.Definition.Name == parameter.Definition.Name);
                if (familyParameter == null)
                    _parameters.Add(familyParameter = new FamilyParameter(parameter.Definition.Name, FamilyParameter.TypeOf(parameter.StorageType), false));
                type.Values[familyParameter.Definition.Name] = FamilyFile.Text(parameter);
            }
            _types.Add(type);
            CurrentType = type;
        }
    }

    public class FamilyParameter
    {
        internal FamilyParameter(string name, ParameterType parameterType, bool isInstance)
        {
            Definition = new Definition(name);
            ParameterType = parameterType;
            IsInstance = isInstance;
        }

        public Definition Definition { get; }
        internal bool IsInstance { get; }
        internal ParameterType ParameterType { get; }

        internal static ParameterType TypeOf(StorageType storageType) =>
            storageType == StorageType.String ? ParameterType.Text : storageType == StorageType.Integer ? ParameterType.Integer : ParameterType.Number;
    }

    public class FamilyType
    {
        internal FamilyType(string name) { Name = name; }

        public string Name { get; }

        /// <summary>The type's parameter values as the family file writes them.</summary>
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A family file of the stand-in: an XML file &lt;Family Category="OST_..."&gt; with a &lt;Type Name="..."&gt; per type
    /// and its &lt;Parameter Name="..." Value="..."/&gt;; the family's name is the file name. A parameter named after a
    /// BuiltInParameter member is that built-in parameter. Values are numbers (invariant culture, lengths in feet)
    /// or text. Family templates are the same form without types.
    /// </summary>
    internal class FamilyFile
    {
        internal class TypeEntry
        {
            public string Name;
            public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
        }

        public string Name;
        public BuiltInCategory Category = BuiltInCategory.INVALID;
        public StructuralSectionShape SectionShape = StructuralSectionShape.NotDefined;
        public StructuralSectionGeneralShape GeneralShape = StructuralSectionGeneralShape.Unknown;
        public StructuralMaterialType MaterialType = StructuralMaterialType.Undefined;
        public int AdaptivePoints;
        public List<TypeEntry> Types = new List<TypeEntry>();

        /// <summary>The host accepts both path separators; so does the stand-in.</summary>
        public static string LocalPath(string path) =>
            (path ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

        public static FamilyFile Read(string path)
        {
            string local = LocalPath(path);
            if (string.IsNullOrEmpty(path) || !File.Exists(local))
                throw new Exceptions.FileNotFoundException("The family file does not exist: " + path);
            XElement root;
            try
            {
                root = XDocument.Load(local).Root;
            }
            catch (System.Xml.XmlException e)
            {
                throw new Exceptions.InvalidOperationException("The file is not a family file: " + path + " (" + e.Message + ")");
            }
            if (root == null || root.Name.LocalName != "Family")
                throw new Exceptions.InvalidOperationException("The file is not a family file: " + path);
            var file = new FamilyFile { Name = Path.GetFileNameWithoutExtension(local) };
            BuiltInCategory category;
            if (Enum.TryParse((string)root.Attribute("Category") ?? string.Empty, out category))
                file.Category = category;
            Enum.TryParse((string)root.Attribute("StructuralSectionShape") ?? string.Empty, out file.SectionShape);
            Enum.TryParse((string)root.Attribute("StructuralMaterialType") ?? string.Empty, out file.MaterialType);
            int.TryParse((string)root.Attribute("AdaptivePoints") ?? string.Empty, NumberStyles.Integer, CultureInfo.InvariantCulture, out file.AdaptivePoints);
            if (!Enum.TryParse((string)root.Attribute("StructuralSectionGeneralShape") ?? string.Empty, out file.GeneralShape))
                file.GeneralShape = GeneralShapeOf(file.SectionShape);
            foreach (var type in root.Elements("Type"))
            {
                var entry = new TypeEntry { Name = (string)type.Attribute("Name") ?? string.Empty };
                foreach (var parameter in type.Elements("Parameter"))
                    entry.Parameters.Add(new KeyValuePair<string, string>((string)parameter.Attribute("Name") ?? string.Empty,
                                                                          (string)parameter.Attribute("Value") ?? string.Empty));
                file.Types.Add(entry);
            }
            return file;
        }

        /// <summary>The file form of a family document: its category and the family manager's types.</summary>
        public static FamilyFile Of(Document familyDoc)
        {
            var file = new FamilyFile { Name = familyDoc.Title };
            var categoryId = familyDoc.OwnerFamily?.Category?.Id;
            if (categoryId != null)
                file.Category = (BuiltInCategory)categoryId.IntegerValue;
            foreach (var type in familyDoc.FamilyManager.Types)
            {
                var entry = new TypeEntry { Name = type.Name };
                foreach (var parameter in familyDoc.FamilyManager.FamilyParameters)
                {
                    string value;
                    if (!type.Values.TryGetValue(parameter.Definition.Name, out value))
                        value = parameter.ParameterType == ParameterType.Text ? string.Empty : "0";
                    entry.Parameters.Add(new KeyValuePair<string, string>(parameter.Definition.Name, value));
                }
                file.Types.Add(entry);
            }
            return file;
        }

        public void Write(string path)
        {
            var root = new XElement("Family", new XAttribute("Category", Category.ToString()),
                Types.Select(t => new XElement("Type", new XAttribute("Name", t.Name),
                    t.Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Key), new XAttribute("Value", p.Value))))));
            new XDocument(root).Save(LocalPath(path));
        }

        /// <summary>Adds the family and its types (or only the named one) to the document.</summary>
        public Family AddTo(Document doc, string onlyType = null)
        {
            var family = new Family
            {
                Category = DB.Category.GetCategory(doc, this.Category),
                StructuralSectionShape = SectionShape,
                StructuralMaterialType = MaterialType,
                AdaptivePointCount = AdaptivePoints,
                StructuralSectionGeneralShape = GeneralShape
            };
            family.SetFamilyName(Name);
            doc.AddElement(family);
            foreach (var type in Types.Where(t => onlyType == null || t.Name == onlyType))
                AddType(doc, family, type);
            // A family without types gets one named after the family, as in the host.
            if (Types.Count == 0)
                AddType(doc, family, new TypeEntry { Name = Name });
            return family;
        }

        public FamilySymbol AddType(Document doc, Family family, TypeEntry type)
        {
            var symbol = new FamilySymbol(family);
            doc.AddElement(symbol);
            symbol.Name = type.Name;
            foreach (var pair in type.Parameters)
            {
                double number;
                bool isNumber = double.TryParse(pair.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                BuiltInParameter builtIn;
                if (!Enum.TryParse(pair.Key, out builtIn) || int.TryParse(pair.Key, out _))
                    builtIn = BuiltInParameter.INVALID;
                var parameter = symbol.LookupParameter(pair.Key) ??
                                symbol.AddParameter(pair.Key, isNumber ? StorageType.Double : StorageType.String, builtIn);
                parameter.Store(parameter.StorageType == StorageType.String ? (object)pair.Value : number);
            }
            // An isolated footing type gives its width and length as the foundation's width and length too.
            foreach (var size in new[] { new[] { BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH, BuiltInParameter.STRUCTURAL_ISOLATED_FOUNDATION_WIDTH },
                                         new[] { BuiltInParameter.STRUCTURAL_FOUNDATION_LENGTH, BuiltInParameter.STRUCTURAL_ISOLATED_FOUNDATION_LENGTH } })
            {
                var isolated = size[1];
                if (symbol.get_Parameter(isolated) != null && symbol.get_Parameter(size[0]) == null)
                    symbol.AddBuiltIn(size[0], StorageType.Double, e => e.get_Parameter(isolated).AsDouble());
            }
            return symbol;
        }

        /// <summary>I shapes are general I sections, T shapes general T sections, angles general L sections.</summary>
        private static StructuralSectionGeneralShape GeneralShapeOf(StructuralSectionShape shape)
        {
            switch (shape)
            {
                case StructuralSectionShape.W:
                case StructuralSectionShape.I_ParallelFlange:
                case StructuralSectionShape.I_ParallelFlangeNotTapered:
                case StructuralSectionShape.I_TaperedFlange:
                case StructuralSectionShape.I_WithFilletSteel__W__AISC_:
                case StructuralSectionShape.I_Asymmetric_:
                    return StructuralSectionGeneralShape.GeneralI;
                case StructuralSectionShape.Tee:
                case StructuralSectionShape.WT:
                    return StructuralSectionGeneralShape.GeneralT;
                case StructuralSectionShape.Angle:
                    return StructuralSectionGeneralShape.GeneralLA;
                default:
                    return StructuralSectionGeneralShape.Unknown;
            }
        }

        public static string Text(Parameter parameter)
        {
            switch (parameter.StorageType)
            {
                case StorageType.Double: return parameter.AsDouble().ToString("R", CultureInfo.InvariantCulture);
                case StorageType.Integer: return parameter.AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId: return parameter.AsElementId().IntegerValue.ToString(CultureInfo.InvariantCulture);
                default: return parameter.AsString() ?? string.Empty;
            }
        }
    }
}
