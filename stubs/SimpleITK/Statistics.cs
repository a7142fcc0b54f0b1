// Stand-in for SimpleITK's measurement filters: label overlap, Hausdorff distance, label shape statistics, displacement Jacobian.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace itk.simple
{
    /// <summary>Totals over all non-zero labels of source S and target T.</summary>
    public class LabelOverlapMeasuresImageFilter : ImageFilter
    {
        double dice, jaccard, fn, fp, vs;
        public double GetDiceCoefficient() => dice;
        public double GetJaccardCoefficient() => jaccard;
        public double GetFalseNegativeError() => fn;
        public double GetFalsePositiveError() => fp;
        public double GetVolumeSimilarity() => vs;

        public void Execute(Image source, Image target)
        {
            Start();
            double[] s = source.Read(), t = target.Read();
            if (s.Length != t.Length) throw new ArgumentException("Both images must have the same size.");
            double both = 0, ns = 0, nt = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != 0) ns++;
                if (t[i] != 0) nt++;
                if (s[i] != 0 && s[i] == t[i]) both++;
            }
            dice = 2 * both / (ns + nt);
            jaccard = both / (ns + nt - both);
            fn = (nt - both) / nt;
            fp = (ns - both) / ns;
            vs = 2 * (ns - nt) / (ns + nt);
            Progress(1);
        }
    }

    /// <summary>Largest and mean (symmetric) distance in mm between the non-zero voxels of two images.</summary>
    public class HausdorffDistanceImageFilter : ImageFilter
    {
        double hausdorff, average;
        public double GetHausdorffDistance() => hausdorff;
        public double GetAverageHausdorffDistance() => average;

        public void Execute(Image a, Image b)
        {
            Start();
            if (!a.Sz.SequenceEqual(b.Sz)) throw new ArgumentException("Both images must have the same size.");
            var g = Grid.Of(a);
            bool[] A = a.Read().Select(v => v != 0).ToArray(), B = b.Read().Select(v => v != 0).ToArray();
            if (!A.Contains(true) || !B.Contains(true)) throw new ArgumentException("Both images need foreground voxels.");
            double[] dB = Distance(g, B, true, false), dA = Distance(g, A, true, false);
            Progress(0.8);
            var ab = Enumerable.Range(0, A.Length).Where(i => A[i]).Select(i => dB[i]).ToArray();
            var ba = Enumerable.Range(0, B.Length).Where(i => B[i]).Select(i => dA[i]).ToArray();
            hausdorff = Math.Max(ab.Max(), ba.Max());
            average = (ab.Average() + ba.Average()) / 2;
            Progress(1);
        }
    }

    /// <summary>Shape measures per non-zero label (physical units). The perimeter (surface area in 3-D) is a Crofton
    /// estimate from the boundary crossings along 13 (2-D: 4) directions; the Feret diameter is the largest distance
    /// between contour voxels. A single-slice image is measured as 2-D.</summary>
    public class LabelShapeStatisticsImageFilter : ImageFilter
    {
        class Shape
        {
            public ulong n, onBorder;
            public double size, perimeter, perimeterOnBorder, feret, elongation, flatness, radius, spherePerimeter, roundness;
            public VectorDouble axes, moments, ellipsoid;
        }

        readonly Dictionary<long, Shape> shapes = new Dictionary<long, Shape>();
        bool feret;
        public void ComputeFeretDiameterOn() => feret = true;
        public void ComputePerimeterOn() { }

        public VectorInt64 GetLabels() => new VectorInt64(shapes.Keys.OrderBy(k => k));
        Shape Of(long label) => shapes.TryGetValue(label, out var s) ? s : throw new ArgumentException("No label " + label + ".");
        public ulong GetNumberOfPixels(long l) => Of(l).n;
        public ulong GetNumberOfPixelsOnBorder(long l) => Of(l).onBorder;
        public double GetPhysicalSize(long l) => Of(l).size;
        public double GetPerimeter(long l) => Of(l).perimeter;
        public double GetPerimeterOnBorder(long l) => Of(l).perimeterOnBorder;
        public double GetPerimeterOnBorderRatio(long l) => Of(l).perimeter > 0 ? Of(l).perimeterOnBorder / Of(l).perimeter : 0;
        public double GetFeretDiameter(long l) => Of(l).feret;
        public double GetElongation(long l) => Of(l).elongation;
        public double GetFlatness(long l) => Of(l).flatness;
        public double GetRoundness(long l) => Of(l).roundness;
        public double GetEquivalentSphericalRadius(long l) => Of(l).radius;
        public double GetEquivalentSphericalPerimeter(long l) => Of(l).spherePerimeter;
        public VectorDouble GetEquivalentEllipsoidDiameter(long l) => Of(l).ellipsoid;
        public VectorDouble GetPrincipalAxes(long l) => Of(l).axes;
        public VectorDouble GetPrincipalMoments(long l) => Of(l).moments;

        public void Execute(Image img)
        {
            Start();
            shapes.Clear();
            var g = Grid.Of(img);
            int d = Math.Min(3, img.Dim);
            if (g.nz == 1) d = 2;
            var a = img.Read();
            double vox = g.sp[0] * g.sp[1] * (d == 3 ? g.sp[2] : 1);
            var dirs = Grid.Neighbours(true).Where(o => (o[2] > 0 || (o[2] == 0 && (o[1] > 0 || (o[1] == 0 && o[0] > 0)))) && (d == 3 || o[2] == 0)).ToArray();
            var groups = Enumerable.Range(0, a.Length).Where(i => a[i] != 0).GroupBy(i => a[i]).ToArray();
            int done = 0;
            foreach (var group in groups)
            {
                double label = group.Key;
                var idx = group.ToArray();
                var s = new Shape { n = (ulong)idx.Length, size = idx.Length * vox };
                var pts = idx.Select(i => img.IndexToPoint(Index(g, i, img.Dim))).ToArray();
                var c = Enumerable.Range(0, d).Select(k => pts.Average(p => p[k])).ToArray();
                var cov = Matrix<double>.Build.Dense(d, d, (r, q) => pts.Sum(p => (p[r] - c[r]) * (p[q] - c[q])) / pts.Length);
                var evd = cov.Evd(Symmetricity.Symmetric);
                var mom = evd.EigenValues.Select(e => Math.Max(0, e.Real)).ToArray();
                s.moments = new VectorDouble(mom);
                s.axes = new VectorDouble(Enumerable.Range(0, d).SelectMany(k => evd.EigenVectors.Column(k)));
                s.elongation = mom[d - 2] > 0 ? Math.Sqrt(mom[d - 1] / mom[d - 2]) : 0;
                s.flatness = mom[0] > 0 ? Math.Sqrt(mom[1] / mom[0]) : 0;
                double unit = d == 3 ? 4 * Math.PI / 3 : Math.PI;
                s.radius = Math.Pow(s.size / unit, 1.0 / d);
                s.spherePerimeter = d == 3 ? 4 * Math.PI * s.radius * s.radius : 2 * Math.PI * s.radius;
                double root = mom.Aggregate(1.0, (p, m) => p * Math.Sqrt(m));
                double scale = root > 0 ? Math.Pow(s.size / (unit * root), 1.0 / d) : 0;
                s.ellipsoid = new VectorDouble(mom.Select(m => 2 * Math.Sqrt(m) * scale));

                // Crofton: each direction's crossings give twice its projected area (2-D: length).
                bool In(int x, int y, int z) => g.In(x, y, z) && a[g.Idx(x, y, z)] == label;
                double sum = 0, border = 0;
                ulong onBorder = 0;
                foreach (int i in idx)
                {
                    int x = i % g.nx, y = i / g.nx % g.ny, z = i / (g.nx * g.ny);
                    foreach (var o in dirs)
                    {
                        double l = Math.Sqrt(Enumerable.Range(0, 3).Sum(k => Math.Pow(o[k] * g.sp[k], 2)));
                        if (!In(x + o[0], y + o[1], z + o[2])) sum += 1 / l;
                        if (!In(x - o[0], y - o[1], z - o[2])) sum += 1 / l;
                    }
                    bool edge = false;
                    for (int k = 0; k < d; k++)
                    {
                        int p = k == 0 ? x : k == 1 ? y : z;
                        int faces = (p == 0 ? 1 : 0) + (p == g.N[k] - 1 ? 1 : 0);
                        if (faces > 0) { edge = true; border += faces * vox / g.sp[k]; }
                    }
                    if (edge) onBorder++;
                }
                s.perimeter = d == 3 ? 2 * vox * sum / dirs.Length : Math.PI / 2 * vox * sum / dirs.Length;
                s.perimeterOnBorder = border;
                s.onBorder = onBorder;
                s.roundness = s.perimeter > 0 ? s.spherePerimeter / s.perimeter : 0;
                if (feret)
                {
                    var fg = new bool[a.Length];
                    foreach (int i in idx) fg[i] = true;
                    var cont = Contour(g, fg, true);
                    var cp = Enumerable.Range(0, a.Length).Where(i => cont[i]).Select(i => img.IndexToPoint(Index(g, i, img.Dim))).ToArray();
                    double best = 0;
                    for (int i = 0; i < cp.Length; i++)
                        for (int j = i + 1; j < cp.Length; j++)
                        {
                            double q = 0;
                            for (int k = 0; k < cp[i].Length; k++) q += (cp[i][k] - cp[j][k]) * (cp[i][k] - cp[j][k]);
                            if (q > best) best = q;
                        }
                    s.feret = Math.Sqrt(best);
                }
                shapes[(long)label] = s;
                Progress(++done / (double)groups.Length);
            }
            Progress(1);
        }

        static double[] Index(Grid g, int i, int dim)
        {
            var r = new double[dim];
            r[0] = i % g.nx; r[1] = i / g.nx % g.ny;
            if (dim > 2) r[2] = i / (g.nx * g.ny);
            return r;
        }
    }

    /// <summary>det(I + ∇u) of a displacement field (Float64), by central differences.</summary>
    public class DisplacementFieldJacobianDeterminantFilter : ImageFilter
    {
        bool useSpacing = true;
        public void SetUseImageSpacing(bool b) => useSpacing = b;

        public Image Execute(Image field)
        {
            Start();
            int d = field.Comps;
            if (d != field.Dim || d > 3) throw new ArgumentException("The input must be a 2-D or 3-D displacement field.");
            var g = Grid.Of(field);
            var a = field.Read();
            var comp = Enumerable.Range(0, d).Select(k => Enumerable.Range(0, g.Vol).Select(i => a[i * d + k]).ToArray()).ToArray();
            var grad = comp.Select(u => Enumerable.Range(0, d).Select(ax => Derivative(g, u, ax, useSpacing)).ToArray()).ToArray();
            Progress(0.5);
            var r = new double[g.Vol];
            for (int i = 0; i < r.Length; i++)
            {
                var m = Matrix<double>.Build.Dense(d, d, (p, q) => (p == q ? 1 : 0) + grad[p][q][i]);
                r[i] = m.Determinant();
            }
            return Done(field.Like(PixelIDValueEnum.sitkFloat64, r, null, 1));
        }
    }
}
