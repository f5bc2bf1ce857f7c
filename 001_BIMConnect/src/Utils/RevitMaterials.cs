using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BIMConnect.Utils
{
    /// <summary>
    /// An exchange material and the document material it stands for.
    /// </summary>
    public class MaterialStructure
    {
        public GREXMaterial GTCMaterial { get; set; }

        public Material RevitMaterial { get; set; }
    }

    /// <summary>
    /// The materials of the exchange model, keyed by name, and the document materials made or found for them.
    /// </summary>
    public static class RevitMaterials
    {
        private static readonly Dictionary<string, MaterialStructure> _materials = new Dictionary<string, MaterialStructure>();

        public static IEnumerable<MaterialStructure> MaterialsTable => _materials.Values;

        public static void Clear()
        {
            _materials.Clear();
        }

        /// <summary>
        /// Collects the materials of the objects: material objects and the materials members name.
        /// </summary>
        public static void SetFromGTC(IEnumerable<IGREXObject> objects)
        {
            foreach (IGREXObject obj in objects)
            {
                GREXMaterial material = obj as GREXMaterial ?? (obj is IGREXMember member ? RevitLinkUtils.TryCatch(() => member.Material) : null);
                if (material != null && !string.IsNullOrEmpty(material.Name) && !_materials.ContainsKey(material.Name))
                    _materials.Add(material.Name, new MaterialStructure { GTCMaterial = material });
            }
        }

        /// <summary>
        /// Gives each collected material a document material: the one of the same name, else a new one.
        /// </summary>
        public static void SaveToRevit(UIApplication app)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            List<MaterialStructure> missing = _materials.Values.Where(m => m.RevitMaterial == null).ToList();
            if (doc == null || missing.Count == 0)
                return;
            TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R113"), () =>
            {
                foreach (MaterialStructure structure in missing)
                    structure.RevitMaterial = FindOrCreate(doc, structure.GTCMaterial.Name);
                return true;
            });
        }

        /// <summary>
        /// Finds or creates the document material of an exchange material and maps the two; needs an open transaction.
        /// </summary>
        public static Element ImportMaterial(GREXMaterial material, UIApplication app)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            if (material == null || doc == null)
                return null;
            Material revitMaterial = FindOrCreate(doc, material.Name);
            AddMaterialMap(material, revitMaterial);
            return revitMaterial;
        }

        public static void AddMaterialMap(GREXMaterial material, Material revitMaterial)
        {
            if (material == null || string.IsNullOrEmpty(material.Name))
                return;
            _materials[material.Name] = new MaterialStructure { GTCMaterial = material, RevitMaterial = revitMaterial };
        }

        public static MaterialStructure GetByKey(string key)
        {
            if (string.IsNullOrEmpty(key) || !_materials.TryGetValue(key, out MaterialStructure structure))
                return null;
            return structure;
        }

        /// <summary>
        /// The collected material of that name once it has a document material; else null.
        /// </summary>
        public static MaterialStructure GetMaterialByName(string name)
        {
            MaterialStructure structure = GetByKey(name);
            return structure?.RevitMaterial != null ? structure : null;
        }

        /// <summary>
        /// The structural material of the referenced element, or of its type.
        /// </summary>
        public static Material GetMaterial(Document doc, Reference reference)
        {
            Element element = doc?.GetElement(reference);
            if (element == null)
                return null;
            ElementId id = element.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)?.AsElementId();
            if ((id == null || id == ElementId.InvalidElementId) && element.GetTypeId() != ElementId.InvalidElementId)
                id = doc.GetElement(element.GetTypeId())?.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)?.AsElementId();
            return id == null ? null : doc.GetElement(id) as Material;
        }

        /// <summary>
        /// Registers a document material under its name, with its exchange form, and gives the name.
        /// </summary>
        public static string ExportMaterial(Material material, Element element)
        {
            if (material == null)
                return null;
            if (!_materials.ContainsKey(material.Name))
            {
                GREXMaterial grexMaterial = new GREXMaterialClass();
                grexMaterial.Name = material.Name;
                _materials.Add(material.Name, new MaterialStructure { GTCMaterial = grexMaterial, RevitMaterial = material });
            }
            return material.Name;
        }

        private static Material FindOrCreate(Document doc, string name)
        {
            Material material = Utilities.GetElementsFromModel<Material>(doc).FirstOrDefault(m => m.Name == name);
            return material ?? doc.GetElement(Material.Create(doc, name)) as Material;
        }
    }
}
