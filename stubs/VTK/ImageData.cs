// Stand-in for Kitware.VTK's vtkImageData: a regular grid whose scalars live in unmanaged memory for the object's life.
using System;
using System.Runtime.InteropServices;

namespace Kitware.VTK
{
    public unsafe class vtkImageData : vtkDataSet
    {
        int[] extent = { 0, -1, 0, -1, 0, -1 };
        double[] origin = { 0, 0, 0 }, spacing = { 1, 1, 1 };
        IntPtr scalars;
        long bytes;
        internal int ScalarType = 10, Components = 1;

        public static vtkImageData New() { return new vtkImageData(); }
        ~vtkImageData() { Release(); }

        public void SetDimensions(int x, int y, int z) { SetExtent(0, x - 1, 0, y - 1, 0, z - 1); }
        public void SetExtent(int x0, int x1, int y0, int y1, int z0, int z1) { extent = new[] { x0, x1, y0, y1, z0, z1 }; }
        public int[] GetExtent() { return (int[])extent.Clone(); }
        public int[] GetDimensions() { return new[] { Dim(0), Dim(1), Dim(2) }; }
        public void SetOrigin(double x, double y, double z) { origin = new[] { x, y, z }; }
        public double[] GetOrigin() { return (double[])origin.Clone(); }
        public void SetSpacing(double x, double y, double z) { spacing = new[] { x, y, z }; }
        public double[] GetSpacing() { return (double[])spacing.Clone(); }
        public int GetNumberOfScalarComponents() { return Components; }
        public IntPtr GetScalarPointer() { return scalars; }

        internal int Dim(int axis) { return Math.Max(0, extent[2 * axis + 1] - extent[2 * axis] + 1); }
        public override long GetNumberOfPoints() { return (long)Dim(0) * Dim(1) * Dim(2); }

        public override double[] GetPoint(long id)
        {
            long[] ijk = { id % Dim(0), id / Dim(0) % Dim(1), id / Dim(0) / Dim(1) };
            double[] p = new double[3];
            for (int a = 0; a < 3; a++) p[a] = origin[a] + (extent[2 * a] + ijk[a]) * spacing[a];
            return p;
        }

        public override double[] GetBounds()
        {
            double[] b = new double[6];
            for (int a = 0; a < 3; a++)
            {
                double p0 = origin[a] + extent[2 * a] * spacing[a], p1 = origin[a] + extent[2 * a + 1] * spacing[a];
                b[2 * a] = Math.Min(p0, p1); b[2 * a + 1] = Math.Max(p0, p1);
            }
            return b;
        }

        public override void CopyStructure(vtkDataSet ds)
        {
            vtkImageData im = (vtkImageData)ds;
            extent = im.GetExtent(); origin = im.GetOrigin(); spacing = im.GetSpacing();
        }

        /// <summary>VTK scalar types: 2 char, 3 unsigned char, 4 short, 5 unsigned short, 6 int, 7 unsigned int, 10 float, 11 double.</summary>
        static int Size(int type)
        {
            switch (type)
            {
                case 2: case 3: return 1;
                case 4: case 5: return 2;
                case 6: case 7: case 10: return 4;
                case 11: return 8;
                default: throw new NotSupportedException("VTK scalar type " + type);
            }
        }

        /// <summary>Allocates zeroed scalars for the current extent; earlier scalars are freed.</summary>
        public void AllocateScalars(int type, int components)
        {
            Release();
            ScalarType = type; Components = components;
            bytes = GetNumberOfPoints() * components * Size(type);
            scalars = Marshal.AllocHGlobal((IntPtr)Math.Max(bytes, 1));
            for (long i = 0; i < bytes; i++) ((byte*)scalars)[i] = 0;
            if (bytes > 0) GC.AddMemoryPressure(bytes);
        }

