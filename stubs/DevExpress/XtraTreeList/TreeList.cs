// Stand-in for DevExpress WinForms controls: TreeList as an owner-drawn multi-column tree (expand/collapse,
// selection, check boxes, state images, sorting, a filter row, in-cell editors, dragging nodes out).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public enum DefaultNodeCheckBoxStyle { Default, Check, Radio }
    public enum DragNodesMode { None, Single, Multiple, Standard, Advanced }
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }
    public enum FilterMode { Default, Standard, Extended, Smart, Matches, ParentBranch, EntireBranch }
    public enum HitInfoType { None, Empty, Cell, Button, CheckBox, StateImage, Column, Row, FilterPanel }
    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }
    public enum TreeListState { Regular, Editing, NodeDragging, ColumnDragging, ColumnSizing }

    public delegate void NodeEventHandler(object sender, NodeEventArgs e);
    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
    public delegate void BeforeDragNodeEventHandler(object sender, BeforeDragNodeEventArgs e);
    public delegate void GetCustomNodeCellStyleEventHandler(object sender, GetCustomNodeCellStyleEventArgs e);
    public delegate void GetCustomNodeCellEditEventHandler(object sender, GetCustomNodeCellEditEventArgs e);
    public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; }
    }

    public class FocusedNodeChangedEventArgs : NodeEventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode node) : base(node) { }
    }

    public class BeforeDragNodeEventArgs : NodeEventArgs
    {
        public BeforeDragNodeEventArgs(TreeListNode node) : base(node) { }
        public bool CanDrag { get; set; } = true;
    }

    public class CalcNodeDragImageIndexEventArgs : NodeEventArgs
    {
        public CalcNodeDragImageIndexEventArgs(TreeListNode node, int imageIndex) : base(node) { ImageIndex = imageIndex; }
        public int ImageIndex { get; set; }
    }

    public class GetCustomNodeCellStyleEventArgs : EventArgs
    {
        public GetCustomNodeCellStyleEventArgs(TreeListNode node, TreeListColumn column, AppearanceObject appearance) { Node = node; Column = column; Appearance = appearance; }
        public TreeListNode Node { get; }
        public TreeListColumn Column { get; }
        public AppearanceObject Appearance { get; }
    }

    public class GetCustomNodeCellEditEventArgs : EventArgs
    {
        public GetCustomNodeCellEditEventArgs(TreeListNode node, TreeListColumn column, RepositoryItem item) { Node = node; Column = column; RepositoryItem = item; }
        public TreeListNode Node { get; }
        public TreeListColumn Column { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }

    public class CustomDrawNodeCellEventArgs : EventArgs
    {
        public CustomDrawNodeCellEventArgs(TreeListNode node, TreeListColumn column, BaseEditViewInfo viewInfo)
        {
            Node = node; Column = column; EditViewInfo = viewInfo;
        }
        public TreeListNode Node { get; }
        public TreeListColumn Column { get; }
        public BaseEditViewInfo EditViewInfo { get; }
        public bool Handled { get; set; }
    }

    public class TreeListHitInfo
    {
        public HitInfoType HitInfoType { get; internal set; }
        public TreeListNode Node { get; internal set; }
        public TreeListColumn Column { get; internal set; }
    }

    public class TreeListMultiSelection : IEnumerable<TreeListNode>
    {
        internal readonly List<TreeListNode> List = new List<TreeListNode>();
        public int Count => List.Count;
        public TreeListNode this[int index] => List[index];
        public IEnumerator<TreeListNode> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
    }

    public class TreeListNodesIterator
    {
        readonly TreeList tree;
        internal TreeListNodesIterator(TreeList tree) { this.tree = tree; }

        /// <summary>Every node, parents before children.</summary>
        public IEnumerable<TreeListNode> All => Walk(tree.Nodes).ToList();

        internal static IEnumerable<TreeListNode> Walk(IEnumerable<TreeListNode> nodes)
        {
            foreach (var node in nodes)
            {
                yield return node;
                foreach (var child in Walk(node.Nodes)) yield return child;
            }
        }
    }

    public class TreeListAppearanceCollection
    {
        public AppearanceObject Caption { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
    }

    public class TreeListOptionsBehavior
    {
        public bool AllowRecursiveNodeChecking { get; set; }
        public bool AutoChangeParent { get; set; } = true;
        public bool AutoSelectAllInEditor { get; set; } = true;
        public bool Editable { get; set; } = true;
        public bool EnableFiltering { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class TreeListOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class TreeListOptionsDragAndDrop
    {
        public DragNodesMode DragNodesMode { get; set; }
        public bool ExpandNodeOnDrag { get; set; } = true;
    }

    public class TreeListOptionsFilter
    {
        public bool AllowColumnMRUFilterList { get; set; } = true;
        public bool AllowFilterEditor { get; set; } = true;
        public bool AllowMRUFilterList { get; set; } = true;
        public FilterMode FilterMode { get; set; }
    }

    public class TreeListOptionsFind
    {
        public bool AllowFindPanel { get; set; }
        public bool HighlightFindResults { get; set; }
    }

    public class TreeListOptionsLayout { public bool AddNewColumns { get; set; } = true; }

    public class TreeListOptionsMenu
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
        public bool ShowAutoFilterRowItem { get; set; } = true;
    }

    public class TreeListOptionsNavigation
    {
        public bool AutoFocusNewNode { get; set; }
        public bool MoveOnEdit { get; set; } = true;
        public bool UseBandsAdvHorzNavigation { get; set; } = true;
        public bool UseBandsAdvVertNavigation { get; set; } = true;
    }

    public class TreeListOptionsSelection
    {
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool MultiSelect { get; set; }
    }

    public class TreeListOptionsView
    {
        readonly TreeList tree;
        bool showColumns = true, showAutoFilterRow, showRoot = true, autoWidth = true;
        DefaultNodeCheckBoxStyle checkBoxStyle;
        internal TreeListOptionsView(TreeList tree) { this.tree = tree; }

        public bool AutoWidth { get => autoWidth; set { autoWidth = value; tree.Changed(); } }
        public DefaultNodeCheckBoxStyle CheckBoxStyle { get => checkBoxStyle; set { checkBoxStyle = value; tree.Changed(); } }
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public bool ShowAutoFilterRow { get => showAutoFilterRow; set { showAutoFilterRow = value; tree.Changed(); } }
        public bool ShowColumns { get => showColumns; set { showColumns = value; tree.Changed(); } }
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowRoot { get => showRoot; set { showRoot = value; tree.Changed(); } }
        public bool ShowVertLines { get; set; } = true;
    }

    /// <summary>Multi-column tree drawn row by row; the first visible column holds the tree lines.</summary>
    public class TreeList : Control, ISupportInitialize
    {
        const int Indent = 16;
        readonly VScrollBar scroll = new VScrollBar { Dock = DockStyle.Right, Visible = false };
        readonly Panel filterRow = new Panel { Visible = false };
        readonly Dictionary<TreeListColumn, TextBox> filterBoxes = new Dictionary<TreeListColumn, TextBox>();
        readonly Dictionary<TreeListNode, Dictionary<TreeListColumn, BaseEditViewInfo>> shownEditors = new Dictionary<TreeListNode, Dictionary<TreeListColumn, BaseEditViewInfo>>();
        readonly RepositoryItem plainItem = new RepositoryItemTextEdit { BorderStyle = BorderStyles.NoBorder };
        List<TreeListNode> rows = new List<TreeListNode>();
        List<(TreeListColumn column, int x, int width)> layout = new List<(TreeListColumn, int, int)>();
        bool dirty = true;
        int updating;
        TreeListNode focused, anchor;
        Point dragStart = Point.Empty;
        TreeListState state;
        ImageCollection stateImages;

        public TreeList()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SkinPalette.EditBack;
            ForeColor = SkinPalette.Fore;
            Nodes = new TreeListNodes(this, null);
            Columns = new TreeListColumnCollection(this);
            NodesIterator = new TreeListNodesIterator(this);
            OptionsView = new TreeListOptionsView(this);
            scroll.ValueChanged += (s, e) => Invalidate();
            Controls.Add(scroll);
            Controls.Add(filterRow);
        }

        public event NodeEventHandler AfterCheckNode;
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event BeforeDragNodeEventHandler BeforeDragNode;
        public event GetCustomNodeCellStyleEventHandler NodeCellStyle;
        public event GetCustomNodeCellEditEventHandler CustomNodeCellEdit;
        public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;

        public TreeListNodes Nodes { get; }
        public TreeListColumnCollection Columns { get; }
        public TreeListNodesIterator NodesIterator { get; }
        public TreeListMultiSelection Selection { get; } = new TreeListMultiSelection();
        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsCustomization OptionsCustomization { get; } = new TreeListOptionsCustomization();
        public TreeListOptionsDragAndDrop OptionsDragAndDrop { get; } = new TreeListOptionsDragAndDrop();
        public TreeListOptionsFilter OptionsFilter { get; } = new TreeListOptionsFilter();
        public TreeListOptionsFind OptionsFind { get; } = new TreeListOptionsFind();
        public TreeListOptionsLayout OptionsLayout { get; } = new TreeListOptionsLayout();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsNavigation OptionsNavigation { get; } = new TreeListOptionsNavigation();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public TreeListOptionsView OptionsView { get; }
        public string Caption { get; set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public DefaultBoolean UseDirectXPaint { get; set; }
        public TreeListState State => state;

        public ImageCollection StateImageList
        {
            get => stateImages;
            set { stateImages = value; Changed(); }
        }

        public TreeListNode FocusedNode
        {
            get => focused;
            set => SetFocused(value, true);
        }

        public void BeginInit() { }
        public void EndInit() { Changed(); }

        public void BeginUpdate() { updating++; }

        public void EndUpdate()
        {
            if (--updating > 0) return;
            updating = 0;
            FocusFirstIfNone();
            Changed();
        }

        /// <summary>Adds a node under parent (null: top level); an object[] gives the cell values by column index.</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            var node = new TreeListNode(this, parentNode);
            if (nodeData is object[] values)
                for (int i = 0; i < values.Length && i < Columns.Count; i++) node.SetValue(Columns[i], values[i]);
            (parentNode?.Nodes ?? Nodes).Insert(node);
            if (updating == 0) FocusFirstIfNone();
            Changed();
            return node;
        }

        public void ClearNodes()
        {
            var old = focused;
            Nodes.Clear();
            Selection.List.Clear();
            focused = anchor = null;
            if (old != null) FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(null));
            Changed();
        }

        public void SelectNode(TreeListNode node)
        {
            if (node == null || Selection.List.Contains(node)) return;
            if (!OptionsSelection.MultiSelect) Selection.List.Clear();
            Selection.List.Add(node);
            Invalidate();
        }

        public void UnselectNode(TreeListNode node)
        {
            if (Selection.List.Remove(node)) Invalidate();
        }

        public void CheckAll() { SetAllChecks(Nodes, CheckState.Checked); }
        public void UncheckAll() { SetAllChecks(Nodes, CheckState.Unchecked); }

        void SetAllChecks(TreeListNodes nodes, CheckState value)
        {
            foreach (var node in nodes) { node.CheckState = value; SetAllChecks(node.Nodes, value); }
        }

        public List<TreeListNode> GetAllCheckedNodes() => NodesIterator.All.Where(n => n.CheckState == CheckState.Checked).ToList();

        /// <summary>Lets a subclass choose the image shown while nodes are dragged.</summary>
        protected virtual void RaiseCalcNodeDragImageIndex(CalcNodeDragImageIndexEventArgs e) { }

        internal void Forget(TreeListNode node)
        {
            foreach (var gone in TreeListNodesIterator.Walk(new[] { node }))
            {
                Selection.List.Remove(gone);
                shownEditors.Remove(gone);
                if (gone == anchor) anchor = null;
                if (gone == focused) SetFocused(null, false);
            }
            Changed();
        }

        internal void Changed()
        {
            dirty = true;
            if (updating == 0) { UpdateFilterRow(); Invalidate(); }
        }

        void FocusFirstIfNone()
        {
            if (focused == null && Nodes.Count > 0) SetFocused(Nodes[0], true);
        }

        void SetFocused(TreeListNode node, bool select)
        {
            var old = focused;
            focused = node;
            anchor = node;
            if (select)
            {
                Selection.List.Clear();
                if (node != null) Selection.List.Add(node);
            }
            if (node != null)
            {
                for (var p = node.ParentNode; p != null; p = p.ParentNode) if (!p.Expanded) p.Expanded = true;
                ScrollTo(node);
            }
            Invalidate();
            if (old != node) FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(node));
        }

        // ----- rows and columns -----

        internal static readonly IComparer<object> ValueComparer = Comparer<object>.Create((a, b) =>
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a.GetType() == b.GetType() && a is IComparable ca) return ca.CompareTo(b);
            if (double.TryParse(a.ToString(), out double da) && double.TryParse(b.ToString(), out double db)) return da.CompareTo(db);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        });

        int RowHeight => Math.Max(18, Math.Max(Font.Height, RowFont.Height) + 6);
        Font RowFont => Appearance.Row.Options.UseFont ? Appearance.Row.Font : Font;
        int HeaderHeight => OptionsView.ShowColumns ? Font.Height + 8 : 0;
        int TopOfRows => HeaderHeight + (filterRow.Visible ? filterRow.Height : 0);
        bool ShowChecks => OptionsView.CheckBoxStyle == DefaultNodeCheckBoxStyle.Check;
        List<TreeListColumn> VisibleColumns => Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();

        IEnumerable<TreeListNode> Ordered(TreeListNodes nodes)
        {
            var sortColumn = Columns.FirstOrDefault(c => c.SortOrder != SortOrder.None);
            if (sortColumn == null) return nodes;
            var sorted = nodes.OrderBy(n => n.GetValue(sortColumn), ValueComparer);
            return sortColumn.SortOrder == SortOrder.Descending ? sorted.Reverse() : (IEnumerable<TreeListNode>)sorted;
        }

        bool Matches(TreeListNode node)
        {
            foreach (var kv in filterBoxes)
            {
                string text = kv.Value.Text.Trim();
                if (text.Length == 0) continue;
                if (node.GetDisplayText(kv.Key).IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0) return false;
            }
            return true;
        }

        bool Filtering => filterRow.Visible && filterBoxes.Values.Any(b => b.Text.Trim().Length > 0);

        // A node is shown when it matches the filter or something below it does (which is then expanded).
        bool AddRows(TreeListNodes nodes, List<TreeListNode> into, bool filtering)
        {
            bool any = false;
            foreach (var node in Ordered(nodes))
            {
                int at = into.Count;
                into.Add(node);
                var below = new List<TreeListNode>();
                bool childShown = AddRows(node.Nodes, below, filtering);
                if (filtering && !Matches(node) && !childShown) { into.RemoveAt(at); continue; }
                any = true;
                if (node.Expanded || (filtering && childShown)) into.AddRange(below);
            }
            return any;
        }

        void Rebuild()
        {
            if (!dirty) return;
            dirty = false;
            var list = new List<TreeListNode>();
            AddRows(Nodes, list, Filtering);
            rows = list;
            int width = ClientSize.Width - (scroll.Visible ? scroll.Width : 0);
            var columns = VisibleColumns;
            var widths = columns.Select(c => c.Width).ToList();
            if (OptionsView.AutoWidth && columns.Count > 0)
            {
                int fixedSum = columns.Where(c => c.OptionsColumn.FixedWidth).Sum(c => c.Width);
                int flexSum = Math.Max(1, columns.Where(c => !c.OptionsColumn.FixedWidth).Sum(c => c.Width));
                int room = Math.Max(0, width - fixedSum);
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].OptionsColumn.FixedWidth) continue;
                    int w = columns[i].Width * room / flexSum;
                    if (columns[i].MaxWidth > 0) w = Math.Min(w, columns[i].MaxWidth);
                    widths[i] = Math.Max(columns[i].MinWidth, w);
                }
            }
            layout.Clear();
            int x = 0;
            for (int i = 0; i < columns.Count; i++) { layout.Add((columns[i], x, widths[i])); x += widths[i]; }
            int visibleRows = Math.Max(1, (ClientSize.Height - TopOfRows) / RowHeight);
            bool needScroll = rows.Count > visibleRows;
            if (scroll.Visible != needScroll) { scroll.Visible = needScroll; dirty = true; Rebuild(); return; }
            scroll.Maximum = Math.Max(0, rows.Count - 1);
            scroll.LargeChange = visibleRows;
            if (scroll.Value > Math.Max(0, rows.Count - visibleRows)) scroll.Value = Math.Max(0, rows.Count - visibleRows);
            LayoutFilterRow();
        }

        void ScrollTo(TreeListNode node)
        {
            dirty = true;
            Rebuild();
            int index = rows.IndexOf(node);
            if (index < 0 || !scroll.Visible) return;
            if (index < scroll.Value) scroll.Value = index;
            else if (index >= scroll.Value + scroll.LargeChange) scroll.Value = Math.Min(scroll.Maximum, index - scroll.LargeChange + 1);
        }

        void UpdateFilterRow()
        {
            bool show = OptionsView.ShowAutoFilterRow;
            foreach (var column in VisibleColumns.Where(c => !filterBoxes.ContainsKey(c)))
            {
                var box = new TextBox { BorderStyle = BorderStyle.FixedSingle, BackColor = SkinPalette.EditBack, ForeColor = SkinPalette.Fore };
                box.TextChanged += (s, e) => Changed();
                filterBoxes[column] = box;
                filterRow.Controls.Add(box);
            }
            if (filterRow.Visible != show) { filterRow.Visible = show; dirty = true; }
        }

        void LayoutFilterRow()
        {
            if (!filterRow.Visible) return;
            int h = Font.Height + 8;
            filterRow.SetBounds(0, HeaderHeight, ClientSize.Width - (scroll.Visible ? scroll.Width : 0), h);
            foreach (var kv in filterBoxes)
            {
                var slot = layout.FirstOrDefault(l => l.column == kv.Key);
                kv.Value.Visible = slot.column != null;
                if (slot.column != null) kv.Value.SetBounds(slot.x, 0, slot.width, h);
            }
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); Changed(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); Changed(); }

        // ----- geometry -----

        int RowAt(int y)
        {
            if (y < TopOfRows) return -1;
            int index = scroll.Value + (y - TopOfRows) / RowHeight;
            return index < rows.Count ? index : -1;
        }

        Rectangle RowBounds(int index) => new Rectangle(0, TopOfRows + (index - scroll.Value) * RowHeight, layout.Count > 0 ? layout.Last().x + layout.Last().width : ClientSize.Width, RowHeight);

        int TreeIndent(TreeListNode node) => (node.Level + (OptionsView.ShowRoot ? 1 : 0)) * Indent;

        Rectangle ButtonBox(TreeListNode node, Rectangle row) => new Rectangle(TreeIndent(node) - Indent, row.Y, Indent, row.Height);

        Rectangle CheckBox(TreeListNode node, Rectangle row) => ShowChecks ? new Rectangle(TreeIndent(node) + 1, row.Y + (row.Height - 14) / 2, 14, 14) : new Rectangle(TreeIndent(node), row.Y, 0, 0);

        Rectangle StateImageBox(TreeListNode node, Rectangle row)
        {
            var check = CheckBox(node, row);
            int left = check.Width > 0 ? check.Right + 2 : check.X;
            int size = stateImages == null ? 0 : Math.Min(16, row.Height - 2);
            return new Rectangle(left, row.Y + (row.Height - size) / 2, size, size);
        }

        Rectangle CellBounds(TreeListNode node, TreeListColumn column, Rectangle row)
        {
            var slot = layout.First(l => l.column == column);
            int left = slot.x;
            if (column == layout[0].column)
            {
                var img = StateImageBox(node, row);
                left = Math.Max(left, img.Width > 0 ? img.Right + 2 : img.X);
            }
            return new Rectangle(left, row.Y, Math.Max(0, slot.x + slot.width - left), row.Height);
        }

        public TreeListHitInfo CalcHitInfo(Point pt)
        {
            Rebuild();
            var info = new TreeListHitInfo { HitInfoType = HitInfoType.Empty };
            if (OptionsView.ShowColumns && pt.Y < HeaderHeight)
            {
                info.HitInfoType = HitInfoType.Column;
                info.Column = layout.FirstOrDefault(l => pt.X >= l.x && pt.X < l.x + l.width).column;
                return info;
            }
            int index = RowAt(pt.Y);
            if (index < 0) return info;
            var node = rows[index];
            var row = RowBounds(index);
            info.Node = node;
            info.HitInfoType = HitInfoType.Row;
            if (node.HasChildren && ButtonBox(node, row).Contains(pt)) info.HitInfoType = HitInfoType.Button;
            else if (ShowChecks && CheckBox(node, row).Contains(pt)) info.HitInfoType = HitInfoType.CheckBox;
            else if (StateImageBox(node, row).Contains(pt)) info.HitInfoType = HitInfoType.StateImage;
            else
                foreach (var slot in layout)
                    if (CellBounds(node, slot.column, row).Contains(pt)) { info.HitInfoType = HitInfoType.Cell; info.Column = slot.column; }
            return info;
        }

        // ----- painting -----

        protected override void OnPaint(PaintEventArgs e)
        {
            Rebuild();
            var g = e.Graphics;
            g.Clear(BackColor);
            if (OptionsView.ShowColumns) PaintHeader(g);
            int first = scroll.Value;
            for (int i = first; i < rows.Count; i++)
            {
                var row = RowBounds(i);
                if (row.Y > ClientSize.Height) break;
                PaintRow(g, rows[i], row);
            }
        }

        void PaintHeader(Graphics g)
        {
            using (var back = new SolidBrush(SkinPalette.Button)) g.FillRectangle(back, 0, 0, ClientSize.Width, HeaderHeight);
            foreach (var (column, x, width) in layout)
            {
                var font = column.AppearanceHeader.Options.UseFont ? column.AppearanceHeader.Font : Font;
                TextRenderer.DrawText(g, column.Caption ?? column.FieldName, font, new Rectangle(x + 3, 0, width - 6, HeaderHeight), ForeColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.Left);
                using (var pen = new Pen(SkinPalette.Border)) g.DrawLine(pen, x + width - 1, 2, x + width - 1, HeaderHeight - 3);
            }
        }

        void PaintRow(Graphics g, TreeListNode node, Rectangle row)
        {
            bool selected = Selection.List.Contains(node);
            if (selected || node == focused)
                using (var b = new SolidBrush(selected ? SkinPalette.Highlight : SkinPalette.Button)) g.FillRectangle(b, 0, row.Y, ClientSize.Width, row.Height);
            if (OptionsView.ShowHorzLines)
                using (var pen = new Pen(SkinPalette.Border)) g.DrawLine(pen, 0, row.Bottom - 1, row.Right, row.Bottom - 1);
            if (layout.Count == 0) return;
            if (node.HasChildren)
            {
                var box = ButtonBox(node, row);
                var c = new Point(box.X + box.Width / 2, box.Y + box.Height / 2);
                using (var pen = new Pen(ForeColor))
                {
                    g.DrawRectangle(pen, c.X - 4, c.Y - 4, 8, 8);
                    g.DrawLine(pen, c.X - 2, c.Y, c.X + 2, c.Y);
                    if (!node.Expanded) g.DrawLine(pen, c.X, c.Y - 2, c.X, c.Y + 2);
                }
            }
            if (ShowChecks)
            {
                var box = CheckBox(node, row);
                var state = node.CheckState == CheckState.Checked ? ButtonState.Checked : ButtonState.Normal;
                ControlPaint.DrawCheckBox(g, box, state | ButtonState.Flat);
                if (node.CheckState == CheckState.Indeterminate)
                    using (var b = new SolidBrush(SkinPalette.Highlight)) g.FillRectangle(b, Rectangle.Inflate(box, -4, -4));
            }
            var images = stateImages?.Images;
            if (images != null && node.StateImageIndex >= 0 && node.StateImageIndex < images.Count)
                g.DrawImage(images[node.StateImageIndex], StateImageBox(node, row));
            var editors = new Dictionary<TreeListColumn, BaseEditViewInfo>();
            foreach (var slot in layout) PaintCell(g, node, slot.column, CellBounds(node, slot.column, row), selected, editors);
            shownEditors[node] = editors;
        }

        void PaintCell(Graphics g, TreeListNode node, TreeListColumn column, Rectangle cell, bool selected, Dictionary<TreeListColumn, BaseEditViewInfo> editors)
        {
            if (cell.Width <= 0) return;
            var appearance = new AppearanceObject();
            appearance.Assign(column.AppearanceCell);
            if (!appearance.Options.UseFont && Appearance.Row.Options.UseFont) appearance.Font = Appearance.Row.Font;
            else if (!appearance.Options.UseFont) appearance.Font = Font;
            if (!appearance.Options.UseForeColor || appearance.ForeColor.IsEmpty) appearance.ForeColor = ForeColor;
            NodeCellStyle?.Invoke(this, new GetCustomNodeCellStyleEventArgs(node, column, appearance));
            var editArgs = new GetCustomNodeCellEditEventArgs(node, column, null);
            CustomNodeCellEdit?.Invoke(this, editArgs);
            var item = editArgs.RepositoryItem;
            var vi = (item ?? plainItem).CreateViewInfo();
            vi.Calc(cell, node.GetValue(column));
            var draw = new CustomDrawNodeCellEventArgs(node, column, vi);
            CustomDrawNodeCell?.Invoke(this, draw);
            if (draw.Handled) return;
            if (item != null)
            {
                item.Draw(g, vi);
                editors[column] = vi;
                return;
            }
            var color = selected && !appearance.Options.UseForeColor ? Color.White : appearance.ForeColor;
            TextRenderer.DrawText(g, node.GetDisplayText(column), appearance.Font, Rectangle.Inflate(cell, -3, 0), color,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
        }

        // ----- input -----

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            var hit = CalcHitInfo(e.Location);
            if (hit.Node == null) return;
            if (e.Button != MouseButtons.Left) return;
            switch (hit.HitInfoType)
            {
                case HitInfoType.Button:
                    hit.Node.Expanded = !hit.Node.Expanded;
                    return;
                case HitInfoType.CheckBox:
                    ToggleCheck(hit.Node);
                    return;
            }
            if (OptionsSelection.MultiSelect && (ModifierKeys & Keys.Control) != 0)
            {
                if (!Selection.List.Remove(hit.Node)) Selection.List.Add(hit.Node);
                var old = focused;
                focused = hit.Node;
                Invalidate();
                if (old != focused) FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(focused));
            }
            else if (OptionsSelection.MultiSelect && (ModifierKeys & Keys.Shift) != 0 && anchor != null)
            {
                int a = rows.IndexOf(anchor), b = rows.IndexOf(hit.Node);
                var keep = anchor;
                SetFocused(hit.Node, true);
                anchor = keep;
                Selection.List.Clear();
                for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++) if (i >= 0) Selection.List.Add(rows[i]);
            }
            else if (!(Selection.List.Contains(hit.Node) && Selection.Count > 1 && OptionsDragAndDrop.DragNodesMode != DragNodesMode.None))
                SetFocused(hit.Node, true);
            dragStart = e.Location;
            if (hit.HitInfoType == HitInfoType.Cell && shownEditors.TryGetValue(hit.Node, out var editors)
                && editors.TryGetValue(hit.Column, out var vi) && vi is ButtonEditViewInfo bvi && vi.Item is RepositoryItemButtonEdit be)
            {
                var button = bvi.ButtonAt(e.Location);
                if (button != null && button.Enabled)
                {
                    dragStart = Point.Empty;
                    be.RaiseButtonClick(this, new ButtonPressedEventArgs(button));
                }
            }
        }

        void ToggleCheck(TreeListNode node)
        {
            var value = node.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
            node.CheckState = value;
            if (OptionsBehavior.AllowRecursiveNodeChecking)
            {
                SetAllChecks(node.Nodes, value);
                for (var p = node.ParentNode; p != null; p = p.ParentNode)
                    p.CheckState = p.Nodes.All(n => n.CheckState == CheckState.Checked) ? CheckState.Checked
                        : p.Nodes.All(n => n.CheckState == CheckState.Unchecked) ? CheckState.Unchecked : CheckState.Indeterminate;
            }
            AfterCheckNode?.Invoke(this, new NodeEventArgs(node));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button != MouseButtons.Left || dragStart == Point.Empty || focused == null || OptionsDragAndDrop.DragNodesMode == DragNodesMode.None) return;
            var threshold = SystemInformation.DragSize;
            if (Math.Abs(e.X - dragStart.X) < threshold.Width && Math.Abs(e.Y - dragStart.Y) < threshold.Height) return;
            dragStart = Point.Empty;
            var before = new BeforeDragNodeEventArgs(focused);
            BeforeDragNode?.Invoke(this, before);
            if (!before.CanDrag) return;
            RaiseCalcNodeDragImageIndex(new CalcNodeDragImageIndexEventArgs(focused, -1));
            state = TreeListState.NodeDragging;
            try { DoDragDrop(new DataObject(focused), DragDropEffects.Copy | DragDropEffects.Move); }
            finally { state = TreeListState.Regular; }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            dragStart = Point.Empty;
            base.OnMouseUp(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            var hit = CalcHitInfo(PointToClient(MousePosition));
            if (hit.HitInfoType == HitInfoType.Cell && hit.Node.HasChildren) hit.Node.Expanded = !hit.Node.Expanded;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!scroll.Visible) return;
            int value = scroll.Value - Math.Sign(e.Delta) * 3;
            scroll.Value = Math.Max(0, Math.Min(Math.Max(0, rows.Count - scroll.LargeChange), value));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            var key = keyData & Keys.KeyCode;
            return key == Keys.Up || key == Keys.Down || key == Keys.Left || key == Keys.Right || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            Rebuild();
            int index = focused == null ? -1 : rows.IndexOf(focused);
            switch (e.KeyCode)
            {
                case Keys.Up: if (index > 0) SetFocused(rows[index - 1], true); break;
                case Keys.Down: if (index < rows.Count - 1) SetFocused(rows[index + 1], true); break;
                case Keys.Left:
                    if (focused == null) break;
                    if (focused.Expanded) focused.Expanded = false; else if (focused.ParentNode != null) SetFocused(focused.ParentNode, true);
                    break;
                case Keys.Right: if (focused != null && focused.HasChildren) focused.Expanded = true; break;
                case Keys.Space: if (focused != null && ShowChecks) ToggleCheck(focused); break;
                default: return;
            }
            e.Handled = true;
        }
    }
}
