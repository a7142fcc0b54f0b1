/*
 * Four in-place routines for triangular matrices kept in compact storage, over a generic element
 * type T. They either overwrite x with A*x or A^T*x, or solve A*x = b or A^T*x = b with b passed
 * in x and replaced by the solution. Two storage forms are handled: band storage (k off-diagonals
 * held in the rows of a column-major array) and packed storage (the triangle's columns placed one
 * after another in a one-dimensional array). Every method follows the same steps: validate the
 * arguments, report the first bad one through ManagedLapack.ReportError and return, return early
 * when n == 0, set up a one-based start index kx for non-unit strides, then branch on transpose,
 * triangle and whether the stride is 1. All arithmetic goes through Operations<T>. Loop directions
 * are chosen so that each entry of x still holds the value the formula needs when it is read.
 */
#region Using directives

using System;

using Extreme.Mathematics.Optimization;

#endregion

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    /// <summary>
    /// Provides generic implementations of common linear algebra operations.
    /// </summary>

    public partial class GenericLinearAlgebraOperations<T>
        : LinearAlgebraOperations<T>
    {
        /// <summary>
        /// Overwrites x with A*x (NoTranspose) or A^T*x, where A is an n by n triangular band
        /// matrix with k off-diagonals. In column j of a, the upper layout keeps A(i,j) at row k -
        /// j + i with the diagonal at row k. The lower layout keeps A(i,j) at row i - j with the
        /// diagonal at row 0. For the upper layout, the corner rows 0 to k - j - 1 of columns j
        /// &lt; k are never read.
        /// </summary>
        public override void BandTriangularMultiplyInPlace(
            MatrixTriangle uplo,
            TransposeOperation trans,
            MatrixDiagonal diag,
            int n,
            int k,
            Collections.Array2D<T> a,
            Collections.ArraySlice<T> x)
        {
            // temp holds either the original x[j] being pushed into other entries, or the running
            // dot product for one output entry.
            T temp = default(T);

            // The leading dimension must be at least k + 1 so that band rows 0 through k,
            // including the upper diagonal row k, exist in every column.
            int lda = a.LeadingDimension;
            int i = 0;
            int incx = 0;
            int info = 0;
            int j = 0;
            int kplus1 = 0;
            int kx = 0;
            int ix = 0;
            int jx = 0;
            int offset = 0;
            bool nounit = false;

            // Every read and write of x goes through xx: by j directly in the unit-stride
            // branches, and by positions stepped by incx in the others.
            Collections.Array1D<T> xx = x.AsArray1D();
            incx = x.Stride;


            // Only the first failing check sets info, so a call with several bad arguments reports
            // just one code.
            info = 0;
            if (!(uplo == MatrixTriangle.Upper) && !(uplo == MatrixTriangle.Lower))
            {
                info = 1;
            }
            else if (!(trans == TransposeOperation.NoTranspose) && !(trans == TransposeOperation.Transpose) &&
                !(trans == TransposeOperation.ConjugateTranspose))
            {
                info = 2;
            }
            else if (!(diag == MatrixDiagonal.UnitTriangular) && !(diag == MatrixDiagonal.NonUnitTriangular))
            {
                info = 3;
            }
            else if (n < 0)
            {
                info = 4;
            }
            else if (k < 0)
            {
                info = 5;
            }
            else if (lda < k + 1)
            {
                info = 7;
            }
            else if (incx == 0)
            {
                info = 9;
            }

            // On a bad argument the routine name and code go to ManagedLapack.ReportError, and the
            // method returns before touching x.
            if (info != 0)
            {
                ManagedLapack.ReportError("DTBMV ", info);
                return;
            }


            // This check comes after validation, so bad arguments are still reported for an empty
            // problem; with n == 0 x is left unchanged.
            if (n == 0)
            {
                return;
            }

            // With UnitTriangular the stored diagonal is never read and is taken as ones.
            nounit = diag == MatrixDiagonal.NonUnitTriangular;

            // kx is a one-based index of the first vector entry used by the strided branches. A
            // negative stride starts at the far end: n = 4 and incx = -2 give kx = 1 - 3 * -2 = 7,
            // which is zero-based position 6, and stepping by -2 then reaches 4, 2 and 0. With
            // incx == 1, kx stays 0 and is unused, because those branches index xx[j] directly.
            if (incx <= 0)
            {
                kx = 1 - (n - 1) * incx;
            }
            else if (incx != 1)
            {
                kx = 1;
            }

            // NoTranspose adds each column scaled by its original x[j]. The else branch, taken for
            // both Transpose and ConjugateTranspose, forms each result entry as one dot product.
            if (trans == TransposeOperation.NoTranspose)
            {
                if (uplo == MatrixTriangle.Upper)
                {
                    // kplus1 holds k, the zero-based band row of the diagonal in the upper layout.
                    // So a[kplus1, j] is A(j,j), and offset = kplus1 - j maps row i of A to band
                    // row offset + i.
                    kplus1 = k;
                    if (incx == 1)
                    {
                        // Columns go left to right. Column j only changes entries above j, which
                        // have already served as multipliers, and x[j] itself is still original
                        // when it is read.
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            // A zero x[j] contributes nothing, so its whole column is skipped;
                            // that zero entry stays zero even if A(j,j) is infinite or NaN.
                            if (!Operations<T>.EqualTo(xx[j], Operations<T>.Zero))
                            {
                                temp = xx[j];
                                offset = kplus1 - j;
                                // The start max(1, j - k + 1) - 1 equals max(0, j - k), the first
                                // row inside the band. With k = 2 and j = 5, rows 3 and 4 are
                                // updated from band rows 0 and 1, and the diagonal sits at band
                                // row 2.
                                for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                                {
                                    xx[i] = Operations<T>.Add(xx[i], Operations<T>.Multiply(temp, aj[offset + i]));
                                }

                                // The diagonal scaling comes after the off-diagonal updates
                                // because those updates use temp, the unscaled x[j].
                                if (nounit)
                                {
                                    xx[j] = Operations<T>.Multiply(xx[j], a[kplus1,j]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // jx tracks the position of x[j]. ix restarts at kx - 1 for each column,
                        // which is the position of the column's first band row, max(0, j - k).
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            if (!Operations<T>.EqualTo(xx[jx], Operations<T>.Zero))
                            {
                                temp = xx[jx];
                                ix = kx - 1;
                                offset = kplus1 - j;
                                for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                                {
                                    xx[ix] = Operations<T>.Add(xx[ix], Operations<T>.Multiply(temp, aj[offset + i]));
                                    ix += incx;
                                }

                                if (nounit)
                                {
                                    xx[jx] = Operations<T>.Multiply(xx[jx], a[kplus1,j]);
                                }
                            }
                            jx += incx;
                            // kx advances once the band's first row starts moving down. With k =
                            // 2, columns 0 to 2 all start at row 0; after column 2, kx steps so
                            // that column 3 starts at row 1.
                            if (j + 1 > k)
                            {
                                kx += incx;
                            }
                        }
                    }
                }
                else // MatrixTriangle.Lower
                {
                    if (incx == 1)
                    {
                        // For the lower triangle, columns go right to left. Entries below j, which
                        // column j updates, have already served as multipliers, and x[j] is still
                        // original.
                        for (j = n - 1; j >= 0; j--)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            if (!Operations<T>.EqualTo(xx[j], Operations<T>.Zero))
                            {
                                temp = xx[j];
                                // In the lower layout the diagonal is band row 0, so offset = -j
                                // maps row i to band row i - j. Rows run from min(n, j + k + 1) -
                                // 1, the last row in the band, back to j + 1.
                                offset = -j;
                                for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i--)
                                {
                                    xx[i] = Operations<T>.Add(xx[i], Operations<T>.Multiply(temp, aj[offset + i]));
                                }

                                if (nounit)
                                {
                                    xx[j] = Operations<T>.Multiply(xx[j], a[0,j]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // kx moves to the last vector entry. Each column's inner loop starts at kx
                        // - 1, the position of its last band row, and walks back by incx.
                        kx += (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            if (!Operations<T>.EqualTo(xx[jx], Operations<T>.Zero))
                            {
                                temp = xx[jx];
                                ix = kx - 1;
                                offset = -j;
                                for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i--)
                                {
                                    xx[ix] = Operations<T>.Add(xx[ix], Operations<T>.Multiply(temp, aj[offset + i]));
                                    ix -= incx;
                                }

                                if (nounit)
                                {
                                    xx[jx] = Operations<T>.Multiply(xx[jx], a[0,j]);
                                }
                            }
                            jx -= incx;
                            // kx steps back once the band's last row drops below n - 1. With n = 6
                            // and k = 2, columns 5, 4 and 3 start at row 5; after column 3, kx
                            // steps back, so column 2 starts at row 4 = 2 + k.
                            if (n - j > k)
                            {
                                kx -= incx;
                            }
                        }
                    }
                }
            }
            else
            {
                // Result entry j is the dot product of column j of A with x, restricted to the
                // band.
                if (uplo == MatrixTriangle.Upper)
                {
                    kplus1 = k;
                    if (incx == 1)
                    {
                        // For the upper triangle, result j uses x[i] for i <= j. Going from the
                        // last column down keeps all of those entries original when they are read.
                        for (j = n - 1; j >= 0; j--)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            temp = xx[j];
                            offset = kplus1 - j;
                            if (nounit)
                            {
                                // The diagonal term is applied first. The off-diagonal terms are
                                // then added from row j - 1 back to the first band row.
                                temp = Operations<T>.Multiply(temp, a[kplus1,j]);
                            }

                            for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i--)
                            {
                                temp = Operations<T>.Add(temp, Operations<T>.Multiply(aj[offset + i], xx[i]));
                            }

                            xx[j] = temp;
                        }
                    }
                    else
                    {
                        // kx moves to the last entry and is stepped back before each column, so ix
                        // = kx - 1 is the position of x[j - 1], the first term the inner loop
                        // reads.
                        kx += (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            temp = xx[jx];
                            kx -= incx;
                            ix = kx - 1;
                            offset = kplus1 - j;
                            if (nounit)
                            {
                                temp = Operations<T>.Multiply(temp, a[kplus1,j]);
                            }

                            for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i--)
                            {
                                temp = Operations<T>.Add(temp, Operations<T>.Multiply(aj[offset + i], xx[ix]));
                                ix -= incx;
                            }

                            xx[jx] = temp;
                            jx -= incx;
                        }
                    }
                }
                else
                {
                    if (incx == 1)
                    {
                        // For the lower triangle, result j uses x[i] for i >= j. Going forward
                        // from column 0 keeps those entries original.
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            temp = xx[j];
                            offset = -j;
                            if (nounit)
                            {
                                temp = Operations<T>.Multiply(temp, a[0,j]);
                            }

                            for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                            {
                                temp = Operations<T>.Add(temp, Operations<T>.Multiply(aj[offset + i], xx[i]));
                            }

                            xx[j] = temp;
                        }
                    }
                    else
                    {
                        // jx starts at x[0]. kx is stepped forward before each column, so ix = kx
                        // - 1 points at x[j + 1].
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            temp = xx[jx];
                            kx += incx;
                            ix = kx - 1;
                            offset = -j;
                            if (nounit)
                            {
                                temp = Operations<T>.Multiply(temp, a[0,j]);
                            }

                            for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                            {
                                temp = Operations<T>.Add(temp, Operations<T>.Multiply(aj[offset + i], xx[ix]));
                                ix += incx;
                            }

                            xx[jx] = temp;
                            jx += incx;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Solves A*x = b or A^T*x = b in place using the same band layouts and argument checks as
        /// BandTriangularMultiplyInPlace, reporting errors under "DTBSV ". x holds b on entry and
        /// the solution on return.
        /// </summary>
        public override void BandTriangularSolveInPlace(
            MatrixTriangle uplo,
            TransposeOperation trans,
            MatrixDiagonal diag,
            int n,
            int k,
            Collections.Array2D<T> a,
            Collections.ArraySlice<T> x)
        {

            //DTBSV solves one of the systems of equations
            //    A*x = b, or A'*x = b, where b and x are n element vectors and A is an n by
            //    n unit, or non-unit, upper or lower triangular band matrix, with
            //    ( k + 1 ) diagonals.
            //    No test for singularity or near-singularity is included in this
            //    routine. Such tests must be performed before calling this routine.
            T temp = default(T);
            int lda = a.LeadingDimension;
            int i = 0;
            int incx = 0;
            int info = 0;
            int j = 0;
            int kplus1 = 0;
            int kx = 0;
            int ix = 0;
            int jx = 0;
            int offset = 0;
            bool nounit = false;

            // xx and incx play the same roles as in the band multiply.
            Collections.Array1D<T> xx = x.AsArray1D();
            incx = x.Stride;


            // Only the first failing check sets info; the codes match the band multiply.
            info = 0;
            if (!(uplo == MatrixTriangle.Upper) && !(uplo == MatrixTriangle.Lower))
            {
                info = 1;
            }
            else if (!(trans == TransposeOperation.NoTranspose) && !(trans == TransposeOperation.Transpose) &&
                !(trans == TransposeOperation.ConjugateTranspose))
            {
                info = 2;
            }
            else if (!(diag == MatrixDiagonal.UnitTriangular) && !(diag == MatrixDiagonal.NonUnitTriangular))
            {
                info = 3;
            }
            else if (n < 0)
            {
                info = 4;
            }
            else if (k < 0)
            {
                info = 5;
            }
            else if (lda < k + 1)
            {
                info = 7;
            }
            else if (incx == 0)
            {
                info = 9;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("DTBSV ", info);
                return;
            }


            // With n == 0 there is nothing to solve and x is left unchanged.
            if (n == 0)
            {
                return;
            }

            nounit = diag == MatrixDiagonal.NonUnitTriangular;

            // Same one-based kx start as the multiply: the far end of x for negative strides, 1
            // for other non-unit strides.
            if (incx <= 0)
            {
                kx = 1 - (n - 1) * incx;
            }
            else if (incx != 1)
            {
                kx = 1;
            }

            // NoTranspose solves by column substitution: once x[j] is final, its multiple of
            // column j is subtracted from the entries not yet solved.
            if (trans == TransposeOperation.NoTranspose)
            {
                if (uplo == MatrixTriangle.Upper)
                {
                    kplus1 = k;
                    if (incx == 1)
                    {
                        // For the upper triangle, back substitution runs from the last row, since
                        // x[n - 1] depends only on b[n - 1] and A(n-1,n-1).
                        for (j = n - 1; j >= 0; j--)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            // If the right-hand side at j has become zero, x[j] is zero and
                            // subtracting its column changes nothing, so the column is skipped.
                            if (!Operations<T>.EqualTo(xx[j], Operations<T>.Zero))
                            {
                                offset = kplus1 - j;
                                if (nounit)
                                {
                                    // Dividing before the loop makes temp the solved x[j]. With
                                    // UnitTriangular the division is skipped and A(j,j) is taken
                                    // as one.
                                    xx[j] = Operations<T>.Divide(xx[j], a[kplus1,j]);
                                }

                                temp = xx[j];
                                for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i--)
                                {
                                    xx[i] = Operations<T>.Subtract(xx[i], Operations<T>.Multiply(temp, aj[offset + i]));
                                }
                            }
                        }
                    }
                    else
                    {
                        // kx points to the last entry and is stepped back before each column, so
                        // ix = kx - 1 is the position of x[j - 1].
                        kx += (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            kx -= incx;
                            if (!Operations<T>.EqualTo(xx[jx], Operations<T>.Zero))
                            {
                                ix = kx - 1;
                                offset = kplus1 - j;
                                if (nounit)
                                {
                                    xx[jx] = Operations<T>.Divide(xx[jx], a[kplus1,j]);
                                }

                                temp = xx[jx];
                                for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i--)
                                {
                                    xx[ix] = Operations<T>.Subtract(xx[ix], Operations<T>.Multiply(temp, aj[offset + i]));
                                    ix -= incx;
                                }
                            }
                            jx -= incx;
                        }
                    }
                }
                else
                {
                    if (incx == 1)
                    {
                        // For the lower triangle, forward substitution runs from row 0. Each
                        // solved x[j] is removed from band rows j + 1 through min(n, j + k + 1) -
                        // 1.
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            if (!Operations<T>.EqualTo(xx[j], Operations<T>.Zero))
                            {
                                offset = -j;
                                if (nounit)
                                {
                                    xx[j] = Operations<T>.Divide(xx[j], a[0,j]);
                                }

                                temp = xx[j];
                                for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                                {
                                    xx[i] = Operations<T>.Subtract(xx[i], Operations<T>.Multiply(temp, aj[offset + i]));
                                }
                            }
                        }
                    }
                    else
                    {
                        // kx is stepped forward before each column so that ix = kx - 1 is the
                        // position of x[j + 1].
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            kx += incx;
                            if (!Operations<T>.EqualTo(xx[jx], Operations<T>.Zero))
                            {
                                ix = kx - 1;
                                offset = -j;
                                if (nounit)
                                {
                                    xx[jx] = Operations<T>.Divide(xx[jx], a[0,j]);
                                }

                                temp = xx[jx];
                                for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                                {
                                    xx[ix] = Operations<T>.Subtract(xx[ix], Operations<T>.Multiply(temp, aj[offset + i]));
                                    ix += incx;
                                }
                            }
                            jx += incx;
                        }
                    }
                }
            }
            else
            {
                // x[j] is b[j] minus the dot product of the off-diagonal band part of column j
                // with entries already solved, divided by the diagonal.
                if (uplo == MatrixTriangle.Upper)
                {
                    kplus1 = k;
                    if (incx == 1)
                    {
                        // For the upper triangle, column j involves x[i] for i < j. Going forward
                        // from 0 means those are already solved.
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            temp = xx[j];
                            offset = kplus1 - j;
                            for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(aj[offset + i], xx[i]));
                            }

                            // The division comes last because the equation for row j is A(j,j) *
                            // x[j] = b[j] minus the accumulated sum.
                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, a[kplus1,j]);
                            }

                            xx[j] = temp;
                        }
                    }
                    else
                    {
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            temp = xx[jx];
                            ix = kx - 1;
                            offset = kplus1 - j;
                            for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(aj[offset + i], xx[ix]));
                                ix += incx;
                            }

                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, a[kplus1,j]);
                            }

                            xx[jx] = temp;
                            jx += incx;
                            // kx advances once the band's first row moves down, exactly as in the
                            // band multiply. With k = 2, column 3 starts at row 1.
                            if (j + 1 > k)
                            {
                                kx += incx;
                            }
                        }
                    }
                }
                else
                {
                    if (incx == 1)
                    {
                        // For the lower triangle, column j involves x[i] for i > j, which are
                        // solved first by going backward.
                        for (j = n - 1; j >= 0; j--)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            temp = xx[j];
                            offset = -j;
                            for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i--)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(aj[offset + i], xx[i]));
                            }

                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, a[0,j]);
                            }

                            xx[j] = temp;
                        }
                    }
                    else
                    {
                        kx += (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            Collections.Array1D<T> aj = a.Column(j);
                            temp = xx[jx];
                            ix = kx - 1;
                            offset = -j;
                            for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i--)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(aj[offset + i], xx[ix]));
                                ix -= incx;
                            }

                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, a[0,j]);
                            }

                            xx[jx] = temp;
                            jx -= incx;
                            // kx steps back once the band's last row drops below n - 1. With n = 6
                            // and k = 2, column 2 starts at row 4.
                            if (n - j > k)
                            {
                                kx -= incx;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites x with A*x or A^T*x for a packed triangular A. The upper layout stores column
        /// j as j + 1 entries starting at j(j+1)/2, with the diagonal last. The lower layout stores
        /// column j as n - j entries with the diagonal first. Indices into ap run up to n(n+1)/2 -
        /// 1.
        /// </summary>
        public void PackedTriangularMultiplyInPlace(
            MatrixTriangle uplo,
            TransposeOperation trans,
            MatrixDiagonal diag,
            int n,
            Collections.Array1D<T> ap,
            Collections.ArraySlice<T> x)
        {

            T temp = default(T);
            int i = 0;
            int incx = 0;
            int info = 0;
            int j = 0;
            // Here k is an index into ap, not a bandwidth.
            int k = 0;
            // Depending on the branch, kk marks the start, the end or the diagonal of the current
            // column in ap.
            int kk = 0;
            int kx = 0;
            int ix = 0;
            int jx = 0;
            int apIndex = 0;
            bool nounit = false;

            Collections.Array1D<T> xx = x.AsArray1D();
            incx = x.Stride;


            // Only the first failing check sets info. Packed storage has no bandwidth or leading
            // dimension, so the codes are 1 to 4, plus 7 for a zero stride.
            info = 0;
            if (!(uplo == MatrixTriangle.Upper) && !(uplo == MatrixTriangle.Lower))
            {
                info = 1;
            }
            else if (!(trans == TransposeOperation.NoTranspose) && !(trans == TransposeOperation.Transpose) &&
                !(trans == TransposeOperation.ConjugateTranspose))
            {
                info = 2;
            }
            else if (!(diag == MatrixDiagonal.UnitTriangular) && !(diag == MatrixDiagonal.NonUnitTriangular))
            {
                info = 3;
            }
            else if (n < 0)
            {
                info = 4;
            }
            else if (incx == 0)
            {
                info = 7;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("DTPMV ", info);
                return;
            }


            if (n == 0)
            {
                return;
            }

            nounit = diag == MatrixDiagonal.NonUnitTriangular;

            if (incx <= 0)
            {
                kx = 1 - (n - 1) * incx;
            }
            else if (incx != 1)
            {
                kx = 1;
            }

            if (trans == TransposeOperation.NoTranspose)
            {
                if (uplo == MatrixTriangle.Upper)
                {
                    // kk is the start of column j, so its diagonal is at kk + j. Adding j + 1
                    // moves to the next column; for n = 3, columns start at 0, 1 and 3.
                    kk = 0;
                    if (incx == 1)
                    {
                        for (j = 0; j < n; j++)
                        {
                            if (!Operations<T>.EqualTo(xx[j], Operations<T>.Zero))
                            {
                                temp = xx[j];
                                apIndex = kk;
                                // A(i,j) for i < j sits at kk + i.
                                for (i = 0; i < j; i++)
                                {
                                    xx[i] = Operations<T>.Add(xx[i], Operations<T>.Multiply(temp, ap[apIndex + i]));
                                }

                                if (nounit)
                                {
                                    xx[j] = Operations<T>.Multiply(xx[j], ap[kk + j]);
                                }
                            }
                            kk += (j + 1);
                        }
                    }
                    else
                    {
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            if (!Operations<T>.EqualTo(xx[jx], Operations<T>.Zero))
                            {
                                temp = xx[jx];
                                ix = kx - 1;
                                // ix restarts at kx - 1 for each column because an upper packed
                                // column always begins at row 0.
                                for (k = kk; k < kk + j; k++)
                                {
                                    xx[ix] = Operations<T>.Add(xx[ix], Operations<T>.Multiply(temp, ap[k]));
                                    ix += incx;
                                }

                                if (nounit)
                                {
                                    xx[jx] = Operations<T>.Multiply(xx[jx], ap[kk + j]);
                                }
                            }
                            jx += incx;
                            kk += (j + 1);
                        }
                    }
                }
                else
                {
                    // kk starts at the last entry of ap, A(n-1,n-1). It stays on the last entry
                    // A(n-1,j) of the current column, so the loop reads ap backward from row n -
                    // 1.
                    kk = (n * (n + 1)) / 2 - 1;
                    if (incx == 1)
                    {
                        for (j = n - 1; j >= 0; j--)
                        {
                            if (!Operations<T>.EqualTo(xx[j], Operations<T>.Zero))
                            {
                                temp = xx[j];
                                apIndex = kk;
                                for (i = n - 1; i >= j + 1; i--)
                                {
                                    xx[i] = Operations<T>.Add(xx[i], Operations<T>.Multiply(temp, ap[apIndex]));
                                    apIndex--;
                                }

                                if (nounit)
                                {
                                    // The diagonal lies n - 1 - j entries before the column's end,
                                    // at kk - n + j + 1. With n = 3 and j = 1, kk = 4 and the
                                    // diagonal is ap[3].
                                    xx[j] = Operations<T>.Multiply(xx[j], ap[kk - n + j + 1]);
                                }
                            }
                            // Column j has n - j entries, so kk - (n - j) is the last entry of
                            // column j - 1. For n = 3, kk goes 5, 4, 2.
                            kk = kk - n + j;
                        }
                    }
                    else
                    {
                        // kx is set to the last entry once and then left unchanged, because every
                        // lower packed column ends at row n - 1.
                        kx += (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            if (!Operations<T>.EqualTo(xx[jx], Operations<T>.Zero))
                            {
                                temp = xx[jx];
                                ix = kx - 1;
                                for (k = kk; k >= kk - (n - (j + 1)) + 1; k--)
                                {
                                    xx[ix] = Operations<T>.Add(xx[ix], Operations<T>.Multiply(temp, ap[k]));
                                    ix -= incx;
                                }

                                if (nounit)
                                {
                                    xx[jx] = Operations<T>.Multiply(xx[jx], ap[kk - n + j + 1]);
                                }
                            }
                            jx -= incx;
                            kk = kk - n + j;
                        }
                    }
                }
            }
            else
            {
                if (uplo == MatrixTriangle.Upper)
                {
                    // For the transposed upper case, kk starts at the last entry, the diagonal of
                    // column n - 1, and stays on the diagonal of the current column.
                    kk = (n * (n + 1)) / 2 - 1;
                    if (incx == 1)
                    {
                        for (j = n - 1; j >= 0; j--)
                        {
                            temp = xx[j];
                            apIndex = kk;
                            if (nounit)
                            {
                                temp = Operations<T>.Multiply(temp, ap[kk]);
                            }

                            for (i = j - 1; i >= 0; i--)
                            {
                                // ap[apIndex - 1] moves upward from the entry just above the
                                // diagonal, reading A(j-1,j) down to A(0,j).
                                temp = Operations<T>.Add(temp, Operations<T>.Multiply(ap[apIndex - 1], xx[i]));
                                apIndex--;
                            }

                            xx[j] = temp;
                            // Subtracting j + 1, the length of column j, lands on the diagonal of
                            // column j - 1. For n = 3, kk goes 5, 2, 0.
                            kk = kk - (j + 1);
                        }
                    }
                    else
                    {
                        // jx is the position of x[n - 1]. ix starts at jx and is stepped back
                        // before each read, so kx itself is never moved.
                        jx = kx + (n - 1) * incx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            temp = xx[jx];
                            ix = jx;
                            if (nounit)
                            {
                                temp = Operations<T>.Multiply(temp, ap[kk]);
                            }

                            for (k = kk - 1; k >= kk - j; k--)
                            {
                                ix -= incx;
                                temp = Operations<T>.Add(temp, Operations<T>.Multiply(ap[k], xx[ix]));
                            }

                            xx[jx] = temp;
                            jx -= incx;
                            kk = kk - (j + 1);
                        }
                    }
                }
                else
                {
                    // For the lower triangle, kk starts at 0, the diagonal of column 0, and adding
                    // n - j moves to the next diagonal. For n = 3 that gives 0, 3, 5.
                    kk = 0;
                    if (incx == 1)
                    {
                        for (j = 0; j < n; j++)
                        {
                            temp = xx[j];
                            apIndex = kk;
                            if (nounit)
                            {
                                temp = Operations<T>.Multiply(temp, ap[kk]);
                            }

                            for (i = j + 1; i < n; i++)
                            {
                                // ap[apIndex + 1] reads A(j+1,j) through A(n-1,j), the entries
                                // just after the diagonal.
                                temp = Operations<T>.Add(temp, Operations<T>.Multiply(ap[apIndex + 1], xx[i]));
                                apIndex++;
                            }

                            xx[j] = temp;
                            kk = kk + (n - j);
                        }
                    }
                    else
                    {
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            temp = xx[jx];
                            ix = jx;
                            if (nounit)
                            {
                                temp = Operations<T>.Multiply(temp, ap[kk]);
                            }

                            // ix is stepped before each read, so the first term uses x[j + 1]
                            // against ap[kk + 1].
                            for (k = kk + 1; k < kk + n - j; k++)
                            {
                                ix += incx;
                                temp = Operations<T>.Add(temp, Operations<T>.Multiply(ap[k], xx[ix]));
                            }

                            xx[jx] = temp;
                            jx += incx;
                            kk = kk + (n - j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Solves A*x = b or A^T*x = b in place for a packed triangular A, using the same layouts
        /// and checks as PackedTriangularMultiplyInPlace and reporting errors under "DTPSV ". x
        /// holds b on entry and the solution on return.
        /// </summary>
        public void PackedTriangularSolveInPlace(
            MatrixTriangle uplo,
            TransposeOperation trans,
            MatrixDiagonal diag,
            int n,
            Collections.Array1D<T> ap,
            Collections.ArraySlice<T> x)
        {
            T temp = default(T);
            int i = 0;
            int incx = 0;
            int info = 0;
            int j = 0;
            int k = 0;
            int kk = 0;
            int kx = 0;
            int ix = 0;
            int jx = 0;
            int apIndex = 0;
            bool nounit = false;

            Collections.Array1D<T> xx = x.AsArray1D();
            incx = x.Stride;


            info = 0;
            if (!(uplo == MatrixTriangle.Upper) && !(uplo == MatrixTriangle.Lower))
            {
                info = 1;
            }
            else if (!(trans == TransposeOperation.NoTranspose) && !(trans == TransposeOperation.Transpose) &&
                !(trans == TransposeOperation.ConjugateTranspose))
            {
                info = 2;
            }
            else if (!(diag == MatrixDiagonal.UnitTriangular) && !(diag == MatrixDiagonal.NonUnitTriangular))
            {
                info = 3;
            }
            else if (n < 0)
            {
                info = 4;
            }
            else if (incx == 0)
            {
                info = 7;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("DTPSV ", info);
                return;
            }


            // With n == 0 there is nothing to solve and x is left unchanged.
            if (n == 0)
            {
                return;
            }

            nounit = diag == MatrixDiagonal.NonUnitTriangular;

            if (incx <= 0)
            {
                kx = 1 - (n - 1) * incx;
            }
            else if (incx != 1)
            {
                kx = 1;
            }

            if (trans == TransposeOperation.NoTranspose)
            {
                if (uplo == MatrixTriangle.Upper)
                {
                    // Upper back substitution starts at the last diagonal. kk stays on the
                    // diagonal of column j, and apIndex = kk - 1 walks up that column through
                    // A(j-1,j) to A(0,j).
                    kk = (n * (n + 1)) / 2 - 1;
                    if (incx == 1)
                    {
                        for (j = n - 1; j >= 0; j--)
                        {
                            if (!Operations<T>.EqualTo(xx[j], Operations<T>.Zero))
                            {
                                if (nounit)
                                {
                                    xx[j] = Operations<T>.Divide(xx[j], ap[kk]);
                                }

                                temp = xx[j];
                                apIndex = kk - 1;
                                for (i = j - 1; i >= 0; i--)
                                {
                                    xx[i] = Operations<T>.Subtract(xx[i], Operations<T>.Multiply(temp, ap[apIndex]));
                                    apIndex--;
                                }
                            }
                            // Subtracting j + 1 moves kk to the diagonal of column j - 1.
                            kk = kk - (j + 1);
                        }
                    }
                    else
                    {
                        // kx moves to the last entry. ix starts at jx and steps back before each
                        // update, reaching x[j - 1] first.
                        kx = kx + (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            if (!Operations<T>.EqualTo(xx[jx], Operations<T>.Zero))
                            {
                                if (nounit)
                                {
                                    xx[jx] = Operations<T>.Divide(xx[jx], ap[kk]);
                                }

                                temp = xx[jx];
                                ix = jx;
                                for (k = kk - 1; k >= kk - j; k--)
                                {
                                    ix -= incx;
                                    xx[ix] = Operations<T>.Subtract(xx[ix], Operations<T>.Multiply(temp, ap[k]));
                                }
                            }
                            jx -= incx;
                            kk = kk - (j + 1);
                        }
                    }
                }
                else
                {
                    // Lower forward substitution: kk sits on the diagonal of column j, the entries
                    // below it follow at kk + 1, and kk += n - j reaches the next diagonal.
                    kk = 0;
                    if (incx == 1)
                    {
                        for (j = 0; j < n; j++)
                        {
                            if (!Operations<T>.EqualTo(xx[j], Operations<T>.Zero))
                            {
                                if (nounit)
                                {
                                    xx[j] = Operations<T>.Divide(xx[j], ap[kk]);
                                }

                                temp = xx[j];
                                apIndex = kk + 1;
                                for (i = j + 1; i < n; i++)
                                {
                                    xx[i] = Operations<T>.Subtract(xx[i], Operations<T>.Multiply(temp, ap[apIndex]));
                                    apIndex++;
                                }
                            }
                            kk = kk + (n - j);
                        }
                    }
                    else
                    {
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            if (!Operations<T>.EqualTo(xx[jx], Operations<T>.Zero))
                            {
                                if (nounit)
                                {
                                    xx[jx] = Operations<T>.Divide(xx[jx], ap[kk]);
                                }

                                temp = xx[jx];
                                ix = jx;
                                for (k = kk + 1; k < kk + n - j; k++)
                                {
                                    ix += incx;
                                    xx[ix] = Operations<T>.Subtract(xx[ix], Operations<T>.Multiply(temp, ap[k]));
                                }
                            }
                            jx += incx;
                            kk = kk + (n - j);
                        }
                    }
                }
            }
            else
            {
                if (uplo == MatrixTriangle.Upper)
                {
                    // For the transposed upper case, solving goes forward. kk is the start of
                    // column j, which holds A(0,j) to A(j-1,j) in the same order as x[0] to
                    // x[j-1], and the diagonal is at kk + j.
                    kk = 0;
                    if (incx == 1)
                    {
                        for (j = 0; j < n; j++)
                        {
                            temp = xx[j];
                            apIndex = kk;
                            for (i = 0; i < j; i++)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(ap[apIndex], xx[i]));
                                apIndex++;
                            }

                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, ap[kk + j]);
                            }

                            xx[j] = temp;
                            kk += (j + 1);
                        }
                    }
                    else
                    {
                        jx = kx - 1;
                        for (j = 0; j < n; j++)
                        {
                            temp = xx[jx];
                            ix = kx - 1;
                            // ix restarts at kx - 1, the position of x[0], for every column
                            // because each upper packed column starts at row 0.
                            for (k = kk; k < kk + j; k++)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(ap[k], xx[ix]));
                                ix += incx;
                            }

                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, ap[kk + j]);
                            }

                            xx[jx] = temp;
                            jx += incx;
                            kk += (j + 1);
                        }
                    }
                }
                else
                {
                    // For the transposed lower case, solving goes backward. kk is the last entry
                    // of column j, A(n-1,j), and the loop reads rows n - 1 back to j + 1.
                    kk = (n * (n + 1)) / 2 - 1;
                    if (incx == 1)
                    {
                        for (j = n - 1; j >= 0; j--)
                        {
                            temp = xx[j];
                            apIndex = kk;
                            for (i = n - 1; i >= j + 1; i--)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(ap[apIndex], xx[i]));
                                apIndex--;
                            }

                            if (nounit)
                            {
                                // As in the multiply, the diagonal is n - 1 - j entries before the
                                // column's last entry.
                                temp = Operations<T>.Divide(temp, ap[kk - n + j + 1]);
                            }

                            xx[j] = temp;
                            // Column j has n - j entries, so this moves kk to the last entry of
                            // column j - 1.
                            kk = kk - (n - j);
                        }
                    }
                    else
                    {
                        // kx is fixed at the last entry, and ix restarts there each column because
                        // every lower packed column ends at row n - 1.
                        kx = kx + (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; j--)
                        {
                            temp = xx[jx];
                            ix = kx - 1;
                            for (k = kk; k >= kk - (n - (j + 1)) + 1; k--)
                            {
                                temp = Operations<T>.Subtract(temp, Operations<T>.Multiply(ap[k], xx[ix]));
                                ix -= incx;
                            }

                            if (nounit)
                            {
                                temp = Operations<T>.Divide(temp, ap[kk - n + j + 1]);
                            }

                            xx[jx] = temp;
                            jx -= incx;
                            kk = kk - (n - j);
                        }
                    }
                }
            }
        }
    }
}
