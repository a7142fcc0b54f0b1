/*
 * Generic LAPACK-style routines over a numeric type A. They cover the index and sum of magnitudes
 * of a strided complex vector, a partial blocked diagonal-pivoting factorization of a symmetric
 * matrix, a norm of a triangular band matrix, and scans for the last nonzero row or column of a
 * complex matrix. All arithmetic goes through Operations<A>, so one body of code serves every
 * element type, and the vector and matrix kernels used by Dlasyf come from
 * CoreImplementations<A>.LinearAlgebra. Array access is zero-based, but returned indices, info and
 * pivot entries are one-based, and negative pivots mark 2-by-2 blocks. Dlasyf runs in three
 * phases: it factors columns while staging their updated copies in work, then applies a blocked
 * update to the unfactored part, then replays row interchanges on the factored columns. Dlantb
 * hands Frobenius accumulation to Dlassq and not-a-number checks to Disnan.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    /// <summary>
    /// Provides LAPACK functionality.
    /// </summary>
    /// <typeparam name="A">The numerical type.</typeparam>
    internal partial class ManagedLapack<A>
    {
        #region xBLAS operations
        /// <summary>
        /// Returns the one-based index of the maximum absolute value in a complex vector.
        /// </summary>
        /// <param name="length">The length of the vector.</param>
        /// <param name="data">An array of data representing the vector.</param>
        /// <returns>The index of the element with maximum absolute value.</returns>
        public static Int32 Izamax(Int32 length, ArraySlice<Complex<A>> data)
        {
            // Zero is the answer for empty input or a non-positive stride. Otherwise the result is
            // one-based, so a caller must subtract one to index data.
            int iamax = 0;
            A max;
            // Element i of the vector sits at position i * stride of this array, starting at
            // position 0.
            Array1D<Complex<A>> values = data.AsArray1D();
            int stride = data.Stride;

            iamax = 0;
            if (length < 1 || stride <= 0)
            {
                return iamax;
            }

            // With at least one element, the first element is the starting candidate, so a
            // single-element vector returns 1 without comparing anything.
            iamax = 1;
            if (length == 1)
            {
                return iamax;
            }

            // The unit-stride path indexes directly. The other path steps ix by stride, so both
            // paths visit the same logical elements.
            if (stride == 1)
            {
                max = Complex<A>.Abs(values[0]);
                for (int i = 1; i < length; i++)
                {
                    // The comparison is strict, so ties keep the earliest position. For magnitudes
                    // 3, 5, 5 the result is 2, not 3.
                    if (Operations<A>.GreaterThan(Complex<A>.Abs(values[i]), max))
                    {
                        iamax = i + 1;
                        max = Complex<A>.Abs(values[i]);
                    }
                }
            }
            else
            {
                // ix tracks the array position of logical element i. With stride 2 and length 3,
                // the positions read are 0, 2 and 4.
                int ix = 0;
                max = Complex<A>.Abs(values[0]);
                ix += stride;
                for (int i = 1; i < length; i++)
                {
                    if (Operations<A>.GreaterThan(Complex<A>.Abs(values[ix]), max))
                    {
                        iamax = i + 1;
                        max = Complex<A>.Abs(values[ix]);
                    }

                    ix += stride;
                }
            }

            return iamax;
        }

        /// <summary>
        /// Returns the sum of the absolute values of the elements of a complex vector.
        /// </summary>
        /// <param name="length">The length of the vector.</param>
        /// <param name="data">The data array.</param>
        /// <returns>The result of the operation.</returns>
        public static A Dzasum(Int32 length, ArraySlice<Complex<A>> data)
        {
            // Zero is returned when length is zero or negative.
            A result = Operations<A>.Zero;
            int ix;
            int endIndex;
            A sum = Operations<A>.Zero;
            Array1D<Complex<A>> values = data.AsArray1D();
            int stride = data.Stride;

            result = Operations<A>.Zero;
            sum = Operations<A>.Zero;
            if (length <= 0)
            {
                return result;                
            }

            // For a non-unit stride, the loop visits ix = 0, stride, 2*stride and so on while ix
            // stays below endIndex = length * stride. With length 3 and stride 2, endIndex is 6
            // and positions 0, 2 and 4 are summed.
            if (stride != 1)
            {
                endIndex = length * stride;
                ix = 0;
                while (stride > 0 ? ix <= endIndex - 1 : ix >= endIndex - 1)
                {
                    sum = Operations<A>.Add(sum, Complex<A>.Abs(values[ix]));
                    ix += stride;
                }

                result = sum;
                return result;
            }

            // With unit stride, the first length positions are summed in order.
            for (ix = 0; ix < length; ix++)
            {
                sum = Operations<A>.Add(sum, Complex<A>.Abs(values[ix]));
            }

            result = sum;
            return result;
        }
        #endregion

        /// <summary>
        /// Computes a partial factorization of a symmetric matrix using the
        /// diagonal pivoting method. A block of columns is factored and the
        /// remaining part of the matrix is updated using the work array.
        /// </summary>
        /// <param name="triangle">Specifies whether the upper or lower triangle of the matrix is stored.</param>
        /// <param name="order">The order of the matrix.</param>
        /// <param name="blockSize">The maximum number of columns to factor.</param>
        /// <param name="columnsFactored">On exit, the number of columns that were actually factored.</param>
        /// <param name="a">The symmetric matrix. On exit, it contains the partial factorization.</param>
        /// <param name="pivots">On exit, the pivot indices. Negative values mark 2-by-2 pivot blocks.</param>
        /// <param name="work">Work array.</param>
        /// <param name="info">On exit, zero, or the one-based index of the first exactly zero diagonal block.</param>
        public static void Dlasyf(MatrixTriangle triangle, Int32 order, Int32 blockSize, out Int32 columnsFactored, Array2D<A> a,
            Array1D<Int32> pivots, Array2D<A> work, out Int32 info)
        {
            // Both out parameters get defaults before any work, so they hold zero if no column is
            // factored.
            columnsFactored = 0;
            info = 0;

            // bl supplies the copy, swap, scale, index-of-maximum and matrix-product kernels used
            // below.
            LinearAlgebraOperations<A> bl = CoreImplementations<A>.LinearAlgebra;
            
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            A eight = Operations<A>.FromInt32(8);
            A seventeen = Operations<A>.FromInt32(17);

            Int32 imax = 0;
            Int32 j = 0;
            Int32 jb = 0;
            Int32 jj = 0;
            Int32 jmax = 0;
            Int32 jp = 0;
            Int32 col = 0;
            Int32 kk = 0;
            Int32 kkw = 0;
            Int32 kp = 0;
            Int32 kstep = 0;
            Int32 kw = 0;
            A absAkk = Operations<A>.Zero;
            A alpha = Operations<A>.Zero;
            A colMax = Operations<A>.Zero;
            A d11 = Operations<A>.Zero;
            A d21 = Operations<A>.Zero;
            A d22 = Operations<A>.Zero;
            A r1 = Operations<A>.Zero;
            A rowMax = Operations<A>.Zero;

            info = 0;

            // alpha = (1 + sqrt(17)) / 8, about 0.64, is the threshold for choosing between a
            // 1-by-1 pivot, an interchanged 1-by-1 pivot and a 2-by-2 pivot.
            alpha = Operations<A>.Divide(Operations<A>.Add(one, Operations<A>.Sqrt.Invoke(seventeen)), eight);
            // The upper case factors columns from the last one backward. Updated copies of those
            // columns live in the rightmost columns of work, because A itself is only updated
            // after the loop.
            if (triangle == MatrixTriangle.Upper)
            {
                col = order - 1;
                while (true)
                {
                    // kw is the work column that holds column col. For order 10 and blockSize 4,
                    // column 9 maps to work column 3 and column 8 to work column 2.
                    kw = blockSize + col - order;

                    // The loop stops once col falls to order - blockSize when the block is smaller
                    // than the matrix, or when every column is done. This starts at most blockSize
                    // - 1 columns, which keeps work column kw - 1 free for a 2-by-2 step. For
                    // order 10 and blockSize 4 it stops when col reaches 6.
                    if ((col <= order - blockSize && blockSize < order) || col + 1 < 1)
                    {
                        break;
                    }

                    // Rows 0..col of column col are copied into work. The next call subtracts the
                    // contributions of the already-factored columns col+1..order-1, which gives
                    // the current value of this column.
                    bl.Copy(col + 1, a.Column(col), work.Column(kw));

                    if (col + 1 < order)
                    {
                        bl.MultiplyAndAddInPlace(
                            TransposeOperation.NoTranspose,
                            col + 1, order - col - 1,
                            Operations<A>.Negate(one),
                            a.From(0, col + 1), work.RowFrom(col, kw + 1), one, work.Column(kw));
                    }

                    // A 1-by-1 pivot is assumed until the magnitude tests below decide otherwise.
                    kstep = 1;
                    absAkk = Operations<A>.Abs.Invoke(work[col, kw]);
                    if (col + 1 > 1)
                    {
                        // imax is the zero-based row of the largest off-diagonal magnitude in rows
                        // 0..col-1 of the updated column, and colMax is that magnitude.
                        imax = bl.AbsoluteMaxIndex(col, work.Column(kw));
                        colMax = Operations<A>.Abs.Invoke(work[imax, kw]);
                    }
                    else
                    {
                        colMax = zero;
                    }

                    // When the whole updated column is zero, info records the first such column
                    // (one-based). The pivot stays on the diagonal, the code skips the division
                    // and the column in A is left as it is.
                    if (Operations<A>.EqualTo(Math<A>.Max(absAkk, colMax), zero))
                    {
                        if (info == 0)
                        {
                            info = col + 1;
                        }

                        kp = col;
                    }
                    else
                    {
                        // A diagonal entry at least alpha times colMax is taken as a 1-by-1 pivot
                        // with no interchange.
                        if (Operations<A>.GreaterThanOrEqual(absAkk, Operations<A>.Multiply(alpha, colMax)))
                        {
                            kp = col;
                        }
                        else
                        {
                            // The updated column imax is built in work column kw - 1. Rows 0..imax
                            // come from column imax, and rows imax+1..col come from row imax,
                            // because only the upper triangle is stored.
                            bl.Copy(imax + 1, a.Column(imax), work.Column(kw - 1));
                            bl.Copy(col - imax, a.RowFrom(imax, imax + 1), work.ColumnFrom(imax + 1, kw - 1));

                            if (col + 1 < order)
                            {
                                bl.MultiplyAndAddInPlace(
                                    TransposeOperation.NoTranspose,
                                    col + 1, order - col - 1,
                                    Operations<A>.Negate(one),
                                    a.From(0, col + 1), work.RowFrom(imax, kw + 1), one, work.Column(kw - 1));
                            }

                            // rowMax is the largest off-diagonal magnitude of row/column imax. It
                            // first searches rows imax+1..col and then rows 0..imax-1.
                            jmax = imax + bl.AbsoluteMaxIndex(col - imax, work.ColumnFrom(imax + 1, kw - 1)) + 1;
                            rowMax = Operations<A>.Abs.Invoke(work[jmax, kw - 1]);
                            if (imax + 1 > 1)
                            {
                                jmax = bl.AbsoluteMaxIndex(imax, work.Column(kw - 1));

                                rowMax = Math<A>.Max(rowMax, Operations<A>.Abs.Invoke(work[jmax, kw - 1]));
                            }

                            // If absAkk >= alpha * colMax * (colMax / rowMax), column col is still
                            // an acceptable 1-by-1 pivot despite the larger off-diagonal entry.
                            if (Operations<A>.GreaterThanOrEqual(absAkk,
                                Operations<A>.Multiply(Operations<A>.Multiply(alpha, colMax),
                                Operations<A>.Divide(colMax, rowMax))))
                            {
                                kp = col;
                            }
                            else if (Operations<A>.GreaterThanOrEqual(Operations<A>.Abs.Invoke(work[imax, kw - 1]),
                                Operations<A>.Multiply(alpha, rowMax)))
                            {
                                // The diagonal of imax is large enough on its own, so imax becomes
                                // a 1-by-1 pivot. Its updated column replaces work column kw so
                                // that the code below treats it as column col.
                                kp = imax;
                                bl.Copy(col + 1, work.Column(kw - 1), work.Column(kw));
                            }
                            else
                            {
                                // Otherwise rows imax and col form a 2-by-2 pivot, and row imax
                                // will be swapped into position col - 1.
                                kp = imax;
                                kstep = 2;
                            }
                        }

                        // kk is the first column of the pivot block: col for 1-by-1 and col - 1
                        // for 2-by-2. kkw is its work column.
                        kk = col - kstep + 1;
                        kkw = blockSize + kk - order;

                        // Interchange rows and columns so that the pivot is on the diagonal

                        if (kp != kk)
                        {
                            // This swaps rows and columns kk and kp in the not-yet-updated leading
                            // part of A. The diagonal and the stretch between the two indices go
                            // through the symmetric row, and the part above kp is copied column to
                            // column.
                            a[kp, kp] = a[kk, kk];
                            bl.Copy(kk - kp - 1, a.ColumnFrom(kp + 1, kk), a.RowFrom(kp, kp + 1));
                            if (kp + 1 > 1)
                            {
                                bl.Copy(kp, a.Column(kk), a.Column(kp));
                            }

                            if (col + 1 < order)
                            {
                                // This swaps rows kk and kp in the already-factored columns
                                // col+1..order-1, which keeps them consistent with the new order.
                                bl.Swap(order - col - 1, a.RowFrom(kk, col + 1), a.RowFrom(kp, col + 1));
                            }

                            // The same rows of work are swapped from column kkw onward, so the
                            // staged updates match the new row order.
                            bl.Swap(order - kk, work.RowFrom(kk, kkw), work.RowFrom(kp, kkw));
                        }

                        if (kstep == 1)
                        {
                            // The updated column goes back into A, and the entries above the
                            // diagonal are divided by the pivot. Work keeps the unscaled column
                            // for the block update later.
                            bl.Copy(col + 1, work.Column(kw), a.Column(col));
                            r1 = Operations<A>.Divide(one, a[col, col]);
                            bl.MultiplyInPlace(col, r1, a.Column(col));
                        }
                        else
                        {
                            // For a 2-by-2 block [[a, b], [b, c]] held in work, d11 = c/b, d22 =
                            // a/b and d21 = 1/(b(d11*d22 - 1)) = b/(ac - b^2). The products below
                            // therefore equal the inverse block applied to each row, computed with
                            // entries scaled by b. For a=2, b=1, c=3 and work entries 1 and 1,
                            // this gives 0.2 * (3 - 1) = 0.4 = (3 - 1)/5.
                            if (col + 1 > 2)
                            {
                                d21 = work[col - 1, kw];
                                d11 = Operations<A>.Divide(work[col, kw], d21);
                                d22 = Operations<A>.Divide(work[col - 1, kw - 1], d21);

                                d21 = Operations<A>.Divide(
                                    Operations<A>.Divide(one,
                                    Operations<A>.Subtract(Operations<A>.Multiply(d11, d22), one)),
                                    d21);

                                for (j = 0; j <= col + -2; j++)
                                {
                                    a[j, col - 1] = Operations<A>.Multiply(d21,
                                        Operations<A>.Subtract(Operations<A>.Multiply(d11, work[j, kw - 1]), work[j, kw]));

                                    a[j, col] = Operations<A>.Multiply(d21,
                                        Operations<A>.Subtract(Operations<A>.Multiply(d22, work[j, kw]), work[j, kw - 1]));
                                }
                            }

                            // The 2-by-2 diagonal block itself is stored unscaled.
                            a[col - 1, col - 1] = work[col - 1, kw - 1];
                            a[col - 1, col] = work[col - 1, kw];
                            a[col, col] = work[col, kw];
                        }
                    }

                    // Record the pivot indices

                    if (kstep == 1)
                    {
                        // Pivots are stored one-based. Both rows of a 2-by-2 block store -(kp+1),
                        // so kp = 4 gives -5 in both entries.
                        pivots[col] = kp + 1;
                    }
                    else
                    {
                        pivots[col] = -(kp + 1);
                        pivots[col - 1] = -(kp + 1);
                    }

                    // col steps back by one or two depending on the pivot size.
                    col = col - kstep;
                }

                // Update the leading part of the matrix in blocks

                j = (col / blockSize) * blockSize;
                // For a positive blockSize this runs while j >= 0, walking blocks of the leading
                // col+1 columns from the block that contains col down to 0. For col 6 and
                // blockSize 4, j takes the values 4 and then 0.
                while ((-blockSize > 0 ? j <= 0 : j >= 0))
                {
                    ArraySlice<A> row = a.Row(j);
                    // The top block is clipped to end at col. For j = 4 and col = 6, jb is min(4,
                    // 3) = 3.
                    jb = Math.Min(blockSize, col - j + 1);

                    // The diagonal block is updated one column at a time, touching only rows j..jj
                    // of column jj so that only the upper triangle changes.
                    for (jj = j; jj < j + jb; jj++)
                    {
                        bl.MultiplyAndAddInPlace(
                            TransposeOperation.NoTranspose,
                            jj - j + 1, order - col - 1,
                            Operations<A>.Negate(one),
                            a.From(j, col + 1), work.RowFrom(jj, kw + 1), one, row.From(jj, 1));
                    }

                    // The rectangular part above the diagonal block, rows 0..j-1 of columns
                    // j..j+jb-1, gets one matrix product of the factored columns and the
                    // transposed work rows.
                    bl.MultiplyAndAddInPlace(
                        TransposeOperation.NoTranspose,
                        TransposeOperation.Transpose,
                        j, jb, order - col - 1,
                        Operations<A>.Negate(one),
                        a.From(0, col + 1), work.From(j, kw + 1), one, a.From(0, j));

                    j = j - blockSize;
                }

                // Apply the interchanges to the factored columns

                j = col + 1;
                // Interchanges recorded for the factored columns are replayed, moving right from
                // col+1 across the columns beyond each pivot row. A negative entry such as -5
                // decodes to the zero-based row 4, and j advances an extra step to skip the second
                // entry of the 2-by-2 pair.
                do
                {
                    jj = j;
                    jp = pivots[j] - 1;
                    if (jp + 1 < 0)
                    {
                        jp = -(jp + 1) - 1;
                        j = j + 1;
                    }

                    j = j + 1;
                    // A swap happens only when the rows differ and there are columns to its right.
                    if (jp != jj && j < order)
                    {
                        bl.Swap(order - j, a.RowFrom(jp, j), a.RowFrom(jj, j));
                    }
                }
                while (j + 1 < order);

                // columnsFactored counts the columns in col+1..order-1. For order 10 stopping at
                // col 6, that is 3.
                columnsFactored = order - col - 1;

                return;
            }

            // The lower case mirrors the upper one going forward. Work column col holds the
            // updated column col, and work column col + 1 holds the candidate column during a
            // pivot search.
            col = 0;
            while (true)
            {
                // The loop stops when col + 1 reaches blockSize with blockSize smaller than the
                // matrix, or when every column is done. For order 10 and blockSize 4, columns 0..2
                // are processed and the loop stops at col 3.
                if ((col + 1 >= blockSize && blockSize < order) || col + 1 > order)
                {
                    break;
                }

                // Rows col..order-1 of column col are copied into work. Then the contributions of
                // columns 0..col-1, taken from A and work row col, are subtracted.
                bl.Copy(order - col, a.ColumnFrom(col, col), work.ColumnFrom(col, col));
                bl.MultiplyAndAddInPlace(
                        TransposeOperation.NoTranspose,
                        order - col, col,
                        Operations<A>.Negate(one),
                        a.From(col, 0), work.Row(col), one, work.ColumnFrom(col, col));

                kstep = 1;
                absAkk = Operations<A>.Abs.Invoke(work[col, col]);
                if (col + 1 < order)
                {
                    // AbsoluteMaxIndex returns a position relative to the slice start, so col + 1
                    // is added to get the matrix row.
                    imax = col + bl.AbsoluteMaxIndex(order - col - 1, work.ColumnFrom(col + 1, col)) + 1;
                    colMax = Operations<A>.Abs.Invoke(work[imax, col]);
                }
                else
                {
                    colMax = zero;
                }

                if (Operations<A>.EqualTo(Math<A>.Max(absAkk, colMax), zero))
                {
                    if (info == 0)
                    {
                        info = col + 1;
                    }

                    kp = col;
                }
                else
                {
                    if (Operations<A>.GreaterThanOrEqual(absAkk, Operations<A>.Multiply(alpha, colMax)))
                    {
                        kp = col;
                    }
                    else
                    {
                        // Column imax is assembled in work column col + 1. Rows col..imax-1 come
                        // from row imax and rows imax..order-1 come from column imax, and then the
                        // column gets the same update as the current column.
                        bl.Copy(imax - col, a.RowFrom(imax, col), work.ColumnFrom(col, col + 1));
                        bl.Copy(order - imax, a.ColumnFrom(imax, imax), work.ColumnFrom(imax, col + 1));
                        bl.MultiplyAndAddInPlace(
                            TransposeOperation.NoTranspose,
                            order - col, col,
                            Operations<A>.Negate(one),
                            a.From(col, 0), work.Row(imax), one, work.ColumnFrom(col, col + 1));

                        // rowMax covers rows col..imax-1 and, when they exist, rows
                        // imax+1..order-1 of the candidate column. The diagonal entry is excluded.
                        jmax = col + bl.AbsoluteMaxIndex(imax - col, work.ColumnFrom(col, col + 1));
                        rowMax = Operations<A>.Abs.Invoke(work[jmax, col + 1]);
                        if (imax + 1 < order)
                        {
                            jmax = imax + bl.AbsoluteMaxIndex(order - imax - 1, work.ColumnFrom(imax + 1, col + 1)) + 1;
                            rowMax = Math<A>.Max(rowMax, Operations<A>.Abs.Invoke(work[jmax, col + 1]));
                        }

                        if (Operations<A>.GreaterThanOrEqual(absAkk,
                            Operations<A>.Multiply(Operations<A>.Multiply(alpha, colMax),
                            Operations<A>.Divide(colMax, rowMax))))
                        {
                            kp = col;
                        }
                        else if (Operations<A>.GreaterThanOrEqual(Operations<A>.Abs.Invoke(work[imax, col + 1]),
                            Operations<A>.Multiply(alpha, rowMax)))
                        {
                            kp = imax;
                            // The candidate column replaces work column col, so the storing step
                            // below uses it as the pivot column.
                            bl.Copy(order - col, work.ColumnFrom(col, col + 1), work.ColumnFrom(col, col));
                        }
                        else
                        {
                            kp = imax;
                            kstep = 2;
                        }
                    }

                    // kk is the last column of the pivot block: col for 1-by-1 and col + 1 for
                    // 2-by-2.
                    kk = col + kstep - 1;
                    if (kp != kk)
                    {
                        // This swaps rows and columns kk and kp in the trailing, not-yet-updated
                        // part of A, using the symmetric row between the two indices and the
                        // column below kp.
                        a[kp, kp] = a[kk, kk];
                        bl.Copy(kp - kk - 1, a.ColumnFrom(kk + 1, kk), a.RowFrom(kp, kk + 1));
                        if (kp + 1 < order)
                        {
                            bl.Copy(order - kp - 1, a.ColumnFrom(kp + 1, kk), a.ColumnFrom(kp + 1, kp));
                        }

                        if (col + 1 > 1)
                        {
                            // Rows kk and kp are swapped in the factored columns 0..col-1 of A.
                            bl.Swap(col, a.Row(kk), a.Row(kp));
                        }

                        // Work rows kk and kp are swapped in columns 0..kk, so the staged updates
                        // follow the new row order.
                        bl.Swap(kk + 1, work.Row(kk), work.Row(kp));
                    }

                    if (kstep == 1)
                    {
                        // The updated column is stored, and the entries below the diagonal are
                        // divided by the pivot. When col is the last row, no entries remain to
                        // divide.
                        bl.Copy(order - col, work.ColumnFrom(col, col), a.ColumnFrom(col, col));
                        if (col + 1 < order)
                        {
                            r1 = Operations<A>.Divide(one, a[col, col]);
                            bl.MultiplyInPlace(order - col - 1, r1, a.ColumnFrom(col + 1, col));
                        }
                    }
                    else
                    {
                        // The 2-by-2 solve uses the same scaled-inverse formula as the upper case,
                        // with d21 = work[col+1, col] as the divisor and d11 and d22 taken from
                        // the opposite diagonal entries.
                        if (col + 1 < order - 1)
                        {
                            d21 = work[col + 1, col];
                            d11 = Operations<A>.Divide(work[col + 1, col + 1], d21);
                            d22 = Operations<A>.Divide(work[col, col], d21);

                            d21 = Operations<A>.Divide(
                                    Operations<A>.Divide(one,
                                    Operations<A>.Subtract(Operations<A>.Multiply(d11, d22), one)),
                                    d21);

                            for (j = col + 2; j < order; j++)
                            {
                                a[j, col] = Operations<A>.Multiply(d21,
                                    Operations<A>.Subtract(Operations<A>.Multiply(d11, work[j, col]), work[j, col + 1]));

                                a[j, col + 1] = Operations<A>.Multiply(d21,
                                    Operations<A>.Subtract(Operations<A>.Multiply(d22, work[j, col + 1]), work[j, col]));
                            }
                        }

                        // The 2-by-2 block itself is copied unscaled from work.
                        a[col, col] = work[col, col];
                        a[col + 1, col] = work[col + 1, col];
                        a[col + 1, col + 1] = work[col + 1, col + 1];
                    }
                }

                // Record the pivot indices

                if (kstep == 1)
                {
                    // Pivot encoding matches the upper case: one-based, and negative on both rows
                    // of a 2-by-2 block.
                    pivots[col] = kp + 1;
                }
                else
                {
                    pivots[col] = -(kp + 1);
                    pivots[col + 1] = -(kp + 1);
                }

                col = col + kstep;
            }

            // Update the trailing part of the matrix in blocks

            j = col;
            // For a positive blockSize, the trailing columns col..order-1 are updated in blocks
            // moving forward. For order 10, col 3 and blockSize 4, the blocks start at 3 and 7,
            // with jb values 4 and 3.
            while ((blockSize > 0 ? j <= order - 1 : j >= order - 1))
            {
                jb = Math.Min(blockSize, order - j);
                for (jj = j; jj < j + jb; jj++)
                {
                    // Each column jj of the diagonal block is updated only in rows jj..j+jb-1,
                    // which keeps the update in the lower triangle.
                    bl.MultiplyAndAddInPlace(
                            TransposeOperation.NoTranspose,
                            j + jb - jj, col,
                            Operations<A>.Negate(one),
                            a.From(jj, 0), work.Row(jj), one, a.ColumnFrom(jj, jj));
                }

                // Rows below the diagonal block get one matrix product update, done only when such
                // rows exist.
                if (j + jb < order)
                {
                    bl.MultiplyAndAddInPlace(
                            TransposeOperation.NoTranspose,
                            TransposeOperation.Transpose,
                            order - j - jb, jb, col,
                            Operations<A>.Negate(one),
                            a.From(j + jb, 0), work.From(j, 0), one, a.From(j + jb, j));
                }

                j = j + blockSize;
            }

            // Apply the interchanges to the factored columns

            j = col - 1;
            // Interchanges are replayed moving backward from col - 1. Each swap covers the columns
            // to the left of the pivot, and the extra step skips the second row of a 2-by-2 pair.
            do
            {
                jj = j;
                jp = pivots[j] - 1;
                if (jp + 1 < 0)
                {
                    jp = -(jp + 1) - 1;
                    j = j - 1;
                }

                j = j - 1;
                // After the decrements, j + 1 is the number of columns to the left of this pivot
                // that get the swap.
                if (jp != jj && j + 1 >= 1)
                {
                    bl.Swap(j + 1, a.Row(jp), a.Row(jj));
                }
            }
            while (j + 1 > 1);

            // In the lower case col is also the count of factored columns, because factoring
            // started at column 0.
            columnsFactored = col;
        }

        /// <summary>
        /// Returns the value of the one norm, the Frobenius norm, the infinity norm, or the
        /// element of largest absolute value of a triangular band matrix.
        /// </summary>
        /// <param name="norm">Specifies the norm to be returned.</param>
        /// <param name="triangle">Specifies whether the matrix is upper or lower triangular.</param>
        /// <param name="diagonal">Specifies whether the matrix has a unit diagonal.</param>
        /// <param name="order">The order of the matrix.</param>
        /// <param name="bandwidth">The number of super- or subdiagonals of the matrix.</param>
        /// <param name="band">The matrix in band storage.</param>
        /// <param name="work">Working space. It is only accessed when the
        /// infinity norm is required.</param>
        /// <returns>The result of the operation.</returns>
        public static A Dlantb(MatrixNorm norm, MatrixTriangle triangle,
            MatrixDiagonal diagonal,
            Int32 order, Int32 bandwidth, Array2D<A> band, Array1D<A> work)
        {
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            bool unitDiag = false;
            Int32 i = 0;
            Int32 j = 0;
            Int32 offset = 0;
            A scale = Operations<A>.Zero;
            A value = Operations<A>.Zero;
            A result = Operations<A>.Zero;

            // An empty matrix has norm zero, whichever norm is requested.
            if (order == 0)
            {
                result = zero;
            }
            else if (norm == MatrixNorm.Max)
            {
                // With a unit diagonal the maximum starts at one, and band rows that hold the
                // diagonal are skipped.
                if (diagonal == MatrixDiagonal.Unit)
                {
                    result = one;
                    if (triangle == MatrixTriangle.Upper)
                    {
                        for (j = 0; j < order; j++)
                        {
                            Array1D<A> columnJ = band.Column(j);
                            // In upper band storage, row i of column j sits at band row bandwidth
                            // + i - j, so the diagonal is at band row bandwidth. The loop starts
                            // at max(bandwidth - j, 0) to skip slots above row 0. For bandwidth 2
                            // and j = 1 it starts at band row 1.
                            for (i = Math.Max(bandwidth - j + 1, 1) - 1; i < bandwidth; i++)
                            {
                                value = Operations<A>.Abs.Invoke(columnJ[i]);
                                // Disnan(value) makes a not-a-number entry become the result so it is
                                // not lost by the comparison.
                                if (Operations<A>.LessThan(result, value) || Disnan(value))
                                {
                                    result = value;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < order; j++)
                        {
                            Array1D<A> columnJ = band.Column(j);
                            // In lower storage the diagonal is band row 0, so the unit case starts
                            // at 1. The bound min(order - j, bandwidth + 1) drops slots past the
                            // last row. For order 5, bandwidth 2 and j = 4, only band row 0
                            // exists.
                            for (i = 1; i < Math.Min(order - j, bandwidth + 1); i++)
                            {
                                value = Operations<A>.Abs.Invoke(columnJ[i]);
                                if (Operations<A>.LessThan(result, value) || Disnan(value))
                                {
                                    result = value;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A non-unit diagonal includes band row bandwidth (upper) or band row 0
                    // (lower), so the maximum starts at zero.
                    result = zero;
                    if (triangle == MatrixTriangle.Upper)
                    {
                        for (j = 0; j < order; j++)
                        {
                            Array1D<A> columnJ = band.Column(j);
                            for (i = Math.Max(bandwidth - j + 1, 1) - 1; i <= bandwidth; i++)
                            {
                                value = Operations<A>.Abs.Invoke(columnJ[i]);
                                if (Operations<A>.LessThan(result, value) || Disnan(value))
                                {
                                    result = value;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < order; j++)
                        {
                            Array1D<A> columnJ = band.Column(j);
                            for (i = 0; i < Math.Min(order - j, bandwidth + 1); i++)
                            {
                                value = Operations<A>.Abs.Invoke(columnJ[i]);
                                if (Operations<A>.LessThan(result, value) || Disnan(value))
                                {
                                    result = value;
                                }
                            }
                        }
                    }
                }
            }
            else if (norm == MatrixNorm.One || norm == MatrixNorm.One)
            {
                // The one norm is the largest column sum of magnitudes. A unit diagonal adds one
                // to each column sum instead of reading the diagonal slot.
                result = zero;
                unitDiag = diagonal == MatrixDiagonal.Unit;
                if (triangle == MatrixTriangle.Upper)
                {
                    for (j = 0; j < order; j++)
                    {
                        Array1D<A> columnJ = band.Column(j);
                        if (unitDiag)
                        {
                            value = one;
                            for (i = Math.Max(bandwidth - j + 1, 1) - 1; i < bandwidth; i++)
                            {
                                value = Operations<A>.Add(value, Operations<A>.Abs.Invoke(columnJ[i]));
                            }
                        }
                        else
                        {
                            value = zero;
                            for (i = Math.Max(bandwidth - j + 1, 1) - 1; i <= bandwidth; i++)
                            {
                                value = Operations<A>.Add(value, Operations<A>.Abs.Invoke(columnJ[i]));
                            }
                        }

                        if (Operations<A>.LessThan(result, value) || Disnan(value))
                        {
                            result = value;
                        }
                    }
                }
                else
                {
                    for (j = 0; j < order; j++)
                    {
                        Array1D<A> columnJ = band.Column(j);
                        if (unitDiag)
                        {
                            value = one;
                            for (i = 1; i < Math.Min(order - j, bandwidth + 1); i++)
                            {
                                value = Operations<A>.Add(value, Operations<A>.Abs.Invoke(columnJ[i]));
                            }
                        }
                        else
                        {
                            value = zero;
                            for (i = 0; i < Math.Min(order - j, bandwidth + 1); i++)
                            {
                                value = Operations<A>.Add(value, Operations<A>.Abs.Invoke(columnJ[i]));
                            }
                        }

                        if (Operations<A>.LessThan(result, value) || Disnan(value))
                        {
                            result = value;
                        }
                    }
                }
            }
            else if (norm == MatrixNorm.Infinity)
            {
                // work(i) accumulates the absolute row sums
                result = zero;
                if (triangle == MatrixTriangle.Upper)
                {
                    if (diagonal == MatrixDiagonal.Unit)
                    {
                        // Row sums start at one per row for a unit diagonal, or at zero otherwise.
                        VectorOperations.SetValue(order, one, work);
                        for (j = 0; j < order; j++)
                        {
                            Array1D<A> columnJ = band.Column(j);
                            // offset = bandwidth - j maps row i to band row offset + i. For
                            // bandwidth 2 and j = 3, rows 1..3 map to band rows 0..2.
                            offset = bandwidth - j;
                            // The start max(0, j - bandwidth) is the first row inside the band of
                            // column j. The unit case stops before the diagonal row j.
                            for (i = Math.Max(1, j - bandwidth + 1) - 1; i < j; i++)
                            {
                                work[i] = Operations<A>.Add(work[i], Operations<A>.Abs.Invoke(columnJ[offset + i]));
                            }
                        }
                    }
                    else
                    {
                        VectorOperations.SetValue(order, zero, work);
                        for (j = 0; j < order; j++)
                        {
                            Array1D<A> columnJ = band.Column(j);
                            offset = bandwidth - j;
                            for (i = Math.Max(1, j - bandwidth + 1) - 1; i <= j; i++)
                            {
                                work[i] = Operations<A>.Add(work[i], Operations<A>.Abs.Invoke(columnJ[offset + i]));
                            }
                        }
                    }
                }
                else
                {
                    if (diagonal == MatrixDiagonal.Unit)
                    {
                        VectorOperations.SetValue(order, one, work);
                        for (j = 0; j < order; j++)
                        {
                            Array1D<A> columnJ = band.Column(j);
                            // In lower storage offset = -j, so row i maps to band row i - j, and
                            // rows run up to min(order, j + bandwidth + 1).
                            offset = 1 - j - 1;
                            for (i = j + 1; i < Math.Min(order, j + bandwidth + 1); i++)
                            {
                                work[i] = Operations<A>.Add(work[i], Operations<A>.Abs.Invoke(columnJ[offset + i]));
                            }
                        }
                    }
                    else
                    {
                        VectorOperations.SetValue(order, zero, work);
                        for (j = 0; j < order; j++)
                        {
                            Array1D<A> columnJ = band.Column(j);
                            offset = 1 - j - 1;
                            for (i = j; i < Math.Min(order, j + bandwidth + 1); i++)
                            {
                                work[i] = Operations<A>.Add(work[i], Operations<A>.Abs.Invoke(columnJ[offset + i]));
                            }
                        }
                    }
                }

                // The infinity norm is the largest accumulated row sum.
                for (i = 0; i < order; i++)
                {
                    value = work[i];
                    if (Operations<A>.LessThan(result, value) || Disnan(value))
                    {
                        result = value;
                    }
                }
            }
            else if (norm == MatrixNorm.Frobenius || norm == MatrixNorm.Frobenius)
            {
                if (triangle == MatrixTriangle.Upper)
                {
                    if (diagonal == MatrixDiagonal.Unit)
                    {
                        // For a unit diagonal the sum of squares starts at order with scale one,
                        // since each diagonal entry contributes 1. Only strictly off-diagonal
                        // entries are passed on.
                        scale = one;
                        value = Operations<A>.FromInt32(order);
                        if (bandwidth > 0)
                        {
                            // Column j has min(j, bandwidth) entries above the diagonal, starting
                            // at band row max(bandwidth - j, 0). For bandwidth 2 and j = 1, that
                            // is one entry at band row 1.
                            for (j = 1; j < order; j++)
                            {
                                // Dlassq with scale and value accumulates a scaled sum of squares so
                                // the final scale * sqrt(value) avoids overflow and underflow.
                                Dlassq(Math.Min(j, bandwidth),
                                    band.ColumnFrom(Math.Max(bandwidth - j + 1, 1) - 1, j),
                                    ref scale, ref value);
                            }
                        }
                    }
                    else
                    {
                        // Scale zero with sum one is the empty starting state, and each column's
                        // band entries, including the diagonal, are added to it.
                        scale = zero;
                        value = one;
                        for (j = 0; j < order; j++)
                        {
                            Dlassq(Math.Min(j + 1, bandwidth + 1),
                                    band.ColumnFrom(Math.Max(bandwidth - j + 1, 1) - 1, j),
                                    ref scale, ref value);
                        }
                    }
                }
                else
                {
                    if (diagonal == MatrixDiagonal.Unit)
                    {
                        scale = one;
                        value = Operations<A>.FromInt32(order);
                        if (bandwidth > 0)
                        {
                            // In lower storage the unit case starts each column at band row 1. It
                            // takes min(order - j - 1, bandwidth) entries, so the last column adds
                            // nothing.
                            for (j = 0; j <= order - 2; j++)
                            {
                                Dlassq(Math.Min(order - j - 1, bandwidth),
                                    band.ColumnFrom(1, j),
                                    ref scale, ref value);
                            }
                        }
                    }
                    else
                    {
                        scale = zero;
                        value = one;
                        for (j = 0; j < order; j++)
                        {
                            // The non-unit lower case passes each column from band row 0, clipped
                            // to min(order - j, bandwidth + 1) entries.
                            Dlassq(Math.Min(order - j, bandwidth + 1),
                                    band.Column(j),
                                    ref scale, ref value);
                        }
                    }
                }

                result = Operations<A>.Multiply(scale, Operations<A>.Sqrt.Invoke(value));
            }

            return result;
        }

        /// <summary>
        /// Returns the one-based index of the last nonzero row of a complex matrix.
        /// </summary>
        /// <param name="rows">The number of rows of the matrix.</param>
        /// <param name="columns">The number of columns of the matrix.</param>
        /// <param name="matrix">The matrix.</param>
        /// <returns>The index of the last nonzero row, or zero if the matrix is zero.</returns>
        public static Int32 Ilazlr(Int32 rows, Int32 columns, Array2D<Complex<A>> matrix)
        {
            int result = 0;
            Complex<A> zero = Complex<A>.Zero;
            Int32 i = 0;
            Int32 j = 0;

            // Quick test for the common case where one corner is non-zero.

            if (rows == 0)
            {
                // With no rows the result is zero.
                result = rows;
            }
            else if (matrix[rows - 1, 0] != zero || matrix[rows - 1, columns - 1] != zero)
            {
                // A nonzero entry in either corner of the last row proves that row is nonzero, so
                // the full scan is skipped.
                result = rows;
            }
            else
            {
                // Each column is scanned upward from the bottom, and i ends at the one-based row
                // of its last nonzero entry, or 0. Math.Max(i, 1) - 1 keeps the index valid when i
                // has reached 0, since the entry is read before i >= 1 is tested. For a column [x,
                // 0, y, 0, 0], i stops at 3.
                result = 0;
                for (j = 0; j < columns; j++)
                {
                    i = rows;
                    while (matrix[Math.Max(i, 1) - 1, j] == zero && i >= 1)
                    {
                        i = i - 1;
                    }

                    // The result is the largest such row over all columns.
                    result = Math.Max(result, i);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the one-based index of the last nonzero column of a complex matrix.
        /// </summary>
        /// <param name="rows">The number of rows of the matrix.</param>
        /// <param name="columns">The number of columns of the matrix.</param>
        /// <param name="matrix">The matrix.</param>
        /// <returns>The index of the last nonzero column, or zero if the matrix is zero.</returns>
        public static Int32 Ilazlc(Int32 rows, Int32 columns, Array2D<Complex<A>> matrix)
        {
            int answer = 0;
            Complex<A> zero = Complex<A>.Zero;
            Int32 i = 0;

            // Quick test for the common case where one corner is non-zero.

            if (columns == 0)
            {
                // answer is -1 here, so the method returns zero for a matrix with no columns.
                answer = columns - 1;
            }
            else if (matrix[0, columns - 1] != zero || matrix[rows - 1, columns - 1] != zero)
            {
                // A nonzero entry in the first or last row of the last column settles the answer
                // as columns.
                answer = columns - 1;
            }
            else
            {
                // Columns are scanned from the last one backward, and the first column with any
                // nonzero entry returns its one-based index. If every column is zero, the loop
                // leaves answer at -1 and the method returns 0.
                for (answer = columns - 1; answer >= 0; answer--)
                {
                    Array1D<Complex<A>> column = matrix.Column(answer);

                    for (i = 0; i < rows; i++)
                    {
                        if (column[i] != zero)
                        {
                            return answer + 1;
                        }
                    }
                }
            }

            return answer + 1;
        }
    }
}
