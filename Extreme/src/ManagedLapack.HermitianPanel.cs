/*
 * Factors up to nb columns of a Hermitian matrix as one panel, using Bunch-Kaufman pivoting to
 * choose, at each step, a 1-by-1 or 2-by-2 diagonal block and a row/column interchange. With the
 * upper triangle the panel is the last columns, taken from n-1 downward. With the lower triangle
 * it is the first columns, taken from 0 upward. Each candidate column is copied into the work
 * matrix W and corrected there for the columns already factored, so the unfactored part of A is
 * not touched while the panel runs. Once the panel ends, that held-back update is applied to A in
 * blocks of nb columns from W, and the recorded interchanges are applied to the rows of the
 * factored columns.
 */
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using System;

namespace Extreme
{
    //
    // Computes a partial factorization of a complex Hermitian matrix using the
    // Bunch-Kaufman diagonal pivoting method, working on at most nb columns.
    //
    // storage  The triangle of the matrix that is stored.
    // n        The order of the matrix.
    // nb       The maximum number of columns to factor.
    // kb       On exit, the number of columns that were actually factored.
    // a        The Hermitian matrix, overwritten with the partial factorization.
    // ipiv     On exit, the pivot interchanges (negative entries mark 2-by-2 blocks).
    // w        Work matrix.
    // info     On exit, zero, or the (one-based) index of the first zero pivot.
    //
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// W needs n rows and nb columns. In the upper case, column k of A is mirrored in W column
        /// nb+k-n. In the lower case, the W column index equals the A column index.
        /// </summary>
        public static void Zlahef(MatrixTriangle storage, int n, int nb, out int kb, Array2D<Complex<A>> a, Array1D<int> ipiv, Array2D<Complex<A>> w, out int info)
        {
            kb = 0;
            info = 0;

            LinearAlgebraOperations<A> blas = CoreImplementations<A>.LinearAlgebra;
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            Complex<A> cone = Complex<A>.One;
            A eight = Operations<A>.FromInt32(8);
            A seventeen = Operations<A>.FromInt32(17);
            int imax = 0;
            int j = 0;
            int jb = 0;
            int jj = 0;
            int jmax = 0;
            int jp = 0;
            int k = 0;
            int kk = 0;
            int kkw = 0;
            int kp = 0;
            int kstep = 0;
            int kw = 0;
            A absakk = Operations<A>.Zero;
            A alpha = Operations<A>.Zero;
            A colmax = Operations<A>.Zero;
            A r1 = Operations<A>.Zero;
            A rowmax = Operations<A>.Zero;
            Complex<A> d11 = Complex<A>.Zero;
            Complex<A> d21 = Complex<A>.Zero;
            Complex<A> d22 = Complex<A>.Zero;
            Complex<A> temp;
            // |re|+|im| is used as the magnitude for every pivot comparison; it needs no square
            // root.
            Func<Complex<A>, A> cabs1 = c => Operations<A>.Add(Operations<A>.Abs(c.Re), Operations<A>.Abs(c.Im));

            info = 0;

            // The Bunch-Kaufman constant (1+√17)/8, about 0.64, is the threshold that decides
            // between 1-by-1 and 2-by-2 pivots.
            alpha = Operations<A>.Divide(Operations<A>.Add(one, Operations<A>.Sqrt.Invoke(seventeen)), eight);

            if (storage == MatrixTriangle.Upper)
            {
                //
                // Factorize the trailing columns of A using the upper triangle.
                //
                k = n - 1;
                while (true)
                {
                    // kw is the W column that mirrors A column k; the last A column n-1 maps to W
                    // column nb-1.
                    kw = nb + k - n;
                    // This stops once k <= n-nb when nb < n. So, while running, kw >= 1, and W
                    // column kw-1 is always available for a 2-by-2 pivot. With nb >= n, every
                    // column is factored.
                    if (k <= n - nb && nb < n || k + 1 < 1)
                    {
                        break;
                    }
                    kstep = 1;

                    // Copy column k of A to column kw of W and update it
                    blas.Copy(k, a.Column(k), w.Column(kw));
                    // A Hermitian diagonal is real, so only the real part is kept. It is forced
                    // real again after the update to drop rounding in the imaginary part.
                    w[k, kw] = new Complex<A>(a[k, k].Re);
                    if (k + 1 < n)
                    {
                        // This subtracts the contributions of the already-factored columns
                        // k+1..n-1: W[0..k,kw] -= A[0..k, k+1..n-1] · W[k, kw+1..nb-1]ᵀ.
                        blas.MultiplyAndAddInPlace(TransposeOperation.None, k + 1, n - k - 1, Operations<Complex<A>>.Negate(cone), a.From(0, k + 1), w.RowFrom(k, kw + 1), cone, w.Column(kw));
                        w[k, kw] = new Complex<A>(w[k, kw].Re);
                    }

                    absakk = Operations<A>.Abs(w[k, kw].Re);

                    if (k + 1 > 1)
                    {
                        // imax is the row of the largest off-diagonal entry among rows 0..k-1 of
                        // the updated column. colmax is that entry's magnitude.
                        imax = blas.AbsoluteMaxIndex(k, w.Column(kw));
                        colmax = cabs1(w[imax, kw]);
                    }
                    else
                    {
                        colmax = zero;
                    }

                    // When both the diagonal and the column are zero, there is nothing to pivot
                    // on. The column is left as is, a 1-by-1 step without interchange is taken,
                    // and the first such column is reported.
                    if (Operations<A>.EqualTo(Math<A>.Max(absakk, colmax), zero))
                    {
                        // Column k is zero: record the singularity and continue
                        if (info == 0)
                        {
                            info = k + 1;
                        }
                        kp = k;
                        a[k, k] = new Complex<A>(a[k, k].Re);
                    }
                    else
                    {
                        // If the diagonal is at least alpha times the largest off-diagonal entry,
                        // it is stable enough to be a 1-by-1 pivot in place.
                        if (Operations<A>.GreaterThanOrEqual(absakk, Operations<A>.Multiply(alpha, colmax)))
                        {
                            kp = k;
                        }
                        else
                        {
                            // Copy column imax to column kw-1 of W and update it
                            blas.Copy(imax, a.Column(imax), w.Column(kw - 1));
                            // The stored upper triangle holds column imax only in rows 0..imax-1.
                            // Rows imax+1..k come from row imax and are conjugated (next lines),
                            // because the entry below the diagonal is the conjugate of its mirror.
                            w[imax, kw - 1] = new Complex<A>(a[imax, imax].Re);
                            blas.Copy(k - imax, a.RowFrom(imax, imax + 1), w.ColumnFrom(imax + 1, kw - 1));
                            ManagedLapack<A>.Zlacgv(k - imax, w.ColumnFrom(imax + 1, kw - 1));
                            if (k + 1 < n)
                            {
                                blas.MultiplyAndAddInPlace(TransposeOperation.None, k + 1, n - k - 1, Operations<Complex<A>>.Negate(cone), a.From(0, k + 1), w.RowFrom(imax, kw + 1), cone, w.Column(kw - 1));
                                w[imax, kw - 1] = new Complex<A>(w[imax, kw - 1].Re);
                            }

                            // Largest off-diagonal element in row imax
                            jmax = imax + blas.AbsoluteMaxIndex(k - imax, w.ColumnFrom(imax + 1, kw - 1)) + 1;
                            // rowmax starts as the largest off-diagonal entry of column imax below
                            // its diagonal (rows imax+1..k). Rows above the diagonal are added in
                            // next.
                            rowmax = cabs1(w[jmax, kw - 1]);
                            if (imax + 1 > 1)
                            {
                                jmax = blas.AbsoluteMaxIndex(imax, w.Column(kw - 1));
                                rowmax = Math<A>.Max(rowmax, cabs1(w[jmax, kw - 1]));
                            }

                            // If the diagonal is large enough relative to colmax²/rowmax, column k
                            // is kept as a 1-by-1 pivot with no interchange.
                            if (Operations<A>.GreaterThanOrEqual(absakk, Operations<A>.Multiply(Operations<A>.Multiply(alpha, colmax), Operations<A>.Divide(colmax, rowmax))))
                            {
                                kp = k;
                            }
                            else if (Operations<A>.GreaterThanOrEqual(Operations<A>.Abs(w[imax, kw - 1].Re), Operations<A>.Multiply(alpha, rowmax)))
                            {
                                // Row imax has a dominant diagonal, so imax becomes a 1-by-1
                                // pivot. Its updated column replaces W column kw, which then holds
                                // what will be column k after the swap.
                                kp = imax;
                                blas.Copy(k + 1, w.Column(kw - 1), w.Column(kw));
                            }
                            else
                            {
                                // Otherwise k-1 and k form a 2-by-2 pivot, and imax is swapped
                                // into position k-1.
                                kp = imax;
                                kstep = 2;
                            }
                        }

                        // kk is the position that receives kp: k for a 1-by-1 pivot, k-1 for a
                        // 2-by-2 pivot. kkw is its W column.
                        kk = k - kstep + 1;
                        kkw = nb + kk - n;

                        // Interchange rows and columns kp and kk
                        if (kp != kk)
                        {
                            // This swaps rows and columns kp and kk in the stored triangle. The
                            // diagonal moves directly. The segment strictly between kp and kk
                            // crosses the diagonal, so it moves from column kk to row kp with
                            // conjugation.
                            a[kp, kp] = new Complex<A>(a[kk, kk].Re);
                            blas.Copy(kk - kp - 1, a.ColumnFrom(kp + 1, kk), a.RowFrom(kp, kp + 1));
                            ManagedLapack<A>.Zlacgv(kk - kp - 1, a.RowFrom(kp, kp + 1));
                            if (kp + 1 > 1)
                            {
                                // The entries above row kp in column kk move to column kp.
                                blas.Copy(kp, a.Column(kk), a.Column(kp));
                            }
                            if (k + 1 < n)
                            {
                                // Rows kk and kp are swapped in the already-factored columns to
                                // the right of k.
                                blas.Swap(n - k - 1, a.RowFrom(kk, k + 1), a.RowFrom(kp, k + 1));
                            }
                            // The same rows are swapped in W columns kkw..nb-1, which is n-kk
                            // entries, so later updates see the permuted rows.
                            blas.Swap(n - kk, w.RowFrom(kk, kkw), w.RowFrom(kp, kkw));
                        }

                        if (kstep == 1)
                        {
                            // 1-by-1 pivot block
                            blas.Copy(k + 1, w.Column(kw), a.Column(k));
                            // The updated column becomes column k of A. The entries above the
                            // diagonal are then divided by the real pivot to give the multipliers.
                            if (k + 1 > 1)
                            {
                                r1 = Operations<A>.Divide(one, a[k, k].Re);
                                blas.MultiplyInPlace(k, r1, a.Column(k));
                                // The W column is conjugated because the later updates (the
                                // products with W rows) need the conjugated values.
                                ManagedLapack<A>.Zlacgv(k, w.Column(kw));
                            }
                        }
                        else
                        {
                            // 2-by-2 pivot block
                            if (k + 1 > 2)
                            {
                                // d21 is the off-diagonal entry of the 2-by-2 block D. The
                                // diagonals are divided by d21 or its conjugate, which keeps the
                                // inverse of D from overflowing.
                                d21 = w[k - 1, kw];
                                d11 = Operations<Complex<A>>.Divide(w[k, kw], Complex<A>.Conjugate(d21));
                                d22 = Operations<Complex<A>>.Divide(w[k - 1, kw - 1], d21);
                                temp = Operations<Complex<A>>.Multiply(d11, d22);
                                // The new d21 is 1/((d11·d22).Re − 1)/d21. For diagonals
                                // W[k-1,k-1]=2, W[k,k]=1 and off-diagonal 3: d11=1/3, d22=2/3,
                                // temp=2/9, and d21=(−9/7)/3=−3/7.
                                d21 = Operations<Complex<A>>.Divide(new Complex<A>(Operations<A>.Divide(one, Operations<A>.Subtract(temp.Re, one))), d21);
                                for (j = 0; j <= k - 2; j++)
                                {
                                    // Rows above the block are multiplied by D⁻¹. In the example
                                    // above, a[j,k-1] = −3/7·(w₁/3 − w₂) = −w₁/7 + 3w₂/7, which
                                    // matches (w₁, w₂)·D⁻¹ with D⁻¹ = −1/7·[[1,−3],[−3,2]].
                                    a[j, k - 1] = Operations<Complex<A>>.Multiply(d21, Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(d11, w[j, kw - 1]), w[j, kw]));
                                    a[j, k] = Complex<A>.ConjugateMultiply(d21, Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(d22, w[j, kw]), w[j, kw - 1]));
                                }
                            }
                            // D itself is stored in the diagonal block of A.
                            a[k - 1, k - 1] = w[k - 1, kw - 1];
                            a[k - 1, k] = w[k - 1, kw];
                            a[k, k] = w[k, kw];
                            // Both W columns are conjugated for the same reason as in the 1-by-1
                            // case.
                            ManagedLapack<A>.Zlacgv(k, w.Column(kw));
                            ManagedLapack<A>.Zlacgv(k - 1, w.Column(kw - 1));
                        }
                    }

                    // Store the pivot details
                    if (kstep == 1)
                    {
                        // 1-by-1 pivot: a positive one-based index of the row swapped with k.
                        ipiv[k] = kp + 1;
                    }
                    else
                    {
                        // 2-by-2 pivot: both entries hold the same negative one-based index. For
                        // example, kp=4 is stored as −5.
                        ipiv[k] = -(kp + 1);
                        ipiv[k - 1] = -(kp + 1);
                    }
                    k -= kstep;
                }

