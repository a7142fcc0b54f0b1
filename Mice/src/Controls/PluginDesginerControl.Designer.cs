namespace Mice.Controls
{
    partial class PluginDesginerControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginDesginerControl));
            this.settingsTabs = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPage1 = new DevExpress.XtraTab.XtraTabPage();
            this.languageComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            this.versionEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.resetColorButton = new DevExpress.XtraEditors.SimpleButton();
            this.menuPathTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.guidLabel = new DevExpress.XtraEditors.LabelControl();
            this.generateGuidButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.toolTipMemoEdit = new DevExpress.XtraEditors.MemoExEdit();
            this.descriptionTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.nameTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.colorEdit = new DevExpress.XtraEditors.ColorPickEdit();
            this.savePluginButton = new DevExpress.XtraEditors.SimpleButton();
            this.exportButton = new DevExpress.XtraEditors.SimpleButton();
            this.deletePluginButton = new DevExpress.XtraEditors.SimpleButton();
            this.xtraTabPage2 = new DevExpress.XtraTab.XtraTabPage();
            this.inputsSettingsPage = new Mice.Controls.PluginDesignerSettingsPage();
            this.xtraTabPage3 = new DevExpress.XtraTab.XtraTabPage();
            this.outputsSettingsPage = new Mice.Controls.PluginDesignerSettingsPage();
            this.xtraTabPage6 = new DevExpress.XtraTab.XtraTabPage();
            this.settingsSettingsPage = new Mice.Controls.PluginDesignerSettingsPage();
            this.xtraTabPage4 = new DevExpress.XtraTab.XtraTabPage();
            this.referencesSettingsPage = new Mice.Controls.PluginDesignerSettingsPage();
            this.xtraTabPage5 = new DevExpress.XtraTab.XtraTabPage();
            this.authorsSettingsPage = new Mice.Controls.PluginDesignerSettingsPage();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.splitContainerControl3 = new DevExpress.XtraEditors.SplitContainerControl();
            this.pluginDesignerNodePreviewControl1 = new Mice.Controls.PluginDesignerNodePreviewControl();
            this.nodeSettingsControl = new Mice.Controls.NodeSettingsControl();
            this.splitContainerControl2 = new DevExpress.XtraEditors.SplitContainerControl();
            this.documentEditor = new Mice.Controls.DocumentCodeEditor();
            ((System.ComponentModel.ISupportInitialize)(this.settingsTabs)).BeginInit();
            this.settingsTabs.SuspendLayout();
            this.xtraTabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.languageComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.versionEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.menuPathTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.toolTipMemoEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.descriptionTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nameTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorEdit.Properties)).BeginInit();
            this.xtraTabPage2.SuspendLayout();
            this.xtraTabPage3.SuspendLayout();
            this.xtraTabPage6.SuspendLayout();
            this.xtraTabPage4.SuspendLayout();
            this.xtraTabPage5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).BeginInit();
            this.splitContainerControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl2)).BeginInit();
            this.splitContainerControl2.SuspendLayout();
            this.SuspendLayout();
            // 
            // settingsTabs
            // 
            this.settingsTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.settingsTabs.Location = new System.Drawing.Point(0, 0);
            this.settingsTabs.Name = "settingsTabs";
            this.settingsTabs.SelectedTabPage = this.xtraTabPage1;
            this.settingsTabs.Size = new System.Drawing.Size(630, 370);
            this.settingsTabs.TabIndex = 0;
            this.settingsTabs.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPage1,
            this.xtraTabPage2,
            this.xtraTabPage3,
            this.xtraTabPage6,
            this.xtraTabPage4,
            this.xtraTabPage5});
            // 
            // xtraTabPage1
            // 
            this.xtraTabPage1.Controls.Add(this.languageComboBox);
            this.xtraTabPage1.Controls.Add(this.labelControl8);
            this.xtraTabPage1.Controls.Add(this.versionEdit);
            this.xtraTabPage1.Controls.Add(this.labelControl7);
            this.xtraTabPage1.Controls.Add(this.resetColorButton);
            this.xtraTabPage1.Controls.Add(this.menuPathTextEdit);
            this.xtraTabPage1.Controls.Add(this.labelControl6);
            this.xtraTabPage1.Controls.Add(this.guidLabel);
            this.xtraTabPage1.Controls.Add(this.generateGuidButton);
            this.xtraTabPage1.Controls.Add(this.labelControl5);
            this.xtraTabPage1.Controls.Add(this.labelControl4);
            this.xtraTabPage1.Controls.Add(this.labelControl3);
            this.xtraTabPage1.Controls.Add(this.toolTipMemoEdit);
            this.xtraTabPage1.Controls.Add(this.descriptionTextEdit);
            this.xtraTabPage1.Controls.Add(this.labelControl2);
            this.xtraTabPage1.Controls.Add(this.nameTextEdit);
            this.xtraTabPage1.Controls.Add(this.labelControl1);
            this.xtraTabPage1.Controls.Add(this.colorEdit);
            this.xtraTabPage1.Controls.Add(this.savePluginButton);
            this.xtraTabPage1.Controls.Add(this.exportButton);
            this.xtraTabPage1.Controls.Add(this.deletePluginButton);
            this.xtraTabPage1.Name = "xtraTabPage1";
            this.xtraTabPage1.Size = new System.Drawing.Size(628, 343);
            this.xtraTabPage1.Text = "General";
            // 
            // languageComboBox
            // 
            this.languageComboBox.EditValue = "Python";
            this.languageComboBox.Location = new System.Drawing.Point(84, 176);
            this.languageComboBox.Name = "languageComboBox";
            this.languageComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.languageComboBox.Properties.Items.AddRange(new object[] {
            "Python",
            "Matlab"});
            this.languageComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.languageComboBox.Size = new System.Drawing.Size(80, 20);
            this.languageComboBox.TabIndex = 18;
            this.languageComboBox.SelectedIndexChanged += new System.EventHandler(this.languageComboBox_SelectedIndexChanged);
            // 
            // labelControl8
            // 
            this.labelControl8.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl8.Appearance.Options.UseFont = true;
            this.labelControl8.Location = new System.Drawing.Point(23, 178);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Size = new System.Drawing.Size(55, 15);
            this.labelControl8.TabIndex = 17;
            this.labelControl8.Text = "Language:";
            // 
            // versionEdit
            // 
            this.versionEdit.EditValue = "1.0";
            this.versionEdit.Location = new System.Drawing.Point(84, 150);
            this.versionEdit.Name = "versionEdit";
            this.versionEdit.Size = new System.Drawing.Size(80, 20);
            this.versionEdit.TabIndex = 16;
            this.versionEdit.EditValueChanged += new System.EventHandler(this.textEdit_EditValueChanged);
            this.versionEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.versionEdit_EditValueChanging);
            // 
            // labelControl7
            // 
            this.labelControl7.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl7.Appearance.Options.UseFont = true;
            this.labelControl7.Location = new System.Drawing.Point(36, 152);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(42, 15);
            this.labelControl7.TabIndex = 15;
            this.labelControl7.Text = "Version:";
            // 
            // resetColorButton
            // 
            this.resetColorButton.Location = new System.Drawing.Point(236, 98);
            this.resetColorButton.Name = "resetColorButton";
            this.resetColorButton.Size = new System.Drawing.Size(46, 20);
            this.resetColorButton.TabIndex = 14;
            this.resetColorButton.Text = "RESET";
            this.resetColorButton.Click += new System.EventHandler(this.resetColorButton_Click);
            // 
            // menuPathTextEdit
            // 
            this.menuPathTextEdit.EditValue = "Plugins";
            this.menuPathTextEdit.Location = new System.Drawing.Point(84, 124);
            this.menuPathTextEdit.Name = "menuPathTextEdit";
            this.menuPathTextEdit.Size = new System.Drawing.Size(198, 20);
            this.menuPathTextEdit.TabIndex = 13;
            this.menuPathTextEdit.EditValueChanged += new System.EventHandler(this.textEdit_EditValueChanged);
            // 
            // labelControl6
            // 
            this.labelControl6.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl6.Appearance.Options.UseFont = true;
            this.labelControl6.Location = new System.Drawing.Point(17, 126);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(61, 15);
            this.labelControl6.TabIndex = 12;
            this.labelControl6.Text = "Menu Path:";
            // 
            // guidLabel
            // 
            this.guidLabel.Appearance.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.guidLabel.Appearance.Options.UseFont = true;
            this.guidLabel.Location = new System.Drawing.Point(329, 23);
            this.guidLabel.Name = "guidLabel";
            this.guidLabel.Size = new System.Drawing.Size(252, 14);
            this.guidLabel.TabIndex = 11;
            this.guidLabel.Text = "00000000-0000-0000-0000-000000000000";
            // 
            // generateGuidButton
            // 
            this.generateGuidButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.generateGuidButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("generateGuidButton.ImageOptions.Image")));
            this.generateGuidButton.Location = new System.Drawing.Point(587, 20);
            this.generateGuidButton.Name = "generateGuidButton";
            this.generateGuidButton.Size = new System.Drawing.Size(22, 20);
            this.generateGuidButton.TabIndex = 10;
            this.generateGuidButton.Click += new System.EventHandler(this.generateGuidButton_Click);
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(308, 23);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(14, 13);
            this.labelControl5.TabIndex = 8;
            this.labelControl5.Text = "ID:";
            // 
            // labelControl4
            // 
            this.labelControl4.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl4.Appearance.Options.UseFont = true;
            this.labelControl4.Location = new System.Drawing.Point(11, 100);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(67, 15);
            this.labelControl4.TabIndex = 7;
            this.labelControl4.Text = "Background:";
            // 
            // labelControl3
            // 
            this.labelControl3.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl3.Appearance.Options.UseFont = true;
            this.labelControl3.Location = new System.Drawing.Point(31, 74);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(45, 15);
            this.labelControl3.TabIndex = 5;
            this.labelControl3.Text = "Tool Tip:";
            // 
            // toolTipMemoEdit
            // 
            this.toolTipMemoEdit.EditValue = "This is the tool tip.";
            this.toolTipMemoEdit.Location = new System.Drawing.Point(84, 72);
            this.toolTipMemoEdit.Name = "toolTipMemoEdit";
            this.toolTipMemoEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.toolTipMemoEdit.Properties.ShowIcon = false;
            this.toolTipMemoEdit.Size = new System.Drawing.Size(198, 20);
            this.toolTipMemoEdit.TabIndex = 4;
            this.toolTipMemoEdit.EditValueChanged += new System.EventHandler(this.textEdit_EditValueChanged);
            // 
            // descriptionTextEdit
            // 
            this.descriptionTextEdit.Location = new System.Drawing.Point(84, 46);
            this.descriptionTextEdit.Name = "descriptionTextEdit";
            this.descriptionTextEdit.Size = new System.Drawing.Size(198, 20);
            this.descriptionTextEdit.TabIndex = 3;
            this.descriptionTextEdit.EditValueChanged += new System.EventHandler(this.textEdit_EditValueChanged);
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.Location = new System.Drawing.Point(15, 48);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(63, 15);
            this.labelControl2.TabIndex = 2;
            this.labelControl2.Text = "Description:";
            // 
            // nameTextEdit
            // 
            this.nameTextEdit.EditValue = "New Node";
            this.nameTextEdit.Location = new System.Drawing.Point(84, 20);
            this.nameTextEdit.Name = "nameTextEdit";
            this.nameTextEdit.Size = new System.Drawing.Size(198, 20);
            this.nameTextEdit.TabIndex = 1;
            this.nameTextEdit.EditValueChanged += new System.EventHandler(this.textEdit_EditValueChanged);
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Location = new System.Drawing.Point(43, 22);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(35, 15);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Name:";
            // 
            // colorEdit
            // 
            this.colorEdit.EditValue = System.Drawing.Color.FromArgb(70, 70, 70);
            this.colorEdit.Location = new System.Drawing.Point(84, 98);
            this.colorEdit.Name = "colorEdit";
            this.colorEdit.Properties.AutomaticColor = System.Drawing.Color.Black;
            this.colorEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.colorEdit.Size = new System.Drawing.Size(146, 20);
            this.colorEdit.TabIndex = 6;
            this.colorEdit.EditValueChanged += new System.EventHandler(this.textEdit_EditValueChanged);
            // 
            // savePluginButton
            // 
            this.savePluginButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.savePluginButton.Location = new System.Drawing.Point(27, 300);
            this.savePluginButton.Name = "savePluginButton";
            this.savePluginButton.Size = new System.Drawing.Size(75, 23);
            this.savePluginButton.TabIndex = 1;
            this.savePluginButton.Text = "Save";
            this.savePluginButton.Click += new System.EventHandler(this.savePluginButton_Click);
            // 
            // exportButton
            // 
            this.exportButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.exportButton.Location = new System.Drawing.Point(128, 300);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new System.Drawing.Size(75, 23);
            this.exportButton.TabIndex = 3;
            this.exportButton.Text = "Export";
            this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
            // 
            // deletePluginButton
            // 
            this.deletePluginButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.deletePluginButton.Location = new System.Drawing.Point(512, 300);
            this.deletePluginButton.Name = "deletePluginButton";
            this.deletePluginButton.Size = new System.Drawing.Size(75, 23);
            this.deletePluginButton.TabIndex = 2;
            this.deletePluginButton.Text = "Delete";
            this.deletePluginButton.Click += new System.EventHandler(this.deletePluginButton_Click);
            // 
            // xtraTabPage2
            // 
            this.xtraTabPage2.Controls.Add(this.inputsSettingsPage);
            this.xtraTabPage2.Name = "xtraTabPage2";
            this.xtraTabPage2.Size = new System.Drawing.Size(628, 343);
            this.xtraTabPage2.Text = "Inputs";
            // 
            // inputsSettingsPage
            // 
            this.inputsSettingsPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputsSettingsPage.ItemsPrefix = null;
            this.inputsSettingsPage.ItemType = null;
            this.inputsSettingsPage.Location = new System.Drawing.Point(0, 0);
            this.inputsSettingsPage.Name = "inputsSettingsPage";
            this.inputsSettingsPage.Size = new System.Drawing.Size(628, 343);
            this.inputsSettingsPage.TabIndex = 0;
            // 
            // xtraTabPage3
            // 
            this.xtraTabPage3.Controls.Add(this.outputsSettingsPage);
            this.xtraTabPage3.Name = "xtraTabPage3";
            this.xtraTabPage3.Size = new System.Drawing.Size(628, 343);
            this.xtraTabPage3.Text = "Outputs";
            // 
            // outputsSettingsPage
            // 
            this.outputsSettingsPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outputsSettingsPage.ItemsPrefix = null;
            this.outputsSettingsPage.ItemType = null;
            this.outputsSettingsPage.Location = new System.Drawing.Point(0, 0);
            this.outputsSettingsPage.Name = "outputsSettingsPage";
            this.outputsSettingsPage.Size = new System.Drawing.Size(628, 343);
            this.outputsSettingsPage.TabIndex = 1;
            // 
            // xtraTabPage6
            // 
            this.xtraTabPage6.Controls.Add(this.settingsSettingsPage);
            this.xtraTabPage6.Name = "xtraTabPage6";
            this.xtraTabPage6.Size = new System.Drawing.Size(628, 343);
            this.xtraTabPage6.Text = "Settings";
            // 
            // settingsSettingsPage
            // 
            this.settingsSettingsPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.settingsSettingsPage.ItemsPrefix = null;
            this.settingsSettingsPage.ItemType = null;
            this.settingsSettingsPage.Location = new System.Drawing.Point(0, 0);
            this.settingsSettingsPage.Name = "settingsSettingsPage";
            this.settingsSettingsPage.Size = new System.Drawing.Size(628, 343);
            this.settingsSettingsPage.TabIndex = 1;
            // 
            // xtraTabPage4
            // 
            this.xtraTabPage4.Controls.Add(this.referencesSettingsPage);
            this.xtraTabPage4.Name = "xtraTabPage4";
            this.xtraTabPage4.Size = new System.Drawing.Size(628, 343);
            this.xtraTabPage4.Text = "References";
            // 
            // referencesSettingsPage
            // 
            this.referencesSettingsPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.referencesSettingsPage.ItemsPrefix = null;
            this.referencesSettingsPage.ItemType = null;
            this.referencesSettingsPage.Location = new System.Drawing.Point(0, 0);
            this.referencesSettingsPage.Name = "referencesSettingsPage";
            this.referencesSettingsPage.Size = new System.Drawing.Size(628, 343);
            this.referencesSettingsPage.TabIndex = 1;
            // 
            // xtraTabPage5
            // 
            this.xtraTabPage5.Controls.Add(this.authorsSettingsPage);
            this.xtraTabPage5.Name = "xtraTabPage5";
            this.xtraTabPage5.Size = new System.Drawing.Size(628, 343);
            this.xtraTabPage5.Text = "Authors";
            // 
            // authorsSettingsPage
            // 
            this.authorsSettingsPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.authorsSettingsPage.ItemsPrefix = null;
            this.authorsSettingsPage.ItemType = null;
            this.authorsSettingsPage.Location = new System.Drawing.Point(0, 0);
            this.authorsSettingsPage.Name = "authorsSettingsPage";
            this.authorsSettingsPage.Size = new System.Drawing.Size(628, 343);
            this.authorsSettingsPage.TabIndex = 1;
            // 
            // splitContainerControl1
            // 
            this.splitContainerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl1.Horizontal = false;
            this.splitContainerControl1.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl1.Name = "splitContainerControl1";
            this.splitContainerControl1.Panel1.Controls.Add(this.splitContainerControl3);
            this.splitContainerControl1.Panel1.Text = "Panel1";
            this.splitContainerControl1.Panel2.Controls.Add(this.settingsTabs);
            this.splitContainerControl1.Panel2.Text = "Panel2";
            this.splitContainerControl1.Size = new System.Drawing.Size(630, 800);
            this.splitContainerControl1.SplitterPosition = 418;
            this.splitContainerControl1.TabIndex = 2;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // splitContainerControl3
            // 
            this.splitContainerControl3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl3.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl3.Name = "splitContainerControl3";
            this.splitContainerControl3.Panel1.Controls.Add(this.pluginDesignerNodePreviewControl1);
            this.splitContainerControl3.Panel1.Text = "Panel1";
            this.splitContainerControl3.Panel2.Controls.Add(this.nodeSettingsControl);
            this.splitContainerControl3.Panel2.Text = "Panel2";
            this.splitContainerControl3.Size = new System.Drawing.Size(630, 418);
            this.splitContainerControl3.SplitterPosition = 377;
            this.splitContainerControl3.TabIndex = 1;
            this.splitContainerControl3.Text = "splitContainerControl3";
            // 
            // pluginDesignerNodePreviewControl1
            // 
            this.pluginDesignerNodePreviewControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pluginDesignerNodePreviewControl1.Location = new System.Drawing.Point(0, 0);
            this.pluginDesignerNodePreviewControl1.Name = "pluginDesignerNodePreviewControl1";
            this.pluginDesignerNodePreviewControl1.Size = new System.Drawing.Size(377, 418);
            this.pluginDesignerNodePreviewControl1.TabIndex = 0;
            this.pluginDesignerNodePreviewControl1.UseScale = false;
            // 
            // nodeSettingsControl
            // 
            this.nodeSettingsControl.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.nodeSettingsControl.Appearance.Options.UseFont = true;
            this.nodeSettingsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nodeSettingsControl.DockManager = null;
            this.nodeSettingsControl.Location = new System.Drawing.Point(0, 0);
            this.nodeSettingsControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.nodeSettingsControl.Name = "nodeSettingsControl";
            this.nodeSettingsControl.SelectedObject = null;
            this.nodeSettingsControl.Size = new System.Drawing.Size(241, 418);
            this.nodeSettingsControl.TabIndex = 0;
            // 
            // splitContainerControl2
            // 
            this.splitContainerControl2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainerControl2.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl2.Name = "splitContainerControl2";
            this.splitContainerControl2.Panel1.Controls.Add(this.splitContainerControl1);
            this.splitContainerControl2.Panel1.Text = "Panel1";
            this.splitContainerControl2.Panel2.Controls.Add(this.documentEditor);
            this.splitContainerControl2.Panel2.Text = "Panel2";
            this.splitContainerControl2.Size = new System.Drawing.Size(1209, 800);
            this.splitContainerControl2.SplitterPosition = 630;
            this.splitContainerControl2.TabIndex = 3;
            this.splitContainerControl2.Text = "splitContainerControl2";
            // 
            // documentEditor
            // 
            this.documentEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.documentEditor.Location = new System.Drawing.Point(0, 0);
            this.documentEditor.Name = "documentEditor";
            this.documentEditor.Size = new System.Drawing.Size(567, 800);
            this.documentEditor.TabIndex = 0;
            // 
            // PluginDesginerControl
            // 
            this.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(48)))));
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerControl2);
            this.Name = "PluginDesginerControl";
            this.Size = new System.Drawing.Size(1209, 800);
            ((System.ComponentModel.ISupportInitialize)(this.settingsTabs)).EndInit();
            this.settingsTabs.ResumeLayout(false);
            this.xtraTabPage1.ResumeLayout(false);
            this.xtraTabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.languageComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.versionEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.menuPathTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.toolTipMemoEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.descriptionTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nameTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorEdit.Properties)).EndInit();
            this.xtraTabPage2.ResumeLayout(false);
            this.xtraTabPage3.ResumeLayout(false);
            this.xtraTabPage6.ResumeLayout(false);
            this.xtraTabPage4.ResumeLayout(false);
            this.xtraTabPage5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).EndInit();
            this.splitContainerControl3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl2)).EndInit();
            this.splitContainerControl2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private DevExpress.XtraTab.XtraTabControl settingsTabs;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage1;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage2;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage3;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage6;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage4;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage5;
        private PluginDesignerSettingsPage inputsSettingsPage;
        private PluginDesignerSettingsPage outputsSettingsPage;
        private PluginDesignerSettingsPage settingsSettingsPage;
        private PluginDesignerSettingsPage referencesSettingsPage;
        private PluginDesignerSettingsPage authorsSettingsPage;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.MemoExEdit toolTipMemoEdit;
        private DevExpress.XtraEditors.TextEdit descriptionTextEdit;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.TextEdit nameTextEdit;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl2;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl3;
        private PluginDesignerNodePreviewControl pluginDesignerNodePreviewControl1;
        private NodeSettingsControl nodeSettingsControl;
        private DevExpress.XtraEditors.SimpleButton generateGuidButton;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.LabelControl guidLabel;
        private DevExpress.XtraEditors.TextEdit menuPathTextEdit;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.ColorPickEdit colorEdit;
        private DevExpress.XtraEditors.SimpleButton resetColorButton;
        private DocumentCodeEditor documentEditor;
        private DevExpress.XtraEditors.SimpleButton savePluginButton;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private DevExpress.XtraEditors.TextEdit versionEdit;
        private DevExpress.XtraEditors.SimpleButton deletePluginButton;
        private DevExpress.XtraEditors.SimpleButton exportButton;
        private DevExpress.XtraEditors.ComboBoxEdit languageComboBox;
        private DevExpress.XtraEditors.LabelControl labelControl8;
    }
}
