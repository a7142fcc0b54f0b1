using System;
using Extreme;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.Generic;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    /// <summary>
    /// Encapsulates the methods of managed LAPACK for generic eigenvalue problems for dense matrices.
    /// </summary>
    /// <typeparam name="A">The type of the matrix elements.</typeparam>
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Returns the value of the one norm, or the Frobenius norm, or the infinity norm, or the element with
        /// maximum absolute value of a complex Hermitian matrix.
        /// </summary>
        /// <param name="norm">Specifies the norm to be returned.</param>
        /// <param name="triangle">Specifies whether the upper or lower triangular part of the matrix is referenced.</param>
        /// <param name="n">The order of the matrix.</param>
        /// <param name="a">The Hermitian matrix whose selected norm is to be returned.</param>
        /// <param name="work">An array of length N used to hold the row sums. Only referenced for the one and infinity norms.</param>
        /// <returns>
        /// The selected norm of the matrix.
        /// </returns>
        public static A Zlanhe(MatrixNorm norm, MatrixTriangle triangle, int n, Array2D<Complex<A>> a, Array1D<A> work)
        {
            // Adapted from LAPACK routine ZLANHE

            A value;

            A absa, sum, scale, ssq;
            int i, j;

            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;

            if (n == 0)
            {
                value = zero;
            }
            else if (norm == MatrixNorm.MaxAbsNorm)
            {
                // Find max(abs(A(i,j))).

                value = zero;

                if (triangle == MatrixTriangle.Upper)
                {
                    for (j = 0; j < n; j++)
                    {
                        Array1D<Complex<A>> column = a.Column(j);
                        for (i = 0; i < j; i++)
                        {
                            absa = Complex<A>.Abs(column[i]);

                            // The second test is true for the value that the one-argument Disnan treats
                            // as special, so it is passed on to the result and not lost in the
                            // comparison.
                            if (Operations<A>.LessThan(value, absa) || ManagedLapack<A>.Disnan(absa))
                            {
                                value = absa;
                            }
                        }

                        absa = Operations<A>.Abs.Invoke(a[j, j].Re);

                        if (Operations<A>.LessThan(value, absa) || ManagedLapack<A>.Disnan(absa))
                        {
                            value = absa;
                        }
                    }
                }
                else
                {
                    for (j = 0; j < n; j++)
                    {
                        Array1D<Complex<A>> column = a.Column(j);

                        absa = Operations<A>.Abs.Invoke(a[j, j].Re);

                        if (Operations<A>.LessThan(value, absa) || ManagedLapack<A>.Disnan(absa))
                        {
                            value = absa;
                        }

                        for (i = j + 1; i < n; i++)
                        {
                            absa = Complex<A>.Abs(column[i]);

                            if (Operations<A>.LessThan(value, absa) || ManagedLapack<A>.Disnan(absa))
                            {
                                value = absa;
                            }
                        }
                    }
                } 
            }
            else if (norm == MatrixNorm.InfinityNorm || norm == MatrixNorm.OneNorm)
            {
                // Find normI(A) ( = norm1(A), since A is Hermitian).

                value = zero;

                // Because A is Hermitian its one norm and infinity norm are the same, so a single
                // column-sum pass gives both values.
                if (triangle == MatrixTriangle.Upper)
                {
                    for (j = 0; j < n; j++)
                    {
                        Array1D<Complex<A>> column = a.Column(j);
                        sum = zero;

                        for (i = 0; i < j; i++)
                        {
                            absa = Complex<A>.Abs(column[i]);
                            sum = Operations<A>.Add(sum, absa);
                            // In the upper case work(i) gathers the lower part of row i from later
                            // columns; each work[j] is first written when column j ends and only
                            // added to by later columns, so no clearing is needed.
                            work[i] = Operations<A>.Add(work[i], absa);
                        }

                        work[j] = Operations<A>.Add(sum, Operations<A>.Abs.Invoke(a[j, j].Re));
                    }

                    for (i = 0; i < n; i++)
                    {
                        sum = work[i];
                        if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                        {
                            value = sum;
                        }
                    }
                }
                else
                {
                    // In the lower case work collects the upper part of row j from earlier
                    // columns, so it must start at zero.
                    VectorOperations.SetValue<A>(n, zero, work);

                    for (j = 0; j < n; j++)
                    {
                        Array1D<Complex<A>> column = a.Column(j);
                        sum = Operations<A>.Add(work[j], Operations<A>.Abs.Invoke(a[j, j].Re));

                        for (i = j + 1; i < n; i++)
                        {
                            absa = Complex<A>.Abs(column[i]);
                            sum = Operations<A>.Add(sum, absa);
                            work[i] = Operations<A>.Add(work[i], absa);
                        }

                        if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                        {
                            value = sum;
                        }
                    }
                }
            }
            else if (norm == MatrixNorm.FrobeniusNorm)
            {
                    // Find normF(A).
                
                    scale = zero;
                    ssq = one;

                    if (triangle == MatrixTriangle.Upper)
                    {
                        // Only the strict upper triangle is summed here; each off-diagonal entry
                        // appears twice in the full matrix, so ssq is doubled below before the
                        // diagonal is added.
                        for (j = 1; j < n; j++)
                        {
                            ManagedLapack<A>.Zlassq(j, a.Column(j), ref scale, ref ssq);
                        }
                    }
                    else
                    {
                        for (j = 0; j < n - 1; j++)
                        {
                            ManagedLapack<A>.Zlassq(n - j - 1, a.ColumnFrom(j + 1, j), ref scale, ref ssq);
                        }
                    }

                    // Doubling ssq while scale stays fixed doubles the sum of squares, which
                    // counts the mirrored lower triangle.
                    ssq = Operations<A>.Multiply(Operations<A>.FromInt32(2), ssq);
                    
                    for (i = 0; i < n; i++)
                    {
                        // Zero diagonal entries are skipped, which also keeps scale = 0 from being
                        // a divisor in the else branch.
                        if (Operations<A>.NotEqualTo(a[i, i].Re, zero))
                        {
                            absa = Operations<A>.Abs.Invoke(a[i, i].Re);

                            if (Operations<A>.LessThan(scale, absa))
                            {
                                // When a larger entry appears, the old sum is rescaled to the new
                                // scale: ssq' = 1 + ssq * (old/new)^2. For example scale 2, ssq 1
                                // and a new entry 4 give ssq 1.25 and scale 4, and 4 * sqrt(1.25)
                                // = sqrt(20).
                                ssq = Operations<A>.Add(one, Operations<A>.Multiply(ssq, Math<A>.Pow(Operations<A>.Divide(scale, absa), 2)));
                                scale = absa;
                            }
                            else
                            {
                                ssq = Operations<A>.Add(ssq, Math<A>.Pow(Operations<A>.Divide(absa, scale), 2));
                            }  
                        }
                    }
                    
                    value = Operations<A>.Multiply(scale, Operations<A>.Sqrt.Invoke(ssq));
                   
            }
            else
            {
                value = zero;
            }

            return value;
        }

        /// <summary>
        /// Reduces <c>nb</c> rows and columns of a complex Hermitian matrix to real tridiagonal form
        /// by a unitary similarity transformation.
        /// </summary>
        /// <param name="triangle">Specifies whether the upper or lower triangular part of the matrix is stored.</param>
        /// <param name="n">The order of the matrix.</param>
        /// <param name="nb">The number of rows and columns to be reduced.</param>
        /// <param name="a">The Hermitian matrix to be reduced.</param>
        /// <param name="e">The off-diagonal elements of the tridiagonal matrix.</param>
        /// <param name="tau">The scalar factors of the elementary reflectors.</param>
        /// <param name="w">The matrix needed to update the unreduced part of <c>a</c>.</param>
        public static void Zlatrd(MatrixTriangle triangle, int n, int nb, Array2D<Complex<A>> a, Array1D<A> e, Array1D<Complex<A>> tau, Array2D<Complex<A>> w)
        {
            // Adapted from LAPACK routine ZLATRD

            LinearAlgebraOperations<A> blas = CoreImplementations<A>.LinearAlgebra;
            Complex<A> zero = Complex<A>.Zero;
            Complex<A> one = Complex<A>.One;
            Complex<A> half = new Complex<A>(Operations<A>.FromDouble.Invoke(0.5), Operations<A>.Zero);
            int i, iw;
            Complex<A> aval = Complex<A>.Zero;

            if (n <= 0)
            {
                return;
            }

            if (triangle == MatrixTriangle.Upper)
            {
                // Each pass reduces column i, from the last column down to n - nb; iw is the
                // matching column of w, so w holds nb columns with the newest at iw = nb - 1.
                for (i = n - 1; i >= n - nb; i--)
                {
                    iw = i - n + nb;
                    if (i + 1 < n)
                    {
                        // The diagonal of a Hermitian matrix is real, so any imaginary part left
                        // by rounding is dropped before and after the rank-2 update.
                        a[i, i] = new Complex<A>(a[i, i].Re);
                        // The conjugate of the w row is taken in place so the product uses
                        // conj(W), then taken again to restore w; the same pair of calls wraps the
                        // row of a below.
                        ManagedLapack<A>.Zlacgv(n - i - 1, w.RowFrom(i, iw + 1));
                        // Applies the updates of the columns already reduced to column i: A(:,i)
                        // -= A * conj(W(i,:))' and then A(:,i) -= W * conj(A(i,:))'.
                        blas.MultiplyAndAddInPlace(TransposeOperation.None, i + 1, n - i - 1, Operations<Complex<A>>.Negate(one), a.From(0, i + 1), w.RowFrom(i, iw + 1), one, a.Column(i));
                        ManagedLapack<A>.Zlacgv(n - i - 1, w.RowFrom(i, iw + 1));
                        ManagedLapack<A>.Zlacgv(n - i - 1, a.RowFrom(i, i + 1));
                        blas.MultiplyAndAddInPlace(TransposeOperation.None, i + 1, n - i - 1, Operations<Complex<A>>.Negate(one), w.From(0, iw + 1), a.RowFrom(i, i + 1), one, a.Column(i));
                        ManagedLapack<A>.Zlacgv(n - i - 1, a.RowFrom(i, i + 1));
                        a[i, i] = new Complex<A>(a[i, i].Re);
                    }

                    if (i + 1 > 1)
                    {
                        aval = a[i - 1, i];
                        // Builds the reflector H(i-1) that zeroes A(0:i-2, i); aval receives beta,
                        // which is real, so e keeps only its real part.
                        ManagedLapack<A>.Zlarfg(i, ref aval, a.Column(i), out tau.Values[tau.GetIndex(i - 1)]);

                        e[i - 1] = aval.Re;

                        // The element is set to one so the column can serve directly as the
                        // reflector vector v; the caller sees one here, not beta.
                        a[i - 1, i] = one;

                        // Forms w = A * v over the unreduced leading i by i block, before it is
                        // corrected for the columns reduced earlier.
                        blas.HermitianMultiplyAndAddInPlace(MatrixTriangle.Upper, i, one, a, a.Column(i), zero, w.Column(iw));

                        if ((i + 1) < n)
                        {
                            blas.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, i, n - i - 1, one, w.From(0, iw + 1), a.Column(i), zero, w.ColumnFrom(i + 1, iw));

                            blas.MultiplyAndAddInPlace(TransposeOperation.None, i, n - i - 1, Operations<Complex<A>>.Negate(one), a.From(0, i + 1), w.ColumnFrom(i + 1, iw), one, w.Column(iw));

                            blas.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, i, n - i - 1, one, a.From(0, i + 1), a.Column(i), zero, w.ColumnFrom(i + 1, iw));

                            blas.MultiplyAndAddInPlace(TransposeOperation.None, i, n - i - 1, Operations<Complex<A>>.Negate(one), w.From(0, iw + 1), w.ColumnFrom(i + 1, iw), one, w.Column(iw));
                        }

                        // Scaling by tau and adding alpha * v, with alpha = -tau/2 * (w^H v),
                        // gives the w used in the rank-2 update A - v w^H - w v^H.
                        blas.MultiplyInPlace(i, tau[i - 1], w.Column(iw));

                        aval = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(half, tau[(i - 1)]), blas.ConjugateDotProduct(i, w.Column(iw), a.Column(i))));

                        blas.MultiplyAndAddInPlace(i, aval, a.Column(i), w.Column(iw));
                    }
                }
            }
            else
            {
                // The lower case goes forward from column 0, so row i of a and w holds the i
                // entries produced by earlier steps.
                for (i = 0; i <= nb - 1; i++)
                {
                    a[i, i] = new Complex<A>(a[i, i].Re);
                    ManagedLapack<A>.Zlacgv(i, w.Row(i));
                    blas.MultiplyAndAddInPlace(TransposeOperation.None, n - i, i, Operations<Complex<A>>.Negate(one), a.From(i, 0), w.Row(i), one, a.ColumnFrom(i, i));
                    ManagedLapack<A>.Zlacgv(i, w.Row(i));

                    ManagedLapack<A>.Zlacgv(i, a.Row(i));
                    blas.MultiplyAndAddInPlace(TransposeOperation.None, n - i, i, Operations<Complex<A>>.Negate(one), w.From(i, 0), a.Row(i), one, a.ColumnFrom(i, i));
                    ManagedLapack<A>.Zlacgv(i, a.Row(i));

                    a[i, i] = new Complex<A>(a[i, i].Re);

                    if ((i + 1) < n)
                    {
                        aval = a[i + 1, i];
                        // The slice starts at row min(i + 3, n) - 1, which is i + 2 unless that
                        // passes the end, so the call never gets a start row beyond the last row
                        // when n - i - 1 is 1.
                        ManagedLapack<A>.Zlarfg(n - i - 1, ref aval, a.ColumnFrom(Math.Min(i + 3, n) - 1, i), out tau.Values[tau.GetIndex(i)]);
                        e[i] = aval.Re;

                        // As in the upper case, v(1) is stored as one in place of beta until the
                        // block update is done by the caller.
                        a[i + 1, i] = one;

                        blas.HermitianMultiplyAndAddInPlace(MatrixTriangle.Lower, n - i - 1, one, a.From(i + 1, i + 1), a.ColumnFrom(i + 1, i), zero, w.ColumnFrom(i + 1, i));
                        blas.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, n - i - 1, i, one, w.From(i + 1, 0), a.ColumnFrom(i + 1, i), zero, w.Column(i));
                        blas.MultiplyAndAddInPlace(TransposeOperation.None, n - i - 1, i, Operations<Complex<A>>.Negate(one), a.From(i + 1, 0), w.Column(i), one, w.ColumnFrom(i + 1, i));

                        blas.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, n - i - 1, i, one, a.From(i + 1, 0), a.ColumnFrom(i + 1, i), zero, w.Column(i));

                        blas.MultiplyAndAddInPlace(TransposeOperation.None, n - i - 1, i, Operations<Complex<A>>.Negate(one), w.From(i + 1, 0), w.Column(i), one, w.ColumnFrom(i + 1, i));

                        blas.MultiplyInPlace(n - i - 1, tau[i], w.ColumnFrom(i + 1, i));

                        aval = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(half, tau[i]), blas.ConjugateDotProduct(n - i - 1, w.ColumnFrom(i + 1, i), a.ColumnFrom(i + 1, i))));
                        blas.MultiplyAndAddInPlace(n - i - 1, aval, a.ColumnFrom(i + 1, i), w.ColumnFrom(i + 1, i));
                    }
                }
            }

        }
        
        /// <summary>
        /// Multiplies a complex matrix <c>a</c> by a real square matrix <c>b</c> and stores the result
        /// in the complex matrix <c>c</c>.
        /// </summary>
        /// <param name="m">The number of rows of the matrix <c>a</c>.</param>
        /// <param name="n">The number of columns of the matrix <c>a</c> and the order of <c>b</c>.</param>
        /// <param name="a">A complex matrix.</param>
        /// <param name="b">A real square matrix.</param>
        /// <param name="c">The complex result matrix.</param>
        /// <param name="rwork">A real work array of length at least 2 * <c>m</c> * <c>n</c>.</param>
        public static void Zlacrm(int m, int n, Array2D<Complex<A>> a, Array2D<A> b, Array2D<Complex<A>> c, Array1D<A> rwork)
		{
			// Adapted from LAPACK routine ZLACRM

			LinearAlgebraOperations<A> blas = CoreImplementations<A>.LinearAlgebra;
			A one = Operations<A>.One;
			A zero = Operations<A>.Zero;
			int j, i, ird; 

			if (m==0 || n==0)
			{
				return;
			}

			for (j = 0; j < n; j++)
			{
				Array1D<Complex<A>> b22 = a.Column(j);
				for (i = 0; i < m; i++) 
				{
					// The real and imaginary parts are multiplied by b one after the other with a
					// real product; the first m*n entries of rwork hold the input part and the
					// next m*n the product.
					rwork[(j* m + i)] = b22[i].Re;
				}
			}

			ird = m * n;

			blas.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, m, n, n, one, rwork.AsArray2DFrom(0, m), b, zero, rwork.AsArray2DFrom(ird, m));

			for (j = 0; j < n; j++) 
			{
				Array1D<Complex<A>> c22 = c.Column(j);
				for (i = 0; i < m; i++) 
				{
					c22[i] = new Complex<A>(rwork[ird+j* m + i]);
				}
			}

			for (j = 0; j < n; j++)
			{
				Array1D<Complex<A>> b22 = a.Column(j);
				for (i = 0; i < m; i++) 
				{
					rwork[(j * m + i)] = b22[i].Im;
				}
			}

			// The real parts of c are already stored, so the imaginary pass only changes Im and
			// keeps each Re.
			blas.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, m, n, n, one, rwork.AsArray2DFrom(0, m), b, zero, rwork.AsArray2DFrom(ird, m));

			for (j = 0; j < n; j++) 
			{
				Array1D<Complex<A>> c22 = c.Column(j);
				for (i = 0; i < m; i++) 
				{
					c22[i] = new Complex<A>(c22[i].Re, rwork[ird+j* m + i]);
				}
			}
		}

        /// <summary>
        /// Merges the two sets of eigenvalues of a divide and conquer step together into a single sorted set
        /// and deflates the size of the problem wherever possible.
        /// </summary>
        public static void Zlaed8(out int k, int n, int qsiz, 
            Array2D<Complex<A>> q, Array1D<A> d, ref A rho, int cutpnt, Array1D<A> z, Array1D<A> dlamda, 
            Array2D<Complex<A>> q2, Array1D<A> w, Array1D<int> indxp, Array1D<int> indx, Array1D<int> indxq, Array1D<int> perm, out int givptr, Array2D<int> givcol, Array2D<A> givnum, out int info)
        {
            // Adapted from LAPACK routine ZLAED8

            k = 0;
            givptr = 0;
            info = 0;
            LinearAlgebraOperations<A> blas = CoreImplementations<A>.LinearAlgebra;
            A negativeone = Operations<A>.Negate(Operations<A>.One);
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            A two = Operations<A>.FromInt32(2);
            A eight = Operations<A>.FromInt32(8);
            int i, j;
            int jlam;
            int imax;
            int jmax;
            int jp;
            int k2;
            int n1;
            int n2;
            A c;
            A s;
            A eps;
            A tol;
            A t;
            A tau;
            int ldq = q.LeadingDimension;
            int ldq2 = q2.LeadingDimension;
            //
            //  Test the input parameters.
            //
            if (n < 0)
            {
                info = -2;
            }
            else if (qsiz < n)
            {
                info = -3;
            }
            else if (ldq < Math.Max(1, n))
            {
                info = -5;
            }
            else if (cutpnt < Math.Min(1, n) || cutpnt > n)
            {
                info = -8;
            } 
            else if (ldq2 < Math.Max(1, n))
            {
                info = -12;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZLAED8", -info);
                return;
            }
            //
            //  Need to initialize GIVPTR to 0 in case of quick
            //  return because the divide and conquer method
            //  loops over all values of GIVPTR
            //
            givptr = 0;
            // givptr is kept at zero on this quick return because callers loop over the recorded
            // rotations.
            if (n == 0)
            {
                return;
            }

            n1 = cutpnt;
            n2 = n - n1;
            // When rho is negative the second half of z is negated and rho is made positive below,
            // so that the rest of the routine sees rho >= 0.
            if (Operations<A>.LessThan(rho, zero))
            {
                blas.MultiplyInPlace(n2, negativeone, z.From(n1));
            }
            //
            //     Normalize z so that norm(z) = 1
            //
            t = Operations<A>.Divide(one, Operations<A>.Sqrt.Invoke(two));

            for (j = 0; j < n; j++)
            {
                indx[j] = j + 1;
            }

            blas.MultiplyInPlace(n, t, z);
            rho = Operations<A>.Abs.Invoke(Operations<A>.Multiply(two, rho));
            //
            //     Sort the eigenvalues into increasing order
            //
            for (i = cutpnt; i < n; i++)
            {
                indxq[i] += cutpnt;
            }

            for (i = 0; i < n; i++)
            {
                dlamda[i] = d[indxq[i] - 1];
                w[i] = z[indxq[i] - 1];
            }

            // Merges the two sorted halves of dlamda into one ascending order, kept in indx.
            ManagedLapack<A>.Dlamrg(n1, n2, dlamda, 1, 1, indx);

            for (i = 0; i < n; i++)
            {
                d[i] = dlamda[indx[i] - 1];
                z[i] = w[indx[i] - 1];
            }
            //
            //     Calculate the allowable deflation tolerance
            //
            imax = blas.AbsoluteMaxIndex(n, z);
            jmax = blas.AbsoluteMaxIndex(n, d);

            eps = ManagedLapack<A>.Dlamch("Epsilon");
            
            // The tolerance is 8 * eps * max|d|; any z component with rho * |z| below it is taken
            // as zero.
            tol = Operations<A>.Multiply(Operations<A>.Multiply(eight, eps), Operations<A>.Abs.Invoke(d[jmax]));

            //
            //     If the rank-1 modifier is small enough, no more needs to be
            //     done except to reorganize Q so that its columns correspond
            //     with the elements in D.
            //
            if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(rho, Operations<A>.Abs.Invoke(z[imax])), tol))
            {
                k = 0;
                for (j = 0; j < n; j++)
                {
                    perm[j] = indxq[indx[j] - 1];
                    blas.Copy(qsiz, q.Column(perm[j] - 1), q2.Column(j));
                }
                // Every eigenvalue deflates here: k = 0 and q is only reordered to match d.
                ManagedLapack<A>.Zlacpy(MatrixTriangle.Both, qsiz, n, q2.From(0, 0), q.From(0, 0));
                return;
            }
            //
            //     If there are multiple eigenvalues, then the problem deflates.
            //     Here the number of equal eigenvalues are found.  As each equal
            //     eigenvalue is found, a Givens rotation is computed to rotate
            //     the corresponding eigensubspace so that the corresponding
            //     components of Z are zero in this new basis
            //
            k = 0;
            k2 = n;
            jlam = -1;

            // Deflated entries fill indxp from the back; the first component that is not small
            // starts the pairwise scan in jlam.
            for (j = 0; j < n; j++)
            {
                if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(rho, Operations<A>.Abs.Invoke(z[j])), tol))
                {
                    //
                    //     Deflate due to small z component.
                    //
                    k2--;
                    indxp[k2] = j + 1;
                }
                else
                {
                    jlam = j;
                    break;
                }
            }

            if (jlam >= 0)
            {
                for (j = jlam + 1; j < n; j++)
                {
                    if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(rho, Operations<A>.Abs.Invoke(z[j])), tol))
                    {
                        //
                        //     Deflate due to small z component.
                        //
                        k2--;
                        indxp[k2] = j + 1;
                    }
                    else
                    {
                        //
                        //     Check if eigenvalues are close enough to allow deflation.
                        //
                        s = z[jlam];
                        c = z[j];
                        //
                        //     Find sqrt(a**2+b**2) without overflow or
                        //     destructive underflow.
                        //
                        tau = ManagedLapack<A>.Dlapy2(c, s);
                        // For two neighbouring eigenvalues, the Givens rotation that zeroes
                        // z[jlam] changes the off-diagonal term to t*c*s; when that is within tol
                        // the pair deflates.
                        t = Operations<A>.Subtract(d[j], d[jlam]);
                        c = Operations<A>.Divide(c, tau);
                        s = Operations<A>.Negate(Operations<A>.Divide(s, tau));
                        if (Operations<A>.LessThanOrEqual(Operations<A>.Abs.Invoke(Operations<A>.Multiply(Operations<A>.Multiply(t, c), s)), tol))
                        {
                            //
                            //     Deflation is possible.
                            //
                            z[j] = tau;
                            z[jlam] = zero;
                            //
                            //     Record the appropriate Givens rotation
                            //
                            givptr = givptr + 1;
                            givcol[0, givptr - 1] = indxq[indx[jlam] - 1];
                            givcol[1, givptr - 1] = indxq[indx[j] - 1];
                            givnum[0, givptr - 1] = c;
                            givnum[1, givptr - 1] = s;

                            // The same rotation is applied to the eigenvector columns and stored
                            // in givcol/givnum so it can be applied again to other vectors.
                            blas.Rotate(qsiz, q.Column(indxq[indx[jlam] - 1] - 1), q.Column(indxq[indx[j] - 1] - 1), c, s);

                            t = Operations<A>.Add(Operations<A>.Multiply(Operations<A>.Multiply(d[jlam], c), c), Operations<A>.Multiply(Operations<A>.Multiply(d[j], s), s));
                            d[j] = Operations<A>.Add(Operations<A>.Multiply(Operations<A>.Multiply(d[jlam], s), s), Operations<A>.Multiply(Operations<A>.Multiply(d[j], c), c));
                            d[jlam] = t;

                            k2--;
                            i = 0;
                            // The deflated value d[jlam] is moved up through the tail of indxp so
                            // that this part stays sorted in ascending order.
                            while (k2 + i + 2 <= n && Operations<A>.LessThan(d[jlam], d[indxp[k2 + i + 1] - 1]))
                            {
                                indxp[k2 + i] = indxp[k2 + i + 1];
                                indxp[k2 + i + 1] = jlam + 1;
                                i++;
                            }

                            indxp[k2 + i] = jlam + 1;
                        }
                        else
                        {
                            k = k + 1;
                            w[k - 1] = z[jlam];
                            dlamda[k - 1] = d[jlam];
                            indxp[k - 1] = jlam + 1;
                        }

                        // The survivor of the pair, or the new nondeflated value, is the one next
                        // compared with the following component.
                        jlam = j;
                    }
                }
                //
                //     Record the last eigenvalue.
                //
                k = k + 1;
                w[k - 1] = z[jlam];
                dlamda[k - 1] = d[jlam];
                indxp[k - 1] = jlam + 1;
            }
            //
            //     Sort the eigenvalues and corresponding eigenvectors into DLAMDA
            //     and Q2 respectively.
            //
            for (j = 0; j < n; j++)
            {
                // indxp lists the k nondeflated values first and the deflated ones after; perm
                // records the original column of q for each slot.
                jp = indxp[j] - 1;
                dlamda[j] = d[jp];
                perm[j] = indxq[indx[jp] - 1];
                blas.Copy(qsiz, q.Column(perm[j] - 1), q2.Column(j));
            }
            //
            //     The deflated eigenvalues and their corresponding vectors go back
            //     into the last N - K slots of D and Q respectively.
            //
            if (k < n)
            {
                // The last n - k eigenpairs are final and are written back; the first k are left
                // in dlamda and q2 for the secular equation solver.
                blas.Copy(n - k, dlamda.From(k), d.From(k));
                ManagedLapack<A>.Zlacpy(MatrixTriangle.Both, qsiz, n - k, q2.From(0, k), q.From(0, k));
            }
        }
    }
}
