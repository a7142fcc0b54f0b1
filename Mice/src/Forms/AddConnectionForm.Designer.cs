namespace Mice.Forms
{
    partial class AddConnectionForm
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
            this.nameLabel = new DevExpress.XtraEditors.LabelControl();
            this.nameEdit = new DevExpress.XtraEditors.TextEdit();
            this.hostLabel = new DevExpress.XtraEditors.LabelControl();
            this.hostEdit = new DevExpress.XtraEditors.TextEdit();
            this.databaseLabel = new DevExpress.XtraEditors.LabelControl();
            this.databaseEdit = new DevExpress.XtraEditors.TextEdit();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.nameEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.databaseEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.Location = new System.Drawing.Point(12, 17);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name";
            // 
            // nameEdit
            // 
            this.nameEdit.Location = new System.Drawing.Point(90, 14);
            this.nameEdit.Name = "nameEdit";
            this.nameEdit.Size = new System.Drawing.Size(278, 20);
            this.nameEdit.TabIndex = 1;
            // 
            // hostLabel
            // 
            this.hostLabel.Location = new System.Drawing.Point(12, 43);
            this.hostLabel.Name = "hostLabel";
            this.hostLabel.TabIndex = 2;
            this.hostLabel.Text = "Host";
            // 
            // hostEdit
            // 
            this.hostEdit.Location = new System.Drawing.Point(90, 40);
            this.hostEdit.Name = "hostEdit";
            this.hostEdit.Size = new System.Drawing.Size(278, 20);
            this.hostEdit.TabIndex = 3;
            // 
            // databaseLabel
            // 
            this.databaseLabel.Location = new System.Drawing.Point(12, 69);
            this.databaseLabel.Name = "databaseLabel";
            this.databaseLabel.TabIndex = 4;
            this.databaseLabel.Text = "Database";
            // 
            // databaseEdit
            // 
            this.databaseEdit.Location = new System.Drawing.Point(90, 66);
            this.databaseEdit.Name = "databaseEdit";
            this.databaseEdit.Size = new System.Drawing.Size(278, 20);
            this.databaseEdit.TabIndex = 5;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(182, 100);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(90, 24);
            this.okButton.TabIndex = 6;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(278, 100);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(90, 24);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "Cancel";
            // 
            // AddConnectionForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(380, 136);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.databaseEdit);
            this.Controls.Add(this.databaseLabel);
            this.Controls.Add(this.hostEdit);
            this.Controls.Add(this.hostLabel);
            this.Controls.Add(this.nameEdit);
            this.Controls.Add(this.nameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddConnectionForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.nameEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.databaseEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraEditors.LabelControl nameLabel;
        private DevExpress.XtraEditors.TextEdit nameEdit;
        private DevExpress.XtraEditors.LabelControl hostLabel;
        private DevExpress.XtraEditors.TextEdit hostEdit;
        private DevExpress.XtraEditors.LabelControl databaseLabel;
        private DevExpress.XtraEditors.TextEdit databaseEdit;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
    }
}
