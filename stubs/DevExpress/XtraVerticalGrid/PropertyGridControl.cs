// Stand-in for DevExpress WinForms controls: a two-column property grid over an object's properties, drawing each
// value with the repository item chosen for its type and editing it with that item's editor in place.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid.Data;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.XtraVerticalGrid.Native;
using DevExpress.XtraVerticalGrid.Rows;

namespace DevExpress.XtraVerticalGrid.Data
{
    /// <summary>Type converter context of a grid row: the object, the property and its current value.</summary>
    public class DescriptorContext : ITypeDescriptorContext
    {
        internal DescriptorContext(object instance, PropertyDescriptor descriptor) { Instance = instance; PropertyDescriptor = descriptor; }
        public object Instance { get; }
        public PropertyDescriptor PropertyDescriptor { get; }
        public object Value => Instance == null ? null : PropertyDescriptor.GetValue(Instance);
        public IContainer Container => null;
        public object GetService(Type serviceType) => null;
        public void OnComponentChanged() { }
        public bool OnComponentChanging() => true;
    }
}

namespace DevExpress.XtraVerticalGrid.Events
{
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void CellValueChangingEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(BaseRow row, int recordIndex, object value) { Row = row; RecordIndex = recordIndex; Value = value; }
        public BaseRow Row { get; }
        public int RecordIndex { get; }
        public object Value { get; }
    }
}

namespace DevExpress.XtraVerticalGrid.Native
{
    /// <summary>The in-place editor of properties that offer a list of standard values.</summary>
    public class PGComboBoxEdit : ComboBoxEdit { }
}

namespace DevExpress.XtraVerticalGrid.Rows
{
    public class RowProperties
    {
        readonly BaseRow row;
        internal RowProperties(BaseRow row) { this.row = row; }
        public string Caption { get; set; }
        public bool ReadOnly { get; set; }
        public bool IsSourceReadOnly { get => row.Descriptor?.IsReadOnly ?? true; set => ReadOnly = value; }
    }

    /// <summary>One property shown in the grid.</summary>
    public class BaseRow
    {
        internal BaseRow(object target, PropertyDescriptor descriptor, int level)
        {
            Target = target; Descriptor = descriptor; Level = level;
            Properties = new RowProperties(this) { Caption = descriptor.DisplayName };
            Name = "row" + descriptor.Name;
        }
        internal readonly object Target;
        internal readonly PropertyDescriptor Descriptor;
        internal readonly int Level;
        internal readonly List<BaseRow> Children = new List<BaseRow>();
        internal bool Expanded;
        public string Name { get; set; }
        public RowProperties Properties { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        internal object Value => Descriptor.GetValue(Target);
        internal bool IsReadOnly => Descriptor.IsReadOnly || Properties.ReadOnly;
    }

    public class VGridRows : DXCollection<BaseRow> { }
}

namespace DevExpress.XtraVerticalGrid
{
    public enum PropertySort { NoSort, Alphabetical, Categorized }

    public class DefaultEditorsCollection
    {
        internal readonly List<KeyValuePair<Type, RepositoryItem>> Items = new List<KeyValuePair<Type, RepositoryItem>>();
        public void Add(Type type, RepositoryItem item) { Items.Add(new KeyValuePair<Type, RepositoryItem>(type, item)); }
        internal RepositoryItem For(Type type) => Items.LastOrDefault(p => p.Key == type).Value ?? Items.LastOrDefault(p => p.Key.IsAssignableFrom(type)).Value;
    }

    public class PGridOptionsBehavior { public PropertySort PropertySort { get; set; } = PropertySort.Categorized; }
    public class PGridOptionsCollectionEditor { public bool UseDXCollectionEditor { get; set; } }
    public class VGridOptionsSelectionAndFocus { public bool EnableAppearanceFocusedRow { get; set; } = true; }

    public class PGridOptionsView
    {
        public bool AutoScaleBands { get; set; }
        public bool ShowFocusedFrame { get; set; } = true;
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
    }

    public class VGridHitInfo { public BaseRow Row { get; internal set; } }

