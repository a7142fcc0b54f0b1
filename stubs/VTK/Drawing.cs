// Stand-in for Kitware.VTK's OpenGL drawing: a small software renderer. Per renderer it paints the background, the image
// slices through the camera's focal point (parallel projection, nearest voxel, layers blended by their alpha), poly data
// as wireframe (lines, polygon edges or points), the paint brush outline and the text actors, and it picks voxels on the
// slices. 3-D volumes are not drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace Kitware.VTK
{
    /// <summary>Reads the voxels of an image (index from the extent's start) without running a pipeline over the whole volume.</summary>
    internal sealed class VoxelSampler
    {
        internal readonly vtkImageData Grid;
        internal readonly int Components;
        internal readonly Action<int, int, int, double[]> Read;

        internal VoxelSampler(vtkImageData grid, int components, Action<int, int, int, double[]> read)
        {
            Grid = grid; Components = components; Read = read;
        }

        internal static VoxelSampler Of(object source)
        {
            if (source is vtkImageData data) return data.Sampler();
            return (source as vtkAlgorithmOutput)?.Producer.Sampler();
        }

        /// <summary>The voxel index under a world point, or null outside the grid (borders reach half a voxel out).</summary>
        internal int[] Index(double[] world)
        {
            double[] o = Grid.GetOrigin(), s = Grid.GetSpacing();
            int[] e = Grid.GetExtent(), d = Grid.GetDimensions(), k = new int[3];
            for (int a = 0; a < 3; a++)
            {
                k[a] = s[a] == 0 ? 0 : Nearest((world[a] - o[a]) / s[a] - e[2 * a]);
                if (k[a] < 0 || k[a] >= d[a]) return null;
            }
            return k;
        }

        /// <summary>Rounds half down (within rounding noise), so a point midway between two slices shows the lower one.</summary>
        internal static int Nearest(double c) { return (int)Math.Ceiling(c - 0.5 - 1e-6); }
    }

    /// <summary>How a renderer's camera maps the world onto the renderer's part of the window (top-left pixel origin).</summary>
    internal sealed class View
    {
        internal readonly Rectangle Viewport;
        internal readonly bool Parallel;
        internal readonly double Scale;
        readonly double[] focal, right, up, eye, dop;
        readonly double tanHalf;

        internal View(vtkRenderer r, Size window)
        {
            double[] v = r.Value("Viewport", new double[] { 0, 0, 1, 1 });
            Viewport = Rectangle.FromLTRB((int)Math.Round(v[0] * window.Width), (int)Math.Round((1 - v[3]) * window.Height),
                (int)Math.Round(v[2] * window.Width), (int)Math.Round((1 - v[1]) * window.Height));
            vtkCamera c = r.GetActiveCamera();
            Parallel = c.Parallel;
            focal = c.GetFocalPoint();
            eye = c.GetPosition();
            dop = Unit(Mesh.Sub(focal, eye));
            tanHalf = Math.Tan(c.ViewAngle * Math.PI / 360);
            right = Unit(Mesh.Cross(dop, c.GetViewUp()));
            up = Mesh.Cross(right, dop);
            Scale = 2 * c.GetParallelScale() / Math.Max(1, Viewport.Height);
        }

        static double[] Unit(double[] a)
        {
            double n = Math.Sqrt(Mesh.Dot(a, a));
            return n == 0 ? a : new[] { a[0] / n, a[1] / n, a[2] / n };
        }

        /// <summary>The world point on the focal plane under window position (x, y).</summary>
        internal double[] World(double x, double y)
        {
            double a = (x - Viewport.Left - Viewport.Width / 2.0) * Scale, b = (Viewport.Top + Viewport.Height / 2.0 - y) * Scale;
            return new[] { focal[0] + a * right[0] + b * up[0], focal[1] + a * right[1] + b * up[1], focal[2] + a * right[2] + b * up[2] };
        }

        /// <summary>The window position of a world point; perspective views give null behind the camera.</summary>
        internal PointF? Screen(double[] p)
        {
            double[] d = Mesh.Sub(p, Parallel ? focal : eye);
            double f = 1 / Scale;
            if (!Parallel)
            {
                double depth = Mesh.Dot(d, dop);
                if (depth <= 1e-9) return null;
                f = Viewport.Height / 2.0 / (depth * tanHalf);
            }
            return new PointF((float)(Viewport.Left + Viewport.Width / 2.0 + Mesh.Dot(d, right) * f),
                (float)(Viewport.Top + Viewport.Height / 2.0 - Mesh.Dot(d, up) * f));
        }
    }

    internal static class SoftwareRenderer
    {
        /// <summary>The window's picture: every renderer drawn into its viewport.</summary>
        internal static Bitmap Frame(vtkRenderWindow window, Size size)
        {
            Bitmap frame = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(frame))
            {
                g.Clear(Color.Black);
                foreach (vtkRenderer r in window.GetRenderers().Items)
                {
                    View view = new View(r, frame.Size);
                    if (view.Viewport.Width < 1 || view.Viewport.Height < 1) continue;
                    g.SetClip(view.Viewport);
                    using (Bitmap layer = Images(r, view)) g.DrawImageUnscaled(layer, view.Viewport.Location);
                    foreach (vtkActor a in r.Props.OfType<vtkActor>().Where(Visible)) Actor(g, a, view);
                    foreach (vtkTextActor t in r.Props.OfType<vtkTextActor>().Where(Visible)) Text(g, t, view, frame.Height);
                    g.ResetClip();
                }
            }
            return frame;
        }

        static bool Visible(vtkProp p) { return p.Value("Visibility", 1) != 0; }

        /// <summary>The image slices of a renderer in drawing order: stack images by layer number, lowest first.</summary>
        internal static IEnumerable<vtkImageSlice> Slices(vtkRenderer r)
        {
            foreach (vtkProp p in r.Props.Where(Visible))
            {
                if (p is vtkImageStack stack)
                    foreach (vtkImageSlice s in stack.Images.Where(Visible).OrderBy(s => s.GetProperty().Value("LayerNumber", 0)))
                        yield return s;
                else if (p is vtkImageSlice slice)
                    yield return slice;
            }
        }

        /// <summary>Background and slices of a viewport.</summary>
        static Bitmap Images(vtkRenderer r, View view)
        {
            int w = view.Viewport.Width, h = view.Viewport.Height;
            int[] pixels = new int[w * h];
            double[] b1 = r.Value("Background", new double[3]), b2 = r.Value("Background2", b1);
            bool gradient = r.Value("GradientBackground", 0) != 0;
            for (int j = 0; j < h; j++)
            {
                double t = gradient && h > 1 ? 1 - (double)j / (h - 1) : 0;
                int c = Rgb(b1[0] + t * (b2[0] - b1[0]), b1[1] + t * (b2[1] - b1[1]), b1[2] + t * (b2[2] - b1[2]));
                for (int i = 0; i < w; i++) pixels[j * w + i] = c;
            }
            if (view.Parallel)
                foreach (vtkImageSlice s in Slices(r))
                    Blend(s, view, pixels);
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int j = 0; j < h; j++) Marshal.Copy(pixels, j * w, data.Scan0 + j * data.Stride, w);
            bmp.UnlockBits(data);
            return bmp;
        }

        static int Rgb(double r, double g, double b) { return Color.FromArgb(Byte(r * 255), Byte(g * 255), Byte(b * 255)).ToArgb(); }

        static int Byte(double v) { return (int)Math.Max(0, Math.Min(255, Math.Round(v))); }

        /// <summary>Draws one slice over the pixels: 1 component is grey, 2 red and green, 3 RGB, 4 RGBA.</summary>
        static void Blend(vtkImageSlice slice, View view, int[] pixels)
        {
            VoxelSampler src = VoxelSampler.Of(slice.Mapper?.Sources().FirstOrDefault());
            if (src == null || src.Grid.GetNumberOfPoints() == 0) return;
            int w = view.Viewport.Width, h = view.Viewport.Height, n = src.Components;
            int[] dim = src.Grid.GetDimensions();
            double[] v = new double[n];
            Dictionary<long, int> colours = new Dictionary<long, int>();
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int[] k = src.Index(view.World(view.Viewport.Left + i + 0.5, view.Viewport.Top + j + 0.5));
                    if (k == null) continue;
                    long key = ((long)k[2] * dim[1] + k[1]) * dim[0] + k[0];
                    if (!colours.TryGetValue(key, out int argb))
                    {
                        src.Read(k[0], k[1], k[2], v);
                        double red = v[0], green = n > 1 ? v[1] : v[0], blue = n > 2 ? v[2] : n > 1 ? 0 : v[0];
                        argb = Color.FromArgb(n > 3 ? Byte(v[3]) : 255, Byte(red), Byte(green), Byte(blue)).ToArgb();
                        colours[key] = argb;
                    }
                    pixels[j * w + i] = Over(argb, pixels[j * w + i]);
                }
        }

        static int Over(int top, int under)
        {
            Color a = Color.FromArgb(top), b = Color.FromArgb(under);
            double t = a.A / 255.0;
            return Color.FromArgb(255, Byte(a.R * t + b.R * (1 - t)), Byte(a.G * t + b.G * (1 - t)), Byte(a.B * t + b.B * (1 - t))).ToArgb();
        }

        /// <summary>Text at its position coordinate (display, normalized viewport or viewport), justified as its property says.</summary>
        static void Text(Graphics g, vtkTextActor t, View view, int windowHeight)
        {
            string text = t.GetInput();
            if (string.IsNullOrEmpty(text)) return;
            vtkTextProperty p = t.GetTextProperty();
            vtkCoordinate pos = t.GetPositionCoordinate();
            double[] xy = pos.Value("Value", new double[2]);
            Rectangle vp = view.Viewport;
            PointF at;
            switch (pos.Value("CoordinateSystem", 4))
            {
                case 0: at = new PointF((float)xy[0], (float)(windowHeight - xy[1])); break;
                case 3: at = new PointF((float)(vp.Left + xy[0] * vp.Width), (float)(vp.Bottom - xy[1] * vp.Height)); break;
                default: at = new PointF((float)(vp.Left + xy[0]), (float)(vp.Bottom - xy[1])); break;
            }
            using (Font font = new Font("Arial", Math.Max(1, p.Value("FontSize", 12)), p.Value("Bold", 0) != 0 ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            {
                SizeF size = g.MeasureString(text, font);
                int hj = p.Value("Justification", 0), vj = p.Value("VerticalJustification", 0);
                at.X -= hj == 1 ? size.Width / 2 : hj == 2 ? size.Width : 0;
                at.Y -= vj == 2 ? 0 : vj == 1 ? size.Height / 2 : size.Height;
                double[] c = p.Value("Color", new double[] { 1, 1, 1 });
                if (p.Value("Shadow", 0) != 0) g.DrawString(text, font, Brushes.Black, at.X + 1, at.Y + 1);
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(Rgb(c[0], c[1], c[2])))) g.DrawString(text, font, brush, at);
            }
        }

        /// <summary>
        /// An actor in its property's colour and opacity: the circle of a regular polygon source (the paint brush, on
        /// slices only), else its poly data's lines and polygon edges, or its points when the representation is points.
        /// </summary>
        static void Actor(Graphics g, vtkActor actor, View view)
        {
            vtkMapper mapper = actor.Value<vtkMapper>("Mapper", null);
            if (mapper == null) return;
            vtkProperty p = actor.GetProperty();
            double[] rgb = p.Value("DiffuseColor", p.Value("Color", new double[] { 1, 1, 1 }));
            Color colour = Color.FromArgb(Byte(p.Value("Opacity", 1.0) * 255), Color.FromArgb(Rgb(rgb[0], rgb[1], rgb[2])));
            using (Pen pen = new Pen(colour, p.Value("LineWidth", 1f)))
            {
                if ((mapper.Sources().FirstOrDefault() as vtkAlgorithmOutput)?.Producer is vtkRegularPolygonSource source)
                {
                    PointF? c = view.Screen(source.Value("Center", new double[3]));
                    float r = (float)(source.Value("Radius", 0.5) / view.Scale);
                    if (view.Parallel && c != null) g.DrawEllipse(pen, c.Value.X - r, c.Value.Y - r, 2 * r, 2 * r);
                    return;
                }
                mapper.Update();
                if (!(mapper.Input() is vtkPolyData data)) return;
                PointF?[] at = new PointF?[data.GetNumberOfPoints()];
                for (long i = 0; i < at.Length; i++) at[i] = view.Screen(data.GetPoint(i));
                if (p.Value("Representation", 2) == 0)
                {
                    float s = p.Value("PointSize", 1f);
                    using (SolidBrush b = new SolidBrush(colour))
                        foreach (PointF? q in at.Where(q => q != null)) g.FillRectangle(b, q.Value.X - s / 2, q.Value.Y - s / 2, s, s);
                    return;
                }
                foreach (long[] cell in data.Lines.Cells) Path(g, pen, cell, at, false);
                foreach (long[] cell in data.Polys.Cells) Path(g, pen, cell, at, true);
            }
        }

        static void Path(Graphics g, Pen pen, long[] cell, PointF?[] at, bool closed)
        {
            for (int i = 0, n = closed ? cell.Length : cell.Length - 1; i < n; i++)
            {
                PointF? a = at[cell[i]], b = at[cell[(i + 1) % cell.Length]];
                if (a != null && b != null) g.DrawLine(pen, a.Value, b.Value);
            }
        }

        /// <summary>The first of the slices hit at a display position (bottom-left origin): the world point and the voxel's id.</summary>
        internal static bool Pick(vtkRenderer r, double x, double y, IEnumerable<vtkImageSlice> slices, out double[] world, out long cell)
        {
            Size size = r.GetRenderWindow()?.Control?.ClientSize ?? Size.Empty;
            View view = new View(r, size);
            world = view.World(x + 0.5, size.Height - y - 0.5);
            cell = -1;
            if (!view.Parallel) return false;
            foreach (vtkImageSlice s in slices.Where(Visible))
            {
                VoxelSampler src = VoxelSampler.Of(s.Mapper?.Sources().FirstOrDefault());
                int[] k = src?.Index(world);
                if (k == null) continue;
                int[] d = src.Grid.GetDimensions();
                cell = ((long)k[2] * d[1] + k[1]) * d[0] + k[0];
                return true;
            }
            return false;
        }

        /// <summary>Bounds of the visible slices' images and actors' poly data, as VTK's ResetCamera fits them.</summary>
        internal static double[] Bounds(vtkRenderer r)
        {
            IEnumerable<vtkDataSet> data = Slices(r).Select(s => (vtkDataSet)VoxelSampler.Of(s.Mapper?.Sources().FirstOrDefault())?.Grid)
                .Concat(r.Props.OfType<vtkActor>().Where(Visible).Select(a => { vtkMapper m = a.Value<vtkMapper>("Mapper", null); m?.Update(); return m?.Input() as vtkDataSet; }));
            double[] b = null;
            foreach (vtkDataSet d in data.Where(d => d != null && d.GetNumberOfPoints() > 0))
            {
                double[] g = d.GetBounds();
                if (b == null) b = g;
                else for (int a = 0; a < 3; a++) { b[2 * a] = Math.Min(b[2 * a], g[2 * a]); b[2 * a + 1] = Math.Max(b[2 * a + 1], g[2 * a + 1]); }
            }
            return b;
        }
    }
}
