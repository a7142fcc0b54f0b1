using System;

using Extreme;
using Extreme.Mathematics;
using Extreme.Collections;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
	/// <summary>
	/// Implements the BLAS level 1 and 2 operations.
	/// </summary>
	public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="GenericLinearAlgebraOperations{T}" /> class.
		/// </summary>
		public GenericLinearAlgebraOperations()
			: base()
		{
		}
		#endregion

		#region Level 1 BLAS operations
		// Sum of absolute value of the vector
		public override T RealOneNorm(
			int n, ArraySlice<Complex<T>> zx)
		{
			// Sums |Re| + |Im| over n elements rather than complex moduli. It returns zero when n
			// or incx is not positive, so negative strides are not walked backwards here.
			T asum = Operations<T>.Zero;
			T svalue = Operations<T>.Zero;
			int i = 0;
			int nincx = 0;
			Array1D<Complex<T>> _zx = zx.AsArray1D();
			int incx = zx.Stride;
			//     sum of |re(x[i])|+|im(x[i])|; x has incx spacing.

			asum = Operations<T>.Zero;
			svalue = Operations<T>.Zero;
			if (n <= 0 || incx <= 0)
			{
				return asum;
			}
			else if (incx == 1)
			{
				// Code for increment = 1.
				for (i = 0; i < n; i++)
				{
					svalue = Operations<T>.Add(
						svalue, ComplexOneNorm(_zx[i]));
				}
			}
			else
			{
				// Code for increment not equal to 1.
				nincx = n * incx;
				// nincx = n*incx bounds the stored indices. For example, n = 3 and incx = 2 visit
				// indices 0, 2 and 4.
				for (i = 0; i <= nincx - 1; i += incx)
				{
					svalue = Operations<T>.Add(
						svalue, ComplexOneNorm(_zx[i]));
				}
			}
			asum = svalue;
			return asum;
		}


		// Vector 2-norm
		public override T TwoNorm(
			int n, ArraySlice<Complex<T>> x)
		{
			// Computes the Euclidean norm of the interleaved real and imaginary parts as
			// scale*sqrt(ssq), where scale is the largest magnitude seen so far. Squaring only
			// ratios of at most one avoids overflow and underflow. For example, parts 3 and 4 give
			// scale 3 and ssq 1, then scale 4 and ssq 1 + (3/4)^2 = 1.5625, so the norm is 4*1.25
			// = 5.
			T norm = Operations<T>.Zero;
			T scale = Operations<T>.Zero;
			T absxi = Operations<T>.Zero;
			T ssq = Operations<T>.Zero;
			int ix = 0;
			Array1D<Complex<T>> _x = x.AsArray1D();
			int incx = x.Stride;
			if (n < 1 || incx < 1)
			{
				norm = Operations<T>.Zero;
			}
			else
			{
				scale = Operations<T>.Zero;
				// ssq starts at one with scale zero, so the first nonzero part sets ssq to 1 + 1*0
				// = 1. If every part is zero, scale stays zero and the norm is zero.
				ssq = Operations<T>.One;
				// The following loop is equivalent to this call to the LAPACK
				// auxiliary routine:
				// CALL ZLASSQ( N, X, INCX, SCALE, SSQ )
				//
				ix = 0;
				while (incx > 0 ? ix <= (n - 1) * incx : ix >= (n - 1) * incx)
				{
					// Zero parts are skipped. They add nothing, and skipping them keeps a zero
					// scale from being divided.
					if (!Operations<T>.IsZero(_x[ix].Re))
					{
						absxi = Operations<T>.Abs.Invoke(_x[ix].Re);
						if (Operations<T>.LessThan(scale, absxi))
						{
							ssq = Operations<T>.Add(
								Operations<T>.One,
								Operations<T>.Multiply(
									ssq, Operations<T>.PowN.Invoke(
										Operations<T>.Divide(scale, absxi), 2)));
							scale = absxi;
						}
						else
						{
							// Here scale >= absxi > 0, so the division is never by zero.
							ssq = Operations<T>.Add(
								ssq, Operations<T>.PowN.Invoke(Operations<T>.Divide(absxi, scale), 2));
						}
					}
					if (!Operations<T>.IsZero(_x[ix].Im))
					{
						absxi = Operations<T>.Abs.Invoke(_x[ix].Im);
						if (Operations<T>.LessThan(scale, absxi))
						{
							ssq = Operations<T>.Add(
								Operations<T>.One,
								Operations<T>.Multiply(
									ssq, Operations<T>.PowN.Invoke(
										Operations<T>.Divide(scale, absxi), 2)));
							scale = absxi;
						}
						else
						{
							ssq = Operations<T>.Add(
								ssq, Operations<T>.PowN.Invoke(Operations<T>.Divide(absxi, scale), 2));
						}
					}
					ix += incx;
				}
				norm = Operations<T>.Multiply(scale, Operations<T>.Sqrt.Invoke(ssq));
			}
			return norm;
		}

		// Returns the index of the element with the maximum one-norm
		public override int AbsoluteMaxIndex(int n, ArraySlice<Complex<T>> zx)
		{
			int itempResult = 0;
			T zmax = Operations<T>.Zero;
			int i = 0;
			int ix = 0;
			Array1D<Complex<T>> _zx = zx.AsArray1D();
			int incx = zx.Stride;
			// Returns -1 when there are no elements or the stride is not positive. Otherwise the
			// result is the logical position 0 to n-1, not the storage index.
			itempResult = -1;
			if (n < 1 || incx <= 0)
			{
				return itempResult;
			}
			itempResult = 0;
			if (n == 1)
			{
				return itempResult;
			}
			if (incx == 1)
			{
				// Code for increment equal to 1
				zmax = ComplexOneNorm(_zx[0]);
				for (i = 1; i < n; i++)
				{
					// The comparison is strict, so on ties the first largest element is kept.
					if (Operations<T>.GreaterThan(
						ComplexOneNorm(_zx[i]), zmax))
					{
						itempResult = i;
						zmax = ComplexOneNorm(_zx[i]);
					}
				}
			}
			else
			{
				// Code for increment not equal to 1
				ix = 0;
				zmax = ComplexOneNorm(_zx[0]);
				ix += incx;
				for (i = 1; i < n; i++)
				{
					if (Operations<Complex<T>>.Compare(
						ComplexOneNorm(_zx[ix]), zmax) > 0)
					{
						itempResult = i;
						zmax = ComplexOneNorm(_zx[ix]);
					}
					ix += incx;
				}
			}
			return itempResult;
		}


		// Vector multiply and add
		public override void MultiplyAndAddInPlace(
			int n, Complex<T> za, ArraySlice<Complex<T>> zx,
			ArraySlice<Complex<T>> zy)
		{
			int i = 0;
			int ix = 0;
			int iy = 0;
			Array1D<Complex<T>> _zx = zx.AsArray1D();
			int incx = zx.Stride;
			Array1D<Complex<T>> _zy = zy.AsArray1D();
			int incy = zy.Stride;
			// constant times a vector plus a vector.
			if (n <= 0)
			{
				return;
			}
			// A zero multiplier cannot change y, so y is never read or written in that case.
			if (Operations<T>.IsZero(ComplexOneNorm(za)))
			{
				return;
			}
			if (incx == 1 && incy == 1)
			{
				// code for both increments equal to 1
				Extreme.BlasVectorKernels<T>.AddScaled(
					n, zy, za, zx);
				i = n;
				return;
			}

			// code for unequal increments or equal increments
			// not equal to 1
			ix = 0;
			iy = 0;
			if (incx < 0)
			{
				// With a negative increment the walk starts at storage index (1 - n)*incx, so
				// logical element 0 is the last one stored. For example, n = 3 and incx = -2 visit
				// 4, 2 and 0.
				ix = (-n + 1) * incx;
			}
			if (incy < 0)
			{
				iy = (-n + 1) * incy;
			}
			for (i = 0; i < n; i++)
			{
				_zy[iy] = Operations<Complex<T>>.Add(_zy[iy], Operations<Complex<T>>.Multiply(za, _zx[ix]));
				ix += incx;
				iy += incy;
			}
		}

		// Copy a vector
		public override void Copy(int n, ArraySlice<Complex<T>> zx, ArraySlice<Complex<T>> zy)
		{
			int i = 0;
			int ix = 0;
			int iy = 0;
			Array1D<Complex<T>> _zx = zx.AsArray1D();
			int incx = zx.Stride;
			Array1D<Complex<T>> _zy = zy.AsArray1D();
			int incy = zy.Stride;
			//     copies a vector, x, to a vector, y.

			if (n <= 0)
			{
				return;
			}
			if (incx == 1 && incy == 1)
			{
				// Code for both increments equal to 1
				VectorDataOperations<Complex<T>>.Copy(n, zx, zy);
				i = n;
				return;
			}

			//     code for unequal increments or equal increments
			//       not equal to 1

			ix = 0;
			iy = 0;
			if (incx < 0)
			{
				ix = (-n + 1) * incx;
			}
			if (incy < 0)
			{
				iy = (-n + 1) * incy;
			}
			for (i = 0; i < n; i++)
			{
				_zy[iy] = _zx[ix];
				ix += incx;
				iy += incy;
			}
		}

		// Dot product of conjugated vectors.
		public override Complex<T> ConjugateDotProduct(int n, ArraySlice<Complex<T>> zx, ArraySlice<Complex<T>> zy)
		{
			Complex<T> tempResult = Complex<T>.Zero;
			Complex<T> ztemp = Complex<T>.Zero;
			int i = 0;
			int ix = 0;
			int iy = 0;
			Array1D<Complex<T>> _zx = zx.AsArray1D();
			int incx = zx.Stride;
			Array1D<Complex<T>> _zy = zy.AsArray1D();
			int incy = zy.Stride;
			// forms the dot product of a vector.

			ztemp = Complex<T>.Zero;
			tempResult = Complex<T>.Zero;
			if (n <= 0)
			{
				return tempResult;
			}
			if (incx == 1 && incy == 1)
			{
				ztemp = Operations<Complex<T>>.Add(ztemp, Extreme.BlasVectorKernels<T>.ConjugateDot(
					n, zx, zy));
				i = n;
			}
			else
			{
				//    code for unequal increments or equal increments
				//      not equal to 1

				ix = 0;
				iy = 0;
				if (incx < 0)
				{
					ix = (-n + 1) * incx;
				}
				if (incy < 0)
				{
					iy = (-n + 1) * incy;
				}
				for (i = 0; i < n; i++)
				{
					// The first argument is conjugated, matching the conjugated dot product.
					ztemp = Operations<Complex<T>>.Add(ztemp, Operations<Complex<T>>.ConjugateMultiply.Invoke(_zx[ix], _zy[iy]));
					ix += incx;
					iy += incy;
				}
			}
			tempResult = ztemp;
			return tempResult;
		}

		// Vector dot product
		public override Complex<T> DotProduct(int n, ArraySlice<Complex<T>> zx, ArraySlice<Complex<T>> zy)
		{
			Complex<T> tempResult = Complex<T>.Zero;
			Complex<T> ztemp = Complex<T>.Zero;
			int i = 0;
			int ix = 0;
			int iy = 0;
			Array1D<Complex<T>> _zx = zx.AsArray1D();
			int incx = zx.Stride;
			Array1D<Complex<T>> _zy = zy.AsArray1D();
			int incy = zy.Stride;
			// forms the dot product of a vector.

			ztemp = Complex<T>.Zero;
			tempResult = Complex<T>.Zero;
			if (n <= 0)
			{
				return tempResult;
			}
			if (incx == 1 && incy == 1)
			{
				// code for both increments equal to 1
				ztemp = Operations<Complex<T>>.Add(ztemp, Extreme.BlasVectorKernels<T>.Dot(
					n, zx, zy));
				i = n;
			}
			else
			{
				// code for unequal increments or equal increments
				//   not equal to 1

				ix = 0;
				iy = 0;
				if (incx < 0)
				{
					ix = (-n + 1) * incx;
				}
				if (incy < 0)
				{
					iy = (-n + 1) * incy;
				}
				for (i = 0; i < n; i++)
				{
					ztemp = Operations<Complex<T>>.Add(ztemp, Operations<Complex<T>>.Multiply(_zx[ix], _zy[iy]));
					ix += incx;
					iy += incy;
				}
			}
			tempResult = ztemp;
			return tempResult;
		}

		// Apply plane rotation
		public override void Rotate(int n, ArraySlice<Complex<T>> cx, ArraySlice<Complex<T>> cy,
			T c, T s)
		{
			int i = 0;
			int ix = 0;
			int iy = 0;
			// stemp holds the new x value so that y can still be updated from the old x before x
			// is overwritten.
			Complex<T> stemp = Complex<T>.Zero;
			Array1D<Complex<T>> _cx = cx.AsArray1D();
			int incx = cx.Stride;
			Array1D<Complex<T>> _cy = cy.AsArray1D();
			int incy = cy.Stride;
			if (n <= 0)
			{
				return;
			}
			if (incx == 1 && incy == 1)
			{
				// code for both increments equal to 1
				for (i = 0; i < n; i++)
				{
					stemp = Operations<Complex<T>>.Add(
						Operations<Complex<T>>.Multiply((Complex<T>)c, _cx[i]),
						Operations<Complex<T>>.Multiply((Complex<T>)s, _cy[i]));
					_cy[i] =
						Operations<Complex<T>>.Subtract(
						Operations<Complex<T>>.Multiply((Complex<T>)c, _cy[i]),
						Operations<Complex<T>>.Multiply((Complex<T>)s, _cx[i]));
					_cx[i] = stemp;
				}
				return;
			}

			// code for unequal increments of either
			//   nonunit increments.

			ix = 0;
			iy = 0;
			if (incx < 0)
			{
				ix = (-n + 1) * incx;
			}
			if (incy < 0)
			{
				iy = (-n + 1) * incy;
			}
			for (i = 0; i < n; i++)
			{
				stemp = Operations<Complex<T>>.Add(
					Operations<Complex<T>>.Multiply((Complex<T>)c, _cx[ix]),
					Operations<Complex<T>>.Multiply((Complex<T>)s, _cy[iy]));
				_cy[iy] =
					Operations<Complex<T>>.Subtract(
					Operations<Complex<T>>.Multiply((Complex<T>)c, _cy[iy]),
					Operations<Complex<T>>.Multiply((Complex<T>)s, _cx[ix]));
				_cx[ix] = stemp;
				ix += incx;
				iy += incy;
			}
		}

		// Multiply a vector by a real number
		public override void MultiplyInPlace(int n, T da, ArraySlice<Complex<T>> zx)
		{
			int i = 0;
			int nincx = 0;
			Array1D<Complex<T>> _zx = zx.AsArray1D();
			int incx = zx.Stride;
			//     scales a vector by a constant.

			if (n <= 0 || incx <= 0)
			{
				return;
			}
			if (incx == 1)
			{
				// code for increment equal to 1
				Extreme.BlasVectorKernels<T>.Zscal(n, new Complex<T>(da), zx);
				i = n;
				return;
			}

			// code for increment not equal to 1

			nincx = n * incx;
			for (i = 0; i <= nincx - 1; i += incx)
			{
				_zx[i] = Operations<Complex<T>>.Multiply(new Complex<T>(da), _zx[i]);
			}
		}
		#endregion

		#region Level 2 BLAS functions

		// Multiply by a general band matrix
		public override void BandMultiplyAndAddInPlace(
			TransposeOperation trans, int m, int n, int kl, int ku,
			Complex<T> alpha, Array2D<Complex<T>> a,
			ArraySlice<Complex<T>> x, Complex<T> beta,
			ArraySlice<Complex<T>> y)
		{
			// Computes y := alpha*op(A)*x + beta*y, where A is an m by n band matrix with kl
			// sub-diagonals and ku super-diagonals, stored column by column in band form. On any
			// invalid argument it reports an error and returns with y unchanged.
			Complex<T> temp = Complex<T>.Zero;
			int i = 0;
			int info = 0;
			int ix = 0;
			int iy = 0;
			int j = 0;
			int jx = 0;
			int jy = 0;
			int k = 0;
			int kx = 0;
			int ky = 0;
			int lenx = 0;
			int leny = 0;
			int kup1 = 0;
			bool noconj = false;
			int lda = a.LeadingDimension;
			Array1D<Complex<T>> _x = x.AsArray1D();
			int incx = x.Stride;
			Array1D<Complex<T>> _y = y.AsArray1D();
			int incy = y.Stride;

			//       ZGBMV  computes the matrix vector product

			//          y := alpha*A*x + beta*y   or   y := alpha*A'*x + beta*y,

			//       where alpha and beta are scalars, x and y are vectors and A is an
			//       m by n band matrix, with kl sub-diagonals and ku super-diagonals.

			// Parameters

			//  TRANS  - CHARACTER.
			//           On entry, TRANS specifies the operation to be performed as
			//           follows:

			//              TRANS = 'N' or 'n'   y := alpha*A*x + beta*y.

			//              TRANS = 'T' or 't'   y := alpha*A'*x + beta*y.

			//              TRANS = 'C' or 'c'   y := alpha*conjg( A' )*x + beta*y.

			//           Unchanged on exit.

			//  M      - INTEGER.
			//           On entry, M specifies the number of rows of the matrix A.
			//           M must be at least zero.
			//           Unchanged on exit.

			//  N      - INTEGER.
			//           On entry, N specifies the number of columns of the matrix A.
			//           N must be at least zero.
			//           Unchanged on exit.

			//  KL     - INTEGER.
			//           On entry, KL specifies the number of sub-diagonals of the
			//           matrix A. KL must satisfy  0 .le. KL.
			//           Unchanged on exit.

			//  KU     - INTEGER.
			//           On entry, KU specifies the number of super-diagonals of the
			//           matrix A. KU must satisfy  0 .le. KU.
			//           Unchanged on exit.

			//  ALPHA  - COMPLEX*16      .
			//           On entry, ALPHA specifies the scalar alpha.
			//           Unchanged on exit.

			//  A      - COMPLEX*16       array of DIMENSION ( LDA, n ).
			//           Before entry, the leading ( kl + ku + 1 ) by n part of the
			//           array A must contain the matrix of coefficients, supplied
			//           column by column, with the leading diagonal of the matrix in
			//           row ( ku + 1 ) of the array, the first super-diagonal
			//           starting at position 2 in row ku, the first sub-diagonal
			//           starting at position 1 in row ( ku + 2 ), and so on.
			//           Elements in the array A that do not correspond to elements
			//           in the band matrix (such as the top left ku by ku triangle)
			//           are not referenced.
			//           The following program segment will transfer a band matrix
			//           from conventional full matrix storage to band storage:

			//                 DO 20, J = 1, N
			//                    K = KU + 1 - J
			//                    DO 10, I = MAX( 1, J - KU ),
			//                      MIN( M, J + KL )
			//                       A( K + I, J ) = matrix( i, j )
			//              10    CONTINUE
			//              20 CONTINUE

			//           Unchanged on exit.

			//  LDA    - INTEGER.
			//           On entry, LDA specifies the first dimension of A as declared
			//           in the calling (sub) program. LDA must be at least
			//           ( kl + ku + 1 ).
			//           Unchanged on exit.

			//  X      - COMPLEX*16       array of DIMENSION at least
			//           ( 1 + ( n - 1 )*abs( INCX ) ) when TRANS = 'N' or 'n'
			//           and at least
			//           ( 1 + ( m - 1 )*abs( INCX ) ) otherwise.
			//           Before entry, the incremented array X must contain the
			//           vector x.
			//           Unchanged on exit.

			//  INCX   - INTEGER.
			//           On entry, INCX specifies the increment for the elements of
			//           X. INCX must not be zero.
			//           Unchanged on exit.

			//  BETA   - COMPLEX*16      .
			//           On entry, BETA specifies the scalar beta. When BETA is
			//           supplied as zero then Y need not be set on input.
			//           Unchanged on exit.

			//  Y      - COMPLEX*16       array of DIMENSION at least
			//           ( 1 + ( m - 1 )*abs( INCY ) ) when TRANS = 'N' or 'n'
			//           and at least
			//           ( 1 + ( n - 1 )*abs( INCY ) ) otherwise.
			//           Before entry, the incremented array Y must contain the
			//           vector y. On exit, Y is overwritten by the updated vector y.

			//  INCY   - INTEGER.
			//           On entry, INCY specifies the increment for the elements of
			//           Y. INCY must not be zero.
			//           Unchanged on exit.


			//  Further Details
			// =========

			//  Level 2 Blas routine.
			//  The vector and matrix arguments are not referenced when N = 0, or M = 0

			info = 0;
			// The info codes give the position of the bad argument in the ZGBMV parameter list:
			// trans 1, m 2, n 3, kl 4, ku 5, lda 8, incx 10, incy 13.
			if (!(trans == TransposeOperation.NoTranspose
				|| trans == TransposeOperation.ConjugateTranspose
				|| trans == TransposeOperation.Transpose))
			{
				info = 1;
			}
			else if (m < 0)
			{
				info = 2;
			}
			else if (n < 0)
			{
				info = 3;
			}
			else if (kl < 0)
			{
				info = 4;
			}
			else if (ku < 0)
			{
				info = 5;
			}
			else if (lda < (kl + ku + 1))
			{
				info = 8;
			}
			else if (incx == 0)
			{
				info = 10;
			}
			else if (incy == 0)
			{
				info = 13;
			}
			if (info != 0)
			{
				ManagedLapack.ReportError("ZGBMV ", info);
				return;
			}

			// Quick return if possible.

			if (m == 0 || n == 0 || (
				Object.Equals(alpha, Complex<T>.Zero) && Object.Equals(beta, Complex<T>.One)))
			{
				return;
			}

			// Set  LENX  and  LENY, the lengths of the vectors x and y, and set
			// up the start points in  X  and  Y.

			noconj = (trans == TransposeOperation.Transpose);
			if (trans == TransposeOperation.NoTranspose)
			{
				lenx = n;
				leny = m;
			}
			else
			{
				lenx = m;
				leny = n;
			}
			// kx and ky are 1-based start positions; the loops subtract one before indexing. With
			// a negative increment the vector is walked from its far end. For example, lenx = 3
			// and incx = -2 give kx = 1 + 4 = 5, so the walk starts at index 4.
			if (incx > 0)
			{
				kx = 1;
			}
			else
			{
				kx = 1 - (lenx - 1) * incx;
			}
			if (incy > 0)
			{
				ky = 1;
			}
			else
			{
				ky = 1 - (leny - 1) * incy;
			}

			// Start the operations. In this version the elements of A are
			// accessed sequentially with one pass through the band part of A.

			// First form  y := beta*y.

			if (!Object.Equals(beta, Complex<T>.One))
			{
				if (incy == 1)
				{
					// A zero beta writes zeros outright instead of multiplying. This keeps any NaN
					// or infinity already in y from leaking into the result, so y need not be set
					// on input.
					if (Object.Equals(beta, Complex<T>.Zero))
					{
						VectorDataOperations<Complex<T>>.SetValue(
							leny, Complex<T>.Zero, y);
						i = leny;
					}
					else
					{
						Extreme.BlasVectorKernels<T>.Zscal(leny, beta, y);
						i = leny;
					}
				}
				else
				{
					iy = ky - 1;
					if (Object.Equals(beta, Complex<T>.Zero))
					{
						for (i = 0; i < leny; i++)
						{
							_y[iy] = Complex<T>.Zero;
							iy += incy;
						}
					}
					else
					{
						for (i = 0; i < leny; i++)
						{
							_y[iy] = Operations<Complex<T>>.Multiply(beta, _y[iy]);
							iy += incy;
						}
					}
				}
			}
			// The beta scaling must run before this check. With alpha zero, y still has to end up
			// as beta*y.
			if (Object.Equals(alpha, Complex<T>.Zero))
			{
				return;
			}
			kup1 = ku + 1;
			if (trans == TransposeOperation.NoTranspose)
			{
				// Form  y := alpha*A*x + y.
				jx = kx - 1;
				if (incy == 1)
				{
					for (j = 0; j < n; j++)
					{
						var aj = a.Column(j);
						if (!Object.Equals(_x[jx], Complex<T>.Zero))
						{
							temp = Operations<Complex<T>>.Multiply(alpha, _x[jx]);
							// Column j keeps row i of the matrix at band row k + i, where k = ku -
							// j in 0-based terms. For example, with ku = 1 the diagonal element
							// (0,0) sits at band row 1, and (1,2) sits at band row 0 of column 2.
							k = kup1 - (j + 1);
							// Only rows from max(0, j - ku) to min(m - 1, j + kl) fall inside the
							// band. For example, with m = 4, kl = 1 and ku = 1, column 2 covers
							// rows 1 to 3.
							for (i = Math.Max(1, (j + 1) - ku) - 1; i < Math.Min(m, j + 1 + kl); i++)
							{
								_y[i] = Operations<Complex<T>>.Add(_y[i], Operations<Complex<T>>.Multiply(temp, aj[k + i]));
							}
						}
						jx += incx;
					}
				}
				else
				{
					for (j = 0; j < n; j++)
					{
						if (!Object.Equals(_x[jx], Complex<T>.Zero))
						{
							var aj = a.Column(j);
							temp = Operations<Complex<T>>.Multiply(alpha, _x[jx]);
							iy = ky - 1;
							k = kup1 - (j + 1);
							for (i = Math.Max(1, (j + 1) - ku) - 1; i < Math.Min(m, j + 1 + kl); i++)
							{
								_y[iy] = Operations<Complex<T>>.Add(_y[iy], Operations<Complex<T>>.Multiply(temp, aj[k + i]));
								iy += incy;
							}
						}
						jx += incx;
						// After the first ku columns, the first band row of each column moves down
						// by one matrix row. The start of y therefore advances by one stride per
						// column from there on.
						if (j + 1 > ku)
						{
							ky += incy;
						}
					}
				}
				return;
			}
			else
			{
				// Form  y := alpha*A'*x + y, or y := alpha*conj(A')*x + y
				iy = ky - 1;
				if (incx == 1)
				{
					for (j = 0; j < n; j++)
					{
						var aj = a.Column(j);
						temp = Complex<T>.Zero;
						k = kup1 - (j + 1);
						if (noconj)
						{
							for (i = Math.Max(1, (j + 1) - ku) - 1; i < Math.Min(m, j + 1 + kl); i++)
							{
								temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.Multiply(
									aj[k + i], _x[i]));
							}
						}
						else
						{
							for (i = Math.Max(1, (j + 1) - ku) - 1; i < Math.Min(m, j + 1 + kl); i++)
							{
								temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.ConjugateMultiply(aj[k + i], _x[i]));
							}
						}
						_y[iy] = Operations<Complex<T>>.Add(_y[iy], Operations<Complex<T>>.Multiply(alpha, temp));
						iy += incy;
					}
				}
				else
				{
					for (j = 0; j < n; j++)
					{
						var aj = a.Column(j);
						temp = Complex<T>.Zero;
						jx = kx - 1;
						k = kup1 - (j + 1);
						if (noconj)
						{
							for (i = Math.Max(1, (j + 1) - ku) - 1; i < Math.Min(m, j + 1 + kl); i++)
							{
								temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.Multiply(aj[k + i], _x[jx]));
								jx += incx;
							}
						}
						else
						{
							for (i = Math.Max(1, (j + 1) - ku) - 1; i < Math.Min(m, j + 1 + kl); i++)
							{
								temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.ConjugateMultiply(aj[k + i], _x[jx]));
								jx += incx;
							}
						}
						_y[iy] = Operations<Complex<T>>.Add(_y[iy], Operations<Complex<T>>.Multiply(alpha, temp));
						iy += incy;
						// This has the same reason as the ky shift in the non-transposed case.
						// Once j passes ku, the first x element used by the next column moves one
						// stride further along.
						if (j + 1 > ku)
						{
							kx += incx;
						}
					}
				}
				return;
			}
		}
		#endregion
	}
}
