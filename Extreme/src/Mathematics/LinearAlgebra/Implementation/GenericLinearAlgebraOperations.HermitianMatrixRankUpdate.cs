/*
 * Performs two Hermitian updates of a complex matrix C over a generic element type T. One is a
 * rank-2k update, C := alpha*A*B^H + conj(alpha)*B*A^H + beta*C, and the other a rank-k update, C
 * := alpha*A*A^H + beta*C, each also available with conjugate-transposed operands. Both methods
 * follow the same sequence: check the arguments and report the first bad one by number, return
 * early when C would not change, only scale C when alpha is zero, and otherwise loop over the
 * columns of C. Only the triangle of C chosen by uplo is read or written, and whenever C is
 * written its diagonal is rebuilt from real parts only.
 */
using System;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    public partial class GenericLinearAlgebraOperations<T>
    {
        /// <summary>
        /// Rank-2k Hermitian update of the uplo triangle of the n-by-n matrix C. With trans None, A
        /// and B are n-by-k and are read by rows and columns. With ConjugateTranspose they are
        /// k-by-n and read by columns only. alpha is complex but beta is real, because beta*C stays
        /// Hermitian only for a real beta.
        /// </summary>
        public override void HermitianRankUpdate(MatrixTriangle uplo, TransposeOperation trans, int n, int k, Complex<T> alpha, Collections.Array2D<Complex<T>> a,
            Collections.Array2D<Complex<T>> b, T beta, Collections.Array2D<Complex<T>> c)
        {
            // z and temp2 hold the per-step multipliers in the no-transpose path and the
            // accumulated sums in the transpose path; they are reassigned before each use.
            Complex<T> z = Complex<T>.Zero;
            Complex<T> temp2 = Complex<T>.Zero;
            int i;
            int j;
            int l;
            // info stays 0 when every check passes. Otherwise it holds the position of the first
            // failing argument in the ZHER2K argument list (uplo, trans, n, k, alpha, a, lda, b,
            // ldb, beta, c, ldc), which is why the leading dimensions report as 7, 9 and 12.
            int info = 0;
            int nrowa;
            int lda = a.LeadingDimension;
            int ldb = b.LeadingDimension;
            int ldc = c.LeadingDimension;
            // nrowa is the row count A and B must have: n when they are used as given (n-by-k) and
            // k when they enter conjugate-transposed (k-by-n). For example, n=4 and k=2 with
            // ConjugateTranspose need lda and ldb of at least 2.
            if (trans == TransposeOperation.None)
            {
                nrowa = n;
            }
            else
            {
                nrowa = k;
            }
            bool upper = uplo == MatrixTriangle.Upper;
            // Checks run in argument order and stop at the first failure, so only one error is
            // reported even when several arguments are bad.
            if ((!upper) && (uplo != MatrixTriangle.Lower))
            {
                info = 1;
            }
            else if ((trans != TransposeOperation.None) && (trans != TransposeOperation.ConjugateTranspose))
            {
                info = 2;
            }
            else if (n < 0)
            {
                info = 3;
            }
            else if (k < 0)
            {
                info = 4;
            }
            else if (lda < Math.Max(1, nrowa))
            {
                info = 7;
            }
            else if (ldb < Math.Max(1, nrowa))
            {
                info = 9;
            }
            else if (ldc < Math.Max(1, n))
            {
                info = 12;
            }
            // On any error the code is reported and the method returns with C untouched.
            if (info != 0)
            {
                ManagedLapack.ReportError("ZHER2K", info);
                return;
            }
            // Quick return when the update cannot change C: n is zero, or the alpha term vanishes
            // (alpha zero or k zero) and beta compares equal to one.
            if (((n == 0) || ((object.Equals(alpha, Complex<T>.Zero) || (k == 0))) && (object.Equals(beta, Operations<Complex<T>>.One))))
                return;
            // With alpha zero the A and B terms drop out and only beta*C remains, so the triangle
            // of C is scaled or cleared without reading A or B.
            if (object.Equals(alpha, Complex<T>.Zero))
            {
                // Setup scaling matrix C
                if (upper)
                {
                    // A zero beta clears entries instead of multiplying them, so the old contents
                    // of C are never read. In the upper case column j holds rows 0..j, so for n=3
                    // and j=1 rows 0 and 1 are cleared.
                    if (object.Equals(beta, Complex<T>.Zero.Re))
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            VectorDataOperations<Complex<T>>.SetValue(j + 1, Complex<T>.Zero, cj);
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            // Scales only the j entries strictly above the diagonal. The next line
                            // handles the diagonal with real arithmetic, multiplying its real part
                            // by beta and dropping any imaginary part.
                            ComplexVectorKernels<T>.Scale(j, (Complex<T>)beta, cj);
                            c[j, j] = new Complex<T>(Operations<T>.Multiply(beta, c[j, j].Re));
                        }
                    }
                }
                else
                {
                    if (object.Equals(beta, Complex<T>.Zero.Re))
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            // In the lower case column j holds rows j..n-1, so the view starts at
                            // row j with n-j entries; for n=3 and j=1 these are rows 1 and 2.
                            VectorDataOperations<Complex<T>>.SetValue(n - j, Complex<T>.Zero, cj.From(j));
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            // The diagonal is scaled first, then the n-j-1 entries strictly below
                            // it, starting at row j+1.
                            c[j, j] = new Complex<T>(Operations<T>.Multiply(beta, c[j, j].Re));
                            ComplexVectorKernels<T>.Scale(n - j - 1, (Complex<T>)beta, cj.From(j + 1));
                        }
                    }
                }
            }
            else
            {
                if (trans == TransposeOperation.None)
                {
                    //
                    // Form  C := alpha*A*B**H + conjg( alpha )*B*A**H + beta*C.
                    //
                    if (upper)
                    {
                        for (j = 0; j < n; j++)
                        {
                            // aj and bj are row j of A and B, so aj[l] is A(j,l). The al and bl
                            // below are column l, so al[i] is A(i,l). Each column of C is first
                            // scaled by beta and then receives k column updates.
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            Collections.ArraySlice<Complex<T>> aj = a.Row(j);
                            Collections.ArraySlice<Complex<T>> bj = b.Row(j);
                            // A zero beta clears rows 0..j of column j instead of scaling them, so
                            // the prior contents of C are not read.
                            if (object.Equals(beta, Complex<T>.Zero.Re))
                            {
                                VectorDataOperations<Complex<T>>.SetValue(j + 1, Complex<T>.Zero, cj);
                            }
                            else if (!object.Equals(beta, Operations<Complex<T>>.One))
                            {
                                ComplexVectorKernels<T>.Scale(j, (Complex<T>)beta, cj);
                                c[j, j] = new Complex<T>(Operations<T>.Multiply(beta, c[j, j].Re));
                            }
                            else
                            {
                                // When beta compares equal to one the off-diagonal entries are
                                // left as they are. The diagonal still loses its imaginary part,
                                // so the accumulation below starts from a real value.
                                c[j, j] = new Complex<T>(c[j, j].Re);
                            }
                            for (l = 0; l < k; l++)
                            {
                                Collections.Array1D<Complex<T>> al = a.Column(l);
                                Collections.Array1D<Complex<T>> bl = b.Column(l);
                                // Step l adds nothing when both A(j,l) and B(j,l) are zero, so it
                                // is skipped.
                                if ((!object.Equals(aj[l], Complex<T>.Zero)) ||
                                    (!object.Equals(bj[l], Complex<T>.Zero)))
                                {
                                    // temp2 is the conjugated product of B(j,l) and alpha, and z
                                    // is conj(alpha*A(j,l)). Column j then gains A(:,l)*temp2 +
                                    // B(:,l)*z, which is the l-th term of the formula above.
                                    temp2 = Operations<Complex<T>>.ConjugateMultiply.Invoke(bj[l], alpha);
                                    z = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, aj[l]));
                                    // Only rows strictly above the diagonal are updated in this
                                    // loop; the diagonal has its own assignment.
                                    for (i = 0; i < j; i++)
                                    {
                                        cj[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Add(cj[i],
                                            Operations<Complex<T>>.Multiply(al[i], temp2)), Operations<Complex<T>>.Multiply(bl[i], z));
                                    }
                                    // On the diagonal, A(j,l)*temp2 and B(j,l)*z are conjugate
                                    // terms of the Hermitian sum. Only the real part of their sum
                                    // is added, so the stored diagonal stays real.
                                    cj[j] = new Complex<T>(Operations<T>.Add(
                                        cj[j].Re, Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(aj[l], temp2),
                                        Operations<Complex<T>>.Multiply(bj[l], z)).Re));
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            Collections.ArraySlice<Complex<T>> aj = a.Row(j);
                            Collections.ArraySlice<Complex<T>> bj = b.Row(j);
                            // This mirrors the upper loop for the lower triangle: rows j..n-1 are
                            // cleared or scaled, and the diagonal is again reduced to its real
                            // part.
                            if (object.Equals(beta, Complex<T>.Zero.Re))
                            {
                                VectorDataOperations<Complex<T>>.SetValue(n - j, Complex<T>.Zero, cj.From(j));
                            }
                            else if (!object.Equals(beta, Operations<Complex<T>>.One))
                            {
                                ComplexVectorKernels<T>.Scale(n - j - 1, (Complex<T>)beta, cj.From(j + 1));
                                c[j, j] = new Complex<T>(Operations<T>.Multiply(beta, c[j, j].Re));
                            }
                            else
                            {
                                c[j, j] = new Complex<T>(c[j, j].Re);
                            }
                            for (l = 0; l < k; l++)
                            {
                                Collections.Array1D<Complex<T>> al = a.Column(l);
                                Collections.Array1D<Complex<T>> bl = b.Column(l);
                                if ((!object.Equals(aj[l], Complex<T>.Zero)) ||
                                   (!object.Equals(bj[l], Complex<T>.Zero)))
                                {
                                    temp2 = Operations<Complex<T>>.ConjugateMultiply.Invoke(bj[l], alpha);
                                    z = Complex<T>.Conjugate(Operations<Complex<T>>.Multiply(alpha, aj[l]));
                                    // Rows strictly below the diagonal, j+1..n-1, receive the
                                    // column update; the diagonal follows separately.
                                    for (i = j + 1; i < n; i++)
                                    {
                                        cj[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Add(cj[i],
                                           Operations<Complex<T>>.Multiply(al[i], temp2)), Operations<Complex<T>>.Multiply(bl[i], z));
                                    }
                                    // The diagonal keeps only the real part of the step, as in the
                                    // upper case.
                                    cj[j] = new Complex<T>(Operations<T>.Add(
                                       cj[j].Re, Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(aj[l], temp2),
                                       Operations<Complex<T>>.Multiply(bj[l], z)).Re));
                                }
                            }
                        }
                    }
                }
                else
                {
                    //
                    // Form  C := alpha*A**H*B + conjg( alpha )*B**H*A + beta*C.
                    //
                    if (upper)
                    {
                        // Here A and B are k-by-n and every access is by column, so each C(i,j) is
                        // built from two length-k sums instead of from column updates.
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> bj = b.Column(j);
                            Collections.Array1D<Complex<T>> aj = a.Column(j);
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            // i runs from 0 to j, covering the upper triangle of column j
                            // including the diagonal.
                            for (i = 0; i <= j; i++)
                            {
                                Collections.Array1D<Complex<T>> ai = a.Column(i);
                                Collections.Array1D<Complex<T>> bi = b.Column(i);
                                temp2 = Complex<T>.Zero;
                                z = Complex<T>.Zero;
                                // temp2 sums the conjugated products of A(l,i) with B(l,j), and z
                                // does the same with A and B swapped. With k zero both sums stay
                                // zero, leaving only the beta term.
                                for (l = 0; l < k; l++)
                                {
                                    temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply.Invoke(ai[l], bj[l]));
                                    z = Operations<Complex<T>>.Add(z, Operations<Complex<T>>.ConjugateMultiply.Invoke(bi[l], aj[l]));
                                }
                                // On the diagonal the two combined terms form a Hermitian pair, so
                                // only the real part is stored; this also discards rounding noise
                                // in the imaginary part.
                                if (i == j)
                                {
                                    // A zero beta writes the new diagonal value without reading
                                    // the old C(j,j).
                                    if (object.Equals(beta, Complex<T>.Zero.Re))
                                    {
                                        cj[j] = new Complex<T>(
                                            Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp2),
                                            Operations<Complex<T>>.ConjugateMultiply.Invoke(alpha, z)).Re);
                                    }
                                    else
                                    {
                                        cj[j] = new Complex<T>(Operations<T>.Add(Operations<T>.Multiply(beta, cj[j].Re),
                                            Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp2),
                                            Operations<Complex<T>>.ConjugateMultiply.Invoke(alpha, z)).Re));
                                    }
                                }
                                else
                                {
                                    // Off the diagonal the full complex value is kept, and beta is
                                    // widened to Complex<T> to scale the old entry.
                                    if (object.Equals(beta, Complex<T>.Zero.Re))
                                    {
                                        cj[i] = Operations<Complex<T>>.Add(
                                            Operations<Complex<T>>.Multiply(alpha, temp2), Operations<Complex<T>>.ConjugateMultiply.Invoke(alpha, z));
                                    }
                                    else
                                    {
                                        cj[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Add(
                                            Operations<Complex<T>>.Multiply((Complex<T>)beta, cj[i]),
                                            Operations<Complex<T>>.Multiply(alpha, temp2)), Operations<Complex<T>>.ConjugateMultiply.Invoke(alpha, z));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Lower triangle: i starts at j, so column j fills rows j..n-1, and each
                        // entry is computed exactly as in the upper loop.
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> bj = b.Column(j);
                            Collections.Array1D<Complex<T>> aj = a.Column(j);
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            for (i = j; i < n; i++)
                            {
                                Collections.Array1D<Complex<T>> ai = a.Column(i);
                                Collections.Array1D<Complex<T>> bi = b.Column(i);
                                temp2 = Complex<T>.Zero;
                                z = Complex<T>.Zero;
                                for (l = 0; l < k; l++)
                                {
                                    temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply.Invoke(ai[l], bj[l]));
                                    z = Operations<Complex<T>>.Add(z, Operations<Complex<T>>.ConjugateMultiply.Invoke(bi[l], aj[l]));
                                }
                                // The same diagonal rule applies: only the real part is stored,
                                // and beta multiplies only the old real part.
                                if (i == j)
                                {
                                    if (object.Equals(beta, Complex<T>.Zero.Re))
                                    {
                                        cj[j] = new Complex<T>(Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp2),
                                            Operations<Complex<T>>.ConjugateMultiply.Invoke(alpha, z)).Re);
                                    }
                                    else
                                    {
                                        cj[j] = new Complex<T>(Operations<T>.Add(Operations<T>.Multiply(beta, cj[j].Re),
                                            Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp2),
                                            Operations<Complex<T>>.ConjugateMultiply.Invoke(alpha, z)).Re));
                                    }
                                }
                                else
                                {
                                    // Entries below the diagonal; a zero beta again skips reading
                                    // the old C(i,j).
                                    if (object.Equals(beta, Complex<T>.Zero.Re))
                                    {
                                        cj[i] = Operations<Complex<T>>.Add(
                                            Operations<Complex<T>>.Multiply(alpha, temp2), Operations<Complex<T>>.ConjugateMultiply.Invoke(alpha, z));
                                    }
                                    else
                                    {
                                        cj[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Add(
                                            Operations<Complex<T>>.Multiply((Complex<T>)beta, cj[i]),
                                            Operations<Complex<T>>.Multiply(alpha, temp2)), Operations<Complex<T>>.ConjugateMultiply.Invoke(alpha, z));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rank-k Hermitian update C := alpha*A*A^H + beta*C, or alpha*A^H*A + beta*C, of the uplo
        /// triangle of C. Both alpha and beta are real: with one operand the product is already
        /// Hermitian, and real scalars keep it so.
        /// </summary>
        public override void HermitianRankUpdate(MatrixTriangle uplo, TransposeOperation trans, int n, int k, T alpha, Collections.Array2D<Complex<T>> a,
            T beta, Collections.Array2D<Complex<T>> c)
        {
            // temp is the complex multiplier or dot product for one step. rtemp is the real sum of
            // squared magnitudes used for a diagonal entry.
            Complex<T> temp = Complex<T>.Zero;
            T rtemp = Operations<T>.Zero;

            int l;
            int j;
            int i;
            // Error codes follow the ZHERK argument list (uplo, trans, n, k, alpha, a, lda, beta,
            // c, ldc), so a bad lda reports 7 and a bad ldc reports 10.
            int info = 0;
            int nrowa;
            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;
            // A is n-by-k when used as given and k-by-n when conjugate-transposed; nrowa is its
            // row count for the lda check.
            if (trans == TransposeOperation.None)
            {
                nrowa = n;
            }
            else
            {
                nrowa = k;
            }
            bool upper = uplo == MatrixTriangle.Upper;
            if ((!upper) && (uplo != MatrixTriangle.Lower))
            {
                info = 1;
            }
            else if ((trans != TransposeOperation.None) && (trans != TransposeOperation.ConjugateTranspose))
            {
                info = 2;
            }
            else if (n < 0)
            {
                info = 3;
            }
            else if (k < 0)
            {
                info = 4;
            }
            else if (lda < Math.Max(1, nrowa))
            {
                info = 7;
            }
            else if (ldc < Math.Max(1, n))
            {
                info = 10;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZHERK ", info);
                return;
            }
            // Quick return when C would be unchanged: n is zero, or the alpha term vanishes and
            // beta compares equal to one.
            if (((n == 0) || ((object.Equals(alpha, Operations<Complex<T>>.Zero) || (k == 0))) &&
                (object.Equals(beta, Operations<Complex<T>>.One))))
                return;

            //
            //        And when  alpha.eq.zero.
            //
            if (object.Equals(alpha, Operations<Complex<T>>.Zero))
            {
                if (upper)
                {
                    // A zero beta clears rows 0..j of column j in the upper case, or rows j..n-1
                    // in the lower case, without reading C.
                    if (object.Equals(beta, Operations<T>.Zero))
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            VectorDataOperations<Complex<T>>.SetValue(j + 1, Operations<Complex<T>>.Zero, cj);
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            // Scales the j entries above the diagonal by beta, then sets the
                            // diagonal to beta times its real part.
                            ComplexVectorKernels<T>.Scale(j, (Complex<T>)beta, cj);
                            c[j, j] = new Complex<T>(Operations<T>.Multiply(beta, c[j, j].Re));
                        }
                    }
                }
                else
                {
                    if (object.Equals(beta, Operations<T>.Zero))
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            VectorDataOperations<Complex<T>>.SetValue(n - j, (Complex<T>)Operations<T>.Zero, cj.From(j));
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            Collections.Array1D<Complex<T>> cj = c.Column(j);
                            c[j, j] = new Complex<T>(Operations<T>.Multiply(beta, c[j, j].Re));
                            ComplexVectorKernels<T>.Scale(n - j - 1, (Complex<T>)beta, cj.From(j + 1));
                        }
                    }
                }
                // Returning here means the column loops below run only for a nonzero alpha.
                return;
            }

            //
            //       Start the operations.
            //
            if (trans == TransposeOperation.None)
            {
                //
                //          Form  C := alpha*A*A**H + beta*C.
                //
                if (upper)
                {
                    // No-transpose case: column j of C is scaled by beta, then for each l it gains
                    // column l of A times alpha*conj(A(j,l)).
                    for (j = 0; j < n; j++)
                    {
                        Collections.Array1D<Complex<T>> cj = c.Column(j);
                        Collections.ArraySlice<Complex<T>> aj = a.Row(j);
                        // A zero beta clears rows 0..j without reading them, and any other beta
                        // scales them.
                        if (object.Equals(beta, Operations<T>.Zero))
                        {
                            VectorDataOperations<Complex<T>>.SetValue(j + 1, Operations<Complex<T>>.Zero, cj);
                        }
                        else if (!object.Equals(beta, Operations<Complex<T>>.One))
                        {
                            ComplexVectorKernels<T>.Scale(j, (Complex<T>)beta, cj);
                            c[j, j] = new Complex<T>(Operations<T>.Multiply(beta, c[j, j].Re));
                        }
                        else
                        {
                            // When beta compares equal to one the off-diagonal entries are left
                            // alone, but the diagonal still loses its imaginary part before
                            // accumulation.
                            c[j, j] = new Complex<T>(c[j, j].Re);
                        }
                        for (l = 0; l < k; l++)
                        {
                            Collections.Array1D<Complex<T>> al = a.Column(l);
                            // A zero A(j,l) contributes nothing, so that step is skipped.
                            if (!object.Equals(aj[l], Operations<Complex<T>>.Zero))
                            {
                                // temp = alpha*conj(A(j,l)), so temp*A(j,l) = alpha*|A(j,l)|^2 is
                                // real. For example, alpha 2 and A(j,l) = 1+2i give temp = 2-4i
                                // and a diagonal increase of 10.
                                temp = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(aj[l]));
                                // Updates rows 0..j-1 of column j with temp times column l of A;
                                // the diagonal is then done with real arithmetic.
                                ComplexVectorKernels<T>.AddScaled(j, cj, temp, al);
                                c[j, j] = new Complex<T>(Operations<T>.Add(cj[j].Re, Operations<Complex<T>>.Multiply(temp, a[j, l]).Re));
                            }
                        }
                    }
                }
                else
                {
                    for (j = 0; j < n; j++)
                    {
                        Collections.Array1D<Complex<T>> cj = c.Column(j);
                        Collections.ArraySlice<Complex<T>> aj = a.Row(j);
                        if (object.Equals(beta, Operations<T>.Zero))
                        {
                            // Lower case: a zero beta clears rows j..n-1 of column j, including
                            // the diagonal.
                            VectorDataOperations<Complex<T>>.SetValue(n - j, Operations<Complex<T>>.Zero, cj.From(j));
                        }
                        else if (!object.Equals(beta, Operations<Complex<T>>.One))
                        {
                            c[j, j] = new Complex<T>(Operations<T>.Multiply(beta, c[j, j].Re));
                            ComplexVectorKernels<T>.Scale(n - j - 1, (Complex<T>)beta, cj.From(j + 1));
                        }
                        else
                        {
                            c[j, j] = new Complex<T>(c[j, j].Re);
                        }
                        for (l = 0; l < k; l++)
                        {
                            Collections.Array1D<Complex<T>> al = a.Column(l);
                            if (!object.Equals(aj[l], Operations<Complex<T>>.Zero))
                            {
                                // The diagonal is updated first with the real term. Then rows
                                // j+1..n-1 of column j receive temp times the matching rows of
                                // column l of A.
                                temp = Operations<Complex<T>>.Multiply((Complex<T>)alpha, Complex<T>.Conjugate(aj[l]));
                                c[j, j] = new Complex<T>(Operations<T>.Add(c[j, j].Re, Operations<Complex<T>>.Multiply(temp, aj[l]).Re));
                                ComplexVectorKernels<T>.AddScaled(n - j - 1, cj.From(j + 1), temp, al.From(j + 1));
                            }
                        }
                    }
                }
            }
            else
            {
                //
                //          Form  C := alpha*A**H*A + beta*C.
                //
                if (upper)
                {
                    // Conjugate-transpose case: A is k-by-n, so C(i,j) is alpha times the
                    // conjugated dot product of columns i and j of A, plus beta*C(i,j).
                    for (j = 0; j < n; j++)
                    {
                        Collections.Array1D<Complex<T>> aj = a.Column(j);
                        Collections.Array1D<Complex<T>> cj = c.Column(j);
                        // Strictly upper entries come first; the diagonal follows this loop and is
                        // computed separately.
                        for (i = 0; i < j; i++)
                        {
                            Collections.Array1D<Complex<T>> ai = a.Column(i);
                            temp = Operations<Complex<T>>.Zero;
                            // temp starts at zero and receives the length-k dot product of columns
                            // i and j; with k zero it stays zero.
                            temp = Operations<Complex<T>>.Add(temp, ComplexVectorKernels<T>.ConjugateDot(k, ai, aj));
                            // A zero beta writes alpha*temp without reading the old C(i,j).
                            if (object.Equals(beta, Operations<T>.Zero))
                            {
                                cj[i] = Operations<Complex<T>>.Multiply((Complex<T>)alpha, temp);
                            }
                            else
                            {
                                cj[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply((Complex<T>)alpha, temp),
                                    Operations<Complex<T>>.Multiply((Complex<T>)beta, cj[i]));
                            }
                        }
                        // The diagonal is alpha times the sum of |A(l,j)|^2, which is real by
                        // construction. For example, the column (1+2i, 3) gives rtemp = 5 + 9 =
                        // 14, and alpha 2 with beta 0 stores 28.
                        rtemp = Operations<T>.Zero;
                        for (l = 0; l < k; l++)
                        {
                            rtemp = Operations<T>.Add(rtemp, aj[l].MagnitudeSquared);
                        }
                        if (object.Equals(beta, Operations<T>.Zero))
                        {
                            c[j, j] = new Complex<T>(Operations<T>.Multiply(alpha, rtemp));
                        }
                        else
                        {
                            // Otherwise beta scales only the old real part of C(j,j), and any
                            // imaginary part it held is discarded.
                            c[j, j] = new Complex<T>(Operations<T>.Add(Operations<T>.Multiply(alpha, rtemp),
                                Operations<T>.Multiply(beta, c[j, j].Re)));
                        }
                    }
                }
                else
                {
                    // Lower triangle: the diagonal of column j is computed first, then rows
                    // j+1..n-1.
                    for (j = 0; j < n; j++)
                    {
                        Collections.Array1D<Complex<T>> aj = a.Column(j);
                        Collections.Array1D<Complex<T>> cj = c.Column(j);
                        rtemp = Operations<T>.Zero;
                        for (l = 0; l < k; l++)
                        {
                            rtemp = Operations<T>.Add(rtemp, aj[l].MagnitudeSquared);
                        }
                        // Same rule as the upper case: a zero beta ignores the old diagonal, and
                        // otherwise only its real part is scaled.
                        if (object.Equals(beta, Operations<T>.Zero))
                        {
                            c[j, j] = new Complex<T>(Operations<T>.Multiply(alpha, rtemp));
                        }
                        else
                        {
                            c[j, j] = new Complex<T>(Operations<T>.Add(Operations<T>.Multiply(alpha, rtemp),
                                Operations<T>.Multiply(beta, c[j, j].Re)));
                        }
                        // Entries strictly below the diagonal are alpha times the conjugated dot
                        // product of columns i and j, plus beta times the old value unless beta is
                        // zero.
                        for (i = j + 1; i < n; i++)
                        {
                            Collections.Array1D<Complex<T>> ai = a.Column(i);
                            temp = Operations<Complex<T>>.Zero;
                            temp = Operations<Complex<T>>.Add(temp, ComplexVectorKernels<T>.ConjugateDot(k, ai, aj));
                            if (object.Equals(beta, Operations<T>.Zero))
                            {
                                cj[i] = Operations<Complex<T>>.Multiply((Complex<T>)alpha, temp);
                            }
                            else
                            {
                                cj[i] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply((Complex<T>)alpha, temp),
                                    Operations<Complex<T>>.Multiply((Complex<T>)beta, cj[i]));
                            }
                        }
                    }
                }
            }
        }
    }
}
