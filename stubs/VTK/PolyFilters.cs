// Stand-in for Kitware.VTK's poly data filters (connectivity, clean, fill holes, normals, transform, cutter, stripper) and vtkSTLWriter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Kitware.VTK
{
    internal static class Mesh
    {
        /// <summary>Poly data with the given cells, keeping only the points they use (in their old order).</summary>
        internal static vtkPolyData Build(vtkPoints source, List<long[]> lines, List<long[]> polys)
        {
            long[] map = new long[source.GetNumberOfPoints()];
            foreach (long[] cell in lines.Concat(polys)) foreach (long id in cell) map[id] = 1;
            vtkPolyData pd = new vtkPolyData();
            for (long id = 0; id < map.Length; id++)
                if (map[id] != 0) { double[] p = source.GetPoint(id); map[id] = pd.GetPoints().InsertNextPoint(p[0], p[1], p[2]); }
            foreach (long[] cell in lines) pd.Lines.Add(cell.Select(id => map[id]).ToArray());
            foreach (long[] cell in polys) pd.Polys.Add(cell.Select(id => map[id]).ToArray());
            return pd;
        }

        internal static long Key(long a, long b) { return Math.Min(a, b) * int.MaxValue + Math.Max(a, b); }

        /// <summary>Each undirected polygon edge with the polygons that use it.</summary>
        internal static Dictionary<long, List<int>> Edges(List<long[]> polys)
        {
            Dictionary<long, List<int>> edges = new Dictionary<long, List<int>>();
            for (int c = 0; c < polys.Count; c++)
                for (int n = 0; n < polys[c].Length; n++)
                {
                    long key = Key(polys[c][n], polys[c][(n + 1) % polys[c].Length]);
                    if (!edges.TryGetValue(key, out List<int> l)) edges[key] = l = new List<int>();
                    l.Add(c);
                }
            return edges;
        }

        internal static bool HasEdge(long[] cell, long a, long b)
        {
            for (int n = 0; n < cell.Length; n++) if (cell[n] == a && cell[(n + 1) % cell.Length] == b) return true;
            return false;
        }

        internal static double[] Sub(double[] a, double[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
        internal static double[] Cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
        internal static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
        internal static double[] Unit(double[] a) { double n = Math.Sqrt(Dot(a, a)); return n == 0 ? a : new[] { a[0] / n, a[1] / n, a[2] / n }; }
    }

    /// <summary>Regions are sets of cells joined through shared points, numbered in cell order; sizes count cells.</summary>
    public class vtkPolyDataConnectivityFilter : vtkPolyDataAlgorithm
    {
        int mode;
        readonly List<int> specified = new List<int>();
        readonly vtkIdTypeArray regionSizes = new vtkIdTypeArray();
        public static vtkPolyDataConnectivityFilter New() { return new vtkPolyDataConnectivityFilter(); }
        public void SetExtractionModeToAllRegions() { mode = 0; }
        public void SetExtractionModeToLargestRegion() { mode = 1; }
        public void SetExtractionModeToSpecifiedRegions() { mode = 2; }
        public void AddSpecifiedRegion(int id) { specified.Add(id); }
        public vtkIdTypeArray GetRegionSizes() { return regionSizes; }

        protected override void Execute()
        {
            vtkPolyData input = InputPolyData();
            List<long[]> cells = input.Lines.Cells.Concat(input.Polys.Cells).ToList();
            long[] parent = new long[input.GetNumberOfPoints()];
            for (long n = 0; n < parent.Length; n++) parent[n] = n;
            long Root(long n) { while (parent[n] != n) n = parent[n] = parent[parent[n]]; return n; }
            foreach (long[] cell in cells)
                for (int n = 1; n < cell.Length; n++) parent[Root(cell[n])] = Root(cell[0]);

            Dictionary<long, int> regionOfRoot = new Dictionary<long, int>();
            List<long> sizes = new List<long>();
            int[] region = new int[cells.Count];
            for (int c = 0; c < cells.Count; c++)
            {
                if (cells[c].Length == 0) { region[c] = -1; continue; }
                long root = Root(cells[c][0]);
                if (!regionOfRoot.TryGetValue(root, out region[c])) { region[c] = regionOfRoot[root] = sizes.Count; sizes.Add(0); }
                sizes[region[c]]++;
            }
            regionSizes.Values = sizes.ToArray();
            int largest = sizes.Count == 0 ? -1 : sizes.IndexOf(sizes.Max());
            bool Keep(int c) => region[c] >= 0 && (mode == 0 || (mode == 1 && region[c] == largest) || (mode == 2 && specified.Contains(region[c])));
            int nl = input.Lines.Cells.Count;
            output = Mesh.Build(input.GetPoints(), Enumerable.Range(0, nl).Where(Keep).Select(c => cells[c]).ToList(),
                Enumerable.Range(nl, cells.Count - nl).Where(Keep).Select(c => cells[c]).ToList());
        }
    }

    /// <summary>Merges coincident points, drops unused points and cells left with too few distinct points.</summary>
    public class vtkCleanPolyData : vtkPolyDataAlgorithm
    {
        public static vtkCleanPolyData New() { return new vtkCleanPolyData(); }

        protected override void Execute()
        {
            vtkPolyData input = InputPolyData();
            long np = input.GetNumberOfPoints();
            long[] same = new long[np];
            Dictionary<(double, double, double), long> first = new Dictionary<(double, double, double), long>();
            for (long n = 0; n < np; n++)
            {
                double[] p = input.GetPoint(n);
                if (!first.TryGetValue((p[0], p[1], p[2]), out same[n])) same[n] = first[(p[0], p[1], p[2])] = n;
            }
            List<long[]> Merge(List<long[]> cells, int min, bool closed)
            {
                List<long[]> result = new List<long[]>();
                foreach (long[] cell in cells)
                {
                    List<long> ids = new List<long>();
                    foreach (long id in cell) if (ids.Count == 0 || ids[ids.Count - 1] != same[id]) ids.Add(same[id]);
                    if (closed) while (ids.Count > 1 && ids[ids.Count - 1] == ids[0]) ids.RemoveAt(ids.Count - 1);
                    if (ids.Distinct().Count() >= min) result.Add(ids.ToArray());
                }
                return result;
            }
            output = Mesh.Build(input.GetPoints(), Merge(input.Lines.Cells, 2, false), Merge(input.Polys.Cells, 3, true));
        }
    }

    /// <summary>Closes boundary loops whose bounding sphere radius is below the hole size with triangle fans.</summary>
    public class vtkFillHolesFilter : vtkPolyDataAlgorithm
    {
        double holeSize = 1;
        public static vtkFillHolesFilter New() { return new vtkFillHolesFilter(); }
        public void SetHoleSize(double size) { holeSize = size; }

        protected override void Execute()
        {
            vtkPolyData input = InputPolyData();
            List<long[]> polys = new List<long[]>(input.Polys.Cells);
            // A boundary edge a->b of a polygon is walked b->a by the patch, so the patch faces the same way.
            Dictionary<long, long> next = new Dictionary<long, long>();
            foreach (KeyValuePair<long, List<int>> edge in Mesh.Edges(input.Polys.Cells))
            {
                if (edge.Value.Count != 1) continue;
                long[] cell = input.Polys.Cells[edge.Value[0]];
                for (int n = 0; n < cell.Length; n++)
                {
                    long a = cell[n], b = cell[(n + 1) % cell.Length];
                    if (Mesh.Key(a, b) == edge.Key) next[b] = a;
                }
            }
            HashSet<long> used = new HashSet<long>();
            foreach (long start in next.Keys.ToList())
            {
                if (used.Contains(start)) continue;
                List<long> loop = new List<long>();
                long p = start;
                while (used.Add(p)) { loop.Add(p); if (!next.TryGetValue(p, out p)) break; }
                if (p != start || loop.Count < 3) continue;
                double[] lo = input.GetPoint(loop[0]), hi = (double[])lo.Clone();
                foreach (long id in loop)
                {
                    double[] q = input.GetPoint(id);
                    for (int a = 0; a < 3; a++) { lo[a] = Math.Min(lo[a], q[a]); hi[a] = Math.Max(hi[a], q[a]); }
                }
                if (Math.Sqrt(Mesh.Dot(Mesh.Sub(hi, lo), Mesh.Sub(hi, lo))) / 2 > holeSize) continue;
                for (int n = 1; n + 1 < loop.Count; n++) polys.Add(new[] { loop[0], loop[n], loop[n + 1] });
            }
            vtkPolyData pd = new vtkPolyData();
            pd.CopyStructure(input);
            pd.SetPolys(new vtkCellArray());
            pd.Polys.Cells.AddRange(polys);
            output = pd;
        }
    }

    /// <summary>
    /// Makes neighbouring polygons agree in orientation and, with auto-orient, turns each connected
    /// surface outward (positive enclosed volume). Point normals are not stored: nothing reads them.
    /// </summary>
    public class vtkPolyDataNormals : vtkPolyDataAlgorithm
    {
        bool autoOrient;
        public static vtkPolyDataNormals New() { return new vtkPolyDataNormals(); }
        public void AutoOrientNormalsOn() { autoOrient = true; }

        protected override void Execute()
        {
            vtkPolyData input = InputPolyData();
            List<long[]> polys = input.Polys.Cells.Select(c => (long[])c.Clone()).ToList();
            Dictionary<long, List<int>> edges = Mesh.Edges(polys);
            bool[] done = new bool[polys.Count];
            for (int seed = 0; seed < polys.Count; seed++)
            {
                if (done[seed]) continue;
                List<int> part = new List<int> { seed };
                done[seed] = true;
                for (int q = 0; q < part.Count; q++)
                {
                    long[] cell = polys[part[q]];
                    for (int n = 0; n < cell.Length; n++)
                    {
                        long a = cell[n], b = cell[(n + 1) % cell.Length];
                        foreach (int other in edges[Mesh.Key(a, b)])
                        {
                            if (done[other]) continue;
                            if (Mesh.HasEdge(polys[other], a, b)) Array.Reverse(polys[other]);
                            done[other] = true;
                            part.Add(other);
                        }
                    }
                }
                if (autoOrient && Volume(input, polys, part) < 0) foreach (int c in part) Array.Reverse(polys[c]);
            }
            vtkPolyData pd = new vtkPolyData();
            pd.CopyStructure(input);
            pd.SetPolys(new vtkCellArray());
            pd.Polys.Cells.AddRange(polys);
            output = pd;
        }

        /// <summary>Signed volume enclosed by the polygons, measured from their centroid.</summary>
        static double Volume(vtkPolyData input, List<long[]> polys, List<int> part)
        {
            double[] c = new double[3];
            int count = 0;
            foreach (int p in part) foreach (long id in polys[p]) { double[] x = input.GetPoint(id); for (int a = 0; a < 3; a++) c[a] += x[a]; count++; }
            for (int a = 0; a < 3; a++) c[a] /= count;
            double v = 0;
            foreach (int p in part)
            {
                double[] p0 = Mesh.Sub(input.GetPoint(polys[p][0]), c);
                for (int n = 1; n + 1 < polys[p].Length; n++)
                    v += Mesh.Dot(p0, Mesh.Cross(Mesh.Sub(input.GetPoint(polys[p][n]), c), Mesh.Sub(input.GetPoint(polys[p][n + 1]), c)));
            }
            return v / 6;
        }
    }

    public class vtkTransformPolyDataFilter : vtkPolyDataAlgorithm
    {
        vtkAbstractTransform transform;
        public static vtkTransformPolyDataFilter New() { return new vtkTransformPolyDataFilter(); }
        public void SetTransform(vtkAbstractTransform t) { transform = t; }

        protected override void Execute()
        {
            vtkPolyData input = InputPolyData();
            vtkPolyData pd = new vtkPolyData();
            pd.CopyStructure(input);
            pd.SetPoints(new vtkPoints());
            for (long n = 0; n < input.GetNumberOfPoints(); n++)
            {
                double[] p = input.GetPoint(n), q = transform.TransformPoint(p[0], p[1], p[2]);
                pd.GetPoints().InsertNextPoint(q[0], q[1], q[2]);
            }
            output = pd;
        }
    }

    /// <summary>Cuts polygons with the cut function's zero set, giving line segments whose crossing points are shared.</summary>
    public class vtkCutter : vtkPolyDataAlgorithm
    {
        vtkImplicitFunction function;
        public static vtkCutter New() { return new vtkCutter(); }
        public void SetCutFunction(vtkImplicitFunction f) { function = f; }

        protected override void Execute()
        {
            vtkPolyData input = InputPolyData();
            long np = input.GetNumberOfPoints();
            double[] d = new double[np];
            for (long n = 0; n < np; n++) { double[] p = input.GetPoint(n); d[n] = function.EvaluateFunction(p[0], p[1], p[2]); }
            vtkPolyData pd = new vtkPolyData();
            Dictionary<long, long> ids = new Dictionary<long, long>();
            long Crossing(long a, long b)
            {
                double t = d[a] / (d[a] - d[b]);
                long key = t == 0 ? -1 - a : t == 1 ? -1 - b : Mesh.Key(a, b);
                if (ids.TryGetValue(key, out long id)) return id;
                double[] pa = input.GetPoint(a), pb = input.GetPoint(b);
                return ids[key] = pd.GetPoints().InsertNextPoint(pa[0] + t * (pb[0] - pa[0]), pa[1] + t * (pb[1] - pa[1]), pa[2] + t * (pb[2] - pa[2]));
            }
            foreach (long[] cell in input.Polys.Cells)
            {
                List<long> found = new List<long>();
                for (int n = 0; n < cell.Length; n++)
                {
                    long a = cell[n], b = cell[(n + 1) % cell.Length];
                    if ((d[a] >= 0) == (d[b] >= 0)) continue;
                    long id = Crossing(a, b);
                    if (!found.Contains(id)) found.Add(id);
                }
                for (int n = 0; n + 1 < found.Count; n += 2) pd.Lines.Add(new[] { found[n], found[n + 1] });
            }
            output = pd;
        }
    }

    /// <summary>Joins line segments that share points into polylines of at most the maximum number of segments.</summary>
    public class vtkStripper : vtkPolyDataAlgorithm
    {
        int maximumLength = 1000;
        public static vtkStripper New() { return new vtkStripper(); }
        public void SetMaximumLength(int length) { maximumLength = length; }

        protected override void Execute()
        {
            vtkPolyData input = InputPolyData();
            List<long[]> segments = new List<long[]>();
            foreach (long[] line in input.Lines.Cells)
                for (int n = 0; n + 1 < line.Length; n++) segments.Add(new[] { line[n], line[n + 1] });
            Dictionary<long, List<int>> at = new Dictionary<long, List<int>>();
            for (int s = 0; s < segments.Count; s++)
                foreach (long id in segments[s])
                {
                    if (!at.TryGetValue(id, out List<int> l)) at[id] = l = new List<int>();
                    l.Add(s);
                }
            bool[] used = new bool[segments.Count];
            vtkPolyData pd = new vtkPolyData();
            pd.CopyStructure(input);
            pd.SetLines(new vtkCellArray());
            void Walk(int s, long from)
            {
                List<long> strip = new List<long> { from };
                for (int count = 0; s >= 0 && count < maximumLength; count++)
                {
                    used[s] = true;
                    from = segments[s][0] == from ? segments[s][1] : segments[s][0];
                    strip.Add(from);
                    s = -1;
                    foreach (int o in at[from]) if (!used[o]) { s = o; break; }
                }
                pd.Lines.Add(strip.ToArray());
            }
            // Open chains are walked from an end, closed loops from their first segment.
            for (int s = 0; s < segments.Count; s++)
                foreach (long id in segments[s])
                    if (!used[s] && at[id].Count == 1) Walk(s, id);
            for (int s = 0; s < segments.Count; s++)
                if (!used[s]) Walk(s, segments[s][0]);
            output = pd;
        }
    }

    /// <summary>Writes the input's polygons as ASCII STL triangles (larger polygons fanned), with facet normals.</summary>
    public class vtkSTLWriter : vtkAlgorithm
    {
        string fileName;
        public static vtkSTLWriter New() { return new vtkSTLWriter(); }
        public void SetFileName(string name) { fileName = name; }

        public void Write()
        {
            Update();
            vtkPolyData input = Input() as vtkPolyData ?? new vtkPolyData();
            CultureInfo ci = CultureInfo.InvariantCulture;
            string V(double[] p) => string.Format(ci, "{0:0.000000e+00} {1:0.000000e+00} {2:0.000000e+00}", p[0], p[1], p[2]);
            using (StreamWriter w = new StreamWriter(fileName))
            {
                w.WriteLine("solid ascii");
                foreach (long[] cell in input.Polys.Cells)
                    for (int n = 1; n + 1 < cell.Length; n++)
                    {
                        double[] a = input.GetPoint(cell[0]), b = input.GetPoint(cell[n]), c = input.GetPoint(cell[n + 1]);
                        double[] normal = Mesh.Cross(Mesh.Sub(b, a), Mesh.Sub(c, a));
                        double len = Math.Sqrt(Mesh.Dot(normal, normal));
                        if (len > 0) for (int k = 0; k < 3; k++) normal[k] /= len;
                        w.WriteLine(" facet normal " + V(normal));
                        w.WriteLine("  outer loop");
                        foreach (double[] p in new[] { a, b, c }) w.WriteLine("   vertex " + V(p));
                        w.WriteLine("  endloop");
                        w.WriteLine(" endfacet");
                    }
                w.WriteLine("endsolid");
            }
        }
    }
}
