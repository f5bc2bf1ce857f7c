/*
 * Finds or creates the Revit element type to use for an exchanged structural object in the active
 * document. GetOrCreateSymbol switches on the object's SyncType and first calls a matching
 * GetElementType overload. Only when that finds nothing does it call a CreateElementType overload
 * through CreateSymbol. Beams and columns are found through the family mapping and built from
 * template families, either by duplicating and sizing a default symbol or, for profiles
 * IsPSDynamic accepts, by drawing a new extruded profile family. Walls, floors and footings are
 * matched by comparers against GenericTypes, a static per-class element cache that each newly
 * created type is appended to and that stays filled until Clear empties it.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BIMConnect.Utils
{
    /// <summary>
    /// All state lives in the static GenericTypes cache, which is keyed by element class only and
    /// holds elements of whichever document filled it. Before working against a different document,
    /// callers must call Clear.
    /// </summary>
    public static class RevitSymbols
    {
        /// <summary>
        /// The four name prefixes hold the same text. The wall, floor and continuous footing
        /// builders append dimensions and the material key to it, and the isolated footing builder
        /// appends three dimensions joined by "x".
        /// </summary>
        private const string WALL_TYPE_PREFIX = "ASAC - ";
        private const string FLOOR_TYPE_PREFIX = "ASAC - ";
        private const string FOOTING_C_TYPE_PREFIX = "ASAC - ";
        private const string FOOTING_I_TYPE_PREFIX = "ASAC - ";

        /// <summary>
        /// Maps an element class to the List&lt;T&gt; of that class read from the document.
        /// GetHostObjects fills an entry on first use and AddNewType appends created types to the
        /// same list. Later lookups in the same session therefore see types created earlier without
        /// collecting the document again.
        /// </summary>
        private static GenericDictionary GenericTypes = new GenericDictionary();

        /// <summary>
        /// Empties the element cache, so the next lookup of each class collects it from the
        /// document again.
        /// </summary>
        public static void Clear()
        {
            GenericTypes.Clear();
        }

        /// <summary>
        /// Returns the found or created type cast to T. It returns default(T) when app or obj is
        /// null, when nothing can be found or created, or when the type is of another class: a wall
        /// resolves to a WallType, so asking for FamilySymbol with a wall returns null. The lookup
        /// also has to run before creation because it fills the GenericTypes entries that the wall,
        /// floor and footing create paths read and append to.
        /// </summary>
        public static T GetOrCreateSymbol<T>(UIApplication app, RevitObject obj) where T : class
		{
			if (app == null || obj == null)
				return default(T);

			// Lookup and creation below both work on the document this call returns, and
			// CreateSymbol fetches it again the same way.
			Document doc = RevitLinkUtils.getActiveDocument(app);
			ElementType elmType = null;
            // A SyncType outside these six cases leaves elmType null, and CreateSymbol then
            // returns null for it as well.
            switch (obj.SyncType)
            {
                case SyncObjectType.Beam:
                    elmType = GetElementType(doc, obj as RevitBeam);
                    break;
                case SyncObjectType.Column:
                    elmType = GetElementType(doc, obj as RevitColumn);
                    break;
                case SyncObjectType.Wall:
                    elmType = GetElementType(doc, obj as RevitWall);
                    break;
                case SyncObjectType.Slab:
                    elmType = GetElementType(doc, obj as RevitSlab);
                    break;
                case SyncObjectType.ContinuousFooting:
                    elmType = GetElementType(doc, obj as RevitFootingC);
                    break;
                case SyncObjectType.IsolatedFooting:
                    elmType = GetElementType(doc, obj as RevitFootingI);
                    break;
            }
            // Creation is tried only when nothing matched. For beams and columns this includes a
            // mapped type whose exported profile differs from the exchanged section.
            if (elmType == null)
            {
                elmType = CreateSymbol(app, obj);
            }                

            // The type test discards a type of another class without throwing and also rejects
            // null.
            if (elmType != null && elmType is T)
                return elmType as T;

            return default(T);
        }

        /// <summary>
        /// Uses the same switch as GetOrCreateSymbol but calls the CreateElementType overloads. An
        /// object whose SyncType has no case here yields null.
        /// </summary>
        private static ElementType CreateSymbol(UIApplication app, RevitObject obj)
        {
            if (app == null || obj == null)
                return null;

            Document doc = RevitLinkUtils.getActiveDocument(app);
            ElementType elmType = null;
            switch (obj.SyncType)
            {
                case SyncObjectType.Beam:
                    elmType = CreateElementType(doc, obj as RevitBeam);
                    break;
                case SyncObjectType.Column:
                    elmType = CreateElementType(doc, obj as RevitColumn);
                    break;
                case SyncObjectType.Wall:
                    elmType = CreateElementType(doc, obj as RevitWall);
                    break;
                case SyncObjectType.Slab:
                    elmType = CreateElementType(doc, obj as RevitSlab);
                    break;
                case SyncObjectType.ContinuousFooting:
                    elmType = CreateElementType(doc, obj as RevitFootingC);
                    break;
                case SyncObjectType.IsolatedFooting:
                    elmType = CreateElementType(doc, obj as RevitFootingI);
                    break;
            }

			return elmType;
		}
        
		/// <summary>
		/// Returns the cached list for T, or collects every element of class T from doc once and
		/// caches it. A null doc gives a fresh empty list that is not cached. The list returned is
		/// the cached instance itself, so callers and AddNewType share it.
		/// </summary>
		private static List<T> GetHostObjects<T>(Document doc) where T : class
        {
            if (doc == null)
                return new List<T>();
            
            Type type = typeof(T);
            List<T> objs = new List<T>();
            if (GenericTypes.ContainsKey(type))
            {
                objs = GenericTypes.GetValue<List<T>>(type);
            }
            else
            {
                // OfClass filters by element class only, so the cached list holds every element of
                // that class in the document, whatever its category.
                objs = new FilteredElementCollector(doc).OfClass(type).Cast<T>().ToList();
                GenericTypes.Add(type, objs);
            }
            return objs;
        }

		/// <summary>
		/// Works like the overload above, but restricts the first collection to one built-in
		/// category. An INVALID category, like a null doc, gives an empty list that is not cached.
		/// </summary>
		private static List<T> GetHostObjects<T>(Document doc, Autodesk.Revit.DB.BuiltInCategory cat) where T : class
		{
			if (doc == null || cat == BuiltInCategory.INVALID)
				return new List<T>();

			Type type = typeof(T);
			List<T> objs = new List<T>();
			// The cache key is the element class alone. Once FamilySymbol is cached, later calls
			// return that list whatever cat they pass, so the category filter applies only to the
			// call that fills the entry.
			if (GenericTypes.ContainsKey(type))
			{
				objs = GenericTypes.GetValue<List<T>>(type);
			}
			else
			{
				objs = new FilteredElementCollector(doc).OfClass(type).WherePasses(new ElementCategoryFilter(cat)).Cast<T>().ToList();
				GenericTypes.Add(type, objs);
			}
			return objs;
		}

		/// <summary>
		/// The AddNewType overloads append a created type to the cached list of its class, so the
		/// comparer lookups find it next time, and they ignore null. They read the list with
		/// GetValue, so it must already be cached. In GetOrCreateSymbol the lookup for the same
		/// object kind fills it before creation runs.
		/// </summary>
		private static void AddNewType(WallType wallType)
        {
            if (wallType != null)
                GenericTypes.GetValue<List<WallType>>(typeof(WallType)).Add(wallType);
        }

        private static void AddNewType(FloorType floorType)
        {
            if (floorType != null)
                GenericTypes.GetValue<List<FloorType>>(typeof(FloorType)).Add(floorType);
        }

        private static void AddNewType(WallFoundationType foundationType)
        {
            if (foundationType != null)
                GenericTypes.GetValue<List<WallFoundationType>>(typeof(WallFoundationType)).Add(foundationType);
        }

        private static void AddNewType(FamilySymbol symbol)
        {
            if (symbol != null)
                GenericTypes.GetValue<List<FamilySymbol>>(typeof(FamilySymbol)).Add(symbol);
        }

        /// <summary>
        /// Finds the type mapped to the beam's standard and name, falling back to its class and
        /// name. When the section is an IGREXSectionType and the mapped type's profile can be
        /// exported, the two are compared with a tolerance of 0.1. A mismatch returns null, so a
        /// new type gets created. A mapped id that does not resolve to an ElementType also gives
        /// null.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitBeam beam)
        {
            if (doc == null || beam == null)
                return null;

            ElementType elmType = null;
            // The mapping key combines a standard or class, the member name and the object kind.
            ElementId elmTypeId = FamilyMappingUtils.Instance.GetSymbolId(beam.Standard, beam.Name, beam.SyncType);
			if (elmTypeId == null || elmTypeId == ElementId.InvalidElementId) // if standard not available
				elmTypeId = FamilyMappingUtils.Instance.GetSymbolId(beam.Class, beam.Name, beam.SyncType);

            // If both lookups give no valid id, the result stays null and GetOrCreateSymbol goes
            // on to the template path.
            if (elmTypeId != null && elmTypeId != ElementId.InvalidElementId)
            {
                // compare profile section values
                if (beam.Section is IGREXSectionType)
                {
                    var advanceSection = beam.Section as IGREXSectionType;

                    // get section
                    var revitSection = DynamicProfilesExporter.ExportProfile(elmTypeId);
                    // If the mapped type's profile cannot be exported, the mapping is used without
                    // any comparison.
                    if (revitSection != null)
                    {
                        // Returning null instead of the mapped type makes GetOrCreateSymbol build
                        // a fresh type rather than reuse one whose profile does not fit the
                        // section.
                        if (advanceSection.IsEqual(revitSection, 0.1) == 0) // no match
                        {
                            return null;
                        }
                    }

                }
                // The id comes from the mapping, so the element is checked to be an ElementType
                // before it is returned; anything else leaves the result null.
                Element elm = RevitLinkUtils.GetElement(elmTypeId, doc);
                if (elm != null && elm is ElementType)
                {
                    elmType = elm as ElementType;
                }
                
            }

            return elmType;
        }

        /// <summary>
        /// Column counterpart of the beam lookup, with the same standard-then-class fallback and
        /// the same profile comparison and tolerance.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitColumn column)
        {
            if (doc == null || column == null)
                return null;

            ElementType elmType = null;
            ElementId elmTypeId = FamilyMappingUtils.Instance.GetSymbolId(column.Standard, column.Name, column.SyncType);
			if (elmTypeId == null || elmTypeId == ElementId.InvalidElementId) // if standard not available
				elmTypeId = FamilyMappingUtils.Instance.GetSymbolId(column.Class, column.Name, column.SyncType);

            if (elmTypeId != null && elmTypeId != ElementId.InvalidElementId)
            {
                // compare profile section values
                if (column.Section is IGREXSectionType)
                {
                    var advanceSection = column.Section as IGREXSectionType;

                    // get section
                    var revitSection = DynamicProfilesExporter.ExportProfile(elmTypeId);
                    if (revitSection != null)
                    {
                        if (advanceSection.IsEqual(revitSection, 0.1) == 0) // no match
                        {
                            return null;
                        }
                    }

                }
                Element elm = RevitLinkUtils.GetElement(elmTypeId, doc);
                if (elm != null && elm is ElementType)
                {
                    elmType = elm as ElementType;
                }

            }

            return elmType;
        }

        /// <summary>
        /// Returns the first cached WallFoundationType that WallFoundationTypeComparer judges equal
        /// for the footing's thickness, base width and material key, or null. The first call caches
        /// every WallFoundationType for the create path.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitFootingC footing)
        {
            if (doc == null || footing == null)
                return null;
			WallFoundationTypeComparer comparer = new WallFoundationTypeComparer(footing.Thickness, footing.BaseWidth, footing.MaterialId);
			WallFoundationType type = GetHostObjects<WallFoundationType>(doc).Where(x => comparer.Equals(x)).FirstOrDefault();
			return type;
        }

        /// <summary>
        /// Returns the first cached wall type that WallTypeComparer judges equal for thickness and
        /// material key, or null. The first wall lookup also caches every WallType, which
        /// CreateElementType for walls reads as its base list.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitWall wall)
        {
            if (doc == null || wall == null)
                return null;

            WallTypeComparer comparer = new WallTypeComparer(wall.Thickness, wall.MaterialId);
            WallType type = GetHostObjects<WallType>(doc).Where(x => comparer.Equals(x)).FirstOrDefault();
            return type;
        }

        /// <summary>
        /// Returns the first cached floor type that FloorTypeComparer judges equal for thickness
        /// and material key, or null. This call caches FloorType for the floor create path.
        /// </summary>
        private static ElementType GetElementType(Document doc, RevitSlab slab)
        {
            if (doc == null || slab == null)
                return null;
            
            FloorTypeComparer comparer = new FloorTypeComparer(slab.Thickness, slab.MaterialId);
            FloorType type = GetHostObjects<FloorType>(doc).Where(x => comparer.Equals(x)).FirstOrDefault();
            return type;
        }

		/// <summary>
		/// Searches FamilySymbols in the structural foundation category with
		/// IsolatedFootingComparer, using length, width and height. This call also caches the
		/// FamilySymbol list that AddNewType(FamilySymbol) appends to.
		/// </summary>
		private static ElementType GetElementType(Document doc, RevitFootingI footing)
		{
			if (doc == null || footing == null)
				return null;
			IsolatedFootingComparer comparer = new IsolatedFootingComparer(footing.Length, footing.Width, footing.Height);
			FamilySymbol type = GetHostObjects<FamilySymbol>(doc, Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFoundation).Where(x => comparer.Equals(x)).FirstOrDefault();
			return type;
		}

		/// <summary>
		/// Builds a beam type from a template family through CreateSymbolUsingTemplate and records
		/// it in the family mapping. A beam without a section gives null, and nothing is mapped.
		/// </summary>
		private static ElementType CreateElementType(Document doc, RevitBeam beam)
        {
            if (doc == null || beam == null)
                return null;

            FamilySymbol symbol = null;
            if (beam.Section != null)
            {
                // CreateSymbolUsingTemplate reads this descriptor's concrete flag, section name,
                // standard and object type to choose the template, the symbol name and the build
                // path.
                FamilyDescriptor desc = new FamilyDescriptor(beam.Name, beam.Class, beam.Standard, beam.SyncType,
                    beam.IsConcrete, beam.Section is IGREXSectionType);

                // create the family and symbol if needed
                symbol = CreateSymbolUsingTemplate(doc, desc, beam.Section);

                // The mapping is stored under the standard rather than the class. The next
                // GetElementType call for the same member therefore finds it on its first,
                // standard-based lookup.
                if (symbol != null)
                {
                    // save mapping with the given type name
                    FamilyMappingUtils.Instance.AddType(new MappingElement(beam.SyncType, beam.Standard, 
                        beam.Name, symbol.Family.Name, symbol.Name, symbol.Id));
                }
            }
            return symbol;
        }

        /// <summary>
        /// Column counterpart of the beam builder: it creates through the template path and maps
        /// the new symbol under the column's standard and name.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitColumn column)
        {
            if (doc == null || column == null)
                return null;

            FamilySymbol symbol = null;
            if (column.Section != null)
            {
                FamilyDescriptor desc = new FamilyDescriptor(column.Name, column.Class, column.Standard, column.SyncType,
                    column.IsConcrete, column.Section is IGREXSectionType);

                // create the family and symbol if needed
                symbol = CreateSymbolUsingTemplate(doc, desc, column.Section);

                if (symbol != null)
                {
                    // save mapping with the given type name
                    FamilyMappingUtils.Instance.AddType(new MappingElement(column.SyncType, column.Standard,
                        column.Name, symbol.Family.Name, symbol.Name, symbol.Id));
                }
            }
            return symbol;
        }

        /// <summary>
        /// Creates a basic wall type named from thickness and material key, derived from the first
        /// cached basic wall type. Null is returned when the material key has no usable Revit
        /// Material, before anything is created.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitWall wall)
        {
            if (doc == null || wall == null)
                return null;

            Material mat = null;
            // RevitMaterials is keyed by the exchange material id; only an entry whose
            // RevitMaterial is a Material can be used.
            MaterialStructure matStruct = RevitMaterials.GetByKey(wall.MaterialId);
            if (matStruct != null && matStruct.RevitMaterial != null)
            {
                mat = matStruct.RevitMaterial as Material;
            }

            if (mat == null)
            {
                return null;
            }

            // Example: thickness 0.25 with material key M1 gives "ASAC - 0.25 M1". "0.###" keeps
            // at most three decimals, so 0.12345 gives 0.123 and 2 gives 2, and the current
            // culture supplies the decimal separator.
            string name = WALL_TYPE_PREFIX + wall.Thickness.ToString("0.###") + " " + wall.MaterialId;
            var wallTypes = GenericTypes.GetValue<List<WallType>>(typeof(WallType));
            // Only WallKind.Basic types qualify as a base. If there is none, baseType is null and
            // is passed to WallTypeCreator as it is.
            var simpleWallTypes = wallTypes.Where(x => x.Kind == WallKind.Basic).ToList();
            WallType baseType = simpleWallTypes.FirstOrDefault();
            // The new name, the thickness and the Id of the resolved Material go to the creator; a
            // null result is returned as is, and AddNewType ignores it.
            WallType type = WallTypeCreator.Create(doc, baseType, name, wall.Thickness, mat.Id);
			AddNewType(type);
            return type;
        }

        /// <summary>
        /// Creates a floor type from a cached floor type, named from thickness and material key.
        /// Like walls, it returns null when the material key has no usable Revit Material.
        /// </summary>
        private static ElementType CreateElementType(Document doc, RevitSlab slab)
        {
            if (doc == null || slab == null)
                return null;

            Material mat = null;
            MaterialStructure matStruct = RevitMaterials.GetByKey(slab.MaterialId);
            if (matStruct != null && matStruct.RevitMaterial != null)
            {
                mat = matStruct.RevitMaterial as Material;
            }

            if (mat == null)
            {
                return null;
            }

            // Same naming as walls: thickness 0.2 with key M1 gives "ASAC - 0.2 M1".
            string name = FLOOR_TYPE_PREFIX + slab.Thickness.ToString("0.###") + " " + slab.MaterialId;
            var floorTypes = GenericTypes.GetValue<List<FloorType>>(typeof(FloorType));
            // Copies the second cached floor type, or the first when the document has only one. It
            // is null when the document has none.
            FloorType floorType = floorTypes.ElementAtOrDefault(1) ?? floorTypes.FirstOrDefault();
            FloorType type = FloorTypeCreator.Create(doc, floorType, name, slab.Thickness, mat.Id);
            AddNewType(type);
            return type;
        }

		/// <summary>
		/// Creates a wall foundation type from the first cached WallFoundationType, named from
		/// width, thickness and material key and sized with thickness and base width. Null is
		/// returned when the material key has no usable Revit Material.
		/// </summary>
		private static ElementType CreateElementType(Document doc, RevitFootingC contFooting)
		{
			if (doc == null || contFooting == null)
				return null;

			Material mat = null;
			MaterialStructure matStruct = RevitMaterials.GetByKey(contFooting.MaterialId);
			if (matStruct != null && matStruct.RevitMaterial != null)
			{
				mat = matStruct.RevitMaterial as Material;
			}

			if (mat == null)
			{
				return null;
			}

			// Example: width 0.6, thickness 0.3 and key M1 give "ASAC - 0.6 0.3 M1".
			string name = FOOTING_C_TYPE_PREFIX + contFooting.Width.ToString("0.###") + " " + contFooting.Thickness.ToString("0.###") + " " + contFooting.MaterialId;
			var wallFoundationTypeList = GenericTypes.GetValue<List<WallFoundationType>>(typeof(WallFoundationType));
			// With no wall foundation type in the document this is null, and it is passed on to
			// the creator as it is.
			var wallFoundationType = wallFoundationTypeList.FirstOrDefault();
			WallFoundationType type = WallFoundationTypeCreator.Create(doc, wallFoundationType, name, contFooting.Thickness, contFooting.BaseWidth, mat.Id);
			AddNewType(type);
			return type;
		}

		/// <summary>
		/// Creates an isolated footing type by loading the footing template family and handing its
		/// first loaded symbol to IsolatedFootingCreator. Unlike the wall-like kinds, it needs no
		/// material.
		/// </summary>
		private static ElementType CreateElementType(Document doc, RevitFootingI isoFooting)
		{
			if (doc == null || isoFooting == null)
				return null;

			// name of the family type
			string typeName = FOOTING_I_TYPE_PREFIX + isoFooting.Length.ToString("N2") + "x" + isoFooting.Width.ToString("N2") + "x" + isoFooting.Height.ToString("N2");

			// Example of the type name built above: length 1.5, width 1.2 and height 0.5 give
			// "ASAC - 1.50x1.20x0.50". N2 always shows two decimals and adds the culture's group
			// separator from 1000 up. This descriptor sets only the object kind and section class
			// "R", from which GetDefaultFamilyFileName picks the template file.
			FamilyDescriptor desc = new FamilyDescriptor() { ObjectType = isoFooting.SyncType, SectionClass = "R" };
			// The directory and the file name are joined without a separator, so GetDirectory's
			// result has to end with one.
			string templateFamilyName = FamilyTemplates.GetDirectory(new UIApplication(doc.Application)) + FamilyMappingUtils.Instance.GetDefaultFamilyFileName(desc);
			string familyName = Path.GetFileNameWithoutExtension(templateFamilyName);
			FamilySymbol defaultSymbol = null;

			// The family name is the template file name without its extension. Only the first
			// loaded element is checked: if it is not a FamilySymbol, defaultSymbol stays null and
			// is passed on as it is.
			List<ElementId> ids = RevitFamily.LoadEntireFamily(doc, templateFamilyName, familyName, FamilyMappingUtils.Instance.GetCategory(isoFooting.SyncType));
			if (ids.Count != 0)
			{
				Element elm = doc.GetElement(ids.First());
				if (elm is FamilySymbol)
					defaultSymbol = elm as FamilySymbol;
			}

			// The type's width takes the footing's length and its length the width, as IsolatedFootingComparer and
			// SetFromRevit read them; otherwise a non-square type is never found again.
			FamilySymbol type = IsolatedFootingCreator.Create(doc, defaultSymbol, typeName, isoFooting.Length, isoFooting.Width, isoFooting.Height);
			AddNewType(type);
			return type;
		}
		
		/// <summary>
		/// Makes a symbol for a beam or column section. Profiles that IsPSDynamic accepts are drawn
		/// as a new family by CreateDynamic. Otherwise, for a concrete member or an
		/// IGREXSectionType section, a template family from the library path is loaded if needed. A
		/// symbol already named after the section is returned; failing that, a default symbol of
		/// the family is duplicated and sized. Any other section gives null.
		/// </summary>
		private static FamilySymbol CreateSymbolUsingTemplate(Document doc, FamilyDescriptor desc, IGREXSection section)
        {
            if (section == null)
                return null;

            FamilySymbol symbol = null;
            // This test comes first, so dynamic profile types never reach CreateSymbolType even
            // when they are IGREXSectionType sections.
            if (IsPSDynamic(section))
            {
                symbol = CreateDynamic(doc, desc, section);
            }
            else if (desc.IsConcrete || section is IGREXSectionType)
            {                
				// Use file path from data model
				string templateFamilyName = RevitLinkUtils.GetLibraryPath(doc) + "\\" + FamilyMappingUtils.Instance.GetDefaultFamilyFileName(desc);

				// The family name is the template's file name without extension; for example, a
				// path ending in "\Beam.rfa" gives "Beam".
				string familyName = Path.GetFileNameWithoutExtension(templateFamilyName);

                // search for existing symbol
                symbol = FamilyMappingUtils.Instance.GetSymbol(doc, familyName, desc.SectionName);
                // A symbol with the section's name already in this family is returned at once,
                // without SetParameters touching it.
                if (symbol != null)
                {
                    return symbol;
                }

                // load default symbol for the template family
                FamilySymbol defSymbol = FamilyMappingUtils.Instance.GetDefaultSymbol(doc, familyName);
                // The template file is loaded only when the family has no default symbol in the
                // document yet.
                if (defSymbol == null)
                {
                    // LoadEntireFamily returns the ids of what it loaded, and the first
                    // FamilySymbol among them becomes the default symbol to duplicate.
                    List<ElementId> ids = RevitFamily.LoadEntireFamily(doc, templateFamilyName,
                        familyName, FamilyMappingUtils.Instance.GetCategory(desc.ObjectType));
                    if (ids.Count != 0)
                    {
						// The first type does not have to be the default one
						foreach(var elmId in ids)
						{
							Element elm = doc.GetElement(elmId);
							if (elm != null && elm is FamilySymbol)
							{
								defSymbol = elm as FamilySymbol;
								break;
							}
						}
					}
                }
                // If there is no template family, or no symbol in it, no type can be made.
                if (defSymbol == null)
                    return null;

                // create the type with the required dimensions
                if (section is IGREXSectionType)
                {
                    var sectionType = section as IGREXSectionType;
                    // When the default symbol already has the section's name and its family is
                    // named after the standard, it is used directly, and SetParameters still
                    // writes the section's values onto it.
                    if (defSymbol.Name.Equals(desc.SectionName) && defSymbol.Family.Name.Equals(desc.SectionStandard))
                    {
                        symbol = defSymbol;
                    }
                    else if (IsConcrete(sectionType))
                    {
                        symbol = CreateConcreteSymbol(doc, defSymbol, desc.SectionName, section);
                    }
                    else
                    {
                        // name of the new type
                        symbol = CreateSymbolType(sectionType, doc, defSymbol, desc);
                    }

                    // SetParameters runs on reused and newly built symbols of this branch. Symbols
                    // built for a section that is not an IGREXSectionType are left with only width
                    // and height.
                    if (symbol != null)
                    {
                        // modify the remaining properties
                        SetParameters(symbol, sectionType);
                    }
                }
                else
                {
					// If we get in this case, then we should not try to modify the profile
                    symbol = CreateConcreteSymbol(doc, defSymbol, desc.SectionName, section);
                }
            }        
            // A null result here means the section was not dynamic, the member was not concrete,
            // or building failed along the way.
            return symbol;
        }

        /// <summary>
        /// Picks the shape builder for the profile type. An empty section name, or a profile type
        /// without a case here, gives null.
        /// </summary>
        private static FamilySymbol CreateSymbolType(IGREXSectionType sectionType, Document doc, FamilySymbol defaultSymbol, FamilyDescriptor familyDesc)
        {
            if (string.IsNullOrEmpty(familyDesc.SectionName))
                return null;

            FamilySymbol symbol = null;
            // There are cases for thirteen profile types. Dynamic types were sent to CreateDynamic
            // and concrete ones to CreateConcreteSymbol before this switch is reached.
            switch (sectionType.Type)
            {
                // Channels
                case eProfType.eProfC:
                    symbol = CreateC(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfCEx:
                    symbol = CreateCEx(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfF:
                    symbol = CreateF(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfH:
                    symbol = CreateH(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfI:
                    symbol = CreateI(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfIAsym:
                    symbol = CreateIAsym(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfLA:
                    symbol = CreateLA(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfLZ:
                    symbol = CreateLZ(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfR:
                    symbol = CreateR(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfS:
                    symbol = CreateS(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfT:
                    symbol = CreateT(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfU:
                    symbol = CreateU(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
                case eProfType.eProfW:
                    symbol = CreateW(doc, defaultSymbol, familyDesc.SectionName, sectionType);
                    break;
            }
            // Null here also covers a builder that failed and deleted its duplicate.
            return symbol;
        }

        /// <summary>
        /// All the Create* shape builders follow one pattern. They duplicate the default symbol
        /// under the section name, convert exchange lengths from meters to feet (the design
        /// internal unit), and set built-in section parameters. Any exception is swallowed. If
        /// Duplicate throws, for example because the name already exists, the result is null. If a
        /// later parameter set throws, the new symbol is deleted and the result is null.
        /// </summary>
        private static FamilySymbol CreateI(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeI sectionType = section as IGREXSectionTypeI;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Section Size
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGETHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tw.MeterToFeet());
                // Transition 
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGEFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_BOLT_SPACING);
                ParameterUtils.SetParameterValue(ref par, sectionType.W1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_BOLT_SPACING_TWO_ROWS);
                ParameterUtils.SetParameterValue(ref par, sectionType.W2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_BOLT_SPACING_BETWEEN_ROWS);
                ParameterUtils.SetParameterValue(ref par, sectionType.W3.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_DES_HEIGTH);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(sectionType.H3, DisplayUnitType.DUT_DECIMAL_DEGREES));
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Asymmetric I: top and bottom flanges get separate widths (B1, B2) and thicknesses (Tf1,
        /// Tf2), and E goes to the vertical centroid. No common width is written.
        /// </summary>
        private static FamilySymbol CreateIAsym(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeIAsym sectionType = section as IGREXSectionTypeIAsym;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Section Size
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tw.MeterToFeet());
                // Flange Size
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_IWELDED_TOPFLANGEWIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_IWELDED_BOTTOMFLANGEWIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_IWELDED_TOPFLANGETHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_IWELDED_BOTTOMFLANGETHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_VERTICAL);
                ParameterUtils.SetParameterValue(ref par, sectionType.E.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Sets width, height, flange and web thickness, two fillets, one bolt spacing and E as the
        /// horizontal centroid. The slope parameter gets a fixed value rather than one read from
        /// the section.
        /// </summary>
        private static FamilySymbol CreateU(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeU sectionType = section as IGREXSectionTypeU;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Section Size
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                // Flange Structure 
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGETHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tw.MeterToFeet());
                // Fillet Size
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGEFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_BOLT_SPACING);
                ParameterUtils.SetParameterValue(ref par, sectionType.W1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_HORIZ);
                ParameterUtils.SetParameterValue(ref par, sectionType.E.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_DES_HEIGTH);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(sectionType.H3, DisplayUnitType.DUT_DECIMAL_DEGREES));
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_SLOPE);
                ParameterUtils.SetParameterValue(ref par, 0.11083333333);
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Tf is written to the nominal wall thickness parameter and H1 to the start level
        /// parameter. R goes to the inner fillet and E to the horizontal centroid.
        /// </summary>
        private static FamilySymbol CreateC(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeC sectionType = section as IGREXSectionTypeC;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Flange Width, Section Depth
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.GENERIC_START_LEVEL);
                ParameterUtils.SetParameterValue(ref par, sectionType.H1.MeterToFeet());
                // Fillet
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_HORIZ);
                ParameterUtils.SetParameterValue(ref par, sectionType.E.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Same parameters as CreateC, plus B1 written to the diameter parameter, with R1 as the
        /// inner fillet.
        /// </summary>
        private static FamilySymbol CreateCEx(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeCEx sectionType = section as IGREXSectionTypeCEx;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Flange Width, Section Depth
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.GENERIC_START_LEVEL);
                ParameterUtils.SetParameterValue(ref par, sectionType.H1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_DES_DIAMETER);
                ParameterUtils.SetParameterValue(ref par, sectionType.B1.MeterToFeet());
                // Fillet
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_HORIZ);
                ParameterUtils.SetParameterValue(ref par, sectionType.E.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Only width and height are set; every other parameter keeps the default symbol's value.
        /// </summary>
        private static FamilySymbol CreateF(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeF sectionType = section as IGREXSectionTypeF;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Flange Width
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                // Section Depth
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// S is written to the wall thickness, R1 to the outer fillet and R2 to the inner fillet.
        /// </summary>
        private static FamilySymbol CreateH(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeH sectionType = section as IGREXSectionTypeH;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Flange Width
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                // Section Depth
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.S.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_HSS_OUTERFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R2.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Sets width, height, both thicknesses, three fillets and three work line values. eY goes
        /// to the horizontal centroid and eZ to the vertical one.
        /// </summary>
        private static FamilySymbol CreateW(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeW sectionType = section as IGREXSectionTypeW;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Flange Width
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGETHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tw.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGEFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_DES_SIDE_ROUND);
                ParameterUtils.SetParameterValue(ref par, sectionType.R3.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_WORKLINED_LEFT);
                ParameterUtils.SetParameterValue(ref par, sectionType.W1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_WORKLINED_RIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.W2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_WORKLINEW);
                ParameterUtils.SetParameterValue(ref par, sectionType.W3.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_HORIZ);
                ParameterUtils.SetParameterValue(ref par, sectionType.eY.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_VERTICAL);
                ParameterUtils.SetParameterValue(ref par, sectionType.eZ.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Angle section: eX sets the horizontal centroid and eY the vertical one, R the inner
        /// fillet, and H1 the start level.
        /// </summary>
        private static FamilySymbol CreateLA(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeLA sectionType = section as IGREXSectionTypeLA;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Flange Width
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                // Section Depth
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.GENERIC_START_LEVEL);
                ParameterUtils.SetParameterValue(ref par, sectionType.H1.MeterToFeet());
                // R Root
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_HORIZ);
                ParameterUtils.SetParameterValue(ref par, sectionType.eX.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_VERTICAL);
                ParameterUtils.SetParameterValue(ref par, sectionType.eY.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Z-like section: width and start level are derived from several section values instead of
        /// being copied one to one.
        /// </summary>
        private static FamilySymbol CreateLZ(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeLZ sectionType = section as IGREXSectionTypeLZ;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                // The width is both flange widths less one thickness. For example, Bf1 0.10, Bf2
                // 0.08 and Tf 0.01 m give 0.17 m before conversion, about 0.558 ft.
                ParameterUtils.SetParameterValue(ref par, (sectionType.Bf1 + sectionType.Bf2 - sectionType.Tf).MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf.MeterToFeet());
                // R Root
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_HSS_INNERFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R.MeterToFeet());
                // Section Depth
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.GENERIC_WIDTH1);
                ParameterUtils.SetParameterValue(ref par, sectionType.Bf2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.GENERIC_START_LEVEL);
                // The start level is Dy plus the thickness; for example, Dy 0.02 and Tf 0.01 give
                // 0.03 m before conversion.
                ParameterUtils.SetParameterValue(ref par, (sectionType.Dy + sectionType.Tf).MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// T section: sets width, web thickness and fillet, H3 through a degree conversion, then
        /// height, flange thickness, flange fillet and E as the vertical centroid.
        /// </summary>
        private static FamilySymbol CreateT(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeT sectionType = section as IGREXSectionTypeT;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Flange Width
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                ParameterUtils.SetParameterValue(ref par, sectionType.B.MeterToFeet());
                // Web Thickness 
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tw.MeterToFeet());
                // R Root
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_WEBFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R1.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STEEL_SECTION_DES_HEIGTH);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(sectionType.H3, DisplayUnitType.DUT_DECIMAL_DEGREES));
                // Section Depth
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGETHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.Tf.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_ISHAPE_FLANGEFILLET);
                ParameterUtils.SetParameterValue(ref par, sectionType.R2.MeterToFeet());
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_CENTROID_VERTICAL);
                ParameterUtils.SetParameterValue(ref par, sectionType.E.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Round hollow section: D goes to the diameter parameter and T to the nominal wall
        /// thickness.
        /// </summary>
        private static FamilySymbol CreateR(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeR sectionType = section as IGREXSectionTypeR;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Diameter
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_DIAMETER);
                ParameterUtils.SetParameterValue(ref par, sectionType.D.MeterToFeet());
                // Wall Thickness 
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_PIPESTANDARD_WALLNOMINALTHICKNESS);
                ParameterUtils.SetParameterValue(ref par, sectionType.T.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Only the diameter parameter is written, and its value is taken from H.
        /// </summary>
        private static FamilySymbol CreateS(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            IGREXSectionTypeS sectionType = section as IGREXSectionTypeS;
            FamilySymbol symbol = null;
            try
            {
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_DIAMETER);
                ParameterUtils.SetParameterValue(ref par, sectionType.H.MeterToFeet());
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Duplicates the default symbol under name and sets its parameters named "b" and "h" from
        /// the section's WebWidth and WebHeight. If the section lacks one of them, that value is 0
        /// feet. An empty name gives null before anything is duplicated.
        /// </summary>
        private static FamilySymbol CreateConcreteSymbol(Document doc, FamilySymbol defaultSymbol, string name, IGREXSection section)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            double webWidth = 0;
            double webHeight = 0;
            // get_HasParameter returns a number, and nonzero means the section has the value; for
            // example, WebWidth 0.3 m becomes about 0.984 ft.
            if (section.get_HasParameter("WebWidth") !=  0)
                webWidth = section.get_DoubleParameter("WebWidth").MeterToFeet();
            if (section.get_HasParameter("WebHeight") != 0)
                webHeight = section.get_DoubleParameter("WebHeight").MeterToFeet();

            FamilySymbol symbol = null;
            try
            {
                // A failure while duplicating or setting parameters is handled as in the Create*
                // builders: the duplicate, if made, is deleted and null is returned.
                symbol = defaultSymbol.Duplicate(name) as FamilySymbol;
                Parameter par = null;
                // Width
                par = symbol.LookupParameter("b");
                ParameterUtils.SetParameterValue(ref par, webWidth);
                // Height
                par = symbol.LookupParameter("h");
                ParameterUtils.SetParameterValue(ref par, webHeight);
            }
            catch (System.Exception ex)
            {
                if (symbol != null)
                    doc.Delete(symbol.Id);
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Builds a new profile family: a family document from the object kind's template gets an
        /// extrusion of the section outline thickened into a band. It is saved through
        /// RevitFamily.SaveAsFamily with the standard, loaded into doc, and its first symbol is
        /// returned. Null when standard or section name is empty, the template file does not exist,
        /// the outline is invalid, or loading yields nothing.
        /// </summary>
        private static FamilySymbol CreateDynamic(Document doc, FamilyDescriptor desc, IGREXSection section)
        {
            string standard = desc.SectionStandard;
            string symbolName = desc.SectionName;
            if (string.IsNullOrEmpty(standard) || string.IsNullOrEmpty(symbolName))
                return null;

            // uiapp is only passed on to CreateExtrusion, which returns at once if it is null.
            UIApplication uiapp = new UIApplication(doc.Application);

			// Use file path from data model
			string templateFileName = RevitLinkUtils.GetLibraryPath(doc) + "\\" + FamilyMappingUtils.Instance.GetDefaultFamilyTemplateName(doc, desc.ObjectType);

			// Checked before NewFamilyDocument, so a template that is not on disk gives null
			// rather than an exception.
			if (!File.Exists(templateFileName))
                return null;

            // The family document is separate from doc. It is closed without saving on the
            // invalid-outline and failed-transaction paths.
            Autodesk.Revit.DB.Document familyDoc = doc.Application.NewFamilyDocument(templateFileName);
            // The outline from the exchange model is in meters and is scaled to millimeters, the
            // unit CreateProfile's offsets work in.
            var crossSection = section.ToPolyline().MeterToMM();
            if (crossSection == null || !crossSection.IsValid)
            {
                familyDoc.Close(false);
                return null;
            }

            double thickness = section.Thickness;
            // A portioning of 0 is read as 1, so the whole thickness is then laid inward from the
            // outline.
            double portioning = section.Portioning == 0 ? 1 : section.Portioning;
            // The thickness is converted to millimeters as well, so it matches the outline; for
            // example, 0.008 m gives 8 mm.
            var contour = CreateProfile(crossSection, thickness.MeterToMM(), portioning);

            // The matrix maps X onto -Y, Y onto Z and Z onto -X about the origin, so an outline
            // drawn in XY ends up in the family's YZ plane.
            Matrix3d trans = new Matrix3d().SetToAlignCoordSys(Point3d.kOrigin, Vector3d.kXAxis, Vector3d.kYAxis, Vector3d.kZAxis,
                Point3d.kOrigin, -Vector3d.kYAxis, Vector3d.kZAxis, -Vector3d.kXAxis);
            contour.TransformBy(trans);
            try
            {
                // The extrusion is built inside one committed transaction on the family document,
                // with DynamicProfilePreprocessor passed along. The contour is converted back to
                // feet, the unit NewExtrusion expects.
                TransactionManager.StartAndCommit(familyDoc, "Create profile", () =>
                {
                    CreateExtrusion(uiapp, familyDoc, contour.MMToFeet(), symbolName);
                    return true;
                }, new DynamicProfilePreprocessor());
            }
            catch (Exception)
            {
                // A profile that cannot be made leaves no open family document behind.
                familyDoc.Close(false);
                // After closing the family document the exception is rethrown, so a caller of
                // GetOrCreateSymbol receives it rather than a null result.
                throw;
            }
            // The family has to be written to a file before LoadEntireFamily can bring it into the
            // project document.
            string filePath = RevitFamily.SaveAsFamily(familyDoc, standard);

            // The family is loaded under the symbol name into the category for the object kind,
            // and the first loaded element has to be a FamilySymbol to be returned.
            List<ElementId> ids = RevitFamily.LoadEntireFamily(doc, filePath, symbolName, FamilyMappingUtils.Instance.GetCategory(desc.ObjectType));
            if (ids.Count != 0)
            {
                // The saved family file is deleted only when the load returned ids.
                RevitFamily.DeleteFamilyFile(filePath);
                Element elm = doc.GetElement(ids.First());
                if (elm is FamilySymbol)
                {
                    // "Is Unfolded" is the integer type parameter CreateExtrusion added to the
                    // family; here it is set to 1 on the loaded symbol.
                    Parameter par = elm.LookupParameter("Is Unfolded");
                    ParameterUtils.SetParameterValue(ref par, 1);
                    return elm as FamilySymbol;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Adds a family type and an integer parameter "Is Unfolded", then replaces the template's
        /// first extrusion with a solid extrusion of polyline on the same sketch plane and offsets.
        /// The new extrusion's left and right faces are aligned to the "Member Left" and "Member
        /// Right" reference planes in the "Ref. Level" view. If the template has no extrusion, only
        /// the type and parameter are added.
        /// </summary>
        private static void CreateExtrusion(UIApplication uiapp, Document doc, Polyline3d polyline, string name)
        {
            if (uiapp == null || doc == null || polyline == null)
                return;

            doc.FamilyManager.NewType(name);
            // The false argument makes it a type parameter, which is why CreateDynamic can set it
            // on the loaded FamilySymbol.
            doc.FamilyManager.AddParameter("Is Unfolded", BuiltInParameterGroup.PG_GENERAL, ParameterType.Integer, false);
            CurveArrArray profile = new CurveArrArray();
            profile.Append(polyline.ToCurveLoop().ToCurveArray());
            // The template's first extrusion supplies the sketch plane and the start and end
            // offsets, and it is removed once they have been copied.
            Extrusion extrusion = Utilities.GetElementsFromModel<Extrusion>(doc).FirstOrDefault();
            if (extrusion != null)
            {
                // true makes a solid. The profile is the single closed loop built from the
                // polyline, and the end value 1 is replaced by the offsets copied next.
                var newExtrusion = doc.FamilyCreate.NewExtrusion(true, profile, extrusion.Sketch.SketchPlane, 1);
                if (newExtrusion != null)
                {
                    newExtrusion.StartOffset = extrusion.StartOffset;
                    newExtrusion.EndOffset = extrusion.EndOffset;
                    // Regenerate gives the new extrusion geometry, which FindFace needs before any
                    // dimension can refer to its faces.
                    doc.Regenerate();
                    // If no view is named "Ref. Level", viewRef is null and AddDimension returns
                    // without adding anything.
                    View viewRef = Utilities.GetElementsFromModel<View>(doc).Where(x => x.Name.Equals("Ref. Level")).FirstOrDefault();
                    // Normal -X picks the face toward the left reference plane and +X the face
                    // toward the right one; the locked alignments tie those faces to the planes.
                    AddDimension(doc, "Member Left", newExtrusion, viewRef, XYZ.BasisX.Negate());
                    AddDimension(doc, "Member Right", newExtrusion, viewRef, XYZ.BasisX);
                }

                // The template extrusion is deleted even when NewExtrusion returned null.
                doc.Delete(extrusion.Id);
            }
        }

        /// <summary>
        /// Returns the planar face whose normal matches normal within 0.01 on the extrusion's first
        /// solid, or null.
        /// </summary>
        private static PlanarFace FindFace(Autodesk.Revit.Creation.Application app, Extrusion extrusion, XYZ normal)
        {
            if (app == null || extrusion == null || normal == null)
                return null;

            Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
            // References must be computed, or the returned face would carry no Reference that
            // AddDimension could align to.
            options.ComputeReferences = true;
            GeometryElement profilesElement = extrusion.get_Geometry(options);
            if (profilesElement == null)
                return null;

            foreach (GeometryObject profileObj in profilesElement)
            {
                if (profileObj is Solid)
                {
                    // The first solid decides: if it has no matching face the result is null, and
                    // later geometry objects are not looked at.
                    return (profileObj as Solid).GetPlanarFace(normal, 0.01);
                }
            }

            return null;
        }

        /// <summary>
        /// Aligns the named reference plane with the extrusion face that points along normal, and
        /// locks the alignment when possible. A missing argument, plane, face or reference ends the
        /// call without any change.
        /// </summary>
        private static void AddDimension(Document doc, string refPlaneName, Extrusion extrusion, View view, XYZ normal)
        {
            if (doc == null || string.IsNullOrEmpty(refPlaneName) || extrusion == null || view == null)
                return;

            // The plane is matched by exact, case-sensitive name, and the first match is used.
            ReferencePlane refPlane = Utilities.GetElementsFromModel<ReferencePlane>(doc).Where(x => x.Name.Equals(refPlaneName)).FirstOrDefault();
            if (refPlane != null)
            {
                PlanarFace face = FindFace(doc.Application.Create, extrusion, normal);
                if (face != null)
                {
                    Reference refOrigin = refPlane.GetReference();
                    Reference refProfile = face.Reference;
                    if (refOrigin != null && refProfile != null)
                    {
                        try {
                            // Exceptions from creating or locking the alignment are swallowed, so
                            // the extrusion can stay unaligned without any error reaching the
                            // caller.
                            Dimension dim = doc.FamilyCreate.NewAlignment(view, refOrigin, refProfile);
                            // Locking is attempted only when CanBeLocked reports it is allowed;
                            // otherwise the alignment stays unlocked.
                            if (dim != null && dim.CanBeLocked())
                                dim.IsLocked = true;
                        }
						catch(System.Exception ex)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns an outline into a closed band: it offsets copies inward by thickness × portioning
        /// and outward by thickness × (1 − portioning), then joins the outer loop and the reversed
        /// inner loop into one closed polyline. For example, thickness 8 with portioning 1 gives
        /// offsets −8 and 0, so the band lies inside the outline; with 0.5 the offsets are −4 and
        /// +4. Null when the outline is invalid or either offset fails.
        /// </summary>
        private static Polyline3d CreateProfile(Polyline3d crossSection, double thickness, double portioning)
        {
            if (crossSection == null || !crossSection.IsValid)
                return null;

            // Copies are offset, so the crossSection passed in stays unchanged.
            Polyline3d originalInner = new Polyline3d(crossSection);
            Polyline3d originalOuter = new Polyline3d(crossSection);
            // Expand returns 0 when the offset fails, and the profile is then abandoned.
            if (originalInner.Expand(-thickness * portioning) == 0)
                return null;

            if (originalOuter.Expand(thickness * (1 - portioning)) == 0)
                return null;

            // The outer vertices and their vertex info come first, in their own order.
            List<Point3d> points = new List<Point3d>(originalOuter.Vertices);
            List<VertexInfo> vInfo = new List<VertexInfo>(originalOuter.VertexInformation);
            List<Point3d> pointsReversed = new List<Point3d>(originalInner.Vertices);
            List<VertexInfo> vInfoReversed = new List<VertexInfo>(originalInner.VertexInformation);
            // nPoints counts the inner loop's vertices only.
            int nPoints = pointsReversed.Count;
            // Walking the inner loop backwards from vertex i uses the segment that reached i going
            // forward, whose info sits at index i − 1, wrapping to nPoints − 1 at i = 0. With 4
            // vertices, i = 3, 2, 1, 0 read info 2, 1, 0, 3.
            for (int i = nPoints - 1; i > -1; --i)
            {
                points.Add(pointsReversed[i]);
                if (vInfoReversed[(i + nPoints - 1) % nPoints].Type == VertexInfo.VertexType.Line)
                {
                    vInfo.Add(vInfoReversed[(i + nPoints - 1) % nPoints]);
                }
                else
                {
                    var arc = vInfoReversed[(i + nPoints - 1) % nPoints];
                    // A reversed arc keeps its radius and center but takes the opposite normal, so
                    // it still bends the same way when run backwards.
                    VertexInfo rArc = new VertexInfo(arc.Radius, arc.Center, -arc.Normal);
                    rArc.AbsError = arc.AbsError;
                    vInfo.Add(rArc);
                }
            }

            // true makes the polyline closed, so the last inner vertex joins back to the first
            // outer one.
            Polyline3d profile = new Polyline3d(true);
            profile.Deviation = 0.1;
            for (int i = 0; i < points.Count; ++i)
            {
                profile.Append(points[i], vInfo[i], false);
            }

            return profile;
        }

        /// <summary>
        /// Copies the exchange section's computed and static values onto the symbol's structural
        /// parameters, converting each into internal units. Each group is skipped when the section
        /// has no values for it.
        /// </summary>
        private static void SetParameters(FamilySymbol symbol, IGREXSectionType sectionType)
        {
            Parameter par = null;

            var calcValues = sectionType.SectionCalcValues;
            if (calcValues != null)
            {
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_MOMENT_OF_INERTIA_STRONG_AXIS);
                // The computed values are read in millimeter-based units: mm⁴ for moments of
                // inertia, mm² for shear areas, mm³ for section moduli and radians for alpha.
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Iy, DisplayUnitType.DUT_MILLIMETERS_TO_THE_FOURTH_POWER));
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_MOMENT_OF_INERTIA_WEAK_AXIS);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Iz, DisplayUnitType.DUT_MILLIMETERS_TO_THE_FOURTH_POWER));
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_SHEAR_AREA_STRONG_AXIS);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Avy, DisplayUnitType.DUT_SQUARE_MILLIMETERS));
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_SHEAR_AREA_WEAK_AXIS);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Avz, DisplayUnitType.DUT_SQUARE_MILLIMETERS));
                // elastic section moduli
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_ELASTIC_MODULUS_STRONG_AXIS);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Wy, DisplayUnitType.DUT_CUBIC_MILLIMETERS));
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_ELASTIC_MODULUS_WEAK_AXIS);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Wz, DisplayUnitType.DUT_CUBIC_MILLIMETERS));
                // plastic section moduli
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_PLASTIC_MODULUS_STRONG_AXIS);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Wypl, DisplayUnitType.DUT_CUBIC_MILLIMETERS));
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_PLASTIC_MODULUS_WEAK_AXIS);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Wzpl, DisplayUnitType.DUT_CUBIC_MILLIMETERS));
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_ALPHA);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(calcValues.Alpha, DisplayUnitType.DUT_RADIANS));
            }

            var staticValues = sectionType.SectionStaticValues;
            if (staticValues != null)
            {
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_AREA);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(staticValues.A, DisplayUnitType.DUT_SQUARE_MILLIMETERS));
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_NOMINAL_WEIGHT);
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(staticValues.G, DisplayUnitType.DUT_KILOGRAMS_FORCE_PER_METER));
                par = symbol.get_Parameter(BuiltInParameter.STRUCTURAL_SECTION_COMMON_PERIMETER);
                // Area is read in mm² and weight in kgf/m. U is divided by 1000 before a
                // conversion from meters, so it is read as millimeters: U 400 becomes 0.4 m, about
                // 1.312 ft.
                ParameterUtils.SetParameterValue(ref par, UnitUtils.ConvertToInternalUnits(staticValues.U/1000.0, DisplayUnitType.DUT_METERS));
            }
        }

        /// <summary>
        /// True for custom sections and for the 18 profile types listed below, which
        /// CreateSymbolUsingTemplate then builds with CreateDynamic. False for every other type and
        /// for sections that are neither custom nor IGREXSectionType.
        /// </summary>
        public static bool IsPSDynamic(IGREXSection section)
        {
            bool isDynamic = false;
            // A custom section family counts as dynamic whatever its profile type.
            if (section.Family == eSectionFamily.GREXSection_Custom)
            {
                isDynamic = true;
            }
            else if (section is IGREXSectionType)
            {
                switch ((section as IGREXSectionType).Type)
                {
                    case eProfType.eProfBox:
                    case eProfType.eProfC1:
                    case eProfType.eProfC2:
                    case eProfType.eProfCM:
                    case eProfType.eProfD:
                    case eProfType.eProfDE:
                    case eProfType.eProfG:
                    case eProfType.eProfHL:
                    case eProfType.eProfI1:
                    case eProfType.eProfI2:
                    case eProfType.eProfIA:
                    case eProfType.eProfISym:
                    case eProfType.eProfL:
                    case eProfType.eProfL1:
                    case eProfType.eProfL2:
                    case eProfType.eProfL3:
                    case eProfType.eProfL4:
                    case eProfType.eProfL5: 
                        isDynamic = true;
                        break;
                }
            }
            return isDynamic;
        }

        /// <summary>
        /// True only for IGREXSectionType sections whose profile type is one of the eProfB types
        /// listed here. CreateSymbolUsingTemplate builds those with CreateConcreteSymbol instead of
        /// a shape builder.
        /// </summary>
        private static bool IsConcrete(IGREXSection section)
        {
            if (section is IGREXSectionType == false)
                return false;

            eProfType type = (section as IGREXSectionType).Type;
            // Any profile type not named in this condition counts as not concrete and goes on to
            // CreateSymbolType.
            if (type == eProfType.eProfBAka || type == eProfType.eProfBAnkovka
                || type == eProfType.eProfBArmovanie || type == eProfType.eProfBAz
                || type == eProfType.eProfBAzm || type == eProfType.eProfBBewehrung
                || type == eProfType.eProfBBz || type == eProfType.eProfBchLcsHcs
                || type == eProfType.eProfBch_lcs_hcs || type == eProfType.eProfBeewh
                || type == eProfType.eProfBWeewh || type == eProfType.eProfBEwzm
                || type == eProfType.eProfBFeticzut || type == eProfType.eProfBFlasnv
                || type == eProfType.eProfBHaunch || type == eProfType.eProfBHb
                || type == eProfType.eProfBHh || type == eProfType.eProfBKapaw
                || type == eProfType.eProfBKengeri || type == eProfType.eProfBKerülés
                || type == eProfType.eProfBKolpak || type == eProfType.eProfBKwz
                || type == eProfType.eProfBKzm || type == eProfType.eProfBLicmt
                || type == eProfType.eProfBLiceg || type == eProfType.eProfBLzpo
                || type == eProfType.eProfBOsustava || type == eProfType.eProfBOsuszenie
                || type == eProfType.eProfBOsenie || type == eProfType.eProfBOtwory
                || type == eProfType.eProfBPfostzub || type == eProfType.eProfBPfostwep
                || type == eProfType.eProfBPodstawa || type == eProfType.eProfBPrimainv
                || type == eProfType.eProfBProfC || type == eProfType.eProfBPute
                || type == eProfType.eProfBPutrzim || type == eProfType.eProfBRebar
                || type == eProfType.eProfBRebarc || type == eProfType.eProfBSekundainv
                || type == eProfType.eProfBSkhd || type == eProfType.eProfBSypakut
                || type == eProfType.eProfBTseu || type == eProfType.eProfBtseu
                || type == eProfType.eProfBVmz || type == eProfType.eProfBVnk
                || type == eProfType.eProfBVnutozw || type == eProfType.eProfBVnuzew
                || type == eProfType.eProfBVvz || type == eProfType.eProfBVysov
                || type == eProfType.eProfBWdbe || type == eProfType.eProfBWenutaw
                || type == eProfType.eProfBWewnent || type == eProfType.eProfBwewn_ew
                || type == eProfType.eProfBWezutaw || type == eProfType.eProfBWmennt
                || type == eProfType.eProfBWmenw_ew || type == eProfType.eProfBZg
                || type == eProfType.eProfBZgt)
            {
                return true;
            }
            return false;
        }

    }
}
