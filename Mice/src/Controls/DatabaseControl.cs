/*
 * Lets the user pick a data connection, pick a patient in it, browse that patient's series in a
 * tree, and act on the selected series: view metadata, rename, delete, export, attach a data file,
 * run a quick process, or drag them into process panels. Choosing a connection in the dropdown
 * sets ConnectionManager's selected connection and Manager. ApplySettings then tests the
 * connection, offers a schema update, loads the patient lookup and posts a status line to every
 * panel in MicePanels. Choosing a patient fills treeList1 through Manager.GetPatientSeries. A
 * DBChanged event for the same connection name rebuilds the tree through RefreshPatient. Series
 * actions read each selected node's "seriesId" cell, remove duplicates, and wrap their database
 * calls in OpenConnection/CloseConnection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using DevExpress.XtraEditors;
using Mice.Utility.Settings;
using Mice.Utility.DataManagement;
using Mice.Forms;
using Mice.Utility.UI;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraBars;
using System.Threading;
using Mice.Nodes;
using Rennovia.Licensing;
using Mice.Utility.QuickProcess;
using Mice.Types;
using System.Diagnostics;
using DevExpress.XtraPdfViewer.Dialogs.Print;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraExport;
using DevExpress.XtraTreeList;
using System.Linq;
using System.Collections.Concurrent;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.ViewInfo;
using System.Drawing.Text;

namespace Mice.Controls
{
    internal partial class DatabaseControl : XtraUserControl
    {
        /// <summary>
        /// Raised again for every node event coming from a quick process started from the context
        /// menu, through ProcessNodeEvent.
        /// </summary>
        public event Node.NodeEventHandler NodeEvent;


        /// <summary>
        /// Holds the connections, keyed by name, plus the selected and default connection. The
        /// constructor takes it from ConnectionSettings, so SaveSettings persists whatever is
        /// changed here.
        /// </summary>
        public DataConnectionManager ConnectionManager { get; set; }
        private DataManager manager;
        /// <summary>
        /// Setting this also sets the enabled state of the import, delete, rename and save-to-disk
        /// actions from the manager's capability flags. Null turns all four off, which
        /// BuildConnectionsDropdownItems relies on before it reselects a connection.
        /// </summary>
        public DataManager Manager
        {
            get { return manager; }
            set
            {
                manager = value;
                if (manager != null)
                {
                    importDicomButton.Enabled = manager.CanImportDicom;
                    deleteSeriesButtonItem.Enabled = manager.CanDeleteSeries;
                    renameSeriesButtonItem.Enabled = manager.CanRenameSeries;
                    saveSeriesToDiskButton.Enabled = manager.CanExportSeries;
                }
                else
                {
                    importDicomButton.Enabled = false;
                    deleteSeriesButtonItem.Enabled = false;
                    renameSeriesButtonItem.Enabled = false;
                    saveSeriesToDiskButton.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Every panel in this list receives the connection status messages from ApplySettings and
        /// the dragged node list from treeListBeforeDragNode.
        /// </summary>
        private List<MiceProcessControl> MicePanels;
        public MiceProcessControl SelectedMicePanel;
        private MetadataViewerControl MetadataControl;

        /// <summary>
        /// InitializeComponent has to run first because later steps touch the controls.
        /// ConnectionManager and MicePanels are assigned before BuildConnectionsDropdownItems,
        /// because selecting the saved connection there can raise SelectedIndexChanged, and that
        /// path runs ApplySettings, which uses both.
        /// </summary>
        public DatabaseControl(List<MiceProcessControl> micePanels, MiceProcessControl selectedMicePanel, MetadataViewerControl dicomTagcontrol)
        {
            this.InitializeComponent();
            ConnectionManager = ConnectionSettings.ConnectionManager;
            MicePanels = micePanels;
            SelectedMicePanel = selectedMicePanel;
            MetadataControl = dicomTagcontrol;
            BuildConnectionsDropdownItems();
            QuickProcessManager.BuildMenu(this.processMenuSubItem, HandleQuickProcessEvent);
            DataManager.DBChanged += DataManager_DBChanged;
        }

        /// <summary>
        /// The sender is the DataManager whose database changed. The tree is rebuilt only when that
        /// manager's connection name equals the active one, so changes to other databases are
        /// ignored. Invoke runs RefreshPatient on the thread that owns the control and blocks the
        /// raising thread until it is done.
        /// </summary>
        private void DataManager_DBChanged(object sender, EventArgs e)
        {
            DataManager manager = sender as DataManager;
            if (Manager != null && Manager.Connection.Name == manager.Connection.Name)
            {
                this.Invoke(new Action(() =>
                {
                    RefreshPatient();
                }));
            }
        }

        /// <summary>
        /// Menu items fall into three kinds. Items whose Tag is a QuickProcess run that process.
        /// The "Open Process Folder" and "Re-build Library" items are matched by caption. A quick
        /// process runs only when the focused node's Tag is exactly NodeReadDicomDB, not a
        /// subclass, and it runs on a clone so the tree's node object is not handed to the process.
        /// </summary>
        private void HandleQuickProcessEvent(object sender, ItemClickEventArgs e)
        {
            if (e.Item.Tag != null && e.Item.Tag.GetType() == typeof(QuickProcess))
            {
                if (treeList1.FocusedNode != null && treeList1.FocusedNode.Tag.GetType() == typeof(NodeReadDicomDB))
                {
                    QuickProcess quickProcess = e.Item.Tag as QuickProcess;
                    // Removing before adding keeps exactly one subscription, so running the same
                    // quick process repeatedly does not forward each node event more than once.
                    quickProcess.NodeEvent -= ProcessNodeEvent;
                    quickProcess.NodeEvent += ProcessNodeEvent;
                    MiceProcess process = null;
                    try
                    {
                        process = quickProcess.Run((NodeReadDicomDB)(treeList1.FocusedNode.Tag as Node).Clone());
                    }
                    catch (Exception ex)
                    {
                        Utility.UI.Dialog.Message("Error", ex.Message);
                        return;
                    }

                    // Run returns null when the process cannot be applied to this series. That is
                    // reported and nothing else happens.
                    if (process == null)
                    {
                        Utility.UI.Dialog.Message("Error", "Could not run this process on this data.");
                        return;
                    }
                    // Polls every 100 ms and pumps window messages in between, so the UI keeps
                    // repainting and handling input while this handler waits for the process to
                    // finish evaluating.
                    while (process.Evaluating)
                    {
                        Thread.Sleep(100);
                        Application.DoEvents();
                    }

                    // Any completion status other than 100 counts as failure. Each node with
                    // RunError adds one line "Name: 'message'". For example, failing nodes A and B
                    // give "A: 'x'\nB: 'y'\n".
                    if (process.GetCompletionStatus() != 100)
                    {
                        string errormsgs = "";
                        foreach (Node node in process.Nodes)
                        {
                            if(node.RunError == true)
                            {
                                errormsgs += node.Name + ": '" + node.RunErrorMessage +"'\n";
                            }
                        }
                        Dialog.Message("Error", errormsgs);
                        Application.DoEvents();
                        return;
                    }
                }
            }
            else if(e.Item.Caption.Contains("Open Process Folder"))
            {
                QuickProcessManager.OpenFolder();
            }
            else if(e.Item.Caption.Contains("Re-build Library"))
            {
                // Rebuilds the submenu with this same handler, so the new items route back here.
                QuickProcessManager.BuildMenu(this.processMenuSubItem, HandleQuickProcessEvent);
            }
        }

        private void ProcessNodeEvent(Node sender, Nodes.NodeEventArgs e)
        {
            NodeEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Because the lookup's ValueMember is PatientID, EditValue holds the patient id, and that
        /// id is what GetPatientSeries uses to fill treeList1. EditValue is null after
        /// ApplySettings resets it, and in that case no query runs.
        /// </summary>
        private void patientSearchLookUpEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (patientSearchLookUpEdit.EditValue != null)
            {
                Manager.GetPatientSeries(patientSearchLookUpEdit.EditValue.ToString(), treeList1);
            }
        }

        /// <summary>
        /// treeList1_MouseUp sets these on a right-click, keeping the node that had focus before
        /// the click moved focus to the clicked node.
        /// </summary>
        public bool NeedRestoreFocused = false;
        public TreeListNode SavedFocused = null;

        /// <summary>
        /// The tree is reloaded from the database, so expansion and selection are saved beforehand
        /// as GetPath strings and put back by matching those strings against the reloaded nodes.
        /// Only one selected path is kept, the last selected node in iteration order, so a
        /// multi-selection comes back as a single selected node.
        /// </summary>
        private void RefreshPatient()
        {
            if (patientSearchLookUpEdit.EditValue != null)
            {
                HashSet<string> expandedNodePaths = new HashSet<string>();
                string focused = "";
                foreach (TreeListNode node in treeList1.NodesIterator.All)
                {
                    if (node.Expanded)
                    {
                        expandedNodePaths.Add(GetPath(node));
                    }
                    if (node.IsSelected)
                    {
                        focused = GetPath(node);
                    }
                }
                Manager.GetPatientSeries(patientSearchLookUpEdit.EditValue.ToString(), treeList1);
                foreach (TreeListNode node in treeList1.NodesIterator.All)
                {
                    string path = GetPath(node);
                    if (expandedNodePaths.Contains(path))
                    {
                        node.Expand();
                    }
                    if (focused == path)
                    {
                        treeList1.SelectNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a dotted path from the root down. Each segment is the node's "name" text, and a
        /// node with a Tag also gets ":" plus the SeriesID of that Tag read as a NodeReadDicomDB.
        /// For example, an untagged node "Brain" with a child "T1" tagged with SeriesID 42 gives
        /// "Brain.T1:42". Two untagged siblings with the same name get the same path.
        /// </summary>
        private string GetPath(TreeListNode node)
        {
            string path = node.GetDisplayText("name");
            if (node.Tag != null)
            {
                NodeReadDicomDB n = node.Tag as NodeReadDicomDB;
                path += ":" + n.SeriesID.ToString();
            }
            if (node.ParentNode != null)
            {
                path = GetPath(node.ParentNode) + "." + path;
            }

            return path;
        }

        /// <summary>
        /// Returns true only if the user agrees and every update step finishes without an
        /// exception. It returns false if the user declines or any step throws; a thrown exception
        /// is shown to the user. The inner finally closes the database connection even when an
        /// update step throws, before the outer catch closes the wait form and shows the error.
        /// </summary>
        private bool UpdateDatabase(DataManager manager)
        {
            bool response = Utility.UI.Dialog.Ask("Update Database",
                "Database '" + manager.Connection.Name + "' needs to be updated to the latest version, do you want to do this now?");
            if (response)
            {
                try
                {
                    DevExpress.XtraSplashScreen.SplashScreenManager.ShowForm(typeof(StandardWaitForm));
                    manager.OpenConnection();
                    try
                    {
                        // Calls Update again for as long as it returns true, so every pending step
                        // is applied in this one pass.
                        while (manager.Update(out string version)) { }
                    }
                    finally
                    {
                        manager.CloseConnection();
                    }
                    // The splash form is closed here on success, and before the error dialog if
                    // an exception is thrown.
                    DevExpress.XtraSplashScreen.SplashScreenManager.CloseForm();
                    return true;
                }
                catch (Exception ex)
                {
                    DevExpress.XtraSplashScreen.SplashScreenManager.CloseForm(false);
                    Utility.UI.Dialog.Message("Error", ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the patient list and the status of every panel from the current connection state.
        /// It assumes Manager is non-null whenever SelectedConnection is, which
        /// activeConnectionDropDown_SelectedIndexChanged arranges. On every failure path the
        /// lookup's DataSource is set to null, so no patient can be chosen.
        /// </summary>
        private void ApplySettings()
        {
            if (ConnectionManager.SelectedConnection != null)
            {
                string version = "";
                if (Manager.Connection != null && Manager.TestConnection(out version))
                {
                    if (Manager.UpdateNeeded())
                    {
                        // If the user declines the update or it fails, the patient list is cleared
                        // and the method returns before any patients are loaded.
                        if (!UpdateDatabase(manager))
                        {
                            patientSearchLookUpEdit.Properties.DataSource = null;
                            foreach (MiceProcessControl mpc in MicePanels)
                            {
                                mpc.SetStatusError("Database update needed.");
                            }
                            return;
                        }
                    }
                    patientSearchLookUpEdit.Properties.DataSource = Manager.GetPatients();
                    // Clearing the patient selection after loading a new list means
                    // EditValueChanged skips its query, so no series from an earlier patient stay
                    // attached to the new list.
                    patientSearchLookUpEdit.EditValue = null;
                    string warning = "";
                    // double.TryParse sets this to 0 when parsing fails, so the MaxValue start
                    // value is only a placeholder until TryParse runs. In the MIQA branch an
                    // unparseable version therefore counts as below 2 and gets the warning. "1.9"
                    // warns and "2.1" does not.
                    double doubleVersion = double.MaxValue;
                    if (Manager.Connection.ConnectionType == DataConnection.ConnectionEnum.MIQA)
                    {
                        double.TryParse(version, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture,
                            out doubleVersion);
                        if (doubleVersion < 2)
                        {
                            warning = "    *** WARNING: Support for old MIQA versions will be removed in a later version of MICE, please update MIQA. ***";
                        }
                        foreach (MiceProcessControl mpc in MicePanels)
                        {
                            mpc.SetStatusIdle("Connected to MIQA v" + version + warning);
                        }
                    }
                    else
                    {
                        // Versions are parsed with the invariant culture, so "3.5" reads as 3.5
                        // whatever the user's locale. The status text shows the parsed number, and
                        // 0 when parsing failed.
                        double.TryParse(version, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture,
                            out doubleVersion);
                        foreach (MiceProcessControl mpc in MicePanels)
                        {
                            mpc.SetStatusIdle("Connected to database '" + Manager.Connection.Name + "' v" + doubleVersion.ToString());
                        }
                    }
                }
                else
                {
                    patientSearchLookUpEdit.Properties.DataSource = null;
                    foreach (MiceProcessControl mpc in MicePanels)
                    {
                        mpc.SetStatusError("Could not connect to databse, please check your connections. Make sure your windows user have access to the database.");
                    }
                }
            }
            else
            {
                patientSearchLookUpEdit.Properties.DataSource = null;
                foreach (MiceProcessControl mpc in MicePanels)
                {
                    mpc.SetStatusError("Could not connect to database, you have no active connection.");
                }
            }
        }

        /// <summary>
        /// Rebuilds the dropdown from the dictionary keys. Because the combo box has Sorted set,
        /// items appear in alphabetical order, which is why the selection is set by name and not by
        /// index. Manager is set to null first; selecting the saved connection can then raise
        /// SelectedIndexChanged, which creates a new Manager and runs ApplySettings. The tree is
        /// cleared at the end in every case.
        /// </summary>
        private void BuildConnectionsDropdownItems()
        {
            activeConnectionDropDown.Properties.Items.Clear();
            Manager = null;
            foreach (KeyValuePair<string, DataConnection> kvp in ConnectionManager.Connections)
            {
                activeConnectionDropDown.Properties.Items.Add(kvp.Key);
            }
            if (ConnectionManager.SelectedConnection != null)
            {
                activeConnectionDropDown.SelectedItem = ConnectionManager.SelectedConnection.Name;
            }
            else
            {
                activeConnectionDropDown.SelectedItem = null;
                importDicomButton.Enabled = false;
                deleteSeriesButtonItem.Enabled = false;
                renameSeriesButtonItem.Enabled = false;
            }
            ClearList();
        }

        private void SaveSettings()
        {
            ConnectionSettings.Save();
        }

        private void ClearList()
        {
            treeList1.ClearNodes();
        }
        /// <summary>
        /// Shows the context menu only for a plain right-click, with no modifier keys, while the
        /// tree is in its regular state, for example not in the middle of a drag. The click point
        /// is taken from the current screen mouse position. Focus first moves to the clicked node
        /// so the menu actions apply to it. The Process submenu appears only for NodeReadDicomDB
        /// nodes and is refreshed for that node. The add-data item appears only when either XPS
        /// license feature is present.
        /// </summary>
        private void treeList1_MouseUp(object sender, MouseEventArgs e)
        {
            TreeList treeList = sender as TreeList;
            if (e.Button == MouseButtons.Right && Control.ModifierKeys == Keys.None && treeList.State == TreeListState.Regular)
            {
                Point p = treeList.PointToClient(Control.MousePosition);
                TreeListHitInfo info = treeList.CalcHitInfo(p);
                if (info.HitInfoType == HitInfoType.Cell)
                {
                    SavedFocused = treeList.FocusedNode;
                    treeList.FocusedNode = info.Node;
                    NeedRestoreFocused = true;
                    if (info.Node.Tag != null && info.Node.Tag.GetType() == typeof(NodeReadDicomDB))
                    {
                        this.processMenuSubItem.Visibility = BarItemVisibility.Always;
                        QuickProcessManager.UpdateMenu(info.Node.Tag as NodeReadDicomDB, this.processMenuSubItem);
                    }
                    else
                    {
                        this.processMenuSubItem.Visibility = BarItemVisibility.Never;
                    }
                    this.addDataFileButton.Visibility = (LicenseManager.HasFeature(LicenseManager.LicenseFeature.XPSBuilder) ||
                        LicenseManager.HasFeature(LicenseManager.LicenseFeature.XPSPreMultivariateBuilder)) ? 
                        BarItemVisibility.Always : BarItemVisibility.Never;
                    databaseTreeListPopupMenu.ShowPopup(Control.MousePosition);
                }
            }
        }

        /// <summary>
        /// Sorts the selection into two groups. Tagged nodes get their metadata by the tag's
        /// SeriesID and are titled with Description. Untagged nodes with a non-empty "seriesId"
        /// cell get their metadata by that id and are titled with their "name" cell. A tag that
        /// cannot be cast to NodeReadDicomDB throws inside the try, and the empty catch skips that
        /// node. One connection is opened for all lookups, and each lookup adds one page to
        /// MetadataControl.
        /// </summary>
        private void ViewDicomInfo()
        {
            List<NodeReadDicomDB> dicomNodes = new List<NodeReadDicomDB>();
            List<string> names = new List<string>();
            List<string> paths = new List<string>();
            for (int i = 0; i < treeList1.Selection.Count; i++)
            {
                string id = "";
                if (treeList1.Selection[i].GetValue("seriesId") != null && !((object)treeList1.Selection[i].GetValue("seriesId")).Equals(""))
                {
                    id = treeList1.Selection[i].GetValue("seriesId").ToString();
                }
                if (treeList1.Selection[i].Tag != null || id != null || id != "")
                {
                    try
                    {
                        if (treeList1.Selection[i].Tag != null)
                        {
                            dicomNodes.Add((NodeReadDicomDB)treeList1.Selection[i].Tag);
                        }
                        else if (id != null && id != "")
                        {
                            paths.Add(id);
                            names.Add((string)treeList1.Selection[i].GetValue("name"));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            Manager.OpenConnection();

            foreach (NodeReadDicomDB node in dicomNodes)
            {
                MetadataControl.AddPage(node.Description, Manager.GetMetaData(node.SeriesID.ToString()));
            }

            // names[i] is the page title added together with paths[i] for the same untagged node.
            for (int i = 0; i < paths.Count; i++)
            {
                if (paths[i] != null)
                {
                    MetadataControl.AddPage(names[i], Manager.GetMetaData(paths[i]));
                }
            }
            Manager.CloseConnection();
        }

        /// <summary>
        /// Collects the Tags of selected nodes whose type is a strict subclass of Node and gives
        /// this same list instance to every panel's DragNodes. Whichever panel receives the drop
        /// can then read what was dragged. Selected nodes without such a Tag are left out.
        /// </summary>
        private void treeListBeforeDragNode(object sender, BeforeDragNodeEventArgs e)
        {
            List<Node> selection = new List<Node>();
            foreach (TreeListNode node in treeList1.Selection)
            {
                if (node.Tag != null && node.Tag.GetType().IsSubclassOf(typeof(Node)))
                {
                    selection.Add(node.Tag as Node);
                }
            }
            foreach (MiceProcessControl mpc in MicePanels)
            {
                mpc.DragNodes = selection;
            }
        }

        /// <summary>
        /// Makes the dropdown choice the selected connection and creates its manager; clearing the
        /// dropdown clears both. It then empties the tree, reloads the patient list and status
        /// through ApplySettings, and persists the choice with SaveSettings.
        /// </summary>
        private void activeConnectionDropDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (activeConnectionDropDown.SelectedItem != null)
            {
                ConnectionManager.SetSelectedConnectionByName(activeConnectionDropDown.SelectedItem.ToString());
                Manager = ConnectionManager.SelectedConnection.GetManager();
            }
            else
            {
                ConnectionManager.SelectedConnection = null;
                Manager = null;
            }
            ClearList();
            ApplySettings();
            SaveSettings();
        }

        /// <summary>
        /// Connections are keyed by name, so a duplicate name is refused with a message and nothing
        /// changes. The new connection is made the selected one before the rebuild, so the dropdown
        /// comes back with it selected.
        /// </summary>
        public void AddNewMiqaConnection()
        {
            AddConnectionForm form = new AddConnectionForm("Add MIQA Connection");
            if (form.ShowDialog() == DialogResult.OK)
            {
                if (!ConnectionManager.Connections.ContainsKey(form.Connection.Name))
                {
                    ConnectionManager.AddConnection(form.Connection);
                    ConnectionManager.SelectedConnection = form.Connection;
                    BuildConnectionsDropdownItems();
                    SaveSettings();
                }
                else
                {
                    Utility.UI.Dialog.Message("Error", "There is already a connection called '" + form.Connection.Name + "', please choose a different name.");
                }
            }
        }

        /// <summary>
        /// Copies the edited values into the existing connection object, keeping it as the selected
        /// one, and calls UpdateDictionary before rebuilding the dropdown from the dictionary keys.
        /// A cancelled dialog changes nothing.
        /// </summary>
        public void EditCurrentConnection()
        {
            if (ConnectionManager.SelectedConnection != null)
            {
                AddConnectionForm form = new AddConnectionForm("Edit Connection", ConnectionManager.SelectedConnection);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    ConnectionManager.SelectedConnection.CopyValues(form.Connection);
                    ConnectionManager.UpdateDictionary();
                    BuildConnectionsDropdownItems();
                    SaveSettings();
                }
            }
        }


        private void editConnectionButton_Click(object sender, EventArgs e)
        {
            EditCurrentConnection();
        }

        private void deleteConnectionButton_Click(object sender, EventArgs e)
        {
            RemoveCurrentConnection();
        }

        /// <summary>
        /// Compares the selected connection with the default connection by reference, and the
        /// default one cannot be removed. After the user confirms, only the connection entry is
        /// deleted, as the prompt says, and the dropdown is rebuilt with whatever ConnectionManager
        /// selects afterwards.
        /// </summary>
        public void RemoveCurrentConnection()
        {
            if (ConnectionManager.SelectedConnection != null)
            {
                if (ConnectionManager.DefaultConnection != null && ConnectionManager.SelectedConnection == ConnectionManager.DefaultConnection)
                {
                    Utility.UI.Dialog.Message("Delete", "This database connection is built into MICE and can't be deleted.");
                }
                else
                {
                    bool result = Utility.UI.Dialog.Ask("Remove Connection", "Are you sure you want to remove connection '" + 
                        ConnectionManager.SelectedConnection.Name + "'? The database file will not be deleted.");
                    if (result)
                    {
                        ConnectionManager.DeleteSelectedConnection();
                        BuildConnectionsDropdownItems();
                        SaveSettings();
                    }
                }
            }
        }

        private void addExistingDatabaseButton_Click(object sender, EventArgs e)
        {
            AddExistingDatabaseFile();
        }

        /// <summary>
        /// The connection name comes from the file name without its folder, with every ".sqlite"
        /// removed and the result trimmed. For example, "Study 1.sqlite" becomes "Study 1". A
        /// duplicate name is refused before the file is opened. The file is added only if
        /// TestConnection succeeds on it.
        /// </summary>
        public void AddExistingDatabaseFile()
        {
            XtraOpenFileDialog sqlitedb = new XtraOpenFileDialog();
            sqlitedb.Filter = "SQLite (*.sqlite)|*.sqlite|All Files (*.*)|*.*";
            sqlitedb.FilterIndex = 1;
            sqlitedb.Multiselect = false;
            if (sqlitedb.ShowDialog() == DialogResult.OK)
            {
                DataConnection con = new DataConnection(sqlitedb.SafeFileName.Replace(".sqlite", "").Trim(), "", sqlitedb.FileName);
                DataManager tempMan = con.GetManager();
                string version = "";
                if (!ConnectionManager.Connections.ContainsKey(con.Name))
                {
                    if (tempMan.TestConnection(out version))
                    {
                        ConnectionManager.AddConnection(con);
                        ConnectionManager.SelectedConnection = con;
                        BuildConnectionsDropdownItems();
                        SaveSettings();
                    }
                    else
                    {
                        Utility.UI.Dialog.Message("Error", "Could not validate database file.");
                    }
                }
                else
                {
                    Utility.UI.Dialog.Message("Error", "There is already a connection called '" + con.Name + "', please choose a different name.");
                }
            }
        }

        private void importDicomButton_Click(object sender, EventArgs e)
        {
            ImportDicomSeries();
        }

        /// <summary>
        /// Requires a manager that reports CanImportDicom. The import runs in a modal
        /// ImportDicomForm over the chosen folder. ApplySettings afterwards reloads the patient
        /// list, so newly imported patients appear but the current patient selection is cleared.
        /// Exceptions from creating or showing the form are shown as messages.
        /// </summary>
        public void ImportDicomSeries()
        {
            if (Manager == null || !Manager.CanImportDicom)
            {
                Utility.UI.Dialog.Message("Error", "Selected database does not support this operation.");
                return;
            }
            if (Utility.UI.Dialog.SelectFolder(out string path))
            {
                try
                {
                    ImportDicomForm d = new ImportDicomForm(ConnectionManager.SelectedConnection, path);
                    d.ShowDialog();
                    ApplySettings();
                }
                catch (Exception ex)
                {
                    Utility.UI.Dialog.Message("Error", ex.Message);
                }
            }
        }

        /// <summary>
        /// Works like ImportDicomSeries, but is guarded by CanImportNifti and uses ImportNiftiForm
        /// on the chosen folder.
        /// </summary>
        public void ImportNiftiSeries()
        {
            if (Manager == null || !Manager.CanImportNifti)
            {
                Utility.UI.Dialog.Message("Error", "Selected database does not support this operation.");
                return;
            }
            if (Utility.UI.Dialog.SelectFolder(out string path))
            {
                try
                {
                    ImportNiftiForm d = new ImportNiftiForm(ConnectionManager.SelectedConnection, path);
                    d.ShowDialog();
                    ApplySettings();
                }
                catch (Exception ex)
                {
                    Utility.UI.Dialog.Message("Error", ex.Message);
                }
            }
        }

        /// <summary>
        /// The source database file is opened as a temporary connection, named the same way as in
        /// AddExistingDatabaseFile, and is never added to ConnectionManager. ImportDicomForm copies
        /// from that connection into the selected one, and only after the file passes
        /// TestConnection.
        /// </summary>
        public void ImportExternalDatabase()
        {
            if (Manager == null || !Manager.CanImportDicom)
            {
                Utility.UI.Dialog.Message("Error", "Selected database does not support this operation.");
                return;
            }
            XtraOpenFileDialog sqlitedb = new XtraOpenFileDialog();
            sqlitedb.Filter = "SQLite (*.sqlite)|*.sqlite|All Files (*.*)|*.*";
            sqlitedb.FilterIndex = 1;
            sqlitedb.Multiselect = false;
            if (sqlitedb.ShowDialog() == DialogResult.OK)
            {
                DataConnection con = new DataConnection(sqlitedb.SafeFileName.Replace(".sqlite", "").Trim(), "", sqlitedb.FileName);
                DataManager extMan = con.GetManager();
                if (extMan.TestConnection(out string version))
                {
                    ImportDicomForm d = new ImportDicomForm(ConnectionManager.SelectedConnection, con);
                    d.ShowDialog();
                    ApplySettings();
                }
                else
                {
                    Utility.UI.Dialog.Message("Error", "Could not validate database file.");
                }
            }
        }

        private void viewDicomTagsItemClick(object sender, ItemClickEventArgs e)
        {
            ViewDicomInfo();
        }

        private void newDatabaseButton_Click(object sender, EventArgs e)
        {
            CreateNewDatabase();
        }

        /// <summary>
        /// A null Connection after the dialog closes means no database was created, and nothing
        /// changes. Otherwise the new connection is added and selected under the same unique-name
        /// rule as the other add methods.
        /// </summary>
        public void CreateNewDatabase()
        {
            CreateLocalDatabaseForm form = new CreateLocalDatabaseForm();
            form.ShowDialog();
            if (form.Connection != null)
            {
                if (!ConnectionManager.Connections.ContainsKey(form.Connection.Name))
                {
                    ConnectionManager.AddConnection(form.Connection);
                    ConnectionManager.SelectedConnection = form.Connection;
                    BuildConnectionsDropdownItems();
                    SaveSettings();
                }
                else
                {
                    Utility.UI.Dialog.Message("Error", "There is already a connection called '" + form.Connection.Name + "', please choose a different name.");
                }
            }
        }

        /// <summary>
        /// Runs Manager.Vacuum only when the manager reports CanVacuum and the user confirms the
        /// warning. This is the step the delete prompt refers to for shrinking the file.
        /// </summary>
        public void VacuumDatabase()
        {
            if (Manager == null || !Manager.CanVacuum)
            {
                Utility.UI.Dialog.Message("Error", "Selected database does not support this operation.");
                return;
            }
            bool result = Utility.UI.Dialog.Ask("Warning", "This will rebuild the entire database, improving performance and optimizing size. " +
                "It is highly recommended that you create a backup of your current database before performing this operation. Do you want to continue?");
            if (result)
            {
                Manager.Vacuum();
            }
        }

        /// <summary>
        /// Only the ConnectionEnum.MICE type is handled. For it, Connection.Database is read as a
        /// file path, and the folder that contains that file is opened through the shell.
        /// </summary>
        public void OpenDatabaseFolder()
        {
            if (Manager == null)
            {
                Utility.UI.Dialog.Message("Error", "No database selected.");
                return;
            }
            if (Manager.Connection.ConnectionType == DataConnection.ConnectionEnum.MICE)
            {
                FileInfo f = new FileInfo(Manager.Connection.Database);
                if (Directory.Exists(f.Directory.FullName))
                {
                    Process.Start(Utility.IO.Folders.Shell(f.Directory.FullName));
                }
                else
                {
                    Utility.UI.Dialog.Message("Error", "Could not open folder: '" + f.Directory.FullName + "'");
                }
            }
            else
            {
                Utility.UI.Dialog.Message("Error", "Selected database does not support this operation.");
            }
        }
        private void renameSeriesButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            RenameSeries();
        }
        /// <summary>
        /// Removes duplicate selected nodes by their "seriesId" text and keeps the first node for
        /// each id. Nodes without an id are left out, so the count in the prompt is the number of
        /// distinct series: a study node plus two series nodes gives 2. The name box starts with
        /// the name of Selection[0]. Each successful rename updates the node's "name" cell and, for
        /// NodeReadDicomDB tags, their MatchString. A failed rename shows a message and the loop
        /// goes on with the other ids.
        /// </summary>
        public void RenameSeries()
        {
            if (treeList1.Selection.Count > 0)
            {
                Dictionary<string, TreeListNode> selection = new Dictionary<string, TreeListNode>();
                for (int i = 0; i < treeList1.Selection.Count; i++)
                {
                    if (treeList1.Selection[i].GetValue("seriesId") != null && !((object)treeList1.Selection[i].GetValue("seriesId")).ToString().Equals(""))
                    {
                        if (!selection.ContainsKey(((object)treeList1.Selection[i].GetValue("seriesId")).ToString()))
                        {
                            selection.Add(((object)treeList1.Selection[i].GetValue("seriesId")).ToString(), treeList1.Selection[i]);
                        }
                    }
                }
                GetStringForm form = new GetStringForm("Rename Series", ((object)treeList1.Selection[0].GetValue("name")).ToString());
                if (form.ShowDialog() == DialogResult.OK)
                {
                    if (Utility.UI.Dialog.Ask("Rename Series", "Are you sure you want to rename " + selection.Count.ToString() + " series to '" + form.NewName + "'?"))
                    {
                        // EndUpdate and CloseConnection run even if an exception is thrown.
                        treeList1.BeginUpdate();
                        try
                        {
                            Manager.OpenConnection();
                            try
                            {
                                foreach (string id in selection.Keys)
                                {
                                    bool success = Manager.RenameSeries(id, form.NewName);
                                    if (success)
                                    {
                                        selection[id].SetValue("name", form.NewName);
                                        if (selection[id].Tag is NodeReadDicomDB dicomNode)
                                        {
                                            dicomNode.MatchString = form.NewName;
                                        }
                                    }
                                    else
                                    {
                                        Utility.UI.Dialog.Message("Error", "Could not rename series " + id);
                                    }
                                }
                            }
                            finally
                            {
                                Manager.CloseConnection();
                            }
                        }
                        catch (Exception ex)
                        {
                            Utility.UI.Dialog.Message("Error", ex.Message);
                        }
                        finally
                        {
                            treeList1.EndUpdate();
                        }
                    }
                }
            }
            else
            {
                Utility.UI.Dialog.Message("Error", "Nothing selected.");
            }
        }

        /// <summary>
        /// Guarded by CanImportDicom. BatchRenameForm renames series in the selected database using
        /// a second database file that passes TestConnection. The patient list and the dropdown are
        /// rebuilt afterwards, which resets Manager and reselects the current connection.
        /// </summary>
        public void RenameSeriesFromFile()
        {
            if (Manager == null || !Manager.CanImportDicom)
            {
                Utility.UI.Dialog.Message("Error", "Selected database does not support this operation.");
                return;
            }
            bool verify = Utility.UI.Dialog.Ask("Warning", "This will rename all series in the currently selected database to the name of the corresponding " +
                "series in the database you select, are you sure you want to do this?");
            if (verify)
            {
                XtraOpenFileDialog sqlitedb = new XtraOpenFileDialog();
                sqlitedb.Filter = "SQLite (*.sqlite)|*.sqlite|All Files (*.*)|*.*";
                sqlitedb.FilterIndex = 1;
                sqlitedb.Multiselect = false;
                if (sqlitedb.ShowDialog() == DialogResult.OK)
                {
                    DataConnection con = new DataConnection(sqlitedb.SafeFileName.Replace(".sqlite", "").Trim(), "", sqlitedb.FileName);
                    DataManager extMan = con.GetManager();
                    if (extMan.TestConnection(out string version))
                    {
                        BatchRenameForm d = new BatchRenameForm(ConnectionManager.SelectedConnection, con);
                        d.ShowDialog();
                        ApplySettings();
                        BuildConnectionsDropdownItems();
                    }
                    else
                    {
                        Utility.UI.Dialog.Message("Error", "Could not validate database file.");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same duplicate removal as RenameSeries. Each successfully deleted series node
        /// is removed from its parent's children, or from the root collection when it has no
        /// parent.
        /// </summary>
        private void deleteSeriesButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (treeList1.Selection.Count > 0)
            {
                Dictionary<string, TreeListNode> selection = new Dictionary<string, TreeListNode>();
                for (int i = 0; i < treeList1.Selection.Count; i++)
                {
                    if (treeList1.Selection[i].GetValue("seriesId") != null && !((object)treeList1.Selection[i].GetValue("seriesId")).ToString().Equals(""))
                    {
                        if (!selection.ContainsKey(((object)treeList1.Selection[i].GetValue("seriesId")).ToString()))
                        {
                            selection.Add(((object)treeList1.Selection[i].GetValue("seriesId")).ToString(), treeList1.Selection[i]);
                        }
                    }
                }
                // As the prompt says, the deleted data stays in the database file until
                // VacuumDatabase is run.
                if (Utility.UI.Dialog.Ask("Delete Series", "Are you sure you want to delete " + selection.Count.ToString() + 
                    " series? Please note that the series will still remain in the database file after deletetion, to reduce the size of the file please use the vacuum maintenance option."))
                {
                    treeList1.BeginUpdate();
                    try
                    {
                        Manager.OpenConnection();
                        try
                        {
                            foreach (string id in selection.Keys)
                            {
                                bool success = Manager.DeleteSeries(id);
                                if (success)
                                {
                                    (selection[id].ParentNode != null ? selection[id].ParentNode.Nodes : treeList1.Nodes).Remove(selection[id]);
                                }
                                else
                                {
                                    Utility.UI.Dialog.Message("Error", "Could not delete series " + id);
                                }
                            }
                        }
                        finally
                        {
                            Manager.CloseConnection();
                        }

                        //Remove unused folder nodes
                        List<TreeListNode> empty = new List<TreeListNode>();
                        // Every root node left without children is collected first and removed
                        // afterwards, because the collection being iterated must not change during
                        // the loop. For example, a study whose only series was just deleted
                        // disappears from the tree. Only root nodes are checked.
                        foreach (TreeListNode node in treeList1.Nodes)
                        {
                            if (!node.HasChildren)
                            {
                                empty.Add(node);
                            }
                        }
                        foreach (TreeListNode node in empty)
                        {
                            treeList1.Nodes.Remove(node);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.UI.Dialog.Message("Error", ex.Message);
                    }
                    finally
                    {
                        treeList1.EndUpdate();
                    }
                }
            }
            else
            {
                Utility.UI.Dialog.Message("Error", "Nothing selected.");
            }
        }

        /// <summary>
        /// Only cells of the "modality" column are styled. Rows whose modality is "STUDY" get a
        /// fixed blue bold font. Other rows get DimGray, unless their "miceType" string has an
        /// entry in TypeDictionary.IoColorDictString, in which case that colour is used. Rows with
        /// a null modality keep the default look.
        /// </summary>
        private void treeList1_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
        {
            if (e.Column.FieldName == "modality")
            {
                string mod = (string)e.Node.GetValue(e.Column.AbsoluteIndex);
                if (mod != null)
                {
                    if (mod == "STUDY")
                    {
                        e.Appearance.ForeColor = Color.FromArgb(0, 122, 204);
                        e.Appearance.Font = new Font(e.Appearance.Font, FontStyle.Bold);
                    }
                    else
                    {
                        e.Appearance.ForeColor = Color.DimGray;
                        string mtype = e.Node.GetValue("miceType").ToString();
                        if (TypeDictionary.IoColorDictString.ContainsKey(mtype))
                        {
                            e.Appearance.ForeColor = TypeDictionary.IoColorDictString[mtype];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised with this control as the sender when the CREATE BATCH button is clicked. Building
        /// the batch is left to whoever subscribes.
        /// </summary>
        public delegate void CreateBatchEventHandler(object sender);
        public event CreateBatchEventHandler CreateBatchEvt;
        private void createBatchButton_Click(object sender, EventArgs e)
        {
            CreateBatchEvt?.Invoke(this);
        }

        /// <summary>
        /// Collects the distinct "seriesId" values of the selection in selection order and exports
        /// each one into the chosen folder. An exception stops the remaining exports and is shown
        /// as a message, and series already written stay on disk. The success message reports how
        /// many distinct ids there were.
        /// </summary>
        private void saveSeriesToDiskButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (Manager == null || !Manager.CanExportSeries)
            {
                Utility.UI.Dialog.Message("Error", "Selected database does not support this operation.");
                return;
            }
            if (Utility.UI.Dialog.SelectFolder(out string path))
            {
                try
                {
                    List<string> seriesIds = new List<string>();
                    for (int i = 0; i < treeList1.Selection.Count; i++)
                    {
                        if (treeList1.Selection[i].GetValue("seriesId") != null && !((object)treeList1.Selection[i].GetValue("seriesId")).ToString().Equals(""))
                        {
                            if (!seriesIds.Contains(((object)treeList1.Selection[i].GetValue("seriesId")).ToString()))
                            {
                                seriesIds.Add(((object)treeList1.Selection[i].GetValue("seriesId")).ToString());
                            }
                        }
                    }
                    foreach (string id in seriesIds)
                    {
                        Manager.ExportSeries(id, path);
                    }

                    Utility.UI.Dialog.Message("Export", "Exported " + seriesIds.Count.ToString() + " series to \"" + path + "\"");
                }
                catch (Exception ex)
                {
                    Utility.UI.Dialog.Message("Error", ex.Message);
                }
            }
        }

        /// <summary>
        /// Guarded by CanImportData. A .csv file is read as semicolon-separated. A .mat file is
        /// read by running a NodeReadXPS and polling its Status every 30 ms until it stops running;
        /// this wait does not pump window messages. If the reader ends with an error or its "Data"
        /// output is not ready, the list of data stays empty and nothing is imported.
        /// </summary>
        private void addDataFileButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (Manager == null || !Manager.CanImportData)
            {
                Utility.UI.Dialog.Message("Error", "Selected database does not support this operation.");
                return;
            }
            if (Utility.UI.Dialog.OpenFile(new string[] { ".mat", ".csv" }, out FileInfo file))
            {
                try
                {
                    List<DataCollection> datas = new List<DataCollection>();
                    if (file.Extension.ToLower() == ".csv")
                    {
                        NodeReadCSV.ReadCSV(file.FullName, false, ";");
                        datas.Add(NodeReadCSV.ReadCSV(file.FullName, false, ";"));
                    }
                    else if (file.Extension.ToLower() == ".mat")
                    {
                        NodeReadXPS readxps = new NodeReadXPS();
                        readxps.File = (FileString)file.FullName;
                        readxps.Run();
                        while (readxps.Status == Node.NodeStatus.Running)
                        {
                            Thread.Sleep(30);
                        }
                        if (!readxps.RunError && readxps.Outputs["Data"].IsReady)
                        {
                            datas.Add(readxps.Outputs["Data"].GetValue<DataCollection>());
                        }
                    }
                    else
                    {
                        Utility.UI.Dialog.Message("Error", "Unknown extension '" + file.Extension.ToLower() + "'.");
                        return;
                    }
                    // A series that already has a linked "DATA" series is skipped with a message.
                    // For example, with two series selected and one of them already linked, one
                    // message is shown and one import is done.
                    List<string> seriesIds = new List<string>();
                    for (int i = 0; i < treeList1.Selection.Count; i++)
                    {
                        if (treeList1.Selection[i].GetValue("seriesId") != null && !((object)treeList1.Selection[i].GetValue("seriesId")).ToString().Equals(""))
                        {
                            if (!seriesIds.Contains(((object)treeList1.Selection[i].GetValue("seriesId")).ToString()))
                            {
                                if (Manager.GetLinkedSeries(((object)treeList1.Selection[i].GetValue("seriesId")).ToString(), new[] { "DATA" }).Count > 0)
                                {
                                    Utility.UI.Dialog.Message("Error", "Currently only one data file can be linked to a series. Please delete the existing data first.");
                                }
                                else
                                {
                                    seriesIds.Add(((object)treeList1.Selection[i].GetValue("seriesId")).ToString());
                                }
                            }
                        }
                    }
                    Manager.OpenConnection();
                    // Every collection is named "XPS" and imported for each remaining series id,
                    // which is parsed as an int. A failure for one pair is shown as a message and
                    // the loops go on with the rest.
                    foreach (string id in seriesIds)
                    {
                        foreach (DataCollection data in datas)
                        {
                            try
                            {
                                data.Name = "XPS";
                                Manager.ImportData(data, int.Parse(id));
                            }
                            catch (Exception ex)
                            {
                                Utility.UI.Dialog.Message("Error", ex.Message);
                            }
                        }
                    }
                    Manager.CloseConnection();
                }
                catch (Exception ex)
                {
                    Utility.UI.Dialog.Message("Error", ex.Message);
                }
            }
        }
    }
}
