/*
 * Wraps a Scintilla editor in a dark-styled panel with a separate DevExpress vertical scroll bar
 * in place of Scintilla's own bars. Text changes, resizes, zoom changes and UI updates all call
 * UpdateScrollInfo, which sets the scroll bar range from the wrapped line count, while moving the
 * scroll bar sets Scintilla's first visible line. Text edits set Changed, which adds an asterisk
 * to the caption of the owning dock panel or tab page and raises Modified; Ctrl+S raises
 * SaveRequest so the owner can save and then call SetUnchanged. ParentDockPanel or ParentTabPage
 * must be set before Title or Changed for captions to update.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTab;
using Mice.Nodes;
using ScintillaNET;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mice.Controls
{
    class TextViewerControl : XtraUserControl
    {
        // Custom Properties
        public event EventHandler SaveRequest;
        /// <summary>
        /// Raised only when Changed goes from false to true while a ParentDockPanel or
        /// ParentTabPage is set.
        /// </summary>
        public event EventHandler Modified;

        private string title = "No Name";
        /// <summary>
        /// Starts true, so a new viewer counts as modified until SetUnchanged runs; text edits set
        /// it back to true through Scintilla_TextChanged.
        /// </summary>
        private bool changed = true;
        public DevExpress.XtraBars.Docking.DockPanel ParentDockPanel { get; set; }
        public XtraTabPage ParentTabPage { get; set; }

        public object Tag { get; set; }

        public string Title
        {
            get { return title; }
            set
            {
                // Rewrites the caption of both the dock panel and the tab page when set, adding
                // "*" while changed; title "out.txt" with changed true shows "out.txt*".
                title = value;

                // Set DockingPanel Text
                if (ParentDockPanel != null)
                {
                    if (!changed)
                        ParentDockPanel.Text = Title;
                    else if (changed)
                        ParentDockPanel.Text = Title + "*";
                }

                // Set TabPage Text
                if (ParentTabPage != null)
                {
                    if (!changed)
                        ParentTabPage.Text = Title;
                    else if (changed)
                        ParentTabPage.Text = Title + "*";
                }
            }
        }

        public bool Changed
        {
            get { return changed; }
            // Unlike Title, only one caption is updated: the dock panel when set, otherwise the
            // tab page. Caption and Modified react only to a real transition, so setting true
            // twice raises Modified once; the field is stored last because the checks compare
            // against the old value.
            set
            {
                // Set DockingPanel Text
                if (ParentDockPanel != null)
                {
                    if (!changed && value)
                    {
                        ParentDockPanel.Text = Title + "*";
                        Modified?.Invoke(this, EventArgs.Empty);
                    }
                    else if (changed && !value)
                    {
                        ParentDockPanel.Text = Title;
                    }
                }
                // Set TabPage Text
                else if (ParentTabPage != null)
                {
                    if (!changed && value)
                    {
                        ParentTabPage.Text = Title + "*";
                        Modified?.Invoke(this, EventArgs.Empty);
                    }
                    else if (changed && !value)
                    {
                        ParentTabPage.Text = Title;
                    }
                }

                changed = value;
            }
        }

        private Lexer lexer = Lexer.Null;
        public Lexer Lexer
        {
            get { return lexer; }
            set
            {
                // SetupStyle runs after every assignment, resetting all styles to the dark
                // defaults and zeroing the margins.
                lexer = value;
                scintilla.Lexer = value;
                SetupStyle();
            }
        }

        internal void InsertText(string text)
        {
            // Inserts at the caret; the resulting TextChanged marks the viewer changed.
            scintilla.InsertText(scintilla.CurrentPosition, text);
        }

        /// <summary>
        /// Hides Control.Text, so it reads and writes the editor content rather than the control
        /// caption.
        /// </summary>
        public string Text
        {
            get { return scintilla.Text; }
            set { scintilla.Text = value; }
        }

        public bool ShowVScrollBar
        {
            get { return vScrollBar.Visible; }
            set
            {
                // The editor width grows or shrinks by the scroll bar width so it fills the freed
                // space or makes room; setting the current value again does nothing.
                if (!value && vScrollBar.Visible)
                {
                    vScrollBar.Visible = false;
                    scintilla.Width += vScrollBar.Width;
                    UpdateScrollInfo();
                }
                else if (value && !vScrollBar.Visible)
                {
                    vScrollBar.Visible = true;
                    scintilla.Width -= vScrollBar.Width;
                    UpdateScrollInfo();
                }
            }
        }

        // Controls
        private Scintilla scintilla;
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.VScrollBar vScrollBar;

        // Scintilla variables
        private int scrollWidth = 2000;
        /// <summary>
        /// Pixel width of one digit, used to estimate a line's width as its length times charWidth;
        /// set in the constructor and recalculated on zoom.
        /// </summary>
        private int charWidth = 8;
        private int maxLineNumberCharLength = 0;

        public TextViewerControl()
        {
            InitializeComponent();

            // Scintilla Code Editor
            scintilla = new Scintilla();
            SetupStyle();
            Controls.Add(scintilla);
            this.scintilla.Location = new System.Drawing.Point(0, 0);
            // 17 equals the designer width of vScrollBar, leaving room for it at the right edge.
            this.scintilla.Width = Width - 17;
            this.scintilla.Height = Height;
            this.scintilla.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.scintilla.TextChanged += Scintilla_TextChanged;
            this.scintilla.SizeChanged += Scintilla_SizeChanged;
            this.scintilla.ZoomChanged += Scintilla_ZoomChanged;
            this.scintilla.UpdateUI += Scintilla_UpdateUI;
            this.scintilla.KeyDown += Scintilla_KeyDown;
            this.WordWrapOn();

            this.vScrollBar.ValueChanged += VScrollBar_ValueChanged;
            // Measured after SetupStyle, so it uses the reset default font.
            this.charWidth = this.scintilla.TextWidth(0, new string('9', 1));
        }

        public bool ReadOnly
        {
            set
            {
                scintilla.ReadOnly = value;
            }
        }

        public void WordWrapOn()
        {
            scintilla.WrapMode = ScintillaNET.WrapMode.Word;
        }

        public void WordWrapOff()
        {
            scintilla.WrapMode = ScintillaNET.WrapMode.None;
        }

        internal void SetUnchanged()
        {
            this.Changed = false;
        }

        private void Scintilla_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.S)
            {
                // Ctrl+S is consumed here so Scintilla does not also act on it; saving itself is
                // left to SaveRequest subscribers.
                e.Handled = true;
                e.SuppressKeyPress = true;
                SaveRequest?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Scintilla_UpdateUI(object sender, UpdateUIEventArgs e)
        {
            UpdateScrollInfo();
        }

        private void Scintilla_ZoomChanged(object sender, EventArgs e)
        {
            UpdateScrollInfo();

            // Averaging the width of ten digits gives the per-character width at the new zoom; a
            // total of 83 pixels rounds to 8.
            this.charWidth = (int)Math.Round(scintilla.TextWidth(0, "1234567890") / 10.0);
        }

        private void Scintilla_SizeChanged(object sender, EventArgs e)
        {
            UpdateScrollInfo();
        }

        private void VScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // Scrolling the bar moves only the editor's first visible line; the caret stays where
            // it was.
            scintilla.FirstVisibleLine = vScrollBar.Value;
        }

        private void UpdateScrollInfo()
        {
            // Determine the maximum tracking width
            var lineCount = 0;
            // Summing WrapCount makes the range count display lines after word wrap; scrollWidth
            // only ever grows to the widest line estimate.
            foreach (var line in scintilla.Lines)
            {
                lineCount += line.WrapCount;
                var lineTextWidth = line.Length * charWidth;
                if (lineTextWidth > scrollWidth)
                    scrollWidth = lineTextWidth;
            }

            this.vScrollBar.BeginUpdate();
            this.vScrollBar.Maximum = lineCount;
            // When all lines fit, LargeChange exceeds Maximum so the thumb fills the track: 10
            // lines with 30 on screen give Maximum 10 and LargeChange 11, while 100 lines with 30
            // on screen give 100 and 30.
            this.vScrollBar.LargeChange = scintilla.LinesOnScreen > lineCount ? lineCount + 1 : scintilla.LinesOnScreen;
            this.vScrollBar.Value = scintilla.FirstVisibleLine;
            this.vScrollBar.EndUpdate();
        }

        private void Scintilla_TextChanged(object sender, EventArgs e)
        {
            UpdateScrollInfo();
            Changed = true;
        }

        private void SetupStyle()
        {
            // Reset the styles
            scintilla.StyleResetDefault();
            // StyleResetDefault clears earlier settings; StyleClearAll below then copies this
            // default font and the dark colours into every style.
            scintilla.Styles[ScintillaNET.Style.Default].Font = "Arial";
            scintilla.Styles[ScintillaNET.Style.Default].Size = 10;

            // MICE Dark Mode Colors
            scintilla.Styles[ScintillaNET.Style.Default].BackColor = Color.FromArgb(37, 37, 38);
            scintilla.Styles[ScintillaNET.Style.Default].ForeColor = Color.FromArgb(240, 240, 240);

            scintilla.BorderStyle = BorderStyle.None;
            // Scintilla's own bars are turned off because vScrollBar takes over vertical
            // scrolling.
            scintilla.VScrollBar = false;
            scintilla.HScrollBar = false;

            scintilla.StyleClearAll();
            scintilla.ViewWhitespace = ScintillaNET.WhitespaceMode.Invisible;
            scintilla.WhitespaceSize = 0;
            SetupLexer();
        }

        private void SetupLexer()
        {
            // Margins 0 to 4 are all set to zero width, so no margin is shown beside the text.
            this.scintilla.Margins[1].Width = 0;
            this.scintilla.Margins[0].Width = 0;
            this.scintilla.Margins[2].Width = 0;
            this.scintilla.Margins[3].Width = 0;
            this.scintilla.Margins[4].Width = 0;

            // Mice Toolkit Dark Mode Scintilla highlighting
            this.scintilla.Styles[ScintillaNET.Style.LineNumber].Visible = false;
            this.scintilla.Styles[ScintillaNET.Style.LineNumber].BackColor = Color.FromArgb(45, 45, 48);
            this.scintilla.Styles[ScintillaNET.Style.LineNumber].ForeColor = Color.FromArgb(0x3F4E49);
            this.scintilla.CaretForeColor = Color.FromArgb(240, 240, 240);
            this.scintilla.SetSelectionBackColor(true, Color.FromArgb(0x303A3B));
            this.scintilla.Styles[39].ForeColor = Color.FromArgb(0x3F4E49);
            this.scintilla.Styles[39].ForeColor = Color.FromArgb(45, 45, 48);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.vScrollBar = new DevExpress.XtraEditors.VScrollBar();
            this.SuspendLayout();
            // 
            // vScrollBar
            // 
            this.vScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
            this.vScrollBar.Location = new System.Drawing.Point(769, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(17, 578);
            this.vScrollBar.TabIndex = 1;
            // 
            // TextViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vScrollBar);
            this.Name = "TextViewerControl";
            this.Size = new System.Drawing.Size(786, 578);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
