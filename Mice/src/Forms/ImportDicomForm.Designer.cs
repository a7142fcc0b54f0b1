namespace Mice.Forms
{
    internal partial class ImportDicomForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportDicomForm));
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.defaultNameEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.nameTypeBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.filtersListBox = new DevExpress.XtraEditors.CheckedListBoxControl();
            this.addFilterButton = new DevExpress.XtraEditors.SimpleButton();
            this.actionComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            this.conditionComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.fieldComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.numberEdit = new DevExpress.XtraEditors.TextEdit();
            this.valueTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.dateEdit = new DevExpress.XtraEditors.DateEdit();
            this.processedLabel = new DevExpress.XtraEditors.LabelControl();
            this.importedLabel = new DevExpress.XtraEditors.LabelControl();
            this.duplicatesLabel = new DevExpress.XtraEditors.LabelControl();
            this.failedLabel = new DevExpress.XtraEditors.LabelControl();
            this.speedLabel = new DevExpress.XtraEditors.LabelControl();
            this.filesLabel = new DevExpress.XtraEditors.LabelControl();
            this.filteredLabel = new DevExpress.XtraEditors.LabelControl();
            this.progressBarControl1 = new DevExpress.XtraEditors.ProgressBarControl();
            this.statusLabel = new DevExpress.XtraEditors.LabelControl();
            this.groupControl3 = new DevExpress.XtraEditors.GroupControl();
            this.keepPWeightEdit = new DevExpress.XtraEditors.CheckEdit();
            this.keepBValEdit = new DevExpress.XtraEditors.CheckEdit();
            this.keepSDEdit = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.anonCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.groupControl4 = new DevExpress.XtraEditors.GroupControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.quickImportEdit = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.defaultNameEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nameTypeBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
            this.groupControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.filtersListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.actionComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.conditionComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numberEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valueTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl3)).BeginInit();
            this.groupControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.keepPWeightEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepBValEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepSDEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.anonCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl4)).BeginInit();
            this.groupControl4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.quickImportEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // simpleButton1
            // 
            this.simpleButton1.Appearance.Font = new System.Drawing.Font("Arial", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.simpleButton1.Appearance.Options.UseFont = true;
            this.simpleButton1.Location = new System.Drawing.Point(14, 655);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(731, 23);
            this.simpleButton1.TabIndex = 7;
            this.simpleButton1.Text = "START";
            this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
            // 
            // groupControl1
            // 
            this.groupControl1.Controls.Add(this.defaultNameEdit);
            this.groupControl1.Controls.Add(this.labelControl2);
            this.groupControl1.Controls.Add(this.labelControl1);
            this.groupControl1.Controls.Add(this.nameTypeBox);
            this.groupControl1.Location = new System.Drawing.Point(12, 12);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(738, 89);
            this.groupControl1.TabIndex = 9;
            this.groupControl1.Text = "Series Naming";
            // 
            // defaultNameEdit
            // 
            this.defaultNameEdit.EditValue = "No Name";
            this.defaultNameEdit.Location = new System.Drawing.Point(108, 57);
            this.defaultNameEdit.Name = "defaultNameEdit";
            this.defaultNameEdit.Size = new System.Drawing.Size(240, 20);
            this.defaultNameEdit.TabIndex = 3;
            this.defaultNameEdit.EditValueChanged += new System.EventHandler(this.defaultNameEdit_EditValueChanged);
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(33, 60);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(69, 13);
            this.labelControl2.TabIndex = 2;
            this.labelControl2.Text = "Default Name:";
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 34);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(90, 13);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Name Series From:";
            // 
            // nameTypeBox
            // 
            this.nameTypeBox.Location = new System.Drawing.Point(108, 31);
            this.nameTypeBox.Name = "nameTypeBox";
            this.nameTypeBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.nameTypeBox.Size = new System.Drawing.Size(240, 20);
            this.nameTypeBox.TabIndex = 0;
            this.nameTypeBox.SelectedIndexChanged += new System.EventHandler(this.comboBoxEdit1_SelectedIndexChanged);
            // 
            // groupControl2
            // 
            this.groupControl2.Controls.Add(this.labelControl3);
            this.groupControl2.Controls.Add(this.filtersListBox);
            this.groupControl2.Controls.Add(this.addFilterButton);
            this.groupControl2.Controls.Add(this.actionComboBox);
            this.groupControl2.Controls.Add(this.labelControl8);
            this.groupControl2.Controls.Add(this.conditionComboBox);
            this.groupControl2.Controls.Add(this.labelControl5);
            this.groupControl2.Controls.Add(this.fieldComboBox);
            this.groupControl2.Controls.Add(this.numberEdit);
            this.groupControl2.Controls.Add(this.valueTextEdit);
            this.groupControl2.Controls.Add(this.dateEdit);
            this.groupControl2.Location = new System.Drawing.Point(12, 107);
            this.groupControl2.Name = "groupControl2";
            this.groupControl2.Size = new System.Drawing.Size(738, 276);
            this.groupControl2.TabIndex = 10;
            this.groupControl2.Text = "File Filters";
            // 
            // labelControl3
            // 
            this.labelControl3.AllowHtmlString = true;
            this.labelControl3.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl3.Appearance.Options.UseFont = true;
            this.labelControl3.Appearance.Options.UseTextOptions = true;
            this.labelControl3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl3.Location = new System.Drawing.Point(12, 239);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(625, 24);
            this.labelControl3.TabIndex = 12;
            this.labelControl3.Text = "<b>Note:</b> Please ensure that your filter settings will allow all files in the series you want to include, some settings might lead to incomplete\r\n series in the destination database.";
            // 
            // filtersListBox
            // 
            this.filtersListBox.AllowHtmlDraw = DevExpress.Utils.DefaultBoolean.True;
            this.filtersListBox.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.filtersListBox.Appearance.Options.UseFont = true;
            this.filtersListBox.CheckOnClick = true;
            this.filtersListBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.filtersListBox.Location = new System.Drawing.Point(5, 50);
            this.filtersListBox.Name = "filtersListBox";
            this.filtersListBox.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.filtersListBox.ShowFocusRect = false;
            this.filtersListBox.Size = new System.Drawing.Size(728, 183);
            this.filtersListBox.TabIndex = 28;
            // 
            // addFilterButton
            // 
            this.addFilterButton.Enabled = false;
            this.addFilterButton.Location = new System.Drawing.Point(677, 24);
            this.addFilterButton.Name = "addFilterButton";
            this.addFilterButton.Size = new System.Drawing.Size(56, 20);
            this.addFilterButton.TabIndex = 27;
            this.addFilterButton.Text = "Add Filter";
            this.addFilterButton.Click += new System.EventHandler(this.addFilterButton_Click);
            // 
            // actionComboBox
            // 
            this.actionComboBox.Location = new System.Drawing.Point(560, 24);
            this.actionComboBox.Name = "actionComboBox";
            this.actionComboBox.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.actionComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.actionComboBox.Properties.Items.AddRange(new object[] {
            "Include",
            "Exclude"});
            this.actionComboBox.Properties.NullText = "Select Action...";
            this.actionComboBox.Properties.NullValuePrompt = "Select Action...";
            this.actionComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.actionComboBox.Size = new System.Drawing.Size(111, 20);
            this.actionComboBox.TabIndex = 24;
            this.actionComboBox.EditValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // labelControl8
            // 
            this.labelControl8.Location = new System.Drawing.Point(528, 27);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Size = new System.Drawing.Size(26, 13);
            this.labelControl8.TabIndex = 23;
            this.labelControl8.Text = "THEN";
            // 
            // conditionComboBox
            // 
            this.conditionComboBox.Location = new System.Drawing.Point(168, 24);
            this.conditionComboBox.Name = "conditionComboBox";
            this.conditionComboBox.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.conditionComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.conditionComboBox.Properties.NullText = "Select Condition...";
            this.conditionComboBox.Properties.NullValuePrompt = "Select Condition...";
            this.conditionComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.conditionComboBox.Size = new System.Drawing.Size(163, 20);
            this.conditionComboBox.TabIndex = 21;
            this.conditionComboBox.EditValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(8, 27);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(10, 13);
            this.labelControl5.TabIndex = 20;
            this.labelControl5.Text = "IF";
            // 
            // fieldComboBox
            // 
            this.fieldComboBox.Location = new System.Drawing.Point(24, 24);
            this.fieldComboBox.Name = "fieldComboBox";
            this.fieldComboBox.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.fieldComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.fieldComboBox.Properties.NullText = "Select Tag...";
            this.fieldComboBox.Properties.NullValuePrompt = "Select Tag...";
            this.fieldComboBox.Properties.Sorted = true;
            this.fieldComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.fieldComboBox.Size = new System.Drawing.Size(138, 20);
            this.fieldComboBox.TabIndex = 19;
            this.fieldComboBox.EditValueChanged += new System.EventHandler(this.FieldComboBox_SelectedValueChanged);
            // 
            // numberEdit
            // 
            this.numberEdit.Location = new System.Drawing.Point(337, 24);
            this.numberEdit.Name = "numberEdit";
            this.numberEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.numberEdit.Size = new System.Drawing.Size(185, 20);
            this.numberEdit.TabIndex = 4;
            this.numberEdit.EditValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // valueTextEdit
            // 
            this.valueTextEdit.Location = new System.Drawing.Point(337, 24);
            this.valueTextEdit.Name = "valueTextEdit";
            this.valueTextEdit.Properties.NullText = "Type Value...";
            this.valueTextEdit.Properties.NullValuePrompt = "Type Value...";
            this.valueTextEdit.Size = new System.Drawing.Size(185, 20);
            this.valueTextEdit.TabIndex = 22;
            this.valueTextEdit.EditValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // dateEdit
            // 
            this.dateEdit.EditValue = null;
            this.dateEdit.Location = new System.Drawing.Point(337, 24);
            this.dateEdit.Name = "dateEdit";
            this.dateEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateEdit.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateEdit.Properties.NullText = "Select Date...";
            this.dateEdit.Properties.NullValuePrompt = "Select Date...";
            this.dateEdit.Size = new System.Drawing.Size(185, 20);
            this.dateEdit.TabIndex = 26;
            this.dateEdit.Visible = false;
            this.dateEdit.EditValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // processedLabel
            // 
            this.processedLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.processedLabel.Appearance.Options.UseFont = true;
            this.processedLabel.Location = new System.Drawing.Point(107, 610);
            this.processedLabel.Name = "processedLabel";
            this.processedLabel.Size = new System.Drawing.Size(63, 13);
            this.processedLabel.TabIndex = 2;
            this.processedLabel.Text = "Processed: 0";
            // 
            // importedLabel
            // 
            this.importedLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.importedLabel.Appearance.Options.UseFont = true;
            this.importedLabel.Location = new System.Drawing.Point(225, 610);
            this.importedLabel.Name = "importedLabel";
            this.importedLabel.Size = new System.Drawing.Size(60, 13);
            this.importedLabel.TabIndex = 3;
            this.importedLabel.Text = "Imported: 0";
            // 
            // duplicatesLabel
            // 
            this.duplicatesLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.duplicatesLabel.Appearance.Options.UseFont = true;
            this.duplicatesLabel.Location = new System.Drawing.Point(338, 610);
            this.duplicatesLabel.Name = "duplicatesLabel";
            this.duplicatesLabel.Size = new System.Drawing.Size(65, 13);
            this.duplicatesLabel.TabIndex = 4;
            this.duplicatesLabel.Text = "Duplicates: 0";
            // 
            // failedLabel
            // 
            this.failedLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.failedLabel.Appearance.Options.UseFont = true;
            this.failedLabel.Location = new System.Drawing.Point(561, 610);
            this.failedLabel.Name = "failedLabel";
            this.failedLabel.Size = new System.Drawing.Size(43, 13);
            this.failedLabel.TabIndex = 5;
            this.failedLabel.Text = "Failed: 0";
            // 
            // speedLabel
            // 
            this.speedLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.speedLabel.Appearance.Options.UseFont = true;
            this.speedLabel.Location = new System.Drawing.Point(658, 610);
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Size = new System.Drawing.Size(61, 13);
            this.speedLabel.TabIndex = 6;
            this.speedLabel.Text = "Speed: 0 f/s";
            // 
            // filesLabel
            // 
            this.filesLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.filesLabel.Appearance.Options.UseFont = true;
            this.filesLabel.Location = new System.Drawing.Point(17, 610);
            this.filesLabel.Name = "filesLabel";
            this.filesLabel.Size = new System.Drawing.Size(35, 13);
            this.filesLabel.TabIndex = 8;
            this.filesLabel.Text = "Files: 0";
            // 
            // filteredLabel
            // 
            this.filteredLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.filteredLabel.Appearance.Options.UseFont = true;
            this.filteredLabel.Location = new System.Drawing.Point(456, 610);
            this.filteredLabel.Name = "filteredLabel";
            this.filteredLabel.Size = new System.Drawing.Size(51, 13);
            this.filteredLabel.TabIndex = 11;
            this.filteredLabel.Text = "Filtered: 0";
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.Location = new System.Drawing.Point(14, 639);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Size = new System.Drawing.Size(139, 10);
            this.progressBarControl1.TabIndex = 12;
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(159, 636);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(26, 13);
            this.statusLabel.TabIndex = 13;
            this.statusLabel.Text = "Idle..";
            // 
            // groupControl3
            // 
            this.groupControl3.Controls.Add(this.keepPWeightEdit);
            this.groupControl3.Controls.Add(this.keepBValEdit);
            this.groupControl3.Controls.Add(this.keepSDEdit);
            this.groupControl3.Controls.Add(this.labelControl4);
            this.groupControl3.Controls.Add(this.anonCheckEdit);
            this.groupControl3.Location = new System.Drawing.Point(12, 389);
            this.groupControl3.Name = "groupControl3";
            this.groupControl3.Size = new System.Drawing.Size(738, 103);
            this.groupControl3.TabIndex = 10;
            this.groupControl3.Text = "De-identification";
            // 
            // keepPWeightEdit
            // 
            this.keepPWeightEdit.Enabled = false;
            this.keepPWeightEdit.Location = new System.Drawing.Point(432, 24);
            this.keepPWeightEdit.Name = "keepPWeightEdit";
            this.keepPWeightEdit.Properties.AllowFocused = false;
            this.keepPWeightEdit.Properties.Caption = "Keep Patient Weight";
            this.keepPWeightEdit.Size = new System.Drawing.Size(140, 19);
            this.keepPWeightEdit.TabIndex = 32;
            // 
            // keepBValEdit
            // 
            this.keepBValEdit.Enabled = false;
            this.keepBValEdit.Location = new System.Drawing.Point(326, 24);
            this.keepBValEdit.Name = "keepBValEdit";
            this.keepBValEdit.Properties.AllowFocused = false;
            this.keepBValEdit.Properties.Caption = "Keep B-Values";
            this.keepBValEdit.Size = new System.Drawing.Size(100, 19);
            this.keepBValEdit.TabIndex = 31;
            // 
            // keepSDEdit
            // 
            this.keepSDEdit.Enabled = false;
            this.keepSDEdit.Location = new System.Drawing.Point(169, 24);
            this.keepSDEdit.Name = "keepSDEdit";
            this.keepSDEdit.Properties.AllowFocused = false;
            this.keepSDEdit.Properties.Caption = "Keep Series Description";
            this.keepSDEdit.Size = new System.Drawing.Size(146, 19);
            this.keepSDEdit.TabIndex = 30;
            // 
            // labelControl4
            // 
            this.labelControl4.AllowHtmlString = true;
            this.labelControl4.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl4.Appearance.Options.UseFont = true;
            this.labelControl4.Appearance.Options.UseTextOptions = true;
            this.labelControl4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl4.Location = new System.Drawing.Point(33, 49);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(652, 36);
            this.labelControl4.TabIndex = 29;
            this.labelControl4.Text = resources.GetString("labelControl4.Text");
            // 
            // anonCheckEdit
            // 
            this.anonCheckEdit.Location = new System.Drawing.Point(12, 24);
            this.anonCheckEdit.Name = "anonCheckEdit";
            this.anonCheckEdit.Properties.AllowFocused = false;
            this.anonCheckEdit.Properties.Caption = "Basic De-identification";
            this.anonCheckEdit.Size = new System.Drawing.Size(146, 19);
            this.anonCheckEdit.TabIndex = 0;
            this.anonCheckEdit.CheckedChanged += new System.EventHandler(this.anonCheckEdit_CheckedChanged);
            // 
            // groupControl4
            // 
            this.groupControl4.Controls.Add(this.labelControl6);
            this.groupControl4.Controls.Add(this.quickImportEdit);
            this.groupControl4.Location = new System.Drawing.Point(12, 498);
            this.groupControl4.Name = "groupControl4";
            this.groupControl4.Size = new System.Drawing.Size(738, 84);
            this.groupControl4.TabIndex = 30;
            this.groupControl4.Text = "Options";
            // 
            // labelControl6
            // 
            this.labelControl6.AllowHtmlString = true;
            this.labelControl6.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl6.Appearance.Options.UseFont = true;
            this.labelControl6.Appearance.Options.UseTextOptions = true;
            this.labelControl6.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl6.Location = new System.Drawing.Point(41, 49);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(666, 24);
            this.labelControl6.TabIndex = 29;
            this.labelControl6.Text = resources.GetString("labelControl6.Text");
            // 
            // quickImportEdit
            // 
            this.quickImportEdit.Location = new System.Drawing.Point(12, 24);
            this.quickImportEdit.Name = "quickImportEdit";
            this.quickImportEdit.Properties.Caption = "Fast Import";
            this.quickImportEdit.Size = new System.Drawing.Size(146, 19);
            this.quickImportEdit.TabIndex = 0;
            // 
            // ImportDicomForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(764, 691);
            this.Controls.Add(this.groupControl4);
            this.Controls.Add(this.groupControl3);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBarControl1);
            this.Controls.Add(this.filteredLabel);
            this.Controls.Add(this.groupControl2);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.filesLabel);
            this.Controls.Add(this.simpleButton1);
            this.Controls.Add(this.speedLabel);
            this.Controls.Add(this.failedLabel);
            this.Controls.Add(this.duplicatesLabel);
            this.Controls.Add(this.importedLabel);
            this.Controls.Add(this.processedLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ImportDicomForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import Dicom";
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.defaultNameEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nameTypeBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
            this.groupControl2.ResumeLayout(false);
            this.groupControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.filtersListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.actionComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.conditionComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numberEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valueTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl3)).EndInit();
            this.groupControl3.ResumeLayout(false);
            this.groupControl3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.keepPWeightEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepBValEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.keepSDEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.anonCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl4)).EndInit();
            this.groupControl4.ResumeLayout(false);
            this.groupControl4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.quickImportEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.ComboBoxEdit nameTypeBox;
        private DevExpress.XtraEditors.TextEdit defaultNameEdit;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.GroupControl groupControl2;
        private DevExpress.XtraEditors.SimpleButton addFilterButton;
        private DevExpress.XtraEditors.DateEdit dateEdit;
        private DevExpress.XtraEditors.ComboBoxEdit actionComboBox;
        private DevExpress.XtraEditors.LabelControl labelControl8;
        private DevExpress.XtraEditors.TextEdit valueTextEdit;
        private DevExpress.XtraEditors.ComboBoxEdit conditionComboBox;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.ComboBoxEdit fieldComboBox;
        private DevExpress.XtraEditors.LabelControl processedLabel;
        private DevExpress.XtraEditors.LabelControl importedLabel;
        private DevExpress.XtraEditors.LabelControl duplicatesLabel;
        private DevExpress.XtraEditors.LabelControl failedLabel;
        private DevExpress.XtraEditors.LabelControl speedLabel;
        private DevExpress.XtraEditors.LabelControl filesLabel;
        private DevExpress.XtraEditors.LabelControl filteredLabel;
        private DevExpress.XtraEditors.CheckedListBoxControl filtersListBox;
        private DevExpress.XtraEditors.TextEdit numberEdit;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl1;
        private DevExpress.XtraEditors.LabelControl statusLabel;
        private DevExpress.XtraEditors.GroupControl groupControl3;
        private DevExpress.XtraEditors.CheckEdit anonCheckEdit;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.GroupControl groupControl4;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.CheckEdit quickImportEdit;
        private DevExpress.XtraEditors.CheckEdit keepSDEdit;
        private DevExpress.XtraEditors.CheckEdit keepBValEdit;
        private DevExpress.XtraEditors.CheckEdit keepPWeightEdit;
    }
}
