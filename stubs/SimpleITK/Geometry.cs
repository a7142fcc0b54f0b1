// Stand-in for SimpleITK's geometry filters: pads, flip, permute, shrink, FFT pad/shift, complex parts, grid source.
using System;
using System.Linq;

namespace itk.simple
{
    public abstract class RemapFilter : ImageFilter
    {
        /// <summary>Output voxel o takes input voxel map(o, i) (any number of components), or fill when map returns false.</summary>
        internal Image Remap(Image img, int[] outSize, Func<int[], int[], bool> map, double fill = 0)
        {
            Start();
            int d = img.Dim, c = img.Comps;
            var sz = img.Sz;
            var a = img.Read();
            var res = img.Like(img.Type, null, outSize);
            long n = res.N;
            var r = new double[n * c];
            var o = new int[d];
            var i = new int[d];
            for (long k = 0; k < n; k++)
            {
                long rem = k;
                for (int j = 0; j < d; j++) { o[j] = (int)(rem % outSize[j]); rem /= outSize[j]; }
                if (map(o, i))
                {
                    long s = 0;
                    for (int j = d - 1; j >= 0; j--) s = s * sz[j] + i[j];
                    for (int q = 0; q < c; q++) r[k * c + q] = a[s * c + q];
                }
                else for (int q = 0; q < c; q++) r[k * c + q] = fill;
                if ((k & 0xFFFFF) == 0) Progress((double)k / n);
            }
            res.Write(r);
            return Done(res);
        }

        internal static int[] Bounds(VectorUInt32 v, int d)
        {
            var b = new int[d];
            for (int j = 0; j < Math.Min(d, v?.Count ?? 0); j++)
            {
                if (v[j] > 100000) throw new ArgumentException("The pad bound " + v[j] + " is too large.");
                b[j] = (int)v[j];
            }
            return b;
        }
    }

    public abstract class PadFilter : RemapFilter
    {
        VectorUInt32 lower, upper;
        public void SetPadLowerBound(VectorUInt32 v) => lower = v;
        public void SetPadUpperBound(VectorUInt32 v) => upper = v;
        internal abstract int Pick(int p, int n);
        internal double fill;

        public Image Execute(Image img)
        {
            int d = img.Dim;
            int[] lo = Bounds(lower, d), hi = Bounds(upper, d), sz = img.Sz;
            var outSize = sz.Select((s, j) => s + lo[j] + hi[j]).ToArray();
            var r = Remap(img, outSize, (o, i) =>
            {
                for (int j = 0; j < o.Length; j++)
                {
                    i[j] = Pick(o[j] - lo[j], sz[j]);
                    if (i[j] < 0) return false;
                }
                return true;
            }, fill);
            r.SetOrigin(new VectorDouble(img.IndexToPoint(lo.Select(l => -(double)l).ToArray())));
            return r;
        }
    }

    public class ConstantPadImageFilter : PadFilter
    {
        public void SetConstant(double c) => fill = c;
        internal override int Pick(int p, int n) => p >= 0 && p < n ? p : -1;
    }

    /// <summary>Mirrors about the border, the border voxel repeated.</summary>
    public class MirrorPadImageFilter : PadFilter
    {
        internal override int Pick(int p, int n)
        {
            int m = ((p % (2 * n)) + 2 * n) % (2 * n);
            return m < n ? m : 2 * n - 1 - m;
        }
    }

    public class WrapPadImageFilter : PadFilter
    {
        internal override int Pick(int p, int n) => ((p % n) + n) % n;
    }

    /// <summary>Pads (border voxels repeated) to sizes whose prime factors are at most 5, half below and half above.</summary>
    public class FFTPadImageFilter : RemapFilter
    {
        public Image Execute(Image img)
        {
            var sz = img.Sz;
            var outSize = sz.Select(Good).ToArray();
            var lo = sz.Select((s, j) => (outSize[j] - s) / 2).ToArray();
            var r = Remap(img, outSize, (o, i) =>
            {
                for (int j = 0; j < o.Length; j++) i[j] = Math.Min(sz[j] - 1, Math.Max(0, o[j] - lo[j]));
                return true;
            });
            r.SetOrigin(new VectorDouble(img.IndexToPoint(lo.Select(l => -(double)l).ToArray())));
            return r;
        }

