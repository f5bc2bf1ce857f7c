using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BIMConnect.Tests
{
    /// <summary>Starts the add-in as the host does, on a settings key of the tests' own.</summary>
    public static class TestHost
    {
        public const string LibraryPath = "/data/Content/Libraries/US Metric";
        private static bool _started;

        static TestHost()
        {
            // The user's application data (the mapping choices and the family index) start empty for each run.
            string data = Path.Combine(Path.GetTempPath(), "BIMConnectTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        public static UIApplication Start(LanguageType language = LanguageType.English_USA, bool clearSettings = true)
        {
            HardcodedValues.RegSettings = "Software\\BIMConnectTests\\Settings";
            if (clearSettings)
                Registry.CurrentUser.DeleteSubKeyTree(HardcodedValues.RegSettings, false);
            var application = new Application(language, "2020", new Dictionary<string, string> { { "Metric", LibraryPath } });
            // The host starts the add-in once a session; later tests only read the settings again.
            if (_started)
                Assert.True(BIMConnectSettings.Init(application));
            else
                Assert.Equal(Result.Succeeded, new BIMConnectApplication().OnStartup(new UIControlledApplication(application)));
            _started = true;
            return new UIApplication(application) { ActiveUIDocument = new UIDocument(new Document(application, "Test")) };
        }

        public static object RegistryValue(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(HardcodedValues.RegSettings))
                return key?.GetValue(name);
        }
    }
}
