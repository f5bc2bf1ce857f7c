using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BIMConnect
{
    public class BIMConnectAboutDlg : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbBuildNumber;
        private System.Windows.Forms.Label lbBuildDate;
        private System.Windows.Forms.Label lbAdskAdvancePackage;
        private System.Windows.Forms.PictureBox AboutImg;
        private System.Windows.Forms.RichTextBox richTextBox;

        public BIMConnectAboutDlg()
        {
            InitializeComponent();

            // Runs after InitializeComponent, because the labels it fills do not exist until then.
            BuildInfo buildInfo = BuildInfo.GetFromExecutingAssembly();

            lbBuildNumber.Text = BIMConnectResManager.GetString("R101") + " " + buildInfo.Number.ToString();
            lbBuildDate.Text = BIMConnectResManager.GetString("R102") + " " + buildInfo.Date.ToShortDateString();
            // The line break puts the version text on its own line under the caption.
            lbAdskAdvancePackage.Text = BIMConnectResManager.GetString("R103") + "\r\n" + buildInfo.GTCFileVersion;

            AboutImg.Image = BIMConnectResManager.GetObject<System.Drawing.Bitmap> ("About");

            this.Text = BIMConnectResManager.GetString("R125");
            string copyrights = BIMConnectResManager.GetObject<string>("ASExtCopyrights");
            // A null or empty resource hides the box instead of leaving an empty white area under
            // the image.
            if (!string.IsNullOrEmpty(copyrights))
                richTextBox.SelectedRtf = copyrights;
            else
                richTextBox.Visible = false;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if ( Keys.Escape == e.KeyCode )
            {
                Close();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The designer container is released only on explicit disposal, not during
            // finalization.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BIMConnectAboutDlg));
            this.lbBuildNumber = new System.Windows.Forms.Label();
            this.lbBuildDate = new System.Windows.Forms.Label();
            this.lbAdskAdvancePackage = new System.Windows.Forms.Label();
            this.AboutImg = new System.Windows.Forms.PictureBox();
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.AboutImg)).BeginInit();
            this.SuspendLayout();
            // 
            // lbBuildNumber
            // 
            this.lbBuildNumber.AutoSize = true;
            this.lbBuildNumber.BackColor = System.Drawing.Color.White;
            this.lbBuildNumber.Location = new System.Drawing.Point(418, 9);
            this.lbBuildNumber.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbBuildNumber.Name = "lbBuildNumber";
            this.lbBuildNumber.Size = new System.Drawing.Size(68, 13);
            this.lbBuildNumber.TabIndex = 1;
            this.lbBuildNumber.Text = "Build number";
            // 
            // lbBuildDate
            // 
            this.lbBuildDate.AutoSize = true;
            this.lbBuildDate.BackColor = System.Drawing.Color.White;
            this.lbBuildDate.Location = new System.Drawing.Point(418, 26);
            this.lbBuildDate.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbBuildDate.Name = "lbBuildDate";
            this.lbBuildDate.Size = new System.Drawing.Size(54, 13);
            this.lbBuildDate.TabIndex = 2;
            this.lbBuildDate.Text = "Build date";
            // 
            // lbAdskAdvancePackage
            // 
            this.lbAdskAdvancePackage.AutoSize = true;
            this.lbAdskAdvancePackage.BackColor = System.Drawing.Color.White;
            this.lbAdskAdvancePackage.Location = new System.Drawing.Point(418, 43);
            this.lbAdskAdvancePackage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbAdskAdvancePackage.Name = "lbAdskAdvancePackage";
            this.lbAdskAdvancePackage.Size = new System.Drawing.Size(146, 13);
            this.lbAdskAdvancePackage.TabIndex = 3;
            this.lbAdskAdvancePackage.Text = "Autodesk Advance package:";
            // 
            // AboutImg
            // 
            this.AboutImg.BackColor = System.Drawing.Color.White;
            this.AboutImg.Image = ((System.Drawing.Image)(resources.GetObject("AboutImg.Image")));
            this.AboutImg.InitialImage = null;
            this.AboutImg.Location = new System.Drawing.Point(-15, -29);
            this.AboutImg.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.AboutImg.Name = "AboutImg";
            this.AboutImg.Size = new System.Drawing.Size(580, 245);
            this.AboutImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.AboutImg.TabIndex = 6;
            this.AboutImg.TabStop = false;
            // 
            // richTextBox
            // 
            this.richTextBox.BackColor = System.Drawing.Color.White;
            this.richTextBox.Location = new System.Drawing.Point(4, 223);
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.ReadOnly = true;
            this.richTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTextBox.Size = new System.Drawing.Size(561, 313);
            this.richTextBox.TabIndex = 7;
            this.richTextBox.Text = "";
            // 
            // BIMConnectAboutDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(574, 548);
            this.Controls.Add(this.richTextBox);
            this.Controls.Add(this.lbAdskAdvancePackage);
            this.Controls.Add(this.lbBuildDate);
            this.Controls.Add(this.lbBuildNumber);
            this.Controls.Add(this.AboutImg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BIMConnectAboutDlg";
            this.ShowInTaskbar = false;
            this.Text = "About";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.AboutImg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
