/*
 * Keeps a process-wide list of section entries that ties Revit family and type names to
 * exchange-model sections, and fills it as elements are exported. Exporting a Revit family
 * instance looks the entry up by family, type and object type, and creates the entry on a miss.
 * Exporting an Advance Steel beam first derives a standard and name, then looks up by those
 * instead. SaveToGTC adds the section of each cached entry to an exchange model, and ImportSection
 * resolves incoming sections against the same list, which persists until Clear.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AE = Autodesk.AdvanceSteel.Modelling;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Mapping;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.FamilyProfile;
using Autodesk.AdvanceSteel.Profiles;
using RVT = Autodesk.Revit.DB;
using System;
using Autodesk.AdvanceSteel.Geometry;

namespace BIMConnect.Utils
{
    public static class RevitSections
    {
        /// <summary>
        /// Read-only view of the cache; entries are appended in export order and removed only by
        /// Clear.
        /// </summary>
        public static IReadOnlyList<SectionStructure> SectionTable => _sections;
        public static void Clear() { _sections.Clear(); }

        public static void SaveToGTC(IGREXModel model)
        {
            if (model != null)
            {
                foreach (var profile in _sections)
                    model.AddObject(profile.Section);
            }
        }

        public static SectionStructure GetSectionFromRevitNames(string familyName, string symbolName, SyncObjectType type)
        {
            // Matching is exact and case-sensitive on both names and also requires the same object
            // type; returns null when nothing matches.
            return _sections.FirstOrDefault(x => x.FamilyName.Equals(familyName) && x.SymbolName.Equals(symbolName) && x.SectionType == type);
        }

        public static SectionStructure GetSectionFromGTCnames(string standard, string name, SyncObjectType type)
        {
            // ExportSection(FamilyInstance) can cache an entry with a null Section; it never matches.
            return _sections.FirstOrDefault(x => x.Section != null && x.Section.Standard.Equals(standard) && x.Section.Name.Equals(name) && x.SectionType == type);
        }

        public static SectionStructure ExportSection(RVT.FamilyInstance famInst, SyncObjectType type, bool isConcrete)
        {
            // Reuses the cached entry for this family, type and object type, so each combination
            // is converted only once.
            var sectionStruct = GetSectionFromRevitNames(famInst.Symbol.FamilyName, famInst.Symbol.Name, type);
            if (sectionStruct is null)
            {
                IGREXSection section = SectionUtils.Create(famInst, type, BIMConnectSettings.CountryLibrary);
                IFamilyProfileInfo info = null;
                // When no section can be created, an entry is still cached with null Section and
                // ProfileInfo, so later lookups by Revit names return it without retrying.
                if (section != null)
                {
                    // The profile is marked dynamic-mappable only if the type has the
                    // dynamic-steel parameter and family mapping is enabled in settings.
                    var dynamicParamater = famInst.Symbol.get_Parameter(RVT.BuiltInParameter.STEEL_ELEM_IS_DYNAMIC);
                    info = new FamilyInfoImpl(type, section.Standard, section.Name, section.Class,
                        dynamicParamater != null && BIMConnectSettings.AllowFamilyMapping, false);
                }
                sectionStruct = new SectionStructure()
                {
                    Section = section,
                    FamilyName = famInst.Symbol.FamilyName,
                    SymbolName = famInst.Symbol.Name,
                    SectionType = type,
                    ProfileInfo = info,
                };
                _sections.Add(sectionStruct);
            }
            return sectionStruct;
        }

        public static SectionStructure ExportSection(AE.Beam beam, SyncObjectType type)
        {
            SectionStructure sectionStruct = null;
            ProfileType profType = beam.GetProfType();
            // The internal profile name must split into exactly two parts, used below as name and
            // class; any other count returns null before the unfolded case is even checked.
            string[] names = Regex.Split(profType.InternalName, "#@§@#");
            if (names.Length != 2)
                return null;

            // Unfolded beams get a section of their own, keyed by the beam handle and the
            // thickness; for example, a thickness of 3.5 gives the name 3.50 under the standard
            // Unfolded plus the handle.
            if ((ProfileType.eProfType)profType.Type == ProfileType.eProfType.kProfUnfolding1Simple)
            {
                AE.UnfoldedStraightBeam unfoldedBeam = beam as AE.UnfoldedStraightBeam;
                string standard = "Unfolded " + beam.Handle;
                string name = unfoldedBeam.Thickness.ToString("N2");
                sectionStruct = GetSectionFromGTCnames(standard, name, type);
                if (sectionStruct is null)
                {
                    unfoldedBeam.GetCrossSection(out Polyline3d polyline3d);
                    var section = new GREXSectionClass();
                    // Walks the closed cross-section by pairing each vertex with the next and
                    // wrapping the last back to the first, so the closing segment's bulge is
                    // recorded too; with 4 vertices, i = 3 pairs with vertex 0.
                    for (int i = 0; i < polyline3d.VertexCount; i++)
                    {
                        Point3d current = polyline3d.Vertices[i];
                        Point3d next = polyline3d.Vertices[(i + 1) % polyline3d.VertexCount];
                        double bulge = polyline3d.VertexInformation[i].GetBulge(current, next, polyline3d.Normal);
                        // Points and bulges are added in lockstep, one bulge per vertex, with
                        // coordinates converted from millimetres to metres.
                        section.AddPoint(current.MMToMeter().ToGeometryPoint());
                        section.AddBulge(bulge);
                    }
                    section.Thickness = unfoldedBeam.Thickness.MMToMeter();
                    section.Portioning = unfoldedBeam.Portioning;
                    section.Standard = standard;
                    section.Name = name;
                    section.Family = eSectionFamily.GREXSection_Custom;
                    IFamilyProfileInfo info = new FamilyInfoImpl(type, section.Standard, section.Name, section.Class, 
                        true, section is IGREXSectionType);
                    sectionStruct = new SectionStructure()
                    {
                        Section = section,
                        FamilyName = section.Standard,
                        SymbolName = section.Name,
                        SectionType = type,
                        ProfileInfo = info,
                    };
                    _sections.Add(sectionStruct);
                }
            }
            else
            {
                string nameUsed = names[0];
                string classNameUsed = names[1];
                profType.GetSectionClass(out string originSectionClass, out string originalClassName);
                // For dynamic profiles, the original class name and the run name replace the split
                // parts as lookup keys.
                if (profType.IsDynamic)
                {
                    nameUsed = originalClassName;
                    classNameUsed = profType.RunName;
                }

                // Non-unfolded beam sections are always given the I-section family.
                const eSectionFamily family = eSectionFamily.eSectionFamily_I;
                // Tries the Advance Steel mapping first, then the Revit mapping for the country
                // library; if neither finds a profile, the Advance Steel names are used unchanged
                // as standard and name.
                if (!MappingUtils.GetGTCProfileForAS(nameUsed, classNameUsed, out string standard, out string name)
                    && !MappingUtils.GetGTCProfileForRevit(nameUsed, classNameUsed, type, 
                        BIMConnectSettings.CountryLibrary, RevitVersion.Revit2020, out standard, out name))
                {
                    standard = nameUsed;
                    name = classNameUsed;
                }
                // Lookup is by exchange-model standard and name, so beams that map to the same
                // profile share one entry, whose FamilyName and SymbolName are set to that
                // standard and name.
                sectionStruct = GetSectionFromGTCnames(standard, name, type);
                if (sectionStruct is null)
                {
                    IGREXSection section = new GREXSectionClass()
                    {
                        Class = originSectionClass,
                        Standard = standard,
                        Name = name,
                        Family = family
                    };
                    IFamilyProfileInfo info = new FamilyInfoImpl(type, section.Standard, section.Name, section.Class, 
                        true, section is IGREXSectionType);
                    sectionStruct = new SectionStructure()
                    {
                        Section = section,
                        FamilyName = section.Standard,
                        SymbolName = section.Name,
                        SectionType = type,
                        ProfileInfo = info,
                    };
                    _sections.Add(sectionStruct);
                }
            }
            return sectionStruct;
        }
        
        /// <summary>
        /// Appends the given entry without a duplicate check; because lookups take the first match,
        /// an earlier entry with the same keys takes precedence.
        /// </summary>
        public static void ExportSection(SectionStructure sectionStruct)
        {
            if (sectionStruct != null)
            {
                _sections.Add(sectionStruct);
            }
        }

        /// <summary>
        /// Only searches the cache, so a section not exported earlier in the session yields null.
        /// </summary>
        public static SectionStructure ImportSection(IGREXSection section, SyncObjectType type, bool isConcrete)
        {
            return GetSectionFromGTCnames(section.Standard, section.Name, type);
        }
        
        private static List<SectionStructure> _sections = new List<SectionStructure>();
    }
}
