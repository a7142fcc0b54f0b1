/*
 * Computes, for complex matrices over the generic real type A, a norm of a matrix kept in one
 * triangle, the unblocked and single-block steps of a QR factorization with column pivoting, and
 * the unblocked and blocked products of a triangular factor with its conjugate transpose. The two
 * QR routines keep the same pair of norm arrays: partialNorms holds the current norms of the
 * unfactored parts of the columns, and exactNorms holds their values at the last exact
 * computation. Both arrays move with the pivots entries and the matrix columns on every swap. The
 * block step also builds an F matrix whose rows follow the column swaps, and it uses F to delay
 * the trailing update. ComplexTriangularProduct splits the triangle into diagonal blocks and calls
 * ComplexTriangularProductUnblocked on each one, or on the whole matrix when blocking is not used.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Returns the max-abs, one/infinity or Frobenius norm of the n-by-n matrix whose unstored
        /// triangle mirrors the stored one. It returns zero for n == 0 and for any other norm kind.
        /// For the one and infinity norms, work must have n entries.
        /// </summary>
        public static A ComplexSymmetricNorm(MatrixNorm norm, MatrixTriangle triangle, int n, Array2D<Complex<A>> matrix, Array1D<A> work)
        {
            A one = Operations<A>.One, zero = Operations<A>.Zero;
            int i = 0, j = 0;
            A absValue = Operations<A>.Zero, scale = Operations<A>.Zero, sum = Operations<A>.Zero, value = Operations<A>.Zero;
            int leadingDimension = matrix.LeadingDimension;
            if (n == 0)
            {
                value = zero;
            }
            else if (norm == MatrixNorm.MaximumNorm)
            {
                value = zero;
                if (triangle == MatrixTriangle.Upper)
                {
                    for (j = 0; j < n; j++)
                    {
                        var column = matrix.Column(j);
                        for (i = 0; i <= j; i++)
                        {
                            sum = Complex<A>.Abs(column[i]);
                            // The Disnan test lets a NaN entry become the result. After that,
                            // LessThan(NaN, x) is false, so the result stays NaN.
                            if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                            {
                                value = sum;
                            }
                        }
                    }
                }
                else
                {
                    for (j = 0; j < n; j++)
                    {
                        var column = matrix.Column(j);
                        for (i = j; i < n; i++)
                        {
                            sum = Complex<A>.Abs(column[i]);
                            if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                            {
                                value = sum;
                            }
                        }
                    }
                }
            }
            else if (norm == MatrixNorm.InfinityNorm || norm == MatrixNorm.OneNorm)
            {
                value = zero;
                if (triangle == MatrixTriangle.Upper)
                {
                    for (j = 0; j < n; j++)
                    {
                        var column = matrix.Column(j);
                        sum = zero;
                        for (i = 0; i < j; i++)
                        {
                            absValue = Complex<A>.Abs(column[i]);
                            sum = Operations<A>.Add(sum, absValue);
                            work[i] = Operations<A>.Add(work[i], absValue);
                        }
                        work[j] = Operations<A>.Add(sum, Complex<A>.Abs(matrix[j, j]));
                    }
                    for (i = 0; i < n; i++)
                    {
                        sum = work[i];
                        if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                        {
                            value = sum;
                        }
                    }
                }
                else
                {
                    // In the lower case, work[i] for i>j is added to before column i is reached,
                    // so work starts at zero. When column j comes up, work[j] already holds the
                    // mirrored entries of row j.
                    VectorOperations.SetValue(n, zero, work);
                    i = n;
                    for (j = 0; j < n; j++)
                    {
                        var column = matrix.Column(j);
                        sum = Operations<A>.Add(work[j], Complex<A>.Abs(matrix[j, j]));
                        for (i = j + 1; i < n; i++)
                        {
                            absValue = Complex<A>.Abs(column[i]);
                            sum = Operations<A>.Add(sum, absValue);
                            work[i] = Operations<A>.Add(work[i], absValue);
                        }
                        if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                        {
                            value = sum;
                        }
                    }
                }
            }
            else if (norm == MatrixNorm.FrobeniusNorm)
            {
                scale = zero;
                sum = one;
                if (triangle == MatrixTriangle.Upper)
                {
                    // Column j has j entries strictly above the diagonal, so column 0 is skipped.
                    for (j = 1; j < n; j++)
                    {
                        ManagedLapack<A>.Zlassq(j, matrix.Column(j), ref scale, ref sum);
                    }
                }
                else
                {
                    for (j = 0; j <= n - 2; j++)
                    {
                        ManagedLapack<A>.Zlassq(n - j - 1, matrix.ColumnFrom(j + 1, j), ref scale, ref sum);
                    }
                }
                // Each off-diagonal entry appears twice in the full matrix, so its sum of squares
                // is doubled. The stride leadingDimension+1 from (0,0) then walks only the
                // diagonal.
                sum = Operations<A>.Multiply(Operations<A>.FromInt32(2), sum);
                ManagedLapack<A>.Zlassq(n, matrix.VectorFrom(0, 0, leadingDimension + 1), ref scale, ref sum);
                value = Operations<A>.Multiply(scale, Operations<A>.Sqrt.Invoke(sum));
            }
            return value;
        }

        /// <summary>
        /// Factors the rows from offset down, one column at a time with column pivoting. It stores
        /// each reflector below the diagonal and its scalar in tau, and updates partialNorms and
        /// exactNorms for the columns still left.
        /// </summary>
        public static void ComplexPivotedQRUnblocked(int rowCount, int columnCount, int offset, Array2D<Complex<A>> matrix, Array1D<int> pivots, Array1D<Complex<A>> tau, Array1D<A> partialNorms, Array1D<A> exactNorms, Array1D<Complex<A>> work)
        {
            LinearAlgebraOperations<A> operations = CoreImplementations<A>.LinearAlgebra;
            A zero = Operations<A>.Zero, one = Operations<A>.One;
            Complex<A> complexOne = Complex<A>.One;
            int i = 0, swap = 0, j = 0, count = 0, row = 0, pivot = 0;
            A temp = Operations<A>.Zero, tolerance = Operations<A>.Zero;
            Complex<A> diagonal = Complex<A>.Zero;
            // count is the number of reflectors. For example, rowCount=5, offset=2 and
            // columnCount=4 give 3.
            count = Math.Min(rowCount - offset, columnCount);
            tolerance = Operations<A>.Sqrt.Invoke(ManagedLapack<A>.Dlamch("Epsilon"));
            for (i = 0; i < count; i++)
            {
                row = offset + i;
                // AbsoluteMaxIndex works on the slice starting at i, so i is added to get the
                // column index.
                pivot = i + operations.AbsoluteMaxIndex(columnCount - i, partialNorms.From(i));
                if (pivot != i)
                {
                    // Whole columns are swapped, including rows above offset. Column i's norms are
                    // only copied to pivot, not swapped, because they are not read after this
                    // step.
                    operations.Swap(rowCount, matrix.Column(pivot), matrix.Column(i));
                    swap = pivots[pivot];
                    pivots[pivot] = pivots[i];
                    pivots[i] = swap;
                    partialNorms[pivot] = partialNorms[i];
                    exactNorms[pivot] = exactNorms[i];
                }
                if (row + 1 < rowCount)
                {
                    int length = rowCount - row;
                    ref Complex<A> alpha = ref matrix.Values[matrix.GetIndex(row, i)];
                    ManagedLapack<A>.Zlarfg(length, ref alpha, matrix.ColumnFrom(row + 1, i), out tau.Values[tau.GetIndex(i)]);
                }
                else
                {
                    // On the last row the reflector has length 1. Here rowCount-1 equals row.
                    int length = 1;
                    ref Complex<A> alpha = ref matrix.Values[matrix.GetIndex(rowCount - 1, i)];
                    ManagedLapack<A>.Zlarfg(length, ref alpha, matrix.ColumnFrom(rowCount - 1, i), out tau.Values[tau.GetIndex(i)]);
                }
                if (i + 1 < columnCount)
                {
                    // The reflector's leading 1 is implicit, so the diagonal holds beta. It is set
                    // to 1 for Zlarf and then restored. Zlarf gets the conjugated tau so that the
                    // left update applies the conjugate transpose.
                    diagonal = matrix[row, i];
                    matrix[row, i] = complexOne;
                    ManagedLapack<A>.Zlarf(MatrixOperationSide.Left, rowCount - row, columnCount - i - 1, matrix.ColumnFrom(row, i), Complex<A>.Conjugate(tau[i]), matrix.From(row, i + 1), work.From(0));
                    matrix[row, i] = diagonal;
                }
                for (j = i + 1; j < columnCount; j++)
                {
                    // Downdating: removing row row from a column of norm p leaves
                    // p*sqrt(1-(|a|/p)^2). For p=5 and |a|=3, temp=0.64, and the norm becomes
                    // 5*0.8=4.
                    if (Operations<A>.NotEqualTo(partialNorms[j], zero))
                    {
                        temp = Operations<A>.Subtract(one, Math<A>.Pow(Operations<A>.Divide(Complex<A>.Abs(matrix[row, j]), partialNorms[j]), 2));
                        temp = Math<A>.Max(temp, zero);
                        // When temp times (partial/exact)^2 falls to the square root of machine
                        // epsilon or below, the downdated value has lost too many digits. The norm
                        // of the rows below row is then computed again and becomes the new exact
                        // norm.
                        if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(temp, Math<A>.Pow(Operations<A>.Divide(partialNorms[j], exactNorms[j]), 2)), tolerance))
                        {
                            if (row + 1 < rowCount)
                            {
                                partialNorms[j] = operations.TwoNorm(rowCount - row - 1, matrix.ColumnFrom(row + 1, j));
                                exactNorms[j] = partialNorms[j];
                            }
                            else
                            {
                                partialNorms[j] = zero;
                                exactNorms[j] = zero;
                            }
                        }
                        else
                        {
                            partialNorms[j] = Operations<A>.Multiply(partialNorms[j], Operations<A>.Sqrt.Invoke(temp));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Factors up to blockSize columns. Only column k and row row are updated at each step, and
        /// all other changes to the trailing matrix are kept in f. factoredColumns returns how many
        /// columns were done, and auxiliary needs at least blockSize-1 entries.
        /// </summary>
        public static void ComplexPivotedQRBlockStep(int rowCount, int columnCount, int offset, int blockSize, out int factoredColumns, Array2D<Complex<A>> matrix, Array1D<int> pivots, Array1D<Complex<A>> tau, Array1D<A> partialNorms, Array1D<A> exactNorms, Array1D<Complex<A>> auxiliary, Array2D<Complex<A>> f)
        {
            factoredColumns = 0;
            LinearAlgebraOperations<A> operations = CoreImplementations<A>.LinearAlgebra;
            A zero = Operations<A>.Zero, one = Operations<A>.One;
            Complex<A> complexZero = Complex<A>.Zero, complexOne = Complex<A>.One;
            int swap = 0, j = 0, k = 0, lastRow = 0, lastUpdated = 0, pivot = 0, row = 0;
            A temp = Operations<A>.Zero;
            A tolerance = Operations<A>.Zero;
            Complex<A> diagonal = Complex<A>.Zero;
            lastRow = Math.Min(rowCount, columnCount + offset);
            // lastUpdated is the head of a list of columns whose norms must be recomputed; -1
            // means empty. Each flagged column j stores the previous head + 1 in exactNorms[j], so
            // 0 marks the end.
            lastUpdated = -1;
            k = -1;
            tolerance = Operations<A>.Sqrt.Invoke(ManagedLapack<A>.Dlamch("Epsilon"));
            // The loop stops after blockSize columns, or as soon as any column is flagged. A
            // flagged norm needs the fully updated trailing rows, which exist only after the block
            // update.
            for (;;)
            {
                if (!(k + 1 < blockSize))
                {
                    break;
                }
                if (!(lastUpdated + 1 == 0))
                {
                    break;
                }
                k++;
                row = offset + k;
                pivot = k + operations.AbsoluteMaxIndex(columnCount - k, partialNorms.From(k));
                if (pivot != k)
                {
                    operations.Swap(rowCount, matrix.Column(pivot), matrix.Column(k));
                    // Each row of F goes with its matrix column. Only its first k entries have
                    // been filled so far.
                    operations.Swap(k, f.Row(pivot), f.Row(k));
                    swap = pivots[pivot];
                    pivots[pivot] = pivots[k];
                    pivots[k] = swap;
                    partialNorms[pivot] = partialNorms[k];
                    exactNorms[pivot] = exactNorms[k];
                }
                // Applies the earlier k reflectors to column k: A(row:,k) -=
                // A(row:,0:k)*conj(F(k,0:k)). Row k of F is conjugated for the non-transposed
                // product and then restored, because F is read again later.
                if (k + 1 > 1)
                {
                    for (j = 0; j < k; j++)
                    {
                        f[k, j] = Complex<A>.Conjugate(f[k, j]);
                    }
                    operations.MultiplyAndAddInPlace(TransposeOperation.None, rowCount - row, k, Operations<Complex<A>>.Negate(complexOne), matrix.From(row, 0), f.Row(k), complexOne, matrix.ColumnFrom(row, k));
                    for (j = 0; j < k; j++)
                    {
                        f[k, j] = Complex<A>.Conjugate(f[k, j]);
                    }
                }
                if (row + 1 < rowCount)
                {
                    int length = rowCount - row;
                    ref Complex<A> alpha = ref matrix.Values[matrix.GetIndex(row, k)];
                    ManagedLapack<A>.Zlarfg(length, ref alpha, matrix.ColumnFrom(row + 1, k), out tau.Values[tau.GetIndex(k)]);
                }
                else
                {
                    int length = 1;
                    ref Complex<A> alpha = ref matrix.Values[matrix.GetIndex(row, k)];
                    ManagedLapack<A>.Zlarfg(length, ref alpha, matrix.ColumnFrom(row, k), out tau.Values[tau.GetIndex(k)]);
                }
                diagonal = matrix[row, k];
                matrix[row, k] = complexOne;
                if (k + 1 < columnCount)
                {
                    // F(k+1:,k) = tau[k] * A(row:,k+1:)^H * v, where v is column k with its
                    // leading 1 in place.
                    operations.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, rowCount - row, columnCount - k - 1, tau[k], matrix.From(row, k + 1), matrix.ColumnFrom(row, k), complexZero, f.ColumnFrom(k + 1, k));
                }
                // Entries 0..k of column k are zeroed, so those rows get only the correction term
                // below.
                VectorOperations.SetValue(k + 1, complexZero, f.Column(k));
                j = k + 1;
                if (k + 1 > 1)
                {
                    // The correction for the earlier reflectors is auxiliary =
                    // -tau[k]*A(row:,0:k)^H*v, which is then added to F(:,k) through F(:,0:k).
                    operations.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, rowCount - row, k, Operations<Complex<A>>.Negate(tau[k]), matrix.From(row, 0), matrix.ColumnFrom(row, k), complexZero, auxiliary.From(0));
                    operations.MultiplyAndAddInPlace(TransposeOperation.None, columnCount, k, complexOne, f.From(0, 0), auxiliary.From(0), complexOne, f.Column(k));
                }
                if (k + 1 < columnCount)
                {
                    // Only row row of the trailing columns is brought up to date now, because
                    // downdating needs its new values. The other rows wait for the block update.
                    operations.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, 1, columnCount - k - 1, k + 1, Operations<Complex<A>>.Negate(complexOne), matrix.From(row, 0), f.From(k + 1, 0), complexOne, matrix.From(row, k + 1));
                }
                if (row + 1 < lastRow)
                {
                    for (j = k + 1; j < columnCount; j++)
                    {
                        if (Operations<A>.NotEqualTo(partialNorms[j], zero))
                        {
                            temp = Operations<A>.Divide(Complex<A>.Abs(matrix[row, j]), partialNorms[j]);
                            // (1+t)(1-t) equals 1-t^2 but loses fewer digits when t is near 1.
                            temp = Math<A>.Max(zero, Operations<A>.Multiply(Operations<A>.Add(one, temp), Operations<A>.Subtract(one, temp)));
                            if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(temp, Math<A>.Pow(Operations<A>.Divide(partialNorms[j], exactNorms[j]), 2)), tolerance))
                            {
                                // Pushes j onto the list instead of recomputing its norm, since
                                // the rows below row are not updated yet.
                                exactNorms[j] = Operations<A>.FromInt32(lastUpdated + 1);
                                lastUpdated = j;
                            }
                            else
                            {
                                partialNorms[j] = Operations<A>.Multiply(partialNorms[j], Operations<A>.Sqrt.Invoke(temp));
                            }
                        }
                    }
                }
                matrix[row, k] = diagonal;
            }
            // row becomes the last row factored in this block.
            factoredColumns = k + 1;
            row = offset + factoredColumns - 1;
            // The delayed update is A(row+1:,fc:) -= A(row+1:,0:fc)*F(fc:,0:fc)^H. It is skipped
            // when no columns or rows are left.
            if (factoredColumns < Math.Min(columnCount, rowCount - offset))
            {
                operations.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, rowCount - row - 1, columnCount - factoredColumns, factoredColumns, Operations<Complex<A>>.Negate(complexOne), matrix.From(row + 1, 0), f.From(factoredColumns, 0), complexOne, matrix.From(row + 1, factoredColumns));
            }
            // Walks the list. If columns 4 and then 7 were flagged, exactNorms[4]=0 and
            // exactNorms[7]=5 with head 7. Column 7 is recomputed and the head moves to 4; column
            // 4 is recomputed and the head becomes -1.
            for (;;)
            {
                if (lastUpdated + 1 <= 0)
                {
                    break;
                }
                swap = Fortran.Nint<A>(exactNorms[lastUpdated]);
                partialNorms[lastUpdated] = operations.TwoNorm(rowCount - row - 1, matrix.ColumnFrom(row + 1, lastUpdated));
                exactNorms[lastUpdated] = partialNorms[lastUpdated];
                lastUpdated = swap - 1;
            }
        }

        /// <summary>
        /// Overwrites the chosen triangle with U*U^H or L^H*L, one row or column at a time. An
        /// invalid triangle, a negative n or a too-small leading dimension sets info to -1, -2 or
        /// -4, reports the error and returns.
        /// </summary>
        public static void ComplexTriangularProductUnblocked(MatrixTriangle triangle, int n, Array2D<Complex<A>> matrix, out int info)
        {
            info = 0;
            var operations = CoreImplementations<A>.LinearAlgebra;
            Complex<A> complexOne = Complex<A>.One;
            bool upper = false;
            int i = 0;
            A diagonal = Operations<A>.Zero;
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            upper = triangle == MatrixTriangle.Upper;
            if (!upper && triangle != MatrixTriangle.Lower)
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, n))
            {
                info = -4;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZLAUU2", -info);
                return;
            }
            if (n == 0)
            {
                return;
            }
            // Column i is built from columns i+1 and beyond, which have not been overwritten yet
            // because they are processed later.
            if (upper)
            {
                for (i = 0; i < n; i++)
                {
                    // Only the real part of the diagonal is used.
                    diagonal = matrix[i, i].Re;
                    if (i + 1 < n)
                    {
                        // The new diagonal is d^2 plus the squared norm of row i to the right of
                        // the diagonal.
                        matrix[i, i] = new Complex<A>(Operations<A>.Add(Operations<A>.Multiply(diagonal, diagonal), operations.ConjugateDotProduct(n - i - 1, matrix.RowFrom(i, i + 1), matrix.RowFrom(i, i + 1)).Re));
                        // With the row conjugated, the product gives A(0:i,i) = d*A(0:i,i) +
                        // A(0:i,i+1:)*conj(row). The row is conjugated back afterwards.
                        ManagedLapack<A>.Zlacgv(n - i - 1, matrix.RowFrom(i, i + 1));
                        operations.MultiplyAndAddInPlace(TransposeOperation.None, i, n - i - 1, complexOne, matrix.From(0, i + 1), matrix.RowFrom(i, i + 1), new Complex<A>(diagonal), matrix.Column(i));
                        ManagedLapack<A>.Zlacgv(n - i - 1, matrix.RowFrom(i, i + 1));
                    }
                    else
                    {
                        // The last column has nothing to its right, so its i+1 entries, diagonal
                        // included, are just scaled by d.
                        operations.MultiplyInPlace(i + 1, diagonal, matrix.Column(i));
                    }
                }
            }
            else
            {
                for (i = 0; i < n; i++)
                {
                    diagonal = matrix[i, i].Re;
                    if (i + 1 < n)
                    {
                        matrix[i, i] = new Complex<A>(Operations<A>.Add(Operations<A>.Multiply(diagonal, diagonal), operations.ConjugateDotProduct(n - i - 1, matrix.ColumnFrom(i + 1, i), matrix.ColumnFrom(i + 1, i)).Re));
                        // The conjugate-transpose product yields the conjugate of the wanted row.
                        // Conjugating the i entries left of the diagonal before and after the
                        // product leaves row i holding d*row + L(i+1:,0:i)^T*conj(L(i+1:,i)).
                        ManagedLapack<A>.Zlacgv(i, matrix.Row(i));
                        operations.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, n - i - 1, i, complexOne, matrix.From(i + 1, 0), matrix.ColumnFrom(i + 1, i), new Complex<A>(diagonal), matrix.Row(i));
                        ManagedLapack<A>.Zlacgv(i, matrix.Row(i));
                    }
                    else
                    {
                        operations.MultiplyInPlace(i + 1, diagonal, matrix.Row(i));
                    }
                }
            }
        }

        /// <summary>
        /// Blocked version of ComplexTriangularProductUnblocked, with the same argument checks and
        /// error codes.
        /// </summary>
        public static void ComplexTriangularProduct(MatrixTriangle triangle, int n, Array2D<Complex<A>> matrix, out int info)
        {
            info = 0;
            var operations = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            Complex<A> complexOne = Complex<A>.One;
            bool upper = false;
            int i = 0, size = 0, blockSize = 0, leadingDimension = matrix.LeadingDimension;
            info = 0;
            upper = triangle == MatrixTriangle.Upper;
            if (!upper && triangle != MatrixTriangle.Lower)
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, n))
            {
                info = -4;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZLAUUM", -info);
                return;
            }
            if (n == 0)
            {
                return;
            }
            // The block size comes from Ilaenv. A size of 1 or less, or one covering all of n,
            // goes straight to the unblocked routine.
            blockSize = ManagedLapack<A>.Ilaenv(1, "ZLAUUM", ManagedLapack.Encode(triangle).ToString(), n, -1, -1, -1);
            if (blockSize <= 1 || blockSize >= n)
            {
                ManagedLapack<A>.ComplexTriangularProductUnblocked(triangle, n, matrix, out info);
                return;
            }
            if (upper)
            {
                // Here blockSize is always greater than 1, so i steps 0, blockSize, 2*blockSize,
                // and so on.
                for (i = 0; blockSize > 0 ? i <= n - 1 : i >= n - 1; i += blockSize)
                {
                    size = Math.Min(blockSize, n - i);
                    // Multiplies the block column above the diagonal block by U_ii^H. This must
                    // run before the next line overwrites U_ii.
                    operations.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.ConjugateTranspose, MatrixDiagonal.NonUnitDiagonal, i, size, complexOne, matrix.From(i, i), matrix.From(0, i));
                    ManagedLapack<A>.ComplexTriangularProductUnblocked(MatrixTriangle.Upper, size, matrix.From(i, i), out info);
                    if (i + size < n)
                    {
                        // Adds the part coming from columns right of the block, which are still
                        // unchanged because they are processed later.
                        operations.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, i, size, n - i - size, complexOne, matrix.From(0, i + size), matrix.From(i, i + size), complexOne, matrix.From(0, i));
                        // The rank update writes only the upper triangle of the diagonal block.
                        operations.HermitianRankUpdate(MatrixTriangle.Upper, TransposeOperation.None, size, n - i - size, one, matrix.From(i, i + size), one, matrix.From(i, i));
                    }
                }
            }
            else
            {
                for (i = 0; blockSize > 0 ? i <= n - 1 : i >= n - 1; i += blockSize)
                {
                    size = Math.Min(blockSize, n - i);
                    // This is the mirror of the upper case for L^H*L: the block row left of the
                    // diagonal block is multiplied by L_ii^H first, and the rows below add their
                    // contribution afterwards.
                    operations.TriangularMultiplyInPlace(MatrixOperationSide.Left, MatrixTriangle.Lower, TransposeOperation.ConjugateTranspose, MatrixDiagonal.NonUnitDiagonal, size, i, complexOne, matrix.From(i, i), matrix.From(i, 0));
                    ManagedLapack<A>.ComplexTriangularProductUnblocked(MatrixTriangle.Lower, size, matrix.From(i, i), out info);
                    if (i + size < n)
                    {
                        operations.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.None, size, i, n - i - size, complexOne, matrix.From(i + size, i), matrix.From(i + size, 0), complexOne, matrix.From(i, 0));
                        operations.HermitianRankUpdate(MatrixTriangle.Lower, TransposeOperation.ConjugateTranspose, size, n - i - size, one, matrix.From(i + size, i), one, matrix.From(i, i));
                    }
                }
            }
        }
    }
}
