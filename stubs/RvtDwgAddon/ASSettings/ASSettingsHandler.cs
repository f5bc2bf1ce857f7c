// Stand-in for the steel add-on's settings library (ASSettings): the settings the add-on is installed with, which
// the add-in reads by reflection. A plain stand-in: it knows the add-on's data folder (DataPath), the folder SteelData
// beside this library, which holds the add-on's data files (e.g. SteelConnectionsData.xml, its steel connections).
using System;
using System.Collections.Generic;
using System.IO;

namespace ASSettings
{
    public class ASSettingsHandler
    {
        /// <summary>Where the installation keeps the add-on's machine-wide settings.</summary>
        private const string MachineEnvironment = "HKEY_LOCAL_MACHINE\\Environment";

        private readonly Dictionary<string, Dictionary<string, object>> _values = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        private ASSettingsHandler()
        {
            string folder = Path.GetDirectoryName(typeof(ASSettingsHandler).Assembly.Location);
            _values[MachineEnvironment] = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "DataPath", Path.Combine(folder, "SteelData") }
            };
        }

        public static ASSettingsHandler Instance { get; } = new ASSettingsHandler();

        /// <summary>The value of the setting under the path; defaultValue when there is none.</summary>
        public object GetValue(string path, string name, object defaultValue)
        {
            Dictionary<string, object> values;
            object value;
            if (path != null && name != null && _values.TryGetValue(path, out values) && values.TryGetValue(name, out value))
                return value;
            return defaultValue;
        }
    }
}
