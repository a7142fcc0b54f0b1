using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using Xunit;

namespace Mice.Tests
{
	/// <summary>Solves through Extreme's own LAPACK port: DGETRF/DGETRS for LU, DGEQP3/DORMQR for pivoted QR.</summary>
	public class ExtremeTests
	{
		static readonly DecompositionOperations<double> Lapack = new GenericCoreProvider<double>().DecompositionOperations;

		static Array2D<double> Columns(int rows, params double[] columnMajor) => new Array2D<double>(columnMajor, 0, rows);

		[Fact]
		public void LUSolvesASquareSystemWithRowInterchanges()
		{
			// A = [[0, 2, 1], [1, 1, 1], [4, -2, 3]], x = (1, 2, 3), so b = (7, 6, 9); A(0,0) = 0 forces a pivot.
			var a = Columns(3, 0, 1, 4, 2, 1, -2, 1, 1, 3);
			var b = Columns(3, 7, 6, 9);
			var pivots = new Array1D<int>(3);
			Lapack.LUDecompose(3, 3, a, pivots, out int info);
			Assert.Equal(0, info);
			Lapack.LUSolve(TransposeOperation.None, 3, 1, a, pivots, b, out info);
			for (int i = 0; i < 3; i++)
				Assert.Equal(i + 1, b[i, 0], 12);
		}

		[Fact]
		public void LUOfABlockLargerThanTheBlockSizeSolves()
		{
			// 40 columns take DGETRF's blocked path (block size 32); A = I + ones, x = (1..40).
			int n = 40;
			var a = new Array2D<double>(n, n);
			var b = new Array2D<double>(n, 1);
			for (int i = 0; i < n; i++)
			{
				for (int j = 0; j < n; j++)
					a[i, j] = (i == j ? 2 : 1) + (i == n - 1 - j ? 3 : 0);
			}
			for (int i = 0; i < n; i++)
				for (int j = 0; j < n; j++)
					b[i, 0] += a[i, j] * (j + 1);
			var pivots = new Array1D<int>(n);
			Lapack.LUDecompose(n, n, a, pivots, out int info);
			Lapack.LUSolve(TransposeOperation.None, n, 1, a, pivots, b, out info);
			for (int i = 0; i < n; i++)
				Assert.Equal(i + 1, b[i, 0], 9);
		}

		[Fact]
		public void LUScalesTheColumnUnderATinyPivot()
		{
			// A pivot below the safe minimum takes DGETRF2's division branch: the multipliers are 0.5 and 0.25.
			var a = Columns(3, 1e-310, 5e-311, 2.5e-311);
			var pivots = new Array1D<int>(3);
			Lapack.LUDecompose(3, 1, a, pivots, out int info);
			Assert.Equal(0, info);
			Assert.Equal(1e-310, a[0, 0]);
			Assert.Equal(0.5, a[1, 0], 6);
			Assert.Equal(0.25, a[2, 0], 6);
		}

		[Fact]
		public void PivotedQRGivesTheLeastSquaresLine()
		{
			// Rows [1, t] for t = 0..4 and y = 1 + 2t + (0.1, -0.1, 0, 0.1, -0.1): the fitted line is y = 1.04 + 1.98t.
			var a = Columns(5, 1, 1, 1, 1, 1, 0, 1, 2, 3, 4);
			var y = Columns(5, 1.1, 2.9, 5, 7.1, 8.9);
			var pivots = new Array1D<int>(2);
			var tau = new Array1D<double>(2);
			Lapack.QRDecompose(5, 2, a, pivots, tau, out int info);
			Assert.Equal(0, info);
			Assert.Equal(2, pivots[0]);
			Lapack.QROrthogonalMultiply(MatrixOperationSide.Left, TransposeOperation.Transpose, 5, 1, 2, a, tau, y, out info);
			Lapack.TriangularSolve(MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, 2, 1, a, y, out info);
			var x = new double[2];
			for (int k = 0; k < 2; k++)
				x[pivots[k] - 1] = y[k, 0];
			Assert.Equal(1.04, x[0], 12);
			Assert.Equal(1.98, x[1], 12);
		}
	}
}
