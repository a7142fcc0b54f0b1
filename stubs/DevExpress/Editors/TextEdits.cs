// Stand-in for DevExpress WinForms controls: text, button, combo, date, spin, memo, colour and lookup editors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>Editor over a TextBox (painted instead when the text editor is hidden).</summary>
    public class TextEdit : BaseEdit
    {
        public override string EditorTypeName => "TextEdit";
        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;

        protected virtual bool TextEditorShown => !(base.Properties is RepositoryItemButtonEdit b) || b.TextEditStyle == TextEditStyles.Standard;

        protected override Type InnerType => TextEditorShown ? typeof(TextBox) : null;

        protected override Control CreateInner()
        {
            var tb = new TextBox { BorderStyle = BorderStyle.None };
            tb.TextChanged += (s, e) => SetValueFromInner(tb.Text);
            tb.KeyPress += (s, e) => { if (!AcceptsChar(e.KeyChar)) e.Handled = true; };
            return tb;
        }

        bool AcceptsChar(char c)
        {
            if (char.IsControl(c) || Properties.Mask.MaskType != MaskType.Numeric) return true;
            NumberFormatInfo nf = CultureInfo.CurrentCulture.NumberFormat;
            return char.IsDigit(c) || nf.NumberDecimalSeparator.IndexOf(c) >= 0 || nf.NegativeSign.IndexOf(c) >= 0 || c == 'e' || c == 'E';
        }

        protected override void ApplyProperties()
        {
            var tb = (TextBox)Inner;
            tb.ReadOnly = Properties.ReadOnly;
            tb.MaxLength = Properties.MaxLength > 0 ? Properties.MaxLength : 32767;
            tb.TextAlign = Properties.Appearance.TextOptions.HAlignment == Utils.HorzAlignment.Center ? HorizontalAlignment.Center
                : Properties.Appearance.TextOptions.HAlignment == Utils.HorzAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        }

        protected override void WriteInner()
        {
            object v = EditValue;
            Inner.Text = v == null || v is DBNull ? "" : v is string s ? s : Properties.GetDisplayText(v);
        }

        public int SelectionStart
        {
            get => (Inner as TextBoxBase)?.SelectionStart ?? 0;
            set { if (Inner is TextBoxBase tb) tb.SelectionStart = value; }
        }

        public void ScrollToCaret() { (Inner as TextBoxBase)?.ScrollToCaret(); }
    }

    /// <summary>Multi-line text editor.</summary>
    public class MemoEdit : TextEdit
    {
        public override string EditorTypeName => "MemoEdit";
        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;

        protected override Control CreateInner()
        {
            var tb = (TextBox)base.CreateInner();
            tb.Multiline = true;
            tb.ScrollBars = ScrollBars.Vertical;
            return tb;
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            var tb = (TextBox)Inner;
            tb.AcceptsReturn = Properties.AcceptsReturn;
        }

        public string[] Lines
        {
            get => Text.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            set => EditValue = string.Join(Environment.NewLine, value);
        }
    }

    /// <summary>Text editor with buttons; a click on a button raises Properties.ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        public override string EditorTypeName => "ButtonEdit";
        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;
    }

    public class PopupBaseEdit : ButtonEdit
    {
        static readonly ButtonPredefines[] dropDown = { ButtonPredefines.Combo, ButtonPredefines.DropDown };
        protected override ButtonPredefines[] NativeButtons => Inner is ComboBox || Inner is DateTimePicker ? dropDown : null;

        public new RepositoryItemPopupBase Properties => (RepositoryItemPopupBase)base.Properties;
    }

    /// <summary>Editor over a ComboBox; the items are Properties.Items.</summary>
    public class ComboBoxEdit : PopupBaseEdit
    {
        public override string EditorTypeName => "ComboBoxEdit";
        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;

        public event EventHandler SelectedIndexChanged;

        protected override Type InnerType => typeof(ComboBox);

        protected override Control CreateInner()
        {
            var cb = new ComboBox { FlatStyle = FlatStyle.Flat, IntegralHeight = false };
            cb.SelectedIndexChanged += (s, e) => { if (cb.SelectedIndex >= 0) SetValueFromInner(Properties.Items[cb.SelectedIndex]); };
            cb.TextUpdate += (s, e) => SetValueFromInner(cb.Text);
            return cb;
        }

        protected override void ApplyProperties()
        {
            var cb = (ComboBox)Inner;
            cb.DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard && !Properties.ReadOnly ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            cb.Enabled = !Properties.ReadOnly;
            if (Properties.Sorted)
            {
                List<object> sorted = Properties.Items.OrderBy(o => o?.ToString(), StringComparer.CurrentCulture).ToList();
                if (!sorted.SequenceEqual(Properties.Items)) { Properties.Items.BeginUpdate(); Properties.Items.Clear(); Properties.Items.AddRange(sorted); Properties.Items.EndUpdate(); return; }
            }
            cb.BeginUpdate();
            cb.Items.Clear();
            foreach (object o in Properties.Items) cb.Items.Add(o ?? "");
            cb.EndUpdate();
        }

        protected override void WriteInner()
        {
            var cb = (ComboBox)Inner;
            int i = SelectedIndex;
            if (i >= 0 && i < cb.Items.Count) cb.SelectedIndex = i;
            else { cb.SelectedIndex = -1; if (cb.DropDownStyle == ComboBoxStyle.DropDown) cb.Text = base.Text; }
        }

        protected override void OnEditValueChanged()
        {
            int before = lastIndex;
            object beforeItem = lastItem;
            lastIndex = SelectedIndex;
            lastItem = SelectedItem;
            base.OnEditValueChanged();
            // Another item at the same index (the list was rebuilt) is a new selection too.
            if (before != lastIndex || !Equals(beforeItem, lastItem)) SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        int lastIndex = -1;
        object lastItem;

        public int SelectedIndex
        {
            get => EditValue == null ? -1 : Properties.Items.IndexOf(EditValue);
            set => EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value] : null;
        }

        public object SelectedItem
        {
            get => SelectedIndex >= 0 ? EditValue : null;
            set => EditValue = value;
        }

    }

    /// <summary>Date editor over a DateTimePicker.</summary>
    public class DateEdit : PopupBaseEdit
    {
        public override string EditorTypeName => "DateEdit";
        public new RepositoryItemDateEdit Properties => (RepositoryItemDateEdit)base.Properties;

        protected override Type InnerType => typeof(DateTimePicker);

        protected override Control CreateInner()
        {
            var p = new DateTimePicker { ShowCheckBox = false };
            p.ValueChanged += (s, e) => SetValueFromInner(p.Value);
            return p;
        }

        protected override void ApplyProperties()
        {
            var p = (DateTimePicker)Inner;
            p.Enabled = !Properties.ReadOnly;
            string mask = Properties.Mask.EditMask;
            if (mask == "g" || Properties.CalendarTimeEditing == Utils.DefaultBoolean.True) { p.Format = DateTimePickerFormat.Custom; p.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern; }
            else if (mask.Length > 1) { p.Format = DateTimePickerFormat.Custom; p.CustomFormat = mask; }
            else p.Format = DateTimePickerFormat.Short;
        }

        protected override void WriteInner()
        {
            if (EditValue is DateTime d && d >= DateTimePicker.MinimumDateTime && d <= DateTimePicker.MaximumDateTime) ((DateTimePicker)Inner).Value = d;
        }

        public DateTime DateTime
        {
            get => EditValue is DateTime d ? d : DateTime.MinValue;
            set => EditValue = value;
        }
    }

    /// <summary>Time editor over a DateTimePicker with up-down buttons.</summary>
    public class TimeEdit : ButtonEdit
    {
        static readonly ButtonPredefines[] spin = { ButtonPredefines.SpinUp, ButtonPredefines.SpinDown };
        protected override ButtonPredefines[] NativeButtons => spin;

        public override string EditorTypeName => "TimeEdit";
        public new RepositoryItemTimeEdit Properties => (RepositoryItemTimeEdit)base.Properties;

        protected override Type InnerType => typeof(DateTimePicker);

        protected override Control CreateInner()
        {
            var p = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true };
            p.ValueChanged += (s, e) => SetValueFromInner(p.Value);
            return p;
        }

        protected override void ApplyProperties() { Inner.Enabled = !Properties.ReadOnly; }

        protected override void WriteInner()
        {
            if (EditValue is DateTime d && d >= DateTimePicker.MinimumDateTime) ((DateTimePicker)Inner).Value = d;
        }

        public DateTime Time
        {
            get => EditValue is DateTime d ? d : DateTime.MinValue;
            set => EditValue = value;
        }
    }

    /// <summary>Number editor over a NumericUpDown; the value is a decimal.</summary>
    public class SpinEdit : ButtonEdit
    {
        static readonly ButtonPredefines[] spin = { ButtonPredefines.SpinUp, ButtonPredefines.SpinDown };
        protected override ButtonPredefines[] NativeButtons => spin;

        public override string EditorTypeName => "SpinEdit";
        public new RepositoryItemSpinEdit Properties => (RepositoryItemSpinEdit)base.Properties;

        public SpinEdit() { EditValue = 0m; }

        protected override Type InnerType => typeof(NumericUpDown);

        protected override Control CreateInner()
        {
            var n = new NumericUpDown { BorderStyle = BorderStyle.None, DecimalPlaces = 0 };
            n.ValueChanged += (s, e) => SetValueFromInner(n.Value);
            return n;
        }

        protected override void ApplyProperties()
        {
            var n = (NumericUpDown)Inner;
            bool limited = Properties.MinValue != 0 || Properties.MaxValue != 0;
            n.Minimum = limited ? Properties.MinValue : decimal.MinValue;
            n.Maximum = limited ? Properties.MaxValue : decimal.MaxValue;
            n.ReadOnly = Properties.ReadOnly;
        }

        protected override void WriteInner()
        {
            var n = (NumericUpDown)Inner;
            n.Value = Math.Max(n.Minimum, Math.Min(n.Maximum, Value));
        }

        public decimal Value
        {
            get { try { return Convert.ToDecimal(EditValue ?? 0m); } catch (Exception) { return 0m; } }
            set => EditValue = value;
        }
    }

    /// <summary>Text editor whose button opens a larger multi-line box.</summary>
    public class MemoExEdit : PopupBaseEdit
    {
        public override string EditorTypeName => "MemoExEdit";
        public new RepositoryItemMemoExEdit Properties => (RepositoryItemMemoExEdit)base.Properties;

        protected override void OnButtonPressed(EditorButton button)
        {
            base.OnButtonPressed(button);
            using (var f = new Form { Text = "", Size = new Size(Math.Max(300, Width), 220), StartPosition = FormStartPosition.Manual, FormBorderStyle = FormBorderStyle.SizableToolWindow })
            {
                var tb = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, Text = Text, ReadOnly = Properties.ReadOnly };
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                f.Controls.Add(tb); f.Controls.Add(ok);
                f.Location = PointToScreen(new Point(0, Height));
                if (f.ShowDialog(this) == DialogResult.OK && !Properties.ReadOnly) EditValue = tb.Text;
            }
        }
    }

    /// <summary>Colour editor: shows a swatch, a click opens a colour dialog.</summary>
    public class ColorEdit : PopupBaseEdit
    {
        public override string EditorTypeName => "ColorEdit";
        public new RepositoryItemColorEdit Properties => (RepositoryItemColorEdit)base.Properties;

        protected override bool TextEditorShown => false;

        public Color Color
        {
            get => EditValue is Color c ? c : Color.Empty;
            set => EditValue = value;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || Properties.ReadOnly) return;
            using (var d = new ColorDialog { Color = Color, FullOpen = true })
                if (d.ShowDialog(this) == DialogResult.OK) Color = d.Color;
        }
    }

    public class ColorPickEdit : ColorEdit
    {
        public override string EditorTypeName => "ColorPickEdit";
        public new RepositoryItemColorPickEdit Properties => (RepositoryItemColorPickEdit)base.Properties;
    }

    public class LookUpEditAutoSuggestEventArgs : EventArgs
    {
        public LookUpEditAutoSuggestEventArgs(string text, CancellationToken token) { Text = text; CancellationToken = token; }
        public string Text { get; }
        public CancellationToken CancellationToken { get; }
        public Task<ICollection> QuerySuggestions { get; set; }
        public void SetMinimumAnimationDuration(TimeSpan duration) { }
    }

    /// <summary>
    /// Lookup over an editable ComboBox: rows come from Properties.DataSource, or, in auto-suggest mode,
    /// from the AutoSuggest handler's query as the user types. EditValue is the chosen row's ValueMember.
    /// </summary>
    public class GridLookUpEdit : PopupBaseEdit
    {
        CancellationTokenSource query;

        public override string EditorTypeName => "GridLookUpEdit";
        public new RepositoryItemGridLookUpEdit Properties => (RepositoryItemGridLookUpEdit)base.Properties;

        public event CustomDisplayTextEventHandler CustomDisplayText;

        protected override Type InnerType => typeof(ComboBox);

        sealed class Row
        {
            public object Value;
            public string Text;
            public override string ToString() { return Text; }
        }

        protected override Control CreateInner()
        {
            var cb = new ComboBox { FlatStyle = FlatStyle.Flat, IntegralHeight = false };
            cb.SelectionChangeCommitted += (s, e) => { if (cb.SelectedItem is Row r) SetValueFromInner(r.Value); };
            cb.TextUpdate += (s, e) => Suggest(cb);
            cb.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                Row r = cb.SelectedItem as Row ?? (cb.Text.Length > 0 ? cb.Items.OfType<Row>().FirstOrDefault() : null);
                if (r != null) { cb.DroppedDown = false; SetValueFromInner(r.Value); e.Handled = true; }
            };
            return cb;
        }

        Row MakeRow(object item)
        {
            object value = LookUp.Member(item, Properties.ValueMember);
            string text = LookUp.Member(item, Properties.DisplayMember)?.ToString() ?? "";
            var args = new CustomDisplayTextEventArgs(value, text);
            CustomDisplayText?.Invoke(this, args);
            return new Row { Value = value, Text = args.DisplayText };
        }

        protected override void ApplyProperties()
        {
            var cb = (ComboBox)Inner;
            cb.DropDownStyle = Properties.SearchMode == GridLookUpSearchMode.AutoSuggest || Properties.TextEditStyle == TextEditStyles.Standard
                ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            if (Properties.DataSource == null) return;
            cb.BeginUpdate();
            cb.Items.Clear();
            foreach (object item in LookUp.Rows(Properties.DataSource)) cb.Items.Add(MakeRow(item));
            cb.EndUpdate();
        }

        protected override void WriteInner()
        {
            var cb = (ComboBox)Inner;
            Row r = cb.Items.OfType<Row>().FirstOrDefault(x => Equals(x.Value, EditValue));
            if (r != null) cb.SelectedItem = r;
            else { cb.SelectedIndex = -1; if (cb.DropDownStyle == ComboBoxStyle.DropDown) cb.Text = EditValue == null ? "" : Text; }
        }

        public override string Text
        {
            get
            {
                if (EditValue == null) return "";
                var args = new CustomDisplayTextEventArgs(EditValue, Properties.GetDisplayText(EditValue));
                CustomDisplayText?.Invoke(this, args);
                return args.DisplayText;
            }
            set => base.Text = value;
        }

        async void Suggest(ComboBox cb)
        {
            if (!Properties.HasAutoSuggest) return;
            query?.Cancel();
            query = new CancellationTokenSource();
            CancellationToken token = query.Token;
            string text = cb.Text;
            var args = new LookUpEditAutoSuggestEventArgs(text, token);
            Properties.RaiseAutoSuggest(this, args);
            if (args.QuerySuggestions == null) return;
            ICollection found;
            try { found = await args.QuerySuggestions; }
            catch (OperationCanceledException) { return; }
            if (token.IsCancellationRequested || cb.IsDisposed) return;
            string typed = cb.Text;
            int caret = cb.SelectionStart;
            cb.BeginUpdate();
            cb.Items.Clear();
            foreach (object item in found) cb.Items.Add(MakeRow(item));
            cb.EndUpdate();
            cb.DroppedDown = cb.Items.Count > 0;
            cb.Text = typed;
            cb.Select(Math.Min(caret, typed.Length), 0);
            Cursor.Current = Cursors.Default;
        }
    }

    public class SearchLookUpEdit : GridLookUpEdit
    {
        public override string EditorTypeName => "SearchLookUpEdit";
        public new RepositoryItemSearchLookUpEdit Properties => (RepositoryItemSearchLookUpEdit)base.Properties;
    }
}
