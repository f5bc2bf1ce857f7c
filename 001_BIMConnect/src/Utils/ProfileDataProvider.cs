using System.Collections.Generic;
using System.Linq;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Mapping;

namespace BIMConnect.Utils
{
    /// <summary>
    /// The section and family lookups of the mapping library, on the section mapping tables and the add-in's
    /// settings.
    /// </summary>
    public class ProfileDataProvider : IProfileDataProvider
    {
        public bool AllowFamilyMapping()
        {
            return BIMConnectSettings.AllowFamilyMapping;
        }

        public IReadOnlyList<string> GetFamilyNames(string sectionClass)
        {
            return MappingUtils.GetRevitFamilyNamesForASProfile(sectionClass);
        }

        public bool GetProfile(FamilyDescriptor descriptor, out string sectionClass, out string sectionSize)
        {
            return MappingUtils.GetASProfileForGTC(descriptor.SectionStandard, descriptor.SectionName, out sectionClass, out sectionSize);
        }

        /// <summary>
        /// The first host family mapped to the descriptor's profile class, with the profile size as the type name.
        /// </summary>
        public bool GetFamily(FamilyDescriptor descriptor, Country country, RevitVersion version, out string familyName, out string symbolName)
        {
            GetProfile(descriptor, out string sectionClass, out symbolName);
            familyName = GetFamilyNames(sectionClass).FirstOrDefault();
            return familyName != null;
        }
    }
}
