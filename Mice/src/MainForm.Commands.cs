/*
 * Command handlers for the main form's toolbar and menu items, most of which act on
 * SelectedMicePanel, the active process editor, and do nothing or show an error when it is null.
 * Import commands follow one path: pick a file, build a reader node holding that path, add it to
 * the panel, and show any exception's message in a dialog. Database commands forward to
 * databaseControl, whose ConnectionManager also supplies the connection for batches and image
 * tests. Batch, run-process-files and plugin-designer commands open new documents in
 * documentManager and wire their events back to OpenProcessEvt or BuildNodeMenu, so processes they
 * open or plugins they save come back into this form. Several commands are gated on the premium
 * license feature.
 */
using CefSharp;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraSearchLookUpGrid;
using DevExpress.XtraSplashScreen;
using Extreme.DataAnalysis;
using Rennovia;
using Rennovia.Licensing;
using LicenseManager = Rennovia.Licensing.LicenseManager;
using Mice.Forms;
using Mice.Nodes;
using Mice.Properties;
using Mice.Utility.Plugin;
using Mice.Utility.UI;
using Mice.Utility.UI.Search;
using Mice.Utility.Documentation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Mice.Controls;
using Mice.Utility.DataManagement;
using Mice.Types;
using Mice.Utility;

namespace Mice
{
    /// <summary>
    /// Main Form.
    /// </summary>
    internal partial class MainForm : DevExpress.XtraBars.ToolbarForm.ToolbarForm
    {
        // Events

        // ******************************************
        // Initialize process using imported mhd file
        // ******************************************
        private void importMHDButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // An import needs a target process, so the check comes before the dialog and the user
            // is never asked for a file that has nowhere to go.
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }
            // FilterIndex 1 selects the first filter pair, so .mhd files are listed by default;
            // Multiselect false makes FileName a single path.
            XtraOpenFileDialog OpenMHDFile = new XtraOpenFileDialog();
            OpenMHDFile.Filter = "MHD (*.mhd)|*.mhd|All Files (*.*)|*.*";
            OpenMHDFile.FilterIndex = 1;
            OpenMHDFile.Multiselect = false;

