// Stand-in for DevExpress WinForms controls: LabelControl, a Label that draws its own (optionally HTML-tagged) text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public class LabelControlImageOptions
    {
        internal event EventHandler Changed;
        Image image;
        public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleLeft;
    }

    /// <summary>
    /// Label drawn by hand: appearance colours/font/alignment, an image beside the text, and with
    /// AllowHtmlString the tags &lt;b&gt;, &lt;i&gt;, &lt;u&gt;, &lt;br&gt;, &lt;color&gt; and &lt;href&gt; (links raise HyperlinkClick).
    /// </summary>
    public class LabelControl : Label
    {
        LabelAutoSizeMode autoSizeMode;
        bool allowHtml;
        readonly List<KeyValuePair<RectangleF, string>> links = new List<KeyValuePair<RectangleF, string>>();
        ToolTipController toolTipController;
        string toolTip = "";
        SuperToolTip superTip;

        public LabelControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            base.BackColor = Color.Transparent;
            base.ForeColor = SkinPalette.Fore;
            AutoSize = true;
            Appearance.Changed += (s, e) => { Appearance.ApplyTo(this); FitSize(); Invalidate(); };
            ImageOptions.Changed += (s, e) => { FitSize(); Invalidate(); };
        }

        public event HyperlinkClickEventHandler HyperlinkClick;

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public LabelControlImageOptions ImageOptions { get; } = new LabelControlImageOptions();
        public ImageAlignToText ImageAlignToText { get; set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public DefaultBoolean AllowGlyphSkinning { get; set; }
        public DefaultBoolean AllowHtmlTextInToolTip { get; set; }
        public ToolTipIconType ToolTipIconType { get; set; }
        public new BorderStyles BorderStyle { get; set; }

        public bool AllowHtmlString { get => allowHtml; set { allowHtml = value; FitSize(); Invalidate(); } }

        public LabelAutoSizeMode AutoSizeMode
        {
            get => autoSizeMode;
            set { autoSizeMode = value; AutoSize = value == LabelAutoSizeMode.Default || value == LabelAutoSizeMode.Horizontal; FitSize(); }
        }

        public ToolTipController ToolTipController { get => toolTipController; set { toolTipController = value; UpdateToolTip(); } }
        public string ToolTip { get => toolTip; set { toolTip = value ?? ""; UpdateToolTip(); } }
        public SuperToolTip SuperTip { get => superTip; set { superTip = value; UpdateToolTip(); } }

        void UpdateToolTip()
        {
            ToolTipController c = toolTipController ?? DefaultToolTipController.Shared;
            if (superTip != null) c.SetSuperTip(this, superTip); else c.SetToolTip(this, toolTip);
        }

        Image Image => ImageOptions.Image ?? (Appearance.Options.UseImage ? Appearance.Image : null);

        bool Wraps => autoSizeMode == LabelAutoSizeMode.Vertical || (autoSizeMode == LabelAutoSizeMode.None && Appearance.TextOptions.WordWrap == WordWrap.Wrap);

        List<HtmlText.Run> Runs() { return allowHtml ? HtmlText.Parse(Text ?? "") : new List<HtmlText.Run>(PlainRuns(Text ?? "")); }

        static IEnumerable<HtmlText.Run> PlainRuns(string text)
        {
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) yield return new HtmlText.Run { LineBreak = true };
                yield return new HtmlText.Run { Text = lines[i] };
            }
        }

        Rectangle ImageBounds(Rectangle client, out Rectangle textArea)
        {
            textArea = client;
            Image img = Image;
            if (img == null) return Rectangle.Empty;
            Size s = img.Size;
            switch (ImageAlignToText)
            {
                case ImageAlignToText.TopLeft: case ImageAlignToText.TopCenter: case ImageAlignToText.TopRight:
                    textArea = Rectangle.FromLTRB(client.X, client.Y + s.Height + 2, client.Right, client.Bottom);
                    return new Rectangle(client.X + (client.Width - s.Width) / 2, client.Y, s.Width, s.Height);
                case ImageAlignToText.BottomLeft: case ImageAlignToText.BottomCenter: case ImageAlignToText.BottomRight:
                    textArea = Rectangle.FromLTRB(client.X, client.Y, client.Right, client.Bottom - s.Height - 2);
                    return new Rectangle(client.X + (client.Width - s.Width) / 2, client.Bottom - s.Height, s.Width, s.Height);
                case ImageAlignToText.None:
                    textArea = client;
                    return new Rectangle(client.X, client.Y + (client.Height - s.Height) / 2, s.Width, s.Height);
                default:
                    textArea = Rectangle.FromLTRB(client.X + s.Width + 4, client.Y, client.Right, client.Bottom);
                    int y = ImageAlignToText == ImageAlignToText.LeftTop ? client.Y : client.Y + (client.Height - s.Height) / 2;
                    return new Rectangle(client.X, y, s.Width, s.Height);
            }
        }

        /// <summary>Lays the runs out word by word; returns the size used and, when drawing, draws them.</summary>
        SizeF Flow(Graphics g, RectangleF area, bool draw)
        {
            if (draw) links.Clear();
            float x = 0, y = 0, lineH = Font.Height, maxW = 0;
            var line = new List<(string text, Font font, Color color, string link, float x, float w)>();
            var fonts = new Dictionary<FontStyle, Font>();
            Font FontOf(FontStyle st) { if (!fonts.TryGetValue(st, out Font f)) fonts[st] = f = st == Font.Style ? Font : new Font(Font, st); return f; }
            StringFormat sf = StringFormat.GenericTypographic;
            sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            float lineTop = 0;
            var lines = new List<(List<(string text, Font font, Color color, string link, float x, float w)> items, float top, float width)>();
            void EndLine()
            {
                lines.Add((new List<(string, Font, Color, string, float, float)>(line), lineTop, x));
                maxW = Math.Max(maxW, x);
                line.Clear(); x = 0; lineTop += lineH; lineH = Font.Height;
            }
            foreach (HtmlText.Run r in Runs())
            {
                if (r.LineBreak) { EndLine(); continue; }
                Font f = FontOf(r.Style | Font.Style | (r.Link != null ? FontStyle.Underline : 0));
                Color c = r.Link != null ? SkinPalette.Highlight : r.Color.IsEmpty ? ForeColor : r.Color;
                foreach (Match m in Regex.Matches(r.Text, @"\S+\s*|\s+"))
                {
                    float w = g.MeasureString(m.Value, f, PointF.Empty, sf).Width;
                    if (Wraps && x > 0 && x + w > area.Width) EndLine();
                    line.Add((m.Value, f, c, r.Link, x, w));
                    x += w;
                    lineH = Math.Max(lineH, f.Height);
                }
            }
            EndLine();
            float total = lineTop;
            if (draw)
            {
                StringFormat align = Appearance.TextOptions.ToStringFormat();
                float top = area.Y + (align.LineAlignment == StringAlignment.Center ? (area.Height - total) / 2 : align.LineAlignment == StringAlignment.Far ? area.Height - total : 0);
                if (AutoSize || autoSizeMode == LabelAutoSizeMode.Vertical) top = area.Y;
                foreach (var (items, lt, width) in lines)
                {
                    float left = area.X + (align.Alignment == StringAlignment.Center ? (area.Width - width) / 2 : align.Alignment == StringAlignment.Far ? area.Width - width : 0);
                    foreach (var it in items)
                    {
                        using (var b = new SolidBrush(Enabled ? it.color : Color.Gray))
                            g.DrawString(it.text, it.font, b, left + it.x, top + lt, sf);
                        if (it.link != null) links.Add(new KeyValuePair<RectangleF, string>(new RectangleF(left + it.x, top + lt, it.w, it.font.Height), it.link));
                    }
                }
            }
            foreach (Font f in fonts.Values) if (f != Font) f.Dispose();
            return new SizeF(maxW, total);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            using (var bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Rectangle img = ImageBounds(new Rectangle(0, 0, Width, Height), out Rectangle area);
                int width = autoSizeMode == LabelAutoSizeMode.Vertical ? Math.Max(1, area.Width - Padding.Horizontal) : int.MaxValue;
                SizeF s = Flow(g, new RectangleF(0, 0, width, int.MaxValue), false);
                int w = (int)Math.Ceiling(s.Width) + Padding.Horizontal + 1, h = (int)Math.Ceiling(s.Height) + Padding.Vertical;
                if (Image != null)
                {
                    bool vertical = ImageAlignToText >= ImageAlignToText.TopLeft;
                    w = vertical ? Math.Max(w, img.Width) : w + img.Width + 4;
                    h = vertical ? h + img.Height + 2 : Math.Max(h, img.Height);
                }
                return new Size(autoSizeMode == LabelAutoSizeMode.Vertical ? Width : w, h);
            }
        }

        void FitSize()
        {
            if (autoSizeMode == LabelAutoSizeMode.Vertical && IsHandleCreated) Height = GetPreferredSize(Size.Empty).Height;
        }

        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); FitSize(); }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); FitSize(); Invalidate(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitSize(); }
        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); if (autoSizeMode == LabelAutoSizeMode.Vertical) BeginInvokeFit(); }

        void BeginInvokeFit()
        {
            if (!IsHandleCreated) return;
            int h = GetPreferredSize(Size.Empty).Height;
            if (h != Height) BeginInvoke((Action)FitSize);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Appearance.Options.UseBackColor && !Appearance.BackColor.IsEmpty)
                using (var b = new SolidBrush(Appearance.BackColor)) e.Graphics.FillRectangle(b, ClientRectangle);
            Rectangle client = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
            Rectangle img = ImageBounds(client, out Rectangle area);
            if (Image != null) e.Graphics.DrawImage(Image, img);
            Flow(e.Graphics, area, true);
            if (BorderStyle != BorderStyles.NoBorder && BorderStyle != BorderStyles.Default)
                using (var p = new Pen(SkinPalette.Border)) e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool over = links.Exists(l => l.Key.Contains(e.Location));
            Cursor = over ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            foreach (var l in links)
                if (l.Key.Contains(e.Location))
                {
                    var args = new HyperlinkClickEventArgs { Link = l.Value };
                    HyperlinkClick?.Invoke(this, args);
                    toolTipController?.RaiseHyperlinkClick(this, args);
                    return;
                }
        }
    }
}
