/*
 * Wraps a Scintilla editor in a DevExpress user control and replaces Scintilla's own scrollbars
 * with the designer's DevExpress bars, keeping the two in step. Scrolling a bar moves the editor,
 * and each editor UI update moves the bars back. Text, size and zoom changes recompute the bar
 * ranges and the line-number margin. Edits set a dirty flag that adds an asterisk to the caption
 * of the owning dock panel or tab page. Ctrl+S is turned into a SaveRequest event. Styling is
 * rebuilt from scratch each time the lexer is assigned.
 */
using DevExpress.XtraEditors;
using ScintillaNET;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mice.Controls
{
    /// <remarks>
    /// CodeEditorControl is a class that enables the user to view and modify code.
    /// It wraps a ScintillaNET editor.
    /// </remarks>
    internal partial class CodeEditorControl : XtraUserControl
    {
        // global properties
        Scintilla scintilla;
        /// <summary>
        /// Raised from the key handler on Ctrl+S; the Ctrl+S keystroke itself is swallowed so
        /// Scintilla never sees it.
        /// </summary>
        public event EventHandler SaveRequest;
        /// <summary>
        /// Raised only when Changed goes from false to true and a dock panel or tab page is
        /// attached.
        /// </summary>
        public event EventHandler Modified;
        /// <summary>
        /// Owner whose caption mirrors Title, with an asterisk appended while the content is marked
        /// changed.
        /// </summary>
        public DevExpress.XtraBars.Docking.DockPanel ParentDockPanel { get; set; }
        public DevExpress.XtraTab.XtraTabPage ParentTabPage { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// Caption text without the dirty marker; the asterisk is added only when it is written to
        /// the owner's caption.
        /// </summary>
        string title = "No Name";

        public string Title
        {
            get { return title; }
            // Writes the new title to both the dock panel and the tab page if they are set,
            // suffixing "*" when changed is true, so renaming keeps the dirty marker.
            set
            {
                title = value;
                if (ParentDockPanel != null)
                {
                    if (!changed)
                        ParentDockPanel.Text = Title;
                    else if (changed)
                        ParentDockPanel.Text = Title + "*";
                }
                if (ParentTabPage != null)
                {
                    if (!changed)
                        ParentTabPage.Text = Title;
                    else if (changed)
                        ParentTabPage.Text = Title + "*";
                }
            }
        }

        /// <summary>
        /// Starts as true, so edits made before the first SetUnchanged never raise Modified,
        /// because the setter only reacts to a false-to-true transition.
        /// </summary>
        bool changed = true;

        public bool Changed
        {
            get { return changed; }
            // Acts only on real transitions: false to true adds the asterisk and raises Modified,
            // true to false removes it, and setting the same value again only stores it. When both
            // owners are set, only the dock panel caption is updated here.
            set
            {
                if (ParentDockPanel != null)
                {
                    if (!changed & value)
                    {
                        ParentDockPanel.Text = Title + "*";
                        Modified?.Invoke(this, EventArgs.Empty);
                    }
                    else if (changed & !value)
                    {
                        ParentDockPanel.Text = Title;
                    }
                }
                else if (ParentTabPage != null)
                {
                    if (!changed & value)
                    {
                        ParentTabPage.Text = Title + "*";
                        Modified?.Invoke(this, EventArgs.Empty);
                    }
                    else if (changed & !value)
                    {
                        ParentTabPage.Text = Title;
                    }
                }
                // Stored last so the comparisons above still see the previous value.
                changed = value;
            }
        }


        /// <summary>
        /// Pixel width used for the horizontal bar range; starts at 2000 and is only ever raised,
        /// by Scintilla_UpdateUI, when a visible line is wider.
        /// </summary>
        int scrollWidth = 2000;
        /// <summary>
        /// Pixel width of one '9' in the default style; 8 is used only until the constructor
        /// measures the real font, and zooming re-measures it.
        /// </summary>
        int charWidth = 8;
        /// <summary>
        /// Digit count of the line count that the line-number margin was last sized for; 0 ensures
        /// the first text change sizes the margin.
        /// </summary>
        int maxLineNumberCharLength = 0;
        /// <summary>
        /// Default lexer applied by the constructor's SetupStyle call.
        /// </summary>
        Lexer lexer = Lexer.Python;

        public Lexer Lexer
        {
            get { return lexer; }
            // Reassigning the lexer reruns SetupStyle, which resets every style before applying
            // the new lexer's colors.
            set { lexer = value; SetupStyle(); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CodeEditorControl()
        {
            InitializeComponent();

            // SetupStyle runs before the control is added, so the first paint already uses the
            // dark theme and the native scrollbars are already off.
            scintilla = new Scintilla();
            SetupStyle();
            this.Controls.Add(scintilla);
            scintilla.Location = new Point(0, 0);
            // Leaves room for the 17-pixel vertical bar on the right; the 34 subtracted from the
            // height covers the 17-pixel horizontal bar plus the status row holding the line and
            // zoom labels.
            scintilla.Width = this.Width - 17;
            scintilla.Height = this.Height - 34;
            scintilla.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            scintilla.TextChanged += Scintilla_TextChanged;
            scintilla.SizeChanged += Scintilla_SizeChanged;
            scintilla.ZoomChanged += Scintilla_ZoomChanged;
            scintilla.UpdateUI += Scintilla_UpdateUI;
            scintilla.KeyDown += Scintilla_KeyDown;
            vScrollBar.ValueChanged += VScrollBar_ValueChanged;
            hScrollBar.ValueChanged += HScrollBar_ValueChanged;

            // Measured after SetupStyle so the width reflects the Consolas 10 default style rather
            // than Scintilla's initial font.
            charWidth = scintilla.TextWidth(0, new string('9', 1));
        }

        /// <summary>
        /// Enables word wrap mode
        /// </summary>
        public void WordWrapOn()
        {
            scintilla.WrapMode = WrapMode.Word;
        }

        /// <summary>
        /// Disables word wrap mode
        /// </summary>
        public void WordWrapOff()
        {
            scintilla.WrapMode = WrapMode.None;
        }

        internal void InsertText(string text)
        {
            // Inserts at the caret without moving the selection; the edit raises TextChanged, so
            // the content becomes marked as changed.
            scintilla.InsertText(scintilla.CurrentPosition, text);
        }

        public string Text
        {
            // Reads and writes the Scintilla buffer, not the user control's own text.
            get { return scintilla.Text; }
            set { scintilla.Text = value; }
        }

        internal void SetUnchanged()
        {
            // Clears the dirty flag and the caption asterisk; a later edit sets it again and
            // raises Modified.
            Changed = false;
        }

        private void Scintilla_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Control modifier is tested, so Ctrl+Shift+S and Ctrl+Alt+S also request a
            // save.
            if (e.Control && e.KeyCode == Keys.S)
            {
                e.Handled = true;
                // SuppressKeyPress stops the following character message, so no control character
                // is inserted into the text.
                e.SuppressKeyPress = true;
                if (SaveRequest != null)
                    SaveRequest(this, EventArgs.Empty);
            }
        }

        private void HScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // The horizontal bar value is a pixel offset, which matches Scintilla's XOffset
            // directly.
            scintilla.XOffset = hScrollBar.Value;
        }

        private void Scintilla_UpdateUI(object sender, UpdateUIEventArgs e)
        {
            // The equality checks stop a feedback loop: setting a bar value raises its
            // ValueChanged handler, which writes back to Scintilla and would trigger another
            // update.
            if (vScrollBar.Value != scintilla.FirstVisibleLine)
                vScrollBar.Value = scintilla.FirstVisibleLine;
            if (hScrollBar.Value != scintilla.XOffset)
                hScrollBar.Value = scintilla.XOffset;
            // Scans only the lines on screen and widens scrollWidth when one of them is longer.
            // For example, a 300-character line at 8 pixels per character gives 2400 > 2000, so
            // the range becomes 2400 plus the control width (3186 at the designer width of 786),
            // with a page step of 20 percent, 637.
            for (int i = scintilla.FirstVisibleLine; i < scintilla.FirstVisibleLine + scintilla.LinesOnScreen; i++)
            {
                // Length counts characters, so the estimate assumes every glyph is as wide as the
                // measured '9'.
                if (scintilla.Lines[i].Length * charWidth > scrollWidth)
                {
                    scrollWidth = scintilla.Lines[i].Length * charWidth;
                    hScrollBar.BeginUpdate();
                    hScrollBar.Maximum = scrollWidth + this.Width;
                    hScrollBar.Value = scintilla.XOffset;
                    hScrollBar.LargeChange = (int)(hScrollBar.Maximum * 0.2);
                    hScrollBar.EndUpdate();
                }
            }
            // Scintilla lines and columns are zero-based; one is added to each so the label reads
            // "Ln 1, Col 1" at the start of the document.
            lineLabel.Text = "Ln " + (scintilla.CurrentLine + 1).ToString() + ", Col " + (scintilla.GetColumn(scintilla.CurrentPosition) + 1);
        }

        private void Scintilla_ZoomChanged(object sender, EventArgs e)
        {
            vScrollBar.BeginUpdate();
            vScrollBar.Value = scintilla.FirstVisibleLine;
            // Zooming changes how many lines fit on screen, so the vertical page step is
            // refreshed.
            vScrollBar.LargeChange = scintilla.LinesOnScreen;
            vScrollBar.EndUpdate();
            // Glyph width scales with zoom, so it is re-measured before the horizontal range is
            // rebuilt; scrollWidth itself is left unchanged.
            charWidth = scintilla.TextWidth(0, new string('9', 1));
            hScrollBar.BeginUpdate();
            hScrollBar.Maximum = scrollWidth + this.Width;
            hScrollBar.Value = scintilla.XOffset;
            hScrollBar.LargeChange = (int)(hScrollBar.Maximum * 0.2);
            hScrollBar.EndUpdate();
            // Shows the zoom value multiplied by 100, so a Zoom of 2 reads "Zoom 200%"; the label
            // is hidden again when Zoom returns to 0.
            zoomTextControl.Text = "Zoom " + (scintilla.Zoom * 100).ToString() + "%";
            zoomTextControl.Visible = (scintilla.Zoom != 0);
        }

        private void Scintilla_SizeChanged(object sender, EventArgs e)
        {
            // Resizing changes LinesOnScreen and the control width, both of which feed the bar
            // page sizes and the horizontal maximum.
            vScrollBar.BeginUpdate();
            vScrollBar.Value = scintilla.FirstVisibleLine;
            vScrollBar.LargeChange = scintilla.LinesOnScreen;
            vScrollBar.EndUpdate();
            hScrollBar.BeginUpdate();
            // The control width is added to scrollWidth, so the range grows with the window as
            // well as with line length.
            hScrollBar.Maximum = scrollWidth + this.Width;                   
            hScrollBar.Value = scintilla.XOffset;
            hScrollBar.LargeChange = (int)(hScrollBar.Maximum * 0.2);
            hScrollBar.EndUpdate();
        }

        private void VScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // The vertical bar counts lines, so its value maps directly to the first visible line.
            scintilla.FirstVisibleLine = vScrollBar.Value;
        }

        private void Scintilla_TextChanged(object sender, EventArgs e)
        {
            vScrollBar.BeginUpdate();
            // The vertical range is the total line count, and the page step is the number of lines
            // visible.
            vScrollBar.Maximum = scintilla.Lines.Count;
            vScrollBar.Value = scintilla.FirstVisibleLine;
            vScrollBar.LargeChange = scintilla.LinesOnScreen;
            vScrollBar.EndUpdate();
            hScrollBar.BeginUpdate();
            hScrollBar.Maximum = scrollWidth + this.Width;
            hScrollBar.Value = scintilla.XOffset;
            hScrollBar.LargeChange = (int)(hScrollBar.Maximum * 0.2);
            hScrollBar.EndUpdate();
            // Number of decimal digits in the line count; the margin is recomputed only when this
            // changes. For example, going from 99 to 100 lines changes it from 2 to 3.
            var maxLineNumberCharLength2 = scintilla.Lines.Count.ToString().Length;
            if (maxLineNumberCharLength2 != maxLineNumberCharLength)
            {
                // Calculate the width required to display the last line number and include some padding for the right side
                const int numberPadding = 2;
                // Sizes the margin for one digit more than needed, measured in the line-number
                // style. With 100 lines it measures "9999" and then adds 2 pixels.
                scintilla.Margins[0].Width = scintilla.TextWidth(Style.LineNumber, new string('9', maxLineNumberCharLength2 + 1)) + numberPadding;
                maxLineNumberCharLength = maxLineNumberCharLength2;
            }
            // Every text change, including ones made through Text or InsertText, marks the content
            // as changed.
            Changed = true;
        }

        #region "Style Configuration and Helpers"

        // Configure the default style
        private void SetupStyle()
        {
            // Order matters: the defaults are reset, the default style is set, and StyleClearAll
            // then copies it into every style. The lexer colors must be applied afterwards, or
            // StyleClearAll would overwrite them.
            scintilla.StyleResetDefault();
            scintilla.Styles[Style.Default].Font = "Consolas";
            scintilla.Styles[Style.Default].Size = 10;
            scintilla.Styles[Style.Default].BackColor = Color.FromArgb(37, 37, 38);
            scintilla.Styles[Style.Default].ForeColor = Color.FromArgb(240, 240, 240);
            scintilla.BorderStyle = BorderStyle.None;
            // Scintilla's built-in scrollbars are turned off because the DevExpress bars stand in
            // for them.
            scintilla.VScrollBar = false;
            scintilla.HScrollBar = false;
            scintilla.StyleClearAll();
            scintilla.ViewWhitespace = WhitespaceMode.Invisible;
            scintilla.WhitespaceSize = 0;

            // Lexer-specific styling goes last so it overrides the values copied from the default
            // style.
            SetupLexer();
        }

        // Configure the lexer styles
        private void SetupLexer()
        {
            scintilla.Lexer = lexer;
            scintilla.SetProperty("tab.timmy.whinge.level", "1");

            // Margin 0 shows line numbers and starts at 16 pixels; Scintilla_TextChanged widens it
            // when the line-count digit count changes. Margin 1 is hidden.
            scintilla.Margins[0].Width = 16;
            scintilla.Margins[1].Width = 0;


            // Each branch styles only its own lexer; any other lexer receives just the common
            // settings at the end.
            if (lexer == Lexer.Python)
            {
                scintilla.SetProperty("fold", "1");

                // Comments
                scintilla.Styles[Style.Python.CommentLine].ForeColor = Color.FromArgb(0x66747B);
                scintilla.Styles[Style.Python.CommentLine].Italic = true;

                // Numbers, Strings and Characters
                scintilla.Styles[Style.Python.Number].ForeColor = Color.FromArgb(0xFFCD22);
                scintilla.Styles[Style.Python.String].ForeColor = Color.FromArgb(0xEC7600);
                scintilla.Styles[Style.Python.Character].ForeColor = Color.FromArgb(0xEC7600);

                // Keywords
                scintilla.Styles[Style.Python.Word].ForeColor = Color.FromArgb(0x93C763);
                scintilla.Styles[Style.Python.Word].Bold = true;

                // Triple-quoted strings
                scintilla.Styles[Style.Python.Triple].ForeColor = Color.FromArgb(0x66747B);
                scintilla.Styles[Style.Python.TripleDouble].ForeColor = Color.FromArgb(0x66747B);

                // Class and function names
                scintilla.Styles[Style.Python.ClassName].ForeColor = Color.FromArgb(0x678CB1);
                scintilla.Styles[Style.Python.ClassName].Bold = true;
                scintilla.Styles[Style.Python.DefName].ForeColor = Color.FromArgb(240, 240, 240);
                scintilla.Styles[Style.Python.DefName].Bold = true;

                // Operators                           
                scintilla.Styles[Style.Python.Operator].ForeColor = Color.FromArgb(0xE8E2B7);
                scintilla.Styles[Style.Python.Operator].Bold = true;

                // Comment blocks
                scintilla.Styles[Style.Python.CommentBlock].ForeColor = Color.FromArgb(0x66747B);
                scintilla.Styles[Style.Python.CommentBlock].Italic = true;

                // End of Line where string is not closed
                scintilla.Styles[Style.Python.StringEol].ForeColor = Color.FromArgb(0, 0, 0);
                scintilla.Styles[Style.Python.StringEol].BackColor = Color.FromArgb(224, 192, 224);
                scintilla.Styles[Style.Python.StringEol].FillLine = true;

                // Secondary keywords and decorators
                scintilla.Styles[Style.Python.Word2].ForeColor = Color.FromArgb(0x63C793);
                scintilla.Styles[Style.Python.Decorator].ForeColor = Color.FromArgb(0x93C763);

                // Line Number
                scintilla.Styles[33].BackColor = Color.FromArgb(45, 45, 48);
                scintilla.Styles[33].ForeColor = Color.FromArgb(0x3F4E49);

                scintilla.CaretForeColor = Color.FromArgb(240, 240, 240);
                scintilla.SetSelectionBackColor(true, Color.FromArgb(0x303A3B));

                // Fold Marks
                scintilla.Styles[39].ForeColor = Color.FromArgb(0x3F4E49);
                // The second assignment to style 39 overrides the first, so this color is the one
                // that takes effect.
                scintilla.Styles[39].ForeColor = Color.FromArgb(45, 45, 48);

                string keywords = @"False None True and as assert break class continue def del elif else except finally for from global if import in is lambda nonlocal not or pass raise return try while with yield";
                string keywords_cython = @"cdef cimport cpdef";
                // Keyword set 0 drives the Word style, so the Cython words get the same bold green
                // as the Python keywords.
                scintilla.SetKeywords(0, keywords + " " + keywords_cython);
            }

            if (lexer == Lexer.Cpp)
            {
                // Comments
                scintilla.Styles[Style.Cpp.CommentLine].ForeColor = Color.FromArgb(0x66747B);
                scintilla.Styles[Style.Cpp.CommentLine].Italic = true;

                // Numbers, Strings and Characters
                scintilla.Styles[Style.Cpp.Number].ForeColor = Color.FromArgb(0xFFCD22);
                scintilla.Styles[Style.Cpp.String].ForeColor = Color.FromArgb(0xEC7600);
                scintilla.Styles[Style.Cpp.Character].ForeColor = Color.FromArgb(0xEC7600);

                // Keywords
                scintilla.Styles[Style.Cpp.Word].ForeColor = Color.FromArgb(0x93C763);
                scintilla.Styles[Style.Cpp.Word].Bold = true;
                scintilla.Styles[Style.Cpp.GlobalClass].ForeColor = Color.FromArgb(0x678CB1);
                scintilla.Styles[Style.Cpp.GlobalClass].Bold = true;

                // Operators
                scintilla.Styles[Style.Cpp.Operator].ForeColor = Color.FromArgb(0xE8E2B7);
                scintilla.Styles[Style.Cpp.Operator].Bold = true;

                // Block comments
                scintilla.Styles[Style.Cpp.Comment].ForeColor = Color.FromArgb(0x66747B);
                scintilla.Styles[Style.Cpp.Comment].Italic = true;

                // End of Line where string is not closed
                scintilla.Styles[Style.Cpp.StringEol].ForeColor = Color.FromArgb(0, 0, 0);
                scintilla.Styles[Style.Cpp.StringEol].BackColor = Color.FromArgb(224, 192, 224);
                scintilla.Styles[Style.Cpp.StringEol].FillLine = true;

                // Secondary keywords
                scintilla.Styles[Style.Cpp.Word2].ForeColor = Color.FromArgb(0x63C793);
            }

            if (lexer == Lexer.Matlab)
            {
                // Command
                scintilla.Styles[2].ForeColor = Color.FromArgb(0x93C763);

                // Comments
                scintilla.Styles[1].ForeColor = Color.FromArgb(0x66747B);
                scintilla.Styles[1].Italic = true;

                // Numbers
                scintilla.Styles[3].ForeColor = Color.FromArgb(0xFFCD22);

                // Single-quoted string
                scintilla.Styles[5].ForeColor = Color.FromArgb(0xEC7600);

                // Double-quoted string
                scintilla.Styles[8].ForeColor = Color.FromArgb(0xEC7600);

                // Keywords
                scintilla.Styles[4].ForeColor = Color.FromArgb(0x93C763);
                scintilla.Styles[4].Bold = true;

                // Operators
                scintilla.Styles[6].ForeColor = Color.FromArgb(0xE8E2B7);
                scintilla.Styles[6].Bold = true;

                string keywords = @"break case catch classdef continue else elseif end for function global if otherwise parfor persistent return spmd switch try while";
                // Matlab words in this list are drawn with style 4, bold green.
                scintilla.SetKeywords(0, keywords);
            }

            // The numbered styles in this branch are Markdown lexer styles; the comments above
            // each group name what they cover.
            if (lexer == Lexer.Markdown)
            {
                scintilla.CaretForeColor = Color.FromArgb(240, 240, 240);
                scintilla.SetSelectionBackColor(true, Color.FromArgb(0x303A3B));

                // Headers
                scintilla.Styles[6].ForeColor = Color.Crimson;
                scintilla.Styles[6].Size = 11;
                scintilla.Styles[6].Bold = true;

                scintilla.Styles[7].ForeColor = Color.FromArgb(0xFFCD22);
                scintilla.Styles[7].Size = 11;
                scintilla.Styles[7].Bold = true;

                scintilla.Styles[8].ForeColor = Color.FromArgb(0xFFCD22);
                scintilla.Styles[8].Size = 11;
                scintilla.Styles[8].Bold = true;

                scintilla.Styles[9].ForeColor = Color.FromArgb(0xFFCD22);
                scintilla.Styles[9].Size = 11;
                scintilla.Styles[9].Bold = true;

                scintilla.Styles[10].ForeColor = Color.FromArgb(0xFFCD22);
                scintilla.Styles[10].Size = 11;
                scintilla.Styles[10].Bold = true;

                scintilla.Styles[11].ForeColor = Color.FromArgb(0xFFCD22);
                scintilla.Styles[11].Size = 11;
                scintilla.Styles[11].Bold = true;

                // Emphasis
                scintilla.Styles[4].Italic = true;
                scintilla.Styles[5].Italic = true;
                
                // Strong
                scintilla.Styles[2].Bold = true;
                scintilla.Styles[2].Size = 11;
                scintilla.Styles[3].Bold = true;
                scintilla.Styles[3].Size = 11;

                // List items
                scintilla.Styles[14].ForeColor = Color.Aqua;
                scintilla.Styles[13].ForeColor = Color.Aqua;
            }

            // Common
            scintilla.Styles[Style.LineNumber].BackColor = Color.FromArgb(45, 45, 48);
            scintilla.Styles[Style.LineNumber].ForeColor = Color.FromArgb(0x3F4E49);
            scintilla.CaretForeColor = Color.FromArgb(240, 240, 240);
            scintilla.SetSelectionBackColor(true, Color.FromArgb(0x303A3B));

            // Fold Marks
            scintilla.Styles[39].ForeColor = Color.FromArgb(0x3F4E49);
            scintilla.Styles[39].ForeColor = Color.FromArgb(45, 45, 48);
        }

        #endregion

    }
}
