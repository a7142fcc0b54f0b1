namespace Mice.Forms
{
    partial class ExportRenderForm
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
            this.formatLabel = new DevExpress.XtraEditors.LabelControl();
            this.formatComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.delayLabel = new DevExpress.XtraEditors.LabelControl();
            this.delayEdit = new DevExpress.XtraEditors.SpinEdit();
            this.repeatCheck = new DevExpress.XtraEditors.CheckEdit();
            this.exportButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.formatComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.delayEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repeatCheck.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // formatLabel
            // 
            this.formatLabel.Location = new System.Drawing.Point(12, 17);
            this.formatLabel.Name = "formatLabel";
            this.formatLabel.TabIndex = 0;
            this.formatLabel.Text = "Format";
            // 
            // formatComboBox
            // 
            this.formatComboBox.Location = new System.Drawing.Point(130, 14);
            this.formatComboBox.Name = "formatComboBox";
            this.formatComboBox.Properties.Items.AddRange(new object[] {
            "Image (PNG)",
            "Animation (GIF)"});
            this.formatComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.formatComboBox.Size = new System.Drawing.Size(178, 20);
            this.formatComboBox.TabIndex = 1;
            this.formatComboBox.SelectedIndexChanged += new System.EventHandler(this.formatComboBox_SelectedIndexChanged);
            // 
            // delayLabel
            // 
            this.delayLabel.Location = new System.Drawing.Point(12, 43);
            this.delayLabel.Name = "delayLabel";
            this.delayLabel.TabIndex = 2;
            this.delayLabel.Text = "Frame delay (ms)";
            // 
            // delayEdit
            // 
            this.delayEdit.EditValue = new decimal(new int[] {100, 0, 0, 0});
            this.delayEdit.Location = new System.Drawing.Point(130, 40);
            this.delayEdit.Name = "delayEdit";
            this.delayEdit.Properties.MaxValue = new decimal(new int[] {60000, 0, 0, 0});
            this.delayEdit.Properties.MinValue = new decimal(new int[] {10, 0, 0, 0});
            this.delayEdit.Size = new System.Drawing.Size(178, 20);
            this.delayEdit.TabIndex = 3;
            // 
            // repeatCheck
            // 
            this.repeatCheck.EditValue = true;
            this.repeatCheck.Location = new System.Drawing.Point(128, 66);
            this.repeatCheck.Name = "repeatCheck";
            this.repeatCheck.Properties.Caption = "Repeat";
            this.repeatCheck.Size = new System.Drawing.Size(180, 20);
            this.repeatCheck.TabIndex = 4;
            // 
            // exportButton
            // 
            this.exportButton.Location = new System.Drawing.Point(122, 100);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new System.Drawing.Size(90, 24);
            this.exportButton.TabIndex = 5;
            this.exportButton.Text = "Export";
            this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(218, 100);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(90, 24);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            // 
            // ExportRenderForm
            // 
            this.AcceptButton = this.exportButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(320, 136);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.exportButton);
            this.Controls.Add(this.repeatCheck);
            this.Controls.Add(this.delayEdit);
            this.Controls.Add(this.delayLabel);
            this.Controls.Add(this.formatComboBox);
            this.Controls.Add(this.formatLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportRenderForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export Image";
            ((System.ComponentModel.ISupportInitialize)(this.formatComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.delayEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repeatCheck.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraEditors.LabelControl formatLabel;
        private DevExpress.XtraEditors.ComboBoxEdit formatComboBox;
        private DevExpress.XtraEditors.LabelControl delayLabel;
        private DevExpress.XtraEditors.SpinEdit delayEdit;
        private DevExpress.XtraEditors.CheckEdit repeatCheck;
        private DevExpress.XtraEditors.SimpleButton exportButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
    }
}
