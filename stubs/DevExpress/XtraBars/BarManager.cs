// Stand-in for DevExpress WinForms controls: bar manager, bars (tool strips in dock controls) and popup menus (context menus).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarCanDockStyle { All, Floating, Left, Top, Right, Bottom, Standalone }
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }

    public delegate void ShortcutItemClickEventHandler(object sender, ShortcutItemClickEventArgs e);

    public class ShortcutItemClickEventArgs : EventArgs
    {
        public ShortcutItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; }
        public bool DrawDragBorder { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class BarManagerProperties
    {
        public Size DefaultGlyphSize { get; set; }
        public Size DefaultLargeGlyphSize { get; set; }
    }

    public class BarAndDockingController : Component, ISupportInitialize
    {
        public BarAndDockingController(IContainer container) { container?.Add(this); }
        public BarManagerProperties PropertiesBar { get; } = new BarManagerProperties();
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A tool bar, menu bar or status bar; shown as a tool strip in its manager's dock control.</summary>
    public class Bar : ILinkOwner
    {
        ToolStrip strip;
        bool visible = true;
        int updating;

        public Bar()
        {
            ItemLinks = new BarItemLinkCollection(this);
            LinksPersistInfo = new LinksInfo(ItemLinks);
        }

        public string BarName { get; set; }
        public string Text { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        public int DockRow { get; set; }
        public int DockCol { get; set; }
        public int Offset { get; set; }
        public Point FloatLocation { get; set; }
        public int BarItemVertIndent { get; set; }
        public BarOptions OptionsBar { get; } = new BarOptions();
        public StateAppearances BarAppearance { get; } = new StateAppearances();
        public BarItemLinkCollection ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }
        public BarManager Manager { get; internal set; }

        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                if (strip != null) { strip.Visible = value; strip.Parent?.PerformLayout(); }
            }
        }

        public void BeginUpdate() { updating++; }

        public void EndUpdate()
        {
            if (--updating > 0) return;
            updating = 0;
            ((ILinkOwner)this).LinksChanged();
        }

        public void ClearLinks() { ItemLinks.Clear(); }

        void ILinkOwner.LinksChanged()
        {
            if (strip == null || updating > 0) return;
            LinkViews.Fill(strip.Items, ItemLinks, false);
            strip.Parent?.PerformLayout();
        }

        internal ToolStrip Strip
        {
            get
            {
                if (strip != null) return strip;
                strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, AutoSize = false, Dock = System.Windows.Forms.DockStyle.None, Visible = visible, Stretch = false,
                    LayoutStyle = OptionsBar.UseWholeRow ? ToolStripLayoutStyle.HorizontalStackWithOverflow : ToolStripLayoutStyle.Flow };
                if (BarAppearance.Normal.Options.UseFont) strip.Font = BarAppearance.Normal.Font;
                LinkViews.Fill(strip.Items, ItemLinks, false);
                return strip;
            }
        }
    }

    /// <summary>Area along one form edge holding the tool strips of the bars docked there, row by row; a bar that would run past the edge starts a new line, and one wider than the edge wraps its items.</summary>
    public class BarDockControl : Panel
    {
        readonly List<Bar> bars = new List<Bar>();

        public BarManager Manager { get; set; }

        internal void AddBar(Bar bar)
        {
            if (bars.Contains(bar)) return;
            bars.Add(bar);
            bars.Sort((a, b) => a.DockRow != b.DockRow ? a.DockRow.CompareTo(b.DockRow) : a.DockCol.CompareTo(b.DockCol));
            Controls.Add(bar.Strip);
            PerformLayout();
        }

        internal void RemoveBar(Bar bar)
        {
            if (bars.Remove(bar)) Controls.Remove(bar.Strip);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int y = 0;
            foreach (var row in bars.Where(b => b.Visible).GroupBy(b => b.DockRow))
            {
                int x = 0, height = 0;
                ToolStrip last = null;
                foreach (var bar in row)
                {
                    var size = bar.Strip.GetPreferredSize(Size.Empty);
                    if (x > 0 && x + size.Width > ClientSize.Width) { last.Width = ClientSize.Width - last.Left; y += height; x = height = 0; }
                    int width = bar.OptionsBar.UseWholeRow || bar == row.Last() ? Math.Max(ClientSize.Width - x, size.Width) : size.Width;
                    if (width > ClientSize.Width && !bar.OptionsBar.UseWholeRow) size = bar.Strip.GetPreferredSize(new Size(width = ClientSize.Width, 0));
                    bar.Strip.SetBounds(x, y, width, size.Height);
                    x += width;
                    height = Math.Max(height, size.Height);
                    last = bar.Strip;
                }
                y += height;
            }
            if ((Dock == DockStyle.Top || Dock == DockStyle.Bottom) && Height != y) Height = y;
        }
    }

    public class Bars : DXCollection<Bar>
    {
        readonly BarManager manager;
        internal Bars(BarManager manager) { this.manager = manager; }

        protected override void InsertItem(int index, Bar bar)
        {
            if (bar.Manager != null && bar.Manager != manager) bar.Manager.Bars.Remove(bar);
            base.InsertItem(index, bar);
            bar.Manager = manager;
            foreach (var link in bar.ItemLinks) link.Item.Adopt(manager);
            if (manager.Initialized) manager.Place(bar);
        }

        protected override void RemoveItem(int index)
        {
            var bar = this[index];
            base.RemoveItem(index);
            foreach (var dock in manager.DockControls) dock.RemoveBar(bar);
        }
    }

    public class BarItems : DXCollection<BarItem>
    {
        readonly BarManager manager;
        internal BarItems(BarManager manager) { this.manager = manager; }
        protected override void InsertItem(int index, BarItem item) { base.InsertItem(index, item); item.Adopt(manager); }
    }

    public class BarDockControls : DXCollection<BarDockControl> { }

    /// <summary>Owns the bars and items of a form; places each bar in the dock control of its edge.</summary>
    public class BarManager : Component, ISupportInitialize, DevExpress.Utils.Menu.IDXMenuManager
    {
        Control form;
        internal readonly HashSet<BarItem> Known = new HashSet<BarItem>();
        internal bool Initialized;

        public BarManager(IContainer container)
        {
            container?.Add(this);
            Bars = new Bars(this);
            Items = new BarItems(this);
        }

        public Bars Bars { get; }
        public BarItems Items { get; }
        public BarDockControls DockControls { get; } = new BarDockControls();
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public ImageCollection Images { get; set; }
        public ToolTipController ToolTipController { get; set; }
        public Bar StatusBar { get; set; }
        public bool AllowHtmlText { get; set; }
        public bool AllowQuickCustomization { get; set; }
        public bool ShowScreenTipsInMenus { get; set; }
        public Font DockWindowTabFont { get; set; }
        public int MaxItemId { get; set; }
        public ToolTipAnchor ToolTipAnchor { get; set; }

        public Control Form
        {
            get => form;
            set
            {
                if (form is Form old) old.KeyDown -= FormKeyDown;
                form = value;
                if (form is Form f) { f.KeyPreview = true; f.KeyDown += FormKeyDown; }
            }
        }

        public void BeginInit() { }
        public void EndInit() { ForceInitialize(); }

        public void BeginUpdate() { form?.SuspendLayout(); }
        public void EndUpdate() { form?.ResumeLayout(); }

        /// <summary>Puts every bar in place (done once the designer has set everything up).</summary>
        public void ForceInitialize()
        {
            if (Initialized) return;
            Initialized = true;
            foreach (var bar in Bars) Place(bar);
        }

        internal void Place(Bar bar)
        {
            var side = bar.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom : bar.DockStyle == BarDockStyle.Left ? DockStyle.Left
                : bar.DockStyle == BarDockStyle.Right ? DockStyle.Right : DockStyle.Top;
            var dock = DockControls.FirstOrDefault(d => d.Dock == side);
            if (dock == null && form != null)
            {
                dock = new BarDockControl { Dock = side };
                DockControls.Add(dock);
                form.Controls.Add(dock);
            }
            dock?.AddBar(bar);
        }

        public void SetPopupContextMenu(Control control, PopupMenu menu)
        {
            control.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) menu.ShowPopup(control.PointToScreen(e.Location)); };
        }

        internal virtual void OnShortcut(BarItem item) { }

        void FormKeyDown(object sender, KeyEventArgs e)
        {
            var item = Known.FirstOrDefault(i => i.ItemShortcut != null && i.ItemShortcut.Key == e.KeyData && i.Enabled);
            if (item == null) return;
            e.Handled = true;
            OnShortcut(item);
            item.PerformClick();
        }
    }

    /// <summary>A context menu of links, shown where asked.</summary>
    public class PopupMenu : Component, ILinkOwner, ISupportInitialize, DevExpress.Utils.Menu.IDXDropDownControl
    {
        ContextMenuStrip menu;

        public PopupMenu(IContainer container)
        {
            container?.Add(this);
            ItemLinks = new BarItemLinkCollection(this);
            LinksPersistInfo = new LinksInfo(ItemLinks);
        }

        public BarItemLinkCollection ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }
        public string Name { get; set; }

        BarManager manager;
        public BarManager Manager
        {
            get => manager;
            set { manager = value; if (value != null) foreach (var link in ItemLinks) link.Item.Adopt(value); }
        }

        void ILinkOwner.LinksChanged() { }

        public void ShowPopup(Point screenPoint)
        {
            if (menu == null) menu = new ContextMenuStrip();
            LinkViews.Fill(menu.Items, ItemLinks, true);
            menu.Show(screenPoint);
        }

        void DevExpress.Utils.Menu.IDXDropDownControl.Show(DevExpress.Utils.Menu.IDXMenuManager manager, Control control, Point pos) { ShowPopup(control.PointToScreen(pos)); }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing) menu?.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public class ApplicationMenu : PopupMenu
    {
        public ApplicationMenu(System.ComponentModel.IContainer container) : base(container) { }
    }
}

namespace DevExpress.XtraBars.Utils { /// <summary>Only imported by the program.</summary>
    public static class StandInNamespaceMarker { } }
namespace DevExpress.XtraBars.ToolTips { /// <summary>Only imported by the program.</summary>
    public static class StandInNamespaceMarker { } }