        static int Good(int n)
        {
            for (int m = Math.Max(1, n); ; m++)
            {
                int k = m;
                foreach (int p in new[] { 2, 3, 5 }) while (k % p == 0) k /= p;
                if (k == 1) return m;
            }
        }
    }

    /// <summary>Circular shift by half the size, moving the zero frequency to the centre; the inverse shift moves it back.</summary>
    public class FFTShiftImageFilter : RemapFilter
    {
        bool inverse;
        public void SetInverse(bool b) => inverse = b;

        public Image Execute(Image img)
        {
            var sz = img.Sz;
            return Remap(img, sz, (o, i) =>
            {
                for (int j = 0; j < o.Length; j++) i[j] = inverse ? (o[j] + sz[j] / 2) % sz[j] : (o[j] - sz[j] / 2 + sz[j]) % sz[j];
                return true;
            });
        }
    }

    /// <summary>Reverses the voxels along the chosen axes. About the centre the geometry stays; about the origin the
    /// image is mirrored through the physical origin along those axes.</summary>
    public class FlipImageFilter : RemapFilter
    {
        bool[] axes = new bool[0];
        bool aboutOrigin;
        public void SetFlipAxes(VectorBool v) => axes = v.ToArray();
        public void SetFlipAboutOrigin(bool b) => aboutOrigin = b;

        public Image Execute(Image img)
        {
            var sz = img.Sz;
            int d = img.Dim;
            Func<int, bool> f = j => j < axes.Length && axes[j];
            var r = Remap(img, sz, (o, i) =>
            {
                for (int j = 0; j < o.Length; j++) i[j] = f(j) ? sz[j] - 1 - o[j] : o[j];
                return true;
            });
            if (aboutOrigin)
            {
                var p = img.IndexToPoint(Enumerable.Range(0, d).Select(j => f(j) ? sz[j] - 1.0 : 0).ToArray());
                for (int j = 0; j < d; j++)
                {
                    if (!f(j)) continue;
                    var u = Enumerable.Range(0, d).Select(k => img.Direction[k * d + j]).ToArray();
                    double dot = u.Select((x, k) => x * p[k]).Sum() / u.Sum(x => x * x);
                    for (int k = 0; k < d; k++) p[k] -= 2 * dot * u[k];
                }
                r.SetOrigin(new VectorDouble(p));
            }
            return r;
        }
    }

    /// <summary>Output axis j is input axis order[j]; spacing and direction columns follow.</summary>
    public class PermuteAxesImageFilter : RemapFilter
    {
        uint[] order = { 0, 1, 2 };
        public void SetOrder(VectorUInt32 v) => order = v.ToArray();

        public Image Execute(Image img)
        {
            int d = img.Dim;
            var ord = Enumerable.Range(0, d).Select(j => j < order.Length ? (int)order[j] : j).ToArray();
            if (ord.Any(j => j >= d) || ord.Distinct().Count() != d) throw new ArgumentException("The order must be a permutation of the axes.");
            var sz = img.Sz;
            var r = Remap(img, ord.Select(j => sz[j]).ToArray(), (o, i) =>
            {
                for (int j = 0; j < o.Length; j++) i[ord[j]] = o[j];
                return true;
            });
            r.SetSpacing(new VectorDouble(ord.Select(j => img.Spacing[j])));
            var dir = new double[d * d];
            for (int row = 0; row < d; row++)
                for (int j = 0; j < d; j++) dir[row * d + j] = img.Direction[row * d + ord[j]];
            r.SetDirection(new VectorDouble(dir));
            return r;
        }
    }

    /// <summary>Keeps every factor-th voxel (the middle one of each block); spacing × factor.</summary>
    public class ShrinkImageFilter : RemapFilter
    {
        uint factor = 1;
        public void SetShrinkFactor(uint f) => factor = Math.Max(1, Math.Min(f, 10000));

