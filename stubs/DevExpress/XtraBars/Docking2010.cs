// Stand-in for DevExpress WinForms controls: document manager whose tabbed view is a WinForms TabControl
// with a strip of custom header buttons above it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraTab;
using DevExpress.XtraTab.Buttons;

namespace DevExpress.XtraBars.Docking2010
{
    /// <summary>Shows documents in its view, which fills the container control.</summary>
    public class DocumentManager : Component, ISupportInitialize
    {
        static readonly List<DocumentManager> all = new List<DocumentManager>();
        Control container;
        BaseView view;

        public DocumentManager(IContainer owner)
        {
            owner?.Add(this);
            all.Add(this);
        }

        public BaseViewCollection ViewCollection { get; } = new BaseViewCollection();
        public BarManager MenuManager { get; set; }
        public BarAndDockingController BarAndDockingController { get; set; }

        public Control ContainerControl
        {
            get => container;
            set { container = value; Attach(); }
        }

        public BaseView View
        {
            get => view;
            set { view = value; Attach(); }
        }

        internal static DocumentManager For(Control container) => container == null ? null : all.LastOrDefault(m => m.container == container);

        void Attach()
        {
            if (container == null || view == null || view.Host.Parent == container) return;
            container.Controls.Add(view.Host);
            BringToFront();
        }

        /// <summary>Keeps the view first in z-order, so it fills what the docked bars and panels leave.</summary>
        internal void BringToFront()
        {
            if (view != null && view.Host.Parent == container) container.Controls.SetChildIndex(view.Host, 0);
        }

        public void BeginInit() { }
        public void EndInit() { Attach(); }

        protected override void Dispose(bool disposing)
        {
            all.Remove(this);
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraBars.Docking2010.Views
{
    public delegate void CustomHeaderButtonEventHandler(object sender, CustomHeaderButtonEventArgs e);

    public class CustomHeaderButtonEventArgs : EventArgs
    {
        public CustomHeaderButtonEventArgs(CustomHeaderButton button) { Button = button; }
        public CustomHeaderButton Button { get; }
    }

    public class BaseDocument
    {
        string caption;
        internal TabPage Page;
        internal BaseView View;

        public Control Control { get; internal set; }

        public string Caption
        {
            get => caption;
            set { caption = value; if (Page != null) Page.Text = value; }
        }
    }

    public class DocumentCollection : DXCollection<BaseDocument> { }
    public class BaseViewCollection : DXCollection<BaseView> { }

    /// <summary>The documents of a manager, one tab each.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        internal readonly Panel Host = new Panel { Dock = DockStyle.Fill };
        internal readonly TabControl Tabs = new TabControl { Dock = DockStyle.Fill };

        protected BaseView()
        {
            Host.Controls.Add(Tabs);
            Tabs.SelectedIndexChanged += (s, e) =>
            {
                var page = Tabs.SelectedTab;
                page?.SelectNextControl(page, true, true, true, false);
            };
            Tabs.MouseUp += (s, e) =>
            {
                if (e.Button != MouseButtons.Middle) return;
                for (int i = 0; i < Tabs.TabCount; i++)
                    if (Tabs.GetTabRect(i).Contains(e.Location)) { CloseDocument(Documents.FirstOrDefault(d => d.Page == Tabs.TabPages[i])); return; }
            };
        }

        public DocumentCollection Documents { get; } = new DocumentCollection();

        public BaseDocument AddDocument(Control control)
        {
            var doc = new BaseDocument { Control = control, View = this, Page = new TabPage() };
            doc.Caption = control.Text;
            control.Dock = DockStyle.Fill;
            doc.Page.Controls.Add(control);
            Documents.Add(doc);
            Tabs.TabPages.Add(doc.Page);
            return doc;
        }

        public void ActivateDocument(Control control)
        {
            var doc = Documents.FirstOrDefault(d => d.Control == control);
            if (doc != null) Tabs.SelectedTab = doc.Page;
        }

        internal void RemoveDocument(BaseDocument doc)
        {
            if (!Documents.Remove(doc)) return;
            doc.Page.Controls.Remove(doc.Control);
            Tabs.TabPages.Remove(doc.Page);
            doc.Page.Dispose();
            doc.Page = null;
        }

        /// <summary>Closes a tab: a dock panel is asked to close, any other control is removed and disposed.</summary>
        internal void CloseDocument(BaseDocument doc)
        {
            if (doc == null) return;
            if (doc.Control is DockPanel panel) { panel.Close(); return; }
            RemoveDocument(doc);
            doc.Control.Dispose();
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraBars.Docking2010.Views.Tabbed
{
    public class DocumentGroupProperties
    {
        public CustomHeaderButtonCollection CustomHeaderButtons { get; } = new CustomHeaderButtonCollection();
    }

    public class DocumentProperties
    {
        public bool AllowGlyphSkinning { get; set; }
        public bool AllowPin { get; set; }
    }

    public class DocumentSelectorProperties
    {
        public DefaultBoolean AllowGlyphSkinning { get; set; }
    }

    public class DockingContainer
    {
        public object Element { get; set; }
    }

    public class DocumentGroup : Component, ISupportInitialize
    {
        public DocumentGroup(IContainer container) { container?.Add(this); }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Tabs, with the custom header buttons and a close button in a strip above them.</summary>
    public class TabbedView : BaseView
    {
        readonly ToolStrip header = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };

        public TabbedView(IContainer container)
        {
            container?.Add(this);
            Host.Controls.Add(header);
            DocumentGroupProperties.CustomHeaderButtons.CollectionChanged += (s, e) => FillHeader();
            FillHeader();
        }

        public event CustomHeaderButtonEventHandler CustomHeaderButtonClick;

        public PageAppearance AppearancePage { get; } = new PageAppearance();
        public DocumentGroupProperties DocumentGroupProperties { get; } = new DocumentGroupProperties();
        public DocumentProperties DocumentProperties { get; } = new DocumentProperties();
        public DocumentSelectorProperties DocumentSelectorProperties { get; } = new DocumentSelectorProperties();
        public DockingContainer RootContainer { get; } = new DockingContainer();

        void FillHeader()
        {
            header.Items.Clear();
            foreach (var button in DocumentGroupProperties.CustomHeaderButtons)
            {
                if (!button.Visible) continue;
                var item = new ToolStripButton(button.Caption) { Enabled = button.Enabled, Tag = button, ToolTipText = button.Caption };
                item.Click += (s, e) => CustomHeaderButtonClick?.Invoke(this, new CustomHeaderButtonEventArgs((CustomHeaderButton)((ToolStripItem)s).Tag));
                header.Items.Add(item);
            }
            var close = new ToolStripButton("×") { Alignment = ToolStripItemAlignment.Right, ToolTipText = "Close" };
            close.Click += (s, e) => CloseDocument(Documents.FirstOrDefault(d => d.Page == Tabs.SelectedTab));
            header.Items.Add(close);
        }
    }
}