        internal override void Release()
        {
            if (scalars == IntPtr.Zero) return;
            Marshal.FreeHGlobal(scalars);
            if (bytes > 0) GC.RemoveMemoryPressure(bytes);
            scalars = IntPtr.Zero; bytes = 0;
        }

        public override void ReleaseData() { Release(); }

        /// <summary>Index of a value in the scalars: x fastest, components interleaved.</summary>
        long Index(int x, int y, int z, int c)
        {
            return (((long)(z - extent[4]) * Dim(1) + (y - extent[2])) * Dim(0) + (x - extent[0])) * Components + c;
        }

        /// <summary>Value i of the scalars; an index outside them throws rather than touching other memory.</summary>
        internal double this[long i]
        {
            get
            {
                Check(i);
                switch (ScalarType)
                {
                    case 2: return ((sbyte*)scalars)[i];
                    case 3: return ((byte*)scalars)[i];
                    case 4: return ((short*)scalars)[i];
                    case 5: return ((ushort*)scalars)[i];
                    case 6: return ((int*)scalars)[i];
                    case 7: return ((uint*)scalars)[i];
                    case 10: return ((float*)scalars)[i];
                    default: return ((double*)scalars)[i];
                }
            }
            set
            {
                Check(i);
                switch (ScalarType)
                {
                    case 2: ((sbyte*)scalars)[i] = (sbyte)value; break;
                    case 3: ((byte*)scalars)[i] = (byte)value; break;
                    case 4: ((short*)scalars)[i] = (short)value; break;
                    case 5: ((ushort*)scalars)[i] = (ushort)value; break;
                    case 6: ((int*)scalars)[i] = (int)value; break;
                    case 7: ((uint*)scalars)[i] = (uint)value; break;
                    case 10: ((float*)scalars)[i] = (float)value; break;
                    default: ((double*)scalars)[i] = value; break;
                }
            }
        }

        void Check(long i)
        {
            if (i < 0 || i >= bytes / Size(ScalarType)) throw new IndexOutOfRangeException("No scalar " + i + " in this vtkImageData");
        }

        public double GetScalarComponentAsDouble(int x, int y, int z, int c) { return this[Index(x, y, z, c)]; }
        public float GetScalarComponentAsFloat(int x, int y, int z, int c) { return (float)this[Index(x, y, z, c)]; }
        public void SetScalarComponentFromDouble(int x, int y, int z, int c, double v) { this[Index(x, y, z, c)] = v; }
        public void SetScalarComponentFromFloat(int x, int y, int z, int c, float v) { this[Index(x, y, z, c)] = v; }

        /// <summary>Component 0 of the z-th slice of the extent, as floats.</summary>
        internal float[] Slice(int z)
        {
            float[] s = new float[Dim(0) * Dim(1)];
            long start = (long)z * s.Length * Components;
            for (int i = 0; i < s.Length; i++) s[i] = (float)this[start + (long)i * Components];
            return s;
        }

        /// <summary>
        /// Structured coordinates of the point at x: the cell's lower corner index and the parametric
        /// position inside it. Returns 0 when the point lies outside the grid.
        /// </summary>
        public int ComputeStructuredCoordinates(IntPtr x, IntPtr ijk, IntPtr pcoords)
        {
            double[] p = new double[3], pc = new double[3];
            int[] idx = new int[3];
            Marshal.Copy(x, p, 0, 3);
            int inside = 1;
            for (int a = 0; a < 3; a++)
            {
                double d = (p[a] - origin[a]) / spacing[a] - extent[2 * a];
                int last = Dim(a) - 1;
                if (d < 0 || d > last) inside = 0;
                idx[a] = last == 0 ? 0 : Math.Min(Math.Max((int)Math.Floor(d), 0), last - 1);
                pc[a] = d - idx[a];
                idx[a] += extent[2 * a];
            }
            Marshal.Copy(idx, 0, ijk, 3);
            Marshal.Copy(pc, 0, pcoords, 3);
            return inside;
        }
    }
}
