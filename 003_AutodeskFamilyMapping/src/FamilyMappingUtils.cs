using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.FamilyMapping.Mapping;
using Autodesk.IndexingService;
using Autodesk.Revit.DB;

namespace Autodesk.FamilyMapping
{
    /// <summary>
    /// The family mapping store shared by the import and the synchronisation: the host family types found for
    /// sections, kept for one command. ResolveDescriptors fills it for the sections of a model and remembers the
    /// document, whose family types the mapping dialog then offers (GetFamiliesAndSymbols, GetSymbols, ...); the
    /// types the user picks or loads are added with AddType, and the type creation looks them up with GetSymbolId.
    /// </summary>
    public class FamilyMappingUtils
    {
        /// <summary>Standard and name of a type that was loaded for no particular section.</summary>
        public const string MissingKey = "<missing>";

        private const string LoadTransactionName = "Load Family Type";

        private static FamilyMappingUtils _instance;

        /// <summary>The family types found for sections, and the types loaded under MissingKey.</summary>
        private readonly List<MappingElement> _types = new List<MappingElement>();

        /// <summary>The document of the last ResolveDescriptors.</summary>
        private Document _document;

        private FamilyMappingUtils()
        {
        }

        public static FamilyMappingUtils Instance
        {
            get { return _instance ?? (_instance = new FamilyMappingUtils()); }
        }

        /// <summary>Forgets every family type found so far, so that nothing of another document is reused.</summary>
        public void Clear()
        {
            _types.Clear();
            _document = null;
        }

        /// <summary>
        /// Finds a family type for each descriptor and gives back those for which none was found, for the mapping
        /// dialog. A descriptor is resolved by a type already known for its standard, name and kind of member, or
        /// by the first of these family and type names that is loaded in the document or, when it is not, can be
        /// loaded from a family file of the index: the user's earlier choice (MappingUtils.GetRevitProfileForGTC);
        /// when the provider allows family mapping, the provider's family for the section (asked with an unknown
        /// country and the current version, so that the provider applies its own country library) and each family
        /// it gives for the section's profile class with the profile size as type name; the family named like the
        /// section's standard or class with the type named like the section. The family must be of the category of
        /// the descriptor's kind of member. The type found is added for the descriptor (AddType). Families are
        /// loaded in a transaction of their own when none is open.
        /// </summary>
        public FamilyDescriptorArray ResolveDescriptors(Service service, IProfileDataProvider provider, Document doc,
                                                        FamilyDescriptorArray descriptors)
        {
            _document = doc;
            var unresolved = new FamilyDescriptorArray();
            if (descriptors == null)
                return unresolved;
            foreach (var descriptor in descriptors)
            {
                if (doc == null || !Resolve(service, provider, doc, descriptor))
                    unresolved.Add(descriptor);
            }
            return unresolved;
        }

        /// <summary>
        /// Adds a family type for a section; it replaces the type known for the same standard, name and kind of
        /// member. Types loaded under MissingKey are kept once per family and type.
        /// </summary>
        public void AddType(MappingElement element)
        {
            if (element == null || element.SymbolId == null || element.SymbolId == ElementId.InvalidElementId)
                return;
            if (IsMissing(element))
                _types.RemoveAll(x => IsMissing(x) && x.ObjectType == element.ObjectType
                                      && x.FamilyName == element.FamilyName && x.SymbolName == element.SymbolName);
            else
                _types.RemoveAll(x => IsFor(x, element.SectionStandard, element.SectionName, element.ObjectType));
            _types.Add(element);
        }

        /// <summary>The id of the family type known for a section; InvalidElementId when none is known.</summary>
        public ElementId GetSymbolId(string sectionStandard, string sectionName, SyncObjectType objectType)
        {
            var element = _types.LastOrDefault(x => !IsMissing(x) && IsFor(x, sectionStandard, sectionName, objectType));
            return element == null ? ElementId.InvalidElementId : element.SymbolId;
        }

