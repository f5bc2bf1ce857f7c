using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.FamilyMapping
{
    /// <summary>
    /// The family mapping store shared by the import and the synchronisation: the host family types found for
    /// sections, kept for one command.
    /// </summary>
    public class FamilyMappingUtils
    {
        private static FamilyMappingUtils _instance;

        /// <summary>Symbol ids keyed by object type, section standard and section name.</summary>
        private readonly Dictionary<string, ElementId> _symbolIds = new Dictionary<string, ElementId>();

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
            _symbolIds.Clear();
        }
    }
}
