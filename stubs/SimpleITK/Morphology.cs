// Stand-in for SimpleITK's binary and grayscale morphology: dilate/erode, opening/closing, by reconstruction, fill-hole, contour, thinning.
using System;
using System.Linq;

namespace itk.simple
{
    public abstract class MorphologyFilter : ImageFilter
    {
        VectorUInt32 radius = new VectorUInt32 { 1, 1, 1 };
        KernelEnum kernel = KernelEnum.sitkBall;
        internal double fg = 1, bg;
        internal bool full;
        public void SetKernelRadius(VectorUInt32 r) => radius = r;
        public void SetKernelType(KernelEnum k) { if (k != null) kernel = k; }
        internal int[][] Kernel => Grid.Shape(kernel, Radius(radius));

        internal double[] Dilate(Grid g, double[] a, double p0 = 0, double p1 = 1) => Max(g, a, Kernel, p0, p1);
        internal double[] Erode(Grid g, double[] a, double p0 = 0, double p1 = 1) => Min(g, a, Kernel, p0, p1);

        /// <summary>Runs op on the 0/1 foreground indicator; voxels it sets become fg, the rest bg (or the input value when keep).</summary>
        internal Image Binary(Image img, Func<Grid, double[], double[]> op, bool keep = false) => PerFrame(img, null, (g, a) =>
        {
            var r = op(g, a.Select(v => v == fg ? 1.0 : 0).ToArray());
            return r.Select((v, i) => v > 0.5 ? fg : keep ? a[i] : bg).ToArray();
        });
    }

    public abstract class BinaryMorphologyFilter : MorphologyFilter
    {
        public void SetForegroundValue(int v) => fg = v;
        public void SetBackgroundValue(int v) => bg = v;
    }

    public class BinaryDilateImageFilter : BinaryMorphologyFilter
    {
        public Image Execute(Image img) => Binary(img, (g, a) => Dilate(g, a), true);
    }

    public class BinaryErodeImageFilter : BinaryMorphologyFilter
    {
        public Image Execute(Image img) => Binary(img, (g, a) => Erode(g, a), false);
    }

    public class BinaryMorphologicalOpeningImageFilter : BinaryMorphologyFilter
    {
        public Image Execute(Image img) => Binary(img, (g, a) => Dilate(g, Erode(g, a, 0, 0.5), 0.5, 1));
    }

    public class BinaryMorphologicalClosingImageFilter : BinaryMorphologyFilter
    {
        bool safeBorder = true;
        public void SetSafeBorder(bool b) => safeBorder = b;

        /// <summary>Dilation then erosion; without a safe border the outside counts as background in the erosion.</summary>
        public Image Execute(Image img) => Binary(img, (g, a) =>
        {
            var k = Kernel;
            return Gather(g, Dilate(g, a, 0, 0.5), k, (v, w, n, i) =>
            {
                double m = !safeBorder && n < k.Length ? 0 : 1;
                for (int q = 0; q < n; q++) m = Math.Min(m, v[q]);
                return m;
            }, 0.5, 1);
        });
    }

    /// <summary>Erosion, then the original components that keep an eroded voxel.</summary>
    public class BinaryOpeningByReconstructionImageFilter : BinaryMorphologyFilter
    {
        public Image Execute(Image img) => Binary(img, (g, a) =>
        {
            var e = Erode(g, a, 0, 0.5);
            return Flood(g, i => a[i] > 0, Enumerable.Range(0, a.Length).Where(i => e[i] > 0), full).Select(b => b ? 1.0 : 0).ToArray();
        });
    }

    /// <summary>Dilation, then the background components that keep a voxel outside the dilation stay background.</summary>
    public class BinaryClosingByReconstructionImageFilter : BinaryMorphologyFilter
    {
        public Image Execute(Image img) => Binary(img, (g, a) =>
        {
            var d = Dilate(g, a, 0, 0.5);
            var bgKept = Flood(g, i => a[i] == 0, Enumerable.Range(0, a.Length).Where(i => d[i] == 0), !full);
            return bgKept.Select(b => b ? 0.0 : 1).ToArray();
        });
    }

