// Stand-in for SimpleITK's intensity filters: sigmoid, box mean, median, noise, Gaussians, gradients, Sobel, Canny,
// sharpening, bilateral, adaptive histogram equalization, curvature flows and curvature diffusion.
using System;
using System.Linq;

namespace itk.simple
{
    public class SigmoidImageFilter : ImageFilter
    {
        double alpha = 1, beta, max = 255, min;
        public void SetAlpha(double v) => alpha = v;
        public void SetBeta(double v) => beta = v;
        public void SetOutputMaximum(double v) => max = v;
        public void SetOutputMinimum(double v) => min = v;

        public Image Execute(Image img) => PerFrame(img, null, (g, a) => a.Select(x => (max - min) / (1 + Math.Exp(-(x - beta) / alpha)) + min).ToArray());
    }

    /// <summary>Mean over a box of the given radius (border values repeat).</summary>
    public class BoxMeanImageFilter : ImageFilter
    {
        VectorUInt32 radius = new VectorUInt32 { 1, 1, 1 };
        public void SetRadius(VectorUInt32 r) => radius = r;

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            var r = Radius(radius);
            for (int ax = 0; ax < 3; ax++) { a = Convolve1D(g, a, ax, Enumerable.Repeat(1.0 / (2 * r[ax] + 1), 2 * r[ax] + 1).ToArray()); Progress((ax + 1) / 3.0); }
            return a;
        });
    }

    public class MedianImageFilter : ImageFilter
    {
        VectorUInt32 radius = new VectorUInt32 { 1, 1, 1 };
        public void SetRadius(VectorUInt32 r) => radius = r;

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
            Gather(g, a, Grid.Shape(KernelEnum.sitkBox, Radius(radius)), (v, w, n, i) => { Array.Sort(v, 0, n); return v[n / 2]; }));
    }

    /// <summary>Local standard deviation over a box.</summary>
    public class NoiseImageFilter : ImageFilter
    {
        uint radius = 1;
        public void SetRadius(uint r) => radius = r;

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
            Gather(g, a, Grid.Shape(KernelEnum.sitkBox, Radius(new VectorUInt32 { radius, radius, radius })), (v, w, n, i) =>
            {
                if (n < 2) return 0;
                double s = 0, q = 0;
                for (int k = 0; k < n; k++) { s += v[k]; q += v[k] * v[k]; }
                return Math.Sqrt(Math.Max(0, (q - s * s / n) / (n - 1)));
            }));
    }

    /// <summary>Gaussian smoothing; the variance is in physical units.</summary>
    public class DiscreteGaussianImageFilter : ImageFilter
    {
        double variance = 1;
        public void SetVariance(double v) => variance = v;
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => Smooth(g, a, Math.Sqrt(Math.Max(0, variance))));
    }

    public class SmoothingRecursiveGaussianImageFilter : ImageFilter
    {
        double sigma = 1;
        public void SetSigma(double s) => sigma = s;
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => Smooth(g, a, sigma));
    }

    public class GradientMagnitudeImageFilter : ImageFilter
    {
        bool useSpacing = true;
        public void SetUseImageSpacing(bool b) => useSpacing = b;
        internal static double[] Magnitude(Grid g, double[] a, bool useSpacing)
        {
            var m = new double[a.Length];
            for (int ax = 0; ax < 3; ax++)
            {
                var d = Derivative(g, a, ax, useSpacing);
                for (int i = 0; i < m.Length; i++) m[i] += d[i] * d[i];
            }
            return m.Select(Math.Sqrt).ToArray();
        }
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => Magnitude(g, a, useSpacing));
    }

    /// <summary>Gradient magnitude (per mm) of the image smoothed with a Gaussian of sigma mm.</summary>
    public class GradientMagnitudeRecursiveGaussianImageFilter : ImageFilter
    {
        double sigma = 1;
        public void SetSigma(double s) => sigma = s;
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => GradientMagnitudeImageFilter.Magnitude(g, Smooth(g, a, sigma), true));
    }

    public class SobelEdgeDetectionImageFilter : ImageFilter
    {
        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            var m = new double[a.Length];
            for (int ax = 0; ax < 3; ax++)
            {
                if (g.N[ax] == 1) continue;
                var d = Convolve1D(g, a, ax, new[] { 1.0, 0, -1 });
                for (int o = 0; o < 3; o++) if (o != ax && g.N[o] > 1) d = Convolve1D(g, d, o, new[] { 1.0, 2, 1 });
                for (int i = 0; i < m.Length; i++) m[i] += d[i] * d[i];
                Progress((ax + 1) / 3.0);
            }
            return m.Select(Math.Sqrt).ToArray();
        });
    }

    /// <summary>Gaussian smoothing, gradient, non-maximum suppression and hysteresis; edges are 1.</summary>
    public class CannyEdgeDetectionImageFilter : ImageFilter
    {
        double variance, lower, upper;
        public void SetVariance(double v) => variance = v;
        public void SetLowerThreshold(double v) => lower = v;
        public void SetUpperThreshold(double v) => upper = v;
        public void SetMaximumError(double v) { }

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            var s = Smooth(g, a, Math.Sqrt(Math.Max(0, variance)));
            var d = Enumerable.Range(0, 3).Select(ax => Derivative(g, s, ax, true)).ToArray();
            var m = new double[a.Length];
            for (int i = 0; i < m.Length; i++) m[i] = Math.Sqrt(d[0][i] * d[0][i] + d[1][i] * d[1][i] + d[2][i] * d[2][i]);
            Progress(0.4);
            var edge = new double[a.Length];
            For(g.nz, z =>
            {
                for (int y = 0; y < g.ny; y++)
                    for (int x = 0; x < g.nx; x++)
                    {
                        int i = g.Idx(x, y, z);
                        if (m[i] <= lower || m[i] == 0) continue;
                        int ox = (int)Math.Round(d[0][i] / m[i]), oy = (int)Math.Round(d[1][i] / m[i]), oz = (int)Math.Round(d[2][i] / m[i]);
                        bool max = true;
                        foreach (int sgn in new[] { 1, -1 })
                            if (g.In(x + sgn * ox, y + sgn * oy, z + sgn * oz) && m[g.Idx(x + sgn * ox, y + sgn * oy, z + sgn * oz)] > m[i]) max = false;
                        if (max) edge[i] = m[i];
                    }
            }, 0.4, 0.8);
            var strong = Enumerable.Range(0, a.Length).Where(i => edge[i] > upper);
            var keep = Flood(g, i => edge[i] > lower, strong, true);
            return keep.Select(k => k ? 1.0 : 0).ToArray();
        });
    }

    /// <summary>Input minus its Laplacian, rescaled to the input's mean and range.</summary>
    public class LaplacianSharpeningImageFilter : ImageFilter
    {
        bool useSpacing = true;
        public void SetUseImageSpacing(bool b) => useSpacing = b;

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            var r = (double[])a.Clone();
            for (int ax = 0; ax < 3; ax++)
            {
                double h = useSpacing ? g.sp[ax] * g.sp[ax] : 1;
                var l = Convolve1D(g, a, ax, new[] { 1 / h, -2 / h, 1 / h });
                for (int i = 0; i < r.Length; i++) r[i] -= l[i];
            }
            double imin = a.Min(), imax = a.Max(), rmin = r.Min(), rmax = r.Max(), imean = a.Average(), rmean = r.Average();
            double scale = rmax > rmin ? (imax - imin) / (rmax - rmin) : 1;
            return r.Select(v => Math.Max(imin, Math.Min(imax, (v - rmean) * scale + imean))).ToArray();
        });
    }

    public class UnsharpMaskImageFilter : ImageFilter
    {
        double amount = 0.5, sigma = 1, threshold;
        public void SetAmount(double v) => amount = v;
        public void SetSigmas(double v) => sigma = v;
        public void SetThreshold(double v) => threshold = v;

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            var b = Smooth(g, a, sigma);
            return a.Select((v, i) => Math.Abs(v - b[i]) > threshold ? v + amount * (v - b[i]) : v).ToArray();
        });
    }

    /// <summary>Weights exp(−d²/2σd²)·exp(−Δ²/2σr²) over an ellipsoid of 2.5 domain sigmas (at most 10 voxels).</summary>
    public class BilateralImageFilter : ImageFilter
    {
        double domainSigma = 4, rangeSigma = 50;
        public void SetDomainSigma(double v) => domainSigma = v;
        public void SetRangeSigma(double v) => rangeSigma = v;
        public void SetNumberOfRangeGaussianSamples(uint n) { }

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            var r = Enumerable.Range(0, 3).Select(ax => g.N[ax] == 1 ? 0 : Math.Min(10, (int)Math.Ceiling(2.5 * domainSigma / g.sp[ax]))).ToArray();
            var offs = Grid.Shape(KernelEnum.sitkBall, r);
            var dw = offs.Select(o => Math.Exp(-Enumerable.Range(0, 3).Sum(ax => Math.Pow(o[ax] * g.sp[ax], 2)) / (2 * domainSigma * domainSigma))).ToArray();
            double rr = 2 * rangeSigma * rangeSigma;
            return Gather(g, a, offs, (v, w, n, i) =>
            {
                double s = 0, ws = 0, c = a[i];
                for (int k = 0; k < n; k++) { double q = dw[w[k]] * Math.Exp(-(v[k] - c) * (v[k] - c) / rr); s += q * v[k]; ws += q; }
                return ws > 0 ? s / ws : c;
            });
        });
    }

    /// <summary>Local histogram equalisation (sliding 256-bin histograms) with the
    /// cumulation function q(d) = ½·sgn(d)·|2d|^α − β·½·sgn(d)·|2d| + β·u on normalised intensities.</summary>
    public class AdaptiveHistogramEqualizationImageFilter : ImageFilter
    {
        double alpha = 0.3, beta = 0.3;
        VectorUInt32 radius = new VectorUInt32 { 5, 5, 5 };
        public void SetAlpha(float v) => alpha = v;
        public void SetBeta(float v) => beta = v;
        public void SetRadius(VectorUInt32 r) => radius = r;

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            const int B = 256;
            double min = a.Min(), range = a.Max() - min;
            if (range == 0) return a;
            var bin = a.Select(v => (int)Math.Min(B - 1, (v - min) / range * B)).ToArray();
            var q = new double[B, B];
            for (int u = 0; u < B; u++)
                for (int v = 0; v < B; v++)
                {
                    double uu = (u + 0.5) / B - 0.5, d = uu - ((v + 0.5) / B - 0.5), sg = Math.Sign(d);
                    q[u, v] = 0.5 * sg * Math.Pow(Math.Abs(2 * d), alpha) - beta * 0.5 * sg * Math.Abs(2 * d) + beta * uu;
                }
            var rad = Radius(radius);
            var r = new double[a.Length];
            For(g.nz, z =>
            {
                var h = new int[B];
                int z0 = Math.Max(0, z - rad[2]), z1 = Math.Min(g.nz - 1, z + rad[2]);
                for (int y = 0; y < g.ny; y++)
                {
                    Array.Clear(h, 0, B);
                    int y0 = Math.Max(0, y - rad[1]), y1 = Math.Min(g.ny - 1, y + rad[1]), n = 0;
                    for (int x = -rad[0]; x < g.nx; x++)
                    {
                        int xin = x + rad[0], xout = x - rad[0] - 1;
                        for (int zz = z0; zz <= z1; zz++)
                            for (int yy = y0; yy <= y1; yy++)
                            {
                                if (xin < g.nx) { h[bin[g.Idx(xin, yy, zz)]]++; n++; }
                                if (xout >= 0) { h[bin[g.Idx(xout, yy, zz)]]--; n--; }
                            }
                        if (x < 0) continue;
                        int i = g.Idx(x, y, z), u = bin[i];
                        double s = 0;
                        for (int v = 0; v < B; v++) if (h[v] != 0) s += h[v] * q[u, v];
                        r[i] = (s / n + 0.5) * range + min;
                    }
                }
            });
            return r;
        });
    }

    /// <summary>Explicit PDE steps on double values: curvature flow and its min/max and diffusion variants.</summary>
    public abstract class FlowFilter : ImageFilter
    {
        internal double timeStep = 0.05;
        internal uint iterations = 5;
        public void SetTimeStep(double v) => timeStep = v;
        public void SetNumberOfIterations(uint n) => iterations = Math.Min(n, 100000);

        /// <summary>κ·|∇I|: mean curvature times gradient magnitude, per mm.</summary>
        internal static double[] CurvatureSpeed(Grid g, double[] a)
        {
            var d = Enumerable.Range(0, 3).Select(ax => Derivative(g, a, ax, true)).ToArray();
            var dd = new double[3, 3][];
            for (int i = 0; i < 3; i++)
                for (int j = i; j < 3; j++)
                    dd[i, j] = i == j ? Convolve1D(g, a, i, new[] { 1 / (g.sp[i] * g.sp[i]), -2 / (g.sp[i] * g.sp[i]), 1 / (g.sp[i] * g.sp[i]) }) : Derivative(g, d[i], j, true);
            var r = new double[a.Length];
            for (int v = 0; v < a.Length; v++)
            {
                double n2 = 0, num = 0;
                for (int i = 0; i < 3; i++) n2 += d[i][v] * d[i][v];
                if (n2 < 1e-20) continue;
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        num += (i == j ? n2 : 0) * dd[Math.Min(i, j), Math.Max(i, j)][v] - d[i][v] * d[j][v] * dd[Math.Min(i, j), Math.Max(i, j)][v];
                r[v] = num / n2;
            }
            return r;
        }

        internal double[] Iterate(Grid g, double[] a, Func<double[], double[]> speed)
        {
            for (int it = 0; it < iterations; it++)
            {
                var s = speed(a);
                for (int i = 0; i < a.Length; i++) a[i] += timeStep * s[i];
                Progress((it + 1.0) / iterations);
            }
            return a;
        }
    }

    public class CurvatureFlowImageFilter : FlowFilter
    {
        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkFloat64, (g, a) => Iterate(g, a, x => CurvatureSpeed(g, x)));
    }

    /// <summary>Curvature flow limited to max(κ,0) where the voxel is below the mean of its stencil ball, else min(κ,0).</summary>
    public class MinMaxCurvatureFlowImageFilter : FlowFilter
    {
        int stencil = 2;
        public void SetStencilRadius(int r) => stencil = Math.Max(1, Math.Min(r, 20));

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            var ball = Grid.Shape(KernelEnum.sitkBox, new[] { stencil, stencil, g.nz > 1 ? stencil : 0 }).Where(o => o[0] * o[0] + o[1] * o[1] + o[2] * o[2] <= stencil * stencil).ToArray();
            return Iterate(g, a, x =>
            {
                var k = CurvatureSpeed(g, x);
                var mean = Gather(g, x, ball, (v, w, n, i) => { double t = 0; for (int q = 0; q < n; q++) t += v[q]; return t / n; });
                for (int i = 0; i < k.Length; i++) k[i] = x[i] < mean[i] ? Math.Max(k[i], 0) : Math.Min(k[i], 0);
                return k;
            });
        });
    }

    /// <summary>Modified curvature diffusion: I_t = |∇I|·div(c(|∇I|)·∇I/|∇I|), c = exp(−(|∇I|/K)²),
    /// K = conductance × the mean gradient magnitude (recomputed every scaling interval).</summary>
    public class CurvatureAnisotropicDiffusionImageFilter : FlowFilter
    {
        double conductance = 1;
        uint interval = 1;
        public CurvatureAnisotropicDiffusionImageFilter() => timeStep = 0.0625;
        public void SetConductanceParameter(double v) => conductance = v;
        public void SetConductanceScalingUpdateInterval(uint n) => interval = Math.Max(1, n);

        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            int it = 0;
            double K = 1;
            return Iterate(g, a, x =>
            {
                var gm = GradientMagnitudeImageFilter.Magnitude(g, x, true);
                if (it++ % interval == 0) K = Math.Max(1e-12, conductance * gm.Average());
                var d = Enumerable.Range(0, 3).Select(ax => Derivative(g, x, ax, true)).ToArray();
                var div = new double[x.Length];
                for (int ax = 0; ax < 3; ax++)
                {
                    if (g.N[ax] == 1) continue;
                    int stride = ax == 0 ? 1 : ax == 1 ? g.nx : g.nx * g.ny, n = g.N[ax];
                    var flux = new double[x.Length];
                    for (int i = 0; i < x.Length; i++)
                    {
                        if (i / stride % n == n - 1) continue;
                        int j = i + stride;
                        double dj = (x[j] - x[i]) / g.sp[ax], m2 = dj * dj;
                        for (int o = 0; o < 3; o++) if (o != ax) { double t = (d[o][i] + d[o][j]) / 2; m2 += t * t; }
                        double m = Math.Sqrt(m2);
                        flux[i] = m < 1e-12 ? 0 : Math.Exp(-m2 / (K * K)) * dj / m;
                    }
                    for (int i = 0; i < x.Length; i++)
                        div[i] += (flux[i] - (i / stride % n == 0 ? 0 : flux[i - stride])) / g.sp[ax];
                }
                for (int i = 0; i < x.Length; i++) div[i] *= gm[i];
                return div;
            });
        });
    }
}
