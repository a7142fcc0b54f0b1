// Stand-in for DevExpress WinForms controls: tool tips over System.Windows.Forms.ToolTip.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum ToolTipType { Default, Standard, SuperTip, Flyout }
    public enum ToolTipIconType { None, Application, Asterisk, Error, Exclamation, Hand, Information, Question, Warning, WindLogo }
    public enum ToolTipAnchor { Default, Cursor, Object }

    public class BaseToolTipItem
    {
        public string Text { get; set; } = "";
    }

    public class ToolTipItem : BaseToolTipItem
    {
        public int LeftIndent { get; set; }
    }

    public class ToolTipTitleItem : ToolTipItem { }

    public class ToolTipItemCollection : DXCollection<BaseToolTipItem> { }

    public class ToolTipSetupItem
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; }
    }

    public class SuperToolTipSetupArgs
    {
        public ToolTipSetupItem Title { get; } = new ToolTipSetupItem();
        public ToolTipSetupItem Contents { get; } = new ToolTipSetupItem();
        public ToolTipSetupItem Footer { get; } = new ToolTipSetupItem();
        public bool ShowFooterSeparator { get; set; }
        public DefaultBoolean AllowHtmlText { get; set; }
    }

    /// <summary>Tool tip made of a title, contents and a footer; shown as plain text.</summary>
    public class SuperToolTip
    {
        public ToolTipItemCollection Items { get; } = new ToolTipItemCollection();
        public DefaultBoolean AllowHtmlText { get; set; }

        public void Setup(SuperToolTipSetupArgs args)
        {
            Items.Clear();
            if (args.Title.Text.Length > 0) Items.Add(new ToolTipTitleItem { Text = args.Title.Text });
            if (args.Contents.Text.Length > 0) Items.Add(new ToolTipItem { Text = args.Contents.Text });
            if (args.Footer.Text.Length > 0) Items.Add(new ToolTipItem { Text = (args.ShowFooterSeparator ? "――――\n" : "") + args.Footer.Text });
        }

        /// <summary>Title (first title item) and the text of the other items, tags removed.</summary>
        public override string ToString()
        {
            return string.Join("\n\n", Items.Select(i => HtmlText.Strip(i.Text)));
        }
    }

    public class ToolTipControlInfo
    {
        public ToolTipControlInfo(object obj, string text, string title)
        {
            Object = obj; Text = text; Title = title;
        }
        public object Object { get; }
        public string Text { get; }
        public string Title { get; }
    }

    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Point position) { ControlMousePosition = position; }
        public Point ControlMousePosition { get; }
        public ToolTipControlInfo Info { get; set; }
    }

    /// <summary>Shows tool tips for controls; a control attached with Attach asks GetActiveObjectInfo as the mouse moves.</summary>
    public class ToolTipController : Component
    {
        readonly ToolTip tip = new ToolTip();

        public ToolTipController() { }
        public ToolTipController(IContainer container) { container?.Add(this); }

        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;
        public event HyperlinkClickEventHandler HyperlinkClick;

        public bool AllowHtmlText { get; set; }
        public int AutoPopDelay { get => tip.AutoPopDelay; set => tip.AutoPopDelay = value; }
        public int InitialDelay { get => tip.InitialDelay; set => tip.InitialDelay = value; }
        public bool KeepWhileHovered { get; set; }
        public bool Rounded { get; set; }
        public bool ShowBeak { get => tip.IsBalloon; set => tip.IsBalloon = value; }
        public ToolTipType ToolTipType { get; set; }

        public void SetToolTip(Control control, string text)
        {
            tip.SetToolTip(control, HtmlText.Strip(text ?? ""));
        }

        public void SetSuperTip(Control control, SuperToolTip superTip)
        {
            tip.SetToolTip(control, superTip?.ToString() ?? "");
        }

        /// <summary>Lets GetActiveObjectInfo supply the tip for the part of the control under the mouse.</summary>
        public void Attach(Control control)
        {
            object last = null;
            control.MouseMove += (s, e) =>
            {
                if (GetActiveObjectInfo == null) return;
                var args = new ToolTipControllerGetActiveObjectInfoEventArgs(e.Location);
                GetActiveObjectInfo(this, args);
                object key = args.Info?.Object;
                if (Equals(key, last)) return;
                last = key;
                tip.SetToolTip(control, args.Info == null ? "" : HtmlText.Strip((args.Info.Title ?? "") + "\n" + args.Info.Text));
            };
        }

        internal void RaiseHyperlinkClick(object sender, HyperlinkClickEventArgs e) { HyperlinkClick?.Invoke(sender, e); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) tip.Dispose();
            base.Dispose(disposing);
        }
    }

    public class DefaultToolTipController : Component
    {
        static readonly ToolTipController shared = new ToolTipController();

        public DefaultToolTipController(IContainer container) { container?.Add(this); }

        public ToolTipController DefaultController => shared;

        public void SetAllowHtmlText(Control control, DefaultBoolean value) { }

        internal static ToolTipController Shared => shared;
    }
}