    /// <summary>Captions on the left, values on the right; a click on a value opens its editor over the cell.</summary>
    public class PropertyGridControl : Control, ISupportInitialize
    {
        readonly System.Windows.Forms.VScrollBar scroll = new System.Windows.Forms.VScrollBar { Dock = DockStyle.Right, Visible = false };
        readonly RepositoryItemTextEdit textItem = new RepositoryItemTextEdit { BorderStyle = BorderStyles.NoBorder };
        readonly RepositoryItemCheckEdit checkItem = new RepositoryItemCheckEdit { BorderStyle = BorderStyles.NoBorder, Caption = "" };
        List<BaseRow> shown = new List<BaseRow>();
        object selectedObject;
        int updating;
        ToolTipController toolTipController;
        BaseRow editingRow;

        public PropertyGridControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SkinPalette.EditBack;
            ForeColor = SkinPalette.Fore;
            scroll.ValueChanged += (s, e) => { EndEdit(true); Invalidate(); };
            Controls.Add(scroll);
        }

        public event CellValueChangedEventHandler CellValueChanged;
        public event CellValueChangingEventHandler CellValueChanging;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;

        public DefaultEditorsCollection DefaultEditors { get; } = new DefaultEditorsCollection();
        public VGridRows Rows { get; } = new VGridRows();
        public PGridOptionsBehavior OptionsBehavior { get; } = new PGridOptionsBehavior();
        public PGridOptionsCollectionEditor OptionsCollectionEditor { get; } = new PGridOptionsCollectionEditor();
        public VGridOptionsSelectionAndFocus OptionsSelectionAndFocus { get; } = new VGridOptionsSelectionAndFocus();
        public PGridOptionsView OptionsView { get; } = new PGridOptionsView();
        public BorderStyles BorderStyle { get; set; }
        public int RecordWidth { get; set; } = 100;
        public int RowHeaderWidth { get; set; } = 100;
        public BaseRow FocusedRow { get; private set; }
        public BaseEdit ActiveEditor { get; private set; }

        public ToolTipController ToolTipController
        {
            get => toolTipController;
            set { toolTipController = value; value?.Attach(this); }
        }

        public object SelectedObject
        {
            get => selectedObject;
            set
            {
                EndEdit(true);
                selectedObject = value;
                FocusedRow = null;
                scroll.Value = 0;
                BuildRows();
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
        public void BeginUpdate() { updating++; }
        public void EndUpdate() { if (--updating <= 0) { updating = 0; Invalidate(); } }

        /// <summary>Re-reads the values and the property list of the selected object.</summary>
        public void UpdateData()
        {
            EndEdit(false);
            BuildRows(true);
        }

        public override void Refresh()
        {
            UpdateData();
            base.Refresh();
        }

        public BaseRow GetRowByCaption(string caption) => AllRows(Rows).FirstOrDefault(r => r.Properties.Caption == caption);

        public PropertyDescriptor GetPropertyDescriptor(BaseRow row) => row?.Descriptor;

        public void SetCellValue(BaseRow row, int recordIndex, object value)
        {
            if (row == null || !Write(row, value)) return;
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(row, recordIndex, row.Value));
            Invalidate();
        }

        public VGridHitInfo CalcHitInfo(Point pt)
        {
            int index = pt.Y / RowHeight + scroll.Value;
            return new VGridHitInfo { Row = index >= 0 && index < shown.Count ? shown[index] : null };
        }

        // ----- rows -----

        static IEnumerable<BaseRow> AllRows(IEnumerable<BaseRow> rows) => rows.SelectMany(r => new[] { r }.Concat(AllRows(r.Children)));

        /// <summary>Rows anew from the object; rows of the same property keep their expansion, and on a re-read of the same object their appearance.</summary>
        void BuildRows(bool sameObject = false)
        {
            var before = AllRows(Rows).GroupBy(r => r.Name + "/" + r.Level).ToDictionary(g => g.Key, g => g.First());
            Rows.Clear();
            if (selectedObject != null)
                foreach (var row in MakeRows(selectedObject, 0))
                {
                    Rows.Add(row);
                    foreach (var r in AllRows(new[] { row }))
                        if (before.TryGetValue(r.Name + "/" + r.Level, out BaseRow was))
                        {
                            r.Expanded = was.Expanded;
                            if (sameObject) r.Appearance.Assign(was.Appearance);
                        }
                }
            Relayout();
        }

