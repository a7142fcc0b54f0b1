// Stand-in for DevExpress WinForms controls: check, picture, progress and track bar editors.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>Editor over a CheckBox; the value is a bool.</summary>
    public class CheckEdit : BaseEdit
    {
        public CheckEdit() { EditValue = false; }

        public override string EditorTypeName => "CheckEdit";
        public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)base.Properties;

        public event EventHandler CheckedChanged;

        protected override Type InnerType => typeof(CheckBox);

        protected override Control CreateInner()
        {
            var c = new CheckBox { FlatStyle = FlatStyle.Flat, UseVisualStyleBackColor = false };
            c.CheckedChanged += (s, e) => SetValueFromInner(c.Checked);
            return c;
        }

        protected override void ApplyProperties()
        {
            var c = (CheckBox)Inner;
            c.Text = Properties.Caption;
            c.AutoCheck = !Properties.ReadOnly;
            c.CheckAlign = Properties.GlyphAlignment == Utils.HorzAlignment.Center ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
        }

        protected override void WriteInner() { ((CheckBox)Inner).Checked = Checked; }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Checked
        {
            get => EditValue is bool b ? b : string.Equals(EditValue?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            set => EditValue = value;
        }
    }

    /// <summary>Shows an image (painted, scaled to fit).</summary>
    public class PictureEdit : BaseEdit
    {
        public override string EditorTypeName => "PictureEdit";
        public new RepositoryItemPictureEdit Properties => (RepositoryItemPictureEdit)base.Properties;

        public Image Image
        {
            get => EditValue as Image;
            set => EditValue = value;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Properties.Appearance.Options.UseBackColor ? Properties.Appearance.BackColor : BackColor);
            if (!(EditValue is Image img)) return;
            e.Graphics.InterpolationMode = Properties.PictureInterpolationMode == InterpolationMode.Invalid ? InterpolationMode.Default : Properties.PictureInterpolationMode;
            Rectangle c = ClientRectangle;
            float scale = Math.Min(1f, Math.Min((float)c.Width / img.Width, (float)c.Height / img.Height));
            int w = (int)(img.Width * scale), h = (int)(img.Height * scale);
            e.Graphics.DrawImage(img, c.X + (c.Width - w) / 2, c.Y + (c.Height - h) / 2, w, h);
        }
    }

    public class ProgressBarBaseControl : BaseEdit
    {
        public new RepositoryItemBaseProgressBar Properties => (RepositoryItemBaseProgressBar)base.Properties;

        protected override Type InnerType => typeof(ProgressBar);

        protected override Control CreateInner() { return new ProgressBar(); }

        protected override void ApplyProperties()
        {
            var p = (ProgressBar)Inner;
            p.Minimum = Math.Min(Properties.Minimum, Properties.Maximum);
            p.Maximum = Properties.Maximum;
        }

        protected override void WriteInner()
        {
            var p = (ProgressBar)Inner;
            p.Value = Math.Max(p.Minimum, Math.Min(p.Maximum, Position));
        }

        public int Position
        {
            get { try { return Convert.ToInt32(EditValue ?? 0); } catch (Exception) { return 0; } }
            set => EditValue = value;
        }
    }

    /// <summary>Progress bar; Position (EditValue) runs from Properties.Minimum to Maximum.</summary>
    public class ProgressBarControl : ProgressBarBaseControl
    {
        public ProgressBarControl() { EditValue = 0; }

        public override string EditorTypeName => "ProgressBarControl";
        public new RepositoryItemProgressBar Properties => (RepositoryItemProgressBar)base.Properties;

        public void PerformStep() { Position = Math.Min(Properties.Maximum, Position + Properties.Step); }
    }

    public class MarqueeProgressBarControl : ProgressBarBaseControl
    {
        public override string EditorTypeName => "MarqueeProgressBarControl";
        public new RepositoryItemMarqueeProgressBar Properties => (RepositoryItemMarqueeProgressBar)base.Properties;

        protected override void ApplyProperties()
        {
            var p = (ProgressBar)Inner;
            p.Style = ProgressBarStyle.Marquee;
        }

        protected override void WriteInner() { }
    }

    /// <summary>Slider over a TrackBar; the value is an int.</summary>
    public class TrackBarControl : BaseEdit
    {
        public TrackBarControl() { EditValue = 0; }

        public override string EditorTypeName => "TrackBarControl";
        public new RepositoryItemTrackBar Properties => (RepositoryItemTrackBar)base.Properties;

        public event EventHandler ValueChanged;

        protected override Type InnerType => typeof(TrackBar);

        protected override Control CreateInner()
        {
            var t = new TrackBar { AutoSize = false };
            t.ValueChanged += (s, e) => SetValueFromInner(t.Value);
            return t;
        }

        protected override void ApplyProperties()
        {
            var t = (TrackBar)Inner;
            t.Minimum = Math.Min(Properties.Minimum, Properties.Maximum);
            t.Maximum = Properties.Maximum;
            t.TickFrequency = Math.Max(1, Properties.TickFrequency);
            t.TickStyle = Properties.TickStyle;
            t.LargeChange = Properties.LargeChange;
            t.Enabled = !Properties.ReadOnly;
        }

        protected override void WriteInner()
        {
            var t = (TrackBar)Inner;
            t.Value = Math.Max(t.Minimum, Math.Min(t.Maximum, Value));
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public int Value
        {
            get { try { return Convert.ToInt32(EditValue ?? 0); } catch (Exception) { return 0; } }
            set => EditValue = value;
        }
    }

    /// <summary>Slider with two thumbs choosing a range (Value is a TrackBarRange).</summary>
    public class RangeTrackBarControl : BaseEdit
    {
        int drag = -1, dragStart;
        TrackBarRange dragFrom;

        public RangeTrackBarControl() { EditValue = new TrackBarRange(0, 10); }

        public override string EditorTypeName => "RangeTrackBarControl";
        public new RepositoryItemRangeTrackBar Properties => (RepositoryItemRangeTrackBar)base.Properties;

        public event EventHandler ValueChanged;

        public bool AllowRangeDragging { get; set; } = true;

        public TrackBarRange Value
        {
            get => EditValue as TrackBarRange ?? new TrackBarRange(Properties.Minimum, Properties.Minimum);
            set => EditValue = value;
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        const int Thumb = 8;

        Rectangle Track => new Rectangle(Thumb, Height / 2 - 2, Math.Max(1, Width - 2 * Thumb), 4);

        int ToX(int v)
        {
            int span = Math.Max(1, Properties.Maximum - Properties.Minimum);
            return Track.X + (int)((long)(v - Properties.Minimum) * Track.Width / span);
        }

        int ToValue(int x)
        {
            int span = Properties.Maximum - Properties.Minimum;
            int v = Properties.Minimum + (int)Math.Round((double)(x - Track.X) * span / Track.Width);
            return Math.Max(Properties.Minimum, Math.Min(Properties.Maximum, v));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle t = Track;
            using (var b = new SolidBrush(SkinPalette.Border)) g.FillRectangle(b, t);
            int x0 = ToX(Value.Minimum), x1 = ToX(Value.Maximum);
            using (var b = new SolidBrush(Enabled ? SkinPalette.Highlight : Color.Gray)) g.FillRectangle(b, x0, t.Y, Math.Max(1, x1 - x0), t.Height);
            if (Properties.TickStyle != TickStyle.None && Properties.TickFrequency > 0)
                using (var p = new Pen(SkinPalette.Border))
                    for (int v = Properties.Minimum; v <= Properties.Maximum; v += Math.Max(Properties.TickFrequency, (Properties.Maximum - Properties.Minimum) / 50 + 1))
                        g.DrawLine(p, ToX(v), t.Bottom + 4, ToX(v), t.Bottom + 7);
            foreach (int x in new[] { x0, x1 })
                using (var b = new SolidBrush(SkinPalette.Fore))
                    g.FillPolygon(b, new[] { new Point(x - Thumb / 2, t.Y - 6), new Point(x + Thumb / 2, t.Y - 6), new Point(x + Thumb / 2, t.Bottom + 2), new Point(x, t.Bottom + 6), new Point(x - Thumb / 2, t.Bottom + 2) });
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (Properties.ReadOnly || e.Button != MouseButtons.Left) return;
            int x0 = ToX(Value.Minimum), x1 = ToX(Value.Maximum);
            if (Math.Abs(e.X - x0) <= Thumb && Math.Abs(e.X - x0) <= Math.Abs(e.X - x1)) drag = 0;
            else if (Math.Abs(e.X - x1) <= Thumb) drag = 1;
            else if (AllowRangeDragging && e.X > x0 && e.X < x1) drag = 2;
            else drag = Math.Abs(e.X - x0) < Math.Abs(e.X - x1) ? 0 : 1;
            dragStart = e.X; dragFrom = Value;
            if (drag < 2) OnMouseMove(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (drag < 0) return;
            int v = ToValue(e.X);
            TrackBarRange r = Value;
            if (drag == 0) Value = new TrackBarRange(Math.Min(v, r.Maximum), r.Maximum);
            else if (drag == 1) Value = new TrackBarRange(r.Minimum, Math.Max(v, r.Minimum));
            else
            {
                int d = ToValue(e.X) - ToValue(dragStart);
                d = Math.Max(Properties.Minimum - dragFrom.Minimum, Math.Min(Properties.Maximum - dragFrom.Maximum, d));
                Value = new TrackBarRange(dragFrom.Minimum + d, dragFrom.Maximum + d);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            drag = -1;
        }
    }
}
