// Stand-in for SimpleITK: the small per-voxel / neighbourhood engine that the filters share.
using System;
using System.Collections.Generic;
using System.Linq;

namespace itk.simple
{
    /// <summary>Small dense matrices, row-major.</summary>
    internal static class Mat
    {
        public static double[] Inverse(double[] m, int d)
        {
            var a = (double[])m.Clone();
            var r = new double[d * d];
            for (int i = 0; i < d; i++) r[i * d + i] = 1;
            for (int c = 0; c < d; c++)
            {
                int p = c;
                for (int i = c + 1; i < d; i++) if (Math.Abs(a[i * d + c]) > Math.Abs(a[p * d + c])) p = i;
                if (Math.Abs(a[p * d + c]) < 1e-300) throw new ArgumentException("The matrix is singular.");
                for (int j = 0; j < d; j++) { Swap(a, c * d + j, p * d + j); Swap(r, c * d + j, p * d + j); }
                double f = a[c * d + c];
                for (int j = 0; j < d; j++) { a[c * d + j] /= f; r[c * d + j] /= f; }
                for (int i = 0; i < d; i++)
                {
                    if (i == c) continue;
                    double g = a[i * d + c];
                    for (int j = 0; j < d; j++) { a[i * d + j] -= g * a[c * d + j]; r[i * d + j] -= g * r[c * d + j]; }
                }
            }
            return r;
        }

        static void Swap(double[] a, int i, int j) { double t = a[i]; a[i] = a[j]; a[j] = t; }

        public static double[] Mul(double[] a, double[] b, int d)
        {
            var r = new double[d * d];
            for (int i = 0; i < d; i++)
                for (int j = 0; j < d; j++)
                    for (int k = 0; k < d; k++) r[i * d + j] += a[i * d + k] * b[k * d + j];
            return r;
        }

        public static double[] Apply(double[] m, double[] v, int d)
        {
            var r = new double[d];
            for (int i = 0; i < d; i++)
                for (int j = 0; j < d; j++) r[i] += m[i * d + j] * v[j];
            return r;
        }
    }

    /// <summary>One 3-D frame: 2-D images have nz = 1, 4-D images have nt frames.</summary>
    internal sealed class Grid
    {
        public readonly int nx, ny, nz, nt;
        public readonly double[] sp = { 1, 1, 1 };
        public int Vol => nx * ny * nz;
        public int[] N => new[] { nx, ny, nz };

        public Grid(int[] s, double[] spacing)
        {
            int dim = s.Length;
            nx = s[0]; ny = s[1]; nz = dim > 2 ? s[2] : 1; nt = dim > 3 ? s[3] : 1;
            for (int i = 0; i < Math.Min(3, dim); i++) sp[i] = spacing[i];
        }

        public static Grid Of(Image img) => new Grid(img.Sz, img.Spacing);
        public int Idx(int x, int y, int z) => x + nx * (y + ny * z);
        public bool In(int x, int y, int z) => x >= 0 && y >= 0 && z >= 0 && x < nx && y < ny && z < nz;

        /// <summary>Offsets of the structuring element / neighbourhood (radius per axis).</summary>
        public static int[][] Shape(KernelEnum k, int[] r)
        {
            var l = new List<int[]>();
            for (int z = -r[2]; z <= r[2]; z++)
                for (int y = -r[1]; y <= r[1]; y++)
                    for (int x = -r[0]; x <= r[0]; x++)
                    {
                        double e = Sq(x, r[0]) + Sq(y, r[1]) + Sq(z, r[2]);
                        bool on = k == KernelEnum.sitkBall ? Ell(x, r[0]) + Ell(y, r[1]) + Ell(z, r[2]) <= 1
                            : k == KernelEnum.sitkCross ? (x == 0 ? 1 : 0) + (y == 0 ? 1 : 0) + (z == 0 ? 1 : 0) >= 2
                            : k == KernelEnum.sitkAnnulus ? e <= 1 + 1e-9 && Sq(x, r[0] - 1) + Sq(y, r[1] - 1) + Sq(z, r[2] - 1) > 1 + 1e-9
                            : true;
                        if (on) l.Add(new[] { x, y, z });
                    }
            return l.ToArray();
        }

