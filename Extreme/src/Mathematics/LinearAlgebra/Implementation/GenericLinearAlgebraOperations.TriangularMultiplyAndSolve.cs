#region References
using System;

using Extreme.Collections;
using Extreme.Mathematics;

#endregion
namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
	/// <summary>
	/// Defines generic operations for linear algebra problems.
	/// </summary>
	/// <typeparam name="T">The data type to use for the linear algebra
	/// operations.</typeparam>
	/// <remarks>
	/// <para>
	/// For float, Double, Complex and Fraction, the routines in this class
	/// provide the reference implementation of fundamental linear algebra
	/// routines. They can be used instead of the more efficient
	/// platform-specific or hardware-specific routines, for testing or
	/// additional insight.
	/// </para>
	/// <para>
	/// For other (user-defined) data types, the operations of this class provide
	/// generic (type-agnostic) implementations suitable for developing new
	/// operations.
	/// </para>
	/// </remarks>
	public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
	{
		#region Public methods
		#region TriangularMultiplyInPlace method
		/// <summary>
		/// Performs one of the matrix-matrix operation.
		/// </summary>
		/// <param name="side">
		/// Specifies wether alpha*A is multiplied the from left or right.
		/// </param>
		/// <param name="uplo">
		/// Specifies wether the matrix A is an upper triangular matrix.
		/// </param>
		/// <param name="transa">
		/// Determines the operation to apply to the matrix A.
		/// </param>
		/// <param name="diag">
		/// Specifies whether the matrix A is assumed to be unit triangular.
		/// </param>
		/// <param name="m">
		/// Specifies the number of rows in B. m must be at least zero.
		/// </param>
		/// <param name="n">
		/// Specifies the number of columns in B, and the order of A
		/// if it is on the left. n must be at least zero.
		/// </param>
		/// <param name="alpha">
		/// Scalar.
		/// </param>
		/// <param name="a">
		/// Array of leading order n if side is 'Right' or m if side is 'Left'.
		/// Matrix with triangle elements which is n-by-n if side is  'Right'
		/// or m-by-m if side is 'Left'.
		/// </param>
		/// <param name="b">
		/// Array of leading order (m,n). Right hand side matrix of the
		/// system. Solution in-place.
		/// </param>
		/// <remarks>
		/// <para>
		/// DTRMM performs one of the matrix-matrix operations
		/// </para>
		/// <para>
		/// b := alpha*op( a )*b,   or   b := alpha*b*op( a ),
		/// </para>
		/// <para>
		/// where alpha is a scalar, B is an m by n matrix, A is a unit, or non-
		/// unit, upper or lower triangular matrix and op( a ) is one of
		/// </para>
		/// <para>
		/// op( a ) = a   or   op( a ) = a '.
		/// </para>
		/// </remarks>
		public override void TriangularMultiplyInPlace(
			MatrixOperationSide side, MatrixTriangle uplo,
			TransposeOperation transa, MatrixDiagonal diag,
			int m, int n, T alpha, Array2D<T> a, Array2D<T> b)
		{
			// Reference form of a BLAS-style triangular matrix-matrix multiply, working column by
			// column on b in place. The error codes follow the parameter positions of the DTRMM
			// interface, so 9 refers to a and 11 to b.
			T value = Operations<T>.Zero;
			int info = 0, j = 0, i = 0, nrowa = 0, i5 = 0;
			bool lside = false, nounit = false, upper = false;
			int i4 = a.LeadingDimension, i6 = b.LeadingDimension;

			lside = (side == MatrixOperationSide.Left);

			if (lside)
			{
				// a must be square, of order m when it multiplies from the left and n when from
				// the right, so the leading-dimension check uses this value.
				nrowa = m;
			}
			else
			{
				nrowa = n;
			}

			nounit = (diag == MatrixDiagonal.NonUnit);
			upper = (uplo == MatrixTriangle.Upper);

			info = 0;
			// Only the first failing argument is reported, in parameter order, and b is then left
			// untouched.
			if ((!lside) && (side != MatrixOperationSide.Right))
			{
				info = 1;
			}
			else if ((!upper) && (uplo != MatrixTriangle.Lower))
			{
				info = 2;
			}
			else if ((transa != TransposeOperation.Normal)
				&& (transa != TransposeOperation.Transpose)
				&& (transa != TransposeOperation.ConjugateTranspose))
			{
				info = 3;
			}
			else if ((diag != MatrixDiagonal.NonUnit)
				&& (diag != MatrixDiagonal.Unit))
			{
				info = 4;
			}
			else if (m < 0)
			{
				info = 5;
			}
			else if (n < 0)
			{
				info = 6;
			}
			else if (i4 < System.Math.Max(1, nrowa))
			{
				info = 9;
			}
			else if (i6 < System.Math.Max(1, m))
			{
				info = 11;
			}
			if (info != 0)
			{
				ManagedLapack.ReportError("DTRMM ", info);
				return;
			}

			// Quick return if possible.
			if (m == 0 || n == 0)
			{
				return;
			}

			// When alpha is zero, b is cleared without reading a, so any NaN or infinity in a or b
			// is not carried into the result.
			if (Operations<T>.EqualTo(alpha, Operations<T>.Zero))
			{
				for (j = 0; j < n; j++)
				{
					Array1D<T> bColumn = b.Column(j);
					VectorDataOperations<T>.SetValue(m, Operations<T>.Zero, bColumn);
				}

				return;
			}

			// Start the operations.
			if (lside)
			{
				if (transa == TransposeOperation.Normal)
				{
					if (upper)
					{
						// With upper A on the left, row k of the result uses rows k through m-1 of
						// b. Going forward, each b[k] is spread into rows 0..k-1 before being
						// overwritten, so the rows still to be read keep their original values.
						for (j = 0; j < n; j++)
						{
							Array1D<T> bColumn = b.Column(j);

							for (int k = 0; k < m; k++)
							{
								Array1D<T> aColumn = a.Column(k);

								if (!Operations<T>.EqualTo(bColumn[k], Operations<T>.Zero))
								{
									value = Operations<T>.Multiply(alpha, bColumn[k]);

									// Adds value times column k of A, above the diagonal, to the
									// first k entries of the b column. Skipping zero entries of b
									// only saves work.
									BlasVectorKernels<T>.Daxpy(k, bColumn, value, aColumn);
									i5 = k;

									if (nounit)
									{
										// For a unit diagonal, a[k,k] is never read and is taken
										// to be one.
										value = Operations<T>.Multiply(value, a[k, k]);
									}

									bColumn[k] = value;
								}
							}
						}
					}
					else
					{
						for (j = 0; j < n; j++)
						{
							Array1D<T> bColumn = b.Column(j);

							// A lower triangle reverses the dependency: the result row k uses rows
							// 0..k. Walking k downward keeps the rows still needed unmodified.
							for (int k = m - 1; k >= 0; k--)
							{
								Array1D<T> aColumn = a.Column(k);

								if (!Operations<T>.EqualTo(bColumn[k], Operations<T>.Zero))
								{
									value = Operations<T>.Multiply(alpha, bColumn[k]);
									bColumn[k] = value;

									if (nounit)
									{
										bColumn[k] = Operations<T>.Multiply(bColumn[k], a[k, k]);
									}

									// Only the part below the diagonal is touched. For k = m-1 the
									// length is zero and nothing is added.
									BlasVectorKernels<T>.Daxpy(m - k - 1, bColumn.From(k + 1), value, aColumn.From(k + 1));
									i5 = m;
								}
							}
						}
					}
				}
				else
				{
					if (upper)
					{
						for (j = 0; j < n; j++)
						{
							Array1D<T> bColumn = b.Column(j);

							// For the transpose, result row i is the dot product of column i of A
							// with rows 0..i of b. Going from the bottom up means the rows above i
							// are still the original ones when row i is formed.
							for (i = m - 1; i >= 0; i--)
							{
								Array1D<T> aColumn = a.Column(i);
								value = bColumn[i];

								if (nounit)
								{
									value = Operations<T>.Multiply(value, a[i, i]);
								}

								ArraySlice<T> temp2 = aColumn;
								// The dot product covers the first i entries of the A column and
								// of the b column, so the diagonal term is the one added above.
								value = Operations<T>.Add(value,
									BlasVectorKernels<T>.Ddot(i, temp2, bColumn));
								i5 = i;

								bColumn[i] = Operations<T>.Multiply(alpha, value);
							}
						}
					}
					else
					{
						for (j = 0; j < n; j++)
						{
							Array1D<T> bColumn = b.Column(j);

							for (i = 0; i < m; i++)
							{
								Array1D<T> aColumn = a.Column(i);
								value = bColumn[i];

								if (nounit)
								{
									value = Operations<T>.Multiply(value, a[i, i]);
								}

								ArraySlice<T> temp2 = aColumn.From(i + 1);
								value = Operations<T>.Add(value,
									BlasVectorKernels<T>.Ddot(m - i - 1, temp2, bColumn.From(i + 1)));
								i5 = m;

								bColumn[i] = Operations<T>.Multiply(alpha, value);
							}
						}
					}
				}
			}
			else
			{
				if (transa == TransposeOperation.Normal)
				{
					if (upper)
					{
						// b*A with upper A: result column j mixes b columns 0..j. Going from the
						// last column down leaves those earlier columns unmodified until they are
						// used.
						for (j = n - 1; j >= 0; j--)
						{
							Array1D<T> bColumn = b.Column(j);
							Array1D<T> aColumn = a.Column(j);
							value = alpha;

							if (nounit)
							{
								value = Operations<T>.Multiply(value, a[j, j]);
							}

							// Scales the whole column by alpha, times the diagonal unless it is
							// unit, before the off-diagonal contributions are added.
							BlasVectorKernels<T>.Dscal(m, value, bColumn);
							i5 = m;

							for (int k = 0; k < j; k++)
							{
								Array1D<T> bK = b.Column(k);

								if (!Operations<T>.EqualTo(aColumn[k], Operations<T>.Zero))
								{
									value = Operations<T>.Multiply(alpha, aColumn[k]);

									BlasVectorKernels<T>.Daxpy(m, bColumn, value, bK);
									i5 = m;
								}
							}
						}
					}
					else
					{
						// For lower A, result column j depends on columns j..n-1, so the loop runs
						// forward.
						for (j = 0; j < n; j++)
						{
							Array1D<T> bColumn = b.Column(j);
							Array1D<T> aColumn = a.Column(j);
							value = alpha;

							if (nounit)
							{
								value = Operations<T>.Multiply(value, a[j, j]);
							}

							BlasVectorKernels<T>.Dscal(m, value, bColumn);
							i5 = m;

							for (int k = j + 1; k < n; k++)
							{
								Array1D<T> bK = b.Column(k);

								if (!Operations<T>.EqualTo(aColumn[k], Operations<T>.Zero))
								{
									value = Operations<T>.Multiply(alpha, aColumn[k]);

									BlasVectorKernels<T>.Daxpy(m, bColumn, value, bK);
									i5 = m;
								}
							}
						}
					}
				}
				else
				{
					if (upper)
					{
						// b*A' with upper A: column k of A sends its off-diagonal entries into
						// earlier b columns. Those columns receive the contribution before column
						// k itself is rescaled, which is why the scaling comes after the inner
						// loop.
						for (int k = 0; k < n; k++)
						{
							Array1D<T> aColumn = a.Column(k);
							Array1D<T> bColumn = b.Column(k);

							for (j = 0; j < k; j++)
							{
								Array1D<T> bJ = b.Column(j);

								if (!Operations<T>.EqualTo(aColumn[j], Operations<T>.Zero))
								{
									value = Operations<T>.Multiply(alpha, aColumn[j]);

									BlasVectorKernels<T>.Daxpy(m, bJ, value, bColumn);
									i5 = m;
								}
							}

							value = alpha;

							if (nounit)
							{
								value = Operations<T>.Multiply(value, a[k, k]);
							}

							// The scaling is skipped when the factor is exactly one. This is only
							// a saving, because the result is the same.
							if (!Operations<T>.EqualTo(value, Operations<T>.One))
							{
								BlasVectorKernels<T>.Dscal(m, value, bColumn);
								i5 = m;
							}
						}
					}
					else
					{
						for (int k = n - 1; k >= 0; k--)
						{
							Array1D<T> aColumn = a.Column(k);
							Array1D<T> bColumn = b.Column(k);

							for (j = k + 1; j < n; j++)
							{
								Array1D<T> bJ = b.Column(j);

								if (!Operations<T>.EqualTo(aColumn[j], Operations<T>.Zero))
								{
									value = Operations<T>.Multiply(alpha, aColumn[j]);

									BlasVectorKernels<T>.Daxpy(m, bJ, value, bColumn);
									i5 = m;
								}
							}

							value = alpha;

							if (nounit)
							{
								value = Operations<T>.Multiply(value, a[k, k]);
							}

							if (!Operations<T>.EqualTo(value, Operations<T>.One))
							{
								BlasVectorKernels<T>.Dscal(m, value, bColumn);
								i5 = m;
							}
						}
					}
				}
			}
		}
		#endregion
		#region TriangularMultiplyInPlace method
		/// <summary>
		/// Multiplies a vector in place by a triangular matrix or its transpose.
		/// </summary>
		/// <param name="uplo">
		/// At entry, UPLO specifies whether the matrix is an upper or lower
		/// triangular matrix as follows:
		///
		///   uplo = MatrixTriangle.Upper   A is an upper triangular matrix.
		///   uplo = MatrixTriangle.Lower   A is a lower triangular matrix.
		/// </param>
		/// <param name="trans">
		/// At entry, trans specifies the operation to be performed as
		/// follows:
		///
		///   trans = TransposeOperation.Normal    x := A*x.
		///   trans = TransposeOperation.Transpose    x := A'*x.
		///   trans = TransposeOperation.ConjugateTranspose    x := conjg(A')*x.
		/// </param>
		/// <param name="diag">
		/// At entry, diag specifies whether or not A is unit
		/// triangular as follows:
		///
		///   diag = MatrixDiagonal.Unit   A is assumed to be unit triangular.
		///   diag = MatrixDiagonal.NonUnit   A is not assumed to be unit
		///                                       triangular.
		/// </param>
		/// <param name="n">
		/// Specifies the order of the matrix. n must be at least zero.
		/// </param>
		/// <param name="a">
		/// Array of dimensions lda by n. Contains the triangular
		/// matrix.
		/// </param>
		/// <param name="x">
		/// x ^ (n) (input) double precision array. Array of length n. On
		/// entry x specifies the vector x. On exit, x is overwritten
		/// with the n element result vector.
		/// </param>
		public override void TriangularMultiplyInPlace(
			MatrixTriangle uplo, TransposeOperation trans,
			MatrixDiagonal diag, int n, Array2D<T> a, ArraySlice<T> x)
		{
			// Reference form of a BLAS-style triangular matrix-vector multiply. incx is the slice
			// stride and may be negative.
			T temp = Operations<T>.Zero;
			int iok = 0, info = 0, j = 0, i4 = 0, j0 = 0, ix = 0, jx = 0, kx = 0;
			bool nounit = false;
			int i3 = a.LeadingDimension;
			Array1D<T> xArray = x.AsArray1D();
			int incx = x.Stride;

			//
			// Data type-independent argument checking.
			// Test the input parameters.
			//
			iok = 0;
			if ((uplo != MatrixTriangle.Upper)
				&& (uplo != MatrixTriangle.Lower))
			{
				iok = 1;
			}
			else if ((trans != TransposeOperation.Normal)
				&& (trans != TransposeOperation.Transpose)
				&& (trans != TransposeOperation.ConjugateTranspose))
			{
				iok = 2;
			}
			else if ((diag != MatrixDiagonal.NonUnit)
				&& (diag != MatrixDiagonal.Unit))
			{
				iok = 3;
			}
			else if (n < 0)
			{
				iok = 4;
			}
			else if (i3 < System.Math.Max(1, n))
			{
				// The error codes follow the DTRMV parameter positions: 6 is the leading dimension
				// of a and 8 is the stride of x.
				iok = 6;
			}
			else if (incx == 0)
			{
				iok = 8;
			}

			info = iok;

			if (info != 0)
			{
				ManagedLapack.ReportError("DTRMV ", info);
				return;
			}

			//
			// Quick return if possible.
			//
			if (n == 0)
			{
				return;
			}

			nounit = (diag == MatrixDiagonal.NonUnit);

			//
			// Set up the start point in X if the increment is not unity. This
			// will be  ( N - 1 )*incx  too small for descending loops.
			//
			if (incx <= 0)
			{
				// kx is a 1-based start index. With a negative stride the logical first element
				// lies at the far end of the storage. For example, n = 3 and incx = -2 give kx = 1
				// + 4 = 5, which is storage index 4. If incx is 1, kx stays 0 and is not used.
				kx = 1 - (n - 1) * incx;
			}
			else if (incx != 1)
			{
				kx = 1;
			}
			//
			// Start the operations. In this version the elements of A are
			// accessed sequentially with one pass through A.
			//
			if (trans == TransposeOperation.Normal)
			{
				//
				//      Form  x := A*x.
				//
				if (uplo == MatrixTriangle.Upper)
				{
					// The unit-stride branches index xArray directly with j. The strided branches
					// walk separate index variables in steps of incx.
					if (incx == 1)
					{
						for (j = 0; j < n; j++)
						{
							Array1D<T> aColumn = a.Column(j);

							if (!Operations<T>.EqualTo(xArray[j], Operations<T>.Zero))
							{
								temp = xArray[j];
								// Adds temp times the part of column j above the diagonal to
								// x[0..j-1]. Those entries are already final for the earlier
								// columns, and x[j] is still the input value.
								BlasVectorKernels<T>.Daxpy(j, x, temp, aColumn);

								i4 = j;

								if (nounit)
								{
									xArray[j] = Operations<T>.Multiply(xArray[j], a[j, j]);
								}

							}
						}

						return;
					}
					else
					{
						j0 = kx - 1;

						for (j = 0; j < n; j++)
						{
							Array1D<T> aColumn = a.Column(j);

							if (!Operations<T>.EqualTo(xArray[j0], Operations<T>.Zero))
							{
								temp = xArray[j0];

								ix = kx - 1;

								for (int i = 0; i < j; i++)
								{
									xArray[ix] = Operations<T>.Add(xArray[ix], Operations<T>.Multiply(temp, aColumn[i]));
									ix += incx;
								}

								if (nounit)
								{
									xArray[j0] = Operations<T>.Multiply(xArray[j0], a[j, j]);
								}
							}

							j0 += incx;
						}

						return;
					}
				}
				else
				{
					if (incx == 1)
					{
						// Lower A: result element j uses x[j..n-1], so going backward keeps the
						// later inputs unchanged until they are read.
						for (j = n - 1; j >= 0; j--)
						{
							Array1D<T> aColumn = a.Column(j);

							if (!Operations<T>.EqualTo(xArray[j], Operations<T>.Zero))
							{
								temp = xArray[j];

								for (int i = n - 1; i >= j + 1; i--)
								{
									xArray[i] = Operations<T>.Add(xArray[i], Operations<T>.Multiply(temp, aColumn[i]));
								}

								if (nounit)
								{
									xArray[j] = Operations<T>.Multiply(xArray[j], a[j, j]);
								}


							}

						}

						return;
					}
					else
					{
						// For the backward walk, the start moves to the 1-based position of the
						// last logical element.
						kx += (n - 1) * incx;
						j0 = kx - 1;

						for (j = n - 1; j >= 0; j--)
						{
							Array1D<T> aColumn = a.Column(j);

							if (!Operations<T>.EqualTo(xArray[j0], Operations<T>.Zero))
							{
								temp = xArray[j0];
								ix = kx - 1;

								for (int i = n - 1; i >= j + 1; i--)
								{
									xArray[ix] = Operations<T>.Add(xArray[ix], Operations<T>.Multiply(temp, aColumn[i]));
									ix -= incx;
								}

								if (nounit)
								{
									xArray[j0] = Operations<T>.Multiply(xArray[j0], a[j, j]);
								}
							}

							j0 -= incx;
						}

						return;
					}
				}
			}
			else
			{
				//
				// Form  x = A'*x.
				//
				if (uplo == MatrixTriangle.Upper)
				{
					if (incx == 1)
					{
						// Upper A': element j takes column j of A dotted with x[0..j]. Going from
						// the top index down means x[0..j-1] are still the inputs.
						for (j = n - 1; j >= 0; j--)
						{
							Array1D<T> aColumn = a.Column(j);

							temp = xArray[j];

							if (nounit)
							{
								temp = Operations<T>.Multiply(temp, a[j, j]);
							}

							for (int i = j - 1; i >= 0; i--)
							{
								temp = Operations<T>.Add(temp, Operations<T>.Multiply(aColumn[i], xArray[i]));
							}

							xArray[j] = temp;
						}

						return;
					}

					// jx is a 0-based index of the last logical element. kx is 1-based, hence the
					// -1.
					jx = kx + (n - 1) * incx - 1;

					for (j = n - 1; j >= 0; j--)
					{
						Array1D<T> aColumn = a.Column(j);
						temp = xArray[jx];
						ix = jx;

						if (nounit)
						{
							temp = Operations<T>.Multiply(temp, a[j, j]);
						}

						for (int i = j - 1; i >= 0; i--)
						{
							ix -= incx;
							temp = Operations<T>.Add(temp, Operations<T>.Multiply(aColumn[i], xArray[ix]));
						}

						xArray[jx] = temp;
						jx -= incx;
					}

					return;
				}

				if (incx == 1)
				{
					for (j = 0; j < n; j++)
					{
						Array1D<T> aColumn = a.Column(j);

						temp = xArray[j];

						if (nounit)
						{
							temp = Operations<T>.Multiply(temp, a[j, j]);
						}

						// Lower A': element j uses x[j+1..n-1], which are still unmodified because
						// j increases.
						temp = Operations<T>.Add(temp, BlasVectorKernels<T>.Ddot(n - j - 1, aColumn.From(j + 1), x.From(j + 1)));
						i4 = n;

						xArray[j] = temp;
					}

					return;
				}

				jx = kx - 1;

				for (j = 0; j < n; j++)
				{
					Array1D<T> aColumn = a.Column(j);
					temp = xArray[jx];
					ix = jx;

					if (nounit)
					{
						temp = Operations<T>.Multiply(temp, a[j, j]);
					}

					for (int i = j + 1; i < n; i++)
					{
						ix += incx;
						temp = Operations<T>.Add(temp, Operations<T>.Multiply(aColumn[i], xArray[ix]));
					}

					xArray[jx] = temp;
					jx += incx;
				}
			}
		}
		#endregion
		#region TriangularSolveInPlace method
		/// <summary>
		/// Solves one of the matrix-matrix operations: in place
		/// </summary>
		/// <remarks>
		/// DTRSM solves one of the matrix-matrix operations
		///
		///    b:= alpha*inv( a )*b,   or   b:= alpha*b*inv( a ),
		///
		/// where alpha is a scalar, B is an m by n matrix, A is a unit, or
		/// non-unit, upper or lower triangular matrix and inv( a )
		/// denotes the inverse of A.
		/// </remarks>
		public override void TriangularSolveInPlace(
			MatrixOperationSide side, MatrixTriangle uplo,
			TransposeOperation transa, MatrixDiagonal diag,
			int m, int n, T alpha, Array2D<T> a, Array2D<T> b)
		{
			// Reference form of a BLAS-style triangular solve with several right-hand sides,
			// overwriting b. The codes follow the DTRSM parameter positions. No check is made for
			// a zero diagonal, so with NonUnit a zero a[k,k] is divided by as it stands.
			T temp = Operations<T>.Zero;
			int info = 0, j = 0, k = 0, i4 = 0, i = 0,
				nrowa = 0, i5 = 0;
			bool lside = false, nounit = false, upper = false;
			int i3 = a.LeadingDimension, i6 = b.LeadingDimension;

			lside = (side == MatrixOperationSide.Left);

			if (lside)
			{
				nrowa = m;
			}
			else
			{
				nrowa = n;
			}

			nounit = (diag == MatrixDiagonal.NonUnit);
			upper = (uplo == MatrixTriangle.Upper);
			info = 0;

			if ((!lside) && (side != MatrixOperationSide.Right))
			{
				info = 1;
			}
			else if ((!upper) && (uplo != MatrixTriangle.Lower))
			{
				info = 2;
			}
			else if ((transa != TransposeOperation.Normal)
				&& (transa != TransposeOperation.Transpose)
				&& (transa != TransposeOperation.ConjugateTranspose))
			{
				info = 3;
			}
			else if ((diag != MatrixDiagonal.Unit)
				&& (diag != MatrixDiagonal.NonUnit))
			{
				info = 4;
			}
			else if (m < 0)
			{
				info = 5;
			}
			else if (n < 0)
			{
				info = 6;
			}
			else if (i3 < System.Math.Max(1, nrowa))
			{
				info = 9;
			}
			else if (i6 < System.Math.Max(1, m))
			{
				info = 11;
			}

			if (info != 0)
			{
				ManagedLapack.ReportError("DTRSM ", info);
				return;
			}

			//
			// Quick return if possible.
			//
			if (m == 0 || n == 0)
			{
				return;
			}

			//
			// And when alpha.eq.zero()
			//
			if (Operations<T>.EqualTo(alpha, Operations<T>.Zero))
			{
				for (j = 0; j < n; j++)
				{
					Array1D<T> bColumn = b.Column(j);
					VectorDataOperations<T>.SetValue(m, Operations<T>.Zero, bColumn);
				}

				return;
			}

			//
			// Start the operations.
			//
			if (lside)
			{
				if (transa == TransposeOperation.Normal)
				{
					//
					//           Form  B = op( A-1 )*B.
					//
					if (upper)
					{
						// Back substitution for upper A: solve the last row first, then remove its
						// contribution from the rows above.
						for (j = 0; j < n; j++)
						{
							Array1D<T> bColumn = b.Column(j);

							if (!Operations<T>.EqualTo(alpha, Operations<T>.One))
							{
								// alpha is applied to the right-hand side once, before the solve,
								// since inv(A)*(alpha*b) equals alpha*inv(A)*b.
								BlasVectorKernels<T>.Dscal(m, alpha, bColumn);
								i5 = m;
							}

							for (k = m - 1; k >= 0; k--)
							{
								Array1D<T> aColumn = a.Column(k);

								// A zero unknown adds nothing to eliminate, so its column of A is
								// not read and the division is skipped.
								if (!Operations<T>.EqualTo(bColumn[k], Operations<T>.Zero))
								{
									if (nounit)
									{
										bColumn[k] = Operations<T>.Divide(bColumn[k], a[k, k]);
									}

									// Subtracts x[k] times column k of A above the diagonal from
									// the rows still unsolved.
									BlasVectorKernels<T>.Daxpy(k, bColumn, Operations<T>.Negate(bColumn[k]), aColumn);
									i5 = k;
								}
							}
						}

						return;
					}

					for (j = 0; j < n; j++)
					{
						Array1D<T> bColumn = b.Column(j);

						if (!Operations<T>.EqualTo(alpha, Operations<T>.One))
						{
							BlasVectorKernels<T>.Dscal(m, alpha, bColumn);
							i5 = m;
						}

						// Forward substitution for lower A works from the first row, eliminating
						// below the diagonal.
						for (k = 0; k < m; k++)
						{
							Array1D<T> aColumn = a.Column(k);

							if (!Operations<T>.EqualTo(bColumn[k], Operations<T>.Zero))
							{
								if (nounit)
								{
									bColumn[k] = Operations<T>.Divide(bColumn[k], a[k, k]);
								}

								BlasVectorKernels<T>.Daxpy(m - k - 1, bColumn.From(k + 1),
									Operations<T>.Negate(bColumn[k]), aColumn.From(k + 1));
								i5 = m;
							}
						}
					}

					return;
				}

				//
				//  Form  B = op( A-1' )*B.
				//
				if (upper)
				{
					// Solving A'x = b with upper A is forward substitution. Row i needs x[0..i-1],
					// which are already solved because i increases.
					for (j = 0; j < n; j++)
					{
						Array1D<T> bColumn = b.Column(j);

						for (i = 0; i < m; i++)
						{
							Array1D<T> aColumn = a.Column(i);
							// alpha is applied to each element just before it is used here,
							// instead of scaling the column in advance.
							temp = Operations<T>.Multiply(alpha, bColumn[i]);

							temp = Operations<T>.Subtract(temp,
								BlasVectorKernels<T>.Ddot(i, aColumn, bColumn));
							i4 = i;

							if (nounit)
							{
								temp = Operations<T>.Divide(temp, a[i, i]);
							}

							bColumn[i] = temp;
						}
					}

					return;
				}

				for (j = 0; j < n; j++)
				{
					Array1D<T> bColumn = b.Column(j);

					for (i = m - 1; i >= 0; i--)
					{
						Array1D<T> aColumn = a.Column(i);
						temp = Operations<T>.Multiply(alpha, bColumn[i]);

						temp = Operations<T>.Subtract(temp,
							BlasVectorKernels<T>.Ddot(m - i - 1, aColumn.From(i + 1), bColumn.From(i + 1)));
						i4 = m;

						if (nounit)
						{
							temp = Operations<T>.Divide(temp, a[i, i]);
						}

						bColumn[i] = temp;
					}
				}
			}
			else
			{
				if (transa == TransposeOperation.Normal)
				{
					//
					// Form B = B*inv( A ).
					//
					if (upper)
					{
						// b*inv(A) with upper A: column j of the result depends on the solved
						// columns 0..j-1, so j runs forward.
						for (j = 0; j < n; j++)
						{
							Array1D<T> bColumn = b.Column(j);
							Array1D<T> aColumn = a.Column(j);

							if (!Operations<T>.EqualTo(alpha, Operations<T>.One))
							{
								BlasVectorKernels<T>.Dscal(m, alpha, bColumn);
								i5 = m;
							}

							for (k = 0; k < j; k++)
							{
								Array1D<T> bK = b.Column(k);

								if (!Operations<T>.EqualTo(aColumn[k], Operations<T>.Zero))
								{
									BlasVectorKernels<T>.Daxpy(m, bColumn, Operations<T>.Negate(aColumn[k]), bK);
									i5 = m;
								}
							}

							if (nounit)
							{
								// The reciprocal is taken once and multiplied through the column
								// instead of dividing m times. With non-exact types this can round
								// differently from dividing each element.
								temp = Operations<T>.Divide(Operations<T>.One, a[j, j]);
								BlasVectorKernels<T>.Dscal(m, temp, bColumn);
								i5 = m;
							}
						}

						return;
					}

					for (j = n - 1; j >= 0; j--)
					{
						Array1D<T> bColumn = b.Column(j);
						Array1D<T> aColumn = a.Column(j);

						if (!Operations<T>.EqualTo(alpha, Operations<T>.One))
						{
							BlasVectorKernels<T>.Dscal(m, alpha, bColumn);
							i5 = m;
						}

						for (k = j + 1; k < n; k++)
						{
							Array1D<T> bK = b.Column(k);

							if (!Operations<T>.EqualTo(aColumn[k], Operations<T>.Zero))
							{
								BlasVectorKernels<T>.Daxpy(m, bColumn, Operations<T>.Negate(aColumn[k]), bK);
								i5 = m;
							}
						}

						if (nounit)
						{
							temp = Operations<T>.Divide(Operations<T>.One, a[j, j]);
							BlasVectorKernels<T>.Dscal(m, temp, bColumn);
							i5 = m;
						}
					}

					return;
				}

				//
				//  Form  B = B*inv( A' ).
				//
				if (upper)
				{
					// b*inv(A') with upper A: column k is finished first. Its multiples are then
					// subtracted from the earlier columns, which are solved later in the walk.
					for (k = n - 1; k >= 0; k--)
					{
						Array1D<T> bColumn = b.Column(k);
						Array1D<T> aColumn = a.Column(k);

						if (nounit)
						{
							temp = Operations<T>.Divide(Operations<T>.One, a[k, k]);
							BlasVectorKernels<T>.Dscal(m, temp, bColumn);
							i5 = m;
						}

						for (j = 0; j < k; j++)
						{
							Array1D<T> bJ = b.Column(j);

							if (!Operations<T>.EqualTo(aColumn[j], Operations<T>.Zero))
							{
								temp = aColumn[j];
								BlasVectorKernels<T>.Daxpy(m, bJ, Operations<T>.Negate(temp), bColumn);
								i5 = m;
							}
						}

						// alpha is applied last here, after column k has fed the other columns.
						// Those columns receive unscaled values and get their own alpha scaling on
						// their turn.
						if (!Operations<T>.EqualTo(alpha, Operations<T>.One))
						{
							BlasVectorKernels<T>.Dscal(m, alpha, bColumn);
							i5 = m;
						}
					}

					return;
				}

				for (k = 0; k < n; k++)
				{
					Array1D<T> bColumn = b.Column(k);
					Array1D<T> aColumn = a.Column(k);

					if (nounit)
					{
						temp = Operations<T>.Divide(Operations<T>.One, a[k, k]);
						BlasVectorKernels<T>.Dscal(m, temp, bColumn);
						i5 = m;
					}

					for (j = k + 1; j < n; j++)
					{
						Array1D<T> bJ = b.Column(j);

						if (!Operations<T>.EqualTo(aColumn[j], Operations<T>.Zero))
						{
							temp = aColumn[j];
							BlasVectorKernels<T>.Daxpy(m, bJ, Operations<T>.Negate(temp), bColumn);
							i5 = m;
						}
					}

					if (!Operations<T>.EqualTo(alpha, Operations<T>.One))
					{
						BlasVectorKernels<T>.Dscal(m, alpha, bColumn);
						i5 = m;
					}
				}
			}
		}
		#endregion
		#endregion
	}
}
