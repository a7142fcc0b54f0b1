namespace Mice.Forms
{
    partial class PdfViewerForm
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
            this.infoLabel = new DevExpress.XtraEditors.LabelControl();
            this.documentListBox = new DevExpress.XtraEditors.ListBoxControl();
            this.openButton = new DevExpress.XtraEditors.SimpleButton();
            this.closeButton = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // infoLabel
            // 
            this.infoLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.infoLabel.Location = new System.Drawing.Point(12, 12);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(376, 13);
            this.infoLabel.TabIndex = 0;
            this.infoLabel.Text = "Choose a document to open:";
            // 
            // documentListBox
            // 
            this.documentListBox.Location = new System.Drawing.Point(12, 34);
            this.documentListBox.Name = "documentListBox";
            this.documentListBox.Size = new System.Drawing.Size(376, 120);
            this.documentListBox.TabIndex = 1;
            this.documentListBox.DoubleClick += new System.EventHandler(this.openButton_Click);
            // 
            // openButton
            // 
            this.openButton.Location = new System.Drawing.Point(202, 164);
            this.openButton.Name = "openButton";
            this.openButton.Size = new System.Drawing.Size(90, 24);
            this.openButton.TabIndex = 2;
            this.openButton.Text = "Open";
            this.openButton.Click += new System.EventHandler(this.openButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(298, 164);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(90, 24);
            this.closeButton.TabIndex = 3;
            this.closeButton.Text = "Close";
            // 
            // PdfViewerForm
            // 
            this.AcceptButton = this.openButton;
            this.CancelButton = this.closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 200);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.openButton);
            this.Controls.Add(this.documentListBox);
            this.Controls.Add(this.infoLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "PdfViewerForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "User Manual";

            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraEditors.LabelControl infoLabel;
        private DevExpress.XtraEditors.ListBoxControl documentListBox;
        private DevExpress.XtraEditors.SimpleButton openButton;
        private DevExpress.XtraEditors.SimpleButton closeButton;
    }
}
