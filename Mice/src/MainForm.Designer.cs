using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Extensions;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010.Views.Tabbed;
using DevExpress.XtraBars.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTab;
using FileInfo = System.IO.FileInfo;

namespace Mice
{
    internal partial class MainForm : DevExpress.XtraBars.ToolbarForm.ToolbarForm
    {
        /// <summary>
        /// Bracketed by BeginInit/EndInit and SuspendLayout so settings apply together;
        /// Controls.Add order sets which docked controls claim edge space first, so keep the
        /// sequence.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            DevExpress.Utils.SuperToolTip superToolTip1 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem1 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem1 = new DevExpress.Utils.ToolTipItem();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions1 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject2 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject3 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject4 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.XtraGrid.Views.Tile.ItemTemplate searchTileViewFavTemplate = new DevExpress.XtraGrid.Views.Tile.ItemTemplate();
            DevExpress.XtraEditors.TableLayout.TableColumnDefinition tableColumnDefinition1 = new DevExpress.XtraEditors.TableLayout.TableColumnDefinition();
            DevExpress.XtraGrid.Views.Tile.TileViewItemElement tileViewItemElement1 = new DevExpress.XtraGrid.Views.Tile.TileViewItemElement();
            DevExpress.XtraGrid.Views.Tile.TileViewItemElement tileViewItemElement2 = new DevExpress.XtraGrid.Views.Tile.TileViewItemElement();
            DevExpress.XtraGrid.Views.Tile.TileViewItemElement tileViewItemElement3 = new DevExpress.XtraGrid.Views.Tile.TileViewItemElement();
            DevExpress.XtraGrid.Views.Tile.TileViewItemElement tileViewItemElement4 = new DevExpress.XtraGrid.Views.Tile.TileViewItemElement();
            DevExpress.XtraEditors.TableLayout.TableRowDefinition tableRowDefinition1 = new DevExpress.XtraEditors.TableLayout.TableRowDefinition();
            DevExpress.XtraEditors.TableLayout.TableRowDefinition tableRowDefinition2 = new DevExpress.XtraEditors.TableLayout.TableRowDefinition();
            DevExpress.XtraEditors.TableLayout.TableRowDefinition tableRowDefinition3 = new DevExpress.XtraEditors.TableLayout.TableRowDefinition();
            DevExpress.XtraEditors.TableLayout.TableColumnDefinition tableColumnDefinition2 = new DevExpress.XtraEditors.TableLayout.TableColumnDefinition();
            DevExpress.XtraEditors.TableLayout.TableRowDefinition tableRowDefinition4 = new DevExpress.XtraEditors.TableLayout.TableRowDefinition();
            DevExpress.XtraEditors.TableLayout.TableRowDefinition tableRowDefinition5 = new DevExpress.XtraEditors.TableLayout.TableRowDefinition();
            DevExpress.XtraEditors.TableLayout.TableRowDefinition tableRowDefinition6 = new DevExpress.XtraEditors.TableLayout.TableRowDefinition();
            DevExpress.XtraGrid.Views.Tile.TileViewItemElement searchTileViewFavTemplate_ElementNameColumn = new DevExpress.XtraGrid.Views.Tile.TileViewItemElement();
            DevExpress.XtraGrid.Views.Tile.TileViewItemElement searchTileViewFavTemplate_ElementDescColumn = new DevExpress.XtraGrid.Views.Tile.TileViewItemElement();
            DevExpress.XtraGrid.Views.Tile.TileViewItemElement searchTileViewFavTemplate_ElementMenuPathColumn = new DevExpress.XtraGrid.Views.Tile.TileViewItemElement();
            DevExpress.XtraGrid.Views.Tile.TileViewItemElement searchTileViewFavTemplate_ElementNodeTypeColumn = new DevExpress.XtraGrid.Views.Tile.TileViewItemElement();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions2 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject5 = new DevExpress.Utils.SerializableAppearanceObject();
            this.nameColumn = new DevExpress.XtraGrid.Columns.TileViewColumn();
            this.descColumn = new DevExpress.XtraGrid.Columns.TileViewColumn();
            this.menuPathColumn = new DevExpress.XtraGrid.Columns.TileViewColumn();
            this.nodeTypeColumn = new DevExpress.XtraGrid.Columns.TileViewColumn();
            this.barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.nodesUtilityBar = new DevExpress.XtraBars.Bar();
            this.repeatersMenu = new DevExpress.XtraBars.BarSubItem();
            this.barGroupLibrary = new DevExpress.XtraBars.BarSubItem();
            this.barSubItem25 = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem65 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem97 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem98 = new DevExpress.XtraBars.BarButtonItem();
            this.alignmentBar = new DevExpress.XtraBars.Bar();
            this.barButtonItem67 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem69 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem68 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem80 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem82 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem81 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem83 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem70 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem71 = new DevExpress.XtraBars.BarButtonItem();
            this.nodesBar = new DevExpress.XtraBars.Bar();
            this.editBar = new DevExpress.XtraBars.Bar();
            this.undoButton = new DevExpress.XtraBars.BarButtonItem();
            this.redoButton = new DevExpress.XtraBars.BarButtonItem();
            this.clearDataButton = new DevExpress.XtraBars.BarButtonItem();
            this.screenShotButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.runProcessBar = new DevExpress.XtraBars.Bar();
            this.runButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.imageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.visualizeInBarSubItem = new DevExpress.XtraBars.BarSubItem();
            this.groupInfoToolTipController = new DevExpress.Utils.DefaultToolTipController(this.components);
            this.dockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.dockPanel4_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.dockPanel2_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.dockPanel3_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.controlContainer2 = new DevExpress.XtraBars.Docking.ControlContainer();
            this.controlContainer3 = new DevExpress.XtraBars.Docking.ControlContainer();
            this.controlContainer4 = new DevExpress.XtraBars.Docking.ControlContainer();
            this.controlContainer5 = new DevExpress.XtraBars.Docking.ControlContainer();
            this.controlContainer7 = new DevExpress.XtraBars.Docking.ControlContainer();
            this.controlContainer1 = new DevExpress.XtraBars.Docking.ControlContainer();
            this.controlContainer6 = new DevExpress.XtraBars.Docking.ControlContainer();
            this.valueDisplaysSubItem = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem14 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem13 = new DevExpress.XtraBars.BarButtonItem();
            this.addTagExportButton = new DevExpress.XtraBars.BarButtonItem();
            this.addTagExportImageButton = new DevExpress.XtraBars.BarButtonItem();
            this.fileMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem24 = new DevExpress.XtraBars.BarButtonItem();
            this.openButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.saveButton = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem4 = new DevExpress.XtraBars.BarButtonItem();
            this.exitButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.viewMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem11 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem20 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem21 = new DevExpress.XtraBars.BarButtonItem();
            this.consoleOutputMenuItem = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem89 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem90 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem91 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem48 = new DevExpress.XtraBars.BarButtonItem();
            this.layoutsSubMenuItem = new DevExpress.XtraBars.BarSubItem();
            this.pluginMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.createPluginSubMenu = new DevExpress.XtraBars.BarSubItem();
            this.createNewPluginButton = new DevExpress.XtraBars.BarButtonItem();
            this.createNewPythonPluginButton = new DevExpress.XtraBars.BarButtonItem();
            this.createNewMatlabPluginButton = new DevExpress.XtraBars.BarButtonItem();
            this.editPluginButton = new DevExpress.XtraBars.BarButtonItem();
            this.importPluginsButton = new DevExpress.XtraBars.BarButtonItem();
            this.pythonSettingsButton = new DevExpress.XtraBars.BarButtonItem();
            this.openPluginFolderButton = new DevExpress.XtraBars.BarButtonItem();
            this.refreshPluginLibButton = new DevExpress.XtraBars.BarButtonItem();
            this.groupMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem72 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem73 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem74 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem76 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem75 = new DevExpress.XtraBars.BarButtonItem();
            this.toolsMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.repeatersMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem2 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            this.valueDisplaysMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem7 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem5 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem8 = new DevExpress.XtraBars.BarButtonItem();
            this.runProcessFilesButton = new DevExpress.XtraBars.BarButtonItem();
            this.dicomFileAnonymizerButton = new DevExpress.XtraBars.BarButtonItem();
            this.serviceControlButton = new DevExpress.XtraBars.BarButtonItem();
            this.importMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.importImageButton = new DevExpress.XtraBars.BarButtonItem();
            this.importDicomFileButton = new DevExpress.XtraBars.BarButtonItem();
            this.importDicomFolderButton = new DevExpress.XtraBars.BarButtonItem();
            this.importMHDButton = new DevExpress.XtraBars.BarButtonItem();
            this.importNrrdButton = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem9 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem16 = new DevExpress.XtraBars.BarButtonItem();
            this.importOpenSlideButton = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem17 = new DevExpress.XtraBars.BarButtonItem();
            this.importROIButton = new DevExpress.XtraBars.BarButtonItem();
            this.importCSVButton = new DevExpress.XtraBars.BarButtonItem();
            this.importMATButton = new DevExpress.XtraBars.BarButtonItem();
            this.importTFXButton = new DevExpress.XtraBars.BarButtonItem();
            this.importTFModelButton = new DevExpress.XtraBars.BarButtonItem();
            this.importONNXModelButton = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem6 = new DevExpress.XtraBars.BarSubItem();
            this.barSubItem8 = new DevExpress.XtraBars.BarSubItem();
            this.importNiftiButton = new DevExpress.XtraBars.BarButtonItem();
            this.importFromFolder = new DevExpress.XtraBars.BarButtonItem();
            this.importFromExternalButton = new DevExpress.XtraBars.BarButtonItem();
            this.setSeriesNamesFromFileButton = new DevExpress.XtraBars.BarButtonItem();
            this.removeConnectionButton = new DevExpress.XtraBars.BarSubItem();
            this.addExistingDatabaseFileButton = new DevExpress.XtraBars.BarButtonItem();
            this.addMiqaConnectionButton = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem6 = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem7 = new DevExpress.XtraBars.BarSubItem();
            this.vacuumDatabaseButton = new DevExpress.XtraBars.BarButtonItem();
            this.openDatabaseFolderButton = new DevExpress.XtraBars.BarButtonItem();
            this.createNewDatabaseButton = new DevExpress.XtraBars.BarButtonItem();
            this.createBatchButton = new DevExpress.XtraBars.BarButtonItem();
            this.helpMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.licenseSubMenu = new DevExpress.XtraBars.BarSubItem();
            this.changeLicenseKeyButton = new DevExpress.XtraBars.BarButtonItem();
            this.createLicenseAccountButton = new DevExpress.XtraBars.BarButtonItem();
            this.viewLicenseKeysButton = new DevExpress.XtraBars.BarButtonItem();
            this.deactivateLicense = new DevExpress.XtraBars.BarButtonItem();
            this.openManualMenuItem = new DevExpress.XtraBars.BarButtonItem();
            this.contactUsButton = new DevExpress.XtraBars.BarButtonItem();
            this.onlineDocumentationButton = new DevExpress.XtraBars.BarButtonItem();
            this.changelogButton = new DevExpress.XtraBars.BarButtonItem();
            this.openTwitterButton = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem56 = new DevExpress.XtraBars.BarButtonItem();
            this.openExampleMenu = new DevExpress.XtraBars.BarSubItem();
            this.developerMenuSubItem = new DevExpress.XtraBars.BarSubItem();
            this.exportNodeDescriptionsButton = new DevExpress.XtraBars.BarButtonItem();
            this.saveAPIbutton = new DevExpress.XtraBars.BarButtonItem();
            this.documentationSubMenu = new DevExpress.XtraBars.BarSubItem();
            this.exportNodeMD = new DevExpress.XtraBars.BarButtonItem();
            this.editNodeHelpButton = new DevExpress.XtraBars.BarButtonItem();
            this.generatenNodeTemplateButton = new DevExpress.XtraBars.BarButtonItem();
            this.checkNodeSettingsButton = new DevExpress.XtraBars.BarButtonItem();
            this.genImageTestsButton = new DevExpress.XtraBars.BarButtonItem();
            this.repeatersSubItem = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem10 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem12 = new DevExpress.XtraBars.BarButtonItem();
            this.groupSubItem = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem18 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem22 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem23 = new DevExpress.XtraBars.BarButtonItem();
            this.invalidateNodeButton = new DevExpress.XtraBars.BarButtonItem();
            this.togglePluginDebugButton = new DevExpress.XtraBars.BarButtonItem();
            this.pluginsSubItem = new DevExpress.XtraBars.BarSubItem();
            this.dockPanel4 = new DevExpress.XtraBars.Docking.DockPanel();
            this.documentGroup1 = new DevExpress.XtraBars.Docking2010.Views.Tabbed.DocumentGroup(this.components);
            this.processPanelPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.toolbarFormControl = new DevExpress.XtraBars.ToolbarForm.ToolbarFormControl();
            this.toolbarFormManager = new DevExpress.XtraBars.ToolbarForm.ToolbarFormManager(this.components);
            this.mainStatusBar = new DevExpress.XtraBars.Bar();
            this.statusLabelItem = new DevExpress.XtraBars.BarStaticItem();
            this.nodeCountItem = new DevExpress.XtraBars.BarStaticItem();
            this.cpuUsageItem = new DevExpress.XtraBars.BarStaticItem();
            this.memUsageItem = new DevExpress.XtraBars.BarStaticItem();
            this.barDockControl1 = new DevExpress.XtraBars.BarDockControl();
            this.barDockControl2 = new DevExpress.XtraBars.BarDockControl();
            this.barDockControl3 = new DevExpress.XtraBars.BarDockControl();
            this.barDockControl4 = new DevExpress.XtraBars.BarDockControl();
            this.getPremiumButton = new DevExpress.XtraBars.BarButtonItem();
            this.searchEditItem = new DevExpress.XtraBars.BarEditItem();
            this.searchLookupEdit = new DevExpress.XtraEditors.Repository.RepositoryItemGridLookUpEdit();
            this.searchTileView = new DevExpress.XtraGrid.Views.Tile.TileView();
            this.logoDviewButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.repositoryItemProgressBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.documentManager = new DevExpress.XtraBars.Docking2010.DocumentManager(this.components);
            this.processView = new DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView(this.components);
            this.dockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
            this.consoleOutputDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.metadataDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.databaseDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.sidebarPanelContainer = new DevExpress.XtraBars.Docking.DockPanel();
            this.settingsPanelContainer = new DevExpress.XtraBars.Docking.DockPanel();
            this.visualizerDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.nodeSettingDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.outputsPanelContainer = new DevExpress.XtraBars.Docking.DockPanel();
            this.imageOutputDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.plotOutputDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.dataOutputDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.structureOutputDockPanel = new DevExpress.XtraBars.Docking.DockPanel();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.documentGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.processPanelPopupMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.toolbarFormControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.toolbarFormManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchLookupEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchTileView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.documentManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.processView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager)).BeginInit();
            this.consoleOutputDockPanel.SuspendLayout();
            this.metadataDockPanel.SuspendLayout();
            this.databaseDockPanel.SuspendLayout();
            this.sidebarPanelContainer.SuspendLayout();
            this.settingsPanelContainer.SuspendLayout();
            this.visualizerDockPanel.SuspendLayout();
            this.nodeSettingDockPanel.SuspendLayout();
            this.outputsPanelContainer.SuspendLayout();
            this.imageOutputDockPanel.SuspendLayout();
            this.plotOutputDockPanel.SuspendLayout();
            this.dataOutputDockPanel.SuspendLayout();
            this.structureOutputDockPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // nameColumn
            // 
            this.nameColumn.Caption = "Name";
            this.nameColumn.FieldName = "Name";
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.UnboundType = DevExpress.Data.UnboundColumnType.String;
            this.nameColumn.Visible = true;
            this.nameColumn.VisibleIndex = 0;
            // 
            // descColumn
            // 
            this.descColumn.Caption = "Description";
            this.descColumn.FieldName = "Description";
            this.descColumn.Name = "descColumn";
            this.descColumn.UnboundType = DevExpress.Data.UnboundColumnType.String;
            this.descColumn.Visible = true;
            this.descColumn.VisibleIndex = 1;
            // 
            // menuPathColumn
            // 
            this.menuPathColumn.Caption = "Class";
            this.menuPathColumn.FieldName = "MenuPath";
            this.menuPathColumn.Name = "menuPathColumn";
            this.menuPathColumn.UnboundType = DevExpress.Data.UnboundColumnType.String;
            this.menuPathColumn.Visible = true;
            this.menuPathColumn.VisibleIndex = 2;
            // 
            // nodeTypeColumn
            // 
            this.nodeTypeColumn.Caption = "NodeType";
            this.nodeTypeColumn.FieldName = "NodeType";
            this.nodeTypeColumn.Name = "nodeTypeColumn";
            this.nodeTypeColumn.Visible = true;
            this.nodeTypeColumn.VisibleIndex = 3;
            // 
            // barManager
            // 
            this.barManager.AllowHtmlText = true;
            this.barManager.AllowQuickCustomization = false;
            this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] { this.nodesUtilityBar, this.alignmentBar, this.nodesBar, this.editBar, this.runProcessBar });
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.DockWindowTabFont = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.barManager.Form = this;
            this.barManager.Images = this.imageCollection;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] { this.runButtonItem, this.visualizeInBarSubItem });
            this.barManager.MaxItemId = 315;
            this.barManager.ShowScreenTipsInMenus = true;
            this.barManager.ToolTipAnchor = DevExpress.XtraBars.ToolTipAnchor.BarItemLink;
            this.barManager.ToolTipController = this.groupInfoToolTipController.DefaultController;
            // 
            // nodesUtilityBar
            // 
            this.nodesUtilityBar.BarName = "Node Utilities";
            this.nodesUtilityBar.DockCol = 1;
            this.nodesUtilityBar.DockRow = 0;
            this.nodesUtilityBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.nodesUtilityBar.FloatLocation = new System.Drawing.Point(125, 166);
            this.nodesUtilityBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.repeatersMenu),
                new DevExpress.XtraBars.LinkPersistInfo(this.barGroupLibrary),
                new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem25)});
            this.nodesUtilityBar.Offset = 45;
            this.nodesUtilityBar.Text = "Node Utilities";
            // 
            // repeatersMenu
            // 
            this.repeatersMenu.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.repeatersMenu.Caption = "Repeaters";
            this.repeatersMenu.Id = 98;
            this.repeatersMenu.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.repeatersMenu.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("repeatersMenu.ImageOptions.Image")));
            this.repeatersMenu.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("repeatersMenu.ImageOptions.LargeImage")));
            this.repeatersMenu.Name = "repeatersMenu";
            this.repeatersMenu.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.Caption;
            // 
            // barGroupLibrary
            // 
            this.barGroupLibrary.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.barGroupLibrary.Caption = "My Group Library";
            this.barGroupLibrary.Id = 122;
            this.barGroupLibrary.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barGroupLibrary.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barGroupLibrary.ImageOptions.Image")));
            this.barGroupLibrary.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barGroupLibrary.ImageOptions.LargeImage")));
            this.barGroupLibrary.Name = "barGroupLibrary";
            this.barGroupLibrary.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.Caption;
            // 
            // barSubItem25
            // 
            this.barSubItem25.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.barSubItem25.Caption = "Notes";
            this.barSubItem25.Id = 201;
            this.barSubItem25.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barSubItem25.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barSubItem25.ImageOptions.Image")));
            this.barSubItem25.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barSubItem25.ImageOptions.LargeImage")));
            this.barSubItem25.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem65),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem97),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem98)});
            this.barSubItem25.Name = "barSubItem25";
            this.barSubItem25.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.Caption;
            // 
            // barButtonItem65
            // 
            this.barButtonItem65.Caption = "New";
            this.barButtonItem65.Id = 202;
            this.barButtonItem65.Name = "barButtonItem65";
            this.barButtonItem65.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddNote);
            // 
            // barButtonItem97
            // 
            this.barButtonItem97.Caption = "Bring To Front";
            this.barButtonItem97.Id = 203;
            this.barButtonItem97.Name = "barButtonItem97";
            this.barButtonItem97.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem97_ItemClick);
            // 
            // barButtonItem98
            // 
            this.barButtonItem98.Caption = "Send To Back";
            this.barButtonItem98.Id = 204;
            this.barButtonItem98.Name = "barButtonItem98";
            this.barButtonItem98.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem98_ItemClick);
            // 
            // alignmentBar
            // 
            this.alignmentBar.BarName = "alignmentBar";
            this.alignmentBar.DockCol = 3;
            this.alignmentBar.DockRow = 0;
            this.alignmentBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.alignmentBar.FloatLocation = new System.Drawing.Point(395, 168);
            this.alignmentBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem67),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem69),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem68),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem80),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem82),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem81),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem83),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem70),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem71)});
            this.alignmentBar.Offset = 414;
            this.alignmentBar.Text = "Alignment";
            // 
            // barButtonItem67
            // 
            this.barButtonItem67.Caption = "Align Left";
            this.barButtonItem67.Id = 112;
            this.barButtonItem67.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem67.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem67.ImageOptions.Image")));
            this.barButtonItem67.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem67.ImageOptions.LargeImage")));
            this.barButtonItem67.Name = "barButtonItem67";
            this.barButtonItem67.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem67_ItemClick);
            // 
            // barButtonItem69
            // 
            this.barButtonItem69.Caption = "Align Vertical Center";
            this.barButtonItem69.Id = 114;
            this.barButtonItem69.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem69.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem69.ImageOptions.Image")));
            this.barButtonItem69.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem69.ImageOptions.LargeImage")));
            this.barButtonItem69.Name = "barButtonItem69";
            this.barButtonItem69.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem69_ItemClick);
            // 
            // barButtonItem68
            // 
            this.barButtonItem68.Caption = "Align Right";
            this.barButtonItem68.Id = 113;
            this.barButtonItem68.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem68.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem68.ImageOptions.Image")));
            this.barButtonItem68.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem68.ImageOptions.LargeImage")));
            this.barButtonItem68.Name = "barButtonItem68";
            this.barButtonItem68.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem68_ItemClick);
            // 
            // barButtonItem80
            // 
            this.barButtonItem80.Caption = "Align Top";
            this.barButtonItem80.Id = 129;
            this.barButtonItem80.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem80.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem80.ImageOptions.Image")));
            this.barButtonItem80.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem80.ImageOptions.LargeImage")));
            this.barButtonItem80.Name = "barButtonItem80";
            this.barButtonItem80.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem80_ItemClick);
            // 
            // barButtonItem82
            // 
            this.barButtonItem82.Caption = "Align Horizontal Center";
            this.barButtonItem82.Id = 131;
            this.barButtonItem82.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem82.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem82.ImageOptions.Image")));
            this.barButtonItem82.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem82.ImageOptions.LargeImage")));
            this.barButtonItem82.Name = "barButtonItem82";
            this.barButtonItem82.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem82_ItemClick);
            // 
            // barButtonItem81
            // 
            this.barButtonItem81.Caption = "Align Bottom";
            this.barButtonItem81.Id = 130;
            this.barButtonItem81.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem81.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem81.ImageOptions.Image")));
            this.barButtonItem81.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem81.ImageOptions.LargeImage")));
            this.barButtonItem81.Name = "barButtonItem81";
            this.barButtonItem81.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem81_ItemClick);
            // 
            // barButtonItem83
            // 
            this.barButtonItem83.Caption = "Stack Vertically";
            this.barButtonItem83.Id = 132;
            this.barButtonItem83.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem83.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem83.ImageOptions.Image")));
            this.barButtonItem83.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem83.ImageOptions.LargeImage")));
            this.barButtonItem83.Name = "barButtonItem83";
            this.barButtonItem83.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem83_ItemClick);
            // 
            // barButtonItem70
            // 
            this.barButtonItem70.Caption = "Align Inputs";
            this.barButtonItem70.Id = 115;
            this.barButtonItem70.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem70.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem70.ImageOptions.Image")));
            this.barButtonItem70.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem70.ImageOptions.LargeImage")));
            this.barButtonItem70.Name = "barButtonItem70";
            this.barButtonItem70.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem70_ItemClick);
            // 
            // barButtonItem71
            // 
            this.barButtonItem71.Caption = "Align Outputs";
            this.barButtonItem71.Id = 116;
            this.barButtonItem71.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem71.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem71.ImageOptions.Image")));
            this.barButtonItem71.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem71.ImageOptions.LargeImage")));
            this.barButtonItem71.Name = "barButtonItem71";
            this.barButtonItem71.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem71_ItemClick);
            // 
            // nodesBar
            // 
            this.nodesBar.BarName = "Nodes";
            this.nodesBar.DockCol = 0;
            this.nodesBar.DockRow = 0;
            this.nodesBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.nodesBar.FloatLocation = new System.Drawing.Point(241, 144);
            this.nodesBar.Text = "Nodes";
            // 
            // editBar
            // 
            this.editBar.BarName = "Edit";
            this.editBar.DockCol = 4;
            this.editBar.DockRow = 0;
            this.editBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.editBar.FloatLocation = new System.Drawing.Point(732, 163);
            this.editBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.undoButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.redoButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.clearDataButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.screenShotButtonItem)});
            this.editBar.Offset = 683;
            this.editBar.Text = "Edit";
            // 
            // undoButton
            // 
            this.undoButton.Caption = "Undo (Ctrl+Z)";
            this.undoButton.Hint = "<b>Note:</b> <i>This will clear all evaluated data.</i>";
            this.undoButton.Id = 238;
            this.undoButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.undoButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("undoButton.ImageOptions.Image")));
            this.undoButton.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("undoButton.ImageOptions.LargeImage")));
            this.undoButton.Name = "undoButton";
            this.undoButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.undoButton_ItemClick);
            // 
            // redoButton
            // 
            this.redoButton.Caption = "Redo (Ctrl+Y)";
            this.redoButton.Hint = "<b>Note:</b> <i>This will clear all evaluated data.</i>";
            this.redoButton.Id = 239;
            this.redoButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.redoButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("redoButton.ImageOptions.Image")));
            this.redoButton.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("redoButton.ImageOptions.LargeImage")));
            this.redoButton.Name = "redoButton";
            this.redoButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.redoButton_ItemClick);
            // 
            // clearDataButton
            // 
            this.clearDataButton.Caption = "Clear Data (Ctrl+K)";
            this.clearDataButton.Hint = "Clear all evaluated data from the current process.";
            this.clearDataButton.Id = 240;
            this.clearDataButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.clearDataButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("clearDataButton.ImageOptions.Image")));
            this.clearDataButton.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("clearDataButton.ImageOptions.LargeImage")));
            this.clearDataButton.Name = "clearDataButton";
            this.clearDataButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.clearDataButton_ItemClick);
            // 
            // screenShotButtonItem
            // 
            this.screenShotButtonItem.Caption = "Process Screenshot";
            this.screenShotButtonItem.Hint = "Creates a screenshot of the selected process and adds it to the clipboard.";
            this.screenShotButtonItem.Id = 249;
            this.screenShotButtonItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.screenShotButtonItem.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("screenShotButtonItem.ImageOptions.Image")));
            this.screenShotButtonItem.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("screenShotButtonItem.ImageOptions.LargeImage")));
            this.screenShotButtonItem.Name = "screenShotButtonItem";
            this.screenShotButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.screenShotButtonItem_ItemClick);
            // 
            // runProcessBar
            // 
            this.runProcessBar.BarName = "Run";
            this.runProcessBar.DockCol = 2;
            this.runProcessBar.DockRow = 0;
            this.runProcessBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.runProcessBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.runButtonItem)});
            this.runProcessBar.Offset = 317;
            this.runProcessBar.Text = "Run";
            // 
            // runButtonItem
            // 
            this.runButtonItem.Caption = "Start";
            this.runButtonItem.Hint = "Start Process (SPACE)";
            this.runButtonItem.Id = 312;
            this.runButtonItem.ImageOptions.ImageIndex = 2;
            this.runButtonItem.Name = "runButtonItem";
            this.runButtonItem.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.runButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.RunButtonItem_ItemClick);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 40);
            this.barDockControlTop.Manager = this.barManager;
            this.barDockControlTop.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.barDockControlTop.Size = new System.Drawing.Size(1062, 28);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 700);
            this.barDockControlBottom.Manager = this.barManager;
            this.barDockControlBottom.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.barDockControlBottom.Size = new System.Drawing.Size(1062, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 68);
            this.barDockControlLeft.Manager = this.barManager;
            this.barDockControlLeft.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 632);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1062, 68);
            this.barDockControlRight.Manager = this.barManager;
            this.barDockControlRight.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 632);
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection.ImageStream")));
            this.imageCollection.Images.SetKeyName(0, "star.png");
            this.imageCollection.Images.SetKeyName(1, "plugin.png");
            this.imageCollection.Images.SetKeyName(2, "start");
            this.imageCollection.Images.SetKeyName(3, "stop");
            // 
            // visualizeInBarSubItem
            // 
            this.visualizeInBarSubItem.Caption = "Visualize in";
            this.visualizeInBarSubItem.Id = 314;
            this.visualizeInBarSubItem.Name = "visualizeInBarSubItem";
            // 
            // groupInfoToolTipController
            // 
            this.groupInfoToolTipController.DefaultController.AllowHtmlText = true;
            this.groupInfoToolTipController.DefaultController.AutoPopDelay = 60000;
            this.groupInfoToolTipController.DefaultController.InitialDelay = 400;
            this.groupInfoToolTipController.DefaultController.KeepWhileHovered = true;
            this.groupInfoToolTipController.DefaultController.Rounded = true;
            this.groupInfoToolTipController.DefaultController.ShowBeak = true;
            this.groupInfoToolTipController.DefaultController.ToolTipType = DevExpress.Utils.ToolTipType.SuperTip;
            this.groupInfoToolTipController.DefaultController.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.groupInfoToolTipController_DefaultController_HyperlinkClick);
            // 
            // dockPanel1_Container
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.dockPanel1_Container, DevExpress.Utils.DefaultBoolean.Default);
            this.dockPanel1_Container.Location = new System.Drawing.Point(0, 0);
            this.dockPanel1_Container.Name = "dockPanel1_Container";
            this.dockPanel1_Container.Size = new System.Drawing.Size(200, 100);
            this.dockPanel1_Container.TabIndex = 0;
            // 
            // dockPanel4_Container
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.dockPanel4_Container, DevExpress.Utils.DefaultBoolean.Default);
            this.dockPanel4_Container.Location = new System.Drawing.Point(0, 0);
            this.dockPanel4_Container.Name = "dockPanel4_Container";
            this.dockPanel4_Container.Size = new System.Drawing.Size(200, 100);
            this.dockPanel4_Container.TabIndex = 0;
            // 
            // dockPanel2_Container
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.dockPanel2_Container, DevExpress.Utils.DefaultBoolean.Default);
            this.dockPanel2_Container.Location = new System.Drawing.Point(3, 25);
            this.dockPanel2_Container.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dockPanel2_Container.Name = "dockPanel2_Container";
            this.dockPanel2_Container.Size = new System.Drawing.Size(336, 604);
            this.dockPanel2_Container.TabIndex = 0;
            // 
            // dockPanel3_Container
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.dockPanel3_Container, DevExpress.Utils.DefaultBoolean.Default);
            this.dockPanel3_Container.Location = new System.Drawing.Point(0, 0);
            this.dockPanel3_Container.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dockPanel3_Container.Name = "dockPanel3_Container";
            this.dockPanel3_Container.Size = new System.Drawing.Size(336, 266);
            this.dockPanel3_Container.TabIndex = 0;
            // 
            // controlContainer2
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.controlContainer2, DevExpress.Utils.DefaultBoolean.Default);
            this.controlContainer2.Location = new System.Drawing.Point(0, 0);
            this.controlContainer2.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.controlContainer2.Name = "controlContainer2";
            this.controlContainer2.Size = new System.Drawing.Size(336, 259);
            this.controlContainer2.TabIndex = 0;
            // 
            // controlContainer3
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.controlContainer3, DevExpress.Utils.DefaultBoolean.Default);
            this.controlContainer3.Location = new System.Drawing.Point(0, 0);
            this.controlContainer3.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.controlContainer3.Name = "controlContainer3";
            this.controlContainer3.Size = new System.Drawing.Size(336, 259);
            this.controlContainer3.TabIndex = 0;
            // 
            // controlContainer4
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.controlContainer4, DevExpress.Utils.DefaultBoolean.Default);
            this.controlContainer4.Location = new System.Drawing.Point(0, 0);
            this.controlContainer4.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.controlContainer4.Name = "controlContainer4";
            this.controlContainer4.Size = new System.Drawing.Size(336, 259);
            this.controlContainer4.TabIndex = 0;
            // 
            // controlContainer5
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.controlContainer5, DevExpress.Utils.DefaultBoolean.Default);
            this.controlContainer5.Location = new System.Drawing.Point(0, 0);
            this.controlContainer5.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.controlContainer5.Name = "controlContainer5";
            this.controlContainer5.Size = new System.Drawing.Size(336, 259);
            this.controlContainer5.TabIndex = 0;
            // 
            // controlContainer7
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.controlContainer7, DevExpress.Utils.DefaultBoolean.Default);
            this.controlContainer7.Location = new System.Drawing.Point(4, 24);
            this.controlContainer7.Name = "controlContainer7";
            this.controlContainer7.Size = new System.Drawing.Size(454, 315);
            this.controlContainer7.TabIndex = 0;
            // 
            // controlContainer1
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.controlContainer1, DevExpress.Utils.DefaultBoolean.Default);
            this.controlContainer1.Location = new System.Drawing.Point(3, 26);
            this.controlContainer1.Name = "controlContainer1";
            this.controlContainer1.Size = new System.Drawing.Size(1136, 171);
            this.controlContainer1.TabIndex = 0;
            // 
            // controlContainer6
            // 
            this.groupInfoToolTipController.SetAllowHtmlText(this.controlContainer6, DevExpress.Utils.DefaultBoolean.Default);
            this.controlContainer6.Location = new System.Drawing.Point(0, 0);
            this.controlContainer6.Name = "controlContainer6";
            this.controlContainer6.Size = new System.Drawing.Size(336, 266);
            this.controlContainer6.TabIndex = 0;
            // 
            // valueDisplaysSubItem
            // 
            this.valueDisplaysSubItem.Caption = "Values";
            this.valueDisplaysSubItem.Id = 243;
            this.valueDisplaysSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem14),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem13),
                new DevExpress.XtraBars.LinkPersistInfo(this.addTagExportButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.addTagExportImageButton)});
            this.valueDisplaysSubItem.Name = "valueDisplaysSubItem";
            // 
            // barButtonItem14
            // 
            this.barButtonItem14.Caption = "Add Value Display For All Values";
            this.barButtonItem14.Id = 247;
            this.barButtonItem14.Name = "barButtonItem14";
            this.barButtonItem14.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddDisplaysForAllItemClick);
            // 
            // barButtonItem13
            // 
            this.barButtonItem13.Caption = "Add Value Display For Connected Values";
            this.barButtonItem13.Id = 246;
            this.barButtonItem13.Name = "barButtonItem13";
            this.barButtonItem13.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddDisplaysForConnectedItemClick);
            // 
            // addTagExportButton
            // 
            this.addTagExportButton.Caption = "Add Tag Export For All Values";
            this.addTagExportButton.Id = 293;
            this.addTagExportButton.Name = "addTagExportButton";
            this.addTagExportButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddTagExportForAllItemClick);
            // 
            // addTagExportImageButton
            // 
            this.addTagExportImageButton.Caption = "Add Tag Export For All Values + Reference";
            this.addTagExportImageButton.Id = 294;
            this.addTagExportImageButton.Name = "addTagExportImageButton";
            this.addTagExportImageButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddTagExportImageForAllItemClick);
            // 
            // fileMenuSubItem
            // 
            this.fileMenuSubItem.Caption = "FILE";
            this.fileMenuSubItem.Id = 0;
            this.fileMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem24),
                new DevExpress.XtraBars.LinkPersistInfo(this.openButtonItem),
                new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.saveButton, "", false, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard, "", ""),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem4),
                new DevExpress.XtraBars.LinkPersistInfo(this.exitButtonItem, true)});
            this.fileMenuSubItem.Name = "fileMenuSubItem";
            // 
            // barButtonItem24
            // 
            this.barButtonItem24.Caption = "New";
            this.barButtonItem24.Id = 60;
            this.barButtonItem24.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem24.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem24.ImageOptions.Image")));
            this.barButtonItem24.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem24.ImageOptions.LargeImage")));
            this.barButtonItem24.Name = "barButtonItem24";
            this.barButtonItem24.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem24_ItemClick);
            // 
            // openButtonItem
            // 
            this.openButtonItem.Caption = "Open...";
            this.openButtonItem.Id = 10;
            this.openButtonItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.openButtonItem.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("openButtonItem.ImageOptions.Image")));
            this.openButtonItem.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("openButtonItem.ImageOptions.LargeImage")));
            this.openButtonItem.Name = "openButtonItem";
            this.openButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openButtonItem_ItemClick);
            // 
            // saveButton
            // 
            this.saveButton.Caption = "Save";
            this.saveButton.Id = 237;
            this.saveButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.saveButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("saveButton.ImageOptions.Image")));
            this.saveButton.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("saveButton.ImageOptions.LargeImage")));
            this.saveButton.Name = "saveButton";
            this.saveButton.ShortcutKeyDisplayString = "Ctrl+S";
            this.saveButton.ShowItemShortcut = DevExpress.Utils.DefaultBoolean.True;
            this.saveButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.saveButton_ItemClick);
            // 
            // barButtonItem4
            // 
            this.barButtonItem4.Caption = "Save As...";
            this.barButtonItem4.Id = 14;
            this.barButtonItem4.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem4.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem4.ImageOptions.Image")));
            this.barButtonItem4.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem4.ImageOptions.LargeImage")));
            this.barButtonItem4.Name = "barButtonItem4";
            this.barButtonItem4.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.SaveAsButtonClick);
            // 
            // exitButtonItem
            // 
            this.exitButtonItem.Caption = "Exit";
            this.exitButtonItem.Id = 11;
            this.exitButtonItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.exitButtonItem.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("exitButtonItem.ImageOptions.Image")));
            this.exitButtonItem.Name = "exitButtonItem";
            this.exitButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.exitButtonItem_ItemClick);
            // 
            // viewMenuSubItem
            // 
            this.viewMenuSubItem.Caption = "VIEW";
            this.viewMenuSubItem.Id = 25;
            this.viewMenuSubItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.False;
            this.viewMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem11),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem20),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem21),
                new DevExpress.XtraBars.LinkPersistInfo(this.consoleOutputMenuItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem89),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem90),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem91),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem48),
                new DevExpress.XtraBars.LinkPersistInfo(this.layoutsSubMenuItem)});
            this.viewMenuSubItem.Name = "viewMenuSubItem";
            // 
            // barButtonItem11
            // 
            this.barButtonItem11.Caption = "Database";
            this.barButtonItem11.Id = 27;
            this.barButtonItem11.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem11.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem11.ImageOptions.Image")));
            this.barButtonItem11.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem11.ImageOptions.LargeImage")));
            this.barButtonItem11.Name = "barButtonItem11";
            this.barButtonItem11.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem11_ItemClick_1);
            // 
            // barButtonItem20
            // 
            this.barButtonItem20.Caption = "Node Settings";
            this.barButtonItem20.Id = 37;
            this.barButtonItem20.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem20.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem20.ImageOptions.Image")));
            this.barButtonItem20.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem20.ImageOptions.LargeImage")));
            this.barButtonItem20.Name = "barButtonItem20";
            this.barButtonItem20.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem20_ItemClick);
            // 
            // barButtonItem21
            // 
            this.barButtonItem21.Caption = "Image Outputs";
            this.barButtonItem21.Id = 38;
            this.barButtonItem21.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem21.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem21.ImageOptions.Image")));
            this.barButtonItem21.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem21.ImageOptions.LargeImage")));
            this.barButtonItem21.Name = "barButtonItem21";
            this.barButtonItem21.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem21_ItemClick);
            // 
            // consoleOutputMenuItem
            // 
            this.consoleOutputMenuItem.Caption = "Console Output";
            this.consoleOutputMenuItem.Id = 26;
            this.consoleOutputMenuItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.consoleOutputMenuItem.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("consoleOutputMenuItem.ImageOptions.Image")));
            this.consoleOutputMenuItem.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("consoleOutputMenuItem.ImageOptions.LargeImage")));
            this.consoleOutputMenuItem.Name = "consoleOutputMenuItem";
            this.consoleOutputMenuItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.consoleOutputMenuItem_ItemClick);
            // 
            // barButtonItem89
            // 
            this.barButtonItem89.Caption = "Data Outputs";
            this.barButtonItem89.Id = 138;
            this.barButtonItem89.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem89.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem89.ImageOptions.Image")));
            this.barButtonItem89.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem89.ImageOptions.LargeImage")));
            this.barButtonItem89.Name = "barButtonItem89";
            this.barButtonItem89.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem89_ItemClick);
            // 
            // barButtonItem90
            // 
            this.barButtonItem90.Caption = "Plot Outputs";
            this.barButtonItem90.Id = 139;
            this.barButtonItem90.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem90.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem90.ImageOptions.Image")));
            this.barButtonItem90.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem90.ImageOptions.LargeImage")));
            this.barButtonItem90.Name = "barButtonItem90";
            this.barButtonItem90.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem90_ItemClick);
            // 
            // barButtonItem91
            // 
            this.barButtonItem91.Caption = "DICOM Tags";
            this.barButtonItem91.Id = 140;
            this.barButtonItem91.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem91.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem91.ImageOptions.Image")));
            this.barButtonItem91.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem91.ImageOptions.LargeImage")));
            this.barButtonItem91.Name = "barButtonItem91";
            this.barButtonItem91.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem91_ItemClick);
            // 
            // barButtonItem48
            // 
            this.barButtonItem48.Caption = "Visualizer";
            this.barButtonItem48.Id = 189;
            this.barButtonItem48.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem48.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem48.ImageOptions.Image")));
            this.barButtonItem48.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem48.ImageOptions.LargeImage")));
            this.barButtonItem48.Name = "barButtonItem48";
            this.barButtonItem48.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem48_ItemClick);
            // 
            // layoutsSubMenuItem
            // 
            this.layoutsSubMenuItem.Caption = "Layouts";
            this.layoutsSubMenuItem.Id = 299;
            this.layoutsSubMenuItem.Name = "layoutsSubMenuItem";
            // 
            // pluginMenuSubItem
            // 
            this.pluginMenuSubItem.Caption = "PLUGIN";
            this.pluginMenuSubItem.Id = 287;
            this.pluginMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.createPluginSubMenu),
                new DevExpress.XtraBars.LinkPersistInfo(this.editPluginButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importPluginsButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.pythonSettingsButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.openPluginFolderButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.refreshPluginLibButton)});
            this.pluginMenuSubItem.Name = "pluginMenuSubItem";
            // 
            // createPluginSubMenu
            // 
            this.createPluginSubMenu.Caption = "Create New Plugin";
            this.createPluginSubMenu.Id = 276;
            this.createPluginSubMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.createNewPluginButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.createNewPythonPluginButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.createNewMatlabPluginButton)});
            this.createPluginSubMenu.Name = "createPluginSubMenu";
            // 
            // createNewPluginButton
            // 
            this.createNewPluginButton.Caption = "Empty";
            this.createNewPluginButton.Id = 285;
            this.createNewPluginButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.createNewPluginButton.ImageOptions.ImageIndex = 0;
            this.createNewPluginButton.Name = "createNewPluginButton";
            this.createNewPluginButton.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.createNewPluginButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.createNewPluginButton_ItemClick);
            // 
            // createNewPythonPluginButton
            // 
            this.createNewPythonPluginButton.Caption = "Python";
            this.createNewPythonPluginButton.Id = 287;
            this.createNewPythonPluginButton.Name = "createNewPythonPluginButton";
            this.createNewPythonPluginButton.Tag = "Python";
            this.createNewPythonPluginButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.createNewPluginButton_ItemClick);
            // 
            // createNewMatlabPluginButton
            // 
            this.createNewMatlabPluginButton.Caption = "MATLAB";
            this.createNewMatlabPluginButton.Id = 288;
            this.createNewMatlabPluginButton.Name = "createNewMatlabPluginButton";
            this.createNewMatlabPluginButton.Tag = "Matlab";
            this.createNewMatlabPluginButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.createNewPluginButton_ItemClick);
            // 
            // editPluginButton
            // 
            this.editPluginButton.Caption = "Edit Plugin...";
            this.editPluginButton.Id = 292;
            this.editPluginButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.editPluginButton.ImageOptions.ImageIndex = 0;
            this.editPluginButton.Name = "editPluginButton";
            this.editPluginButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.editPluginButton_ItemClick);
            // 
            // importPluginsButton
            // 
            this.importPluginsButton.Caption = "Import Plugin File(s)...";
            this.importPluginsButton.Id = 291;
            this.importPluginsButton.Name = "importPluginsButton";
            this.importPluginsButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importPluginsButton_ItemClick);
            // 
            // pythonSettingsButton
            // 
            this.pythonSettingsButton.Caption = "Python Settings...";
            this.pythonSettingsButton.Id = 290;
            this.pythonSettingsButton.Name = "pythonSettingsButton";
            this.pythonSettingsButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.pythonSettingsButton_ItemClick);
            // 
            // openPluginFolderButton
            // 
            this.openPluginFolderButton.Caption = "Open Plugin Folder";
            this.openPluginFolderButton.Id = 288;
            this.openPluginFolderButton.Name = "openPluginFolderButton";
            this.openPluginFolderButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openPluginFolderButton_ItemClick);
            // 
            // refreshPluginLibButton
            // 
            this.refreshPluginLibButton.Caption = "Refresh Library";
            this.refreshPluginLibButton.Id = 289;
            this.refreshPluginLibButton.Name = "refreshPluginLibButton";
            this.refreshPluginLibButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.refreshPluginLibButton_ItemClick);
            // 
            // groupMenuSubItem
            // 
            this.groupMenuSubItem.Caption = "GROUP";
            this.groupMenuSubItem.Id = 118;
            this.groupMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem72),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem73),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem74),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem76),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem75)});
            this.groupMenuSubItem.Name = "groupMenuSubItem";
            // 
            // barButtonItem72
            // 
            this.barButtonItem72.Caption = "Create Group";
            this.barButtonItem72.Id = 119;
            this.barButtonItem72.Name = "barButtonItem72";
            this.barButtonItem72.ShortcutKeyDisplayString = "Ctrl+G";
            this.barButtonItem72.ShowItemShortcut = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem72.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem72_ItemClick);
            // 
            // barButtonItem73
            // 
            this.barButtonItem73.Caption = "Edit Group";
            this.barButtonItem73.Id = 120;
            this.barButtonItem73.Name = "barButtonItem73";
            this.barButtonItem73.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem73_ItemClick);
            // 
            // barButtonItem74
            // 
            this.barButtonItem74.Caption = "Add To Library";
            this.barButtonItem74.Id = 121;
            this.barButtonItem74.Name = "barButtonItem74";
            this.barButtonItem74.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem74_ItemClick);
            // 
            // barButtonItem76
            // 
            this.barButtonItem76.Caption = "Refresh Library";
            this.barButtonItem76.Id = 125;
            this.barButtonItem76.Name = "barButtonItem76";
            this.barButtonItem76.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem76_ItemClick);
            // 
            // barButtonItem75
            // 
            this.barButtonItem75.Caption = "Open Group Folder";
            this.barButtonItem75.Id = 124;
            this.barButtonItem75.Name = "barButtonItem75";
            this.barButtonItem75.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem75_ItemClick);
            // 
            // toolsMenuSubItem
            // 
            this.toolsMenuSubItem.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Left;
            this.toolsMenuSubItem.Caption = "TOOLS";
            this.toolsMenuSubItem.Id = 221;
            this.toolsMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.repeatersMenuSubItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.valueDisplaysMenuSubItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem8),
                new DevExpress.XtraBars.LinkPersistInfo(this.runProcessFilesButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.dicomFileAnonymizerButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.serviceControlButton)});
            this.toolsMenuSubItem.Name = "toolsMenuSubItem";
            // 
            // repeatersMenuSubItem
            // 
            this.repeatersMenuSubItem.Caption = "Repeaters";
            this.repeatersMenuSubItem.Id = 273;
            this.repeatersMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem2),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem1)});
            this.repeatersMenuSubItem.Name = "repeatersMenuSubItem";
            // 
            // barButtonItem2
            // 
            this.barButtonItem2.Caption = "Add Repeaters For All Outputs";
            this.barButtonItem2.Id = 223;
            this.barButtonItem2.Name = "barButtonItem2";
            this.barButtonItem2.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddRepeatersForAllItemClick);
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.Caption = "Add Repeaters For Connected Outputs";
            this.barButtonItem1.Id = 222;
            this.barButtonItem1.Name = "barButtonItem1";
            this.barButtonItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddRepeatersForConnectedItemClick);
            // 
            // valueDisplaysMenuSubItem
            // 
            this.valueDisplaysMenuSubItem.Caption = "Value Displays";
            this.valueDisplaysMenuSubItem.Id = 274;
            this.valueDisplaysMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem7),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem5)});
            this.valueDisplaysMenuSubItem.Name = "valueDisplaysMenuSubItem";
            // 
            // barButtonItem7
            // 
            this.barButtonItem7.Caption = "Add Value Display For All Values";
            this.barButtonItem7.Id = 231;
            this.barButtonItem7.Name = "barButtonItem7";
            this.barButtonItem7.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddDisplaysForAllItemClick);
            // 
            // barButtonItem5
            // 
            this.barButtonItem5.Caption = "Add Value Display For Connected Values";
            this.barButtonItem5.Id = 230;
            this.barButtonItem5.Name = "barButtonItem5";
            this.barButtonItem5.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddDisplaysForConnectedItemClick);
            // 
            // barButtonItem8
            // 
            this.barButtonItem8.Caption = "View Dicom Tags of File...";
            this.barButtonItem8.Id = 232;
            this.barButtonItem8.Name = "barButtonItem8";
            this.barButtonItem8.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem8_ItemClick);
            // 
            // runProcessFilesButton
            // 
            this.runProcessFilesButton.Caption = "Run Process Files...";
            this.runProcessFilesButton.Id = 284;
            this.runProcessFilesButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.runProcessFilesButton.ImageOptions.ImageIndex = 0;
            this.runProcessFilesButton.Name = "runProcessFilesButton";
            this.runProcessFilesButton.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.runProcessFilesButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.runProcessFilesButton_ItemClick);
            // 
            // dicomFileAnonymizerButton
            // 
            this.dicomFileAnonymizerButton.Caption = "DICOM File De-identifier";
            this.dicomFileAnonymizerButton.Id = 293;
            this.dicomFileAnonymizerButton.Name = "dicomFileAnonymizerButton";
            this.dicomFileAnonymizerButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.dicomFileAnonymizerButton_ItemClick);
            // 
            // serviceControlButton
            // 
            this.serviceControlButton.Caption = "Service Control...";
            this.serviceControlButton.Id = 297;
            this.serviceControlButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.serviceControlButton.ImageOptions.Image = global::Mice.Properties.Resources.customization_16x16;
            this.serviceControlButton.ImageOptions.LargeImage = global::Mice.Properties.Resources.customization_32x32;
            this.serviceControlButton.Name = "serviceControlButton";
            this.serviceControlButton.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.serviceControlButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.serviceConfigurationButton_ItemClick);
            // 
            // importMenuSubItem
            // 
            this.importMenuSubItem.Caption = "IMPORT";
            this.importMenuSubItem.Id = 225;
            this.importMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.importImageButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importDicomFileButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importDicomFolderButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importMHDButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importNrrdButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem9),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem16),
                new DevExpress.XtraBars.LinkPersistInfo(this.importOpenSlideButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem17),
                new DevExpress.XtraBars.LinkPersistInfo(this.importROIButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importCSVButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importMATButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importTFXButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importTFModelButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importONNXModelButton)});
            this.importMenuSubItem.Name = "importMenuSubItem";
            // 
            // importImageButton
            // 
            this.importImageButton.Caption = "Image(s) (.bmp, .jpg etc)";
            this.importImageButton.Id = 226;
            this.importImageButton.Name = "importImageButton";
            this.importImageButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importImageButton_ItemClick);
            // 
            // importDicomFileButton
            // 
            this.importDicomFileButton.Caption = "Dicom File(s)";
            this.importDicomFileButton.Id = 227;
            this.importDicomFileButton.Name = "importDicomFileButton";
            this.importDicomFileButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importDicomFileButton_ItemClick);
            // 
            // importDicomFolderButton
            // 
            this.importDicomFolderButton.Caption = "Dicom Folder";
            this.importDicomFolderButton.Id = 228;
            this.importDicomFolderButton.Name = "importDicomFolderButton";
            this.importDicomFolderButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importDicomFolderButton_ItemClick);
            // 
            // importMHDButton
            // 
            this.importMHDButton.Caption = "MHD";
            this.importMHDButton.Id = 235;
            this.importMHDButton.Name = "importMHDButton";
            this.importMHDButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importMHDButton_ItemClick);
            // 
            // importNrrdButton
            // 
            this.importNrrdButton.Caption = "Nrrd File";
            this.importNrrdButton.Id = 229;
            this.importNrrdButton.Name = "importNrrdButton";
            this.importNrrdButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importNrrdButton_ItemClick);
            // 
            // barButtonItem9
            // 
            this.barButtonItem9.Caption = "NIfTI File";
            this.barButtonItem9.Id = 233;
            this.barButtonItem9.Name = "barButtonItem9";
            this.barButtonItem9.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem9_ItemClick);
            // 
            // barButtonItem16
            // 
            this.barButtonItem16.Caption = "OME-TIFF *";
            this.barButtonItem16.Hint = "<b>Note: </b><i>Limited support, some images might not load correctly or at all.</" +
        "i>";
            this.barButtonItem16.Id = 248;
            this.barButtonItem16.Name = "barButtonItem16";
            this.barButtonItem16.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem16_ItemClick);
            // 
            // importOpenSlideButton
            // 
            this.importOpenSlideButton.Caption = "Open Slide (.ndpi, .scn, .tif etc)";
            this.importOpenSlideButton.Id = 310;
            this.importOpenSlideButton.Name = "importOpenSlideButton";
            this.importOpenSlideButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ImportOpenSlideButton_ItemClick);
            // 
            // barButtonItem17
            // 
            this.barButtonItem17.Caption = "ORA *";
            this.barButtonItem17.Hint = "<b>Note: </b><i>Limited support, some images might not load correctly or at all.</" +
        "i>";
            this.barButtonItem17.Id = 250;
            this.barButtonItem17.Name = "barButtonItem17";
            this.barButtonItem17.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem17_ItemClick);
            // 
            // importROIButton
            // 
            this.importROIButton.Caption = "ROI (.ndpa)";
            this.importROIButton.Id = 311;
            this.importROIButton.Name = "importROIButton";
            this.importROIButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importROIButton_ItemClick);
            // 
            // importCSVButton
            // 
            this.importCSVButton.Caption = "CSV";
            this.importCSVButton.Id = 281;
            this.importCSVButton.Name = "importCSVButton";
            this.importCSVButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importCSVButton_ItemClick);
            // 
            // importMATButton
            // 
            this.importMATButton.Caption = "MAT";
            this.importMATButton.Id = 302;
            this.importMATButton.Name = "importMATButton";
            this.importMATButton.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.importMATButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importMATButton_ItemClick);
            // 
            // importTFXButton
            // 
            this.importTFXButton.Caption = "Transformix Parameters";
            this.importTFXButton.Id = 294;
            this.importTFXButton.Name = "importTFXButton";
            this.importTFXButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importTFXButton_ItemClick);
            // 
            // importTFModelButton
            // 
            this.importTFModelButton.Caption = "TensorFlow Model (.pb)";
            this.importTFModelButton.Id = 305;
            this.importTFModelButton.Name = "importTFModelButton";
            this.importTFModelButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importTFModelButton_ItemClick);
            // 
            // importONNXModelButton
            // 
            this.importONNXModelButton.Caption = "ONNX Model (.onnx)";
            this.importONNXModelButton.Id = 306;
            this.importONNXModelButton.Name = "importONNXModelButton";
            this.importONNXModelButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importONNXModelButton_ItemClick);
            // 
            // barSubItem6
            // 
            this.barSubItem6.Caption = "DATABASE";
            this.barSubItem6.Id = 258;
            this.barSubItem6.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem8),
                new DevExpress.XtraBars.LinkPersistInfo(this.removeConnectionButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem7),
                new DevExpress.XtraBars.LinkPersistInfo(this.createNewDatabaseButton, true),
                new DevExpress.XtraBars.LinkPersistInfo(this.createBatchButton)});
            this.barSubItem6.Name = "barSubItem6";
            // 
            // barSubItem8
            // 
            this.barSubItem8.Caption = "Import Data";
            this.barSubItem8.Id = 263;
            this.barSubItem8.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.importNiftiButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.importFromFolder),
                new DevExpress.XtraBars.LinkPersistInfo(this.importFromExternalButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.setSeriesNamesFromFileButton)});
            this.barSubItem8.Name = "barSubItem8";
            // 
            // importNiftiButton
            // 
            this.importNiftiButton.Caption = "Import NifTI from Folder...";
            this.importNiftiButton.Id = 304;
            this.importNiftiButton.Name = "importNiftiButton";
            this.importNiftiButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importNiftiButton_ItemClick);
            // 
            // importFromFolder
            // 
            this.importFromFolder.Caption = "Import DICOM from Folder...";
            this.importFromFolder.Id = 265;
            this.importFromFolder.Name = "importFromFolder";
            this.importFromFolder.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importFromFolder_ItemClick);
            // 
            // importFromExternalButton
            // 
            this.importFromExternalButton.Caption = "Import DICOM from Database File...";
            this.importFromExternalButton.Id = 264;
            this.importFromExternalButton.Name = "importFromExternalButton";
            this.importFromExternalButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importFromExternalButton_ItemClick);
            // 
            // setSeriesNamesFromFileButton
            // 
            this.setSeriesNamesFromFileButton.Caption = "Import Series Names from Database File...";
            this.setSeriesNamesFromFileButton.Id = 271;
            this.setSeriesNamesFromFileButton.Name = "setSeriesNamesFromFileButton";
            this.setSeriesNamesFromFileButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.setSeriesNamesFromFileButton_ItemClick);
            // 
            // removeConnectionButton
            // 
            this.removeConnectionButton.Caption = "Connections";
            this.removeConnectionButton.Id = 260;
            this.removeConnectionButton.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.addExistingDatabaseFileButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.addMiqaConnectionButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem6, true)});
            this.removeConnectionButton.Name = "removeConnectionButton";
            // 
            // addExistingDatabaseFileButton
            // 
            this.addExistingDatabaseFileButton.Caption = "Add Existing Database File...";
            this.addExistingDatabaseFileButton.Id = 262;
            this.addExistingDatabaseFileButton.Name = "addExistingDatabaseFileButton";
            this.addExistingDatabaseFileButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.addExistingDatabaseFileButton_ItemClick);
            // 
            // addMiqaConnectionButton
            // 
            this.addMiqaConnectionButton.Caption = "Add MIQA Connection...";
            this.addMiqaConnectionButton.Id = 259;
            this.addMiqaConnectionButton.Name = "addMiqaConnectionButton";
            this.addMiqaConnectionButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.addMiqaConnectionButton_ItemClick);
            // 
            // barButtonItem6
            // 
            this.barButtonItem6.Caption = "Remove Current Connection";
            this.barButtonItem6.Id = 266;
            this.barButtonItem6.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem6.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem6.ImageOptions.Image")));
            this.barButtonItem6.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem6.ImageOptions.LargeImage")));
            this.barButtonItem6.Name = "barButtonItem6";
            this.barButtonItem6.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem6_ItemClick);
            // 
            // barSubItem7
            // 
            this.barSubItem7.Caption = "Maintenace";
            this.barSubItem7.Id = 268;
            this.barSubItem7.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.vacuumDatabaseButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.openDatabaseFolderButton)});
            this.barSubItem7.Name = "barSubItem7";
            // 
            // vacuumDatabaseButton
            // 
            this.vacuumDatabaseButton.Caption = "Vacuum and Reindex Database";
            this.vacuumDatabaseButton.Id = 269;
            this.vacuumDatabaseButton.Name = "vacuumDatabaseButton";
            this.vacuumDatabaseButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.vacuumDatabaseButton_ItemClick);
            // 
            // openDatabaseFolderButton
            // 
            this.openDatabaseFolderButton.Caption = "Open Database Folder";
            this.openDatabaseFolderButton.Id = 270;
            this.openDatabaseFolderButton.Name = "openDatabaseFolderButton";
            this.openDatabaseFolderButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openDatabaseFolderButton_ItemClick);
            // 
            // createNewDatabaseButton
            // 
            this.createNewDatabaseButton.Caption = "Create New Database...";
            this.createNewDatabaseButton.Id = 261;
            this.createNewDatabaseButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.createNewDatabaseButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("createNewDatabaseButton.ImageOptions.Image")));
            this.createNewDatabaseButton.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("createNewDatabaseButton.ImageOptions.LargeImage")));
            this.createNewDatabaseButton.Name = "createNewDatabaseButton";
            this.createNewDatabaseButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.createNewDatabaseButton_ItemClick);
            // 
            // createBatchButton
            // 
            this.createBatchButton.Caption = "Create Batch...";
            this.createBatchButton.Id = 272;
            this.createBatchButton.Name = "createBatchButton";
            this.createBatchButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.createBatchButton_ItemClick);
            // 
            // helpMenuSubItem
            // 
            this.helpMenuSubItem.Caption = "HELP";
            this.helpMenuSubItem.Id = 96;
            this.helpMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.licenseSubMenu),
                new DevExpress.XtraBars.LinkPersistInfo(this.openManualMenuItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.contactUsButton, true),
                new DevExpress.XtraBars.LinkPersistInfo(this.onlineDocumentationButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.changelogButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.openTwitterButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem56, true),
                new DevExpress.XtraBars.LinkPersistInfo(this.openExampleMenu)});
            this.helpMenuSubItem.Name = "helpMenuSubItem";
            this.helpMenuSubItem.Popup += new System.EventHandler(this.helpMenuSubItem_Popup);
            // 
            // licenseSubMenu
            // 
            this.licenseSubMenu.Caption = "License";
            this.licenseSubMenu.Id = 298;
            this.licenseSubMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.changeLicenseKeyButton, true),
                new DevExpress.XtraBars.LinkPersistInfo(this.createLicenseAccountButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.viewLicenseKeysButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.deactivateLicense)});
            this.licenseSubMenu.Name = "licenseSubMenu";
            // 
            // changeLicenseKeyButton
            // 
            this.changeLicenseKeyButton.Caption = "Activate/Change Key...";
            this.changeLicenseKeyButton.Id = 286;
            this.changeLicenseKeyButton.Name = "changeLicenseKeyButton";
            this.changeLicenseKeyButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.changeLicenseKeyButton_ItemClick);
            // 
            // createLicenseAccountButton
            // 
            this.createLicenseAccountButton.Caption = "Create License Account...";
            this.createLicenseAccountButton.Id = 268;
            this.createLicenseAccountButton.Name = "createLicenseAccountButton";
            this.createLicenseAccountButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.CreateLicenseAccountButton_ItemClick);
            // 
            // viewLicenseKeysButton
            // 
            this.viewLicenseKeysButton.Caption = "View My License Keys...";
            this.viewLicenseKeysButton.Id = 267;
            this.viewLicenseKeysButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.viewLicenseKeysButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("viewLicenseKeysButton.ImageOptions.Image")));
            this.viewLicenseKeysButton.Name = "viewLicenseKeysButton";
            this.viewLicenseKeysButton.Tag = "https://license.vendor.example";
            this.viewLicenseKeysButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.OpenUrl);
            // 
            // deactivateLicense
            // 
            this.deactivateLicense.Caption = "Deactivate";
            this.deactivateLicense.Id = 299;
            this.deactivateLicense.Name = "deactivateLicense";
            this.deactivateLicense.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.deactivateLicense_ItemClick);
            // 
            // openManualMenuItem
            // 
            this.openManualMenuItem.Caption = "User Manual";
            this.openManualMenuItem.Id = 280;
            this.openManualMenuItem.Name = "openManualMenuItem";
            this.openManualMenuItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openManualMenuItem_ItemClick);
            // 
            // contactUsButton
            // 
            this.contactUsButton.Caption = "Contact Us";
            this.contactUsButton.Id = 271;
            this.contactUsButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.contactUsButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("contactUsButton.ImageOptions.Image")));
            this.contactUsButton.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("contactUsButton.ImageOptions.LargeImage")));
            this.contactUsButton.Name = "contactUsButton";
            this.contactUsButton.Tag = "https://service.vendor.example/?t=contact";
            this.contactUsButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.OpenUrl);
            // 
            // onlineDocumentationButton
            // 
            this.onlineDocumentationButton.Caption = "Documentation";
            this.onlineDocumentationButton.Id = 273;
            this.onlineDocumentationButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.onlineDocumentationButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("onlineDocumentationButton.ImageOptions.Image")));
            this.onlineDocumentationButton.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("onlineDocumentationButton.ImageOptions.LargeImage")));
            this.onlineDocumentationButton.Name = "onlineDocumentationButton";
            this.onlineDocumentationButton.Tag = "https://docs.vendor.example/";
            this.onlineDocumentationButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.OpenUrl);
            // 
            // changelogButton
            // 
            this.changelogButton.Caption = "Changelog";
            this.changelogButton.Id = 274;
            this.changelogButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.changelogButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("changelogButton.ImageOptions.Image")));
            this.changelogButton.Name = "changelogButton";
            this.changelogButton.Tag = "https://docs.vendor.example/changelog.2021.1.0.html";
            this.changelogButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.OpenUrl);
            // 
            // openTwitterButton
            // 
            this.openTwitterButton.Caption = "MICE Toolkit on Twitter";
            this.openTwitterButton.Id = 275;
            this.openTwitterButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.openTwitterButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("openTwitterButton.ImageOptions.Image")));
            this.openTwitterButton.Name = "openTwitterButton";
            this.openTwitterButton.Tag = "https://twitter.com/ExampleVendor";
            this.openTwitterButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.OpenUrl);
            // 
            // barButtonItem56
            // 
            this.barButtonItem56.Caption = "About";
            this.barButtonItem56.Id = 97;
            this.barButtonItem56.Name = "barButtonItem56";
            this.barButtonItem56.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem56_ItemClick);
            // 
            // openExampleMenu
            // 
            this.openExampleMenu.Caption = "Examples";
            this.openExampleMenu.Enabled = false;
            this.openExampleMenu.Id = 207;
            this.openExampleMenu.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.openExampleMenu.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("openExampleMenu.ImageOptions.Image")));
            this.openExampleMenu.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("openExampleMenu.ImageOptions.LargeImage")));
            this.openExampleMenu.Name = "openExampleMenu";
            this.openExampleMenu.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // developerMenuSubItem
            // 
            this.developerMenuSubItem.Caption = "DEVELOPER";
            this.developerMenuSubItem.Id = 307;
            this.developerMenuSubItem.ItemAppearance.Normal.BackColor = System.Drawing.Color.Green;
            this.developerMenuSubItem.ItemAppearance.Normal.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.developerMenuSubItem.ItemAppearance.Normal.Options.UseBackColor = true;
            this.developerMenuSubItem.ItemAppearance.Normal.Options.UseFont = true;
            this.developerMenuSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.exportNodeDescriptionsButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.saveAPIbutton),
                new DevExpress.XtraBars.LinkPersistInfo(this.documentationSubMenu),
                new DevExpress.XtraBars.LinkPersistInfo(this.genImageTestsButton)});
            this.developerMenuSubItem.Name = "developerMenuSubItem";
            this.developerMenuSubItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // exportNodeDescriptionsButton
            // 
            this.exportNodeDescriptionsButton.Caption = "Export Node Descriptions...";
            this.exportNodeDescriptionsButton.Id = 308;
            this.exportNodeDescriptionsButton.Name = "exportNodeDescriptionsButton";
            this.exportNodeDescriptionsButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ExportNodeDescriptionsButton_ItemClick);
            // 
            // saveAPIbutton
            // 
            this.saveAPIbutton.Caption = "Save Process Generation API...";
            this.saveAPIbutton.Id = 289;
            this.saveAPIbutton.Name = "saveAPIbutton";
            this.saveAPIbutton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.saveAPIbutton_ItemClick);
            // 
            // documentationSubMenu
            // 
            this.documentationSubMenu.Caption = "Documentation";
            this.documentationSubMenu.Id = 295;
            this.documentationSubMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.exportNodeMD),
                new DevExpress.XtraBars.LinkPersistInfo(this.editNodeHelpButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.generatenNodeTemplateButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.checkNodeSettingsButton)});
            this.documentationSubMenu.Name = "documentationSubMenu";
            // 
            // exportNodeMD
            // 
            this.exportNodeMD.Caption = "Add nodes to doc project";
            this.exportNodeMD.Id = 269;
            this.exportNodeMD.Name = "exportNodeMD";
            this.exportNodeMD.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ExportNodeMD_ItemClick);
            // 
            // editNodeHelpButton
            // 
            this.editNodeHelpButton.Caption = "Edit Node Help...";
            this.editNodeHelpButton.Id = 272;
            this.editNodeHelpButton.Name = "editNodeHelpButton";
            this.editNodeHelpButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.EditNodeHelpButton_ItemClick);
            // 
            // generatenNodeTemplateButton
            // 
            this.generatenNodeTemplateButton.Caption = "Generate Node Template...";
            this.generatenNodeTemplateButton.Id = 296;
            this.generatenNodeTemplateButton.Name = "generatenNodeTemplateButton";
            this.generatenNodeTemplateButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.generatenNodeTemplateButton_ItemClick);
            // 
            // checkNodeSettingsButton
            // 
            this.checkNodeSettingsButton.Caption = "Check Node Setting Documentation...";
            this.checkNodeSettingsButton.Id = 306;
            this.checkNodeSettingsButton.Name = "checkNodeSettingsButton";
            this.checkNodeSettingsButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.checkNodeSettingsButton_ItemClick);
            // 
            // genImageTestsButton
            // 
            this.genImageTestsButton.Caption = "Generate Image Tests...";
            this.genImageTestsButton.Id = 298;
            this.genImageTestsButton.Name = "genImageTestsButton";
            this.genImageTestsButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.genImageTestsButton_ItemClick);
            // 
            // repeatersSubItem
            // 
            this.repeatersSubItem.Caption = "Repeaters";
            this.repeatersSubItem.Id = 242;
            this.repeatersSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem10),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem12)});
            this.repeatersSubItem.Name = "repeatersSubItem";
            // 
            // barButtonItem10
            // 
            this.barButtonItem10.Caption = "Add Repeaters For All Outputs";
            this.barButtonItem10.Id = 244;
            this.barButtonItem10.Name = "barButtonItem10";
            this.barButtonItem10.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddRepeatersForAllItemClick);
            // 
            // barButtonItem12
            // 
            this.barButtonItem12.Caption = "Add Repeaters For Connected Outputs";
            this.barButtonItem12.Id = 245;
            this.barButtonItem12.Name = "barButtonItem12";
            this.barButtonItem12.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.AddRepeatersForConnectedItemClick);
            // 
            // groupSubItem
            // 
            this.groupSubItem.Caption = "Group";
            this.groupSubItem.Id = 251;
            this.groupSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem18),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem22),
                new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem23)});
            this.groupSubItem.Name = "groupSubItem";
            // 
            // barButtonItem18
            // 
            this.barButtonItem18.Caption = "Create Group";
            this.barButtonItem18.Id = 252;
            this.barButtonItem18.Name = "barButtonItem18";
            this.barButtonItem18.ShortcutKeyDisplayString = "Ctrl+G";
            this.barButtonItem18.ShowItemShortcut = DevExpress.Utils.DefaultBoolean.True;
            this.barButtonItem18.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem72_ItemClick);
            // 
            // barButtonItem22
            // 
            this.barButtonItem22.Caption = "Edit Group";
            this.barButtonItem22.Id = 253;
            this.barButtonItem22.Name = "barButtonItem22";
            this.barButtonItem22.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem73_ItemClick);
            // 
            // barButtonItem23
            // 
            this.barButtonItem23.Caption = "Add to Library";
            this.barButtonItem23.Id = 254;
            this.barButtonItem23.Name = "barButtonItem23";
            this.barButtonItem23.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem74_ItemClick);
            // 
            // invalidateNodeButton
            // 
            this.invalidateNodeButton.Caption = "Reset Node(s)";
            this.invalidateNodeButton.Id = 295;
            this.invalidateNodeButton.Name = "invalidateNodeButton";
            this.invalidateNodeButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.invalidateNodeButton_ItemClick);
            // 
            // togglePluginDebugButton
            // 
            this.togglePluginDebugButton.Caption = "Toggle Interactive Mode";
            this.togglePluginDebugButton.Id = 296;
            this.togglePluginDebugButton.Name = "togglePluginDebugButton";
            this.togglePluginDebugButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.togglePluginDebugButton_ItemClick);
            // 
            // pluginsSubItem
            // 
            this.pluginsSubItem.Caption = "Plugin(s)";
            this.pluginsSubItem.Id = 297;
            this.pluginsSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.togglePluginDebugButton)});
            this.pluginsSubItem.Name = "pluginsSubItem";
            // 
            // dockPanel4
            // 
            this.dockPanel4.Dock = DevExpress.XtraBars.Docking.DockingStyle.Float;
            this.dockPanel4.ID = new System.Guid("055634e7-6aed-4496-96dd-4d1582f1151f");
            this.dockPanel4.Location = new System.Drawing.Point(0, 0);
            this.dockPanel4.Name = "dockPanel4";
            this.dockPanel4.Size = new System.Drawing.Size(200, 200);
            // 
            // processPanelPopupMenu
            // 
            this.processPanelPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.visualizeInBarSubItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.invalidateNodeButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.valueDisplaysSubItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.pluginsSubItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.repeatersSubItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.groupSubItem)});
            this.processPanelPopupMenu.Manager = this.barManager;
            this.processPanelPopupMenu.Name = "processPanelPopupMenu";
            // 
            // toolbarFormControl
            // 
            this.toolbarFormControl.Location = new System.Drawing.Point(0, 0);
            this.toolbarFormControl.Manager = this.toolbarFormManager;
            this.toolbarFormControl.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.toolbarFormControl.Name = "toolbarFormControl";
            this.toolbarFormControl.Size = new System.Drawing.Size(1062, 40);
            this.toolbarFormControl.TabIndex = 12;
            this.toolbarFormControl.TabStop = false;
            this.toolbarFormControl.TitleItemLinks.Add(this.logoDviewButtonItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.fileMenuSubItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.viewMenuSubItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.pluginMenuSubItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.groupMenuSubItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.toolsMenuSubItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.importMenuSubItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.barSubItem6);
            this.toolbarFormControl.TitleItemLinks.Add(this.helpMenuSubItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.developerMenuSubItem);
            this.toolbarFormControl.TitleItemLinks.Add(this.getPremiumButton);
            this.toolbarFormControl.TitleItemLinks.Add(this.searchEditItem);
            this.toolbarFormControl.ToolbarForm = this;
            // 
            // toolbarFormManager
            // 
            this.toolbarFormManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
                this.mainStatusBar,
                this.nodesBar,
                this.nodesUtilityBar,
                this.alignmentBar,
                this.editBar});
            this.toolbarFormManager.DockControls.Add(this.barDockControl1);
            this.toolbarFormManager.DockControls.Add(this.barDockControl2);
            this.toolbarFormManager.DockControls.Add(this.barDockControl3);
            this.toolbarFormManager.DockControls.Add(this.barDockControl4);
            this.toolbarFormManager.Form = this;
            this.toolbarFormManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
                this.fileMenuSubItem,
                this.openButtonItem,
                this.exitButtonItem,
                this.barButtonItem4,
                this.viewMenuSubItem,
                this.consoleOutputMenuItem,
                this.barButtonItem11,
                this.barButtonItem20,
                this.barButtonItem21,
                this.barButtonItem24,
                this.helpMenuSubItem,
                this.barButtonItem56,
                this.repeatersMenu,
                this.barButtonItem67,
                this.barButtonItem68,
                this.barButtonItem69,
                this.barButtonItem70,
                this.barButtonItem71,
                this.groupMenuSubItem,
                this.barButtonItem72,
                this.barButtonItem73,
                this.barButtonItem74,
                this.barGroupLibrary,
                this.barButtonItem75,
                this.barButtonItem76,
                this.barButtonItem80,
                this.barButtonItem81,
                this.barButtonItem82,
                this.barButtonItem83,
                this.barButtonItem89,
                this.barButtonItem90,
                this.barButtonItem91,
                this.barButtonItem48,
                this.barSubItem25,
                this.barButtonItem65,
                this.barButtonItem97,
                this.barButtonItem98,
                this.openExampleMenu,
                this.toolsMenuSubItem,
                this.barButtonItem1,
                this.barButtonItem2,
                this.importMenuSubItem,
                this.importImageButton,
                this.importDicomFileButton,
                this.importDicomFolderButton,
                this.importNrrdButton,
                this.barButtonItem5,
                this.barButtonItem7,
                this.barButtonItem8,
                this.barButtonItem9,
                this.importMHDButton,
                this.saveButton,
                this.undoButton,
                this.redoButton,
                this.clearDataButton,
                this.repeatersSubItem,
                this.valueDisplaysSubItem,
                this.barButtonItem10,
                this.barButtonItem12,
                this.barButtonItem13,
                this.barButtonItem14,
                this.barButtonItem16,
                this.screenShotButtonItem,
                this.barButtonItem17,
                this.groupSubItem,
                this.barButtonItem18,
                this.barButtonItem22,
                this.barButtonItem23,
                this.barSubItem6,
                this.addMiqaConnectionButton,
                this.removeConnectionButton,
                this.createNewDatabaseButton,
                this.addExistingDatabaseFileButton,
                this.barSubItem8,
                this.importFromExternalButton,
                this.importFromFolder,
                this.barButtonItem6,
                this.barSubItem7,
                this.vacuumDatabaseButton,
                this.openDatabaseFolderButton,
                this.setSeriesNamesFromFileButton,
                this.createBatchButton,
                this.repeatersMenuSubItem,
                this.valueDisplaysMenuSubItem,
                this.openManualMenuItem,
                this.importCSVButton,
                this.runProcessFilesButton,
                this.createNewPluginButton,
                this.changeLicenseKeyButton,
                this.pluginMenuSubItem,
                this.openPluginFolderButton,
                this.refreshPluginLibButton,
                this.pythonSettingsButton,
                this.importPluginsButton,
                this.editPluginButton,
                this.dicomFileAnonymizerButton,
                this.importTFXButton,
                this.invalidateNodeButton,
                this.togglePluginDebugButton,
                this.pluginsSubItem,
                this.licenseSubMenu,
                this.deactivateLicense,
                this.developerMenuSubItem,
                this.exportNodeDescriptionsButton,
                this.importOpenSlideButton,
                this.importROIButton,
                this.statusLabelItem,
                this.cpuUsageItem,
                this.memUsageItem,
                this.nodeCountItem,
                this.viewLicenseKeysButton,
                this.createLicenseAccountButton,
                this.exportNodeMD,
                this.getPremiumButton,
                this.contactUsButton,
                this.editNodeHelpButton,
                this.onlineDocumentationButton,
                this.changelogButton,
                this.openTwitterButton,
                this.createPluginSubMenu,
                this.createNewPythonPluginButton,
                this.createNewMatlabPluginButton,
                this.saveAPIbutton,
                this.searchEditItem,
                this.addTagExportButton,
                this.addTagExportImageButton,
                this.documentationSubMenu,
                this.generatenNodeTemplateButton,
                this.serviceControlButton,
                this.genImageTestsButton,
                this.layoutsSubMenuItem,
                this.importMATButton,
                this.logoDviewButtonItem,
                this.importNiftiButton,
                this.importTFModelButton,
                this.importONNXModelButton,
                this.checkNodeSettingsButton});
            this.toolbarFormManager.MaxItemId = 307;
            this.toolbarFormManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
                this.repositoryItemProgressBar1,
                this.searchLookupEdit});
            this.toolbarFormManager.StatusBar = this.mainStatusBar;
            // 
            // mainStatusBar
            // 
            this.mainStatusBar.BarAppearance.Normal.Font = new System.Drawing.Font("Segoe UI Semibold", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainStatusBar.BarAppearance.Normal.Options.UseFont = true;
            this.mainStatusBar.BarItemVertIndent = 0;
            this.mainStatusBar.BarName = "Status Bar";
            this.mainStatusBar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.mainStatusBar.DockCol = 0;
            this.mainStatusBar.DockRow = 0;
            this.mainStatusBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.mainStatusBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.statusLabelItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.nodeCountItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.cpuUsageItem),
                new DevExpress.XtraBars.LinkPersistInfo(this.memUsageItem)});
            this.mainStatusBar.OptionsBar.AllowQuickCustomization = false;
            this.mainStatusBar.OptionsBar.DrawDragBorder = false;
            this.mainStatusBar.OptionsBar.UseWholeRow = true;
            this.mainStatusBar.Text = "mainStatusBar";
            // 
            // statusLabelItem
            // 
            this.statusLabelItem.Border = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.statusLabelItem.Caption = "Ready";
            this.statusLabelItem.Id = 258;
            this.statusLabelItem.LeftIndent = 5;
            this.statusLabelItem.Name = "statusLabelItem";
            this.statusLabelItem.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // nodeCountItem
            // 
            this.nodeCountItem.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.nodeCountItem.Border = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.nodeCountItem.Caption = "N: 0";
            this.nodeCountItem.Description = "Node Count";
            this.nodeCountItem.Id = 264;
            this.nodeCountItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.False;
            this.nodeCountItem.Name = "nodeCountItem";
            this.nodeCountItem.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.nodeCountItem.RightIndent = 20;
            // 
            // cpuUsageItem
            // 
            this.cpuUsageItem.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.cpuUsageItem.Border = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.cpuUsageItem.Caption = "CPU: 0 %";
            this.cpuUsageItem.Description = "CPU Usage";
            this.cpuUsageItem.Id = 260;
            this.cpuUsageItem.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.False;
            this.cpuUsageItem.Name = "cpuUsageItem";
            this.cpuUsageItem.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // memUsageItem
            // 
            this.memUsageItem.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.memUsageItem.Border = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.memUsageItem.Caption = "MEM: 0.0 GB";
            this.memUsageItem.Id = 262;
            this.memUsageItem.Name = "memUsageItem";
            this.memUsageItem.RightIndent = 5;
            // 
            // barDockControl1
            // 
            this.barDockControl1.CausesValidation = false;
            this.barDockControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControl1.Location = new System.Drawing.Point(0, 40);
            this.barDockControl1.Manager = this.toolbarFormManager;
            this.barDockControl1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.barDockControl1.Size = new System.Drawing.Size(1062, 0);
            // 
            // barDockControl2
            // 
            this.barDockControl2.CausesValidation = false;
            this.barDockControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControl2.Location = new System.Drawing.Point(0, 700);
            this.barDockControl2.Manager = this.toolbarFormManager;
            this.barDockControl2.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.barDockControl2.Size = new System.Drawing.Size(1062, 22);
            // 
            // barDockControl3
            // 
            this.barDockControl3.CausesValidation = false;
            this.barDockControl3.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControl3.Location = new System.Drawing.Point(0, 40);
            this.barDockControl3.Manager = this.toolbarFormManager;
            this.barDockControl3.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.barDockControl3.Size = new System.Drawing.Size(0, 660);
            // 
            // barDockControl4
            // 
            this.barDockControl4.CausesValidation = false;
            this.barDockControl4.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControl4.Location = new System.Drawing.Point(1062, 40);
            this.barDockControl4.Manager = this.toolbarFormManager;
            this.barDockControl4.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.barDockControl4.Size = new System.Drawing.Size(0, 660);
            // 
            // getPremiumButton
            // 
            this.getPremiumButton.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.getPremiumButton.Caption = "GET PREMIUM";
            this.getPremiumButton.Description = "Click here to request a permium license for MICE Toolkit.";
            this.getPremiumButton.Hint = "Click here to request a permium license for MICE Toolkit.";
            this.getPremiumButton.Id = 270;
            this.getPremiumButton.ItemAppearance.Normal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.getPremiumButton.ItemAppearance.Normal.Options.UseBackColor = true;
            this.getPremiumButton.Name = "getPremiumButton";
            toolTipTitleItem1.Text = "Get Premium License";
            toolTipItem1.LeftIndent = 6;
            toolTipItem1.Text = "Click here to request a permium license for MICE Toolkit.";
            superToolTip1.Items.Add(toolTipTitleItem1);
            superToolTip1.Items.Add(toolTipItem1);
            this.getPremiumButton.SuperTip = superToolTip1;
            this.getPremiumButton.Tag = "https://service.vendor.example/?t=premium";
            this.getPremiumButton.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.getPremiumButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.OpenUrl);
            // 
            // searchEditItem
            // 
            this.searchEditItem.Caption = "Find Node";
            this.searchEditItem.Edit = this.searchLookupEdit;
            this.searchEditItem.Id = 292;
            this.searchEditItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F));
            this.searchEditItem.Name = "searchEditItem";
            this.searchEditItem.ShortcutKeyDisplayString = "Ctrl+F";
            this.searchEditItem.ShowItemShortcut = DevExpress.Utils.DefaultBoolean.True;
            this.searchEditItem.Size = new System.Drawing.Size(180, 0);
            this.searchEditItem.EditValueChanged += new System.EventHandler(this.searchEditItem_EditValueChanged);
            // 
            // searchLookupEdit
            // 
            this.searchLookupEdit.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.searchLookupEdit.Appearance.Options.UseFont = true;
            this.searchLookupEdit.AutoHeight = false;
            editorButtonImageOptions1.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            editorButtonImageOptions1.Location = DevExpress.XtraEditors.ImageLocation.TopRight;
            this.searchLookupEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Plus, "", -1, true, true, false, editorButtonImageOptions1, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1, serializableAppearanceObject2, serializableAppearanceObject3, serializableAppearanceObject4, "", null, null, DevExpress.Utils.ToolTipAnchor.Default)});
            this.searchLookupEdit.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.searchLookupEdit.Name = "searchLookupEdit";
            this.searchLookupEdit.NullText = "";
            this.searchLookupEdit.NullValuePrompt = "Find Node (Ctrl+F)";
            this.searchLookupEdit.PopupFormMinSize = new System.Drawing.Size(350, 370);
            this.searchLookupEdit.PopupFormSize = new System.Drawing.Size(350, 370);
            this.searchLookupEdit.PopupView = this.searchTileView;
            this.searchLookupEdit.SearchMode = DevExpress.XtraEditors.Repository.GridLookUpSearchMode.AutoSuggest;
            this.searchLookupEdit.ShowDropDown = DevExpress.XtraEditors.Controls.ShowDropDown.SingleClick;
            this.searchLookupEdit.ViewType = DevExpress.XtraEditors.Repository.GridLookUpViewType.TileView;
            this.searchLookupEdit.AutoSuggest += new DevExpress.XtraEditors.Controls.LookUpEditAutoSuggestEventHandler(this.searchLookupEdit_AutoSuggest);
            // 
            // searchTileView
            // 
            this.searchTileView.ActiveFilterEnabled = false;
            this.searchTileView.Appearance.ItemFocused.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.searchTileView.Appearance.ItemFocused.Options.UseBackColor = true;
            this.searchTileView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
                this.nameColumn,
                this.descColumn,
                this.menuPathColumn,
                this.nodeTypeColumn});
            this.searchTileView.Name = "searchTileView";
            this.searchTileView.OptionsBehavior.AllowMousePanning = false;
            this.searchTileView.OptionsBehavior.AllowSmoothScrolling = true;
            this.searchTileView.OptionsTiles.AllowPressAnimation = false;
            this.searchTileView.OptionsTiles.ItemSize = new System.Drawing.Size(248, 86);
            this.searchTileView.OptionsTiles.LayoutMode = DevExpress.XtraGrid.Views.Tile.TileViewLayoutMode.Simple;
            this.searchTileView.OptionsTiles.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.searchTileView.OptionsTiles.Padding = new System.Windows.Forms.Padding(0);
            tableColumnDefinition1.Length.Value = 175D;
            searchTileViewFavTemplate.Columns.Add(tableColumnDefinition1);
            tileViewItemElement1.Appearance.Normal.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tileViewItemElement1.Appearance.Normal.Options.UseFont = true;
            tileViewItemElement1.Appearance.Selected.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
            tileViewItemElement1.Appearance.Selected.Options.UseForeColor = true;
            tileViewItemElement1.Column = this.nameColumn;
            tileViewItemElement1.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("resource.Image")));
            tileViewItemElement1.ImageOptions.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            tileViewItemElement1.ImageOptions.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.NoScale;
            tileViewItemElement1.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.TileControlImageToTextAlignment.Left;
            tileViewItemElement1.ImageOptions.ImageToTextIndent = 3;
            tileViewItemElement1.Text = "nameColumn";
            tileViewItemElement1.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleLeft;
            tileViewItemElement2.Appearance.Normal.Options.UseTextOptions = true;
            tileViewItemElement2.Appearance.Normal.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            tileViewItemElement2.Column = this.descColumn;
            tileViewItemElement2.ImageOptions.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            tileViewItemElement2.ImageOptions.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.Squeeze;
            tileViewItemElement2.RowIndex = 2;
            tileViewItemElement2.Text = "descColumn";
            tileViewItemElement2.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            tileViewItemElement2.TextLocation = new System.Drawing.Point(2, 0);
            tileViewItemElement3.Appearance.Normal.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tileViewItemElement3.Appearance.Normal.ForeColor = System.Drawing.Color.LightGreen;
            tileViewItemElement3.Appearance.Normal.Options.UseFont = true;
            tileViewItemElement3.Appearance.Normal.Options.UseForeColor = true;
            tileViewItemElement3.Column = this.menuPathColumn;
            tileViewItemElement3.ImageOptions.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            tileViewItemElement3.ImageOptions.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.Squeeze;
            tileViewItemElement3.RowIndex = 1;
            tileViewItemElement3.Text = "classNameColumn";
            tileViewItemElement3.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            tileViewItemElement3.TextLocation = new System.Drawing.Point(2, 0);
            tileViewItemElement4.Appearance.Normal.Font = new System.Drawing.Font("Segoe UI Semibold", 6.75F, System.Drawing.FontStyle.Bold);
            tileViewItemElement4.Appearance.Normal.ForeColor = System.Drawing.Color.Silver;
            tileViewItemElement4.Appearance.Normal.Options.UseFont = true;
            tileViewItemElement4.Appearance.Normal.Options.UseForeColor = true;
            tileViewItemElement4.Column = this.nodeTypeColumn;
            tileViewItemElement4.ImageOptions.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            tileViewItemElement4.ImageOptions.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.Squeeze;
            tileViewItemElement4.Text = "nodeTypeColumn";
            tileViewItemElement4.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopRight;
            searchTileViewFavTemplate.Elements.Add(tileViewItemElement1);
            searchTileViewFavTemplate.Elements.Add(tileViewItemElement2);
            searchTileViewFavTemplate.Elements.Add(tileViewItemElement3);
            searchTileViewFavTemplate.Elements.Add(tileViewItemElement4);
            searchTileViewFavTemplate.Name = "FavTemplate";
            tableRowDefinition1.Length.Value = 16D;
            tableRowDefinition2.Length.Value = 15D;
            tableRowDefinition3.Length.Value = 39D;
            searchTileViewFavTemplate.Rows.Add(tableRowDefinition1);
            searchTileViewFavTemplate.Rows.Add(tableRowDefinition2);
            searchTileViewFavTemplate.Rows.Add(tableRowDefinition3);
            this.searchTileView.Templates.Add(searchTileViewFavTemplate);
            tableColumnDefinition2.Length.Value = 175D;
            this.searchTileView.TileColumns.Add(tableColumnDefinition2);
            tableRowDefinition4.Length.Value = 16D;
            tableRowDefinition5.Length.Value = 15D;
            tableRowDefinition6.Length.Value = 39D;
            this.searchTileView.TileRows.Add(tableRowDefinition4);
            this.searchTileView.TileRows.Add(tableRowDefinition5);
            this.searchTileView.TileRows.Add(tableRowDefinition6);
            searchTileViewFavTemplate_ElementNameColumn.Appearance.Normal.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            searchTileViewFavTemplate_ElementNameColumn.Appearance.Normal.Options.UseFont = true;
            searchTileViewFavTemplate_ElementNameColumn.Appearance.Selected.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
            searchTileViewFavTemplate_ElementNameColumn.Appearance.Selected.Options.UseForeColor = true;
            searchTileViewFavTemplate_ElementNameColumn.Column = this.nameColumn;
            searchTileViewFavTemplate_ElementNameColumn.ImageOptions.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            searchTileViewFavTemplate_ElementNameColumn.ImageOptions.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.Squeeze;
            searchTileViewFavTemplate_ElementNameColumn.Text = "nameColumn";
            searchTileViewFavTemplate_ElementNameColumn.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            searchTileViewFavTemplate_ElementDescColumn.Appearance.Normal.Options.UseTextOptions = true;
            searchTileViewFavTemplate_ElementDescColumn.Appearance.Normal.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            searchTileViewFavTemplate_ElementDescColumn.Column = this.descColumn;
            searchTileViewFavTemplate_ElementDescColumn.ImageOptions.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            searchTileViewFavTemplate_ElementDescColumn.ImageOptions.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.Squeeze;
            searchTileViewFavTemplate_ElementDescColumn.RowIndex = 2;
            searchTileViewFavTemplate_ElementDescColumn.Text = "descColumn";
            searchTileViewFavTemplate_ElementDescColumn.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            searchTileViewFavTemplate_ElementDescColumn.TextLocation = new System.Drawing.Point(2, 0);
            searchTileViewFavTemplate_ElementMenuPathColumn.Appearance.Normal.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            searchTileViewFavTemplate_ElementMenuPathColumn.Appearance.Normal.ForeColor = System.Drawing.Color.LightGreen;
            searchTileViewFavTemplate_ElementMenuPathColumn.Appearance.Normal.Options.UseFont = true;
            searchTileViewFavTemplate_ElementMenuPathColumn.Appearance.Normal.Options.UseForeColor = true;
            searchTileViewFavTemplate_ElementMenuPathColumn.Column = this.menuPathColumn;
            searchTileViewFavTemplate_ElementMenuPathColumn.ImageOptions.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            searchTileViewFavTemplate_ElementMenuPathColumn.ImageOptions.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.Squeeze;
            searchTileViewFavTemplate_ElementMenuPathColumn.RowIndex = 1;
            searchTileViewFavTemplate_ElementMenuPathColumn.Text = "classNameColumn";
            searchTileViewFavTemplate_ElementMenuPathColumn.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            searchTileViewFavTemplate_ElementMenuPathColumn.TextLocation = new System.Drawing.Point(2, 0);
            searchTileViewFavTemplate_ElementNodeTypeColumn.Appearance.Normal.Font = new System.Drawing.Font("Segoe UI Semibold", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            searchTileViewFavTemplate_ElementNodeTypeColumn.Appearance.Normal.ForeColor = System.Drawing.Color.Silver;
            searchTileViewFavTemplate_ElementNodeTypeColumn.Appearance.Normal.Options.UseFont = true;
            searchTileViewFavTemplate_ElementNodeTypeColumn.Appearance.Normal.Options.UseForeColor = true;
            searchTileViewFavTemplate_ElementNodeTypeColumn.Column = this.nodeTypeColumn;
            searchTileViewFavTemplate_ElementNodeTypeColumn.Text = "nodeTypeColumn";
            searchTileViewFavTemplate_ElementNodeTypeColumn.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopRight;
            this.searchTileView.TileTemplate.Add(searchTileViewFavTemplate_ElementNameColumn);
            this.searchTileView.TileTemplate.Add(searchTileViewFavTemplate_ElementDescColumn);
            this.searchTileView.TileTemplate.Add(searchTileViewFavTemplate_ElementMenuPathColumn);
            this.searchTileView.TileTemplate.Add(searchTileViewFavTemplate_ElementNodeTypeColumn);
            this.searchTileView.CustomItemTemplate += new DevExpress.XtraGrid.Views.Tile.TileViewCustomItemTemplateEventHandler(this.searchTileView_CustomItemTemplate);
            // 
            // logoDviewButtonItem
            // 
            this.logoDviewButtonItem.Id = 303;
            this.logoDviewButtonItem.ImageOptions.Image = global::Mice.Properties.Resources.dViewerS6Logo;
            this.logoDviewButtonItem.Name = "logoDviewButtonItem";
            this.logoDviewButtonItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // repositoryItemProgressBar1
            // 
            this.repositoryItemProgressBar1.Name = "repositoryItemProgressBar1";
            // 
            // documentManager
            // 
            this.documentManager.ContainerControl = this;
            this.documentManager.MenuManager = this.barManager;
            this.documentManager.View = this.processView;
            this.documentManager.ViewCollection.AddRange(new DevExpress.XtraBars.Docking2010.Views.BaseView[] {
                this.processView});
            // 
            // processView
            // 
            this.processView.AppearancePage.HeaderActive.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.processView.AppearancePage.HeaderActive.Options.UseFont = true;
            this.processView.AppearancePage.HeaderSelected.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.processView.AppearancePage.HeaderSelected.Options.UseFont = true;
            this.processView.DocumentGroupProperties.CustomHeaderButtons.AddRange(new DevExpress.XtraTab.Buttons.CustomHeaderButton[] {
                new DevExpress.XtraTab.Buttons.CustomHeaderButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Left, "Add New Process", -1, true, true, editorButtonImageOptions2, serializableAppearanceObject5, "", null, null)});
            this.processView.CustomHeaderButtonClick += new DevExpress.XtraBars.Docking2010.Views.CustomHeaderButtonEventHandler(this.processViewCustomHeaderButtonClick);
            // 
            // dockManager
            // 
            this.dockManager.Form = this;
            this.dockManager.HiddenPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
                this.consoleOutputDockPanel,
                this.metadataDockPanel});
            this.dockManager.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
                this.databaseDockPanel,
                this.sidebarPanelContainer});
            this.dockManager.TopZIndexControls.AddRange(new string[] {
                "DevExpress.XtraBars.BarDockControl",
                "DevExpress.XtraBars.StandaloneBarDockControl",
                "System.Windows.Forms.StatusBar",
                "System.Windows.Forms.MenuStrip",
                "System.Windows.Forms.StatusStrip",
                "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonControl",
                "DevExpress.XtraBars.Navigation.OfficeNavigationBar",
                "DevExpress.XtraBars.Navigation.TileNavPane",
                "DevExpress.XtraBars.TabFormControl",
                "DevExpress.XtraBars.FluentDesignSystem.FluentDesignFormControl",
                "DevExpress.XtraBars.ToolbarForm.ToolbarFormControl"});
            // 
            // consoleOutputDockPanel
            // 
            this.consoleOutputDockPanel.Controls.Add(this.controlContainer1);
            this.consoleOutputDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Bottom;
            this.consoleOutputDockPanel.ID = new System.Guid("0da2a619-24bb-4c76-8857-d6c06ef4da10");
            this.consoleOutputDockPanel.Location = new System.Drawing.Point(0, 448);
            this.consoleOutputDockPanel.Name = "consoleOutputDockPanel";
            this.consoleOutputDockPanel.OriginalSize = new System.Drawing.Size(200, 200);
            this.consoleOutputDockPanel.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Bottom;
            this.consoleOutputDockPanel.SavedIndex = 0;
            this.consoleOutputDockPanel.Size = new System.Drawing.Size(1142, 200);
            this.consoleOutputDockPanel.Text = "Console";
            this.consoleOutputDockPanel.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
            // 
            // metadataDockPanel
            // 
            this.metadataDockPanel.Controls.Add(this.controlContainer7);
            this.metadataDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Bottom;
            this.metadataDockPanel.ID = new System.Guid("6e0c8d65-01d1-412a-9c6e-3c5642dff842");
            this.metadataDockPanel.Location = new System.Drawing.Point(343, 307);
            this.metadataDockPanel.Name = "metadataDockPanel";
            this.metadataDockPanel.OriginalSize = new System.Drawing.Size(200, 343);
            this.metadataDockPanel.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Bottom;
            this.metadataDockPanel.SavedIndex = 2;
            this.metadataDockPanel.Size = new System.Drawing.Size(462, 343);
            this.metadataDockPanel.Text = "Metadata";
            this.metadataDockPanel.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
            // 
            // databaseDockPanel
            // 
            this.databaseDockPanel.Controls.Add(this.dockPanel2_Container);
            this.databaseDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.databaseDockPanel.ID = new System.Guid("7e57e8d0-b231-4b54-bb01-73a200c0ebc2");
            this.databaseDockPanel.Location = new System.Drawing.Point(0, 68);
            this.databaseDockPanel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.databaseDockPanel.Name = "databaseDockPanel";
            this.databaseDockPanel.OriginalSize = new System.Drawing.Size(343, 200);
            this.databaseDockPanel.Size = new System.Drawing.Size(343, 632);
            this.databaseDockPanel.Text = "Database";
            // 
            // sidebarPanelContainer
            // 
            this.sidebarPanelContainer.Controls.Add(this.settingsPanelContainer);
            this.sidebarPanelContainer.Controls.Add(this.outputsPanelContainer);
            this.sidebarPanelContainer.Dock = DevExpress.XtraBars.Docking.DockingStyle.Right;
            this.sidebarPanelContainer.ID = new System.Guid("f3fcdb96-e2f1-4925-b054-159795a3050d");
            this.sidebarPanelContainer.Location = new System.Drawing.Point(719, 68);
            this.sidebarPanelContainer.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.sidebarPanelContainer.Name = "sidebarPanelContainer";
            this.sidebarPanelContainer.OriginalSize = new System.Drawing.Size(343, 200);
            this.sidebarPanelContainer.Size = new System.Drawing.Size(343, 632);
            this.sidebarPanelContainer.Text = "sidebarPanelContainer";
            // 
            // settingsPanelContainer
            // 
            this.settingsPanelContainer.ActiveChild = this.visualizerDockPanel;
            this.settingsPanelContainer.Controls.Add(this.visualizerDockPanel);
            this.settingsPanelContainer.Controls.Add(this.nodeSettingDockPanel);
            this.settingsPanelContainer.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.settingsPanelContainer.ID = new System.Guid("ce20adcd-aba8-4347-b2e6-469e8d0ed21a");
            this.settingsPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.settingsPanelContainer.Name = "settingsPanelContainer";
            this.settingsPanelContainer.OriginalSize = new System.Drawing.Size(343, 320);
            this.settingsPanelContainer.Size = new System.Drawing.Size(343, 320);
            this.settingsPanelContainer.Tabbed = true;
            this.settingsPanelContainer.Text = "settingsPanelContainer";
            // 
            // visualizerDockPanel
            // 
            this.visualizerDockPanel.Controls.Add(this.controlContainer6);
            this.visualizerDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.visualizerDockPanel.ID = new System.Guid("01ec6c62-a83c-42f3-9d91-734403ae6a79");
            this.visualizerDockPanel.Location = new System.Drawing.Point(4, 25);
            this.visualizerDockPanel.Name = "visualizerDockPanel";
            this.visualizerDockPanel.OriginalSize = new System.Drawing.Size(375, 266);
            this.visualizerDockPanel.Size = new System.Drawing.Size(336, 266);
            this.visualizerDockPanel.Text = "Visualizer";
            // 
            // nodeSettingDockPanel
            // 
            this.nodeSettingDockPanel.Controls.Add(this.dockPanel3_Container);
            this.nodeSettingDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.nodeSettingDockPanel.ID = new System.Guid("1804cc0a-b5e6-4447-bbac-8e9e98e1d9ba");
            this.nodeSettingDockPanel.Location = new System.Drawing.Point(4, 25);
            this.nodeSettingDockPanel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.nodeSettingDockPanel.Name = "nodeSettingDockPanel";
            this.nodeSettingDockPanel.OriginalSize = new System.Drawing.Size(343, 320);
            this.nodeSettingDockPanel.Size = new System.Drawing.Size(336, 266);
            this.nodeSettingDockPanel.Text = "Settings";
            // 
            // outputsPanelContainer
            // 
            this.outputsPanelContainer.ActiveChild = this.imageOutputDockPanel;
            this.outputsPanelContainer.Controls.Add(this.imageOutputDockPanel);
            this.outputsPanelContainer.Controls.Add(this.plotOutputDockPanel);
            this.outputsPanelContainer.Controls.Add(this.dataOutputDockPanel);
            this.outputsPanelContainer.Controls.Add(this.structureOutputDockPanel);
            this.outputsPanelContainer.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.outputsPanelContainer.ID = new System.Guid("cc228e00-9573-43fd-8ca2-d263595e87e1");
            this.outputsPanelContainer.Location = new System.Drawing.Point(0, 320);
            this.outputsPanelContainer.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.outputsPanelContainer.Name = "outputsPanelContainer";
            this.outputsPanelContainer.OriginalSize = new System.Drawing.Size(343, 288);
            this.outputsPanelContainer.Size = new System.Drawing.Size(343, 312);
            this.outputsPanelContainer.Tabbed = true;
            this.outputsPanelContainer.Text = "outputsPanelContainer";
            // 
            // imageOutputDockPanel
            // 
            this.imageOutputDockPanel.Controls.Add(this.controlContainer2);
            this.imageOutputDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.imageOutputDockPanel.ID = new System.Guid("c826a9a8-a2cf-4806-a245-05c08fa1c334");
            this.imageOutputDockPanel.Location = new System.Drawing.Point(4, 25);
            this.imageOutputDockPanel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.imageOutputDockPanel.Name = "imageOutputDockPanel";
            this.imageOutputDockPanel.OriginalSize = new System.Drawing.Size(336, 235);
            this.imageOutputDockPanel.Size = new System.Drawing.Size(336, 259);
            this.imageOutputDockPanel.Text = "Image";
            // 
            // plotOutputDockPanel
            // 
            this.plotOutputDockPanel.Controls.Add(this.controlContainer3);
            this.plotOutputDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.plotOutputDockPanel.ID = new System.Guid("f2f30e54-53f5-4436-9d75-51ea469be599");
            this.plotOutputDockPanel.Location = new System.Drawing.Point(4, 25);
            this.plotOutputDockPanel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.plotOutputDockPanel.Name = "plotOutputDockPanel";
            this.plotOutputDockPanel.OriginalSize = new System.Drawing.Size(336, 235);
            this.plotOutputDockPanel.Size = new System.Drawing.Size(336, 259);
            this.plotOutputDockPanel.Text = "Plot";
            // 
            // dataOutputDockPanel
            // 
            this.dataOutputDockPanel.Controls.Add(this.controlContainer4);
            this.dataOutputDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.dataOutputDockPanel.ID = new System.Guid("b3620e0a-ba5f-4034-82d6-5cd16f272f71");
            this.dataOutputDockPanel.Location = new System.Drawing.Point(4, 25);
            this.dataOutputDockPanel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.dataOutputDockPanel.Name = "dataOutputDockPanel";
            this.dataOutputDockPanel.OriginalSize = new System.Drawing.Size(336, 235);
            this.dataOutputDockPanel.Size = new System.Drawing.Size(336, 259);
            this.dataOutputDockPanel.Text = "Data";
            // 
            // structureOutputDockPanel
            // 
            this.structureOutputDockPanel.Controls.Add(this.controlContainer5);
            this.structureOutputDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.structureOutputDockPanel.ID = new System.Guid("62225449-29b0-4308-8417-9b2b7b48a21d");
            this.structureOutputDockPanel.Location = new System.Drawing.Point(4, 25);
            this.structureOutputDockPanel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.structureOutputDockPanel.Name = "structureOutputDockPanel";
            this.structureOutputDockPanel.OriginalSize = new System.Drawing.Size(336, 235);
            this.structureOutputDockPanel.Size = new System.Drawing.Size(336, 259);
            this.structureOutputDockPanel.Text = "Structure";
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            this.groupInfoToolTipController.SetAllowHtmlText(this, DevExpress.Utils.DefaultBoolean.Default);
            this.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(48)))));
            this.Appearance.Options.UseBackColor = true;
            this.Appearance.Options.UseFont = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1062, 722);
            this.Controls.Add(this.sidebarPanelContainer);
            this.Controls.Add(this.databaseDockPanel);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Controls.Add(this.barDockControl3);
            this.Controls.Add(this.barDockControl4);
            this.Controls.Add(this.barDockControl2);
            this.Controls.Add(this.barDockControl1);
            this.Controls.Add(this.toolbarFormControl);
            this.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("MainForm.IconOptions.Icon")));
            this.IconOptions.ShowIcon = false;
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "MainForm";
            this.ShowText = false;
            this.Text = "MICE Toolkit v0.0.0000.00000";
            this.ToolbarFormControl = this.toolbarFormControl;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.documentGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.processPanelPopupMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.toolbarFormControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.toolbarFormManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchLookupEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchTileView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.documentManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.processView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager)).EndInit();
            this.consoleOutputDockPanel.ResumeLayout(false);
            this.metadataDockPanel.ResumeLayout(false);
            this.databaseDockPanel.ResumeLayout(false);
            this.sidebarPanelContainer.ResumeLayout(false);
            this.settingsPanelContainer.ResumeLayout(false);
            this.visualizerDockPanel.ResumeLayout(false);
            this.nodeSettingDockPanel.ResumeLayout(false);
            this.outputsPanelContainer.ResumeLayout(false);
            this.imageOutputDockPanel.ResumeLayout(false);
            this.plotOutputDockPanel.ResumeLayout(false);
            this.dataOutputDockPanel.ResumeLayout(false);
            this.structureOutputDockPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