                //
                // Update the upper triangle of the leading block in blocks of nb columns
                //
                j = k / nb * nb;
                // j starts at the first row of the nb-sized block that contains row k and steps
                // down by nb. With k=9 and nb=4, the blocks start at rows 8, 4 and 0, with jb
                // equal to 2, 4 and 4.
                while (-nb > 0 ? j <= 0 : j >= 0)
                {
                    ArraySlice<Complex<A>> rowJ = a.Row(j);
                    jb = System.Math.Min(nb, k - j + 1);
                    for (jj = j; jj < j + jb; jj++)
                    {
                        // Column jj of the diagonal block gets the held-back update in rows j..jj
                        // only, so the lower half is not written. The diagonal is kept real on
                        // both sides of the update.
                        a[jj, jj] = new Complex<A>(a[jj, jj].Re);
                        blas.MultiplyAndAddInPlace(TransposeOperation.None, jj - j + 1, n - k - 1, Operations<Complex<A>>.Negate(cone), a.From(j, k + 1), w.RowFrom(jj, kw + 1), cone, rowJ.From(jj, 1));
                        a[jj, jj] = new Complex<A>(a[jj, jj].Re);
                    }
                    // The rectangle above the block, rows 0..j-1 and columns j..j+jb-1, gets the
                    // same update as one matrix product against the W rows j..j+jb-1.
                    blas.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.Transpose, j, jb, n - k - 1, Operations<Complex<A>>.Negate(cone), a.From(0, k + 1), w.From(j, kw + 1), cone, a.From(0, j));
                    j -= nb;
                }

                //
                // Apply the interchanges to the columns to the right of the block
                //
                j = k + 1;
                do
                {
                    jj = j;
                    // This decodes the one-based pivot. A negative entry marks a 2-by-2 block: −5
                    // becomes jp=4, and its second entry is skipped.
                    jp = ipiv[j] - 1;
                    if (jp + 1 < 0)
                    {
                        jp = -(jp + 1) - 1;
                        j++;
                    }
                    j++;
                    // Rows jj and jp are swapped only in the columns after the current pivot
                    // (j..n-1). Nothing is swapped when the pivot had no interchange.
                    if (jp != jj && j < n)
                    {
                        blas.Swap(n - j, a.RowFrom(jp, j), a.RowFrom(jj, j));
                    }
                } while (j + 1 < n);

                // The columns from k+1 to n-1 were factored. For example, n=10 and k=5 give kb=4.
                kb = n - k - 1;
                return;
            }

            //
            // Factorize the leading columns of A using the lower triangle.
            //
            k = 0;
            while (true)
            {
                // This stops once k >= nb-1 when nb < n. So, while running, k+1 <= nb-1 is a valid
                // W column for a 2-by-2 pivot.
                if (k + 1 >= nb && nb < n || k + 1 > n)
                {
                    break;
                }
                kstep = 1;

                // Copy column k of A to column k of W and update it
                w[k, k] = new Complex<A>(a[k, k].Re);
                // The part below the diagonal is copied; the diagonal was set real just above.
                if (k + 1 < n)
                {
                    blas.Copy(n - k - 1, a.ColumnFrom(k + 1, k), w.ColumnFrom(k + 1, k));
                }
                // This removes the contributions of the already-factored columns 0..k-1 from rows
                // k..n-1: W[k..,k] -= A[k.., 0..k-1] · W[k, 0..k-1]ᵀ.
                blas.MultiplyAndAddInPlace(TransposeOperation.None, n - k, k, Operations<Complex<A>>.Negate(cone), a.From(k, 0), w.Row(k), cone, w.ColumnFrom(k, k));
                w[k, k] = new Complex<A>(w[k, k].Re);

                absakk = Operations<A>.Abs(w[k, k].Re);

                if (k + 1 < n)
                {
                    // imax is an absolute row index: the offset within rows k+1..n-1 plus k+1.
                    imax = k + blas.AbsoluteMaxIndex(n - k - 1, w.ColumnFrom(k + 1, k)) + 1;
                    colmax = cabs1(w[imax, k]);
                }
                else
                {
                    colmax = zero;
                }

                if (Operations<A>.EqualTo(Math<A>.Max(absakk, colmax), zero))
                {
                    // Column k is zero: record the singularity and continue
                    if (info == 0)
                    {
                        info = k + 1;
                    }
                    kp = k;
                    a[k, k] = new Complex<A>(a[k, k].Re);
                }
                else
                {
                    if (Operations<A>.GreaterThanOrEqual(absakk, Operations<A>.Multiply(alpha, colmax)))
                    {
                        kp = k;
                    }
                    else
                    {
                        // Copy column imax to column k+1 of W and update it
                        blas.Copy(imax - k, a.RowFrom(imax, k), w.ColumnFrom(k, k + 1));
                        // In the lower triangle, the entries of column imax above its diagonal are
                        // stored in row imax, so they are copied and then conjugated.
                        ManagedLapack<A>.Zlacgv(imax - k, w.ColumnFrom(k, k + 1));
                        w[imax, k + 1] = new Complex<A>(a[imax, imax].Re);
                        if (imax + 1 < n)
                        {
                            blas.Copy(n - imax - 1, a.ColumnFrom(imax + 1, imax), w.ColumnFrom(imax + 1, k + 1));
                        }
                        // W column k+1 is updated the same way as column k was, using W row imax.
                        blas.MultiplyAndAddInPlace(TransposeOperation.None, n - k, k, Operations<Complex<A>>.Negate(cone), a.From(k, 0), w.Row(imax), cone, w.ColumnFrom(k, k + 1));
                        w[imax, k + 1] = new Complex<A>(w[imax, k + 1].Re);

                        // Largest off-diagonal element in row imax
                        jmax = k + blas.AbsoluteMaxIndex(imax - k, w.ColumnFrom(k, k + 1));
                        // This is the largest off-diagonal entry of row imax before its diagonal
                        // (rows k..imax-1). The rows after it are checked next.
                        rowmax = cabs1(w[jmax, k + 1]);
                        if (imax + 1 < n)
                        {
                            jmax = imax + blas.AbsoluteMaxIndex(n - imax - 1, w.ColumnFrom(imax + 1, k + 1)) + 1;
                            rowmax = Math<A>.Max(rowmax, cabs1(w[jmax, k + 1]));
                        }

                        if (Operations<A>.GreaterThanOrEqual(absakk, Operations<A>.Multiply(Operations<A>.Multiply(alpha, colmax), Operations<A>.Divide(colmax, rowmax))))
                        {
                            kp = k;
                        }
                        else if (Operations<A>.GreaterThanOrEqual(Operations<A>.Abs(w[imax, k + 1].Re), Operations<A>.Multiply(alpha, rowmax)))
                        {
                            // imax becomes a 1-by-1 pivot. Its updated column, n-k entries long,
                            // replaces W column k.
                            kp = imax;
                            blas.Copy(n - k, w.ColumnFrom(k, k + 1), w.ColumnFrom(k, k));
                        }
                        else
                        {
                            kp = imax;
                            kstep = 2;
                        }
                    }

                    // kk is k for a 1-by-1 pivot and k+1 for a 2-by-2 pivot.
                    kk = k + kstep - 1;

                    // Interchange rows and columns kp and kk
                    if (kp != kk)
                    {
                        a[kp, kp] = new Complex<A>(a[kk, kk].Re);
                        blas.Copy(kp - kk - 1, a.ColumnFrom(kk + 1, kk), a.RowFrom(kp, kk + 1));
                        // The segment strictly between kk and kp moves from column kk to row kp
                        // with conjugation, because it crosses the diagonal.
                        ManagedLapack<A>.Zlacgv(kp - kk - 1, a.RowFrom(kp, kk + 1));
                        if (kp + 1 < n)
                        {
                            // The entries below row kp in column kk move to column kp.
                            blas.Copy(n - kp - 1, a.ColumnFrom(kp + 1, kk), a.ColumnFrom(kp + 1, kp));
                        }
                        if (k + 1 > 1)
                        {
                            // Rows kk and kp are swapped in the already-factored columns 0..k-1.
                            blas.Swap(k, a.Row(kk), a.Row(kp));
                        }
                        // The same rows are swapped in W columns 0..kk so later updates see the
                        // permuted rows.
                        blas.Swap(kk + 1, w.Row(kk), w.Row(kp));
                    }

                    if (kstep == 1)
                    {
                        // 1-by-1 pivot block
                        blas.Copy(n - k, w.ColumnFrom(k, k), a.ColumnFrom(k, k));
                        // The pivot column enters A. The entries below the diagonal are scaled by
                        // the reciprocal of the real pivot to give the multipliers.
                        if (k + 1 < n)
                        {
                            r1 = Operations<A>.Divide(one, a[k, k].Re);
                            blas.MultiplyInPlace(n - k - 1, r1, a.ColumnFrom(k + 1, k));
                            // The W column is conjugated for the later products with W rows.
                            ManagedLapack<A>.Zlacgv(n - k - 1, w.ColumnFrom(k + 1, k));
                        }
                    }
                    else
                    {
                        // 2-by-2 pivot block
                        if (k + 1 < n - 1)
                        {
                            // This is the same overflow-avoiding inverse of D as in the upper
                            // case. Here d11 is taken from the lower diagonal, W[k+1,k+1], and d22
                            // from W[k,k].
                            d21 = w[k + 1, k];
                            d11 = Operations<Complex<A>>.Divide(w[k + 1, k + 1], d21);
                            d22 = Operations<Complex<A>>.Divide(w[k, k], Complex<A>.Conjugate(d21));
                            temp = Operations<Complex<A>>.Multiply(d11, d22);
                            d21 = Operations<Complex<A>>.Divide(new Complex<A>(Operations<A>.Divide(one, Operations<A>.Subtract(temp.Re, one))), d21);
                            for (j = k + 2; j < n; j++)
                            {
                                // Rows below the block are multiplied by D⁻¹, producing the
                                // multipliers for columns k and k+1.
                                a[j, k] = Complex<A>.ConjugateMultiply(d21, Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(d11, w[j, k]), w[j, k + 1]));
                                a[j, k + 1] = Operations<Complex<A>>.Multiply(d21, Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(d22, w[j, k + 1]), w[j, k]));
                            }
                        }
                        a[k, k] = w[k, k];
                        a[k + 1, k] = w[k + 1, k];
                        a[k + 1, k + 1] = w[k + 1, k + 1];
                        // Both W columns are conjugated below the block so that later updates read
                        // conjugated values.
                        ManagedLapack<A>.Zlacgv(n - k - 1, w.ColumnFrom(k + 1, k));
                        ManagedLapack<A>.Zlacgv(n - k - 2, w.ColumnFrom(k + 2, k + 1));
                    }
                }

                // Store the pivot details
                if (kstep == 1)
                {
                    ipiv[k] = kp + 1;
                }
                else
                {
                    ipiv[k] = -(kp + 1);
                    ipiv[k + 1] = -(kp + 1);
                }
                k += kstep;
            }

            //
            // Update the lower triangle of the trailing block in blocks of nb columns
            //
            j = k;
            // j starts at k and steps up by nb. Each block covers jb = min(nb, n-j) columns.
            while (nb > 0 ? j <= n - 1 : j >= n - 1)
            {
                jb = System.Math.Min(nb, n - j);
                for (jj = j; jj < j + jb; jj++)
                {
                    a[jj, jj] = new Complex<A>(a[jj, jj].Re);
                    // Column jj of the diagonal block is updated only in rows jj..j+jb-1, which
                    // stays inside the lower half. The diagonal is kept real.
                    blas.MultiplyAndAddInPlace(TransposeOperation.None, j + jb - jj, k, Operations<Complex<A>>.Negate(cone), a.From(jj, 0), w.Row(jj), cone, a.ColumnFrom(jj, jj));
                    a[jj, jj] = new Complex<A>(a[jj, jj].Re);
                }
                if (j + jb < n)
                {
                    // The rows below the diagonal block get the held-back update for its columns
                    // as one matrix product.
                    blas.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.Transpose, n - j - jb, jb, k, Operations<Complex<A>>.Negate(cone), a.From(j + jb, 0), w.From(j, 0), cone, a.From(j + jb, j));
                }
                j += nb;
            }

            //
            // Apply the interchanges to the columns to the left of the block
            //
            j = k - 1;
            do
            {
                jj = j;
                // Negative entries decode the same way as in the upper case. A 2-by-2 block takes
                // two entries, so j drops by 2.
                jp = ipiv[j] - 1;
                if (jp + 1 < 0)
                {
                    jp = -(jp + 1) - 1;
                    j--;
                }
                j--;
                // Rows jj and jp are swapped only in columns 0..j, which lie to the left of the
                // current pivot.
                if (jp != jj && j + 1 >= 1)
                {
                    blas.Swap(j + 1, a.Row(jp), a.Row(jj));
                }
            } while (j + 1 > 1);

            // Columns 0..k-1 were factored, so k is the count.
            kb = k;
        }
    }
}
