using Autodesk.Revit.DB;

namespace Autodesk.FamilyMapping
{
    /// <summary>
    /// One section mapped to a host family type: the kind of member, the section's standard and name, and the
    /// family, type and type id in the document.
    /// </summary>
    public class MappingElement
    {
        public MappingElement(SyncObjectType objectType, string sectionStandard, string sectionName, string familyName,
                              string symbolName, ElementId symbolId)
        {
            ObjectType = objectType;
            SectionStandard = sectionStandard;
            SectionName = sectionName;
            FamilyName = familyName;
            SymbolName = symbolName;
            SymbolId = symbolId;
        }

        public SyncObjectType ObjectType { get; }
        public string SectionStandard { get; }
        public string SectionName { get; }
        public string FamilyName { get; }
        public string SymbolName { get; }
        public ElementId SymbolId { get; }
    }
}
