using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.FamilyProfile;

namespace BIMConnect.Utils
{
    /// <summary>
    /// An exchange section with the host family and type it stands for.
    /// </summary>
    public class SectionStructure
    {
        public IGREXSection Section { get; set; }

        public string FamilyName { get; set; }

        public string SymbolName { get; set; }

        public SyncObjectType SectionType { get; set; }

        public IFamilyProfileInfo ProfileInfo { get; set; }
    }
}
