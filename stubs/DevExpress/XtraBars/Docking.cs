// Stand-in for DevExpress WinForms controls: dock panels as captioned WinForms panels docked to a form edge,
// stacked or tabbed inside container panels, floated in tool windows or shown as tabbed documents.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Docking2010;

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
    public enum DockVisibility { Visible, Hidden, AutoHide }

    public delegate void DockPanelCancelEventHandler(object sender, DockPanelCancelEventArgs e);

    public class DockPanelCancelEventArgs : CancelEventArgs { }

    /// <summary>Client area of a dock panel.</summary>
    public class ControlContainer : Panel
    {
        public ControlContainer() { Dock = System.Windows.Forms.DockStyle.Fill; }
    }

    public class DockPanelCollection : DXCollection<DockPanel>
    {
        readonly DockManager manager;
        internal DockPanelCollection(DockManager manager) { this.manager = manager; }
        protected override void InsertItem(int index, DockPanel panel) { base.InsertItem(index, panel); panel.Manager = manager; }
    }

    public class StringUniqueCollection : DXCollection<string> { }

    public class DockPanel : Panel
    {
        const int CaptionHeight = 22;
        DockingStyle dock = DockingStyle.Left;
        DockVisibility visibility = DockVisibility.Visible;
        DockPanel activeChild;
        bool tabbed;
        int imageIndex = -1;
        Point floatLocation;
        Size floatSize;
        ToolStrip tabStrip;
        internal DockManager Manager;
        internal Form FloatForm;
        internal Docking2010.Views.BaseDocument Document;

        public DockPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            Padding = new Padding(0, CaptionHeight, 0, 0);
        }

        public event DockPanelCancelEventHandler ClosingPanel;

        public Guid ID { get; set; }
        public Size OriginalSize { get; set; }
        public DockingStyle SavedDock { get; set; }
        public int SavedIndex { get; set; }
        public DefaultBoolean AllowCustomHeaderButtonsGlyphSkinning { get; set; }
        public DockManager DockManager => Manager ?? ParentPanel?.DockManager;
        public DockPanel ParentPanel => Parent as DockPanel;
        public ControlContainer ControlContainer => Controls.OfType<ControlContainer>().FirstOrDefault();
        IEnumerable<DockPanel> Children => Controls.OfType<DockPanel>();
        bool IsContainer => Children.Any();

        public new DockingStyle Dock
        {
            get => dock;
            set
            {
                dock = value;
                base.Dock = value == DockingStyle.Left ? DockStyle.Left : value == DockingStyle.Right ? DockStyle.Right
                    : value == DockingStyle.Top ? DockStyle.Top : value == DockingStyle.Bottom ? DockStyle.Bottom : DockStyle.Fill;
            }
        }

        public int ImageIndex { get => imageIndex; set { imageIndex = value; Invalidate(); ParentPanel?.UpdateTabs(); } }

        public Point FloatLocation
        {
            get => floatLocation;
            set { floatLocation = value; if (FloatForm != null) FloatForm.Location = value; }
        }

        public Size FloatSize
        {
            get => floatSize;
            set { floatSize = value; if (FloatForm != null) FloatForm.Size = value; }
        }

        public bool Tabbed { get => tabbed; set { tabbed = value; UpdateTabs(); } }

        public DockPanel ActiveChild
        {
            get => activeChild;
            set { activeChild = value; UpdateTabs(); }
        }

        public DockVisibility Visibility
        {
            get => visibility;
            set
            {
                visibility = value;
                var parent = ParentPanel;
                if (value == DockVisibility.Hidden)
                {
                    base.Visible = false;
                    FloatForm?.Hide();
                    if (parent != null)
                    {
                        if (parent.activeChild == this) parent.activeChild = parent.Children.FirstOrDefault(c => c.visibility != DockVisibility.Hidden);
                        if (!parent.Children.Any(c => c.visibility != DockVisibility.Hidden)) parent.Visibility = DockVisibility.Hidden;
                        parent.UpdateTabs();
                    }
                    return;
                }
                if (Document != null) { base.Visible = true; Document.View.ActivateDocument(this); return; }
                if (parent != null)
                {
                    if (parent.tabbed) parent.activeChild = this;
                    parent.Visibility = DockVisibility.Visible;
                    parent.UpdateTabs();
                }
                else if (Parent == null) DockManager?.AttachRoot(this);
                if (parent == null || !parent.tabbed) base.Visible = true;
                FloatForm?.Show();
            }
        }

        public new void Hide() { Visibility = DockVisibility.Hidden; }
        public void Restore() { Visibility = DockVisibility.Visible; }

        public bool HasAsChild(DockPanel panel)
        {
            for (var p = panel?.ParentPanel; p != null; p = p.ParentPanel)
                if (p == this) return true;
            return false;
        }

        public void AddControl(Control control) { Controls.Add(control); }

        /// <summary>Asks ClosingPanel, then takes the panel away from where it is shown.</summary>
        public void Close()
        {
            var e = new DockPanelCancelEventArgs();
            ClosingPanel?.Invoke(this, e);
            if (e.Cancel) return;
            Unhost();
            Visibility = DockVisibility.Hidden;
        }

        /// <summary>Moves the panel into a tool window of its own.</summary>
        internal void Float()
        {
            if (FloatForm != null) { FloatForm.Show(); return; }
            Detach();
            var owner = DockManager?.Form?.FindForm();
            FloatForm = new Form
            {
                Text = Text, FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual, Owner = owner,
                Size = floatSize.IsEmpty ? (Size.IsEmpty ? new Size(400, 300) : Size) : floatSize,
                Location = floatLocation.IsEmpty && owner != null ? owner.Location + new Size(60, 60) : floatLocation,
            };
            FloatForm.FormClosing += (s, e) =>
            {
                if (e.CloseReason != CloseReason.UserClosing) return;
                e.Cancel = true;
                Close();
            };
            dock = DockingStyle.Float;
            base.Dock = DockStyle.Fill;
            visibility = DockVisibility.Visible;
            base.Visible = true;
            FloatForm.Controls.Add(this);
            FloatForm.Show();
        }

        /// <summary>Takes the panel out of its container, float window or document tab.</summary>
        internal void Detach()
        {
            Unhost();
            Parent?.Controls.Remove(this);
        }

        /// <summary>Takes the panel out of its document tab or float window (disposing the window).</summary>
        void Unhost()
        {
            Document?.View.RemoveDocument(Document);
            Document = null;
            if (FloatForm != null)
            {
                var form = FloatForm;
                FloatForm = null;
                form.Controls.Remove(this);
                form.Dispose();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (FloatForm != null) FloatForm.Text = Text;
            if (Document != null) Document.Caption = Text;
            Invalidate();
            ParentPanel?.UpdateTabs();
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is DockPanel || e.Control is ControlContainer || e.Control == tabStrip)
            {
                if (e.Control is DockPanel child && activeChild == null && child.visibility != DockVisibility.Hidden) activeChild = child;
                UpdateTabs();
                return;
            }
            // Plain controls go into the client area, as the program expects Controls[0] to be it.
            var container = ControlContainer;
            if (container == null)
            {
                container = new ControlContainer();
                Controls.Add(container);
                Controls.SetChildIndex(container, 0);
            }
            container.Controls.Add(e.Control);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            if (e.Control is DockPanel child)
            {
                if (activeChild == child) activeChild = Children.FirstOrDefault(c => c.visibility != DockVisibility.Hidden);
                UpdateTabs();
            }
        }

        bool ShowsCaption => Document == null && !(ParentPanel?.tabbed ?? false) && (!IsContainer || tabbed);

        DockPanel CaptionPanel => tabbed ? activeChild ?? this : this;

        /// <summary>Shows the active child of a tabbed container and lists its children in a tab strip.</summary>
        internal void UpdateTabs()
        {
            int top = ShowsCaption ? CaptionHeight : 0;
            if (Padding.Top != top) Padding = new Padding(0, top, 0, 0);
            if (!IsContainer)
            {
                Invalidate();
                return;
            }
            var children = Children.ToList();
            if (tabbed)
            {
                if (tabStrip == null)
                {
                    tabStrip = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden, RenderMode = ToolStripRenderMode.System };
                    Controls.Add(tabStrip);
                }
                LinkViewsRelease(tabStrip.Items);
                foreach (var child in children)
                {
                    child.BaseDock = DockStyle.Fill;
                    child.BaseVisible = child == activeChild && child.visibility != DockVisibility.Hidden;
                    if (child.visibility == DockVisibility.Hidden) continue;
                    var button = new ToolStripButton(child.Text, child.PanelImage) { Checked = child == activeChild, Tag = child };
                    button.Click += (s, e) => ActiveChild = (DockPanel)((ToolStripItem)s).Tag;
                    tabStrip.Items.Add(button);
                }
                tabStrip.Visible = true;
            }
            else if (tabStrip != null) tabStrip.Visible = false;
            Invalidate();
            PerformLayout();
        }

        static void LinkViewsRelease(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items.Cast<ToolStripItem>().ToList()) item.Dispose();
            items.Clear();
        }

        DockStyle BaseDock { get => base.Dock; set => base.Dock = value; }
        bool BaseVisible { set => base.Visible = value; }

        // Child panels of a plain container are stacked top to bottom, sized as the designer set them.
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (tabbed || !IsContainer) return;
            var shown = Children.Where(c => c.visibility != DockVisibility.Hidden).Reverse().ToList();
            var area = DisplayRectangle;
            float total = shown.Sum(c => Weight(c));
            int y = area.Top;
            for (int i = 0; i < shown.Count; i++)
            {
                var child = shown[i];
                if (child.BaseDock != DockStyle.None) child.BaseDock = DockStyle.None;
                int h = i == shown.Count - 1 ? area.Bottom - y : (int)(area.Height * Weight(child) / total);
                child.SetBounds(area.Left, y, area.Width, h);
                child.BaseVisible = true;
                y += h;
            }
        }

        static float Weight(DockPanel p) => Math.Max(1, p.OriginalSize.IsEmpty ? p.Height : p.OriginalSize.Height);

        Image PanelImage
        {
            get
            {
                var images = DockManager?.Images?.Images;
                return images != null && imageIndex >= 0 && imageIndex < images.Count ? images[imageIndex] : null;
            }
        }

        Rectangle CloseBox => new Rectangle(Width - CaptionHeight, 0, CaptionHeight, CaptionHeight);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!ShowsCaption) return;
            var shown = CaptionPanel;
            var g = e.Graphics;
            using (var back = new SolidBrush(DevExpress.Skins.SkinPalette.Button))
                g.FillRectangle(back, 0, 0, Width, CaptionHeight);
            int x = 4;
            var image = shown.PanelImage;
            if (image != null) { g.DrawImage(image, x, (CaptionHeight - 16) / 2, 16, 16); x += 20; }
            TextRenderer.DrawText(g, shown.Text, Font, new Rectangle(x, 0, Width - x - CaptionHeight, CaptionHeight), DevExpress.Skins.SkinPalette.Fore,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.Left);
            TextRenderer.DrawText(g, "×", Font, CloseBox, DevExpress.Skins.SkinPalette.Fore, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (ShowsCaption && e.Button == MouseButtons.Left && CloseBox.Contains(e.Location)) CaptionPanel.Close();
        }
    }

    public class DockController
    {
        readonly DockManager manager;
        internal DockController(DockManager manager) { this.manager = manager; }

        public void Close(DockPanel panel) { panel.Close(); }

        public void Float(DockPanel panel)
        {
            if (panel.Manager == null) panel.Manager = manager;
            panel.Float();
        }

        /// <summary>Shows the panel as a tab of the document manager of the same form.</summary>
        public void DockAsTabbedDocument(DockPanel panel)
        {
            if (panel.Manager == null) panel.Manager = manager;
            var view = DocumentManager.For(manager.Form)?.View;
            if (view == null) { panel.Float(); return; }
            if (panel.Document != null) { view.ActivateDocument(panel); return; }
            panel.Detach();
            var doc = view.AddDocument(panel);
            panel.Document = doc;
            panel.Visibility = DockVisibility.Visible;
        }
    }

    /// <summary>Keeps the dock panels of a form: root panels along its edges, hidden ones until shown.</summary>
    public class DockManager : Component, ISupportInitialize
    {
        DockPanel activePanel;
        int panelCount;

        public DockManager(IContainer container)
        {
            container?.Add(this);
            RootPanels = new DockPanelCollection(this);
            HiddenPanels = new DockPanelCollection(this);
            DockController = new DockController(this);
        }

        public Control Form { get; set; }
        public DockPanelCollection RootPanels { get; }
        public DockPanelCollection HiddenPanels { get; }
        public StringUniqueCollection TopZIndexControls { get; } = new StringUniqueCollection();
        public DockController DockController { get; }
        public ImageCollection Images { get; set; }
        public bool AllowGlyphSkinning { get; set; }
        public BarAndDockingController Controller { get; set; }

        public DockPanel ActivePanel
        {
            get => activePanel;
            set
            {
                activePanel = value;
                if (value == null) return;
                value.Visibility = DockVisibility.Visible;
                value.SelectNextControl(value, true, true, true, false);
            }
        }

        public DockPanel AddPanel(DockingStyle style)
        {
            var panel = new DockPanel { Manager = this, Text = "panel" + ++panelCount, ID = Guid.NewGuid() };
            panel.Controls.Add(new ControlContainer());
            panel.Dock = style;
            if (style != DockingStyle.Float) AttachRoot(panel);
            return panel;
        }

        public void BeginUpdate() { Form?.SuspendLayout(); }
        public void EndUpdate() { Form?.ResumeLayout(); }

        public void BeginInit() { }

        public void EndInit()
        {
            foreach (var panel in HiddenPanels.ToList())
            {
                panel.Visibility = DockVisibility.Hidden;
                AttachRoot(panel);
            }
        }

        /// <summary>Docks a panel to an edge of the form, inside the bars and outside the documents.</summary>
        internal void AttachRoot(DockPanel panel)
        {
            if (panel.Parent != null || Form == null) return;
            Form.Controls.Add(panel);
            Form.Controls.SetChildIndex(panel, 0);
            DocumentManager.For(Form)?.BringToFront();
        }
    }
}

namespace DevExpress.XtraBars.Docking.Helpers
{
    /// <summary>Only imported by the program.</summary>
    public static class StandInNamespaceMarker { }
}
