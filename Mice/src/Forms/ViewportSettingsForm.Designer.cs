namespace Mice.Forms
{
    partial class ViewportSettingsForm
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
            this.orientationCheck = new DevExpress.XtraEditors.CheckEdit();
            this.informationCheck = new DevExpress.XtraEditors.CheckEdit();
            this.itemNamesCheck = new DevExpress.XtraEditors.CheckEdit();
            this.voxelValueCheck = new DevExpress.XtraEditors.CheckEdit();
            this.voxelIndexCheck = new DevExpress.XtraEditors.CheckEdit();
            this.voxelPositionCheck = new DevExpress.XtraEditors.CheckEdit();
            this.gradientCheck = new DevExpress.XtraEditors.CheckEdit();
            this.shadowsCheck = new DevExpress.XtraEditors.CheckEdit();
            this.dofCheck = new DevExpress.XtraEditors.CheckEdit();
            this.backColorOneLabel = new DevExpress.XtraEditors.LabelControl();
            this.backColorOneEdit = new DevExpress.XtraEditors.ColorPickEdit();
            this.backColorTwoLabel = new DevExpress.XtraEditors.LabelControl();
            this.backColorTwoEdit = new DevExpress.XtraEditors.ColorPickEdit();
            this.labelColorLabel = new DevExpress.XtraEditors.LabelControl();
            this.labelColorEdit = new DevExpress.XtraEditors.ColorPickEdit();
            this.aaFramesLabel = new DevExpress.XtraEditors.LabelControl();
            this.aaFramesEdit = new DevExpress.XtraEditors.SpinEdit();
            this.applyAllButton = new DevExpress.XtraEditors.SimpleButton();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.orientationCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.informationCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemNamesCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.voxelValueCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.voxelIndexCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.voxelPositionCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gradientCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.shadowsCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dofCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.backColorOneEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.backColorTwoEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelColorEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aaFramesEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // orientationCheck
            // 
            this.orientationCheck.Location = new System.Drawing.Point(12, 12);
            this.orientationCheck.Name = "orientationCheck";
            this.orientationCheck.Properties.Caption = "Show patient orientation";
            this.orientationCheck.Size = new System.Drawing.Size(200, 20);
            this.orientationCheck.TabIndex = 0;
            // 
            // informationCheck
            // 
            this.informationCheck.Location = new System.Drawing.Point(12, 38);
            this.informationCheck.Name = "informationCheck";
            this.informationCheck.Properties.Caption = "Show patient information";
            this.informationCheck.Size = new System.Drawing.Size(200, 20);
            this.informationCheck.TabIndex = 1;
            // 
            // itemNamesCheck
            // 
            this.itemNamesCheck.Location = new System.Drawing.Point(12, 64);
            this.itemNamesCheck.Name = "itemNamesCheck";
            this.itemNamesCheck.Properties.Caption = "Show item names";
            this.itemNamesCheck.Size = new System.Drawing.Size(200, 20);
            this.itemNamesCheck.TabIndex = 2;
            // 
            // voxelValueCheck
            // 
            this.voxelValueCheck.Location = new System.Drawing.Point(12, 90);
            this.voxelValueCheck.Name = "voxelValueCheck";
            this.voxelValueCheck.Properties.Caption = "Show voxel value";
            this.voxelValueCheck.Size = new System.Drawing.Size(200, 20);
            this.voxelValueCheck.TabIndex = 3;
            // 
            // voxelIndexCheck
            // 
            this.voxelIndexCheck.Location = new System.Drawing.Point(12, 116);
            this.voxelIndexCheck.Name = "voxelIndexCheck";
            this.voxelIndexCheck.Properties.Caption = "Show voxel index";
            this.voxelIndexCheck.Size = new System.Drawing.Size(200, 20);
            this.voxelIndexCheck.TabIndex = 4;
            // 
            // voxelPositionCheck
            // 
            this.voxelPositionCheck.Location = new System.Drawing.Point(12, 142);
            this.voxelPositionCheck.Name = "voxelPositionCheck";
            this.voxelPositionCheck.Properties.Caption = "Show voxel position";
            this.voxelPositionCheck.Size = new System.Drawing.Size(200, 20);
            this.voxelPositionCheck.TabIndex = 5;
            // 
            // gradientCheck
            // 
            this.gradientCheck.Location = new System.Drawing.Point(12, 168);
            this.gradientCheck.Name = "gradientCheck";
            this.gradientCheck.Properties.Caption = "Gradient background";
            this.gradientCheck.Size = new System.Drawing.Size(200, 20);
            this.gradientCheck.TabIndex = 6;
            // 
            // shadowsCheck
            // 
            this.shadowsCheck.Location = new System.Drawing.Point(12, 194);
            this.shadowsCheck.Name = "shadowsCheck";
            this.shadowsCheck.Properties.Caption = "Shadows";
            this.shadowsCheck.Size = new System.Drawing.Size(200, 20);
            this.shadowsCheck.TabIndex = 7;
            // 
            // dofCheck
            // 
            this.dofCheck.Location = new System.Drawing.Point(12, 220);
            this.dofCheck.Name = "dofCheck";
            this.dofCheck.Properties.Caption = "Depth of field";
            this.dofCheck.Size = new System.Drawing.Size(200, 20);
            this.dofCheck.TabIndex = 8;
            // 
            // backColorOneLabel
            // 
            this.backColorOneLabel.Location = new System.Drawing.Point(230, 15);
            this.backColorOneLabel.Name = "backColorOneLabel";
            this.backColorOneLabel.TabIndex = 9;
            this.backColorOneLabel.Text = "Background";
            // 
            // backColorOneEdit
            // 
            this.backColorOneEdit.Location = new System.Drawing.Point(370, 12);
            this.backColorOneEdit.Name = "backColorOneEdit";
            this.backColorOneEdit.Size = new System.Drawing.Size(100, 20);
            this.backColorOneEdit.TabIndex = 10;
            // 
            // backColorTwoLabel
            // 
            this.backColorTwoLabel.Location = new System.Drawing.Point(230, 41);
            this.backColorTwoLabel.Name = "backColorTwoLabel";
            this.backColorTwoLabel.TabIndex = 11;
            this.backColorTwoLabel.Text = "Background (gradient)";
            // 
            // backColorTwoEdit
            // 
            this.backColorTwoEdit.Location = new System.Drawing.Point(370, 38);
            this.backColorTwoEdit.Name = "backColorTwoEdit";
            this.backColorTwoEdit.Size = new System.Drawing.Size(100, 20);
            this.backColorTwoEdit.TabIndex = 12;
            // 
            // labelColorLabel
            // 
            this.labelColorLabel.Location = new System.Drawing.Point(230, 67);
            this.labelColorLabel.Name = "labelColorLabel";
            this.labelColorLabel.TabIndex = 13;
            this.labelColorLabel.Text = "Label colour";
            // 
            // labelColorEdit
            // 
            this.labelColorEdit.Location = new System.Drawing.Point(370, 64);
            this.labelColorEdit.Name = "labelColorEdit";
            this.labelColorEdit.Size = new System.Drawing.Size(100, 20);
            this.labelColorEdit.TabIndex = 14;
            // 
            // aaFramesLabel
            // 
            this.aaFramesLabel.Location = new System.Drawing.Point(230, 93);
            this.aaFramesLabel.Name = "aaFramesLabel";
            this.aaFramesLabel.TabIndex = 15;
            this.aaFramesLabel.Text = "Anti-aliasing frames";
            // 
            // aaFramesEdit
            // 
            this.aaFramesEdit.Location = new System.Drawing.Point(370, 90);
            this.aaFramesEdit.Name = "aaFramesEdit";
            this.aaFramesEdit.Properties.MaxValue = new decimal(new int[] {16, 0, 0, 0});
            this.aaFramesEdit.Size = new System.Drawing.Size(100, 20);
            this.aaFramesEdit.TabIndex = 16;
            // 
            // applyAllButton
            // 
            this.applyAllButton.Location = new System.Drawing.Point(190, 248);
            this.applyAllButton.Name = "applyAllButton";
            this.applyAllButton.Size = new System.Drawing.Size(90, 24);
            this.applyAllButton.TabIndex = 17;
            this.applyAllButton.Text = "Apply to All";
            this.applyAllButton.Click += new System.EventHandler(this.applyAllButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(286, 248);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(90, 24);
            this.okButton.TabIndex = 18;
            this.okButton.Text = "Apply";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(382, 248);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(90, 24);
            this.cancelButton.TabIndex = 19;
            this.cancelButton.Text = "Cancel";
            // 
            // ViewportSettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(484, 284);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.applyAllButton);
            this.Controls.Add(this.aaFramesEdit);
            this.Controls.Add(this.aaFramesLabel);
            this.Controls.Add(this.labelColorEdit);
            this.Controls.Add(this.labelColorLabel);
            this.Controls.Add(this.backColorTwoEdit);
            this.Controls.Add(this.backColorTwoLabel);
            this.Controls.Add(this.backColorOneEdit);
            this.Controls.Add(this.backColorOneLabel);
            this.Controls.Add(this.dofCheck);
            this.Controls.Add(this.shadowsCheck);
            this.Controls.Add(this.gradientCheck);
            this.Controls.Add(this.voxelPositionCheck);
            this.Controls.Add(this.voxelIndexCheck);
            this.Controls.Add(this.voxelValueCheck);
            this.Controls.Add(this.itemNamesCheck);
            this.Controls.Add(this.informationCheck);
            this.Controls.Add(this.orientationCheck);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ViewportSettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Viewport Settings";
            ((System.ComponentModel.ISupportInitialize)(this.orientationCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.informationCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemNamesCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.voxelValueCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.voxelIndexCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.voxelPositionCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gradientCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.shadowsCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dofCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.backColorOneEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.backColorTwoEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelColorEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aaFramesEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraEditors.CheckEdit orientationCheck;
        private DevExpress.XtraEditors.CheckEdit informationCheck;
        private DevExpress.XtraEditors.CheckEdit itemNamesCheck;
        private DevExpress.XtraEditors.CheckEdit voxelValueCheck;
        private DevExpress.XtraEditors.CheckEdit voxelIndexCheck;
        private DevExpress.XtraEditors.CheckEdit voxelPositionCheck;
        private DevExpress.XtraEditors.CheckEdit gradientCheck;
        private DevExpress.XtraEditors.CheckEdit shadowsCheck;
        private DevExpress.XtraEditors.CheckEdit dofCheck;
        private DevExpress.XtraEditors.LabelControl backColorOneLabel;
        private DevExpress.XtraEditors.ColorPickEdit backColorOneEdit;
        private DevExpress.XtraEditors.LabelControl backColorTwoLabel;
        private DevExpress.XtraEditors.ColorPickEdit backColorTwoEdit;
        private DevExpress.XtraEditors.LabelControl labelColorLabel;
        private DevExpress.XtraEditors.ColorPickEdit labelColorEdit;
        private DevExpress.XtraEditors.LabelControl aaFramesLabel;
        private DevExpress.XtraEditors.SpinEdit aaFramesEdit;
        private DevExpress.XtraEditors.SimpleButton applyAllButton;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
    }
}
