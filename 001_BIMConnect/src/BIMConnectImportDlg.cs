/*
 * Shows a modal import dialog where the user picks Advance import or one of three other formats,
 * plus a country library. Clicking OK converts the radio buttons and combo selection into an
 * ImportExportFormat and SDNF version and saves the country to BIMConnectSettings. The caller then
 * reads the results through the getter methods after the dialog closes. While the dialog is
 * visible, a timer cycles the images in pictureBox2, and closing the form stops it. The
 * constructor runs InitializeComponent, then InitializeControls, then sets the defaults kUnknown
 * and version 3.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.FamilyMapping;
using BIMConnect.Objects;
using BIMConnect.Utils;
namespace BIMConnect
{
	public class BIMConnectImportDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox FileFormatGroup;
		private System.Windows.Forms.ComboBox OtherFormatsCombo;
		private System.Windows.Forms.Button ProceedButton;
		private System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.RadioButton OtherFormats;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Holds 3 by default and is set to 2 only when OK is clicked with the first combo entry
		/// chosen.
		/// </summary>
		private int exportSDNFVersion;
		/// <summary>
		/// Stays kUnknown unless OK is clicked, so closing with Cancel or Escape leaves the caller
		/// with kUnknown.
		/// </summary>
		private ImportExportFormat exportFileFormat;
		private PictureBox pictureBox1;
		private RadioButton AdvanceImport;
        private Label CountryLabel;
        private ComboBox CountryCombo;
        private PictureBox pictureBox2;
        /// <summary>
        /// Starts true and flips on every call to LaunchCheckBox_CheckedChanged.
        /// </summary>
        private bool bAutomaticLaunch = true;
        private System.Windows.Forms.Timer _timer =  new Timer();
        /// <summary>
        /// Numbers the image shown in pictureBox2 and starts at 1 to match the picture loaded in
        /// the Shown handler.
        /// </summary>
        private int _counter = 1;

		public BIMConnectImportDlg() {
			InitializeComponent();

			InitializeControls();
			exportFileFormat = ImportExportFormat.kUnknown;
			exportSDNFVersion = 3;
		}

		public ImportExportFormat GetExportFileFormat() {
			return exportFileFormat;
		}

		public int GetSDNFExportVersion() {
			return exportSDNFVersion;
		}

		public bool GetAutomaticLaunch() {
			return bAutomaticLaunch;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BIMConnectImportDlg));
            this.FileFormatGroup = new System.Windows.Forms.GroupBox();
            this.CountryLabel = new System.Windows.Forms.Label();
            this.CountryCombo = new System.Windows.Forms.ComboBox();
            this.AdvanceImport = new System.Windows.Forms.RadioButton();
            this.OtherFormatsCombo = new System.Windows.Forms.ComboBox();
            this.OtherFormats = new System.Windows.Forms.RadioButton();
            this.ProceedButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.FileFormatGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // FileFormatGroup
            // 
            this.FileFormatGroup.AccessibleName = "";
            this.FileFormatGroup.Controls.Add(this.CountryLabel);
            this.FileFormatGroup.Controls.Add(this.CountryCombo);
            this.FileFormatGroup.Controls.Add(this.AdvanceImport);
            this.FileFormatGroup.Controls.Add(this.OtherFormatsCombo);
            this.FileFormatGroup.Controls.Add(this.OtherFormats);
            this.FileFormatGroup.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.FileFormatGroup.Location = new System.Drawing.Point(255, 80);
            this.FileFormatGroup.Name = "FileFormatGroup";
            this.FileFormatGroup.Size = new System.Drawing.Size(368, 107);
            this.FileFormatGroup.TabIndex = 3;
            this.FileFormatGroup.TabStop = false;
            this.FileFormatGroup.Text = "Import file format";
            // 
            // CountryLabel
            // 
            this.CountryLabel.AutoSize = true;
            this.CountryLabel.Location = new System.Drawing.Point(30, 79);
            this.CountryLabel.Name = "CountryLabel";
            this.CountryLabel.Size = new System.Drawing.Size(73, 13);
            this.CountryLabel.TabIndex = 14;
            this.CountryLabel.Text = "Country library";
            // 
            // CountryCombo
            // 
            this.CountryCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CountryCombo.DropDownWidth = 152;
            this.CountryCombo.Location = new System.Drawing.Point(177, 78);
            this.CountryCombo.Name = "CountryCombo";
            this.CountryCombo.Size = new System.Drawing.Size(168, 21);
            this.CountryCombo.TabIndex = 13;
            // 
            // AdvanceImport
            // 
            this.AdvanceImport.Checked = true;
            this.AdvanceImport.Location = new System.Drawing.Point(16, 18);
            this.AdvanceImport.Name = "AdvanceImport";
            this.AdvanceImport.Size = new System.Drawing.Size(256, 24);
            this.AdvanceImport.TabIndex = 12;
            this.AdvanceImport.TabStop = true;
            this.AdvanceImport.Text = "Advance import";
            this.AdvanceImport.CheckedChanged += new System.EventHandler(this.GTCformat_Click);
            // 
            // OtherFormatsCombo
            // 
            this.OtherFormatsCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.OtherFormatsCombo.DropDownWidth = 152;
            this.OtherFormatsCombo.Enabled = false;
            this.OtherFormatsCombo.Location = new System.Drawing.Point(177, 47);
            this.OtherFormatsCombo.Name = "OtherFormatsCombo";
            this.OtherFormatsCombo.Size = new System.Drawing.Size(168, 21);
            this.OtherFormatsCombo.TabIndex = 7;
			this.OtherFormatsCombo.SelectedIndexChanged += new System.EventHandler(this.ComboOtherFormats_SelectionChanged);
            // 
            // OtherFormats
            // 
            this.OtherFormats.Location = new System.Drawing.Point(16, 47);
            this.OtherFormats.Name = "OtherFormats";
            this.OtherFormats.Size = new System.Drawing.Size(91, 24);
            this.OtherFormats.TabIndex = 6;
            this.OtherFormats.Text = "Other formats";
            this.OtherFormats.CheckedChanged += new System.EventHandler(this.RadioSDNF_CheckedChanged);
            // 
            // ProceedButton
            // 
            this.ProceedButton.Location = new System.Drawing.Point(447, 263);
            this.ProceedButton.Name = "ProceedButton";
            this.ProceedButton.Size = new System.Drawing.Size(85, 24);
            this.ProceedButton.TabIndex = 0;
            this.ProceedButton.Text = "OK";
            this.ProceedButton.Click += new System.EventHandler(this.ProceedButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Location = new System.Drawing.Point(538, 263);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(85, 24);
            this.CancelButton.TabIndex = 9;
            this.CancelButton.Text = "Cancel";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Location = new System.Drawing.Point(256, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(367, 68);
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox2.Location = new System.Drawing.Point(1, 6);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(250, 281);
            this.pictureBox2.TabIndex = 15;
            this.pictureBox2.TabStop = false;
            // 
            // BIMConnectImportDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(630, 291);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.ProceedButton);
            this.Controls.Add(this.FileFormatGroup);
            this.Controls.Add(this.pictureBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BIMConnectImportDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import utilities";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BIMConnectImportDlg_FormClosed);
            this.Load += new System.EventHandler(this.ASACImportDlg_Load);
            this.Shown += new System.EventHandler(this.ASACImportDlg_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.FileFormatGroup.ResumeLayout(false);
            this.FileFormatGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private void InitializeControls() {
			// Initialize captions.
			this.Text = BIMConnectResManager.GetString("R132");
            AdvanceImport.Text = BIMConnectResManager.GetString("R154");
			OtherFormats.Text = BIMConnectResManager.GetString("R149");
			FileFormatGroup.Text = BIMConnectResManager.GetString("R135");
            ProceedButton.Text = BIMConnectResManager.GetString("R131");
            CancelButton.Text = BIMConnectResManager.GetString("R130");
            CountryLabel.Text = BIMConnectResManager.GetString("R142");
            OtherFormatsCombo.Items.Add(BIMConnectResManager.GetString("R126")); // SDNF v2.0
            OtherFormatsCombo.Items.Add(BIMConnectResManager.GetString("R127")); // SDNF v3.1
            OtherFormatsCombo.Items.Add(BIMConnectResManager.GetString("R129")); // (CIS/2)
            // Index 1 is the default, and RadioSDNF_CheckedChanged restores it when Other formats
            // is unchecked.
            OtherFormatsCombo.SelectedItem = OtherFormatsCombo.Items[1]; // SDNF v3.1

            // The Country value is one higher than the combo index: a stored library of 3 selects
            // Items[2], while default(Country) leaves the first item selected.
            CountryCombo.DataSource = RevitLinkUtils.GetCountries();
            CountryCombo.SelectedItem = CountryCombo.Items[0];
            if (BIMConnectSettings.CountryLibrary != default(Country))
                CountryCombo.SelectedItem = CountryCombo.Items[(int)BIMConnectSettings.CountryLibrary -1];

			// With this set, ShowDialog returns OK when the button closes the form.
			ProceedButton.DialogResult = DialogResult.OK;
		}

		private void RadioSDNF_CheckedChanged(object sender, System.EventArgs e) {
			if  ( OtherFormats.Checked ) {
				OtherFormatsCombo.Enabled = true;
			}
			else {
				OtherFormatsCombo.Enabled = false;
				OtherFormatsCombo.SelectedItem = OtherFormatsCombo.Items[1];
			}
		}

		// OK button operation.
		private void ProceedButton_Click(object sender, System.EventArgs e)
		{
            // Advance import takes priority. Otherwise combo index 0 gives SDNF version 2, index 1
            // gives SDNF version 3, and index 2 gives CIS2 with the SDNF version left unchanged.
            if (AdvanceImport.Checked)
                exportFileFormat = ImportExportFormat.kSMLX;
            else
            {
                if (OtherFormats.Checked)
                {
                    exportFileFormat = ImportExportFormat.kSDNF;
                    if (OtherFormatsCombo.SelectedIndex == 0)
                    {
                        exportFileFormat = ImportExportFormat.kSDNF;
                        exportSDNFVersion = 2;
                    }
                    else if (1 == OtherFormatsCombo.SelectedIndex)
                    {
                        exportFileFormat = ImportExportFormat.kSDNF;
                        exportSDNFVersion = 3;
                    }
                    else if (2 == OtherFormatsCombo.SelectedIndex)
                    {
                        exportFileFormat = ImportExportFormat.kCIS2;
                    }
                }
                else
                    exportFileFormat = ImportExportFormat.kUnknown;
            }
            // Saved whatever format is chosen, reversing the offset used at load: index 0 is
            // stored as (Country)1.
            BIMConnectSettings.CountryLibrary = (Country)(CountryCombo.SelectedIndex+1);
            this.Close();
        }

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if ( Keys.Escape == e.KeyCode )
			{
				Close();
			}
		}

		private void LaunchCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// Toggles the field rather than reading a check state, so the field stays correct only
			// if every change raises this handler once.
			bAutomaticLaunch = !bAutomaticLaunch;
		}

		private void GTCformat_Click(object sender, System.EventArgs e)
		{
		
		}

		private void ComboOtherFormats_SelectionChanged(object sender, System.EventArgs e)
		{
		}

		private void HelpButton_Click(object sender, System.EventArgs e)
		{
			RevitLinkUtils.ShowHelp(this);
		}

		private void ASACImportDlg_Shown(object sender, System.EventArgs e)
		{
            // Any failure while loading the images or starting the timer is swallowed so the
            // dialog still opens, just without the animation.
            try
            {
                pictureBox1.Image = BIMConnectResManager.GetObject<Bitmap>("homepage");
                pictureBox2.Image = BIMConnectResManager.GetObject<Bitmap>("1");
                // The first picture stays two seconds; timer_Tick then sets shorter intervals.
                _timer.Interval = 2000;
                _timer.Enabled = true;
                _timer.Tick += new EventHandler(timer_Tick);
                _timer.Start();
            }
            catch (System.Exception)
            {
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Counts 2 through 9, then resets to 0 after showing image 9, so the next tick
                // shows image 1 again.
                _counter++;
                // A null image leaves the previous picture on screen while the counter still
                // advances.
                Bitmap image = RevitLinkUtils.GetNextImage(_counter);
                if (image != null)
                {
                    pictureBox2.Image = image;
                }
                if (_counter == 9)
                {
                    _counter = 0;
                }
                Timer timer = (Timer)sender;
                if (timer != null)
                {
                    // The new interval sets how long the image just shown stays: images 1 and 5
                    // stay for 1000 ms, all others for 500 ms.
                    if (_counter == 1)
                        timer.Interval = 1000;
                    else if (_counter == 5)
                        timer.Interval = 1000;
                    else
                        timer.Interval = 500;
                }
            }
            catch (System.Exception)
            {

            }
        }

        private void ASACImportDlg_Load(object sender, EventArgs e)
        {
            
		}

        private void BIMConnectImportDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the timer on close so ticks no longer change pictureBox2 after the form is
            // gone.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Enabled = false;
            }
        }
    }
}
