/*
 * Drives the settings and about commands through their Windows Forms dialogs. RunWithDialog starts
 * a polling timer before Execute and hands the first visible form of the asked type to the test's
 * action, which must close the dialog with a button or Close so that Execute can return. The
 * settings tests start the host fresh, run the dialog, then start it again keeping settings, so
 * the asserts read what the next start loads.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.FamilyMapping;
using Autodesk.Revit.UI;
using Xunit;

namespace BIMConnect.Tests
{
    public class DialogTests
    {
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>Runs the command as the host does; its dialog is handled by the given action once it shows.</summary>
        private static Result RunWithDialog<TForm>(IExternalCommand command, Action<TForm> onShown) where TForm : Form
        {
            // Keeping settings here lets the fresh start the test made just before stay in effect.
            var app = TestHost.Start(clearSettings: false);
            // A Windows Forms timer ticks through the thread's message loop, so it reaches the
            // dialog while the command is showing it; 50 ms is only the polling interval.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // A form created but not yet shown is skipped until a later tick.
                var form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // Stopping first keeps a later tick from running the action a second time while it
                // still works.
                timer.Stop();
                onShown(form);
            };
            timer.Start();
            string message = string.Empty;
            return command.Execute(new ExternalCommandData(app), ref message, new ElementSet());
        }

        private static void AddFolder(Form dlg, string folder)
        {
            // The folder is typed, then added with the button, as a user would.
            Find<TextBox>(dlg, "DirectoryText").Text = folder;
            Find<Button>(dlg, "AddButton").PerformClick();
        }

        [Fact]
        public void SettingsOkWritesWhatTheNextStartReads()
        {
            TestHost.Start();
            var result = RunWithDialog<BIMConnectSettingsDlg>(new BIMConnectSettingsCommand(), dlg =>
            {
                Find<CheckBox>(dlg, "ExportGridsCheck").Checked = true;
                Find<CheckBox>(dlg, "DisableJoinCheck").Checked = false;
                Find<ComboBox>(dlg, "CountryCombo").SelectedItem = "ITA";
                AddFolder(dlg, "/families/steel");
                // A blank folder is offered too; the expected list at the end shows it is not
                // kept.
                AddFolder(dlg, "  ");
                Find<Button>(dlg, "OKButton").PerformClick();
            });

            Assert.Equal(Result.Succeeded, result);
            // Starting again without clearing reloads what OK wrote.
            TestHost.Start(clearSettings: false);
            Assert.True(BIMConnectSettings.ExportGrids);
            Assert.False(BIMConnectSettings.DisableJoin);
            Assert.Equal(Country.ITA, BIMConnectSettings.CountryLibrary);
            // The default library folder stays first and the added folder follows it.
            Assert.Equal(new[] { "/data/Content/Libraries", "/families/steel" }, BIMConnectSettings.Directories);
        }

        [Fact]
        public void SettingsCancelLeavesTheSettings()
        {
            TestHost.Start();
            RunWithDialog<BIMConnectSettingsDlg>(new BIMConnectSettingsCommand(), dlg =>
            {
                Find<CheckBox>(dlg, "AllowFamilyMappingCheck").Checked = true;
                var list = Find<ListBox>(dlg, "DirectoriesList");
                list.SelectedIndex = 0;
                Find<Button>(dlg, "RemoveButton").PerformClick();
                // Removing changes the dialog's list at once; only Cancel keeps it from reaching
                // the settings.
                Assert.Empty(list.Items);
                Find<Button>(dlg, "CancelDlgButton").PerformClick();
            });

            TestHost.Start(clearSettings: false);
            Assert.False(BIMConnectSettings.AllowFamilyMapping);
            Assert.Equal(new[] { "/data/Content/Libraries" }, BIMConnectSettings.Directories);
        }

        [Fact]
        public void AboutShowsBuildNumberAndDate()
        {
            string number = null, date = null;
            var result = RunWithDialog<BIMConnectAboutDlg>(new BIMConnectAboutCommand(), dlg =>
            {
                number = Find<Label>(dlg, "lbBuildNumber").Text;
                date = Find<Label>(dlg, "lbBuildDate").Text;
                dlg.Close();
            });

            Assert.Equal(Result.Succeeded, result);
            // Both labels are a fixed prefix plus the assembly version and the build date in the
            // current culture's short date form.
            Assert.Equal("Build number " + typeof(BIMConnectAboutDlg).Assembly.GetName().Version, number);
            Assert.Equal("Build date " + BuildInfo.GetFromExecutingAssembly().Date.ToShortDateString(), date);
        }
    }
}