        static double Sq(int v, int r) => v == 0 ? 0 : r <= 0 ? double.PositiveInfinity : (double)v * v / ((double)r * r);

        /// <summary>ITK's ball of radius r is the ellipsoid with axes 2r+1: half-axis r+0.5.</summary>
        static double Ell(int v, int r) => v * v / ((r + 0.5) * (r + 0.5));

        /// <summary>Face (6) or full (26) neighbours, without the centre.</summary>
        public static int[][] Neighbours(bool full) =>
            Shape(full ? KernelEnum.sitkBox : KernelEnum.sitkCross, new[] { 1, 1, 1 }).Where(o => o[0] != 0 || o[1] != 0 || o[2] != 0).ToArray();
    }

    /// <summary>Base of the image filters: the shared loops with progress and abort.</summary>
    public abstract class ImageFilter : ProcessObject
    {
        /// <summary>Runs f on each 3-D frame of the values of a scalar image and stores the result as type.</summary>
        internal Image PerFrame(Image img, PixelIDValueEnum type, Func<Grid, double[], double[]> f)
        {
            Start();
            var g = Grid.Of(img);
            double[] all = img.Read(), res = new double[all.Length];
            int v = g.Vol;
            for (int t = 0; t < g.nt; t++)
            {
                var frame = new double[v];
                Array.Copy(all, (long)t * v, frame, 0, v);
                Array.Copy(f(g, frame), 0, res, (long)t * v, v);
            }
            return Done(img.Like(type ?? img.Type, res));
        }

        /// <summary>Per voxel: gathers the in-image values at the offsets and reduces them (vals, which offset, count, voxel).</summary>
        internal double[] Gather(Grid g, double[] a, int[][] offs, Func<double[], int[], int, int, double> f, double p0 = 0, double p1 = 1)
        {
            var r = new double[a.Length];
            For(g.nz, z =>
            {
                var vals = new double[offs.Length];
                var which = new int[offs.Length];
                for (int y = 0; y < g.ny; y++)
                    for (int x = 0; x < g.nx; x++)
                    {
                        int n = 0;
                        for (int k = 0; k < offs.Length; k++)
                        {
                            int xx = x + offs[k][0], yy = y + offs[k][1], zz = z + offs[k][2];
                            if (!g.In(xx, yy, zz)) continue;
                            vals[n] = a[g.Idx(xx, yy, zz)]; which[n++] = k;
                        }
                        int i = g.Idx(x, y, z);
                        r[i] = f(vals, which, n, i);
                    }
            }, p0, p1);
            return r;
        }

        internal double[] Max(Grid g, double[] a, int[][] offs, double p0 = 0, double p1 = 1) =>
            Gather(g, a, offs, (v, w, n, i) => { double m = double.NegativeInfinity; for (int k = 0; k < n; k++) if (v[k] > m) m = v[k]; return m; }, p0, p1);

        internal double[] Min(Grid g, double[] a, int[][] offs, double p0 = 0, double p1 = 1) =>
            Gather(g, a, offs, (v, w, n, i) => { double m = double.PositiveInfinity; for (int k = 0; k < n; k++) if (v[k] < m) m = v[k]; return m; }, p0, p1);

        /// <summary>1-D convolution along an axis with a centred kernel; the border value repeats.</summary>
        internal static double[] Convolve1D(Grid g, double[] a, int axis, double[] k)
        {
            int n = g.N[axis], r = k.Length / 2;
            if (n == 1 || k.Length == 1) { double t = k.Sum(); return a.Select(v => v * t).ToArray(); }
            int stride = axis == 0 ? 1 : axis == 1 ? g.nx : g.nx * g.ny;
            var res = new double[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                int p = i / stride % n, b = i - p * stride;
                double s = 0;
                for (int j = -r; j <= r; j++)
                {
                    int q = Math.Min(n - 1, Math.Max(0, p + j));
                    s += k[j + r] * a[b + q * stride];
                }
                res[i] = s;
            }
            return res;
        }

