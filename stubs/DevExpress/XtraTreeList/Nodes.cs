// Stand-in for DevExpress WinForms controls: tree list nodes (cell values by field name), columns and their options.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;

namespace DevExpress.XtraTreeList.Data
{
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
    /// <summary>Only imported by the program.</summary>
    public abstract class TreeListOperation { }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>A row of the tree: cell values keyed by column field name, child nodes and check state.</summary>
    public class TreeListNode
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        bool expanded, hasChildren;
        int stateImageIndex = -1;
        CheckState checkState;

        internal TreeListNode(TreeList tree, TreeListNode parent)
        {
            TreeList = tree; ParentNode = parent;
            Nodes = new TreeListNodes(tree, this);
        }

        public TreeList TreeList { get; }
        public TreeListNode ParentNode { get; internal set; }
        public TreeListNodes Nodes { get; }
        public object Tag { get; set; }
        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
        public TreeListNode RootNode => ParentNode == null ? this : ParentNode.RootNode;
        public bool IsSelected => TreeList.Selection.Contains(this);
        public bool HasChildren { get => hasChildren || Nodes.Count > 0; set { hasChildren = value; TreeList.Changed(); } }
        public int StateImageIndex { get => stateImageIndex; set { if (stateImageIndex == value) return; stateImageIndex = value; TreeList.Invalidate(); } }

        public bool Expanded
        {
            get => expanded;
            set { expanded = value; TreeList.Changed(); }
        }

        public void Expand() { Expanded = true; }

        public CheckState CheckState
        {
            get => checkState;
            set { checkState = value; TreeList.Invalidate(); }
        }

        public bool Checked { get => checkState == CheckState.Checked; set => CheckState = value ? CheckState.Checked : CheckState.Unchecked; }

        string Key(object column)
        {
            if (column is TreeListColumn c) return c.FieldName ?? "";
            if (column is int i) return i >= 0 && i < TreeList.Columns.Count ? TreeList.Columns[i].FieldName ?? "" : "#" + i;
            return column?.ToString() ?? "";
        }

        /// <summary>Value of a cell given by column, field name or column index.</summary>
        public object GetValue(object column) => values.TryGetValue(Key(column), out var v) ? v : null;

        public void SetValue(object column, object value)
        {
            values[Key(column)] = value;
            TreeList.Invalidate();
        }

        public string GetDisplayText(object column) => GetValue(column)?.ToString() ?? "";

        /// <summary>Orders the children by a column's values.</summary>
        public void Sort(TreeListColumn column, SortOrder order, bool recursive)
        {
            Nodes.SortBy(column, order);
            if (recursive) foreach (var child in Nodes) child.Sort(column, order, true);
            TreeList.Changed();
        }
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        readonly List<TreeListNode> list = new List<TreeListNode>();
        readonly TreeList tree;
        readonly TreeListNode owner;

        internal TreeListNodes(TreeList tree, TreeListNode owner) { this.tree = tree; this.owner = owner; }

        public int Count => list.Count;
        public TreeListNode this[int index] => list[index];

        public TreeListNode Add() => tree.AppendNode(null, owner);

        internal void Insert(TreeListNode node) { list.Add(node); }

        /// <summary>Takes a node (of this or a deeper level) out of the tree.</summary>
        public void Remove(TreeListNode node)
        {
            if (node == null) return;
            var from = node.ParentNode?.Nodes ?? tree.Nodes;
            if (from.list.Remove(node)) tree.Forget(node);
        }

        public void Clear()
        {
            foreach (var node in list.ToList()) Remove(node);
        }

        internal void SortBy(TreeListColumn column, SortOrder order)
        {
            if (order == SortOrder.None) return;
            var sorted = list.OrderBy(n => n.GetValue(column), TreeList.ValueComparer).ToList();
            if (order == SortOrder.Descending) sorted.Reverse();
            list.Clear();
            list.AddRange(sorted);
        }

        public IEnumerator<TreeListNode> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public enum AutoFilterCondition { Default, Like, Equals, Contains, BeginsWith, EndsWith }

    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class TreeListOptionsColumnFilter
    {
        public AutoFilterCondition AutoFilterCondition { get; set; }
    }

    public class TreeListColumn : Component
    {
        int visibleIndex = -1, width = 75;

        public string FieldName { get; set; } = "";
        public string Caption { get; set; }
        public string Name { get; set; }
        public string ColumnEditName { get; set; }
        public int MinWidth { get; set; } = 20;
        public int MaxWidth { get; set; }
        public XtraGrid.ColumnSortMode SortMode { get; set; }
        public SortOrder SortOrder { get; set; }
        public Data.UnboundColumnType UnboundType { get; set; }
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public TreeListOptionsColumnFilter OptionsFilter { get; } = new TreeListOptionsColumnFilter();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public TreeList TreeList { get; internal set; }
        public int AbsoluteIndex => TreeList?.Columns.IndexOf(this) ?? -1;

        public int Width { get => width; set { width = value; TreeList?.Changed(); } }

        public bool Visible
        {
            get => visibleIndex >= 0;
            set
            {
                if (value == Visible) return;
                visibleIndex = value ? (TreeList?.Columns.Count(c => c.Visible) ?? 0) : -1;
                TreeList?.Changed();
            }
        }

        public int VisibleIndex { get => visibleIndex; set { visibleIndex = value; TreeList?.Changed(); } }
    }

    public class TreeListColumnCollection : DXCollection<TreeListColumn>
    {
        readonly TreeList tree;
        internal TreeListColumnCollection(TreeList tree) { this.tree = tree; }

        public TreeListColumn this[string fieldName] => this.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));

        public TreeListColumn Add()
        {
            var column = new TreeListColumn();
            Add(column);
            return column;
        }

        protected override void InsertItem(int index, TreeListColumn column)
        {
            base.InsertItem(index, column);
            column.TreeList = tree;
            tree.Changed();
        }
    }
}
