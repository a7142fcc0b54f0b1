// Stand-in for the numerics library's public vectors: strided views over a T[] (arithmetic through Operations<T>, norms and axpy through Extreme's BLAS).
using System;
using Extreme.Collections;

namespace Extreme.Mathematics
{
    /// <summary>An index range; End is inclusive. All covers the whole vector.</summary>
    public struct Range
    {
        readonly bool all;

        public Range(int start, int end)
        {
            Start = start;
            End = end;
            all = false;
        }

        public static Range All => new Range(0, -1, true);

        Range(int start, int end, bool all) : this(start, end) => this.all = all;

        public int Start { get; }
        public int End { get; }

        internal int EndIn(int length) => all ? length - 1 : End;
    }

    public enum MatrixElementOrder
    {
        ColumnMajor,
        RowMajor,
    }

    public enum AlgorithmStatus
    {
        Busy,
        Converged,
        Divergent,
        IterationLimitExceeded,
        RoundOffError,
    }

    public class MatrixSingularException : ArithmeticException
    {
        public MatrixSingularException() : base("The matrix is singular.") { }
    }

    /// <summary>Element i is storage[offset + i*stride]; slices share the storage of the vector they come from.</summary>
    public abstract class Vector<T>
    {
        internal readonly T[] storage;
        internal readonly int offset, stride;

        internal Vector(T[] storage, int offset, int stride, int length)
        {
            this.storage = storage;
            this.offset = offset;
            this.stride = stride;
            Length = length;
        }

        public int Length { get; }
        public int Count => Length;

        public T this[int index]
        {
            get { return storage[offset + index * stride]; }
            set { storage[offset + index * stride] = value; }
        }

        public Vector<T> this[Range range] => GetSlice(range);

        internal ArraySlice<T> Slice => new ArraySlice<T>(storage, offset, stride);

        public Vector<T> GetSlice(Range range) =>
            new DenseVector<T>(storage, offset + range.Start * stride, stride, range.EndIn(Length) - range.Start + 1);

        public T[] ToArray()
        {
            var values = new T[Length];
            for (int i = 0; i < Length; i++)
                values[i] = this[i];
            return values;
        }

        public Vector<T> Clone() => new DenseVector<T>(ToArray());

        public T Sum() => Fold(Operations<T>.Zero, Operations<T>.Add);
        public T Max() => Fold(this[0], Math<T>.Max);
        public T Min() => Fold(this[0], Math<T>.Min);

        /// <summary>The Euclidean norm.</summary>
        public T Norm() => CoreImplementations<T>.LinearAlgebra.TwoNorm(Length, Slice);

        public int AbsoluteMaxIndex() => CoreImplementations<T>.LinearAlgebra.AbsoluteMaxIndex(Length, Slice);

        public int AbsoluteMinIndex()
        {
            int best = 0;
            for (int i = 1; i < Length; i++)
                if (Operations<T>.LessThan(Operations<T>.Abs(this[i]), Operations<T>.Abs(this[best])))
                    best = i;
            return best;
        }

        /// <summary>this += other.</summary>
        public void AddInPlace(Vector<T> other) =>
            CoreImplementations<T>.LinearAlgebra.MultiplyAndAddInPlace(Length, Operations<T>.One, other.Slice, Slice);

        T Fold(T seed, Func<T, T, T> f)
        {
            for (int i = 0; i < Length; i++)
                seed = f(seed, this[i]);
            return seed;
        }

        internal Vector<T> Map(Func<T, T> f)
        {
            var result = new T[Length];
            for (int i = 0; i < Length; i++)
                result[i] = f(this[i]);
            return new DenseVector<T>(result);
        }

        internal Vector<T> Zip(Vector<T> other, Func<T, T, T> f)
        {
            if (other.Length != Length)
                throw new ArgumentException("The vectors must have the same length.");
            var result = new T[Length];
            for (int i = 0; i < Length; i++)
                result[i] = f(this[i], other[i]);
            return new DenseVector<T>(result);
        }

        public static implicit operator Vector<T>(T[] values) => new DenseVector<T>(values);

        public static Vector<T> operator -(Vector<T> v) => v.Map(Operations<T>.Negate);
        public static Vector<T> operator -(Vector<T> a, Vector<T> b) => a.Zip(b, Operations<T>.Subtract);
        public static Vector<T> operator -(Vector<T> v, T s) => v.Map(x => Operations<T>.Subtract(x, s));
        public static Vector<T> operator *(Vector<T> v, T s) => v.Map(x => Operations<T>.Multiply(x, s));
        public static Vector<T> operator /(Vector<T> v, T s) => v.Map(x => Operations<T>.Divide(x, s));

        public override string ToString() => "[" + string.Join(", ", ToArray()) + "]";
    }

    public class DenseVector<T> : Vector<T>
    {
        internal DenseVector(T[] values) : base(values, 0, 1, values.Length) { }
        internal DenseVector(T[] storage, int offset, int stride, int length) : base(storage, offset, stride, length) { }
    }

    public static class Vector
    {
        public static Vector<T> Create<T>(int length) => new DenseVector<T>(new T[length]);
        public static Vector<double> Create(int length) => new DenseVector<double>(new double[length]);
        /// <summary>A vector over a copy of the values.</summary>
        public static Vector<T> Create<T>(params T[] values) => new DenseVector<T>((T[])values.Clone());

        public static Vector<double> Abs(Vector<double> v) => v.Map(Math.Abs);
        public static Vector<double> Log(Vector<double> v) => v.Map(Math.Log);
        public static Vector<double> Sin(Vector<double> v) => v.Map(Math.Sin);
        public static Vector<double> Tan(Vector<double> v) => v.Map(Math.Tan);
        public static Vector<double> ElementwiseDivide(Vector<double> a, Vector<double> b) => a.Zip(b, (x, y) => x / y);
        public static double Sum(Vector<double> v) => v.Sum();
        /// <summary>The largest absolute value.</summary>
        public static double AbsoluteMax(Vector<double> v) => Math.Abs(v[v.AbsoluteMaxIndex()]);
    }
}
