// Stand-in for Kitware.VTK's vtkMarchingCubes and vtkVoxelContoursToSurfaceFilter, over one shared iso-surface extractor.
using System;
using System.Collections.Generic;

namespace Kitware.VTK
{
    /// <summary>
    /// Marching cubes over a grid given layer by layer. The case table is derived from the cube itself:
    /// on each face the crossings are joined from where the contour enters the inside corners to where
    /// it leaves them (inside corners of an ambiguous face are cut off separately, so neighbouring cubes
    /// agree); the joined crossings form loops that are fanned into triangles. Crossing points are shared
    /// between cubes, so a surface that does not touch the grid border is closed. Triangles face the
    /// lower values.
    /// </summary>
    internal static class Isosurface
    {
        static readonly int[,] Corner = { { 0, 0, 0 }, { 1, 0, 0 }, { 1, 1, 0 }, { 0, 1, 0 }, { 0, 0, 1 }, { 1, 0, 1 }, { 1, 1, 1 }, { 0, 1, 1 } };
        static readonly int[,] Edge = { { 0, 1 }, { 1, 2 }, { 3, 2 }, { 0, 3 }, { 4, 5 }, { 5, 6 }, { 7, 6 }, { 4, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
        // Corners of each face, counter-clockwise seen from outside the cube.
        static readonly int[,] Face = { { 0, 3, 2, 1 }, { 4, 5, 6, 7 }, { 0, 1, 5, 4 }, { 3, 7, 6, 2 }, { 0, 4, 7, 3 }, { 1, 2, 6, 5 } };
        static readonly int[][] Triangles = new int[256][];

        static Isosurface()
        {
            for (int c = 0; c < 256; c++)
            {
                int[] next = new int[12];
                for (int e = 0; e < 12; e++) next[e] = -1;
                for (int f = 0; f < 6; f++)
                    for (int i = 0; i < 4; i++)
                    {
                        if (Inside(c, Face[f, i]) || !Inside(c, Face[f, (i + 1) % 4])) continue;
                        int j = i + 1;
                        while (!Inside(c, Face[f, j % 4]) || Inside(c, Face[f, (j + 1) % 4])) j++;
                        next[EdgeOf(Face[f, i], Face[f, (i + 1) % 4])] = EdgeOf(Face[f, j % 4], Face[f, (j + 1) % 4]);
                    }
                List<int> tris = new List<int>();
                bool[] seen = new bool[12];
                for (int e = 0; e < 12; e++)
                {
                    if (next[e] < 0 || seen[e]) continue;
                    List<int> loop = new List<int>();
                    for (int k = e; !seen[k]; k = next[k]) { seen[k] = true; loop.Add(k); }
                    for (int k = 1; k + 1 < loop.Count; k++) tris.AddRange(new[] { loop[0], loop[k], loop[k + 1] });
                }
                Triangles[c] = tris.ToArray();
            }
        }

        static bool Inside(int c, int corner) { return (c >> corner & 1) != 0; }

        static int EdgeOf(int a, int b)
        {
            for (int e = 0; ; e++) if ((Edge[e, 0] == a && Edge[e, 1] == b) || (Edge[e, 0] == b && Edge[e, 1] == a)) return e;
        }

        /// <summary>The surface value = iso of an nx*ny*nz grid whose z-th layer (x fastest) layer(z) returns.</summary>
        internal static vtkPolyData Extract(Func<int, float[]> layer, int nx, int ny, int nz, double iso, double[] origin, double[] spacing)
        {
            vtkPolyData pd = new vtkPolyData();
            vtkPoints pts = pd.GetPoints();
            Dictionary<long, long> ids = new Dictionary<long, long>();
            bool flip = spacing[0] * spacing[1] * spacing[2] < 0;
            double[] v = new double[8];
            int i = 0, j = 0, k = 0;

            long PointOn(int e)
            {
                int c0 = Edge[e, 0], c1 = Edge[e, 1];
                int[] g = { i + Corner[c0, 0], j + Corner[c0, 1], k + Corner[c0, 2] };
                int axis = Corner[c1, 0] != Corner[c0, 0] ? 0 : Corner[c1, 1] != Corner[c0, 1] ? 1 : 2;
                long key = (((long)g[2] * ny + g[1]) * nx + g[0]) * 3 + axis;
                if (ids.TryGetValue(key, out long id)) return id;
                double t = (iso - v[c0]) / (v[c1] - v[c0]);
                double[] p = new double[3];
                for (int a = 0; a < 3; a++) p[a] = origin[a] + spacing[a] * (g[a] + (a == axis ? t : 0));
                return ids[key] = pts.InsertNextPoint(p[0], p[1], p[2]);
            }

            float[] below = nz > 0 ? layer(0) : null;
            for (k = 0; k + 1 < nz; k++)
            {
                float[] above = layer(k + 1);
                for (j = 0; j + 1 < ny; j++)
                    for (i = 0; i + 1 < nx; i++)
                    {
                        int c = 0;
                        for (int n = 0; n < 8; n++)
                        {
                            v[n] = (Corner[n, 2] == 0 ? below : above)[(j + Corner[n, 1]) * nx + i + Corner[n, 0]];
                            if (v[n] >= iso) c |= 1 << n;
                        }
                        int[] t = Triangles[c];
                        for (int m = 0; m < t.Length; m += 3)
                        {
                            long[] tri = new long[3];
                            for (int q = 0; q < 3; q++) tri[flip ? 2 - q : q] = PointOn(t[m + q]);
                            pd.Polys.Add(tri);
                        }
                    }
                below = above;
            }
            return pd;
        }
    }

    public class vtkMarchingCubes : vtkPolyDataAlgorithm
    {
        double value;
        public static vtkMarchingCubes New() { return new vtkMarchingCubes(); }
        public void SetValue(int i, double v) { value = v; }
        public void ComputeNormalsOn() { Flag(); }
        public void ComputeGradientsOn() { Flag(); }

        protected override void Execute()
        {
            vtkImageData im = (vtkImageData)Input();
            double[] o = im.GetOrigin(), s = im.GetSpacing();
            int[] ext = im.GetExtent();
            for (int a = 0; a < 3; a++) o[a] += ext[2 * a] * s[a];
            output = Isosurface.Extract(im.Slice, im.Dim(0), im.Dim(1), im.Dim(2), value, o, s);
        }
    }

    /// <summary>
    /// Closed polygons lying on integer z layers become a surface: each layer gets a signed distance to
    /// its contours (positive inside by the even-odd rule), empty layers pad both ends, and the zero
    /// surface is extracted on the unit grid, then scaled by the spacing.
    /// </summary>
    public class vtkVoxelContoursToSurfaceFilter : vtkPolyDataAlgorithm
    {
        double[] spacing = { 1, 1, 1 };
        public static vtkVoxelContoursToSurfaceFilter New() { return new vtkVoxelContoursToSurfaceFilter(); }
        public void SetSpacing(double x, double y, double z) { spacing = new[] { x, y, z }; }

        protected override void Execute()
        {
            vtkPolyData input = InputPolyData();
            Dictionary<int, List<double[]>> layers = new Dictionary<int, List<double[]>>();
            double xmin = double.MaxValue, ymin = double.MaxValue, xmax = double.MinValue, ymax = double.MinValue;
            int zmin = int.MaxValue, zmax = int.MinValue;
            foreach (long[] cell in input.Polys.Cells)
            {
                if (cell.Length < 3) continue;
                double[] xy = new double[cell.Length * 2];
                for (int n = 0; n < cell.Length; n++)
                {
                    double[] p = input.GetPoint(cell[n]);
                    xy[2 * n] = p[0]; xy[2 * n + 1] = p[1];
                    xmin = Math.Min(xmin, p[0]); xmax = Math.Max(xmax, p[0]); ymin = Math.Min(ymin, p[1]); ymax = Math.Max(ymax, p[1]);
                }
                int z = (int)Math.Round(input.GetPoint(cell[0])[2]);
                zmin = Math.Min(zmin, z); zmax = Math.Max(zmax, z);
                if (!layers.ContainsKey(z)) layers[z] = new List<double[]>();
                layers[z].Add(xy);
            }
            if (layers.Count == 0) { output = new vtkPolyData(); return; }
            int x0 = (int)Math.Floor(xmin) - 2, y0 = (int)Math.Floor(ymin) - 2, z0 = zmin - 1;
            int nx = (int)Math.Ceiling(xmax) - x0 + 3, ny = (int)Math.Ceiling(ymax) - y0 + 3, nz = zmax - zmin + 3;
            output = Isosurface.Extract(k => Distance(layers.TryGetValue(z0 + k, out List<double[]> l) ? l : new List<double[]>(), x0, y0, nx, ny),
                nx, ny, nz, 0, new[] { x0 * spacing[0], y0 * spacing[1], z0 * spacing[2] }, spacing);
        }

        /// <summary>Signed distance to the polygons on the pixel grid: exact near the edges, chamfer-propagated further out.</summary>
        static float[] Distance(List<double[]> polygons, int x0, int y0, int nx, int ny)
        {
            const int band = 2;
            float[] d = new float[nx * ny];
            for (int n = 0; n < d.Length; n++) d[n] = float.MaxValue;
            bool[] inside = new bool[nx * ny];
            foreach (double[] xy in polygons)
            {
                int m = xy.Length / 2;
                for (int e = 0; e < m; e++)
                {
                    double ax = xy[2 * e], ay = xy[2 * e + 1], bx = xy[2 * ((e + 1) % m)], by = xy[2 * ((e + 1) % m) + 1];
                    int i0 = Math.Max(0, (int)Math.Floor(Math.Min(ax, bx)) - band - x0), i1 = Math.Min(nx - 1, (int)Math.Ceiling(Math.Max(ax, bx)) + band - x0);
                    int j0 = Math.Max(0, (int)Math.Floor(Math.Min(ay, by)) - band - y0), j1 = Math.Min(ny - 1, (int)Math.Ceiling(Math.Max(ay, by)) + band - y0);
                    double lx = bx - ax, ly = by - ay, len2 = lx * lx + ly * ly;
                    for (int j = j0; j <= j1; j++)
                        for (int i = i0; i <= i1; i++)
                        {
                            double px = x0 + i - ax, py = y0 + j - ay;
                            double t = len2 > 0 ? Math.Max(0, Math.Min(1, (px * lx + py * ly) / len2)) : 0;
                            float dist = (float)Math.Sqrt((px - t * lx) * (px - t * lx) + (py - t * ly) * (py - t * ly));
                            if (dist < d[j * nx + i]) d[j * nx + i] = dist;
                        }
                }
            }
            for (int j = 0; j < ny; j++)
            {
                double y = y0 + j;
                List<double> crossings = new List<double>();
                foreach (double[] xy in polygons)
                    for (int e = 0, m = xy.Length / 2; e < m; e++)
                    {
                        double ax = xy[2 * e], ay = xy[2 * e + 1], bx = xy[2 * ((e + 1) % m)], by = xy[2 * ((e + 1) % m) + 1];
                        if ((ay <= y) != (by <= y)) crossings.Add(ax + (y - ay) * (bx - ax) / (by - ay));
                    }
                crossings.Sort();
                for (int c = 0; c + 1 < crossings.Count; c += 2)
                    for (int i = Math.Max(0, (int)Math.Ceiling(crossings[c]) - x0); i < nx && x0 + i < crossings[c + 1]; i++) inside[j * nx + i] = true;
            }
            float diag = (float)Math.Sqrt(2);
            for (int pass = 0; pass < 2; pass++)
            {
                int s = pass == 0 ? 1 : -1;
                for (int jj = 0; jj < ny; jj++)
                    for (int ii = 0; ii < nx; ii++)
                    {
                        int i = pass == 0 ? ii : nx - 1 - ii, j = pass == 0 ? jj : ny - 1 - jj, n = j * nx + i;
                        if (i - s >= 0 && i - s < nx) d[n] = Math.Min(d[n], d[n - s] + 1);
                        if (j - s < 0 || j - s >= ny) continue;
                        d[n] = Math.Min(d[n], d[n - s * nx] + 1);
                        if (i - s >= 0 && i - s < nx) d[n] = Math.Min(d[n], d[n - s * nx - s] + diag);
                        if (i + s >= 0 && i + s < nx) d[n] = Math.Min(d[n], d[n - s * nx + s] + diag);
                    }
            }
            for (int n = 0; n < d.Length; n++) d[n] = inside[n] ? d[n] : -Math.Min(d[n], nx + ny);
            return d;
        }
    }
}
