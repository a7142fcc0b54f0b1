/*
 * Connects the process-editor panels to the main window by handling their events for undo and
 * redo, edit requests, copy, focus, status changes, save requests and closing. The form keeps the
 * focused panel in SelectedMicePanel and a most-recent-first list of dock panels in
 * panelSelectionList. Focus changes refresh the settings grid, the output viewers and the status
 * bar from the focused panel. Group and machine-learning nodes open in extra panels bound to the
 * node's own inner process, and these panels are closed along with the process that holds the
 * node. Files are opened, saved and saved-as here, and the group-library menu is built from the
 * library folder on disk.
 */
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.ToolbarForm;
using DevExpress.XtraBars.Docking.Helpers;
using DevExpress.XtraBars.Utils;
using DevExpress.XtraEditors.ButtonPanel;
using DevExpress.XtraGrid.Views.Grid;
using Mice.Controls;
using Mice.Forms;
using Mice.Nodes;
using Mice.Utility;
using Mice.Utility.IO;
using Mice.Utility.Plugin;
using Rennovia.Licensing;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using DevExpress.XtraBars.ToolTips;
using DevExpress.XtraEditors.Controls;
using Mice.Nodes.MachineLearning;
using Mice.Utility.UI;

namespace Mice
{
    internal  partial class MainForm : ToolbarForm
    {
        #region Attached group processes
        /// <summary>
        /// Closes every open panel that edits a group or machine-learning node found in the given
        /// list. A panel matches if its AttachedGroup or its AttachedNode is in the list, and
        /// matching uses Contains on the list.
        /// </summary>
        private void CloseAttachedGroups(List<Node> nodes)
        {
            // Panels are gathered first and closed afterwards, because closing can run
            // processPanel_ClosingPanel, which removes controls from MicePanels; closing inside
            // the first loop would change the collection while it is being enumerated.
            List<DevExpress.XtraBars.Docking.DockPanel> removeList = new List<DevExpress.XtraBars.Docking.DockPanel>();
            foreach (var control in MicePanels)
            {
                if (control.AttachedToGroup && nodes.Contains(control.AttachedGroup))
                {
                    removeList.Add(control.ParentDockPanel);
                }
                if(control.AttachedToNode && nodes.Contains(control.AttachedNode))
                {
                    removeList.Add(control.ParentDockPanel);
                }
            }

            // remove Selected controls
            foreach (var remove in removeList)
            {
                // A close that runs processPanel_ClosingPanel calls the overload below for the
                // closed panel, so editors of groups nested inside it are closed in turn, level by
                // level.
                dockManager.DockController.Close(remove);
            }
        }

        /// <summary>
        /// Removes attached dock panels that is using the same group attached as the provided control
        /// </summary>
        /// <param name="control"></param>
        private void CloseAttachedGroups(MiceProcessControl control)
        {
            List<DevExpress.XtraBars.Docking.DockPanel> removeList = new List<DevExpress.XtraBars.Docking.DockPanel>();
            foreach (var c in MicePanels)
            {
                if (c.AttachedToGroup && control.CurrentProcess.Nodes.Contains(c.AttachedGroup))
                {
                    removeList.Add(c.ParentDockPanel);
                }
                if (c.AttachedToNode && control.CurrentProcess.Nodes.Contains(c.AttachedNode))
                {
                    removeList.Add(c.ParentDockPanel);
                }
            }

            // remove Selected controls
            foreach (var remove in removeList)
            {
                dockManager.DockController.Close(remove);
            }
        }
        #endregion

        #region Control events

        /// <summary>
        /// Attached editors for nodes in the sender's process are closed before the undo changes
        /// that process's nodes.
        /// </summary>
        private void processPanel_BeforeUndo(object sender, ChangeEventArgs e)
        {
            CloseAttachedGroups((MiceProcessControl)sender);
        }

        /// <summary>
        /// Same as for undo: attached editors for nodes in the process are closed before the redo
        /// changes it.
        /// </summary>
        private void processPanel_BeforeRedo(object sender, ChangeEventArgs e)
        {
            CloseAttachedGroups((MiceProcessControl)sender);
        }

