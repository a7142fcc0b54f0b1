// Stand-in for DevExpress WinForms controls: GridControl and GridView over a WinForms DataGridView bound to the
// data source (DataTable or list), with row handles, selection, hit tests, cell styling and export.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public class NavigatorButton
    {
        readonly ToolStripButton button;
        internal NavigatorButton(ToolStripButton button) { this.button = button; }
        public bool Enabled { get => button.Enabled; set => button.Enabled = value; }
        public bool Visible { get => button.Visible; set => button.Visible = value; }
    }

    public class NavigatorButtons
    {
        internal NavigatorButtons(ToolStrip strip, Action<string> run)
        {
            NavigatorButton Make(string text)
            {
                var b = new ToolStripButton(text);
                b.Click += (s, e) => run(text);
                strip.Items.Add(b);
                return new NavigatorButton(b);
            }
            Append = Make("+"); Remove = Make("−"); Edit = Make("Edit"); EndEdit = Make("✓"); CancelEdit = Make("✗");
        }
        public NavigatorButton Append { get; }
        public NavigatorButton Remove { get; }
        public NavigatorButton Edit { get; }
        public NavigatorButton EndEdit { get; }
        public NavigatorButton CancelEdit { get; }
    }

    /// <summary>Buttons under the grid that add, remove and commit rows.</summary>
    public class ControlNavigator
    {
        internal readonly ToolStrip Strip = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden, Visible = false };
        internal ControlNavigator(GridControl grid) { Buttons = new NavigatorButtons(Strip, grid.Navigate); }
        public NavigatorButtons Buttons { get; }
    }

    public class ViewRepositoryCollection : DXCollection<BaseView> { }

    /// <summary>Shows its data source through its main view (a grid view drives the hosted DataGridView).</summary>
    public class GridControl : Control, ISupportInitialize
    {
        object dataSource;
        BaseView mainView;
        int updating;
        internal readonly DataGridView Grid = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect, BorderStyle = BorderStyle.None, EnableHeadersVisualStyles = false,
            BackgroundColor = SkinPalette.EditBack, GridColor = SkinPalette.Border, AutoGenerateColumns = false,
        };

        public GridControl()
        {
            EmbeddedNavigator = new ControlNavigator(this);
            Grid.DefaultCellStyle.BackColor = SkinPalette.EditBack;
            Grid.DefaultCellStyle.ForeColor = SkinPalette.Fore;
            Grid.DefaultCellStyle.SelectionBackColor = SkinPalette.Highlight;
            Grid.DefaultCellStyle.SelectionForeColor = Color.White;
            Grid.ColumnHeadersDefaultCellStyle.BackColor = SkinPalette.Button;
            Grid.ColumnHeadersDefaultCellStyle.ForeColor = SkinPalette.Fore;
            Grid.DataError += (s, e) => e.ThrowException = false;
            Grid.MouseDown += (s, e) => OnMouseDown(e);
            Grid.MouseUp += (s, e) => OnMouseUp(e);
            Grid.MouseMove += (s, e) => OnMouseMove(e);
            Grid.Click += (s, e) => OnClick(e);
            Grid.DoubleClick += (s, e) => OnDoubleClick(e);
            Grid.KeyDown += (s, e) => OnKeyDown(e);
            Controls.Add(Grid);
            Controls.Add(EmbeddedNavigator.Strip);
        }

        public ControlNavigator EmbeddedNavigator { get; }
        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public bool UseEmbeddedNavigator { get => EmbeddedNavigator.Strip.Visible; set => EmbeddedNavigator.Strip.Visible = value; }
        public BaseView FocusedView => mainView;

        public BaseView MainView
        {
            get => mainView;
            set { mainView = value; if (value is GridView g && g.GridControl != this) g.GridControl = this; Bind(); }
        }

        public object DataSource
        {
            get => dataSource;
            set { dataSource = value; Bind(); }
        }

        public void BeginInit() { }
        public void EndInit() { Bind(); }
        public void BeginUpdate() { updating++; }
        public void EndUpdate() { if (--updating <= 0) { updating = 0; Bind(); } }
        public void RefreshDataSource() { Bind(); }

        /// <summary>The rows behind the grid: a DataTable's view, a list, or a typed copy of any other sequence.</summary>
        internal object BoundList { get; private set; }

        bool binding;

        internal void Bind()
        {
            // A refresh asked for by another grid's event while this one binds is left to the binding under way.
            if (updating > 0 || binding) return;
            binding = true;
            try { BindList(); }
            finally { binding = false; }
        }

        void BindList()
        {
            (mainView as GridView)?.BuildColumns();
            object list = dataSource;
            if (list is DataTable table) list = table.DefaultView;
            else if (list != null && !(list is IList) && !(list is IListSource) && list is IEnumerable seq)
            {
                var type = seq.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0] ?? typeof(object);
                var copy = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                foreach (object o in seq) copy.Add(o);
                list = copy;
            }
            BoundList = list;
            if (Grid.DataSource == list && list != null) { (BindingContext?[list] as CurrencyManager)?.Refresh(); return; }
            Grid.DataSource = null;
            Grid.DataSource = list;
        }

        internal void Navigate(string button)
        {
            var view = mainView as GridView;
            switch (button)
            {
                case "+":
                    if (dataSource is DataTable t) { t.Rows.Add(t.NewRow()); break; }
                    if (BoundList is IList l && !l.IsFixedSize && !l.IsReadOnly)
                    {
                        var type = l.GetType().IsGenericType ? l.GetType().GetGenericArguments()[0] : null;
                        if (type != null && type.GetConstructor(Type.EmptyTypes) != null) { l.Add(Activator.CreateInstance(type)); Bind(); }
                    }
                    break;
                case "−": view?.DeleteSelectedRows(); break;
                case "Edit": Grid.BeginEdit(true); break;
                case "✓": Grid.EndEdit(); break;
                case "✗": Grid.CancelEdit(); break;
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public DefaultBoolean AllowGroup { get; set; }
        public bool AllowMove { get; set; } = true;
        public bool AllowShowHide { get; set; } = true;
        public DefaultBoolean AllowSort { get; set; }
    }

    public class OptionsColumnFilter
    {
        public bool AllowAutoFilter { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
    }

    public class GridColumn : Component
    {
        int visibleIndex = -1;
        public string Caption { get; set; }
        public string FieldName { get; set; } = "";
        public string Name { get; set; }
        public RepositoryItem ColumnEdit { get; set; }
        public int Width { get; set; } = 75;
        public int MinWidth { get; set; } = 20;
        public int MaxWidth { get; set; }
        public Data.UnboundColumnType UnboundType { get; set; }
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public bool Visible { get => visibleIndex >= 0; set { if (value != Visible) visibleIndex = value ? 0 : -1; } }
        public int VisibleIndex { get => visibleIndex; set => visibleIndex = value; }
    }

    public class TileViewColumn : GridColumn { }

    public class GridColumnCollection : DXCollection<GridColumn> { }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(GridColumn column, string displayText, int listSourceRowIndex)
        {
            Column = column; DisplayText = displayText; ListSourceRowIndex = listSourceRowIndex;
        }
        public GridColumn Column { get; }
        public string DisplayText { get; set; }
        public int ListSourceRowIndex { get; }
    }

    public class FocusedRowChangedEventArgs : EventArgs { }

    public abstract class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public virtual void BeginInit() { }
        public virtual void EndInit() { }

        /// <summary>Visible columns and rows (all, or only the selected ones) as text.</summary>
        internal virtual (List<string> header, List<List<string>> rows) Table(bool selectedOnly) => (new List<string>(), new List<List<string>>());

        public void CopyToClipboard()
        {
            var (header, rows) = Table(true);
            if (rows.Count == 0) return;
            Clipboard.SetText(string.Join(Environment.NewLine, new[] { header }.Concat(rows).Select(r => string.Join("\t", r))));
        }

        public void ExportToCsv(string path) { GridExport.Csv(path, Table(false)); }
        public void ExportToXlsx(string path) { GridExport.Xlsx(path, Table(false)); }
        public void ExportToPdf(string path) { GridExport.Pdf(path, Table(false)); }
    }

    /// <summary>A view with columns and rows addressed by row handle (the shown row index).</summary>
    public abstract class ColumnView : BaseView
    {
        protected ColumnView() { Columns.CollectionChanged += (s, e) => OnColumnsChanged(); }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        internal virtual void OnColumnsChanged() { }

        public abstract object GetRow(int rowHandle);
        public abstract int GetDataSourceRowIndex(int rowHandle);
        public abstract int GetRowHandle(int dataSourceIndex);
        public abstract int[] GetSelectedRows();
        public abstract void SelectRow(int rowHandle);
        public int SelectedRowsCount => GetSelectedRows().Length;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }
    public enum NewItemRowPosition { None, Top, Bottom }

    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

    public class RowCellStyleEventArgs : EventArgs
    {
        public RowCellStyleEventArgs(GridColumn column, object cellValue, AppearanceObject appearance)
        {
            Column = column; CellValue = cellValue; Appearance = appearance;
        }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public AppearanceObject Appearance { get; }
    }

    public class ColumnViewOptionsFind { public int FindDelay { get; set; } = 1000; }

    public class GridOptionsBehavior
    {
        public DefaultBoolean AllowAddRows { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean AllowDeleteRows { get; set; } = DefaultBoolean.Default;
        public bool Editable { get; set; } = true;
    }

    public class GridOptionsClipboard { public DefaultBoolean AllowCopy { get; set; } }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class GridOptionsEditForm { public int PopupEditFormWidth { get; set; } }

    public class GridOptionsFilter
    {
        public DefaultBoolean AllowAutoFilterConditionChange { get; set; }
        public bool AllowColumnMRUFilterList { get; set; } = true;
        public bool AllowFilterEditor { get; set; } = true;
        public bool AllowFilterIncrementalSearch { get; set; } = true;
    }

    public class GridOptionsMenu
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
        public bool EnableGroupPanelMenu { get; set; } = true;
        public bool ShowAutoFilterRowItem { get; set; } = true;
    }

    public class GridOptionsNavigation { public bool AutoFocusNewRow { get; set; } }

    public class GridOptionsSelection
    {
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool MultiSelect { get; set; }
    }

    public class GridOptionsView
    {
        public bool ColumnAutoWidth { get; set; } = true;
        public NewItemRowPosition NewItemRowPosition { get; set; }
        public bool ShowDetailButtons { get; set; } = true;
        public bool ShowGroupExpandCollapseButtons { get; set; } = true;
        public bool ShowGroupPanel { get; set; } = true;
    }

    public class OptionsColumnLayout
    {
        public bool AddNewColumns { get; set; } = true;
        public bool RemoveOldColumns { get; set; } = true;
    }

    public class OptionsLayoutGrid { public OptionsColumnLayout Columns { get; } = new OptionsColumnLayout(); }

    /// <summary>Rows and columns of the grid control's DataGridView, set up from the view's columns and options.</summary>
    public class GridView : ColumnView
    {
        GridControl grid;
        int focusedRow = -1;

        public event RowCellStyleEventHandler RowCellStyle;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event Data.SelectionChangedEventHandler SelectionChanged;

        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsClipboard OptionsClipboard { get; } = new GridOptionsClipboard();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsEditForm OptionsEditForm { get; } = new GridOptionsEditForm();
        public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();
        public ColumnViewOptionsFind OptionsFind { get; } = new ColumnViewOptionsFind();
        public OptionsLayoutGrid OptionsLayout { get; } = new OptionsLayoutGrid();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public GridOptionsNavigation OptionsNavigation { get; } = new GridOptionsNavigation();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public DrawFocusRectStyle FocusRectStyle { get; set; }

        DataGridView Grid => grid?.Grid;

        public GridControl GridControl
        {
            get => grid;
            set
            {
                if (grid == value) return;
                grid = value;
                if (value == null) return;
                var g = value.Grid;
                g.CellFormatting += CellFormatting;
                g.CurrentCellChanged += (s, e) =>
                {
                    int row = g.CurrentCell?.RowIndex ?? -1;
                    if (row == focusedRow) return;
                    focusedRow = row;
                    FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs());
                };
                g.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, new Data.SelectionChangedEventArgs());
                g.CurrentCellDirtyStateChanged += (s, e) => { if (g.CurrentCell is DataGridViewCheckBoxCell) g.CommitEdit(DataGridViewDataErrorContexts.Commit); };
                if (value.MainView == null) value.MainView = this;
            }
        }

        public override void EndInit() { grid?.Bind(); }

        internal override void OnColumnsChanged() { if (grid?.MainView == this) grid.Bind(); }

        /// <summary>Grid columns for the view's visible columns (all fields when it has none).</summary>
        internal void BuildColumns()
        {
            var g = Grid;
            if (g == null) return;
            g.ReadOnly = !OptionsBehavior.Editable;
            g.MultiSelect = OptionsSelection.MultiSelect;
            g.AllowUserToAddRows = OptionsBehavior.Editable && OptionsBehavior.AllowAddRows == DefaultBoolean.True;
            g.AllowUserToDeleteRows = OptionsBehavior.AllowDeleteRows == DefaultBoolean.True;
            g.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            g.Columns.Clear();
            g.AutoGenerateColumns = Columns.Count == 0;
            var table = grid.DataSource as DataTable;
            foreach (var column in Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
            {
                Type type = table != null && table.Columns.Contains(column.FieldName) ? table.Columns[column.FieldName].DataType : null;
                DataGridViewColumn dc;
                if (column.ColumnEdit is RepositoryItemCheckEdit || type == typeof(bool)) dc = new DataGridViewCheckBoxColumn();
                else if (column.ColumnEdit is RepositoryItemComboBox combo && (type == null || type == typeof(string)))
                {
                    var cc = new DataGridViewComboBoxColumn { FlatStyle = FlatStyle.Flat, DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
                    foreach (object item in combo.Items) cc.Items.Add(item?.ToString());
                    dc = cc;
                }
                else dc = new DataGridViewTextBoxColumn();
                dc.DataPropertyName = column.FieldName;
                dc.Name = column.Name ?? column.FieldName;
                dc.HeaderText = column.Caption ?? column.FieldName;
                dc.MinimumWidth = Math.Max(2, column.MinWidth);
                dc.Width = Math.Max(dc.MinimumWidth, column.Width);
                dc.ReadOnly = !column.OptionsColumn.AllowEdit;
                dc.SortMode = OptionsCustomization.AllowSort ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
                if (column.AppearanceCell.Options.UseFont) dc.DefaultCellStyle.Font = column.AppearanceCell.Font;
                if (column.AppearanceHeader.Options.UseFont) dc.HeaderCell.Style.Font = column.AppearanceHeader.Font;
                dc.Tag = column;
                g.Columns.Add(dc);
            }
        }

        GridColumn ColumnOf(int index)
        {
            var dc = Grid.Columns[index];
            if (dc.Tag is GridColumn c) return c;
            var auto = Columns.FirstOrDefault(x => x.FieldName == dc.DataPropertyName) ?? new GridColumn { FieldName = dc.DataPropertyName, Caption = dc.HeaderText };
            dc.Tag = auto;
            return auto;
        }

        void CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (grid.MainView != this || !IsRow(e.RowIndex) || e.ColumnIndex < 0) return;
            var column = ColumnOf(e.ColumnIndex);
            object raw = e.Value;
            if (CustomColumnDisplayText != null)
            {
                var args = new CustomColumnDisplayTextEventArgs(column, e.Value?.ToString() ?? "", GetDataSourceRowIndex(e.RowIndex));
                CustomColumnDisplayText(this, args);
                if (!(e.Value is bool)) { e.Value = args.DisplayText; e.FormattingApplied = true; }
            }
            if (RowCellStyle != null)
            {
                var appearance = new AppearanceObject();
                appearance.Assign(column.AppearanceCell);
                RowCellStyle(this, new RowCellStyleEventArgs(column, raw, appearance));
                if (appearance.Options.UseForeColor && !appearance.ForeColor.IsEmpty) e.CellStyle.ForeColor = appearance.ForeColor;
                if (appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty) e.CellStyle.BackColor = appearance.BackColor;
                if (appearance.Options.UseFont) e.CellStyle.Font = appearance.Font;
            }
        }

        bool IsRow(int handle) => Grid != null && handle >= 0 && handle < Grid.Rows.Count && !Grid.Rows[handle].IsNewRow;

        public override object GetRow(int rowHandle) => IsRow(rowHandle) ? Grid.Rows[rowHandle].DataBoundItem : null;

        public override int GetDataSourceRowIndex(int rowHandle)
        {
            var item = GetRow(rowHandle);
            if (item is DataRowView view) return view.Row.Table.Rows.IndexOf(view.Row);
            return item != null && grid.BoundList is IList list ? list.IndexOf(item) : -1;
        }

        public override int GetRowHandle(int dataSourceIndex)
        {
            for (int i = 0; Grid != null && i < Grid.Rows.Count; i++)
                if (GetDataSourceRowIndex(i) == dataSourceIndex) return i;
            return -1;
        }

        public override int[] GetSelectedRows()
        {
            if (Grid == null) return new int[0];
            var rows = Grid.SelectedRows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Index).ToList();
            if (rows.Count == 0 && Grid.SelectedCells.Count > 0) rows = Grid.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex).Where(IsRow).Distinct().ToList();
            rows.Sort();
            return rows.ToArray();
        }

        public override void SelectRow(int rowHandle) { if (IsRow(rowHandle)) Grid.Rows[rowHandle].Selected = true; }

        public int FocusedRowHandle
        {
            get => Grid?.CurrentCell?.RowIndex ?? -1;
            set
            {
                if (!IsRow(value)) return;
                var cell = Grid.Rows[value].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                if (cell != null) Grid.CurrentCell = cell;
            }
        }

        public void DeleteSelectedRows()
        {
            foreach (int handle in GetSelectedRows().Reverse())
            {
                var item = GetRow(handle);
                if (item is DataRowView view) view.Row.Table.Rows.Remove(view.Row);
                else if (grid.BoundList is IList list && !list.IsFixedSize && !list.IsReadOnly) list.Remove(item);
            }
            grid.Bind();
        }

        public void BeginDataUpdate() { grid?.BeginUpdate(); }
        public void EndDataUpdate() { grid?.EndUpdate(); }

        public ViewInfo.GridHitInfo CalcHitInfo(Point pt)
        {
            var info = new ViewInfo.GridHitInfo { RowHandle = -1 };
            if (Grid == null) return info;
            var hit = Grid.HitTest(pt.X, pt.Y);
            if (hit.RowIndex >= 0 && IsRow(hit.RowIndex))
            {
                info.RowHandle = hit.RowIndex;
                info.InRow = true;
                info.InRowCell = hit.Type == DataGridViewHitTestType.Cell;
            }
            return info;
        }

        internal override (List<string> header, List<List<string>> rows) Table(bool selectedOnly)
        {
            var header = new List<string>();
            var rows = new List<List<string>>();
            if (Grid == null) return (header, rows);
            var cols = Grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            header.AddRange(cols.Select(c => c.HeaderText));
            var handles = selectedOnly ? GetSelectedRows() : Enumerable.Range(0, Grid.Rows.Count).Where(IsRow).ToArray();
            foreach (int h in handles)
                rows.Add(cols.Select(c => Grid.Rows[h].Cells[c.Index].FormattedValue?.ToString() ?? "").ToList());
            return (header, rows);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InRow { get; internal set; }
        public bool InRowCell { get; internal set; }
        public int RowHandle { get; internal set; }
    }
}
