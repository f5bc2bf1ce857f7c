using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.FamilyMapping.Mapping
{
    /// <summary>
    /// The section mapping tables, read from SectionMappings.xml beside this assembly. Each entry of a table
    /// maps a section class and size of one side to those of the other side:
    /// &lt;Section Table="GTCToAS" Class="HEA" Size="HEA200" TargetClass="HEA" TargetSize="HEA200" /&gt;.
    /// Tables: GTCToAS (exchange model to steel modeler) and ASToRevit (steel modeler class to host family).
    /// </summary>
    public static class MappingUtils
    {
        private const string GTCToAS = "GTCToAS";
        private const string ASToRevit = "ASToRevit";

        private static XDocument _tables;

        private static string TablesPath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(MappingUtils).Assembly.Location), "SectionMappings.xml"); }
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

        /// <summary>Gives the host family names mapped to a steel modeler profile class, each once.</summary>
        public static List<string> GetRevitFamilyNamesForASProfile(string asStandard)
        {
            return Entries(ASToRevit).Where(x => Matches(x, "Class", asStandard))
                                     .Select(x => (string)x.Attribute("TargetClass"))
                                     .Where(x => !string.IsNullOrEmpty(x))
                                     .Distinct(StringComparer.OrdinalIgnoreCase)
                                     .ToList();
        }

        private static IEnumerable<XElement> Entries(string table)
        {
            if (_tables == null)
                _tables = File.Exists(TablesPath) ? XDocument.Load(TablesPath) : new XDocument(new XElement("SectionMappings"));
            return _tables.Root.Elements("Section").Where(x => Matches(x, "Table", table));
        }

        private static bool Matches(XElement entry, string attribute, string value)
        {
            return string.Equals((string)entry.Attribute(attribute), value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