        /// <summary>
        /// Opens the editor for the node that asked for one. The match is on the exact runtime
        /// type, so a subclass of a listed node type opens nothing, and types not listed here are
        /// ignored.
        /// </summary>
        void processPanel_RequestEdit(object sender, EditEventArgs e)
        {
            // Each editor below that is a modal form is followed by RefreshValue, so the settings
            // grid shows the values changed in the dialog once it closes.
            System.Type nodeType = e.Node.GetType();           
            
            if (nodeType == typeof(NodeElastixProcessor))
            {
                // The null first argument goes through a BaseEdit cast to pick the right
                // constructor; here the editor works directly on the node.
                ElastixEditorForm eEditor = new ElastixEditorForm((DevExpress.XtraEditors.BaseEdit)null, (NodeElastixProcessor)e.Node);
                eEditor.ShowDialog();
                nodeSettingsControl.RefreshValue();
            }
            else if (nodeType == typeof(NodePlugin))
            {
                EditPlugin(e.Node as NodePlugin);
            }
            else if (nodeType == typeof(NodeGroup))
            {
                EditGroup((NodeGroup)e.Node);
            }
            else if (nodeType == typeof(NodeMatlabProcessor))
            {
                MatlabEditorForm eEditor = new MatlabEditorForm(null, (NodeMatlabProcessor)e.Node);
                eEditor.ShowDialog();
                nodeSettingsControl.RefreshValue();
            }
            else if (nodeType == typeof(NodePythonProcessor))
            {
                PythonEditorForm ePyEditor = new PythonEditorForm((DevExpress.XtraEditors.BaseEdit)null, (NodePythonProcessor)e.Node);
                ePyEditor.ShowDialog();
                nodeSettingsControl.RefreshValue();
            }
            else if (nodeType == typeof(NodePhantomBrainwebMR))
            {
                TissueParametersEditorForm ePar = new TissueParametersEditorForm((DevExpress.XtraEditors.BaseEdit)null, (NodePhantomBrainwebMR)e.Node);
                ePar.ShowDialog();
                nodeSettingsControl.RefreshValue();
            }
            else if (nodeType == typeof(NodeStructRenamer))
            {
                StructNameMapperEditorForm eStructNameMapper = new StructNameMapperEditorForm(null, (NodeStructRenamer)e.Node);
                eStructNameMapper.ShowDialog();
                nodeSettingsControl.RefreshValue();
            }
            else if (nodeType == typeof(NodeMachineLearning))
            {
                EditMachineLearning(e.Node as NodeMachineLearning);
            }
        }
        #endregion       

        #region Node creation
        /// <summary>
        /// Opens the plugin definition behind a plugin node in a designer document, but only when
        /// the license has the Premium feature.
        /// </summary>
        private void EditPlugin(NodePlugin nodePlugin)
        {
            if (LicenseManager.HasFeature(LicenseManager.LicenseFeature.Premium))
            {
                // The node stores the key of its definition in PluginManager.PluginLibrary under
                // the setting "PluginID".
                string pluginId = nodePlugin.GetSetting<string>("PluginID");
                if (PluginManager.PluginLibrary.ContainsKey(pluginId))
                {                  
                    // If a designer for the same plugin ID is already open, that document is
                    // brought to the front instead of opening a second copy.
                    foreach (var view in documentManager.View.Documents)
                    {
                        if (view.Control.GetType() == typeof(PluginDesginerControl))
                        {
                            PluginDesginerControl pluginDesigner = (view.Control as PluginDesginerControl);
                            if (pluginDesigner.GetPluginID() == pluginId)
                            {
                                documentManager.View.ActivateDocument(pluginDesigner);
                                return;
                            }
                        }
                    }
                    
                    // A new designer is created and the definition is loaded into it. AfterSave is
                    // hooked before the document is added.
                    var dPanel = new PluginDesginerControl(PluginDefinition.PluginType.Python);
                    dPanel.AfterSave += PluginDesignerAfterSave;
                    dPanel.SetDefiniton(PluginManager.PluginLibrary[pluginId]);
                    var document = documentManager.View.AddDocument(dPanel);
                    // The control keeps a reference to the document that hosts it, so this
                    // assignment has to follow AddDocument.
                    dPanel.Document = document;
                    documentManager.View.ActivateDocument(dPanel);
                    // Loading the definition can count as an edit, so the designer is reset to
                    // unchanged after loading and starts out clean.
                    dPanel.SetUnchanged();                    
                }
                else // should not happen.
                {
                    Utility.UI.Dialog.Message("Error", "Missing plugin ID: " + pluginId);
                }
            }
            else                        
            {
                // Without the feature, only the notice is shown and the title text is set again;
                // no document opens.
                Utility.UI.Dialog.LicenseNotice("The node you are trying to add is only available in MICE Toolkit Premium.");
                SetTitleText();
            }
        }

