using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.Optimization;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    /// <summary>
    /// Provides implementations for common operations on vectors and matrices.
    /// </summary>
    /// <remarks>
    /// The implementations in this class are for strided 1D arrays.
    /// </remarks>
    /// <typeparam name="T">The element data type.</typeparam>
    public partial class GenericLinearAlgebraOperations<T> :
        LinearAlgebraOperations<T>
    {
        /// <summary>
        /// Performs an arithmetic operation of the form <c>y = alpha*A*x + beta*y</c>,
        /// where alpha and beta are scalars stored in <see cref="Complex{T}"/> structures, x and y are vectors stored in
        /// <see cref="Complex{T}"/> structures, and A is a Hermitian matrix in packed form.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Rules for Hermitian matrices:</b> A Hermitian matrix H is an n-by-n matrix with complex elements in which
        /// an element with subscripts (row, column) is equal to the conjugate of the element with subscripts
        /// (column, row). This guarantees that the main diagonal elements are real, and thus, the diagonal elements may
        /// be assumed as real without using the complex data type for these elements.
        /// </para>
        /// <para>
        /// <b>Matrix in packed form:</b> The packed form stores the columns of the referenced triangle one after
        /// the other in a linear array, starting with the first column. For the upper triangle, column <c>j</c>
        /// holds the elements in rows <c>0</c> through <c>j</c>; for the lower triangle, column <c>j</c> holds
        /// the elements in rows <c>j</c> through <c>n-1</c>.
        /// </para>
        /// </remarks>
        /// <param name="uplo">Specifies whether the upper or lower triangular part of the matrix <c>A</c> is referenced.</param>
        /// <param name="n">Number of rows and columns of the matrix <c>A</c>; must be at least 0.</param>
        /// <param name="alpha">Scalar <c>alpha</c>.</param>
        /// <param name="ap">Packed matrix <c>A</c> with <c>n(n+1)/2</c> elements.</param>
        /// <param name="x">Vector <c>x</c> with <c>n</c> elements.</param>
        /// <param name="beta">Scalar <c>beta</c>. If <paramref name="beta"/> is set to zero, element <c>y</c> need not be set on input.</param>
        /// <param name="y">Vector <c>y</c> with <c>n</c> elements.</param>
        public void PackedHermitianMultiplyAndAddInPlace(
            MatrixTriangle uplo,
            int n,
            Complex<T> alpha,
            Array1D<Complex<T>> ap,
            ArraySlice<Complex<T>> x,
            Complex<T> beta,
            ArraySlice<Complex<T>> y)
        {
            // ca holds alpha times the current x element for the column sweep; cb accumulates the
            // conjugate-transposed dot product that supplies the mirrored half of the Hermitian
            // matrix.
            Complex<T> ca, cb;
            int info;
            int i, ix, iy, j, jx, jy, k, kk, kx, ky;
            Array1D<Complex<T>> zx, zy;
            int incx, incy;

            // Error codes follow the argument positions of the reference routine, so 1 is uplo, 2
            // is n, 6 is the x stride and 9 is the y stride; the first failing check wins.
            info = 0;

            switch (uplo)
            {
                case MatrixTriangle.Upper:
                case MatrixTriangle.Lower:
                    break;

                default:
                    info = 1;
                    break;
            }

            if (info == 0)
            {
                if (n < 0)
                {
                    info = 2;
                }
                else if (x.Stride == 0)
                {
                    info = 6;
                }
                else if (y.Stride == 0)
                {
                    info = 9;
                }
            }

            if (info != 0)
            {
                // After reporting, the routine returns without touching y, so y keeps its input
                // values on invalid arguments.
                ManagedLapack.ReportError("ZHPMV ", info);
                return;
            }

            // Quick return if possible.

            if ((n == 0) || (Complex<T>.Equals(alpha, Complex<T>.Zero) & Complex<T>.Equals(beta, Complex<T>.One)))
            {
                return;
            }

            // Set up the start points in X and Y.

            if (x.Stride > 0)
            {
                kx = 1;
            }
            else
            {
                // A negative stride walks the vector backwards, so the first logical element sits
                // at the far end: with n = 4 and stride -2, kx = 1 + 6 = 7, the 1-based index of
                // element 0.
                kx = 1 - (n - 1) * x.Stride;
            }

            if (y.Stride > 0)
            {
                ky = 1;
            }
            else
            {
                // Same backward start as for x: the last stored slot holds the first logical
                // element when the stride is negative.
                ky = 1 - (n - 1) * y.Stride;
            }

            // Start the operations. In this version the elements of the array AP
            // are accessed sequentially with one pass through AP.

            // First form y := beta*y.

            zx = x.AsArray1D();
            incx = x.Stride;
            zy = y.AsArray1D();
            incy = y.Stride;

            // When beta is zero, y is overwritten with zeros rather than multiplied, so NaN or
            // infinity in the input y never reaches the result.
            if (!Complex<T>.Equals(beta, Complex<T>.One))
            {
                if (incy == 1)
                {
                    if (Complex<T>.Equals(beta, Complex<T>.Zero))
                    {
                        VectorDataOperations<Complex<T>>.SetValue(n, Complex<T>.Zero, y);
                    }
                    else
                    {
                        ComplexVectorOperations<T>.Scale(n, beta, y);
                    }
                }
                else
                {
                    // kx and ky are 1-based, so subtracting one gives the 0-based start in the
                    // underlying array.
                    iy = ky - 1;
                    if (Complex<T>.Equals(beta, Complex<T>.Zero))
                    {
                        for (i = 0; i < n; i++)
                        {
                            zy[iy] = Complex<T>.Zero;
                            iy += incy;
                        }
                    }
                    else
                    {
                        for (i = 0; i < n; i++)
                        {
                            zy[iy] = Operations<Complex<T>>.Multiply(beta, zy[iy]);
                            iy += incy;
                        }
                    }
                }
            }

            // y has already been scaled by beta here, so returning now still yields beta*y.
            if (Complex<T>.Equals(alpha, Complex<T>.Zero))
            {
                return;
            }

            if (uplo == MatrixTriangle.Upper)
            {
                // Form  y  when AP contains the upper triangle.

                if ((incx == 1) & (incy == 1))
                {
                    // kk is the packed index of the top of column j in the upper layout; column j
                    // holds j+1 elements, so the columns start at 0, 1, 3, 6, and so on.
                    kk = 0;
                    for (j = 0; j < n; j++)
                    {
                        ca = Operations<Complex<T>>.Multiply(alpha, zx[j]);
                        cb = Complex<T>.Zero;
                        k = kk;
                        for (i = 0; i < j; i++)
                        {
                            // The stored element A(i,j) feeds y(i) directly, while its conjugate,
                            // as A(j,i), feeds y(j) through cb, so each packed element is read
                            // once but used for both halves.
                            zy[i] = Operations<Complex<T>>.Add(zy[i], Operations<Complex<T>>.Multiply(ca, ap[k]));
                            cb = Operations<Complex<T>>.Add(cb, Operations<Complex<T>>.ConjugateMultiply(ap[k], zx[i]));
                            ++k;
                        }
                        // Only the real part of the diagonal is used, because a Hermitian diagonal
                        // is real; any imaginary part stored there is ignored.
                        zy[j] = Operations<Complex<T>>.Add(
                            Operations<Complex<T>>.Add(zy[j], Operations<Complex<T>>.Multiply(ca, (Complex<T>)ap[kk + j].Re)),
                            Operations<Complex<T>>.Multiply(alpha, cb));
                        kk += j + 1;
                    }
                }
                else
                {
                    jx = kx - 1;
                    jy = ky - 1;
                    kk = 0;
                    for (j = 0; j < n; j++)
                    {
                        ca = Operations<Complex<T>>.Multiply(alpha, zx[jx]);
                        cb = Complex<T>.Zero;
                        // Each upper column runs from row 0, so the x and y walkers restart at the
                        // first logical element for every column.
                        ix = kx - 1;
                        iy = ky - 1;
                        for (k = kk; k < kk + j; k++)
                        {
                            zy[iy] = Operations<Complex<T>>.Add(zy[iy], Operations<Complex<T>>.Multiply(ca, ap[k]));
                            cb = Operations<Complex<T>>.Add(cb, Operations<Complex<T>>.ConjugateMultiply(ap[k], zx[ix]));
                            ix += incx;
                            iy += incy;
                        }
                        zy[jy] = Operations<Complex<T>>.Add(
                            Operations<Complex<T>>.Add(zy[jy], Operations<Complex<T>>.Multiply(ca, (Complex<T>)ap[kk + j].Re)),
                            Operations<Complex<T>>.Multiply(alpha, cb));
                        jx += incx;
                        jy += incy;
                        kk += j + 1;
                    }
                }
            }
            else
            {
                // Form  y  when AP contains the lower triangle.

                if ((incx == 1) & (incy == 1))
                {
                    kk = 0;
                    for (j = 0; j < n; j++)
                    {
                        ca = Operations<Complex<T>>.Multiply(alpha, zx[j]);
                        cb = Complex<T>.Zero;
                        // In the lower layout the diagonal is the first entry of each column, so
                        // it is applied before the rows below it.
                        zy[j] = Operations<Complex<T>>.Add(zy[j], Operations<Complex<T>>.Multiply(ca, (Complex<T>)ap[kk].Re));
                        k = kk + 1;
                        for (i = j + 1; i < n; i++)
                        {
                            zy[i] = Operations<Complex<T>>.Add(zy[i], Operations<Complex<T>>.Multiply(ca, ap[k]));
                            cb = Operations<Complex<T>>.Add(cb, Operations<Complex<T>>.ConjugateMultiply(ap[k], zx[i]));
                            ++k;
                        }
                        zy[j] = Operations<Complex<T>>.Add(zy[j], Operations<Complex<T>>.Multiply(alpha, cb));
                        // Lower column j holds n-j elements, so for n = 4 the column starts are 0,
                        // 4, 7 and 9.
                        kk += (n - j);
                    }
                }
                else
                {
                    jx = kx - 1;
                    jy = ky - 1;
                    kk = 0;
                    for (j = 0; j < n; j++)
                    {
                        ca = Operations<Complex<T>>.Multiply(alpha, zx[jx]);
                        cb = Complex<T>.Zero;
                        zy[jy] = Operations<Complex<T>>.Add(zy[jy], Operations<Complex<T>>.Multiply(ca, (Complex<T>)ap[kk].Re));
                        // Rows below the diagonal begin one step after element j, so the walkers
                        // start at j and advance before each use.
                        ix = jx;
                        iy = jy;
                        for (k = kk + 1; k < kk + n - j; k++)
                        {
                            ix += incx;
                            iy += incy;
                            zy[iy] = Operations<Complex<T>>.Add(zy[iy], Operations<Complex<T>>.Multiply(ca, ap[k]));
                            cb = Operations<Complex<T>>.Add(cb, Operations<Complex<T>>.ConjugateMultiply(ap[k], zx[ix]));
                        }
                        zy[jy] = Operations<Complex<T>>.Add(zy[jy], Operations<Complex<T>>.Multiply(alpha, cb));
                        jx += incx;
                        jy += incy;
                        kk += (n - j);
                    }
                }
            }
        }

        /// <summary>
        /// Performs a Hermitian rank-1 update of the form <c>A := alpha*x*x^H + A</c>,
        /// where alpha is a real scalar, <c>x</c> is a vector stored in <see cref="Complex{T}"/> structures,
        /// and <c>A</c> is a Hermitian matrix in packed form.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Rules for Hermitian matrices:</b> A Hermitian matrix H is an n-by-n matrix with complex elements in which
        /// an element with subscripts (row, column) is equal to the conjugate of the element with subscripts
        /// (column, row). This guarantees that the main diagonal elements are real, and thus, the diagonal elements may
        /// be assumed as real without using the complex data type for these elements.
        /// </para>
        /// <para>
        /// <b>Matrix in packed form:</b> The packed form stores the columns of the referenced triangle one after
        /// the other in a linear array, starting with the first column. For the upper triangle, column <c>j</c>
        /// holds the elements in rows <c>0</c> through <c>j</c>; for the lower triangle, column <c>j</c> holds
        /// the elements in rows <c>j</c> through <c>n-1</c>.
        /// </para>
        /// </remarks>
        /// <param name="uplo">Specifies whether the upper or lower triangular part of the matrix <c>A</c> is referenced.</param>
        /// <param name="n">Number of rows and columns of the matrix <c>A</c>; must be at least 0.</param>
        /// <param name="alpha">Real scalar <c>alpha</c>.</param>
        /// <param name="x">Vector <c>x</c> with <c>n</c> elements.</param>
        /// <param name="ap">Packed matrix <c>A</c> with <c>n(n+1)/2</c> elements.</param>
        public void PackedHermitianRankUpdate(
            MatrixTriangle uplo,
            int n,
            T alpha,
            ArraySlice<Complex<T>> x,
            Array1D<Complex<T>> ap)
        {
            Complex<T> ca;
            // info6 carries the argument-position error code; 5 marks the x stride because x is
            // the fifth argument of the reference routine.
            int i, info6, j, jx, k;
            int kk, ix;
            int kx = 0;
            Array1D<Complex<T>> za;
            int incx;
            za = x.AsArray1D();
            incx = x.Stride;
            info6 = 0;
            switch (uplo)
            {
                case MatrixTriangle.Upper:
                case MatrixTriangle.Lower:
                    break;

                default:
                    info6 = 1;
                    break;
            }

            if (info6 == 0)
            {
                if (n < 0)
                {
                    info6 = 2;
                }
                else if (x.Stride == 0)
                {
                    info6 = 5;
                }
            }

            if (info6 != 0)
            {
                ManagedLapack.ReportError("ZHPR  ", info6);
                return;
            }

            // Quick return if possible.

            if ((n == 0) || Complex<T>.Equals(alpha, Complex<T>.Zero.Re))
            {
                return;
            }

            // Set the start point in X if the increment is not unity.

            if (incx <= 0)
            {
                // A negative stride starts at the far end; a unit stride leaves kx at 0 because
                // the unit-stride branches never read it.
                kx = 1 - (n - 1) * incx;
            }
            else if (incx != 1)
            {
                kx = 1;
            }

            // Start the operations. In this version the elements of the array AP
            // are accessed sequentially with one pass through AP.

            kk = 0;
            if (uplo == MatrixTriangle.Upper)
            {
                // Form  A  when upper triangle is stored in AP.

                if (incx == 1)
                {
                    for (j = 0; j < n; j++)
                    {
                        // A zero x(j) adds nothing to column j, so the work is skipped, but the
                        // diagonal still has its imaginary part cleared below.
                        if (!Complex<T>.Equals(za[j], Complex<T>.Zero))
                        {
                            // ca is alpha*conj(x(j)), so each element gets x(i)*alpha*conj(x(j)),
                            // the (i,j) entry of alpha*x*x^H.
                            ca = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(za[j]));
                            jx = kk;
                            for (i = 0; i < j; i++)
                            {
                                ap[jx] = Operations<Complex<T>>.Add(ap[jx], Operations<Complex<T>>.Multiply(za[i], ca));
                                ++jx;
                            }
                            // The diagonal update x(j)*alpha*conj(x(j)) is real in exact
                            // arithmetic; keeping only the real part forces a real diagonal
                            // despite rounding.
                            ap[kk + j] = new Complex<T>(Operations<T>.Add(ap[kk + j].Re, Operations<Complex<T>>.Multiply(za[j], ca).Re));
                        }
                        else
                        {
                            // Even when no update is made, the diagonal is rebuilt from its real
                            // part, so every diagonal entry leaves this routine real.
                            ap[kk + j] = new Complex<T>(ap[kk + j].Re);
                        }
                        kk += j + 1;
                    }
                }
                else
                {
                    jx = kx - 1;
                    for (j = 0; j < n; j++)
                    {
                        if (!Complex<T>.Equals(za[jx], Complex<T>.Zero))
                        {
                            ca = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(za[jx]));
                            ix = kx - 1;
                            for (k = kk; k < kk + j; k++)
                            {
                                ap[k] = Operations<Complex<T>>.Add(ap[k], Operations<Complex<T>>.Multiply(za[ix], ca));
                                ix += incx;
                            }
                            ap[kk + j] = new Complex<T>(Operations<T>.Add(ap[kk + j].Re, Operations<Complex<T>>.Multiply(za[jx], ca).Re));
                        }
                        else
                        {
                            ap[kk + j] = new Complex<T>(ap[kk + j].Re);
                        }
                        jx += incx;
                        kk += j + 1;
                    }
                }
            }
            else
            {
                // Form  A  when lower triangle is stored in AP.

                if (incx == 1)
                {
                    for (j = 0; j < n; j++)
                    {
                        if (!Complex<T>.Equals(za[j], Complex<T>.Zero))
                        {
                            ca = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(za[j]));
                            // In the lower layout the diagonal is the first entry of the column,
                            // updated before the rows beneath it.
                            ap[kk] = new Complex<T>(Operations<T>.Add(ap[kk].Re, Operations<Complex<T>>.Multiply(ca, za[j]).Re));
                            jx = kk + 1;
                            for (i = j + 1; i < n; i++)
                            {
                                ap[jx] = Operations<Complex<T>>.Add(ap[jx], Operations<Complex<T>>.Multiply(za[i], ca));
                                ++jx;
                            }
                        }
                        else
                        {
                            ap[kk] = new Complex<T>(ap[kk].Re);
                        }
                        kk += (n - j);
                    }
                }
                else
                {
                    jx = kx - 1;
                    for (j = 0; j < n; j++)
                    {
                        if (!Complex<T>.Equals(za[jx], Complex<T>.Zero))
                        {
                            ca = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(za[jx]));
                            ap[kk] = new Complex<T>(Operations<T>.Add(ap[kk].Re, Operations<Complex<T>>.Multiply(ca, za[jx]).Re));
                            ix = jx;
                            for (k = kk + 1; k < kk + n - j; k++)
                            {
                                ix += incx;
                                ap[k] = Operations<Complex<T>>.Add(ap[k], Operations<Complex<T>>.Multiply(za[ix], ca));
                            }
                        }
                        else
                        {
                            ap[kk] = new Complex<T>(ap[kk].Re);
                        }
                        jx += incx;
                        kk += (n - j);
                    }
                }
            }
        }

        /// <summary>
        /// Performs a Hermitian rank-2 update of the form <c>A := alpha*x*y^H + conjg(alpha)*y*x^H + A</c>,
        /// where alpha is a scalar stored in a <see cref="Complex{T}"/> structure, <c>x</c> and <c>y</c> are vectors
        /// stored in <see cref="Complex{T}"/> structures, and <c>A</c> is a Hermitian matrix in packed form.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Rules for Hermitian matrices:</b> A Hermitian matrix H is an n-by-n matrix with complex elements in which
        /// an element with subscripts (row, column) is equal to the conjugate of the element with subscripts
        /// (column, row). This guarantees that the main diagonal elements are real, and thus, the diagonal elements may
        /// be assumed as real without using the complex data type for these elements.
        /// </para>
        /// <para>
        /// <b>Matrix in packed form:</b> The packed form stores the columns of the referenced triangle one after
        /// the other in a linear array, starting with the first column. For the upper triangle, column <c>j</c>
        /// holds the elements in rows <c>0</c> through <c>j</c>; for the lower triangle, column <c>j</c> holds
        /// the elements in rows <c>j</c> through <c>n-1</c>.
        /// </para>
        /// </remarks>
        /// <param name="uplo">Specifies whether the upper or lower triangular part of the matrix <c>A</c> is referenced.</param>
        /// <param name="n">Number of rows and columns of the matrix <c>A</c>; must be at least 0.</param>
        /// <param name="alpha">Scalar <c>alpha</c>.</param>
        /// <param name="x">Vector <c>x</c> with <c>n</c> elements.</param>
        /// <param name="y">Vector <c>y</c> with <c>n</c> elements.</param>
        /// <param name="ap">Packed matrix <c>A</c> with <c>n(n+1)/2</c> elements.</param>
        public void PackedHermitianRankUpdate(
            MatrixTriangle uplo,
            int n,
            Complex<T> alpha,
            ArraySlice<Complex<T>> x,
            ArraySlice<Complex<T>> y,
            Array1D<Complex<T>> ap)
        {
            // ca = conj(y(j))*alpha and cb = conj(alpha*x(j)), so element (i,j) gains x(i)*ca +
            // y(i)*cb, which is the (i,j) entry of alpha*x*y^H + conj(alpha)*y*x^H.
            Complex<T> ca, cb;
            int info;
            int i, ix, iy, j, k, kk;
            int jx = 0, jy = 0, kx = 0, ky = 0;
            Array1D<Complex<T>> zx, zy;
            int incx, incy;

            zx = x.AsArray1D();
            incx = x.Stride;
            zy = y.AsArray1D();
            incy = y.Stride;
            // Error codes map to argument positions: 1 uplo, 2 n, 5 x stride, 7 y stride.
            info = 0;

            switch (uplo)
            {
                case MatrixTriangle.Upper:
                case MatrixTriangle.Lower:
                    break;

                default:
                    info = 1;
                    break;
            }

            if (info == 0)
            {
                if (n < 0)
                {
                    info = 2;
                }
                else if (x.Stride == 0)
                {
                    info = 5;
                }
                else if (y.Stride == 0)
                {
                    info = 7;
                }
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZHPR2 ", info);
                return;
            }

            // Quick return if possible.

            if ((n == 0) || Complex<T>.Equals(alpha, Complex<T>.Zero))
            {
                return;
            }

            // Set up the start points in X and Y if the increments are not both
            // unity.

            if ((x.Stride != 1) | (y.Stride != 1))
            {
                if (x.Stride > 0)
                {
                    kx = 1;
                }
                else
                {
                    kx = 1 - (n - 1) * x.Stride;
                }

                if (y.Stride > 0)
                {
                    ky = 1;
                }
                else
                {
                    ky = 1 - (n - 1) * y.Stride;
                }

                jx = kx - 1;
                jy = ky - 1;
            }

            // Start the operations. In this version the elements of the array AP
            // are accessed sequentially with one pass through AP.

            kk = 0;
            if (uplo == MatrixTriangle.Upper)
            {
                // Form  A  when upper triangle is stored in AP.

                if ((x.Stride == 1) & (y.Stride == 1))
                {
                    // The loop advances kk by the length of the finished column before j is
                    // incremented, so kk moves by j+1 for the old j.
                    for (j = 0; j < n; kk += j + 1, j++)
                    {
                        // The column is skipped only when both x(j) and y(j) are zero, since
                        // either one alone makes a nonzero contribution.
                        if (!Complex<T>.Equals(zx[j], Complex<T>.Zero) | !Complex<T>.Equals(zy[j], Complex<T>.Zero))
                        {
                            ca = Operations<Complex<T>>.ConjugateMultiply(zy[j], alpha);
                            cb = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, zx[j]));
                            k = kk;
                            for (i = 0; i < j; i++)
                            {
                                ap[k] = Operations<Complex<T>>.Add(
                                    Operations<Complex<T>>.Add(ap[k], Operations<Complex<T>>.Multiply(zx[i], ca)),
                                    Operations<Complex<T>>.Multiply(zy[i], cb));
                                ++k;
                            }
                            // The two diagonal terms are complex conjugates of each other, so
                            // their sum is real; only its real part is stored, keeping the
                            // diagonal real.
                            ap[kk + j] = new Complex<T>(Operations<T>.Add(ap[kk + j].Re,
                                Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(zx[j], ca), Operations<Complex<T>>.Multiply(zy[j], cb)).Re));
                        }
                        else
                        {
                            ap[kk + j] = new Complex<T>(ap[kk + j].Re);
                        }
                    }
                }
                else
                {
                    // The strided walkers jx and jy advance together with kk, one element per
                    // column.
                    for (j = 0; j < n; kk += j + 1, jx += incx, jy += incy, j++)
                    {
                        if (!Complex<T>.Equals(zx[jx], Complex<T>.Zero) | !Complex<T>.Equals(zy[jy], Complex<T>.Zero))
                        {
                            ca = Operations<Complex<T>>.ConjugateMultiply(zy[jy], alpha);
                            cb = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, zx[jx]));
                            ix = kx - 1;
                            iy = ky - 1;
                            for (k = kk; k < kk + j; k++)
                            {
                                ap[k] = Operations<Complex<T>>.Add(
                                    Operations<Complex<T>>.Add(ap[k], Operations<Complex<T>>.Multiply(zx[ix], ca)),
                                    Operations<Complex<T>>.Multiply(zy[iy], cb));
                                ix += incx;
                                iy += incy;
                            }
                            ap[kk + j] = new Complex<T>(Operations<T>.Add(ap[kk + j].Re,
                                Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(zx[jx], ca), Operations<Complex<T>>.Multiply(zy[jy], cb)).Re));
                        }
                        else
                        {
                            ap[kk + j] = new Complex<T>(ap[kk + j].Re);
                        }
                    }
                }
            }
            else
            {
                // Form  A  when lower triangle is stored in AP.

                if ((x.Stride == 1) & (y.Stride == 1))
                {
                    // kk moves by n-j, the length of lower column j, before j advances.
                    for (j = 0; j < n; kk += (n - j), j++)
                    {
                        if (!Complex<T>.Equals(zx[j], Complex<T>.Zero) | !Complex<T>.Equals(zy[j], Complex<T>.Zero))
                        {
                            ca = Operations<Complex<T>>.ConjugateMultiply(zy[j], alpha);
                            cb = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, zx[j]));
                            ap[kk] = new Complex<T>(Operations<T>.Add(ap[kk].Re,
                                Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(zx[j], ca), Operations<Complex<T>>.Multiply(zy[j], cb)).Re));
                            k = kk + 1;
                            for (i = j + 1; i < n; i++)
                            {
                                ap[k] = Operations<Complex<T>>.Add(
                                    Operations<Complex<T>>.Add(ap[k], Operations<Complex<T>>.Multiply(zx[i], ca)),
                                    Operations<Complex<T>>.Multiply(zy[i], cb));
                                ++k;
                            }
                        }
                        else
                        {
                            ap[kk] = new Complex<T>(ap[kk].Re);
                        }
                    }
                }
                else
                {
                    for (j = 0; j < n; kk += (n - j), jx += incx, jy += incy, j++)
                    {
                        if (!Complex<T>.Equals(zx[jx], Complex<T>.Zero) | !Complex<T>.Equals(zy[jy], Complex<T>.Zero))
                        {
                            ca = Operations<Complex<T>>.ConjugateMultiply(zy[jy], alpha);
                            cb = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, zx[jx]));
                            ap[kk] = new Complex<T>(Operations<T>.Add(ap[kk].Re,
                                Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(zx[jx], ca), Operations<Complex<T>>.Multiply(zy[jy], cb)).Re));
                            ix = jx;
                            iy = jy;
                            for (k = kk + 1; k < kk + n - j; k++)
                            {
                                ix += incx;
                                iy += incy;
                                ap[k] = Operations<Complex<T>>.Add(
                                    Operations<Complex<T>>.Add(ap[k], Operations<Complex<T>>.Multiply(zx[ix], ca)),
                                    Operations<Complex<T>>.Multiply(zy[iy], cb));
                            }
                        }
                        else
                        {
                            ap[kk] = new Complex<T>(ap[kk].Re);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a Givens rotation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Computes a real cosine <c>c</c> and a complex sine <c>s</c> such that
        /// <code>
        /// |  c        s |   |ca|   |r|
        /// | -conj(s)  c | * |cb| = |0|
        /// </code>
        /// On return, <c>ca</c> is overwritten with <c>r</c>. If <c>ca</c> is zero, <c>c</c> is zero,
        /// <c>s</c> is one and <c>r</c> equals <c>cb</c>.
        /// </para>
        /// <para>
        /// To avoid overflow, <c>ca</c> and <c>cb</c> are scaled by <c>|ca| + |cb|</c> when computing
        /// <c>sqrt(|ca|^2 + |cb|^2)</c>.
        /// </para>
        /// </remarks>
        public override void CreateGivensRotation(
            ref Complex<T> ca,
            Complex<T> cb,
            out T c,
            out Complex<T> s)
        {
            Complex<T> alpha;
            T beta;
            T eps;

            // The out parameters must be assigned on every path, including the early return.
            c = Operations<T>.Zero;
            s = Complex<T>.Zero;
            alpha = Complex<T>.Zero;
            beta = Operations<T>.Zero;
            eps = Operations<T>.Zero;

            // With ca zero the rotation simply swaps in cb: c = 0, s = 1 and r = cb, which avoids
            // dividing by |ca| below.
            if (Complex<T>.Equals(Complex<T>.Abs(ca), Operations<T>.Zero))
            {
                c = Operations<T>.Zero;
                s = Complex<T>.One;
                ca = cb;
                return;
            }

            // eps = |ca| + |cb| is positive here because |ca| is nonzero, so the divisions below
            // are defined.
            eps = Operations<T>.Add(Complex<T>.Abs(ca), Complex<T>.Abs(cb));

            // Scaling by eps keeps both quotients at most 1 in magnitude before squaring: for |ca|
            // = 3 and |cb| = 4, eps = 7 and beta = 7*sqrt(9/49 + 16/49) = 5.
            beta = Operations<T>.Multiply(
                eps,
                Operations<T>.Sqrt(
                    Operations<T>.Add(
                        Operations<T>.PowN(Complex<T>.Abs(Operations<Complex<T>>.Divide(ca, (Complex<T>)eps)), 2),
                        Operations<T>.PowN(Complex<T>.Abs(Operations<Complex<T>>.Divide(cb, (Complex<T>)eps)), 2))));

            // alpha is the unit-magnitude phase of ca, so r keeps the phase of ca and has
            // magnitude beta.
            alpha = Operations<Complex<T>>.Divide(ca, (Complex<T>)Complex<T>.Abs(ca));
            // c = |ca|/beta is real and lies in (0, 1]; with the example above it is 3/5.
            c = Operations<T>.Divide(Complex<T>.Abs(ca), beta);
            s = Operations<Complex<T>>.Divide(Operations<Complex<T>>.ConjugateMultiply(cb, alpha), (Complex<T>)beta);
            ca = Operations<Complex<T>>.Multiply(alpha, (Complex<T>)beta);
        }

        /// <summary>
        /// Performs a scaling of a complex vector.
        /// </summary>
        /// <param name="n">Number of elements to scale.</param>
        /// <param name="za">Scale factor.</param>
        /// <param name="zx">Vector to scale.</param>
        public override void MultiplyInPlace(
            int n,
            Complex<T> za,
            ArraySlice<Complex<T>> zx)
        {
            int i;
            int nincx;
            Array1D<Complex<T>> z;
            int incx;

            z = zx.AsArray1D();
            incx = zx.Stride;

            // Quick return if possible.

            if ((n <= 0) || (incx <= 0))
            {
                return;
            }

            if (incx == 1)
            {
                // Code for increment equal to 1.

                ComplexVectorOperations<T>.Scale(n, za, zx);
            }
            else
            {
                // Code for increment not equal to 1.

                nincx = n * incx;
                // Only positive strides reach this loop, so the test always takes its first form
                // and visits indices 0, incx, ..., (n-1)*incx.
                for (i = 0; incx > 0 ? i <= nincx - 1 : i >= nincx - 1; i += incx)
                {
                    z[i] = Operations<Complex<T>>.Multiply(za, z[i]);
                }
            }
        }

        /// <summary>
        /// Performs an interchange of vectors.
        /// </summary>
        /// <param name="n">Number of elements to interchange.</param>
        /// <param name="zx">First vector.</param>
        /// <param name="zy">Second vector.</param>
        public override void Swap(
            int n,
            ArraySlice<Complex<T>> zx,
            ArraySlice<Complex<T>> zy)
        {
            Complex<T> za;
            int i, ix, iy;
            Array1D<Complex<T>> zxa, zya;
            int incx, incy;

            zxa = zx.AsArray1D();
            incx = zx.Stride;
            zya = zy.AsArray1D();
            incy = zy.Stride;

            // Quick return if possible.

            if (n <= 0)
            {
                return;
            }

            if (incx == 1 & incy == 1)
            {
                // Code for both increments equal to 1

                VectorDataOperations<Complex<T>>.Swap(n, zx, zy);
            }
            else
            {
                // Code for unequal increments or equal increments not equal to 1.

                ix = 0;
                iy = 0;
                if (incx < 0)
                {
                    // A negative stride starts at the far end: for n = 3 and stride -2 the first
                    // index is 4, and the walk goes 4, 2, 0.
                    ix = (-n + 1) * incx;
                }
                if (incy < 0)
                {
                    iy = (-n + 1) * incy;
                }
                for (i = 0; i < n; i++)
                {
                    // Elements are swapped pairwise in logical order, so two vectors with opposite
                    // stride signs pair the first of one with the first of the other.
                    za = zxa[ix];
                    zxa[ix] = zya[iy];
                    zya[iy] = za;
                    ix += incx;
                    iy += incy;
                }
            }
        }
    }
}
