// Stand-in for the steel modeler's runtime helpers (Autodesk.AdvanceSteel.Runtime): the steel object of a host
// element, found through the host's fabrication link.
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;

namespace Autodesk.AdvanceSteel.Runtime
{
    public static class DocumentExtensions
    {
        /// <summary>
        /// The steel object linked to the referenced element in the current steel document; null
        /// when there is none.
        /// </summary>
        public static FilerObject GetFilerObject(this Document doc, Reference reference)
        {
            var database = DocumentManager.GetCurrentDocument()?.CurrentDatabase;
            if (database == null || reference == null)
            {
                return null;
            }
            return FilerObject.GetFilerObjectByHandle(database.getUidDictionary().GetHandle(SteelElementProperties.GetFabricationUniqueID(doc, reference)));
        }
    }
}
