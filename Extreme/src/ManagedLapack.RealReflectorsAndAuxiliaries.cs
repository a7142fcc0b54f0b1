/*
 * Real-valued LAPACK-style kernels for the generic element type A: a triangular solver with
 * overflow scaling, NaN tests, scans for the last non-zero row or column, building and applying
 * elementary reflectors, an overflow-resistant hypotenuse, and a matrix copy. Dlarfg builds a
 * reflector and calls Dlapy2 to form its norm. Dlarf applies a reflector and calls Iladlc or
 * Iladlr so it only touches the part of c that can change. Dlatrs fills columnNorms and derives a
 * growth bound from them, then picks either one plain triangular solve or a column-by-column loop
 * that rescales x as it goes. Routines that change data do so in place on the caller's arrays, and
 * nothing is kept between calls.
 */
namespace Extreme
{
	using Collections;
	using Mathematics;
	using Mathematics.LinearAlgebra.Implementation;

	internal partial class ManagedLapack<A>
	{
		// DLATRS = Solution of a Triangular System of Equations
		//
		// Solves one of the triangular systems
		//
		//    A *x = s*b,  or  A**T *x = s*b
		//
		// with scaling to prevent overflow.  Here A is an upper or lower
		// triangular matrix, A**T denotes the transpose of A, x and b are
		// n-element vectors, and s is a scaling factor, usually less than
		// or equal to 1, chosen so that the components of x will be less than
		// the overflow threshold.  If the unscaled problem will not cause
		// overflow, the Level 2 BLAS routine DTRSV is called.  If the matrix A
		// is singular (A(j,j) = 0 for some j), then s is set to 0 and a
		// non-trivial solution to A*x = 0 is returned.
		public static void Dlatrs(
			MatrixTriangle triangle,
			TransposeOperation transpose,
			MatrixDiagonal diagonal,
			MatrixNorm normType,
			int n,
			Array2D<A> a,
			Array1D<A> x,
			out A scale,
			Array1D<A> columnNorms,
			out int info)
		{
			// The out parameters are assigned before validation so every early return leaves them
			// defined; scale is still zero on an error return and when n is 0.
			scale = Operations<A>.Zero;
			info = 0;
			LinearAlgebraOperations<A> la = CoreImplementations<A>.LinearAlgebra;
			A zero = Operations<A>.Zero;
			A half = Operations<A>.FromDouble(0.5);
			A one = Operations<A>.One;
			int i = 0;
			int imax = 0;
			int j = 0;
			int jfirst = 0;
			int jinc = 0;
			int jlast = 0;
			A bignum = Operations<A>.Zero;
			A grow = Operations<A>.Zero;
			A rec = Operations<A>.Zero;
			A smlnum = Operations<A>.Zero;
			A sumj = Operations<A>.Zero;
			A tjj = Operations<A>.Zero;
			A tjjs = Operations<A>.Zero;
			A tmax = Operations<A>.Zero;
			A tscal = Operations<A>.Zero;
			A uscal = Operations<A>.Zero;
			A xbnd = Operations<A>.Zero;
			A xj = Operations<A>.Zero;
			A xmax = Operations<A>.Zero;
			int lda = a.LeadingDimension;

			bool upper = triangle == MatrixTriangle.Upper;
			bool notran = transpose == TransposeOperation.None;
			bool nounit = diagonal == MatrixDiagonal.NonUnitDiagonal;
			// info holds the negated argument position of the first check that fails, and
			// ReportError receives its positive value.
			if (!upper && triangle != MatrixTriangle.Lower) {
				info = -1;
			}
			else if (!notran && transpose != TransposeOperation.Transpose && transpose != TransposeOperation.ConjugateTranspose) {
				info = -2;
			}
			else if (!nounit && diagonal != MatrixDiagonal.UnitDiagonal) {
				info = -3;
			}
			else if (normType != MatrixNorm.OneNorm) {
				info = -4;
			}
			else if (n < 0) {
				info = -5;
			}
			else if (lda < System.Math.Max(1, n)) {
				info = -7;
			}
			if (info != 0) {
				ManagedLapack.ReportError("DLATRS", -info);
				return;
			}
			if (n == 0) {
				return;
			}

			// smlnum is the safe minimum divided by the precision, and bignum is its reciprocal;
			// these two thresholds drive every overflow test below.
			smlnum = Operations<A>.Divide(Dlamch("Safe minimum"), Dlamch("Precision"));
			bignum = Operations<A>.Divide(one, smlnum);
			scale = one;

			// Compute the 1-norm of each column, not counting the diagonal.
			if (normType == MatrixNorm.OneNorm) {
				if (upper) {
					for (j = 0; j < n; j++) {
						// In the upper case the off-diagonal part of column j is rows 0..j-1, so
						// column 0 gets a norm over zero entries; in the lower case it is rows
						// j+1..n-1, so the last column has nothing and is set to zero after the
						// loop.
						columnNorms[j] = la.OneNorm(j, a.Column(j));
					}
				}
				else {
					for (j = 0; j <= n - 2; j++) {
						columnNorms[j] = la.OneNorm(n - j - 1, a.ColumnFrom(j + 1, j));
					}
					columnNorms[n - 1] = zero;
				}
			}

			// Scale the column norms if the largest one could overflow.
			imax = la.AbsoluteMaxIndex(n, columnNorms);
			// If the largest norm tmax exceeds bignum, tscal = 1/(smlnum*tmax) rescales it to
			// exactly 1/smlnum = bignum, and every other norm shrinks by the same factor.
			tmax = columnNorms[imax];
			if (Operations<A>.LessThanOrEqual(tmax, bignum)) {
				tscal = one;
			}
			else {
				tscal = Operations<A>.Divide(one, Operations<A>.Multiply(smlnum, tmax));
				la.MultiplyInPlace(n, tscal, columnNorms);
			}

			// Compute a bound on the computed solution vector.
			j = la.AbsoluteMaxIndex(n, x);
			// xmax starts as the largest |b_i| and bounds the current entries of x throughout the
			// solve.
			xmax = Operations<A>.Abs(x[j]);
			xbnd = xmax;
			if (notran) {
				if (upper) {
					// jfirst and jlast are 1-based, and the loops subtract 1; A*x with upper A
					// runs from the last row back, lower runs forward, and the transpose cases
					// reverse this.
					jfirst = n;
					jlast = 1;
					jinc = -1;
				}
				else {
					jfirst = 1;
					jlast = n;
					jinc = 1;
				}
				if (Operations<A>.NotEqualTo(tscal, one)) {
					// Once the norms have been rescaled, grow is forced to zero so the scaled
					// column loop is always used.
					grow = zero;
				}
				else if (nounit) {
					// Each step multiplies grow by tjj/(tjj+cnorm[j]), bounding how large the next
					// solved entry can become. For example, with max|b|=2, grow starts at 0.5, and
					// a column with tjj=1 and cnorm=1 halves it to 0.25.
					grow = Operations<A>.Divide(one, Math<A>.Max(xbnd, smlnum));
					xbnd = grow;
					bool underflow = false;
					for (j = jfirst - 1; jinc > 0 ? j <= jlast - 1 : j >= jlast - 1; j += jinc) {
						if (Operations<A>.LessThanOrEqual(grow, smlnum)) {
							underflow = true;
							break;
						}
						tjj = Operations<A>.Abs(a[j, j]);
						xbnd = Math<A>.Min(xbnd, Operations<A>.Multiply(Math<A>.Min(one, tjj), grow));
						if (Operations<A>.GreaterThanOrEqual(Operations<A>.Add(tjj, columnNorms[j]), smlnum)) {
							grow = Operations<A>.Multiply(grow, Operations<A>.Divide(tjj, Operations<A>.Add(tjj, columnNorms[j])));
						}
						else {
							grow = zero;
						}
					}
					// Only a loop that runs to the end replaces grow by xbnd, the tighter bound
					// that also accounts for dividing by each diagonal.
					if (!underflow) {
						grow = xbnd;
					}
				}
				else {
					// With a unit diagonal there is no division, so each column only adds growth
					// 1+cnorm[j], and the start is capped at 1.
					grow = Math<A>.Min(one, Operations<A>.Divide(one, Math<A>.Max(xbnd, smlnum)));
					for (j = jfirst - 1; jinc > 0 ? j <= jlast - 1 : j >= jlast - 1; j += jinc) {
						if (Operations<A>.LessThanOrEqual(grow, smlnum)) {
							break;
						}
						grow = Operations<A>.Multiply(grow, Operations<A>.Divide(one, Operations<A>.Add(one, columnNorms[j])));
					}
				}
			}
			else {
				if (upper) {
					jfirst = 1;
					jlast = n;
					jinc = 1;
				}
				else {
					jfirst = n;
					jlast = 1;
					jinc = -1;
				}
				if (Operations<A>.NotEqualTo(tscal, one)) {
					grow = zero;
				}
				else if (nounit) {
					grow = Operations<A>.Divide(one, Math<A>.Max(xbnd, smlnum));
					xbnd = grow;
					bool underflow = false;
					for (j = jfirst - 1; jinc > 0 ? j <= jlast - 1 : j >= jlast - 1; j += jinc) {
						if (Operations<A>.LessThanOrEqual(grow, smlnum)) {
							underflow = true;
							break;
						}
						xj = Operations<A>.Add(one, columnNorms[j]);
						// In the transposed solve, entry j is formed from a dot product bounded by
						// xbnd*(1+cnorm[j]), so grow keeps the smallest xbnd/xj; xbnd shrinks only
						// when the diagonal is below that sum.
						grow = Math<A>.Min(grow, Operations<A>.Divide(xbnd, xj));
						tjj = Operations<A>.Abs(a[j, j]);
						if (Operations<A>.GreaterThan(xj, tjj)) {
							xbnd = Operations<A>.Multiply(xbnd, Operations<A>.Divide(tjj, xj));
						}
					}
					if (!underflow) {
						grow = Math<A>.Min(grow, xbnd);
					}
				}
				else {
					grow = Math<A>.Min(one, Operations<A>.Divide(one, Math<A>.Max(xbnd, smlnum)));
					for (j = jfirst - 1; jinc > 0 ? j <= jlast - 1 : j >= jlast - 1; j += jinc) {
						if (Operations<A>.LessThanOrEqual(grow, smlnum)) {
							break;
						}
						xj = Operations<A>.Add(one, columnNorms[j]);
						grow = Operations<A>.Divide(grow, xj);
					}
				}
			}

			// If grow*tscal stays above smlnum, no intermediate value can overflow, so a single
			// library solve is used and scale stays 1.
			if (Operations<A>.GreaterThan(Operations<A>.Multiply(grow, tscal), smlnum)) {
				// The unscaled problem will not overflow.
				la.TriangularSolveInPlace(triangle, transpose, diagonal, n, a, x);
			}
			else {
				if (Operations<A>.GreaterThan(xmax, bignum)) {
					// b is first brought down so that its largest entry is exactly bignum, and
					// scale records the factor.
					scale = Operations<A>.Divide(bignum, xmax);
					la.MultiplyInPlace(n, scale, x);
					xmax = bignum;
				}
				if (notran) {
					// Solve A * x = b
					for (j = jfirst - 1; jinc > 0 ? j <= jlast - 1 : j >= jlast - 1; j += jinc) {
						// Every factor applied to all of x is also multiplied into scale, so the
						// final x solves A*x = scale*b.
						xj = Operations<A>.Abs(x[j]);
						bool skipDivision = false;
						if (nounit) {
							tjjs = Operations<A>.Multiply(a[j, j], tscal);
						}
						else {
							tjjs = tscal;
							if (Operations<A>.EqualTo(tscal, one)) {
								skipDivision = true;
							}
						}
						if (!skipDivision) {
							tjj = Operations<A>.Abs(tjjs);
							if (Operations<A>.GreaterThan(tjj, smlnum)) {
								if (Operations<A>.LessThan(tjj, one)) {
									// A diagonal in (smlnum,1) enlarges x[j] by 1/tjj; rescaling x
									// by 1/xj first makes |x[j]|=1, so the quotient is at most
									// 1/tjj < bignum.
									if (Operations<A>.GreaterThan(xj, Operations<A>.Multiply(tjj, bignum))) {
										rec = Operations<A>.Divide(one, xj);
										la.MultiplyInPlace(n, rec, x);
										scale = Operations<A>.Multiply(scale, rec);
										xmax = Operations<A>.Multiply(xmax, rec);
									}
								}
								x[j] = Operations<A>.Divide(x[j], tjjs);
								xj = Operations<A>.Abs(x[j]);
							}
							else if (Operations<A>.GreaterThan(tjj, zero)) {
								if (Operations<A>.GreaterThan(xj, Operations<A>.Multiply(tjj, bignum))) {
									// For a tiny non-zero diagonal, x[j] is brought to tjj*bignum
									// so the quotient is at most bignum, and further down by
									// cnorm[j] when it exceeds 1, so the column update that
									// follows stays bounded.
									rec = Operations<A>.Divide(Operations<A>.Multiply(tjj, bignum), xj);
									if (Operations<A>.GreaterThan(columnNorms[j], one)) {
										rec = Operations<A>.Divide(rec, columnNorms[j]);
									}
									la.MultiplyInPlace(n, rec, x);
									scale = Operations<A>.Multiply(scale, rec);
									xmax = Operations<A>.Multiply(xmax, rec);
								}
								x[j] = Operations<A>.Divide(x[j], tjjs);
								xj = Operations<A>.Abs(x[j]);
							}
							else {
								// A(j,j) = 0: compute a solution of A*x = 0.
								VectorOperations.SetValue<A>(n, zero, x);
								x[j] = one;
								xj = one;
								// scale only gets multiplied after this point and is finally
								// divided by tscal, so it stays zero for the rest of the solve.
								scale = zero;
								xmax = zero;
							}
						}

						// Scale x if necessary to avoid overflow when adding a multiple of column j of A.
						if (Operations<A>.GreaterThan(xj, one)) {
							rec = Operations<A>.Divide(one, xj);
							if (Operations<A>.GreaterThan(columnNorms[j], Operations<A>.Multiply(Operations<A>.Subtract(bignum, xmax), rec))) {
								rec = Operations<A>.Multiply(rec, half);
								la.MultiplyInPlace(n, rec, x);
								scale = Operations<A>.Multiply(scale, rec);
							}
						}
						else if (Operations<A>.GreaterThan(Operations<A>.Multiply(xj, columnNorms[j]), Operations<A>.Subtract(bignum, xmax))) {
							la.MultiplyInPlace(n, half, x);
							scale = Operations<A>.Multiply(scale, half);
						}

						if (upper) {
							if (j + 1 > 1) {
								// Only the entries still unsolved receive the column update (rows
								// above j for upper, rows below for lower), and xmax is then
								// recomputed over just those entries.
								la.MultiplyAndAddInPlace(j, Operations<A>.Negate(Operations<A>.Multiply(x[j], tscal)), a.Column(j), x);
								i = la.AbsoluteMaxIndex(j, x);
								xmax = Operations<A>.Abs(x[i]);
							}
						}
						else if (j + 1 < n) {
							la.MultiplyAndAddInPlace(n - j - 1, Operations<A>.Negate(Operations<A>.Multiply(x[j], tscal)), a.ColumnFrom(j + 1, j), x.From(j + 1));
							// The index from the slice starting at j+1 is relative to that slice,
							// so j+1 is added back to address x.
							i = j + la.AbsoluteMaxIndex(n - j - 1, x.From(j + 1)) + 1;
							xmax = Operations<A>.Abs(x[i]);
						}
					}
				}
				else {
					// Solve A**T * x = b
					for (j = jfirst - 1; jinc > 0 ? j <= jlast - 1 : j >= jlast - 1; j += jinc) {
						Array1D<A> column = a.Column(j);
						xj = Operations<A>.Abs(x[j]);
						uscal = tscal;
						// rec is 1/max(xmax,1); if cnorm[j] is larger than (bignum - xj)*rec the
						// dot product could overflow, so x is scaled by rec/2, or uscal takes the
						// division by a diagonal above 1 so the terms are divided before they are
						// summed.
						rec = Operations<A>.Divide(one, Math<A>.Max(xmax, one));
						if (Operations<A>.GreaterThan(columnNorms[j], Operations<A>.Multiply(Operations<A>.Subtract(bignum, xj), rec))) {
							rec = Operations<A>.Multiply(rec, half);
							if (nounit) {
								tjjs = Operations<A>.Multiply(a[j, j], tscal);
							}
							else {
								tjjs = tscal;
							}
							tjj = Operations<A>.Abs(tjjs);
							if (Operations<A>.GreaterThan(tjj, one)) {
								rec = Math<A>.Min(one, Operations<A>.Multiply(rec, tjj));
								uscal = Operations<A>.Divide(uscal, tjjs);
							}
							if (Operations<A>.LessThan(rec, one)) {
								la.MultiplyInPlace(n, rec, x);
								scale = Operations<A>.Multiply(scale, rec);
								xmax = Operations<A>.Multiply(xmax, rec);
							}
						}

						sumj = zero;
						// When uscal is 1 the library dot product is used; otherwise each term is
						// multiplied by uscal while it is summed.
						if (Operations<A>.EqualTo(uscal, one)) {
							if (upper) {
								sumj = la.DotProduct(j, a.Column(j), x);
							}
							else if (j + 1 < n) {
								sumj = la.DotProduct(n - j - 1, a.ColumnFrom(j + 1, j), x.From(j + 1));
							}
						}
						else if (upper) {
							for (i = 0; i < j; i++) {
								sumj = Operations<A>.Add(sumj, Operations<A>.Multiply(Operations<A>.Multiply(column[i], uscal), x[i]));
							}
						}
						else if (j + 1 < n) {
							for (i = j + 1; i < n; i++) {
								sumj = Operations<A>.Add(sumj, Operations<A>.Multiply(Operations<A>.Multiply(column[i], uscal), x[i]));
							}
						}

						// If uscal still equals tscal, the diagonal has not been folded in yet, so
						// the division runs here with the same guards as the non-transposed case;
						// otherwise x[j] is divided by tjjs and the already divided sum is
						// subtracted.
						if (Operations<A>.EqualTo(uscal, tscal)) {
							x[j] = Operations<A>.Subtract(x[j], sumj);
							xj = Operations<A>.Abs(x[j]);
							bool skipDivision = false;
							if (nounit) {
								tjjs = Operations<A>.Multiply(a[j, j], tscal);
							}
							else {
								tjjs = tscal;
								if (Operations<A>.EqualTo(tscal, one)) {
									skipDivision = true;
								}
							}
							if (!skipDivision) {
								tjj = Operations<A>.Abs(tjjs);
								if (Operations<A>.GreaterThan(tjj, smlnum)) {
									if (Operations<A>.LessThan(tjj, one)) {
										if (Operations<A>.GreaterThan(xj, Operations<A>.Multiply(tjj, bignum))) {
											rec = Operations<A>.Divide(one, xj);
											la.MultiplyInPlace(n, rec, x);
											scale = Operations<A>.Multiply(scale, rec);
											xmax = Operations<A>.Multiply(xmax, rec);
										}
									}
									x[j] = Operations<A>.Divide(x[j], tjjs);
								}
								else if (Operations<A>.GreaterThan(tjj, zero)) {
									if (Operations<A>.GreaterThan(xj, Operations<A>.Multiply(tjj, bignum))) {
										rec = Operations<A>.Divide(Operations<A>.Multiply(tjj, bignum), xj);
										la.MultiplyInPlace(n, rec, x);
										scale = Operations<A>.Multiply(scale, rec);
										xmax = Operations<A>.Multiply(xmax, rec);
									}
									x[j] = Operations<A>.Divide(x[j], tjjs);
								}
								else {
									// A(j,j) = 0: compute a solution of A**T*x = 0.
									VectorOperations.SetValue<A>(n, zero, x);
									x[j] = one;
									scale = zero;
									xmax = zero;
								}
							}
						}
						else {
							x[j] = Operations<A>.Subtract(Operations<A>.Divide(x[j], tjjs), sumj);
						}
						// xmax has to include the newly solved entry because the following dot
						// products read it.
						xmax = Math<A>.Max(xmax, Operations<A>.Abs(x[j]));
					}
				}
				// The loops used tscal*A as the matrix (tjjs and the update factors carry tscal),
				// so scale is divided by tscal to refer to the unscaled A.
				scale = Operations<A>.Divide(scale, tscal);
			}

			// Undo the scaling of the column norms.
			if (Operations<A>.NotEqualTo(tscal, one)) {
				// The norms are returned in their true, unscaled magnitude.
				la.MultiplyInPlace(n, Operations<A>.Divide(one, tscal), columnNorms);
			}
		}

