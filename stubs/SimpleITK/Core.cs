// Stand-in for SimpleITK's C# binding (itk.simple): std::vector wrappers, typesafe enums and ProcessObject.
using System;
using System.Collections.Generic;
using System.Threading;

namespace itk.simple
{
    public class VectorDouble : List<double>
    {
        public VectorDouble() { }
        public VectorDouble(int capacity) : base(capacity) { }
        public VectorDouble(IEnumerable<double> c) : base(c) { }
    }

    public class VectorFloat : List<float>
    {
        public VectorFloat() { }
        public VectorFloat(int capacity) : base(capacity) { }
    }

    public class VectorUInt32 : List<uint>
    {
        public VectorUInt32() { }
        public VectorUInt32(int capacity) : base(capacity) { }
        public VectorUInt32(IEnumerable<uint> c) : base(c) { }
    }

    public class VectorBool : List<bool>
    {
        public VectorBool(IEnumerable<bool> c) : base(c) { }
    }

    public class VectorInt64 : List<long>
    {
        public VectorInt64(IEnumerable<long> c) : base(c) { }
    }

    public class VectorOfImage : List<Image>
    {
        public VectorOfImage(int capacity) : base(capacity) { }
    }

    /// <summary>SWIG-style typesafe enum: a class with static instances, so null is a valid value.</summary>
    public abstract class SwigEnum
    {
        public readonly int swigValue;
        readonly string name;
        protected SwigEnum(string name, int value) { this.name = name; swigValue = value; }
        public override string ToString() => name;
    }

    public sealed class PixelIDValueEnum : SwigEnum
    {
        internal readonly Kind Elem;
        internal readonly int Components; // 0: one per image dimension
        internal readonly string Text;
        static readonly List<PixelIDValueEnum> all = new List<PixelIDValueEnum>();

        PixelIDValueEnum(string name, Kind elem, int comps, string text) : base(name, all.Count)
        {
            Elem = elem; Components = comps; Text = text; all.Add(this);
        }

        public static readonly PixelIDValueEnum sitkUInt8 = new PixelIDValueEnum("sitkUInt8", Kind.U8, 1, "8-bit unsigned integer");
        public static readonly PixelIDValueEnum sitkInt8 = new PixelIDValueEnum("sitkInt8", Kind.I8, 1, "8-bit signed integer");
        public static readonly PixelIDValueEnum sitkUInt16 = new PixelIDValueEnum("sitkUInt16", Kind.U16, 1, "16-bit unsigned integer");
        public static readonly PixelIDValueEnum sitkInt16 = new PixelIDValueEnum("sitkInt16", Kind.I16, 1, "16-bit signed integer");
        public static readonly PixelIDValueEnum sitkUInt32 = new PixelIDValueEnum("sitkUInt32", Kind.U32, 1, "32-bit unsigned integer");
        public static readonly PixelIDValueEnum sitkInt32 = new PixelIDValueEnum("sitkInt32", Kind.I32, 1, "32-bit signed integer");
        public static readonly PixelIDValueEnum sitkFloat32 = new PixelIDValueEnum("sitkFloat32", Kind.F32, 1, "32-bit float");
        public static readonly PixelIDValueEnum sitkFloat64 = new PixelIDValueEnum("sitkFloat64", Kind.F64, 1, "64-bit float");
        public static readonly PixelIDValueEnum sitkComplexFloat32 = new PixelIDValueEnum("sitkComplexFloat32", Kind.F32, 2, "complex of 32-bit float");
        public static readonly PixelIDValueEnum sitkVectorFloat64 = new PixelIDValueEnum("sitkVectorFloat64", Kind.F64, 0, "vector of 64-bit float");

        public static PixelIDValueEnum swigToEnum(int value)
        {
            if (value < 0 || value >= all.Count) throw new ArgumentOutOfRangeException(nameof(value), "No PixelIDValueEnum with value " + value);
            return all[value];
        }

        internal int Bytes => Elem == Kind.U8 || Elem == Kind.I8 ? 1 : Elem == Kind.U16 || Elem == Kind.I16 ? 2 : Elem == Kind.F64 ? 8 : 4;
    }

