// Stand-in for SimpleITK's Fourier filters: forward/inverse FFT, (FFT) convolution and Landweber deconvolution; MathNet.Numerics does the 1-D transforms.
using System;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace itk.simple
{
    public abstract class FourierFilter : ImageFilter
    {
        /// <summary>In-place 3-D DFT (inverse scaled by 1/N) by 1-D passes along each axis.</summary>
        internal void FFT(Complex[] a, int[] n, bool inverse, double p0, double p1)
        {
            for (int ax = 0; ax < 3; ax++)
            {
                int len = n[ax];
                if (len == 1) continue;
                int stride = ax == 0 ? 1 : ax == 1 ? n[0] : n[0] * n[1];
                int lines = a.Length / len;
                For(lines, l =>
                {
                    int b = l % stride + l / stride * stride * len;
                    var line = new Complex[len];
                    for (int i = 0; i < len; i++) line[i] = a[b + i * stride];
                    if (inverse) Fourier.Inverse(line, FourierOptions.Matlab); else Fourier.Forward(line, FourierOptions.Matlab);
                    for (int i = 0; i < len; i++) a[b + i * stride] = line[i];
                }, p0 + (p1 - p0) * ax / 3, p0 + (p1 - p0) * (ax + 1) / 3);
            }
        }

        internal static int[] Size3(Image img) { var g = Grid.Of(img); return new[] { g.nx, g.ny, g.nz * g.nt }; }

        /// <summary>True convolution of img with kernel (centre at size/2), border by the boundary condition; SAME or VALID region.</summary>
        internal Image Convolve(Image img, Image kernel, bool normalize, int boundary, bool valid)
        {
            Start();
            if (img.Comps != 1 || kernel.Comps != 1 || img.Dim != kernel.Dim || img.Dim > 3) throw new ArgumentException("Convolution takes two scalar images of the same dimension (2-D or 3-D).");
            var g = Grid.Of(img);
            var kg = Grid.Of(kernel);
            int[] n = g.N, k = kg.N, kc = k.Select(v => v / 2).ToArray(), P = n.Select((v, j) => v + k[j]).ToArray();
            if (valid && n.Where((v, j) => v < k[j]).Any()) throw new ArgumentException("The kernel is larger than the image.");
            double[] a = img.Read(), kv = kernel.Read();
            if (normalize) { double s = kv.Sum(); if (s != 0) kv = kv.Select(v => v / s).ToArray(); }
            var A = new Complex[P[0] * P[1] * P[2]];
            var K = new Complex[A.Length];
            for (int z = 0; z < P[2]; z++)
                for (int y = 0; y < P[1]; y++)
                    for (int x = 0; x < P[0]; x++)
                    {
                        int ix = Pick(x - kc[0], n[0], boundary), iy = Pick(y - kc[1], n[1], boundary), iz = Pick(z - kc[2], n[2], boundary);
                        int i = x + P[0] * (y + P[1] * z);
                        A[i] = ix < 0 || iy < 0 || iz < 0 ? 0 : a[g.Idx(ix, iy, iz)];
                        if (x < k[0] && y < k[1] && z < k[2]) K[i] = kv[kg.Idx(x, y, z)];
                    }
            FFT(A, P, false, 0, 0.3);
            FFT(K, P, false, 0.3, 0.6);
            for (int i = 0; i < A.Length; i++) A[i] *= K[i];
            FFT(A, P, true, 0.6, 0.95);
            int[] lo = valid ? k.Select((v, j) => v - 1 - kc[j]).ToArray() : new int[3];
            int[] m = valid ? n.Select((v, j) => v - k[j] + 1).ToArray() : n;
            var r = new double[m[0] * m[1] * m[2]];
            for (int z = 0; z < m[2]; z++)
                for (int y = 0; y < m[1]; y++)
                    for (int x = 0; x < m[0]; x++)
                        r[x + m[0] * (y + m[1] * z)] = A[(x + lo[0] + 2 * kc[0]) + P[0] * ((y + lo[1] + 2 * kc[1]) + P[1] * (z + lo[2] + 2 * kc[2]))].Real;
            var res = img.Like(img.Type == PixelIDValueEnum.sitkFloat64 ? img.Type : PixelIDValueEnum.sitkFloat32, r, m.Take(img.Dim).ToArray());
            res.SetOrigin(new VectorDouble(img.IndexToPoint(lo.Take(img.Dim).Select(v => (double)v).ToArray())));
            return Done(res);
        }

        /// <summary>0: zero, 1: zero-flux Neumann (border repeats), 2: periodic. −1 means outside (zero).</summary>
        static int Pick(int p, int n, int boundary) =>
            p >= 0 && p < n ? p : boundary == 0 ? -1 : boundary == 1 ? Math.Min(n - 1, Math.Max(0, p)) : ((p % n) + n) % n;

    }

    public class ForwardFFTImageFilter : FourierFilter
    {
        /// <summary>Real image to its full complex spectrum (unscaled).</summary>
        public Image Execute(Image img)
        {
            Start();
            var a = img.Read();
            var c = a.Select(v => new Complex(v, 0)).ToArray();
            FFT(c, Size3(img), false, 0, 1);
            var r = new double[2 * c.Length];
            for (int i = 0; i < c.Length; i++) { r[2 * i] = c[i].Real; r[2 * i + 1] = c[i].Imaginary; }
            return Done(img.Like(PixelIDValueEnum.sitkComplexFloat32, r));
        }
    }

    public class InverseFFTImageFilter : FourierFilter
    {
        /// <summary>Complex spectrum to the real part of its inverse transform (scaled by 1/N).</summary>
        public Image Execute(Image img)
        {
            Start();
            if (img.Comps != 2) throw new ArgumentException("The input must be a complex image.");
            var a = img.Read();
            var c = new Complex[a.Length / 2];
            for (int i = 0; i < c.Length; i++) c[i] = new Complex(a[2 * i], a[2 * i + 1]);
            FFT(c, Size3(img), true, 0, 1);
            return Done(img.Like(PixelIDValueEnum.sitkFloat32, c.Select(v => v.Real).ToArray(), null, 1));
        }
    }

    /// <summary>The kernel normalisation, boundary condition and output region that convolution and Landweber deconvolution share.</summary>
    public abstract class KernelFilter : FourierFilter
    {
        public sealed class BoundaryConditionType : SwigEnum
        {
            BoundaryConditionType(string n, int v) : base(n, v) { }
            public static readonly BoundaryConditionType ZERO_PAD = new BoundaryConditionType("ZERO_PAD", 0);
            public static readonly BoundaryConditionType ZERO_FLUX_NEUMANN_PAD = new BoundaryConditionType("ZERO_FLUX_NEUMANN_PAD", 1);
            public static readonly BoundaryConditionType PERIODIC_PAD = new BoundaryConditionType("PERIODIC_PAD", 2);
        }

        public sealed class OutputRegionModeType : SwigEnum
        {
            OutputRegionModeType(string n, int v) : base(n, v) { }
            public static readonly OutputRegionModeType SAME = new OutputRegionModeType("SAME", 0);
            public static readonly OutputRegionModeType VALID = new OutputRegionModeType("VALID", 1);
        }

        internal bool normalize;
        BoundaryConditionType boundary = BoundaryConditionType.ZERO_FLUX_NEUMANN_PAD;
        OutputRegionModeType region = OutputRegionModeType.SAME;
        public void SetNormalize(bool b) => normalize = b;
        public void SetBoundaryCondition(BoundaryConditionType b) { if (b != null) boundary = b; }
        public void SetOutputRegionMode(OutputRegionModeType r) { if (r != null) region = r; }
        internal int Boundary => boundary.swigValue;
        internal bool Valid => region == OutputRegionModeType.VALID;
    }

    public class ConvolutionImageFilter : KernelFilter
    {
        public Image Execute(Image img, Image kernel) => Convolve(img, kernel, normalize, Boundary, Valid);
    }

    public class FFTConvolutionImageFilter : FourierFilter
    {
        public Image Execute(Image img, Image kernel) => Convolve(img, kernel, false, 1, false);
    }

    /// <summary>Landweber iterations from f = g: f += alpha·(k′ ∗ (g − k ∗ f)), k′ the mirrored kernel; the projected form keeps f ≥ 0.</summary>
    public abstract class LandweberFilter : KernelFilter
    {
        double alpha = 0.1;
        int iterations = 1;
        public void SetAlpha(double v) => alpha = v;
        public void SetNumberOfIterations(int n) => iterations = Math.Max(0, n);

        internal Image Run(Image img, Image kernel, bool project)
        {
            Start();
            double[] kv = kernel.Read(), g = img.Read(), f = (double[])g.Clone();
            double s = kv.Sum();
            if (normalize && s != 0) kernel = kernel.Like(kernel.Type, kv = kv.Select(v => v / s).ToArray());
            var mirrored = kernel.Like(kernel.Type, kv.Reverse().ToArray());
            for (int it = 0; it < iterations; it++)
            {
                var kf = Convolve(img.Like(PixelIDValueEnum.sitkFloat64, f), kernel, false, Boundary, false).Read();
                var u = Convolve(img.Like(PixelIDValueEnum.sitkFloat64, g.Select((v, i) => v - kf[i]).ToArray()), mirrored, false, Boundary, false).Read();
                for (int i = 0; i < f.Length; i++) f[i] = project ? Math.Max(0, f[i] + alpha * u[i]) : f[i] + alpha * u[i];
            }
            var res = img.Like(PixelIDValueEnum.sitkFloat32, f);
            if (!Valid) return Done(res);
            // The valid region of a convolution with the kernel: the same crop as a centred impulse of the kernel's size.
            var kg = Grid.Of(kernel);
            var delta = new double[kv.Length];
            delta[kg.Idx(kg.nx / 2, kg.ny / 2, kg.nz / 2)] = 1;
            return Done(Convolve(res, kernel.Like(kernel.Type, delta), false, Boundary, true));
        }
    }

    public class LandweberDeconvolutionImageFilter : LandweberFilter
    {
        public Image Execute(Image img, Image kernel) => Run(img, kernel, false);
    }

    public class ProjectedLandweberDeconvolutionImageFilter : LandweberFilter
    {
        public Image Execute(Image img, Image kernel) => Run(img, kernel, true);
    }
}
