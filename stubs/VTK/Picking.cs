// Stand-in for Kitware.VTK's picking and camera fit: plain geometry over the renderer's image slices and poly data; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Kitware.VTK
{
    internal static class Picking
    {
        static bool Visible(vtkProp p) { return p.Kept("Visibility", 1) != 0; }

        /// <summary>The visible image slices of a renderer, those of its stacks included.</summary>
        internal static IEnumerable<vtkImageSlice> Slices(vtkRenderer r)
        {
            foreach (vtkProp p in r.Props.Where(Visible))
            {
                if (p is vtkImageStack stack)
                    foreach (vtkImageSlice s in stack.Images.Where(Visible)) yield return s;
                else if (p is vtkImageSlice slice)
                    yield return slice;
            }
        }

        /// <summary>The grid an algorithm's image lies on: its first non-empty input image upstream, found without running the filters (they keep their input's grid).</summary>
        static vtkImageData Grid(vtkAlgorithm a)
        {
            return a?.Sources().Select(s => s as vtkImageData ?? Grid((s as vtkAlgorithmOutput)?.Producer)).FirstOrDefault(g => g != null && g.GetNumberOfPoints() > 0);
        }

        /// <summary>
        /// The world point on the focal plane under a display position (bottom-left origin) and, in a parallel view, the id
        /// of the voxel under it on the first of the slices that has one there (-1 for none).
        /// </summary>
        internal static long Pick(vtkRenderer r, double x, double y, IEnumerable<vtkImageSlice> slices, out double[] world)
        {
            Size size = r.GetRenderWindow()?.Control?.ClientSize ?? Size.Empty;
            double[] v = r.Kept("Viewport", new double[] { 0, 0, 1, 1 });
            vtkCamera c = r.GetActiveCamera();
            double[] focal = c.GetFocalPoint(), dop = Mesh.Unit(Mesh.Sub(focal, c.GetPosition())), right = Mesh.Unit(Mesh.Cross(dop, c.GetViewUp())), up = Mesh.Cross(right, dop);
            double scale = 2 * c.GetParallelScale() / Math.Max(1, (v[3] - v[1]) * size.Height);
            double h = (x + 0.5 - (v[0] + v[2]) / 2 * size.Width) * scale, u = (y + 0.5 - (v[1] + v[3]) / 2 * size.Height) * scale;
            world = new[] { focal[0] + h * right[0] + u * up[0], focal[1] + h * right[1] + u * up[1], focal[2] + h * right[2] + u * up[2] };
            if (!c.Parallel) return -1;
            foreach (vtkImageSlice s in slices.Where(Visible))
            {
                long id = Voxel(Grid(s.Mapper), world);
                if (id >= 0) return id;
            }
            return -1;
        }

        /// <summary>The id of the voxel nearest a world point, or -1 outside the grid (its border reaches half a voxel out).</summary>
        static long Voxel(vtkImageData g, double[] world)
        {
            if (g == null) return -1;
            double[] o = g.GetOrigin(), s = g.GetSpacing();
            int[] e = g.GetExtent(), d = g.GetDimensions();
            long id = 0;
            for (int a = 2; a >= 0; a--)
            {
                int k = s[a] == 0 ? 0 : (int)Math.Floor((world[a] - o[a]) / s[a] - e[2 * a] + 0.5);
                if (k < 0 || k >= d[a]) return -1;
                id = id * d[a] + k;
            }
            return id;
        }

        /// <summary>Bounds of the visible slices' grids and actors' poly data, which ResetCamera fits; null when there are none.</summary>
        internal static double[] Bounds(vtkRenderer r)
        {
            IEnumerable<vtkDataSet> data = Slices(r).Select(s => (vtkDataSet)Grid(s.Mapper))
                .Concat(r.Props.OfType<vtkActor>().Where(Visible).Select(a => { vtkMapper m = a.Kept<vtkMapper>("Mapper", null); m?.Update(); return m?.Input() as vtkDataSet; }));
            double[] b = null;
            foreach (vtkDataSet d in data.Where(d => d != null && d.GetNumberOfPoints() > 0))
            {
                double[] g = d.GetBounds();
                if (b == null) b = g;
                else for (int a = 0; a < 3; a++) { b[2 * a] = Math.Min(b[2 * a], g[2 * a]); b[2 * a + 1] = Math.Max(b[2 * a + 1], g[2 * a + 1]); }
            }
            return b;
        }
    }
}
