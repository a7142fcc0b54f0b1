namespace Mice.Controls
{
    internal partial class VisualizationWindow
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualizationWindow));
            this.renderPanel = new DevExpress.XtraEditors.PanelControl();
            this.fuseButton = new DevExpress.XtraEditors.LabelControl();
            this.replaceButton = new DevExpress.XtraEditors.LabelControl();
            this.addButton = new DevExpress.XtraEditors.LabelControl();
            this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.clearButton = new DevExpress.XtraEditors.SimpleButton();
            this.lockButton = new DevExpress.XtraEditors.CheckButton();
            this.fullScreenButton = new DevExpress.XtraEditors.CheckButton();
            this.trueSliceButton = new DevExpress.XtraEditors.CheckButton();
            this.renderSettingsButton = new DevExpress.XtraEditors.SimpleButton();
            this.sliceControl = new SliceControl();
            this.blendingDropDownButton = new DevExpress.XtraEditors.DropDownButton();
            this.blendingPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.cButton = new DevExpress.XtraBars.BarCheckItem();
            this.aButton = new DevExpress.XtraBars.BarCheckItem();
            this.maButton = new DevExpress.XtraBars.BarCheckItem();
            this.miButton = new DevExpress.XtraBars.BarCheckItem();
            this.barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.exportImagebarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.copyToClipboardButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.axButton = new DevExpress.XtraBars.BarCheckItem();
            this.corButton = new DevExpress.XtraBars.BarCheckItem();
            this.sagButton = new DevExpress.XtraBars.BarCheckItem();
            this.volButton = new DevExpress.XtraBars.BarCheckItem();
            this.screenshotPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.screenShotDropDownButton = new DevExpress.XtraEditors.DropDownButton();
            this.viewOrientationPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.viewOrientationDropDownButton = new DevExpress.XtraEditors.DropDownButton();
            ((System.ComponentModel.ISupportInitialize)(this.renderPanel)).BeginInit();
            this.renderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.blendingPopupMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.screenshotPopupMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewOrientationPopupMenu)).BeginInit();
            this.SuspendLayout();
            // 
            // renderPanel
            // 
            this.renderPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.renderPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.renderPanel.Appearance.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.renderPanel.Appearance.Options.UseBackColor = true;
            this.renderPanel.Appearance.Options.UseBorderColor = true;
            this.renderPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.renderPanel.Controls.Add(this.fuseButton);
            this.renderPanel.Controls.Add(this.replaceButton);
            this.renderPanel.Controls.Add(this.addButton);
            this.renderPanel.Location = new System.Drawing.Point(0, 32);
            this.renderPanel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.renderPanel.Name = "renderPanel";
            this.renderPanel.Padding = new System.Windows.Forms.Padding(3);
            this.renderPanel.Size = new System.Drawing.Size(594, 547);
            this.renderPanel.TabIndex = 2;
            // 
            // fuseButton
            // 
            this.fuseButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.fuseButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 30F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fuseButton.Appearance.ForeColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.fuseButton.Appearance.Options.UseFont = true;
            this.fuseButton.Appearance.Options.UseForeColor = true;
            this.fuseButton.Appearance.Options.UseTextOptions = true;
            this.fuseButton.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.fuseButton.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.fuseButton.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.fuseButton.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.fuseButton.Location = new System.Drawing.Point(197, 306);
            this.fuseButton.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.UltraFlat;
            this.fuseButton.Name = "fuseButton";
            this.fuseButton.Size = new System.Drawing.Size(200, 100);
            this.fuseButton.TabIndex = 3;
            this.fuseButton.Text = "FUSE";
            this.fuseButton.Visible = false;
            // 
            // replaceButton
            // 
            this.replaceButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.replaceButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 30F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.replaceButton.Appearance.ForeColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.replaceButton.Appearance.Options.UseFont = true;
            this.replaceButton.Appearance.Options.UseForeColor = true;
            this.replaceButton.Appearance.Options.UseTextOptions = true;
            this.replaceButton.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.replaceButton.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.replaceButton.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.replaceButton.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.replaceButton.Location = new System.Drawing.Point(197, 138);
            this.replaceButton.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.UltraFlat;
            this.replaceButton.Name = "replaceButton";
            this.replaceButton.Size = new System.Drawing.Size(200, 100);
            this.replaceButton.TabIndex = 2;
            this.replaceButton.Text = "REPLACE";
            this.replaceButton.Visible = false;
            // 
            // addButton
            // 
            this.addButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.addButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 30F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addButton.Appearance.ForeColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.addButton.Appearance.Options.UseFont = true;
            this.addButton.Appearance.Options.UseForeColor = true;
            this.addButton.Appearance.Options.UseTextOptions = true;
            this.addButton.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.addButton.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.addButton.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.addButton.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.addButton.Location = new System.Drawing.Point(87, 74);
            this.addButton.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.UltraFlat;
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(398, 396);
            this.addButton.TabIndex = 4;
            this.addButton.Text = "ADD";
            this.addButton.Visible = false;
            // 
            // clearButton
            // 
            this.clearButton.AllowFocus = false;
            this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.clearButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.clearButton.Appearance.Options.UseFont = true;
            this.clearButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.clearButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("clearButton.ImageOptions.Image")));
            this.clearButton.Location = new System.Drawing.Point(458, 5);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(22, 22);
            this.clearButton.TabIndex = 37;
            this.clearButton.ToolTip = "Clear Viewport";
            this.clearButton.ToolTipController = this.toolTipController;
            this.clearButton.Click += new System.EventHandler(this.clearButtonClick);
            // 
            // lockButton
            // 
            this.lockButton.AllowFocus = false;
            this.lockButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lockButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lockButton.Appearance.Options.UseFont = true;
            this.lockButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.False;
            this.lockButton.ImageOptions.Image = global::Mice.Properties.Resources.padlock;
            this.lockButton.Location = new System.Drawing.Point(551, 5);
            this.lockButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.lockButton.Name = "lockButton";
            this.lockButton.Size = new System.Drawing.Size(22, 22);
            this.lockButton.TabIndex = 36;
            this.lockButton.Text = "MI";
            this.lockButton.ToolTip = "Lock Slicing";
            this.lockButton.ToolTipController = this.toolTipController;
            // 
            // fullScreenButton
            // 
            this.fullScreenButton.AllowFocus = false;
            this.fullScreenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.fullScreenButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.fullScreenButton.Appearance.Options.UseFont = true;
            this.fullScreenButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.fullScreenButton.ImageOptions.Image = global::Mice.Properties.Resources.Expand;
            this.fullScreenButton.Location = new System.Drawing.Point(572, 5);
            this.fullScreenButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.fullScreenButton.Name = "fullScreenButton";
            this.fullScreenButton.Size = new System.Drawing.Size(22, 22);
            this.fullScreenButton.TabIndex = 11;
            this.fullScreenButton.Text = "MI";
            this.fullScreenButton.ToolTip = "Toggle Fullscreen";
            this.fullScreenButton.ToolTipController = this.toolTipController;
            this.fullScreenButton.CheckedChanged += new System.EventHandler(this.fullScreenButtonCheckedChanged);
            // 
            // trueSliceButton
            // 
            this.trueSliceButton.AllowFocus = false;
            this.trueSliceButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.trueSliceButton.Appearance.Options.UseFont = true;
            this.trueSliceButton.Enabled = false;
            this.trueSliceButton.Location = new System.Drawing.Point(62, 5);
            this.trueSliceButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.trueSliceButton.Name = "trueSliceButton";
            this.trueSliceButton.Size = new System.Drawing.Size(51, 22);
            this.trueSliceButton.TabIndex = 38;
            this.trueSliceButton.Text = "RESLICE";
            this.trueSliceButton.ToolTip = "Resample Slice To Patient Orientation";
            this.trueSliceButton.ToolTipController = this.toolTipController;
            // 
            // renderSettingsButton
            // 
            this.renderSettingsButton.AllowFocus = false;
            this.renderSettingsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.renderSettingsButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.renderSettingsButton.Appearance.Options.UseFont = true;
            this.renderSettingsButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.renderSettingsButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("renderSettingsButton.ImageOptions.Image")));
            this.renderSettingsButton.Location = new System.Drawing.Point(514, 5);
            this.renderSettingsButton.Name = "renderSettingsButton";
            this.renderSettingsButton.Size = new System.Drawing.Size(22, 22);
            this.renderSettingsButton.TabIndex = 39;
            this.renderSettingsButton.ToolTip = "Viewport Settings";
            this.renderSettingsButton.ToolTipController = this.toolTipController;
            this.renderSettingsButton.Click += new System.EventHandler(this.renderSettingsButton_Click);
            // 
            // sliceControl
            // 
            this.sliceControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sliceControl.Enabled = false;
            this.sliceControl.Location = new System.Drawing.Point(595, 32);
            this.sliceControl.MaxValue = 200;
            this.sliceControl.Name = "sliceControl";
            this.sliceControl.Size = new System.Drawing.Size(20, 547);
            this.sliceControl.TabIndex = 5;
            this.sliceControl.Thickness = 0;
            this.sliceControl.Value = 100;
            this.sliceControl.ValueChanged += new SliceControl.ChangedEventHandler(this.sliceControlValueChanged);
            this.sliceControl.ThicknessChanged += new SliceControl.ChangedEventHandler(this.sliceControlThicknessChanged);
            // 
            // blendingDropDownButton
            // 
            this.blendingDropDownButton.AllowFocus = false;
            this.blendingDropDownButton.DropDownArrowStyle = DevExpress.XtraEditors.DropDownArrowStyle.Show;
            this.blendingDropDownButton.DropDownControl = this.blendingPopupMenu;
            this.blendingDropDownButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.blendingDropDownButton.ImageOptions.Image = global::Mice.Properties.Resources.sendbackward_16x16;
            this.blendingDropDownButton.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.TopLeft;
            this.blendingDropDownButton.Location = new System.Drawing.Point(35, 5);
            this.blendingDropDownButton.Name = "blendingDropDownButton";
            this.blendingDropDownButton.Size = new System.Drawing.Size(22, 22);
            this.blendingDropDownButton.TabIndex = 41;
            this.blendingDropDownButton.ToolTip = "Blending Mode";
            // 
            // blendingPopupMenu
            // 
            this.blendingPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.cButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.aButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.maButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.miButton)});
            this.blendingPopupMenu.Manager = this.barManager;
            this.blendingPopupMenu.Name = "blendingPopupMenu";
            // 
            // cButton
            // 
            this.cButton.Caption = "Composite";
            this.cButton.Id = 3;
            this.cButton.Name = "cButton";
            // 
            // aButton
            // 
            this.aButton.Caption = "Additive";
            this.aButton.Id = 6;
            this.aButton.Name = "aButton";
            // 
            // maButton
            // 
            this.maButton.Caption = "Maximum Intensity";
            this.maButton.Id = 4;
            this.maButton.Name = "maButton";
            // 
            // miButton
            // 
            this.miButton.Caption = "Minimum Intensity";
            this.miButton.Id = 5;
            this.miButton.Name = "miButton";
            // 
            // barManager
            // 
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.Form = this;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.cButton,
            this.maButton,
            this.miButton,
            this.aButton,
            this.exportImagebarButtonItem,
            this.copyToClipboardButtonItem,
            this.axButton,
            this.corButton,
            this.sagButton,
            this.volButton});
            this.barManager.MaxItemId = 18;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.barManager;
            this.barDockControlTop.Size = new System.Drawing.Size(615, 0);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 579);
            this.barDockControlBottom.Manager = this.barManager;
            this.barDockControlBottom.Size = new System.Drawing.Size(615, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 0);
            this.barDockControlLeft.Manager = this.barManager;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 579);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(615, 0);
            this.barDockControlRight.Manager = this.barManager;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 579);
            // 
            // exportImagebarButtonItem
            // 
            this.exportImagebarButtonItem.Caption = "Export Image/Animation...";
            this.exportImagebarButtonItem.Id = 7;
            this.exportImagebarButtonItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.exportImagebarButtonItem.ImageOptions.Image = global::Mice.Properties.Resources.insertimage_16x16;
            this.exportImagebarButtonItem.ImageOptions.LargeImage = global::Mice.Properties.Resources.insertimage_32x32;
            this.exportImagebarButtonItem.Name = "exportImagebarButtonItem";
            this.exportImagebarButtonItem.ShortcutKeyDisplayString = "Ctrl+E";
            this.exportImagebarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.exportImagebarButtonItem_ItemClick);
            // 
            // copyToClipboardButtonItem
            // 
            this.copyToClipboardButtonItem.Caption = "Copy to Clipboard";
            this.copyToClipboardButtonItem.Id = 8;
            this.copyToClipboardButtonItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.copyToClipboardButtonItem.ImageOptions.Image = global::Mice.Properties.Resources.paste_16x16;
            this.copyToClipboardButtonItem.ImageOptions.LargeImage = global::Mice.Properties.Resources.paste_32x32;
            this.copyToClipboardButtonItem.Name = "copyToClipboardButtonItem";
            this.copyToClipboardButtonItem.ShortcutKeyDisplayString = "Ctrl+C";
            this.copyToClipboardButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.copyToClipboardButtonItem_ItemClick);
            // 
            // axButton
            // 
            this.axButton.Caption = "Axial";
            this.axButton.Id = 14;
            this.axButton.Name = "axButton";
            this.axButton.ShortcutKeyDisplayString = "Z";
            // 
            // corButton
            // 
            this.corButton.Caption = "Coronal";
            this.corButton.Id = 15;
            this.corButton.Name = "corButton";
            this.corButton.ShortcutKeyDisplayString = "Y";
            // 
            // sagButton
            // 
            this.sagButton.Caption = "Sagittal";
            this.sagButton.Id = 16;
            this.sagButton.Name = "sagButton";
            this.sagButton.ShortcutKeyDisplayString = "X";
            // 
            // volButton
            // 
            this.volButton.Caption = "3D Volume";
            this.volButton.Id = 17;
            this.volButton.Name = "volButton";
            this.volButton.ShortcutKeyDisplayString = "3";
            // 
            // screenshotPopupMenu
            // 
            this.screenshotPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.copyToClipboardButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.exportImagebarButtonItem)});
            this.screenshotPopupMenu.Manager = this.barManager;
            this.screenshotPopupMenu.Name = "screenshotPopupMenu";
            // 
            // screenShotDropDownButton
            // 
            this.screenShotDropDownButton.AllowFocus = false;
            this.screenShotDropDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.screenShotDropDownButton.DropDownArrowStyle = DevExpress.XtraEditors.DropDownArrowStyle.Show;
            this.screenShotDropDownButton.DropDownControl = this.screenshotPopupMenu;
            this.screenShotDropDownButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.screenShotDropDownButton.ImageOptions.Image = global::Mice.Properties.Resources.camera;
            this.screenShotDropDownButton.Location = new System.Drawing.Point(486, 5);
            this.screenShotDropDownButton.MenuManager = this.barManager;
            this.screenShotDropDownButton.Name = "screenShotDropDownButton";
            this.screenShotDropDownButton.Size = new System.Drawing.Size(22, 22);
            this.screenShotDropDownButton.TabIndex = 46;
            // 
            // viewOrientationPopupMenu
            // 
            this.viewOrientationPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.axButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.corButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.sagButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.volButton)});
            this.viewOrientationPopupMenu.Manager = this.barManager;
            this.viewOrientationPopupMenu.Name = "viewOrientationPopupMenu";
            // 
            // viewOrientationDropDownButton
            // 
            this.viewOrientationDropDownButton.AllowFocus = false;
            this.viewOrientationDropDownButton.DropDownArrowStyle = DevExpress.XtraEditors.DropDownArrowStyle.Show;
            this.viewOrientationDropDownButton.DropDownControl = this.viewOrientationPopupMenu;
            this.viewOrientationDropDownButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.viewOrientationDropDownButton.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.TopLeft;
            this.viewOrientationDropDownButton.Location = new System.Drawing.Point(8, 5);
            this.viewOrientationDropDownButton.Name = "viewOrientationDropDownButton";
            this.viewOrientationDropDownButton.Size = new System.Drawing.Size(22, 22);
            this.viewOrientationDropDownButton.TabIndex = 51;
            this.viewOrientationDropDownButton.Text = "AX";
            this.viewOrientationDropDownButton.ToolTip = "Blending Mode";
            // 
            // VisualizationWindow
            // 
            this.AllowDrop = true;
            this.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Appearance.Options.UseFont = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.viewOrientationDropDownButton);
            this.Controls.Add(this.screenShotDropDownButton);
            this.Controls.Add(this.blendingDropDownButton);
            this.Controls.Add(this.renderSettingsButton);
            this.Controls.Add(this.trueSliceButton);
            this.Controls.Add(this.sliceControl);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.lockButton);
            this.Controls.Add(this.fullScreenButton);
            this.Controls.Add(this.renderPanel);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "VisualizationWindow";
            this.Size = new System.Drawing.Size(615, 579);
            ((System.ComponentModel.ISupportInitialize)(this.renderPanel)).EndInit();
            this.renderPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.blendingPopupMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.screenshotPopupMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewOrientationPopupMenu)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraEditors.PanelControl renderPanel;
        private DevExpress.XtraEditors.CheckButton fullScreenButton;
        private DevExpress.XtraEditors.CheckButton lockButton;
        private DevExpress.XtraEditors.LabelControl fuseButton;
        private DevExpress.XtraEditors.LabelControl replaceButton;
        private DevExpress.XtraEditors.LabelControl addButton;
        private DevExpress.XtraEditors.SimpleButton clearButton;
        private SliceControl sliceControl;
        private DevExpress.XtraEditors.CheckButton trueSliceButton;
        private DevExpress.Utils.ToolTipController toolTipController;
        private DevExpress.XtraEditors.SimpleButton renderSettingsButton;
        private DevExpress.XtraEditors.DropDownButton blendingDropDownButton;
        private DevExpress.XtraBars.PopupMenu blendingPopupMenu;
        private DevExpress.XtraBars.BarCheckItem cButton;
        private DevExpress.XtraBars.BarCheckItem aButton;
        private DevExpress.XtraBars.BarCheckItem maButton;
        private DevExpress.XtraBars.BarCheckItem miButton;
        private DevExpress.XtraBars.BarManager barManager;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem exportImagebarButtonItem;
        private DevExpress.XtraBars.BarButtonItem copyToClipboardButtonItem;
        private DevExpress.XtraBars.PopupMenu screenshotPopupMenu;
        private DevExpress.XtraEditors.DropDownButton screenShotDropDownButton;
        private DevExpress.XtraEditors.DropDownButton viewOrientationDropDownButton;
        private DevExpress.XtraBars.PopupMenu viewOrientationPopupMenu;
        private DevExpress.XtraBars.BarCheckItem axButton;
        private DevExpress.XtraBars.BarCheckItem corButton;
        private DevExpress.XtraBars.BarCheckItem sagButton;
        private DevExpress.XtraBars.BarCheckItem volButton;
    }
}
