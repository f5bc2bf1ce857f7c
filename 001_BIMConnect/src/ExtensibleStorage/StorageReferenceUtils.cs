using System;
using System.Collections.Generic;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;

namespace BIMConnect.ExtensibleStorage
{
    /// <summary>
    /// Finds the exchange objects that host references stand for, through the GTC numbers kept in
    /// the mapping table. Create must have run, as for StorageTableUtils.
    /// </summary>
    public static class StorageReferenceUtils
    {
        /// <summary>
        /// The members of the model mapped to the references, in the order of the references and
        /// each once. References without a stored number (0), numbers the model does not hold, and
        /// objects that are not members are skipped, so the list may be shorter or empty.
        /// </summary>
        public static List<IGREXMember> GetConnectedMembers(this List<Reference> references, GREXModel model)
        {
            var members = new List<IGREXMember>();
            if (references == null || model == null)
                return members;

            var foundIds = new HashSet<int>();
            foreach (var reference in references)
            {
                if (reference == null)
                    continue;

                int gtcId = StorageTableUtils.GetValue(reference);
                if (gtcId <= 0 || foundIds.Contains(gtcId))
                    continue;

                IGREXMember member = null;
                try
                {
                    member = model.GetObjectFromId(gtcId) as IGREXMember;
                }
                catch (Exception)
                {
                    // An id the model cannot resolve counts as not found.
                }

                if (member != null)
                {
                    foundIds.Add(gtcId);
                    members.Add(member);
                }
            }
            return members;
        }
    }
}
