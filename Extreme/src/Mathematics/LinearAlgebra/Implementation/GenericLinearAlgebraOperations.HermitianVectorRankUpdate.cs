/*
 * Implements the complex Hermitian rank-1 and rank-2 updates of an n-by-n matrix stored by
 * columns, touching only the triangle named by uplo. The rank-1 overload takes a real alpha and
 * adds alpha*x*x^H. The rank-2 overload takes a complex alpha and follows BLAS ZHER2, adding
 * alpha*x*y^H + conj(alpha)*y*x^H. Both first validate their arguments, report the first bad
 * parameter through ManagedLapack.ReportError and return without writing A; they also return early
 * when n or alpha is zero. Each has a unit-stride path and a strided path that walks the vectors
 * from a computed start index, so a negative stride reads a vector backwards. Diagonal entries are
 * rebuilt from real parts only, so each processed column leaves a real diagonal entry.
 */
using System;
using Extreme.Collections;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
    {
        /// <summary>
        /// For each column j with a nonzero x_j, temp = alpha*conj(x_j) multiplies x in the stored
        /// part of that column, and the diagonal gains the real part of x_j*temp. For a column
        /// whose x_j is zero, the only change is dropping the imaginary part of the diagonal entry.
        /// </summary>
        public override void HermitianRankUpdate(MatrixTriangle uplo, int n, T alpha, ArraySlice<Complex<T>> x, Array2D<Complex<T>> a)
        {
            Complex<T> temp = Complex<T>.Zero;

            int i = 0;
            int j = 0;
            int jx = 0;
            int kx = 0;
            int ix = 0;

            // xdata is indexed from 0 at the start of the slice, and incx is the distance between
            // consecutive logical elements; it may be negative.
            var xdata = x.AsArray1D();
            int incx = x.Stride;
            int lda = a.LeadingDimension;

            //     Test the input parameters.

            j = 0;
            // The codes are the 1-based positions of the parameters in the BLAS ZHER argument
            // list: 1 uplo, 2 n, 5 incx, 7 lda. Within a case the checks run in that order, so
            // only the first failure is reported.
            switch (uplo)
            {
                default: j = 1; break;
                case MatrixTriangle.Upper: if (n < 0) j = 2; else if (incx == 0) j = 5; else if (lda < (Math.Max(1, n))) j = 7; break;
                // Lower reuses the Upper checks through goto case, so any other uplo value falls
                // to default and gets code 1.
                case MatrixTriangle.Lower: goto case MatrixTriangle.Upper;
            }

            // On error A is not written at all, and the quick return below likewise leaves the
            // imaginary parts of the diagonal as they were.
            if (j > 0)
            {
                ManagedLapack.ReportError("ZHER  ", j);
                return;
            }

            //     Quick return if possible.

            if (n == 0 || alpha.Equals(Complex<T>.Zero.Re))
                return;

            //     Set the start point in X if the increment is not unity.

            if (incx <= 0)
                kx = 1 - (n - 1) * incx;
            else if (incx != 1)
                kx = 1;

            //     Start the operations. In this version the elements of A are
            //     accessed by sequentially with one pass through the triangular part
            //     of A.

            if (uplo == MatrixTriangle.Upper)
            {
                // kx is a 1-based start index. For a negative incx the walk starts at the far end:
                // n = 3 and incx = -2 give kx = 1 + 4 = 5, so the strided branch reads xdata[4],
                // xdata[2], xdata[0]. The unit-stride branch does not use kx.
                if (incx == 1)
                {
                    //           Form  A  when A is stored in upper triangle and incx = 1.

                    for (j = 0; j < n; j++)
                    {
                        var a_j = a.Column(j);
                        // This is an exact comparison, so only an entry that is exactly zero skips
                        // the column update.
                        if (!xdata[j].Equals(Complex<T>.Zero))
                        {
                            // temp is the scalar that multiplies x in column j of alpha*x*x^H.
                            temp = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(xdata[j]));
                            // Only the j entries above the diagonal, rows 0 to j-1, are passed
                            // here; the strided branch applies the same scalar to the same rows in
                            // an explicit loop.
                            BlasKernels<Complex<T>>.Axpy(j, a_j, temp, x);
                            i = j;
                            // x_j*temp equals alpha*|x_j|^2. Taking .Re and building a real
                            // Complex discards any rounding in the imaginary part, as well as any
                            // imaginary part the diagonal held before.
                            a[j, j] = new Complex<T>(Operations<T>.Add(a[j, j].Re, Operations<Complex<T>>.Multiply(xdata[j], temp).Re));
                        }
                        else
                        {
                            // Even with no update, the diagonal entry is forced real, as a
                            // Hermitian matrix requires.
                            a[j, j] = new Complex<T>(a[j, j].Re);
                        }
                    }
                }
                else
                {
                    //           Form  A  when A is stored in upper triangle and incx != 1.

                    jx = kx - 1;
                    // jx turns kx into a 0-based index that tracks x_j. It advances by incx at the
                    // end of every column, whether or not that column was updated.
                    for (j = 0; j < n; j++)
                    {
                        var a_j = a.Column(j);
                        if (!xdata[jx].Equals(Complex<T>.Zero))
                        {
                            temp = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(xdata[jx]));
                            // For each column, ix restarts at the first logical element and walks
                            // x_0 to x_{j-1}.
                            ix = kx - 1;
                            i = 0;
                            for (; i < j; i++)
                            {
                                a_j[i] = Operations<Complex<T>>.Add(a_j[i], Operations<Complex<T>>.Multiply(xdata[ix], temp));
                                ix += incx;
                            }

                            a[j, j] = new Complex<T>(Operations<T>.Add(a[j, j].Re, Operations<Complex<T>>.Multiply(xdata[jx], temp).Re));
                        }
                        else
                        {
                            a[j, j] = new Complex<T>(a[j, j].Re);
                        }

                        jx += incx;
                    }
                }
            }
            else
            {
                // For the lower triangle, the diagonal is updated first and then rows j+1 to n-1.
                if (incx == 1)
                {
                    //           Form  A  when lower triangle is stored in A and incx = 1.

                    for (j = 0; j < n; j++)
                    {
                        var a_j = a.Column(j);
                        if (!xdata[j].Equals(Complex<T>.Zero))
                        {
                            temp = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(xdata[j]));
                            a[j, j] = new Complex<T>(Operations<T>.Add(a[j, j].Re, Operations<Complex<T>>.Multiply(temp, xdata[j]).Re));
                            // From(j + 1) offsets both the column and the vector, so the n-j-1
                            // entries below the diagonal pair with x_{j+1} to x_{n-1}. When j =
                            // n-1 the count is zero.
                            BlasKernels<Complex<T>>.Axpy(n - j - 1, a_j.From(j + 1), temp, x.From(j + 1));
                            i = n;
                        }
                        else
                        {
                            a[j, j] = new Complex<T>(a[j, j].Re);
                        }
                    }
                }
                else
                {
                    //           Form  A  when lower triangle is stored in A and incx != 1.

                    jx = kx - 1;
                    for (j = 0; j < n; j++)
                    {
                        var a_j = a.Column(j);
                        if (!xdata[jx].Equals(Complex<T>.Zero))
                        {
                            temp = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(xdata[jx]));
                            a[j, j] = new Complex<T>(Operations<T>.Add(a[j, j].Re, Operations<Complex<T>>.Multiply(temp, xdata[jx]).Re));
                            // ix starts at x_j and is advanced before each read, so the first
                            // element used is x_{j+1}.
                            ix = jx;
                            i = j + 1;
                            for (; i < n; i++)
                            {
                                ix += incx;
                                a_j[i] = Operations<Complex<T>>.Add(a_j[i], Operations<Complex<T>>.Multiply(xdata[ix], temp));
                            }
                        }
                        else
                        {
                            a[j, j] = new Complex<T>(a[j, j].Re);
                        }

                        jx += incx;
                    }
                }
            }
        }

        /// <summary>
        /// A column is skipped only when both x_j and y_j are zero. Otherwise each off-diagonal
        /// entry in the stored triangle gains x_i*temp1 + y_i*temp2, and the diagonal gains only
        /// the real part of that sum taken at i = j.
        /// </summary>
        public override void HermitianRankUpdate(MatrixTriangle uplo, int n, Complex<T> alpha, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y, Array2D<Complex<T>> a)
        {
            Complex<T> temp1 = Complex<T>.Zero;
            Complex<T> temp2 = Complex<T>.Zero;

            int i = 0;
            int j = 0;
            int jx = 0;
            int jy = 0;
            int kx = 0;
            int ky = 0;
            int ix = 0;
            int iy = 0;
            var xdata = x.AsArray1D();
            var incx = x.Stride;
            var ydata = y.AsArray1D();
            var incy = y.Stride;
            var lda = a.LeadingDimension;

            //     Test the input parameters.

            j = 0;

            // The codes are the 1-based parameter positions in the ZHER2 argument list: 1 uplo, 2
            // n, 5 incx, 7 incy, 9 lda. The checks run in that order and only the first failure is
            // reported.
            if (uplo != MatrixTriangle.Upper && uplo != MatrixTriangle.Lower)
                j = 1;
            else if (n < 0)
                j = 2;
            else if (incx == 0)
                j = 5;
            else if (incy == 0)
                j = 7;
            else if (lda < Math.Max(1, n))
                j = 9;

            // Unlike the rank-1 overload, the quick-return test below compares alpha with the
            // complex zero, since alpha is complex here.
            if (j > 0)
            {
                ManagedLapack.ReportError("ZHER2 ", j);
                return;
            }

            //     Quick return if possible.

            if (n == 0 || alpha.Equals(Complex<T>.Zero))
                return;

            //     Set up the start points in X and Y if the increments are not both
            //     unity.

            if (incx != 1 || incy != 1)
            {
                // Start points are set only when either stride is not 1, and then both are
                // computed, because the strided branches step through x and y together. For
                // example, n = 4 and incy = -1 give ky = 1 + 3 = 4, so y is read from index 3 down
                // to 0.
                if (incx > 0)
                    kx = 1;
                else
                    kx = 1 - (n - 1) * incx;

                if (incy > 0)
                    ky = 1;
                else
                    ky = 1 - (n - 1) * incy;

                ix = kx - 1;
                iy = ky - 1;
            }

            //     Start the operations. In this version the elements of A are
            //     accessed sequentially with one pass through the triangular part
            //     of A.

            if (uplo == MatrixTriangle.Upper)
            {
                if (incx == 1 && incy == 1)
                {
                    //           Form  A  when A is stored in upper triangle and incx = incy = 1.

                    for (j = 0; j < n; j++)
                    {
                        var a_j = a.Column(j);
                        if (!xdata[j].Equals(Complex<T>.Zero) || !ydata[j].Equals(Complex<T>.Zero))
                        {
                            // temp1 and temp2 are the column-j scalars for the x and y terms;
                            // temp2 is conj(alpha*x_j).
                            temp1 = Operations<Complex<T>>.ConjugateMultiply(ydata[j], alpha);
                            temp2 = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, xdata[j]));
                            for (i = 0; i < j; i++)
                                a_j[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Add(a_j[i], Operations<Complex<T>>.Multiply(xdata[i], temp1)), Operations<Complex<T>>.Multiply(ydata[i], temp2));

                            // Only the real part of x_j*temp1 + y_j*temp2 is added, and the result
                            // is stored as a real Complex, so the diagonal stays real.
                            a[j, j] = new Complex<T>(Operations<T>.Add(a[j, j].Re, Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(xdata[j], temp1), Operations<Complex<T>>.Multiply(ydata[j], temp2)).Re));
                        }
                        else
                            a[j, j] = new Complex<T>(a[j, j].Re);
                    }
                }
                else
                {
                    //           Form  A  when A is stored in the upper triangle and the
                    //           increments are either not both one or both zero.

                    jx = kx - 1;
                    jy = ky - 1;
                    // Because the for header advances jx and jy, they also move on past columns
                    // that are skipped.
                    for (j = 0; j < n; j++, jx += incx, jy += incy)
                    {
                        var a_j = a.Column(j);
                        if (!xdata[jx].Equals(Complex<T>.Zero) || !ydata[jy].Equals(Complex<T>.Zero))
                        {
                            temp1 = Operations<Complex<T>>.ConjugateMultiply(ydata[jy], alpha);
                            temp2 = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, xdata[jx]));
                            // ix and iy restart at the first logical elements of x and y for every
                            // column.
                            ix = kx - 1;
                            iy = ky - 1;
                            for (i = 0; i < j; i++, ix += incx, iy += incy)
                                a_j[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Add(a_j[i], Operations<Complex<T>>.Multiply(xdata[ix], temp1)), Operations<Complex<T>>.Multiply(ydata[iy], temp2));

                            a[j, j] = new Complex<T>(Operations<T>.Add(a[j, j].Re, Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(xdata[jx], temp1),
                                Operations<Complex<T>>.Multiply(ydata[jy], temp2)).Re));
                        }
                        else
                            a[j, j] = new Complex<T>(a[j, j].Re);
                    }
                }
            }
            else
            {
                if (incx == 1 && incy == 1)
                {
                    //           Form  A  when A is stored in the lower triangle and
                    //           incx = incy = 1.

                    for (j = 0; j < n; j++)
                    {
                        var a_j = a.Column(j);
                        if (!xdata[j].Equals(Complex<T>.Zero) || !ydata[j].Equals(Complex<T>.Zero))
                        {
                            temp1 = Operations<Complex<T>>.ConjugateMultiply(ydata[j], alpha);
                            temp2 = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, xdata[j]));
                            a[j, j] = new Complex<T>(Operations<T>.Add(a[j, j].Re, Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(xdata[j], temp1),
                                Operations<Complex<T>>.Multiply(ydata[j], temp2)).Re));
                            // These are the rows below the diagonal; the range is empty when j = n
                            // - 1.
                            for (i = j + 1; i < n; i++)
                                a_j[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Add(a_j[i], Operations<Complex<T>>.Multiply(xdata[i], temp1)), Operations<Complex<T>>.Multiply(ydata[i], temp2));
                        }
                        else
                            a[j, j] = new Complex<T>(a[j, j].Re);
                    }
                }
                else
                {
                    //           Form  A  when A is stored in the lower triangle and one step
                    //           through ydata and xdata when the increments are either not both one or
                    //           both zero.

                    jx = kx - 1;
                    jy = ky - 1;
                    for (j = 0; j < n; j++, jx += incx, jy += incy)
                    {
                        var a_j = a.Column(j);
                        if (!xdata[jx].Equals(Complex<T>.Zero) || !ydata[jy].Equals(Complex<T>.Zero))
                        {
                            temp1 = Operations<Complex<T>>.ConjugateMultiply(ydata[jy], alpha);
                            temp2 = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, xdata[jx]));
                            a[j, j] = new Complex<T>(Operations<T>.Add(a[j, j].Re, Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(xdata[jx], temp1),
                                Operations<Complex<T>>.Multiply(ydata[jy], temp2)).Re));
                            // ix and iy start at x_j and y_j and step before each read, so row j+1
                            // pairs with the next logical element of each vector.
                            ix = jx;
                            iy = jy;
                            for (i = j + 1; i < n; i++)
                            {
                                ix += incx;
                                iy += incy;

                                a_j[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Add(a_j[i], Operations<Complex<T>>.Multiply(xdata[ix], temp1)), Operations<Complex<T>>.Multiply(ydata[iy], temp2));
                            }
                        }
                        else
                            a[j, j] = new Complex<T>(a[j, j].Re);
                    }
                }
            }
        }
    }
}