        /// <summary>
        /// Opens the inner process of a group node in its own panel, or selects the panel already
        /// open for that node. Nodes are compared by reference.
        /// </summary>
        private void EditGroup(NodeGroup node)
        {
            foreach (var control in MicePanels)
            {
                if (control.AttachedToGroup && control.AttachedGroup == node)
                {
                    control.Select();                    
                    return;
                }
            }

            // The panel is bound to node.GroupProcess itself, so edits change the group directly;
            // this is why Save and SaveAs refuse to save such panels.
            var p = new MiceProcessControl();
            p.AttachedToGroup = true;
            p.AttachedGroup = node;
            p.CurrentProcess = node.GroupProcess;            
            // The null file name leaves the panel without a path, and the "[GROUP] " prefix marks
            // the panel title.
            AddNewProcess("[GROUP] " + node.Name, null, p);            
        }

        /// <summary>
        /// Works like EditGroup for machine-learning nodes, and reuses a panel already attached to
        /// the same node.
        /// </summary>
        private void EditMachineLearning(NodeMachineLearning node)
        {
            foreach (var control in MicePanels)
            {
                if (control.AttachedToNode && control.AttachedNode == node)
                {
                    control.Select();
                    return;
                }
            }

            // The ML panel is built with the node's backend, and its palette is limited so only
            // machine-learning node types can be added to the inner process.
            var p = new MiceMLProcessControl(node.MLbackend);
            p.AttachedToNode = true;
            p.AttachedNode = node;
            p.FilterAllNodesExcept(Node.NodeTypes.MachineLearning);
            p.CurrentProcess = node.MLrocess;

            AddNewProcess("[ML] " + node.Name, null, p);
        }
        #endregion

        /// <summary>
        /// Control.MousePosition is in screen coordinates, so the popup opens at the cursor
        /// whatever control raised the event.
        /// </summary>
        private void processPanel_RequestRightClickMenu(object sender, ChangeEventArgs e)
        {              
            processPanelPopupMenu.ShowPopup(Control.MousePosition);
        }
        private void processPanel_RequestSave(object sender, ChangeEventArgs e)
        {
            RequestSave(sender as MiceProcessControl);
        }

        /// <summary>
        /// A null or empty FullFileName means the process has never been saved, so the user is
        /// asked for a path; otherwise it is written in place.
        /// </summary>
        private void RequestSave(MiceProcessControl control)
        {
            // no file , save as
            if ((control.FullFileName == null || control.FullFileName.Length == 0))
            {
                SaveAs(control);
            }
            // file name, save
            else
            {
                Save(control);
            }
        }

        #region UI events
        /// <summary>
        /// Node settings are read-only while the selected process is evaluating. With no selected
        /// panel the grid is left as it is.
        /// </summary>
        private void UpdateSettingsStatus()
        {
            if (SelectedMicePanel != null)
            {
                nodeSettingsControl.Enabled = !SelectedMicePanel.CurrentProcess.Evaluating;
            }
        }
        #endregion

        /// <summary>
        /// The copied nodes are passed to every open panel, so nodes copied in one panel can be
        /// pasted into any other.
        /// </summary>
        private void processPanel_Copy(object sender, CopyEventArgs e)
        {
            foreach (MiceProcessControl c in MicePanels)
            {
                c.ClipboardNodes = e.CopiedNodes;
            }
        }

        /// <summary>
        /// Makes the focused panel the selected one and moves its dock panel to the front of the
        /// selection history.
        /// </summary>
        private void processPanel_GotFocus(object sender, EventArgs e)
        {
            MiceProcessControl control = (MiceProcessControl)sender;

            // The StatusChanged handler moves from the old panel to the new one, so only the
            // selected panel drives the status bar. Without the unsubscribe, a panel that lost
            // focus would keep overwriting it.
            if (SelectedMicePanel != control)
            {
                if (SelectedMicePanel != null)
                {
                    SelectedMicePanel.StatusChanged -= SelectedMicePanel_StatusChanged;
                }

                // SelectedMicePanel must be assigned before UpdateSelections and
                // UpdateSettingsStatus, because both read it.
                SelectedMicePanel = control;
                UpdateSelections();
                UpdateSettingsStatus();

                SelectedMicePanel.StatusChanged += SelectedMicePanel_StatusChanged;
                SetStatusBar(SelectedMicePanel);
            }

            // Update the panel selection order
            if (panelSelectionList.Contains(control.ParentDockPanel))
            {
                panelSelectionList.Remove(control.ParentDockPanel);
            }
            panelSelectionList.Insert(0, control.ParentDockPanel);
        }

