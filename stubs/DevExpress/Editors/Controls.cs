// Stand-in for DevExpress WinForms controls: editor buttons, item collections, event arguments and enums.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, Ellipsis, Undo, Redo, Plus, Minus, OK, Delete, DropDown, Combo, Search, Clear, Separator, SpinUp, SpinDown, SpinLeft, SpinRight }
    public enum CameraMenuItemVisibility { Auto, Always, Never, Disabled }
    public enum CheckStyles { Standard, Radio, UserDefined, Style1, Style2 }
    public enum EditValueChangedFiringMode { Default, Buffered }
    public enum ShowDropDown { Never, SingleClick, DoubleClick }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public class EditorButtonImageOptions
    {
        public DefaultBoolean AllowGlyphSkinning { get; set; }
        public Image Image { get; set; }
        public ImageLocation Location { get; set; }
    }

    /// <summary>A button drawn inside a ButtonEdit (or a tab header); Kind picks its glyph.</summary>
    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }

        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            EditorButtonImageOptions imageOptions, KeyShortcut shortcut, SerializableAppearanceObject appearance,
            SerializableAppearanceObject appearanceHovered, SerializableAppearanceObject appearancePressed,
            SerializableAppearanceObject appearanceDisabled, string toolTip, object tag, SuperToolTip superTip, ToolTipAnchor anchor)
            : this(kind, caption, width, enabled, visible, imageOptions, tag, superTip)
        {
            IsLeft = isLeft;
        }

        protected EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible,
            EditorButtonImageOptions imageOptions, object tag, SuperToolTip superTip)
        {
            Kind = kind; Caption = caption; Width = width; Enabled = enabled; Visible = visible;
            if (imageOptions != null) ImageOptions = imageOptions;
            Tag = tag; SuperTip = superTip;
        }

        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; } = "";
        public int Width { get; set; } = -1;
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool IsLeft { get; set; }
        public object Tag { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public EditorButtonImageOptions ImageOptions { get; private set; } = new EditorButtonImageOptions();
        public Image Image { get => ImageOptions.Image; set => ImageOptions.Image = value; }

        /// <summary>Draws the button face and its glyph (image, caption or the kind's symbol).</summary>
        public void Draw(Graphics g, Rectangle r, Color fore, Color back, bool pressed)
        {
            using (var b = new SolidBrush(pressed ? ControlPaint.Dark(back, 0.1f) : back)) g.FillRectangle(b, r);
            using (var p = new Pen(Skins.SkinPalette.Border)) g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
            Color c = Enabled ? fore : Color.Gray;
            if (Image != null)
            {
                Size s = Image.Size;
                if (s.Height > r.Height - 2) s = new Size(s.Width * (r.Height - 2) / s.Height, r.Height - 2);
                g.DrawImage(Image, new Rectangle(r.X + (r.Width - s.Width) / 2, r.Y + (r.Height - s.Height) / 2, s.Width, s.Height));
                return;
            }
            string glyph = !string.IsNullOrEmpty(Caption) ? Caption : Glyph(Kind);
            using (var br = new SolidBrush(c))
            using (var f = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(glyph, Control.DefaultFont, br, r, f);
        }

        static string Glyph(ButtonPredefines kind)
        {
            switch (kind)
            {
                case ButtonPredefines.Combo: case ButtonPredefines.DropDown: case ButtonPredefines.Down: case ButtonPredefines.SpinDown: return "▾";
                case ButtonPredefines.Up: case ButtonPredefines.SpinUp: return "▴";
                case ButtonPredefines.Left: case ButtonPredefines.SpinLeft: return "◂";
                case ButtonPredefines.Right: case ButtonPredefines.SpinRight: return "▸";
                case ButtonPredefines.Plus: return "+";
                case ButtonPredefines.Minus: return "−";
                case ButtonPredefines.Close: case ButtonPredefines.Delete: case ButtonPredefines.Clear: return "×";
                case ButtonPredefines.OK: return "✓";
                case ButtonPredefines.Search: return "⌕";
                case ButtonPredefines.Glyph: case ButtonPredefines.Separator: return "";
                default: return "…";
            }
        }

        /// <summary>Width the button takes at the given editor height.</summary>
        public int GetWidth(int height)
        {
            if (Width > 0) return Width;
            if (!string.IsNullOrEmpty(Caption) && Kind == ButtonPredefines.Glyph && Image == null)
                return TextRenderer.MeasureText(Caption, Control.DefaultFont).Width + 6;
            return Math.Max(16, height - 2);
        }
    }

    public class EditorButtonCollection : DXCollection<EditorButton> { }

    /// <summary>The visible buttons of one painted editor, in drawing order.</summary>
    public class EditorButtonObjectCollection : DXCollection<EditorButton> { }

    /// <summary>Items of a combo box; BeginUpdate/EndUpdate hold back the change notice.</summary>
    public class ComboBoxItemCollection : DXCollection<object>
    {
        int updating;

        public new event EventHandler CollectionChanged;

        public ComboBoxItemCollection() { base.CollectionChanged += (s, e) => { if (updating == 0) CollectionChanged?.Invoke(this, e); }; }

        public void AddRange(IEnumerable items)
        {
            BeginUpdate();
            foreach (object o in items) Add(o);
            EndUpdate();
        }

        public void BeginUpdate() { updating++; }

        public void EndUpdate()
        {
            if (--updating <= 0) { updating = 0; CollectionChanged?.Invoke(this, EventArgs.Empty); }
        }
    }

    public class CheckedListBoxItem
    {
        public object Value { get; set; }
        public CheckState CheckState { get; set; }
        public object Tag { get; set; }
        public override string ToString() { return Value?.ToString() ?? ""; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; }
    }

    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; set; }
    }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    public class CustomDisplayTextEventArgs : EventArgs
    {
        public CustomDisplayTextEventArgs(object value, string displayText) { Value = value; DisplayText = displayText; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);

    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }

    public delegate void LookUpEditAutoSuggestEventHandler(object sender, LookUpEditAutoSuggestEventArgs e);
}
