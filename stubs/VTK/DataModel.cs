// Stand-in for Kitware.VTK's data model: data objects, point sets, poly data, points, cells and id lists.
using System;
using System.Collections.Generic;

namespace Kitware.VTK
{
    public class vtkDataObject : vtkObject
    {
        public void GlobalReleaseDataFlagOn() { }
        public virtual void ReleaseData() { }
    }

    public class vtkDataSetAttributes : vtkObject
    {
        public void SetActiveVectors(string name) { }
    }

    public class vtkPointData : vtkDataSetAttributes { }

    public abstract class vtkDataSet : vtkDataObject
    {
        readonly vtkPointData pointData = new vtkPointData();
        public vtkPointData GetPointData() { return pointData; }
        public abstract long GetNumberOfPoints();
        public abstract double[] GetPoint(long id);
        public virtual void CopyStructure(vtkDataSet ds) { }

        /// <summary>xmin, xmax, ymin, ymax, zmin, zmax over all points (VTK's empty bounds when there are none).</summary>
        public virtual double[] GetBounds()
        {
            double[] b = { 1, -1, 1, -1, 1, -1 };
            for (long i = 0, n = GetNumberOfPoints(); i < n; i++)
            {
                double[] p = GetPoint(i);
                for (int a = 0; a < 3; a++)
                {
                    if (i == 0 || p[a] < b[2 * a]) b[2 * a] = p[a];
                    if (i == 0 || p[a] > b[2 * a + 1]) b[2 * a + 1] = p[a];
                }
            }
            return b;
        }

        public double[] GetCenter()
        {
            double[] b = GetBounds();
            return new[] { (b[0] + b[1]) / 2, (b[2] + b[3]) / 2, (b[4] + b[5]) / 2 };
        }
    }

    public class vtkPointSet : vtkDataSet
    {
        protected vtkPoints points = new vtkPoints();
        public vtkPoints GetPoints() { return points; }
        public void SetPoints(vtkPoints p) { points = p ?? new vtkPoints(); }
        public override long GetNumberOfPoints() { return points.GetNumberOfPoints(); }
        public override double[] GetPoint(long id) { return points.GetPoint(id); }
    }

    /// <summary>Lines and polygons (VTK numbers lines before polygons).</summary>
    public class vtkPolyData : vtkPointSet
    {
        internal vtkCellArray Lines = new vtkCellArray(), Polys = new vtkCellArray();
        public static vtkPolyData New() { return new vtkPolyData(); }
        public void SetLines(vtkCellArray lines) { Lines = lines ?? new vtkCellArray(); }
        public void SetPolys(vtkCellArray polys) { Polys = polys ?? new vtkCellArray(); }
        public long GetNumberOfCells() { return Lines.Cells.Count + Polys.Cells.Count; }

        public vtkCell GetCell(long id)
        {
            bool line = id < Lines.Cells.Count;
            vtkCell cell = line ? new vtkPolyLine() : new vtkCell();
            cell.GetPointIds().Ids.AddRange(line ? Lines.Cells[(int)id] : Polys.Cells[(int)(id - Lines.Cells.Count)]);
            return cell;
        }

        public override void CopyStructure(vtkDataSet ds)
        {
            vtkPolyData pd = (vtkPolyData)ds;
            points = pd.points; Lines = pd.Lines; Polys = pd.Polys;
        }
    }

    public class vtkPoints : vtkObject
    {
        internal readonly List<double> Xyz = new List<double>();
        public static vtkPoints New() { return new vtkPoints(); }
        public long GetNumberOfPoints() { return Xyz.Count / 3; }
        public double[] GetPoint(long id) { int i = (int)id * 3; return new[] { Xyz[i], Xyz[i + 1], Xyz[i + 2] }; }
        public long InsertNextPoint(double x, double y, double z) { Xyz.Add(x); Xyz.Add(y); Xyz.Add(z); return Xyz.Count / 3 - 1; }
        public void SetPoint(long id, double x, double y, double z) { int i = (int)id * 3; Xyz[i] = x; Xyz[i + 1] = y; Xyz[i + 2] = z; }
    }

    /// <summary>Cells as point id arrays; InsertNextCell(n) opens a cell that InsertCellPoint fills.</summary>
    public class vtkCellArray : vtkObject
    {
        internal readonly List<long[]> Cells = new List<long[]>();
        int fill;
        public static vtkCellArray New() { return new vtkCellArray(); }

        public long InsertNextCell(int npts) { Cells.Add(new long[npts]); fill = 0; return Cells.Count - 1; }
        public long InsertNextCell(vtkCell cell) { Cells.Add(cell.GetPointIds().Ids.ToArray()); fill = cell.GetPointIds().Ids.Count; return Cells.Count - 1; }

        public void InsertCellPoint(long id)
        {
            long[] cell = Cells[Cells.Count - 1];
            if (fill == cell.Length) { Array.Resize(ref cell, fill + 1); Cells[Cells.Count - 1] = cell; }
            cell[fill++] = id;
        }

        internal void Add(long[] cell) { Cells.Add(cell); }
    }

    public class vtkCell : vtkObject
    {
        readonly vtkIdList pointIds = new vtkIdList();
        public vtkIdList GetPointIds() { return pointIds; }
    }

    public class vtkPolyLine : vtkCell
    {
        public static vtkPolyLine New() { return new vtkPolyLine(); }
    }

    public class vtkIdList : vtkObject
    {
        internal readonly List<long> Ids = new List<long>();
        public static vtkIdList New() { return new vtkIdList(); }
        public long GetId(long i) { return Ids[(int)i]; }
        public long GetNumberOfIds() { return Ids.Count; }
        public void Initialize() { Ids.Clear(); }
        public long InsertNextId(long id) { Ids.Add(id); return Ids.Count - 1; }
        public void SetId(long i, long id) { Ids[(int)i] = id; }

        public void SetNumberOfIds(long n)
        {
            if (n < Ids.Count) Ids.RemoveRange((int)n, Ids.Count - (int)n);
            while (Ids.Count < n) Ids.Add(0);
        }
    }

    public class vtkIdTypeArray : vtkObject
    {
        internal long[] Values = new long[0];
        public long GetNumberOfValues() { return Values.Length; }
        public long GetValue(long i) { return Values[i]; }
    }
}