    internal enum Kind { U8, I8, U16, I16, U32, I32, F32, F64 }

    public sealed class InterpolatorEnum : SwigEnum
    {
        InterpolatorEnum(string n, int v) : base(n, v) { }
        public static readonly InterpolatorEnum sitkNearestNeighbor = new InterpolatorEnum("sitkNearestNeighbor", 1);
        public static readonly InterpolatorEnum sitkLinear = new InterpolatorEnum("sitkLinear", 2);
        public static readonly InterpolatorEnum sitkBSpline = new InterpolatorEnum("sitkBSpline", 3);
        public static readonly InterpolatorEnum sitkGaussian = new InterpolatorEnum("sitkGaussian", 4);
        public static readonly InterpolatorEnum sitkHammingWindowedSinc = new InterpolatorEnum("sitkHammingWindowedSinc", 6);
        public static readonly InterpolatorEnum sitkCosineWindowedSinc = new InterpolatorEnum("sitkCosineWindowedSinc", 7);
        public static readonly InterpolatorEnum sitkWelchWindowedSinc = new InterpolatorEnum("sitkWelchWindowedSinc", 8);
        public static readonly InterpolatorEnum sitkLanczosWindowedSinc = new InterpolatorEnum("sitkLanczosWindowedSinc", 9);
        public static readonly InterpolatorEnum sitkBlackmanWindowedSinc = new InterpolatorEnum("sitkBlackmanWindowedSinc", 10);
    }

    public sealed class KernelEnum : SwigEnum
    {
        KernelEnum(string n, int v) : base(n, v) { }
        public static readonly KernelEnum sitkAnnulus = new KernelEnum("sitkAnnulus", 0);
        public static readonly KernelEnum sitkBall = new KernelEnum("sitkBall", 1);
        public static readonly KernelEnum sitkBox = new KernelEnum("sitkBox", 2);
        public static readonly KernelEnum sitkCross = new KernelEnum("sitkCross", 3);
    }

    public sealed class TransformEnum : SwigEnum
    {
        TransformEnum(string n, int v) : base(n, v) { }
        public static readonly TransformEnum sitkAffine = new TransformEnum("sitkAffine", 4);
    }

    /// <summary>
    /// Base of every filter. Progress and the abort flag are volatile, so another thread may poll
    /// GetProgress and call Abort while Execute runs; an aborted Execute throws.
    /// </summary>
    public class ProcessObject
    {
        volatile float progress;
        volatile bool aborted;
        int threads;
        static int globalThreads = Environment.ProcessorCount;

        public void Abort() => aborted = true;
        public float GetProgress() => progress;
        public void SetNumberOfThreads(uint n) => threads = (int)Math.Max(1, Math.Min(n, 1024));
        public static void SetGlobalDefaultNumberOfThreads(uint n) => globalThreads = (int)Math.Max(1, Math.Min(n, 1024));
        public static void SetGlobalDefaultThreader(string threader) { }
        public static void SetGlobalWarningDisplay(bool on) { }

        internal int Threads => Math.Min(threads > 0 ? threads : globalThreads, Environment.ProcessorCount);

        /// <summary>Sets the progress (0..1) and throws once Abort was called.</summary>
        internal void Progress(double p)
        {
            if (aborted) throw new OperationCanceledException("ProcessObject aborted by user.");
            progress = (float)Math.Max(0, Math.Min(1, p));
        }

        internal void Start() => Progress(0);
        internal Image Done(Image result) { Progress(1); return result; }

        /// <summary>Runs body(i) for i in [0,n), spread over threads, reporting progress from p0 to p1.</summary>
        internal void For(int n, Action<int> body, double p0 = 0, double p1 = 1)
        {
            int done = 0;
            Progress(p0);
            var opts = new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Threads };
            try
            {
                System.Threading.Tasks.Parallel.For(0, n, opts, (i, state) =>
                {
                    if (aborted) { state.Stop(); return; }
                    body(i);
                    int d = Interlocked.Increment(ref done);
                    progress = (float)(p0 + (p1 - p0) * d / n);
                });
            }
            catch (AggregateException e) { throw e.InnerException; }
            Progress(p1);
        }
    }
}
