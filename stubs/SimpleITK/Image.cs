// Stand-in for SimpleITK's itk.simple.Image: a 2-, 3- or 4-D image in unmanaged memory (x fastest), with origin, spacing and direction.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace itk.simple
{
    public class Image : IDisposable
    {
        IntPtr buf;
        long bytes;
        uint[] size;
        double[] spacing, origin, direction;
        internal PixelIDValueEnum Type { get; private set; }

        public Image() : this(new uint[] { 0, 0 }, PixelIDValueEnum.sitkUInt8) { }

        public Image(VectorUInt32 size, PixelIDValueEnum type) : this(size.ToArray(), type) { }

        /// <summary>Copies pixels and geometry, so MakeUnique has nothing left to do.</summary>
        public Image(Image other) : this(other.size, other.Type, other.Comps)
        {
            CopyInformation(other);
            CopyMemory(other.buf, buf, bytes);
        }

        internal Image(uint[] size, PixelIDValueEnum type, int comps = 0)
        {
            if (size.Length < 2 || size.Length > 4) throw new ArgumentException("Image dimension must be 2, 3 or 4.");
            this.size = (uint[])size.Clone();
            Type = type;
            Comps = type.Components != 0 ? type.Components : comps > 0 ? comps : size.Length;
            int d = size.Length;
            spacing = Enumerable.Repeat(1.0, d).ToArray();
            origin = new double[d];
            direction = new double[d * d];
            for (int i = 0; i < d; i++) direction[i * d + i] = 1;
            long n = 1;
            foreach (uint s in size) n *= s;
            if (n > (1L << 34)) throw new ArgumentException("Image size too large: " + string.Join("x", size));
            bytes = n * Comps * type.Bytes;
            buf = Marshal.AllocHGlobal((IntPtr)Math.Max(1, bytes));
            if (bytes > 0) GC.AddMemoryPressure(bytes);
            ZeroMemory(buf, bytes);
        }

        ~Image() { Free(); }
        public void Dispose() { Free(); GC.SuppressFinalize(this); }

        void Free()
        {
            if (buf == IntPtr.Zero) return;
            Marshal.FreeHGlobal(buf);
            if (bytes > 0) GC.RemoveMemoryPressure(bytes);
            buf = IntPtr.Zero;
        }

        internal int Comps { get; }
        internal int Dim => size.Length;
        internal int[] Sz => size.Select(s => (int)s).ToArray();
        internal long N => bytes / Comps / Type.Bytes;
        internal double[] Spacing => spacing;
        internal double[] Origin => origin;
        internal double[] Direction => direction;

        public VectorUInt32 GetSize() => new VectorUInt32(size);
        public uint GetDimension() => (uint)size.Length;
        public VectorDouble GetOrigin() => new VectorDouble(origin);
        public VectorDouble GetSpacing() => new VectorDouble(spacing);
        public VectorDouble GetDirection() => new VectorDouble(direction);
        public void SetOrigin(VectorDouble v) => origin = Fit(v, Dim, "origin");
        public void SetSpacing(VectorDouble v) => spacing = Fit(v, Dim, "spacing");
        public void SetDirection(VectorDouble v) => direction = Fit(v, Dim * Dim, "direction");
        public string GetPixelIDTypeAsString() => Type.Text;
        public int GetPixelIDValue() => Type.swigValue;
        public void MakeUnique() { }

        static double[] Fit(VectorDouble v, int n, string what)
        {
            if (v == null || v.Count != n) throw new ArgumentException("The " + what + " needs " + n + " values.");
            return v.ToArray();
        }

        public void CopyInformation(Image other)
        {
            if (other.Dim != Dim) throw new ArgumentException("CopyInformation needs images of the same dimension.");
            origin = (double[])other.origin.Clone();
            spacing = (double[])other.spacing.Clone();
            direction = (double[])other.direction.Clone();
        }

        IntPtr Buffer(Kind k)
        {
            if (Type.Elem != k) throw new InvalidOperationException("The image's pixel type is " + Type.Text + ".");
            return buf;
        }

        public IntPtr GetBufferAsUInt8() => Buffer(Kind.U8);
        public IntPtr GetBufferAsInt16() => Buffer(Kind.I16);
        public IntPtr GetBufferAsUInt16() => Buffer(Kind.U16);
        public IntPtr GetBufferAsUInt32() => Buffer(Kind.U32);
        public IntPtr GetBufferAsFloat() => Buffer(Kind.F32);
        public IntPtr GetBufferAsDouble() => Buffer(Kind.F64);

        long Offset(VectorUInt32 idx)
        {
            if (idx.Count != Dim) throw new ArgumentException("The index needs " + Dim + " values.");
            long o = 0;
            for (int i = Dim - 1; i >= 0; i--)
            {
                if (idx[i] >= size[i]) throw new IndexOutOfRangeException("Index outside the image.");
                o = o * size[i] + idx[i];
            }
            return o;
        }

        public unsafe void SetPixelAsFloat(VectorUInt32 idx, float v) => ((float*)Buffer(Kind.F32))[Offset(idx)] = v;

        public unsafe void SetPixelAsVectorFloat64(VectorUInt32 idx, VectorDouble v)
        {
            double* p = (double*)Buffer(Kind.F64) + Offset(idx) * Comps;
            for (int c = 0; c < Comps; c++) p[c] = v[c];
        }

        public unsafe VectorDouble GetPixelAsVectorFloat64(VectorUInt32 idx)
        {
            double* p = (double*)Buffer(Kind.F64) + Offset(idx) * Comps;
            var r = new VectorDouble(Comps);
            for (int c = 0; c < Comps; c++) r.Add(p[c]);
            return r;
        }

        public unsafe VectorFloat GetPixelAsVectorFloat32(VectorUInt32 idx)
        {
            float* p = (float*)Buffer(Kind.F32) + Offset(idx) * Comps;
            var r = new VectorFloat(Comps);
            for (int c = 0; c < Comps; c++) r.Add(p[c]);
            return r;
        }

        public VectorDouble TransformContinuousIndexToPhysicalPoint(VectorDouble idx) => new VectorDouble(IndexToPoint(idx.ToArray()));

        /// <summary>p = origin + D·(spacing∘index), D read row-major.</summary>
        internal double[] IndexToPoint(double[] idx)
        {
            int d = Dim;
            var p = (double[])origin.Clone();
            for (int r = 0; r < d; r++)
                for (int c = 0; c < d; c++) p[r] += direction[r * d + c] * spacing[c] * idx[c];
            return p;
        }

        /// <summary>Maps physical points to continuous indices: index = (D⁻¹(p − origin)) / spacing.</summary>
        internal Func<double[], double[]> PointToIndex()
        {
            int d = Dim;
            var inv = Mat.Inverse(direction, d);
            return p =>
            {
                var i = new double[d];
                for (int r = 0; r < d; r++)
                {
                    double s = 0;
                    for (int c = 0; c < d; c++) s += inv[r * d + c] * (p[c] - origin[c]);
                    i[r] = s / spacing[r];
                }
                return i;
            };
        }

        /// <summary>A new image of this geometry (or the given size) and pixel type, filled from data when given.</summary>
        internal Image Like(PixelIDValueEnum type, double[] data = null, int[] newSize = null, int comps = 0)
        {
            var r = new Image(newSize == null ? size : newSize.Select(s => (uint)s).ToArray(), type, comps == 0 ? Comps : comps);
            r.origin = (double[])origin.Clone(); r.spacing = (double[])spacing.Clone(); r.direction = (double[])direction.Clone();
            if (data != null) r.Write(data);
            return r;
        }

        /// <summary>All values as doubles, components interleaved.</summary>
        internal unsafe double[] Read()
        {
            long n = N * Comps;
            var d = new double[n];
            switch (Type.Elem)
            {
                case Kind.U8: { var p = (byte*)buf; for (long i = 0; i < n; i++) d[i] = p[i]; break; }
                case Kind.I8: { var p = (sbyte*)buf; for (long i = 0; i < n; i++) d[i] = p[i]; break; }
                case Kind.U16: { var p = (ushort*)buf; for (long i = 0; i < n; i++) d[i] = p[i]; break; }
                case Kind.I16: { var p = (short*)buf; for (long i = 0; i < n; i++) d[i] = p[i]; break; }
                case Kind.U32: { var p = (uint*)buf; for (long i = 0; i < n; i++) d[i] = p[i]; break; }
                case Kind.I32: { var p = (int*)buf; for (long i = 0; i < n; i++) d[i] = p[i]; break; }
                case Kind.F32: { var p = (float*)buf; for (long i = 0; i < n; i++) d[i] = p[i]; break; }
                default: Marshal.Copy(buf, d, 0, (int)n); break;
            }
            return d;
        }

        /// <summary>Stores doubles, clamped and truncated toward zero for integer pixel types.</summary>
        internal unsafe void Write(double[] d)
        {
            long n = Math.Min(N * Comps, d.LongLength);
            switch (Type.Elem)
            {
                case Kind.U8: { var p = (byte*)buf; for (long i = 0; i < n; i++) p[i] = (byte)Clamp(d[i], 0, 255); break; }
                case Kind.I8: { var p = (sbyte*)buf; for (long i = 0; i < n; i++) p[i] = (sbyte)Clamp(d[i], -128, 127); break; }
                case Kind.U16: { var p = (ushort*)buf; for (long i = 0; i < n; i++) p[i] = (ushort)Clamp(d[i], 0, 65535); break; }
                case Kind.I16: { var p = (short*)buf; for (long i = 0; i < n; i++) p[i] = (short)Clamp(d[i], -32768, 32767); break; }
                case Kind.U32: { var p = (uint*)buf; for (long i = 0; i < n; i++) p[i] = (uint)Clamp(d[i], 0, uint.MaxValue); break; }
                case Kind.I32: { var p = (int*)buf; for (long i = 0; i < n; i++) p[i] = (int)Clamp(d[i], int.MinValue, int.MaxValue); break; }
                case Kind.F32: { var p = (float*)buf; for (long i = 0; i < n; i++) p[i] = (float)d[i]; break; }
                default: Marshal.Copy(d, 0, buf, (int)n); break;
            }
        }

        static double Clamp(double v, double lo, double hi) => double.IsNaN(v) ? 0 : v < lo ? lo : v > hi ? hi : v;

        internal static unsafe void CopyMemory(IntPtr from, IntPtr to, long n) => System.Buffer.MemoryCopy((void*)from, (void*)to, n, n);
        static unsafe void ZeroMemory(IntPtr p, long n)
        {
            var b = (byte*)p;
            long i = 0;
            for (; i + 8 <= n; i += 8) *(long*)(b + i) = 0;
            for (; i < n; i++) b[i] = 0;
        }
        internal IntPtr Raw => buf;
        internal long Bytes => bytes;

        public static Image operator +(Image a, Image b)
        {
            if (!a.size.SequenceEqual(b.size) || a.Comps != b.Comps) throw new ArgumentException("Both images must have the same size and pixel type.");
            double[] x = a.Read(), y = b.Read();
            for (long i = 0; i < x.LongLength; i++) x[i] += y[i];
            return a.Like(a.Type, x);
        }

        public static Image operator -(Image a)
        {
            double[] x = a.Read();
            for (long i = 0; i < x.LongLength; i++) x[i] = -x[i];
            return a.Like(a.Type, x);
        }
    }
}
