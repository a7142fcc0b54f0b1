// Stand-in for ScintillaNET's Scintilla editor: a RichTextBox with its text, lines, caret, zoom and events; styles keep their settings and the default style is applied, without syntax colouring.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ScintillaNET
{
    public enum Lexer { Null, Python, Cpp, Matlab, Markdown }

    public enum WrapMode { None, Word }

    public enum WhitespaceMode { Invisible }

    public class UpdateUIEventArgs : EventArgs { }

    public class Style
    {
        public const int Default = 32, LineNumber = 33;

        public static class Python
        {
            public const int CommentLine = 1, Number = 2, String = 3, Character = 4, Word = 5, Triple = 6, TripleDouble = 7,
                ClassName = 8, DefName = 9, Operator = 10, CommentBlock = 12, StringEol = 13, Word2 = 14, Decorator = 15;
        }

        public static class Cpp
        {
            public const int Comment = 1, CommentLine = 2, Number = 4, Word = 5, String = 6, Character = 7, Operator = 10,
                StringEol = 12, Word2 = 16, GlobalClass = 19;
        }

        public string Font { get; set; } = "Consolas";
        public int Size { get; set; } = 10;
        public Color BackColor { get; set; } = Color.White;
        public Color ForeColor { get; set; } = Color.Black;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool FillLine { get; set; }
        public bool Visible { get; set; } = true;

        internal void CopyFrom(Style s)
        {
            Font = s.Font; Size = s.Size; BackColor = s.BackColor; ForeColor = s.ForeColor;
            Bold = s.Bold; Italic = s.Italic; FillLine = s.FillLine; Visible = s.Visible;
        }
    }

    public class Margin
    {
        public int Width { get; set; }
    }

    public class Line
    {
        readonly Scintilla owner;
        readonly int index;
        internal Line(Scintilla owner, int index) { this.owner = owner; this.index = index; }

        /// <summary>Characters of the line, its line break included.</summary>
        public int Length => owner.Lines.LineText(index).Length + (index < owner.Lines.Count - 1 ? 1 : 0);

        /// <summary>Display lines the line takes when wrapped.</summary>
        public int WrapCount
        {
            get
            {
                int width = owner.ClientSize.Width;
                if (!owner.WordWrap || width <= 0)
                    return 1;
                return Math.Max(1, (int)Math.Ceiling(owner.TextWidth(Style.Default, owner.Lines.LineText(index)) / (double)width));
            }
        }
    }

    public class LineCollection : IEnumerable<Line>
    {
        readonly Scintilla owner;
        internal LineCollection(Scintilla owner) { this.owner = owner; }
        internal string LineText(int i) => owner.TextLines[i];
        public int Count => owner.TextLines.Length;
        // An index past either end is taken as the first or last line, as the editor control reads one past the last.
        public Line this[int index] => new Line(owner, Math.Max(0, Math.Min(index, Count - 1)));
        public IEnumerator<Line> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Scintilla : RichTextBox
    {
        readonly Style[] styles = Enumerable.Range(0, 256).Select(_ => new Style()).ToArray();
        int zoom, xOffset;
        string[] textLines;

        public Scintilla()
        {
            Multiline = true;
            AcceptsTab = true;
            DetectUrls = false;
            Lines = new LineCollection(this);
            Margins = Enumerable.Range(0, 5).Select(_ => new Margin()).ToArray();
            SelectionChanged += (s, e) => UpdateUI?.Invoke(this, new UpdateUIEventArgs());
            VScroll += (s, e) => UpdateUI?.Invoke(this, new UpdateUIEventArgs());
            HScroll += (s, e) => UpdateUI?.Invoke(this, new UpdateUIEventArgs());
            StyleClearAll();
        }

        public event EventHandler<UpdateUIEventArgs> UpdateUI;
        public event EventHandler<EventArgs> ZoomChanged;

        internal string[] TextLines => textLines ?? (textLines = base.Lines.Length == 0 ? new[] { "" } : base.Lines);

        protected override void OnTextChanged(EventArgs e)
        {
            textLines = null;
            base.OnTextChanged(e);
        }

        public new LineCollection Lines { get; }
        public Style[] Styles => styles;
        public Margin[] Margins { get; }
        public Lexer Lexer { get; set; }
        public WhitespaceMode ViewWhitespace { get; set; }
        public int WhitespaceSize { get; set; }
        public Color CaretForeColor { get; set; }

        public WrapMode WrapMode
        {
            get => WordWrap ? WrapMode.Word : WrapMode.None;
            set => WordWrap = value != WrapMode.None;
        }

        public bool VScrollBar
        {
            get => (ScrollBars & RichTextBoxScrollBars.Vertical) != 0;
            set => ScrollBars = value ? ScrollBars | RichTextBoxScrollBars.ForcedVertical : ScrollBars & ~RichTextBoxScrollBars.ForcedVertical;
        }

        public bool HScrollBar
        {
            get => (ScrollBars & RichTextBoxScrollBars.Horizontal) != 0;
            set => ScrollBars = value ? ScrollBars | RichTextBoxScrollBars.ForcedHorizontal : ScrollBars & ~RichTextBoxScrollBars.ForcedHorizontal;
        }

        public int CurrentPosition => SelectionStart;
        public int CurrentLine => GetLineFromCharIndex(SelectionStart);
        public int GetColumn(int position) => position - GetFirstCharIndexFromLine(GetLineFromCharIndex(position));

        public void InsertText(int position, string text)
        {
            Select(position, 0);
            SelectedText = text;
        }

        int LineHeight => Math.Max(1, Font.Height);
        public int LinesOnScreen => Math.Max(1, ClientSize.Height / LineHeight);

        /// <summary>The top line in view; set, it brings that line into view.</summary>
        public int FirstVisibleLine
        {
            get => GetLineFromCharIndex(GetCharIndexFromPosition(new Point(1, 1)));
            set
            {
                if (value == FirstVisibleLine || TextLength == 0)
                    return;
                int line = Math.Max(0, Math.Min(value, Lines.Count - 1));
                // Going down, the caret goes to the last line in view so that the wanted one ends up at the top.
                int target = line > FirstVisibleLine ? Math.Min(Lines.Count - 1, line + LinesOnScreen - 1) : line;
                Select(GetFirstCharIndexFromLine(target), 0);
                ScrollToCaret();
            }
        }

        /// <summary>Horizontal scroll position in pixels, kept for the caller's scroll bar.</summary>
        public int XOffset
        {
            get => xOffset;
            set => xOffset = Math.Max(0, value);
        }

        /// <summary>Points added to every font size.</summary>
        public int Zoom
        {
            get => zoom;
            set
            {
                if (zoom == value)
                    return;
                zoom = value;
                ApplyDefaultStyle();
                ZoomChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if ((ModifierKeys & Keys.Control) != 0)
                Zoom = Math.Max(-10, Math.Min(20, zoom + Math.Sign(e.Delta)));
            else
                base.OnMouseWheel(e);
        }

        public int TextWidth(int style, string text)
        {
            using (var font = StyleFont(styles[style]))
                return TextRenderer.MeasureText(text, font, Size.Empty, TextFormatFlags.NoPadding).Width;
        }

        Font StyleFont(Style s) =>
            new Font(s.Font, Math.Max(1, s.Size + zoom), (s.Bold ? FontStyle.Bold : 0) | (s.Italic ? FontStyle.Italic : 0));

        public void StyleResetDefault() => styles[Style.Default].CopyFrom(new Style());

        public void StyleClearAll()
        {
            foreach (var s in styles)
                if (s != styles[Style.Default])
                    s.CopyFrom(styles[Style.Default]);
            ApplyDefaultStyle();
        }

        void ApplyDefaultStyle()
        {
            var d = styles[Style.Default];
            Font = StyleFont(d);
            BackColor = d.BackColor;
            ForeColor = d.ForeColor;
        }

        // Lexer settings have nothing to colour in this stand-in.
        public void SetProperty(string name, string value) { }
        public void SetKeywords(int set, string keywords) { }
        public void SetSelectionBackColor(bool use, Color color) { }
    }
}
