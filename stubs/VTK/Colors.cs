// Stand-in for Kitware.VTK's vtkScalarsToColors, vtkColorTransferFunction, vtkPiecewiseFunction and vtkLookupTable.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Kitware.VTK
{
    public abstract class vtkScalarsToColors : vtkObject
    {
        /// <summary>Red, green, blue and alpha in 0..1 for a scalar.</summary>
        internal abstract double[] MapValue(double v);
    }

    /// <summary>Nodes (x, r, g, b) kept sorted by x; colours are interpolated linearly in RGB.</summary>
    public class vtkColorTransferFunction : vtkScalarsToColors
    {
        List<double[]> nodes = new List<double[]>();
        bool clamping = true;
        IntPtr data;

        public static vtkColorTransferFunction New() { return new vtkColorTransferFunction(); }
        ~vtkColorTransferFunction() { Release(); }
        public void ClampingOn() { clamping = true; }
        public void ClampingOff() { clamping = false; }
        public void AllowDuplicateScalarsOff() { }
        public int GetSize() { return nodes.Count; }

        public int AddRGBPoint(double x, double r, double g, double b)
        {
            nodes.RemoveAll(n => n[0] == x);
            int i = nodes.FindLastIndex(n => n[0] <= x) + 1;
            nodes.Insert(i, new[] { x, r, g, b });
            Modified();
            return i;
        }

        public double[] GetRange() { return nodes.Count == 0 ? new double[2] : new[] { nodes[0][0], nodes[nodes.Count - 1][0] }; }

        /// <summary>Outside the nodes: the end colours when clamping, black otherwise.</summary>
        public double[] GetColor(double x)
        {
            if (nodes.Count == 0) return new double[3];
            double[] first = nodes[0], last = nodes[nodes.Count - 1];
            if (x < first[0] || x > last[0])
            {
                double[] end = x < first[0] ? first : last;
                return clamping ? new[] { end[1], end[2], end[3] } : new double[3];
            }
            int i = nodes.FindLastIndex(n => n[0] <= x);
            if (i == nodes.Count - 1) return new[] { last[1], last[2], last[3] };
            double[] a = nodes[i], b = nodes[i + 1];
            double t = b[0] == a[0] ? 0 : (x - a[0]) / (b[0] - a[0]);
            return new[] { a[1] + t * (b[1] - a[1]), a[2] + t * (b[2] - a[2]), a[3] + t * (b[3] - a[3]) };
        }

        internal override double[] MapValue(double v) { double[] c = GetColor(v); return new[] { c[0], c[1], c[2], 1 }; }

        /// <summary>The nodes as size*4 doubles (x, r, g, b); the memory stays valid until the next call or the object's end.</summary>
        public IntPtr GetDataPointer()
        {
            Release();
            double[] flat = new double[nodes.Count * 4];
            for (int i = 0; i < nodes.Count; i++) Array.Copy(nodes[i], 0, flat, 4 * i, 4);
            data = Marshal.AllocHGlobal(Math.Max(1, flat.Length) * sizeof(double));
            Marshal.Copy(flat, 0, data, flat.Length);
            return data;
        }

        internal override void Release()
        {
            if (data != IntPtr.Zero) Marshal.FreeHGlobal(data);
            data = IntPtr.Zero;
        }

        public void DeepCopy(vtkScalarsToColors other) { ShallowCopy(other); }

        public void ShallowCopy(vtkScalarsToColors other)
        {
            vtkColorTransferFunction f = (vtkColorTransferFunction)other;
            nodes = f.nodes.ConvertAll(n => (double[])n.Clone());
            clamping = f.clamping;
            Modified();
        }
    }

    /// <summary>Nodes (x, y) kept sorted by x, interpolated linearly; outside them the end values (clamping is always on).</summary>
    public class vtkPiecewiseFunction : vtkDataObject
    {
        List<double[]> nodes = new List<double[]>();
        public static vtkPiecewiseFunction New() { return new vtkPiecewiseFunction(); }
        public void ClampingOn() { }
        public int GetSize() { return nodes.Count; }

        public int AddPoint(double x, double y)
        {
            nodes.RemoveAll(n => n[0] == x);
            int i = nodes.FindLastIndex(n => n[0] <= x) + 1;
            nodes.Insert(i, new[] { x, y });
            Modified();
            return i;
        }

        public double GetValue(double x)
        {
            if (nodes.Count == 0) return 0;
            if (x < nodes[0][0]) return nodes[0][1];
            int i = nodes.FindLastIndex(n => n[0] <= x);
            if (i == nodes.Count - 1) return nodes[i][1];
            double[] a = nodes[i], b = nodes[i + 1];
            return a[1] + (x - a[0]) / (b[0] - a[0]) * (b[1] - a[1]);
        }

        /// <summary>Writes x, y, midpoint 0.5 and sharpness 0 of the node.</summary>
        public void GetNodeValue(int index, IntPtr val)
        {
            Marshal.Copy(new[] { nodes[index][0], nodes[index][1], 0.5, 0 }, 0, val, 4);
        }

        public void ShallowCopy(vtkDataObject other)
        {
            vtkPiecewiseFunction f = (vtkPiecewiseFunction)other;
            nodes = f.nodes.ConvertAll(n => (double[])n.Clone());
            Modified();
        }
    }

    /// <summary>
    /// A table of RGBA entries over the table range. Build fills the entries not set one by one with
    /// a ramp through the hue, saturation, value and alpha ranges.
    /// </summary>
    public class vtkLookupTable : vtkScalarsToColors
    {
        double[][] table = new double[256][];
        double[] range = { 0, 1 }, hue = { 0, 0.66667 }, saturation = { 1, 1 }, value = { 1, 1 }, alpha = { 1, 1 };
        public static vtkLookupTable New() { return new vtkLookupTable(); }
        public void SetNumberOfTableValues(long n) { Array.Resize(ref table, (int)n); }
        public void SetTableRange(double min, double max) { range = new[] { min, max }; }
        public void SetSaturationRange(double a, double b) { saturation = new[] { a, b }; }
        public void SetValueRange(double a, double b) { value = new[] { a, b }; }
        public void SetAlphaRange(double a, double b) { alpha = new[] { a, b }; }
        public void SetTableValue(long i, double r, double g, double b, double a) { table[i] = new[] { r, g, b, a }; }

        public void Build()
        {
            for (int i = 0; i < table.Length; i++)
            {
                if (table[i] != null) continue;
                double t = table.Length > 1 ? (double)i / (table.Length - 1) : 0;
                double h = hue[0] + t * (hue[1] - hue[0]), s = saturation[0] + t * (saturation[1] - saturation[0]), v = value[0] + t * (value[1] - value[0]);
                double[] rgb = new double[3];
                for (int c = 0; c < 3; c++)
                {
                    double k = (5 - 2 * c + h * 6) % 6;
                    rgb[c] = v - v * s * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1));
                }
                table[i] = new[] { rgb[0], rgb[1], rgb[2], alpha[0] + t * (alpha[1] - alpha[0]) };
            }
        }

        internal override double[] MapValue(double v)
        {
            if (table.Length == 0) return new double[4];
            double t = range[1] > range[0] ? (v - range[0]) / (range[1] - range[0]) : 0;
            int i = (int)Math.Max(0, Math.Min(table.Length - 1, Math.Floor(t * table.Length)));
            return table[i] ?? new double[4];
        }
    }
}