        IEnumerable<BaseRow> MakeRows(object target, int level)
        {
            // As the WinForms grid: an object whose type converter lists properties shows those.
            var browsable = new Attribute[] { BrowsableAttribute.Yes };
            var converter = TypeDescriptor.GetConverter(target);
            var props = (converter.GetPropertiesSupported() ? converter.GetProperties(null, target, browsable) : TypeDescriptor.GetProperties(target, browsable)).Cast<PropertyDescriptor>();
            if (OptionsBehavior.PropertySort != PropertySort.NoSort) props = props.OrderBy(p => p.Category).ThenBy(p => p.DisplayName);
            foreach (var p in props)
            {
                var row = new BaseRow(target, p, level);
                object value = SafeValue(row);
                if (level < 3 && value != null && p.Converter.GetPropertiesSupported(new DescriptorContext(target, p)))
                    row.Children.AddRange(MakeRows(value, level + 1));
                yield return row;
            }
        }

        static object SafeValue(BaseRow row)
        {
            try { return row.Value; }
            catch (Exception) { return null; }
        }

        void Relayout()
        {
            var list = new List<BaseRow>();
            void Add(IEnumerable<BaseRow> rows)
            {
                foreach (var r in rows) { list.Add(r); if (r.Expanded) Add(r.Children); }
            }
            Add(Rows);
            shown = list;
            int visible = Math.Max(1, ClientSize.Height / RowHeight);
            scroll.Visible = shown.Count > visible;
            scroll.Maximum = Math.Max(0, shown.Count - 1);
            scroll.LargeChange = visible;
            if (scroll.Value > Math.Max(0, shown.Count - visible)) scroll.Value = Math.Max(0, shown.Count - visible);
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            EndEdit(true);
            Relayout();
        }

        // ----- editors -----

        int RowHeight => Math.Max(20, Font.Height + 8);
        int SplitX => Math.Min(Math.Max(40, RowHeaderWidth), Math.Max(40, ValueRight - 40));
        int ValueRight => ClientSize.Width - (scroll.Visible ? scroll.Width : 0);
        Rectangle RowBounds(int index) => new Rectangle(0, (index - scroll.Value) * RowHeight, ValueRight, RowHeight);
        Rectangle ValueBounds(int index) { var r = RowBounds(index); return Rectangle.FromLTRB(SplitX + 1, r.Top, r.Right, r.Bottom - 1); }

        static bool HasList(BaseRow row)
        {
            var context = new DescriptorContext(row.Target, row.Descriptor);
            return row.Descriptor.Converter.GetStandardValuesSupported(context) && row.Descriptor.Converter.GetStandardValues(context) != null;
        }

        RepositoryItem ItemFor(BaseRow row)
        {
            var type = row.Descriptor.PropertyType;
            var item = DefaultEditors.For(type);
            if (item != null) return item;
            if (type == typeof(bool)) return checkItem;
            return textItem;
        }

        string DisplayText(BaseRow row)
        {
            object value = SafeValue(row);
            try { return row.Descriptor.Converter.ConvertToString(new DescriptorContext(row.Target, row.Descriptor), value) ?? ""; }
            catch (Exception) { return value?.ToString() ?? ""; }
        }

