// Stand-in for SimpleITK's ResampleImageFilter and WarpImageFilter, with nearest, linear, cubic B-spline, Gaussian and windowed-sinc interpolation.
using System;
using System.Linq;

namespace itk.simple
{
    /// <summary>Samples an image at continuous indices through separable interpolation taps (border values repeat).</summary>
    internal sealed class Sampler
    {
        readonly Grid g;
        readonly double[][] comp;
        readonly InterpolatorEnum kind;
        readonly int radius;
        readonly Func<double, double> window;

        public Sampler(Image img, InterpolatorEnum interp)
        {
            g = Grid.Of(img);
            kind = interp ?? InterpolatorEnum.sitkLinear;
            var a = img.Read();
            int c = img.Comps, n = g.Vol;
            comp = Enumerable.Range(0, c).Select(k => Enumerable.Range(0, n).Select(i => a[(long)i * c + k]).ToArray()).ToArray();
            if (kind == InterpolatorEnum.sitkBSpline)
                for (int k = 0; k < c; k++)
                    for (int ax = 0; ax < 3; ax++) Prefilter(comp[k], ax);
            radius = kind == InterpolatorEnum.sitkNearestNeighbor ? 0 : kind == InterpolatorEnum.sitkLinear ? 1 : kind == InterpolatorEnum.sitkBSpline ? 2 : kind == InterpolatorEnum.sitkGaussian ? 4 : 3;
            const double m = 3;
            window = kind == InterpolatorEnum.sitkHammingWindowedSinc ? x => 0.54 + 0.46 * Math.Cos(Math.PI * x / m)
                : kind == InterpolatorEnum.sitkCosineWindowedSinc ? x => Math.Cos(Math.PI * x / (2 * m))
                : kind == InterpolatorEnum.sitkWelchWindowedSinc ? x => 1 - x * x / (m * m)
                : kind == InterpolatorEnum.sitkLanczosWindowedSinc ? x => Sinc(x / m)
                : kind == InterpolatorEnum.sitkBlackmanWindowedSinc ? x => 0.42 + 0.5 * Math.Cos(Math.PI * x / m) + 0.08 * Math.Cos(2 * Math.PI * x / m)
                : (Func<double, double>)null;
        }

        public int Comps => comp.Length;

        /// <summary>True when the continuous index lies within half a voxel of the image.</summary>
        public bool Inside(double[] ci)
        {
            for (int j = 0; j < Math.Min(3, ci.Length); j++) if (ci[j] < -0.5 || ci[j] > g.N[j] - 0.5) return false;
            return true;
        }

        /// <summary>Writes the interpolated components at continuous index ci into res.</summary>
        public void Sample(double[] ci, double[] res, int[][] ti, double[][] tw)
        {
            int[] cnt = new int[3];
            for (int ax = 0; ax < 3; ax++) cnt[ax] = Taps(ax < ci.Length ? ci[ax] : 0, g.N[ax], ti[ax], tw[ax]);
            for (int k = 0; k < comp.Length; k++)
            {
                double s = 0;
                var a = comp[k];
                for (int z = 0; z < cnt[2]; z++)
                    for (int y = 0; y < cnt[1]; y++)
                    {
                        double wzy = tw[2][z] * tw[1][y];
                        int b = g.nx * (ti[1][y] + g.ny * ti[2][z]);
                        for (int x = 0; x < cnt[0]; x++) s += wzy * tw[0][x] * a[b + ti[0][x]];
                    }
                res[k] = s;
            }
        }

        public int TapCount => 2 * radius + 2;

        int Taps(double x, int n, int[] idx, double[] w)
        {
            if (kind == InterpolatorEnum.sitkNearestNeighbor || n == 1)
            {
                idx[0] = Clamp((int)Math.Round(x, MidpointRounding.AwayFromZero), n); w[0] = 1; return 1;
            }
            int f = (int)Math.Floor(x), c = 0;
            double sum = 0;
            if (kind == InterpolatorEnum.sitkLinear)
            {
                idx[0] = Clamp(f, n); w[0] = 1 - (x - f);
                idx[1] = Clamp(f + 1, n); w[1] = x - f;
                return 2;
            }
            if (kind == InterpolatorEnum.sitkBSpline)
            {
                for (int i = f - 1; i <= f + 2; i++, c++) { idx[c] = Mirror(i, n); w[c] = Cubic(x - i); }
                return c;
            }
            for (int i = f - radius + 1; i <= f + radius; i++, c++)
            {
                double t = x - i;
                idx[c] = Clamp(i, n);
                w[c] = window == null ? Math.Exp(-t * t / (2 * 0.8 * 0.8)) : Math.Abs(t) >= radius ? 0 : Sinc(t) * window(t);
                sum += w[c];
            }
            if (sum != 0) for (int i = 0; i < c; i++) w[i] /= sum;
            return c;
        }