        /// <summary>
        /// Shows a control's status text, colour, node count and run-button state. With a null
        /// control it resets everything to an idle state with the run button disabled.
        /// </summary>
        private void SetStatusBar(MiceProcessControl control = null)
        {
            if (control != null)
            {
                statusLabelItem.Caption = control.StatusText;
                // The skin colour is written only when it differs from the colour for the current
                // status type.
                if (statusBarSkinElement.Color.BackColor != statusColorDict[control.StatusType])
                {
                    statusBarSkinElement.Color.BackColor = statusColorDict[control.StatusType];
                }
                // For example, a process with 12 nodes shows "N: 12".
                nodeCountItem.Caption = "N: " + control.CurrentProcess.Nodes.Count.ToString();

                // Run button
                if (control.CurrentProcess.Aborting && !control.CurrentProcess.Aborted)
                {
                    if (runButtonItem.Enabled || runButtonItem.ImageIndex != 3)
                    {
                        // BeginUpdate and EndUpdate group the four property changes into one
                        // refresh of the bar item.
                        runButtonItem.BeginUpdate();
                        runButtonItem.ImageIndex = 3;
                        runButtonItem.Caption = "Stopping";
                        runButtonItem.Enabled = false;
                        runButtonItem.Hint = "Start Evaluation (Space)";
                        runButtonItem.EndUpdate();
                        return;
                    }
                }
                // Each branch below rewrites the button only when its image index or enabled state
                // does not match the target state.
                if (control.CurrentProcess.Evaluating)
                {
                    if (runButtonItem.ImageIndex != 3 || !runButtonItem.Enabled)
                    {
                        runButtonItem.BeginUpdate();
                        runButtonItem.ImageIndex = 3;
                        runButtonItem.Caption = "Stop";
                        runButtonItem.Enabled = true;
                        runButtonItem.Hint = "Stop Evaluation (Space)";
                        runButtonItem.EndUpdate();
                    }
                }
                else if (!control.CurrentProcess.Evaluating)
                {
                    if (runButtonItem.ImageIndex != 2 || !runButtonItem.Enabled)
                    {
                        runButtonItem.BeginUpdate();
                        runButtonItem.ImageIndex = 2;
                        runButtonItem.Caption = "Start";
                        runButtonItem.Enabled = true;
                        runButtonItem.Hint = "Start Evaluation (Space)";
                        runButtonItem.EndUpdate();
                    }
                }
            }
            else
            {
                statusLabelItem.Caption = "Ready";
                statusBarSkinElement.Color.BackColor = statusColorDict[MiceProcessControl.StatusMessageType.Idle];

                nodeCountItem.Caption = "N: 0";
                runButtonItem.Enabled = false;

                runButtonItem.ImageIndex = 2;
                runButtonItem.Caption = "Start";
            }
        }
        /// <summary>
        /// Hooked only on the selected panel (see processPanel_GotFocus), so the status bar follows
        /// that panel alone.
        /// </summary>
        private void SelectedMicePanel_StatusChanged(object sender, ChangeEventArgs e)
        {
            SetStatusBar(sender as MiceProcessControl);         
        }


