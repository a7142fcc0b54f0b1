namespace Mice.Controls
{
    partial class RunProcessFilesControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.jobsGridControl = new DevExpress.XtraGrid.GridControl();
            this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.fileColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.statusColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.progressColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.startButton = new DevExpress.XtraEditors.SimpleButton();
            this.applicationMenu1 = new DevExpress.XtraBars.Ribbon.ApplicationMenu(this.components);
            this.addFilesButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.addFolderButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.reSaveButton = new DevExpress.XtraBars.BarButtonItem();
            this.setAllLearnButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.saveAfterCheckItem = new DevExpress.XtraBars.BarCheckItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.barToggleSwitchItem1 = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barCheckItem1 = new DevExpress.XtraBars.BarCheckItem();
            ((System.ComponentModel.ISupportInitialize)(this.jobsGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.applicationMenu1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // jobsGridControl
            // 
            this.jobsGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.jobsGridControl.Location = new System.Drawing.Point(3, 30);
            this.jobsGridControl.MainView = this.gridView;
            this.jobsGridControl.Name = "jobsGridControl";
            this.jobsGridControl.Size = new System.Drawing.Size(877, 590);
            this.jobsGridControl.TabIndex = 26;
            this.jobsGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            this.jobsGridControl.DoubleClick += new System.EventHandler(this.jobsGridControl_DoubleClick);
            // 
            // gridView
            // 
            this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.fileColumn,
            this.statusColumn,
            this.progressColumn});
            this.gridView.GridControl = this.jobsGridControl;
            this.gridView.Name = "gridView";
            this.gridView.OptionsBehavior.Editable = false;
            this.gridView.OptionsMenu.EnableColumnMenu = false;
            this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView.OptionsSelection.MultiSelect = true;
            this.gridView.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.gridView_RowCellStyle);
            // 
            // fileColumn
            // 
            this.fileColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.fileColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.fileColumn.Caption = "File";
            this.fileColumn.FieldName = "file";
            this.fileColumn.Name = "fileColumn";
            this.fileColumn.Visible = true;
            this.fileColumn.VisibleIndex = 0;
            this.fileColumn.Width = 476;
            // 
            // statusColumn
            // 
            this.statusColumn.AppearanceCell.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.statusColumn.AppearanceCell.Options.UseFont = true;
            this.statusColumn.AppearanceCell.Options.UseTextOptions = true;
            this.statusColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.statusColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.statusColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.statusColumn.Caption = "Status";
            this.statusColumn.FieldName = "status";
            this.statusColumn.MaxWidth = 80;
            this.statusColumn.MinWidth = 80;
            this.statusColumn.Name = "statusColumn";
            this.statusColumn.OptionsColumn.AllowEdit = false;
            this.statusColumn.Visible = true;
            this.statusColumn.VisibleIndex = 1;
            this.statusColumn.Width = 80;
            // 
            // progressColumn
            // 
            this.progressColumn.AppearanceCell.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.progressColumn.AppearanceCell.Options.UseFont = true;
            this.progressColumn.AppearanceCell.Options.UseTextOptions = true;
            this.progressColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.progressColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.progressColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.progressColumn.Caption = "Progress";
            this.progressColumn.FieldName = "progress";
            this.progressColumn.MaxWidth = 80;
            this.progressColumn.MinWidth = 80;
            this.progressColumn.Name = "progressColumn";
            this.progressColumn.Visible = true;
            this.progressColumn.VisibleIndex = 2;
            this.progressColumn.Width = 80;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(3, 626);
            this.progressBar.Name = "progressBar";
            this.progressBar.Properties.Step = 1;
            this.progressBar.Size = new System.Drawing.Size(877, 23);
            this.progressBar.TabIndex = 30;
            // 
            // startButton
            // 
            this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.startButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.startButton.Appearance.Options.UseFont = true;
            this.startButton.Location = new System.Drawing.Point(3, 655);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(877, 23);
            this.startButton.TabIndex = 31;
            this.startButton.Text = "START";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // applicationMenu1
            // 
            this.applicationMenu1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.addFilesButtonItem)});
            this.applicationMenu1.Name = "applicationMenu1";
            // 
            // addFilesButtonItem
            // 
            this.addFilesButtonItem.Caption = "Add Files";
            this.addFilesButtonItem.Id = 0;
            this.addFilesButtonItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.addFilesButtonItem.ImageOptions.Image = global::Mice.Properties.Resources.additem_16x16;
            this.addFilesButtonItem.ImageOptions.LargeImage = global::Mice.Properties.Resources.additem_32x32;
            this.addFilesButtonItem.Name = "addFilesButtonItem";
            this.addFilesButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.addFilesButtonItem_ItemClick);
            // 
            // barManager1
            // 
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.addFilesButtonItem,
            this.addFolderButtonItem,
            this.reSaveButton,
            this.setAllLearnButtonItem,
            this.barToggleSwitchItem1,
            this.barCheckItem1,
            this.saveAfterCheckItem});
            this.barManager1.MaxItemId = 8;
            // 
            // bar1
            // 
            this.bar1.BarName = "Custom 2";
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.addFilesButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.addFolderButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.reSaveButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.setAllLearnButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.saveAfterCheckItem)});
            this.bar1.Text = "Custom 2";
            // 
            // addFolderButtonItem
            // 
            this.addFolderButtonItem.Caption = "Add Folder";
            this.addFolderButtonItem.Id = 1;
            this.addFolderButtonItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.addFolderButtonItem.ImageOptions.Image = global::Mice.Properties.Resources.open_16x161;
            this.addFolderButtonItem.ImageOptions.LargeImage = global::Mice.Properties.Resources.open_32x32;
            this.addFolderButtonItem.Name = "addFolderButtonItem";
            this.addFolderButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.addFolderButtonItem_ItemClick);
            // 
            // reSaveButton
            // 
            this.reSaveButton.Caption = "Re-Save";
            this.reSaveButton.Id = 2;
            this.reSaveButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.reSaveButton.ImageOptions.Image = global::Mice.Properties.Resources.saveall_16x16;
            this.reSaveButton.ImageOptions.LargeImage = global::Mice.Properties.Resources.saveall_32x32;
            this.reSaveButton.Name = "reSaveButton";
            this.reSaveButton.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.reSaveButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.reSaveButton_ItemClick);
            // 
            // setAllLearnButtonItem
            // 
            this.setAllLearnButtonItem.Caption = "Set to Re-Learn and Save";
            this.setAllLearnButtonItem.Id = 3;
            this.setAllLearnButtonItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.setAllLearnButtonItem.ImageOptions.Image = global::Mice.Properties.Resources.show_16x16;
            this.setAllLearnButtonItem.ImageOptions.LargeImage = global::Mice.Properties.Resources.show_32x32;
            this.setAllLearnButtonItem.Name = "setAllLearnButtonItem";
            this.setAllLearnButtonItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.setAllLearnButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.setAllLearnButtonItem_ItemClick);
            // 
            // saveAfterCheckItem
            // 
            this.saveAfterCheckItem.Caption = "Save After 100%";
            this.saveAfterCheckItem.CheckBoxVisibility = DevExpress.XtraBars.CheckBoxVisibility.BeforeText;
            this.saveAfterCheckItem.Id = 6;
            this.saveAfterCheckItem.Name = "saveAfterCheckItem";
            this.saveAfterCheckItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.barManager1;
            this.barDockControlTop.Size = new System.Drawing.Size(883, 28);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 681);
            this.barDockControlBottom.Manager = this.barManager1;
            this.barDockControlBottom.Size = new System.Drawing.Size(883, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 28);
            this.barDockControlLeft.Manager = this.barManager1;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 653);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(883, 28);
            this.barDockControlRight.Manager = this.barManager1;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 653);
            // 
            // barToggleSwitchItem1
            // 
            this.barToggleSwitchItem1.Caption = "saveAfterRun";
            this.barToggleSwitchItem1.Id = 4;
            this.barToggleSwitchItem1.Name = "barToggleSwitchItem1";
            // 
            // barCheckItem1
            // 
            this.barCheckItem1.Caption = "Save";
            this.barCheckItem1.Id = 5;
            this.barCheckItem1.Name = "barCheckItem1";
            // 
            // RunProcessFilesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.jobsGridControl);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "RunProcessFilesControl";
            this.Size = new System.Drawing.Size(883, 681);
            ((System.ComponentModel.ISupportInitialize)(this.jobsGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.applicationMenu1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraGrid.GridControl jobsGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private DevExpress.XtraGrid.Columns.GridColumn statusColumn;
        private DevExpress.XtraGrid.Columns.GridColumn progressColumn;
        private DevExpress.XtraGrid.Columns.GridColumn fileColumn;
        private DevExpress.XtraEditors.ProgressBarControl progressBar;
        private DevExpress.XtraEditors.SimpleButton startButton;
        private DevExpress.XtraBars.Ribbon.ApplicationMenu applicationMenu1;
        private DevExpress.XtraBars.BarButtonItem addFilesButtonItem;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.BarButtonItem addFolderButtonItem;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem reSaveButton;
        private DevExpress.XtraBars.BarButtonItem setAllLearnButtonItem;
        private DevExpress.XtraBars.BarCheckItem saveAfterCheckItem;
        private DevExpress.XtraBars.BarToggleSwitchItem barToggleSwitchItem1;
        private DevExpress.XtraBars.BarCheckItem barCheckItem1;
    }
}
