namespace Mice.Forms
{
    partial class AnonymizerForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AnonymizerForm));
            this.sourceEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.destEdit = new DevExpress.XtraEditors.TextEdit();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton2 = new DevExpress.XtraEditors.SimpleButton();
            this.keepPWeightEdit = new DevExpress.XtraEditors.CheckEdit();
            this.keepBValEdit = new DevExpress.XtraEditors.CheckEdit();
            this.keepSDEdit = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.statusLabel = new DevExpress.XtraEditors.LabelControl();
            this.progressBarControl1 = new DevExpress.XtraEditors.ProgressBarControl();
            this.filesLabel = new DevExpress.XtraEditors.LabelControl();
            this.simpleButton3 = new DevExpress.XtraEditors.SimpleButton();
            this.speedLabel = new DevExpress.XtraEditors.LabelControl();
            this.failedLabel = new DevExpress.XtraEditors.LabelControl();
            this.processedLabel = new DevExpress.XtraEditors.LabelControl();
            this.timeLeftLabel = new DevExpress.XtraEditors.LabelControl();
            this.savePatKeys = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.sourceEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.destEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepPWeightEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepBValEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepSDEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // sourceEdit
            // 
            this.sourceEdit.EditValue = "";
            this.sourceEdit.Location = new System.Drawing.Point(125, 12);
            this.sourceEdit.Name = "sourceEdit";
            this.sourceEdit.Size = new System.Drawing.Size(509, 20);
            this.sourceEdit.TabIndex = 0;
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Location = new System.Drawing.Point(35, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(84, 17);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Source Folder:";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.Location = new System.Drawing.Point(10, 41);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(109, 17);
            this.labelControl2.TabIndex = 3;
            this.labelControl2.Text = "Destination Folder:";
            // 
            // destEdit
            // 
            this.destEdit.EditValue = "";
            this.destEdit.Location = new System.Drawing.Point(125, 38);
            this.destEdit.Name = "destEdit";
            this.destEdit.Size = new System.Drawing.Size(509, 20);
            this.destEdit.TabIndex = 2;
            // 
            // simpleButton1
            // 
            this.simpleButton1.Location = new System.Drawing.Point(640, 12);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(20, 20);
            this.simpleButton1.TabIndex = 4;
            this.simpleButton1.Text = "...";
            this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
            // 
            // simpleButton2
            // 
            this.simpleButton2.Location = new System.Drawing.Point(640, 38);
            this.simpleButton2.Name = "simpleButton2";
            this.simpleButton2.Size = new System.Drawing.Size(20, 20);
            this.simpleButton2.TabIndex = 5;
            this.simpleButton2.Text = "...";
            this.simpleButton2.Click += new System.EventHandler(this.simpleButton2_Click);
            // 
            // keepPWeightEdit
            // 
            this.keepPWeightEdit.Location = new System.Drawing.Point(385, 64);
            this.keepPWeightEdit.Name = "keepPWeightEdit";
            this.keepPWeightEdit.Properties.AllowFocused = false;
            this.keepPWeightEdit.Properties.Caption = "Keep Patient Weight";
            this.keepPWeightEdit.Size = new System.Drawing.Size(140, 19);
            this.keepPWeightEdit.TabIndex = 36;
            // 
            // keepBValEdit
            // 
            this.keepBValEdit.Location = new System.Drawing.Point(279, 64);
            this.keepBValEdit.Name = "keepBValEdit";
            this.keepBValEdit.Properties.AllowFocused = false;
            this.keepBValEdit.Properties.Caption = "Keep B-Values";
            this.keepBValEdit.Size = new System.Drawing.Size(100, 19);
            this.keepBValEdit.TabIndex = 35;
            // 
            // keepSDEdit
            // 
            this.keepSDEdit.Location = new System.Drawing.Point(127, 64);
            this.keepSDEdit.Name = "keepSDEdit";
            this.keepSDEdit.Properties.AllowFocused = false;
            this.keepSDEdit.Properties.Caption = "Keep Series Description";
            this.keepSDEdit.Size = new System.Drawing.Size(146, 19);
            this.keepSDEdit.TabIndex = 34;
            // 
            // labelControl4
            // 
            this.labelControl4.AllowHtmlString = true;
            this.labelControl4.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl4.Appearance.Options.UseFont = true;
            this.labelControl4.Appearance.Options.UseTextOptions = true;
            this.labelControl4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl4.Location = new System.Drawing.Point(9, 92);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(656, 36);
            this.labelControl4.TabIndex = 33;
            this.labelControl4.Text = resources.GetString("labelControl4.Text");
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(510, 175);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(25, 13);
            this.statusLabel.TabIndex = 46;
            this.statusLabel.Text = "Idle..";
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.Location = new System.Drawing.Point(9, 178);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Size = new System.Drawing.Size(495, 10);
            this.progressBarControl1.TabIndex = 45;
            // 
            // filesLabel
            // 
            this.filesLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.filesLabel.Appearance.Options.UseFont = true;
            this.filesLabel.Location = new System.Drawing.Point(13, 143);
            this.filesLabel.Name = "filesLabel";
            this.filesLabel.Size = new System.Drawing.Size(35, 13);
            this.filesLabel.TabIndex = 43;
            this.filesLabel.Text = "Files: 0";
            // 
            // simpleButton3
            // 
            this.simpleButton3.Appearance.Font = new System.Drawing.Font("Arial", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.simpleButton3.Appearance.Options.UseFont = true;
            this.simpleButton3.Location = new System.Drawing.Point(9, 194);
            this.simpleButton3.Name = "simpleButton3";
            this.simpleButton3.Size = new System.Drawing.Size(495, 23);
            this.simpleButton3.TabIndex = 42;
            this.simpleButton3.Text = "START";
            this.simpleButton3.Click += new System.EventHandler(this.simpleButton3_Click);
            // 
            // speedLabel
            // 
            this.speedLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.speedLabel.Appearance.Options.UseFont = true;
            this.speedLabel.Location = new System.Drawing.Point(385, 143);
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Size = new System.Drawing.Size(61, 13);
            this.speedLabel.TabIndex = 41;
            this.speedLabel.Text = "Speed: 0 f/s";
            // 
            // failedLabel
            // 
            this.failedLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.failedLabel.Appearance.Options.UseFont = true;
            this.failedLabel.Location = new System.Drawing.Point(265, 143);
            this.failedLabel.Name = "failedLabel";
            this.failedLabel.Size = new System.Drawing.Size(43, 13);
            this.failedLabel.TabIndex = 40;
            this.failedLabel.Text = "Failed: 0";
            // 
            // processedLabel
            // 
            this.processedLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.processedLabel.Appearance.Options.UseFont = true;
            this.processedLabel.Location = new System.Drawing.Point(125, 143);
            this.processedLabel.Name = "processedLabel";
            this.processedLabel.Size = new System.Drawing.Size(63, 13);
            this.processedLabel.TabIndex = 37;
            this.processedLabel.Text = "Processed: 0";
            // 
            // timeLeftLabel
            // 
            this.timeLeftLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.timeLeftLabel.Appearance.Options.UseFont = true;
            this.timeLeftLabel.Location = new System.Drawing.Point(523, 143);
            this.timeLeftLabel.Name = "timeLeftLabel";
            this.timeLeftLabel.Size = new System.Drawing.Size(61, 13);
            this.timeLeftLabel.TabIndex = 47;
            this.timeLeftLabel.Text = "Time Left: --";
            // 
            // savePatKeys
            // 
            this.savePatKeys.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.savePatKeys.Enabled = false;
            this.savePatKeys.Location = new System.Drawing.Point(510, 194);
            this.savePatKeys.Name = "savePatKeys";
            this.savePatKeys.Size = new System.Drawing.Size(155, 23);
            this.savePatKeys.TabIndex = 49;
            this.savePatKeys.Text = "Save Patient Key(s)..";
            this.savePatKeys.Click += new System.EventHandler(this.savePatKeys_Click);
            // 
            // AnonymizerForm
            // 
            this.Appearance.Options.UseFont = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(677, 229);
            this.Controls.Add(this.savePatKeys);
            this.Controls.Add(this.timeLeftLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBarControl1);
            this.Controls.Add(this.filesLabel);
            this.Controls.Add(this.simpleButton3);
            this.Controls.Add(this.speedLabel);
            this.Controls.Add(this.failedLabel);
            this.Controls.Add(this.processedLabel);
            this.Controls.Add(this.keepPWeightEdit);
            this.Controls.Add(this.keepBValEdit);
            this.Controls.Add(this.keepSDEdit);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.simpleButton2);
            this.Controls.Add(this.simpleButton1);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.destEdit);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.sourceEdit);
            this.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "AnonymizerForm";
            this.ShowIcon = false;
            this.Text = "DICOM De-identification";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AnonymizerForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.sourceEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.destEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepPWeightEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepBValEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepSDEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraEditors.TextEdit sourceEdit;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.TextEdit destEdit;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraEditors.SimpleButton simpleButton2;
        private DevExpress.XtraEditors.CheckEdit keepPWeightEdit;
        private DevExpress.XtraEditors.CheckEdit keepBValEdit;
        private DevExpress.XtraEditors.CheckEdit keepSDEdit;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl statusLabel;
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl1;
        private DevExpress.XtraEditors.LabelControl filesLabel;
        private DevExpress.XtraEditors.SimpleButton simpleButton3;
        private DevExpress.XtraEditors.LabelControl speedLabel;
        private DevExpress.XtraEditors.LabelControl failedLabel;
        private DevExpress.XtraEditors.LabelControl processedLabel;
        private DevExpress.XtraEditors.LabelControl timeLeftLabel;
        private DevExpress.XtraEditors.SimpleButton savePatKeys;
    }
}
