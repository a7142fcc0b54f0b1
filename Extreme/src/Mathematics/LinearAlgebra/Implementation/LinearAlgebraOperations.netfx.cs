/*
 * Solves triangular systems, copies matrix triangles and computes matrix norms for complex
 * matrices of any element type T. It also provides two real-valued vector helpers: a sum of
 * absolute values, and dy += da*dx. Complex matrices are Array2D values read column by column, and
 * vectors are ArraySlice views with a stride. Both solvers first check their arguments in order.
 * The first bad one is reported through ManagedLapack.ReportError with a numeric position code and
 * the method returns; otherwise the right-hand side is overwritten with the solution, one column
 * at a time, mostly through Blas1 kernels on column views and From sub-views. The copy and norm
 * members only size a work array where needed and forward to ComplexLapackAuxiliary.
 */
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Providers;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
    {
        /// <summary>
        /// Solves op(A)*X = alpha*B when side is Left, or X*op(A) = alpha*B when side is Right, and
        /// writes X over the m-by-n b. op is the identity, the transpose or the conjugate
        /// transpose, and A is the triangle of a selected by uplo; the other triangle is never
        /// read. With diag Unit the diagonal is not read and is taken as one. With
        /// NonUnitTriangular the diagonal entries must be nonzero, since every solved entry is
        /// divided by one of them.
        /// </summary>
        public override void TriangularSolveInPlace(MatrixOperationSide side, MatrixTriangle uplo, TransposeOperation transa,
            MatrixDiagonal diag, int m, int n, Complex<T> alpha, Array2D<Complex<T>> a, Array2D<Complex<T>> b)
        {
            Complex<T> temp = Complex<T>.Zero;
            int i = 0, j = 0, info = 0, k = 0, nrowa = 0;
            bool lside = false, upper = false, nounit = false, noconj = false;
            int lda = a.LeadingDimension, ldb = b.LeadingDimension;

            //* Test the input parameters.
            lside = side == MatrixOperationSide.Left;
            // A is square, and its order depends on which side it multiplies B from: m for Left
            // and n for Right. nrowa is only used to check lda.
            if (lside)
            {
                nrowa = m;
            }
            else
            {
                nrowa = n;
            }
            // noconj is true only for Transpose, so ConjugateTranspose selects the conjugating
            // branches below; the NoTranspose branches never read it.
            noconj = transa == TransposeOperation.Transpose;
            nounit = diag == MatrixDiagonal.NonUnitTriangular;
            upper = uplo == MatrixTriangle.Upper;
            info = 0;
            // info records the first failing check only, numbered by the argument's 1-based
            // position in the ZTRSM-style list side, uplo, transa, diag, m, n, alpha, a, lda, b,
            // ldb. That is why lda gives 9 and ldb gives 11.
            if ((!lside) && (side != MatrixOperationSide.Right))
            {
                info = 1;
            }
            else if ((!upper) && (uplo != MatrixTriangle.Lower))
            {
                info = 2;
            }
            else if ((transa != TransposeOperation.NoTranspose) && (transa != TransposeOperation.Transpose)
                && (transa != TransposeOperation.ConjugateTranspose))
            {
                info = 3;
            }
            else if ((diag != MatrixDiagonal.Unit) && (diag != MatrixDiagonal.NonUnitTriangular))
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
            else if (lda < System.Math.Max(1, nrowa))
            {
                info = 9;
            }
            else if (ldb < System.Math.Max(1, m))
            {
                info = 11;
            }
            // The routine name and the code go to ReportError; if that call returns, b has not
            // been touched.
            if (info != 0)
            {
                ManagedLapack.ReportError("ZTRSM ", info);
                return;
            }
            //*     Quick return if possible.
            if (m == 0 || n == 0)
            {
                // An empty B has nothing to solve, and A is not read.
                return;
            }
            //*     And when  alpha.eq.zero.
            if (alpha == Complex<T>.Zero)
            {
                // With alpha zero the solution is zero whatever A holds, so each column of B is
                // cleared and A is never read or divided by.
                j = 0;
                for (; j < n; j++)
                {
                    Array1D<Complex<T>> bColumn = b.Column(j);
                    VectorDataOperations<Complex<T>>.SetValue(m, Complex<T>.Zero, bColumn);
                    k = m;
                }
                return;
            }
            //*     Start the operations.
            if (lside)
            {
                if (transa == TransposeOperation.NoTranspose)
                {
                    //*           Form  B := alpha*inv( A )*B.
                    if (upper)
                    {
                        // Back substitution on each column of B separately: scale the column by
                        // alpha, then solve rows from the bottom up. Example with m=2,
                        // A=[[2,1],[0,4]], b=(3,8) and alpha=1: i=1 gives b1=8/4=2 and then
                        // b0=3-2*1=1; i=0 gives b0=1/2=0.5. Check: 2*0.5+1*2=3.
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> bColumn = b.Column(j);
                            // Scaling is skipped when alpha is one, which saves m multiplications
                            // per column.
                            if (!alpha.Equals(Complex<T>.One))
                            {
                                Blas1<T>.zscal(m, alpha, bColumn);
                                k = m;
                            }
                            i = m - 1;
                            for (; i >= 0; i--)
                            {
                                Array1D<Complex<T>> aColumn = a.Column(i);
                                // A zero entry would subtract nothing from the rows above it, so
                                // both the division and the update are skipped.
                                if (bColumn[i] != Complex<T>.Zero)
                                {
                                    if (nounit)
                                    {
                                        bColumn[i] = bColumn[i] / a[i, i];
                                    }
                                    // Subtracts the solved b[i] times the part of column i of A
                                    // above the diagonal from entries 0..i-1 of the column, which
                                    // are not yet solved. For i=0 the count is zero and nothing
                                    // changes.
                                    Blas1<T>.zaxpy(i, bColumn, -bColumn[i], aColumn);
                                    k = i;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Forward substitution: rows are solved top-down. Each solved entry is
                        // removed from the rows below it through the From(i+1) sub-views, whose
                        // length m-i-1 drops to zero at the last row.
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> bColumn = b.Column(j);

                            if (!alpha.Equals(Complex<T>.One))
                            {
                                Blas1<T>.zscal(m, alpha, bColumn);
                                k = m;
                            }
                            i = 0;
                            for (; i < m; i++)
                            {
                                Array1D<Complex<T>> aColumn = a.Column(i);
                                if (bColumn[i] != Complex<T>.Zero)
                                {
                                    if (nounit)
                                    {
                                        bColumn[i] = bColumn[i] / a[i, i];
                                    }
                                    Blas1<T>.zaxpy(m - i - 1, bColumn.From(i + 1), -bColumn[i], aColumn.From(i + 1));
                                    k = m;
                                }
                            }
                        }
                    }
                }
                else
                {
                    //*           Form  B := alpha*inv( A**T )*B
                    //*           or    B := alpha*inv( A**H )*B.
                    if (upper)
                    {
                        // Here op(A) is lower triangular, so rows are solved top-down. The part of
                        // column i of A above the diagonal is row i of op(A). Its dot product with
                        // entries 0..i-1, which are already final, is subtracted from alpha*b[i]
                        // before the division. Alpha is applied to each entry as it is read, not
                        // in a separate scaling pass.
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> bColumn = b.Column(j);
                            i = 0;
                            for (; i < m; i++)
                            {
                                Array1D<Complex<T>> aColumn = a.Column(i);
                                temp = alpha * bColumn[i];
                                if (noconj)
                                {
                                    // zdotu is the unconjugated dot product, used for a plain
                                    // transpose.
                                    temp = temp - Blas1<T>.zdotu(i, aColumn, bColumn);
                                    k = i;
                                    if (nounit)
                                    {
                                        temp = temp / a[i, i];
                                    }
                                }
                                else
                                {
                                    // For A**H the conjugated dot product zdotc supplies the
                                    // conjugated entries of A, and the diagonal divisor is
                                    // conjugated to match.
                                    temp = temp - Blas1<T>.zdotc(i, aColumn, bColumn);
                                    k = i;
                                    if (nounit)
                                    {
                                        temp = temp / Complex<T>.Conjugate(a[i, i]);
                                    }
                                }
                                // The entry is stored only after the whole computation, so the dot
                                // product read entries 0..i-1 and never b[i] itself.
                                bColumn[i] = temp;
                            }
                        }
                    }
                    else
                    {
                        // Here op(A) is upper triangular, so rows are solved bottom-up. The part
                        // of column i below the diagonal is paired with entries i+1..m-1, which
                        // are already solved.
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> bColumn = b.Column(j);

                            i = m - 1;
                            for (; i >= 0; i--)
                            {
                                Array1D<Complex<T>> aColumn = a.Column(i);
                                temp = alpha * bColumn[i];
                                if (noconj)
                                {
                                    // The sub-views start one past the diagonal; their length
                                    // m-i-1 is zero for the last row, where only alpha*b[i] and
                                    // the division remain.
                                    temp = temp - Blas1<T>.zdotu(m - i - 1, aColumn.From(i + 1), bColumn.From(i + 1));
                                    k = m;
                                    if (nounit)
                                    {
                                        temp = temp / a[i, i];
                                    }
                                }
                                else
                                {
                                    temp = temp - Blas1<T>.zdotc(m - i - 1, aColumn.From(i + 1), bColumn.From(i + 1));
                                    k = m;
                                    if (nounit)
                                    {
                                        temp = temp / Complex<T>.Conjugate(a[i, i]);
                                    }

                                }
                                bColumn[i] = temp;
                            }
                        }
                    }
                }
            }
            else
            {
                if (transa == TransposeOperation.NoTranspose)
                {
                    //*           Form  B := alpha*B*inv( A ).
                    if (upper)
                    {
                        // Column j of X depends only on earlier columns: X_j = (alpha*B_j - sum
                        // over i<j of A[i,j]*X_i)/A[j,j]. Columns are therefore solved left to
                        // right, and each earlier column is final when it is used. Example with
                        // one row b=(6,8), A=[[2,1],[0,4]] and alpha=1: j=0 gives 6/2=3; j=1 gives
                        // (8-1*3)/4=1.25.
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> bColumn = b.Column(j);
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            if (!alpha.Equals(Complex<T>.One))
                            {
                                Blas1<T>.zscal(m, alpha, bColumn);
                                k = m;
                            }
                            i = 0;
                            for (; i < j; i++)
                            {
                                Array1D<Complex<T>> cColumn = b.Column(i);

                                // A zero entry of A would make an m-long update that changes
                                // nothing, so it is skipped.
                                if (aColumn[i] != Complex<T>.Zero)
                                {
                                    Blas1<T>.zaxpy(m, bColumn, -aColumn[i], cColumn);
                                    k = m;
                                }
                            }
                            if (nounit)
                            {
                                // The division by the diagonal is done as one reciprocal followed
                                // by a scaling of the whole column, instead of m divisions.
                                temp = Complex<T>.One / a[j, j];
                                Blas1<T>.zscal(m, temp, bColumn);
                                k = m;
                            }
                        }
                    }
                    else
                    {
                        // For a lower A, column j of X depends on the later columns i>j, so j runs
                        // from n-1 down and reads column j of A below the diagonal.
                        j = n - 1;
                        for (; j >= 0; j--)
                        {
                            Array1D<Complex<T>> bColumn = b.Column(j);
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            if (!alpha.Equals(Complex<T>.One))
                            {
                                Blas1<T>.zscal(m, alpha, bColumn);
                                k = m;
                            }
                            i = j + 1;
                            for (; i < n; i++)
                            {
                                Array1D<Complex<T>> cColumn = b.Column(i);

                                if (aColumn[i] != Complex<T>.Zero)
                                {
                                    Blas1<T>.zaxpy(m, bColumn, -aColumn[i], cColumn);
                                    k = m;
                                }
                            }
                            if (nounit)
                            {
                                temp = Complex<T>.One / a[j, j];
                                Blas1<T>.zscal(m, temp, bColumn);
                                k = m;
                            }
                        }
                    }
                }
                else
                {
                    //*           Form  B := alpha*B*inv( A**T )
                    //*           or    B := alpha*B*inv( A**H ).
                    if (upper)
                    {
                        // Column j of A is row j of A**T, so the last column of X is solved first.
                        // Each column is divided by its diagonal. Its unscaled value is then
                        // removed from every earlier column i where A[i,j] is nonzero, and only
                        // after that is it multiplied by alpha. The earlier columns get their own
                        // alpha scaling when their turn comes, so by linearity each column of X is
                        // scaled exactly once.
                        j = n - 1;
                        for (; j >= 0; j--)
                        {
                            Array1D<Complex<T>> bColumn = b.Column(j);
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            if (nounit)
                            {
                                if (noconj)
                                {
                                    temp = Complex<T>.One / a[j, j];
                                }
                                else
                                {
                                    // For A**H the diagonal is conjugated before the reciprocal is
                                    // taken.
                                    temp = Complex<T>.One / Complex<T>.Conjugate(a[j, j]);
                                }
                                Blas1<T>.zscal(m, temp, bColumn);
                                k = m;
                            }
                            i = 0;
                            for (; i < j; i++)
                            {
                                Array1D<Complex<T>> cColumn = b.Column(i);
                                if (aColumn[i] != Complex<T>.Zero)
                                {
                                    if (noconj)
                                    {
                                        temp = aColumn[i];
                                    }
                                    else
                                    {
                                        temp = Complex<T>.Conjugate(aColumn[i]);
                                    }
                                    // Column i of B loses temp times the current column j, which
                                    // is already divided by its diagonal but not yet scaled by
                                    // alpha.
                                    Blas1<T>.zaxpy(m, cColumn, -temp, bColumn);
                                    k = m;
                                }
                            }
                            // Alpha is applied last, after this column has been used to update the
                            // earlier columns.
                            if (!alpha.Equals(Complex<T>.One))
                            {
                                Blas1<T>.zscal(m, alpha, bColumn);
                                k = m;
                            }
                        }
                    }
                    else
                    {
                        // This mirrors the upper case: the first column is solved first and its
                        // value is pushed into the later columns i>j before alpha scales it.
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> bColumn = b.Column(j);
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            if (nounit)
                            {
                                if (noconj)
                                {
                                    temp = Complex<T>.One / a[j, j];
                                }
                                else
                                {
                                    temp = Complex<T>.One / Complex<T>.Conjugate(a[j, j]);
                                }
                                Blas1<T>.zscal(m, temp, bColumn);
                                k = m;
                            }
                            i = j + 1;
                            for (; i < n; i++)
                            {
                                Array1D<Complex<T>> cColumn = b.Column(i);
                                if (aColumn[i] != Complex<T>.Zero)
                                {
                                    if (noconj)
                                    {
                                        temp = aColumn[i];
                                    }
                                    else
                                    {
                                        temp = Complex<T>.Conjugate(aColumn[i]);
                                    }
                                    Blas1<T>.zaxpy(m, cColumn, -temp, bColumn);
                                    k = m;
                                }
                            }
                            if (!alpha.Equals(Complex<T>.One))
                            {
                                Blas1<T>.zscal(m, alpha, bColumn);
                                k = m;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Solves op(A)*x = b for one vector, where b is the incoming content of x and the solution
        /// overwrites it. A is n-by-n; uplo picks its triangle and trans picks op. A Unit diag
        /// means the diagonal is not read. x is stored every Stride entries in the array returned
        /// by AsArray1D. With a negative stride, logical element 0 sits at the high end of the
        /// storage.
        /// </summary>
        public override void TriangularSolveInPlace(MatrixTriangle uplo, TransposeOperation trans,
            MatrixDiagonal diag, int n, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x)
        {
            Complex<T> temp = Complex<T>.Zero;
            int i = 0, j = 0, info = 0, ix = 0, jx = 0, kx = 0;
            bool noconj = false, nounit = false;
            int lda = a.LeadingDimension;
            Array1D<Complex<T>> dx = x.AsArray1D();
            int incx = x.Stride;
            //*     Test the input parameters.
            info = 0;
            // Codes are argument positions in the ZTRSV-style list uplo, trans, diag, n, a, lda,
            // x, incx: lda gives 6 and a zero stride gives 8. A zero stride would put every
            // element at the same location.
            if ((uplo != MatrixTriangle.Upper) && (uplo != MatrixTriangle.Lower))
            {
                info = 1;
            }
            else if ((trans != TransposeOperation.NoTranspose) && (trans != TransposeOperation.Transpose)
                && (trans != TransposeOperation.ConjugateTranspose))
            {
                info = 2;
            }
            else if ((diag != MatrixDiagonal.Unit) && (diag != MatrixDiagonal.NonUnitTriangular))
            {
                info = 3;
            }
            else if (n < 0)
            {
                info = 4;
            }
            else if (lda < System.Math.Max(1, n))
            {
                info = 6;
            }
            else if (incx == 0)
            {
                info = 8;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZTRSV ", info);
                return;
            }
            //*     Quick return if possible.
            if (n == 0)
            {
                return;
            }
            noconj = trans == TransposeOperation.Transpose;
            nounit = diag == MatrixDiagonal.NonUnitTriangular;
            //*     Set up the start point in X if the increment is not unity. This
            //*     will be  ( N - 1 )*INCX  too small for descending loops.
            if (incx <= 0)
            {
                // kx is a one-based start offset, and each use subtracts 1. For a negative stride
                // the first logical element is at the far end: n=3 with incx=-2 gives kx=5, so
                // elements 0, 1 and 2 sit at indices 4, 2 and 0. kx stays 0 for unit stride, and
                // the unit-stride branches do not read it.
                kx = 1 - (n - 1) * incx;
            }
            else if (incx != 1)
            {
                kx = 1;
            }
            //*     Start the operations. In this version the elements of A are
            //*     accessed sequentially with one pass through A.
            if (trans == TransposeOperation.NoTranspose)
            {
                //*        Form  x := inv( A )*x.
                if (uplo == MatrixTriangle.Upper)
                {
                    // Unit-stride back substitution: each nonzero solved x[j] is removed from
                    // entries 0..j-1 using the part of column j above the diagonal.
                    if (incx == 1)
                    {
                        j = n - 1;
                        for (; j >= 0; j--)
                        {
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            if (dx[j] != Complex<T>.Zero)
                            {
                                if (nounit)
                                {
                                    dx[j] = dx[j] / a[j, j];
                                }
                                temp = dx[j];
                                i = j - 1;
                                for (; i >= 0; i--)
                                {
                                    dx[i] = dx[i] - temp * aColumn[i];
                                }
                            }
                        }
                    }
                    else
                    {
                        // jx starts at the storage index of the last logical element: n=3 with
                        // incx=2 gives 1+4-1=4, and incx=-2 gives 5-4-1=0. ix then steps back by
                        // incx to reach the rows above j.
                        jx = kx + (n - 1) * incx - 1;
                        j = n - 1;
                        for (; j >= 0; j--)
                        {

                            Array1D<Complex<T>> aColumn = a.Column(j);
                            if (dx[jx] != Complex<T>.Zero)
                            {
                                if (nounit)
                                {
                                    dx[jx] = dx[jx] / a[j, j];
                                }
                                temp = dx[jx];
                                ix = jx;
                                i = j - 1;
                                for (; i >= 0; i--)
                                {
                                    ix = ix - incx;
                                    dx[ix] = dx[ix] - temp * aColumn[i];
                                }
                            }
                            jx = jx - incx;
                        }
                    }
                }
                else
                {
                    if (incx == 1)
                    {
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            if (dx[j] != Complex<T>.Zero)
                            {
                                if (nounit)
                                {
                                    dx[j] = dx[j] / a[j, j];
                                }
                                temp = dx[j];
                                // Removes x[j] times the part of column j below the diagonal from
                                // x[j+1..n-1] through sub-views; the count n-j-1 is zero for the
                                // last column.
                                Blas1<T>.zaxpy(n - j - 1, x.From(j + 1), -temp, aColumn.From(j + 1));
                                i = n;
                            }
                        }
                    }
                    else
                    {
                        // Strided forward substitution: jx walks from the first logical element,
                        // and ix moves forward from it over the rows below j.
                        jx = kx - 1;
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            if (dx[jx] != Complex<T>.Zero)
                            {
                                if (nounit)
                                {
                                    dx[jx] = dx[jx] / a[j, j];
                                }
                                temp = dx[jx];
                                ix = jx;
                                i = j + 1;
                                for (; i < n; i++)
                                {
                                    ix = ix + incx;
                                    dx[ix] = dx[ix] - temp * aColumn[i];
                                }
                            }
                            jx = jx + incx;
                        }
                    }
                }
            }
            else
            {
                //*        Form  x := inv( A**T )*x  or  x := inv( A**H )*x.
                if (uplo == MatrixTriangle.Upper)
                {
                    // op(A) is lower triangular here, so it is solved top-down. Each x[j] is
                    // reduced by the dot product of the part of column j above the diagonal with
                    // the already solved x[0..j-1], then divided by the diagonal, which is
                    // conjugated for A**H.
                    if (incx == 1)
                    {
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            temp = dx[j];
                            if (noconj)
                            {
                                temp = temp - Blas1<T>.zdotu(j, aColumn, x);
                                i = j;
                                if (nounit)
                                {
                                    temp = temp / a[j, j];
                                }
                            }
                            else
                            {
                                temp = temp - Blas1<T>.zdotc(j, aColumn, x);
                                i = j;
                                if (nounit)
                                {
                                    temp = temp / Complex<T>.Conjugate(a[j, j]);
                                }
                            }
                            dx[j] = temp;
                        }
                    }
                    else
                    {
                        jx = kx - 1;
                        j = 0;
                        for (; j < n; j++)
                        {
                            // ix restarts at the first logical element for every j, because the
                            // inner sum always covers elements 0..j-1.
                            ix = kx - 1;
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            temp = dx[jx];
                            if (noconj)
                            {
                                i = 0;
                                for (; i < j; i++)
                                {
                                    temp = temp - aColumn[i] * dx[ix];
                                    ix = ix + incx;
                                }
                                if (nounit)
                                {
                                    temp = temp / a[j, j];
                                }
                            }
                            else
                            {
                                i = 0;
                                for (; i < j; i++)
                                {
                                    temp = temp - Complex<T>.Conjugate(aColumn[i]) * dx[ix];
                                    ix = ix + incx;
                                }
                                if (nounit)
                                {
                                    temp = temp / Complex<T>.Conjugate(a[j, j]);
                                }
                            }
                            dx[jx] = temp;
                            jx = jx + incx;
                        }
                    }
                }
                else
                {
                    // op(A) is upper triangular here, so it is solved bottom-up. The part of
                    // column j below the diagonal is paired with x[j+1..n-1], which are already
                    // final, and the inner loop runs from the last row up.
                    if (incx == 1)
                    {
                        j = n - 1;
                        for (; j >= 0; j--)
                        {
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            temp = dx[j];
                            if (noconj)
                            {
                                i = n - 1;
                                for (; i >= j + 1; i--)
                                {
                                    temp = temp - aColumn[i] * dx[i];
                                }
                                if (nounit)
                                {
                                    temp = temp / a[j, j];
                                }
                            }
                            else
                            {
                                i = n - 1;
                                for (; i >= j + 1; i--)
                                {
                                    temp = temp - Complex<T>.Conjugate(aColumn[i]) * dx[i];
                                }
                                if (nounit)
                                {
                                    temp = temp / Complex<T>.Conjugate(a[j, j]);
                                }
                            }
                            dx[j] = temp;
                        }
                    }
                    else
                    {
                        // kx is moved to the one-based position of the last logical element, so ix
                        // can restart at kx-1 for every j and walk back from element n-1 to j+1.
                        // n=3 with incx=2 gives kx=5, which is index 4; with incx=-2, kx goes from
                        // 5 to 1, which is index 0.
                        kx = kx + (n - 1) * incx;
                        jx = kx - 1;
                        j = n - 1;
                        for (; j >= 0; j--)
                        {
                            ix = kx - 1;
                            Array1D<Complex<T>> aColumn = a.Column(j);
                            temp = dx[jx];
                            if (noconj)
                            {
                                i = n - 1;
                                for (; i >= j + 1; i--)
                                {
                                    temp = temp - aColumn[i] * dx[ix];
                                    ix = ix - incx;
                                }
                                if (nounit)
                                {
                                    temp = temp / a[j, j];
                                }
                            }
                            else
                            {
                                i = n - 1;
                                for (; i >= j + 1; i--)
                                {
                                    temp = temp - Complex<T>.Conjugate(aColumn[i]) * dx[ix];
                                    ix = ix - incx;
                                }
                                if (nounit)
                                {
                                    temp = temp / Complex<T>.Conjugate(a[j, j]);
                                }
                            }
                            dx[jx] = temp;
                            jx = jx - incx;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to Zlacpy; storedTriangle selects which part of the leading m-by-n block of a
        /// is copied into b.
        /// </summary>
        public override void Copy(MatrixTriangle storedTriangle, int m, int n, Array2D<Complex<T>> a, Array2D<Complex<T>> b)
        {
            ComplexLapackAuxiliary<T>.Zlacpy(storedTriangle, m, n, a, b);
        }

        /// <summary>
        /// Only the infinity norm gets a work array. It is sized max(m,1) so that it holds at least
        /// one element even when m is zero; every other norm passes null.
        /// </summary>
        public override T FullMatrixNorm(MatrixNorm norm, int m, int n, Array2D<Complex<T>> a)
        {
            Array1D<T> work = null;

            if (norm == MatrixNorm.InfinityNorm)
            {
                work = new Array1D<T>(System.Math.Max(m, 1));
            }
            return ComplexLapackAuxiliary<T>.Zlange(norm, m, n, a, work);
        }

        /// <summary>
        /// The work array follows the same rule as for a full matrix: max(m,1) entries for the
        /// infinity norm, and null otherwise.
        /// </summary>
        public override T TriangularMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, MatrixDiagonal diag, int m, int n, Array2D<Complex<T>> a)
        {
            Array1D<T> work = null;

            if (norm == MatrixNorm.InfinityNorm)
            {
                work = new Array1D<T>(System.Math.Max(m, 1));
            }
            return ComplexLapackAuxiliary<T>.Zlantr(norm, storedTriangle, diag, m, n, a, work);
        }

        /// <summary>
        /// For a symmetric matrix the one norm and the infinity norm are equal, so both get a work
        /// array of max(n,1) entries; the other norms pass null.
        /// </summary>
        public override T SymmetricMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a)
        {
            Array1D<T> work = null;

            if (norm == MatrixNorm.InfinityNorm || norm == MatrixNorm.OneNorm)
            {
                work = new Array1D<T>(System.Math.Max(n, 1));
            }
            return ComplexLapackAuxiliary<T>.Zlansy(norm, storedTriangle, n, a, work);
        }

        /// <summary>
        /// A Hermitian matrix also has equal one and infinity norms, because taking conjugates
        /// leaves absolute values unchanged, so both norms get the same work array.
        /// </summary>
        public override T HermitianMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a)
        {
            Array1D<T> work = null;

            if (norm == MatrixNorm.InfinityNorm || norm == MatrixNorm.OneNorm)
            {
                work = new Array1D<T>(System.Math.Max(n, 1));
            }
            return ComplexLapackAuxiliary<T>.Zlanhe(norm, storedTriangle, n, a, work);
        }

        public override string Name
        {
            // The text ends with the full type name, e.g. "Generic implementation for
            // System.Double" when T is double.
            get { return "Generic implementation for " + typeof(T).ToString(); }
        }

        public override Providers.Platform Platform
        {
            get { return Extreme.Providers.Platform.C; }
        }

        /// <summary>
        /// Sums the absolute values of n elements of dx, taken every Stride entries from the first
        /// one. It returns zero when n &lt;= 0 or the stride is zero or negative, rather than
        /// walking backwards.
        /// </summary>
        public override T OneNorm(int n, ArraySlice<T> dx)
        {
            T result;
            //*     .. Local Scalars ..
            T dtemp = Operations<T>.Zero;
            int i = 0, m = 0, nincx = 0;
            Array1D<T> dx1 = dx.AsArray1D();
            int incx = dx.Stride;

            dtemp = Operations<T>.Zero;
            result = Operations<T>.Zero;
            if (n <= 0 || incx <= 0)
            {
                return result;
            }
            if (incx == 1)
            {
                //*        code for increment equal to 1
                //*        clean-up loop
                m = n % 6;
                // With unit stride, the first n % 6 elements are added one at a time so that the
                // rest splits evenly into blocks of six. Example n=14: m=2 adds elements 0 and 1,
                // then blocks start at 2 and 8 and cover 2..13. For n<6 every element falls in
                // this part and the sum returns at once.
                if (m != 0)
                {
                    i = 0;
                    for (; i < m; i++)
                    {
                        dtemp = Operations<T>.Add(dtemp, Operations<T>.Abs.Invoke(dx1[i]));
                    }
                    if (n < 6)
                    {
                        result = dtemp;
                        return result;
                    }
                }
                i = m + 1 - 1;
                for (; i < n; i += 6)
                {
                    // The block adds its six elements in index order onto the running sum, so only
                    // the grouping of additions differs from a plain loop.
                    dtemp = Operations<T>.Add(Operations<T>.Add(Operations<T>.Add(Operations<T>.Add(Operations<T>.Add(Operations<T>.Add(dtemp,
                        Operations<T>.Abs.Invoke(dx1[i])),
                        Operations<T>.Abs.Invoke(dx1[i + 1])),
                        Operations<T>.Abs.Invoke(dx1[i + 2])),
                        Operations<T>.Abs.Invoke(dx1[i + 3])),
                        Operations<T>.Abs.Invoke(dx1[i + 4])),
                        Operations<T>.Abs.Invoke(dx1[i + 5]));
                }
            }
            else
            {
                //*        code for increment not equal to 1
                nincx = n * incx;
                // nincx is n*incx, and i steps by incx while it stays below it: n=3 with incx=2
                // gives nincx=6, so i takes 0, 2 and 4.
                i = 0;
                while (incx > 0 ? i <= nincx - 1 : i >= nincx - 1)
                {
                    dtemp = Operations<T>.Add(dtemp, Operations<T>.Abs.Invoke(dx1[i]));
                    i = i + incx;
                }
            }
            result = dtemp;
            return result;

        }



        /// <summary>
        /// Computes dy = dy + da*dx over n elements, each stepping by its own Stride. When n &lt;=
        /// 0 or da is zero it returns at once, leaving dy unchanged and never reading dx.
        /// </summary>
        public override void MultiplyAndAddInPlace(int n, T da, ArraySlice<T> dx, ArraySlice<T> dy)
        {
            int i = 0, ix = 0, iy = 0, m = 0;

            Array1D<T> dx1 = dx.AsArray1D();
            int incx = dx.Stride;
            Array1D<T> dy1 = dy.AsArray1D();
            int incy = dy.Stride;

            if (n <= 0)
            {
                return;
            }
            if (Operations<T>.EqualTo(da, Operations<T>.Zero))
            {
                return;
            }
            // With both strides one, the first n % 4 elements go to Blas1<T>.axpy and the rest are
            // done in blocks of four starting at m. Example n=10: m=2 goes to axpy, and blocks
            // start at 2 and 6. When n<4 the axpy call has covered everything.
            if (incx == 1 && incy == 1)
            {
                //*        code for both increments equal to 1
                //*        clean-up loop
                m = n % 4;
                if (m != 0)
                {
                    Blas1<T>.axpy(m, dy, da, dx);
                    i = m;
                }
                if (n < 4)
                {
                    return;
                }
                i = m + 1 - 1;
                for (; i < n; i += 4)
                {
                    dy1[i] = Operations<T>.Add(dy1[i], Operations<T>.Multiply(da, dx1[i]));
                    dy1[i + 1] = Operations<T>.Add(dy1[i + 1], Operations<T>.Multiply(da, dx1[i + 1]));
                    dy1[i + 2] = Operations<T>.Add(dy1[i + 2], Operations<T>.Multiply(da, dx1[i + 2]));
                    dy1[i + 3] = Operations<T>.Add(dy1[i + 3], Operations<T>.Multiply(da, dx1[i + 3]));
                }
                return;
            }
            //*        code for unequal increments or equal increments
            //*          not equal to 1
            ix = 0;
            iy = 0;
            // A negative stride starts the walk at the far end: n=3 with incx=-2 gives
            // ix=(-3+1)*(-2)=4, then 2 and 0. Logical element 0 is therefore at the highest index,
            // as in the vector solver.
            if (incx < 0)
            {
                ix = (-n + 1) * incx;
            }
            if (incy < 0)
            {
                iy = (-n + 1) * incy;
            }
            i = 0;
            for (; i < n; i++)
            {
                dy1[iy] = Operations<T>.Add(dy1[iy], Operations<T>.Multiply(da, dx1[ix]));
                ix = ix + incx;
                iy = iy + incy;
            }
        }

        /// <summary>
        /// Computes the one norm of a complex number.
        /// </summary>
        /// <remarks>
        /// The one norm of a complex number is the sum of the absolute
        /// values of the real and imaginary parts of the number.
        /// </remarks>
        /// <param name="z">A complex number.</param>
        public override T ComplexOneNorm(Complex<T> z)
        {
            T result;
            T temp;
            temp = Operations<T>.Zero;
            // Unlike the modulus, 3-4i gives 3+4=7 here instead of 5.
            temp = Operations<T>.Add(Operations<T>.Abs.Invoke(z.Re),
                Operations<T>.Abs.Invoke(z.Im));
            result = temp;
            return result;
        }
    }
}