        static int Clamp(int i, int n) => i < 0 ? 0 : i >= n ? n - 1 : i;
        static int Mirror(int i, int n) { int p = 2 * n - 2; i = Math.Abs(i) % p; return i < n ? i : p - i; }
        static double Sinc(double x) => x == 0 ? 1 : Math.Sin(Math.PI * x) / (Math.PI * x);

        static double Cubic(double t)
        {
            t = Math.Abs(t);
            return t < 1 ? 2.0 / 3 - t * t + t * t * t / 2 : t < 2 ? Math.Pow(2 - t, 3) / 6 : 0;
        }

        /// <summary>Cubic B-spline coefficients along one axis (mirror boundary).</summary>
        void Prefilter(double[] a, int ax)
        {
            int n = g.N[ax];
            if (n < 2) return;
            int stride = ax == 0 ? 1 : ax == 1 ? g.nx : g.nx * g.ny;
            double z = Math.Sqrt(3) - 2;
            var c = new double[n];
            for (int b = 0; b < a.Length; b++)
            {
                if (b / stride % n != 0) continue;
                for (int i = 0; i < n; i++) c[i] = 6 * a[b + i * stride];
                double zn = Math.Pow(z, n - 1), s = c[0] + zn * c[n - 1];
                for (int k = 1; k < n - 1; k++) s += (Math.Pow(z, k) + zn * zn / Math.Pow(z, k)) * c[k];
                c[0] = s / (1 - zn * zn);
                for (int k = 1; k < n; k++) c[k] += z * c[k - 1];
                c[n - 1] = z / (z * z - 1) * (c[n - 1] + z * c[n - 2]);
                for (int k = n - 2; k >= 0; k--) c[k] = z * (c[k + 1] - c[k]);
                for (int i = 0; i < n; i++) a[b + i * stride] = c[i];
            }
        }
    }

    public class ResampleImageFilter : ImageFilter
    {
        Image reference;
        VectorUInt32 size;
        VectorDouble origin, spacing, direction;
        PixelIDValueEnum pixelType;
        double defaultValue;
        InterpolatorEnum interpolator = InterpolatorEnum.sitkLinear;
        Transform transform;

        public void SetReferenceImage(Image img) => reference = img;
        public void SetSize(VectorUInt32 v) => size = v;
        public void SetOutputOrigin(VectorDouble v) => origin = v;
        public void SetOutputSpacing(VectorDouble v) => spacing = v;
        public void SetOutputDirection(VectorDouble v) => direction = v;
        public void SetOutputPixelType(PixelIDValueEnum t) => pixelType = t;
        public void SetDefaultPixelValue(double v) => defaultValue = v;
        public void SetInterpolator(InterpolatorEnum i) { if (i != null) interpolator = i; }
        public void SetTransform(Transform t) => transform = t;

        /// <summary>Each output voxel takes the input at transform(output point); outside the input it gets the default value.</summary>
        public Image Execute(Image img)
        {
            Start();
            int d = img.Dim;
            if (d > 3) throw new ArgumentException("Resampling takes 2-D or 3-D images.");
            var outImg = new Image(Take(reference?.Sz.Select(s => (uint)s).ToArray() ?? size?.ToArray() ?? img.Sz.Select(s => (uint)s).ToArray(), d, 1u),
                pixelType ?? img.Type, img.Comps);
            double[] id = new double[d * d];
            for (int i = 0; i < d; i++) id[i * d + i] = 1;
            outImg.SetOrigin(new VectorDouble(Take(reference?.Origin ?? origin?.ToArray() ?? new double[d], d, 0.0)));
            outImg.SetSpacing(new VectorDouble(Take(reference?.Spacing ?? spacing?.ToArray() ?? Enumerable.Repeat(1.0, d).ToArray(), d, 1.0)));
            outImg.SetDirection(new VectorDouble(SubMatrix(reference?.Direction ?? direction?.ToArray() ?? id, d)));
            if (transform != null && transform.d != d) throw new ArgumentException("The transform's dimension differs from the image's.");
            var res = Fill(this, outImg, img, interpolator, defaultValue, (p, v) => transform == null ? p : transform.Map(p));
            return Done(res);
        }

