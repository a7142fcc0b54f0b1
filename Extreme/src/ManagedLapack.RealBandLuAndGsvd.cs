/*
 * Band LU factorization and solve, generalized SVD preprocessing and computation, and
 * back-transformation of balanced generalized eigenvectors, all written as static generic routines
 * over the element type A. Dgbtrf factors a band matrix that has kl extra storage rows for
 * fill-in, and it fills ipiv with 1-based row interchanges. Dgbtrs takes exactly that layout and
 * that ipiv to solve systems. Dggsvd3 first asks Dggsvp3 for its workspace size. It then derives
 * rank tolerances from the one-norms, runs Dggsvp3 to reduce A and B to triangular form, passes
 * the ranks k and l to Dtgsja, and records a decreasing order for the resulting alpha values. Each
 * routine reports argument errors through ManagedLapack.ReportError with the negated info code and
 * returns early.
 */
namespace Extreme
{
    using System;
    using Extreme.Mathematics;
    using Extreme.Mathematics.LinearAlgebra;
    using Extreme.Mathematics.LinearAlgebra.Implementation;
    using Extreme.Collections;
    partial class ManagedLapack<A>
    {
        /// <summary>
        /// Blocked LU factorization with partial pivoting of an m×n band matrix with kl sub- and ku
        /// superdiagonals. Each column of ab holds its diagonal entry in row kl+ku. Rows 0..kl-1
        /// are room for fill-in created by interchanges, so U ends up with kl+ku superdiagonals,
        /// and L's multipliers sit below the diagonal row. On return ipiv[i]-1 is the 0-based row
        /// interchanged with row i. A positive info is the 1-based column of the first zero pivot.
        /// </summary>
        public static void Dgbtrf(int m, int n, int kl, int ku, 
            Array2D<A> ab, Array1D<int> ipiv, out int info)
        {
            info = 0;
            LinearAlgebraOperations<A> lapack = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            int i;
            int i2;
            int i3;
            int ii;
            int ip;
            int j;
            int j2;
            int j3;
            int jb;
            int jj;
            int jm;
            int jp;
            int ju;
            int k2;
            int km;
            int kv;
            int nb;
            int nw;
            A temp;
            // Scratch blocks sized for the cap of 64 on nb. work13 receives the A13 block (columns
            // past the band reach of the panel) and work31 the A31 block (panel rows below the
            // kl-th subdiagonal), because in band storage their entries do not form a regular
            // strided block for the level-3 calls.
            Array2D<A> work13 = new Array2D<A>(65, 64);
            Array2D<A> work31 = new Array2D<A>(65, 64);
            int ldab = ab.LeadingDimension;
            // kv+1 = kl+ku is the band row of the diagonal, so the check below demands kl+kv+2 =
            // 2*kl+ku+1 rows.
            kv = ku + kl - 1;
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
                info = -6;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DGBTRF", -info);
                return;
            }
            // An empty matrix has nothing to factor, and ipiv is left unwritten.
            if (m == 0 || n == 0)
            {
                return;
            }
            // nb is capped at 64 so that panels fit the 65×64 scratch arrays. Block sizes of 1 or
            // less, and blocks wider than kl, go to the unblocked Dgbtf2 instead.
            nb = ManagedLapack<A>.Ilaenv(1, "DGBTRF", " ", m, n, kl, ku);
            nb = Math.Min(nb, 64);
            if (nb <= 1 || nb > kl)
            {
                ManagedLapack<A>.Dgbtf2(m, n, kl, ku, ab, ipiv, out info);
            }
            else
            {
                // The strict upper triangle of work13 and the strict lower triangle of work31 are
                // zeroed once. Later copies write only the other triangles, so these zeros must
                // survive for the block products to be correct.
                j = 0;
                for (; j < nb; j++)
                {
                    Array1D<A> work13Column = work13.Column(j);
                    VectorOperations.SetValue<A>(j, zero, work13Column);
                    i = j;
                }
                j = 0;
                for (; j < nb; j++)
                {
                    Array1D<A> work31Column = work31.Column(j);
                    VectorOperations.SetValue<A>(nb - j - 1, zero, work31Column.From(j + 1));
                    i = nb;
                }
                // Columns ku+1 through kv (capped at n) already reach into the fill-in rows, and
                // those entries are cleared here. Example: kl=2, ku=1 gives kv=2, so only column 2
                // is touched, clearing one entry at band row 1, which is matrix element (0,2).
                j = ku + 1;
                while (j < Math.Min(kv + 1, n))
                {
                    Array1D<A> abColumn = ab.Column(j);
                    VectorOperations.SetValue<A>(kl - (kv - j) - 1, zero, abColumn.From(kv - j + 1));
                    i = kl;
                    j++;
                }
                // ju is the exclusive end of the columns that interchanges have made nonzero so
                // far. It bounds the rank-1 updates within the panel and the trailing update
                // widths j2 and j3.
                ju = 1;
                j = 0;
                // Since nb > 1 here, the condition reduces to j < min(m,n). Each pass factors a
                // panel of jb columns starting at column j.
                while (nb > 0 ? j <= Math.Min(m, n) - 1 : j >= Math.Min(m, n) - 1)
                {
                    Array1D<A> blockColumn = ab.Column(j);
                    // i2 counts panel rows held in the band below the jb×jb diagonal block (A21),
                    // and i3 counts rows past kl, which go to work31 (A31). A value of zero or
                    // less skips the matching update. Example: kl=5, nb=3, m=n=10 and j=6 give
                    // jb=3, i2=1 and i3=-1, so there is no A31 work.
                    jb = Math.Min(nb, Math.Min(m, n) - j);
                    i2 = Math.Min(kl - jb, m - j - jb);
                    i3 = Math.Min(jb, m - j - kl);
                    jj = j;
                    for (; jj < j + jb; jj++)
                    {
                        // The fill-in rows 0..kl-1 of column jj+kv+1 are cleared before this
                        // panel's interchanges and A13 updates write into them.
                        if (jj + kv + 2 <= n)
                        {
                            VectorOperations.SetValue<A>(kl, zero, ab.Column(jj + kv + 1));
                            i = kl;
                        }
                        // km is the number of multipliers below the diagonal, fewer than kl near
                        // the bottom edge. The search covers the diagonal and those km entries,
                        // and jp is the 1-based offset of the entry AbsoluteMaxIndex picks, so jp
                        // = 1 means the diagonal itself.
                        km = Math.Min(kl, m - jj - 1);
                        jp = lapack.AbsoluteMaxIndex(km + 1, (ArraySlice<A>)ab.ColumnFrom(kv + 1, jj)) + 1;
                        // ipiv is kept relative to the panel start for now, because Dlaswp below
                        // receives ipiv.From(j) on a view whose first row is row j. The offset j
                        // is added afterwards.
                        ipiv[jj] = jp + jj - j;
                        // A zero pivot skips both the scaling and the update. Only the first such
                        // column is recorded in info (1-based), and the factorization continues.
                        if (Operations<A>.NotEqualTo(ab[kv + jp, jj], zero))
                        {
                            // Swapping row jj with row jj+jp-1 can extend row jj's nonzeros to
                            // column jj+ku+jp-1, so ju (exclusive) grows to cover it, capped at n.
                            ju = Math.Max(ju, Math.Min(jj + ku + jp, n));
                            if (jp != 1)
                            {
                                // If the pivot row is still in this panel's band rows, the swap
                                // runs across all jb panel columns along the band row, using
                                // stride ldab-1. Otherwise the left part of the pivot row is held
                                // in work31, so the jj-j factored columns swap with a work31 row
                                // and only the remaining columns swap inside ab.
                                if (jp + jj < j + kl + 1)
                                {
                                    lapack.Swap(jb, blockColumn.From(kv + jj - j + 1, ldab - 1), blockColumn.From(kv + jp + jj - j, ldab - 1));
                                }
                                else
                                {
                                    lapack.Swap(jj - j, blockColumn.From(kv + jj - j + 1, ldab - 1), work31.Row(jp + jj - j - kl - 1));
                                    lapack.Swap(j + jb - jj, ab.VectorFrom(kv + 1, jj, ldab - 1), ab.VectorFrom(kv + jp, jj, ldab - 1));
                                }
                            }
                            // The km multipliers are scaled by the reciprocal of the pivot. A
                            // rank-1 update then touches only panel columns jj+1 up to jm, and
                            // columns beyond the panel are updated later in blocked form.
                            lapack.MultiplyInPlace(km, Operations<A>.Divide(one, ab[kv + 1, jj]), (ArraySlice<A>)ab.ColumnFrom(kv + 2, jj));
                            jm = Math.Min(ju, j + jb);
                            if (jm > jj + 1)
                            {
                                lapack.RankUpdate(km, jm - jj - 1, Operations<A>.Negate(one), (ArraySlice<A>)ab.ColumnFrom(kv + 2, jj), ab.VectorFrom(kv, jj + 1, ldab - 1), ab.From(kv + 1, jj + 1, ldab - 1));
                            }
                        }
                        else if (info == 0)
                        {
                            info = jj + 1;
                        }
                        // The part of column jj that falls below kl is copied into rows 0..nw-1 of
                        // work31 column jj-j. nw grows by one per column and is capped by i3, so
                        // only work31's upper triangle is written.
                        nw = Math.Min(jj - j + 1, i3);
                        if (nw > 0)
                        {
                            lapack.Copy(nw, (ArraySlice<A>)ab.ColumnFrom(kv + kl - jj + j + 1, jj), (ArraySlice<A>)work31.Column(jj - j));
                        }
                    }
                    // This updates the columns right of the panel. j2 columns (A12) lie within the
                    // band rows, and j3 further columns (A13) lie past column j+kv. ju bounds
                    // both, so columns no interchange reached are skipped.
                    if (j + jb < n)
                    {
                        j2 = Math.Min(ju - j, kv + 1) - jb;
                        j3 = Math.Max(0, ju - j - kv - 1);
                        // The panel's interchanges are applied to A12 through Dlaswp while ipiv is
                        // still panel-relative. Those ipiv entries are then made global, 1-based,
                        // by adding j.
                        ManagedLapack<A>.Dlaswp(j2, ab.From(kv - jb + 1, j + jb, ldab - 1), 1, jb, ipiv.From(j), 1);
                        i = j;
                        for (; i < j + jb; i++)
                        {
                            ipiv[i] += j;
                        }
                        // In band storage the A13 entries form a triangle that Dlaswp cannot
                        // address as a strided block. Each of the j3 columns therefore gets the
                        // interchanges element by element, and column k2+i only holds rows from
                        // j+i onward.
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
                                    temp = ab[kv + ii - jj + 1, jj];
                                    ab[kv + ii - jj + 1, jj] = ab[kv + ip - jj, jj];
                                    ab[kv + ip - jj, jj] = temp;
                                }
                            }
                        }
                        // With the interchanges in place, A12 is overwritten by L11⁻¹·A12. Then
                        // A22 -= A21·A12 over i2 rows, and A32 -= A31·A12 over i3 rows using the
                        // saved work31.
                        if (j2 > 0)
                        {
                            lapack.TriangularSolveInPlace(MatrixOperationSide.Left, MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, jb, j2, one, ab.From(kv + 1, j, ldab - 1), ab.From(kv - jb + 1, j + jb, ldab - 1));
                            if (i2 > 0)
                            {
                                lapack.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, i2, j2, jb, Operations<A>.Negate(one), ab.From(kv + jb + 1, j, ldab - 1), ab.From(kv - jb + 1, j + jb, ldab - 1), one, ab.From(kv + 1, j + jb, ldab - 1));
                            }
                            if (i3 > 0)
                            {
                                lapack.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, i3, j2, jb, Operations<A>.Negate(one), work31, ab.From(kv - jb + 1, j + jb, ldab - 1), one, ab.From(kv + kl - jb + 1, j + jb, ldab - 1));
                            }
                        }
                        // A13 is copied into work13's lower triangle while its zero upper triangle
                        // stays. It is then updated like A12 (triangular solve, then the A23 and
                        // A33 updates) and copied back into the band.
                        if (j3 > 0)
                        {
                            jj = 0;
                            for (; jj < j3; jj++)
                            {
                                Array1D<A> work13Column = work13.Column(jj);
                                ii = jj;
                                for (; ii < jb; ii++)
                                {
                                    work13Column[ii] = ab[ii - jj, jj + j + kv + 1];
                                }
                            }
                            lapack.TriangularSolveInPlace(MatrixOperationSide.Left, MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.UnitDiagonal, jb, j3, one, ab.From(kv + 1, j, ldab - 1), work13);
                            if (i2 > 0)
                            {
                                lapack.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, i2, j3, jb, Operations<A>.Negate(one), ab.From(kv + jb + 1, j, ldab - 1), work13, one, ab.From(jb, j + kv + 1, ldab - 1));
                            }
                            if (i3 > 0)
                            {
                                lapack.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, i3, j3, jb, Operations<A>.Negate(one), work31, work13, one, ab.From(kl, j + kv + 1, ldab - 1));
                            }
                            jj = 0;
                            for (; jj < j3; jj++)
                            {
                                Array1D<A> work13Column = work13.Column(jj);
                                ii = jj;
                                for (; ii < jb; ii++)
                                {
                                    ab[ii - jj, jj + j + kv + 1] = work13Column[ii];
                                }
                            }
                        }
                    }
                    else
                    {
                        // The panel reaches column n, so there are no trailing columns and only
                        // the ipiv entries are made global.
                        i = j;
                        for (; i < j + jb; i++)
                        {
                            ipiv[i] += j;
                        }
                    }
                    // Working from the panel's last column back to its first, each column's
                    // interchange is applied again to the multiplier columns j..jj-1, which undoes
                    // it there. This leaves L stored column by column as Dgbtrs replays it. The
                    // upper triangle of work31 is then copied back into its band position.
                    jj = j + jb - 1;
                    for (; jj >= j; jj--)
                    {
                        // ipiv is global now, so subtracting jj recovers the 1-based offset jp
                        // used during the panel.
                        jp = ipiv[jj] - jj;
                        if (jp != 1)
                        {
                            if (jp + jj < j + kl + 1)
                            {
                                lapack.Swap(jj - j, blockColumn.From(kv + jj - j + 1, ldab - 1), blockColumn.From(kv + jp + jj - j, ldab - 1));
                            }
                            else
                            {
                                lapack.Swap(jj - j, blockColumn.From(kv + jj - j + 1, ldab - 1), work31.Row(jp + jj - j - kl - 1));
                            }
                        }
                        nw = Math.Min(i3, jj - j + 1);
                        if (nw > 0)
                        {
                            lapack.Copy(nw, (ArraySlice<A>)work31.Column(jj - j), (ArraySlice<A>)ab.ColumnFrom(kv + kl - jj + j + 1, jj));
                        }
                    }
                    j += nb;
                }
            }
        }

        /// <summary>
        /// Solves A·X = B or Aᵀ·X = B for nrhs right-hand sides. It uses the band LU factors and
        /// the 1-based ipiv from Dgbtrf, and it overwrites b with X. ConjugateTranspose is handled
        /// exactly like Transpose.
        /// </summary>
        public static void Dgbtrs(TransposeOperation trans, int n, int kl, 
            int ku, int nrhs, Array2D<A> ab, Array1D<int> ipiv, 
            Array2D<A> b, out int info)
        {
            info = 0;
            LinearAlgebraOperations<A> lapack = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            bool lnoti;
            bool notrans;
            int i;
            int j;
            int kd;
            int l;
            int lm;
            int ldab = ab.LeadingDimension;
            int ldb = b.LeadingDimension;
            info = 0;
            notrans = trans == TransposeOperation.None;
            if (!notrans && !(trans == TransposeOperation.Transpose || trans == TransposeOperation.ConjugateTranspose))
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
            else if (ldb < System.Math.Max(1, n))
            {
                info = -10;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DGBTRS", -info);
                return;
            }
            if (n == 0 || nrhs == 0)
            {
                return;
            }
            // kd = kl+ku+1 is the band row of the first multiplier, one below the diagonal row
            // kl+ku. With kl = 0 there are no multipliers or interchanges, and only the triangular
            // solves run.
            kd = ku + kl + 1;
            lnoti = kl > 0;
            if (notrans)
            {
                if (lnoti)
                {
                    j = 0;
                    // This is the forward solve with L. For each column j, its interchange is
                    // applied to b, then lm multipliers times row j are subtracted from the
                    // following rows. The last column has no multipliers, so the loop ends at n-2.
                    // Example: n=4, kl=2 gives lm = 2, 2, 1 for j = 0, 1, 2.
                    for (; j <= n - 2; j++)
                    {
                        lm = Math.Min(kl, n - j - 1);
                        l = ipiv[j] - 1;
                        if (l != j)
                        {
                            lapack.Swap(nrhs, b.Row(l), b.Row(j));
                        }
                        lapack.RankUpdate(lm, nrhs, Operations<A>.Negate(one), (ArraySlice<A>)ab.ColumnFrom(kd, j), b.Row(j), b.From(j + 1, 0));
                    }
                }
                // After fill-in, U has kl+ku superdiagonals, so each column of b is solved with
                // that bandwidth.
                i = 0;
                for (; i < nrhs; i++)
                {
                    lapack.BandTriangularSolveInPlace(MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, n, kl + ku, ab, (ArraySlice<A>)b.Column(i));
                }
                return;
            }
            // The transposed case runs in reverse: first Uᵀ, then Lᵀ from the last column back,
            // with each interchange applied after its column's update.
            i = 0;
            for (; i < nrhs; i++)
            {
                lapack.BandTriangularSolveInPlace(MatrixTriangle.Upper, TransposeOperation.Transpose, MatrixDiagonal.NonUnitDiagonal, n, kl + ku, ab, (ArraySlice<A>)b.Column(i));
            }
            if (lnoti)
            {
                j = n - 2;
                for (; j >= 0; j--)
                {
                    lm = Math.Min(kl, n - j - 1);
                    lapack.MultiplyAndAddInPlace(TransposeOperation.Transpose, lm, nrhs, Operations<A>.Negate(one), b.From(j + 1, 0), (ArraySlice<A>)ab.ColumnFrom(kd, j), one, b.Row(j));
                    l = ipiv[j] - 1;
                    if (l != j)
                    {
                        lapack.Swap(nrhs, b.Row(l), b.Row(j));
                    }
                }
            }
        }

        /// <summary>
        /// Reduces A (m×n) and B (p×n) to the triangular form the generalized SVD starts from,
        /// using orthogonal U, V, Q and one shared column permutation. B keeps an l×l upper
        /// triangle in its last l columns. A keeps up to k upper-triangular rows just left of those
        /// columns, plus an upper-trapezoidal part of the last l columns. k and l are counts of
        /// diagonal entries above tola and tolb. U, V and Q are formed only for 'U', 'V' and 'Q',
        /// and lwork = -1 only stores the workspace size in work[0].
        /// </summary>
        public static void Dggsvp3(char jobu, char jobv, char jobq, int m, int p, int n,
            Array2D<A> a, Array2D<A> b, A tola, A tolb,
            out int k, out int l, Array2D<A> u, Array2D<A> v, Array2D<A> q,
            Array1D<int> iwork, Array1D<A> tau, Array1D<A> work,
            int lwork, out int info)
        {
            k = 0;
            l = 0;
            info = 0;
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            bool forwrd;
            bool wantq;
            bool wantu;
            bool wantv;
            bool lquery;
            int i;
            int j;
            int lwkopt;
            int lda = a.LeadingDimension;
            int ldb = b.LeadingDimension;
            int ldu = u.LeadingDimension;
            int ldv = v.LeadingDimension;
            int ldq = q.LeadingDimension;
            wantu = jobu == 'U';
            wantv = jobv == 'V';
            wantq = jobq == 'Q';
            forwrd = true;
            lquery = lwork == -1;
            lwkopt = 1;
            info = 0;
            if (!wantu && jobu != 'N')
            {
                info = -1;
            }
            else if (!wantv && jobv != 'N')
            {
                info = -2;
            }
            else if (!wantq && jobq != 'N')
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
            else if (lda < System.Math.Max(1, m))
            {
                info = -8;
            }
            else if (ldb < System.Math.Max(1, p))
            {
                info = -10;
            }
            else if (ldu < 1 || (wantu && ldu < m))
            {
                info = -16;
            }
            else if (ldv < 1 || (wantv && ldv < p))
            {
                info = -18;
            }
            else if (ldq < 1 || (wantq && ldq < n))
            {
                info = -20;
            }
            else if (lwork < 1 && !lquery)
            {
                info = -24;
            }
            // The size query takes the larger of the two Dgeqp3 optimal sizes and the lengths p
            // (when V is wanted), min(n,p), m, and n (when Q is wanted).
            if (info == 0)
            {
                ManagedLapack<A>.Dgeqp3(p, n, b, iwork, tau, work, -1, out info);
                lwkopt = Operations<A>.ToInt32.Invoke(work[0]);
                if (wantv)
                {
                    lwkopt = System.Math.Max(lwkopt, p);
                }
                lwkopt = System.Math.Max(lwkopt, System.Math.Min(n, p));
                lwkopt = System.Math.Max(lwkopt, m);
                if (wantq)
                {
                    lwkopt = System.Math.Max(lwkopt, n);
                }
                ManagedLapack<A>.Dgeqp3(m, n, a, iwork, tau, work, -1, out info);
                lwkopt = System.Math.Max(lwkopt, Operations<A>.ToInt32.Invoke(work[0]));
                lwkopt = System.Math.Max(1, lwkopt);
                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DGGSVP3", -info);
                return;
            }
            if (lquery)
                return;
            // Zeroed iwork leaves all n columns free for Dgeqp3's pivoting. The permutation chosen
            // for B is then applied to A's columns, so both matrices share the same Q.
            VectorOperations.SetValue<int>(n, 0, iwork);
            i = n;
            ManagedLapack<A>.Dgeqp3(p, n, b, iwork, tau, work, lwork, out info);
            ManagedLapack<A>.Dlapmt(forwrd, m, n, a, iwork);
            // l counts diagonal entries of B's pivoted R whose magnitude exceeds tolb. Example:
            // diagonal 5, 0.1 and 1e-14 with tolb = 1e-12 give l = 2.
            l = 0;
            i = 0;
            for (; i < System.Math.Min(p, n); i++)
            {
                if (Operations<A>.GreaterThan(Operations<A>.Abs.Invoke(b[i, i]), tolb))
                {
                    l = l + 1;
                }
            }
            // V is built from the Householder vectors below B's diagonal, before those entries are
            // cleared just after.
            if (wantv)
            {
                ManagedLapack<A>.Dlaset(MatrixTriangle.UpperAndLower, p, p, zero, zero, v);
                if (p > 1)
                {
                    ManagedLapack<A>.Dlacpy(MatrixTriangle.Lower, p - 1, n, b.From(1, 0), v.From(1, 0));
                }
                ManagedLapack<A>.Dorg2r(p, p, System.Math.Min(p, n), v, tau, work, out info);
            }
            // Only the l×n upper-trapezoidal part of B is kept: entries below the diagonal in the
            // first l-1 columns and every row from l on are zeroed.
            j = 0;
            for (; j <= l - 2; j++)
            {
                Array1D<A> bColumn = b.Column(j);
                VectorOperations.SetValue<A>(l - j - 1, zero, bColumn.From(j + 1));
                i = l;
            }
            if (p > l)
            {
                ManagedLapack<A>.Dlaset(MatrixTriangle.UpperAndLower, p - l, n, zero, zero, b.From(l, 0));
            }
            // Q starts as the identity, with B's column permutation applied.
            if (wantq)
            {
                ManagedLapack<A>.Dlaset(MatrixTriangle.UpperAndLower, n, n, zero, one, q);
                ManagedLapack<A>.Dlapmt(forwrd, n, n, q, iwork);
            }
            // When l < n, an RQ factorization of B's top l rows moves its triangle into the last l
            // columns. The same orthogonal factor is applied to A and Q from the right, and then
            // B's first n-l columns and the part below the triangle are zeroed.
            if (p >= l && n != l)
            {
                ManagedLapack<A>.Dgerq2(l, n, b, tau, work, out info);
                ManagedLapack<A>.Dormr2(MatrixOperationSide.Right, TransposeOperation.Transpose, m, n, l, b, tau, a, work, out info);
                if (wantq)
                {
                    ManagedLapack<A>.Dormr2(MatrixOperationSide.Right, TransposeOperation.Transpose, n, n, l, b, tau, q, work, out info);
                }
                ManagedLapack<A>.Dlaset(MatrixTriangle.UpperAndLower, l, n - l, zero, zero, b);
                j = n - l;
                for (; j < n; j++)
                {
                    Array1D<A> bColumn = b.Column(j);
                    VectorOperations.SetValue<A>(l - (j - n + l) - 1, zero, bColumn.From(j - n + l + 1));
                    i = l;
                }
            }
            // The second stage covers A's first n-l columns only. A pivoted QR there gives k
            // against tola, and Dorm2r applies its orthogonal factor to A's last l columns.
            VectorOperations.SetValue<int>(n - l, 0, iwork);
            i = n - l;
            ManagedLapack<A>.Dgeqp3(m, n - l, a, iwork, tau, work, lwork, out info);
            k = 0;
            i = 0;
            for (; i < System.Math.Min(m, n - l); i++)
            {
                if (Operations<A>.GreaterThan(Operations<A>.Abs.Invoke(a[i, i]), tola))
                {
                    k = k + 1;
                }
            }
            ManagedLapack<A>.Dorm2r(MatrixOperationSide.Left, TransposeOperation.Transpose, m, l, System.Math.Min(m, n - l), a, tau, a.From(0, n - l), work, out info);
            // U is formed from the reflectors of this QR of A.
            if (wantu)
            {
                ManagedLapack<A>.Dlaset(MatrixTriangle.UpperAndLower, m, m, zero, zero, u);
                if (m > 1)
                {
                    ManagedLapack<A>.Dlacpy(MatrixTriangle.Lower, m - 1, n - l, a.From(1, 0), u.From(1, 0));
                }
                ManagedLapack<A>.Dorg2r(m, m, System.Math.Min(m, n - l), u, tau, work, out info);
            }
            // This QR's column permutation is applied to Q's first n-l columns, matching A.
            if (wantq)
            {
                ManagedLapack<A>.Dlapmt(forwrd, n, n - l, q, iwork);
            }
            // Entries below the k-row trapezoid are cleared, along with every row from k down in
            // the first n-l columns.
            j = 0;
            for (; j <= k - 2; j++)
            {
                Array1D<A> aColumn = a.Column(j);
                VectorOperations.SetValue<A>(k - j - 1, zero, aColumn.From(j + 1));
                i = k;
            }
            if (m > k)
            {
                ManagedLapack<A>.Dlaset(MatrixTriangle.UpperAndLower, m - k, n - l, zero, zero, a.From(k, 0));
            }
            // When n-l > k, an RQ factorization of A's top k rows over those columns moves the
            // triangle to columns n-l-k..n-l-1, and Q is updated to match.
            if (n - l > k)
            {
                ManagedLapack<A>.Dgerq2(k, n - l, a, tau, work, out info);
                if (wantq)
                {
                    ManagedLapack<A>.Dormr2(MatrixOperationSide.Right, TransposeOperation.Transpose, n, n - l, k, a, tau, q, work, out info);
                }
                ManagedLapack<A>.Dlaset(MatrixTriangle.UpperAndLower, k, n - l - k, zero, zero, a);
                j = n - l - k;
                for (; j < n - l; j++)
                {
                    Array1D<A> aColumn = a.Column(j);
                    VectorOperations.SetValue<A>(k - (j - n + l + k) - 1, zero, aColumn.From(j - n + l + k + 1));
                    i = k;
                }
            }
            // Rows k..m-1 of A's last l columns are reduced by a QR factorization. Its reflectors
            // update columns k..m-1 of U, and the entries below the resulting triangle are zeroed.
            if (m > k)
            {
                ManagedLapack<A>.Dgeqr2(m - k, l, a.From(k, n - l), tau, work, out info);
                if (wantu)
                {
                    ManagedLapack<A>.Dorm2r(MatrixOperationSide.Right, TransposeOperation.None, m, m - k, System.Math.Min(m - k, l), a.From(k, n - l), tau, u.From(0, k), work, out info);
                }
                j = n - l;
                for (; j < n; j++)
                {
                    Array1D<A> aColumn = a.Column(j);
                    VectorOperations.SetValue<A>(m - (j - n + k + l) - 1, zero, aColumn.From(j - n + k + l + 1));
                    i = m;
                }
            }
            // The size estimate is stored again, because the factorizations above used work as
            // scratch.
            work[0] = Operations<A>.FromInt32(lwkopt);
        }

        /// <summary>
        /// Computes the generalized SVD of A (m×n) and B (p×n). Dggsvp3 reduces the pair to
        /// triangular form with ranks k and l, and Dtgsja then produces alpha and beta. iwork
        /// finally holds the sort interchanges for positions k..k+min(l,m-k)-1, while alpha itself
        /// stays in the order Dtgsja wrote.
        /// </summary>
        public static void Dggsvd3(char jobu, char jobv, char jobq, int m,
            int n, int p, out int k, out int l,
            Array2D<A> a, Array2D<A> b, Array1D<A> alpha, Array1D<A> beta,
            Array2D<A> u, Array2D<A> v, Array2D<A> q,
            Array1D<A> work, int lwork, Array1D<int> iwork, out int info)
        {
            k = 0;
            l = 0;
            info = 0;
            bool wantq;
            bool wantu;
            bool wantv;
            bool lquery;
            int i;
            int ibnd;
            int isub;
            int j;
            int ncycle;
            int lwkopt;
            A anorm;
            A bnorm;
            A smax;
            A temp;
            A tola = Operations<A>.Zero;
            A tolb = Operations<A>.Zero;
            A ulp;
            A unfl;
            int lda = a.LeadingDimension;
            int ldb = b.LeadingDimension;
            int ldu = u.LeadingDimension;
            int ldv = v.LeadingDimension;
            int ldq = q.LeadingDimension;
            wantu = jobu == 'U';
            wantv = jobv == 'V';
            wantq = jobq == 'Q';
            lquery = lwork == -1;
            lwkopt = 1;
            info = 0;
            if (!wantu && jobu != 'N')
            {
                info = -1;
            }
            else if (!wantv && jobv != 'N')
            {
                info = -2;
            }
            else if (!wantq && jobq != 'N')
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
            else if (lda < System.Math.Max(1, m))
            {
                info = -10;
            }
            else if (ldb < System.Math.Max(1, p))
            {
                info = -12;
            }
            else if (ldu < 1 || (wantu && ldu < m))
            {
                info = -16;
            }
            else if (ldv < 1 || (wantv && ldv < p))
            {
                info = -18;
            }
            else if (ldq < 1 || (wantq && ldq < n))
            {
                info = -20;
            }
            else if (lwork < 1 && !lquery)
            {
                info = -24;
            }
            if (info == 0)
            {
                // The preprocessing needs its own optimal size plus n, because work's first n
                // entries later serve as its tau. The result is at least 2n.
                ManagedLapack<A>.Dggsvp3(jobu, jobv, jobq, m, p, n, a, b, tola, tolb, out k, out l, u, v, q, iwork, work, work, -1, out info);
                lwkopt = n + Operations<A>.ToInt32.Invoke(work[0]);
                lwkopt = System.Math.Max(2 * n, lwkopt);
                lwkopt = System.Math.Max(1, lwkopt);
                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DGGSVD3", -info);
                return;
            }
            if (lquery)
                return;
            anorm = ManagedLapack<A>.Dlange(MatrixNorm.OneNorm, m, n, a, work);
            bnorm = ManagedLapack<A>.Dlange(MatrixNorm.OneNorm, p, n, b, work);
            ulp = ManagedLapack<A>.Dlamch("Precision");
            unfl = ManagedLapack<A>.Dlamch("Safe Minimum");
            // The tolerances scale with the larger dimension, the one-norm (floored at the safe
            // minimum) and the machine precision. Example: m=3, n=4 and anorm=2 give tola =
            // 4·2·ulp = 8·ulp.
            tola = Operations<A>.Multiply(Operations<A>.Multiply(Operations<A>.FromInt32(System.Math.Max(m, n)), Math<A>.Max(anorm, unfl)), ulp);
            tolb = Operations<A>.Multiply(Operations<A>.Multiply(Operations<A>.FromInt32(System.Math.Max(p, n)), Math<A>.Max(bnorm, unfl)), ulp);
            // work[0..n-1] serves as tau for the preprocessing, and the remaining lwork-n entries
            // serve as its workspace.
            ManagedLapack<A>.Dggsvp3(jobu, jobv, jobq, m, p, n, a, b, tola, tolb, out k, out l, u, v, q, iwork, work, work.From(n), lwork - n, out info);
            ManagedLapack<A>.Dtgsja(jobu, jobv, jobq, m, p, n, k, l, a, b, tola, tolb, alpha, beta, u, v, q, work, out ncycle, out info);
            // This is a selection sort on a copy of alpha. For each i, the largest value in
            // positions k+i..k+ibnd-1 is swapped into k+i, and iwork[k+i] records the 1-based
            // position it came from, or k+i+1 if none was larger. Example: k=0 with values 0.3,
            // 0.9, 0.5 gives iwork 2, 3, 3.
            CoreImplementations<A>.LinearAlgebra.Copy(n, (ArraySlice<A>)alpha, (ArraySlice<A>)work);
            // ibnd is capped by m-k as well as l, so the sort never goes past alpha entry m-1.
            ibnd = Math.Min(l, m - k);
            i = 0;
            for (; i < ibnd; i++)
            {
                isub = i + 1;
                smax = work[k + i];
                j = i + 2;
                for (; j <= ibnd; j++)
                {
                    temp = work[k + j - 1];
                    if (Operations<A>.GreaterThan(temp, smax))
                    {
                        isub = j;
                        smax = temp;
                    }
                }
                if (isub != i + 1)
                {
                    work[k + isub - 1] = work[k + i];
                    work[k + i] = smax;
                    iwork[k + i] = k + isub;
                }
                else
                {
                    iwork[k + i] = k + i + 1;
                }
            }
            // The size estimate is restored, because work was used as scratch.
            work[0] = Operations<A>.FromInt32(lwkopt);
        }

        /// <summary>
        /// Applies, to the m columns of v (n rows), the scaling and permutation recorded in lscale
        /// and rscale. Rows ilo-1..ihi-1 are scaled, and each row outside that range is swapped
        /// with the row whose 1-based index its entry holds. side selects rscale for right vectors
        /// and lscale for left ones. 'N' does nothing, 'S' only scales, 'P' only permutes, and 'B'
        /// does both.
        /// </summary>
        public static void Dggbak(char job, MatrixOperationSide side, int n, int ilo, int ihi, 
            Array1D<A> lscale, Array1D<A> rscale, int m, 
            Array2D<A> v, out int info)
        {
            info = 0;
            LinearAlgebraOperations<A> linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            bool leftv;
            bool rightv;
            int i;
            int k;
            int ldv = v.LeadingDimension;
            rightv = side == MatrixOperationSide.Right;
            leftv = side == MatrixOperationSide.Left;
            info = 0;
            if (!(job == 'N' || job == 'P' || job == 'S' || job == 'B'))
            {
                info = -1;
            }
            else if (!rightv && !leftv)
            {
                info = -2;
            }
            else if (n < 0)
            {
                info = -3;
            }
            else if (ilo < 1)
            {
                info = -4;
            }
            else if (n == 0 && ihi == 0 && ilo != 1)
            {
                info = -4;
            }
            else if (n > 0 && (ihi < ilo || ihi > System.Math.Max(1, n)))
            {
                info = -5;
            }
            else if (n == 0 && ilo == 1 && ihi != 0)
            {
                info = -5;
            }
            else if (m < 0)
            {
                info = -8;
            }
            else if (ldv < System.Math.Max(1, n))
            {
                info = -10;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DGGBAK", -info);
                return;
            }
            if (n == 0)
                return;
            if (m == 0)
                return;
            if (job == 'N')
                return;
            // With ilo = ihi, the scaling step is skipped.
            if (ilo != ihi)
            {   
                if (job == 'S' || job == 'B')
                {
                    // Scaling runs before any interchange, so rows ilo-1..ihi-1 are scaled in
                    // their balanced positions.
                    if (rightv)
                    {
                        i = ilo - 1;
                        for (; i < ihi; i++)
                        {
                            linearAlgebra.MultiplyInPlace(m, rscale[i], v.Row(i));
                        }
                    }
                    if (leftv)
                    {
                        i = ilo - 1;
                        for (; i < ihi; i++)
                        {
                            linearAlgebra.MultiplyInPlace(m, lscale[i], v.Row(i));
                        }
                    }
                }
            }
            if (job == 'P' || job == 'B')
            {
                if (rightv)
                {
                    // Entries outside ilo..ihi hold row indices rather than scale factors, so they
                    // are read with ToInt32. Rows before ilo are processed from ilo-2 down to 0
                    // and rows after ihi upward, and reversing either direction would compose a
                    // different permutation.
                    if (ilo != 1)
                    {
                        i = ilo - 2;
                        for (; i >= 0; i--)
                        {
                            k = Operations<A>.ToInt32.Invoke(rscale[i]) - 1;
                            if (k != i)
                            {
                                linearAlgebra.Swap(m, v.Row(i), v.Row(k));
                            }
                        }
                    }
                    if (ihi != n)
                    {
                        i = ihi;
                        for (; i < n; i++)
                        {
                            k = Operations<A>.ToInt32.Invoke(rscale[i]) - 1;
                            if (k != i)
                            {
                                linearAlgebra.Swap(m, v.Row(i), v.Row(k));
                            }
                        }
                    }
                }
                if (leftv)
                {
                    if (ilo != 1)
                    {
                        i = ilo - 2;
                        for (; i >= 0; i--)
                        {
                            k = Operations<A>.ToInt32.Invoke(lscale[i]) - 1;
                            if (k != i)
                            {
                                linearAlgebra.Swap(m, v.Row(i), v.Row(k));
                            }
                        }
                    }
                    if (ihi != n)
                    {
                        i = ihi;
                        for (; i < n; i++)
                        {
                            k = Operations<A>.ToInt32.Invoke(lscale[i]) - 1;
                            if (k != i)
                            {
                                linearAlgebra.Swap(m, v.Row(i), v.Row(k));
                            }
                        }
                    }
                }
            }
        }
    }
}
