using System.Linq;
using System.Windows.Forms;
using Autodesk.FamilyMapping;
using Xunit;

namespace BIMConnect.Tests
{
    public class DialogTests
    {
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void AddFolder(Form dlg, string folder)
        {
            Find<TextBox>(dlg, "DirectoryText").Text = folder;
            Find<Button>(dlg, "AddButton").PerformClick();
        }

        [Fact]
        public void SettingsOkWritesWhatTheNextStartReads()
        {
            TestHost.Start();
            using (var dlg = new BIMConnectSettingsDlg())
            {
                dlg.Show();
                Find<CheckBox>(dlg, "ExportGridsCheck").Checked = true;
                Find<CheckBox>(dlg, "DisableJoinCheck").Checked = false;
                Find<ComboBox>(dlg, "CountryCombo").SelectedItem = "ITA";
                AddFolder(dlg, "/families/steel");
                AddFolder(dlg, "  ");
                Find<Button>(dlg, "OKButton").PerformClick();
            }

            TestHost.Start(clearSettings: false);
            Assert.True(BIMConnectSettings.ExportGrids);
            Assert.False(BIMConnectSettings.DisableJoin);
            Assert.Equal(Country.ITA, BIMConnectSettings.CountryLibrary);
            Assert.Equal(new[] { "/data/Content/Libraries", "/families/steel" }, BIMConnectSettings.Directories);
        }

        [Fact]
        public void SettingsCancelLeavesTheSettings()
        {
            TestHost.Start();
            using (var dlg = new BIMConnectSettingsDlg())
            {
                dlg.Show();
                Find<CheckBox>(dlg, "AllowFamilyMappingCheck").Checked = true;
                var list = Find<ListBox>(dlg, "DirectoriesList");
                list.SelectedIndex = 0;
                Find<Button>(dlg, "RemoveButton").PerformClick();
                Assert.Empty(list.Items);
                Find<Button>(dlg, "CancelDlgButton").PerformClick();
            }

            TestHost.Start(clearSettings: false);
            Assert.False(BIMConnectSettings.AllowFamilyMapping);
            Assert.Equal(new[] { "/data/Content/Libraries" }, BIMConnectSettings.Directories);
        }

        [Fact]
        public void AboutShowsBuildNumberAndDate()
        {
            TestHost.Start();
            using (var dlg = new BIMConnectAboutDlg())
            {
                var build = BuildInfo.GetFromExecutingAssembly();
                Assert.Equal("Build number " + typeof(BIMConnectAboutDlg).Assembly.GetName().Version, Find<Label>(dlg, "lbBuildNumber").Text);
                Assert.Equal("Build date " + build.Date.ToShortDateString(), Find<Label>(dlg, "lbBuildDate").Text);
                Assert.Equal("About", dlg.Text);
            }
        }
    }
}