        static T[] Take<T>(T[] a, int d, T pad) => Enumerable.Range(0, d).Select(i => i < a.Length ? a[i] : pad).ToArray();

        static double[] SubMatrix(double[] m, int d)
        {
            int n = (int)Math.Round(Math.Sqrt(m.Length));
            var r = new double[d * d];
            for (int i = 0; i < d; i++)
                for (int j = 0; j < d; j++) r[i * d + j] = i < n && j < n ? m[i * n + j] : i == j ? 1 : 0;
            return r;
        }

        /// <summary>Fills outImg from src sampled at where(p, voxel) for each output point p.</summary>
        internal static Image Fill(ProcessObject po, Image outImg, Image src, InterpolatorEnum interp, double fill, Func<double[], long, double[]> where)
        {
            var s = new Sampler(src, interp);
            var toIndex = src.PointToIndex();
            var g = Grid.Of(outImg);
            int d = outImg.Dim, c = s.Comps;
            var r = new double[outImg.N * c];
            po.For(g.nz, z =>
            {
                var ti = Enumerable.Range(0, 3).Select(_ => new int[s.TapCount]).ToArray();
                var tw = Enumerable.Range(0, 3).Select(_ => new double[s.TapCount]).ToArray();
                var v = new double[c];
                var idx = new double[d];
                for (int y = 0; y < g.ny; y++)
                    for (int x = 0; x < g.nx; x++)
                    {
                        idx[0] = x; idx[1] = y;
                        if (d > 2) idx[2] = z;
                        long i = g.Idx(x, y, z);
                        var ci = toIndex(where(outImg.IndexToPoint(idx), i));
                        if (s.Inside(ci)) s.Sample(ci, v, ti, tw);
                        else for (int k = 0; k < c; k++) v[k] = fill;
                        for (int k = 0; k < c; k++) r[i * c + k] = v[k];
                    }
            }, 0.05, 1);
            outImg.Write(r);
            return outImg;
        }
    }

    /// <summary>Output point p takes the input at p + displacement(p) (displacements in mm, a vector image).</summary>
    public class WarpImageFilter : ImageFilter
    {
        Image outputGrid;
        InterpolatorEnum interp = InterpolatorEnum.sitkLinear;
        public void SetOutputParameteresFromImage(Image img) => outputGrid = img;
        public void SetInterpolator(InterpolatorEnum i) { if (i != null) interp = i; }

        public Image Execute(Image img, Image field)
        {
            Start();
            if (field.Comps != field.Dim) throw new ArgumentException("The displacement field must be a vector image with one component per axis.");
            var grid = outputGrid ?? field;
            var outImg = grid.Like(img.Type, null, null, img.Comps);
            var fs = new Sampler(field, InterpolatorEnum.sitkLinear);
            var toField = field.PointToIndex();
            int d = field.Dim;
            bool same = grid.Sz.SequenceEqual(field.Sz) && grid.Origin.SequenceEqual(field.Origin) && grid.Spacing.SequenceEqual(field.Spacing);
            var fa = same ? field.Read() : null;
            var local = new System.Threading.ThreadLocal<(int[][], double[][], double[])>(() =>
                (Enumerable.Range(0, 3).Select(_ => new int[fs.TapCount]).ToArray(), Enumerable.Range(0, 3).Select(_ => new double[fs.TapCount]).ToArray(), new double[d]));
            return Done(ResampleImageFilter.Fill(this, outImg, img, interp, 0, (p, i) =>
            {
                var q = (double[])p.Clone();
                var (ti, tw, u) = local.Value;
                if (same) for (int k = 0; k < d; k++) u[k] = fa[i * d + k];
                else
                {
                    var ci = toField(p);
                    if (fs.Inside(ci)) fs.Sample(ci, u, ti, tw); else Array.Clear(u, 0, d);
                }
                for (int k = 0; k < Math.Min(d, q.Length); k++) q[k] += u[k];
                return q;
            }));
        }
    }
}
