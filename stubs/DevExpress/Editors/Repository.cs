// Stand-in for DevExpress WinForms controls: repository items, the settings objects behind every editor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom, TimeSpan }

    public class MaskProperties
    {
        public string EditMask { get; set; } = "";
        public MaskType MaskType { get; set; }
        public bool UseMaskAsDisplayFormat { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public enum GridLookUpSearchMode { Default, AutoFilter, AutoComplete, AutoSuggest }
    public enum GridLookUpViewType { Default, GridView, TileView }

    /// <summary>Settings of an editor; the same item may also serve as the in-place editor of cells.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        int updating;

        /// <summary>Raised when settings that a shown editor reflects have changed.</summary>
        public event EventHandler PropertiesChanged;

        public RepositoryItem()
        {
            Appearance.Changed += (s, e) => OnPropertiesChanged();
        }

        public virtual string EditorTypeName => "BaseEdit";

        public bool AllowFocused { get; set; } = true;
        public DefaultBoolean AllowHtmlDraw { get; set; }
        public DefaultBoolean AllowNullInput { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool AutoHeight { get; set; } = true;
        public BorderStyles BorderStyle { get; set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public string Name { get; set; }
        public string NullText { get; set; } = "";
        public string NullValuePrompt { get; set; }

        bool readOnly;
        public bool ReadOnly { get => readOnly; set { readOnly = value; OnPropertiesChanged(); } }

        public void BeginUpdate() { updating++; }
        public void EndUpdate() { if (--updating <= 0) { updating = 0; OnPropertiesChanged(); } }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        protected void OnPropertiesChanged()
        {
            if (updating == 0) PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Assign(RepositoryItem item)
        {
            BeginUpdate();
            Appearance.Assign(item.Appearance);
            AllowFocused = item.AllowFocused; AutoHeight = item.AutoHeight; BorderStyle = item.BorderStyle;
            NullText = item.NullText; NullValuePrompt = item.NullValuePrompt; ReadOnly = item.ReadOnly;
            EndUpdate();
        }

        /// <summary>The text shown for a value.</summary>
        public virtual string GetDisplayText(object value)
        {
            return value == null || value is DBNull ? NullText : value.ToString();
        }

        internal EditorClassInfo ClassInfo =>
            EditorRegistrationInfo.Default.Editors[EditorTypeName] ?? EditorRegistrationInfo.Default.Editors["BaseEdit"];

        /// <summary>A new editor control of this item's kind that uses this item as its Properties.</summary>
        public BaseEdit CreateEditor()
        {
            var edit = (BaseEdit)Activator.CreateInstance(ClassInfo.EditorType, true);
            edit.SetProperties(this);
            return edit;
        }

        public BaseEditViewInfo CreateViewInfo()
        {
            return (BaseEditViewInfo)Activator.CreateInstance(ClassInfo.ViewInfoType, this);
        }

        public BaseEditPainter Painter => ClassInfo.Painter;

        /// <summary>Draws a value the way the editor shows it (used by cells and by editors without a native control).</summary>
        public void Draw(Graphics g, BaseEditViewInfo viewInfo)
        {
            Painter.Draw(new ControlGraphicsInfoArgs(viewInfo, new DXPaintEventArgs(g)));
        }
    }

    public class RepositoryItemCollection : DXCollection<RepositoryItem> { }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        public override string EditorTypeName => "TextEdit";

        public bool AllowMouseWheel { get; set; } = true;
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
        public MaskProperties Mask { get; } = new MaskProperties();
        public int MaxLength { get; set; }

        public override string GetDisplayText(object value)
        {
            if (value == null || value is DBNull) return NullText;
            if (Mask.UseMaskAsDisplayFormat && Mask.EditMask.Length > 0 && value is IFormattable m) return m.ToString(Mask.EditMask, null);
            if (DisplayFormat.FormatString.Length > 0) return DisplayFormat.Format(value);
            if (Mask.MaskType == MaskType.Numeric && Mask.EditMask.Length > 0 && value is IFormattable n) return n.ToString(Mask.EditMask, null);
            return value.ToString();
        }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        public override string EditorTypeName => "MemoEdit";
        public bool AcceptsReturn { get; set; } = true;
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public RepositoryItemButtonEdit()
        {
            Buttons.Add(new EditorButton(DefaultButtonKind));
            Buttons.CollectionChanged += (s, e) => OnPropertiesChanged();
        }

        protected virtual ButtonPredefines DefaultButtonKind => ButtonPredefines.Ellipsis;

        public override string EditorTypeName => "ButtonEdit";

        public event ButtonPressedEventHandler ButtonClick;

        public DefaultBoolean AllowGlyphSkinning { get; set; }
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public BorderStyles ButtonsStyle { get; set; }

        TextEditStyles textEditStyle;
        public TextEditStyles TextEditStyle { get => textEditStyle; set { textEditStyle = value; OnPropertiesChanged(); } }

        public void RaiseButtonClick(object editor, ButtonPressedEventArgs e) { ButtonClick?.Invoke(editor, e); }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemButtonEdit be)
            {
                BeginUpdate();
                Buttons.Clear();
                Buttons.AddRange(be.Buttons);
                TextEditStyle = be.TextEditStyle;
                ButtonClick = be.ButtonClick;
                EndUpdate();
            }
        }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.SpinUp;
        public override string EditorTypeName => "SpinEdit";
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
    }

    public class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.Combo;
        public ShowDropDown ShowDropDown { get; set; } = ShowDropDown.SingleClick;
        public Size PopupFormSize { get; set; }
        public Size PopupFormMinSize { get; set; }
    }

    public class RepositoryItemComboBox : RepositoryItemPopupBase
    {
        public RepositoryItemComboBox() { Items.CollectionChanged += (s, e) => OnPropertiesChanged(); }
        public override string EditorTypeName => "ComboBoxEdit";
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public HighlightStyle HighlightedItemStyle { get; set; }

        bool sorted;
        public bool Sorted { get => sorted; set { sorted = value; OnPropertiesChanged(); } }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemComboBox cb) { Items.Clear(); Items.AddRange(cb.Items); Sorted = cb.Sorted; }
        }
    }

    public class RepositoryItemTimeEdit : RepositoryItemButtonEdit
    {
        protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.SpinUp;
        public override string EditorTypeName => "TimeEdit";

        public override string GetDisplayText(object value)
        {
            return value is DateTime d ? d.ToLongTimeString() : base.GetDisplayText(value);
        }
    }

    public class RepositoryItemDateEdit : RepositoryItemPopupBase
    {
        public override string EditorTypeName => "DateEdit";
        public DefaultBoolean CalendarTimeEditing { get; set; }
        public RepositoryItemTimeEdit CalendarTimeProperties { get; } = new RepositoryItemTimeEdit();
        public string EditMask { get => Mask.EditMask; set => Mask.EditMask = value; }

        public override string GetDisplayText(object value)
        {
            if (value is DateTime d)
                return Mask.EditMask.Length > 0 ? d.ToString(Mask.EditMask) : CalendarTimeEditing == DefaultBoolean.True ? d.ToString("g") : d.ToShortDateString();
            return base.GetDisplayText(value);
        }
    }

    public class RepositoryItemMemoExEdit : RepositoryItemPopupBase
    {
        protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.DropDown;
        public override string EditorTypeName => "MemoExEdit";
        public bool ShowIcon { get; set; } = true;
    }

    public class RepositoryItemColorEdit : RepositoryItemPopupBase
    {
        public override string EditorTypeName => "ColorEdit";

        public override string GetDisplayText(object value)
        {
            if (value is Color c) return c.IsNamedColor ? c.Name : $"{c.R}, {c.G}, {c.B}";
            return base.GetDisplayText(value);
        }
    }

    public class RepositoryItemColorPickEdit : RepositoryItemColorEdit
    {
        public override string EditorTypeName => "ColorPickEdit";
        public Color AutomaticColor { get; set; } = Color.Black;
    }

    public class RepositoryItemLookUpEditBase : RepositoryItemPopupBase
    {
        object dataSource;
        public object DataSource { get => dataSource; set { dataSource = value; OnPropertiesChanged(); } }
        public string DisplayMember { get; set; } = "";
        public string ValueMember { get; set; } = "";
    }

    public class RepositoryItemGridLookUpEdit : RepositoryItemLookUpEditBase
    {
        public override string EditorTypeName => "GridLookUpEdit";

        public event LookUpEditAutoSuggestEventHandler AutoSuggest;

        /// <summary>The grid or tile view of the popup (a view of the grid stand-in).</summary>
        public object PopupView { get; set; }
        public GridLookUpSearchMode SearchMode { get; set; }
        public GridLookUpViewType ViewType { get; set; }

        internal bool HasAutoSuggest => AutoSuggest != null;
        internal void RaiseAutoSuggest(object editor, LookUpEditAutoSuggestEventArgs e) { AutoSuggest?.Invoke(editor, e); }

        public override string GetDisplayText(object value)
        {
            return LookUp.DisplayText(DataSource, ValueMember, DisplayMember, value) ?? base.GetDisplayText(value);
        }
    }

    public class RepositoryItemSearchLookUpEdit : RepositoryItemGridLookUpEdit
    {
        public override string EditorTypeName => "SearchLookUpEdit";
        public bool ShowClearButton { get; set; } = true;
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public override string EditorTypeName => "CheckEdit";

        string caption = "Check";
        public string Caption { get => caption; set { caption = value; OnPropertiesChanged(); } }
        public CheckStyles CheckStyle { get; set; }
        public HorzAlignment GlyphAlignment { get; set; }
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        public override string EditorTypeName => "PictureEdit";
        public InterpolationMode PictureInterpolationMode { get; set; } = InterpolationMode.Default;
        public CameraMenuItemVisibility ShowCameraMenuItem { get; set; }
        public bool ShowMenu { get; set; } = true;
    }

    public class RepositoryItemBaseProgressBar : RepositoryItem
    {
        int maximum = 100, minimum;
        public int Maximum { get => maximum; set { maximum = value; OnPropertiesChanged(); } }
        public int Minimum { get => minimum; set { minimum = value; OnPropertiesChanged(); } }
    }

    public class RepositoryItemProgressBar : RepositoryItemBaseProgressBar
    {
        public override string EditorTypeName => "ProgressBarControl";
        public bool PercentView { get; set; } = true;
        public bool ShowTitle { get; set; }
        public int Step { get; set; } = 10;
    }

    public class RepositoryItemMarqueeProgressBar : RepositoryItemBaseProgressBar
    {
        public override string EditorTypeName => "MarqueeProgressBarControl";
        public ProgressAnimationMode ProgressAnimationMode { get; set; }
    }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        int minimum, maximum = 10;

        public RepositoryItemTrackBar() { Labels.CollectionChanged += (s, e) => OnPropertiesChanged(); }

        public override string EditorTypeName => "TrackBarControl";
        public bool AutoSize { get; set; } = true;
        public AppearanceObject LabelAppearance { get; } = new AppearanceObject();
        public TrackBarLabelCollection Labels { get; } = new TrackBarLabelCollection();
        public int LargeChange { get; set; } = 5;
        public int Maximum { get => maximum; set { maximum = value; OnPropertiesChanged(); } }
        public int Minimum { get => minimum; set { minimum = value; OnPropertiesChanged(); } }
        public bool ShowLabels { get; set; }
        public int TickFrequency { get; set; } = 1;
        public TickStyle TickStyle { get; set; } = TickStyle.BottomRight;
    }

    public class RepositoryItemRangeTrackBar : RepositoryItemTrackBar
    {
        public override string EditorTypeName => "RangeTrackBarControl";
    }

    public class TrackBarLabel
    {
        public TrackBarLabel() { }
        public TrackBarLabel(string label, int value) { Label = label; Value = value; }
        public string Label { get; set; } = "";
        public int Value { get; set; }
    }

    public class TrackBarLabelCollection : DXCollection<TrackBarLabel> { }

    public class TrackBarRange
    {
        public TrackBarRange(int minimum, int maximum) { Minimum = minimum; Maximum = maximum; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public override bool Equals(object obj) { return obj is TrackBarRange r && r.Minimum == Minimum && r.Maximum == Maximum; }
        public override int GetHashCode() { return Minimum * 397 ^ Maximum; }
        public override string ToString() { return Minimum + " - " + Maximum; }
    }

    /// <summary>Finds rows of a lookup data source by a member value.</summary>
    internal static class LookUp
    {
        public static IEnumerable<object> Rows(object dataSource)
        {
            if (dataSource is System.Data.DataTable t) dataSource = t.DefaultView;
            if (dataSource is IListSource ls) dataSource = ls.GetList();
            if (dataSource is System.Collections.IEnumerable e) foreach (object o in e) yield return o;
        }

        public static object Member(object row, string member)
        {
            if (row == null || string.IsNullOrEmpty(member)) return row;
            PropertyDescriptor p = TypeDescriptor.GetProperties(row)[member];
            return p == null ? row : p.GetValue(row);
        }

        public static string DisplayText(object dataSource, string valueMember, string displayMember, object value)
        {
            if (dataSource == null || value == null) return null;
            foreach (object row in Rows(dataSource))
                if (Equals(Member(row, valueMember), value)) return Member(row, displayMember)?.ToString();
            return null;
        }
    }
}