        internal static double[] GaussKernel(double sigma)
        {
            if (sigma <= 0) return new[] { 1.0 };
            int r = Math.Max(1, Math.Min(32, (int)Math.Ceiling(3 * sigma)));
            var k = new double[2 * r + 1];
            for (int i = -r; i <= r; i++) k[i + r] = Math.Exp(-0.5 * i * i / (sigma * sigma));
            double s = k.Sum();
            for (int i = 0; i < k.Length; i++) k[i] /= s;
            return k;
        }

        /// <summary>Gaussian smoothing with a sigma in physical units (divided by the spacing per axis).</summary>
        internal static double[] Smooth(Grid g, double[] a, double sigma)
        {
            for (int ax = 0; ax < 3; ax++) a = Convolve1D(g, a, ax, GaussKernel(sigma / g.sp[ax]));
            return a;
        }

        /// <summary>Central difference along an axis (per voxel, or per mm when useSpacing); Convolve1D weighs a[p + j] by k[j + r].</summary>
        internal static double[] Derivative(Grid g, double[] a, int axis, bool useSpacing) =>
            Convolve1D(g, a, axis, new[] { -0.5 / (useSpacing ? g.sp[axis] : 1), 0, 0.5 / (useSpacing ? g.sp[axis] : 1) });

        /// <summary>Voxels reachable from the seeds through allowed voxels (face or full connectivity).</summary>
        internal static bool[] Flood(Grid g, Func<int, bool> allowed, IEnumerable<int> seeds, bool full)
        {
            var seen = new bool[g.Vol];
            var q = new Queue<int>();
            foreach (int s in seeds) if (s >= 0 && s < g.Vol && !seen[s] && allowed(s)) { seen[s] = true; q.Enqueue(s); }
            var nb = Grid.Neighbours(full);
            while (q.Count > 0)
            {
                int i = q.Dequeue(), x = i % g.nx, y = i / g.nx % g.ny, z = i / (g.nx * g.ny);
                foreach (var o in nb)
                {
                    int xx = x + o[0], yy = y + o[1], zz = z + o[2];
                    if (!g.In(xx, yy, zz)) continue;
                    int j = g.Idx(xx, yy, zz);
                    if (!seen[j] && allowed(j)) { seen[j] = true; q.Enqueue(j); }
                }
            }
            return seen;
        }

        /// <summary>Indices of the voxels on the image border.</summary>
        internal static IEnumerable<int> Border(Grid g)
        {
            for (int z = 0; z < g.nz; z++)
                for (int y = 0; y < g.ny; y++)
                    for (int x = 0; x < g.nx; x++)
                        if (x == 0 || y == 0 || x == g.nx - 1 || y == g.ny - 1 || (g.nz > 1 && (z == 0 || z == g.nz - 1))) yield return g.Idx(x, y, z);
        }

        /// <summary>Morphological reconstruction by dilation of marker under mask (raster scans, then a queue).</summary>
        internal double[] ReconstructByDilation(Grid g, double[] marker, double[] mask, bool full)
        {
            var m = new double[marker.Length];
            for (int i = 0; i < m.Length; i++) m[i] = Math.Min(marker[i], mask[i]);
            var nb = Grid.Neighbours(full);
            var before = nb.Where(o => o[2] < 0 || (o[2] == 0 && (o[1] < 0 || (o[1] == 0 && o[0] < 0)))).ToArray();
            var after = nb.Where(o => !before.Contains(o)).ToArray();
            var q = new Queue<int>();
            for (int pass = 0; pass < 2; pass++)
            {
                var part = pass == 0 ? before : after;
                for (int c = 0; c < m.Length; c++)
                {
                    int i = pass == 0 ? c : m.Length - 1 - c;
                    int x = i % g.nx, y = i / g.nx % g.ny, z = i / (g.nx * g.ny);
                    double v = m[i];
                    foreach (var o in part)
                        if (g.In(x + o[0], y + o[1], z + o[2])) v = Math.Max(v, m[g.Idx(x + o[0], y + o[1], z + o[2])]);
                    m[i] = Math.Min(v, mask[i]);
                    if (pass == 1)
                        foreach (var o in part)
                        {
                            if (!g.In(x + o[0], y + o[1], z + o[2])) continue;
                            int j = g.Idx(x + o[0], y + o[1], z + o[2]);
                            if (m[j] < m[i] && m[j] < mask[j]) { q.Enqueue(i); break; }
                        }
                }
                Progress(0.3 + 0.3 * pass);
            }
            while (q.Count > 0)
            {
                int i = q.Dequeue(), x = i % g.nx, y = i / g.nx % g.ny, z = i / (g.nx * g.ny);
                foreach (var o in nb)
                {
                    if (!g.In(x + o[0], y + o[1], z + o[2])) continue;
                    int j = g.Idx(x + o[0], y + o[1], z + o[2]);
                    if (m[j] < m[i] && mask[j] != m[j]) { m[j] = Math.Min(m[i], mask[j]); q.Enqueue(j); }
                }
            }
            return m;
        }