		/// <summary>
		/// Under IEEE arithmetic NaN is the only value that is unequal to itself, so Disnan passes
		/// the same value for both arguments.
		/// </summary>
		public static bool Dlaisnan(A left, A right)
		{
			return Operations<A>.NotEqualTo(left, right);
		}

		public static bool Disnan(A value)
		{
			return Dlaisnan(value, value);
		}

		// Returns the number of the last non-zero row of the matrix.
		public static int Iladlr(int rows, int columns, Array2D<A> a)
		{
			int result = 0;
			A zero = Operations<A>.Zero;
			int i = 0;
			int j = 0;
			// The result is a count of rows, the 1-based position of the last row with a non-zero
			// entry, or 0 if every row is zero; a non-zero first or last entry in the bottom row
			// ends the search at once.
			if (rows == 0) {
				result = rows;
			}
			else if (Operations<A>.NotEqualTo(a[rows - 1, 0], zero) || Operations<A>.NotEqualTo(a[rows - 1, columns - 1], zero)) {
				result = rows;
			}
			else {
				result = 0;
				for (j = 0; j < columns; j++) {
					i = rows;
					// Each column is scanned upward until a non-zero entry; Max(i,1)-1 keeps the
					// index in range when i reaches 0. A column whose only non-zero is at row
					// index 1 leaves i=2.
					while (Operations<A>.EqualTo(a[System.Math.Max(i, 1) - 1, j], zero) && i >= 1) {
						i--;
					}
					result = System.Math.Max(result, i);
				}
			}
			return result;
		}

