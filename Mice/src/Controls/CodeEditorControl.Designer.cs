namespace Mice.Controls
{
    partial class CodeEditorControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.hScrollBar = new DevExpress.XtraEditors.HScrollBar();
            this.vScrollBar = new DevExpress.XtraEditors.VScrollBar();
            this.lineLabel = new DevExpress.XtraEditors.LabelControl();
            this.zoomTextControl = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            // 
            // hScrollBar
            // 
            this.hScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hScrollBar.Location = new System.Drawing.Point(0, 544);
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new System.Drawing.Size(769, 17);
            this.hScrollBar.TabIndex = 0;
            // 
            // vScrollBar
            // 
            this.vScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vScrollBar.Location = new System.Drawing.Point(769, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(17, 544);
            this.vScrollBar.TabIndex = 1;
            // 
            // lineLabel
            // 
            this.lineLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lineLabel.Appearance.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lineLabel.Appearance.Options.UseFont = true;
            this.lineLabel.Location = new System.Drawing.Point(643, 564);
            this.lineLabel.Name = "lineLabel";
            this.lineLabel.Size = new System.Drawing.Size(66, 13);
            this.lineLabel.TabIndex = 2;
            this.lineLabel.Text = "Ln 1, Col 1";
            // 
            // zoomTextControl
            // 
            this.zoomTextControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.zoomTextControl.Appearance.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.zoomTextControl.Appearance.Options.UseFont = true;
            this.zoomTextControl.Location = new System.Drawing.Point(553, 564);
            this.zoomTextControl.Name = "zoomTextControl";
            this.zoomTextControl.Size = new System.Drawing.Size(42, 13);
            this.zoomTextControl.TabIndex = 3;
            this.zoomTextControl.Text = "Zoom 0%";
            this.zoomTextControl.Visible = false;
            // 
            // CodeEditorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.zoomTextControl);
            this.Controls.Add(this.lineLabel);
            this.Controls.Add(this.vScrollBar);
            this.Controls.Add(this.hScrollBar);
            this.Name = "CodeEditorControl";
            this.Size = new System.Drawing.Size(786, 578);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraEditors.HScrollBar hScrollBar;
        private DevExpress.XtraEditors.VScrollBar vScrollBar;
        private DevExpress.XtraEditors.LabelControl lineLabel;
        private DevExpress.XtraEditors.LabelControl zoomTextControl;
    }
}