            if (OpenMHDFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Both setup calls sit inside the try, so an exception from SetOutputType or
                    // from setting File is shown in a dialog and no node is added.
                    NodeReadMHD readMHDNode = new NodeReadMHD();
                    readMHDNode.SetOutputType(OpenMHDFile.FileName);
                    readMHDNode.File = OpenMHDFile.FileName;

                    // The selection is read again after the modal dialog closes; if no panel is
                    // selected by then, the configured node is dropped without a message.
                    if (SelectedMicePanel != null)
                    {
                        SelectedMicePanel.Add(readMHDNode);
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception's message text is shown; the stack trace is not.
                    Dialog.Message("Error", ex.Message);
                }
            }
        }

        // ***********************
        // Save Process
        // ***********************
        private void saveButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                MiceProcessControl SelectedPanel = SelectedMicePanel;
                // A panel whose FullFileName is null or empty goes to SaveAs; any non-empty name
                // goes to Save. OpenProcessEvt can set this name, which decides which branch a
                // later save takes.
                if (SelectedPanel.FullFileName == null || SelectedPanel.FullFileName.Length == 0)
                {
                    SaveAs(SelectedPanel);
                }
                else
                {
                    Save(SelectedPanel);
                }
            }
        }

        // ***********************
        // Undo Action
        // ***********************
        private void undoButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Undo, redo and clear-data act only on the active panel; with no panel selected the
            // click does nothing.
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.Undo();
            }
        }

        // ***********************
        // Redo action
        // ***********************
        private void redoButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.Redo();
            }
        }

        // ***********************
        // Clear Data
        // ***********************
        private void clearDataButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                SelectedMicePanel.ClearData();
            }
        }

        // ***********************
        // Invalidate
        // ***********************
        private void invalidateNodeButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Shared with other callers through InvalidateSelected so the same selection rules
            // apply everywhere.
            InvalidateSelected();
        }

        /// <summary>
        /// Invalidates the selected nodes.
        /// </summary>
        private void InvalidateSelected()
        {
            // The whole method is skipped while the current process is evaluating, so nodes are
            // never invalidated during a run started from this panel.
            if (SelectedMicePanel != null && !SelectedMicePanel.CurrentProcess.Evaluating)
            {
                MiceProcessControl SelectedPanel = SelectedMicePanel;
                // The single SelectedNode and the SelectedNodes collection are handled separately;
                // a node that is both the selected node and in the collection has Invalidate
                // called on it twice.
                if (SelectedPanel.SelectedNode != null)
                {
                    SelectedPanel.SelectedNode.Invalidate();
                }
                if (SelectedPanel.SelectedNodes.Count > 0)
                {
                    foreach (Node n in SelectedPanel.SelectedNodes)
                    {
                        n.Invalidate();
                    }
                }

                // One Refresh after all invalidations repaints the panel once instead of once per
                // node.
                SelectedPanel.Refresh();
            }
        }

        // ***********************
        // Visualize Node
        // ***********************

        /// <summary>
        /// Visualizes all images from the selected nodes in the selected process.
        /// </summary>
        /// <param name="port">The port in the cell renderer.</param>
        /// <param name="add"> True if images should be added to previous. Otherwise previous images are removed.</param>
        private void VisualizeAll(int port, bool add)
        {
            // Every selected node goes to the same port. With add false, each Visualize call
            // clears the port when it meets that node's first image, so with node A having two
            // images and node B one, the port ends with B's single image only.
            if (SelectedMicePanel != null)
            {
                MiceProcessControl SelectedPanel = SelectedMicePanel;
                if (SelectedPanel.SelectedNode != null)
                {
                    Visualize(SelectedPanel.SelectedNode, port, add);
                }
                if (SelectedPanel.SelectedNodes.Count > 0)
                {
                    foreach (Node n in SelectedPanel.SelectedNodes)
                    {
                        Visualize(n, port, add);
                    }
                }
            }
        }

        /// <summary>
        /// Visualizes all images from the given node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="port">The port in the cell renderer.</param>
        /// <param name="add"> True if images should be added to previous. Otherwise previous images are removed.</param>
        private void Visualize(Node node, int port, bool add)
        {
            // outputID starts at 1 and counts the non-null image outputs found so far in this
            // node; it is both the slot passed to AddImage and the marker for when to clear.
            int outputID = 1;
            foreach (NodeIO o in node.Outputs.Values)
            {
                // BaseType compares the immediate base class only, so an output typed exactly as
                // Image4D, or two levels below it, does not match.
                if (o.ValueType.BaseType == typeof(Image4D)) // Node Output type is Image4D //
                {
                    // Null outputs are skipped and do not consume an ID, so IDs stay consecutive.
                    if (!o.IsNullValue())
                    {
                        if (!add)
                        {
                            // The port is cleared lazily on the first image found, so a node with
                            // no non-null image outputs leaves the port's earlier images in place.
                            if (outputID == 1)
                            {
                                visualizationControl.Clear(port);
                            }

                            // Example: outputs [image, number, image], both images non-null, give
                            // Clear, then AddImage with ID 1, then AddImage with ID 2.
                            visualizationControl.AddImage(o.GetValue<Image4D>(), port, outputID);
                            outputID++;
                        }
                        else
                        {
                            // In add mode nothing is cleared and no ID is passed; outputID stays
                            // at 1 and placement is left to the control's other AddImage overload.
                            visualizationControl.AddImage(o.GetValue<Image4D>(), port);
                        }
                    }
                }
            }
        }

        // ***********************
        // Import Vendor Files
        // ***********************
        private void barButtonItem16_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }
            // This dialog offers only the all-files filter, and unlike the MHD and ORA imports the
            // OME-TIFF reader gets no SetOutputType call, only the File path.
            XtraOpenFileDialog OpenCTKFile = new XtraOpenFileDialog();
            OpenCTKFile.Filter = "All Files (*.*)|*.*";
            OpenCTKFile.FilterIndex = 1;
            OpenCTKFile.Multiselect = false;

            if (OpenCTKFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    NodeReadOmeTiff readOmeTiffNode = new NodeReadOmeTiff();
                    readOmeTiffNode.File = OpenCTKFile.FileName;
                    if (SelectedMicePanel != null)
                    {
                        SelectedMicePanel.Add(readOmeTiffNode);
                    }
                }
                catch (Exception ex)
                {
                    Dialog.Message("Error", ex.Message);
                }
            }
        }

        private void screenShotButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Without an active panel there is nothing to capture and the clipboard is left
            // unchanged.
            if (SelectedMicePanel != null)
            {
                // The bitmap is not disposed: Mono's clipboard keeps the image itself and reads it
                // only when the clipboard is asked for its content.
                var image = SelectedMicePanel.GetProcessScreenshot();
                Clipboard.SetImage(image);
            }
        }

        // **********************
        // Import Simulated ORA //
        // **********************
        private void barButtonItem17_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }
            XtraOpenFileDialog OpenXMLFile = new XtraOpenFileDialog();
            // XML files are listed first; the chosen path configures an ORA reader in the same
            // order as the MHD import, output type first, then File.
            OpenXMLFile.Filter = "XML (*.xml)|*.xml|All Files (*.*)|*.*";
            OpenXMLFile.FilterIndex = 1;
            OpenXMLFile.Multiselect = false;

            if (OpenXMLFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    NodeReadORA readORANode = new NodeReadORA();
                    readORANode.SetOutputType(OpenXMLFile.FileName);
                    readORANode.File = OpenXMLFile.FileName;

                    if (SelectedMicePanel != null)
                    {
                        SelectedMicePanel.Add(readORANode);
                    }
                }
                catch (Exception ex)
                {
                    Dialog.Message("Error", ex.Message);
                }
            }
        }

        // *************
        // Create new Database
        // *************
        private void createNewDatabaseButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Database commands carry no logic here; each forwards to databaseControl, which also
            // holds the ConnectionManager read by CreateBatch and the image-test generator.
            databaseControl.CreateNewDatabase();
        }

        // *************
        // Import existing Database
        // *************
        private void addExistingDatabaseFileButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            databaseControl.AddExistingDatabaseFile();
        }

        // *************
        // Add new MIQA Connection
        // *************
        private void addMiqaConnectionButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            databaseControl.AddNewMiqaConnection();
        }

        // *************
        // Import existing Database
        // *************
        private void importFromExternalButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            databaseControl.ImportExternalDatabase();
        }

        // *************
        // Import existing Database from folder
        // *************
        private void importFromFolder_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            databaseControl.ImportDicomSeries();
        }

        // **********************
        // Remove current connection
        // **********************
        private void barButtonItem6_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            databaseControl.RemoveCurrentConnection();
        }

        private void vacuumDatabaseButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            databaseControl.VacuumDatabase();
        }

        private void openDatabaseFolderButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            databaseControl.OpenDatabaseFolder();
        }

        private void setSeriesNamesFromFileButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            databaseControl.RenameSeriesFromFile();
        }

        private void createBatchButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            CreateBatch();
        }

        /// <summary>
        /// Creates a new batch using the current process and selected database connection.
        /// </summary>
        private void CreateBatch()
        {
            // A batch needs both an active process panel and a selected database connection; if
            // either is missing, one error dialog covers both cases.
            if (SelectedMicePanel != null && databaseControl.ConnectionManager.SelectedConnection != null)
            {
                // NodeEvent is routed to ProcessNodeEvent as soon as the control exists, before
                // validation, so it is wired whether or not the batch document is opened.
                BatchControl bc = new BatchControl(dicomTagViewerControl);
                bc.NodeEvent += ProcessNodeEvent;

                // The list created here is replaced by the one ValidateProcess returns through its
                // out parameter.
                List<string> errors = new List<string>();

                if (bc.ValidateProcess(SelectedMicePanel.CurrentProcess, out errors))
                {
                    // The document is added to the manager before SetDocument, which receives it
                    // together with the result of Clone() rather than the panel's own process
                    // object, and the selected connection.
                    DevExpress.XtraBars.Docking2010.Views.BaseDocument doc = documentManager.View.AddDocument(bc);
                    bc.SetDocument(doc, (MiceProcess)SelectedMicePanel.CurrentProcess.Clone(), databaseControl.ConnectionManager.SelectedConnection);
                    // Processes the batch control asks to open are routed to OpenProcessEvt and
                    // come back as new panels in this form.
                    bc.OpenProcessEvt += OpenProcessEvt;

                    documentManager.View.ActivateDocument(bc);
                }
                else
                {
                    // Each error becomes one bulleted line; errors ["A", "B"] give the message "●
                    // A\n● B\n".
                    string message = String.Empty;
                    foreach (string s in errors)
                    {
                        message += "● " + s + "\n";
                    }
                    Dialog.Message("Batch setup failed!", message);
                    if (SelectedMicePanel != null)
                    {
                        // Besides the dialog, the failure is written to the panel's status so it
                        // remains visible after the dialog closes.
                        SelectedMicePanel.SetStatusError("Batch setup failed.");
                    }
                }
            }
            else
            {
                Dialog.Message("Error", "You need to select a process and a valid connection to create a batch.");
            }
        }

        /// <summary>
        /// Opens the process event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="processList">The process list.</param>
        /// <param name="fileName">Name of the file.</param>
        private void OpenProcessEvt(object sender, List<MiceProcess> processList, string fileName = null)
        {
            // Each process gets its own new panel named after it. When fileName is given it is
            // applied to every panel, so two processes with one file name give two panels with
            // that FullFileName, and saveButton then saves either through Save rather than SaveAs.
            foreach (MiceProcess p in processList)
            {
                MiceProcessControl mpc = AddNewProcess(p.Name);

                if (fileName != null)
                {
                    mpc.FullFileName = fileName;
                }
                // If assigning the process throws, the exception is swallowed: the new panel stays
                // open without the process or a status message, and the loop goes on to the next
                // process.
                try
                {
                    mpc.CurrentProcess = p;
                    mpc.SetStatusMessage("Loaded process '" + p.Name + "'");
                }
                catch
                {

                }

            }
        }

        // ********************
        // File, Help, Show PDF Manual
        // ********************
        private void openManualMenuItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The manual viewer is shown modelessly, so the main form stays usable while it is
            // open.
            PdfViewerForm pdfv = new PdfViewerForm();
            pdfv.Show();
        }

        private void groupInfoToolTipController_DefaultController_HyperlinkClick(object sender, HyperlinkClickEventArgs e)
        {
            // The link text passes through Folders.Shell before being started as a process.
            Process.Start(Utility.IO.Folders.Shell(e.Link));
        }

        private void runProcessFilesButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Without the premium feature the user gets a license notice and the title text is
            // refreshed afterwards.
            if (LicenseManager.HasFeature(LicenseManager.LicenseFeature.PREMIUM))
            {
                // Processes chosen in this control are opened through OpenProcessEvt, the same
                // path the batch control uses.
                RunProcessFilesControl pf = new RunProcessFilesControl();
                pf.OpenProcessEvt += OpenProcessEvt;
                DevExpress.XtraBars.Docking2010.Views.BaseDocument doc = documentManager.View.AddDocument(pf);
                pf.SetDocument(doc);
                documentManager.View.ActivateDocument(pf);
            }
            else
            {
                Dialog.LicenseNotice("This feature is only available in MICE Toolkit Premium.");
                this.SetTitleText();
            }
        }

        private void createNewPluginButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (LicenseManager.HasFeature(LicenseManager.LicenseFeature.PREMIUM))
            {
                // Defaults are a Python plugin with an empty header; a Tag on the clicked item
                // overrides the type.
                PluginDefinition.PluginType type = PluginDefinition.PluginType.Python;
                string header = "";

                if (e.Item.Tag != null)
                {
                    // The Tag's text is parsed as an enum member name, so Tag "Matlab" gives a
                    // Matlab plugin with the Matlab header. Enum.Parse is case-sensitive here and
                    // throws ArgumentException for a name that is not a member; a member other
                    // than Matlab or Python keeps the empty header.
                    type = (PluginDefinition.PluginType)Enum.Parse(typeof(PluginDefinition.PluginType), e.Item.Tag.ToString());

                    if (type == PluginDefinition.PluginType.Matlab)
                    {
                        header = Resources.matlabPluginHeader;
                    }
                    else if (type == PluginDefinition.PluginType.Python)
                    {
                        header = Resources.pythonPluginHeader;
                    }
                }

                PluginDesginerControl newPlugin = new PluginDesginerControl(type);
                newPlugin.SetMainEditorText(header);
                // The node menu is rebuilt after each save so the plugin designer's changes are
                // reflected in the available nodes.
                newPlugin.AfterSave += PluginDesignerAfterSave;
                DevExpress.XtraBars.Docking2010.Views.BaseDocument doc = documentManager.View.AddDocument(newPlugin);
                newPlugin.Document = doc;
                documentManager.View.ActivateDocument(newPlugin);
            }
            else
            {
                Dialog.LicenseNotice("This feature is only available in MICE Toolkit Premium.");
                this.SetTitleText();
            }
        }

        private void PluginDesignerAfterSave(object sender, EventArgs e)
        {
            BuildNodeMenu();
        }

        private void changeLicenseKeyButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The activation form is modal; after it closes, license properties and the title are
            // reloaded regardless of what the user did in it.
            ActivateLicenseForm ageForm = new ActivateLicenseForm("License Key", "Please enter the license key you would like to activate.");
            ageForm.ShowDialog();
            SetLicenseProperties(true);
            SetTitleText();
        }

        private void openPluginFolderButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            Process.Start(Utility.IO.Folders.Shell(PluginManager.PluginPath));
        }

        private void refreshPluginLibButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            BuildNodeMenu();
        }

        private void pythonSettingsButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            PythonSettingsForm form = new PythonSettingsForm();
            form.ShowDialog();
        }

        private void importPluginsButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The menu is rebuilt only after the import finishes, so plugins imported from disk
            // are included.
            PluginManager.ImportPluginsFromDisks();
            BuildNodeMenu();
        }

        private void editPluginButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                // The single selected node takes priority: when it is a plugin, only it is opened,
                // and the multi-selection is looked at only when there is no selected node or it
                // is not a plugin.
                if (SelectedMicePanel.SelectedNode != null && SelectedMicePanel.SelectedNode.NodeType == Node.NodeTypes.Plugin)
                {
                    EditPlugin(SelectedMicePanel.SelectedNode as NodePlugin);
                }
                else
                {
                    if (SelectedMicePanel.SelectedNodes.Count > 0)
                    {
                        foreach (Node n in SelectedMicePanel.SelectedNodes)
                        {
                            if (n.NodeType == Node.NodeTypes.Plugin)
                            {
                                EditPlugin(n as NodePlugin);
                            }
                        }
                    }
                }
            }

        }

        private void dicomFileAnonymizerButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            AnonymizerForm form = new AnonymizerForm();
            form.Show();
        }

        private void importTFXButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            FileInfo file;
            // The OpenFile helper is given the "txt" extension, and the chosen path is stored in
            // the reader's FilePath property rather than File.
            if (Dialog.OpenFile("txt", out file))
            {
                try
                {
                    NodeReadTFX readTFXNode = new NodeReadTFX();
                    readTFXNode.FilePath = file.FullName;

                    if (SelectedMicePanel != null)
                    {
                        SelectedMicePanel.Add(readTFXNode);
                    }
                }
                catch (Exception ex)
                {
                    Dialog.Message("Error", ex.Message);
                }
            }
        }

        private void togglePluginDebugButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                if (SelectedMicePanel.SelectedNode != null && SelectedMicePanel.SelectedNode.NodeType == Node.NodeTypes.Plugin)
                {
                    // The Debug setting is read as a bool and flipped, false to true or true to
                    // false, and the node is redrawn so its drawing reflects the new state.
                    SelectedMicePanel.SelectedNode.Settings["Debug"] = !SelectedMicePanel.SelectedNode.GetSetting<bool>("Debug");
                    SelectedMicePanel.SelectedNode.Redraw();
                }
                else
                {
                    // Same priority as editing: the multi-selection is toggled only when the
                    // single selected node is missing or not a plugin, and non-plugin nodes in it
                    // are left alone.
                    if (SelectedMicePanel.SelectedNodes.Count > 0)
                    {
                        foreach (Node n in SelectedMicePanel.SelectedNodes)
                        {
                            if (n.NodeType == Node.NodeTypes.Plugin)
                            {
                                n.Settings["Debug"] = !n.GetSetting<bool>("Debug");
                                n.Redraw();
                            }
                        }
                    }
                }

                // The form is refreshed once after all toggles, whichever branch ran.
                Refresh();
            }
        }

        private void deactivateLicense_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Nothing is reset unless the user confirms; after a reset the license properties and
            // title are reloaded before the confirmation dialog is shown.
            bool answer = Dialog.Ask("Deactivate License?", "Are you sure you want to deactivate the license on this machine?");
            if (answer)
            {
                LicenseManager.ResetLicense();
                SetLicenseProperties(true);
                SetTitleText();
                Dialog.Message("Deactivate License", "License deactivated.");
            }
        }

        private void helpMenuSubItem_Popup(object sender, EventArgs e)
        {
            bool licenceIsSet = LicenseManager.IsKeySet();

            // Only allow the user to deactivate the license if a license key is set.
            deactivateLicense.Enabled = licenceIsSet;
        }

        /// <summary>
        /// Exports the node descriptions.
        /// </summary>
        private void ExportNodeDescriptionsButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            FileInfo file;
            // Nothing is written if the save dialog is cancelled; otherwise node descriptions go
            // to the chosen .xml path.
            if (Dialog.SaveFile("xml", out file))
            {
                TypeDictionary.WriteNodeDescriptions(file.FullName);
            }
        }

        /// <summary>
        /// Handles the ItemClick event of the ImportOpenSlideButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DevExpress.XtraBars.ItemClickEventArgs"/> instance containing the event data.</param>
        private void ImportOpenSlideButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }

            // Several files can be chosen and each gets its own OpenSlide reader node.
            if(Dialog.OpenFiles(out List<FileInfo> files))
            {
                // The try wraps the whole loop, so an exception on the third of five files shows
                // one error and skips the last two, while nodes already added for the first two
                // stay in the panel.
                try
                {
                    foreach (FileInfo fileInfo in files)
                    {
                        NodeReadOpenSlide readOpenSlideNode = new NodeReadOpenSlide();
                        readOpenSlideNode.File = fileInfo.FullName;

                        if (SelectedMicePanel != null)
                        {
                            SelectedMicePanel.Add(readOpenSlideNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dialog.Message("Error", ex.Message);
                }
            } 
        }

        private void RunButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel != null)
            {
                // One button both starts and aborts: while evaluating and not yet aborting it
                // aborts; when idle it evaluates; while an abort is in progress clicks are
                // ignored.
                if(SelectedMicePanel.CurrentProcess.Evaluating && !SelectedMicePanel.CurrentProcess.Aborting)
                {
                    SelectedMicePanel.AbortEvaluation();
                }
                else
                {
                    if (!SelectedMicePanel.CurrentProcess.Evaluating)
                    {
                        SelectedMicePanel.Evaluate();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the ItemClick event of the support and reporting menu buttons.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DevExpress.XtraBars.ItemClickEventArgs"/> instance containing the event data.</param>
        private void OpenUrl(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The item's type must be exactly BarButtonItem, so subclasses do not pass; its Tag
            // must also be a string, which is passed through Folders.Shell and started.
            if (e.Item.GetType() == typeof(DevExpress.XtraBars.BarButtonItem))
            {
                DevExpress.XtraBars.BarButtonItem i = e.Item as DevExpress.XtraBars.BarButtonItem;
                if (i.Tag != null)
                {
                    if (i.Tag.GetType() == typeof(string))
                    {
                        Process.Start(Utility.IO.Folders.Shell(i.Tag.ToString()));
                    }
                }
            }
        }

        private void CreateLicenseAccountButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Registration runs as a modal dialog and this handler does nothing after it closes.
            RegisterForm frm = new RegisterForm();
            frm.ShowDialog();
        }

        private void ExportNodeMD_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Node documentation is built by DocManager; this handler only starts it.
            DocManager dm = new DocManager();
            dm.BuildNodesDocumentation();
        }

        private void EditNodeHelpButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {

        }

        private void saveAPIbutton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            string folderPath;
            // The API is generated only when a folder is chosen.
            if (Dialog.SelectFolder(out folderPath))
            {
                Utility.API.APIGenerator.SaveAPI(folderPath);
            }
        }

        private void searchLookupEdit_AutoSuggest(object sender, LookUpEditAutoSuggestEventArgs e)
        {
            // The editor's cancellation token is passed to the query, and the 100 ms minimum keeps
            // the suggestion animation visible even when results return at once.
            e.SetMinimumAnimationDuration(TimeSpan.FromMilliseconds(100));
            e.QuerySuggestions = SearchHelper.QueryAsync(e.Text, e.CancellationToken);
        }

        private void searchEditItem_EditValueChanged(object sender, EventArgs e)
        {
            if (searchEditItem.EditValue != null)
            {
                SearchRecord sr = searchEditItem.EditValue as SearchRecord;
                // The first row of the tile view is selected before the chosen record is handled.
                searchTileView.SelectRow(0);
                // Built-in nodes are created by class name through Activator, which needs a
                // parameterless constructor; plugin records, including any whose class name is
                // NodePlugin, fall through to the plugin library lookup by PluginID.
                if (sr.ClassName != "NodePlugin" && TypeDictionary.NodeDictionary.ContainsKey(sr.ClassName))
                {
                    AddNodeToPanel((Node)Activator.CreateInstance(TypeDictionary.NodeDictionary[sr.ClassName]), true);
                    // The edit value is cleared after adding a built-in node, and Used is
                    // incremented so the record is highlighted by the tile template.
                    searchEditItem.EditValue = null;
                    sr.Used++;
                }
                else
                {
                    if(PluginManager.PluginLibrary.ContainsKey(sr.PluginID))
                    {
                        // A record whose PluginID is not in the plugin library adds nothing and
                        // its Used count is not changed.
                        AddPlugin(sr.PluginID, true);
                        sr.Used++;
                    }
                }
            }
        }

        private void searchTileView_CustomItemTemplate(object sender, DevExpress.XtraGrid.Views.Tile.TileViewCustomItemTemplateEventArgs e)
        {
            // Sets the item template to highlight frequently used search results
            List<SearchRecord> l = (sender as DevExpress.XtraGrid.Views.Tile.TileView).DataSource as List<SearchRecord>;
            // e.RowHandle indexes directly into the data source list; a record with Used 3 gets
            // the first template, while one with Used 0 keeps the default template.
            if (l[e.RowHandle].Used > 0)
            {
                e.Template = e.Templates[0];
            }
        }

        private void generatenNodeTemplateButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if(SelectedMicePanel != null)
            {
                // A template is generated only for the single SelectedNode; a multi-selection
                // without one gets the error message instead.
                if(SelectedMicePanel.SelectedNode != null)
                {
                    var docMan = new DocManager();
                    docMan.GenerateTemplate(SelectedMicePanel.SelectedNode, "", true, true);
                }
                else
                {
                    Dialog.Message("Error", "Please select one node only.");
                }
            }
        }

        private void serviceConfigurationButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The service configuration form is modeless.
            ServiceControlForm serviceForm = new ServiceControlForm();
            serviceForm.Show();
        }

        private void genImageTestsButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Without a selected connection the command does nothing and shows no message.
            if (databaseControl.ConnectionManager.SelectedConnection != null)
            {
                DataManager m = databaseControl.ConnectionManager.SelectedConnection.GetManager();
                DataTable dt = m.GetSeries();

                // The series count comes from the table's row count and is used both in the
                // question and in the progress text.
                int seriesCount = dt.Rows.Count;
                if (seriesCount > 0)
                {
                    if (Dialog.Ask("Image Test", "Do you want to try to generate test flows for " + seriesCount.ToString() + " series?"))
                    {
                        string folderPath;
                        if (Dialog.SelectFolder(out folderPath))
                        {
                            // The wait form is shown before the connection is opened and closed
                            // after it is closed, bracketing the whole loop.
                            SplashScreenManager.ShowForm(typeof(StandardWaitForm));
                            // GetMetaData reads through the manager's open connection.
                            m.OpenConnection();
                            // Progress is one-based for display: with 12 series the third pass
                            // shows "Processing 3 of 12".
                            for (int i = 0; i < seriesCount; i++)
                            {
                                string id = dt.Rows[i]["SeriesID"].ToString();
                                SplashScreenManager.Default.SetWaitFormDescription("Processing " + (i+1).ToString()  + " of " + seriesCount.ToString());
                                try
                                {
                                    // The series' Modality metadata is mapped to a type; only
                                    // series mapping to Image4DFloat get a test, and all others
                                    // are skipped without a message.
                                    Type t = DataManager.GetMiceType(m.GetMetaData(id).GetString("Modality"));
                                    if (t != null && (t == typeof(Image4DFloat)))
                                    {
                                        MiceProcess p = new MiceProcess();
                                        // The name includes the connection and series ID, and is
                                        // reused as the saved file name, e.g. "Image Test
                                        // [Local][42].ice".
                                        p.Name = "Image Test [" + m.Connection.Name + "][" + id + "]";

                                        NodeReadDicomDB readD = new NodeReadDicomDB();
                                        // int.Parse throws FormatException for a non-numeric ID;
                                        // the catch below shows it and the loop continues with the
                                        // next series.
                                        readD.SeriesID = int.Parse(id);
                                        readD.Connection = m.Connection.Name;

                                        NodeAssertImage4DFloat assert = new NodeAssertImage4DFloat();

                                        p.Nodes.Add(readD);
                                        p.Nodes.Add(assert);

                                        // The reader's "Image" output feeds the assert node's
                                        // "Image" input, making a two-node test flow.
                                        readD.Outputs["Image"].ConnectTo(assert.Inputs["Image"]);
                                        // Offset only moves the assert node 200 units left in the
                                        // layout; it does not change the flow.
                                        assert.Offset(-200, 0);
                                        // Run returns while evaluation continues, so the loop
                                        // polls Evaluating every 50 ms and the process is saved
                                        // only after evaluation ends.
                                        p.Run();

                                        while (p.Evaluating)
                                        {
                                            System.Threading.Thread.Sleep(50);
                                        }

                                        p.Save(Path.Combine(folderPath, p.Name + ".ice"));
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // A failure for one series shows a dialog and the loop moves
                                    // on, so one bad series does not stop the rest.
                                    Dialog.Message("Exception", ex.Message);
                                }
                            }

                            // Closed only after every series has been handled, matching the
                            // OpenConnection before the loop.
                            m.CloseConnection();
                            SplashScreenManager.CloseForm();
                        }
                    }
                }
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {

        }

        // ******************************************
        // Initialize process using imported mat file
        // ******************************************
        private void importMATButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (SelectedMicePanel == null)
            {
                Dialog.Message("Error", "You need to select a process to add the file to.");
                return;
            }
            // The dialog lists .mat files first and the chosen path is given to an XPS reader
            // node; the names OpenMHDFile and readMHDNode are kept as they stand.
            XtraOpenFileDialog OpenMHDFile = new XtraOpenFileDialog();
            OpenMHDFile.Filter = "MAT (*.mat)|*.mat|All Files (*.*)|*.*";
            OpenMHDFile.FilterIndex = 1;
            OpenMHDFile.Multiselect = false;

            if (OpenMHDFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    NodeReadXPS readMHDNode = new NodeReadXPS();
                    readMHDNode.File = OpenMHDFile.FileName;

                    if (SelectedMicePanel != null)
                    {
                        SelectedMicePanel.Add(readMHDNode);
                    }
                }
                catch (Exception ex)
                {
                    Dialog.Message("Error", ex.Message);
                }
            }
        }

        private void importNiftiButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // NIfTI import goes through databaseControl rather than adding a reader node to the
            // panel.
            databaseControl.ImportNiftiSeries();
        }

        private void importTFModelButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The model node is added with false as the second argument, while the search box adds
            // nodes with true.
            AddNodeToPanel(new NodeTensorFlowModel(), false);
        }

        private void checkNodeSettingsButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            var docMan = new DocManager();
            // DocManager checks the node descriptions; this handler only starts the check.
            docMan.CheckNodeDescriptions();
        }

        private void importONNXModelButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            AddNodeToPanel(new NodeONNXModel(), false);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer's components container is disposed only on an explicit dispose; the
            // base class is disposed in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