        #region FileIO
        /// <summary>
        /// Runs when a process panel is closing. It can ask to save the process, cancel the close,
        /// unhook the panel from the form, close editors attached to its nodes and release the
        /// process.
        /// </summary>
        private void processPanel_ClosingPanel(object sender, DevExpress.XtraBars.Docking.DockPanelCancelEventArgs e)
        {
            DockPanel panel = (DockPanel)sender;

            // Update the panel selection order
            if (panelSelectionList.Contains(panel))
            {
                panelSelectionList.Remove(panel);
            }

            // The process control is taken from the first child of the panel's ControlContainer,
            // so this expects the layout in which AddNewProcess puts one control in each panel.
            MiceProcessControl control = (MiceProcessControl)((DevExpress.XtraBars.Docking.ControlContainer)panel.Controls[0]).Controls[0];

            // Save changes, if any
            if (control.Changed)
            {
                // Yes saves through RequestSave, which may show a Save As dialog; No closes
                // without saving; Cancel stops the close.
                DialogResult result = Utility.UI.Dialog.AskYesNoCancel("Save?", "Process '" + control.Title + "' not saved, do you want to save it now?", "Save", "Don't Save", "Cancel");
                switch (result)
                {
                    case DialogResult.No:
                        break;
                    case DialogResult.Yes:
                        RequestSave(control);
                        break;
                    case DialogResult.Cancel:
                        // Setting e.Cancel keeps the panel open. The return leaves the panel in
                        // MicePanels and leaves the current selection as it is.
                        e.Cancel = true;
                        return;
                    default:
                        break;
                }
            }

            // If it's the selected panel, remove it
            if (SelectedMicePanel == control)
            {
                // The selection is cleared before the later refreshes, so they do not read a
                // control that is closing.
                SelectedMicePanel = null;
            }
            MicePanels.Remove(control);

            // Close attached groups
            CloseAttachedGroups(control);

            // Clear and dispose of process, if not attached to group or ML node
            if (!control.AttachedToGroup && !control.AttachedToNode)
            {
                // Events are locked first, so the abort and the clear do not raise updates from a
                // control that is going away. WaitAbort blocks until evaluation has stopped before
                // the process is cleared and disposed.
                control.LockEvents = true;
                control.AbortEvaluation();
                control.WaitAbort();
                control.ClearProcess();

                control.Dispose();
            }

            UpdateSelections();
            // With no argument the status bar goes back to "Ready". The panel activated next can
            // then update it again.
            SetStatusBar();

            // Activate next selected panel
            if (panelSelectionList.Count > 0)
            {
                // The most recently focused panel that is still open becomes active.
                dockManager.ActivePanel = panelSelectionList[0];
            }
        }
        #endregion

        private void processPanel_SelectionChanged(object sender, EventArgs e)
        {
            UpdateSelections();
        }

        /// <summary>
        /// Fills the settings grid by priority: a selected node, then a selected note, then the
        /// process itself when nothing is selected. Any other selection, such as several nodes,
        /// clears the grid.
        /// </summary>
        private void UpdateSelections()
        {
            if (SelectedMicePanel != null)
            {
                if (SelectedMicePanel.SelectedNode != null)
                {
                    nodeSettingsControl.SelectedObject = SelectedMicePanel.SelectedNode;
                }
                else if (SelectedMicePanel.SelectedNote != null)
                {
                    nodeSettingsControl.SelectedObject = SelectedMicePanel.SelectedNote;
                }
                else if (SelectedMicePanel.SelectedNodes.Count == 0)
                {
                    nodeSettingsControl.SelectedObject = SelectedMicePanel.CurrentProcess;
                }
                else
                {
                    nodeSettingsControl.Clear();
                }

                // The output viewers always get SelectedNode, which may be null, for example when
                // a note or several nodes are selected.
                imageOutputsControl.SetNode(SelectedMicePanel.SelectedNode);
                dataOutputsControl.SetNode(SelectedMicePanel.SelectedNode);
                plotOutputsControl.SetNode(SelectedMicePanel.SelectedNode);
                structureOutputsControl.SetNode(SelectedMicePanel.SelectedNode);
            }
            else
            {
                nodeSettingsControl.Clear();
            }
        }

        /// <summary>
        /// Writes a line to the console under the sender name "MICE". Nothing is written while
        /// consoleControl is null.
        /// </summary>
        public void WriteToConsole(string text)
        {
            if (consoleControl != null)
            {
                // From a non-UI thread the write is queued to the UI thread with BeginInvoke,
                // which returns without waiting for the write.
                if (InvokeRequired)
                {
                    this.BeginInvoke((MethodInvoker)(()=> {
                        consoleControl.WriteLine("MICE", text);
                    }));
                }
                else
                {
                    consoleControl.WriteLine("MICE", text);
                }
            }
        }


        /// <summary>
        /// Same marshalling as the overload above, but with a caller-chosen sender label.
        /// </summary>
        public void WriteToConsole(string sender, string text)
        {
            if (consoleControl != null)
            {
                if (InvokeRequired)
                {
                    this.BeginInvoke((MethodInvoker)(() => {
                        consoleControl.WriteLine(sender, text);
                    }));
                }
                else
                {
                    consoleControl.WriteLine(sender, text);
                }
            }
        }