        internal double[] ReconstructByErosion(Grid g, double[] marker, double[] mask, bool full) =>
            Neg(ReconstructByDilation(g, Neg(marker), Neg(mask), full));

        internal static double[] Neg(double[] a) => a.Select(v => -v).ToArray();

        /// <summary>Exact Euclidean distance (mm when useSpacing) from every voxel to the nearest feature voxel.</summary>
        internal static double[] Distance(Grid g, bool[] feature, bool useSpacing, bool squared)
        {
            var d = feature.Select(f => f ? 0.0 : 1e20).ToArray();
            for (int ax = 0; ax < 3; ax++)
            {
                int n = g.N[ax];
                if (n == 1) continue;
                int stride = ax == 0 ? 1 : ax == 1 ? g.nx : g.nx * g.ny;
                double w = useSpacing ? g.sp[ax] : 1;
                var f = new double[n]; var v = new int[n]; var zz = new double[n + 1];
                for (int b = 0; b < d.Length; b++)
                {
                    if (b / stride % n != 0) continue;
                    for (int i = 0; i < n; i++) f[i] = d[b + i * stride];
                    int k = 0; v[0] = 0; zz[0] = double.NegativeInfinity; zz[1] = double.PositiveInfinity;
                    for (int q = 1; q < n; q++)
                    {
                        double s;
                        while (true)
                        {
                            int p = v[k];
                            s = ((f[q] + q * q * w * w) - (f[p] + p * p * w * w)) / (2 * w * w * (q - p));
                            if (s <= zz[k]) k--; else break;
                        }
                        k++; v[k] = q; zz[k] = s; zz[k + 1] = double.PositiveInfinity;
                    }
                    k = 0;
                    for (int q = 0; q < n; q++)
                    {
                        while (zz[k + 1] < q) k++;
                        double dq = (q - v[k]) * w;
                        d[b + q * stride] = dq * dq + f[v[k]];
                    }
                }
            }
            return squared ? d : d.Select(Math.Sqrt).ToArray();
        }

        /// <summary>Foreground voxels with a background (or outside) neighbour.</summary>
        internal static bool[] Contour(Grid g, bool[] fg, bool full)
        {
            var nb = Grid.Neighbours(full);
            var r = new bool[fg.Length];
            for (int z = 0; z < g.nz; z++)
                for (int y = 0; y < g.ny; y++)
                    for (int x = 0; x < g.nx; x++)
                    {
                        int i = g.Idx(x, y, z);
                        if (!fg[i]) continue;
                        foreach (var o in nb)
                        {
                            int xx = x + o[0], yy = y + o[1], zz = z + o[2];
                            if (g.In(xx, yy, zz) && !fg[g.Idx(xx, yy, zz)]) { r[i] = true; break; }
                        }
                    }
            return r;
        }

        internal static int[] Radius(VectorUInt32 r)
        {
            var a = new int[3];
            for (int i = 0; i < Math.Min(3, r?.Count ?? 0); i++)
            {
                if (r[i] > 1000) throw new ArgumentException("The radius " + r[i] + " is too large.");
                a[i] = (int)r[i];
            }
            return a;
        }
    }
}
