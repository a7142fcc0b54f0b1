using System;
using Extreme.Collections;
using Extreme.Mathematics.LinearAlgebra.BlockAlgorithms;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    /// <summary>
    /// Implements the most generic set of linear algebra operations
    /// on a specified type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of matrix elements.</typeparam>
    public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
    {
        /// <summary>
        /// Performs one of the matrix-matrix operations.
        /// </summary>
        /// <param name="side">Specifies whether the matrix
        /// <paramref name="a"/> appears on the left or right
        /// in the operation.</param>
        /// <param name="uplo">Specifies whether the matrix
        /// <paramref name="a"/> is upper or lower triangular.</param>
        /// <param name="transa">Specifies the form of the operation.</param>
        /// <param name="diag">Specifies whether the matrix
        /// <paramref name="a"/> is unit triangular.</param>
        /// <param name="m">Specifies the number of rows of matrix
        /// <paramref name="b"/>. <paramref name="m"/> must be at
        /// least zero.</param>
        /// <param name="n">Specifies the number of columns of matrix
        /// <paramref name="b"/>. <paramref name="n"/> must be at
        /// least zero.</param>
        /// <param name="alpha">Specifies the scalar alpha. When alpha is
        /// <see cref="Complex{T}.Zero"/> then <paramref name="a"/> is not
        /// referenced and <paramref name="b"/> need not be set on
        /// input.</param>
        /// <param name="a">A triangular matrix of order <paramref name="m"/>
        /// when <paramref name="side"/> is left, or of order <paramref name="n"/>
        /// when <paramref name="side"/> is right. When <paramref name="uplo"/> is
        /// upper, the upper triangular part of the matrix must contain the
        /// upper triangular matrix and the strictly lower triangular part of
        /// <paramref name="a"/> is not referenced. When <paramref name="uplo"/>
        /// is lower, the lower triangular part of the matrix must contain the
        /// lower triangular matrix and the strictly upper triangular part of
        /// <paramref name="a"/> is not referenced. When
        /// <paramref name="diag"/> is unit, the diagonal elements of
        /// the matrix are not referenced but are assumed to be unity.</param>
        /// <param name="b">An <paramref name="m"/> by <paramref name="n"/>
        /// matrix. On exit, it is overwritten by
        /// <paramref name="alpha"/>*op(<paramref name="a"/>)*b when
        /// <paramref name="side"/> is left, and by
        /// <paramref name="alpha"/>*b*op(<paramref name="a"/>)
        /// when <paramref name="side"/> is right.</param>
        public override void TriangularMultiplyInPlace(MatrixOperationSide side, MatrixTriangle uplo, TransposeOperation transa, MatrixDiagonal diag, int m, int n, Complex<T> alpha, Extreme.Collections.Array2D<Complex<T>> a, Extreme.Collections.Array2D<Complex<T>> b)
        {
            // Validates side, triangle, operation, diagonal, sizes and leading dimensions in that
            // order, then exits early for empty or zero-alpha cases before choosing one of eight
            // loop nests by side, operation and triangle.
            Complex<T> temp = Complex<T>.Zero;
            int i = 0;
            int info = 0;
            int j = 0;
            int k = 0;
            int l = 0;
            int nrowa = 0;
            bool lside = false;
            bool nounit = false;
            bool noconj = false;
            bool upper = false;
            int lda = 0;
            int ldb = 0;

            lda = a.LeadingDimension;
            ldb = b.LeadingDimension;

            // Test the input parameters.
            lside = side == MatrixOperationSide.Left;
            // A is square and its order follows the side: m when it multiplies from the left, n
            // when from the right. This value is only used to check lda.
            if (lside) {
                nrowa = m;
            } else {
                nrowa = n;
            }
            // noconj is true only for Transpose. ConjugateTranspose leaves it false and takes the
            // conjugating branches, while NoTranspose never reads it because it has its own
            // branch.
            noconj = transa == TransposeOperation.Transpose;
            nounit = diag == MatrixDiagonal.NonUnit;
            upper = uplo == MatrixTriangle.Upper;

            info = 0;
            // Each info code is the position of the failing argument in the classic argument list,
            // so lda reports 9 and ldb reports 11. Only the first failing argument is reported.
            if ((!lside) && (side != MatrixOperationSide.Right)) {
                info = 1;
            } else if ((!upper) && (uplo != MatrixTriangle.Lower)) {
                info = 2;
            } else if ((transa != TransposeOperation.NoTranspose) &&
                 (transa != TransposeOperation.Transpose) &&
                 (transa != TransposeOperation.ConjugateTranspose)) {
                info = 3;
            } else if ((diag != MatrixDiagonal.Unit) &&
                 (diag != MatrixDiagonal.NonUnit)) {
                info = 4;
            } else if (m < 0) {
                info = 5;
            } else if (n < 0) {
                info = 6;
            } else if (lda < Math.Max(1, nrowa)) {
                info = 9;
            } else if (ldb < Math.Max(1, m)) {
                info = 11;
            }

            // On any invalid argument the error is reported and the method returns without reading
            // a or writing b.
            if (info != 0) {
                ManagedLapack.ReportError("ZTRMM ", info);
                return;
            }

            // Quick return if possible.
            if (m == 0 || n == 0) {
                return;
            }

            // And when alpha = zero.
            if ((alpha.Equals(Complex<T>.Zero))) {
                for (j = 0; j < n; j++) {
                    Array1D<Complex<T>> x = b.Column(j);
                    VectorDataOperations<Complex<T>>.SetValue(m, Complex<T>.Zero, x);
                    i = m;
                }
                return;
            }

            // Start the operations.
            if (lside) {

                // Left side, no transpose. Each column of B is transformed on its own, and the
                // order of k decides which entries are still unchanged when they are read.
                if (transa == TransposeOperation.NoTranspose) {
                    // Form  B := alpha*A*B.
                    if (upper) {
                        // For upper A, entry k of the new column uses only entries k and below.
                        // Ascending k therefore reads bColJ[k] before any later step scales it.
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> bColJ = b.Column(j);

                            for (k = 0; k < m; k++) {
                                Array1D<Complex<T>> aColK = a.Column(k);

                                // A zero coefficient is skipped because its update would add
                                // nothing.
                                if (!(bColJ[k].Equals(Complex<T>.Zero))) {
                                    temp = Operations<Complex<T>>.Multiply(alpha, bColJ[k]);
                                    BlasVectorKernels<T>.Zaxpy(k, bColJ, temp, aColK);
                                    i = k;
                                    if (nounit) {
                                        temp = Operations<Complex<T>>.Multiply(temp, a[k, k]);
                                    }
                                    bColJ[k] = temp;
                                }
                            }
                        }
                    } else {
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> bColJ = b.Column(j);

                            // For lower A, entry k uses only entries at k and above, so the loop
                            // runs downward. This lets the entries below k, which are already
                            // final, take their contribution while bColJ[k] is still the original
                            // value.
                            for (k = m - 1; k >= 0; k--) {
                                Array1D<Complex<T>> aColK = a.Column(k);

                                if (!(bColJ[k].Equals(Complex<T>.Zero))) {
                                    temp = Operations<Complex<T>>.Multiply(alpha, bColJ[k]);
                                    // temp keeps alpha*b[k] before the diagonal scaling, because
                                    // the off-diagonal update below must use the unscaled value.
                                    bColJ[k] = temp;
                                    if (nounit) {
                                        bColJ[k] = Operations<Complex<T>>.Multiply(bColJ[k], a[k, k]);
                                    }
                                    BlasVectorKernels<T>.Zaxpy(m - k - 1, bColJ.From(k + 1), temp, aColK.From(k + 1));
                                    i = m;
                                }
                            }
                        }
                    }
                } else {
                    // Form  B := alpha*transpose(A)*B.
                    if (upper) {
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> bColJ = b.Column(j);

                            // With transposed upper A, new entry k is a combination of the
                            // original entries 0..k. Running k downward overwrites each entry only
                            // after every smaller index has been read.
                            for (k = m - 1; k >= 0; k--) {
                                Array1D<Complex<T>> aColK = a.Column(k);

                                temp = bColJ[k];
                                if (noconj) {
                                    if (nounit) {
                                        temp = Operations<Complex<T>>.Multiply(temp, a[k, k]);
                                    }
                                    temp = Operations<Complex<T>>.Add(temp, BlasVectorKernels<T>.Zdotu(k, aColK, bColJ));
                                    l = k;
                                } else {
                                    if (nounit) {
                                        temp = Operations<Complex<T>>.ConjugateMultiply(a[k, k], temp);
                                    }
                                    temp = Operations<Complex<T>>.Add(temp, BlasVectorKernels<T>.Zdotc(k, aColK, bColJ));
                                    l = k;
                                }
                                // alpha is applied once to the whole sum rather than to each term.
                                bColJ[k] = Operations<Complex<T>>.Multiply(alpha, temp);
                            }
                        }
                    } else {
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> bColJ = b.Column(j);

                            // With transposed lower A, entry k depends on entries k..m-1.
                            // Ascending k keeps those entries original until they are used.
                            for (k = 0; k < m; k++) {
                                Array1D<Complex<T>> aColK = a.Column(k);

                                temp = bColJ[k];
                                if (noconj) {
                                    if (nounit) {
                                        temp = Operations<Complex<T>>.Multiply(temp, a[k, k]);
                                    }
                                    temp = Operations<Complex<T>>.Add(temp, BlasVectorKernels<T>.Zdotu(m - k - 1, aColK.From(k + 1), bColJ.From(k + 1)));
                                    l = m;
                                } else {
                                    if (nounit) {
                                        temp = Operations<Complex<T>>.ConjugateMultiply(a[k, k], temp);
                                    }
                                    temp = Operations<Complex<T>>.Add(temp, BlasVectorKernels<T>.Zdotc(m - k - 1, aColK.From(k + 1), bColJ.From(k + 1)));
                                    l = m;
                                }
                                bColJ[k] = Operations<Complex<T>>.Multiply(alpha, temp);
                            }
                        }
                    }
                }
            } else {
                // Right side. Here whole columns of B are combined, so the order of the loop over
                // columns protects the columns that are still needed.
                if (transa == TransposeOperation.NoTranspose) {
                    // Form  B := alpha*B*A.
                    if (upper) {
                        // For upper A, new column j mixes the original columns 0..j. Running j
                        // downward keeps the lower-indexed columns untouched until column j has
                        // read them.
                        for (j = n - 1; j >= 0; j--) {
                            Array1D<Complex<T>> bColJ = b.Column(j);
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            temp = alpha;
                            if (nounit) {
                                temp = Operations<Complex<T>>.Multiply(temp, a[j, j]);
                            }
                            // The own column is scaled by alpha (times the diagonal when it is
                            // non-unit) before the other columns are added, so the added terms
                            // stay unscaled by the diagonal.
                            BlasVectorKernels<T>.Zscal(m, temp, bColJ);

                            i = m;
                            for (k = 0; k < j; k++) {
                                Array1D<Complex<T>> bColK = b.Column(k);

                                if (!(aColJ[k].Equals(Complex<T>.Zero))) {
                                    temp = Operations<Complex<T>>.Multiply(alpha, aColJ[k]);
                                    BlasVectorKernels<T>.Zaxpy(m, bColJ, temp, bColK);
                                    i = m;
                                }
                            }
                        }
                    } else {
                        // For lower A, new column j mixes the original columns j..n-1, so j runs
                        // upward.
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> bColJ = b.Column(j);
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            temp = alpha;
                            if (nounit) {
                                temp = Operations<Complex<T>>.Multiply(temp, a[j, j]);
                            }
                            BlasVectorKernels<T>.Zscal(m, temp, bColJ);

                            i = m;
                            for (k = j + 1; k < n; k++) {
                                Array1D<Complex<T>> bColK = b.Column(k);

                                if (!(aColJ[k].Equals(Complex<T>.Zero))) {
                                    temp = Operations<Complex<T>>.Multiply(alpha, aColJ[k]);
                                    BlasVectorKernels<T>.Zaxpy(m, bColJ, temp, bColK);
                                    i = m;
                                }
                            }
                        }
                    }
                } else {
                    // Form  B := alpha*B*transpose(A).
                    if (upper) {
                        // For B times transposed upper A, column k first sends its contribution
                        // into the columns before it, and only after that is scaled itself.
                        // Swapping these two steps would spread the already-scaled column.
                        for (k = 0; k < n; k++) {
                            Array1D<Complex<T>> aColJ = a.Column(k);
                            Array1D<Complex<T>> bColJ = b.Column(k);

                            for (j = 0; j < k; j++) {
                                Array1D<Complex<T>> bColK = b.Column(j);

                                if (!(aColJ[j].Equals(Complex<T>.Zero))) {
                                    if (noconj) {
                                        temp = Operations<Complex<T>>.Multiply(alpha, aColJ[j]);
                                    } else {
                                        temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(aColJ[j], alpha);
                                    }
                                    BlasVectorKernels<T>.Zaxpy(m, bColK, temp, bColJ);
                                    i = m;
                                }
                            }
                            // The diagonal factor is conjugated only on the conjugate-transpose
                            // path, mirroring the off-diagonal coefficient above.
                            temp = alpha;
                            if (nounit) {
                                if (noconj) {
                                    temp = Operations<Complex<T>>.Multiply(temp, a[k, k]);
                                } else {
                                    temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(a[k, k], temp);
                                }
                            }
                            // A scale factor of exactly one is skipped because the pass would
                            // leave the column unchanged.
                            if (!(temp.Equals(Complex<T>.One))) {
                                BlasVectorKernels<T>.Zscal(m, temp, bColJ);
                                i = m;
                            }
                        }
                    } else {
                        // For lower A the same scheme runs with k downward, because column k feeds
                        // the columns after it.
                        for (k = n - 1; k >= 0; k--) {
                            Array1D<Complex<T>> aColJ = a.Column(k);
                            Array1D<Complex<T>> bColJ = b.Column(k);

                            for (j = k + 1; j < n; j++) {
                                Array1D<Complex<T>> bColK = b.Column(j);

                                if (!aColJ[j].Equals(Complex<T>.Zero)) {
                                    if (noconj) {
                                        temp = Operations<Complex<T>>.Multiply(alpha, aColJ[j]);
                                    } else {
                                        temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(aColJ[j], alpha);
                                    }
                                    BlasVectorKernels<T>.Zaxpy(m, bColK, temp, bColJ);
                                    i = m;
                                }
                            }
                            temp = alpha;
                            if (nounit) {
                                if (noconj) {
                                    temp = Operations<Complex<T>>.Multiply(temp, a[k, k]);
                                } else {
                                    temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(a[k, k], temp);
                                }
                            }
                            if (!temp.Equals(Complex<T>.One)) {
                                BlasVectorKernels<T>.Zscal(m, temp, bColJ);
                                i = m;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Performs one of the matrix-vector operations.
        /// </summary>
        /// <param name="uplo">Specifies whether the matrix
        /// <paramref name="a"/> is upper or lower triangular.</param>
        /// <param name="trans">Specifies the operation to
        /// be performed.</param>
        /// <param name="diag">Specifies whether the matrix
        /// <paramref name="a"/> is assumed to be unit
        /// triangular.</param>
        /// <param name="n">The column dimension of the
        /// array <paramref name="a"/>. <paramref name="n"/>
        /// must be at least zero.</param>
        /// <param name="a">An array of <paramref name="n"/>
        /// columns and at least <paramref name="n"/> rows.
        /// When <paramref name="uplo"/> is upper, the leading
        /// <paramref name="n"/> by <paramref name="n"/> upper
        /// triangular part of the array <paramref name="a"/>
        /// must contain the upper triangular matrix and the
        /// strictly lower triangular part of <paramref name="a"/>
        /// is not referenced. When <paramref name="uplo"/> is 
        /// lower, the leading <paramref name="n"/> by 
        /// <paramref name="n"/> lower triangular part of the 
        /// array <paramref name="a"/> must contain the lower
        /// triangular matrix and the strictly upper triangular
        /// part of <paramref name="a"/> is not
        /// referenced. When <paramref name="diag"/> is non-unit, the
        /// diagonal elements of the array <paramref name="a"/> are
        /// not assumed to be unit, and must contain the diagonal
        /// elements of <paramref name="a"/>. When
        /// <paramref name="diag"/> is unit, the diagonal elements
        /// of <paramref name="a"/> are not referenced.</param>
        /// <param name="x">On input, it contains the <paramref name="n"/>-element
        /// vector that is to be multiplied by the transformed matrix. On exit,
        /// it is overwritten by op(<paramref name="a"/>)*x.</param>
        public override void TriangularMultiplyInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x)
        {
            Complex<T> temp = Complex<T>.Zero;
            //Integer local variables.
            int i = 0;
            int info = 0;
            int j = 0;
            int ix = 0;
            int jx = 0;
            int kx = 0;

            bool noconj = false;
            bool nounit = false;

            // xArray addresses the underlying storage directly and incx is the step between
            // elements. The loops below index it themselves for any stride other than one.
            int lda = a.LeadingDimension;
            Array1D<Complex<T>> xArray = x.AsArray1D();
            int incx = x.Stride;

            // The info codes are again argument positions, so lda reports 6 and incx reports 8. A
            // zero stride is rejected because every element would then alias one slot.
            info = 0;
            if ((uplo != MatrixTriangle.Upper) &&
                 (uplo != MatrixTriangle.Lower)) {
                info = 1;
            } else if ((trans != TransposeOperation.NoTranspose) &&
                 (trans != TransposeOperation.Transpose) &&
                 (trans != TransposeOperation.ConjugateTranspose)) {
                info = 2;
            } else if ((diag != MatrixDiagonal.Unit) &&
                 (diag != MatrixDiagonal.NonUnit)) {
                info = 3;
            } else if (n < 0) {
                info = 4;
            } else if (lda < Math.Max(1, n)) {
                info = 6;
            } else if (incx == 0) {
                info = 8;
            }
            if (info != 0) {
                ManagedLapack.ReportError("ZTRMV ", info);
                return;
            }

            // Quick return if possible.
            if (n == 0) {
                return;
            }

            // As in the matrix form, only Transpose sets noconj, and ConjugateTranspose takes the
            // conjugating branches.
            noconj = (trans == TransposeOperation.Transpose);
            nounit = diag == MatrixDiagonal.NonUnit;

            // Set up the start point in X if the increment is not unity. This
            // will be  ( N - 1 ) * INCX  too small for descending loops.

            if (incx <= 0) {
                kx = 1 - (n - 1) * incx;
            } else if (incx != 1) {
                kx = 1;
            }

            // Start the operations.
            if (trans == TransposeOperation.NoTranspose) {
                // Form  x := A*x.
                if (uplo == MatrixTriangle.Upper) {
                    if (incx == 1) {
                        // For upper A, column j adds x[j] times its entries into x[0..j-1] and
                        // then scales x[j]. Ascending j guarantees that x[j] is still original
                        // when it is read.
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            if (!xArray[j].Equals(Complex<T>.Zero)) {
                                temp = xArray[j];
                                BlasVectorKernels<T>.Zaxpy(j, x, temp, aColJ);
                                i = j;
                                if (nounit) {
                                    xArray[j] = Operations<Complex<T>>.Multiply(xArray[j], a[j, j]);
                                }
                            }
                        }
                    } else {
                        // jx converts the one-based kx into a zero-based storage index.
                        jx = kx - 1;
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            if (!xArray[jx].Equals(Complex<T>.Zero)) {
                                temp = xArray[jx];
                                ix = kx - 1;
                                for (i = 0; i < j; i++) {
                                    xArray[ix] = Operations<Complex<T>>.Add(xArray[ix], Operations<Complex<T>>.Multiply(temp, aColJ[i]));
                                    ix = ix + incx;
                                }
                                if (nounit) {
                                    xArray[jx] = Operations<Complex<T>>.Multiply(xArray[jx], a[j, j]);
                                }
                            }
                            jx = jx + incx;
                        }
                    }
                } else {
                    if (incx == 1) {
                        // For lower A the updates go to indices above j, so j runs downward and
                        // each x[j] is read before any update can reach it.
                        for (j = n - 1; j >= 0; j--) {
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            if (!xArray[j].Equals(Complex<T>.Zero)) {
                                temp = xArray[j];
                                for (i = n - 1; i >= j + 1; i--) {
                                    xArray[i] = Operations<Complex<T>>.Add(xArray[i], Operations<Complex<T>>.Multiply(temp, aColJ[i]));
                                }
                                if (nounit) {
                                    xArray[j] = Operations<Complex<T>>.Multiply(xArray[j], a[j, j]);
                                }
                            }
                        }
                    } else {
                        // kx moves to the storage position of the last logical element. For n = 4
                        // and incx = 2 it becomes 7, giving zero-based index 6. For incx = -2 it
                        // becomes 1, giving index 0.
                        kx = kx + (n - 1) * incx;
                        jx = kx - 1;
                        for (j = n - 1; j >= 0; j--) {
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            if (!xArray[jx].Equals(Complex<T>.Zero)) {
                                temp = xArray[jx];
                                ix = kx - 1;
                                for (i = n - 1; i >= j + 1; i--) {
                                    xArray[ix] = Operations<Complex<T>>.Add(xArray[ix], Operations<Complex<T>>.Multiply(temp, aColJ[i]));
                                    ix = ix - incx;
                                }
                                if (nounit) {
                                    xArray[jx] = Operations<Complex<T>>.Multiply(xArray[jx], a[j, j]);
                                }
                            }
                            jx = jx - incx;
                        }
                    }
                }
            } else {
                // Form x := trans(A)*x.
                if (uplo == MatrixTriangle.Upper) {
                    if (incx == 1) {
                        // With transposed upper A, new x[j] uses the original x[0..j]. Running j
                        // downward keeps the smaller indices unmodified until they are read.
                        for (j = n - 1; j >= 0; j--) {
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            temp = xArray[j];
                            if (noconj) {
                                if (nounit) {
                                    temp = Operations<Complex<T>>.Multiply(temp, a[j, j]);
                                }
                                for (i = j - 1; i >= 0; i--) {
                                    temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.Multiply(aColJ[i], xArray[i]));
                                }
                            } else {
                                if (nounit) {
                                    temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(a[j, j], temp);
                                }
                                for (i = j - 1; i >= 0; i--) {
                                    temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.ConjugateMultiply.Invoke(aColJ[i], xArray[i]));
                                }
                            }
                            xArray[j] = temp;
                        }
                    } else {
                        // This is the zero-based position of the last logical element, which is
                        // where the descending pass starts.
                        jx = kx + (n - 1) * incx - 1;
                        for (j = n - 1; j >= 0; j--) {
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            temp = xArray[jx];
                            // ix steps back from jx before each read, so it reaches x[j-1] down to
                            // x[0] in storage order for either sign of the stride.
                            ix = jx;
                            if (noconj) {
                                if (nounit) {
                                    temp = Operations<Complex<T>>.Multiply(temp, a[j, j]);
                                }
                                for (i = j - 1; i >= 0; i--) {
                                    ix = ix - incx;
                                    temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.Multiply(aColJ[i], xArray[ix]));
                                }
                            } else {
                                if (nounit) {
                                    temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(a[j, j], temp);
                                }
                                for (i = j - 1; i >= 0; i--) {
                                    ix = ix - incx;
                                    temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.ConjugateMultiply.Invoke(aColJ[i], xArray[ix]));
                                }
                            }
                            xArray[jx] = temp;
                            jx = jx - incx;
                        }
                    }
                } else {
                    if (incx == 1) {
                        // With transposed lower A, new x[j] uses the original x[j..n-1], so j runs
                        // upward.
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            temp = xArray[j];
                            if (noconj) {
                                if (nounit) {
                                    temp = Operations<Complex<T>>.Multiply(temp, a[j, j]);
                                }
                                temp = Operations<Complex<T>>.Add(temp, BlasVectorKernels<T>.Dot(n - j - 1, aColJ.From(j + 1), x.From(j + 1)));
                                i = n;
                            } else {
                                if (nounit) {
                                    temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(a[j, j], temp);
                                }
                                temp = Operations<Complex<T>>.Add(temp, BlasVectorKernels<T>.ConjugateDot(n - j - 1, aColJ.From(j + 1), x.From(j + 1)));
                                i = n;
                            }
                            xArray[j] = temp;
                        }
                    } else {
                        // With a stride other than one, the same upward pass walks storage from
                        // the first logical element. ix advances before each read, so element j
                        // itself is not counted twice.
                        jx = kx - 1;
                        for (j = 0; j < n; j++) {
                            Array1D<Complex<T>> aColJ = a.Column(j);

                            temp = xArray[jx];
                            ix = jx;
                            if (noconj) {
                                if (nounit) {
                                    temp = Operations<Complex<T>>.Multiply(temp, a[j, j]);
                                }
                                for (i = j + 1; i < n; i++) {
                                    ix = ix + incx;
                                    temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.Multiply(aColJ[i], xArray[ix]));
                                }
                            } else {
                                if (nounit) {
                                    temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(a[j, j], temp);
                                }
                                for (i = j + 1; i < n; i++) {
                                    ix = ix + incx;
                                    temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.ConjugateMultiply.Invoke(aColJ[i], xArray[ix]));
                                }
                            }
                            xArray[jx] = temp;
                            jx = jx + incx;
                        }
                    }
                }
            }
        }
    }
}
