/*
 * Builds and drives the main window's menus and tool panels: output, settings, metadata, database,
 * console and visualizer controls are created and docked, and the node menu is built from
 * MenuDefinition.xml plus the plugin library, with each entry also fed to the search index. Menu
 * clicks turn a tagged Type or plugin ID into a Node, check its license, run its initial setup and
 * add it to the selected process panel. New process panels are created floating, wired to the
 * form's handlers, registered in MicePanels and then docked as tabs. When the form is shown, the
 * visualizer is placed, saved processes are reopened and work folders are cleared.
 */
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.ToolbarForm;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using Mice.Controls;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility;
using Mice.Utility.IO;
using Mice.Utility.Python;
using Mice.Utility.Settings;
using Mice.Utility.Plugin;
using Mice.Utility.UI;
using Mice.Utility.UI.Search;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Mice
{
    internal partial class MainForm : ToolbarForm
    {
        /// <summary>
        /// Writes the menu tree under items as text: every button gives its caption and its node's
        /// tooltip, every submenu gives its caption and then its children one space deeper. Buttons
        /// must carry a Type tag, because a node is created from it to read the tooltip.
        /// </summary>
        private void WriteBarItem(System.Text.StringBuilder sb, int indent, BarItemLinkCollection items)
        {
            // Indentation prefix holding one space per level, so indent 2 gives two spaces.
            string back = "";

            for (int i = 0; i < indent; i++)
            {
                back += " ";
            }
            foreach (BarItemLink item in items)
            {
                // Exact type comparison, so subclasses of BarButtonItem or BarSubItem match
                // neither branch and are skipped.
                if (item.Item.GetType() == typeof(DevExpress.XtraBars.BarButtonItem))
                {
                    Node n = (Node)Activator.CreateInstance((Type)item.Item.Tag);
                    sb.AppendLine(back+item.Caption);
                    sb.AppendLine(back+n.ToolTip);
                }
                if (item.Item.GetType() == typeof(DevExpress.XtraBars.BarSubItem))
                {

                    DevExpress.XtraBars.BarSubItem sub = (DevExpress.XtraBars.BarSubItem)item.Item;
                    sb.AppendLine(back+item.Caption);



                    // Recurses with indent+1, so nested submenus indent one more space than their
                    // parent.
                    WriteBarItem(sb, indent+1,sub.ItemLinks);
                }
            }
        }

        private void AddControls()
        {
            // Create the structures controlname when the docpanel opens
            structureOutputsControl = new StructureOutputsControl();
            // Each output control fills its dock panel and keeps a reference to that panel.
            this.structureOutputsControl.Dock = DockStyle.Fill;
            this.structureOutputDockPanel.ControlContainer.Controls.Add(structureOutputsControl);
            this.structureOutputsControl.Panel = structureOutputDockPanel;
            this.structureOutputsControl.AddToProcessRequested += StructureOutputsControl_AddToProcessRequested;

            // Create the plot controlname when the docpanel opens
            plotOutputsControl = new PlotOutputsControl();
            this.plotOutputsControl.Dock = DockStyle.Fill;
            this.plotOutputDockPanel.ControlContainer.Controls.Add(plotOutputsControl);
            this.plotOutputsControl.Panel = plotOutputDockPanel;
            // Create the text controlname when the docpanel opens
            dataOutputsControl = new DataOutputsControl();
            this.dataOutputsControl.Dock = DockStyle.Fill;
            this.dataOutputDockPanel.ControlContainer.Controls.Add(dataOutputsControl);
            this.dataOutputsControl.Panel = dataOutputDockPanel;

            //NodeSettings
            nodeSettingsControl = new NodeSettingsControl();
            nodeSettingsControl.DockManager = dockManager;
            nodeSettingsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nodeSettingDockPanel.ControlContainer.Controls.Add(nodeSettingsControl);
            nodeSettingsControl.AfterValueChange += nodeSettingsControlAfterValueChange;

            // The metadata viewer is created before the image output and database controls because
            // both take it in their constructors.
            dicomTagViewerControl = new MetadataViewerControl();
            this.dicomTagViewerControl.Dock = DockStyle.Fill;
            this.dicomTagViewerControl.Panel = this.metadataDockPanel;
            this.metadataDockPanel.ControlContainer.Controls.Add(this.dicomTagViewerControl);

            imageOutputsControl = new ImageOutputsControl(this.dicomTagViewerControl);
            this.imageOutputsControl.Dock = DockStyle.Fill;
            this.imageOutputsControl.VisualizeRequested += ImageOutputsControl_VisualizeRequested;
            this.imageOutputDockPanel.ControlContainer.Controls.Add(imageOutputsControl);
            this.imageOutputsControl.Panel = imageOutputDockPanel;

            // The database control must exist before the visualization control, which receives it
            // in its constructor.
            databaseControl = new DatabaseControl(this.MicePanels, this.SelectedMicePanel, dicomTagViewerControl);
            this.databaseControl.Dock = DockStyle.Fill;
            this.databaseControl.CreateBatchEvt += DatabaseControl_CreateBatchEvt;
            this.databaseDockPanel.ControlContainer.Controls.Add(databaseControl);

            // Node events from the database control go through the same handler as process panels,
            // so visualizer commands reach the visualizer from either source.
            databaseControl.NodeEvent += ProcessNodeEvent;

            consoleControl = new ConsoleControl();
            this.consoleControl.Dock = DockStyle.Fill;
            // Nodes requested from the console go through AddNodeToPanel and so get the same
            // license check, initial setup and target panel as menu clicks.
            this.consoleControl.NodeAddRequested += n => AddNodeToPanel(n);
            consoleOutputDockPanel.ControlContainer.Controls.Add(consoleControl);

            // The visualizer is skipped only when both Ctrl keys are held at this moment; holding
            // either one alone still builds it.
            if (!System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {   //don't build visualizationcontrol while both control keys are held
                visualizationControl = new VisualizationControl(MicePanels, this.databaseControl);
                this.visualizationControl.Dock = DockStyle.Fill;
                this.visualizationControl.ExportRoiEvt += VisualizationControl_ExportRoiEvt;
                this.visualizationControl.Panel = visualizerDockPanel;
                this.visualizerDockPanel.ControlContainer.Controls.Add(this.visualizationControl);
            }
        }

        /// <summary>
        /// Adds the node to the current process without pointer placement; the request is dropped
        /// silently when no process is selected.
        /// </summary>
        private void StructureOutputsControl_AddToProcessRequested(object sender, Node renderer)
        {
            if (this.SelectedMicePanel != null)
            {
                this.SelectedMicePanel.Add(renderer, false);
            }
        }

        private void VisualizationControl_ExportRoiEvt(NodeMaskROIDefinition node)
        {
            if (this.SelectedMicePanel != null)
            {
                // The wait cursor covers BuildROI, which runs before the node is added to the
                // selected process.
                Cursor.Current = Cursors.WaitCursor;
                node.BuildROI();
                this.SelectedMicePanel.Add(node, false);
                Cursor.Current = Cursors.Default;
            }
            else
            {
                Dialog.Message("Export ROI", "No process selected, please select a process window and try again.");
            }
        }

        private void DatabaseControl_CreateBatchEvt(object sender)
        {
            CreateBatch();
        }

        private void ImageOutputsControl_VisualizeRequested(object sender, NodeIO io)
        {
            // Reads the output as an Image4D and hands it to the visualizer.
            this.visualizationControl.AddImage(io.GetValue<Image4D>(), 1, 1);
        }


        private void UpdateMemoryUsage(object sender, EventArgs e)
        {
            SetMemoryLabel();
        }

        /// <summary>
        /// Updates the status bar captions for CPU and memory from the two performance counters.
        /// </summary>
        private void SetMemoryLabel()
        {
            //GUI Info 
            double ram = ramCounter.NextValue();
            // Under the "Mono Memory" counter the value is treated as bytes and divided by 1048576
            // to get megabytes; for other counters it is taken as megabytes already.
            if (ramCounter.CategoryName == "Mono Memory") ram /= 1048576;
            // Megabytes are turned into gigabytes only above 1 GB: 2048 MB gives ratio 2 and "2.0
            // GB ", 512 MB gives "512 MB ", and exactly 1024 MB gives ratio 1, which is not above
            // 1, so "1024 MB ".
            double ratio = ram / 1024.0;
            string ramString = "";
            if (ratio > 1)
            {
                ramString = ratio.ToString("0.0") + " GB ";
            }
            else
            {
                ramString = ram.ToString("0") + " MB ";
            }

            this.cpuUsageItem.Caption = "CPU: " + cpuCounter.NextValue().ToString("0") + " %";
            this.memUsageItem.Caption = "MEM: " + ramString;
        }


        private void MainForm_Shown(object sender, EventArgs e)
        {
            var activeScreen = Screen.FromControl(this);
            var monitorArray = Screen.AllScreens;
            this.visualizerDockPanel.Visibility = DockVisibility.Visible;
            bool assigned = false;

            // With several monitors in the Advanced layout, the visualizer floats full-size on a
            // monitor other than the one holding the form; the loop goes on over every other
            // monitor, so the last one checked wins.
            if (monitorArray.Length > 1 && ApplicationLayoutSettings.CurrentLayout == "Advanced")
            {
                foreach (var monitor in monitorArray)
                {
                    if (monitor.DeviceName != activeScreen.DeviceName)
                    {
                        this.dockManager.DockController.Float(this.visualizerDockPanel);
                        this.visualizerDockPanel.FloatLocation = monitor.Bounds.Location;
                        this.visualizerDockPanel.FloatSize = monitor.Bounds.Size;
                        assigned = true;
                    }
                }
            }
            // With a single monitor or another layout, the visualizer becomes a tabbed document
            // instead.
            if (!assigned)
            {
                this.dockManager.BeginUpdate();
                this.dockManager.DockController.DockAsTabbedDocument(this.visualizerDockPanel);
                this.dockManager.EndUpdate();
            }

            this.InitializeLayout();



            // Only files read from the open-files folder set wasOpen; the openFileCollection call
            // above does not.
            bool wasOpen = false;
            this.OpenProcessFiles(this.openFileCollection, true);

            if (Directory.Exists(Mice.Utility.IO.Folders.OpenFilesFolder))
            {
                foreach (string file in Directory.GetFiles(Mice.Utility.IO.Folders.OpenFilesFolder))
                {
                    // A file that cannot be read or opened is skipped without a message and does
                    // not set wasOpen.
                    try
                    {
                        this.OpenProcessFile(File.ReadAllText(file), true);
                        wasOpen = true;
                    }
                    catch { }
                }
            }
            // Runs after the open-files folder has been read, so saved processes are loaded first.
            Folders.DeleteWorkFolders();

            // In the Advanced layout an empty process is created so the user has somewhere to add
            // nodes.
            if (!wasOpen && ApplicationLayoutSettings.CurrentLayout == "Advanced")
            {
                this.AddNewProcess("New Process", "");
            }
        }

        private void BuildProcessPopupMenu()
        {

            // Builds six Viewport submenus, each with Replace and Fuse buttons tagged with the
            // viewport number as a string.
            for (int i = 6, j = 1; j <= i; j++)
            {
                //visualize popup menu
                BarSubItem item = new BarSubItem { Caption = "Viewport " + j.ToString() };
                BarButtonItem replaceSubItem = new BarButtonItem { Caption = "Replace" };
                BarButtonItem fuseSubItem = new BarButtonItem { Caption = "Fuse" };
                replaceSubItem.ItemClick += VisualizeInButtonClick;
                fuseSubItem.ItemClick += VisualizeInButtonClick;
                replaceSubItem.Tag = j.ToString();
                fuseSubItem.Tag = j.ToString();
                item.AddItem(replaceSubItem);
                item.AddItem(fuseSubItem);
                this.visualizeInBarSubItem.AddItem(item);
            }
        }

        private void VisualizeInButtonClick(object sender, ItemClickEventArgs e)
        {
            BarButtonItem button = e.Item as BarButtonItem;
            // The tag gives the viewport number and the caption picks fusing, so Fuse under
            // Viewport 3 calls VisualizeAll(3, true).
            this.VisualizeAll(int.Parse(button.Tag.ToString()), button.Caption == "Fuse");
        }

        /// <summary>
        /// Adds one repeater button for each IO type that has a color, using the type's descriptor
        /// name as caption and the Type as tag.
        /// </summary>
        private void BuildRepeatersMenu()
        {
            foreach (KeyValuePair<Type, Color> pair in TypeDictionary.IoColorDict)
            {
                // Indexes IoDescriptorDict with each key of IoColorDict, so every colored type
                // needs a descriptor or this indexer throws.
                BarButtonItem item = new BarButtonItem { Caption = TypeDictionary.IoDescriptorDict[pair.Key].Name };
                // The glyph is a 16x16 bitmap with a 10-pixel dot in the type's color drawn at
                // (2,2).
                Bitmap glyph = new Bitmap(16, 16, PixelFormat.Format32bppPArgb);
                using (var g = Graphics.FromImage(glyph))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillEllipse(new SolidBrush(pair.Value), 2, 2, 10, 10);
                }
                item.Glyph = glyph;
                item.PaintStyle = BarItemPaintStyle.CaptionGlyph;
                item.ItemClick += AddRepeater;
                item.Tag = pair.Key;
                this.repeatersMenu.AddItem(item);
            }
        }

        /// <summary>
        /// Loads the plugin library, puts a button for each plugin under the submenu path from its
        /// MenuPath, and records it for search.
        /// </summary>
        private void BuildPluginMenu()
        {
            PluginManager.LoadLibrary();

            foreach (PluginDefinition pluginDefinition in PluginManager.PluginLibrary.Values)
            {
                // MenuPath is a comma-separated list of submenu names; "Filters, Smoothing"
                // becomes the queue [Filters, Smoothing] and the button lands under Filters ›
                // Smoothing.
                string[] splits = pluginDefinition.MenuPath.Split(',');
                if (splits[0].Trim().Length == 0)
                    splits[0] = "Plugins";//If Category is empty, put under Plugins instead.

                Queue<string> queue = new Queue<string>();
                foreach (string split in splits)
                {
                    queue.Enqueue(split.Trim());
                }
                // GetMenuLink reuses matching submenus and creates missing ones, so plugins that
                // share a path share one submenu.
                BarItemLinkCollection link = GetMenuLink(this.nodesBar.ItemLinks, queue);

                BarButtonItem item;
                item = new BarButtonItem { Caption = pluginDefinition.Name };
                // Image index 1 marks plugin buttons, while premium nodes in AddMenuElement use
                // index 0.
                item.ImageIndex = 1;
                item.PaintStyle = BarItemPaintStyle.CaptionGlyph;
                item.AllowGlyphSkinning = DefaultBoolean.True;
                item.ItemClick += AddPluginItemClick;
                // The plugin ID is stored as the tag, and AddPluginItemClick passes it to
                // AddPlugin.
                item.Tag = pluginDefinition.ID;

                link.Add(item, false);

                string path = "";
                // The search path comes from the raw MenuPath, so an empty path gives "" here even
                // though the button was placed under Plugins.
                if (pluginDefinition.MenuPath.Trim().Length > 0)
                    path = string.Join(" » ", pluginDefinition.MenuPath.Split(',').Select(v => v.Trim() ).ToArray());

                SearchHelper.AddRecord(pluginDefinition.Name, pluginDefinition.Name, "NodePlugin", pluginDefinition.Description, pluginDefinition.ID, "Plugin", path);

            }
        }
        private void AddPluginItemClick(object sender, ItemClickEventArgs e)
        {
            this.AddPlugin(e.Item.Tag.ToString());
        }
        /// <summary>
        /// Needs the premium feature for adding nodes; without it a notice is shown and nothing is
        /// added.
        /// </summary>
        private void AddPlugin(string id, bool atPointer = false)
        {
            if(!Rennovia.Licensing.LicenseManager.HasFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.AddNodePremiumFeatures))
            {
                Dialog.LicenseNotice("Adding plugin nodes is only available in MICE Toolkit Premium.");
                return;
            }
            if (PluginManager.PluginLibrary.ContainsKey(id))
            {
                // A fresh NodePlugin is set up from the plugin definition, then goes through
                // AddNodeToPanel for its own license check and initial setup.
                NodePlugin node = new NodePlugin();
                node.Setup(PluginManager.PluginLibrary[id]);
                this.AddNodeToPanel(node, atPointer);
            }
            else
            {
                Dialog.Message("Error", "Could not find a plugin with id: " + id);
            }
        }

        /// <summary>
        /// Takes one path segment per call and returns the links of the submenu at the end of the
        /// path, creating any submenus that are missing. The queue must hold at least one segment
        /// on entry, since Dequeue throws when it is empty.
        /// </summary>
        private static BarItemLinkCollection GetMenuLink(BarItemLinkCollection c, Queue<string> queue)
        {
            string path = queue.Dequeue();
            foreach (BarItemLink item in c)
            {
                // Captions compare case-insensitively, and only BarSubItem entries count; a button
                // with a matching caption is ignored and a new submenu is appended.
                if (item.Caption.ToLower() == path.ToLower() && queue.Count > 0)
                {
                    if (item.Item.GetType() == typeof(DevExpress.XtraBars.BarSubItem))
                    {
                        // More segments remain, so the search goes one level down inside the
                        // matching submenu.
                        return GetMenuLink(((item.Item as BarSubItem).ItemLinks), queue);
                    }
                }
                if (item.Caption.ToLower() == path.ToLower() && queue.Count == 0)
                    if (item.Item.GetType() == typeof(DevExpress.XtraBars.BarSubItem))
                    {
                        return (item.Item as BarSubItem).ItemLinks;
                    }
            }
            // No match on this level: a new submenu is appended and every remaining segment below
            // it is created new too, since a new submenu starts empty.
            var sub = new BarSubItem { Caption = path };
            c.Add(sub);
            if (queue.Count > 0)
            {
                return GetMenuLink(sub.ItemLinks, queue);
            }
            else
            {
                return sub.ItemLinks;
            }
        }

        /// <summary>
        /// Rebuilds the whole node menu and the search index from scratch, so it can be called
        /// again after a change without leaving duplicates.
        /// </summary>
        private void BuildNodeMenu()
        {
            // Clearing and refilling inside BeginUpdate/EndUpdate keeps the bar from redrawing
            // after every added link.
            this.nodesBar.Manager.ForceInitialize();
            this.nodesBar.BeginUpdate();
            this.nodesBar.ClearLinks();

            SearchHelper.Clear();

            try {
                // MenuDefinition.xml is read from the application base folder, and each top-level
                // element starts with no parent submenu and an empty search path.
                foreach (XElement e in XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MenuDefinition.xml")).Elements())
                {
                    //Make Menu
                    AddMenuElement(e, null, false, "");
                }
            }
            catch(Exception ex)
            {
                // After a failure, the links built so far remain, and the plugin menu and
                // EndUpdate still run.
                Dialog.Message("Error", "Could not build menus. " + ex.Message);
            }
            BuildPluginMenu();
            this.nodesBar.EndUpdate();
        }

        /// <summary>
        /// Adds one instance of every loaded Node subclass that allows itself in menus to the first
        /// process panel, so at least one panel must exist. Each such type is created with
        /// Activator.CreateInstance and needs a public parameterless constructor.
        /// </summary>
        private void AddAllNodes()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var types = assembly.GetTypes();
                foreach (Type type in types)
                {
                    if (type.IsSubclassOf(typeof(Node)))
                    {
                        Node n = (Node)Activator.CreateInstance(type);
                        if (n.AllowInMenu)
                        {
                            this.MicePanels[0].Add(n, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns one menu definition element into bar items under item, or on the top bar when item
        /// is null. Menu makes a submenu, Group marks a separator before its first child, and
        /// Button or Node makes a node button. path carries the captions of the enclosing menus for
        /// the search index.
        /// </summary>
        private void AddMenuElement(XElement e, BarSubItem item, bool beginGroup, string path)
        {
            // An element whose license feature is missing is skipped with all of its children.
            if(!CheckMenuElementLicense(e))
            {
                return;
            }


            if (e.Name == "Menu")
            {
                // The submenu caption is the first attribute's value, whatever that attribute is
                // called.
                BarSubItem newItem = new BarSubItem { Caption = e.FirstAttribute.Value };

                if (item != null)
                    item.ItemLinks.Add(newItem, beginGroup);
                else
                    this.nodesBar.ItemLinks.Add(newItem, beginGroup);

                foreach (var el in e.Elements())
                {
                    // Children extend the path with this caption, so Filters › Smoothing gives
                    // "Filters » Smoothing » " for nodes inside it.
                    this.AddMenuElement(el, newItem, false, path + newItem.Caption+ " » ");
                }

                //Add TypeColor Symbol or arrow
                if (e.Attribute("TypeColor") != null && e.Attribute("TypeColor").Value != string.Empty && TypeDictionary.IoColorDictString.ContainsKey(e.Attribute("TypeColor").Value))
                {
                    Bitmap glyph = new Bitmap(16, 16, PixelFormat.Format32bppPArgb);
                    using (var g = Graphics.FromImage(glyph))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;

                        g.FillEllipse(new SolidBrush(TypeDictionary.IoColorDictString[e.Attribute("TypeColor").Value]), 2, 2, 10, 10);

                    }
                    newItem.Glyph = glyph;
                    newItem.PaintStyle = BarItemPaintStyle.CaptionGlyph;
                }
            }

            // A group adds no menu level: its children go to the same parent with the same path,
            // and only the first one starts a separator.
            if (e.Name == "Group" && e.Elements().Count() > 0)
            {
                this.AddMenuElement(e.Elements().First(), item, true, path);

                for (int i = 1; i < e.Elements().Count(); i++)
                {
                    AddMenuElement(e.Elements().ElementAt(i), item, false, path);
                }
            }

            // The caption is the element's text and the node key is its first attribute. The
            // button is added to item, so Button and Node elements are expected inside a Menu.
            if (e.Name == "Button" || e.Name == "Node")
            {
                BarButtonItem button = new BarButtonItem { Caption = e.Value };
                var key = e.Attributes().First().Value.ToString();
                if (TypeDictionary.NodeDictionary.ContainsKey(key))
                {


                    // The tag holds the node Type, which AddNodeButtonClick and WriteBarItem
                    // create instances from.
                    button.Tag = TypeDictionary.NodeDictionary[key];
                    button.ItemClick += AddNodeButtonClick;
                    button.SuperTip = TypeDictionary.ToolTipDictionary[TypeDictionary.NodeDictionary[key]];

                    // A temporary instance is made only to read its name, tooltip, type and
                    // premium flag for the button and the search record.
                    var node = (Node)Activator.CreateInstance(TypeDictionary.NodeDictionary[key]);
                    var tooltip = node.ToolTip;
                    if(node.HasFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.AddNodePremiumFeatures))
                    {
                        button.ImageIndex = 0;
                        button.PaintStyle = BarItemPaintStyle.CaptionGlyph;
                        button.AllowGlyphSkinning = DefaultBoolean.True;
                    }

                    // Removes the trailing " » " (three characters), so "Filters » Smoothing » "
                    // becomes "Filters » Smoothing"; this assumes the element sits inside at least
                    // one Menu.
                    path = path.Substring(0, path.Length-3);
                    SearchHelper.AddRecord(button.Caption, node.Name, key, node.ToolTip, "", node.NodeType.ToString(), path);
                }
                else
                {
                    // Unknown keys still show as a disabled button, so the menu layout stays as
                    // defined.
                    button.Enabled = false;
                }
                item.ItemLinks.Add(button, beginGroup);
                if (beginGroup)
                {
                    // The separator flag is also set on the link just added, on top of the flag
                    // passed to Add.
                    item.ItemLinks.Last().BeginGroup = beginGroup;
                }
            }
        }
        /// <summary>
        /// Returns false only when License names a feature that parses and is not held; a missing,
        /// empty or unknown feature name lets the element through.
        /// </summary>
        private bool CheckMenuElementLicense(XElement e)
        {
            if(e.Attribute("License") != null && e.Attribute("License").Value != string.Empty)
            {
                Rennovia.Licensing.LicenseManager.LicenseFeature feature;
                if(Rennovia.Licensing.LicenseManager.TryParseFeature(e.Attribute("License").Value, out feature))
                {
                    if(!Rennovia.Licensing.LicenseManager.HasFeature(feature))
                    {
                        return false;
                    }
                }
            }
            return true;

        }
        /// <summary>
        /// The tag is either a Node to clone or a node Type to create; buttons built from the menu
        /// definition hold a Type, so they take the second branch.
        /// </summary>
        private void AddNodeButtonClick(object sender, ItemClickEventArgs e)
        {
            Node n = null;
            if (e.Item.Tag.GetType().IsSubclassOf(typeof(Node)))
            {
                Node s = (Node)e.Item.Tag;
                n = s.Clone();
            }
            else
            {
                n = (Node)Activator.CreateInstance((Type)e.Item.Tag);
            }

            AddNodeToPanel(n);
        }

        /// <summary>
        /// Checks the license, runs the node's initial setup and adds it to the selected process,
        /// optionally at the mouse pointer. Setup runs before the panel check, so it still runs
        /// when no process is selected.
        /// </summary>
        private void AddNodeToPanel(Node n, bool atPointer=false)
        {
            if (!n.IsLicensed())
            {
                Dialog.LicenseNotice("Your license does not allow usage of this node, please contact us to upgrade your license.");
                this.SetTitleText();

                return;
            }
            try
            {
                n.InitialSetup();
            }
            catch (Exception ex)
            {
                // A failing initial setup is reported and the node is not added.
                Dialog.Message("Add Node", "Could not add node '" + n.Name + "', initial setup failed. " + ex.Message);
                return;
            }
            if (this.SelectedMicePanel != null)
            {
                this.SelectedMicePanel.Add(n, atPointer);
            }
            else
            {
                Dialog.Message("Add Node", "Could not add node '" + n.Name + "', please select a process to add it to.");
            }
        }

        /// <summary>
        /// Creates a floating dock panel that holds a process control, either a new one or
        /// processControl, wires all of the form's handlers to it, and docks it as a tab. Pass
        /// processControl to reuse an existing control; a blank fileName leaves its file name
        /// unset.
        /// </summary>
        private MiceProcessControl AddNewProcess(string processName, string fileName = null, MiceProcessControl processControl = null)
        {
            this.dockManager.BeginUpdate();
            DockPanel dockPanel = this.dockManager.AddPanel(DockingStyle.Float);

            MiceProcessControl pc;
            if (processControl == null)
                pc = new MiceProcessControl();
            else
                pc = processControl;

            if (fileName != null && fileName.Trim().Length > 0)
                pc.FullFileName = fileName.Trim();

            pc.NodeEvent += new Node.NodeEventHandler(ProcessNodeEvent);
            pc.CurrentProcess.Name = processName;
            pc.Dock = DockStyle.Fill;
            pc.SelectionChanged += this.processPanel_SelectionChanged;
            pc.AfterChange += this.processPanel_ChangeEnded;
            pc.BeforeChange += this.processPanel_ChangeStarted;
            pc.AfterEvaluation += this.processPanel_EvaluationEnded;
            pc.Evaluating += this.processPanel_EvaluationStarted;
            pc.GotFocus += this.processPanel_GotFocus;
            pc.OnCopy += this.processPanel_Copy;
            pc.RequestSave += this.processPanel_RequestSave;
            pc.RequestRightClickMenu += this.processPanel_RequestRightClickMenu;
            pc.RequestEdit += this.processPanel_RequestEdit;
            pc.BeforeRedo += this.processPanel_BeforeRedo;
            pc.BeforeUndo += this.processPanel_BeforeUndo;
            pc.BeforeDelete += this.processPanel_BeforeDelete;

            pc.DragOver += this.processpanel_DragOver;
            pc.DragDrop += this.processpanel_DragDrop;
            pc.ProcessChanged += this.processpanel_ProcessChanged;
            dockPanel.Controls.Add(pc);
            dockPanel.Dock = DockingStyle.Float;
            dockPanel.ClosingPanel += this.processPanel_ClosingPanel;

            pc.ParentDockPanel = dockPanel;
            pc.SetTitleText();

            // The new process copies clipboard nodes from the first panel that has any, so nodes
            // copied in one process can be pasted into another.
            foreach (var item in MicePanels)
            {
                if (item.ClipboardNodes.Count > 0)
                {
                    pc.ClipboardNodes = item.GetClipboardNodes();
                    break;
                }
            }

            // The control joins MicePanels before EndUpdate, and its dock panel is put at the
            // front of panelSelectionList.
            this.MicePanels.Add(pc);
            this.dockManager.EndUpdate();
            this.panelSelectionList.Insert(0, dockPanel);
            // Tab docking happens after EndUpdate, once the panel and its control are fully set
            // up.
            this.dockManager.DockController.DockAsTabbedDocument(dockPanel);

            return pc;
        }

        /// <summary>
        /// Only visualizer commands are handled here; they are forwarded to the visualization
        /// control.
        /// </summary>
        private void ProcessNodeEvent(Node sender, NodeEventArgs e)
        {
            if (e.Command == NodeEventArgs.NodeEventCommand.Visualizer)
            {
                this.visualizationControl.ProcessNodeEvent(sender, e);
            }
        }

        private void processpanel_ProcessChanged(object sender, ChangeEventArgs e)
        {
            this.SetStatusBar(sender as MiceProcessControl);
        }

        /// <summary>
        /// Before nodes are deleted, process windows attached to them are closed; a single selected
        /// node takes precedence over a multi-selection.
        /// </summary>
        private void processPanel_BeforeDelete(object sender, ChangeEventArgs e)
        {
            MiceProcessControl pc = (MiceProcessControl)sender;

            if (pc.SelectedNode != null)
            {
                CloseAttachedGroups(pc.SelectedNode);

            }
            else
            {
                if (pc.SelectedNodes.Count > 0)
                {
                    CloseAttachedGroups(pc.SelectedNodes);
                }
            }
        }

        /// <summary>
        /// Collects the dock panels of every process attached to this node as a group or as a node.
        /// A panel that matches both tests is added twice.
        /// </summary>
        private void CloseAttachedGroups(Node node)
        {
            List<DockPanel> panls = new List<DockPanel>();
            foreach (var micePanel in MicePanels)
            {
                if (micePanel.AttachedToGroup && node == micePanel.AttachedGroup)
                {
                    panls.Add(micePanel.ParentDockPanel);
                }
                if (micePanel.AttachedToNode && node == micePanel.AttachedNode)
                {
                    panls.Add(micePanel.ParentDockPanel);
                }
            }
            // Closing runs in a separate loop, only after the enumeration of MicePanels has
            // finished.
            foreach (var item in panls)
            {
                this.dockManager.DockController.Close(item);
            }

        }
    }
}
