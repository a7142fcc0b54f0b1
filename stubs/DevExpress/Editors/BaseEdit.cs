// Stand-in for DevExpress WinForms controls: the editor base (value, settings, painting, hosted native control).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors
{
    public enum DropDownArrowStyle { Default, Show, Hide, SplitButton }
    public enum FormBorderEffect { Default, None, Shadow, Glow }
    public enum HighlightStyle { Default, Standard, Skinned }
    public enum ImageAlignToText { None, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom, TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }
    public enum ImageLocation { Default, TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
    public enum TileControlImageToTextAlignment { Default, None, Left, Top, Right, Bottom }
    public enum TileItemContentAlignment { Default, TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight, Manual }
    public enum TileItemImageScaleMode { Default, NoScale, Stretch, ZoomInside, ZoomOutside, Squeeze, StretchHorizontal, StretchVertical }

    /// <summary>
    /// An editor: a value (EditValue) shown and edited under the settings of a repository item (Properties).
    /// Subclasses host a native WinForms control for the content; without one the registered painter draws it.
    /// </summary>
    public class BaseEdit : Control, ISupportInitialize
    {
        RepositoryItem properties;
        object editValue;
        BaseEditViewInfo viewInfo;
        Control inner;
        bool syncing;

        public BaseEdit()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            base.BackColor = SkinPalette.EditBack;
            base.ForeColor = SkinPalette.Fore;
            EditorClassInfo info = EditorRegistrationInfo.Default.Editors[EditorTypeName];
            Attach(info != null ? (RepositoryItem)Activator.CreateInstance(info.PropertiesType, true) : new RepositoryItem());
        }

        protected override Size DefaultSize => new Size(100, 20);

        public virtual string EditorTypeName => "BaseEdit";

        public RepositoryItem Properties => properties;

        /// <summary>Makes the editor use another item's settings (in-place editors share the cell's item).</summary>
        public void SetProperties(RepositoryItem item)
        {
            if (properties != null) properties.PropertiesChanged -= PropertiesChangedHandler;
            Attach(item);
        }

        void Attach(RepositoryItem item)
        {
            properties = item;
            viewInfo = null;
            item.PropertiesChanged += PropertiesChangedHandler;
            OnPropertiesChanged();
        }

        void PropertiesChangedHandler(object sender, EventArgs e) { OnPropertiesChanged(); }

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;

        public IDXMenuManager MenuManager { get; set; }

        public bool ReadOnly { get => properties.ReadOnly; set => properties.ReadOnly = value; }

        public virtual object EditValue
        {
            get => editValue;
            set
            {
                if (Equals(editValue, value)) return;
                var args = new ChangingEventArgs(value);
                EditValueChanging?.Invoke(this, args);
                if (args.Cancel) { SyncInner(); return; }
                editValue = value;
                OnEditValueChanged();
            }
        }

        protected virtual void OnEditValueChanged()
        {
            SyncInner();
            Invalidate();
            base.OnTextChanged(EventArgs.Empty);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The shown text of the value; setting it sets EditValue.</summary>
        public override string Text
        {
            get => properties == null || editValue == null || editValue is DBNull ? "" : editValue is string s ? s : properties.GetDisplayText(editValue);
            set { if (properties != null) EditValue = value; }
        }

        public BaseEditViewInfo ViewInfo
        {
            get
            {
                if (viewInfo == null || viewInfo.Item != properties) viewInfo = properties.CreateViewInfo();
                if (viewInfo is ButtonEditViewInfo bv) bv.NativeButtons = inner == null ? null : NativeButtons;
                viewInfo.Calc(ClientRectangle, editValue);
                return viewInfo;
            }
        }

        /// <summary>The hosted native control, or null when the painter draws the content.</summary>
        protected Control Inner => inner;

        /// <summary>Type of native control the current settings need (null: painted).</summary>
        protected virtual Type InnerType => null;

        /// <summary>Button kinds the native control shows itself.</summary>
        protected virtual ButtonPredefines[] NativeButtons => null;

        /// <summary>Creates the native control; subclasses wire its events to SetValueFromInner.</summary>
        protected virtual Control CreateInner() { return null; }

        /// <summary>Copies settings to the native control.</summary>
        protected virtual void ApplyProperties() { }

        /// <summary>Writes the value into the native control.</summary>
        protected virtual void WriteInner() { }

        /// <summary>Takes a value the user entered in the native control.</summary>
        protected void SetValueFromInner(object value)
        {
            if (syncing) return;
            syncing = true;
            try { EditValue = value; }
            finally { syncing = false; }
            if (!Equals(editValue, value)) SyncInner();
        }

        void SyncInner()
        {
            if (inner == null || syncing) return;
            syncing = true;
            try { WriteInner(); }
            finally { syncing = false; }
        }

        protected virtual void OnPropertiesChanged()
        {
            if (properties == null) return;
            Type t = InnerType;
            if (inner?.GetType() != t)
            {
                if (inner != null) { Controls.Remove(inner); inner.Dispose(); inner = null; }
                if (t != null)
                {
                    inner = CreateInner();
                    inner.KeyDown += (s, e) => OnKeyDown(e);
                    inner.KeyUp += (s, e) => OnKeyUp(e);
                    inner.KeyPress += (s, e) => OnKeyPress(e);
                    inner.MouseDown += (s, e) => OnMouseDown(Translate(e));
                    inner.MouseUp += (s, e) => OnMouseUp(Translate(e));
                    inner.MouseWheel += (s, e) => OnMouseWheel(e);
                    inner.DoubleClick += (s, e) => OnDoubleClick(e);
                    inner.Enter += (s, e) => OnEnter(e);
                    inner.Leave += (s, e) => OnLeave(e);
                    Controls.Add(inner);
                }
            }
            if (inner != null)
            {
                AppearanceObject a = properties.Appearance;
                inner.BackColor = a.Options.UseBackColor && !a.BackColor.IsEmpty ? a.BackColor : BackColor;
                inner.ForeColor = a.Options.UseForeColor && !a.ForeColor.IsEmpty ? a.ForeColor : ForeColor;
                inner.Font = a.HasFont ? a.Font : Font;
                syncing = true;
                try { ApplyProperties(); WriteInner(); }
                finally { syncing = false; }
                LayoutInner();
            }
            Invalidate();
        }

        MouseEventArgs Translate(MouseEventArgs e)
        {
            return new MouseEventArgs(e.Button, e.Clicks, e.X + inner.Left, e.Y + inner.Top, e.Delta);
        }

        void LayoutInner()
        {
            if (inner == null) return;
            Rectangle r = ViewInfo.ContentRect;
            if (inner is TextBoxBase tb && !tb.Multiline) r = new Rectangle(r.X, r.Y + Math.Max(0, (r.Height - inner.Height) / 2), r.Width, inner.Height);
            inner.Bounds = r;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutInner();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            OnPropertiesChanged();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            inner?.Focus();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            properties.Draw(e.Graphics, ViewInfo);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (viewInfo is ButtonEditViewInfo bv && !properties.ReadOnly && Enabled)
            {
                EditorButton b = bv.ButtonAt(e.Location);
                if (b != null && b.Enabled) OnButtonPressed(b);
            }
        }

        /// <summary>A button of the editor was clicked.</summary>
        protected virtual void OnButtonPressed(EditorButton button)
        {
            (properties as RepositoryItemButtonEdit)?.RaiseButtonClick(this, new ButtonPressedEventArgs(button));
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && properties != null) properties.PropertiesChanged -= PropertiesChangedHandler;
            base.Dispose(disposing);
        }
    }
}
