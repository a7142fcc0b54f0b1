// Stand-in for SimpleITK's segmentation filters: connected and confidence-connected regions, Otsu, multi-Otsu, k-means,
// label voting, STAPLE, signed Maurer distance map and fast marching.
using System;
using System.Collections.Generic;
using System.Linq;

namespace itk.simple
{
    public abstract class SeededFilter : ImageFilter
    {
        internal readonly List<VectorUInt32> seeds = new List<VectorUInt32>();
        public void AddSeed(VectorUInt32 s) => seeds.Add(s);

        internal IEnumerable<int> SeedIndices(Grid g) => seeds.Where(s => s.Count >= 2 && s[0] < g.nx && s[1] < g.ny && (s.Count < 3 || s[2] < g.nz))
            .Select(s => g.Idx((int)s[0], (int)s[1], s.Count > 2 ? (int)s[2] : 0));
    }

    /// <summary>Voxels within [lower, upper] connected to a seed are 1.</summary>
    public class ConnectedThresholdImageFilter : SeededFilter
    {
        public sealed class ConnectivityType : SwigEnum
        {
            ConnectivityType(string n, int v) : base(n, v) { }
            public static readonly ConnectivityType FaceConnectivity = new ConnectivityType("FaceConnectivity", 0);
            public static readonly ConnectivityType FullConnectivity = new ConnectivityType("FullConnectivity", 1);
        }

