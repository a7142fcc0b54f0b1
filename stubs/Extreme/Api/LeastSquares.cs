// Stand-in for the numerics library's least squares solver: Extreme's pivoted QR (DGEQP3), DORMQR and triangular solve do the work, Extreme's LU the singularity test.
using System;
using Extreme.Collections;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme.Mathematics.LinearAlgebra
{
    public enum LeastSquaresSolutionMethod
    {
        QRDecomposition,
        /// <summary>The minimum-norm solution, which differs from the QR one only for a rank-deficient matrix.</summary>
        SingularValueDecomposition,
    }

    public class LeastSquaresSolver<T>
    {
        readonly Matrix<T> a;
        readonly Vector<T> b;
        Vector<T> solution;

        public LeastSquaresSolver(Matrix<T> a, Vector<T> b)
        {
            this.a = a;
            this.b = b;
        }

        public LeastSquaresSolutionMethod SolutionMethod { get; set; }

        /// <summary>A rank-deficient matrix gives the basic solution (dependent columns get zero) with QR, the minimum-norm one with SVD.</summary>
        public Vector<T> Solve() =>
            solution = new DenseSolver<T>(a).Solve(b, SolutionMethod == LeastSquaresSolutionMethod.SingularValueDecomposition);

        public Vector<T> Solution => solution ?? Solve();
    }

    /// <summary>A*P = Q*R by Extreme's QR with column pivoting; the rank counts the |R(k,k)| above max(m,n)*eps*|R(0,0)|.</summary>
    internal sealed class DenseSolver<T>
    {
        static readonly DecompositionOperations<T> decomposition = new GenericCoreProvider<T>().DecompositionOperations;
        static readonly LinearAlgebraOperations<T> blas = CoreImplementations<T>.LinearAlgebra;

        readonly int m, n;
        readonly Array2D<T> qr;
        readonly Array1D<int> pivots;
        readonly Array1D<T> tau;

        public DenseSolver(Matrix<T> a)
        {
            m = a.RowCount;
            n = a.ColumnCount;
            qr = new Array2D<T>((T[])a.storage.Clone(), 0, Math.Max(m, 1));
            pivots = new Array1D<int>(n);
            tau = new Array1D<T>(Math.Max(1, Math.Min(m, n)));
            decomposition.QRDecompose(m, n, qr, pivots, tau, out int info);
            int k = Math.Min(m, n);
            T tolerance = k == 0 ? Operations<T>.Zero
                : Operations<T>.Multiply(Operations<T>.FromDouble(Math.Max(m, n) * 2.220446049250313e-16), Operations<T>.Abs(qr[0, 0]));
            while (Rank < k && Operations<T>.GreaterThan(Operations<T>.Abs(qr[Rank, Rank]), tolerance))
                Rank++;
        }

        public int Rank { get; }

        public Vector<T> Solve(Vector<T> b, bool minimumNorm)
        {
            if (b.Length != m)
                throw new ArgumentException("The right-hand side must have as many elements as the matrix has rows.");
            int r = Rank, info;
            var c = new Array2D<T>(b.ToArray(), 0, Math.Max(m, 1));
            decomposition.QROrthogonalMultiply(MatrixOperationSide.Left, TransposeOperation.Transpose, m, 1, Math.Min(m, n), qr, tau, c, out info);
            var y = new T[n];
            for (int i = 0; i < n; i++)
                y[i] = Operations<T>.Zero;
            if (r == n || !minimumNorm)
            {
                decomposition.TriangularSolve(MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, r, 1, qr, c, out info);
                for (int i = 0; i < r; i++)
                    y[i] = c[i, 0];
            }
            else
            {
                // y = W'(W W')^-1 c(0:r) with W = [R11 R12], the first r rows of R.
                var w = new Array2D<T>(r, n);
                for (int j = 0; j < n; j++)
                    for (int i = 0; i < r; i++)
                        w[i, j] = i <= j ? qr[i, j] : Operations<T>.Zero;
                var g = new Array2D<T>(r, r);
                blas.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.Transpose, r, r, n, Operations<T>.One, w, w, Operations<T>.Zero, g);
                var ipiv = new Array1D<int>(r);
                decomposition.LUDecompose(r, r, g, ipiv, out info);
                decomposition.LUSolve(TransposeOperation.None, r, 1, g, ipiv, c, out info);
                blas.MultiplyAndAddInPlace(TransposeOperation.Transpose, r, n, Operations<T>.One, w, c.Column(0), Operations<T>.Zero, new Array1D<T>(y));
            }
            var x = new T[n];
            for (int j = 0; j < n; j++)
                x[pivots[j] - 1] = y[j];
            return new DenseVector<T>(x);
        }

        /// <summary>True when Extreme's LU of the square matrix meets an exactly zero pivot.</summary>
        public static bool LUHasZeroPivot(Matrix<T> a)
        {
            int n = a.RowCount;
            decomposition.LUDecompose(n, n, new Array2D<T>((T[])a.storage.Clone(), 0, Math.Max(n, 1)), new Array1D<int>(n), out int info);
            return info > 0;
        }
    }
}
