// Stand-in for the numerics library's public dense matrices: column-major storage that Extreme's routines work on in place.
using System;
using Extreme.Collections;
using Extreme.Mathematics.LinearAlgebra;

namespace Extreme.Mathematics
{
    /// <summary>Element (i, j) is storage[i + j*RowCount].</summary>
    public abstract class Matrix<T>
    {
        internal readonly T[] storage;

        internal Matrix(int rows, int columns)
        {
            storage = new T[rows * columns];
            RowCount = rows;
            ColumnCount = columns;
        }

        public int RowCount { get; }
        public int ColumnCount { get; }

        public T this[int row, int column]
        {
            get { return storage[row + column * RowCount]; }
            set { storage[row + column * RowCount] = value; }
        }

        /// <summary>A view of rows of one column.</summary>
        public Vector<T> this[Range rows, int column]
        {
            get { return new DenseVector<T>(storage, column * RowCount, 1, RowCount).GetSlice(rows); }
            set
            {
                Vector<T> target = this[rows, column];
                if (value.Length != target.Length)
                    throw new ArgumentException("The vector must have as many elements as the range.");
                for (int i = 0; i < target.Length; i++)
                    target[i] = value[i];
            }
        }

        internal Array2D<T> Storage => new Array2D<T>(storage, 0, Math.Max(RowCount, 1));

        public void SetValue(T value)
        {
            for (int i = 0; i < storage.Length; i++)
                storage[i] = value;
        }

        /// <summary>A*x through Extreme's matrix-vector product.</summary>
        public static Vector<T> operator *(Matrix<T> a, Vector<T> x)
        {
            if (x.Length != a.ColumnCount)
                throw new ArgumentException("The vector length must equal the column count.");
            var y = new DenseVector<T>(new T[a.RowCount]);
            CoreImplementations<T>.LinearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, a.RowCount, a.ColumnCount,
                Operations<T>.One, a.Storage, x.Slice, Operations<T>.Zero, y.Slice);
            return y;
        }
    }

    public class DenseMatrix<T> : Matrix<T>
    {
        internal DenseMatrix(int rows, int columns) : base(rows, columns) { }

        /// <summary>A square matrix is singular when Extreme's LU meets a zero pivot; another shape when Extreme's pivoted QR finds its rank below min(rows, columns).</summary>
        public bool IsSingular()
        {
            if (RowCount == ColumnCount)
                return DenseSolver<T>.LUHasZeroPivot(this);
            return new DenseSolver<T>(this).Rank < Math.Min(RowCount, ColumnCount);
        }

        /// <summary>The least squares solution of A x = b through Extreme's pivoted QR; throws MatrixSingularException when A has not full column rank.</summary>
        public Vector<T> LeastSquaresSolve(Vector<T> b)
        {
            var qr = new DenseSolver<T>(this);
            if (qr.Rank < ColumnCount)
                throw new MatrixSingularException();
            return qr.Solve(b, false);
        }
    }

    public static class Matrix
    {
        public static DenseMatrix<T> Create<T>(int rows, int columns) => new DenseMatrix<T>(rows, columns);
        public static DenseMatrix<double> Create(int rows, int columns) => new DenseMatrix<double>(rows, columns);
        /// <summary>Elements are always stored column by column; the order does not change how they are read or written.</summary>
        public static DenseMatrix<T> Create<T>(int rows, int columns, MatrixElementOrder order) => new DenseMatrix<T>(rows, columns);
    }
}