		// Returns the number of the last non-zero column of the matrix.
		public static int Iladlc(int rows, int columns, Array2D<A> a)
		{
			int result = 0;
			A zero = Operations<A>.Zero;
			int i = 0;
			// The value returned is last column index + 1, a count of leading columns; with no
			// columns it is 0.
			if (columns == 0) {
				result = columns - 1;
			}
			else if (Operations<A>.NotEqualTo(a[0, columns - 1], zero) || Operations<A>.NotEqualTo(a[rows - 1, columns - 1], zero)) {
				result = columns - 1;
			}
			else {
				// Columns are scanned from the right, and the first one with any non-zero entry
				// decides; if every column is zero the loop ends at -1 and the method returns 0.
				for (result = columns - 1; result >= 0; result--) {
					Array1D<A> column = a.Column(result);
					for (i = 0; i < rows; i++) {
						if (Operations<A>.NotEqualTo(column[i], zero)) {
							return result + 1;
						}
					}
				}
			}
			return result + 1;
		}

		// Applies an elementary reflector H = I - tau * v * v**T to the matrix c from the left or the right.
		public static void Dlarf(MatrixOperationSide side, int rows, int columns, ArraySlice<A> v, A tau, Array2D<A> c, Array1D<A> work)
		{
			LinearAlgebraOperations<A> la = CoreImplementations<A>.LinearAlgebra;
			A one = Operations<A>.One;
			A zero = Operations<A>.Zero;
			int i = 0;
			int lastV = 0;
			int lastC = 0;
			Array1D<A> vector = v.AsArray1D();
			int incv = v.Stride;
			bool applyLeft = side == MatrixOperationSide.Left;
			// A zero tau means H is the identity, so lastV stays 0 and c is left unchanged.
			if (Operations<A>.NotEqualTo(tau, zero)) {
				if (applyLeft) {
					lastV = rows;
				}
				else {
					lastV = columns;
				}
				if (incv > 0) {
					// For a positive stride the last logical element of v is at (lastV-1)*incv;
					// otherwise the scan starts at index 0. Trailing zeros of v are then dropped.
					i = (lastV - 1) * incv;
				}
				else {
					i = 0;
				}
				// Look for the last non-zero entry of v.
				while (lastV > 0 && Operations<A>.EqualTo(vector[i], zero)) {
					lastV--;
					i -= incv;
				}
				if (applyLeft) {
					// From the left only the first lastV rows of c take part, and Iladlc trims the
					// columns; from the right only the first lastV columns take part, and Iladlr
					// trims the rows.
					lastC = Iladlc(lastV, columns, c);
				}
				else {
					lastC = Iladlr(rows, lastV, c);
				}
			}
			if (applyLeft) {
				if (lastV > 0) {
					// H*C is formed as C - tau*v*(C^T v): work receives C^T v with lastC entries,
					// then a rank-one update subtracts tau*v*work^T. The right side uses work = C
					// v in the same way.
					la.MultiplyAndAddInPlace(TransposeOperation.Transpose, lastV, lastC, one, c, v, zero, work);
					la.RankUpdate(lastV, lastC, Operations<A>.Negate(tau), v, work, c);
				}
			}
			else if (lastV > 0) {
				la.MultiplyAndAddInPlace(TransposeOperation.None, lastC, lastV, one, c, v, zero, work);
				la.RankUpdate(lastC, lastV, Operations<A>.Negate(tau), work, v, c);
			}
		}

