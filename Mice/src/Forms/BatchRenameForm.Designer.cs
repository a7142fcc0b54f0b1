namespace Mice.Forms
{
    partial class BatchRenameForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BatchRenameForm));
            this.progressBarControl1 = new DevExpress.XtraEditors.ProgressBarControl();
            this.statusLabel = new DevExpress.XtraEditors.LabelControl();
            this.processedLabel = new DevExpress.XtraEditors.LabelControl();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.renamedLabel = new DevExpress.XtraEditors.LabelControl();
            this.seriesLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.Location = new System.Drawing.Point(12, 101);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Size = new System.Drawing.Size(332, 18);
            this.progressBarControl1.TabIndex = 0;
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(12, 82);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(30, 13);
            this.statusLabel.TabIndex = 1;
            this.statusLabel.Text = "Idle...";
            // 
            // processedLabel
            // 
            this.processedLabel.Location = new System.Drawing.Point(8, 31);
            this.processedLabel.Name = "processedLabel";
            this.processedLabel.Size = new System.Drawing.Size(62, 13);
            this.processedLabel.TabIndex = 2;
            this.processedLabel.Text = "Processed: 0";
            // 
            // simpleButton1
            // 
            this.simpleButton1.Enabled = false;
            this.simpleButton1.Location = new System.Drawing.Point(12, 125);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(332, 23);
            this.simpleButton1.TabIndex = 7;
            this.simpleButton1.Text = "STOP";
            this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
            // 
            // renamedLabel
            // 
            this.renamedLabel.Location = new System.Drawing.Point(12, 50);
            this.renamedLabel.Name = "renamedLabel";
            this.renamedLabel.Size = new System.Drawing.Size(58, 13);
            this.renamedLabel.TabIndex = 8;
            this.renamedLabel.Text = "Renamed: 0";
            // 
            // seriesLabel
            // 
            this.seriesLabel.Location = new System.Drawing.Point(28, 12);
            this.seriesLabel.Name = "seriesLabel";
            this.seriesLabel.Size = new System.Drawing.Size(42, 13);
            this.seriesLabel.TabIndex = 9;
            this.seriesLabel.Text = "Series: 0";
            // 
            // BatchRenameForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(356, 163);
            this.Controls.Add(this.seriesLabel);
            this.Controls.Add(this.renamedLabel);
            this.Controls.Add(this.simpleButton1);
            this.Controls.Add(this.processedLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBarControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BatchRenameForm";
            this.Text = "Rename";
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraEditors.ProgressBarControl progressBarControl1;
        private DevExpress.XtraEditors.LabelControl statusLabel;
        private DevExpress.XtraEditors.LabelControl processedLabel;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraEditors.LabelControl renamedLabel;
        private DevExpress.XtraEditors.LabelControl seriesLabel;
    }
}
