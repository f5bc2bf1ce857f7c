/*
 * Builds the settings form in code and fills it from BIMConnectSettings, with texts from
 * BIMConnectResManager. The user edits five flags, the country library and a folder list. Nothing
 * reaches BIMConnectSettings until OK, which copies the flags, country and folder list back in one
 * pass. Folder edits stay inside the form: Browse fills the text box, Add moves its text into the
 * list, and Remove drops the selected entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.FamilyMapping;
using BIMConnect.Utils;

namespace BIMConnect
{
    /// <summary>
    /// Shows the user settings. OK writes them through BIMConnectSettings, which stores them in the registry;
    /// Cancel or Escape leaves them as they were.
    /// </summary>
    public class BIMConnectSettingsDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stays null, since InitializeComponent adds nothing to it; Dispose checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox DisableJoinCheck;
        private System.Windows.Forms.CheckBox ViewBasedExportCheck;
        private System.Windows.Forms.CheckBox ExportGridsCheck;
        private System.Windows.Forms.CheckBox AllowFamilyMappingCheck;
        private System.Windows.Forms.CheckBox IgnoreCutbacksCheck;
        private System.Windows.Forms.Label CountryLabel;
        private System.Windows.Forms.ComboBox CountryCombo;
        private System.Windows.Forms.GroupBox DirectoriesGroup;
        private System.Windows.Forms.ListBox DirectoriesList;
        private System.Windows.Forms.TextBox DirectoryText;
        private System.Windows.Forms.Button BrowseButton;
        private System.Windows.Forms.Button AddButton;
        private System.Windows.Forms.Button RemoveButton;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button CancelDlgButton;

        public BIMConnectSettingsDlg()
        {
            // Must run first: it creates the controls that InitializeControls then labels and
            // fills.
            InitializeComponent();
            InitializeControls();
        }

        private void InitializeControls()
        {
            // Overwrites the designer's fixed texts, such as the title "Settings", with the
            // strings for the host's language.
            this.Text = BIMConnectResManager.GetString("R106");
            DisableJoinCheck.Text = BIMConnectResManager.GetString("R107");
            ViewBasedExportCheck.Text = BIMConnectResManager.GetString("R108");
            ExportGridsCheck.Text = BIMConnectResManager.GetString("R109");
            AllowFamilyMappingCheck.Text = BIMConnectResManager.GetString("R110");
            IgnoreCutbacksCheck.Text = BIMConnectResManager.GetString("R111");
            DirectoriesGroup.Text = BIMConnectResManager.GetString("R112");
            AddButton.Text = BIMConnectResManager.GetString("R114");
            RemoveButton.Text = BIMConnectResManager.GetString("R115");
            BrowseButton.Text = BIMConnectResManager.GetString("R117");
            CountryLabel.Text = BIMConnectResManager.GetString("R142");
            OKButton.Text = BIMConnectResManager.GetString("R131");
            CancelDlgButton.Text = BIMConnectResManager.GetString("R130");

            DisableJoinCheck.Checked = BIMConnectSettings.DisableJoin;
            ViewBasedExportCheck.Checked = BIMConnectSettings.ViewBasedExport;
            ExportGridsCheck.Checked = BIMConnectSettings.ExportGrids;
            AllowFamilyMappingCheck.Checked = BIMConnectSettings.AllowFamilyMapping;
            IgnoreCutbacksCheck.Checked = BIMConnectSettings.IgnoreBeamCutbacksOnExport;

            // Country values are one-based against the list, as in the import dialog.
            CountryCombo.DataSource = RevitLinkUtils.GetCountries();
            // The first entry stays selected when the stored country is the default value; a
            // stored value of 3, for example, selects Items[2].
            CountryCombo.SelectedItem = CountryCombo.Items[0];
            if (BIMConnectSettings.CountryLibrary != default(Country))
                CountryCombo.SelectedItem = CountryCombo.Items[(int)BIMConnectSettings.CountryLibrary - 1];

            // Edits to the list reach BIMConnectSettings only through OK.
            DirectoriesList.Items.AddRange(BIMConnectSettings.Directories.ToArray());
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            BIMConnectSettings.DisableJoin = DisableJoinCheck.Checked;
            BIMConnectSettings.ViewBasedExport = ViewBasedExportCheck.Checked;
            BIMConnectSettings.ExportGrids = ExportGridsCheck.Checked;
            BIMConnectSettings.AllowFamilyMapping = AllowFamilyMappingCheck.Checked;
            BIMConnectSettings.IgnoreBeamCutbacksOnExport = IgnoreCutbacksCheck.Checked;
            // Index 0 is stored as 1 and index 2 as 3, the inverse of the mapping used when
            // filling the combo.
            BIMConnectSettings.CountryLibrary = (Country)(CountryCombo.SelectedIndex + 1);
            BIMConnectSettings.Directories = DirectoriesList.Items.Cast<string>().ToList();
            this.Close();
        }

        /// <summary>
        /// Adds the typed folder to the list; an empty entry or a folder already listed is not added.
        /// </summary>
        private void AddButton_Click(object sender, EventArgs e)
        {
            // Surrounding spaces are trimmed before the duplicate check, so " C:\Data " matches an
            // entry C:\Data.
            string directory = DirectoryText.Text.Trim();
            if (string.IsNullOrEmpty(directory) || DirectoriesList.Items.Contains(directory))
                return;
            DirectoriesList.Items.Add(directory);
            // The text box is cleared only when the folder was added, so a rejected entry stays
            // for editing.
            DirectoryText.Clear();
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then nothing is removed.
            if (DirectoriesList.SelectedIndex >= 0)
                DirectoriesList.Items.RemoveAt(DirectoriesList.SelectedIndex);
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDlg = new FolderBrowserDialog())
            {
                // The chosen path only fills the text box; Add still has to put it in the list.
                if (folderDlg.ShowDialog(this) == DialogResult.OK)
                    DirectoryText.Text = folderDlg.SelectedPath;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set, so the form sees Escape before its controls; closing here skips
            // OKButton_Click, so nothing is written.
            if (Keys.Escape == e.KeyCode)
            {
                Close();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the handlers; Cancel has none and changes
        /// nothing.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BIMConnectSettingsDlg));
            this.DisableJoinCheck = new System.Windows.Forms.CheckBox();
            this.ViewBasedExportCheck = new System.Windows.Forms.CheckBox();
            this.ExportGridsCheck = new System.Windows.Forms.CheckBox();
            this.AllowFamilyMappingCheck = new System.Windows.Forms.CheckBox();
            this.IgnoreCutbacksCheck = new System.Windows.Forms.CheckBox();
            this.CountryLabel = new System.Windows.Forms.Label();
            this.CountryCombo = new System.Windows.Forms.ComboBox();
            this.DirectoriesGroup = new System.Windows.Forms.GroupBox();
            this.DirectoriesList = new System.Windows.Forms.ListBox();
            this.DirectoryText = new System.Windows.Forms.TextBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.AddButton = new System.Windows.Forms.Button();
            this.RemoveButton = new System.Windows.Forms.Button();
            this.OKButton = new System.Windows.Forms.Button();
            this.CancelDlgButton = new System.Windows.Forms.Button();
            this.DirectoriesGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // check boxes
            // 
            this.DisableJoinCheck.Location = new System.Drawing.Point(12, 12);
            this.DisableJoinCheck.Name = "DisableJoinCheck";
            this.DisableJoinCheck.Size = new System.Drawing.Size(400, 20);
            this.DisableJoinCheck.TabIndex = 0;
            this.ViewBasedExportCheck.Location = new System.Drawing.Point(12, 36);
            this.ViewBasedExportCheck.Name = "ViewBasedExportCheck";
            this.ViewBasedExportCheck.Size = new System.Drawing.Size(400, 20);
            this.ViewBasedExportCheck.TabIndex = 1;
            this.ExportGridsCheck.Location = new System.Drawing.Point(12, 60);
            this.ExportGridsCheck.Name = "ExportGridsCheck";
            this.ExportGridsCheck.Size = new System.Drawing.Size(400, 20);
            this.ExportGridsCheck.TabIndex = 2;
            this.AllowFamilyMappingCheck.Location = new System.Drawing.Point(12, 84);
            this.AllowFamilyMappingCheck.Name = "AllowFamilyMappingCheck";
            this.AllowFamilyMappingCheck.Size = new System.Drawing.Size(400, 20);
            this.AllowFamilyMappingCheck.TabIndex = 3;
            this.IgnoreCutbacksCheck.Location = new System.Drawing.Point(12, 108);
            this.IgnoreCutbacksCheck.Name = "IgnoreCutbacksCheck";
            this.IgnoreCutbacksCheck.Size = new System.Drawing.Size(400, 20);
            this.IgnoreCutbacksCheck.TabIndex = 4;
            // 
            // CountryLabel, CountryCombo
            // 
            this.CountryLabel.AutoSize = true;
            this.CountryLabel.Location = new System.Drawing.Point(12, 140);
            this.CountryLabel.Name = "CountryLabel";
            this.CountryLabel.TabIndex = 5;
            this.CountryCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CountryCombo.Location = new System.Drawing.Point(177, 137);
            this.CountryCombo.Name = "CountryCombo";
            this.CountryCombo.Size = new System.Drawing.Size(168, 21);
            this.CountryCombo.TabIndex = 6;
            // 
            // DirectoriesGroup
            // 
            this.DirectoriesGroup.Controls.Add(this.DirectoriesList);
            this.DirectoriesGroup.Controls.Add(this.DirectoryText);
            this.DirectoriesGroup.Controls.Add(this.BrowseButton);
            this.DirectoriesGroup.Controls.Add(this.AddButton);
            this.DirectoriesGroup.Controls.Add(this.RemoveButton);
            this.DirectoriesGroup.Location = new System.Drawing.Point(12, 170);
            this.DirectoriesGroup.Name = "DirectoriesGroup";
            this.DirectoriesGroup.Size = new System.Drawing.Size(520, 170);
            this.DirectoriesGroup.TabIndex = 7;
            this.DirectoriesGroup.TabStop = false;
            this.DirectoriesList.Location = new System.Drawing.Point(10, 20);
            this.DirectoriesList.Name = "DirectoriesList";
            this.DirectoriesList.Size = new System.Drawing.Size(410, 108);
            this.DirectoriesList.TabIndex = 0;
            this.RemoveButton.Location = new System.Drawing.Point(426, 20);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Size = new System.Drawing.Size(85, 24);
            this.RemoveButton.TabIndex = 1;
            this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            this.DirectoryText.Location = new System.Drawing.Point(10, 136);
            this.DirectoryText.Name = "DirectoryText";
            this.DirectoryText.Size = new System.Drawing.Size(320, 20);
            this.DirectoryText.TabIndex = 2;
            this.BrowseButton.Location = new System.Drawing.Point(335, 134);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(85, 24);
            this.BrowseButton.TabIndex = 3;
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            this.AddButton.Location = new System.Drawing.Point(426, 134);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new System.Drawing.Size(85, 24);
            this.AddButton.TabIndex = 4;
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // OKButton, CancelDlgButton
            // 
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Location = new System.Drawing.Point(356, 350);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(85, 24);
            this.OKButton.TabIndex = 8;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            this.CancelDlgButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelDlgButton.Location = new System.Drawing.Point(447, 350);
            this.CancelDlgButton.Name = "CancelDlgButton";
            this.CancelDlgButton.Size = new System.Drawing.Size(85, 24);
            this.CancelDlgButton.TabIndex = 9;
            // 
            // BIMConnectSettingsDlg
            // 
            this.AcceptButton = this.OKButton;
            this.CancelButton = this.CancelDlgButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 386);
            this.Controls.Add(this.DisableJoinCheck);
            this.Controls.Add(this.ViewBasedExportCheck);
            this.Controls.Add(this.ExportGridsCheck);
            this.Controls.Add(this.AllowFamilyMappingCheck);
            this.Controls.Add(this.IgnoreCutbacksCheck);
            this.Controls.Add(this.CountryLabel);
            this.Controls.Add(this.CountryCombo);
            this.Controls.Add(this.DirectoriesGroup);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.CancelDlgButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BIMConnectSettingsDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Settings";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.DirectoriesGroup.ResumeLayout(false);
            this.DirectoriesGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
