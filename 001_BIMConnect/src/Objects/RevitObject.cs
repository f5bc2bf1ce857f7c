using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    /// <summary>
    /// The base of every object converted between the exchange model and the document. The shared fields are read
    /// from an exchange member by SetFromGTC, from an element by SetFromRevit, and written back by SetInfo and
    /// SetMaterial; levels and materials are named by their keys in RevitLevels and RevitMaterials.
    /// </summary>
    public abstract class RevitObject
    {
        public string LevelId { get; set; } = string.Empty;

        public string MaterialId { get; set; } = string.Empty;

        public string Coating { get; set; } = string.Empty;

        public string Phase { get; set; } = string.Empty;

        public string PostIt { get; set; } = string.Empty;

        public string JointTransferID { get; set; } = string.Empty;

        public abstract SyncObjectType SyncType { get; }

        public virtual bool SetFromGTC(IGREXObject grexObject)
        {
            if (!(grexObject is IGREXMember member))
                return grexObject != null;
            LevelId = RevitLinkUtils.TryCatch(() => member.Level)?.Name ?? string.Empty;
            MaterialId = RevitLinkUtils.TryCatch(() => member.Material)?.Name ?? string.Empty;
            Coating = member.Coating ?? string.Empty;
            Phase = member.Phase ?? string.Empty;
            PostIt = member.PostIt ?? string.Empty;
            JointTransferID = member.Role ?? string.Empty;
            return true;
        }

        /// <summary>
        /// Reads the level, material, phase and comments of the referenced element.
        /// </summary>
        public virtual bool SetFromRevit(Document doc, Reference reference)
        {
            Element element = doc?.GetElement(reference);
            if (element == null)
                return false;
            LevelId = RevitLevels.ExportLevel(doc.GetElement(element.LevelId) as Level) ?? string.Empty;
            MaterialId = RevitMaterials.ExportMaterial(RevitMaterials.GetMaterial(doc, reference), element) ?? string.Empty;
            Phase = (doc.GetElement(element.get_Parameter(BuiltInParameter.PHASE_CREATED)?.AsElementId() ?? ElementId.InvalidElementId) as Autodesk.Revit.DB.Phase)?.Name ?? string.Empty;
            PostIt = element.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.AsString() ?? string.Empty;
            return true;
        }

        /// <summary>
        /// Returns the exchange object made from what the SetFrom methods read; an object kind with no exchange form
        /// gives null.
        /// </summary>
        public virtual IGREXObject GetGTCObject(GREXModel model)
        {
            return null;
        }

        /// <summary>
        /// Creates the element in the active document; null when the object kind creates none or creation fails.
        /// </summary>
        public virtual Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public Element CreateToRevit(UIApplication app)
        {
            return CreateToRevit(app, null);
        }

        /// <summary>
        /// Writes the shared fields onto an exchange member: its level and material when they are known.
        /// </summary>
        public void SetInfo(IGREXObject grexObject)
        {
            if (!(grexObject is IGREXMember member))
                return;
            if (RevitLevels.LevelsTable.TryGetValue(LevelId ?? string.Empty, out LevelStructure level) && level.GTCLevel != null)
                member.Level = level.GTCLevel;
            MaterialStructure material = RevitMaterials.GetByKey(MaterialId);
            if (material != null && material.GTCMaterial != null)
                member.Material = material.GTCMaterial;
            member.Coating = Coating;
            member.Phase = Phase;
            member.PostIt = PostIt;
            member.Role = JointTransferID;
        }

        /// <summary>
        /// Gives the element the document material of MaterialId, when there is one.
        /// </summary>
        public void SetMaterial(Element element)
        {
            MaterialStructure material = RevitMaterials.GetByKey(MaterialId);
            if (element == null || material == null || material.RevitMaterial == null)
                return;
            Parameter parameter = element.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
            ElementId id = material.RevitMaterial.Id;
            if (parameter != null && !parameter.IsReadOnly)
                ParameterUtils.SetParameterValue(ref parameter, id);
        }
    }
}
