namespace Mice.Controls
{
    partial class DatabaseControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseControl));
            this.patientSearchLookUpEdit = new DevExpress.XtraEditors.SearchLookUpEdit();
            this.searchLookUpEdit1View = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.idColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.nameColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.treeList1 = new TreeListSpecial();
            this.modality = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.name = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.seriesId = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.seriesNumber = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.miceTypeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.activeConnectionDropDown = new DevExpress.XtraEditors.ComboBoxEdit();
            this.databaseTreeListPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            this.addDataFileButton = new DevExpress.XtraBars.BarButtonItem();
            this.processMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.renameSeriesButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.deleteSeriesButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.saveSeriesToDiskButton = new DevExpress.XtraBars.BarButtonItem();
            this.barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.newDatabaseButton = new DevExpress.XtraEditors.SimpleButton();
            this.importDicomButton = new DevExpress.XtraEditors.SimpleButton();
            this.removeConnectionButton = new DevExpress.XtraEditors.SimpleButton();
            this.connectToDbButton = new DevExpress.XtraEditors.SimpleButton();
            this.editConnectionButton = new DevExpress.XtraEditors.SimpleButton();
            this.createBatchButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.patientSearchLookUpEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchLookUpEdit1View)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeList1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.activeConnectionDropDown.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.databaseTreeListPopupMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            this.SuspendLayout();
            // 
            // patientSearchLookUpEdit
            // 
            this.patientSearchLookUpEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.patientSearchLookUpEdit.EditValue = "Select Database...";
            this.patientSearchLookUpEdit.Location = new System.Drawing.Point(26, 30);
            this.patientSearchLookUpEdit.Name = "patientSearchLookUpEdit";
            this.patientSearchLookUpEdit.Properties.AllowFocused = false;
            this.patientSearchLookUpEdit.Properties.AutoHeight = false;
            this.patientSearchLookUpEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.patientSearchLookUpEdit.Properties.DisplayMember = "Name";
            this.patientSearchLookUpEdit.Properties.NullText = "";
            this.patientSearchLookUpEdit.Properties.NullValuePrompt = "Select Patient...";
            this.patientSearchLookUpEdit.Properties.PopupFormSize = new System.Drawing.Size(400, 800);
            this.patientSearchLookUpEdit.Properties.PopupView = this.searchLookUpEdit1View;
            this.patientSearchLookUpEdit.Properties.ShowClearButton = false;
            this.patientSearchLookUpEdit.Properties.ValueMember = "PatientID";
            this.patientSearchLookUpEdit.Size = new System.Drawing.Size(271, 22);
            this.patientSearchLookUpEdit.TabIndex = 3;
            this.patientSearchLookUpEdit.EditValueChanged += new System.EventHandler(this.patientSearchLookUpEdit_EditValueChanged);
            // 
            // searchLookUpEdit1View
            // 
            this.searchLookUpEdit1View.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.idColumn,
            this.nameColumn});
            this.searchLookUpEdit1View.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.searchLookUpEdit1View.Name = "searchLookUpEdit1View";
            this.searchLookUpEdit1View.OptionsEditForm.PopupEditFormWidth = 600;
            this.searchLookUpEdit1View.OptionsFind.FindDelay = 100;
            this.searchLookUpEdit1View.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.searchLookUpEdit1View.OptionsView.ShowGroupPanel = false;
            // 
            // idColumn
            // 
            this.idColumn.AppearanceCell.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.idColumn.AppearanceCell.Options.UseFont = true;
            this.idColumn.AppearanceCell.Options.UseTextOptions = true;
            this.idColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.idColumn.Caption = "Patient ID";
            this.idColumn.FieldName = "ID";
            this.idColumn.Name = "idColumn";
            this.idColumn.OptionsColumn.AllowEdit = false;
            this.idColumn.Visible = true;
            this.idColumn.VisibleIndex = 0;
            this.idColumn.Width = 191;
            // 
            // nameColumn
            // 
            this.nameColumn.Caption = "Name";
            this.nameColumn.FieldName = "Name";
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.OptionsColumn.AllowEdit = false;
            this.nameColumn.Visible = true;
            this.nameColumn.VisibleIndex = 1;
            this.nameColumn.Width = 505;
            // 
            // treeList1
            // 
            this.treeList1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeList1.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.modality,
            this.name,
            this.seriesId,
            this.seriesNumber,
            this.miceTypeColumn});
            this.treeList1.Location = new System.Drawing.Point(3, 58);
            this.treeList1.Name = "treeList1";
            this.treeList1.OptionsBehavior.Editable = false;
            this.treeList1.OptionsDragAndDrop.DragNodesMode = DevExpress.XtraTreeList.DragNodesMode.Multiple;
            this.treeList1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.treeList1.OptionsSelection.MultiSelect = true;
            this.treeList1.OptionsView.FocusRectStyle = DevExpress.XtraTreeList.DrawFocusRectStyle.None;
            this.treeList1.OptionsView.ShowColumns = false;
            this.treeList1.OptionsView.ShowHorzLines = false;
            this.treeList1.OptionsView.ShowIndicator = false;
            this.treeList1.OptionsView.ShowVertLines = false;
            this.treeList1.Size = new System.Drawing.Size(295, 531);
            this.treeList1.TabIndex = 2;
            this.treeList1.NodeCellStyle += new DevExpress.XtraTreeList.GetCustomNodeCellStyleEventHandler(this.treeList1_NodeCellStyle);
            this.treeList1.BeforeDragNode += new DevExpress.XtraTreeList.BeforeDragNodeEventHandler(this.treeListBeforeDragNode);
            this.treeList1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeList1_MouseUp);
            // 
            // modality
            // 
            this.modality.AppearanceCell.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.modality.AppearanceCell.Options.UseFont = true;
            this.modality.Caption = "Modality";
            this.modality.FieldName = "modality";
            this.modality.Name = "modality";
            this.modality.OptionsColumn.AllowEdit = false;
            this.modality.OptionsColumn.FixedWidth = true;
            this.modality.OptionsColumn.ReadOnly = true;
            this.modality.Visible = true;
            this.modality.VisibleIndex = 1;
            this.modality.Width = 65;
            // 
            // name
            // 
            this.name.AppearanceCell.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.name.AppearanceCell.Options.UseFont = true;
            this.name.Caption = "Name";
            this.name.FieldName = "name";
            this.name.Name = "name";
            this.name.OptionsColumn.AllowEdit = false;
            this.name.OptionsColumn.ReadOnly = true;
            this.name.Visible = true;
            this.name.VisibleIndex = 0;
            // 
            // seriesId
            // 
            this.seriesId.Caption = "seriesId";
            this.seriesId.FieldName = "seriesId";
            this.seriesId.Name = "seriesId";
            // 
            // seriesNumber
            // 
            this.seriesNumber.Caption = "seriesNumber";
            this.seriesNumber.FieldName = "seriesNumber";
            this.seriesNumber.Name = "seriesNumber";
            this.seriesNumber.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
            this.seriesNumber.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.seriesNumber.UnboundType = DevExpress.XtraTreeList.Data.UnboundColumnType.Integer;
            // 
            // miceTypeColumn
            // 
            this.miceTypeColumn.Caption = "miceType";
            this.miceTypeColumn.FieldName = "miceType";
            this.miceTypeColumn.Name = "miceTypeColumn";
            // 
            // activeConnectionDropDown
            // 
            this.activeConnectionDropDown.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.activeConnectionDropDown.EditValue = "Select Databse...";
            this.activeConnectionDropDown.Location = new System.Drawing.Point(26, 3);
            this.activeConnectionDropDown.Name = "activeConnectionDropDown";
            this.activeConnectionDropDown.Properties.AllowFocused = false;
            this.activeConnectionDropDown.Properties.AutoHeight = false;
            this.activeConnectionDropDown.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.activeConnectionDropDown.Properties.NullValuePrompt = "Select Databse...";
            this.activeConnectionDropDown.Properties.Sorted = true;
            this.activeConnectionDropDown.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.activeConnectionDropDown.Size = new System.Drawing.Size(145, 22);
            this.activeConnectionDropDown.TabIndex = 15;
            this.activeConnectionDropDown.SelectedIndexChanged += new System.EventHandler(this.activeConnectionDropDown_SelectedIndexChanged);
            // 
            // databaseTreeListPopupMenu
            // 
            this.databaseTreeListPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem1),
            new DevExpress.XtraBars.LinkPersistInfo(this.addDataFileButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.processMenuSubItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.renameSeriesButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.deleteSeriesButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.saveSeriesToDiskButton)});
            this.databaseTreeListPopupMenu.Manager = this.barManager;
            this.databaseTreeListPopupMenu.Name = "databaseTreeListPopupMenu";
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.Caption = "View Metadata Tags";
            this.barButtonItem1.Id = 0;
            this.barButtonItem1.Name = "barButtonItem1";
            this.barButtonItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.viewDicomTagsItemClick);
            // 
            // addDataFileButton
            // 
            this.addDataFileButton.Caption = "Add XPS File...";
            this.addDataFileButton.Id = 6;
            this.addDataFileButton.Name = "addDataFileButton";
            this.addDataFileButton.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.addDataFileButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.addDataFileButton_ItemClick);
            // 
            // processMenuSubItem
            // 
            this.processMenuSubItem.Caption = "Process";
            this.processMenuSubItem.Id = 5;
            this.processMenuSubItem.Name = "processMenuSubItem";
            // 
            // renameSeriesButtonItem
            // 
            this.renameSeriesButtonItem.Caption = "Rename";
            this.renameSeriesButtonItem.Id = 2;
            this.renameSeriesButtonItem.Name = "renameSeriesButtonItem";
            this.renameSeriesButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.renameSeriesButtonItem_ItemClick);
            // 
            // deleteSeriesButtonItem
            // 
            this.deleteSeriesButtonItem.Caption = "Delete";
            this.deleteSeriesButtonItem.Id = 3;
            this.deleteSeriesButtonItem.Name = "deleteSeriesButtonItem";
            this.deleteSeriesButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.deleteSeriesButtonItem_ItemClick);
            // 
            // saveSeriesToDiskButton
            // 
            this.saveSeriesToDiskButton.Caption = "Save to Disk";
            this.saveSeriesToDiskButton.Id = 4;
            this.saveSeriesToDiskButton.Name = "saveSeriesToDiskButton";
            this.saveSeriesToDiskButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.saveSeriesToDiskButton_ItemClick);
            // 
            // barManager
            // 
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.Form = this;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barButtonItem1,
            this.renameSeriesButtonItem,
            this.deleteSeriesButtonItem,
            this.saveSeriesToDiskButton,
            this.processMenuSubItem,
            this.addDataFileButton});
            this.barManager.MaxItemId = 7;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.barManager;
            this.barDockControlTop.Size = new System.Drawing.Size(301, 0);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 621);
            this.barDockControlBottom.Manager = this.barManager;
            this.barDockControlBottom.Size = new System.Drawing.Size(301, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 0);
            this.barDockControlLeft.Manager = this.barManager;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 621);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(301, 0);
            this.barDockControlRight.Manager = this.barManager;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 621);
            // 
            // newDatabaseButton
            // 
            this.newDatabaseButton.AllowFocus = false;
            this.newDatabaseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.newDatabaseButton.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.newDatabaseButton.Appearance.Options.UseFont = true;
            this.newDatabaseButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.newDatabaseButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("newDatabaseButton.ImageOptions.Image")));
            this.newDatabaseButton.Location = new System.Drawing.Point(251, 3);
            this.newDatabaseButton.Name = "newDatabaseButton";
            this.newDatabaseButton.Size = new System.Drawing.Size(22, 22);
            this.newDatabaseButton.TabIndex = 22;
            this.newDatabaseButton.Text = "+";
            this.newDatabaseButton.ToolTip = "Create new database";
            this.newDatabaseButton.Click += new System.EventHandler(this.newDatabaseButton_Click);
            // 
            // importDicomButton
            // 
            this.importDicomButton.AllowFocus = false;
            this.importDicomButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.importDicomButton.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.importDicomButton.Appearance.Options.UseFont = true;
            this.importDicomButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.importDicomButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("importDicomButton.ImageOptions.Image")));
            this.importDicomButton.Location = new System.Drawing.Point(176, 3);
            this.importDicomButton.Name = "importDicomButton";
            this.importDicomButton.Size = new System.Drawing.Size(22, 22);
            this.importDicomButton.TabIndex = 23;
            this.importDicomButton.Text = "▲";
            this.importDicomButton.ToolTip = "Import DICOM from Folder";
            this.importDicomButton.Click += new System.EventHandler(this.importDicomButton_Click);
            // 
            // removeConnectionButton
            // 
            this.removeConnectionButton.AllowFocus = false;
            this.removeConnectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.removeConnectionButton.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.removeConnectionButton.Appearance.Options.UseFont = true;
            this.removeConnectionButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.removeConnectionButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("removeConnectionButton.ImageOptions.Image")));
            this.removeConnectionButton.Location = new System.Drawing.Point(276, 3);
            this.removeConnectionButton.Name = "removeConnectionButton";
            this.removeConnectionButton.Size = new System.Drawing.Size(22, 22);
            this.removeConnectionButton.TabIndex = 28;
            this.removeConnectionButton.Text = "x";
            this.removeConnectionButton.ToolTip = "Remove connection";
            this.removeConnectionButton.Click += new System.EventHandler(this.deleteConnectionButton_Click);
            // 
            // connectToDbButton
            // 
            this.connectToDbButton.AllowFocus = false;
            this.connectToDbButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.connectToDbButton.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.connectToDbButton.Appearance.Options.UseFont = true;
            this.connectToDbButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.connectToDbButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("connectToDbButton.ImageOptions.Image")));
            this.connectToDbButton.Location = new System.Drawing.Point(226, 3);
            this.connectToDbButton.Name = "connectToDbButton";
            this.connectToDbButton.Size = new System.Drawing.Size(22, 22);
            this.connectToDbButton.TabIndex = 33;
            this.connectToDbButton.Text = "+";
            this.connectToDbButton.ToolTip = "Add existing database file";
            this.connectToDbButton.Click += new System.EventHandler(this.addExistingDatabaseButton_Click);
            // 
            // editConnectionButton
            // 
            this.editConnectionButton.AllowFocus = false;
            this.editConnectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.editConnectionButton.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.editConnectionButton.Appearance.Options.UseFont = true;
            this.editConnectionButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.editConnectionButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("editConnectionButton.ImageOptions.Image")));
            this.editConnectionButton.Location = new System.Drawing.Point(201, 3);
            this.editConnectionButton.Name = "editConnectionButton";
            this.editConnectionButton.Size = new System.Drawing.Size(22, 22);
            this.editConnectionButton.TabIndex = 34;
            this.editConnectionButton.Text = "+";
            this.editConnectionButton.ToolTip = "Edit connection";
            this.editConnectionButton.Click += new System.EventHandler(this.editConnectionButton_Click);
            // 
            // createBatchButton
            // 
            this.createBatchButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.createBatchButton.Location = new System.Drawing.Point(3, 595);
            this.createBatchButton.Name = "createBatchButton";
            this.createBatchButton.Size = new System.Drawing.Size(295, 23);
            this.createBatchButton.TabIndex = 39;
            this.createBatchButton.Text = "CREATE BATCH";
            this.createBatchButton.Click += new System.EventHandler(this.createBatchButton_Click);
            // 
            // labelControl1
            // 
            this.labelControl1.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.labelControl1.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("labelControl1.Appearance.Image")));
            this.labelControl1.Appearance.Options.UseImage = true;
            this.labelControl1.Location = new System.Drawing.Point(4, 5);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(18, 18);
            this.labelControl1.TabIndex = 44;
            // 
            // labelControl2
            // 
            this.labelControl2.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.labelControl2.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("labelControl2.Appearance.Image")));
            this.labelControl2.Appearance.Options.UseImage = true;
            this.labelControl2.Location = new System.Drawing.Point(4, 32);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(18, 18);
            this.labelControl2.TabIndex = 49;
            // 
            // DatabaseControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.createBatchButton);
            this.Controls.Add(this.editConnectionButton);
            this.Controls.Add(this.connectToDbButton);
            this.Controls.Add(this.removeConnectionButton);
            this.Controls.Add(this.importDicomButton);
            this.Controls.Add(this.newDatabaseButton);
            this.Controls.Add(this.activeConnectionDropDown);
            this.Controls.Add(this.patientSearchLookUpEdit);
            this.Controls.Add(this.treeList1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "DatabaseControl";
            this.Size = new System.Drawing.Size(301, 621);
            ((System.ComponentModel.ISupportInitialize)(this.patientSearchLookUpEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchLookUpEdit1View)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeList1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.activeConnectionDropDown.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.databaseTreeListPopupMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraEditors.SearchLookUpEdit patientSearchLookUpEdit;
        private DevExpress.XtraGrid.Views.Grid.GridView searchLookUpEdit1View;
        private DevExpress.XtraGrid.Columns.GridColumn idColumn;
        private DevExpress.XtraGrid.Columns.GridColumn nameColumn;
        private TreeListSpecial treeList1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn name;
        private DevExpress.XtraTreeList.Columns.TreeListColumn seriesId;
        private DevExpress.XtraEditors.ComboBoxEdit activeConnectionDropDown;
        private DevExpress.XtraBars.PopupMenu databaseTreeListPopupMenu;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private DevExpress.XtraBars.BarManager barManager;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraEditors.SimpleButton newDatabaseButton;
        private DevExpress.XtraEditors.SimpleButton importDicomButton;
        private DevExpress.XtraEditors.SimpleButton removeConnectionButton;
        private DevExpress.XtraEditors.SimpleButton connectToDbButton;
        private DevExpress.XtraEditors.SimpleButton editConnectionButton;
        private DevExpress.XtraBars.BarButtonItem renameSeriesButtonItem;
        private DevExpress.XtraBars.BarButtonItem deleteSeriesButtonItem;
        private DevExpress.XtraTreeList.Columns.TreeListColumn modality;
        private DevExpress.XtraEditors.SimpleButton createBatchButton;
        private DevExpress.XtraBars.BarButtonItem saveSeriesToDiskButton;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraTreeList.Columns.TreeListColumn seriesNumber;
        private DevExpress.XtraBars.BarSubItem processMenuSubItem;
        private DevExpress.XtraBars.BarButtonItem addDataFileButton;
        private DevExpress.XtraTreeList.Columns.TreeListColumn miceTypeColumn;
    }
}
