// Stand-in for DevExpress WinForms controls: a form whose title-bar items sit in a tool strip along its top edge.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DevExpress.XtraBars.ToolbarForm
{
    public class ToolbarForm : XtraForm
    {
        public ToolbarFormControl ToolbarFormControl { get; set; }
        public bool ShowText { get; set; } = true;
    }

    /// <summary>The strip of title-bar item links.</summary>
    public class ToolbarFormControl : Control, ILinkOwner, ISupportInitialize
    {
        readonly ToolStrip strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Fill };
        ToolbarFormManager manager;

        public ToolbarFormControl()
        {
            TitleItemLinks = new BarItemLinkCollection(this);
            Dock = DockStyle.Top;
            Controls.Add(strip);
        }

        public BarItemLinkCollection TitleItemLinks { get; }
        public Form ToolbarForm { get; set; }

        public ToolbarFormManager Manager
        {
            get => manager;
            set { manager = value; if (value != null) foreach (var link in TitleItemLinks) link.Item.Adopt(value); }
        }

        BarManager ILinkOwner.Manager => manager;

        void ILinkOwner.LinksChanged() { LinkViews.Fill(strip.Items, TitleItemLinks, false); }

        protected override Size DefaultSize => new Size(400, 32);

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ToolbarFormManager : BarManager
    {
        public ToolbarFormManager(IContainer container) : base(container) { }

        public event ShortcutItemClickEventHandler ShortcutItemClick;

        internal override void OnShortcut(BarItem item)
        {
            ShortcutItemClick?.Invoke(this, new ShortcutItemClickEventArgs(item));
        }
    }
}
