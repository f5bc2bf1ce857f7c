using System.Collections.Generic;

namespace Autodesk.FamilyMapping
{
    /// <summary>
    /// One section as the import must find a host family type for it: the section's name, class and standard,
    /// the kind of member that uses it and its material group.
    /// </summary>
    public class FamilyDescriptor
    {
        /// <summary>An empty descriptor, for callers that set only the properties they need.</summary>
        public FamilyDescriptor()
        {
        }

        public FamilyDescriptor(string sectionName, string sectionClass, string sectionStandard, SyncObjectType objectType,
                                bool isConcrete, bool isSectionType)
        {
            SectionName = sectionName;
            SectionClass = sectionClass;
            SectionStandard = sectionStandard;
            ObjectType = objectType;
            IsConcrete = isConcrete;
            IsSectionType = isSectionType;
        }

        public string SectionName { get; set; }
        public string SectionClass { get; set; }
        public string SectionStandard { get; set; }
        public SyncObjectType ObjectType { get; set; }
        public bool IsConcrete { get; set; }
        /// <summary>True for a parametric section type, false for a catalogue section.</summary>
        public bool IsSectionType { get; set; }
    }

    public class FamilyDescriptorArray : List<FamilyDescriptor>
    {
    }
}
