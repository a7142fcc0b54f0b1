/*
 * Shows metadata in closable tabs, each tab built by one AddPage overload: a DICOM file read from
 * disk or already open, an image's MetaData, or a DataCollection shown in a GridEditControl.
 * MetaData pages become read-only, filterable tree lists built recursively by GenerateTree and
 * AppendMetaNode, while DICOM pages are filled by walking the file meta information and then the
 * dataset into a DumpWalker. Adding a page makes the hosting dock panel visible when one is set.
 * Exceptions during page building are caught and shown in a message dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Dicom;
using Mice.Utility;
using Mice.Types;
using Mice.Utility.Dicom;
using UI = Mice.Utility.UI;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraTab;
using DevExpress.XtraTab.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Nodes;

namespace Mice.Controls
{
    internal partial class MetadataViewerControl : XtraUserControl
    {
        /// <summary>
        /// Optional dock panel hosting this control; when set, each AddPage that succeeds makes it
        /// visible.
        /// </summary>
        public DockPanel Panel { get; set; }
        /// <summary>
        /// Child count above which a node's children are not added to the tree; a node with 501
        /// children shows a placeholder count instead.
        /// </summary>
        private int maxElements = 500;
        public MetadataViewerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Add a file to the tabpage
        /// </summary>
        /// <param name="fileName">File name</param>
        public void AddPage(string fileName)
        {
            // Open or parse failures are caught and shown in a dialog, so a bad file adds no tab.
            try
            {
                var fileInfo = new System.IO.FileInfo(fileName);
                var file = DicomFile.Open(fileName);

                // The tab title is the file name without its folder.
                AddPage(fileInfo.Name, file);
            }
            catch (Exception ex)
            {
                UI.Dialog.Message("Error", ex.Message);
            }
        }
        public void AddPage(Image4D image)
        {
            AddPage(image.Name, image.Metadata);
        }
        /// <summary>
        /// Add a page with a tree view
        /// </summary>
        public void AddPage(string title, MetaData metaData)
        {
            // The tree is built before the page is added, so a failure in GenerateTree leaves no
            // empty tab behind.
            try
            {
                var page = new XtraTabPage()
                {
                    Text = title,
                };

                var tree = new TreeList();
                tree.OptionsFilter.FilterMode = FilterMode.Extended;
                page.Controls.Add(GenerateTree(metaData));

                xtraTabControl.TabPages.Add(page);

                // Shows the hosting panel only when it is not already visible, then selects the
                // new tab.
                if (Panel != null && Panel.Visibility != DockVisibility.Visible)
                    Panel.Visibility = DockVisibility.Visible;

                xtraTabControl.SelectedTabPage = page;
            }
            catch (Exception ex)
            {
                UI.Dialog.Message("Error", ex.Message);
            }
        }

        /// <summary>
        /// Generate a tree out of MetaData
        /// </summary>
        public TreeList GenerateTree(MetaData metaData)
        {
            // Builds a read-only tree with two unbound string columns, Name and Value, which the
            // nodes fill through SetValue; BeginUpdate and EndUpdate bracket the whole fill so the
            // list is not redrawn for each node.
            var tree = new TreeList();
            tree.UseDirectXPaint = DevExpress.Utils.DefaultBoolean.True;
            tree.BeginUpdate();

            tree.Dock = DockStyle.Fill;
            tree.OptionsBehavior.EnableFiltering = true;
            tree.OptionsView.ShowAutoFilterRow = true;
            tree.OptionsFilter.FilterMode = FilterMode.Smart;
            tree.OptionsFind.HighlightFindResults = true;
            tree.OptionsBehavior.ReadOnly = true;
            tree.OptionsView.AutoWidth = true;

            var colName = tree.Columns.Add();
            colName.Name = "Name";
            colName.FieldName = "Name";
            colName.ColumnEditName = "Name";
            colName.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Contains;
            colName.UnboundType = UnboundColumnType.String;
            colName.OptionsColumn.FixedWidth = true;
            colName.Width = 350;
            colName.Visible = true;

            var colValue = tree.Columns.Add();
            colValue.Name = "Value";
            colValue.FieldName = "Value";
            colValue.ColumnEditName = "Value";
            colValue.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Contains;
            colValue.UnboundType = UnboundColumnType.String;
            colValue.Visible = true;

            // A single root is skipped and its children become the top level; with several roots
            // each root is shown. E.g. one root with 3 children gives 3 top-level rows.
            if (metaData.MetaNodes.Length == 1)
            {
                foreach (var child in metaData.MetaNodes[0].Nodes)
                {
                    AppendMetaNode(tree, null, child);
                }
            }
            else
            {
                foreach (var node in metaData.MetaNodes)
                {
                    AppendMetaNode(tree, null, node);
                }
            }

            tree.EndUpdate();

            return tree;
        }

        /// <summary>
        /// Adds metaNode under node, or at top level when node is null, keeps the MetaNode in Tag,
        /// then recurses into its children, so the tree depth equals the metadata depth.
        /// </summary>
        private void AppendMetaNode(TreeList tree, TreeListNode node, MetaNode metaNode)
        {
            TreeListNode child = null;
            if (node != null)
            {
                child = node.Nodes.Add();
            }
            else
            {
                child = tree.Nodes.Add();
            }

            child.SetValue("Name", metaNode.Name);
            child.SetValue("Value", metaNode.Value);
            child.Tag = metaNode;

            // Children are added only when there are at most maxElements of them; otherwise none
            // are shown and Value is replaced by the count, e.g. "TOO MANY ELEMENTS (800)".
            if (metaNode.Nodes.Count <= maxElements)
            {
                foreach (var c in metaNode.Nodes)
                {
                    AppendMetaNode(tree, child, c);
                }
            }
            else
            {
                child.SetValue("Value", "TOO MANY ELEMENTS (" + metaNode.Nodes.Count.ToString() + ")");
            }
        }

        /// <summary>
        /// Walks the file meta information first and the dataset second into the same DumpWalker,
        /// so both appear in one list, meta header rows first; this overload does not select the
        /// new tab.
        /// </summary>
        public void AddPage(string title, DicomFile file)
        {
            try
            {
                var page = new XtraTabPage()
                {
                    Text = title,
                };

                var tree = new DumpWalker();

                new DicomDatasetWalker(file.FileMetaInfo as IEnumerable<DicomItem>).Walk(tree);
                new DicomDatasetWalker(file.Dataset as IEnumerable<DicomItem>).Walk(tree);

                page.Controls.Add(tree.List);

                xtraTabControl.TabPages.Add(page);

                if (Panel != null && Panel.Visibility != DockVisibility.Visible)
                    Panel.Visibility = DockVisibility.Visible;
            }
            catch (Exception ex)
            {
                UI.Dialog.Message("Error", ex.Message);
            }
        }
        /// <summary>
        /// Shows a DataCollection in a fill-docked GridEditControl on a new tab and selects that
        /// tab.
        /// </summary>
        public void AddPage(string title, DataCollection collection)
        {
            try
            {
                var page = new XtraTabPage()
                {
                    Text = title,
                };

                var grid = new GridEditControl();
                grid.SetDataSource(collection);

                grid.Dock = DockStyle.Fill;

                page.Controls.Add(grid);
                xtraTabControl.TabPages.Add(page);
                xtraTabControl.SelectedTabPage = page;
                if (Panel != null && Panel.Visibility != DockVisibility.Visible)
                    Panel.Visibility = DockVisibility.Visible;
            }
            catch (Exception ex)
            {
                UI.Dialog.Message("Error", ex.Message);
            }
        }

        /// <summary>
        /// Removes the tab whose close button was clicked; the exact type check ignores any other
        /// event arguments.
        /// </summary>
        private void XtraTabControl_CloseButtonClick(object sender, EventArgs e)
        {
            if (e.GetType() == typeof(ClosePageButtonEventArgs))
            {
                var args = e as ClosePageButtonEventArgs;
                xtraTabControl.TabPages.Remove(args.Page as XtraTabPage);
            }
        }
    }
}