        public Image Execute(Image img)
        {
            int f = (int)factor, d = img.Dim, off = (f - 1) / 2;
            var sz = img.Sz;
            var r = Remap(img, sz.Select(s => Math.Max(1, s / f)).ToArray(), (o, i) =>
            {
                for (int j = 0; j < o.Length; j++) i[j] = Math.Min(sz[j] - 1, o[j] * f + off);
                return true;
            });
            r.SetSpacing(new VectorDouble(img.Spacing.Select(s => s * f)));
            r.SetOrigin(new VectorDouble(img.IndexToPoint(Enumerable.Repeat((double)off, d).ToArray())));
            return r;
        }
    }

    public class ComplexToRealImageFilter : ImageFilter
    {
        public Image Execute(Image img) => Part(img, 0);

        internal Image Part(Image img, int c)
        {
            if (img.Type != PixelIDValueEnum.sitkComplexFloat32) throw new ArgumentException("The input must be a complex image.");
            var a = img.Read();
            var r = new double[img.N];
            for (long i = 0; i < r.LongLength; i++) r[i] = a[2 * i + c];
            return img.Like(PixelIDValueEnum.sitkFloat32, r, null, 1);
        }
    }

    public class ComplexToImaginaryImageFilter : ComplexToRealImageFilter
    {
        public new Image Execute(Image img) => Part(img, 1);
    }

    public class RealAndImaginaryToComplexImageFilter : ImageFilter
    {
        public Image Execute(Image re, Image im)
        {
            if (!re.Sz.SequenceEqual(im.Sz)) throw new ArgumentException("Both images must have the same size.");
            double[] a = re.Read(), b = im.Read(), r = new double[2 * a.Length];
            for (long i = 0; i < a.LongLength; i++) { r[2 * i] = a[i]; r[2 * i + 1] = b[i]; }
            return re.Like(PixelIDValueEnum.sitkComplexFloat32, r);
        }
    }

    /// <summary>Float32 grid: scale·(1 − Π_axes(1 − g)), g a Gaussian profile (sigma, mm) around the grid planes.</summary>
    public class GridImageSource : ImageFilter
    {
        VectorUInt32 size = new VectorUInt32 { 64, 64 };
        VectorDouble spacing, origin, direction, offset, gridSpacing;
        double sigma = 0.5, scale = 255;
        public void SetSize(VectorUInt32 v) => size = v;
        public void SetSpacing(VectorDouble v) => spacing = v;
        public void SetOrigin(VectorDouble v) => origin = v;
        public void SetDirection(VectorDouble v) => direction = v;
        public void SetGridOffset(VectorDouble v) => offset = v;
        public void SetGridSpacing(VectorDouble v) => gridSpacing = v;
        public void SetSigma(double s) => sigma = s;
        public void SetScale(double s) => scale = s;

        public Image Execute()
        {
            Start();
            var img = new Image(size, PixelIDValueEnum.sitkFloat32);
            int d = img.Dim;
            if (spacing != null) img.SetSpacing(spacing);
            if (origin != null) img.SetOrigin(origin);
            if (direction != null) img.SetDirection(direction);
            var g = Grid.Of(img);
            var r = new double[img.N];
            For(g.nz * g.nt, zt =>
            {
                var idx = new double[d];
                for (int y = 0; y < g.ny; y++)
                    for (int x = 0; x < g.nx; x++)
                    {
                        idx[0] = x; idx[1] = y;
                        if (d > 2) idx[2] = zt % g.nz;
                        if (d > 3) idx[3] = zt / g.nz;
                        var p = img.IndexToPoint(idx);
                        double prod = 1;
                        for (int j = 0; j < Math.Min(3, d); j++)
                        {
                            double gs = gridSpacing != null && j < gridSpacing.Count && gridSpacing[j] > 0 ? gridSpacing[j] : 4;
                            double o = offset != null && j < offset.Count ? offset[j] : 0;
                            double dist = p[j] - o - gs * Math.Round((p[j] - o) / gs);
                            prod *= 1 - (sigma > 0 ? Math.Exp(-dist * dist / (2 * sigma * sigma)) : dist == 0 ? 1 : 0);
                        }
                        r[(long)zt * g.nx * g.ny + y * g.nx + x] = scale * (1 - prod);
                    }
            });
            img.Write(r);
            return Done(img);
        }
    }
}
