/*
 * Applies a complex block reflector, built from r elementary reflectors, to an l by m matrix B in
 * place, using Work as scratch. The branch is picked by direction, storage order and side, and
 * each of the eight branches takes the same five steps. It copies the r rows or columns of B that
 * meet the reflectors' triangular block into Work, conjugate-transposed on the left. It multiplies
 * Work by that unit triangle of U, adds the product with the dense part of U, and multiplies by
 * the triangular factor V. It then subtracts the result from both parts of B. U and V are only
 * read, and Work must hold at least m by r entries for the left side and l by r for the right.
 */
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using Extreme.Collections;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        // Applies a block of r reflectors stored in U, with triangular factor V,
        // to the l by m matrix B from the left or the right.
        public static void Zlarfb(MatrixOperationSide side,
            TransposeOperation transposeOp,
            char storeOrder,
            char direction,  // 'C' for columns, 'R' for rows
            int l, int m, int r,
            Array2D<Complex<A>> U,
            Array2D<Complex<A>> V,
            Array2D<Complex<A>> B,
            Array2D<Complex<A>> Work)
        {
            // Get the linear algebra sub system
            LinearAlgebraOperations<A> algebra = CoreImplementations<A>.LinearAlgebra;

            // Initialize some parameters
            Complex<A> one = Complex<A>.One;
            // j and k are reused as loop indices in every branch: k walks the r reflectors and j
            // walks the rows or columns of B that they touch.
            int j = 0, k = 0;
            int ldu = U.LeadingDimension;
            int ldv = V.LeadingDimension;
            int lda = B.LeadingDimension;
            int ldw = Work.LeadingDimension;

            // Cover the case of no work to be done
            if (l <= 0 || m <= 0)
                return;

            // Define the orientation of the transposition in the
            // left sub problem
            TransposeOperation leftOrientation = TransposeOperation.None;
            // On the left, Work holds the conjugate transpose of a block of B, and the final step
            // subtracts Work', so multiplying Work by V' here turns into V after that last
            // conjugate transpose. The requested orientation is therefore flipped: None becomes
            // ConjugateTranspose, and any other value, including plain Transpose, becomes None.
            // The right-side branches pass transposeOp unchanged because their Work is never
            // conjugate-transposed.
            if (transposeOp == TransposeOperation.None)
                leftOrientation = TransposeOperation.ConjugateTranspose;
            else
                leftOrientation = TransposeOperation.None;

            // Apply the transform to each case of side, storage order and direction
            if (direction == 'C') // Columns
            {
                // Any storeOrder other than 'F' takes the backward branch, while a direction other
                // than 'C' or 'R' leaves B untouched. In column storage each reflector is a column
                // of U, so U has l rows for the left side and m rows for the right.
                if (storeOrder == 'F') // Forward
                {
                    // On the left the reflectors act on the l rows of B: the first r rows meet the
                    // unit lower triangle U1 at the top of U, and rows r to l-1 meet the dense
                    // block U2. A side other than Left or Right changes nothing.
                    if (side == MatrixOperationSide.Left)
                    {
                        // Work = B(1:r,:)'
                        for (k = 0; k < r; k++)
                        {
                            // Row k of B is copied into column k of Work and then conjugated, so
                            // after the loop Work is the m by r conjugate transpose of the first r
                            // rows of B.
                            algebra.Copy(m, B.Row(k), Work.Column(k));
                            // The conjugation is done on the copy, so B is still unchanged when
                            // the dense rows of B are read into Work below, before the product
                            // with U2 overwrites them.
                            ManagedLapack<A>.Zlacgv(m, Work.Column(k));
                        }

                        // Work = Work * tril(U1)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, m, r, one, U, Work);

                        // Work = Work + B2' * U2
                        if (l > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.None, m, r, l - r, one,
                                B.From(r, 0), U.From(r, 0), one, Work);

                        // Work = Work * triu(V)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, leftOrientation, MatrixDiagonal.NonUnitDiagonal, m, r, one, V, Work);

                        // B2 = B2 - U2 * Work'
                        if (l > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, l - r, m, r,
                                Operations<Complex<A>>.Negate(one), U.From(r, 0), Work, one, B.From(r, 0));

                        // Work = Work * tril(U1)'
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.ConjugateTranspose, MatrixDiagonal.UnitDiagonal, m, r, one, U, Work);

                        // B1 = B1 - Work'
                        for (k = 0; k < r; k++)
                        {
                            // Work is m by r, so entry (j, k) is conjugated and lands at row k,
                            // column j of B; with r = 2 and m = 3, Work[2, 1] updates B[1, 2].
                            // This loop finishes the top r rows, using Work as reshaped by the
                            // multiply with U1'.
                            for (j = 0; j < m; j++)
                                B[k, j] = Operations<Complex<A>>.Subtract(B[k, j], Complex<A>.Conjugate(Work[j, k]));
                        }
                    }
                    else if (side == MatrixOperationSide.Right)
                    {
                        // Work = B(:,1:r)
                        for (k = 0; k < r; k++)
                            algebra.Copy(l, B.Column(k), Work.Column(k));

                        // Work = Work * tril(U1)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, l, r, one, U, Work);

                        // Work = Work + B2 * U2
                        if (m > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, l, r, m - r, one,
                                B.From(0, r), U.From(r, 0), one, Work);

                        // Work = Work * triu(V)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, transposeOp, MatrixDiagonal.NonUnitDiagonal, l, r, one, V, Work);

                        // B2 = B2 - Work * U2'
                        if (m > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, l, m - r, r,
                                Operations<Complex<A>>.Negate(one), Work, U.From(r, 0), one, B.From(0, r));

                        // Work = Work * tril(U1)'
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.ConjugateTranspose, MatrixDiagonal.UnitDiagonal, l, r, one, U, Work);

                        // B1 = B1 - Work
                        for (k = 0; k < r; k++)
                        {
                            // On the right no conjugation is needed: Work is l by r with the same
                            // layout as the first r columns of B, so Work[j, k] is subtracted
                            // straight from B[j, k].
                            for (j = 0; j < l; j++)
                                B[j, k] = Operations<Complex<A>>.Subtract(B[j, k], Work[j, k]);
                        }
                    }
                }
                else  // Backwards
                {
                    // Backward column storage puts the unit triangle at the bottom of U: it is
                    // upper triangular and starts at row l - r, while rows 0 to l - r - 1 form the
                    // dense part. Indices such as l - r + k need r no larger than l; with l = 5
                    // and r = 2, rows 3 and 4 of B go to Work and U.From(3, 0) supplies the 2 by 2
                    // triangle.
                    if (side == MatrixOperationSide.Left)
                    {
                        // Work = B(l-r+1:l,:)'
                        for (k = 0; k < r; k++)
                        {
                            // The dense block of B is now the top of B, starting at row 0, which
                            // is why the later products pass B and U with no offset but with l - r
                            // as the inner or row count.
                            algebra.Copy(m, B.Row(l - r + k), Work.Column(k));
                            ManagedLapack<A>.Zlacgv(m, Work.Column(k));
                        }

                        // Work = Work * triu(U2)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, m, r, one, U.From(l - r, 0), Work);

                        // Work = Work + B' * U
                        if (l > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.None, m, r, l - r, one,
                                B, U, one, Work);

                        // Work = Work * tril(V)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, leftOrientation, MatrixDiagonal.NonUnitDiagonal, m, r, one, V, Work);

                        // B = B - U * Work'
                        if (l > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, l - r, m, r,
                                Operations<Complex<A>>.Negate(one), U, Work, one, B);

                        // Work = Work * triu(U2)'
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.ConjugateTranspose, MatrixDiagonal.UnitDiagonal, m, r, one, U.From(l - r, 0), Work);

                        // B(l-r+1:l,:) = B(l-r+1:l,:) - Work'
                        for (k = 0; k < r; k++)
                        {
                            // Only the bottom r rows are written here; the rows above them were
                            // updated by the product with U, so each row of B is changed once.
                            // With l = 5 and r = 2, k = 1 writes row 4.
                            for (j = 0; j < m; j++)
                                B[l - r + k, j] = Operations<Complex<A>>.Subtract(B[l - r + k, j],
                                    Complex<A>.Conjugate(Work[j, k]));
                        }
                    }
                    else if (side == MatrixOperationSide.Right)
                    {
                        // Work = B(:,m-r+1:m)
                        for (k = 0; k < r; k++)
                            algebra.Copy(l, B.Column(m - r + k), Work.Column(k));

                        // Work = Work * triu(U2)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, l, r, one, U.From(m - r, 0), Work);

                        // Work = Work + B * U
                        if (m > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, l, r, m - r, one,
                                B, U, one, Work);

                        // Work = Work * tril(V)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, transposeOp, MatrixDiagonal.NonUnitDiagonal, l, r, one, V, Work);

                        // B = B - Work * U'
                        if (m > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, l, m - r, r,
                                Operations<Complex<A>>.Negate(one), Work, U, one, B);

                        // Work = Work * triu(U2)'
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.ConjugateTranspose, MatrixDiagonal.UnitDiagonal, l, r, one, U.From(m - r, 0), Work);

                        // B(:,m-r+1:m) = B(:,m-r+1:m) - Work
                        for (k = 0; k < r; k++)
                        {
                            // Mirrors the left case: columns m - r to m - 1 of B were copied to
                            // Work and the triangle starts at row m - r of U. With m = 6 and r =
                            // 2, columns 4 and 5 are updated here, while columns 0 to 3 were
                            // updated by the product Work * U'.
                            for (j = 0; j < l; j++)
                                B[j, m - r + k] = Operations<Complex<A>>.Subtract(B[j, m - r + k], Work[j, k]);
                        }
                    }
                }
            }
            else if (direction == 'R') // Rows
            {
                // In row storage each reflector is a row of U, so the triangles swap roles:
                // forward storage keeps a unit upper triangle in the first r columns and the dense
                // part in columns r onward, reached through U.From(0, r). Each product uses U
                // conjugate-transposed where column storage used it plainly, and plainly where
                // column storage conjugate-transposed it.
                if (storeOrder == 'F') // Forward
                {
                    // The left case still builds Work as the conjugate transpose of the first r
                    // rows of B and still uses leftOrientation for V; only the way U is read
                    // changes.
                    if (side == MatrixOperationSide.Left)
                    {
                        // Work = B(1:r,:)'
                        for (k = 0; k < r; k++)
                        {
                            algebra.Copy(m, B.Row(k), Work.Column(k));
                            ManagedLapack<A>.Zlacgv(m, Work.Column(k));
                        }

                        // Work = Work * triu(U1)'
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.ConjugateTranspose, MatrixDiagonal.UnitDiagonal, m, r, one, U, Work);

                        // Work = Work + B2' * U2'
                        if (l > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.ConjugateTranspose, m, r, l - r, one,
                                B.From(r, 0), U.From(0, r), one, Work);

                        // Work = Work * triu(V)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, leftOrientation, MatrixDiagonal.NonUnitDiagonal, m, r, one, V, Work);

                        // B2 = B2 - U2' * Work'
                        if (l > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.ConjugateTranspose, l - r, m, r,
                                Operations<Complex<A>>.Negate(one), U.From(0, r), Work, one, B.From(r, 0));

                        // Work = Work * triu(U1)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, m, r, one, U, Work);

                        // B1 = B1 - Work'
                        for (k = 0; k < r; k++)
                        {
                            // When l equals r there is no dense block, so both guarded products
                            // are skipped and this loop alone writes B.
                            for (j = 0; j < m; j++)
                                B[k, j] = Operations<Complex<A>>.Subtract(B[k, j], Complex<A>.Conjugate(Work[j, k]));
                        }
                    }
                    else if (side == MatrixOperationSide.Right)
                    {
                        // Work = B(:,1:r)
                        for (k = 0; k < r; k++)
                            algebra.Copy(l, B.Column(k), Work.Column(k));

                        // Work = Work * triu(U1)'
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.ConjugateTranspose, MatrixDiagonal.UnitDiagonal, l, r, one, U, Work);

                        // Work = Work + B2 * U2'
                        if (m > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, l, r, m - r, one,
                                B.From(0, r), U.From(0, r), one, Work);

                        // Work = Work * triu(V)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, transposeOp, MatrixDiagonal.NonUnitDiagonal, l, r, one, V, Work);

                        // B2 = B2 - Work * U2
                        if (m > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, l, m - r, r,
                                Operations<Complex<A>>.Negate(one), Work, U.From(0, r), one, B.From(0, r));

                        // Work = Work * triu(U1)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, l, r, one, U, Work);

                        // B1 = B1 - Work
                        for (k = 0; k < r; k++)
                        {
                            // When m equals r the guarded products are skipped, and before this
                            // subtraction Work has been multiplied only by the triangle of U, by
                            // V, and by the triangle again.
                            for (j = 0; j < l; j++)
                                B[j, k] = Operations<Complex<A>>.Subtract(B[j, k], Work[j, k]);
                        }
                    }
                }
                else  // Backwards
                {
                    // Backward row storage places a unit lower triangle in the last r columns of
                    // U, starting at column l - r, with the dense part in columns 0 to l - r - 1;
                    // U.From(0, l - r) selects the triangle.
                    if (side == MatrixOperationSide.Left)
                    {
                        // Work = B(l-r+1:l,:)'
                        for (k = 0; k < r; k++)
                        {
                            // Rows l - r to l - 1 of B are copied and conjugated; they match the
                            // columns of U that hold the triangle.
                            algebra.Copy(m, B.Row(l - r + k), Work.Column(k));
                            ManagedLapack<A>.Zlacgv(m, Work.Column(k));
                        }

                        // Work = Work * tril(U2)'
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.ConjugateTranspose, MatrixDiagonal.UnitDiagonal, m, r, one, U.From(0, l - r), Work);

                        // Work = Work + B' * U'
                        if (l > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.ConjugateTranspose, m, r, l - r, one,
                                B, U, one, Work);

                        // Work = Work * tril(V)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, leftOrientation, MatrixDiagonal.NonUnitDiagonal, m, r, one, V, Work);

                        // B = B - U' * Work'
                        if (l > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.ConjugateTranspose, l - r, m, r,
                                Operations<Complex<A>>.Negate(one), U, Work, one, B);

                        // Work = Work * tril(U2)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, m, r, one, U.From(0, l - r), Work);

                        // B(l-r+1:l,:) = B(l-r+1:l,:) - Work'
                        for (k = 0; k < r; k++)
                        {
                            // As in the backward column case, only the last r rows are written
                            // here; the top l - r rows were changed by the product U' * Work'.
                            for (j = 0; j < m; j++)
                                B[l - r + k, j] = Operations<Complex<A>>.Subtract(B[l - r + k, j],
                                    Complex<A>.Conjugate(Work[j, k]));
                        }
                    }
                    else if (side == MatrixOperationSide.Right)
                    {
                        // Work = B(:,m-r+1:m)
                        for (k = 0; k < r; k++)
                            algebra.Copy(l, B.Column(m - r + k), Work.Column(k));

                        // Work = Work * tril(U2)'
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.ConjugateTranspose, MatrixDiagonal.UnitDiagonal, l, r, one, U.From(0, m - r), Work);

                        // Work = Work + B * U'
                        if (m > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, l, r, m - r, one,
                                B, U, one, Work);

                        // Work = Work * tril(V)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, transposeOp, MatrixDiagonal.NonUnitDiagonal, l, r, one, V, Work);

                        // B = B - Work * U
                        if (m > r)
                            algebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, l, m - r, r,
                                Operations<Complex<A>>.Negate(one), Work, U, one, B);

                        // Work = Work * tril(U2)
                        algebra.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, l, r, one, U.From(0, m - r), Work);

                        // B(:,m-r+1:m) = B(:,m-r+1:m) - Work
                        for (k = 0; k < r; k++)
                        {
                            // Writes the last r columns for the right side in row storage; columns
                            // 0 to m - r - 1 were updated by the product Work * U, whose U block
                            // is the dense part to the left of the triangle.
                            for (j = 0; j < l; j++)
                                B[j, m - r + k] = Operations<Complex<A>>.Subtract(B[j, m - r + k], Work[j, k]);
                        }
                    }
                }
            }
        }
    }
}