    /// <summary>Background not reachable from the image border becomes foreground.</summary>
    public class BinaryFillholeImageFilter : MorphologyFilter
    {
        public void SetForegroundValue(int v) => fg = v;
        public void SetFullyConnected(bool b) => full = b;
        public Image Execute(Image img) => Binary(img, (g, a) =>
            Flood(g, i => a[i] == 0, Border(g), !full).Select(b => b ? 0.0 : 1).ToArray(), true);
    }

    /// <summary>Foreground voxels touching the background (face or full neighbours) are fg, all others bg.</summary>
    public class BinaryContourImageFilter : BinaryMorphologyFilter
    {
        public void SetFullyConnected(bool b) => full = b;
        public Image Execute(Image img) => Binary(img, (g, a) => Contour(g, a.Select(v => v > 0).ToArray(), full).Select(b => b ? 1.0 : 0).ToArray());
    }

    /// <summary>Two-pass 2-D thinning (each z slice) down to a one-voxel skeleton of value 1.</summary>
    public class BinaryThinningImageFilter : ImageFilter
    {
        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            var b = a.Select(v => v != 0).ToArray();
            int[] dx = { 0, 1, 1, 1, 0, -1, -1, -1 }, dy = { -1, -1, 0, 1, 1, 1, 0, -1 };
            for (int z = 0; z < g.nz; z++)
                for (bool changed = true; changed;)
                {
                    changed = false;
                    for (int pass = 0; pass < 2; pass++)
                    {
                        var del = new System.Collections.Generic.List<int>();
                        for (int y = 0; y < g.ny; y++)
                            for (int x = 0; x < g.nx; x++)
                            {
                                int i = g.Idx(x, y, z);
                                if (!b[i]) continue;
                                var p = Enumerable.Range(0, 8).Select(k => g.In(x + dx[k], y + dy[k], z) && b[g.Idx(x + dx[k], y + dy[k], z)]).ToArray();
                                int n = p.Count(v => v), t = Enumerable.Range(0, 8).Count(k => !p[k] && p[(k + 1) % 8]);
                                bool c = pass == 0 ? !(p[0] && p[2] && p[4]) && !(p[2] && p[4] && p[6]) : !(p[0] && p[2] && p[6]) && !(p[0] && p[4] && p[6]);
                                if (n >= 2 && n <= 6 && t == 1 && c) del.Add(i);
                            }
                        foreach (int i in del) b[i] = false;
                        changed |= del.Count > 0;
                        Progress((z + 0.5) / g.nz);
                    }
                }
            return b.Select(v => v ? 1.0 : 0).ToArray();
        });
    }

    public class GrayscaleDilateImageFilter : MorphologyFilter
    {
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => Dilate(g, a));
    }

    public class GrayscaleErodeImageFilter : MorphologyFilter
    {
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => Erode(g, a));
    }

    public class GrayscaleMorphologicalOpeningImageFilter : MorphologyFilter
    {
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => Dilate(g, Erode(g, a, 0, 0.5), 0.5, 1));
    }

    public class GrayscaleMorphologicalClosingImageFilter : MorphologyFilter
    {
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => Erode(g, Dilate(g, a, 0, 0.5), 0.5, 1));
    }

    /// <summary>Regional minima not connected to the border are raised (reconstruction by erosion from the border).</summary>
    public class GrayscaleFillholeImageFilter : MorphologyFilter
    {
        public void SetFullyConnected(bool b) => full = b;
        public Image Execute(Image img) => PerFrame(img, null, (g, a) =>
        {
            double max = a.Max();
            var marker = Enumerable.Repeat(max, a.Length).ToArray();
            foreach (int i in Border(g)) marker[i] = a[i];
            return ReconstructByErosion(g, marker, a, full);
        });
    }

    public class OpeningByReconstructionImageFilter : MorphologyFilter
    {
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => ReconstructByDilation(g, Erode(g, a, 0, 0.3), a, full));
    }

    public class ClosingByReconstructionImageFilter : MorphologyFilter
    {
        public Image Execute(Image img) => PerFrame(img, null, (g, a) => ReconstructByErosion(g, Dilate(g, a, 0, 0.3), a, full));
    }
}