		// Returns sqrt(x^2 + y^2), avoiding unnecessary overflow.
		public static A Dlapy2(A x, A y)
		{
			A result = Operations<A>.Zero;
			A zero = Operations<A>.Zero;
			A one = Operations<A>.One;
			A w = Operations<A>.Zero;
			A yabs = Operations<A>.Zero;
			A z = Operations<A>.Zero;
			A xabs = Operations<A>.Abs(x);
			yabs = Operations<A>.Abs(y);
			// Factoring out the larger magnitude w gives w*sqrt(1+(z/w)^2) with a ratio of at most
			// 1, so the square cannot overflow; x=3, y=4 gives 4*sqrt(1.5625)=5.
			w = Math<A>.Max(xabs, yabs);
			z = Math<A>.Min(xabs, yabs);
			// A zero minimum returns w directly, which also avoids 0/0 when both inputs are zero.
			if (Operations<A>.EqualTo(z, zero)) {
				result = w;
			}
			else {
				result = Operations<A>.Multiply(w, Operations<A>.Sqrt(Operations<A>.Add(one, Math<A>.Pow(Operations<A>.Divide(z, w), 2))));
			}
			return result;
		}

		// Generates an elementary reflector H such that H * (alpha, x) = (beta, 0).
		public static void Dlarfg(int n, ref A alpha, ArraySlice<A> x, out A tau)
		{
			tau = Operations<A>.Zero;
			LinearAlgebraOperations<A> la = CoreImplementations<A>.LinearAlgebra;
			A one = Operations<A>.One;
			A zero = Operations<A>.Zero;
			int j = 0;
			int knt = 0;
			A beta = Operations<A>.Zero;
			A rsafmn = Operations<A>.Zero;
			A safmin = Operations<A>.Zero;
			A xnorm = Operations<A>.Zero;
			// n counts alpha plus the n-1 entries of x; with n<=1 or a zero x, tau is 0 so H is
			// the identity and alpha is unchanged.
			if (n <= 1) {
				tau = zero;
				return;
			}
			xnorm = la.TwoNorm(n - 1, x);
			if (Operations<A>.EqualTo(xnorm, zero)) {
				tau = zero;
				return;
			}
			// beta is the norm of (alpha, x) with the sign opposite to alpha, so alpha-beta adds
			// magnitudes instead of cancelling.
			beta = Operations<A>.Negate(Fortran.Sign<A>(Dlapy2(alpha, xnorm), alpha));
			safmin = Operations<A>.Divide(Dlamch('S'), Dlamch('E'));
			knt = 0;
			// A very small beta is rescaled by 1/safmin as many times as needed, with knt counting
			// them, and beta is then recomputed from the rescaled data.
			if (Operations<A>.LessThan(Operations<A>.Abs(beta), safmin)) {
				// beta may be inaccurate; scale x and recompute.
				rsafmn = Operations<A>.Divide(one, safmin);
				bool tooSmall;
				do {
					knt++;
					la.MultiplyInPlace(n - 1, rsafmn, x);
					beta = Operations<A>.Multiply(beta, rsafmn);
					alpha = Operations<A>.Multiply(alpha, rsafmn);
					tooSmall = Operations<A>.LessThan(Operations<A>.Abs(beta), safmin);
				} while (tooSmall);
				xnorm = la.TwoNorm(n - 1, x);
				beta = Operations<A>.Negate(Fortran.Sign<A>(Dlapy2(alpha, xnorm), alpha));
			}
			// tau=(beta-alpha)/beta, and x becomes v's tail with v=(1,x). For alpha=3, x=(4):
			// beta=-5, tau=1.6, x=0.5, and H maps (3,4) to (-5,0).
			tau = Operations<A>.Divide(Operations<A>.Subtract(beta, alpha), beta);
			la.MultiplyInPlace(n - 1, Operations<A>.Divide(one, Operations<A>.Subtract(alpha, beta)), x);
			// Multiplying by safmin knt times undoes the rescaling, so alpha receives beta at the
			// original magnitude.
			for (j = 0; j < knt; j++) {
				beta = Operations<A>.Multiply(beta, safmin);
			}
			alpha = beta;
		}

		// Copies all or part of the matrix a to the matrix b.
		public static void Dlacpy(MatrixTriangle triangle, int rows, int columns, Array2D<A> a, Array2D<A> b)
		{
			int j = 0;
			// Upper copies rows 0..min(j,rows-1) of each column, Lower copies from row j down, and
			// any other triangle value copies every row.
			if (triangle == MatrixTriangle.Upper) {
				for (j = 0; j < columns; j++) {
					Array1D<A> target = b.Column(j);
					Array1D<A> source = a.Column(j);
					VectorOperations.Copy<A>(System.Math.Min(j + 1, rows), source, target);
				}
				return;
			}
			if (triangle == MatrixTriangle.Lower) {
				for (j = 0; j < columns; j++) {
					Array1D<A> target = b.Column(j);
					Array1D<A> source = a.Column(j);
					VectorOperations.Copy<A>(rows - j, source.From(j), target.From(j));
				}
				return;
			}
			for (j = 0; j < columns; j++) {
				Array1D<A> target = b.Column(j);
				Array1D<A> source = a.Column(j);
				VectorOperations.Copy<A>(rows, source, target);
			}
		}
	}
}
