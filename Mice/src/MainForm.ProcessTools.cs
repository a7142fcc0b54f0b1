/*
 * Routes the main window's toolbar, menu and drag-drop commands to the selected process panel.
 * Most handlers check SelectedMicePanel for null and then call one method on that panel, so node
 * and selection state live in the panel and this form only dispatches. The file imports (NRRD,
 * DICOM folder or files, ROI, image, NIfTI, CSV) each build a reader node and add it to that
 * panel; NRRD and DICOM files are opened first so the node's output type can be set before it is
 * added. The form also builds the Advanced and Simplified layouts, restores the saved one at
 * startup and saves the choice whenever a layout button is clicked. On closing it offers to save
 * changed panels and then aborts evaluation on every panel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Mice.Utility.Settings;
using Mice.Utility.Dicom;

using Rennovia.Licensing;

using DevExpress.XtraBars.Docking;
using System.Diagnostics;
using Mice.Nodes;
using DevExpress.XtraBars;
using Mice.Utility.UI;
using System.Text;
using Dicom;
using Mice.Controls;

namespace Mice
{
    internal partial class MainForm : DevExpress.XtraBars.ToolbarForm.ToolbarForm
    {
        #region Add Group
        /// <summary>
        /// Loads the process file whose path is the menu item's Tag. If the file contains a node
        /// whose exact type is NodeGroup, a clone of the first such node is added and the method
        /// stops. Otherwise all loaded nodes are checked and, if none are rejected, wrapped into a
        /// new group.
        /// </summary>
        private void addGroupButtonItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                try
                {
                    // A null Tag or an unreadable file throws here, and the catch below reports
                    // it.
                    MiceProcess p = MiceProcess.Load(e.Item.Tag.ToString());

                    foreach (Node node in p.Nodes)
                    {
                        // This compares exact runtime types, so a subclass of NodeGroup does not
                        // count as a group here.
                        if (node.GetType() == typeof(NodeGroup))
                        {
                            SelectedMicePanel.Add(node.Clone());
                            return;
                        }
                    }

                    // CheckGroupCreation returns a description for each node that blocks grouping;
                    // an empty list means the whole set can be grouped.
                    List<string> rejectedNodes = MiceProcess.CheckGroupCreation(p.Nodes);

                    if (rejectedNodes.Count > 0)
                    {
                        // Builds one bullet line per rejection, so rejections "A" and "B" give "●
                        // A\n● B\n".
                        string rejections = string.Empty;

                        foreach (string node in rejectedNodes)
                            rejections += ("● " + node + "\n");

                        Dialog.Message("Group creation failed!", rejections);
                        return;
                    }

                    SelectedMicePanel.Add(MiceProcess.CreateGroup(p.Nodes));                    
                }
                catch (Exception err)
                {
                    // Every exception from loading, checking or creating produces two dialogs: the
                    // exception text first, then the fixed message.
                    Dialog.Message("Error", err.Message); 
                    Dialog.Message("Error", "Could not find any groups in that file.");
                }
            }
        }

        #endregion

        #region File Accesses

        /// <summary>
        /// Runs before the window closes. It gathers every panel flagged Changed, asks one combined
        /// question for all of them, and then stops all panels' evaluation unless the user cancels.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            var changedFiles = new List <MiceProcessControl>();

            var sb = new StringBuilder();

            // The prompt is this header, a blank line, then each changed panel's title in single
            // quotes on its own line.
            sb.AppendLine("Save changes to the following processes?");
            sb.AppendLine("");

            foreach(var fspanel in this.MicePanels)
            {
                if(fspanel.Changed)
                {
                    changedFiles.Add(fspanel);
                    sb.AppendLine("'" + fspanel.Title + "'");
                }
            }

            // When nothing has changed, no prompt is shown and closing goes straight to stopping
            // the panels.
            if (changedFiles.Count > 0)
            {
                // Yes saves each changed panel through RequestSave, and No discards the changes.
                // Cancel sets e.Cancel and returns before the abort loop, so the form stays open
                // and running evaluations continue.
                switch (Dialog.AskYesNoCancel("Save?", sb.ToString(), "Save", "Don't Save", "Cancel"))
                {
                    case DialogResult.No:                        
                        break;
                    case DialogResult.Yes:
                        foreach (var fspanel in changedFiles)
                        {
                            this.RequestSave(fspanel);
                        }
                        break;
                    case DialogResult.Cancel:
                        e.Cancel = true;
                        return;
                }
            }

            // Reached after Yes, after No, and when no panel had changes. For each panel, events
            // are locked and an abort is requested. WaitAbort is then called before moving on, so
            // panels are stopped one after another.
            foreach (var fspanel in this.MicePanels)
            {
                fspanel.LockEvents = true;
                fspanel.AbortEvaluation();
                fspanel.WaitAbort();
            }
        }
        
        #endregion

        #region Console
        private void consoleOutputMenuItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Makes the console output dock panel visible again after it has been closed or
            // hidden.
            this.consoleOutputDockPanel.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }
        #endregion

        #region Panel Visibility
        private void barButtonItem11_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            // Shows the database dock panel.
            this.databaseDockPanel.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }

        private void barButtonItem20_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Shows the node settings dock panel.
            this.nodeSettingDockPanel.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }

        private void barButtonItem21_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The outputs container is shown together with the image output panel it holds.
            this.outputsPanelContainer.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
            this.imageOutputDockPanel.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }
        #endregion

        #region Layouts

        /// <summary>
        /// Defines two layouts over the same set of dock panels, toolbars and menu items: Advanced
        /// shows them all and Simplified hides them all. Each layout gets a button in the layouts
        /// menu. At startup only Simplified is ever activated; with any other saved value the form
        /// keeps its designer arrangement.
        /// </summary>
        private void InitializeLayout()
        {
            // --- Advanced layout ---
            var advancedLayout = new Mice.Utility.Layout.ApplicationLayout("Advanced");

            // The Hide call below lists the same controls, so a new control must be added to both
            // lists to take part in switching.
            advancedLayout.Show(
                sidebarPanelContainer, 
                outputsPanelContainer, 
                settingsPanelContainer, 
                imageOutputDockPanel, 
                dataOutputDockPanel, 
                structureOutputDockPanel, 
                nodeSettingDockPanel,
                plotOutputDockPanel,

                nodesBar, 
                editBar, 
                alignmentBar, 
                runProcessBar,
                nodesUtilityBar,
                
                pluginMenuSubItem, 
                groupMenuSubItem, 
                searchEditItem, 
                importMenuSubItem, 
                repeatersMenuSubItem, 
                serviceControlButton, 
                valueDisplaysMenuSubItem,
                runProcessFilesButton
                );

            // --- Simplified layout ---
            var simplifiedLayout = new Mice.Utility.Layout.ApplicationLayout("Simplified");

            simplifiedLayout.Hide(
                sidebarPanelContainer, 
                outputsPanelContainer, 
                settingsPanelContainer, 
                imageOutputDockPanel, 
                dataOutputDockPanel, 
                structureOutputDockPanel,
                nodeSettingDockPanel,
                plotOutputDockPanel,

                nodesBar,
                editBar, 
                alignmentBar, 
                runProcessBar,
                nodesUtilityBar,
                
                pluginMenuSubItem, 
                groupMenuSubItem, 
                searchEditItem, 
                importMenuSubItem, 
                repeatersMenuSubItem, 
                serviceControlButton, 
                valueDisplaysMenuSubItem,
                runProcessFilesButton
                );

            // --- Add Layout Buttons

            AddLayoutButton(advancedLayout);
            // The order of these calls sets the order of the layout buttons in the submenu.
            AddLayoutButton(simplifiedLayout);

            // --- Start Layout ---

            dockManager.BeginUpdate();
            // BeginUpdate on both managers batches the visibility changes, so docking and bars are
            // laid out once at the matching EndUpdate calls.
            barManager.BeginUpdate();

            // Only the exact string "Simplified" triggers activation; "Advanced", an empty value
            // or an unknown name all leave the startup state unchanged.
            if (ApplicationLayoutSettings.CurrentLayout == "Simplified")
                simplifiedLayout.Activate();

            dockManager.EndUpdate();
            barManager.EndUpdate();
        }

        /// <summary>
        /// Creates one menu button per layout. The caption is the layout name, and the Tag holds
        /// the layout object so the click handler can retrieve it.
        /// </summary>
        private void AddLayoutButton(Mice.Utility.Layout.ApplicationLayout layout)
        {
            BarButtonItem btn = new BarButtonItem();
            btn.Caption = layout.Name;
            btn.Tag = layout;
            btn.ItemClick += LayoutButtonItemClick;

            this.layoutsSubMenuItem.AddItem(btn);
        }

        /// <summary>
        /// Switches to the clicked layout inside one update batch. The name is saved before
        /// activation, so the next start restores it through InitializeLayout.
        /// </summary>
        private void LayoutButtonItemClick(object sender, ItemClickEventArgs e)
        {
            dockManager.BeginUpdate();
            barManager.BeginUpdate();

            var layout = e.Item.Tag as Mice.Utility.Layout.ApplicationLayout;

            // Stores the layout name, which InitializeLayout compares against the literal
            // "Simplified".
            ApplicationLayoutSettings.CurrentLayout = layout.Name;
            ApplicationLayoutSettings.Save();

            layout.Activate();

            dockManager.EndUpdate();
            barManager.EndUpdate();
        }

        #endregion
        
        #region New Process

        private void barButtonItem24_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Opens an empty process with the default title; the custom header button below does
            // the same.
            AddNewProcess("New Process");
        }

        #endregion
        
        #region About

        /// <summary>
        /// Shows the About dialog modally. When a license key is set, the licensee name is passed
        /// in; otherwise the default constructor is used.
        /// </summary>
        private void barButtonItem56_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (LicenseManager.IsKeySet())
            {
                var ab = new Forms.AboutForm("Licensed to: " + LicenseManager.GetName());
                ab.ShowDialog();
            }
            else
            {
                var ab = new Forms.AboutForm();
                ab.ShowDialog();
            }
        }
        
        #endregion

        #region Group Operations

        private void barButtonItem72_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                // Grouping of the current selection is done entirely by the panel.
                SelectedMicePanel.GroupSelected();
            }
        }

        /// <summary>
        /// Opens the group editor. A single selected node that is exactly a NodeGroup takes
        /// priority. Otherwise, every exact NodeGroup in the multi-selection is edited in turn, and
        /// non-group nodes are ignored.
        /// </summary>
        private void barButtonItem73_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null && SelectedMicePanel.SelectedNode != null && SelectedMicePanel.SelectedNode.GetType() == typeof(NodeGroup))
            {
                EditGroup((NodeGroup)SelectedMicePanel.SelectedNode);
            }
            else
            {
                if (SelectedMicePanel != null && SelectedMicePanel.SelectedNodes.Count > 0)
                {
                    foreach (Node node in SelectedMicePanel.SelectedNodes)
                    {
                        if (node.GetType() == typeof(NodeGroup))
                        {
                            EditGroup((NodeGroup)node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves selected groups to the group library. Each group becomes its own process file
        /// holding a clone of that one node, and the library menu is rebuilt afterwards. If a
        /// single node is selected but is not a group, the multi-selection is not examined, because
        /// the else-if runs only when SelectedNode is null.
        /// </summary>
        private void barButtonItem74_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                if (SelectedMicePanel.SelectedNode != null)
                {
                    if (SelectedMicePanel.SelectedNode.GetType() == typeof(NodeGroup))
                    {
                        MiceProcess process = new MiceProcess();

                        process.Nodes.Add(SelectedMicePanel.SelectedNode.Clone());
                        process.Name = SelectedMicePanel.SelectedNode.Name;

                        // The file name is the group name, a space, a new GUID and ".ice", passed
                        // through MakeValidFileName. A group named "Edge" therefore gives a name
                        // like "Edge <guid>.ice", and saving the same group twice produces two
                        // files instead of overwriting one.
                        process.Save(Path.Combine(Utility.IO.Folders.GroupLibFolder, Utility.StringUtils.IOStringHelper.MakeValidFileName((process.Name + " " + Guid.NewGuid().ToString() + ".ice"))));

                        BuildGroupLibrary();
                    }
                }
                else if(SelectedMicePanel.SelectedNodes.Count > 0)
                {
                    // Tracks whether any group was saved, so the library is rebuilt once after the
                    // loop and only when something was written.
                    bool changed = false;

                    foreach (Node node in SelectedMicePanel.SelectedNodes)
                    {
                        if (node.GetType() == typeof(NodeGroup))
                        {
                            MiceProcess process = new MiceProcess();

                            process.Nodes.Add(node.Clone());
                            process.Name = node.Name;

                            process.Save(Path.Combine(Utility.IO.Folders.GroupLibFolder, Utility.StringUtils.IOStringHelper.MakeValidFileName((process.Name + " " + Guid.NewGuid().ToString() + ".ice"))));

                            changed = true;
                        }
                    }

                    if (changed)
                    {
                        BuildGroupLibrary();
                    }
                }                    
            }
        }

        private void barButtonItem75_ItemClick(object sender, ItemClickEventArgs e)
        {            
            // Starts whatever command Folders.Shell builds for the group library folder, opening
            // it outside the application.
            Process.Start(Utility.IO.Folders.Shell(Utility.IO.Folders.GroupLibFolder));
        }

        private void barButtonItem76_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Rescans the library folder, picking up files added or removed by hand.
            BuildGroupLibrary();
        }
        
        #endregion

        #region Settings Control Management
        private void processPanel_EvaluationStarted(object sender, EventArgs e)
        {
            // Refreshes the settings status when an evaluation starts; the end handler below also
            // updates the memory label.
            UpdateSettingsStatus();
        }

        private void processPanel_EvaluationEnded(object sender, EventArgs e)
        {            
            SetMemoryLabel();
            UpdateSettingsStatus();
        }

        private void processPanel_ChangeStarted(object sender, EventArgs e)
        {
            // Disables the settings editor while the process is being changed, so values cannot be
            // edited in the middle of a change.
            nodeSettingsControl.Enabled = false;
        }

        private void processPanel_ChangeEnded(object sender, EventArgs e)
        {
            // Re-enables the editor only when the selected panel's process is not evaluating. With
            // no panel selected, the editor stays disabled.
            if(SelectedMicePanel != null)
                this.nodeSettingsControl.Enabled = (!SelectedMicePanel.CurrentProcess.Evaluating);
        }
        #endregion
        
        #region Process Layout Tools

        private void barButtonItem80_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                // Aligns the selected nodes' top edges; the Align regions below follow the same
                // pattern for the other edges and centres.
                SelectedMicePanel.AlignTop(SelectedMicePanel.SelectedNodes);
            }
        }

        private void barButtonItem89_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The outputs container is shown along with the data output panel inside it.
            this.outputsPanelContainer.Visibility = DockVisibility.Visible;
            this.dataOutputDockPanel.Visibility = DockVisibility.Visible;
        }

        private void barButtonItem90_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.outputsPanelContainer.Visibility = DockVisibility.Visible;
            // The outputs container is shown along with the plot output panel.
            this.plotOutputDockPanel.Visibility = DockVisibility.Visible;
        }

        private void barButtonItem91_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Shows the metadata dock panel.
            this.metadataDockPanel.Visibility = DockVisibility.Visible;
        }
        #endregion

        #region Align
        private void barButtonItem67_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.AlignLeft(SelectedMicePanel.SelectedNodes);
            }
        }

        private void barButtonItem68_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.AlignRight(SelectedMicePanel.SelectedNodes);
            }
        }

        private void barButtonItem69_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.AlignVCenter(SelectedMicePanel.SelectedNodes);
            }
        }

        private void barButtonItem70_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                // Unlike the edge alignments, AlignInputs and AlignOutputs take no node list; the
                // panel chooses the nodes itself.
                SelectedMicePanel.AlignInputs();
            }
        }

        private void barButtonItem71_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.AlignOutputs();
            }
        }

        #endregion
        
        #region Align
        private void barButtonItem81_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.AlignBottom(SelectedMicePanel.SelectedNodes);
            }
        }

        private void barButtonItem82_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.AlignHCenter(SelectedMicePanel.SelectedNodes);
            }
        }

        private void barButtonItem83_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                // Stacks the selected nodes vertically.
                SelectedMicePanel.StackVertically(SelectedMicePanel.SelectedNodes);
            }
        }

        /// <summary>
        /// The clicked item's Tag holds the output Type that the new repeater node carries. The
        /// cast happens before the panel check, so a missing or non-Type Tag throws even when no
        /// panel is selected.
        /// </summary>
        private void AddRepeater(object sender, ItemClickEventArgs e)
        {
            Type underlyingOutput = (Type)((e.Item as BarButtonItem).Tag);

            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.Add(new NodeIORepeater(underlyingOutput));
            }
        }
        #endregion
        
        #region Visualizer

        private void barButtonItem48_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.visualizerDockPanel.Visibility = DockVisibility.Visible;
        }

        #endregion
        
        #region Notes

        /// <summary>
        /// Adds a new note to the selected panel; the two handlers below change the selected note's
        /// stacking order.
        /// </summary>
        private void AddNote(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.Add(new Notes.Note());
            }
        }

        private void barButtonItem97_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.BringSelectedNoteToFront();
            }
        }

        private void barButtonItem98_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.SendSelectedNoteToBack();
            }
        }
        #endregion

        /// <summary>
        /// A non-empty multi-selection takes precedence over SelectedNode. The true argument is the
        /// only difference from AddRepeatersForAllItemClick, which passes false. The value-display
        /// pair below follows the same pattern.
        /// </summary>
        private void AddRepeatersForConnectedItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null && SelectedMicePanel.SelectedNodes.Count > 0)
            {
                SelectedMicePanel.AddRepeatersFor(SelectedMicePanel.SelectedNodes, true);
            }
            else if (SelectedMicePanel != null && SelectedMicePanel.SelectedNode != null)
            {
                SelectedMicePanel.AddRepeatersFor(SelectedMicePanel.SelectedNode, true);
            }
        }

        /// <summary>
        /// Same selection rule as the connected variant, but passes false.
        /// </summary>
        private void AddRepeatersForAllItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null && SelectedMicePanel.SelectedNodes.Count > 0)
            {
                SelectedMicePanel.AddRepeatersFor(SelectedMicePanel.SelectedNodes, false);
            }
            else if (SelectedMicePanel != null && SelectedMicePanel.SelectedNode != null)
            {
                SelectedMicePanel.AddRepeatersFor(SelectedMicePanel.SelectedNode, false);
            }
        }

        /// <summary>
        /// Adds value displays for the selection, with true as in the connected repeater variant.
        /// </summary>
        private void AddDisplaysForConnectedItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null && SelectedMicePanel.SelectedNodes.Count > 0)
            {
                SelectedMicePanel.AddValueDisplaysFor(SelectedMicePanel.SelectedNodes, true);
            }
            else if (SelectedMicePanel != null && SelectedMicePanel.SelectedNode != null)
            {
                SelectedMicePanel.AddValueDisplaysFor(SelectedMicePanel.SelectedNode, true);
            }
        }

        /// <summary>
        /// Same as the connected display variant, but passes false.
        /// </summary>
        private void AddDisplaysForAllItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null && SelectedMicePanel.SelectedNodes.Count > 0)
            {
                SelectedMicePanel.AddValueDisplaysFor(SelectedMicePanel.SelectedNodes, false);
            }
            else if (SelectedMicePanel != null && SelectedMicePanel.SelectedNode != null)
            {
                SelectedMicePanel.AddValueDisplaysFor(SelectedMicePanel.SelectedNode, false);
            }
        }

        /// <summary>
        /// AddTagExportFor takes a list, so a lone SelectedNode is wrapped in a one-element list.
        /// This handler passes false; the image variant below passes true.
        /// </summary>
        private void AddTagExportForAllItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null && SelectedMicePanel.SelectedNodes.Count > 0)
            {
                SelectedMicePanel.AddTagExportFor(SelectedMicePanel.SelectedNodes, false);
            }
            else if (SelectedMicePanel != null && SelectedMicePanel.SelectedNode != null)
            {
                SelectedMicePanel.AddTagExportFor(new List<Node>() { SelectedMicePanel.SelectedNode }, false);
            }
        }

        /// <summary>
        /// Identical to the tag export handler above except for the true argument.
        /// </summary>
        private void AddTagExportImageForAllItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null && SelectedMicePanel.SelectedNodes.Count > 0)
            {
                SelectedMicePanel.AddTagExportFor(SelectedMicePanel.SelectedNodes, true);
            }
            else if (SelectedMicePanel != null && SelectedMicePanel.SelectedNode != null)
            {
                SelectedMicePanel.AddTagExportFor(new List<Node>() {SelectedMicePanel.SelectedNode}, true);
            }
        }

        /// <summary>
        /// Header buttons are told apart by caption text, so renaming that button's caption without
        /// "Add New Process" would disconnect it.
        /// </summary>
        private void processViewCustomHeaderButtonClick(object sender, DevExpress.XtraBars.Docking2010.Views.CustomHeaderButtonEventArgs e)
        {
            if (e.Button.Caption.Contains("Add New Process"))
            {                
                AddNewProcess("New Process");
            }
        }

        /// <summary>
        /// Marks the panel changed after a settings edit, so the closing prompt lists it, and then
        /// redraws it.
        /// </summary>
        private void nodeSettingsControlAfterValueChange(object sender, EventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.SetChanged();
                SelectedMicePanel.Refresh();
            }
        }

        /// <summary>
        /// Imports one NRRD file. The file is opened first so the node's output type can be set
        /// from it. If opening fails, the error is shown and no node is added.
        /// </summary>
        private void importNrrdButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            var open = new DevExpress.XtraEditors.XtraOpenFileDialog();

            // Filter index 1 selects the NRRD entry, which accepts both .nrrd and .nhdr.
            open.Filter = "NRRD (*.nrrd,*.nhdr)|*.nrrd;*.nhdr|All Files (*.*)|*.*";
            open.FilterIndex = 1;
            open.Multiselect = false;

            if (open.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var nrrdFile = Utility.Nrrd.NrrdFile.Open(open.FileName, false);

                    var node = new NodeReadNrrd();
                    node.SetOutputType(nrrdFile);
                    node.File = open.FileName;

                    if (SelectedMicePanel != null)
                        SelectedMicePanel.Add(node);
                }
                catch (Exception err)
                {
                    Dialog.Message("Error", err.Message);
                }
            }
        }

        /// <summary>
        /// Adds a DICOM folder reader. Only the first file returned by GetFiles is opened to decide
        /// the output type, and GetFiles lists only the folder's top level. An empty folder or an
        /// unsupported modality shows a message and adds nothing.
        /// </summary>
        private void importDicomFolderButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            string path;

            if (Dialog.SelectFolder(out path))
            {
                try
                {
                    var node = new NodeReadDicomFolder();
                    node.Folder = path;

                    var dir = new DirectoryInfo(node.Folder);

                    var files = dir.GetFiles();

                    if(files.Length == 0)
                    {
                        Dialog.Message("Error", "No files to read");
                        return;
                    }

                    // GetFiles does not guarantee any order, so which file is probed depends on
                    // the file system.
                    var dicomFile = Dicom.DicomFile.Open(files[0].FullName);

                    if(!node.SetOutputType(dicomFile))
                    {
                        Dialog.Message("Error", "Unsupported DICOM modality: " + DicomHelper.GetModality(dicomFile));
                        return;
                    }

                    if (SelectedMicePanel != null)
                        SelectedMicePanel.Add(node);
                }
                catch (Exception err)
                {
                    Dialog.Message("Error", err.Message);
                }
            }            
        }

        /// <summary>
        /// Imports each selected DICOM file as its own node. A file whose modality is unsupported
        /// is reported and skipped while the loop continues. An exception, however, ends the loop:
        /// nodes already added stay, and the remaining files are not imported.
        /// </summary>
        private void importDicomFileButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            var open = new DevExpress.XtraEditors.XtraOpenFileDialog();

            open.Filter = "All Files (*.*)|*.*";
            open.FilterIndex = 1;
            open.Multiselect = true;

            if (open.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    foreach (string file in open.FileNames)
                    {
                        var node = new NodeReadDicomFile();
                        node.File = file;

                        var dicomFile = DicomFile.Open(node.File);

                        if (!node.SetOutputType(dicomFile))
                        {
                            Dialog.Message("Error", "Unsupported DICOM modality: " + DicomHelper.GetModality(dicomFile));
                            continue;
                        }

                        if (SelectedMicePanel != null)
                            SelectedMicePanel.Add(node);
                    }
                }
                catch (Exception err)
                {
                    Dialog.Message("Error", err.Message);
                }
            }
        }

        /// <summary>
        /// Adds one ROI reader per chosen file. The files are not opened here, so a bad file only
        /// shows up once the node itself reads it.
        /// </summary>
        private void importROIButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            List<FileInfo> files;

            if (Dialog.OpenFiles(out files))
            {
                try
                {
                    // If an exception occurs partway through, nodes added before it remain in the
                    // panel.
                    foreach (FileInfo file in files)
                    {
                        var node = new NodeReadROI();
                        node.File = file.FullName;

                        if (SelectedMicePanel != null)
                            SelectedMicePanel.Add(node);
                    }
                }
                catch (Exception err)
                {
                    Dialog.Message("Error", err.Message);
                }
            }
        }

        /// <summary>
        /// Adds one image reader per selected file, again without opening the files at import.
        /// </summary>
        private void importImageButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            var open = new DevExpress.XtraEditors.XtraOpenFileDialog();

            open.Filter = "All Files (*.*)|*.*";
            open.FilterIndex = 1;
            open.Multiselect = true;

            if (open.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    foreach (string file in open.FileNames)
                    {
                        var node = new NodeReadImage();
                        node.File = file;

                        if (SelectedMicePanel != null)
                            SelectedMicePanel.Add(node);
                    }
                }
                catch (Exception err)
                {
                    Dialog.Message("Error", err.Message);
                }
            }
        }

        /// <summary>
        /// Opens each chosen file as a page in the DICOM tag viewer. This needs no selected panel;
        /// an exception stops the remaining files and shows its message.
        /// </summary>
        private void barButtonItem8_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var open = new DevExpress.XtraEditors.XtraOpenFileDialog();

                open.Filter = "DICOM (.dcm)|*.dcm" + "|" + "All Files (*.*)|*.*";
                open.FilterIndex = 1;
                open.Multiselect = true;

                if (open.ShowDialog() == DialogResult.OK)
                {
                    for (int i = 0; i < open.FileNames.Length; i++)
                    {
                        dicomTagViewerControl.AddPage(open.FileNames[i]);
                    }
                }
            }
            catch (Exception err)
            {
                Dialog.Message("Error", err.Message);
            }
        }
        #region DragDrop
        /// <summary>
        /// The form overrides and the panels' handlers all route to the same two methods, so a drop
        /// behaves the same wherever it lands.
        /// </summary>
        private void processpanel_DragDrop(object sender, DragEventArgs e)
        {
            HandleDragDrop(e);
        }

        private void processpanel_DragOver(object sender, DragEventArgs e)
        {
            HandleDragOver(e);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            HandleDragOver(drgevent);
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            HandleDragDrop(drgevent);
        }

        /// <summary>
        /// Only file drops are accepted. For any other data the effect is left unchanged, so the
        /// drop is not offered.
        /// </summary>
        private void HandleDragOver(DragEventArgs drgevent)
        {
            if (drgevent.Data.GetDataPresent(DataFormats.FileDrop))
                drgevent.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Every dropped path is handed to OpenProcessFiles as a process file; no extension check
        /// is made here.
        /// </summary>
        private void HandleDragDrop(DragEventArgs drgevent)
        {
            if (drgevent.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])drgevent.Data.GetData(DataFormats.FileDrop);
                OpenProcessFiles(files);
            }
        }
        #endregion

        /// <summary>
        /// Imports one NIfTI file as a reader node; the file is not opened at this point.
        /// </summary>
        private void barButtonItem9_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            var open = new DevExpress.XtraEditors.XtraOpenFileDialog();

            open.Filter = "All Files (*.*)|*.*";
            open.FilterIndex = 1;
            open.Multiselect = false;

            if (open.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var node = new NodeReadNifti();
                    node.File = open.FileName;

                    if (SelectedMicePanel != null)
                        SelectedMicePanel.Add(node);
                }
                catch (Exception err)
                {
                    Dialog.Message("Error", err.Message);
                }
            }
        }

        /// <summary>
        /// Imports one CSV file; filter index 1 preselects the CSV filter, and the file is only
        /// read later by the node.
        /// </summary>
        private void importCSVButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            var open = new DevExpress.XtraEditors.XtraOpenFileDialog();

            open.Filter = "CSV (*.csv)|*.csv" + "|" + "All Files (*.*)|*.*";
            open.FilterIndex = 1;
            open.Multiselect = false;

            if (open.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var node = new NodeReadCSV();
                    node.File = open.FileName;

                    if (SelectedMicePanel != null)
                        SelectedMicePanel.Add(node);
                }
                catch (Exception err)
                {
                    Dialog.Message("Error", err.Message);
                }
            }
        }
    }
}
