// Stand-in for DevExpress WinForms controls: ChartControl drawing XY line series with GDI+.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
    public enum ViewType { Line, Point, Spline, Bar, Area, Pie }

    public class SeriesViewBase { }

    public class LineSeriesView : SeriesViewBase, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class SeriesPoint
    {
        public SeriesPoint(object argument, params double[] values) { Argument = argument; Values = values; }
        public object Argument { get; }
        public double[] Values { get; }
    }

    public class SeriesPointCollection : DXCollection<SeriesPoint> { }

    public class SeriesBase
    {
        public SeriesViewBase View { get; set; }
    }

    public class Series : SeriesBase
    {
        public Series(string name, ViewType viewType) { Name = name; }
        public string Name { get; set; }
        public SeriesPointCollection Points { get; } = new SeriesPointCollection();
    }

    public class SeriesCollection : DXCollection<Series> { }

    public class ChartTitle
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; }
        public Color TextColor { get; set; }
    }

    public class ChartTitleCollection : DXCollection<ChartTitle> { }

    public class AxisTitle
    {
        public string Text { get; set; } = "";
        public StringAlignment Alignment { get; set; } = StringAlignment.Center;
        public DefaultBoolean EnableAntialiasing { get; set; }
        public Font Font { get; set; }
        public Color TextColor { get; set; }
        public DefaultBoolean Visibility { get; set; }
    }

    public class Axis
    {
        public AxisTitle Title { get; } = new AxisTitle();
    }

    public class AxisX : Axis { }
    public class AxisY : Axis { }

    public class Diagram { }

    public class XYDiagram : Diagram
    {
        public AxisX AxisX { get; } = new AxisX();
        public AxisY AxisY { get; } = new AxisY();
        public bool EnableAxisXScrolling { get; set; }
        public bool EnableAxisXZooming { get; set; }
        public bool EnableAxisYScrolling { get; set; }
        public bool EnableAxisYZooming { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    /// <summary>Chart drawing its series as lines over numbered axes, with titles and a legend.</summary>
    public class ChartControl : Control, ISupportInitialize
    {
        static readonly Color[] Palette =
        {
            Color.FromArgb(150, 200, 240), Color.FromArgb(240, 170, 150), Color.FromArgb(170, 220, 150), Color.FromArgb(230, 200, 120),
            Color.FromArgb(200, 160, 230), Color.FromArgb(130, 210, 200), Color.FromArgb(240, 150, 200), Color.FromArgb(190, 190, 190),
        };

        public ChartControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BackColor = SkinPalette.Back;
            ForeColor = SkinPalette.Fore;
            Series.CollectionChanged += (s, e) => Invalidate();
            Titles.CollectionChanged += (s, e) => Invalidate();
        }

        public SeriesCollection Series { get; } = new SeriesCollection();
        public ChartTitleCollection Titles { get; } = new ChartTitleCollection();
        public Diagram Diagram { get; } = new XYDiagram();
        public Legend Legend { get; } = new Legend();
        public SeriesBase SeriesTemplate { get; } = new SeriesBase();
        public string PaletteName { get; set; }

        public Series[] SeriesSerializable
        {
            get => Series.ToArray();
            set { Series.Clear(); Series.AddRange(value); }
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e) { Draw(e.Graphics, ClientRectangle); }

        /// <summary>Draws the chart at the control's size (800 x 600 when it has none) and writes it to the stream.</summary>
        public void ExportToImage(Stream stream, ImageFormat format)
        {
            Size size = Width > 0 && Height > 0 ? Size : new Size(800, 600);
            using (var bmp = new Bitmap(size.Width, size.Height))
            {
                using (Graphics g = Graphics.FromImage(bmp)) Draw(g, new Rectangle(Point.Empty, size));
                bmp.Save(stream, format);
            }
        }

        /// <summary>Round tick step giving about the requested number of intervals.</summary>
        static double Step(double range, int count)
        {
            double raw = range / Math.Max(1, count);
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / mag;
            return (f < 1.5 ? 1 : f < 3 ? 2 : f < 7 ? 5 : 10) * mag;
        }

        static void Range(IEnumerable<double> values, out double min, out double max)
        {
            double[] v = values.Where(d => !double.IsNaN(d) && !double.IsInfinity(d)).ToArray();
            min = v.Length > 0 ? v.Min() : 0;
            max = v.Length > 0 ? v.Max() : 1;
            if (max - min < 1e-12) { min -= 0.5; max += 0.5; }
        }

        static double X(SeriesPoint p)
        {
            try { return Convert.ToDouble(p.Argument); } catch (Exception) { return double.NaN; }
        }

        static double Y(SeriesPoint p) { return p.Values.Length > 0 ? p.Values[0] : double.NaN; }

        void Draw(Graphics g, Rectangle bounds)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            using (var back = new SolidBrush(BackColor)) g.FillRectangle(back, bounds);
            var diagram = (XYDiagram)Diagram;
            Rectangle area = Rectangle.Inflate(bounds, -8, -8);

            foreach (ChartTitle t in Titles.Where(t => !string.IsNullOrEmpty(t.Text)))
            {
                Font f = t.Font ?? new Font(Font.FontFamily, 12f);
                int h = (int)Math.Ceiling(g.MeasureString(t.Text, f, area.Width).Height);
                using (var b = new SolidBrush(t.TextColor.IsEmpty ? ForeColor : t.TextColor))
                using (var sf = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString(t.Text, f, b, new RectangleF(area.X, area.Y, area.Width, h), sf);
                area = Rectangle.FromLTRB(area.X, area.Y + h + 4, area.Right, area.Bottom);
            }

            List<Series> shown = Series.Where(s => s.Points.Count > 0).ToList();
            if (shown.Count == 0) return;

            // Legend at the right.
            if (shown.Any(s => !string.IsNullOrEmpty(s.Name)))
            {
                int lw = (int)shown.Max(s => g.MeasureString(s.Name ?? "", Font).Width) + 28;
                int lh = shown.Count * (Font.Height + 4) + 6;
                var legend = new Rectangle(area.Right - lw, area.Y, lw, lh);
                using (var p = new Pen(SkinPalette.Border)) g.DrawRectangle(p, legend);
                for (int i = 0; i < shown.Count; i++)
                {
                    int y = legend.Y + 4 + i * (Font.Height + 4) + Font.Height / 2;
                    using (var p = new Pen(Palette[Series.IndexOf(shown[i]) % Palette.Length], 2)) g.DrawLine(p, legend.X + 4, y, legend.X + 18, y);
                    using (var b = new SolidBrush(ForeColor)) g.DrawString(shown[i].Name ?? "", Font, b, legend.X + 22, y - Font.Height / 2);
                }
                area = Rectangle.FromLTRB(area.X, area.Y, legend.X - 8, area.Bottom);
            }

            Range(shown.SelectMany(s => s.Points).Select(X), out double x0, out double x1);
            Range(shown.SelectMany(s => s.Points).Select(Y), out double y0, out double y1);
            double xs = Step(x1 - x0, 8), ys = Step(y1 - y0, 6);
            x0 = Math.Floor(x0 / xs) * xs; x1 = Math.Ceiling(x1 / xs) * xs;
            y0 = Math.Floor(y0 / ys) * ys; y1 = Math.Ceiling(y1 / ys) * ys;

            AxisTitle xt = diagram.AxisX.Title, yt = diagram.AxisY.Title;
            Font xf = xt.Font ?? Font, yf = yt.Font ?? Font;
            bool showXt = xt.Visibility != DefaultBoolean.False && !string.IsNullOrEmpty(xt.Text);
            bool showYt = yt.Visibility != DefaultBoolean.False && !string.IsNullOrEmpty(yt.Text);
            string Label(double v, double step) => Math.Abs(v) < step * 1e-9 ? "0" : v.ToString(step >= 1 ? "0" : "0." + new string('#', Math.Min(10, (int)Math.Ceiling(-Math.Log10(step)) + 1)));
            int labelW = 0;
            for (double v = y0; v <= y1 + ys / 2; v += ys) labelW = Math.Max(labelW, (int)g.MeasureString(Label(v, ys), Font).Width);
            var plot = Rectangle.FromLTRB(area.X + labelW + 6 + (showYt ? yf.Height + 4 : 0), area.Y + 4,
                area.Right - 8, area.Bottom - Font.Height - 6 - (showXt ? xf.Height + 4 : 0));
            if (plot.Width < 10 || plot.Height < 10) return;

            float PX(double v) => (float)(plot.X + (v - x0) / (x1 - x0) * plot.Width);
            float PY(double v) => (float)(plot.Bottom - (v - y0) / (y1 - y0) * plot.Height);

            using (var grid = new Pen(Color.FromArgb(70, SkinPalette.Fore)))
            using (var text = new SolidBrush(ForeColor))
            {
                grid.DashStyle = DashStyle.Dot;
                for (double v = x0; v <= x1 + xs / 2; v += xs)
                {
                    float x = PX(v);
                    g.DrawLine(grid, x, plot.Y, x, plot.Bottom);
                    string s = Label(v, xs);
                    g.DrawString(s, Font, text, x - g.MeasureString(s, Font).Width / 2, plot.Bottom + 3);
                }
                for (double v = y0; v <= y1 + ys / 2; v += ys)
                {
                    float y = PY(v);
                    g.DrawLine(grid, plot.X, y, plot.Right, y);
                    string s = Label(v, ys);
                    g.DrawString(s, Font, text, plot.X - 4 - g.MeasureString(s, Font).Width, y - Font.Height / 2);
                }
            }
            using (var axis = new Pen(SkinPalette.Fore)) g.DrawRectangle(axis, plot);

            if (showXt)
                using (var b = new SolidBrush(xt.TextColor.IsEmpty ? ForeColor : xt.TextColor))
                using (var sf = new StringFormat { Alignment = xt.Alignment })
                    g.DrawString(xt.Text, xf, b, new RectangleF(plot.X, area.Bottom - xf.Height, plot.Width, xf.Height + 2), sf);
            if (showYt)
            {
                GraphicsState state = g.Save();
                g.TranslateTransform(area.X, plot.Bottom);
                g.RotateTransform(-90);
                using (var b = new SolidBrush(yt.TextColor.IsEmpty ? ForeColor : yt.TextColor))
                using (var sf = new StringFormat { Alignment = yt.Alignment })
                    g.DrawString(yt.Text, yf, b, new RectangleF(0, 0, plot.Height, yf.Height + 2), sf);
                g.Restore(state);
            }

            g.SetClip(plot);
            foreach (Series s in shown)
            {
                PointF[] pts = s.Points.Select(p => new { x = X(p), y = Y(p) })
                    .Where(p => !double.IsNaN(p.x) && !double.IsNaN(p.y) && !double.IsInfinity(p.x) && !double.IsInfinity(p.y))
                    .Select(p => new PointF(PX(p.x), PY(p.y))).ToArray();
                using (var pen = new Pen(Palette[Series.IndexOf(s) % Palette.Length], 2f))
                {
                    if (pts.Length > 1) g.DrawLines(pen, pts);
                    else if (pts.Length == 1) g.FillEllipse(pen.Brush, pts[0].X - 3, pts[0].Y - 3, 6, 6);
                }
            }
            g.ResetClip();
        }
    }
}

namespace DevExpress.XtraCharts.Native { public static class NamespaceMarker { } }
