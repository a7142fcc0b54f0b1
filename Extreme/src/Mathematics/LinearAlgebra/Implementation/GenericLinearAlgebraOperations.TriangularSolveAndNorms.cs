/*
 * Managed versions of a few dense linear algebra kernels: an in-place triangular solve, the index
 * of the largest absolute value in a vector, a matrix copy and three matrix norms. The solve and
 * the index search take strided slices, turn them into their backing Array1D, and step through
 * storage by the slice stride. Copy and the norms hand off to LapackAuxiliary, and the norms first
 * allocate any scratch buffer the chosen norm needs. The parallelism properties report a fixed
 * single-threaded setup.
 */
namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    using System;
    using Collections;

    /// <summary>
    /// Generic (and fully managed) definitions of the linear algebra operations.
    /// </summary>
    public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
    {
        /// <summary>
        /// Solves a triangular system of equations in place.
        /// </summary>
        public override void TriangularSolveInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n,
            Array2D<T> a, ArraySlice<T> x)
        {
            T temp = Operations<T>.Zero;
            int i__ = 0;
            int info = 0;
            int ix = 0;
            int j = 0;
            int jx = 0;
            int kx = 0;
            int lda = 0;
            bool nounit = false;
            int incx = 0;
            // xv is addressed by storage position. With a unit stride the logical index is used
            // directly; otherwise the offsets jx and ix step by incx.
            Array1D<T> xv = x.AsArray1D();
            lda = a.LeadingDimension;
            incx = x.Stride;
            info = 0;
            // Error codes follow the argument order of BLAS DTRSV (uplo, trans, diag, n, a, lda,
            // x, incx), so a bad lda gives 6 and a zero stride gives 8, not positions in this
            // method's signature.
            if (uplo != MatrixTriangle.Upper && uplo != MatrixTriangle.Lower)
            {
                info = 1;
            }
            else if (trans != TransposeOperation.None && trans != TransposeOperation.Transpose && 
                trans != TransposeOperation.ConjugateTranspose)
            {
                info = 2;
            }
            else if (diag != MatrixDiagonal.NonUnit && diag != MatrixDiagonal.Unit)
            {
                info = 3;
            }
            else if (n < 0)
            {
                info = 4;
            }
            else if (lda < Math.Max(1, n))
            {
                info = 6;
            }
            else if (incx == 0)
            {
                info = 8;
            }
            // On any invalid argument the error is reported and x is left unchanged.
            if (info != 0)
            {
                ManagedLapack.ReportError("DTRSV ", info);
                return;
            }
            if (n == 0)
            {
                return;
            }
            nounit = diag == MatrixDiagonal.NonUnit;
            // kx is the 1-based storage position of logical element 0, and code that uses it
            // subtracts 1. For a negative stride the first element sits at the far end: n = 3,
            // incx = -2 gives kx = 1 + 4 = 5, so storage 4, 2, 0 hold elements 0, 1, 2. With incx
            // == 1 kx stays unused.
            if (incx <= 0)
            {
                kx = 1 - (n - 1) * incx;
            }
            else if (incx != 1)
            {
                kx = 1;
            }
            // //Form  x := inv( A )*x.
            if (trans == TransposeOperation.None)
            {
                // Upper, not transposed: back substitution by columns from the last. Each finished
                // x[j] is removed from the rows above it before those rows are solved.
                if (uplo == MatrixTriangle.Upper)
                {
                    if (incx == 1)
                    {
                        for (j = n - 1; j >= 0; j--)
                        {
                            Array1D<T> column = a.Column(j);
                            // A zero x[j] adds nothing to the rows above, so the division and the
                            // column update are skipped.
                            if (!Operations<T>.EqualTo(xv[j], Operations<T>.Zero))
                            {
                                if (nounit)
                                {
                                    // For a unit diagonal a[j, j] is never read and is taken as 1.
                                    xv[j] = Operations<T>.Divide(xv[j], a[j, j]);
                                }
                                temp = xv[j];
                                for (i__ = j - 1; i__ >= 0; --i__)
                                {
                                    xv[i__] = Operations<T>.Subtract(xv[i__], Operations<T>.Multiply(temp, column[i__]));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Start at the storage position of the last logical element. With n = 3,
                        // incx = 2: 1 + 4 - 1 = 4. With incx = -2: kx = 5, and 5 - 4 - 1 = 0.
                        jx = kx + (n - 1) * incx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            Array1D<T> column = a.Column(j);
                            if (!Operations<T>.EqualTo(xv[jx], Operations<T>.Zero))
                            {
                                if (nounit)
                                {
                                    xv[jx] = Operations<T>.Divide(xv[jx], a[j, j]);
                                }
                                temp = xv[jx];
                                ix = jx;
                                for (i__ = j - 1; i__ >= 0; --i__)
                                {
                                    ix -= incx;
                                    xv[ix] = Operations<T>.Subtract(xv[ix], Operations<T>.Multiply(temp, column[i__]));
                                }
                            }
                            jx -= incx;
                        }
                    }
                }
                else
                {
                    // Lower, not transposed: forward substitution by columns from the first,
                    // updating the rows below each solved entry.
                    if (incx == 1)
                    {
                        for (j = 0; j < n; j++)
                        {
                            Array1D<T> column = a.Column(j);
                            if (!Operations<T>.EqualTo(xv[j], Operations<T>.Zero))
                            {
                                if (nounit)
                                {
                                    xv[j] = Operations<T>.Divide(xv[j], a[j, j]);
                                }
                                temp = xv[j];
                                // Axpy with -temp is applied to elements j+1 onward of x and of
                                // column j, the entries below the diagonal. For the last column
                                // the count is 0.
                                Blas1<T>.Axpy(n - j - 1, x.From(j + 1), Operations<T>.Negate(temp), column.From(j + 1));
                            }
                        }
                    }
                    else
                    {
                        // Convert kx to a 0-based storage offset for the first element, then
                        // advance by incx for each column.
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            Array1D<T> column = a.Column(j);
                            if (!Operations<T>.EqualTo(xv[jx], Operations<T>.Zero))
                            {
                                if (nounit)
                                {
                                    xv[jx] = Operations<T>.Divide(xv[jx], a[j, j]);
                                }
                                temp = xv[jx];
                                ix = jx;
                                for (i__ = j + 1; i__ < n; ++i__)
                                {
                                    ix += incx;
                                    xv[ix] = Operations<T>.Subtract(xv[ix], Operations<T>.Multiply(temp, column[i__]));
                                }
                            }
                            jx += incx;
                        }
                    }
                }
            }
            else
            {
                // Transpose and ConjugateTranspose both take this branch. Here each x[j] is formed
                // as a dot product of column j with the already solved entries, rather than by
                // spreading updates.
                if (uplo == MatrixTriangle.Upper)
                {
                    if (incx == 1)
                    {
                        // The transpose of an upper matrix is lower, so entries are solved in
                        // increasing order. Each one uses only x[0..j-1], which are already final.
                        for (j = 0; j < n; j++)
                        {
                            Array1D<T> column = a.Column(j);
                            temp = xv[j];
                            // Dot over the first j entries subtracts the contributions of rows
                            // above the diagonal. For j = 0 the count is 0 and nothing is
                            // subtracted.
                            temp = Operations<T>.Subtract(temp, Blas1<T>.Dot(j, column, x));
                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, a[j, j]);
                            }
                            xv[j] = temp;
                        }
                    }
                    else
                    {
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            Array1D<T> column = a.Column(j);
                            temp = xv[jx];
                            // Each column restarts the inner walk at the first logical element of
                            // x.
                            ix = kx - 1;
                            for (i__ = 0; i__ < j; ++i__)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(column[i__], xv[ix]));
                                ix += incx;
                            }
                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, a[j, j]);
                            }
                            xv[jx] = temp;
                            jx += incx;
                        }
                    }
                }
                else
                {
                    if (incx == 1)
                    {
                        // The transpose of a lower matrix is upper, so entries are solved from the
                        // last one back. Each uses the already final x[j+1..n-1].
                        for (j = n - 1; j >= 0; j--)
                        {
                            Array1D<T> column = a.Column(j);
                            temp = xv[j];
                            for (i__ = n - 1; i__ >= j + 1; --i__)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(column[i__], xv[i__]));
                            }
                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, a[j, j]);
                            }
                            xv[j] = temp;
                        }
                    }
                    else
                    {
                        // Move kx to the 1-based position of the last logical element. With n = 3,
                        // incx = 2 it becomes 5, so the inner walk starts at storage 4 and steps
                        // back by incx.
                        kx += (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; --j)
                        {
                            Array1D<T> column = a.Column(j);
                            temp = xv[jx];
                            ix = kx - 1;
                            for (i__ = n - 1; i__ >= j + 1; --i__)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(column[i__], xv[ix]));
                                ix -= incx;
                            }
                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, a[j, j]);
                            }
                            xv[jx] = temp;
                            jx -= incx;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index of the maximum absolute value.
        /// </summary>
        public override int AbsoluteMaxIndex(int n, ArraySlice<T> dx)
        {
            int returnValue = 0;
            T dmax__ = Operations<T>.Zero;
            int i__ = 0;
            int ix = 0;
            Array1D<T> dxv = dx.AsArray1D();
            int incx = dx.Stride;
            // Returns -1 for an empty count or a non-positive stride, and 0 when there is a single
            // element.
            returnValue = -1;
            if (n < 1 || incx <= 0)
            {
                return returnValue;
            }
            returnValue = 0;
            if (n == 1)
            {
                return returnValue;
            }
            if (incx == 1)
            {
                dmax__ = Operations<T>.Abs.Invoke(dxv[0]);
                for (i__ = 1; i__ < n; ++i__)
                {
                    // The strict comparison keeps the earliest index on ties. Values 3, -5, 5 give
                    // absolute values 3, 5, 5, so the result is 1.
                    if (Operations<T>.GreaterThan(Operations<T>.Abs.Invoke(dxv[i__]), dmax__))
                    {
                        returnValue = i__;
                        dmax__ = Operations<T>.Abs.Invoke(dxv[i__]);
                    }
                }
            }
            else
            {
                // The result is the logical index i, not the storage offset ix, which advances by
                // incx.
                ix = 0;
                dmax__ = Operations<T>.Abs.Invoke(dxv[0]);
                ix += incx;
                for (i__ = 1; i__ < n; ++i__) 
                {
                    if (Operations<T>.GreaterThan(Operations<T>.Abs.Invoke(dxv[ix]), dmax__))
                    {
                        returnValue = i__;
                        dmax__ = Operations<T>.Abs.Invoke(dxv[ix]);
                    }
                    ix += incx;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Copies a matrix.
        /// </summary>
        public override void Copy(MatrixTriangle storedTriangle, int m, int n, Array2D<T> a, Array2D<T> b)
        {
            // storedTriangle chooses which part of a is copied to b; the work itself is done in
            // LapackAuxiliary.
            LapackAuxiliary<T>.CopyMatrix(storedTriangle, m, n, a, b);
        }

        /// <summary>
        /// Computes the norm of a full matrix.
        /// </summary>
        public override T FullMatrixNorm(MatrixNorm norm, int m, int n, Array2D<T> a)
        {
            // A null work array is passed unless the infinity norm is requested. That norm gets a
            // buffer of max(m, 1), so a matrix with m = 0 still receives a non-empty array.
            Array1D<T> work = (T[])null;
            if (norm == MatrixNorm.Infinity)
            {
                work = new Array1D<T>(Math.Max(m, 1));
            }
            return LapackAuxiliary<T>.Norm(norm, m, n, a, work);
        }

        /// <summary>
        /// Computes the norm of a triangular matrix.
        /// </summary>
        public override T TriangularMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, MatrixDiagonal diag, 
            int m, int n, Array2D<T> a)
        {
            // The buffer rules match FullMatrixNorm: only the infinity norm gets a buffer, sized
            // max(m, 1).
            Array1D<T> work = (T[])null;
            if (norm == MatrixNorm.Infinity)
            {
                work = new Array1D<T>(Math.Max(m, 1));
            }
            return LapackAuxiliary<T>.Norm(norm, storedTriangle, diag, m, n, a, work);
        }

        /// <summary>
        /// Computes the norm of a symmetric matrix.
        /// </summary>
        public override T SymmetricMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, int n, Array2D<T> a)
        {
            Array1D<T> work = (T[])null;
            // For a symmetric matrix both the one norm and the infinity norm get a buffer of
            // max(n, 1).
            if (norm == MatrixNorm.Infinity || norm == MatrixNorm.One)
            {
                work = new Array1D<T>(Math.Max(n, 1));
            }
            return LapackAuxiliary<T>.Norm(norm, storedTriangle, n, a, work);
        }

        /// <summary>
        /// Gets or sets the maximum degree of parallelism for running the routines.
        /// </summary>
        /// <remarks>
        /// <para>The generic implementations does not have its own parallelisation, but some implementations 
        /// will. In those cases, specifying <see cref="MaxDegreeOfParallelism"/> alters the level of paralellism that 
        /// is used when invoking the routines. Only the thread that sets it is affected.</para>
        /// <para>A value of 0 stands for automatic detection of the optimal value. This is the 
        /// default.</para>
        /// </remarks>
        public override int MaxDegreeOfParallelism
        {
            get
            {
                // The value is always 1 and the setter discards what it is given, so setting this
                // property has no effect here.
                return 1;
            }
            set
            {
                // do nothing.
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parallel degree is set globally, for all threads.
        /// </summary>
        /// <remarks>
        /// In the generic case, the <see cref="MaxDegreeOfParallelism"/> is 1, regardless.
        /// </remarks>
        public override bool HasSharedDegreeOfParallelism
        {
            get
            {
                // Always false, since this implementation keeps no degree-of-parallelism setting
                // at all.
                return false;
            }
        }
    }
}