        double lower, upper = 1;
        ConnectivityType connectivity = ConnectivityType.FaceConnectivity;
        public void SetLower(double v) => lower = v;
        public void SetUpper(double v) => upper = v;
        public void SetConnectivity(ConnectivityType c) { if (c != null) connectivity = c; }

        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkUInt8, (g, a) =>
            Flood(g, i => a[i] >= lower && a[i] <= upper, SeedIndices(g), connectivity == ConnectivityType.FullConnectivity).Select(b => b ? 1.0 : 0).ToArray());
    }

    /// <summary>Region growing within mean ± multiplier·σ, the statistics taken first around the seeds, then over the region.</summary>
    public class ConfidenceConnectedImageFilter : SeededFilter
    {
        uint radius = 1, iterations = 4;
        double multiplier = 2.5;
        public void SetInitialNeighborhoodRadius(uint r) => radius = Math.Min(r, 1000);
        public void SetMultiplier(double m) => multiplier = m;
        public void SetNumberOfIterations(uint n) => iterations = Math.Min(n, 1000);

        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkUInt8, (g, a) =>
        {
            var r = (int)radius;
            var start = SeedIndices(g).ToList();
            var sample = start.SelectMany(i => Grid.Shape(KernelEnum.sitkBox, new[] { r, r, g.nz > 1 ? r : 0 })
                .Select(o => (x: i % g.nx + o[0], y: i / g.nx % g.ny + o[1], z: i / (g.nx * g.ny) + o[2]))
                .Where(p => g.In(p.x, p.y, p.z)).Select(p => g.Idx(p.x, p.y, p.z))).ToList();
            var region = new bool[a.Length];
            for (uint it = 0; it <= iterations && sample.Count > 0; it++)
            {
                double mean = sample.Average(i => a[i]);
                double sd = Math.Sqrt(sample.Sum(i => (a[i] - mean) * (a[i] - mean)) / Math.Max(1, sample.Count - 1));
                double lo = mean - multiplier * sd, hi = mean + multiplier * sd;
                region = Flood(g, i => a[i] >= lo && a[i] <= hi, start, false);
                sample = Enumerable.Range(0, a.Length).Where(i => region[i]).ToList();
                Progress((it + 1.0) / (iterations + 1));
            }
            return region.Select(b => b ? 1.0 : 0).ToArray();
        });
    }

    /// <summary>Histogram helpers shared by the Otsu filters.</summary>
    internal static class Histogram
    {
        public static double[] Of(double[] a, int bins, out double min, out double width)
        {
            min = a.Min();
            width = (a.Max() - min) / bins;
            var h = new double[bins];
            foreach (double v in a) h[width > 0 ? Math.Min(bins - 1, (int)((v - min) / width)) : 0]++;
            return h;
        }

        /// <summary>Bin indices after which the k thresholds fall, maximising the between-class variance (dynamic programming).</summary>
        public static int[] Otsu(double[] h, int k)
        {
            int B = h.Length;
            var W = new double[B + 1]; var M = new double[B + 1];
            for (int i = 0; i < B; i++) { W[i + 1] = W[i] + h[i]; M[i + 1] = M[i] + h[i] * (i + 0.5); }
            Func<int, int, double> score = (s, e) => W[e] - W[s] > 0 ? (M[e] - M[s]) * (M[e] - M[s]) / (W[e] - W[s]) : 0;
            var best = new double[k + 2, B + 1];
            var from = new int[k + 2, B + 1];
            for (int e = 1; e <= B; e++) best[1, e] = score(0, e);
            for (int c = 2; c <= k + 1; c++)
                for (int e = c; e <= B; e++)
                {
                    best[c, e] = double.NegativeInfinity;
                    for (int s = c - 1; s < e; s++)
                    {
                        double v = best[c - 1, s] + score(s, e);
                        if (v > best[c, e]) { best[c, e] = v; from[c, e] = s; }
                    }
                }
            var t = new int[k];
            for (int c = k + 1, e = B; c > 1; c--) { e = from[c, e]; t[c - 2] = e - 1; }
            return t;
        }
    }

    /// <summary>Values above the Otsu threshold get the outside value, the others the inside value (UInt8).</summary>
    public class OtsuThresholdImageFilter : ImageFilter
    {
        double inside = 1, outside;
        public void SetInsideValue(int v) => inside = v;
        public void SetOutsideValue(int v) => outside = v;

        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkUInt8, (g, a) =>
        {
            var h = Histogram.Of(a, 128, out double min, out double w);
            double th = min + (Histogram.Otsu(h, 1)[0] + 1) * w;
            return a.Select(v => v > th ? outside : inside).ToArray();
        });
    }

    /// <summary>Labels offset + (number of thresholds below the value); the thresholds maximise the between-class variance.</summary>
    public class OtsuMultipleThresholdsImageFilter : ImageFilter
    {
        uint bins = 128, count = 1;
        byte offset;
        VectorDouble thresholds = new VectorDouble();
        public void SetNumberOfHistogramBins(uint n) => bins = Math.Max(2, Math.Min(n, 100000));
        public void SetNumberOfThresholds(uint n) => count = Math.Max(1, Math.Min(n, 254));
        public void SetLabelOffset(byte o) => offset = o;
        public VectorDouble GetThresholds() => thresholds;

        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkUInt8, (g, a) =>
        {
            var h = Histogram.Of(a, (int)bins, out double min, out double w);
            if (count >= bins) throw new ArgumentException("More thresholds than histogram bins.");
            thresholds = new VectorDouble(Histogram.Otsu(h, (int)count).Select(b => min + (b + 1) * w));
            return a.Select(v => offset + (double)thresholds.Count(t => v > t)).ToArray();
        });
    }

    /// <summary>1-D k-means from the given initial means; labels follow their order (spread over 0..255 when non-contiguous).</summary>
    public class ScalarImageKmeansImageFilter : ImageFilter
    {
        double[] means = { 0, 1 };
        bool spread;
        public void SetClassWithInitialMean(VectorDouble m) { if (m != null && m.Count > 0) means = m.ToArray(); }
        public void SetUseNonContiguousLabels(bool b) => spread = b;

        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkUInt8, (g, a) =>
        {
            int k = means.Length;
            if (k > 256) throw new ArgumentException("At most 256 classes.");
            var m = (double[])means.Clone();
            var label = new int[a.Length];
            for (int it = 0; it < 100; it++)
            {
                var s = new double[k]; var n = new int[k];
                for (int i = 0; i < a.Length; i++)
                {
                    int best = 0;
                    for (int c = 1; c < k; c++) if (Math.Abs(a[i] - m[c]) < Math.Abs(a[i] - m[best])) best = c;
                    label[i] = best; s[best] += a[i]; n[best]++;
                }
                double change = 0;
                for (int c = 0; c < k; c++) if (n[c] > 0) { change += Math.Abs(s[c] / n[c] - m[c]); m[c] = s[c] / n[c]; }
                Progress((it + 1) / 100.0);
                if (change < 1e-9) break;
            }
            double step = spread && k > 1 ? 255 / (k - 1) : 1;
            return label.Select(l => l * step).ToArray();
        });
    }

    /// <summary>Per voxel the label most raters give; ties get max label + 1 (UInt8).</summary>
    public class LabelVotingImageFilter : ImageFilter
    {
        public Image Execute(VectorOfImage images)
        {
            Start();
            if (images.Count == 0) throw new ArgumentException("No images to vote.");
            var v = images.Select(i => i.Read()).ToArray();
            int max = (int)v.Max(a => a.Max()), n = v[0].Length;
            var r = new double[n];
            For(1, _ =>
            {
                var votes = new int[max + 1];
                for (int i = 0; i < n; i++)
                {
                    Array.Clear(votes, 0, votes.Length);
                    foreach (var a in v) votes[Math.Max(0, (int)a[i])]++;
                    int best = votes.Max();
                    r[i] = votes.Count(c => c == best) > 1 ? max + 1 : Array.IndexOf(votes, best);
                }
            });
            return Done(images[0].Like(PixelIDValueEnum.sitkUInt8, r));
        }
    }

    /// <summary>STAPLE expectation-maximisation over binary raters; the output is the Float64 probability of foreground.</summary>
    public class STAPLEImageFilter : ImageFilter
    {
        double weight = 1, fgValue = 1;
        uint maxIterations = uint.MaxValue;
        VectorDouble sensitivity = new VectorDouble(), specificity = new VectorDouble();
        public void SetConfidenceWeight(double w) => weight = w;
        public void SetForegroundValue(double v) => fgValue = v;
        public void SetMaximumIterations(uint n) => maxIterations = n;
        public VectorDouble GetSensitivity() => sensitivity;
        public VectorDouble GetSpecificity() => specificity;

        public Image Execute(VectorOfImage images)
        {
            Start();
            int R = images.Count;
            if (R == 0) throw new ArgumentException("No raters.");
            var D = images.Select(i => i.Read().Select(v => v == fgValue).ToArray()).ToArray();
            int n = D[0].Length;
            double prior = Math.Min(1 - 1e-9, Math.Max(1e-9, weight * D.Sum(d => d.Count(b => b)) / ((double)n * R)));
            double[] p = Enumerable.Repeat(0.99, R).ToArray(), q = Enumerable.Repeat(0.99, R).ToArray();
            var W = new double[n];
            for (uint it = 0; it < Math.Min(maxIterations, 1000u); it++)
            {
                for (int i = 0; i < n; i++)
                {
                    double a = prior, b = 1 - prior;
                    for (int j = 0; j < R; j++)
                    {
                        a *= D[j][i] ? p[j] : 1 - p[j];
                        b *= D[j][i] ? 1 - q[j] : q[j];
                    }
                    W[i] = a + b > 0 ? a / (a + b) : 0;
                }
                double change = 0;
                for (int j = 0; j < R; j++)
                {
                    double tp = 0, sw = 0, tn = 0, sn = 0;
                    for (int i = 0; i < n; i++) { sw += W[i]; sn += 1 - W[i]; if (D[j][i]) tp += W[i]; else tn += 1 - W[i]; }
                    double np = sw > 0 ? tp / sw : p[j], nq = sn > 0 ? tn / sn : q[j];
                    change += Math.Abs(np - p[j]) + Math.Abs(nq - q[j]);
                    p[j] = np; q[j] = nq;
                }
                Progress(Math.Min(0.99, (it + 1.0) / Math.Min(maxIterations, 1000u)));
                if (change < 1e-7) break;
            }
            sensitivity = new VectorDouble(p);
            specificity = new VectorDouble(q);
            return Done(images[0].Like(PixelIDValueEnum.sitkFloat64, W));
        }
    }

    /// <summary>Distance to the object contour: 0 on it, negative inside unless InsideIsPositive (Float32).</summary>
    public class SignedMaurerDistanceMapImageFilter : ImageFilter
    {
        bool insidePositive, squared = true, useSpacing;
        public void SetInsideIsPositive(bool b) => insidePositive = b;
        public void SetSquaredDistance(bool b) => squared = b;
        public void SetUseImageSpacing(bool b) => useSpacing = b;

        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkFloat32, (g, a) =>
        {
            var fg = a.Select(v => v != 0).ToArray();
            var d = Distance(g, Contour(g, fg, true), useSpacing, squared);
            return d.Select((v, i) => fg[i] == insidePositive ? v : -v).ToArray();
        });
    }

    /// <summary>Arrival times from the trial points through a speed image (first-order upwind, narrow band by a heap);
    /// unreached voxels keep a large value (Float64).</summary>
    public class FastMarchingImageFilter : SeededFilter
    {
        double stop = double.MaxValue;
        public void AddTrialPoint(VectorUInt32 p) => seeds.Add(p);
        public void SetStoppingValue(double v) => stop = v;

        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkFloat64, (g, speed) =>
        {
            const double large = float.MaxValue / 2.0;
            var T = Enumerable.Repeat(large, speed.Length).ToArray();
            var done = new bool[speed.Length];
            var heap = new SortedSet<(double t, int i)>();
            foreach (int s in SeedIndices(g)) { T[s] = 0; heap.Add((0, s)); }
            var nb = Grid.Neighbours(false);
            int count = 0;
            while (heap.Count > 0)
            {
                var (t, i) = heap.Min;
                heap.Remove(heap.Min);
                if (done[i]) continue;
                if (t > stop) break;
                done[i] = true;
                if (++count % 4096 == 0) Progress((double)count / speed.Length);
                int x = i % g.nx, y = i / g.nx % g.ny, z = i / (g.nx * g.ny);
                foreach (var o in nb)
                {
                    int xx = x + o[0], yy = y + o[1], zz = z + o[2];
                    if (!g.In(xx, yy, zz)) continue;
                    int j = g.Idx(xx, yy, zz);
                    if (done[j] || speed[j] <= 0) continue;
                    double nt = Solve(g, T, done, xx, yy, zz, speed[j]);
                    if (nt < T[j]) { heap.Remove((T[j], j)); T[j] = nt; heap.Add((nt, j)); }
                }
            }
            return T;
        });

        /// <summary>Upwind solution of Σ((T − a_k)/h_k)² = 1/F² over the axes with a known neighbour.</summary>
        static double Solve(Grid g, double[] T, bool[] done, int x, int y, int z, double f)
        {
            var terms = new List<(double a, double h)>();
            int[] p = { x, y, z };
            for (int ax = 0; ax < 3; ax++)
            {
                double best = double.MaxValue;
                foreach (int s in new[] { -1, 1 })
                {
                    var q = (int[])p.Clone(); q[ax] += s;
                    if (g.In(q[0], q[1], q[2]) && done[g.Idx(q[0], q[1], q[2])]) best = Math.Min(best, T[g.Idx(q[0], q[1], q[2])]);
                }
                if (best < double.MaxValue) terms.Add((best, g.sp[ax]));
            }
            terms.Sort((u, v) => u.a.CompareTo(v.a));
            double sol = double.MaxValue;
            for (int k = terms.Count; k >= 1; k--)
            {
                double A = 0, B = 0, C = -1 / (f * f);
                foreach (var (a, h) in terms.Take(k)) { A += 1 / (h * h); B -= 2 * a / (h * h); C += a * a / (h * h); }
                double disc = B * B - 4 * A * C;
                if (disc < 0) continue;
                double t = (-B + Math.Sqrt(disc)) / (2 * A);
                if (t >= terms[k - 1].a) { sol = t; break; }
            }
            return sol;
        }
    }
}
