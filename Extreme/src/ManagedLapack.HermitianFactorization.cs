/*
 * Factors a complex Hermitian matrix in place as U*D*U^H or L*D*L^H with symmetric pivoting. D is
 * block diagonal with 1x1 and 2x2 blocks, and pivots records the interchanges. Zhetf2 is the
 * column-at-a-time kernel: it picks each pivot with a threshold test on alpha, swaps a row and
 * column into place, and then applies a rank-1 or rank-2 update to the unreduced block. Zhetrf
 * checks the arguments and asks Ilaenv for a block size. It then walks the matrix in panels,
 * handing full panels to Zlahef and the rest to Zhetf2, and shifts pivot indices of lower-case
 * panels to global positions. Both report a negative info for a bad argument, or the 1-based index
 * of the first zero or NaN pivot; such a pivot does not stop the factorization.
 */
namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Unblocked factorization of the leading size by size part of matrix, reading and writing
        /// only the triangle named by uplo. pivots gets one 1-based entry per column: kp+1 for a
        /// 1x1 block whose row and column were exchanged with kp (kp equal to k means no exchange),
        /// or the same negative value -(kp+1) in both entries of a 2x2 block. info is -1, -2 or -4
        /// for a bad uplo, size or leading dimension, or k+1 for the first zero or NaN pivot.
        /// </summary>
        public static void Zhetf2(Extreme.Mathematics.MatrixTriangle uplo, int size, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> matrix, Extreme.Collections.Array1D<int> pivots, out int info)
        {
            info = 0;
            // All index-of-largest, swap, Hermitian rank-1 update and scaling kernels below go
            // through this one object.
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> blas = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;

            A zero = Extreme.Mathematics.Operations<A>.Zero; // double ZERO 
            A one = Extreme.Mathematics.Operations<A>.One; // double ONE 
            // eight and sevten are used only to form alpha.
            A eight = Extreme.Mathematics.Operations<A>.FromInt32(8); // double EIGHT 
            A sevten = Extreme.Mathematics.Operations<A>.FromInt32(17); // double SEVTEN 
            bool upper = false; // logical UPPER 
            int i = 0; // integer i 
            int imax = 0; // integer imax 
            int j = 0; // integer j 
            int jmax = 0; // integer jmax 
            int k = 0; // integer k 
            int kk = 0; // integer kk 
            int kp = 0; // integer kp 
            int kstep = 0; // integer kstep 
            A absakk = Extreme.Mathematics.Operations<A>.Zero; // absakk 
            A alpha = Extreme.Mathematics.Operations<A>.Zero; // alpha 
            A colmax = Extreme.Mathematics.Operations<A>.Zero; // colmax 
            A d = Extreme.Mathematics.Operations<A>.Zero; // d 
            A d11 = Extreme.Mathematics.Operations<A>.Zero; // d11 
            A d22 = Extreme.Mathematics.Operations<A>.Zero; // d22 
            A r1 = Extreme.Mathematics.Operations<A>.Zero; // r1 
            A rowmax = Extreme.Mathematics.Operations<A>.Zero; // rowmax 
            Extreme.Mathematics.Complex<A> d12 = Extreme.Mathematics.Complex<A>.Zero; // d12 
            Extreme.Mathematics.Complex<A> d21 = Extreme.Mathematics.Complex<A>.Zero; // d21 
            Extreme.Mathematics.Complex<A> t = Extreme.Mathematics.Complex<A>.Zero; // t 
            Extreme.Mathematics.Complex<A> wk = Extreme.Mathematics.Complex<A>.Zero; // wk 
            Extreme.Mathematics.Complex<A> wkm1 = Extreme.Mathematics.Complex<A>.Zero; // wkm1 
            Extreme.Mathematics.Complex<A> wkp1 = Extreme.Mathematics.Complex<A>.Zero; // wkp1 

            // lda is used only for the argument check; all element access goes through matrix
            // itself.
            int lda = matrix.LeadingDimension; // A, lda 
            // abs1 is |Re| + |Im|, which is cheaper than the modulus and at most sqrt 2 times
            // larger; for 3-4i it gives 7 rather than 5. It sizes colmax and rowmax.
            System.Func<Extreme.Mathematics.Complex<A>, A> abs1 = z => Extreme.Mathematics.Operations<A>.Add(Extreme.Mathematics.Operations<A>.Abs(z.Re), Extreme.Mathematics.Operations<A>.Abs(z.Im)); //zhetf2: abs1

            info = 0;
            // The checks run in order, so info names the first bad argument only.
            upper = (uplo == Extreme.Mathematics.MatrixTriangle.Upper);
            if (!upper && (uplo != Extreme.Mathematics.MatrixTriangle.Lower))
            {
                info = -1;
            }
            else if (size < 0)
            {
                info = -2;
            }
            else if (lda < System.Math.Max(1, size))
            {
                info = -4;
            }
            if (info != 0)
            {
                // ReportError receives the positive position of the offending argument, for
                // example 4 for a too-small leading dimension; the factorization is skipped.
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("ZHETF2", -info);
            }
            else
            {
                // alpha = (1 + 4.1231)/8, about 0.6404, is the threshold that every pivot test
                // below compares against.
                alpha = Extreme.Mathematics.Operations<A>.Divide(Extreme.Mathematics.Operations<A>.Add(one, Extreme.Mathematics.Operations<A>.Sqrt.Invoke(sevten)), eight);
                if (upper)
                {
                    // In upper storage, columns are eliminated from the last one backward, so the
                    // unreduced part is always the leading k+1 by k+1 block.
                    k = size - 1;
                    while (true)
                    {
                        // The loop ends once k falls below 0; a 2x2 step taken at k = 1 lands on
                        // -1.
                        if ((k + 1) < 1)
                        {
                            break;
                        }
                        kstep = 1;
                        // Only the real part of the diagonal is read, since a Hermitian diagonal
                        // is real.
                        absakk = Extreme.Mathematics.Operations<A>.Abs.Invoke(matrix[k, k].Re);
                        if ((k + 1) > 1)
                        {
                            // imax is the row, among rows 0..k-1 of column k, holding the largest
                            // entry above the diagonal. For k = 0 there are no such rows, so
                            // colmax is taken as 0.
                            imax = blas.AbsoluteMaxIndex(k, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.Column(k));
                            colmax = abs1(matrix[imax, k]);
                        }
                        else
                        {
                            colmax = zero;
                        }
                        // A zero column, or the test Disnan(absakk), makes this step a singular 1x1
                        // pivot. Only the first such k is recorded, and the loop goes on without
                        // elimination.
                        if (Extreme.Mathematics.Operations<A>.EqualTo(Extreme.Mathematics.Math<A>.Max(absakk, colmax), zero) || Disnan(absakk))
                        {
                            if (info == 0)
                            {
                                info = k + 1;
                            }
                            kp = k;
                            matrix[k, k] = new Extreme.Mathematics.Complex<A>(matrix[k, k].Re);
                        }
                        else
                        {
                            // The diagonal is large relative to its column, so it is used as a 1x1
                            // pivot with no interchange.
                            if (Extreme.Mathematics.Operations<A>.GreaterThanOrEqual(absakk, Extreme.Mathematics.Operations<A>.Multiply(alpha, colmax)))
                            {
                                kp = k;
                            }
                            else
                            {
                                // rowmax is the largest abs1 entry off the diagonal in row and
                                // column imax. It scans row imax at columns imax+1..k, then column
                                // imax at rows 0..imax-1. The +1 turns a segment offset into a
                                // column index, e.g. imax = 2 and offset 1 give jmax = 4. Only
                                // rowmax is used afterward.
                                jmax = imax + blas.AbsoluteMaxIndex(k - imax, matrix.RowFrom(imax, imax + 1)) + 1;
                                rowmax = abs1(matrix[imax, jmax]);
                                if ((imax + 1) > 1)
                                {
                                    jmax = blas.AbsoluteMaxIndex(imax, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.Column(imax));
                                    rowmax = Extreme.Mathematics.Math<A>.Max(rowmax, abs1(matrix[jmax, imax]));
                                }
                                // This branch keeps the 1x1 pivot at k when absakk*rowmax >=
                                // alpha*colmax^2. colmax is positive here, because absakk >= 0
                                // fell below alpha*colmax. rowmax >= colmax, because the row
                                // segment scanned above includes column k, so the division is
                                // never by zero.
                                if (Extreme.Mathematics.Operations<A>.GreaterThanOrEqual(absakk, Extreme.Mathematics.Operations<A>.Multiply(Extreme.Mathematics.Operations<A>.Multiply(alpha, colmax), Extreme.Mathematics.Operations<A>.Divide(colmax, rowmax))))
                                {
                                    kp = k;
                                }
                                else if (Extreme.Mathematics.Operations<A>.GreaterThanOrEqual(Extreme.Mathematics.Operations<A>.Abs.Invoke(matrix[imax, imax].Re), Extreme.Mathematics.Operations<A>.Multiply(alpha, rowmax)))
                                {
                                    kp = imax;
                                }
                                else
                                {
                                    // Otherwise rows and columns k-1 and k form a 2x2 pivot, with
                                    // imax moved into k-1.
                                    kp = imax;
                                    kstep = 2;
                                }
                            }
                            // kk is where the pivot row and column are moved to: k for a 1x1
                            // block, k-1 for a 2x2 block.
                            kk = k - kstep + 1;
                            if (kp != kk)
                            {
                                // Exchanges row and column kk with kp inside the leading block.
                                // Entries above row kp sit in both columns and are swapped
                                // directly.
                                blas.Swap(kp, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.Column(kk), (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.Column(kp));
                                // Entries strictly between kp and kk lie in column kk but in row
                                // kp of the stored triangle. They are exchanged across the
                                // diagonal with conjugation to keep the Hermitian relation. For kp
                                // = 1 and kk = 4, j = 2 and 3 swap (j,4) with (1,j).
                                j = kp + 1;
                                for (; j < kk; j++)
                                {
                                    t = Extreme.Mathematics.Complex<A>.Conjugate(matrix[j, kk]);
                                    matrix[j, kk] = Extreme.Mathematics.Complex<A>.Conjugate(matrix[kp, j]);
                                    matrix[kp, j] = t;
                                }
                                // The corner (kp,kk) maps to itself under the exchange and only
                                // needs conjugating; the two real diagonals are then swapped
                                // through r1.
                                matrix[kp, kk] = Extreme.Mathematics.Complex<A>.Conjugate(matrix[kp, kk]);
                                r1 = matrix[kk, kk].Re;
                                matrix[kk, kk] = new Extreme.Mathematics.Complex<A>(matrix[kp, kp].Re);
                                matrix[kp, kp] = new Extreme.Mathematics.Complex<A>(r1);
                                // For a 2x2 pivot, the coupling entry (k-1,k) must trade places
                                // with (kp,k) so that the block lands in rows k-1 and k.
                                if (kstep == 2)
                                {
                                    matrix[k, k] = new Extreme.Mathematics.Complex<A>(matrix[k, k].Re);
                                    t = matrix[k - 1, k];
                                    matrix[k - 1, k] = matrix[kp, k];
                                    matrix[kp, k] = t;
                                }
                            }
                            else
                            {
                                // Even without an exchange, the imaginary parts of the pivot
                                // diagonals are dropped, so D holds real values.
                                matrix[k, k] = new Extreme.Mathematics.Complex<A>(matrix[k, k].Re);
                                if (kstep == 2)
                                {
                                    matrix[k - 1, k - 1] = new Extreme.Mathematics.Complex<A>(matrix[k - 1, k - 1].Re);
                                }
                            }
                            if (kstep == 1)
                            {
                                // r1 = 1/d(k,k). The leading k by k block receives the Hermitian
                                // update with factor -r1 from the still unscaled column k. Only
                                // after that is the column scaled into the multipliers of U, so
                                // the two calls cannot be swapped.
                                r1 = Extreme.Mathematics.Operations<A>.Divide(one, matrix[k, k].Re);
                                blas.HermitianRankUpdate(uplo, k, Extreme.Mathematics.Operations<A>.Negate(r1), (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.Column(k), matrix);
                                blas.MultiplyInPlace(k, r1, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.Column(k));
                            }
                            else
                            {
                                // With k = 1 the 2x2 block starts at row 0, so there are no rows
                                // above it to update.
                                if ((k + 1) > 2)
                                {
                                    // The 2x2 block [a b; conj(b) c] is inverted in a scaled form
                                    // to avoid overflow. d = |b| (Dlapy2 is taken as that magnitude),
                                    // and d11 and d22 are the diagonals divided by d. Then inv =
                                    // tt/d * [d11 -d12; -conj(d12) d22], with tt = 1/(d11*d22 -
                                    // 1).
                                    d = Dlapy2(matrix[k - 1, k].Re, matrix[k - 1, k].Im);
                                    d22 = Extreme.Mathematics.Operations<A>.Divide(matrix[k - 1, k - 1].Re, d);
                                    d11 = Extreme.Mathematics.Operations<A>.Divide(matrix[k, k].Re, d);
                                    // With diagonals 2 and 3 and |b| = 1: d = 1, d11*d22 - 1 = 5,
                                    // tt = 0.2, and d then becomes tt/d = 0.2.
                                    A tt = Extreme.Mathematics.Operations<A>.Divide(one, Extreme.Mathematics.Operations<A>.Subtract(Extreme.Mathematics.Operations<A>.Multiply(d11, d22), one));
                                    d12 = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Divide(matrix[k - 1, k], (Extreme.Mathematics.Complex<A>)d);
                                    d = Extreme.Mathematics.Operations<A>.Divide(tt, d);
                                    j = k - 2;
                                    // For each row j above the block, from k-2 down to 0, wkm1 and
                                    // wk are row j of the block's columns times the block inverse.
                                    // d12 enters wkm1 through ConjugateMultiply and wk through a
                                    // plain product.
                                    for (; j >= 0; j--)
                                    {
                                        Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> column = matrix.Column(j);
                                        wkm1 = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)d, Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)d11, matrix[j, k - 1]),
                                            Extreme.Mathematics.Complex<A>.ConjugateMultiply(d12, matrix[j, k])));
                                        wk = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)d, Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)d22, matrix[j, k]), Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply(d12, matrix[j, k - 1])));
                                        // Rows 0..j of column j are updated from columns k and k-1
                                        // at the same rows. Row j of those columns is overwritten
                                        // only after this loop, and smaller rows only on later j,
                                        // so every read sees pre-update values.
                                        i = j;
                                        for (; i >= 0; i--)
                                        {
                                            column[i] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(column[i], Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply(matrix[i, k], Extreme.Mathematics.Complex<A>.Conjugate(wk))), Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply(matrix[i, k - 1], Extreme.Mathematics.Complex<A>.Conjugate(wkm1)));
                                        }
                                        matrix[j, k] = wk;
                                        matrix[j, k - 1] = wkm1;
                                        // The diagonal of the updated column is kept real by
                                        // dropping any imaginary part the update left.
                                        matrix[j, j] = new Extreme.Mathematics.Complex<A>(matrix[j, j].Re, Extreme.Mathematics.Operations<A>.Zero);
                                    }
                                }
                            }
                        }
                        // A 1x1 step at k = 5 with no exchange stores 6. A 2x2 step at k = 5 with
                        // kp = 2 stores -3 in both pivots[5] and pivots[4].
                        if (kstep == 1)
                        {
                            pivots[k] = kp + 1;
                        }
                        else
                        {
                            pivots[k] = -(kp + 1);
                            pivots[k - 1] = -(kp + 1);
                        }
                        k = k - kstep;
                    }
                }
                else
                {
                    // Lower storage mirrors the upper case: columns advance from 0, and the
                    // unreduced part is the trailing block from row and column k.
                    k = 0;
                    while (true)
                    {
                        if ((k + 1) > size)
                        {
                            break;
                        }
                        kstep = 1;
                        absakk = Extreme.Mathematics.Operations<A>.Abs.Invoke(matrix[k, k].Re);
                        if ((k + 1) < size)
                        {
                            // Column k is searched below the diagonal, and the offset plus k+1
                            // gives the row; for k = 3, offset 0 gives imax = 4.
                            imax = k + blas.AbsoluteMaxIndex(size - k - 1, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.ColumnFrom(k + 1, k)) + 1;
                            colmax = abs1(matrix[imax, k]);
                        }
                        else
                        {
                            colmax = zero;
                        }
                        if (Extreme.Mathematics.Operations<A>.EqualTo(Extreme.Mathematics.Math<A>.Max(absakk, colmax), zero) || Disnan(absakk))
                        {
                            if (info == 0)
                            {
                                info = k + 1;
                            }
                            kp = k;
                            matrix[k, k] = new Extreme.Mathematics.Complex<A>(matrix[k, k].Re);
                        }
                        else
                        {
                            if (Extreme.Mathematics.Operations<A>.GreaterThanOrEqual(absakk, Extreme.Mathematics.Operations<A>.Multiply(alpha, colmax)))
                            {
                                kp = k;
                            }
                            else
                            {
                                // Row imax at columns k..imax-1 is scanned first, then column imax
                                // below the diagonal. No +1 is added here, because the row segment
                                // starts at column k itself.
                                jmax = k + blas.AbsoluteMaxIndex(imax - k, matrix.RowFrom(imax, k));
                                rowmax = abs1(matrix[imax, jmax]);
                                if ((imax + 1) < size)
                                {
                                    jmax = imax + blas.AbsoluteMaxIndex(size - imax - 1, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.ColumnFrom(imax + 1, imax)) + 1;
                                    rowmax = Extreme.Mathematics.Math<A>.Max(rowmax, abs1(matrix[jmax, imax]));
                                }
                                // The same choice as in the upper branch applies. rowmax >= colmax
                                // again, because column k lies inside the scanned row segment.
                                if (Extreme.Mathematics.Operations<A>.GreaterThanOrEqual(absakk, Extreme.Mathematics.Operations<A>.Multiply(Extreme.Mathematics.Operations<A>.Multiply(alpha, colmax), Extreme.Mathematics.Operations<A>.Divide(colmax, rowmax))))
                                {
                                    kp = k;
                                }
                                else if (Extreme.Mathematics.Operations<A>.GreaterThanOrEqual(Extreme.Mathematics.Operations<A>.Abs.Invoke(matrix[imax, imax].Re), Extreme.Mathematics.Operations<A>.Multiply(alpha, rowmax)))
                                {
                                    kp = imax;
                                }
                                else
                                {
                                    kp = imax;
                                    kstep = 2;
                                }
                            }
                            // kk is k for a 1x1 block and k+1 for a 2x2 block.
                            kk = k + kstep - 1;
                            if (kp != kk)
                            {
                                // In lower storage, rows below kp are swapped directly between
                                // columns kk and kp. When kp is the last row there are none.
                                if ((kp + 1) < size)
                                {
                                    blas.Swap(size - kp - 1, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.ColumnFrom(kp + 1, kk), (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.ColumnFrom(kp + 1, kp));
                                }
                                // Entries strictly between kk and kp are exchanged across the
                                // diagonal with conjugation, as in the upper branch.
                                j = kk + 1;
                                for (; j < kp; j++)
                                {
                                    t = Extreme.Mathematics.Complex<A>.Conjugate(matrix[j, kk]);
                                    matrix[j, kk] = Extreme.Mathematics.Complex<A>.Conjugate(matrix[kp, j]);
                                    matrix[kp, j] = t;
                                }
                                matrix[kp, kk] = Extreme.Mathematics.Complex<A>.Conjugate(matrix[kp, kk]);
                                r1 = matrix[kk, kk].Re;
                                matrix[kk, kk] = new Extreme.Mathematics.Complex<A>(matrix[kp, kp].Re);
                                matrix[kp, kp] = new Extreme.Mathematics.Complex<A>(r1);
                                if (kstep == 2)
                                {
                                    matrix[k, k] = new Extreme.Mathematics.Complex<A>(matrix[k, k].Re);
                                    // The coupling entry (k+1,k) trades places with (kp,k) so that
                                    // the 2x2 block ends up in rows k and k+1.
                                    t = matrix[k + 1, k];
                                    matrix[k + 1, k] = matrix[kp, k];
                                    matrix[kp, k] = t;
                                }
                            }
                            else
                            {
                                matrix[k, k] = new Extreme.Mathematics.Complex<A>(matrix[k, k].Re);
                                if (kstep == 2)
                                {
                                    matrix[k + 1, k + 1] = new Extreme.Mathematics.Complex<A>(matrix[k + 1, k + 1].Re);
                                }
                            }
                            if (kstep == 1)
                            {
                                // The last column has nothing below its diagonal, so no update is
                                // needed. Otherwise the trailing block from (k+1,k+1) is updated
                                // with the unscaled column first, and then the column is scaled
                                // into multipliers of L.
                                if ((k + 1) < size)
                                {
                                    r1 = Extreme.Mathematics.Operations<A>.Divide(one, matrix[k, k].Re);
                                    blas.HermitianRankUpdate(uplo, size - k - 1, Extreme.Mathematics.Operations<A>.Negate(r1), (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.ColumnFrom(k + 1, k), matrix.From(k + 1, k + 1));
                                    blas.MultiplyInPlace(size - k - 1, r1, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)matrix.ColumnFrom(k + 1, k));
                                }
                            }
                            else
                            {
                                // Applies only when at least one row lies below the 2x2 block.
                                // Here d11 comes from (k+1,k+1) and d22 from (k,k), the reverse of
                                // the upper branch, to pair with the lower coupling entry d21.
                                if ((k + 1) < (size - 1))
                                {
                                    d = Dlapy2(matrix[k + 1, k].Re, matrix[k + 1, k].Im);
                                    d11 = Extreme.Mathematics.Operations<A>.Divide(matrix[k + 1, k + 1].Re, d);
                                    d22 = Extreme.Mathematics.Operations<A>.Divide(matrix[k, k].Re, d);
                                    A tt = Extreme.Mathematics.Operations<A>.Divide(one, Extreme.Mathematics.Operations<A>.Subtract(Extreme.Mathematics.Operations<A>.Multiply(d11, d22), one));
                                    d21 = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Divide(matrix[k + 1, k], (Extreme.Mathematics.Complex<A>)d);
                                    d = Extreme.Mathematics.Operations<A>.Divide(tt, d);
                                    j = k + 2;
                                    // For each row j below the block, wk and wkp1 are row j of
                                    // columns k and k+1 times the block inverse.
                                    for (; j < size; j++)
                                    {
                                        Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> column = matrix.Column(j);
                                        wk = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)d, Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)d11, matrix[j, k]),
                                            Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply(d21, matrix[j, k + 1])));
                                        wkp1 = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)d, Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)d22, matrix[j, k + 1]), Extreme.Mathematics.Complex<A>.ConjugateMultiply(d21, matrix[j, k])));
                                        // Rows j..size-1 of column j are updated, and row j of
                                        // columns k and k+1 is overwritten only afterwards. Later
                                        // j touch only larger rows, so all reads see original
                                        // values.
                                        i = j;
                                        for (; i < size; i++)
                                        {
                                            column[i] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(column[i], Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply(matrix[i, k], Extreme.Mathematics.Complex<A>.Conjugate(wk))), Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply(matrix[i, k + 1], Extreme.Mathematics.Complex<A>.Conjugate(wkp1)));
                                        }
                                        matrix[j, k] = wk;
                                        matrix[j, k + 1] = wkp1;
                                        matrix[j, j] = new Extreme.Mathematics.Complex<A>(matrix[j, j].Re, Extreme.Mathematics.Operations<A>.Zero);
                                    }
                                }
                            }
                        }
                        // The lower branch uses the same encoding, with a 2x2 block filling
                        // pivots[k] and pivots[k+1].
                        if (kstep == 1)
                        {
                            pivots[k] = kp + 1;
                        }
                        else
                        {
                            pivots[k] = -(kp + 1);
                            pivots[k + 1] = -(kp + 1);
                        }
                        k = k + kstep;
                    }
                }
            }
        }

        /// <summary>
        /// Blocked driver over the same storage and pivot encoding as Zhetf2. lwork == -1 is a
        /// workspace query: after validation, only work[0] is set. A real call also gives -7 for
        /// lwork &lt; 1, and otherwise the index of the first zero or NaN pivot across all panels.
        /// </summary>
        public static void Zhetrf(Extreme.Mathematics.MatrixTriangle uplo, int size, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> matrix, Extreme.Collections.Array1D<int> pivots, Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> work, int lwork, out int info)
        {
            info = 0;
            bool lquery = false; // logical LQUERY 
            bool upper = false; // logical UPPER 
            int iinfo = 0; // integer iinfo 
            int iws = 0; // integer iws 
            int j = 0; // integer j 
            int k = 0; // integer k 
            int kb = 0; // integer kb 
            int ldwork = 0; // integer ldwork 
            int lwkopt = 0; // integer lwkopt 
            int nb = 0; // integer nb 
            int nbmin = 0; // integer nbmin 
            int lda = matrix.LeadingDimension; // A, lda 
            info = 0;
            upper = (uplo == Extreme.Mathematics.MatrixTriangle.Upper);
            lquery = (lwork == (-1));
            if (!upper && (uplo != Extreme.Mathematics.MatrixTriangle.Lower))
            {
                info = (-1);
            }
            else if (size < 0)
            {
                info = (-2);
            }
            else if (lda < System.Math.Max(1, size))
            {
                info = (-4);
            }
            else if (lwork < 1 && !lquery)
            {
                info = (-7);
            }
            if (info == 0)
            {
                // determine optimal block size and workspace size
                nb = Ilaenv(1, "ZHETRF", Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.Encode(uplo).ToString(), size, (-1), (-1), (-1));
                // lwkopt = size*nb is the preferred workspace size; it is written to work[0] here
                // and again at the end.
                lwkopt = size * nb;
                work[0] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("ZHETRF", -info);
            }
            else if (lquery)
            {
                // quick return for a workspace query
            }
            else
            {
                // nbmin is the smallest block size worth using, and iws is the workspace the
                // blocked path needs, ldwork*nb.
                nbmin = 2;
                ldwork = size;
                if ((nb > 1) && (nb < size))
                {
                    iws = ldwork * nb;
                    if (lwork < iws)
                    {
                        // With too little workspace, nb shrinks to what fits, e.g. size = 100, nb
                        // = 32 and lwork = 1000 give nb = 10. nbmin then comes from Ilaenv query
                        // 2, raised to at least 2.
                        nb = System.Math.Max((lwork / ldwork), 1);
                        nbmin = System.Math.Max(2, Ilaenv(2, "ZHETRF", Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.Encode(uplo).ToString(), size, (-1), (-1), (-1)));
                    }
                }
                else
                {
                    iws = 1;
                }
                // A block size below nbmin switches to unblocked code. With nb = size, the panel
                // test fails in both branches, so a single Zhetf2 call covers the whole matrix;
                // size = 100 and lwork = 150 give nb = 1, then 100.
                if (nb < nbmin)
                {
                    nb = size;
                }
                if (upper)
                {
                    //  factorize a as u*d*u**h using the upper triangle of a                    
                    //  k is the main loop index, decreasing in steps of kb                    
                    k = size - 1;
                    while (true)
                    {
                        if ((k + 1) < 1)
                        {
                            break;
                        }
                        // While more than nb columns remain, Zlahef works on the leading k+1 block
                        // and reports in kb how many columns it finished. That block starts at the
                        // top left, so its pivots and info need no offset.
                        if ((k + 1) > nb)
                        {
                            // factorize columns k-kb+1:k of a and use blocked code to                            
                            // update columns 1:k-kb                            
                            Zlahef(uplo, k + 1, nb, out kb, matrix, pivots, work.AsArray2DFrom(0, size), out iinfo);
                        }
                        else
                        {
                            // Setting kb = k+1 drives k to -1, which ends the loop after this
                            // final call.
                            Zhetf2(uplo, k + 1, matrix, pivots, out iinfo);
                            kb = k + 1;
                        }
                        // Only the first positive code is kept; later singular pivots do not
                        // overwrite it.
                        if ((info == 0) && (iinfo > 0))
                        {
                            info = iinfo;
                        }
                        k = k - kb;
                    }
                }
                else
                {
                    // factorize a as l*d*l**h using the lower triangle of a                    
                    // k is the main loop index, increasing in steps of kb                    
                    k = 0;
                    while (true)
                    {
                        if ((k + 1) > size)
                        {
                            break;
                        }
                        // update the block a(k:n,k:n)                        
                        if (k < (size - nb))
                        {
                            // Lower panels work on the trailing view from (k,k) with pivots from
                            // k, so their info and pivot values are local to that view.
                            Zlahef(uplo, size - k, nb, out kb, matrix.From(k, k), pivots.From(k), work.AsArray2DFrom(0, size), out iinfo);
                        }
                        else
                        {
                            Zhetf2(uplo, size - k, matrix.From(k, k), pivots.From(k), out iinfo);
                            kb = size - k;
                        }
                        if ((info == 0) && (iinfo > 0))
                        {
                            // The local index becomes global, e.g. k = 64 and iinfo = 3 give 67.
                            info = iinfo + k;
                        }
                        // set ipiv(k:k+kb-1) to reflect the location of the                        
                        // interchanges in a(k:n,k:n).                        
                        j = k;
                        // Positive entries gain k and negative ones lose k, so the sign that marks
                        // a 2x2 block is kept; with k = 64, a local 5 becomes 69 and -5 becomes
                        // -69.
                        for (; j < (k + kb); j++)
                        {
                            if (pivots[j] > 0)
                            {
                                pivots[j] += k;
                            }
                            else
                            {
                                pivots[j] -= k;
                            }
                        }
                        k = k + kb;
                    }
                }
                // optimal workspace                 
                work[0] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.FromInt32(lwkopt);
            }
        }


    }
}
