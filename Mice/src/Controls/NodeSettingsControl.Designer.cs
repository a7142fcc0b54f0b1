namespace Mice.Controls
{
    partial class NodeSettingsControl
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NodeSettingsControl));
            this.settingsNodeTitleLabel = new DevExpress.XtraEditors.LabelControl();
            this.TipController = new DevExpress.Utils.ToolTipController(this.components);
            this.nodePropertyGrid = new DevExpress.XtraVerticalGrid.PropertyGridControl();
            this.helpButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.nodePropertyGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // settingsNodeTitleLabel
            // 
            this.settingsNodeTitleLabel.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.settingsNodeTitleLabel.Appearance.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.settingsNodeTitleLabel.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("settingsNodeTitleLabel.Appearance.Image")));
            this.settingsNodeTitleLabel.Appearance.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.settingsNodeTitleLabel.Appearance.Options.UseFont = true;
            this.settingsNodeTitleLabel.Appearance.Options.UseImage = true;
            this.settingsNodeTitleLabel.Appearance.Options.UseImageAlign = true;
            this.settingsNodeTitleLabel.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this.settingsNodeTitleLabel.Location = new System.Drawing.Point(3, 6);
            this.settingsNodeTitleLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.settingsNodeTitleLabel.Name = "settingsNodeTitleLabel";
            this.settingsNodeTitleLabel.Size = new System.Drawing.Size(64, 22);
            this.settingsNodeTitleLabel.TabIndex = 2;
            this.settingsNodeTitleLabel.Text = "None";
            this.settingsNodeTitleLabel.ToolTipController = this.TipController;
            // 
            // TipController
            // 
            this.TipController.AllowHtmlText = true;
            this.TipController.AutoPopDelay = 60000;
            this.TipController.InitialDelay = 150;
            this.TipController.KeepWhileHovered = true;
            this.TipController.ToolTipType = DevExpress.Utils.ToolTipType.SuperTip;
            this.TipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.GetActiveObjectInfo);
            this.TipController.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.TipController_HyperlinkClick);
            // 
            // nodePropertyGrid
            // 
            this.nodePropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nodePropertyGrid.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.nodePropertyGrid.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.nodePropertyGrid.Location = new System.Drawing.Point(0, 34);
            this.nodePropertyGrid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.nodePropertyGrid.Name = "nodePropertyGrid";
            this.nodePropertyGrid.OptionsBehavior.PropertySort = DevExpress.XtraVerticalGrid.PropertySort.NoSort;
            this.nodePropertyGrid.OptionsCollectionEditor.UseDXCollectionEditor = true;
            this.nodePropertyGrid.OptionsSelectionAndFocus.EnableAppearanceFocusedRow = false;
            this.nodePropertyGrid.OptionsView.AutoScaleBands = true;
            this.nodePropertyGrid.OptionsView.ShowFocusedFrame = false;
            this.nodePropertyGrid.OptionsView.ShowHorzLines = false;
            this.nodePropertyGrid.OptionsView.ShowVertLines = false;
            this.nodePropertyGrid.RecordWidth = 90;
            this.nodePropertyGrid.RowHeaderWidth = 110;
            this.nodePropertyGrid.Size = new System.Drawing.Size(247, 411);
            this.nodePropertyGrid.TabIndex = 3;
            this.nodePropertyGrid.ToolTipController = this.TipController;
            // 
            // helpButton
            // 
            this.helpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.helpButton.Location = new System.Drawing.Point(200, 5);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(39, 23);
            this.helpButton.TabIndex = 4;
            this.helpButton.Text = "HELP";
            this.helpButton.Visible = false;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // NodeSettingsControl
            // 
            this.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Appearance.Options.UseFont = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.nodePropertyGrid);
            this.Controls.Add(this.settingsNodeTitleLabel);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "NodeSettingsControl";
            this.Size = new System.Drawing.Size(247, 445);
            ((System.ComponentModel.ISupportInitialize)(this.nodePropertyGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraEditors.LabelControl settingsNodeTitleLabel;
        private DevExpress.Utils.ToolTipController TipController;
        private DevExpress.XtraVerticalGrid.PropertyGridControl nodePropertyGrid;
        private DevExpress.XtraEditors.SimpleButton helpButton;
    }
}
