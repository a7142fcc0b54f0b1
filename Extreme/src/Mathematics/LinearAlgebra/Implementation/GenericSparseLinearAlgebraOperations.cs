using System;
using Extreme;
using Extreme.Collections;
using Extreme.Providers;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
	/// <summary>
	/// Provides managed implementations of sparse linear algebra operations.
	/// </summary>
	/// <typeparam name="T">The element type of the operands.</typeparam>
	public partial class GenericSparseLinearAlgebraOperations<T> : SparseLinearAlgebraOperations<T>
	{
		/// <summary>
		/// When set, this provider takes over every public operation of this class; otherwise the
		/// managed routines below run. Once set, it is never cleared, since a null provider is
		/// ignored.
		/// </summary>
		private SparseLinearAlgebraOperations<T> _Optimized = null;

		/// <summary>
		/// Creates a new instance of the <see cref="GenericSparseLinearAlgebraOperations{T}"/> class.
		/// </summary>
		public GenericSparseLinearAlgebraOperations()
			: base()
		{
		}

		#region Overrides of SparseLinearAlgebraOperations<T>

		/// <summary>
		/// Gets the name of the implementation.
		/// </summary>
		public override string Name
		{
			// Identifies this provider as the managed fallback.
			get
			{
				return "Managed implementation";
			}
		}

		/// <summary>
		/// Gets the platform for the provider.
		/// </summary>
		public override Platform Platform
		{
			// Reports the managed platform even when calls are handed on to an optimized provider.
			get
			{
				return Platform.Managed;
			}
		}

		#endregion

		internal void SetOptimizedProvider(CoreProvider<T> provider)
		{
			// A null provider leaves the current delegate as it is, so this cannot be used to fall
			// back to the managed code.
			if (provider != null)
				_Optimized = provider.SparseLinearAlgebra;
		}

		#region Matrix-matrix multiplication

		/// <summary>
		/// Multiplies a sparse matrix with a dense matrix and
		/// adds the result to another dense matrix.
		/// </summary>
		/// <param name="transA">Specifies whether the sparse matrix <i>A</i>
		/// is to be transposed.</param>
		/// <param name="m">The number of rows in <i>A</i>.</param>
		/// <param name="n">The number of columns in <i>B</i>.</param>
		/// <param name="k">The number of columns in <i>A</i>.</param>
		/// <param name="alpha">The scalar multiplier for <i>A B</i>.</param>
		/// <param name="structure">The structure flags of the sparse matrix <i>A</i>.</param>
		/// <param name="storedTriangle">The stored triangle of the sparse matrix <i>A</i>.</param>
		/// <param name="matrixDiagonal">Identifies if the diagonal of the sparse
		/// matrix <i>A</i> contains any explicitly represented elements.
		/// </param>
		/// <param name="a">Array containing the nonzero elements of <i>A</i>.</param>
		/// <param name="aRows">Array containing the row indexes in <i>A</i>.</param>
		/// <param name="aPointerB">Array containing the start within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="aPointerE">Array containing the end within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="b">Dense matrix <i>B</i>.</param>
		/// <param name="beta">The scalar multiplier for matrix <i>C</i>.</param>
		/// <param name="c">Dense matrix <i>C</i>.</param>
		/// <remarks>
		/// This method performs the matrix operation
		/// <blockquote>
		/// <i>C</i> := α<sup>op<i>A</i></sup>(<i>A</i>) <i>B</i> + β <i>C</i>
		/// </blockquote>
		/// where
		/// α and β are scalars,
		/// <i>A</i> and <i>B</i> and matrices and
		/// op<i>A</i>(<i>A</i>)
		/// can optionally be the transpose or conjugate transpose of <i>A</i>.
		/// <para>
		/// The matrix <i>A</i> must have dimensions <i>m</i> ⨯ <i>k</i>.
		/// Matrix <i>B</i> must have dimensions <i>k</i> ⨯ <i>n</i> and
		/// matrix <i>C</i> must have dimensions <i>m</i> ⨯ <i>n</i>.
		/// </para>
		/// <para>
		/// For more information, see the
		/// <conreflink conceptualTopic="LinearAlgebraConventions" displayText="LinearAlgebraConventions" /> topic.
		/// </para>
		/// </remarks>
		public override void MultiplyAndAddInPlace(
			TransposeOperation transA, int m, int n, int k, T alpha, MatrixStructure structure,
			MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE,
			Array2D<T> b, T beta, Array2D<T> c)
		{
			// With alpha zero and beta one, C is unchanged, so nothing is done. An empty result (m
			// or n zero) also returns before any argument checks. So null arrays are not reported
			// in those cases.
			if (m == 0 || n == 0 || (Operations<T>.IsZero(alpha) && Operations<T>.IsOne(beta)))
				return;
			if (_Optimized != null)
			{
				_Optimized.MultiplyAndAddInPlace(transA, m, n, k, alpha, structure, storedTriangle, matrixDiagonal, a, aRows, 
					aPointerB, aPointerE, b, beta, c);
				return;
			}
			GenericSparseLinearAlgebraOperations<T>.ManagedMultiplyAndAddInPlace(transA, m, n, k, alpha, structure, storedTriangle, matrixDiagonal,
				a, aRows, aPointerB, aPointerE, b, beta, c);
		}

		internal static void ManagedMultiplyAndAddInPlace(TransposeOperation transA, int m, int n, int k, T alpha,
			MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE,
			Array2D<T> b, T beta, Array2D<T> c)
		{
			if (a == null)
				throw new ArgumentNullException("a");
			if (aRows == null)
				throw new ArgumentNullException("aRows");
			if (aPointerB == null)
				throw new ArgumentNullException("aPointerB");
			if (aPointerE == null)
				throw new ArgumentNullException("aPointerE");
			if (b == null)
				throw new ArgumentNullException("b");
			if (c == null)
				throw new ArgumentNullException("c");
			ILinearAlgebraOperations<T> lao = CoreImplementations<T>.RawLinearAlgebra;
			// The rows of C to scale follow op(A). For None or Conjugate the result has m rows;
			// for a transposed A it has k rows. Example: with m = 3, k = 5 and a transposed A,
			// five rows of each column of C are scaled.
			int resultRows = (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate) ? m : k;
			// C is scaled by beta once, before any products are accumulated. Every branch below
			// then only adds into C. Scaling after accumulation would scale the product as well.
			for (int column = 0; column < n; column++)
				lao.MultiplyInPlace(resultRows, beta, c.Column(column));
			// This check comes after beta scaling on purpose. With alpha zero the result is beta
			// times C, which has just been produced.
			if (Operations<T>.IsZero(alpha))
				return;
			switch (structure)
			{
				case MatrixStructure.Diagonal:
					// Only the leading min(m, k) diagonal positions exist. For a 3 x 5 matrix,
					// positions 0 through 2 are used.
					int diagonalLength = Math.Min(m, k);
					// A unit diagonal has no stored values. The product reduces to adding alpha
					// times B into C over the diagonal length, one column at a time.
					if (matrixDiagonal == MatrixDiagonal.UnitDiagonal)
					{
						for (int column = 0; column < n; column++)
							lao.MultiplyAndAddInPlace(diagonalLength, alpha, b.Column(column), c.Column(column));
						return;
					}
					for (int i = 0; i < diagonalLength; i++)
					{
						int index;
						// The diagonal entry is looked up among the row indexes of column i.
						// Columns with no stored diagonal entry leave row i of C at its
						// beta-scaled value.
						if (SortedIndexSearch.TryFindIndex(aRows, aPointerB[i], aPointerE[i] - aPointerB[i], i, out index))
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(alpha, a[index]), b.Row(i), c.Row(i));
					}
					return;
				case MatrixStructure.Dense:
					// General storage processes each stored entry once. Each entry contributes a
					// row update of length n: row "column" of B into row "row" of C. For a
					// transposed A the roles of the two indexes swap.
					GenericSparseLinearAlgebraOperations<T>.MultiplyGeneral(transA, m, n, k, alpha, a, aRows, aPointerB, aPointerE, b, beta, c);
					return;
				case MatrixStructure.Triangular:
				case MatrixStructure.Symmetric:
					// Triangular and symmetric structures share this path. Only the stored
					// triangle is applied, with no mirrored contributions.
					if (storedTriangle == MatrixTriangle.Upper)
						GenericSparseLinearAlgebraOperations<T>.MultiplyUpperTriangular(transA, m, n, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, b, beta, c);
					else
						GenericSparseLinearAlgebraOperations<T>.MultiplyLowerTriangular(transA, m, n, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, b, beta, c);
					return;
				case MatrixStructure.HermiteanTridiagonal:
				case MatrixStructure.Tridiagonal:
					// These structures go through the symmetric routines. Each off-diagonal entry
					// is applied twice, once at (row, column) and once mirrored at (column, row).
					if (storedTriangle == MatrixTriangle.Upper)
						GenericSparseLinearAlgebraOperations<T>.MultiplySymmetricUpper(m, n, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, b, beta, c);
					else
						GenericSparseLinearAlgebraOperations<T>.MultiplySymmetricLower(m, n, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, b, beta, c);
					return;
			}
			// Structure values not listed above are rejected. This happens after C has already
			// been scaled by beta.
			throw new NotSupportedException();
		}

		private static void MultiplyGeneral(TransposeOperation transA, int m, int n, int k, T alpha,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<T> b, T beta, Array2D<T> c)
		{
			ILinearAlgebraOperations<T> lao = CoreImplementations<T>.RawLinearAlgebra;
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerB[column]; j < aPointerE[column]; j++)
					{
						int row = aRows[j];
						// The product is alpha times a[j], formed once per entry and then applied
						// to the whole row of length n.
						lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
					}
				}
			}
			else
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerB[column]; j < aPointerE[column]; j++)
					{
						int row = aRows[j];
						lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
					}
				}
			}
		}

		private static void MultiplyUpperTriangular(TransposeOperation transA, int m, int n, int k, T alpha,
			MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<T> b, T beta, Array2D<T> c)
		{
			ILinearAlgebraOperations<T> lao = CoreImplementations<T>.RawLinearAlgebra;
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerB[column]; j < aPointerE[column]; j++)
						{
							int row = aRows[j];
							// The break relies on row indexes being sorted ascending within each
							// column. Entries below the diagonal (row > column) are then the tail
							// of the column and can be skipped together. If a column were
							// unsorted, stored entries after the first below-diagonal one would be
							// silently dropped.
							if (row > column)
								break;
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
						}
					}
				}
				else
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerB[column]; j < aPointerE[column]; j++)
						{
							int row = aRows[j];
							// With a unit diagonal the stored diagonal entry, if any, is excluded
							// by the >= test. The diagonal contribution is added separately after
							// the loop with coefficient alpha.
							if (row >= column)
								break;
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
						}
						// The unit diagonal adds alpha times row "column" of B into the same row
						// of C. This happens even when the column stores no entries.
						lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
					}
				}
			}
			else
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerB[column]; j < aPointerE[column]; j++)
						{
							int row = aRows[j];
							// The transposed branch visits the same entries as the non-transposed
							// one. Only the B and C rows are swapped, which applies A'.
							if (row > column)
								break;
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
						}
					}
				}
				else
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerB[column]; j < aPointerE[column]; j++)
						{
							int row = aRows[j];
							if (row >= column)
								break;
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
						}
						lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
					}
				}
			}
		}

		private static void MultiplyLowerTriangular(TransposeOperation transA, int m, int n, int k, T alpha,
			MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<T> b, T beta, Array2D<T> c)
		{
			ILinearAlgebraOperations<T> lao = CoreImplementations<T>.RawLinearAlgebra;

			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int column = 0; column < k; column++)
					{
						// The column is scanned from its end backwards. With ascending row
						// indexes, the lower-triangle entries (row >= column) form the tail. The
						// first entry above the diagonal ends the scan. Example: column 2 holding
						// rows {0, 2, 5} visits row 5, then row 2, and stops at row 0.
						for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
						{
							int row = aRows[j];
							if (row < column)
								break;
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
						}
					}
				}
				else
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
						{
							int row = aRows[j];
							// The strict <= test leaves out any stored diagonal entry. The unit
							// diagonal is added explicitly after the loop.
							if (row <= column)
								break;
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
						}
						lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
					}
				}
			}
			else
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
						{
							int row = aRows[j];
							if (row < column)
								break;
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
						}
					}
				}
				else
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
						{
							int row = aRows[j];
							if (row <= column)
								break;
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
						}
						lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
					}
				}
			}
		}

		private static void MultiplySymmetricUpper(int m, int n, int k, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<T> b, T beta, Array2D<T> c)
		{
			ILinearAlgebraOperations<T> lao = CoreImplementations<T>.RawLinearAlgebra;
			if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerB[column]; j < aPointerE[column]; j++)
					{
						int row = aRows[j];
						if (row > column)
							break;
						// This applies the stored element at (row, column). The mirrored (column,
						// row) update is applied only when row is strictly above the diagonal, so
						// the diagonal is counted once.
						lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
						if (row < column)
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
					}
				}
			}
			else
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerB[column]; j < aPointerE[column]; j++)
					{
						int row = aRows[j];
						// With a unit diagonal, every entry up to and including the diagonal
						// position ends the scan. Each off-diagonal entry is applied in both
						// mirrored positions, and the diagonal is added once after the loop.
						if (row >= column)
							break;
						lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
						lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
					}
					lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
				}
			}
		}

		private static void MultiplySymmetricLower(int m, int n, int k, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<T> b, T beta, Array2D<T> c)
		{
			ILinearAlgebraOperations<T> lao = CoreImplementations<T>.RawLinearAlgebra;

			if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
					{
						int row = aRows[j];
						if (row < column)
							break;
						lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
						// The mirror is skipped on the diagonal. Otherwise a stored diagonal entry
						// would be counted twice.
						if (row > column)
							lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
					}
				}
			}
			else
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
					{
						int row = aRows[j];
						if (row <= column)
							break;
						lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(column), c.Row(row));
						lao.MultiplyAndAddInPlace(n, Operations<T>.Multiply(a[j], alpha), b.Row(row), c.Row(column));
					}
					lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
				}
			}
		}

		#endregion
		#region Matrix-vector multiplication
		/// <summary>
		/// Multiplies a sparse matrix with a dense vector and
		/// adds the result to another dense vector.
		/// </summary>
		/// <param name="transA">Specifies if the left matrix is to be transposed
		/// or conjugate transposed.</param>
		/// <param name="m">The number of rows in the left matrix.</param>
		/// <param name="k">The number of columns in the left matrix, which is
		/// the same as the number of elements in the right vector.</param>
		/// <param name="alpha">The factor for the left matrix.</param>
		/// <param name="structure">Represents the structure properties of
		/// the left matrix.</param>
		/// <param name="storedTriangle">Identifies if this matrix contains the lower triangle,
		/// or the upper triangle of the full matrix.</param>
		/// <param name="matrixDiagonal">Identifies if the diagonal of the sparse matrix contains
		/// any explicitly represented elements.</param>
		/// <param name="a">Array containing the nonzero elements of the left matrix.
		/// </param>
		/// <param name="aRows">Array containing the row indexes of the left matrix.
		/// </param>
		/// <param name="aPointerB">Array containing the index of the start of each column of the left matrix.
		/// </param>
		/// <param name="aPointerE">Array containing the index beyond the last element of each column of
		/// the left matrix.</param>
		/// <param name="x">The vector that is to be multiplied.</param>
		/// <param name="beta">The factor for the right vector.</param>
		/// <param name="y">The vector to which the result is to be added.</param>
		/// <remarks>
		/// This method performs the matrix-vector operation
		/// <blockquote>
		/// <i>y</i> := α <i>A</i> *<i>x</i> + β <i>y</i>
		/// </blockquote>
		/// where
		/// α and β are scalars,
		/// <i>A</i> is the sparse matrix,
		/// <i>x</i> and <i>y</i> are vectors:
		/// <list type="bullet">
		/// <item><i>x</i> is a vector of length <i>k</i>.</item>
		/// <item><i>y</i> is a vector of length <i>m</i>.</item>
		/// </list>
		/// <para>
		/// For more information on the BLAS naming conventions used, see
		/// the <conreflink conceptualTopic="LinearAlgebraConventions" displayText="LinearAlgebra Conventions" /> topic.
		/// </para>
		/// </remarks>
		public override void MultiplyAndAddInPlace(
			TransposeOperation transA, int m, int k, T alpha, MatrixStructure structure,
			MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE,
			ArraySlice<T> x, T beta, ArraySlice<T> y)
		{
			if (a == null)
				throw new ArgumentNullException("a");
			if (aRows == null)
				throw new ArgumentNullException("aRows");
			if (aPointerB == null)
				throw new ArgumentNullException("aPointerB");
			if (aPointerE == null)
				throw new ArgumentNullException("aPointerE");
			if (x == null)
				throw new ArgumentNullException("x");
			if (y == null)
				throw new ArgumentNullException("y");

			// The optimized provider is called before the empty-size and zero-alpha shortcuts. It
			// receives every call, including empty ones, after the null checks.
			if (_Optimized != null)
			{
				_Optimized.MultiplyAndAddInPlace(transA, m, k, alpha, structure, storedTriangle, matrixDiagonal, a, aRows,
					aPointerB, aPointerE, x, beta, y);
			}
			else
			{
				// The null checks above always run, even for an empty problem.
				if( m ==  0 || k == 0 )
					return;		// Nothing to do.
				// Test for zero factor of left matrix.
				if (Operations<T>.IsZero(alpha))
				{
					// beta zero stores zeros rather than multiplying. Existing values in y,
					// including non-finite ones, are then not propagated. beta one leaves y
					// untouched. A transposed A gives y k entries.
					int ny = (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate) ? m : k;
					if (Operations<T>.IsZero(beta))
						VectorDataOperations<T>.SetValue(ny, Operations<T>.Zero, y);
					else if (!Operations<T>.IsOne(beta))
						BlasVectorKernels<T>.Dscal(ny, beta, y);
					return;
				}
				switch (structure)
				{
					case MatrixStructure.Diagonal:
						// Scale first.
						BlasVectorKernels<T>.Dscal(k, beta, y);
						// For a diagonal matrix only k entries of y are scaled and updated.
						// Entries of y beyond k keep their previous values.
						if (matrixDiagonal == MatrixDiagonal.UnitDiagonal)
							BlasVectorKernels<T>.AddScaled(k, y, alpha, x);
						else
						{
							for (int i = 0; i < k; i++)
							{
								int j;
								// Columns without a stored diagonal entry leave y[i] at its
								// beta-scaled value.
								if (SortedIndexSearch.TryFindIndex(aRows, aPointerB[i], aPointerE[i] - aPointerB[i], i, out j))
									y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(Operations<T>.Multiply(alpha, a[j]), x[i]));
							}
						}
						break;
					case MatrixStructure.Dense:
						// The dispatch assumes the storage layout named by structure. Only the
						// listed structures are handled, and any other value throws.
						MultiplyGeneral(transA, m, k, alpha, a, aRows, aPointerB, aPointerE, x, beta, y);
						break;
					case MatrixStructure.Symmetric:
					case MatrixStructure.Triangular:
						if (storedTriangle == MatrixTriangle.Upper)
							MultiplyUpperTriangular(transA, m, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, beta, y);
						else
							MultiplyLowerTriangular(transA, m, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, beta, y);
						break;
					case MatrixStructure.Tridiagonal:
					case MatrixStructure.HermiteanTridiagonal:
						if (storedTriangle == MatrixTriangle.Upper)
							MultiplySymmetricUpper(m, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, beta, y);
						else
							MultiplySymmetricLower(m, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, beta, y);
						break;
					default:
						throw new NotSupportedException();
				}
			}
		}

		private void MultiplyGeneral(TransposeOperation transA, int m, int k, T alpha,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> x, T beta, ArraySlice<T> y)
		{
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				// This algorithm uses a sparse axpy for each element in
				// the right vector.
				// First scale the result vector elements.
				if (Operations<T>.IsZero(beta))
					VectorDataOperations<T>.SetValue(m, Operations<T>.Zero, y);
				else if (!Operations<T>.IsOne(beta))
					BlasVectorKernels<T>.Dscal(m, beta, y);

				if (Operations<T>.IsZero(alpha))
					return;		// Only scaling of y was needed.
				for (int i = 0; i < k; i++)
				{
					// alpha times x[i] is formed once per column. Each stored entry of column i is
					// then added into y at its row index.
					T t = Operations<T>.Multiply(alpha, x[i]);
					int start = aPointerB[i];
					int length = aPointerE[i] - start;
					// These wrap a and aRows starting at the column's first entry. The entries of
					// column i are handed on with their row indexes, no copy, with length taken
					// from the column bounds.
					Array1D<T> rwValues = new Array1D<T>(a, start);
					Array1D<int> rwIndices = new Array1D<int>(aRows, start);
					ScaleAndAddInPlace(
						length, t,
						rwValues, rwIndices, y);
				}

			}
			else
			{
				if (Operations<T>.IsZero(beta))
					VectorDataOperations<T>.SetValue(k, Operations<T>.Zero, y);
				else if (!Operations<T>.IsOne(beta))
					BlasVectorKernels<T>.Dscal(k, beta, y);
				if (!Operations<T>.IsZero(alpha))
				{
					// Add the dot product of each column with x.
					for (int i = 0; i < k; i++)
					{
						int start = aPointerB[i];
						int length = aPointerE[i] - start;
						Array1D<T> rwValues = new Array1D<T>(a, start);
						Array1D<int> rwIndices = new Array1D<int>(aRows, start);
						// For a transposed A, y[i] receives the dot product of column i with x,
						// gathered through the column's row indexes.
						T temp = DotProduct(length, rwValues, rwIndices, x);
						y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(alpha, temp));
					}
				}
			}
		}

		private void MultiplyUpperTriangular(TransposeOperation transA, int m, int k, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> x, T beta, ArraySlice<T> y)
		{
			// Scale first.
			if (Operations<T>.IsZero(beta))
				VectorDataOperations<T>.SetValue(m, Operations<T>.Zero, y);
			else if (!Operations<T>.IsOne(beta))
				BlasVectorKernels<T>.Dscal(m, beta, y);

			// The beta scaling above is always done first, so a zero alpha still leaves y = beta *
			// y.
			if (Operations<T>.IsZero(alpha))
				return;

			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						{
							int rowindex = aRows[j];
							if (rowindex > i)
								break;
							// Column i contributes a[j] * alpha * x[i] to row rowindex. Only rows
							// at or above the diagonal are stored in the upper triangle.
							y[rowindex] = Operations<T>.Add(y[rowindex], Operations<T>.Multiply(a[j], Operations<T>.Multiply(alpha, x[i])));
						}
					}
				}
				else
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						{
							int rowindex = aRows[j];
							if (rowindex >= i)
								break;
							y[rowindex] = Operations<T>.Add(y[rowindex], Operations<T>.Multiply(Operations<T>.Multiply(a[j], alpha), x[i]));
						}
						// The unit diagonal adds alpha * x[i] for every column, whether or not a
						// diagonal entry is stored.
						y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(alpha, x[i]));
					}
				}
			}
			else
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						{
							int rowindex = aRows[j];
							if (rowindex > i)
								break;
							// Transposed: stored element (rowindex, i) becomes (i, rowindex) of
							// A', so it adds into y[i] using x[rowindex].
							y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(Operations<T>.Multiply(a[j], alpha), x[rowindex]));
						}
					}
				}
				else
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						{
							int rowindex = aRows[j];
							if (rowindex >= i)
								break;
							y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(a[j], Operations<T>.Multiply(alpha, x[rowindex])));
						}
						y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(alpha, x[i]));
					}
				}
			}
		}

		private void MultiplyLowerTriangular(TransposeOperation transA, int m, int k, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> x, T beta, ArraySlice<T> y)
		{
			// Scale first.
			if (Operations<T>.IsZero(beta))
				VectorDataOperations<T>.SetValue(m, Operations<T>.Zero, y);
			else if (!Operations<T>.IsOne(beta))
				BlasVectorKernels<T>.Dscal(m, beta, y);

			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
						{
							int rowindex = aRows[j];
							if (rowindex < i)
								break;
							// Lower columns are scanned from the end, so the stop at the first row
							// above the diagonal leaves the rest of the column unvisited.
							y[rowindex] = Operations<T>.Add(y[rowindex], Operations<T>.Multiply(a[j], Operations<T>.Multiply(alpha, x[i])));
						}
					}
				}
				else
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
						{
							int rowindex = aRows[j];
							if (rowindex <= i)
								break;
							y[rowindex] = Operations<T>.Add(y[rowindex], Operations<T>.Multiply(Operations<T>.Multiply(a[j], alpha), x[i]));
						}
						y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(alpha, x[i]));
					}
				}
			}
			else
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
						{
							int rowindex = aRows[j];
							if (rowindex < i)
								break;
							y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(Operations<T>.Multiply(a[j], alpha), x[rowindex]));
						}
					}
				}
				else
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
						{
							int rowindex = aRows[j];
							if (rowindex <= i)
								break;
							y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(a[j], Operations<T>.Multiply(alpha, x[rowindex])));
						}
						y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(alpha, x[i]));
					}
				}
			}
		}

		private void MultiplySymmetricUpper(int m, int k, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> x, T beta, ArraySlice<T> y)
		{
			// Scale first.
			if (Operations<T>.IsZero(beta))
				VectorDataOperations<T>.SetValue(m, Operations<T>.Zero, y);
			else if (!Operations<T>.IsOne(beta))
				BlasVectorKernels<T>.Dscal(m, beta, y);

			if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
			{
				for (int i = 0; i < k; i++)
				{
					for (int j = aPointerB[i]; j < aPointerE[i]; j++)
					{
						int rowindex = aRows[j];
						if (rowindex > i)
							break;
						y[rowindex] = Operations<T>.Add(y[rowindex], Operations<T>.Multiply(Operations<T>.Multiply(a[j], alpha), x[i]));
						// The mirrored term is added only off the diagonal. This gives the full
						// symmetric product from one stored triangle.
						if (rowindex < i)
							y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(Operations<T>.Multiply(a[j], alpha), x[rowindex]));
					}
				}
			}
			else
			{
				for (int i = 0; i < k; i++)
				{
					for (int j = aPointerB[i]; j < aPointerE[i]; j++)
					{
						int rowindex = aRows[j];
						if (rowindex >= i)
							break;
						y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(a[j], Operations<T>.Multiply(alpha, x[rowindex])));
						// Each strictly-upper entry contributes to both y[i] and y[rowindex]. The
						// diagonal is added once below as alpha * x[i].
						y[rowindex] = Operations<T>.Add(y[rowindex], Operations<T>.Multiply(a[j], Operations<T>.Multiply(alpha, x[i])));
					}
					y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(alpha, x[i]));
				}
			}
		}

		private void MultiplySymmetricLower(int m, int k, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> x, T beta, ArraySlice<T> y)
		{
			// Scale first.
			if (Operations<T>.IsZero(beta))
				VectorDataOperations<T>.SetValue(m, Operations<T>.Zero, y);
			else if (!Operations<T>.IsOne(beta))
				BlasVectorKernels<T>.Dscal(m, beta, y);

			if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
			{
				for (int i = 0; i < k; i++)
				{
					for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
					{
						int rowindex = aRows[j];
						if (rowindex < i)
							break;
						y[rowindex] = Operations<T>.Add(y[rowindex], Operations<T>.Multiply(Operations<T>.Multiply(a[j], alpha), x[i]));
						// Skipping the mirror on the diagonal keeps a stored diagonal entry from
						// being counted twice.
						if (rowindex > i)
							y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(Operations<T>.Multiply(a[j], alpha), x[rowindex]));
					}
				}
			}
			else
			{
				for (int i = 0; i < k; i++)
				{
					for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
					{
						int rowindex = aRows[j];
						if (rowindex <= i)
							break;
						y[rowindex] = Operations<T>.Add(y[rowindex], Operations<T>.Multiply(a[j], Operations<T>.Multiply(alpha, x[i])));
						y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(a[j], Operations<T>.Multiply(alpha, x[rowindex])));
					}
					y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(alpha, x[i]));
				}
			}
		}
		#endregion
		#region TriangularSolve

		/// <summary>
		/// Solves a triangular system of equations with one right-hand side.
		/// </summary>
		/// <param name="transA">Specifies if system given by matrix <i>A</i>
		/// or <i>A'</i> must be solved.</param>
		/// <param name="m">The order of the triangular sparse matrix
		/// <i>A</i>. <i>m</i> &gt;=0.</param>
		/// <param name="alpha">Factor by which <b>y</b> is multiplied.</param>
		/// <param name="structure">The structure flags of the triangular sparse matrix <i>A</i>.</param>
		/// <param name="storedTriangle">Identifies if the lower or upper
		/// triangle of the square matrix is to be used.</param>
		/// <param name="matrixDiagonal">Identifies if matrix <i>A</i> contains a diagonal entry in
		/// each row.</param>
		/// <param name="a">Array containing the nonzero elements of the sparse matrix <i>A</i>.</param>
		/// <param name="aRows">Array containing the row indexes in <i>A</i>.</param>
		/// <param name="aPointerB">Array containing the start within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="aPointerE">Array containing the end within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="x">Vector of length <i>n</i> containing the right-hand side of the
		/// system of linear equations.</param>
		/// <param name="y">Vector of length <i>n</i> containing the solution of the
		/// equation.</param>
		/// <remarks>
		/// This method solves the system of linear equations
		/// <blockquote>
		/// α<sup>transA</sup>(<i>A</i>) <i>x</i> = <i>y</i>
		/// </blockquote>
		/// where α is a scalar, transA(<i>A</i>) = <i>A</i> or <i>A</i>',
		/// <i>A</i> is a square triangular matrix
		/// and <i>x</i> and <i>y</i> are vectors of length <i>k</i>.
		/// <para>For more information on the conventions used, see the
		/// <conreflink conceptualTopic="LinearAlgebraConventions" displayText="LinearAlgebraConventions" /> topic.</para>
		/// </remarks>
		public override void TriangularSolve(
			TransposeOperation transA, int m, T alpha, MatrixStructure structure,
			MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE,
			ArraySlice<T> x, ArraySlice<T> y)
		{
			ILinearAlgebraOperations<T> lao = CoreImplementations<T>.RawLinearAlgebra;
			if (_Optimized != null)
			{
				_Optimized.TriangularSolve(transA, m, alpha, structure, storedTriangle, matrixDiagonal, a, aRows, 
					aPointerB, aPointerE, x, y);
				return;
			}
			// The copy happens only when x and y are different objects or different views. After
			// it, all solve routines work in place on y, so x is never written to. When x and y
			// are the same view, its contents are overwritten by the solution.
			if (x != y || (x.Offset != y.Offset || x.Stride != y.Stride))
			{
				// Copy x to y
				lao.Copy(m, x, y);
			}

			// A zero offset and unit stride mean y.Values can be indexed directly as y[i]. Only in
			// that case is the lower-triangle solve handed to the raw-array routines. Any other
			// layout goes through the ArraySlice indexer in SolveUpper or SolveLower.
			if (y.Offset == 0 && y.Stride == 1)
			{
				if (storedTriangle == MatrixTriangle.Upper)
				{
					SolveUpperContiguous(transA, m, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, y);
					return;
				}
				if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
				{
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
					{
						SolveLowerNonUnit(m, a, aRows, aPointerB, aPointerE, y.Values);
						return;
					}
					SolveLowerUnit(m, a, aRows, aPointerB, aPointerE, y.Values);
					return;
				}
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					SolveLowerTransposedNonUnit(m, a, aRows, aPointerB, aPointerE, y.Values);
					return;
				}
				SolveLowerTransposedUnit(m, a, aRows, aPointerB, aPointerE, y.Values);
				return;
			}
			if (storedTriangle == MatrixTriangle.Upper)
				SolveUpper(transA, m, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, y);
			else
				SolveLower(transA, m, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, y);
		}

		private void SolveUpper(TransposeOperation transA, int m, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> y)
		{
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				for (int i = m - 1; i >= 0; i--)
				{
					T temp = y[i];
					int rowEnd = aPointerE[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						temp = y[i] = Operations<T>.Divide(temp, a[--rowEnd]);
					while (rowEnd > aPointerB[i])
					{
						rowEnd--;
						int jInd = aRows[rowEnd];
						// The remaining entries of column i lie strictly above the diagonal.
						// Subtracting temp times each entry from y[row] eliminates x[i] from the
						// equations above it. This is why i runs from m - 1 down to 0.
						y[jInd] = Operations<T>.Subtract(y[jInd], Operations<T>.Multiply(temp, a[rowEnd]));
					}
				}
			}
			else
			{
				for (int i = 0; i < m; i++)
				{
					T accum = y[i];
					int rowEnd = aPointerE[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						rowEnd--;
					for (int j = rowEnd - 1; j >= aPointerB[i]; j--)
						accum = Operations<T>.Subtract(accum, Operations<T>.Multiply(y[aRows[j]], a[j]));
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						accum = Operations<T>.Divide(accum, a[rowEnd]);
					y[i] = accum;
				}
			}
		}

		private void SolveLower(TransposeOperation transA, int m, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> y)
		{
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				for (int i = 0; i < m; i++)
				{
					T temp = y[i];
					int rowStart = aPointerB[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						temp = y[i] = Operations<T>.Divide(temp, a[rowStart++]);
					while (rowStart < aPointerE[i])
					{
						int jInd = aRows[rowStart];
						y[jInd] = Operations<T>.Subtract(y[jInd], Operations<T>.Multiply(temp, a[rowStart]));
						rowStart++;
					}
				}
			}
			else
			{
				T divisor = Operations<T>.Zero;
				for (int i = m - 1; i >= 0; i--)
				{
					T accum = y[i];
					int rowStart = aPointerB[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						divisor = a[rowStart++];
					for (int j = rowStart; j < aPointerE[i]; j++)
						accum = Operations<T>.Subtract(accum, Operations<T>.Multiply(y[aRows[j]], a[j]));
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						accum = Operations<T>.Divide(accum, divisor);
					y[i] = accum;
				}
			}
		}

		private void SolveUpperContiguous(TransposeOperation transA, int m, T alpha, MatrixDiagonal matrixDiagonal,
			T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> y)
		{
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				for (int i = m - 1; i >= 0; i--)
				{
					int rowEnd = aPointerE[i];
					T temp = y[i];
					// A zero right-hand side entry contributes nothing to the rows above it, and
					// its solution stays zero after division. Skipping it saves the whole column
					// pass. This matters for sparse right-hand sides.
					if (Operations<T>.IsZero(temp))
						continue;
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						y[i] = Operations<T>.Divide(y[i], a[--rowEnd]);
					temp = y[i];
					for (int j = aPointerB[i]; j < rowEnd; j++)
					{
						int jInd = aRows[j];
						y[jInd] = Operations<T>.Subtract(y[jInd], Operations<T>.Multiply(temp, a[j]));
					}
				}
			}
			else
			{
				for (int i = 0; i < m; i++)
				{
					T accum = y[i];
					int rowEnd = aPointerE[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						rowEnd--;
					for (int j = aPointerB[i]; j < rowEnd; j++)
						accum = Operations<T>.Subtract(accum, Operations<T>.Multiply(y[aRows[j]], a[j]));
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						accum = Operations<T>.Divide(accum, a[rowEnd]);
					y[i] = accum;
				}
			}
		}

		private void SolveLowerNonUnit(int m, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, T[] y)
		{
			for (int i = 0; i < m; i++)
			{
				T temp = y[i];
				// Same shortcut as in the upper solve. A zero y[i] yields x[i] = 0 and no updates
				// to later rows. The pivot division is skipped too, so a zero pivot in that column
				// is never touched.
				if (Operations<T>.IsZero(temp))
					continue;
				int rowEnd = aPointerE[i];
				int j = aPointerB[i];
				// a[j++] is the diagonal, the first entry of the column. j then points at the
				// first strictly-below-diagonal entry.
				y[i] = temp = Operations<T>.Divide(temp, a[j++]);
				for (; j < rowEnd; j++)
				{
					int jInd = aRows[j];
					y[jInd] = Operations<T>.Subtract(y[jInd], Operations<T>.Multiply(temp, a[j]));
				}
			}
		}

		private void SolveLowerUnit(int m, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, T[] y)
		{
			for (int i = 0; i < m; i++)
			{
				T temp = y[i];
				if (Operations<T>.IsZero(temp))
					continue;
				// In the unit case every stored entry is applied as an off-diagonal term, so
				// column i must hold only entries below the diagonal.
				for (int rowEnd = aPointerE[i], j = aPointerB[i]; j < rowEnd; j++)
				{
					int jInd = aRows[j];
					y[jInd] = Operations<T>.Subtract(y[jInd], Operations<T>.Multiply(temp, a[j]));
				}
			}
		}

		private void SolveLowerTransposedNonUnit(int m, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, T[] y)
		{
			for (int i = m - 1; i >= 0; i--)
			{
				T temp = y[i];
				int rowStart = aPointerB[i];
				// The diagonal is assumed to be the first stored entry of column i. It is read
				// before the loop, and the loop then starts just past it.
				T divisor = a[rowStart++];
				// j holds the column end. The loop advances rowStart itself, so rowStart is
				// consumed by the iteration.
				for (int j = aPointerE[i]; rowStart < j; rowStart++)
				{
					temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(y[aRows[rowStart]], a[rowStart]));
				}
				y[i] = Operations<T>.Divide(temp, divisor);
			}
		}

		private void SolveLowerTransposedUnit(int m, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, T[] y)
		{
			for (int i = m - 1; i >= 0; i--)
			{
				T temp = y[i];
				// In the unit-diagonal case all stored entries of column i are treated as
				// off-diagonal. A stored diagonal entry would be subtracted as if it were an
				// off-diagonal coefficient.
				for (int j = aPointerB[i], rowEnd = aPointerE[i]; j < rowEnd; j++)
				{
					temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(y[aRows[j]], a[j]));
				}
				y[i] = temp;
			}
		}
		#endregion
		#region MultiplyAndAddInPlace Complex Generic

		/// <summary>
		/// Multiplies a sparse matrix with a dense matrix and
		/// adds the result to another dense matrix.
		/// </summary>
		/// <param name="transA">Specifies whether the sparse matrix <i>A</i>
		/// is to be transposed.</param>
		/// <param name="m">The number of rows in <i>A</i>.</param>
		/// <param name="n">The number of columns in <i>B</i>.</param>
		/// <param name="k">The number of columns in <i>A</i>.</param>
		/// <param name="alpha">The scalar multiplier for <i>A B</i>.</param>
		/// <param name="structure">The structure flags of the sparse matrix <i>A</i>.</param>
		/// <param name="storedTriangle">The stored triangle of the sparse matrix <i>A</i>.</param>
		/// <param name="matrixDiagonal">Identifies if the diagonal of the sparse
		/// matrix <i>A</i> contains any explicitly represented elements.
		/// </param>
		/// <param name="a">Array containing the nonzero elements of <i>A</i>.</param>
		/// <param name="aRows">Array containing the row indexes in <i>A</i>.</param>
		/// <param name="aPointerB">Array containing the start within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="aPointerE">Array containing the end within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="b">Dense matrix <i>B</i>.</param>
		/// <param name="beta">The scalar multiplier for matrix <i>C</i>.</param>
		/// <param name="c">Dense matrix <i>C</i>.</param>
		/// <remarks>
		/// This method performs the matrix operation
		/// <blockquote>
		/// <i>C</i> := α<sup>op<i>A</i></sup>(<i>A</i>) <i>B</i> + β <i>C</i>
		/// </blockquote>
		/// where
		/// α and β are scalars,
		/// <i>A</i> and <i>B</i> and matrices and
		/// op<i>A</i>(<i>A</i>)
		/// can optionally be the transpose or conjugate transpose of <i>A</i>.
		/// <para>
		/// The matrix <i>A</i> must have dimensions <i>m</i> ⨯ <i>k</i>.
		/// Matrix <i>B</i> must have dimensions <i>k</i> ⨯ <i>n</i> and
		/// matrix <i>C</i> must have dimensions <i>m</i> ⨯ <i>n</i>.
		/// </para>
		/// <para>
		/// For more information, see the
		/// <conreflink conceptualTopic="LinearAlgebraConventions" displayText="LinearAlgebraConventions" /> topic.
		/// </para>
		/// </remarks>
		public override void MultiplyAndAddInPlace(
			TransposeOperation transA, int m, int n, int k, Complex<T> alpha, MatrixStructure structure,
			MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE,
			Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c)
		{
			// Same shortcut as the real overload. With alpha zero and beta one, C is left
			// unchanged, and empty sizes return before any checks.
			if (m == 0 || n == 0 || (Operations<Complex<T>>.IsZero(alpha) && Operations<Complex<T>>.IsOne(beta)))
				return;
			if (_Optimized != null)
			{
				_Optimized.MultiplyAndAddInPlace(transA, m, n, k, alpha, structure, storedTriangle, matrixDiagonal, a, aRows,
					aPointerB, aPointerE, b, beta, c);
				return;
			}
			GenericSparseLinearAlgebraOperations<T>.ManagedMultiplyAndAddInPlace(transA, m, n, k, alpha, structure, storedTriangle, matrixDiagonal,
				a, aRows, aPointerB, aPointerE, b, beta, c);
		}

		internal static void ManagedMultiplyAndAddInPlace(TransposeOperation transA, int m, int n, int k, Complex<T> alpha,
			MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE,
			Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c)
		{
			if (a == null)
				throw new ArgumentNullException("a");
			if (aRows == null)
				throw new ArgumentNullException("aRows");
			if (aPointerB == null)
				throw new ArgumentNullException("aPointerB");
			if (aPointerE == null)
				throw new ArgumentNullException("aPointerE");
			if (b == null)
				throw new ArgumentNullException("b");
			if (c == null)
				throw new ArgumentNullException("c");
			ILinearAlgebraOperations<Complex<T>> lao = CoreImplementations<Complex<T>>.RawLinearAlgebra;
			// As in the real overload, the number of rows scaled in each column of C follows
			// op(A): m for None or Conjugate, k otherwise.
			int resultRows = (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate) ? m : k;
			for (int column = 0; column < n; column++)
				lao.MultiplyInPlace(resultRows, beta, c.Column(column));
			if (Operations<Complex<T>>.IsZero(alpha))
				return;
			switch (structure)
			{
				case MatrixStructure.Diagonal:
					int diagonalLength = Math.Min(m, k);
					if (matrixDiagonal == MatrixDiagonal.UnitDiagonal)
					{
						for (int column = 0; column < n; column++)
							lao.MultiplyAndAddInPlace(diagonalLength, alpha, b.Column(column), c.Column(column));
						return;
					}
					for (int i = 0; i < diagonalLength; i++)
					{
						int index;
						// Columns without a stored diagonal entry keep row i of C at its
						// beta-scaled value.
						if (SortedIndexSearch.TryFindIndex(aRows, aPointerB[i], aPointerE[i] - aPointerB[i], i, out index))
							lao.MultiplyAndAddInPlace(n, alpha * a[index], b.Row(i), c.Row(i));
					}
					return;
				case MatrixStructure.Dense:
					GenericSparseLinearAlgebraOperations<T>.MultiplyGeneral(transA, m, n, k, alpha, a, aRows, aPointerB, aPointerE, b, beta, c);
					return;
				case MatrixStructure.Triangular:
				case MatrixStructure.Symmetric:
					if (storedTriangle == MatrixTriangle.Upper)
						GenericSparseLinearAlgebraOperations<T>.MultiplyUpperTriangular(transA, m, n, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, b, beta, c);
					else
						GenericSparseLinearAlgebraOperations<T>.MultiplyLowerTriangular(transA, m, n, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, b, beta, c);
					return;
				case MatrixStructure.HermiteanTridiagonal:
				case MatrixStructure.Tridiagonal:
					if (storedTriangle == MatrixTriangle.Upper)
						GenericSparseLinearAlgebraOperations<T>.MultiplySymmetricUpper(m, n, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, b, beta, c);
					else
						GenericSparseLinearAlgebraOperations<T>.MultiplySymmetricLower(m, n, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, b, beta, c);
					return;
			}
			throw new NotSupportedException();
		}

		private static void MultiplyGeneral(TransposeOperation transA, int m, int n, int k, Complex<T> alpha,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c)
		{
			ILinearAlgebraOperations<Complex<T>> lao = CoreImplementations<Complex<T>>.RawLinearAlgebra;
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerB[column]; j < aPointerE[column]; j++)
					{
						int row = aRows[j];
						lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
					}
				}
			}
			else
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerB[column]; j < aPointerE[column]; j++)
					{
						int row = aRows[j];
						lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
					}
				}
			}
		}

		private static void MultiplyUpperTriangular(TransposeOperation transA, int m, int n, int k, Complex<T> alpha,
			MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c)
		{
			ILinearAlgebraOperations<Complex<T>> lao = CoreImplementations<Complex<T>>.RawLinearAlgebra;
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerB[column]; j < aPointerE[column]; j++)
						{
							int row = aRows[j];
							if (row > column)
								break;
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
						}
					}
				}
				else
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerB[column]; j < aPointerE[column]; j++)
						{
							int row = aRows[j];
							if (row >= column)
								break;
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
						}
						lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
					}
				}
			}
			else
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerB[column]; j < aPointerE[column]; j++)
						{
							int row = aRows[j];
							if (row > column)
								break;
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
						}
					}
				}
				else
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerB[column]; j < aPointerE[column]; j++)
						{
							int row = aRows[j];
							if (row >= column)
								break;
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
						}
						lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
					}
				}
			}
		}

		private static void MultiplyLowerTriangular(TransposeOperation transA, int m, int n, int k, Complex<T> alpha,
			MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c)
		{
			ILinearAlgebraOperations<Complex<T>> lao = CoreImplementations<Complex<T>>.RawLinearAlgebra;

			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
						{
							int row = aRows[j];
							if (row < column)
								break;
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
						}
					}
				}
				else
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
						{
							int row = aRows[j];
							if (row <= column)
								break;
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
						}
						lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
					}
				}
			}
			else
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
						{
							int row = aRows[j];
							if (row < column)
								break;
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
						}
					}
				}
				else
				{
					for (int column = 0; column < k; column++)
					{
						for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
						{
							int row = aRows[j];
							if (row <= column)
								break;
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
						}
						lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
					}
				}
			}
		}

		private static void MultiplySymmetricUpper(int m, int n, int k, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c)
		{
			ILinearAlgebraOperations<Complex<T>> lao = CoreImplementations<Complex<T>>.RawLinearAlgebra;
			if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerB[column]; j < aPointerE[column]; j++)
					{
						int row = aRows[j];
						if (row > column)
							break;
						lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
						if (row < column)
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
					}
				}
			}
			else
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerB[column]; j < aPointerE[column]; j++)
					{
						int row = aRows[j];
						if (row >= column)
							break;
						lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
						lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
					}
					lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
				}
			}
		}

		private static void MultiplySymmetricLower(int m, int n, int k, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c)
		{
			ILinearAlgebraOperations<Complex<T>> lao = CoreImplementations<Complex<T>>.RawLinearAlgebra;

			if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
					{
						int row = aRows[j];
						if (row < column)
							break;
						lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
						if (row > column)
							lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
					}
				}
			}
			else
			{
				for (int column = 0; column < k; column++)
				{
					for (int j = aPointerE[column] - 1; j >= aPointerB[column]; j--)
					{
						int row = aRows[j];
						if (row <= column)
							break;
						lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(column), c.Row(row));
						lao.MultiplyAndAddInPlace(n, a[j] * alpha, b.Row(row), c.Row(column));
					}
					lao.MultiplyAndAddInPlace(n, alpha, b.Row(column), c.Row(column));
				}
			}
		}

		#endregion
		#region TriangularSolveMany Generic

		/// <summary>
		/// Solves a triangular system of equations with multiple right-hand sides.
		/// </summary>
		/// <param name="transA">Specifies if system given by matrix <i>A</i>
		/// or <i>A'</i> must be solved.</param>
		/// <param name="m">The order of the sparse triangular matrix
		/// <i>A</i>. <i>m</i> &gt;=0.</param>
		/// <param name="n">Columns in <i>b</i> and <i>c</i>; the number
		/// of right-hand sides.</param>
		/// <param name="alpha">Factor by which <i>Y</i> is multiplied.</param>
		/// <param name="structure">The structure flags of the sparse triangular matrix <i>A</i>.</param>
		/// <param name="storedTriangle">Identifies if the lower or upper
		/// triangle of the square matrix is to be used.</param>
		/// <param name="matrixDiagonal">Identifies if matrix <i>A</i> contains a diagonal entry in
		/// each row.</param>
		/// <param name="a">Array containing the nonzero elements of the sparse matrix <i>A</i>.</param>
		/// <param name="aRows">Array containing the row indexes in <i>A</i>.</param>
		/// <param name="aPointerB">Array containing the start within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="aPointerE">Array containing the end within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="b">m x <i>n</i> matrix containing the right-hand side of the
		/// system of linear equations.</param>
		/// <param name="c">m x <i>n</i> matrix containing the solution of the
		/// equation.</param>
		/// <remarks>
		/// This method solves the system of linear equations
		/// <blockquote>
		/// α<sup>transA</sup>(<i>A</i>) <i>X</i> = <i>B</i>
		/// </blockquote>
		/// where α is a scalar, transA(<i>A</i>) = <i>A</i> or <i>A</i>',
		/// <i>A</i> is a square triangular matrix
		/// and <i>X</i> and <i>B</i> are m x <i>n</i> matrices.
		/// <para>For more information on the conventions used, see the
		/// <conreflink conceptualTopic="LinearAlgebraConventions" displayText="LinearAlgebraConventions" /> topic.</para>
		/// </remarks>
		public override void TriangularSolve(TransposeOperation transA, int m, int n, Complex<T> alpha,
			MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<Complex<T>> b, Array2D<Complex<T>> c)
		{
			// Each right-hand side is solved independently as one column of b into the matching
			// column of c. With n zero nothing happens. The single-vector overload copies b into c
			// unless they are the same view.
			for (int i = 0; i < n; i++)
			{
				TriangularSolve(transA, m, alpha, structure, storedTriangle, matrixDiagonal, a,
					aRows, aPointerB, aPointerE, b.Column(i), c.Column(i));
			}
		}

		/// <summary>
		/// Solves a triangular system of equations with multiple right-hand sides.
		/// </summary>
		/// <param name="transA">Specifies if system given by matrix <i>A</i>
		/// or <i>A'</i> must be solved.</param>
		/// <param name="m">The order of the triangular sparse matrix
		/// <i>A</i>. <i>m</i> &gt;=0.</param>
		/// <param name="n">Columns in <i>b</i> and <i>c</i>; the number
		/// of right-hand sides.</param>
		/// <param name="alpha">Factor by which <i>Y</i> is multiplied.</param>
		/// <param name="structure">The structure flags of the sparse triangular matrix <i>A</i>.</param>
		/// <param name="storedTriangle">Identifies if the lower or upper
		/// triangle of the square matrix is to be used.</param>
		/// <param name="matrixDiagonal">Identifies if matrix <i>A</i> contains a diagonal entry in
		/// each row.</param>
		/// <param name="a">Array containing the nonzero elements of the sparse matrix <i>A</i>.</param>
		/// <param name="aRows">Array containing the row indexes in <i>A</i>.</param>
		/// <param name="aPointerB">Array containing the index within <i>aRows</i> of the start of every column in <i>A</i>.</param>
		/// <param name="aPointerE">Array containing the end within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="b">m x <i>n</i> matrix containing the right-hand side of the
		/// system of linear equations.</param>
		/// <param name="c">m x <i>n</i> matrix containing the solution of the
		/// equation.</param>
		/// <remarks>
		/// This method solves the system of linear equations
		/// <blockquote>
		/// α<sup>transA</sup>(<i>A</i>) <i>X</i> = <i>B</i>
		/// </blockquote>
		/// where α is a scalar, transA(<i>A</i>) = <i>A</i> or <i>A</i>',
		/// <i>A</i> is a square triangular matrix
		/// and <i>X</i> and <i>B</i> are m x <i>n</i> matrices.
		/// <para>For more information on the conventions used, see the
		/// <conreflink conceptualTopic="LinearAlgebraConventions" displayText="LinearAlgebraConventions" /> topic.</para>
		/// </remarks>
		public override void TriangularSolve(TransposeOperation transA, int m, int n, T alpha, 
			MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, 
			int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<T> b, Array2D<T> c)
		{
			// Same column-by-column decomposition as the complex overload. The optimized provider,
			// when set, is reached through the single-vector call for each column.
			for (int i = 0; i < n; i++)
			{
				TriangularSolve(transA, m, alpha, structure, storedTriangle, matrixDiagonal, a,
					aRows, aPointerB, aPointerE, b.Column(i), c.Column(i));
			}
		}
		#endregion
		#region MultiplyAndAddInPlace Generic

		/// <summary>
		/// Multiplies a sparse matrix with a dense vector and
		/// adds the result to another dense vector.
		/// </summary>
		/// <param name="transA">Specifies if the left matrix is to be transposed
		/// or conjugate transposed.</param>
		/// <param name="m">The number of rows in the left matrix.</param>
		/// <param name="k">The number of columns in the left matrix, which is
		/// the same as the number of elements in the right vector.</param>
		/// <param name="alpha">The factor for the left matrix.</param>
		/// <param name="structure">Represents the structure properties of
		/// the left matrix.</param>
		/// <param name="storedTriangle">Identifies if this matrix contains the lower triangle,
		/// or the upper triangle of the full matrix.</param>
		/// <param name="matrixDiagonal">Identifies if the diagonal of the sparse matrix contains
		/// any explicitly represented elements.</param>
		/// <param name="a">Array containing the nonzero elements of the left matrix.
		/// </param>
		/// <param name="aRows">Array containing the row indexes of the left matrix.
		/// </param>
		/// <param name="aPointerB">Array containing the index of the start of each column of the left matrix.
		/// </param>
		/// <param name="aPointerE">Array containing the index beyond the last element of each column of
		/// the left matrix.</param>
		/// <param name="x">The vector that is to be multiplied.</param>
		/// <param name="beta">The factor for the right vector.</param>
		/// <param name="y">The vector to which the result is to be added.</param>
		/// <remarks>
		/// This method performs the matrix-vector operation
		/// <blockquote>
		/// <i>y</i> := α <i>A</i> *<i>x</i> + β <i>y</i>
		/// </blockquote>
		/// where
		/// α and β are scalars,
		/// <i>A</i> is the sparse matrix,
		/// <i>x</i> and <i>y</i> are vectors:
		/// <list type="bullet">
		/// <item><i>x</i> is a vector of length <i>k</i>.</item>
		/// <item><i>y</i> is a vector of length <i>m</i>.</item>
		/// </list>
		/// <para>
		/// For more information on the BLAS naming conventions used, see
		/// the <conreflink conceptualTopic="LinearAlgebraConventions" displayText="LinearAlgebra Conventions" /> topic.
		/// </para>
		/// </remarks>
		public override void MultiplyAndAddInPlace(TransposeOperation transA, int m, int k, Complex<T> alpha,
			MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y)
		{
			if (a == null)
				throw new ArgumentNullException("a");
			if (aRows == null)
				throw new ArgumentNullException("aRows");
			if (aPointerB == null)
				throw new ArgumentNullException("aPointerB");
			if (aPointerE == null)
				throw new ArgumentNullException("aPointerE");
			if (x == null)
				throw new ArgumentNullException("x");
			if (y == null)
				throw new ArgumentNullException("y");

			// The optimized provider receives the call before the empty-size and zero-alpha
			// shortcuts, but after the null checks.
			if (_Optimized != null)
			{
				_Optimized.MultiplyAndAddInPlace(transA, m, k, alpha, structure, storedTriangle, matrixDiagonal,
					a, aRows, aPointerB, aPointerE, x, beta, y);
			}
			else
			{
				if( m ==  0 || k == 0 )
					return;		// Nothing to do.
				// Test for zero factor of left matrix.
				if (alpha.IsZero)
				{
					// beta zero stores zeros rather than scaling, so existing contents of y do not
					// affect the result.
					if (beta.IsZero)
					{
						for (int i = 0; i < m; i++)
							y[i] = Operations<Complex<T>>.Zero;
					}
					else if (!Operations<Complex<T>>.IsOne(beta))
					{
						for (int i = 0; i < m; i++)
							y[i] *= beta;
					}
					return;
				}
				switch (structure)
				{
					case MatrixStructure.Diagonal:
						if (matrixDiagonal == MatrixDiagonal.UnitDiagonal)
						{
							// Unit diagonal: y[i] = beta * y[i] + alpha * x[i] for the first k
							// entries only.
							for (int i = 0; i < k; i++)
								y[i] = beta * y[i] + alpha * x[i];
						}
						else
						{
							for (int i = 0; i < k; i++)
							{
								// y[i] is scaled even when column i has no stored diagonal entry,
								// so every one of the first k entries reflects beta.
								y[i] = beta * y[i];
								int j;
								if (SortedIndexSearch.TryFindIndex(aRows, aPointerB[i], aPointerE[i] - aPointerB[i], i, out j))
									y[i] += alpha * a[j] * x[i];
							}
						}
						break;
					case MatrixStructure.Dense:
						MultiplyGeneral(transA, m, k, alpha, a, aRows, aPointerB, aPointerE, x, beta, y);
						break;
					case MatrixStructure.Symmetric:
					case MatrixStructure.Triangular:
						if (storedTriangle == MatrixTriangle.Upper)
							MultiplyUpperTriangular(transA, m, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, beta, y);
						else
							MultiplyLowerTriangular(transA, m, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, beta, y);
						break;
					case MatrixStructure.Tridiagonal:
					case MatrixStructure.HermiteanTridiagonal:
						if (storedTriangle == MatrixTriangle.Upper)
							MultiplySymmetricUpper(m, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, beta, y);
						else
							MultiplySymmetricLower(m, k, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, beta, y);
						break;
					default:
						throw new NotSupportedException();
				}
			}
		}

		private void MultiplyGeneral(TransposeOperation transA, int m, int k, Complex<T> alpha,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y)
		{
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				// This algorithm uses a sparse axpy for each element in
				// the right vector.
				// First scale the result vector elements.
				if (beta.IsZero)
				{
					for (int i = 0; i < m; i++)
						y[i] = Operations<Complex<T>>.Zero;
				}
				else if (!Operations<Complex<T>>.IsOne(beta))
				{
					for (int i = 0; i < m; i++)
						y[i] *= beta;
				}

				if (alpha.IsZero)
					return;		// Only scaling of y was needed.
				for (int i = 0; i < k; i++)
				{
					// alpha times x[i] is formed once, then scattered down column i by row index.
					Complex<T> temp = alpha * x[i];
					for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						y[aRows[j]] += a[j] * temp;
				}

			}
			else
			{
				// With alpha zero only the first k entries of y are scaled by beta. For a
				// transposed A, y has k entries.
				if (alpha.IsZero)
				{
					for (int i = 0; i < k; i++)
						y[i] *= beta;
					return;
				}
				// Compute the dot product of each column with x.
				for (int i = 0; i < k; i++)
				{
					Complex<T> temp = Operations<Complex<T>>.Zero;
					for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						temp += a[j] * x[aRows[j]];
					// beta scaling and the dot product are combined per element, so y is not
					// scaled in a separate pass in this branch.
					y[i] = beta * y[i] + alpha * temp;
				}
			}
		}

		private void MultiplyUpperTriangular(TransposeOperation transA, int m, int k, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y)
		{
			// Scale first.
			if (beta.IsZero)
			{
				for (int i = 0; i < m; i++)
					y[i] = Operations<Complex<T>>.Zero;
			}
			else if (!Operations<Complex<T>>.IsOne(beta))
			{
				for (int i = 0; i < m; i++)
					y[i] *= beta;
			}

			if (alpha.IsZero)
				return;

			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						{
							int rowindex = aRows[j];
							if (rowindex > i)
								break;
							y[rowindex] += a[j] * alpha * x[i];
						}
					}
				}
				else
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						{
							int rowindex = aRows[j];
							if (rowindex >= i)
								break;
							y[rowindex] += a[j] * alpha * x[i];
						}
						// The unit diagonal contributes alpha * x[i] for each column after its
						// off-diagonal entries.
						y[i] += alpha * x[i];
					}
				}
			}
			else
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						{
							int rowindex = aRows[j];
							if (rowindex > i)
								break;
							y[i] += a[j] * alpha * x[rowindex];
						}
					}
				}
				else
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerB[i]; j < aPointerE[i]; j++)
						{
							int rowindex = aRows[j];
							if (rowindex >= i)
								break;
							y[i] += a[j] * alpha * x[rowindex];
						}
						y[i] += alpha * x[i];
					}
				}
			}
		}

		private void MultiplyLowerTriangular(TransposeOperation transA, int m, int k, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y)
		{
			// Scale first.
			if (beta.IsZero)
			{
				for (int i = 0; i < m; i++)
					y[i] = Operations<Complex<T>>.Zero;
			}
			else if (!Operations<Complex<T>>.IsOne(beta))
			{
				for (int i = 0; i < m; i++)
					y[i] *= beta;
			}

			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
						{
							int rowindex = aRows[j];
							if (rowindex < i)
								break;
							y[rowindex] += a[j] * alpha * x[i];
						}
					}
				}
				else
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
						{
							int rowindex = aRows[j];
							if (rowindex <= i)
								break;
							y[rowindex] += a[j] * alpha * x[i];
						}
						y[i] += alpha * x[i];
					}
				}
			}
			else
			{
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
						{
							int rowindex = aRows[j];
							if (rowindex < i)
								break;
							y[i] += a[j] * alpha * x[rowindex];
						}
					}
				}
				else
				{
					for (int i = 0; i < k; i++)
					{
						for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
						{
							int rowindex = aRows[j];
							if (rowindex <= i)
								break;
							y[i] += a[j] * alpha * x[rowindex];
						}
						y[i] += alpha * x[i];
					}
				}
			}
		}

		private void MultiplySymmetricUpper(int m, int k, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y)
		{
			// Scale first.
			if (beta.IsZero)
			{
				for (int i = 0; i < m; i++)
					y[i] = Operations<Complex<T>>.Zero;
			}
			else if (!Operations<Complex<T>>.IsOne(beta))
			{
				for (int i = 0; i < m; i++)
					y[i] *= beta;
			}

			if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
			{
				for (int i = 0; i < k; i++)
				{
					for (int j = aPointerB[i]; j < aPointerE[i]; j++)
					{
						int rowindex = aRows[j];
						if (rowindex > i)
							break;
						y[rowindex] += a[j] * alpha * x[i];
						// The mirrored term is added only for strictly-upper entries, so the
						// diagonal is counted once.
						if (rowindex < i)
							y[i] += a[j] * alpha * x[rowindex];
					}
				}
			}
			else
			{
				for (int i = 0; i < k; i++)
				{
					for (int j = aPointerB[i]; j < aPointerE[i]; j++)
					{
						int rowindex = aRows[j];
						if (rowindex >= i)
							break;
						y[i] += a[j] * alpha * x[rowindex];
						// Both mirrored positions receive the entry's contribution. The diagonal
						// is added separately below.
						y[rowindex] += a[j] * alpha * x[i];
					}
					y[i] += alpha * x[i];
				}
			}
		}

		private void MultiplySymmetricLower(int m, int k, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y)
		{
			// Scale first.
			if (beta.IsZero)
			{
				for (int i = 0; i < m; i++)
					y[i] = Operations<Complex<T>>.Zero;
			}
			else if (!Operations<Complex<T>>.IsOne(beta))
			{
				for (int i = 0; i < m; i++)
					y[i] *= beta;
			}

			if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
			{
				for (int i = 0; i < k; i++)
				{
					for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
					{
						int rowindex = aRows[j];
						if (rowindex < i)
							break;
						y[rowindex] += a[j] * alpha * x[i];
						// The mirror is skipped on the diagonal to avoid double counting.
						if (rowindex > i)
							y[i] += a[j] * alpha * x[rowindex];
					}
				}
			}
			else
			{
				for (int i = 0; i < k; i++)
				{
					for (int j = aPointerE[i] - 1; j >= aPointerB[i]; j--)
					{
						int rowindex = aRows[j];
						if (rowindex <= i)
							break;
						y[rowindex] += a[j] * alpha * x[i];
						y[i] += a[j] * alpha * x[rowindex];
					}
					y[i] += alpha * x[i];
				}
			}
		}
		#endregion
		#region TriangularSolve Generic

		/// <summary>
		/// Solves a triangular system of equations with one right-hand side.
		/// </summary>
		/// <param name="transA">Specifies if system given by matrix <i>A</i>
		/// or <i>A'</i> must be solved.</param>
		/// <param name="m">The order of the triangular sparse matrix
		/// <i>A</i>. <i>m</i> &gt;=0.</param>
		/// <param name="alpha">Factor by which <b>y</b> is multiplied.</param>
		/// <param name="structure">The structure flags of the sparse triangular matrix <i>A</i>.</param>
		/// <param name="storedTriangle">Identifies if the lower or upper
		/// triangle of the square matrix is to be used.</param>
		/// <param name="matrixDiagonal">Identifies if matrix <i>A</i> contains a diagonal entry in
		/// each row.</param>
		/// <param name="a">Array containing the nonzero elements of the sparse matrix <i>A</i>.</param>
		/// <param name="aRows">Array containing the row indexes in <i>A</i>.</param>
		/// <param name="aPointerB">Array containing the start within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="aPointerE">Array containing the end within <i>aRows</i> for every column in <i>A</i>.</param>
		/// <param name="x">Vector of length <i>n</i> containing the right-hand side of the
		/// system of linear equations.</param>
		/// <param name="y">Vector of length <i>n</i> containing the solution of the
		/// equation.</param>
		/// <remarks>
		/// This method solves the system of linear equations
		/// <blockquote>
		/// α<sup>transA</sup>(<i>A</i>) <i>x</i> = <i>y</i>
		/// </blockquote>
		/// where α is a scalar, transA(<i>A</i>) = <i>A</i> or <i>A</i>',
		/// <i>A</i> is a square triangular matrix
		/// and <i>x</i> and <i>y</i> are vectors of length <i>k</i>.
		/// <para>For more information on the conventions used, see the
		/// <conreflink conceptualTopic="LinearAlgebraConventions" displayText="LinearAlgebraConventions" /> topic.</para>
		/// </remarks>
		public override void TriangularSolve(
			TransposeOperation transA, int m, Complex<T> alpha, MatrixStructure structure,
			MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE,
			ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y)
		{
			if (_Optimized != null)
			{
				_Optimized.TriangularSolve(transA, m, alpha, structure, 
					storedTriangle, matrixDiagonal, a, aRows, aPointerB, aPointerE, x, y);
				return;
			}
			ILinearAlgebraOperations<Complex<T>> lao = CoreImplementations<Complex<T>>.RawLinearAlgebra;
			// The copy happens only when x and y differ as objects or views. The solve then runs
			// in place in y.
			if (x != y || (x.Offset != y.Offset || x.Stride != y.Stride))
			{
				// Copy x to y
				lao.Copy(m, x, y);
			}

			// Contiguous y with zero offset lets the lower-triangle cases run on the raw array
			// y.Values.
			if (y.Offset == 0 && y.Stride == 1)
			{
				if (storedTriangle == MatrixTriangle.Upper)
				{
					SolveUpperContiguous(transA, m, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, y);
					return;
				}
				if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
				{
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
					{
						SolveLowerNonUnit(m, a, aRows, aPointerB, aPointerE, y.Values);
						return;
					}
					SolveLowerUnit(m, a, aRows, aPointerB, aPointerE, y.Values);
					return;
				}
				if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
				{
					SolveLowerTransposedNonUnit(m, a, aRows, aPointerB, aPointerE, y.Values);
					return;
				}
				SolveLowerTransposedUnit(m, a, aRows, aPointerB, aPointerE, y.Values);
				return;
			}
			if (storedTriangle == MatrixTriangle.Upper)
				SolveUpper(transA, m, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, y);
			else
				SolveLower(transA, m, alpha, matrixDiagonal, a, aRows, aPointerB, aPointerE, y);
		}

		private void SolveUpper(TransposeOperation transA, int m, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> y)
		{
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				for (int i = m - 1; i >= 0; i--)
				{
					Complex<T> temp = y[i];
					int rowEnd = aPointerE[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						temp = y[i] = temp / a[--rowEnd];
					while (rowEnd > aPointerB[i])
					{
						rowEnd--;
						int jInd = aRows[rowEnd];
						// Eliminates the solved x[i] from the rows above it, which is why i runs
						// from m - 1 down.
						y[jInd] -= temp * a[rowEnd];
					}
				}
			}
			else
			{
				for (int i = 0; i < m; i++)
				{
					Complex<T> accum = y[i];
					int rowEnd = aPointerE[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						rowEnd--;
					for (int j = rowEnd - 1; j >= aPointerB[i]; j--)
						accum -= y[aRows[j]] * a[j];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						accum /= a[rowEnd];
					y[i] = accum;
				}
			}
		}

		private void SolveLower(TransposeOperation transA, int m, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> y)
		{
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				for (int i = 0; i < m; i++)
				{
					Complex<T> temp = y[i];
					int rowStart = aPointerB[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						temp = y[i] = temp / a[rowStart++];
					while (rowStart < aPointerE[i])
					{
						int jInd = aRows[rowStart];
						y[jInd] -= temp * a[rowStart];
						rowStart++;
					}
				}
			}
			else
			{
				Complex<T> divisor = Operations<Complex<T>>.Zero;
				for (int i = m - 1; i >= 0; i--)
				{
					Complex<T> accum = y[i];
					int rowStart = aPointerB[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						divisor = a[rowStart++];
					for (int j = rowStart; j < aPointerE[i]; j++)
						accum -= y[aRows[j]] * a[j];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						accum /= divisor;
					y[i] = accum;
				}
			}
		}

		private void SolveUpperContiguous(TransposeOperation transA, int m, Complex<T> alpha, MatrixDiagonal matrixDiagonal,
			Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> y)
		{
			if (transA == TransposeOperation.None || transA == TransposeOperation.Conjugate)
			{
				for (int i = m - 1; i >= 0; i--)
				{
					int rowEnd = aPointerE[i];
					Complex<T> temp = y[i];
					// Zero right-hand side entries are skipped. Their solution is zero and they
					// add nothing to other rows.
					if (Operations<Complex<T>>.IsZero(temp))
						continue;
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						y[i] /= a[--rowEnd];
					temp = y[i];
					for (int j = aPointerB[i]; j < rowEnd; j++)
					{
						y[aRows[j]] -= temp * a[j];
					}
				}
			}
			else
			{
				for (int i = 0; i < m; i++)
				{
					Complex<T> accum = y[i];
					int rowEnd = aPointerE[i];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						rowEnd--;
					for (int j = aPointerB[i]; j < rowEnd; j++)
						accum -= y[aRows[j]] * a[j];
					if (matrixDiagonal == MatrixDiagonal.NonUnitDiagonal)
						accum /= a[rowEnd];
					y[i] = accum;
				}
			}
		}

		private void SolveLowerNonUnit(int m, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Complex<T>[] y)
		{
			for (int i = 0; i < m; i++)
			{
				Complex<T> temp = y[i];
				// A zero y[i] leaves x[i] zero and needs no division or column pass.
				if (Operations<Complex<T>>.IsZero(temp))
					continue;
				int rowEnd = aPointerE[i];
				int j = aPointerB[i];
				// temp is divided by the pivot and written back, so the updates below use the
				// solved value.
				y[i] = temp /= a[j++];
				for (; j < rowEnd; j++)
				{
					y[aRows[j]] -= temp * a[j];
				}
			}
		}

		private void SolveLowerUnit(int m, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Complex<T>[] y)
		{
			for (int i = 0; i < m; i++)
			{
				Complex<T> temp = y[i];
				if (temp.IsZero)
					continue;
				for (int rowEnd = aPointerE[i], j = aPointerB[i]; j < rowEnd; j++)
				{
					y[aRows[j]] -= temp * a[j];
				}
			}
		}

		private void SolveLowerTransposedNonUnit(int m, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Complex<T>[] y)
		{
			for (int i = m - 1; i >= 0; i--)
			{
				Complex<T> temp = y[i];
				int rowStart = aPointerB[i];
				// The first stored entry of column i is the pivot. The loop then covers only the
				// entries after it.
				Complex<T> divisor = a[rowStart++];
				for (int j = aPointerE[i]; rowStart < j; rowStart++)
				{
					temp -= y[aRows[rowStart]] * a[rowStart];
				}
				y[i] = temp / divisor;
			}
		}

		private void SolveLowerTransposedUnit(int m, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Complex<T>[] y)
		{
			for (int i = m - 1; i >= 0; i--)
			{
				Complex<T> temp = y[i];
				for (int j = aPointerB[i], rowEnd = aPointerE[i]; j < rowEnd; j++)
				{
					// Every stored entry is treated as off-diagonal because the diagonal is
					// implicitly one.
					temp -= y[aRows[j]] * a[j];
				}
				y[i] = temp;
			}
		}
		#endregion
	}
}