        /// <summary>
        /// The family names and the type names offered for a kind of member: the family types of its category in
        /// the document and the types added for it, each name once, sorted.
        /// </summary>
        public void GetFamiliesAndSymbols(SyncObjectType objectType, out List<string> families, out List<string> symbols)
        {
            var types = KnownTypes(objectType).ToList();
            families = types.Select(x => x.Item1).Distinct().OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
            symbols = types.Select(x => x.Item2).Distinct().OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>The first family (in name order) offered for the kind of member that has a type of that name; null when none.</summary>
        public string GetFamilyName(SyncObjectType objectType, string symbolName)
        {
            return KnownTypes(objectType).Where(x => x.Item2 == symbolName).Select(x => x.Item1)
                                         .OrderBy(x => x, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
        }

        /// <summary>The type names of a family offered for the kind of member, sorted; none for an unknown family.</summary>
        public List<string> GetSymbols(SyncObjectType objectType, string familyName)
        {
            return KnownTypes(objectType).Where(x => x.Item1 == familyName).Select(x => x.Item2).Distinct()
                                         .OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>True when the family has a type of that name among those offered for the descriptor's kind of member.</summary>
        public bool IsSymbolMapped(FamilyDescriptor descriptor, string symbolName, string familyName)
        {
            if (descriptor == null || string.IsNullOrEmpty(symbolName) || string.IsNullOrEmpty(familyName))
                return false;
            return KnownTypes(descriptor.ObjectType).Any(x => x.Item1 == familyName && x.Item2 == symbolName);
        }

        /// <summary>The type names written in a family file; none when the file cannot be read without the host.</summary>
        public List<string> GetSymbolNamesFromFile(string filePath)
        {
            var family = Service.ReadFamilyFile(filePath);
            return family == null ? new List<string>() : family.TypeNames.ToList();
        }

        /// <summary>
        /// Loads one type of a family file into the document, or gives it when it is loaded already; null when the
        /// file or the type does not exist or the host cannot load it.
        /// </summary>
        public FamilySymbol LoadFamilySymbol(Document doc, string filePath, string symbolName)
        {
            if (doc == null || string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(symbolName))
                return null;
            // The family is named after the file; the path may use either separator, as the host accepts both.
            var familyName = Path.GetFileNameWithoutExtension(filePath.Replace('\\', '/').Split('/').Last());
            var symbol = GetSymbol(doc, familyName, symbolName);
            if (symbol != null)
                return symbol;
            try
            {
                Modify(doc, () =>
                {
                    if (!doc.LoadFamilySymbol(filePath, symbolName, out symbol))
                        symbol = null;
                });
            }
            catch (Exception)
            {
                // A missing or unreadable file: nothing is loaded.
                symbol = null;
            }
            return symbol;
        }

        /// <summary>The type of that family and name in the document; null when it is not loaded.</summary>
        public FamilySymbol GetSymbol(Document doc, string familyName, string symbolName)
        {
            return Symbols(doc).FirstOrDefault(x => x.Family.Name == familyName && x.Name == symbolName);
        }

        /// <summary>The first type of a family loaded in the document; null when the family is not loaded.</summary>
        public FamilySymbol GetDefaultSymbol(Document doc, string familyName)
        {
            return Symbols(doc).FirstOrDefault(x => x.Family.Name == familyName);
        }

        /// <summary>The host category of the families of a kind of member; INVALID for kinds without families.</summary>
        public BuiltInCategory GetCategory(SyncObjectType objectType)
        {
            switch (objectType)
            {
                case SyncObjectType.Beam:
                    return BuiltInCategory.OST_StructuralFraming;
                case SyncObjectType.Column:
                    return BuiltInCategory.OST_StructuralColumns;
                case SyncObjectType.IsolatedFooting:
                    return BuiltInCategory.OST_StructuralFoundation;
                default:
                    return BuiltInCategory.INVALID;
            }
        }

        /// <summary>
        /// The file name of the family whose types are copied to make a type for a section: the kind of family
        /// and the section class, e.g. "Structural Framing - I.rfa", "Concrete Column - R.rfa" or
        /// "Structural Foundation - R.rfa". Empty for kinds of member without families and for a section without
        /// class.
        /// </summary>
        public string GetDefaultFamilyFileName(FamilyDescriptor descriptor)
        {
            if (descriptor == null || string.IsNullOrEmpty(descriptor.SectionClass))
                return string.Empty;
            string kind;
            switch (descriptor.ObjectType)
            {
                case SyncObjectType.Beam:
                    kind = descriptor.IsConcrete ? "Concrete Framing" : "Structural Framing";
                    break;
                case SyncObjectType.Column:
                    kind = descriptor.IsConcrete ? "Concrete Column" : "Structural Column";
                    break;
                case SyncObjectType.IsolatedFooting:
                    kind = "Structural Foundation";
                    break;
                default:
                    return string.Empty;
            }
            return kind + " - " + descriptor.SectionClass + ".rfa";
        }

        /// <summary>
        /// The file name of the family template for a new family of a kind of member: "Structural Framing.rft" or
        /// "Structural Column.rft", with "Metric " before it for a metric document. Empty for other kinds.
        /// </summary>
        public string GetDefaultFamilyTemplateName(Document doc, SyncObjectType objectType)
        {
            string name;
            switch (objectType)
            {
                case SyncObjectType.Beam:
                    name = "Structural Framing.rft";
                    break;
                case SyncObjectType.Column:
                    name = "Structural Column.rft";
                    break;
                default:
                    return string.Empty;
            }
            return doc != null && doc.DisplayUnitSystem == DisplayUnit.METRIC ? "Metric " + name : name;
        }

        private bool Resolve(Service service, IProfileDataProvider provider, Document doc, FamilyDescriptor descriptor)
        {
            if (descriptor == null)
                return false;
            var knownId = GetSymbolId(descriptor.SectionStandard, descriptor.SectionName, descriptor.ObjectType);
            if (knownId != ElementId.InvalidElementId && doc.GetElement(knownId) is FamilySymbol)
                return true;

            var category = GetCategory(descriptor.ObjectType);
            foreach (var candidate in Candidates(provider, descriptor))
            {
                var symbol = FindOrLoad(service, doc, candidate.Item1, candidate.Item2, category);
                if (symbol != null)
                {
                    AddType(new MappingElement(descriptor.ObjectType, descriptor.SectionStandard, descriptor.SectionName,
                                               symbol.Family.Name, symbol.Name, symbol.Id));
                    return true;
                }
            }
            return false;
        }

        /// <summary>The family and type names to try for a descriptor, in order.</summary>
        private static IEnumerable<Tuple<string, string>> Candidates(IProfileDataProvider provider, FamilyDescriptor descriptor)
        {
            string familyName, symbolName;
            if (MappingUtils.GetRevitProfileForGTC(descriptor.SectionStandard, descriptor.SectionName, descriptor.ObjectType,
                                                   out familyName, out symbolName))
                yield return Tuple.Create(familyName, symbolName);

            if (provider != null && provider.AllowFamilyMapping())
            {
                if (provider.GetFamily(descriptor, Country.Unknown, RevitVersion.Current, out familyName, out symbolName))
                    yield return Tuple.Create(familyName, symbolName);
                string sectionClass, sectionSize;
                if (provider.GetProfile(descriptor, out sectionClass, out sectionSize))
                {
                    foreach (var name in provider.GetFamilyNames(sectionClass) ?? new List<string>())
                        yield return Tuple.Create(name, sectionSize);
                }
            }

            yield return Tuple.Create(descriptor.SectionStandard, descriptor.SectionName);
            yield return Tuple.Create(descriptor.SectionClass, descriptor.SectionName);
        }

        private FamilySymbol FindOrLoad(Service service, Document doc, string familyName, string symbolName, BuiltInCategory category)
        {
            if (string.IsNullOrEmpty(familyName) || string.IsNullOrEmpty(symbolName))
                return null;
            var symbol = GetSymbol(doc, familyName, symbolName);
            if (symbol == null && service != null)
            {
                var family = service.FindFamily(familyName);
                if (family != null && family.TypeNames.Contains(symbolName)
                    && (category == BuiltInCategory.INVALID || family.Category == category.ToString()))
                    symbol = LoadFamilySymbol(doc, family.FileName, symbolName);
            }
            if (symbol == null || (category != BuiltInCategory.INVALID && !IsOfCategory(symbol, category)))
                return null;
            return symbol;
        }

        /// <summary>Family and type names offered for a kind of member: those of the document and those added.</summary>
        private IEnumerable<Tuple<string, string>> KnownTypes(SyncObjectType objectType)
        {
            var category = GetCategory(objectType);
            var inDocument = category == BuiltInCategory.INVALID
                                 ? Enumerable.Empty<FamilySymbol>()
                                 : Symbols(_document).Where(x => IsOfCategory(x, category));
            return inDocument.Select(x => Tuple.Create(x.Family.Name, x.Name))
                             .Concat(_types.Where(x => x.ObjectType == objectType).Select(x => Tuple.Create(x.FamilyName, x.SymbolName)))
                             .Where(x => !string.IsNullOrEmpty(x.Item1) && !string.IsNullOrEmpty(x.Item2));
        }

        private static IEnumerable<FamilySymbol> Symbols(Document doc)
        {
            if (doc == null)
                return Enumerable.Empty<FamilySymbol>();
            return new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Where(x => x.Family != null);
        }

        private static bool IsOfCategory(Element element, BuiltInCategory category)
        {
            return element.Category != null && element.Category.Id.IntegerValue == (int)category;
        }

        private static bool IsMissing(MappingElement element)
        {
            return element.SectionStandard == MissingKey && element.SectionName == MissingKey;
        }

        private static bool IsFor(MappingElement element, string sectionStandard, string sectionName, SyncObjectType objectType)
        {
            return element.ObjectType == objectType
                   && string.Equals(element.SectionStandard ?? string.Empty, sectionStandard ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(element.SectionName ?? string.Empty, sectionName ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Runs a change of the document in the open transaction, or in one of its own when none is open.</summary>
        private static void Modify(Document doc, Action change)
        {
            if (doc.IsModifiable)
            {
                change();
                return;
            }
            using (var transaction = new Transaction(doc, LoadTransactionName))
            {
                transaction.Start();
                try
                {
                    change();
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.RollBack();
                    throw;
                }
            }
        }
    }
}
