namespace Mice.Forms
{
    partial class ColorMapForm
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
            this.mapListBox = new DevExpress.XtraEditors.ListBoxControl();
            this.previewEdit = new DevExpress.XtraEditors.PictureEdit();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.mapListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.previewEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // mapListBox
            // 
            this.mapListBox.Location = new System.Drawing.Point(12, 12);
            this.mapListBox.Name = "mapListBox";
            this.mapListBox.Size = new System.Drawing.Size(256, 300);
            this.mapListBox.TabIndex = 0;
            this.mapListBox.SelectedIndexChanged += new System.EventHandler(this.mapListBox_SelectedIndexChanged);
            this.mapListBox.DoubleClick += new System.EventHandler(this.mapListBox_DoubleClick);
            // 
            // previewEdit
            // 
            this.previewEdit.Location = new System.Drawing.Point(12, 318);
            this.previewEdit.Name = "previewEdit";
            this.previewEdit.Properties.ReadOnly = true;
            this.previewEdit.Properties.ShowMenu = false;
            this.previewEdit.Size = new System.Drawing.Size(256, 24);
            this.previewEdit.TabIndex = 1;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.Location = new System.Drawing.Point(82, 352);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(90, 24);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(178, 352);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(90, 24);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            // 
            // ColorMapForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(280, 388);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.previewEdit);
            this.Controls.Add(this.mapListBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColorMapForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Color Maps";
            ((System.ComponentModel.ISupportInitialize)(this.mapListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.previewEdit.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        private DevExpress.XtraEditors.ListBoxControl mapListBox;
        private DevExpress.XtraEditors.PictureEdit previewEdit;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
    }
}
