using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using System;

namespace Extreme
{
    partial class ManagedLapack<A>
    {
        /// <summary>
        /// Computes an LU factorization of a complex m-by-n band matrix.
        /// </summary>
        public static void Zgbtrf(Int32 m, Int32 n, Int32 kl, Int32 ku, Array2D<Complex<A>> ab,
            Array1D<Int32> ipiv, out Int32 info)
        {
            info = 0;
            var ops = CoreImplementations<A>.LinearAlgebra;

            var one = Complex<A>.One;
            var zero = Complex<A>.Zero;
            Int32 i = 0, i2 = 0, i3 = 0, ii = 0, ip = 0, j = 0, j2 = 0, j3 = 0, jb = 0, jj = 0, jm = 0,
                jp = 0, ju = 0, k2 = 0, km = 0, kv = 0, nb = 0, nw = 0;
            var temp = Complex<A>.Zero;

            // The 65-by-64 workspaces bound the block size, which is why nb is capped at 64 below.
            var work13 = new Array2D<Complex<A>>(65, 64);
            var work31 = new Array2D<Complex<A>>(65, 64);
            var ldab = ab.LeadingDimension;

            // Zero-based row of the diagonal is kv + 1 = ku + kl, which leaves kl rows above the
            // ku superdiagonals for pivoting fill-in. For example, ku = 2 and kl = 1 give kv = 2,
            // so the diagonal sits in row 3 and ldab must be at least 5.
            kv = ku + kl - 1;

            // Test the input parameters.

            info = 0;
            if (m < 0)
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (kl < 0)
            {
                info = -3;
            }
            else if (ku < 0)
            {
                info = -4;
            }
            else if (ldab < kl + kv + 2)
            {
                // kl + kv + 2 equals 2*kl + ku + 1, the same minimum leading dimension that Zgbtrs
                // checks. The extra kl rows hold the U entries that row swaps push above the
                // original band.
                info = -6;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZGBTRF", -(info));
                return;
            }

            // Quick return if possible

            if ((m == 0) || (n == 0))
            {
                return;
            }

            // Determine the block size for this environment

            nb = ManagedLapack<A>.Ilaenv(1, "ZGBTRF", " ", m, n, kl, ku);

            // The block size must not exceed the limit set by the size of the local arrays WORK13 and
            // WORK31


            nb = Math.Min(nb, 64);
            // The blocked path needs at least two columns per block and a block no wider than kl,
            // because A31 and A13 are triangles of order nb inside the kl-row band tail.
            if ((nb <= 1) || (nb > kl))
            {
                // The unblocked code should be used

                ManagedLapack<A>.Zgbtf2(m, n, kl, ku, ab, ipiv, out info);
                return;
            }

            // The block algorithm should be used

            // Zero the superdiagonal elements of the work array WORK13 and the subdiagonal elements
            // of the work array WORK31
            j = 0;

            for (; j < nb; j++)
            {
                var work13Column = work13.Column(j);
                // Entries above the diagonal of work13 must be zero because the copy loops only
                // write the lower triangle.
                VectorOperations.SetValue(j, zero, work13Column);
                i = j;
            }
            j = 0;
            for (; j < nb; j++)
            {
                var work31Column = work31.Column(j);
                // Entries below the diagonal of work31 must be zero because the dense multiply
                // with work31 reads the whole nb-by-nb array.
                VectorOperations.SetValue(nb - j - 1, zero, work31Column.From(j + 1));
                i = nb;
            }

            // Set fill-in elements in columns KU+2 to KV to zero
            j = ku + 1;
            while (j < Math.Min(kv + 1, n))
            {
                var abColumn = ab.Column(j);
                // Columns ku+1 through kv can receive fill-in rows above the original band. Those
                // rows must start at zero before elimination reaches them.
                VectorOperations.SetValue(kl - (kv - j) - 1, zero, abColumn.From(kv - j + 1));
                i = kl;
                j = j + 1;
            }

            // Gaussian elimination with partial pivoting

            // JU is the index of the last column affected by the current stage of the factorization

            ju = 1;

            j = 0;
            // nb is always greater than 1 on this path, so only the j <= min(m,n)-1 branch
            // applies.
            while (nb > 0 ? j <= Math.Min(m, n) - 1 : j >= Math.Min(m, n) - 1)
            {
                // Compute the LU factorization of the current block
                var blockColumn = ab.Column(j);
                // The last block may be narrower than nb when min(m, n) is not a multiple of nb.
                jb = Math.Min(nb, Math.Min(m, n) - j);

                // i2 is the number of rows of A22 below the block and still inside the band.
                i2 = Math.Min(kl - jb, m - j - jb);
                // i3 is the number of rows of A31, at most jb. It is negative or zero near the
                // bottom of the matrix, which skips the A31 work.
                i3 = Math.Min(jb, m - j - kl);

                jj = j;
                for (; jj < j + jb; jj++)
                {

                    // Set fill-in elements in column JJ+KV to zero

                    if (jj + kv + 2 <= n)
                    {
                        // Column jj+kv+1 enters the band at this step, so its fill-in rows are
                        // cleared just before swaps can write into them.
                        VectorOperations.SetValue(kl, zero, ab.Column(jj + kv + 1));
                        i = kl;
                    }

                    // Find pivot and test for singularity. KM is the number of subdiagonal elements in
                    // the current column
                    km = Math.Min(kl, m - jj - 1);
                    // jp is a 1-based offset from the diagonal within the km + 1 candidate
                    // entries, so jp == 1 picks the diagonal itself.
                    jp = ops.AbsoluteMaxIndex(km + 1, ab.ColumnFrom(kv + 1, jj)) + 1;
                    // The pivot is stored 1-based and relative to block start j. For example, jj =
                    // j + 1 and jp = 3 store 4. Adding j at the end of the block makes it the
                    // 1-based global row, which is jj + jp.
                    ipiv[jj] = jp + jj - j;

                    // An exactly zero pivot does not stop the factorization. Its column gets no
                    // multipliers or update, and only the first such column, counted 1-based, is
                    // recorded in info.
                    if (ab[kv + jp, jj] != zero)
                    {

                        // JU is the index of the last column affected by the pivot swap

                        ju = Math.Max(ju, Math.Min(jj + ku + jp, n));

                        // Interchange rows if necessary
                        if (jp != 1)
                        {
                            // If the pivot element is within the block, interchange within the block. If the
                            // pivot element is in the remaining matrix, interchange within the full array.
                            if (jp + jj < j + kl + 1)
                            {
                                // the pivot row is within the block
                                ops.Swap(jb, blockColumn.From(kv + jj - j + 1, ldab - 1), blockColumn.From(kv + jp + jj - j, ldab - 1));
                            }
                            else
                            {
                                // The pivot row is not within the block
                                ops.Swap(jj - j, blockColumn.From(kv + jj - j + 1, ldab - 1), work31.Row(jp + jj - j - kl - 1));
                                ops.Swap(j + jb - jj, ab.VectorFrom(kv + 1, jj, ldab - 1), ab.VectorFrom(kv + jp, jj, ldab - 1));
                            }
                        }

                        // Compute multipliers
                        ops.MultiplyInPlace(km, Operations<Complex<A>>.Divide(one, ab[kv + 1, jj]), ab.ColumnFrom(kv + 2, jj));

                        // Update the trailing submatrix within the band and within the current block.
                        // JM is the index of the last column which needs to be updated.

                        jm = Math.Min(ju, j + jb);
                        // Columns past jm are either outside the block or untouched by this
                        // pivot's rows, so they are updated later by the blocked solve and
                        // multiply.
                        if (jm > jj + 1)
                        {
                            ops.RankUpdate(km, jm - jj - 1, Operations<Complex<A>>.Negate(one), ab.ColumnFrom(kv + 2, jj), ab.VectorFrom(kv, jj + 1, ldab - 1), ab.From(kv + 1, jj + 1, ldab - 1));
                        }
                    }
                    else if (info == 0)
                    {

                        // Record order of first singular pivot
                        info = jj + 1;
                    }

                    // Copy current column of A31 into the work array WORK31

                    nw = Math.Min(jj - j + 1, i3);
                    if (nw > 0)
                    {
                        // A31 is the part of the block's columns lying in the bottom rows of the
                        // band. Row swaps across the block would index outside the band layout, so
                        // A31 is kept in dense form in work31 while the block is factored.
                        ops.Copy(nw, ab.ColumnFrom(kv + kl - jj + j + 1, jj), work31.Column(jj - j));
                    }
                }

                // Apply the row interchanges and updates to the current block
                if (j + jb < n)
                {
                    // j2 counts the columns right of the block that lie in the full kv + 1 wide
                    // part of the band. j3 counts the further columns, up to ju, that only the
                    // triangular A13 corner reaches.
                    j2 = Math.Min(ju - j, kv + 1) - jb;
                    // When ju - j is at most kv + 1, j3 is 0 and the A13 step is skipped.
                    j3 = Math.Max(0, ju - j - kv - 1);

                    // Apply row interchanges to the part of the matrix to the right of the current
                    // block

                    ManagedLapack<A>.Zlaswp(j2, ab.From(kv - jb + 1, j + jb, ldab - 1), 1, jb, ipiv.From(j), 1);

                    // Adjust pivot indices.
                    i = j;
                    for (; i < j + jb; i++)
                    {
                        ipiv[i] = ipiv[i] + j;
                    }

                    // Apply the row interchanges to A13, A23 and A33 columnwise.
                    k2 = j + jb + j2;
                    i = 0;
                    for (; i < j3; i++)
                    {
                        jj = k2 + i;
                        ii = j + i;
                        for (; ii < j + jb; ii++)
                        {
                            ip = ipiv[ii];
                            if (ip != ii + 1)
                            {
                                // Columns past k2 are stored diagonally shifted, so the swap must
                                // be done element by element using the band row kv + ii - jj + 1
                                // for each column jj.
                                temp = ab[kv + ii - jj + 1, jj];
                                ab[kv + ii - jj + 1, jj] = ab[kv + ip - jj, jj];
                                ab[kv + ip - jj, jj] = temp;
                            }
                        }
                    }

                    // Update the relevant part of the trailing submatrix

                    if (j2 > 0)
                    {
                        // Update A12, A22 and A32
                        ops.TriangularSolveInPlace(MatrixOperationSide.Left, MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.Unit, jb, j2, one, ab.From(kv + 1, j, ldab - 1), ab.From(kv - jb + 1, j + jb, ldab - 1));

                        if (i2 > 0)
                        {
                            ops.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, i2, j2, jb, Operations<Complex<A>>.Negate(one), ab.From(kv + jb + 1, j, ldab - 1), ab.From(kv - jb + 1, j + jb, ldab - 1), one, ab.From(kv + 1, j + jb, ldab - 1));
                        }
                        if (i3 > 0)
                        {
                            ops.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, i3, j2, jb, Operations<Complex<A>>.Negate(one), work31, ab.From(kv - jb + 1, j + jb, ldab - 1), one, ab.From(kv + kl - jb + 1, j + jb, ldab - 1));
                        }
                    }

                    // Update A13, A23 and A33

                    if (j3 > 0)
                    {
                        // Copy the lower triangle of A13 into the work array WORK13

                        jj = 0;
                        for (; jj < j3; jj++)
                        {
                            var copyColumn = work13.Column(jj);
                            ii = jj;
                            for (; ii < jb; ii++)
                            {
                                // Only the lower triangle (ii >= jj) of A13 exists in band
                                // storage. The entries above it stay zero from the setup loop, so
                                // work13 can be handed to the dense triangular solve and multiply.
                                copyColumn[ii] = ab[ii - jj, jj + j + kv + 1];
                            }
                        }
                        ops.TriangularSolveInPlace(MatrixOperationSide.Left, MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.Unit, jb, j3, one, ab.From(kv + 1, j, ldab - 1), work13);
                        if (i2 > 0)
                        {
                            ops.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, i2, j3, jb, Operations<Complex<A>>.Negate(one), ab.From(kv + jb + 1, j, ldab - 1), work13, one, ab.From(jb, j + kv + 1, ldab - 1));
                        }

                        if (i3 > 0)
                        {
                            ops.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, i3, j3, jb, Operations<Complex<A>>.Negate(one), work31, work13, one, ab.From(kl, j + kv + 1, ldab - 1));
                        }
                        // Copy the lower triangle of A13 back into place
                        jj = 0;
                        for (; jj < j3; jj++)
                         {
                            var restoreColumn = work13.Column(jj);
                            ii = jj;
                            for (; ii < jb; ii++)
                            {
                                // Results go back to the same band positions they were copied
                                // from. They must be restored before the next block, which reads
                                // these columns as part of the band.
                                ab[ii - jj, jj + j + kv + 1] = restoreColumn[ii];
                            }
                        }
                    }
                }
                else
                {
                    // Adjust pivot indices
                    i = j;
                    for (; i < j + jb; i++)
                    {
                        ipiv[i] = ipiv[i] + j;
                    }
                }

                // Partially undo the interchanges in the current block to restore the upper triangular
                // form of A31 and copy the upper triangle of A31 back into place
                jj = j + jb - 1;
                for (; jj >= j; jj--)
                {
                    // ipiv already holds global 1-based rows here, so subtracting jj gives back
                    // the within-column offset. jp == 1 means the diagonal was the pivot and there
                    // is nothing to undo.
                    jp = ipiv[jj] - jj;
                    if (jp != 1)
                    {
                        // Apply interchange to columns J to JJ-1
                        if (jp + jj < j + kl + 1)
                        {
                            // The interchange does not affect A31
                            ops.Swap(jj - j, blockColumn.From(kv + jj - j + 1, ldab - 1), blockColumn.From(kv + jp + jj - j, ldab - 1));
                        }
                        else
                        {
                            // The interchange does affect A31
                            ops.Swap(jj - j, blockColumn.From(kv + jj - j + 1, ldab - 1), work31.Row(jp + jj - j - kl - 1));
                        }
                    }
                    nw = Math.Min(i3, jj - j + 1);

                    if (nw > 0)
                    {
                        // Copy the current column of A31 back into place
                        ops.Copy(nw, work31.Column(jj - j), ab.ColumnFrom(kv + kl - jj + j + 1, jj));
                    }
                }
                // The step is nb even though the last jb may be smaller, because the loop ends
                // once j passes min(m,n)-1.
                j = j + nb;
            }
        }

        /// <summary>
        /// Solves a system of linear equations with a complex general band coefficient matrix,
        /// using the LU factorization computed by <see cref="Zgbtrf(Int32, Int32, Int32, Int32, Array2D{Complex{A}}, Array1D{Int32}, out Int32)"/>.
        /// </summary>
        public static void Zgbtrs(TransposeOperation trans, Int32 n, Int32 kl, Int32 ku, Int32 nrhs, Array2D<Complex<A>> ab,
            Array1D<Int32> ipiv, Array2D<Complex<A>> b, out Int32 info)
        {
            info = 0;
            var ops = CoreImplementations<A>.LinearAlgebra;
            var one = Complex<A>.One;
            var lnoti = false;
            var notran = false;
            Int32 i = 0, j = 0, kd = 0, l = 0, lm = 0;
            var ldab = ab.LeadingDimension;
            var ldb = b.LeadingDimension;


            info = 0;
            notran = trans == TransposeOperation.None;
            if (!(notran
                || (trans == TransposeOperation.Transpose || trans == TransposeOperation.ConjugateTranspose)))
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (kl < 0)
            {
                info = -3;
            }
            else if (ku < 0)
            {
                info = -4;
            }
            else if (nrhs < 0)
            {
                info = -5;
            }
            else if (ldab < (2 * kl + ku + 1))
            {
                info = -7;
            }
            else if (ldb < Math.Max(1, n))
            {
                info = -10;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZGBTRS", -(info));
                return;
            }

            // Quick return if possible
            if ((n == 0) || (nrhs == 0))
            {
                return;
            }

            // The L multipliers for column j start at row kd, one row below the diagonal row kv +
            // 1 used by Zgbtrf.
            kd = ku + kl + 1;
            // With kl == 0, L is the identity and every pivot is its own row, so the L step is
            // skipped.
            lnoti = kl > 0;

            if (notran)
            {
                // Solve A * X = B

                if (lnoti)
                    {

                        // Solve L*X = B, overwriting B with X.

                        j = 0;
                        for (; j <= (n - 2); j++)
                        {
                            lm = Math.Min(kl, n - j - 1);
                            // ipiv is 1-based, so 1 is subtracted to get the zero-based row.
                            l = ipiv[j] - 1;
                            if (l != j)
                            {
                                ops.Swap(nrhs, b.Row(l), b.Row(j));
                            }
                            ops.RankUpdate(lm, nrhs, Operations<Complex<A>>.Negate(one), ab.ColumnFrom(kd, j), b.Row(j), b.From(j + 1, 0));
                        }
                    }
                // Solve U * X = B, overwriting B with X.
                i = 0;
                for (; i < nrhs; i++)
                {
                    // U is banded with kl + ku superdiagonals, because pivoting can push entries
                    // up to kl rows above the original ku band.
                    ops.BandTriangularSolveInPlace(MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.NonUnit, n, kl + ku, ab, b.Column(i));
                }
            }
            else if (trans == TransposeOperation.Transpose)
            {
                // Solve A^T * X = B.
                // Solve U^T * X = B, overwriting B with X.

                i = 0;
                for (; i < nrhs; i++)
                {
                    ops.BandTriangularSolveInPlace(MatrixTriangle.Upper, TransposeOperation.Transpose, MatrixDiagonal.NonUnit, n, kl + ku, ab, b.Column(i));
                }

                // Solve L^T * X = B, overwriting B with X.
                if (lnoti)
                {
                    j = n - 2;
                    // The transposed solve applies L's steps in reverse order, and each row swap
                    // follows its update. This is the mirror of the forward loop.
                    for (; j >= 0; j--)
                    {
                        lm = Math.Min(kl, n - j - 1);
                        ops.MultiplyAndAddInPlace(TransposeOperation.Transpose, lm, nrhs, Operations<Complex<A>>.Negate(one),
                            b.From(j + 1, 0), ab.ColumnFrom(kd, j), one, b.Row(j));
                        l = ipiv[j] - 1;
                        if (l != j)
                        {
                            ops.Swap(nrhs, b.Row(l), b.Row(j));
                        }
                    }
                }
            }
            else
            {
                // Solve A^H * X = B
                // Solve U^H * X = B, overwriting B with X
                i = 0;
                for (; i < nrhs; i++)
                {
                    ops.BandTriangularSolveInPlace(MatrixTriangle.Upper, TransposeOperation.ConjugateTranspose, MatrixDiagonal.NonUnit, n, kl + ku, ab, b.Column(i));
                }
                if (lnoti)
                {

                    // Solve L^H * X = B, overwriting B with X.
                    j = n - 2;

                    for (; j >= 0; j--)
                    {
                        lm = Math.Min(kl, n - j - 1);
                        ManagedLapack<A>.Zlacgv(nrhs, b.Row(j));
                        ops.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, lm, nrhs, Operations<Complex<A>>.Negate(one),
                            b.From(j + 1, 0), ab.ColumnFrom(kd, j), one, b.Row(j));
                        ManagedLapack<A>.Zlacgv(nrhs, b.Row(j));
                        l = ipiv[j] - 1;
                        if (l != j)
                        {
                            ops.Swap(nrhs, b.Row(l), b.Row(j));
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Computes orthogonal matrices U, V and Q such that
        /// U^H * A * Q = [  0   A12  A13 ] K
        ///               [  0    0   A23 ] L
        ///          N-K-L  K    L
        /// and
        /// V^H * B * Q = [  0   B12  B13 ] L,
        ///               [  0    0   B23 ] M-K-L 
        ///          N-K-L  K    L 
        /// where the (K+L)-by-(K+L) matrix A12 and the M-by-M matrix B13 are nonsingular upper
        /// triangular.
        /// </summary>
        public static void Zggsvp3(Char jobu, Char jobv, Char jobq, Int32 m, Int32 p, Int32 n, Array2D<Complex<A>> a,
            Array2D<Complex<A>> b, A tola, A tolb, out Int32 k, out Int32 l, Array2D<Complex<A>> u,
            Array2D<Complex<A>> v, Array2D<Complex<A>> q, Array1D<Int32> iwork, Array1D<A> rwork,
            Array1D<Complex<A>> tau, Array1D<Complex<A>> work, Int32 lwork, out Int32 info)
        {
            k = 0;
            l = 0;
            info = 0;

            var czero = Complex<A>.Zero;
            var cone = Complex<A>.One;
            var forwrd = false;
            var wantq = false;
            var wantu = false;
            var wantv = false;
            var lquery = false;
            Int32 i = 0, j = 0, lwkopt = 0;

            var lda = a.LeadingDimension;
            var ldb = b.LeadingDimension;
            var ldu = u.LeadingDimension;
            var ldv = v.LeadingDimension;
            var ldq = q.LeadingDimension;

            // Decode and test the input parameters

            wantu = jobu == 'U';
            wantv = jobv == 'V';
            wantq = jobq == 'Q';
            forwrd = true;
            lquery = lwork == -1;


            lwkopt = 1;

            // Test the input parameters

            info = 0;
            if (!(wantu || jobu == 'N'))
            {
                info = -1;
            }
            else if (!(wantv || jobv == 'N'))
            {
                info = -2;
            }
            else if (!(wantq || jobq == 'N'))
            {
                info = -3;
            }
            else if (m < 0)
            {
                info = -4;
            }
            else if (p < 0)
            {
                info = -5;
            }
            else if (n < 0)
            {
                info = -6;
            }
            else if (lda < Math.Max(1, m))
            {
                info = -8;
            }
            else if (ldb < Math.Max(1, p))
            {
                info = -10;
            }
            else if (ldu < 1 || wantu && ldu < m)
            {
                info = -16;
            }
            else if (ldv < 1 || wantv && ldv < p)
            {
                info = -18;
            }
            else if (ldq < 1 || wantq && ldq < n)
            {
                info = -20;
            }
            else if (lwork < 1 && !lquery)
            {
                info = -24;
            }

            if (info == 0)
            {
                // Calculate workspace
                ManagedLapack<A>.Zgeqp3(p, n, b, iwork, tau, work, -1, rwork, out info);
                // A workspace query with lwork = -1 returns the optimal size as the real part of
                // work[0].
                lwkopt = Operations<A>.ToInt32.Invoke(work[0].Re);
                if (wantv)
                {
                    lwkopt = Math.Max(lwkopt, p);
                }
                lwkopt = Math.Max(lwkopt, Math.Min(n, p));
                lwkopt = Math.Max(lwkopt, m);
                if (wantq)
                {
                    lwkopt = Math.Max(lwkopt, n);
                }

                ManagedLapack<A>.Zgeqp3(m, n, a, iwork, tau, work, -1, rwork, out info);

                lwkopt = Math.Max(lwkopt, Operations<A>.ToInt32.Invoke(work[0].Re));
                lwkopt = Math.Max(1, lwkopt);
                // The size is returned in work[0] before the query return, so a caller passing
                // lwork = -1 gets the required length without other work being done.
                work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZGGSVP3", -(info));
                return;
            }

            // Quick return if possible

            if (lquery)
            {
                return;
            }

            // QR with column pivoting of B: B*P = V*(S11 S12)
            //                                       (0   0 )

            VectorOperations.SetValue(n, 0, iwork);
            i = n;


            ManagedLapack<A>.Zgeqp3(p, n, b, iwork, tau, work, lwork, rwork, out info);
            // A's columns get the same permutation as B, so that A*P and B*P stay paired.
            ManagedLapack<A>.Zlapmt(forwrd, m, n, a, iwork);

            l = 0;
            i = 0;
            // l counts the diagonal entries of B's triangular factor above tolb. It is taken as
            // B's numerical rank, so 0 <= l <= min(p, n).
            while (i < Math.Min(p, n))
            {
                if (Operations<A>.GreaterThan(Complex<A>.Abs(b[i, i]), tolb))
                {
                    l = l + 1;
                }
                i = i + 1;
            }
            if (wantv)
            {
                // Copy the details of V, and form V
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, p, p, czero, czero, v);
                if (p > 1)
                {
                    // The reflector vectors stored below B's diagonal are copied before the
                    // clean-up loop overwrites them with zeros.
                    ManagedLapack<A>.Zlacpy(MatrixTriangle.Lower, p - 1, n, b.From(1, 0), v.From(1, 0));
                }
                ManagedLapack<A>.Zung2r(p, p, Math.Min(p, n), v, tau, work, out info);
            }

            // Clean up B below the diagonal

            j = 0;
            for (; j <= (l - 2); j++)
            {
                var bColumn = b.Column(j);
                VectorOperations.SetValue(l - j - 1, czero, bColumn.From(j + 1));
                i = l;
            }
            if (p > l)
            {
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, p - l, n, czero, czero, b.From(l, 0));
            }

            if (wantq)
            {
                // Set Q = I and update Q := Q*P
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, n, n, czero, cone, q);
                ManagedLapack<A>.Zlapmt(forwrd, n, n, q, iwork);
            }

            // The RQ step runs only when B has fewer independent rows than columns. When n == l,
            // (S11 S12) is already square triangular.
            if (p >= l && n != l)
            {
                // RQ factorization of (S11 S12): (S11 S12) = (0 S12)*Z
                ManagedLapack<A>.Zgerq2(l, n, b, tau, work, out info);

                // Update A := A*Z^H
                ManagedLapack<A>.Zunmr2(MatrixOperationSide.Right, TransposeOperation.ConjugateTranspose, m, n, l, b, tau, a, work, out info);
                if (wantq)
                {
                    // Update Q := Q*Z^H
                    ManagedLapack<A>.Zunmr2(MatrixOperationSide.Right, TransposeOperation.ConjugateTranspose, n, n, l, b, tau, q, work, out info);
                }

                // Clean up B
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, l, n - l, czero, czero, b);
                j = n - l;
                for (; j < n; j++)
                {
                    var bTailColumn = b.Column(j);
                    // For trailing column j, zeros go below row j-(n-l), leaving S12 upper
                    // triangular in the last l columns.
                    VectorOperations.SetValue(l - (j - n + l) - 1, czero, bTailColumn.From(j - n + l + 1));
                    i = l;
                }
            }

            // Clear the array IWORK and compute QR with column pivoting of A(1:M, 1:N-L)
            VectorOperations.SetValue(n - l, 0, iwork);
            i = (n - l);
            // Only the first n-l columns of A are factored, because the last l columns are already
            // paired with B's triangular block.
            ManagedLapack<A>.Zgeqp3(m, n - l, a, iwork, tau, work, lwork, rwork, out info);
            k = 0;
            i = 0;
            // k is computed the same way as l, using tola, with 0 <= k <= min(m, n-l).
            while (i < Math.Min(m, n - l))
            {
                if (Operations<A>.GreaterThan(Complex<A>.Abs(a[i, i]), tola))
                {
                    k = k + 1;
                }
                i = i + 1;
            }

            // Update A12 := U^H * A12, where A12 = A(1:M, N-L+1:N)
            ManagedLapack<A>.Zunm2r(MatrixOperationSide.Left, TransposeOperation.ConjugateTranspose, m, l, Math.Min(m, n - l), a, tau, a.From(0, n - l), work, out info);
            if (wantu)
            {
                // Copy the details of U, and form U
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, m, m, czero, czero, u);
                if (m > 1)
                {
                    // The reflectors are copied before A is cleaned below the diagonal.
                    ManagedLapack<A>.Zlacpy(MatrixTriangle.Lower, m - 1, n - l, a.From(1, 0), u.From(1, 0));
                }
                ManagedLapack<A>.Zung2r(m, m, Math.Min(m, n - l), u, tau, work, out info);
            }
            if (wantq)
            {
                // Update Q := Q*P
                ManagedLapack<A>.Zlapmt(forwrd, n, n - l, q, iwork);
            }

            // Clean up A below the diagonal
            j = 0;
            for (; j <= (k - 2); j++)
            {
                var aColumn = a.Column(j);
                VectorOperations.SetValue(k - j - 1, czero, aColumn.From(j + 1));
                i = k;
            }
            if (m > k)
            {
                // Rows k onward of the first n-l columns are below A's numerical rank, so they are
                // cleared.
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, m - k, n - l, czero, czero, a.From(k, 0));
            }

            if ((n - l) > k)
            {
                // RQ factorization of (T11 T12) = (0 T12)*Z1
                ManagedLapack<A>.Zgerq2(k, n - l, a, tau, work, out info);

                if (wantq)
                {
                    // Update Q(1:N, 1:N-L) := Q(1:N, 1:N-L)*Z1^H
                    ManagedLapack<A>.Zunmr2(MatrixOperationSide.Right, TransposeOperation.ConjugateTranspose, n, n - l, k, a, tau, q, work, out info);
                }

                // Clean up A
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, k, n - l - k, czero, czero, a);
                j = n - l - k;
                for (; j < (n - l); j++)
                {
                    var aTailColumn = a.Column(j);
                    VectorOperations.SetValue(k - (j - n + l + k) - 1, czero, aTailColumn.From(j - n + l + k + 1));
                    i = k;
                }
            }
            if (m > k)
            {
                // QR factorization of A(K+1:M, N-L+1:N)

                ManagedLapack<A>.Zgeqr2(m - k, l, a.From(k, n - l), tau, work, out info);
                if (wantu)
                {
                    // Update U(:, K+1:M) := U(:, K+1:M)*U1
                    ManagedLapack<A>.Zunm2r(MatrixOperationSide.Right, TransposeOperation.None, m,
                        m - k, Math.Min(m - k, l), a.From(k, n - l), tau, u.From(0, k), work, out info);
                }

                // Clean up A below the diagonal
                j = n - l;
                for (; j < n; j++)
                {
                    var aLastColumn = a.Column(j);
                    // For column j, zeros go below row j-(n-l)+k.
                    VectorOperations.SetValue(m - (j - n + k + l) - 1, czero, aLastColumn.From(j - n + k + l + 1));
                    i = m;
                }
            }

            work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
        }

        /// <summary>
        /// Computes the generalized singular value decomposition (GSVD) of an m-by-n complex matrix A
        /// and p-by-n complex matix B:
        /// 
        /// <code>
        ///      U^H*A*Q = D1*( 0 R )    
        ///      V^H*B*Q = D2*( 0 R )    
        /// </code>
        /// where U, V and Q are unitary matrices, R is an upper triangular matrix, and D1 and D2 are
        /// "diagonal" matrices, which are of the following structures:
        /// 
        /// <code>
        ///  If M-K-L >= 0,
        ///  
        ///                      K (1:K)   L (K+1:K+L)
        ///      D1 = K (1:K)  ( I         0          )
        ///           L (K+1:K+L)  ( 0        C          )
        ///                      M-K-L (K+L+1:M) ( 0        0      )
        ///  
        ///                      K (1:K)    L (K+1:K+L)   M-K-L (K+L+1:M)
        ///      D2 = L (1:L)  ( 0          S             0      )
        ///                  P-L (L+1:P) ( 0          0             0      )
        ///  
        ///                  N-K-L  K    L
        /// ( 0 R ) = K (1:K)  (  0  R11    R12  )
        ///         L (K+1:K+L) (  0   0     R22 )
        ///      
        ///  where
        ///     
        ///      C = diag( ALPHA(K+1), ... , ALPHA(K+L) ),
        ///      S = diag( BETA(K+1),  ... , BETA(K+L)  ),
        ///      C^2 + S^2 = I.
        ///     
        ///      R is stored in A(1:K+L,N-K-L+1:N) on exit.
        ///      
        ///  If M-K-L < 0,
        ///  
        ///                    K (1:K) M-K (K+1:M) K+L-M (M+1:K+L)
        ///      D1 =  K (1:K) ( I        0         0         )
        ///            M-K (K+1:M) ( 0        C         0         )
        ///     
        ///                      K     M-K   K+L-M
        ///      D2 =   M-K (1:M-K) ( 0     S    0 )
        ///           K+L-M (M+1:K+L) ( 0     0    I )
        ///           P-L (K+L+1:P) ( 0     0    0 )
        ///  
        ///                  N-K-L  K    M-K  K+L-M
        /// ( 0 R ) =  K (1:K)  (  0  R11    R12   R13  )
        ///          M-K (K+1:M) (  0   0     R22   R23  )
        ///   K+L-M (M+1:K+L) (  0   0      0    R33  )
        ///      
        ///  where
        ///  
        ///      C = diag( ALPHA(K+1), ... , ALPHA(M) ),
        ///      S = diag( BETA(K+1),  ... , BETA(M)  ),
        ///      C^2 + S^2 = I.
        ///     
        ///      (R11 R12 R13 ) is stored in A(1:M, N-K-L+1:N), and R33 is stored
        ///      (0  R22 R23 )
        ///      in B(M-K+1:L,N+M-K-L+1:N) on exit.
        /// </code>
        /// </summary>
        public static void Zggsvd3(Char jobu, Char jobv, Char jobq, Int32 m, Int32 n, Int32 p, out Int32 k, out Int32 l,
            Array2D<Complex<A>> a, Array2D<Complex<A>> b, Array1D<A> alpha, Array1D<A> beta, Array2D<Complex<A>> u,
            Array2D<Complex<A>> v, Array2D<Complex<A>> q, Array1D<Complex<A>> work, Int32 lwork, Array1D<A> rwork,
            Array1D<Int32> iwork, out Int32 info)
        {
            k = 0;
            l = 0;
            info = 0;
            var wantq = false;
            var wantu = false;
            var wantv = false;
            var lquery = false;
            Int32 i = 0, ibnd = 0, isub = 0, j = 0, ncycle = 0, lwkopt = 0;
            var anorm = Operations<A>.Zero;
            var bnorm = Operations<A>.Zero;
            var smax = Operations<A>.Zero;
            var temp = Operations<A>.Zero;
            var tola = Operations<A>.Zero;
            var tolb = Operations<A>.Zero;
            var ulp = Operations<A>.Zero;
            var unfl = Operations<A>.Zero;
            var lda = a.LeadingDimension;
            var ldb = b.LeadingDimension;
            var ldu = u.LeadingDimension;
            var ldv = v.LeadingDimension;
            var ldq = q.LeadingDimension;

            wantu = jobu == 'U';
            wantv = jobv == 'V';
            wantq = jobq == 'Q';
            lquery = lwork == -1;

            lwkopt = 1;
            info = 0;
            if (!(wantu || jobu == 'N'))
            {
                info = -1;
            }
            else if (!(wantv || jobv == 'N'))
            {
                info = -2;
            }
            else if (!(wantq || jobq == 'N'))
            {
                info = -3;
            }
            else if (m < 0)
            {
                info = -4;
            }
            else if (n < 0)
            {
                info = -5;
            }
            else if (p < 0)
            {
                info = -6;
            }
            else if (lda < Math.Max(1, m))
            {
                info = -10;
            }
            else if (ldb < Math.Max(1, p))
            {
                info = -12;
            }
            else if (ldu < 1 || wantu && ldu < m)
            {
                info = -16;
            }
            else if (ldv < 1 || wantv && ldv < p)
            {
                info = -18;
            }
            else if (ldq < 1 || wantq && ldq < n)
            {
                info = -20;
            }
            else if (lwork < 1 && !lquery)
            {
                info = -24;
            }

            if (info == 0)
            {
                // Compute workspace
                ManagedLapack<A>.Zggsvp3(jobu, jobv, jobq, m, p, n, a, b, tola, tolb, out k, out l, u, v, q,
                        iwork, rwork, work, work, -1, out info);
                // n is added because the first n entries of work are set aside, and preprocessing
                // receives work.From(n) with lwork - n.
                lwkopt = n + Operations<A>.ToInt32.Invoke(work[0].Re);
                // The workspace must be at least 2n.
                lwkopt = Math.Max(2 * n, lwkopt);
                lwkopt = Math.Max(1, lwkopt);
                work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZGGSVD3", -(info));
                return;
            }
            if (lquery)
            {
                // Quick return if possible
                return;
            }

            // Compute the one-norm of matrices A and B

            anorm = ManagedLapack<A>.Zlange(MatrixNorm.OneNorm, m, n, a, rwork);
            bnorm = ManagedLapack<A>.Zlange(MatrixNorm.OneNorm, p, n, b, rwork);

            // Get machine precision and set up threshold for determining the effective numerical rank of
            //  the matrices A and B

            ulp = ManagedLapack<A>.Dlamch("Precision");
            unfl = ManagedLapack<A>.Dlamch("Safe Minimum");
            // tola = max(m,n) * max(anorm, unfl) * ulp. unfl keeps the threshold above zero when A
            // is all zeros, so a zero diagonal never counts toward the rank. For example, m = 3, n
            // = 5 and anorm = 2 give 10*ulp.
            tola = Operations<A>.Multiply(Operations<A>.Multiply(Operations<A>.FromInt32(Math.Max(m, n)),
                                        Math<A>.Max(anorm, unfl)), ulp);
            tolb = Operations<A>.Multiply(Operations<A>.Multiply(Operations<A>.FromInt32(Math.Max(p, n)),
                                        Math<A>.Max(bnorm, unfl)), ulp);

            // Preprocessing

            ManagedLapack<A>.Zggsvp3(jobu, jobv, jobq, m, p, n, a, b, tola, tolb, out k, out l,
                    u, v, q, iwork, rwork, work, work.From(n), lwork - n, out info);

            // Compute the GSVD of two upper "triangular" matrices

            ManagedLapack<A>.Ztgsja(jobu, jobv, jobq, m, p, n, k,
                    l, a, b, tola, tolb, alpha, beta, u, v, q, work, out ncycle, out info);

            // Sort the singular values and store the pivot indices in IWORK
            // Copy ALPHA to RWORK, then sort ALPHA in RWORK

            CoreImplementations<A>.LinearAlgebra.Copy(n, alpha, rwork);

            // Sort alpha(k+1:k+l) in decreasing order and use IWORK(K+I) to store corresponding
            // interchanges.

            ibnd = Math.Min(l, m - k);
            i = 0;
            for (; i < ibnd; i++)
            {
                isub = i + 1;
                smax = rwork[k + i];
                j = i + 2;
                for (; j <= ibnd; j++)
                {
                    temp = rwork[k + j - 1];
                    // This is a selection sort on rwork[k..k+ibnd-1]. It costs O(ibnd^2)
                    // comparisons, and ties keep the earlier entry.
                    if (Operations<A>.GreaterThan(temp, smax))
                    {
                        isub = j;
                        smax = temp;
                    }
                }
                if (isub != i + 1)
                {
                    rwork[k + isub - 1] = rwork[k + i];
                    rwork[k + i] = smax;
                    // iwork[k+i] holds the 1-based index that was swapped into position k+i+1.
                    iwork[k + i] = k + isub;
                }
                else
                {
                    // When no swap happens, the entry points to its own 1-based index, so every
                    // position in the range is written.
                    iwork[k + i] = k + i + 1;
                }
            }

            // Set the minimum workspace size

            work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
        }
    }
}
