using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.FamilyMapping.Mapping
{
    /// <summary>
    /// The section mapping tables. Each entry of a table maps a section class and size of one side to those of
    /// the other side:
    /// &lt;Section Table="GTCToAS" Class="HEA" Size="HEA200" TargetClass="HEA" TargetSize="HEA200" /&gt;.
    /// Tables: GTCToAS (exchange model to steel modeler), ASToRevit (steel modeler profile to host family and
    /// type), GTCToRevit and RevitToGTC (exchange model section to host family type and back), Rotation (the
    /// turn and mirror of a standard's host families: Class, Angle in degrees, Mirror 0 or 1) and Material
    /// (exchange model material name in Class to the name used for it in TargetClass).
    /// An entry may be limited to one kind of member (ObjectType="Beam") and, in RevitToGTC, to one country
    /// library and host version (Country="GER", Version="Revit2020"); without the attribute it holds for all.
    /// The shipped tables are read from SectionMappings.xml beside this assembly. The mappings chosen by the user
    /// (AddAppMapping, AddGTCMapping) are kept in UserSectionMappings.xml in the user's application data and come
    /// before the shipped ones.
    /// </summary>
    public static class MappingUtils
    {
        private const string GTCToAS = "GTCToAS";
        private const string ASToRevit = "ASToRevit";
        private const string GTCToRevit = "GTCToRevit";
        private const string RevitToGTC = "RevitToGTC";
        private const string Rotation = "Rotation";
        private const string Material = "Material";

        /// <summary>Joins the class and size of a steel modeler profile into its internal name.</summary>
        private const string InternalNameSeparator = "#@§@#";

        private static XDocument _tables;
        private static XDocument _userTables;

        private static string TablesPath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(MappingUtils).Assembly.Location), "SectionMappings.xml"); }
        }

        private static string UserTablesPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    "Autodesk", "FamilyMapping", "UserSectionMappings.xml");
            }
        }

        /// <summary>
        /// Finds the steel modeler profile of an exchange model section. Without an entry the profile keeps the
        /// exchange model's names, which are the steel modeler's own, and false is returned.
        /// </summary>
        public static bool GetASProfileForGTC(string gtcStandard, string gtcName, out string asStandard, out string asName)
        {
            var entry = Entries(GTCToAS).FirstOrDefault(x => Matches(x, "Class", gtcStandard) && Matches(x, "Size", gtcName));
            asStandard = entry == null ? gtcStandard : (string)entry.Attribute("TargetClass");
            asName = entry == null ? gtcName : (string)entry.Attribute("TargetSize");
            return entry != null;
        }

        /// <summary>
        /// Finds the exchange model section of a steel modeler profile (GTCToAS read backwards). Without an entry
        /// the section keeps the steel modeler's names and false is returned.
        /// </summary>
        public static bool GetGTCProfileForAS(string asStandard, string asName, out string gtcStandard, out string gtcName)
        {
            var entry = Entries(GTCToAS).FirstOrDefault(x => Matches(x, "TargetClass", asStandard) && Matches(x, "TargetSize", asName));
            gtcStandard = entry == null ? asStandard : (string)entry.Attribute("Class");
            gtcName = entry == null ? asName : (string)entry.Attribute("Size");
            return entry != null;
        }

        /// <summary>Gives the host family names mapped to a steel modeler profile class, each once.</summary>
        public static List<string> GetRevitFamilyNamesForASProfile(string asStandard)
        {
            return Entries(ASToRevit).Where(x => Matches(x, "Class", asStandard))
                                     .Select(x => (string)x.Attribute("TargetClass"))
                                     .Where(x => !string.IsNullOrEmpty(x))
                                     .Distinct(StringComparer.OrdinalIgnoreCase)
                                     .ToList();
        }

        /// <summary>
        /// Finds the steel modeler profile of a host family type (ASToRevit read backwards). Both names are null
        /// and false is returned when there is no entry.
        /// </summary>
        public static bool GetASProfileForRevit(string revitFamily, string revitType, out string asStandard, out string asName)
        {
            var entry = Entries(ASToRevit).FirstOrDefault(x => Matches(x, "TargetClass", revitFamily) && Matches(x, "TargetSize", revitType));
            asStandard = (string)entry?.Attribute("Class");
            asName = (string)entry?.Attribute("Size");
            return entry != null;
        }

        /// <summary>
        /// Finds the exchange model section of a host family type used by a kind of member, for a country library
        /// and host version. Both names are null and false is returned when there is no entry.
        /// </summary>
        public static bool GetGTCProfileForRevit(string revitFamily, string revitType, SyncObjectType objectType, Country country,
                                                 RevitVersion version, out string gtcStandard, out string gtcName)
        {
            var entry = Entries(RevitToGTC).FirstOrDefault(x => Matches(x, "Class", revitFamily) && Matches(x, "Size", revitType)
                                                                && HoldsFor(x, objectType) && HoldsFor(x, "Country", country)
                                                                && HoldsFor(x, "Version", version));
            gtcStandard = (string)entry?.Attribute("TargetClass");
            gtcName = (string)entry?.Attribute("TargetSize");
            return entry != null;
        }

        /// <summary>
        /// Finds the host family and type mapped to an exchange model section for a kind of member. Both names are
        /// null and false is returned when there is no entry.
        /// </summary>
        public static bool GetRevitProfileForGTC(string gtcStandard, string gtcName, SyncObjectType objectType,
                                                 out string revitFamily, out string revitType)
        {
            var entry = Entries(GTCToRevit).FirstOrDefault(x => Matches(x, "Class", gtcStandard) && Matches(x, "Size", gtcName)
                                                                && HoldsFor(x, objectType));
            revitFamily = (string)entry?.Attribute("TargetClass");
            revitType = (string)entry?.Attribute("TargetSize");
            return entry != null;
        }

        /// <summary>
        /// Keeps, for later imports, the host family and type the user chose for an exchange model section used
        /// by a kind of member. It replaces an earlier choice for the same section and kind of member.
        /// </summary>
        public static void AddAppMapping(string gtcStandard, string gtcName, string revitFamily, string revitType, SyncObjectType objectType)
        {
            AddUserEntry(GTCToRevit, gtcStandard, gtcName, revitFamily, revitType, objectType);
        }

        /// <summary>
        /// Keeps the exchange model section that a host family type used by a kind of member stands for, the
        /// reverse of AddAppMapping. It replaces an earlier entry for the same family type and kind of member.
        /// </summary>
        public static void AddGTCMapping(string revitFamily, string revitType, string gtcStandard, string gtcName, SyncObjectType objectType)
        {
            AddUserEntry(RevitToGTC, revitFamily, revitType, gtcStandard, gtcName, objectType);
        }

        /// <summary>
        /// Gives the turn (in degrees) and the mirror flag (0 or 1) with which a standard's host families are
        /// drawn for a kind of member. Without an entry both are 0 and false is returned.
        /// </summary>
        public static bool GetRotationAndMirror(string standard, SyncObjectType objectType, out double angle, out int isMirror)
        {
            var entry = Entries(Rotation).FirstOrDefault(x => Matches(x, "Class", standard) && HoldsFor(x, objectType));
            angle = entry == null ? 0.0 : ParseDouble((string)entry.Attribute("Angle"));
            isMirror = entry == null ? 0 : (int)Math.Round(ParseDouble((string)entry.Attribute("Mirror")));
            return entry != null;
        }

        /// <summary>
        /// Gives the steel modeler's internal name of an exchange model section: the class and size of its
        /// steel modeler profile joined by the separator, e.g. "HEA#@§@#HEA200". The name is empty, and false is
        /// returned, when the standard or the name is missing.
        /// </summary>
        public static bool GetSectionInternalName(string gtcStandard, string gtcName, out string internalName)
        {
            internalName = string.Empty;
            if (string.IsNullOrEmpty(gtcStandard) || string.IsNullOrEmpty(gtcName))
                return false;
            string asStandard, asName;
            GetASProfileForGTC(gtcStandard, gtcName, out asStandard, out asName);
            if (string.IsNullOrEmpty(asStandard) || string.IsNullOrEmpty(asName))
                return false;
            internalName = asStandard + InternalNameSeparator + asName;
            return true;
        }

        /// <summary>
        /// Finds the name mapped to an exchange model material: the entry of that name, or else the entry whose
        /// name is the longest beginning of it (e.g. "S235" for "S235JR"). False, and a null name, without one.
        /// </summary>
        public static bool GetALDENORMaterial(string materialName, out string bestMatch)
        {
            bestMatch = null;
            if (string.IsNullOrEmpty(materialName))
                return false;
            var entries = Entries(Material).Where(x => !string.IsNullOrEmpty((string)x.Attribute("Class"))).ToList();
            var entry = entries.FirstOrDefault(x => Matches(x, "Class", materialName))
                        ?? entries.Where(x => materialName.StartsWith((string)x.Attribute("Class"), StringComparison.OrdinalIgnoreCase))
                                  .OrderByDescending(x => ((string)x.Attribute("Class")).Length)
                                  .FirstOrDefault();
            bestMatch = (string)entry?.Attribute("TargetClass");
            return !string.IsNullOrEmpty(bestMatch);
        }

        private static void AddUserEntry(string table, string sourceClass, string sourceSize, string targetClass, string targetSize,
                                         SyncObjectType objectType)
        {
            if (string.IsNullOrEmpty(sourceSize) || string.IsNullOrEmpty(targetClass) || string.IsNullOrEmpty(targetSize))
                return;
            var root = UserTables.Root;
            root.Elements("Section").Where(x => Matches(x, "Table", table) && Matches(x, "Class", sourceClass ?? string.Empty)
                                                && Matches(x, "Size", sourceSize) && Matches(x, "ObjectType", objectType.ToString()))
                                    .Remove();
            root.Add(new XElement("Section",
                                  new XAttribute("Table", table),
                                  new XAttribute("Class", sourceClass ?? string.Empty),
                                  new XAttribute("Size", sourceSize),
                                  new XAttribute("TargetClass", targetClass),
                                  new XAttribute("TargetSize", targetSize),
                                  new XAttribute("ObjectType", objectType.ToString())));
            Directory.CreateDirectory(Path.GetDirectoryName(UserTablesPath));
            UserTables.Save(UserTablesPath);
        }

        private static XDocument UserTables
        {
            get
            {
                if (_userTables == null)
                    _userTables = Load(UserTablesPath);
                return _userTables;
            }
        }

        /// <summary>The entries of a table, the user's first.</summary>
        private static IEnumerable<XElement> Entries(string table)
        {
            if (_tables == null)
                _tables = Load(TablesPath);
            return UserTables.Root.Elements("Section").Concat(_tables.Root.Elements("Section"))
                             .Where(x => Matches(x, "Table", table));
        }

        private static XDocument Load(string path)
        {
            return File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("SectionMappings"));
        }

        private static bool Matches(XElement entry, string attribute, string value)
        {
            return string.Equals((string)entry.Attribute(attribute) ?? string.Empty, value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>An entry without ObjectType holds for every kind of member.</summary>
        private static bool HoldsFor(XElement entry, SyncObjectType objectType)
        {
            return HoldsFor(entry, "ObjectType", objectType);
        }

        /// <summary>An entry without the attribute holds for every value; otherwise it names the value.</summary>
        private static bool HoldsFor<T>(XElement entry, string attribute, T value) where T : struct
        {
            var text = (string)entry.Attribute(attribute);
            T parsed;
            return string.IsNullOrEmpty(text) || (Enum.TryParse(text, true, out parsed) && parsed.Equals(value));
        }

        private static double ParseDouble(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }
    }
}
