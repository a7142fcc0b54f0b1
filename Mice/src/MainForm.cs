/*
 * Main window: the constructor fixes the thread culture, builds the designer layout and then runs
 * Initialize, which makes the status icons, performance counters, a 3-second refresh timer, menus,
 * dock controls and status-bar colours, and hooks the license events. License state drives what is
 * shown: SetLicenseProperties toggles menu items, SetTitleText marks the title Premium or Lite,
 * and each license verification can abort panels whose process no longer passes its own check.
 * WndProc handles two custom window messages, so an outside sender can bring this window forward
 * or hand it a process file through a numbered file in a shared folder. When an update is
 * reported, a title-bar button offers the download.
 */
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010.Views.Tabbed;
using DevExpress.XtraBars.ToolbarForm;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Tile;
using Rennovia.Licensing;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Mice
{
    internal partial class MainForm : ToolbarForm
    {
        #region Variables

        /// <summary>
        /// Takes the messages gathered before the form existed and the files to open later. The
        /// steps run in order: culture, designer layout, Initialize, the queued messages, the
        /// update button, then the shortcut hook.
        /// </summary>
        public MainForm(List<string> startupMessage, StringCollection fileCollection)
        {
            // Culture is set before any control is built, so number and date text on this thread
            // uses the invariant format, for example 1.5 rather than 1,5, whatever the system
            // locale is.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

            InitializeComponent();

            // Initialize writes its own "Starting v…" lines to the console, so the startup
            // messages passed in show up after those lines.
            this.Initialize();

            foreach(string message in startupMessage)
                WriteToConsole(message);

            // The button is added only when the license manager already reports an update at
            // construction time.
            if (LicenseManager.UpdateAvailable)
                AddUpgradeButton();

            // The collection is only stored here; nothing in the constructor opens these files.
            openFileCollection = fileCollection;

            this.toolbarFormManager.ShortcutItemClick += ToolbarFormManager_ShortcutItemClick;
        }

        /// <summary>
        /// Clicking a shortcut moves focus to the item's first link. This assumes the item has at
        /// least one link, because Links[0] is read without a check.
        /// </summary>
        private void ToolbarFormManager_ShortcutItemClick(object sender, ShortcutItemClickEventArgs e)
        {
            e.Item.Links[0].Focus();
        }

        /// <summary>
        /// Filled in Initialize from the product version, and used both in the window title and in
        /// the console start line.
        /// </summary>
        private string appVersion;
        /// <summary>
        /// Both are set in AddUpgradeButton and read by UpgradeButton_ItemClick, so they are empty
        /// until an update button exists.
        /// </summary>
        private string newUpdateVersion;
        private string newUpdateChangelog;

        private Controls.MiceProcessControl SelectedMicePanel;
        /// <summary>
        /// Created empty in Initialize; the license verification handler walks this list to abort
        /// panels.
        /// </summary>
        private List<Controls.MiceProcessControl> MicePanels;

        private Controls.ImageOutputsControl imageOutputsControl;
        private Controls.StructureOutputsControl structureOutputsControl;
        private Controls.DataOutputsControl dataOutputsControl;
        private Controls.NodeSettingsControl nodeSettingsControl;
        private Controls.MetadataViewerControl dicomTagViewerControl;
        private Controls.PlotOutputsControl plotOutputsControl;
        private Controls.ConsoleControl consoleControl;
        private Controls.VisualizationControl visualizationControl;
        private Controls.DatabaseControl databaseControl;

        /// <summary>
        /// Both counters are made in Initialize; ramCounter points at a different category on Mono
        /// than on .NET.
        /// </summary>
        private PerformanceCounter ramCounter;
        private PerformanceCounter cpuCounter;
        private SkinElement statusBarSkinElement;
        /// <summary>
        /// Maps each panel status type to the status-bar colour. It is filled once at the end of
        /// Initialize.
        /// </summary>
        private Dictionary<Controls.MiceProcessControl.StatusMessageType, Color> statusColorDict;

        /// <summary>
        /// Its four icons are built in Initialize and given to the dock manager, so dock panels
        /// pick their image by index 0 to 3.
        /// </summary>
        private ImageCollection statusImages = new ImageCollection();
        private List<DockPanel> panelSelectionList = new List<DockPanel>();

        #endregion

        #region Designer Fields

        private System.ComponentModel.IContainer components;
        private ControlContainer dockPanel1_Container;
        private DockPanel dockPanel4;
        private ControlContainer dockPanel4_Container;
        private DocumentGroup documentGroup1;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlTop;
        private BarManager barManager;
        private Bar nodesUtilityBar;
        private BarSubItem fileMenuSubItem;
        private BarButtonItem openButtonItem;
        private BarButtonItem exitButtonItem;
        private BarButtonItem barButtonItem4;
        private BarSubItem viewMenuSubItem;
        private BarButtonItem consoleOutputMenuItem;
        private BarButtonItem barButtonItem11;
        private BarButtonItem barButtonItem20;
        private BarButtonItem barButtonItem21;
        private BarButtonItem barButtonItem24;
        private BarSubItem helpMenuSubItem;
        private BarButtonItem barButtonItem56;
        private BarSubItem repeatersMenu;
        private Bar alignmentBar;
        private BarButtonItem barButtonItem67;
        private BarButtonItem barButtonItem68;
        private BarButtonItem barButtonItem69;
        private BarButtonItem barButtonItem70;
        private BarButtonItem barButtonItem71;
        private BarSubItem groupMenuSubItem;
        private BarButtonItem barButtonItem72;
        private BarButtonItem barButtonItem73;
        private BarButtonItem barButtonItem74;
        private BarSubItem barGroupLibrary;
        private BarButtonItem barButtonItem75;
        private BarButtonItem barButtonItem76;
        private BarButtonItem barButtonItem80;
        private BarButtonItem barButtonItem81;
        private BarButtonItem barButtonItem82;
        private BarButtonItem barButtonItem83;
        private BarButtonItem barButtonItem89;
        private BarButtonItem barButtonItem90;
        private BarButtonItem barButtonItem91;
        private DefaultToolTipController groupInfoToolTipController;
        private BarButtonItem barButtonItem48;
        private BarSubItem barSubItem25;
        private BarButtonItem barButtonItem65;
        private BarButtonItem barButtonItem97;
        private BarButtonItem barButtonItem98;
        private BarSubItem openExampleMenu;
        private BarSubItem toolsMenuSubItem;
        private BarButtonItem barButtonItem1;
        private BarButtonItem barButtonItem2;
        private BarSubItem importMenuSubItem;
        private BarButtonItem importImageButton;
        private BarButtonItem importDicomFileButton;
        private BarButtonItem importDicomFolderButton;
        private BarButtonItem importNrrdButton;
        private BarButtonItem barButtonItem5;
        private BarButtonItem barButtonItem7;
        private BarButtonItem barButtonItem8;
        private BarButtonItem barButtonItem9;
        private Bar nodesBar;
        private BarButtonItem importMHDButton;
        private BarButtonItem saveButton;
        private BarButtonItem undoButton;
        private BarButtonItem redoButton;
        private Bar editBar;
        private BarButtonItem clearDataButton;
        private PopupMenu processPanelPopupMenu;
        private BarSubItem repeatersSubItem;
        private BarButtonItem barButtonItem10;
        private BarButtonItem barButtonItem12;
        private BarSubItem valueDisplaysSubItem;
        private BarButtonItem barButtonItem14;
        private BarButtonItem barButtonItem13;
        private BarButtonItem barButtonItem16;
        private BarButtonItem screenShotButtonItem;
        private BarButtonItem barButtonItem17;
        private BarSubItem groupSubItem;
        private BarButtonItem barButtonItem18;
        private BarButtonItem barButtonItem22;
        private BarButtonItem barButtonItem23;
        private BarSubItem barSubItem6;
        private BarButtonItem createNewDatabaseButton;
        private BarButtonItem addExistingDatabaseFileButton;
        private BarSubItem removeConnectionButton;
        private BarButtonItem addMiqaConnectionButton;
        private BarSubItem barSubItem8;
        private BarButtonItem importFromExternalButton;
        private BarButtonItem importFromFolder;
        private BarButtonItem barButtonItem6;
        private BarSubItem barSubItem7;
        private BarButtonItem vacuumDatabaseButton;
        private BarButtonItem openDatabaseFolderButton;
        private BarButtonItem setSeriesNamesFromFileButton;
        private BarButtonItem createBatchButton;
        private BarSubItem repeatersMenuSubItem;
        private BarSubItem valueDisplaysMenuSubItem;
        private ImageCollection imageCollection;
        private BarButtonItem openManualMenuItem;
        private BarButtonItem importCSVButton;
        private BarButtonItem runProcessFilesButton;
        private BarButtonItem createNewPluginButton;
        private BarButtonItem changeLicenseKeyButton;
        private BarSubItem pluginMenuSubItem;
        private BarButtonItem openPluginFolderButton;
        private BarButtonItem refreshPluginLibButton;
        private BarButtonItem pythonSettingsButton;
        private BarButtonItem importPluginsButton;
        private BarButtonItem editPluginButton;
        private BarButtonItem dicomFileAnonymizerButton;
        private BarButtonItem importTFXButton;
        private BarButtonItem invalidateNodeButton;
        private BarButtonItem togglePluginDebugButton;
        private BarSubItem pluginsSubItem;
        private BarSubItem licenseSubMenu;
        private BarButtonItem deactivateLicense;
        private BarSubItem developerMenuSubItem;
        private BarButtonItem exportNodeDescriptionsButton;
        private BarButtonItem importOpenSlideButton;
        private BarButtonItem importROIButton;
        private ToolbarFormControl toolbarFormControl;
        private ToolbarFormManager toolbarFormManager;
        private Bar mainStatusBar;
        private BarDockControl barDockControl1;
        private BarDockControl barDockControl2;
        private BarDockControl barDockControl3;
        private BarDockControl barDockControl4;
        private DockPanel nodeSettingDockPanel;
        private ControlContainer dockPanel3_Container;
        private DockPanel databaseDockPanel;
        private ControlContainer dockPanel2_Container;
        private DevExpress.XtraBars.Docking2010.DocumentManager documentManager;
        private TabbedView processView;
        private DockManager dockManager;
        private DockPanel sidebarPanelContainer;
        private DockPanel outputsPanelContainer;
        private DockPanel imageOutputDockPanel;
        private ControlContainer controlContainer2;
        private DockPanel plotOutputDockPanel;
        private ControlContainer controlContainer3;
        private DockPanel dataOutputDockPanel;
        private ControlContainer controlContainer4;
        private DockPanel structureOutputDockPanel;
        private ControlContainer controlContainer5;
        private DockPanel metadataDockPanel;
        private ControlContainer controlContainer7;
        private BarStaticItem statusLabelItem;
        private BarStaticItem cpuUsageItem;
        private BarStaticItem memUsageItem;
        private DockPanel consoleOutputDockPanel;
        private ControlContainer controlContainer1;
        private RepositoryItemProgressBar repositoryItemProgressBar1;
        private BarStaticItem nodeCountItem;
        private Bar runProcessBar;
        private BarButtonItem runButtonItem;
        private BarButtonItem viewLicenseKeysButton;
        private BarButtonItem createLicenseAccountButton;
        private BarButtonItem exportNodeMD;
        private BarButtonItem getPremiumButton;
        private BarButtonItem contactUsButton;
        private BarButtonItem editNodeHelpButton;
        private BarButtonItem onlineDocumentationButton;
        private BarButtonItem changelogButton;
        private BarButtonItem openTwitterButton;
        private BarSubItem createPluginSubMenu;
        private BarButtonItem createNewPythonPluginButton;
        private BarButtonItem createNewMatlabPluginButton;
        private BarButtonItem saveAPIbutton;
        private BarEditItem searchEditItem;
        private RepositoryItemGridLookUpEdit searchLookupEdit;
        private TileView searchTileView;
        private TileViewColumn nameColumn;
        private TileViewColumn descColumn;
        private TileViewColumn menuPathColumn;
        private TileViewColumn nodeTypeColumn;
        private BarButtonItem addTagExportButton;
        private BarButtonItem addTagExportImageButton;
        private BarSubItem documentationSubMenu;
        private BarButtonItem generatenNodeTemplateButton;
        private BarButtonItem serviceControlButton;
        private BarButtonItem genImageTestsButton;
        private BarSubItem layoutsSubMenuItem;
        private DockPanel visualizerDockPanel;
        private ControlContainer controlContainer6;
        private BarButtonItem importMATButton;
        private BarButtonItem logoDviewButtonItem;
        private DockPanel settingsPanelContainer;
        private BarSubItem visualizeInBarSubItem;
        private BarButtonItem importNiftiButton;
        private BarButtonItem importTFModelButton;
        private BarButtonItem importONNXModelButton;
        private BarButtonItem checkNodeSettingsButton;

        #endregion

        #region WndProc override

        /// <summary>
        /// Checks the custom messages first; every message, custom or not, still reaches
        /// base.WndProc at the end, so normal window handling never stops.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {

            // The show message only brings this window forward; it carries no data.
            if (m.Msg == NativeMethods.RENNOVIA_SHOWME)
            {
                this.ShowMe();
            }
            else if (m.Msg == NativeMethods.RENNOVIA_OPEN)
            {
                try
                {
                    // The message's WParam is a number added to the end of the open-files folder
                    // path, so WParam 7 reads the file named "7" in that folder. The file's text
                    // is the process content itself, not a path.
                    string message_file = Utility.IO.Folders.OpenFilesFolder + ((int)m.WParam).ToString();

                    if (System.IO.File.Exists(message_file))
                    {
                        // The file is deleted only after OpenProcessFile returns, so the same
                        // message file is not handled twice. If it does not exist, the message is
                        // ignored.
                        OpenProcessFile(System.IO.File.ReadAllText(message_file), false);
                        System.IO.File.Delete(message_file);
                    }
                }
                catch
                {
                    // do nothing
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// A window is restored only when it is minimized; a normal or maximized window keeps its
        /// state and is just raised.
        /// </summary>
        private void ShowMe()
        {   if (this.WindowState == FormWindowState.Minimized)
            {
                NativeMethods.ShowWindow(Handle, (uint)NativeMethods.ShowWindowCommands.Restore);
            }
            // Set as topmost to bring to front, then restore the previous value
            bool top = TopMost;
            TopMost = true;
            TopMost = top;
        }

        #endregion

        #region Upgrade Button

        /// <summary>
        /// Puts a crimson, right-aligned "UPDATE" button in the title bar, with an HTML tooltip
        /// that shows the new version, the changelog and a link to the update URL.
        /// </summary>
        private void AddUpgradeButton()
        {

            // The title-bar manager is forced to initialize first, so TitleItemLinks is ready to
            // take the new item.
            this.toolbarFormControl.Manager.ForceInitialize();
            BarButtonItem item = new BarButtonItem();
            item.Caption = "▲ UPDATE ▲";
            item.Alignment = BarItemLinkAlignment.Right;
            item.ItemAppearance.Normal.ForeColor = Color.Crimson;
            item.ItemAppearance.Normal.Options.UseForeColor = true;

            SuperToolTip superTooltip = new SuperToolTip();
            SuperToolTipSetupArgs args = new SuperToolTipSetupArgs();
            args.Title.Text = "Version " + LicenseManager.UpdateVersion?.ToString() + " of MICE Toolkit now available";
            args.Contents.Text = LicenseManager.UpdateChangeLog;
            args.ShowFooterSeparator = true;
            // HTML is turned on both in the setup args and on the tooltip, so the href tag in the
            // footer shows as a link and not as raw text.
            args.AllowHtmlText = DefaultBoolean.True;
            args.Footer.Text = "Download new version " + LicenseManager.UpdateVersion?.ToString() + " <href=" + LicenseManager.UpdateUrl + ">here.</href>";
            superTooltip.Setup(args);
            superTooltip.AllowHtmlText = DefaultBoolean.True;

            item.SuperTip = superTooltip;
            // The update URL is kept in Tag so that the click handler can read it back from the
            // clicked item.
            item.Tag = LicenseManager.UpdateUrl;
            item.ItemClick += UpgradeButton_ItemClick;

            ((BarItemLinkCollection)this.toolbarFormControl.TitleItemLinks).Add(item);

            // These copies feed the confirmation dialog, so it shows the same version and
            // changelog as the tooltip.
            newUpdateChangelog = LicenseManager.UpdateChangeLog;
            newUpdateVersion = LicenseManager.UpdateVersion.ToString();
        }

        /// <summary>
        /// Asks the user first; only the "Download" choice (a true result) starts the update URL,
        /// passed through Folders.Shell and then Process.Start. Choosing Cancel does nothing.
        /// </summary>
        private void UpgradeButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            BarButtonItem value = e.Item as BarButtonItem;
            bool result = Utility.UI.Dialog.Ask("Version " + newUpdateVersion + " of MICE Toolkit now available", newUpdateChangelog, "Download", "Cancel");

            if (result)
            {
                Process.Start(Utility.IO.Folders.Shell(value.Tag.ToString()));
            }
        }

        #endregion

        #region Jit

        /// <summary>
        /// Walks every method declared on the given type, whether public, private, static or
        /// instance, but not inherited ones. RuntimeHelpers.PrepareMethod compiles each one ahead
        /// of time, so its first real call does not wait for the JIT.
        /// </summary>
        private void PreJitControls(Type type)
        {
            foreach (var meth in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                RuntimeHelpers.PrepareMethod(meth.MethodHandle);
            }

        }

        #endregion

        #region File Open

        /// <summary>
        /// Kept from the constructor; this field is not read anywhere in the code shown.
        /// </summary>
        private StringCollection openFileCollection;

        #endregion

        #region Initialization

        /// <summary>
        /// Must run after InitializeComponent, because it reads and sets designer fields such as
        /// dockManager, searchTileView and the menu items.
        /// </summary>
        private void Initialize()
        {
            DevExpress.XtraEditors.Base.XtraCommonDialog.ForceInitialize();

            this.MicePanels = new List<Controls.MiceProcessControl>();

            appVersion = System.Windows.Forms.Application.ProductVersion;

            // Icons are added in this order, so their indices are 0 to 3 by position. The fourth
            // one uses size 13 and a different background colour from the first three.
            statusImages.ImageSize = new Size(10, 10);
            statusImages.Images.Add(this.GenerateStatusIcon(10, Color.FromArgb(180, 80, 80), Color.FromArgb(37, 37, 38)));
            statusImages.Images.Add(this.GenerateStatusIcon(10, Color.FromArgb(80, 170, 80), Color.FromArgb(37, 37, 38)));
            statusImages.Images.Add(this.GenerateStatusIcon(10, Color.FromArgb(80, 80, 80), Color.FromArgb(37, 37, 38)));
            statusImages.Images.Add(this.GenerateStatusIcon(13, Color.FromArgb(80, 170, 80), Color.FromArgb(45, 45, 48)));
            dockManager.Images = statusImages;

            // "Available MBytes" is free system memory, not this process's use. "_Total" gives
            // processor time summed across all logical processors as one percentage.
            // Mono has no "Memory" category (it reads 0); its "Mono Memory" counter gives bytes.
            this.ramCounter = Type.GetType("Mono.Runtime") == null ? new PerformanceCounter("Memory", "Available MBytes") : new PerformanceCounter("Mono Memory", "Available Physical Memory");
            // The "_Total" instance needs the Processor category on the machine. Both counters are
            // created before SetMemoryLabel, which gives the status bar its first reading.
            this.cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            this.SetMemoryLabel();

            // The timer lives only in this local variable and is never stopped here, so
            // UpdateMemoryUsage keeps running every 3000 ms for as long as it stays active.
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = 3000;
            timer.Tick += UpdateMemoryUsage;
            timer.Start();

            this.searchTileView.SelectRow(0);

            // Both handlers stay hooked to the static LicenseManager events for the life of the
            // form. Verification and log events can therefore reach it after startup as well.
            LicenseManager.AfterLicenseVerification += new LicenseManager.LicenseEventHandler(this.LicenseManager_AfterLicenseVerification);
            LicenseManager.Log += new LicenseManager.LicenseLogEventHandler(this.LicenseManager_Log);

            this.BuildRepeatersMenu();
            this.BuildProcessPopupMenu();

            // Passing true makes SetLicenseProperties rebuild the node menu as well. This is done
            // before AddControls and the title text.
            this.SetLicenseProperties(true);
            this.AddControls();
            this.UpdateSelections();
            this.SetTitleText();

            this.WriteToConsole("Starting v" + appVersion);
            this.WriteToConsole("Running on " + Environment.ProcessorCount.ToString() + " logical processors.");
            this.WriteToConsole("AppData  " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

            this.BuildGroupLibrary();

            // Message and Idle both use the skin's own status-bar back colour, so those two states
            // look like a plain status bar. The other three states get fixed colours.
            this.statusColorDict = new Dictionary<Controls.MiceProcessControl.StatusMessageType, Color>();
            this.statusBarSkinElement = BarSkins.GetSkin(DevExpress.LookAndFeel.UserLookAndFeel.Default)[BarSkins.SkinStatusBar];
            this.statusColorDict.Add(Mice.Controls.MiceProcessControl.StatusMessageType.Running, Color.FromArgb(255, 104, 33, 122));
            this.statusColorDict.Add(Mice.Controls.MiceProcessControl.StatusMessageType.Error, Color.FromArgb(226, 54, 66));
            this.statusColorDict.Add(Mice.Controls.MiceProcessControl.StatusMessageType.Warning, Color.FromArgb(255, 181, 73, 0));
            this.statusColorDict.Add(Mice.Controls.MiceProcessControl.StatusMessageType.Message, this.statusBarSkinElement.Color.BackColor);
            this.statusColorDict.Add(Mice.Controls.MiceProcessControl.StatusMessageType.Idle, this.statusBarSkinElement.Color.BackColor);
            // This changes the caption margins of the default skin itself, so every form drawn
            // with the default look and feel gets 4-pixel caption margins, not just this one.
            DevExpress.Skins.FormSkins.GetSkin(DevExpress.LookAndFeel.UserLookAndFeel.Default)[DevExpress.Skins.FormSkins.SkinFormCaption].ContentMargins.All = 4;
        }


        /// <summary>
        /// Sends license log lines to the console, keeping the sender as its own argument.
        /// </summary>
        private void LicenseManager_Log(string sender, string message)
        {
            WriteToConsole(sender, message);
        }

        /// <summary>
        /// Updates menu visibility from the current license features. It changes an item only when
        /// it is in the opposite state, so calling it again with the same license changes nothing.
        /// </summary>
        private void SetLicenseProperties(bool rebuildMenu)
        {
            // A HIPAA or OnPrem license makes the logo button visible; no branch here hides it
            // again.
            if (LicenseManager.HasFeature(LicenseManager.LicenseFeature.HIPAA) || LicenseManager.HasFeature(LicenseManager.LicenseFeature.OnPrem))
            {
                if (logoDviewButtonItem.Visibility == BarItemVisibility.Never)
                {
                    if(this.InvokeRequired){
                        this.Invoke(new MethodInvoker(delegate {
                            logoDviewButtonItem.Visibility = BarItemVisibility.Always;
                        }));
                    } else {
                        logoDviewButtonItem.Visibility = BarItemVisibility.Always;
                    }
                }
            }

            // This is the exact reverse of the condition above, so the form icon is switched on
            // only when neither HIPAA nor OnPrem is licensed.
            if (!(LicenseManager.HasFeature(LicenseManager.LicenseFeature.HIPAA) || LicenseManager.HasFeature(LicenseManager.LicenseFeature.OnPrem)))
            {
                this.IconOptions.ShowIcon = true;
            }
            
            // The Get Premium button is shown when the license lacks Premium and hidden when it
            // has it.
            if (!LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium))
            {
                if (getPremiumButton.Visibility == BarItemVisibility.Never)
                    getPremiumButton.Visibility = BarItemVisibility.Always;
            }
            else
            {
                if (getPremiumButton.Visibility == BarItemVisibility.Always)
                {
                    getPremiumButton.Visibility = BarItemVisibility.Never;
                }
            }

            // The developer menu follows the Developer feature in both directions.
            if (LicenseManager.HasFeature(LicenseManager.LicenseFeature.Developer))
            {
                if (developerMenuSubItem.Visibility == BarItemVisibility.Never)
                {
                    developerMenuSubItem.Visibility = BarItemVisibility.Always;
                }
            } else
            {
                if(developerMenuSubItem.Visibility == BarItemVisibility.Always)
                {
                    developerMenuSubItem.Visibility = BarItemVisibility.Never;
                }
            }

            // The service control button follows the ServiceController feature both ways. When
            // called off the UI thread, the change is sent through Invoke and waits for the UI
            // thread to apply it.
            if (LicenseManager.HasFeature(LicenseManager.LicenseFeature.ServiceController))
            {
                
                if (serviceControlButton.Visibility == BarItemVisibility.Never)
                {   
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(delegate {
                            serviceControlButton.Visibility = BarItemVisibility.Always;
                        }));
                    } else
                    {
                        serviceControlButton.Visibility = BarItemVisibility.Always;
                    }
                }
            } else
            {
                if (serviceControlButton.Visibility == BarItemVisibility.Always)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(delegate {
                            serviceControlButton.Visibility = BarItemVisibility.Never;
                        }));
                    } else {
                        serviceControlButton.Visibility = BarItemVisibility.Never;
                    }

                }
            }

            // Startup passes true, while the verification handler passes false, so a license
            // change on its own does not rebuild the node menu.
            if (rebuildMenu)
                this.BuildNodeMenu();
        }


        /// <summary>
        /// Runs after each license verification: it refreshes the menus and title, then aborts
        /// evaluation only in panels whose process fails LicenseCheck and is evaluating right now.
        /// Panels that are idle are left alone even if they fail.
        /// </summary>
        private void LicenseManager_AfterLicenseVerification(EventArgs e)
        {
            SetLicenseProperties(false);
            SetTitleText();

            foreach (var U in MicePanels)
            {
                if (!U.CurrentProcess.LicenseCheck() && U.CurrentProcess.Evaluating)
                    U.AbortEvaluation();
            }
        }

        /// <summary>
        /// Builds the title from the product name, version and licence tier. For example, version
        /// 1.2.3 with Premium gives "&lt;name&gt; v1.2.3 [Premium]", and without Premium it ends in
        /// "[Lite]".
        /// </summary>
        private void SetTitleText()
        {
            if(this.InvokeRequired){
                // Off the UI thread the title change is queued with BeginInvoke and does not wait,
                // so the title updates once the UI thread reaches it.
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    this.Text = System.Windows.Forms.Application.ProductName + " v" + appVersion + (LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium) ? " [Premium]" : " [Lite]");
                });
            } else
            {
                this.Text = System.Windows.Forms.Application.ProductName + " v" + appVersion + (LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium) ? " [Premium]" : " [Lite]");
            }            
        }

        #endregion
    }
}
