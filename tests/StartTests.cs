/*
 * Checks host start-up: resources load, settings get language-based defaults, stored settings
 * outlast a restart, the folder list leaves no extra registry entries, and commands are refused
 * while the steel modeler reports work in progress. Each test calls TestHost.Start first.
 * Persistence is checked by starting a second time with clearSettings set to false.
 */
using Autodesk.FamilyMapping;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using Xunit;

namespace BIMConnect.Tests
{
    /// <summary>
    /// The start-up tests share static settings and the registry, so each test begins with its own
    /// TestHost.Start.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartupLoadsResourcesAndSeedsSettings()
        {
            TestHost.Start();

            Assert.Equal("OK", BIMConnectResManager.GetString("R131"));
            Assert.NotNull(BIMConnectResManager.GetObject<System.Drawing.Bitmap>("homepage"));
            // The first content library folder is seeded with a default path.
            Assert.Equal("/data/Content/Libraries", BIMConnectSettings.Directories[0]);
            Assert.Equal(Country.US, BIMConnectSettings.CountryLibrary);
            // The disable-join flag is written to the registry as 1 on first start.
            Assert.Equal(1, TestHost.RegistryValue(HardcodedValues.RegDisableJoin));
        }

        [Fact]
        public void StoredSettingsWinOverDefaultsAtTheNextStart()
        {
            // A French start picks the FRA library. The values changed next must then survive a
            // German restart, instead of that restart's defaults.
            TestHost.Start(LanguageType.French);
            Assert.Equal(Country.FRA, BIMConnectSettings.CountryLibrary);
            BIMConnectSettings.DisableJoin = false;
            BIMConnectSettings.CountryLibrary = Country.SPA;

            TestHost.Start(LanguageType.German, clearSettings: false);

            Assert.False(BIMConnectSettings.DisableJoin);
            Assert.Equal(Country.SPA, BIMConnectSettings.CountryLibrary);
        }

        [Fact]
        public void ShorterFolderListLeavesNoStaleEntries()
        {
            TestHost.Start();
            // Replacing three folders with one must lower the stored count to 1 and remove the
            // entry that held a later folder.
            BIMConnectSettings.Directories = new System.Collections.Generic.List<string> { "/a", "/b", "/c" };
            BIMConnectSettings.Directories = new System.Collections.Generic.List<string> { "/d" };

            Assert.Equal(1, TestHost.RegistryValue(HardcodedValues.RegPathToRfaNumber));
            Assert.Null(TestHost.RegistryValue(HardcodedValues.RegPathToRfa + "1"));
            TestHost.Start(clearSettings: false);
            // After a restart, the list read back holds only the single remaining folder.
            Assert.Equal(new[] { "/d" }, BIMConnectSettings.Directories);
        }

        /// <summary>
        /// Stands in for a steel modeler that always reports a task in progress.
        /// </summary>
        private class BusyModeler : IModelCallback
        {
            public bool IsAnyTaskInProgress(Document doc) => true;
        }

        [Fact]
        public void CommandsAreRefusedWhileTheSteelModelerIsBusy()
        {
            var app = TestHost.Start();
            SteelModelManager.GetInstance().SetModelCallback(new BusyModeler());
            try
            {
                // While the modeler is busy, a plain start is cancelled, but passing true lets it
                // succeed anyway.
                Assert.Equal(Result.Cancelled, RevitLinkUtils.InitApplication(app));
                Assert.Equal(Result.Succeeded, RevitLinkUtils.InitApplication(app, true));
            }
            finally
            {
                // The model manager is shared through GetInstance, so the busy callback is removed
                // even when an assertion fails.
                SteelModelManager.GetInstance().SetModelCallback(null);
            }
            // Between them, the two calls leave exactly one warning in the document, carrying
            // resource R118's text.
            var warning = Assert.Single(app.ActiveUIDocument.Document.Failures);
            Assert.Equal(BIMConnectResManager.GetString("R118"), warning.GetDescriptionText());
        }
    }
}
