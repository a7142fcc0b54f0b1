/*
 * Computes norms of triangular or trapezoidal matrices, runs column-pivoted Householder QR steps
 * one column at a time or a block at a time, and forms U·Uᵀ or Lᵀ·L in place from a triangular
 * factor. The two QR routines share caller-owned arrays. pivot records the column permutation, tau
 * receives each reflector scalar, vn1 holds running partial column norms and vn2 the norms at
 * their last exact computation. Both routines swap these arrays together with the columns so they
 * stay aligned. The blocked QR gathers pending updates in F and applies them to the trailing
 * columns after the block. TriangularProductBlocked works through diagonal blocks and calls
 * TriangularProduct on each one, or on the whole matrix when blocking does not pay.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
	#region Documentation

	/// <content>
	/// Contains static helper routines for dense triangular and QR computations.
	/// </content>

	#endregion

	internal partial class Orthogonalization<T>
	{
		#region Public methods

		/// <summary>
		/// Reads only the k-by-l upper or lower trapezoid of A. With a Unit diagonal the diagonal
		/// entries are taken as one and never read. NaN values carry through because every
		/// comparison also accepts a NaN candidate. work is touched only for InfinityNorm, and any
		/// other norm value returns zero.
		/// </summary>
		public static T TriangularNorm (MatrixNorm norm, MatrixTriangle triangle, MatrixDiagonal diagonal, int k, int l, Array2D<T> A, Array1D<T> work)
		{
			T one = Operations<T>.One;
			T zero = Operations<T>.Zero;
			bool useUnitDiagonal = false;
			int i = 0;
			int j = 0;
			T scale = Operations<T>.Zero;
			T sum = Operations<T>.Zero;
			T result = Operations<T>.Zero;
			T col;

			// An empty matrix has norm zero whatever norm is requested.
			if (Math.Min (k, l) == 0)
				result = zero;
			else if (norm == MatrixNorm.MaxAbsNorm) {
				if (diagonal == MatrixDiagonal.Unit) {
					// Once min(k, l) > 0 at least one implied unit diagonal entry exists, so the
					// maximum starts at one and only the strictly off-diagonal entries are
					// scanned.
					result = one;
					if (triangle == MatrixTriangle.Upper)
						for (j = 0; j < l; j++) {
							var a = A.Column (j);
							// The strict upper part of column j is rows 0..min(k, j)-1. For
							// example, with k = 2 and j = 3 only rows 0 and 1 are scanned, because
							// the trapezoid has just two rows.
							for (i = 0; i < Math.Min (k, j); i++) {
								col = Operations<T>.Abs.Invoke (a[i]);
								if (Operations<T>.LessThan (result, col) || IsNaN (col))
									result = col;
							}
						}
					else
						for (j = 0; j < l; j++) {
							var a = A.Column (j);
							for (i = j + 1; i < k; i++) {
								col = Operations<T>.Abs.Invoke (a[i]);
								if (Operations<T>.LessThan (result, col) || IsNaN (col))
									result = col;
							}
						}
				} else {
					result = zero;
					if (triangle == MatrixTriangle.Upper)
						for (j = 0; j < l; j++) {
							var a = A.Column (j);
							// The bound j + 1 includes the diagonal entry, which is real here.
							for (i = 0; i < Math.Min (k, j + 1); i++) {
								col = Operations<T>.Abs.Invoke (a[i]);
								if (Operations<T>.LessThan (result, col) || IsNaN (col))
									result = col;
							}
						}
					else
						for (j = 0; j < l; j++) {
							var a = A.Column (j);
							for (i = j; i < k; i++) {
								col = Operations<T>.Abs.Invoke (a[i]);
								if (Operations<T>.LessThan (result, col) || IsNaN (col))
									result = col;
							}
						}
				}
			} else if (norm == MatrixNorm.OneNorm) {
				result = zero;
				useUnitDiagonal = diagonal == MatrixDiagonal.Unit;
				if (triangle == MatrixTriangle.Upper)
					for (j = 0; j < l; j++) {
						var a = A.Column (j);
						// Column j has a diagonal entry only when j < k. A column past that point
						// is a full stored column of k entries and is summed in the else branch;
						// for k = 2, l = 4, j = 3 this gives |a0| + |a1|.
						if (useUnitDiagonal && j < k) {
							sum = one;
							for (i = 0; i < j; i++)
								sum = Operations<T>.Add (sum, Operations<T>.Abs.Invoke (a[i]));
						} else {
							sum = zero;
							for (i = 0; i < Math.Min (k, j + 1); i++)
								sum = Operations<T>.Add (sum, Operations<T>.Abs.Invoke (a[i]));
						}
						if (Operations<T>.LessThan (result, sum) || IsNaN (sum))
							result = sum;
					}
				else
					for (j = 0; j < l; j++) {
						var a = A.Column (j);
						// Each column sum starts at one for the implied diagonal, then adds the
						// entries strictly below it.
						if (useUnitDiagonal) {
							sum = one;
							for (i = j + 1; i < k; i++)
								sum = Operations<T>.Add (sum, Operations<T>.Abs.Invoke (a[i]));
						} else {
							sum = zero;
							for (i = j; i < k; i++)
								sum = Operations<T>.Add (sum, Operations<T>.Abs.Invoke (a[i]));
						}
						if (Operations<T>.LessThan (result, sum) || IsNaN (sum))
							result = sum;
					}
			} else if (norm == MatrixNorm.InfinityNorm) {
				if (triangle == MatrixTriangle.Upper) {
					if (diagonal == MatrixDiagonal.Unit) {
						// Row sums build up in work[0..k-1], and the largest is picked after the
						// branches.
						VectorOperations.SetValue<T> (k, one, work);
						for (j = 0; j < l; j++) {
							var a = A.Column (j);
							for (i = 0; i < Math.Min (k, j); i++)
								work[i] = Operations<T>.Add (work[i], Operations<T>.Abs.Invoke (a[i]));
						}
					} else {
						VectorOperations.SetValue<T> (k, zero, work);
						for (j = 0; j < l; j++) {
							var a = A.Column (j);
							for (i = 0; i < Math.Min (k, j + 1); i++)
								work[i] = Operations<T>.Add (work[i], Operations<T>.Abs.Invoke (a[i]));
						}
					}
				} else if (diagonal == MatrixDiagonal.Unit) {
					// Only the first l rows hold a diagonal entry, so only those rows start at
					// one. k - l is passed as a count for the remaining rows.
					VectorOperations.SetValue<T> (l, one, work);
					VectorOperations.SetValue<T> (k - l, zero, work.From (l));
					for (j = 0; j < l; j++) {
						var a = A.Column (j);
						for (i = j + 1; i < k; i++)
							work[i] = Operations<T>.Add (work[i], Operations<T>.Abs.Invoke (a[i]));
					}
				} else {
					VectorOperations.SetValue<T> (k, zero, work);
					for (j = 0; j < l; j++) {
						var a = A.Column (j);
						for (i = j; i < k; i++)
							work[i] = Operations<T>.Add (work[i], Operations<T>.Abs.Invoke (a[i]));
					}
				}

				result = zero;
				for (i = 0; i < k; i++) {
					sum = work[i];
					if (Operations<T>.LessThan (result, sum) || IsNaN (sum))
						result = sum;
				}
			} else if (norm == MatrixNorm.FrobeniusNorm) {
				if (triangle == MatrixTriangle.Upper) {
					if (diagonal == MatrixDiagonal.Unit) {
						scale = one;
						// scale and sum pass through SumOfSquares for every column and are
						// combined at the end as scale·√sum. Starting from scale = 1 and sum =
						// min(k, l) counts the implied unit diagonal, so a 3×3 unit triangle with
						// zero off-diagonal entries gives √3. Column 0 has no strict upper
						// entries, so the loop starts at 1.
						sum = Operations<T>.FromInt32 (Math.Min (k, l));
						for (j = 1; j < l; j++)
							SumOfSquares (Math.Min (k, j), A.Column (j), ref scale, ref sum);
					} else {
						// scale = 0 with sum = 1 is the empty start, so only real entries
						// contribute.
						scale = zero;
						sum = one;
						for (j = 0; j < l; j++)
							SumOfSquares (Math.Min (k, j + 1), A.Column (j), ref scale, ref sum);
					}
				} else if (diagonal == MatrixDiagonal.Unit) {
					scale = one;
					sum = Operations<T>.FromInt32 (Math.Min (k, l));
					// The strict lower part of column j starts at row j + 1. Clamping the start
					// with min keeps the view inside the matrix when k - j - 1 is zero or negative
					// for the last columns.
					for (j = 0; j < l; j++)
						SumOfSquares (k - j - 1, A.ColumnFrom (Math.Min (k, j + 2) - 1, j), ref scale, ref sum);
				} else {
					scale = zero;
					sum = one;
					for (j = 0; j < l; j++)
						SumOfSquares (k - j, A.ColumnFrom (j, j), ref scale, ref sum);
				}
				result = Operations<T>.Multiply (scale, Operations<T>.Sqrt.Invoke (sum));
			}

			return result;
		}

		/// <summary>
		/// Factors min(row - offset, col) columns. Column i is reduced at row offset + i, and every
		/// row of a is moved by pivoting.
		/// </summary>
		public static void QrPivotFactor (int row, int col, int offset, Array2D<T> a, Array1D<int> pivot, Array1D<T> tau, Array1D<T> vn1, Array1D<T> vn2, Array1D<T> work)
		{
			LinearAlgebraOperations<T> linearAlgebra = CoreImplementations<T>.LinearAlgebra;
			T zero = Operations<T>.Zero;
			T one = Operations<T>.One;
			int i = 0;
			int index = 0;
			int column = 0;
			int max = 0;
			int factoringColumn = 0;
			int pivotColumn = 0;
			T aii = Operations<T>.Zero;
			T temp = Operations<T>.Zero;
			T tol3z = Operations<T>.Zero;

			max = Math.Min (row - offset, col);
			// √ε is the point below which a downdated norm is taken to have lost too much
			// accuracy.
			tol3z = Operations<T>.Sqrt.Invoke (MachineParameter ("Epsilon"));

			// Main loop
			for (i = 0; i < max; i++) {
				factoringColumn = offset + i;

				// column with the largest norm
				pivotColumn = i + linearAlgebra.AbsoluteMaxIndex (col - i, vn1.From (i));

				if (pivotColumn != i) {
					// pivot columns i and pivotColumn
					linearAlgebra.Swap (row, a.Column (pivotColumn), a.Column (i));
					// pivot is swapped so it keeps tracking which original column sits at each
					// position.
					index = pivot[pivotColumn];
					pivot[pivotColumn] = pivot[i];
					pivot[i] = index;

					// update norms
					vn1[pivotColumn] = vn1[i];
					// The norms are only copied, not swapped, because slot i is never read again:
					// later steps search from i + 1.
					vn2[pivotColumn] = vn2[i];
				}

				// calculate Householder transformation
				if (factoringColumn + 1 < row) {
					// The reflector annihilates the entries below factoringColumn. On the last row
					// it has length one.
					int count = row - factoringColumn;
					ReflectorGeneration (count, ref a.Values[a.GetIndex (factoringColumn, i)], a.ColumnFrom (factoringColumn + 1, i), out tau.Values[tau.GetIndex (i)]);
				} else {
					int count = 1;
					ReflectorGeneration (count, ref a.Values[a.GetIndex (row - 1, i)], a.ColumnFrom (row - 1, i), out tau.Values[tau.GetIndex (i)]);
				}

				if (i + 1 < col) {
					// apply the transformation to the remaining columns
					aii = a[factoringColumn, i];
					// The diagonal is set to one for a moment so the column can serve as the
					// reflector vector with its implied leading one. It is restored right after
					// the reflector is applied.
					a[factoringColumn, i] = one;
					// Applies H from the left to rows factoringColumn and below of every column to
					// the right of i.
					ReflectorApply (MatrixOperationSide.Left, row - factoringColumn, col - i - 1, a.ColumnFrom (factoringColumn, i), tau[i], a.From (factoringColumn, i + 1), work.From (0));
					a[factoringColumn, i] = aii;
				}

				for (column = i + 1; column < col; column++) {
					// Downdates each norm for the row just eliminated: new = old·√(1 −
					// (|a|/old)²). With vn1 = 5 and |a| = 3, temp = 0.64 and the new norm is 4.
					// Clamping at zero absorbs rounding.
					if (Operations<T>.NotEqualTo (vn1[column], zero)) {
						// NOTE: The following 4 lines follow from the analysis in
						//           Lapack Working Note 176.

						temp = Operations<T>.Subtract (one, Math<T>.Pow (Operations<T>.Divide (Operations<T>.Abs.Invoke (a[factoringColumn, column]), vn1[column]), 2));
						temp = Math<T>.Max (temp, zero);

						// If the norm has shrunk too far relative to vn2, the last exact value, it
						// is recomputed from the rows below and vn2 is reset to match.
						if (Operations<T>.LessThanOrEqual (Operations<T>.Multiply (temp, Math<T>.Pow (Operations<T>.Divide (vn1[column], vn2[column]), 2)), tol3z)) {
							// recompute the norm
							if (factoringColumn + 1 < row) {
								vn1[column] = linearAlgebra.TwoNorm (row - factoringColumn - 1, a.ColumnFrom (factoringColumn + 1, column));
								vn2[column] = vn1[column];
							} else {
								// With no rows below, the partial norm is exactly zero.
								vn1[column] = zero;
								vn2[column] = zero;
							}
						} else
							vn1[column] = Operations<T>.Multiply (vn1[column], Operations<T>.Sqrt.Invoke (temp));
					}
				}
			}
		}

		/// <summary>
		/// Factors up to blockSize columns but stops early once any norm needs recomputing. The row
		/// updates of the trailing columns are held in F, and factoredCount tells the caller how
		/// many columns were done.
		/// </summary>
		public static void QrPivotFactorBlock (int rowCount, int columnCount, int offset, int blockSize, out int factoredCount, Array2D<T> a, Array1D<int> pivot, Array1D<T> tau, Array1D<T> vn1, Array1D<T> vn2, Array1D<T> auxiliary, Array2D<T> f)
		{
			LinearAlgebraOperations<T> linearAlgebra = CoreImplementations<T>.LinearAlgebra;
			T zero = Operations<T>.Zero;
			T one = Operations<T>.One;
			int index = 0;
			int column = 0;
			int step = 0;
			int lastRow = 0;
			int stickyColumn = 0;
			int pivotColumn = 0;
			int currentRow = 0;
			T aik = Operations<T>.Zero;
			T temp = Operations<T>.Zero;
			T tol3z = Operations<T>.Zero;

			lastRow = Math.Min (rowCount, columnCount + offset);
			// stickyColumn = -1 means no column is flagged. Flagged columns form a linked list
			// held in vn2, where each entry stores the previous head plus one.
			stickyColumn = -1;
			step = -1;
			tol3z = Operations<T>.Sqrt.Invoke (MachineParameter ("Epsilon"));

			while (true) {
				if (step + 1 >= blockSize || stickyColumn + 1 != 0)
					break;
				step++;
				currentRow = offset + step;

				// pivot
				pivotColumn = step + linearAlgebra.AbsoluteMaxIndex (columnCount - step, vn1.From (step));
				if (pivotColumn != step) {
					linearAlgebra.Swap (rowCount, a.Column (pivotColumn), a.Column (step));
					// Row j of F belongs to column j, so its first step entries move with the
					// column swap.
					linearAlgebra.Swap (step, f.Row (pivotColumn), f.Row (step));
					index = pivot[pivotColumn];
					pivot[pivotColumn] = pivot[step];
					pivot[step] = index;
					vn1[pivotColumn] = vn1[step];
					vn2[pivotColumn] = vn2[step];
				}

				// apply the previous reflectors to the current column
				if (step + 1 > 1) {
					// Brings column step up to date with the earlier reflectors of this block,
					// which were not yet applied to it.
					linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.None, rowCount - currentRow, step, Operations<T>.Negate (one), a.From (currentRow, 0), f.Row (step), one, a.ColumnFrom (currentRow, step));
				}

				// calculate Householder transformation
				if (currentRow + 1 < rowCount) {
					int count = rowCount - currentRow;
					ReflectorGeneration (count, ref a.Values[a.GetIndex (currentRow, step)], a.ColumnFrom (currentRow + 1, step), out tau.Values[tau.GetIndex (step)]);
				} else {
					int count = 1;
					ReflectorGeneration (count, ref a.Values[a.GetIndex (currentRow, step)], a.ColumnFrom (currentRow, step), out tau.Values[tau.GetIndex (step)]);
				}

				// The diagonal entry is held aside while the column stands for the reflector with
				// a leading one. Row currentRow, updated below, still needs that one.
				aik = a[currentRow, step];
				a[currentRow, step] = one;

				// compute the current column of F
				if (step + 1 < columnCount) {
					// F(step+1:, step) = tau · A(currentRow:, step+1:)ᵀ·v.
					linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.Transpose, rowCount - currentRow, columnCount - step - 1, tau[step], a.From (currentRow, step + 1), a.ColumnFrom (currentRow, step), zero, f.ColumnFrom (step + 1, step));
				}
				// This zeroes entries 0..step, which the product above does not write.
				VectorOperations.SetValue<T> (step + 1, zero, f.Column (step));

				// incremental update of F
				if (step + 1 > 1) {
					// Corrects F's new column for the reflectors already in the block: auxiliary =
					// −tau·Vᵀv, then F(:, step) += F(:, 0:step)·auxiliary.
					linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.Transpose, rowCount - currentRow, step, Operations<T>.Negate (tau[step]), a.From (currentRow, 0), a.ColumnFrom (currentRow, step), zero, auxiliary.From (0));
					linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.None, columnCount, step, one, f.From (0, 0), auxiliary.From (0), one, f.Column (step));
				}

				// update the current row of A
				if (step + 1 < columnCount) {
					// Only row currentRow of the trailing columns is updated now. The lower rows
					// wait for the block update after the loop.
					linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.None, columnCount - step - 1, step + 1, Operations<T>.Negate (one), f.From (step + 1, 0), a.Row (currentRow), one, a.RowFrom (currentRow, step + 1));
				}

				// update partial column norms
				if (currentRow + 1 < lastRow) {
					for (column = step + 1; column < columnCount; column++) {
						if (Operations<T>.NotEqualTo (vn1[column], zero)) {
							// (1 + t)(1 − t) is the same downdate factor 1 − t² used in
							// QrPivotFactor.
							temp = Operations<T>.Divide (Operations<T>.Abs.Invoke (a[currentRow, column]), vn1[column]);
							temp = Math<T>.Max (zero, Operations<T>.Multiply (Operations<T>.Add (one, temp), Operations<T>.Subtract (one, temp)));
							if (Operations<T>.LessThanOrEqual (Operations<T>.Multiply (temp, Math<T>.Pow (Operations<T>.Divide (vn1[column], vn2[column]), 2)), tol3z)) {
								// A column is flagged instead of recomputed, because its lower
								// rows are not current yet. Flagging column 5 and then column 7
								// gives vn2[5] = 0, vn2[7] = 6 and stickyColumn = 7, which also
								// ends the loop.
								vn2[column] = Operations<T>.FromInt32 (stickyColumn + 1);
								stickyColumn = column;
							} else {
								vn1[column] = Operations<T>.Multiply (vn1[column], Operations<T>.Sqrt.Invoke (temp));
							}
						}
					}
				}

				a[currentRow, step] = aik;
			}

			// step is zero-based, so the count is one more than it.
			factoredCount = step + 1;
			currentRow = offset + factoredCount - 1;

			// apply the block reflector to the rest of the matrix
			if (factoredCount < Math.Min (columnCount, rowCount - offset)) {
				// A(currentRow+1:, factoredCount:) −= A(currentRow+1:,
				// 0:factoredCount)·F(factoredCount:, :)ᵀ brings the rows below the block up to
				// date.
				linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.None, TransposeOperation.Transpose, rowCount - currentRow - 1, columnCount - factoredCount, factoredCount, Operations<T>.Negate (one), a.From (currentRow + 1, 0), f.From (factoredCount, 0), one, a.From (currentRow + 1, factoredCount));
			}

			// recompute the norms of the flagged columns
			while (true) {
				if (stickyColumn + 1 <= 0)
					break;
				// Rounds the stored link back to an integer. In the example it walks 7, then 5,
				// then stops at -1.
				index = Fortran.Nint<T> (vn2[stickyColumn]);
				// This runs after the trailing update, so the norm is computed from current
				// values.
				vn1[stickyColumn] = linearAlgebra.TwoNorm (rowCount - currentRow - 1, a.ColumnFrom (currentRow + 1, stickyColumn));
				vn2[stickyColumn] = vn1[stickyColumn];
				stickyColumn = index - 1;
			}
		}

		/// <summary>
		/// Overwrites the upper triangle with U·Uᵀ or the lower with Lᵀ·L. info is the negated
		/// position of the first bad argument: -1 for triangle, -2 for order, -4 for leading
		/// dimension.
		/// </summary>
		public static void TriangularProduct (MatrixTriangle triangle, int order, Array2D<T> a, out int info)
		{
			info = 0;
			LinearAlgebraOperations<T> linearAlgebra = CoreImplementations<T>.LinearAlgebra;
			T one = Operations<T>.One;
			bool upper = false;
			int i = 0;
			T aii = Operations<T>.Zero;

			int lda = a.LeadingDimension;

			upper = triangle == MatrixTriangle.Upper;
			if (!upper && triangle != MatrixTriangle.Lower)
				info = -1;
			else if (order < 0)
				info = -2;
			else if (lda < Math.Max (1, order))
				info = -4;
			if (info != 0) {
				ManagedLapack.ReportError ("DLAUU2", -info);
				return;
			}
			if (order == 0)
				return;
			if (upper)
				for (i = 0; i < order; i++) {
					// aii is saved first because the diagonal is overwritten with the squared norm
					// of row i from the diagonal onward.
					aii = a[i, i];
					if (i + 1 < order) {
						a[i, i] = linearAlgebra.DotProduct (order - i, a.RowFrom (i, i), a.RowFrom (i, i));
						// a(0:i, i) = aii·a(0:i, i) + A(0:i, i+1:)·a(i, i+1:)ᵀ. This reads columns
						// to the right, which are only rewritten in later iterations, so the
						// ascending order is required.
						linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.None, i, order - i - 1, one, a.From (0, i + 1), a.RowFrom (i, i + 1), aii, a.Column (i));
					} else
						linearAlgebra.MultiplyInPlace (i + 1, aii, a.Column (i));
				}
			else
				for (i = 0; i < order; i++) {
					aii = a[i, i];
					if (i + 1 < order) {
						// The lower case mirrors the upper one: row i left of the diagonal gains
						// the columns below, using entries later steps have not changed.
						a[i, i] = linearAlgebra.DotProduct (order - i, a.ColumnFrom (i, i), a.ColumnFrom (i, i));
						linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.Transpose, order - i - 1, i, one, a.From (i + 1, 0), a.ColumnFrom (i + 1, i), aii, a.Row (i));
					} else
						linearAlgebra.MultiplyInPlace (i + 1, aii, a.Row (i));
				}
		}

		public static void TriangularProductBlocked (MatrixTriangle triangle, int order, Array2D<T> a, out int info)
		{
			info = 0;
			LinearAlgebraOperations<T> linearAlgebra = CoreImplementations<T>.LinearAlgebra;
			T one = Operations<T>.One;
			bool upper = false;
			int i = 0;
			int ib = 0;
			int blockSize = 0;

			int lda = a.LeadingDimension;

			upper = triangle == MatrixTriangle.Upper;

			if (!upper && triangle != MatrixTriangle.Lower)
				info = -1;
			else if (order < 0)
				info = -2;
			else if (lda < Math.Max (1, order))
				info = -4;
			if (info != 0) {
				ManagedLapack.ReportError ("DLAUUM", -info);
				return;
			}
			if (order == 0)
				return;
			// A block size of 1 or less, or one covering the whole order, falls back to the
			// unblocked routine.
			blockSize = EnvironmentParameter (1, "DLAUUM", ManagedLapack.Encode (triangle).ToString (), order, -1, -1, -1);
			if (blockSize <= 1 || blockSize >= order) {
				TriangularProduct (triangle, order, a, out info);
				return;
			}
			if (upper)
				for (i = 0; blockSize > 0 ? i <= order - 1 : i >= order - 1; i += blockSize) {
					ib = Math.Min (blockSize, order - i);
					// Scales the columns above the diagonal block by its transpose, then forms the
					// block's own product. The off-block panel and a rank update then add the
					// contributions of the columns to the right.
					linearAlgebra.TriangularMultiplyInPlace (MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.Transpose, MatrixDiagonal.NonUnit, i, ib, one, a.From (i, i), a.From (0, i));
					TriangularProduct (MatrixTriangle.Upper, ib, a.From (i, i), out info);
					if (i + ib < order) {
						linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.None, TransposeOperation.Transpose, i, ib, order - i - ib, one, a.From (0, i + ib), a.From (i, i + ib), one, a.From (0, i));
						linearAlgebra.SymmetricRankUpdate (MatrixTriangle.Upper, TransposeOperation.None, ib, order - i - ib, one, a.From (i, i + ib), one, a.From (i, i));
					}
				}
			else
				for (i = 0; blockSize > 0 ? i <= order - 1 : i >= order - 1; i += blockSize) {
					ib = Math.Min (blockSize, order - i);
					// The lower case mirrors the upper one: block rows left of the diagonal are
					// multiplied by the block's transpose, then the rows below add their share.
					linearAlgebra.TriangularMultiplyInPlace (MatrixOperationSide.Left, MatrixTriangle.Lower, TransposeOperation.Transpose, MatrixDiagonal.NonUnit, ib, i, one, a.From (i, i), a.From (i, 0));
					TriangularProduct (MatrixTriangle.Lower, ib, a.From (i, i), out info);
					if (i + ib < order) {
						linearAlgebra.MultiplyAndAddInPlace (TransposeOperation.Transpose, TransposeOperation.None, ib, i, order - i - ib, one, a.From (i + ib, i), a.From (i + ib, 0), one, a.From (i, 0));
						linearAlgebra.SymmetricRankUpdate (MatrixTriangle.Lower, TransposeOperation.Transpose, ib, order - i - ib, one, a.From (i + ib, i), one, a.From (i, i));
					}
				}
		}

		#endregion
	}
}
