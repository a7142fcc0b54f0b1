// Stand-in for DevExpress WinForms controls: forms, user controls, panels, buttons, scroll bars, list boxes and dialogs.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.Utils.CommonDialogs;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.TableLayout;

namespace DevExpress.XtraEditors
{
    public class FormIconOptions
    {
        readonly Form form;
        internal FormIconOptions(Form form) { this.form = form; }
        public Icon Icon { get => form.Icon; set { if (value != null) form.Icon = value; } }
        public bool ShowIcon { get => form.ShowIcon; set => form.ShowIcon = value; }
    }

    /// <summary>Form in the one palette; Appearance sets its colours and font.</summary>
    public class XtraForm : Form
    {
        public XtraForm()
        {
            BackColor = SkinPalette.Back;
            ForeColor = SkinPalette.Fore;
            IconOptions = new FormIconOptions(this);
            Appearance.Bind(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public FormIconOptions IconOptions { get; }
        public FormBorderEffect FormBorderEffect { get; set; }
    }

    public class XtraUserControl : UserControl
    {
        public XtraUserControl()
        {
            BackColor = SkinPalette.Back;
            ForeColor = SkinPalette.Fore;
            Appearance.Bind(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    /// <summary>Panel with an appearance and a DevExpress border style (drawn as a one-pixel frame).</summary>
    public class PanelControl : Panel, ISupportInitialize
    {
        BorderStyles borderStyle;

        public PanelControl()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            Appearance.Changed += (s, e) => { Appearance.ApplyTo(this); Invalidate(); };
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public new BorderStyles BorderStyle { get => borderStyle; set { borderStyle = value; Invalidate(); } }

        protected virtual bool DrawsBorder => borderStyle != BorderStyles.NoBorder;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (DrawsBorder)
                using (var p = new Pen(Appearance.Options.UseBorderColor && !Appearance.BorderColor.IsEmpty ? Appearance.BorderColor : SkinPalette.Border))
                    e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Panel with a caption bar showing Text.</summary>
    public class GroupControl : PanelControl
    {
        public GroupControl()
        {
            AppearanceCaption.Changed += (s, e) => { UpdatePadding(); Invalidate(); };
            UpdatePadding();
        }

        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();

        int CaptionHeight => (AppearanceCaption.HasFont ? AppearanceCaption.Font : Font).Height + 6;

        void UpdatePadding() { Padding = new Padding(2, CaptionHeight + 2, 2, 2); }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var cap = new Rectangle(0, 0, Width, CaptionHeight);
            using (var b = new SolidBrush(SkinPalette.Button)) e.Graphics.FillRectangle(b, cap);
            TextRenderer.DrawText(e.Graphics, Text, AppearanceCaption.HasFont ? AppearanceCaption.Font : Font, Rectangle.Inflate(cap, -4, 0),
                AppearanceCaption.Options.UseForeColor ? AppearanceCaption.ForeColor : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            using (var p = new Pen(SkinPalette.Border)) e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }
    }

    /// <summary>SplitContainer; Horizontal=true puts the panels side by side.</summary>
    public class SplitContainerControl : SplitContainer
    {
        int position = -1;

        public SplitContainerControl() { BackColor = SkinPalette.Border; }

        public bool Horizontal
        {
            get => Orientation == Orientation.Vertical;
            set => Orientation = value ? Orientation.Vertical : Orientation.Horizontal;
        }

        public int SplitterPosition
        {
            get => SplitterDistance;
            set { position = value; ApplyPosition(); }
        }

        void ApplyPosition()
        {
            int size = Orientation == Orientation.Vertical ? Width : Height;
            if (position > Panel1MinSize && position < size - Panel2MinSize - SplitterWidth) SplitterDistance = position;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (position >= 0 && FixedPanel == FixedPanel.None) { ApplyPosition(); position = -1; }
        }

        protected override void OnControlAdded(ControlEventArgs e) { base.OnControlAdded(e); Panel1.BackColor = Panel2.BackColor = SkinPalette.Back; }
    }

    public class BaseButtonImageOptions
    {
        internal event EventHandler Changed;
        Image image;
        public DefaultBoolean AllowGlyphSkinning { get; set; }
        public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public ImageLocation Location { get; set; }
    }

    /// <summary>Flat button in the palette; ImageOptions.Image shows beside the text.</summary>
    public class BaseButton : Button
    {
        ToolTipController toolTipController;
        string toolTip = "";

        public BaseButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = SkinPalette.Border;
            BackColor = SkinPalette.Button;
            ForeColor = SkinPalette.Fore;
            UseVisualStyleBackColor = false;
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
            ImageOptions.Changed += (s, e) =>
            {
                Image = ImageOptions.Image;
                ImageAlign = ContentAlignment.MiddleCenter;
                TextImageRelation = string.IsNullOrEmpty(Text) ? TextImageRelation.Overlay : TextImageRelation.ImageBeforeText;
            };
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();
        public BaseButtonImageOptions ImageOptions { get; } = new BaseButtonImageOptions();
        public DefaultBoolean ShowFocusRectangle { get; set; }
        public IDXMenuManager MenuManager { get; set; }

        public bool AllowFocus
        {
            get => GetStyle(ControlStyles.Selectable);
            set => SetStyle(ControlStyles.Selectable, value);
        }

        public ToolTipController ToolTipController { get => toolTipController; set { toolTipController = value; UpdateToolTip(); } }
        public string ToolTip { get => toolTip; set { toolTip = value ?? ""; UpdateToolTip(); } }

        void UpdateToolTip() { (toolTipController ?? DefaultToolTipController.Shared).SetToolTip(this, toolTip); }

        protected override bool ShowFocusCues => ShowFocusRectangle != DefaultBoolean.False && base.ShowFocusCues;
    }

    public class SimpleButton : BaseButton { }

    /// <summary>Toggle button: a click flips Checked.</summary>
    public class CheckButton : SimpleButton
    {
        bool isChecked;

        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                BackColor = value ? SkinPalette.Highlight : (Appearance.Options.UseBackColor && !Appearance.BackColor.IsEmpty ? Appearance.BackColor : SkinPalette.Button);
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            Checked = !Checked;
            base.OnClick(e);
        }
    }

    /// <summary>Button that opens DropDownControl (a popup menu) under itself.</summary>
    public class DropDownButton : SimpleButton
    {
        public DropDownArrowStyle DropDownArrowStyle { get; set; }
        public IDXDropDownControl DropDownControl { get; set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            DropDownControl?.Show(MenuManager, this, new Point(0, Height));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (DropDownArrowStyle != DropDownArrowStyle.Hide && DropDownControl != null)
                using (var b = new SolidBrush(ForeColor))
                    e.Graphics.FillPolygon(b, new[] { new Point(Width - 10, Height / 2 - 1), new Point(Width - 4, Height / 2 - 1), new Point(Width - 7, Height / 2 + 2) });
        }
    }

    public class HScrollBar : System.Windows.Forms.HScrollBar
    {
        public void BeginUpdate() { SuspendLayout(); }
        public void EndUpdate() { ResumeLayout(); }
    }

    public class VScrollBar : System.Windows.Forms.VScrollBar
    {
        public void BeginUpdate() { SuspendLayout(); }
        public void EndUpdate() { ResumeLayout(); }
    }

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public ListBoxControl()
        {
            BackColor = SkinPalette.EditBack;
            ForeColor = SkinPalette.Fore;
            BorderStyle = BorderStyle.None;
            IntegralHeight = false;
        }

        public int ItemCount => Items.Count;
        public ItemTemplateCollection Templates { get; } = new ItemTemplateCollection();

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>CheckedListBox whose CheckedListBoxItem items follow their check marks.</summary>
    public class CheckedListBoxControl : CheckedListBox, ISupportInitialize
    {
        public CheckedListBoxControl()
        {
            BackColor = SkinPalette.EditBack;
            ForeColor = SkinPalette.Fore;
            BorderStyle = BorderStyle.None;
            CheckOnClick = true;
            IntegralHeight = false;
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public DefaultBoolean AllowHtmlDraw { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool ShowFocusRect { get; set; }

        protected override void OnItemCheck(ItemCheckEventArgs e)
        {
            if (Items[e.Index] is CheckedListBoxItem i) i.CheckState = e.NewValue;
            base.OnItemCheck(e);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            for (int n = 0; n < Items.Count; n++)
                if (Items[n] is CheckedListBoxItem i) SetItemCheckState(n, i.CheckState);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Wraps the sealed OpenFileDialog.</summary>
    public class XtraOpenFileDialog : Component
    {
        readonly OpenFileDialog dialog = new OpenFileDialog();

        public string FileName { get => dialog.FileName; set => dialog.FileName = value; }
        public string[] FileNames => dialog.FileNames;
        public string SafeFileName => dialog.SafeFileName;
        public string Filter { get => dialog.Filter; set => dialog.Filter = value; }
        public int FilterIndex { get => dialog.FilterIndex; set => dialog.FilterIndex = value; }
        public bool Multiselect { get => dialog.Multiselect; set => dialog.Multiselect = value; }
        public string Title { get => dialog.Title; set => dialog.Title = value; }

        public DialogResult ShowDialog() { return dialog.ShowDialog(); }

        protected override void Dispose(bool disposing) { if (disposing) dialog.Dispose(); base.Dispose(disposing); }
    }

    /// <summary>Wraps the sealed SaveFileDialog.</summary>
    public class XtraSaveFileDialog : Component
    {
        readonly SaveFileDialog dialog = new SaveFileDialog();

        public string FileName { get => dialog.FileName; set => dialog.FileName = value; }
        public string Filter { get => dialog.Filter; set => dialog.Filter = value; }
        public int FilterIndex { get => dialog.FilterIndex; set => dialog.FilterIndex = value; }
        public string InitialDirectory { get => dialog.InitialDirectory; set => dialog.InitialDirectory = value; }
        public bool RestoreDirectory { get => dialog.RestoreDirectory; set => dialog.RestoreDirectory = value; }

        public DialogResult ShowDialog() { return dialog.ShowDialog(); }

        protected override void Dispose(bool disposing) { if (disposing) dialog.Dispose(); base.Dispose(disposing); }
    }

    /// <summary>Wraps the sealed FolderBrowserDialog.</summary>
    public class XtraFolderBrowserDialog : Component
    {
        readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

        public FolderBrowserDialogStyle DialogStyle { get; set; }
        public string SelectedPath { get => dialog.SelectedPath; set => dialog.SelectedPath = value; }
        public string Title { get => dialog.Description; set => dialog.Description = value; }

        public DialogResult ShowDialog() { return dialog.ShowDialog(); }

        protected override void Dispose(bool disposing) { if (disposing) dialog.Dispose(); base.Dispose(disposing); }
    }
}

namespace DevExpress.XtraEditors.Base
{
    public class XtraCommonDialog
    {
        /// <summary>Prepares the common dialogs; the wrapped WinForms dialogs need nothing.</summary>
        public static void ForceInitialize() { }
    }
}

namespace DevExpress.XtraEditors.ColorPick.Picker
{
    /// <summary>Colour picker form; shown as the WinForms colour dialog.</summary>
    public class FrmColorPicker : Form
    {
        public FrmColorPicker(RepositoryItemColorPickEdit properties) { }

        public Color SelectedColor { get; set; }

        public new DialogResult ShowDialog() { return ShowDialog(null); }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            using (var d = new ColorDialog { Color = SelectedColor, FullOpen = true })
            {
                DialogResult r = owner == null ? d.ShowDialog() : d.ShowDialog(owner);
                if (r == DialogResult.OK) SelectedColor = d.Color;
                return r;
            }
        }
    }
}

namespace DevExpress.XtraEditors.TableLayout
{
    public class TableDefinitionLength
    {
        public double Value { get; set; }
    }

    public class TableColumnDefinition
    {
        public TableDefinitionLength Length { get; } = new TableDefinitionLength();
    }

    public class TableRowDefinition
    {
        public TableDefinitionLength Length { get; } = new TableDefinitionLength();
    }

    public class TableColumnDefinitionCollection : DXCollection<TableColumnDefinition> { }
    public class TableRowDefinitionCollection : DXCollection<TableRowDefinition> { }

    /// <summary>A table layout for drawing one list item.</summary>
    public class ItemTemplateBase
    {
        public string Name { get; set; }
    }

    public class ItemTemplateCollection : DXCollection<ItemTemplateBase> { }
}