        /// <summary>
        /// Several files can be picked at once, and each one opens in its own panel.
        /// </summary>
        private void openButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            DevExpress.XtraEditors.XtraOpenFileDialog openFileDialog1 = new DevExpress.XtraEditors.XtraOpenFileDialog();
            openFileDialog1.Filter = "MICE (.ice)|*.ice|All Files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.Multiselect = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                OpenProcessFiles(openFileDialog1.FileNames);
            }
        }

        #region File I/O
        /// <summary>
        /// With showError false, missing and unreadable files are skipped without any message.
        /// </summary>
        private void OpenProcessFiles(StringCollection files, bool showError = true)
        {
            foreach (string file in files)
            {
                OpenProcessFile(file, showError);
            }
        }

        /// <summary>
        /// Path arrays, as from the open dialog, always report errors.
        /// </summary>
        private void OpenProcessFiles(string[] files)
        {
            foreach (string file in files)
            {
                OpenProcessFile(file, true);
            }
        }

        /// <summary>
        /// Loads one process file into a new panel titled with the process name and bound to the
        /// file's full path.
        /// </summary>
        private void OpenProcessFile(string file, bool showError = true)
        {
            FileInfo info = new FileInfo(file);
            if (info.Exists)
            {
                try
                {
                    MiceProcess process = MiceProcess.Load(info.FullName);
                    MiceProcessControl control = AddNewProcess(process.Name, info.FullName, null);
                    // The panel is created before the process is loaded into it, so a failure in
                    // SetProcess after that point leaves the new panel open.
                    control.SetProcess(process, true);
                    control.SetStatusMessage("Loaded process '" + info.Name + "'");

                }
                catch
                {
                    if (showError)
                    {
                        Utility.UI.Dialog.Message("Error", "Could not open '" + file + "'.");
                    }
                }

            }
            else if (showError)
            {
                Utility.UI.Dialog.Message("Error", "File '" + file + "' does not exsist.");
            }

        }
        #endregion

        #region Load and save

        /// <summary>
        /// The attached-panel checks repeat the ones in SaveAs; SaveAs also runs them itself, so
        /// callers such as RequestSave are covered too.
        /// </summary>
        private void SaveAsButtonClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                var control = SelectedMicePanel;
                //  some checks if the control is attached to a group etc                
                if (control.AttachedToGroup)
                {
                    Utility.UI.Dialog.Message("Group Edit", "This process is attached to a group node and cant't be saved as a normal process. To create a normal process from this group process copy all the nodes and paste it into a new process.");
                    return;
                }
                if (control.AttachedToNode)
                {
                    Utility.UI.Dialog.Message("Edit", "This process cant't be saved in a normal way.");
                    return;
                }
                SaveAs(control);
            }
        }

        /// <summary>
        /// Asks the user to confirm the warning about sensitive content, lets them choose a path,
        /// then saves the process there and rebinds the panel to that path.
        /// </summary>
        void SaveAs(MiceProcessControl micePanel)
        {


            if (micePanel.AttachedToGroup)
            {
                Utility.UI.Dialog.Message("Group Edit", "This process is attached to a group node and cant't be saved as a normal process. To create a normal process from this group process copy all the nodes and paste it into a new process.");
                return;
            }
            if (micePanel.AttachedToNode)
            {
                Utility.UI.Dialog.Message("Edit", "This process cant't be saved in a normal way.");
                return;
            }

            if(Utility.UI.Dialog.Ask("WARNING!", "The saved process file may contain sensitive information that was entered into the process and/or sensetive information about the data that has been used in the process."+
                "<br><br>"+
                "Do you still want to continue?"))
            {
                DevExpress.XtraEditors.XtraSaveFileDialog saveFileDialog = new DevExpress.XtraEditors.XtraSaveFileDialog();
                saveFileDialog.Filter = "MICE (*.ice)|*.ice";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;

                // An existing path pre-fills the folder and the file name. Otherwise the name
                // comes from the process, so a process named "Scan" is suggested as "Scan.ice".
                if (micePanel.FullFileName != null && micePanel.FullFileName.Trim().Length > 0)
                {
                    FileInfo info = new FileInfo(micePanel.FullFileName);
                    saveFileDialog.InitialDirectory = info.DirectoryName;
                    saveFileDialog.FileName = info.Name;
                }
                else
                {
                    saveFileDialog.FileName = micePanel.CurrentProcess.Name + ".ice";
                }



                // If the dialog is cancelled, nothing is written and FullFileName stays as it was.
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    micePanel.Save(saveFileDialog.FileName);
                    // After the path is stored, RequestSave goes straight to Save for this panel
                    // from then on.
                    micePanel.FullFileName = saveFileDialog.FileName;
                    micePanel.SetStatusMessage("Saved process to '" + saveFileDialog.FileName + "'");
                }
            }            
        }

        /// <summary>
        /// Writes to the panel's current FullFileName without asking. Callers must make sure the
        /// name is set, as RequestSave does.
        /// </summary>
        private void Save(MiceProcessControl micePanel)
        {
            if (micePanel.AttachedToGroup)
            {
                Utility.UI.Dialog.Message("Group Edit", "This process is attached to a group node and cant't be saved in a normal way, the group process is updated while you change it. To create a normal process from this group process copy all the nodes and paste it into a new process.");
                return;
            }
            if (micePanel.AttachedToNode)
            {
                Utility.UI.Dialog.Message("Edit", "This process cant't be saved in a normal way.");
                return;
            }

            micePanel.Save(micePanel.FullFileName);
            micePanel.SetStatusMessage("Saved process to '" + micePanel.FullFileName + "'");
        }


        #endregion

        private void exitButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Draws text onto a square, premultiplied-ARGB bitmap that is cleared to the background
        /// colour. The text uses 7-pixel Arial at x = 1 and y = size / 2 - 3, so a 16-pixel icon
        /// draws its text starting at y = 5.
        /// </summary>
        public Bitmap GenerateMenuIcon(string text, int size, Color c, Color backColor)
        {
            Bitmap bitmap = new Bitmap(size, size, PixelFormat.Format32bppPArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(backColor);
                g.DrawString(text, new Font("Arial", 7.0f, FontStyle.Regular, GraphicsUnit.Pixel), new SolidBrush(c), 1, 0.5f * size - 3);
            }
            return bitmap;
        }

        /// <summary>
        /// Draws a filled circle with a dark grey outline on a square bitmap. The fill is drawn
        /// without anti-aliasing and the outline with it. For size 16 the ellipse box starts at (1,
        /// 0) and is 15 by 15.
        /// </summary>
        public Bitmap GenerateStatusIcon(int size, Color c, Color backColor)
        {
            Bitmap bitmap = new Bitmap(size, size, PixelFormat.Format32bppPArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(backColor);
                g.FillEllipse(new SolidBrush(c), 1, 0, size - 1, size - 1);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawEllipse(new Pen(System.Drawing.Color.FromArgb(50, 50, 50)), 1, 0, size - 1, size - 1);
                // Smoothing is switched back off after the outline is drawn.
                g.SmoothingMode = SmoothingMode.None;
            }
            return bitmap;
        }

        #region Group library
        /// <summary>
        /// Rebuilds the group-library menu from the folder on disk. Batching with BeginUpdate and
        /// EndUpdate makes the menu redraw once.
        /// </summary>
        private void BuildGroupLibrary()
        {
            barGroupLibrary.BeginUpdate();
            barGroupLibrary.ClearLinks();
            // The folder is created first, so the directory listing in BuildSubMenuGroup does not
            // throw on a first run.
            Folders.CreateIfMissing(Folders.GroupLibFolder);
            BuildSubMenuGroup(barGroupLibrary, Folders.GroupLibFolder, barGroupLibrary.Glyph);
            barGroupLibrary.EndUpdate();
        }

        /// <summary>
        /// Fills one menu level from one folder and recurses depth-first, so each subfolder becomes
        /// a submenu. Subfolders are added before the group buttons at each level.
        /// </summary>
        private void BuildSubMenuGroup(BarSubItem item, string path, System.Drawing.Image dirGlyph)
        {
            string[] dirs = Directory.GetDirectories(path);
            string[] files = Directory.GetFiles(path);

            foreach (string dir in dirs)
            {
                BarSubItem s = new BarSubItem();
                s.PaintStyle = BarItemPaintStyle.CaptionGlyph;
                s.Glyph = dirGlyph;
                s.AllowGlyphSkinning = DefaultBoolean.False;
                // The caption is the last segment of the path, so ".../Groups/Filters" shows as
                // "Filters".
                s.Caption = dir.Split(System.IO.Path.DirectorySeparatorChar).Last();
                item.AddItem(s);
                BuildSubMenuGroup(s, dir, dirGlyph);
            }

            // Each file is parsed as XML and loaded as a process, and every group node in it
            // becomes a button. An exception from one file shows a message and then moves on to
            // the next file.
            foreach (string file in files)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);

                    MiceProcess process = MiceProcess.Load(doc);

                    bool deletedFile = false;
                    // A file that failed to load or has placeholder nodes can be opened for
                    // editing or deleted. If the user refuses both, it stays in place and is
                    // skipped for now.
                    if (process.LoadError || process.HasDummy())
                    {
                        if (Utility.UI.Dialog.Ask("Group Load Error", "Errors occurred when loading group: '" + file + "'.<br><br>This could be because the group was created in an older version of mice.<br><br>Do you want to open this file for editing?"))
                        {
                            MiceProcessControl control = this.AddNewProcess(process.Name, null, null);
                            // The editing panel is bound to the library file, so saving it writes
                            // the fix straight back to the library.
                            control.FullFileName = file;
                            control.CurrentProcess = process;
                        }
                        else if (Utility.UI.Dialog.Ask("Delete group?", "Do you want to remove this group from your library?<br><br>This will delete the group permanently."))
                        {
                            // deletedFile is set before the delete is tried, so a file whose
                            // deletion fails is still left out of the menu for this build.
                            deletedFile = true;
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception ex)
                            {
                                Utility.UI.Dialog.Message("Error", ex.Message);
                            }
                        }
                    }

                    if (!deletedFile)
                    {
                        // Files from an older format that loaded cleanly are saved again in place,
                        // which upgrades them on disk.
                        if (process.OlderVersion && !process.LoadError && !process.HasDummy())
                        {
                            process.Save(file);
                        }

                        bool addedFile = false;
                        // Only top-level NodeGroup nodes, matched by exact type, get buttons, so
                        // one file can add several entries. The file path in Tag tells the click
                        // handler which file to load.
                        foreach (Node n in process.Nodes)
                        {
                            if (n.GetType() == typeof(NodeGroup))
                            {
                                BarButtonItem b = new BarButtonItem();
                                b.Caption = n.Name;
                                b.SuperTip = Utility.UI.ToolTipHelper.GenerateCustomNodeToolTip(n);
                                b.Tag = file;
                                b.ItemClick += addGroupButtonItemClick;
                                item.AddItem(b);
                                addedFile = true;
                            }
                        }

                        // A clean file with no group node is treated as a group in the old format:
                        // a process whose nodes make up the group.
                        if (!addedFile && !process.LoadError && !process.HasDummy() && !deletedFile)
                        {
                            // old group, convert
                            if (MiceProcess.CheckGroupCreation(process.Nodes).Count == 0)
                            {
                                // The title and description come from the GroupTitle and
                                // GroupDescription attributes on the MICE root element. Without
                                // them the process name and an empty description are used.
                                XmlNode n = doc.SelectSingleNode("MICE");

                                string title = process.Name;
                                string des = "";

                                if (n != null)
                                {
                                    if (n.Attributes["GroupTitle"] != null)
                                    {
                                        title = n.Attributes["GroupTitle"].Value.ToString();
                                    }

                                    if (n.Attributes["GroupDescription"] != null)
                                    {
                                        des = n.Attributes["GroupDescription"].Value.ToString();
                                    }
                                }


                                // The file's nodes are replaced by one new group that holds them,
                                // and the file is overwritten, so this conversion runs only once
                                // for each file.
                                var group = MiceProcess.CreateGroup(title, des, process.Nodes);
                                process.Nodes.Clear();
                                process.Nodes.Add(group);
                                process.Save(file);

                                BarButtonItem b = new BarButtonItem();
                                b.Caption = group.Name;
                                b.SuperTip = Utility.UI.ToolTipHelper.GenerateCustomNodeToolTip(group);
                                b.Tag = file;
                                b.ItemClick += addGroupButtonItemClick;
                                item.AddItem(b);
                                addedFile = true;
                                Utility.UI.Dialog.Message("Group Creation", "Converted group library file for group: '" + group.Name + "' to the new group file format.");
                            }
                            // show error for not loaded file
                            else if (Utility.UI.Dialog.Ask("Group Load Error", "Errors occurred when loading group: '" + file + "'.<br><br>This could be because the group was created in an older version of mice.<br><br>Do you want to open this file for editing?"))
                            {
                                MiceProcessControl control = this.AddNewProcess(process.Name, null, null);
                                control.FullFileName = file;
                                control.CurrentProcess = process;
                            }
                            else if (Utility.UI.Dialog.Ask("Delete group?", "Do you want to remove this group from your library?<br><br>This will delete the group permanently."))
                            {
                                try
                                {
                                    // As above, the flag is set before the delete is tried.
                                    deletedFile = true;
                                    File.Delete(file);
                                }
                                catch (Exception ex)
                                {
                                    Utility.UI.Dialog.Message("Error", ex.Message);
                                }
                            }
                        }
                    }


                }
                catch (Exception e)
                {
                    Utility.UI.Dialog.Message("Group Load Error", "Errors occurred when loading group: '" + file + "'. This could be because the group was created in an older version of mice, please open the group manually and fix the error.");
                }
            }
        }
        #endregion      
    }
}
