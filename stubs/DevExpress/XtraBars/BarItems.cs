// Stand-in for DevExpress WinForms controls: bar items and their links, shown as WinForms tool strip items.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarItemLinkAlignment { Default, Left, Right }
    public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
    [Flags] public enum BarLinkUserDefines { None = 0, Caption = 1, Glyph = 2, PaintStyle = 4, Width = 8 }
    public enum CheckBoxVisibility { None, BeforeText, AfterText }
    public enum ToolTipAnchor { Default, BarItemLink, Cursor }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class BarShortcut
    {
        public BarShortcut(Keys key) { Key = key; }
        public Keys Key { get; }
    }

    /// <summary>Something that shows a list of links: a bar, a sub menu, a popup menu, a title bar.</summary>
    interface ILinkOwner
    {
        BarManager Manager { get; }
        void LinksChanged();
    }

    /// <summary>One place where an item appears; the item keeps one tool strip item per shown link.</summary>
    public class BarItemLink
    {
        bool beginGroup;
        internal readonly ILinkOwner Owner;

        internal BarItemLink(BarItem item, ILinkOwner owner, bool beginGroup)
        {
            Item = item; Owner = owner; this.beginGroup = beginGroup;
        }

        public BarItem Item { get; }
        public string Caption => Item.Caption;

        public bool BeginGroup
        {
            get => beginGroup;
            set { beginGroup = value; Owner?.LinksChanged(); }
        }

        public void Focus()
        {
            var view = Item.views.FirstOrDefault(v => v.Tag == this && v.Owner != null);
            if (view is ToolStripControlHost host) host.Control.Focus();
            else view?.Select();
        }
    }

    public class BarItemLinkCollection : Collection<BarItemLink>
    {
        readonly ILinkOwner owner;

        internal BarItemLinkCollection(ILinkOwner owner) { this.owner = owner; }

        public BarItemLink Add(BarItem item) => Add(item, false);

        public BarItemLink Add(BarItem item, bool beginGroup)
        {
            var link = new BarItemLink(item, owner, beginGroup);
            Add(link);
            return link;
        }

        protected override void InsertItem(int index, BarItemLink link)
        {
            base.InsertItem(index, link);
            if (owner == null) return;
            link.Item.Links.Add(link);
            if (owner.Manager != null) link.Item.Adopt(owner.Manager);
            owner.LinksChanged();
        }

        protected override void RemoveItem(int index)
        {
            var link = this[index];
            base.RemoveItem(index);
            if (owner == null) return;
            link.Item.Links.Remove(link);
            owner.LinksChanged();
        }

        protected override void ClearItems()
        {
            if (owner != null)
                foreach (var link in this) link.Item.Links.Remove(link);
            base.ClearItems();
            owner?.LinksChanged();
        }
    }

    /// <summary>Designer form of a link: the item and whether a separator goes before it.</summary>
    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible,
            bool mostRecentlyUsed, int width, Image glyph, BarItemPaintStyle paintStyle, string keyTip, string dropDownKeyTip)
            : this(item, beginGroup) { }
        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    /// <summary>Designer link list; each entry becomes a link of the owner.</summary>
    public class LinksInfo : DXCollection<LinkPersistInfo>
    {
        readonly BarItemLinkCollection links;
        internal LinksInfo(BarItemLinkCollection links) { this.links = links; }

        protected override void InsertItem(int index, LinkPersistInfo info)
        {
            base.InsertItem(index, info);
            links.Add(info.Item, info.BeginGroup);
        }
    }

    public class BarItemImageOptions
    {
        readonly BarItem owner;
        Image image;
        int imageIndex = -1;
        internal BarItemImageOptions(BarItem owner) { this.owner = owner; }
        public Image Image { get => image; set { image = value; owner.Refresh(); } }
        public Image LargeImage { get; set; }
        public int ImageIndex { get => imageIndex; set { imageIndex = value; owner.Refresh(); } }
        public DefaultBoolean AllowGlyphSkinning { get; set; }
    }

    public class StateAppearances
    {
        public AppearanceObject Normal { get; } = new AppearanceObject();
    }

    /// <summary>Items with a separator before each link that begins a group.</summary>
    static class LinkViews
    {
        internal static void Fill(ToolStripItemCollection target, IEnumerable<BarItemLink> links, bool inMenu)
        {
            Release(target);
            bool first = true;
            foreach (var link in links.ToList())
            {
                if (link.BeginGroup && !first) target.Add(new ToolStripSeparator());
                target.Add(link.Item.CreateView(link, inMenu));
                first = false;
            }
        }

        /// <summary>Forgets the views of a list (and of its sub menus) and empties it.</summary>
        internal static void Release(ToolStripItemCollection items)
        {
            foreach (ToolStripItem view in items.Cast<ToolStripItem>().ToList())
            {
                if (view.Tag is BarItemLink link) link.Item.views.Remove(view);
                if (view is ToolStripDropDownItem dd && dd.HasDropDownItems) Release(dd.DropDownItems);
            }
            items.Clear();
        }
    }

    /// <summary>A command; every link of it is shown by its own tool strip item, kept in step here.</summary>
    public class BarItem : Component
    {
        string caption = "", hint;
        bool enabled = true;
        BarItemVisibility visibility;
        BarItemPaintStyle paintStyle;
        BarItemLinkAlignment alignment;
        SuperToolTip superTip;
        int updating;
        internal readonly List<ToolStripItem> views = new List<ToolStripItem>();

        public BarItem()
        {
            ImageOptions = new BarItemImageOptions(this);
            Links = new BarItemLinkCollection(null);
        }

        public event ItemClickEventHandler ItemClick;

        public string Caption { get => caption; set { caption = value ?? ""; Refresh(); } }
        public bool Enabled { get => enabled; set { enabled = value; Refresh(); } }
        public BarItemVisibility Visibility { get => visibility; set { visibility = value; Refresh(); } }
        public BarItemPaintStyle PaintStyle { get => paintStyle; set { paintStyle = value; Refresh(); } }
        public BarItemLinkAlignment Alignment { get => alignment; set { alignment = value; Refresh(); } }
        public string Hint { get => hint; set { hint = value; Refresh(); } }
        public SuperToolTip SuperTip { get => superTip; set { superTip = value; Refresh(); } }
        public Image Glyph { get => ImageOptions.Image; set => ImageOptions.Image = value; }
        public int ImageIndex { get => ImageOptions.ImageIndex; set => ImageOptions.ImageIndex = value; }
        public BarItemImageOptions ImageOptions { get; }
        public StateAppearances ItemAppearance { get; } = new StateAppearances();
        public DefaultBoolean AllowGlyphSkinning { get; set; }
        public DefaultBoolean ShowItemShortcut { get; set; }
        public BarShortcut ItemShortcut { get; set; }
        public string ShortcutKeyDisplayString { get; set; }
        public string Description { get; set; }
        public object Tag { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public BarManager Manager { get; private set; }
        public BarItemLinkCollection Links { get; }

        public void BeginUpdate() { updating++; }
        public void EndUpdate() { if (--updating <= 0) { updating = 0; Refresh(); } }

        /// <summary>Takes the manager of the first place the item is shown in (for images and shortcuts).</summary>
        internal virtual void Adopt(BarManager manager)
        {
            if (Manager != null) return;
            Manager = manager;
            manager.Known.Add(this);
            Refresh();
        }

        internal void Refresh()
        {
            if (updating > 0) return;
            foreach (var view in views.ToArray()) Apply(view);
        }

        internal ToolStripItem CreateView(BarItemLink link, bool inMenu)
        {
            var view = NewView(inMenu);
            view.Tag = link;
            view.Click += (s, e) => OnViewClick();
            views.Add(view);
            Apply(view);
            return view;
        }

        internal virtual ToolStripItem NewView(bool inMenu) => inMenu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();

        internal Image ShownImage
        {
            get
            {
                if (ImageOptions.Image != null) return ImageOptions.Image;
                var images = Manager?.Images?.Images;
                int index = ImageOptions.ImageIndex;
                return images != null && index >= 0 && index < images.Count ? images[index] : null;
            }
        }

        internal virtual void Apply(ToolStripItem view)
        {
            view.Text = caption;
            view.Enabled = enabled;
            view.Visible = visibility != BarItemVisibility.Never;
            view.ToolTipText = hint ?? superTip?.ToString() ?? "";
            view.Alignment = alignment == BarItemLinkAlignment.Right ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left;
            var image = ShownImage;
            view.Image = image;
            if (view is ToolStripMenuItem menuItem)
            {
                menuItem.ShortcutKeyDisplayString = ShortcutKeyDisplayString;
                view.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            }
            else if (paintStyle == BarItemPaintStyle.Caption || image == null)
                view.DisplayStyle = ToolStripItemDisplayStyle.Text;
            else
                view.DisplayStyle = paintStyle == BarItemPaintStyle.CaptionGlyph ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
            var normal = ItemAppearance.Normal;
            if (normal.Options.UseFont) view.Font = normal.Font;
            if (normal.Options.UseForeColor) view.ForeColor = normal.ForeColor;
        }

        internal virtual void OnViewClick() { PerformClick(); }

        public void PerformClick()
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    public class BarButtonItem : BarItem { }

    public class BarCheckItem : BarItem
    {
        bool isChecked;
        public event EventHandler CheckedChanged;
        public CheckBoxVisibility CheckBoxVisibility { get; set; }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                Refresh();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override void Apply(ToolStripItem view)
        {
            base.Apply(view);
            if (view is ToolStripMenuItem m) m.Checked = isChecked;
            else if (view is ToolStripButton b) b.Checked = isChecked;
        }

        internal override void OnViewClick()
        {
            Checked = !Checked;
            base.OnViewClick();
        }
    }

    public class BarToggleSwitchItem : BarCheckItem { }

    /// <summary>Text shown in a bar (status bar cells).</summary>
    public class BarStaticItem : BarItem
    {
        public XtraEditors.Controls.BorderStyles Border { get; set; }
        public int LeftIndent { get; set; }
        public int RightIndent { get; set; }

        internal override ToolStripItem NewView(bool inMenu) => new ToolStripLabel();

        internal override void Apply(ToolStripItem view)
        {
            base.Apply(view);
            view.Margin = new Padding(LeftIndent + 2, 1, RightIndent + 2, 2);
        }
    }

    /// <summary>An item that holds links of its own (sub menus).</summary>
    public class BarCustomContainerItem : BarItem, ILinkOwner
    {
        public BarCustomContainerItem()
        {
            ItemLinks = new BarItemLinkCollection(this);
            LinksPersistInfo = new LinksInfo(ItemLinks);
        }

        public BarItemLinkCollection ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }

        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);

        public void ClearLinks() { ItemLinks.Clear(); }

        internal virtual void OnPopup() { }

        internal override void Adopt(BarManager manager)
        {
            if (Manager != null) return;
            base.Adopt(manager);
            foreach (var link in ItemLinks) link.Item.Adopt(manager);
        }

        void ILinkOwner.LinksChanged()
        {
            // Sub menus are filled when they open; until then one placeholder lets them open.
            foreach (var view in views.OfType<ToolStripDropDownItem>())
            {
                if (view.DropDown.Visible) LinkViews.Fill(view.DropDownItems, ItemLinks, true);
                else if (!view.HasDropDownItems && ItemLinks.Count > 0) view.DropDownItems.Add(new ToolStripSeparator());
            }
        }

        internal override ToolStripItem NewView(bool inMenu)
        {
            ToolStripDropDownItem view = inMenu ? new ToolStripMenuItem() : (ToolStripDropDownItem)new ToolStripDropDownButton { ShowDropDownArrow = false };
            view.DropDownItems.Add(new ToolStripSeparator());
            view.DropDownOpening += (s, e) =>
            {
                OnPopup();
                LinkViews.Fill(view.DropDownItems, ItemLinks, true);
                if (view.DropDownItems.Count == 0) view.DropDownItems.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
            };
            return view;
        }

        internal override void OnViewClick() { }
    }

    public class BarSubItem : BarCustomContainerItem
    {
        public event EventHandler Popup;
        internal override void OnPopup() { Popup?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>Hosts an editor made from a repository item.</summary>
    public class BarEditItem : BarItem
    {
        object editValue;
        bool syncing;
        RepositoryItem edit;
        Size size;

        public event EventHandler EditValueChanged;
        public RepositoryItem Edit { get => edit; set { edit = value; Remake(); } }
        public Size Size { get => size; set { size = value; Remake(); } }

        /// <summary>Views made before the editor or its size was set are made again.</summary>
        void Remake() { foreach (var link in Links) link.Owner.LinksChanged(); }

        public object EditValue
        {
            get => editValue;
            set
            {
                if (Equals(editValue, value)) return;
                editValue = value;
                syncing = true;
                try
                {
                    foreach (var host in views.OfType<ToolStripControlHost>())
                        if (host.Control is BaseEdit edit) edit.EditValue = value;
                }
                finally { syncing = false; }
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override ToolStripItem NewView(bool inMenu)
        {
            Control editor = Edit?.CreateEditor() ?? (Control)new TextBox();
            if (editor is BaseEdit edit)
            {
                edit.EditValue = editValue;
                edit.EditValueChanged += (s, e) => { if (!syncing) EditValue = edit.EditValue; };
            }
            var host = new ToolStripControlHost(editor) { AutoSize = false };
            host.Size = new Size(Size.Width > 0 ? Size.Width : 150, Size.Height > 0 ? Size.Height : 22);
            return host;
        }

        internal override void Apply(ToolStripItem view)
        {
            view.Enabled = Enabled;
            view.Visible = Visibility != BarItemVisibility.Never;
            view.Alignment = Alignment == BarItemLinkAlignment.Right ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left;
        }

        internal override void OnViewClick() { }
    }
}
