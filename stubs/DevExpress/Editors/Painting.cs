// Stand-in for DevExpress WinForms controls: the editor registry, view infos and painters.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors.Registrator
{
    public class EditorClassInfo
    {
        public EditorClassInfo(string name, Type editorType, Type propertiesType, Type viewInfoType, BaseEditPainter painter, bool designTimeVisible, Image image)
        {
            Name = name; EditorType = editorType; PropertiesType = propertiesType; ViewInfoType = viewInfoType; Painter = painter;
        }
        public string Name { get; }
        public Type EditorType { get; }
        public Type PropertiesType { get; }
        public Type ViewInfoType { get; }
        public BaseEditPainter Painter { get; }
    }

    public class EditorClassInfoCollection : DXCollection<EditorClassInfo>
    {
        /// <summary>The editor registered last under the name, or null.</summary>
        public EditorClassInfo this[string name] => this.LastOrDefault(i => i.Name == name);
    }

    /// <summary>Maps an editor name to its editor, repository item, view info and painter.</summary>
    public class EditorRegistrationInfo
    {
        public static EditorRegistrationInfo Default { get; } = new EditorRegistrationInfo();

        public EditorClassInfoCollection Editors { get; } = new EditorClassInfoCollection();

        EditorRegistrationInfo()
        {
            Add("BaseEdit", typeof(BaseEdit), typeof(RepositoryItem), typeof(BaseEditViewInfo), new BaseEditPainter());
            Add("TextEdit", typeof(TextEdit), typeof(RepositoryItemTextEdit), typeof(TextEditViewInfo), new TextEditPainter());
            Add("MemoEdit", typeof(MemoEdit), typeof(RepositoryItemMemoEdit), typeof(TextEditViewInfo), new TextEditPainter());
            Add("ButtonEdit", typeof(ButtonEdit), typeof(RepositoryItemButtonEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter());
            Add("SpinEdit", typeof(SpinEdit), typeof(RepositoryItemSpinEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter());
            Add("ComboBoxEdit", typeof(ComboBoxEdit), typeof(RepositoryItemComboBox), typeof(ButtonEditViewInfo), new ButtonEditPainter());
            Add("DateEdit", typeof(DateEdit), typeof(RepositoryItemDateEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter());
            Add("TimeEdit", typeof(TimeEdit), typeof(RepositoryItemTimeEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter());
            Add("MemoExEdit", typeof(MemoExEdit), typeof(RepositoryItemMemoExEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter());
            Add("ColorEdit", typeof(ColorEdit), typeof(RepositoryItemColorEdit), typeof(ButtonEditViewInfo), new ColorEditPainter());
            Add("ColorPickEdit", typeof(ColorPickEdit), typeof(RepositoryItemColorPickEdit), typeof(ButtonEditViewInfo), new ColorEditPainter());
            Add("GridLookUpEdit", typeof(GridLookUpEdit), typeof(RepositoryItemGridLookUpEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter());
            Add("SearchLookUpEdit", typeof(SearchLookUpEdit), typeof(RepositoryItemSearchLookUpEdit), typeof(ButtonEditViewInfo), new ButtonEditPainter());
            Add("CheckEdit", typeof(CheckEdit), typeof(RepositoryItemCheckEdit), typeof(BaseEditViewInfo), new CheckEditPainter());
            Add("PictureEdit", typeof(PictureEdit), typeof(RepositoryItemPictureEdit), typeof(BaseEditViewInfo), new PictureEditPainter());
            Add("ProgressBarControl", typeof(ProgressBarControl), typeof(RepositoryItemProgressBar), typeof(BaseEditViewInfo), new ProgressBarPainter());
            Add("MarqueeProgressBarControl", typeof(MarqueeProgressBarControl), typeof(RepositoryItemMarqueeProgressBar), typeof(BaseEditViewInfo), new ProgressBarPainter());
            Add("TrackBarControl", typeof(TrackBarControl), typeof(RepositoryItemTrackBar), typeof(BaseEditViewInfo), new TextEditPainter());
            Add("RangeTrackBarControl", typeof(RangeTrackBarControl), typeof(RepositoryItemRangeTrackBar), typeof(BaseEditViewInfo), new TextEditPainter());
        }

        void Add(string name, Type edit, Type item, Type viewInfo, BaseEditPainter painter)
        {
            Editors.Add(new EditorClassInfo(name, edit, item, viewInfo, painter, true, null));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class UserRepositoryItemAttribute : Attribute
    {
        public UserRepositoryItemAttribute(string registerMethodName) { }
    }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    /// <summary>Where and what an editor draws: bounds, content rectangle, value, text and appearance.</summary>
    public class BaseEditViewInfo
    {
        public BaseEditViewInfo(RepositoryItem item)
        {
            Item = item;
            Appearance = new AppearanceObject();
        }

        public RepositoryItem Item { get; }
        public AppearanceObject Appearance { get; }
        public Rectangle Bounds { get; set; }
        public Rectangle ContentRect { get; set; }
        public object EditValue { get; set; }
        public string DisplayText { get; set; } = "";

        /// <summary>Lays the editor out in bounds for a value, with the palette under the item's appearance.</summary>
        public virtual void Calc(Rectangle bounds, object value)
        {
            Bounds = bounds;
            EditValue = value;
            DisplayText = Item.GetDisplayText(value);
            AppearanceObject a = Item.Appearance;
            Appearance.BackColor = a.Options.UseBackColor && !a.BackColor.IsEmpty ? a.BackColor : SkinPalette.EditBack;
            Appearance.ForeColor = a.Options.UseForeColor && !a.ForeColor.IsEmpty ? a.ForeColor : SkinPalette.Fore;
            Appearance.Font = a.HasFont ? a.Font : Control.DefaultFont;
            Appearance.TextOptions.HAlignment = a.TextOptions.HAlignment;
            Appearance.TextOptions.VAlignment = a.TextOptions.VAlignment;
            Appearance.TextOptions.WordWrap = a.TextOptions.WordWrap;
            int border = Item.BorderStyle == BorderStyles.NoBorder ? 0 : 1;
            ContentRect = Rectangle.Inflate(bounds, -border - 1, -border);
        }
    }

    public class TextEditViewInfo : BaseEditViewInfo
    {
        public TextEditViewInfo(RepositoryItem item) : base(item) { }
    }

    /// <summary>Adds the visible buttons; a handler may remove some before they are drawn.</summary>
    public class ButtonEditViewInfo : TextEditViewInfo
    {
        public ButtonEditViewInfo(RepositoryItem item) : base(item) { }

        public EditorButtonObjectCollection RightButtons { get; } = new EditorButtonObjectCollection();

        /// <summary>Button kinds that the editor's native control already shows (not drawn again).</summary>
        internal ButtonPredefines[] NativeButtons { get; set; }
        public EditorButtonObjectCollection LeftButtons { get; } = new EditorButtonObjectCollection();

        /// <summary>Rectangles of the buttons as last drawn.</summary>
        public System.Collections.Generic.Dictionary<EditorButton, Rectangle> ButtonBounds { get; } = new System.Collections.Generic.Dictionary<EditorButton, Rectangle>();

        public override void Calc(Rectangle bounds, object value)
        {
            base.Calc(bounds, value);
            content = ContentRect;
            RightButtons.Clear(); LeftButtons.Clear();
            if (Item is RepositoryItemButtonEdit be)
                foreach (EditorButton b in be.Buttons.Where(b => b.Visible && (NativeButtons == null || !NativeButtons.Contains(b.Kind))))
                    (b.IsLeft ? LeftButtons : RightButtons).Add(b);
            LayoutButtons();
        }

        Rectangle content;

        /// <summary>Places the buttons at the edges and shrinks the content rectangle to what is left.</summary>
        public void LayoutButtons()
        {
            ButtonBounds.Clear();
            Rectangle c = content;
            int h = c.Height;
            int right = c.Right;
            foreach (EditorButton b in RightButtons.Reverse())
            {
                int w = b.GetWidth(h);
                right -= w;
                ButtonBounds[b] = new Rectangle(right, c.Y, w, h);
            }
            int left = c.X;
            foreach (EditorButton b in LeftButtons)
            {
                int w = b.GetWidth(h);
                ButtonBounds[b] = new Rectangle(left, c.Y, w, h);
                left += w;
            }
            ContentRect = new Rectangle(left, c.Y, Math.Max(0, right - left), h);
        }

        public EditorButton ButtonAt(Point p)
        {
            foreach (var kv in ButtonBounds) if (kv.Value.Contains(p)) return kv.Key;
            return null;
        }
    }
}

namespace DevExpress.XtraEditors.Drawing
{
    public class ControlGraphicsInfoArgs
    {
        public ControlGraphicsInfoArgs(BaseEditViewInfo viewInfo, DXPaintEventArgs paintArgs)
        {
            ViewInfo = viewInfo; PaintArgs = paintArgs;
        }
        public BaseEditViewInfo ViewInfo { get; }
        public DXPaintEventArgs PaintArgs { get; }
        public Graphics Graphics => PaintArgs.Graphics;
    }

    /// <summary>Draws an editor from its view info: background, border and content.</summary>
    public class BaseEditPainter
    {
        public virtual void Draw(ControlGraphicsInfoArgs info)
        {
            BaseEditViewInfo vi = info.ViewInfo;
            Graphics g = info.Graphics;
            using (var b = new SolidBrush(vi.Appearance.BackColor)) g.FillRectangle(b, vi.Bounds);
            if (vi.Item.BorderStyle != BorderStyles.NoBorder)
                using (var p = new Pen(SkinPalette.Border)) g.DrawRectangle(p, vi.Bounds.X, vi.Bounds.Y, vi.Bounds.Width - 1, vi.Bounds.Height - 1);
            DrawContent(info);
        }

        protected virtual void DrawContent(ControlGraphicsInfoArgs info)
        {
            DrawString(info, info.ViewInfo.ContentRect, info.ViewInfo.DisplayText, info.ViewInfo.Appearance);
        }

        protected virtual void DrawString(ControlGraphicsInfoArgs info, Rectangle bounds, string text, AppearanceObject appearance)
        {
            using (var b = new SolidBrush(appearance.ForeColor))
            using (StringFormat f = appearance.TextOptions.ToStringFormat())
                info.Graphics.DrawString(text ?? "", appearance.Font, b, bounds, f);
        }
    }

    public class TextEditPainter : BaseEditPainter { }

    public class ButtonEditPainter : TextEditPainter
    {
        protected override void DrawContent(ControlGraphicsInfoArgs info)
        {
            base.DrawContent(info);
            if (info.ViewInfo is ButtonEditViewInfo vi)
            {
                vi.LayoutButtons();
                foreach (var kv in vi.ButtonBounds)
                    kv.Key.Draw(info.Graphics, kv.Value, vi.Appearance.ForeColor, SkinPalette.Button, false);
            }
        }
    }

    internal class ColorEditPainter : ButtonEditPainter
    {
        protected override void DrawString(ControlGraphicsInfoArgs info, Rectangle bounds, string text, AppearanceObject appearance)
        {
            if (info.ViewInfo.EditValue is Color c)
            {
                var swatch = new Rectangle(bounds.X + 1, bounds.Y + 2, Math.Min(bounds.Height * 2, bounds.Width / 3), bounds.Height - 4);
                using (var b = new SolidBrush(c)) info.Graphics.FillRectangle(b, swatch);
                bounds = Rectangle.FromLTRB(swatch.Right + 4, bounds.Y, bounds.Right, bounds.Bottom);
            }
            base.DrawString(info, bounds, text, appearance);
        }
    }

    internal class CheckEditPainter : BaseEditPainter
    {
        protected override void DrawContent(ControlGraphicsInfoArgs info)
        {
            BaseEditViewInfo vi = info.ViewInfo;
            Rectangle c = vi.ContentRect;
            int s = Math.Min(13, c.Height);
            var box = new Rectangle(c.X + 1, c.Y + (c.Height - s) / 2, s, s);
            if (vi.Item is RepositoryItemCheckEdit ce && ce.GlyphAlignment == HorzAlignment.Center) box.X = c.X + (c.Width - s) / 2;
            bool on = vi.EditValue is bool b ? b : string.Equals(vi.EditValue?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            CheckBoxRenderer.DrawCheckBox(info.Graphics, box.Location, on ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);
            string caption = (vi.Item as RepositoryItemCheckEdit)?.Caption;
            if (!string.IsNullOrEmpty(caption))
                DrawString(info, Rectangle.FromLTRB(box.Right + 4, c.Y, c.Right, c.Bottom), caption, vi.Appearance);
        }
    }

    internal class PictureEditPainter : BaseEditPainter
    {
        protected override void DrawContent(ControlGraphicsInfoArgs info)
        {
            if (info.ViewInfo.EditValue is Image img) info.Graphics.DrawImage(img, info.ViewInfo.ContentRect);
        }
    }

    internal class ProgressBarPainter : BaseEditPainter
    {
        protected override void DrawContent(ControlGraphicsInfoArgs info)
        {
            BaseEditViewInfo vi = info.ViewInfo;
            var item = vi.Item as RepositoryItemBaseProgressBar;
            double v = 0;
            try { v = Convert.ToDouble(vi.EditValue ?? 0); } catch (Exception) { }
            int max = item?.Maximum ?? 100, min = item?.Minimum ?? 0;
            double frac = max > min ? Math.Max(0, Math.Min(1, (v - min) / (max - min))) : 0;
            Rectangle c = vi.ContentRect;
            using (var b = new SolidBrush(SkinPalette.Highlight)) info.Graphics.FillRectangle(b, c.X, c.Y, (int)(c.Width * frac), c.Height);
            if (item is RepositoryItemProgressBar pb && pb.ShowTitle)
                DrawString(info, c, pb.PercentView ? (int)(frac * 100) + "%" : v.ToString(), vi.Appearance);
        }
    }
}
