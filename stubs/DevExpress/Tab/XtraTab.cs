// Stand-in for DevExpress WinForms controls: XtraTabControl over TabControl, with close buttons on the tab headers.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab.ViewInfo;

namespace DevExpress.XtraTab
{
    public enum ClosePageButtonShowMode { Default, InActiveTabPageHeader, InAllTabPageHeaders, InAllTabPagesAndTabControlHeader, InActiveTabPageAndTabControlHeader, InActiveTabPageHeaderAndOnMouseHover, InTabControlHeader }

    public class PageAppearance
    {
        public AppearanceObject HeaderActive { get; } = new AppearanceObject();
        public AppearanceObject HeaderSelected { get; } = new AppearanceObject();
    }

    public class XtraTabPage : TabPage
    {
        public XtraTabPage() { BackColor = SkinPalette.Back; ForeColor = SkinPalette.Fore; }
    }

    /// <summary>TabControl that draws its own headers; with close buttons shown, a click on one raises CloseButtonClick.</summary>
    public class XtraTabControl : TabControl, ISupportInitialize
    {
        ClosePageButtonShowMode closeMode;
        const int CloseSize = 12;

        public XtraTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
            SizeMode = TabSizeMode.Normal;
        }

        public event EventHandler CloseButtonClick;

        public PageAppearance AppearancePage { get; } = new PageAppearance();

        public ClosePageButtonShowMode ClosePageButtonShowMode
        {
            get => closeMode;
            set { closeMode = value; Padding = new Point(ShowsClose ? 14 : 6, 3); Invalidate(); }
        }

        bool ShowsClose => closeMode == ClosePageButtonShowMode.InAllTabPageHeaders || closeMode == ClosePageButtonShowMode.InActiveTabPageHeader
            || closeMode == ClosePageButtonShowMode.InAllTabPagesAndTabControlHeader || closeMode == ClosePageButtonShowMode.InActiveTabPageAndTabControlHeader
            || closeMode == ClosePageButtonShowMode.InActiveTabPageHeaderAndOnMouseHover;

        bool HasClose(int index) => ShowsClose && (closeMode == ClosePageButtonShowMode.InAllTabPageHeaders || closeMode == ClosePageButtonShowMode.InAllTabPagesAndTabControlHeader || index == SelectedIndex);

        public XtraTabPage SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set => SelectedTab = value;
        }

        Rectangle CloseRect(int index)
        {
            Rectangle r = GetTabRect(index);
            return new Rectangle(r.Right - CloseSize - 4, r.Y + (r.Height - CloseSize) / 2, CloseSize, CloseSize);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Rectangle r = GetTabRect(e.Index);
            bool selected = e.Index == SelectedIndex;
            AppearanceObject a = AppearancePage.HeaderActive;
            using (var b = new SolidBrush(selected ? SkinPalette.Highlight : SkinPalette.Button)) e.Graphics.FillRectangle(b, r);
            Font f = selected && a.Options.UseFont ? a.Font : Font;
            Rectangle text = HasClose(e.Index) ? Rectangle.FromLTRB(r.X, r.Y, r.Right - CloseSize - 4, r.Bottom) : r;
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, f, text, SkinPalette.Fore, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            if (HasClose(e.Index))
                using (var p = new Pen(SkinPalette.Fore, 1.5f))
                {
                    Rectangle c = Rectangle.Inflate(CloseRect(e.Index), -3, -3);
                    e.Graphics.DrawLine(p, c.Left, c.Top, c.Right, c.Bottom);
                    e.Graphics.DrawLine(p, c.Right, c.Top, c.Left, c.Bottom);
                }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            for (int i = 0; i < TabCount; i++)
                if (HasClose(i) && CloseRect(i).Contains(e.Location))
                {
                    CloseButtonClick?.Invoke(this, new ClosePageButtonEventArgs(TabPages[i]));
                    return;
                }
            base.OnMouseDown(e);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraTab.ViewInfo
{
    public class ClosePageButtonEventArgs : EventArgs
    {
        public ClosePageButtonEventArgs(object page) { Page = page; }
        public object Page { get; }
    }
}

namespace DevExpress.XtraTab.Buttons
{
    /// <summary>A button in a tab header strip.</summary>
    public class CustomHeaderButton : EditorButton
    {
        public CustomHeaderButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible,
            EditorButtonImageOptions imageOptions, SerializableAppearanceObject appearance, string toolTip, object tag, SuperToolTip superTip)
            : base(kind, caption, width, enabled, visible, imageOptions, tag, superTip) { }
    }

    public class CustomHeaderButtonCollection : DXCollection<CustomHeaderButton> { }
}