        void BeginEdit(int index)
        {
            EndEdit(true);
            var row = shown[index];
            FocusedRow = row;
            Invalidate();
            if (row.IsReadOnly || row.Descriptor.PropertyType == typeof(bool) && DefaultEditors.For(typeof(bool)) == null) return;
            var item = ItemFor(row);
            BaseEdit editor;
            if (item == textItem && HasList(row))
            {
                var combo = new PGComboBoxEdit();
                foreach (object v in row.Descriptor.Converter.GetStandardValues(new DescriptorContext(row.Target, row.Descriptor)))
                    combo.Properties.Items.Add(v);
                editor = combo;
            }
            else editor = item.CreateEditor();
            editor.EditValue = item == textItem ? (object)DisplayText(row) : SafeValue(row);
            editor.Bounds = ValueBounds(index);
            editingRow = row;
            ActiveEditor = editor;
            editor.EditValueChanged += (s, e) =>
            {
                if (ActiveEditor == editor) CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(row, 0, editor.EditValue));
            };
            editor.Leave += (s, e) => { if (ActiveEditor == editor && !editor.ContainsFocus) EndEdit(true); };
            editor.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) { EndEdit(true); Focus(); }
                else if (e.KeyCode == Keys.Escape) { EndEdit(false); Focus(); }
            };
            Controls.Add(editor);
            editor.Focus();
        }

        /// <summary>Closes the in-place editor, writing its value when asked.</summary>
        void EndEdit(bool commit)
        {
            var editor = ActiveEditor;
            var row = editingRow;
            if (editor == null) return;
            ActiveEditor = null;
            editingRow = null;
            object value = editor.EditValue;
            Controls.Remove(editor);
            editor.Dispose();
            if (commit && row != null && !Equals(value, SafeValue(row)) && !(value is string s && s == DisplayText(row))) Commit(row, value);
            Invalidate();
        }

        void Commit(BaseRow row, object value)
        {
            var check = new BaseContainerValidateEditorEventArgs(value);
            ValidatingEditor?.Invoke(this, check);
            if (!check.Valid)
            {
                MessageBox.Show(this, check.ErrorText ?? "Invalid value", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            SetCellValue(row, 0, check.Value);
        }

        /// <summary>Writes a value (converted to the property type when needed) to the object; false if it failed.</summary>
        bool Write(BaseRow row, object value)
        {
            try
            {
                var type = row.Descriptor.PropertyType;
                if (value != null && !type.IsInstanceOfType(value))
                {
                    var converter = row.Descriptor.Converter;
                    var context = new DescriptorContext(row.Target, row.Descriptor);
                    value = value is string text && converter.CanConvertFrom(context, typeof(string))
                        ? converter.ConvertFrom(context, System.Globalization.CultureInfo.CurrentCulture, text)
                        : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.CurrentCulture);
                }
                row.Descriptor.SetValue(row.Target, value);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.InnerException?.Message ?? ex.Message, "Invalid value", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        // ----- drawing and input -----

        protected override void OnPaint(PaintEventArgs e)
        {
            if (updating > 0) return;
            var g = e.Graphics;
            g.Clear(BackColor);
            for (int i = scroll.Value; i < shown.Count; i++)
            {
                var bounds = RowBounds(i);
                if (bounds.Top > ClientSize.Height) break;
                var row = shown[i];
                var head = Rectangle.FromLTRB(0, bounds.Top, SplitX, bounds.Bottom);
                if (row == FocusedRow && OptionsSelectionAndFocus.EnableAppearanceFocusedRow)
                    using (var b = new SolidBrush(SkinPalette.Highlight)) g.FillRectangle(b, head);
                int indent = row.Level * 12 + 4;
                if (row.Children.Count > 0)
                {
                    TextRenderer.DrawText(g, row.Expanded ? "−" : "+", Font, new Rectangle(indent, bounds.Top, 12, bounds.Height), ForeColor, TextFormatFlags.VerticalCenter);
                    indent += 12;
                }
                var color = row.Appearance.Options.UseForeColor && !row.Appearance.ForeColor.IsEmpty ? row.Appearance.ForeColor : ForeColor;
                TextRenderer.DrawText(g, row.Properties.Caption, Font, Rectangle.FromLTRB(indent, bounds.Top, SplitX - 2, bounds.Bottom), color,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                if (row != editingRow)
                {
                    var item = ItemFor(row);
                    var vi = item.CreateViewInfo();
                    vi.Calc(ValueBounds(i), item == textItem ? (object)DisplayText(row) : SafeValue(row));
                    if (row.IsReadOnly) vi.Appearance.ForeColor = SystemColors.GrayText;
                    item.Draw(g, vi);
                }
                using (var pen = new Pen(SkinPalette.Border))
                {
                    if (OptionsView.ShowHorzLines) g.DrawLine(pen, 0, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
                    g.DrawLine(pen, SplitX, bounds.Top, SplitX, bounds.Bottom);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int index = e.Y / RowHeight + scroll.Value;
            if (e.Button != MouseButtons.Left || index < 0 || index >= shown.Count) return;
            var row = shown[index];
            if (e.X < SplitX)
            {
                EndEdit(true);
                FocusedRow = row;
                if (row.Children.Count > 0 && e.X < row.Level * 12 + 16) { row.Expanded = !row.Expanded; Relayout(); }
                Invalidate();
                return;
            }
            if (row.Descriptor.PropertyType == typeof(bool) && ItemFor(row) == checkItem)
            {
                EndEdit(true);
                FocusedRow = row;
                if (!row.IsReadOnly) Commit(row, !(SafeValue(row) is bool b && b));
                return;
            }
            BeginEdit(index);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (scroll.Visible) scroll.Value = Math.Max(0, Math.Min(Math.Max(0, shown.Count - scroll.LargeChange), scroll.Value - Math.Sign(e.Delta) * 3));
        }
    }
}
