/*
 * Builds and applies the orthogonal matrices that Householder factorizations leave in a as
 * reflector vectors, with their scale factors in tau. The apply routines (Dormqr, Dormql and their
 * unblocked forms Dorm2r and Dorm2l) multiply c in place by Q or Q' from either side. Dormhr and
 * Dormtr only shift the offsets into a, tau and c, then hand the work to those routines. The
 * generate routines overwrite a with Q itself: Dorgqr splits the job between a blocked loop and
 * Dorg2r, Dorghr shifts Hessenberg reflectors and then calls Dorgqr, and Dorgl2 handles reflectors
 * stored in rows. Every routine turns a bad argument into a negative info, and each one that takes
 * lwork treats -1 as a size query and leaves a workspace size in work[0].
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    partial class ManagedLapack<A>
    {
        /// <summary>
        /// Multiplies c by Q or Q' in place, where Q is the product of k reflectors stored from the
        /// diagonal down in the columns of a, with scales in tau. Large problems go through blocks
        /// of nb reflectors; small ones, or cases with too little workspace, go to Dorm2r.
        /// </summary>
        public static void Dormqr(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k,
            Array2D<A> a, Array1D<A> tau, Array2D<A> c, Array1D<A> work, int lwork, out int info)
        {
            info = 0;
            Boolean left, notran, lquery;
            int i = 0;
            int i1 = 0;
            int i2 = 0;
            int i3 = 0;
            int ib = 0;
            int ic = 0;
            int iinfo = 0;
            int iwt = 0;
            int jc = 0;
            int ldwork = 0;
            int lwkopt = 0;
            int mi = 0;
            int nb = 0;
            int ni = 0;
            int nq = 0;
            int nw = 0;

            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;

            info = 0;
            left = side == MatrixOperationSide.Left;
            notran = trans == TransposeOperation.None;
            // An lwork of -1 asks only for a size. The arguments are still checked, work[0]
            // receives the optimal size, and c is not touched.
            lquery = (lwork == -1);
            //
            // NQ is the order of Q and NW is the minimum dimension of WORK
            //
            if (left)
            {
                // Q acts on the m rows of c from the left or on its n columns from the right, so
                // nq is that count and nw is the other dimension. Example: left with m = 5 and n =
                // 3 gives nq = 5 and nw = 3.
                nq = m;
                nw = n;
            }
            else
            {
                nq = n;
                nw = m;
            }
            // The checks stop at the first failure, so info holds the fixed negative code of only
            // the earliest bad argument.
            if (!left && side != MatrixOperationSide.Right)
            {
                info = -1;
            }
            else if (!notran && trans != TransposeOperation.Transpose)
            {
                info = -2;
            }
            else if (m < 0)
            {
                info = -3;
            }
            else if (n < 0)
            {
                info = -4;
            }
            else if (k < 0 || k > nq)
            {
                info = -5;
            }
            else if (lda < Math.Max(1, nq))
            {
                info = -7;
            }
            else if (ldc < Math.Max(1, m))
            {
                info = -10;
            }
            else if (lwork < Math.Max(1, nw) && !lquery)
            {
                info = -12;
            }
            if (info == 0)
            {
                // nb is capped at 64 because the triangular-factor area at the end of work holds
                // at most 64 columns of 65 rows, and 64 × 65 is the 4160 added to lwkopt.
                nb = Math.Min(64, ManagedLapack<A>.Ilaenv(1, "DORMQR",
                    ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(), m, n, k, -1));
                // Example: nw = 100 and nb = 32 give lwkopt = 3200 + 4160 = 7360.
                lwkopt = Math.Max(1, nw) * nb + 4160;
                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                // ReportError receives the positive code. On this path neither c nor work[0] is
                // written.
                ManagedLapack.ReportError("DORMQR", -info);
                return;
            }
            else if (lquery)
            {
                // The query returns only after validation, so a bad argument is still reported
                // during a size query.
                return;
            }
            //
            // Quick return if possible
            //
            if (m == 0 || n == 0 || k == 0)
            {
                work[0] = Operations<A>.FromInt32(1);
                return;
            }
            // nbmin is the smallest block size for which the blocked path is used.
            int nbmin = 2;
            ldwork = nw;
            if (nb > 1 && nb < k)
            {
                // When lwork cannot hold the nw×nb scratch block plus the factor area, nb shrinks
                // to what fits. Example: lwork = 5160 and nw = 100 give nb = (5160 − 4160) / 100 =
                // 10. An lwork below 4160 makes nb zero or negative, which falls under nbmin and
                // selects the unblocked path.
                if (lwork < nw * nb + 4160)
                {
                    nb = (lwork - 4160) / ldwork;
                    nbmin = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DORMQR",
                        ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(), m, n, k, -1));
                }
            }
            //
            if (nb < nbmin || nb >= k)
            {
                //
                // Use unblocked code
                //
                ManagedLapack<A>.Dorm2r(side, trans, m, n, k, a, tau, c, work, out iinfo);
            }
            else
            {
                //
                // Use blocked code
                //
                iwt = nw * nb;
                // Q' from the left and Q from the right need the first reflector applied first, so
                // their blocks ascend; the other two cases descend. i1, i2 and i3 are a one-based
                // start, end and step.
                if ((left && !notran) || (!left & notran))
                {
                    i1 = 1;
                    i2 = k;
                    i3 = nb;
                }
                else
                {
                    // Example of a descending walk: k = 10 and nb = 4 give i1 = 9, so the
                    // zero-based i visits 8, 4 and 0 with block widths 2, 4 and 4. The short block
                    // is handled first.
                    i1 = ((k - 1) / nb) * nb + 1;
                    i2 = 1;
                    i3 = -nb;
                }
                //
                if (left)
                {
                    // The dimension of c that Q does not act on stays at full size for every
                    // block. The other dimension is set inside the loop.
                    ni = n;
                    jc = 0;
                }
                else
                {
                    mi = m;
                    ic = 0;
                }
                //
                i = i1 - 1;
                // i is zero-based, which is why it is compared with i2 − 1. The direction of the
                // test follows the sign of the step.
                while (i3 > 0 ? i <= i2 - 1 : i >= i2 - 1)
                {
                    //
                    ib = Math.Min(nb, k - i);
                    //
                    // Form the triangular factor of the block reflector
                    // H = H(i) H(i+1) . . . H(i+ib-1)
                    //
                    ManagedLapack<A>.Dlarft('F', 'C', nq - i, ib, a.From(i, i), tau.From(i),
                        work.AsArray2DFrom(iwt, 65));
                    // The reflectors of block i start at row i, so only the part of c from row i
                    // (left) or column i (right) onward changes. T lives at work[iwt] with leading
                    // dimension 65, and work from offset 0 serves Dlarfb as an nw-row scratch
                    // block.
                    if (left)
                    {
                        //
                        // H or H' is applied to C(i:m,1:n)
                        //
                        mi = m - i;
                        ic = i;
                    }
                    else
                    {
                        //
                        // H or H' is applied to C(1:m,i:n)
                        //
                        ni = n - i;
                        jc = i;
                    }
                    //
                    // Apply H or H'
                    //
                    ManagedLapack<A>.Dlarfb(side, trans, 'F', 'C', mi, ni, ib, a.From(i, i),
                        work.AsArray2DFrom(iwt, 65), c.From(ic, jc), work.AsArray2DFrom(0, ldwork));
                    i += i3;
                }
            }
            // work[0] reports the optimal size even when nb was reduced, so a caller can size work
            // correctly next time.
            work[0] = Operations<A>.FromInt32(lwkopt);
        }
        /// <summary>
        /// Applies the orthogonal matrix from a Hessenberg reduction to c. Only the nh = ihi - ilo
        /// reflectors between ilo and ihi are nontrivial, so this hands a shifted QR-style call to
        /// Dormqr.
        /// </summary>
        public static void Dormhr(MatrixOperationSide side, TransposeOperation trans, int m, int n, int ilo, int ihi,
            Array2D<A> a, Array1D<A> tau, Array2D<A> c, Array1D<A> work, int lwork, out int info)
        {
            info = 0;
            Boolean left, lquery;
            int i1 = 0;
            int i2 = 0;
            int iinfo = 0;
            int lwkopt = 0;
            int nb = 0;
            int nh = 0;
            int nq = 0;
            int nw = 0;
            int mi = 0;
            int ni = 0;
            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;
            info = 0;
            // nh is the number of reflectors, and ilo is treated as one-based. Example: ilo = 2
            // and ihi = 6 give 4 reflectors.
            nh = ihi - ilo;
            left = side == MatrixOperationSide.Left;
            lquery = (lwork == -1);
            //
            // NQ is the order of Q and NW is the minimum dimension of WORK
            //
            if (left)
            {
                nq = m;
                nw = n;
            }
            else
            {
                nq = n;
                nw = m;
            }
            // Validation follows Dormqr, with ilo required to lie in 1..max(1, nq) and ihi in
            // min(ilo, nq)..nq.
            if (!left && side != MatrixOperationSide.Right)
            {
                info = -1;
            }
            else if (trans != TransposeOperation.None && trans != TransposeOperation.Transpose)
            {
                info = -2;
            }
            else if (m < 0)
            {
                info = -3;
            }
            else if (n < 0)
            {
                info = -4;
            }
            else if (ilo < 1 || ilo > Math.Max(1, nq))
            {
                info = -5;
            }
            else if (ihi < Math.Min(ilo, nq) || ihi > nq)
            {
                info = -6;
            }
            else if (lda < Math.Max(1, nq))
            {
                info = -8;
            }
            else if (ldc < Math.Max(1, m))
            {
                info = -11;
            }
            else if (lwork < Math.Max(1, nw) && !lquery)
            {
                info = -13;
            }
            if (info == 0)
            {
                if (left)
                {
                    // The block size is requested for the nh-sized problem that Dormqr will
                    // actually receive.
                    nb = ManagedLapack<A>.Ilaenv(1, "DORMQR", ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(),
                        nh, n, nh, -1);
                }
                else
                {
                    nb = ManagedLapack<A>.Ilaenv(1, "DORMQR", ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(),
                        m, nh, nh, -1);
                }
                lwkopt = Math.Max(1, nw) * nb;
                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DORMHR", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }
            //
            // Quick return if possible
            //
            if (m == 0 || n == 0 || nh == 0)
            {
                work[0] = Operations<A>.FromInt32(1);
                return;
            }

            // From the left, Q touches the nh rows of c starting at zero-based row ilo, so c is
            // offset by rows. From the right it is offset by columns instead.
            if (left)
            {
                mi = nh;
                ni = n;
                i1 = ilo;
                i2 = 0;
            }
            else
            {
                mi = m;
                ni = nh;
                i1 = 0;
                i2 = ilo;
            }
            // Each reflector sits one column left of its first row. a.From(ilo, ilo − 1) and
            // tau.From(ilo − 1) therefore give Dormqr an ordinary QR layout. Example: ilo = 1 and
            // ihi = 4 give nh = 3, a starting at row 1 of column 0, and, from the left, c starting
            // at row 1.
            ManagedLapack<A>.Dormqr(side, trans, mi, ni, nh, a.From(ilo, ilo - 1), tau.From(ilo - 1),
                c.From(i1, i2), work, lwork, out iinfo);
            work[0] = Operations<A>.FromInt32(lwkopt);
        }
        /// <summary>
        /// Overwrites the first n columns of a (which requires n ≤ m) with the leading columns of
        /// Q. Q is the product of k reflectors, and reflector i is stored in column i from the
        /// diagonal down, with scale tau[i].
        /// </summary>
        public static void Dorg2r(int m, int n, int k, Array2D<A> a, Array1D<A> tau, Array1D<A> work, out int info)
        {
            info = 0;
            A one = Operations<A>.One, zero = Operations<A>.Zero;
            //
            // Test the input arguments
            //
            int j = 0;

            int lda = a.LeadingDimension;

            info = 0;
            if (m < 0)
            {
                info = -1;
            }
            else if (n < 0 || n > m)
            {
                info = -2;
            }
            else if (k < 0 || k > n)
            {
                info = -3;
            }
            else if (lda < Math.Max(1, m))
            {
                info = -5;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DORG2R", -info);
                return;
            }

            //
            // Quick return if possible
            //
            if (n <= 0)
            {
                return;
            }
            //
            // Initialise columns k+1:n to columns of the unit matrix
            //
            for (j = k; j < n; j++)
            {
                // Columns k..n−1 have no reflector of their own. They start as identity columns,
                // and only earlier reflectors change them.
                Array1D<A> Aj = a.Column(j);
                VectorOperations.SetValue(m, zero, Aj);
                a[j, j] = one;
            }
            // Reflectors are processed last to first, so each H(i) acts on columns that already
            // hold the product of the later ones.
            for (int i = k - 1; i >= 0; i--)
            {

                //
                // Apply H(i) to A(i:m,i:n) from the left
                //
                Array1D<A> Ai = a.Column(i);
                // Writing one on the diagonal completes column i from row i down as the reflector
                // vector v. H(i) is then applied from the left to the trailing columns.
                // Overwriting the diagonal does no harm because column i is rebuilt right after.
                if ((i + 1) < n)
                {
                    a[i, i] = one;
                    ManagedLapack<A>.Dlarf(MatrixOperationSide.Left, m - i, n - i - 1, (ArraySlice<A>)a.ColumnFrom(i, i), tau[i], a.From(i, i + 1), work);
                }
                // Column i of H(i) equals e_i − tau·v, because v has a one at position i. Below
                // the diagonal this is −tau times v.
                if ((i + 1) < m)
                {
                    CoreImplementations<A>.LinearAlgebra.MultiplyInPlace(m - i - 1, Operations<A>.Negate(tau[i]), (ArraySlice<A>)a.ColumnFrom(i + 1, i));
                }
                // The diagonal becomes 1 − tau. Example: tau = 1.5 and v below the diagonal = (2,
                // −1) give the column (…, −0.5, −3, 1.5), with zeros above.
                a[i, i] = Operations<A>.Subtract(one, tau[i]);
                //
                // Set A(1:i-1,i) to zero
                //
                VectorOperations.SetValue(i, zero, Ai);
            }
        }
        /// <summary>
        /// Generates the same Q as Dorg2r, but by blocks. The trailing columns are produced
        /// unblocked, and earlier blocks of nb reflectors are then applied through a triangular
        /// factor.
        /// </summary>
        public static void Dorgqr(int m, int n, int k, Array2D<A> a, Array1D<A> tau, Array1D<A> work, int lwork,
            out int info)
        {
            info = 0;
            A zero = Operations<A>.Zero;
            Boolean lquery;
            int i = 0;
            int j = 0;
            int nbmin = 0;
            int iinfo = 0;
            int ib = 0;
            int iws = 0;
            int ki = 0;
            int kk = 0;
            int ldwork = 0;
            int lwkopt = 0;
            int nb = 0;
            int nx = 0;

            int lda = a.LeadingDimension;

            info = 0;
            // The optimal size goes into work[0] before the arguments are checked.
            nb = ManagedLapack<A>.Ilaenv(1, "DORGQR", " ", m, n, k, -1);
            lwkopt = Math.Max(1, n) * nb;
            work[0] = Operations<A>.FromInt32(lwkopt);
            lquery = (lwork == -1);
            if (m < 0)
            {
                info = -1;
            }
            else if (n < 0 || n > m)
            {
                info = -2;
            }
            else if (k < 0 || k > n)
            {
                info = -3;
            }
            else if (lda < Math.Max(1, m))
            {
                info = -5;
            }
            else if (lwork < Math.Max(1, n) && !lquery)
            {
                info = -8;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DORGQR", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }
            //
            // Quick return if possible
            //
            if (n <= 0)
            {
                work[0] = Operations<A>.FromInt32(1);
                return;
            }
            // iws tracks the workspace actually used. It stays n when no blocking happens.
            nbmin = 2;
            //
            nx = 0;
            iws = n;
            // nx is the crossover point: roughly the last nx reflectors are generated by unblocked
            // code.
            if ((nb > 1) && (nb < k))
            {
                //
                // Determine when to cross over from blocked to unblocked code.
                //
                nx = Math.Max(0, ManagedLapack<A>.Ilaenv(3, "DORGQR", " ", m, n, k, -1));
                if (nx < k)
                {
                    //
                    // Determine if workspace is large enough for blocked code.
                    //
                    ldwork = n;
                    // Blocked code needs n × nb entries. With less, nb drops to lwork / n.
                    // Example: n = 50 and lwork = 400 give nb = 8. If that is below nbmin, the
                    // following test selects unblocked code.
                    iws = ldwork * nb;
                    if (lwork < iws)
                    {
                        //
                        // Not enough workspace to use optimal NB:  reduce NB and
                        // determine the minimum value of NB.
                        //
                        nb = lwork / ldwork;
                        nbmin = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DORGQR", " ", m, n, k, -1));
                    }
                }
            }
            //
            if ((nb >= nbmin) && (nb < k) && (nx < k))
            {
                //
                // Use blocked code after the last block.
                // The first kk columns are handled by the block method.
                //
                ki = (k - nx - 1) / nb * nb;
                // ki is the start of the last block before the crossover, and kk is the number of
                // columns left to blocked code. Example: k = 100, nx = 20 and nb = 32 give ki = 79
                // / 32 × 32 = 64 and kk = min(100, 96) = 96. Blocks then start at 64, 32 and 0,
                // and Dorg2r handles columns 96 onward with the last 4 reflectors.
                kk = Math.Min(k, ki + nb);
                //
                // Set A(1:kk,kk+1:n) to zero.
                //
                for (j = kk; j < n; j++)
                {
                    // Rows above kk in columns kk..n−1 must start at zero, because Dorg2r only
                    // sees the submatrix from (kk, kk). The blocked reflectors fill these rows in
                    // later.
                    Array1D<A> Aj = a.Column(j);
                    VectorOperations.SetValue(kk, zero, Aj);
                }
            }
            else
            {
                // kk = 0 hands the whole problem to Dorg2r.
                kk = 0;
            }
            //


            if (kk < n)
            {
                //
                // Use unblocked code for the last or only block.
                //
                ManagedLapack<A>.Dorg2r(m - kk, n - kk, k - kk, a.From(kk, kk), tau.From(kk), work, out iinfo);
            }
            // The unblocked tail runs first. The blocked loop then walks from ki down to 0, so
            // each block's reflectors are applied to columns that are already generated.
            if (kk > 0)
            {
                //
                // Use blocked code
                //
                for (i = ki; -nb > 0 ? i <= 0 : i >= 0; i += -nb)
                {
                    ib = Math.Min(nb, k - i);
                    // When a block reaches column n there is nothing to its right to update. Work
                    // holds T at offset 0 and the Dlarfb scratch from offset ib, both with leading
                    // dimension n.
                    if ((i + ib) < n)
                    {
                        //
                        // Form the triangular factor of the block reflector
                        // H = H(i) H(i+1) . . . H(i+ib-1)
                        //
                        ManagedLapack<A>.Dlarft('F', 'C', m - i, ib, a.From(i, i), tau.From(i), work.AsArray2DFrom(0, ldwork));
                        //
                        // Apply H to A(i:m,i+ib:n) from the left
                        //
                        ManagedLapack<A>.Dlarfb(MatrixOperationSide.Left, TransposeOperation.None, 'F',
                            'C', m - i, n - i - ib, ib, a.From(i, i), work.AsArray2DFrom(0, ldwork),
                            a.From(i, i + ib), work.AsArray2DFrom(ib, ldwork));
                    }
                    //
                    // Apply H to rows i:m of current block
                    //
                    ManagedLapack<A>.Dorg2r(m - i, ib, ib, a.From(i, i), tau.From(i), work, out iinfo);
                    //
                    // Set rows 1:i-1 of current block to zero
                    //
                    for (j = i; j < i + ib; j++)
                    {
                        // Rows 0..i−1 of this block's columns become zero. The blocks processed
                        // later start at smaller i and fill these rows when they update the
                        // columns to their right.
                        Array1D<A> Aj = a.Column(j);
                        VectorOperations.SetValue(i, zero, Aj);
                    }
                }
            }
            // work[0] reports iws, the workspace this call used, not lwkopt.
            work[0] = Operations<A>.FromInt32(iws);
        }
        /// <summary>
        /// Generates the full n×n Q of a Hessenberg reduction in place. Q is the identity outside
        /// zero-based rows and columns ilo..ihi−1, and inside that range it is the Q built from nh
        /// reflectors.
        /// </summary>
        public static void Dorghr(int n, int ilo, int ihi, Array2D<A> a, Array1D<A> tau, Array1D<A> work, int lwork,
            out int info)
        {
            info = 0;
            A zero = Operations<A>.Zero, one = Operations<A>.One;
            Boolean lquery;
            int iinfo = 0;
            int j = 0;
            int lwkopt = 0;
            int nb = 0;
            int nh = 0;

            int lda = a.LeadingDimension;

            info = 0;
            nh = ihi - ilo;
            lquery = (lwork == -1);
            if (n < 0)
            {
                info = -1;
            }
            else if (ilo < 1 || ilo > Math.Max(1, n))
            {
                info = -2;
            }
            else if (ihi < Math.Min(ilo, n) || ihi > n)
            {
                info = -3;
            }
            else if (lda < Math.Max(1, n))
            {
                info = -5;
            }
            else if (lwork < Math.Max(1, nh) && !lquery)
            {
                info = -8;
            }
            if (info == 0)
            {
                // The block size and optimal workspace are based on the nh×nh Dorgqr call made at
                // the end.
                nb = ManagedLapack<A>.Ilaenv(1, "DORGQR", " ", nh, nh, nh, -1);
                lwkopt = Math.Max(1, nh) * nb;
                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DORGHR", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }
            //
            // Quick return if possible
            //
            if (n == 0)
            {
                work[0] = Operations<A>.FromInt32(1);
                return;
            }
            //
            // Shift the vectors which define the elementary reflectors one
            // column to the right, and set the first ilo and the last n-ihi
            // rows and columns to those of the unit matrix
            //
            for (j = ihi - 1; j >= ilo; j--)
            {
                // Columns are processed right to left so that column j − 1 is read before it is
                // overwritten. Column j gets zeros above row j, the entries of column j − 1 from
                // row j + 1 to ihi − 1, and zeros from row ihi on. Its diagonal entry is not set
                // here.
                Array1D<A> Aj = a.Column(j);
                VectorOperations.SetValue(j, zero, Aj);
                VectorOperations.Copy(ihi - j - 1, a.ColumnFrom(j + 1, j - 1), Aj.From(j + 1));
                VectorOperations.SetValue(n - ihi, zero, Aj.From(ihi));
            }
            // The first ilo columns, one-based 1..ilo, become identity columns.
            for (j = 0; j < ilo; j++)
            {
                Array1D<A> Aj = a.Column(j);
                VectorOperations.SetValue(n, zero, Aj);
                a[j, j] = one;
            }
            // Columns ihi..n−1 also become identity columns.
            for (j = ihi; j < n; j++)
            {
                Array1D<A> Aj = a.Column(j);
                VectorOperations.SetValue(n, zero, Aj);
                a[j, j] = one;
            }
            // Dorgqr works on the nh×nh block at (ilo, ilo), and tau is offset by ilo − 1 to
            // match. Example: n = 6, ilo = 2 and ihi = 5 give nh = 3, a block over zero-based rows
            // and columns 2..4, and tau[1..3].
            if (nh > 0)
            {
                //
                // Generate Q(ilo+1:ihi,ilo+1:ihi)
                //
                ManagedLapack<A>.Dorgqr(nh, nh, nh, a.From(ilo, ilo), tau.From(ilo - 1), work, lwork, out iinfo);
            }
            work[0] = Operations<A>.FromInt32(lwkopt);
        }
        /// <summary>
        /// Applies k reflectors one at a time to c from either side. Reflector i is column i of a,
        /// with its unit element at row nq − k + i and its other entries above that row.
        /// </summary>
        public static void Dorm2l(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k,
            Array2D<A> a, Array1D<A> tau, Array2D<A> c, Array1D<A> work, out int info)
        {
            info = 0;
            A one = Operations<A>.One;
            Boolean left, notran;
            int i = 0;
            int i1 = 0;
            int i2 = 0;
            int i3 = 0;
            int mi = 0;
            int ni = 0;
            int nq = 0;
            A aii = Operations<A>.Zero;

            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;


            info = 0;
            left = side == MatrixOperationSide.Left;
            notran = trans == TransposeOperation.None;
            //
            // NQ is the order of Q
            //
            if (left)
            {
                nq = m;
            }
            else
            {
                nq = n;
            }
            if (!left && side != MatrixOperationSide.Right)
            {
                info = -1;
            }
            else if (!notran && trans != TransposeOperation.Transpose)
            {
                info = -2;
            }
            else if (m < 0)
            {
                info = -3;
            }
            else if (n < 0)
            {
                info = -4;
            }
            else if (k < 0 || k > nq)
            {
                info = -5;
            }
            else if (lda < Math.Max(1, nq))
            {
                info = -7;
            }
            else if (ldc < Math.Max(1, m))
            {
                info = -10;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DORM2L", -info);
                return;
            }

            //
            // Quick return if possible
            //
            if (m == 0 || n == 0 || k == 0)
            {
                return;
            }
            // Left without transpose, or right with transpose, walks i upward; the other two cases
            // walk downward.
            if ((left & notran) || (!left && !notran))
            {
                i1 = 1;
                i2 = k;
                i3 = 1;
            }
            else
            {
                i1 = k;
                i2 = 1;
                i3 = -1;
            }
            // Only the dimension of c that Q acts on changes from one reflector to the next.
            if (left)
            {
                ni = n;
            }
            else
            {
                mi = m;
            }
            i = i1 - 1;
            while (i3 > 0 ? i <= i2 - 1 : i >= i2 - 1)
            {
                // Reflector i ends at row nq − k + i, so it affects only the first m − k + i + 1
                // rows (left) or columns (right) of c. Example: m = 6, k = 3 and i = 0 give mi =
                // 4.
                if (left)
                {
                    //
                    // H(i) is applied to C(1:m-k+i,1:n)
                    //
                    mi = m - k + i + 1;
                }
                else
                {
                    //
                    // H(i) is applied to C(1:m,1:n-k+i)
                    //
                    ni = n - k + i + 1;
                }
                //
                // Apply H(i)
                //
                aii = a[nq - k + i, i];
                // The stored value is saved and replaced by the implicit unit entry for Dlarf,
                // then restored afterwards, so a comes back unchanged.
                a[nq - k + i, i] = one;
                ManagedLapack<A>.Dlarf(side, mi, ni, (ArraySlice<A>)a.Column(i), tau[i], c, work);
                a[nq - k + i, i] = aii;
                i += i3;
            }
        }
        /// <summary>
        /// This is the QL counterpart of Dormqr and uses the same 4160-cell factor area. It returns
        /// early for m or n equal to zero, and in that case nb stays at zero.
        /// </summary>
        public static void Dormql(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k,
            Array2D<A> a, Array1D<A> tau, Array2D<A> c, Array1D<A> work, int lwork, out int info)
        {
            info = 0;
            Boolean left, notran, lquery;
            int i = 0;
            int i1 = 0;
            int i2 = 0;
            int i3 = 0;
            int ib = 0;
            int nbmin = 0;
            int iinfo = 0;
            int ldwork = 0;
            int lwkopt = 0;
            int mi = 0;
            int nb = 0;
            int ni = 0;
            int nq = 0;
            int nw = 0;
            int iwt = 0;

            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;
            info = 0;
            left = side == MatrixOperationSide.Left;
            notran = trans == TransposeOperation.None;
            lquery = (lwork == -1);
            //
            // NQ is the order of Q and NW is the minimum dimension of WORK
            //
            if (left)
            {
                nq = m;
                // nw here already includes the max with 1, so the lwork check and ldwork use it
                // directly.
                nw = Math.Max(1, n);
            }
            else
            {
                nq = n;
                nw = Math.Max(1, m);
            }
            if (!left && side != MatrixOperationSide.Right)
            {
                info = -1;
            }
            else if (!notran && trans != TransposeOperation.Transpose)
            {
                info = -2;
            }
            else if (m < 0)
            {
                info = -3;
            }
            else if (n < 0)
            {
                info = -4;
            }
            else if (k < 0 || k > nq)
            {
                info = -5;
            }
            else if (lda < Math.Max(1, nq))
            {
                info = -7;
            }
            else if (ldc < Math.Max(1, m))
            {
                info = -10;
            }
            else if (lwork < nw && !lquery)
            {
                info = -12;
            }
            if (info == 0)
            {
                if (m == 0 || n == 0)
                {
                    lwkopt = 1;
                }
                else
                {
                    nb = Math.Min(64, ManagedLapack<A>.Ilaenv(1, "DORMQL",
                        ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(), m, n, k, -1));
                    // Example: nw = 40 and nb = 16 give lwkopt = 640 + 4160 = 4800.
                    lwkopt = nw * nb + 4160;
                }
                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DORMQL", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }
            //
            // Quick return if possible
            //
            if (m == 0 || n == 0)
            {
                // A k of zero does not return here. Since nb ≥ k or nb < nbmin, Dorm2l is chosen
                // below, and it returns immediately for k = 0.
                return;
            }
            nbmin = 2;
            ldwork = nw;
            if (nb > 1 && nb < k)
            {
                if (lwork < nw * nb + 4160)
                {
                    // This is the same reduction as in Dormqr: nb becomes what fits after the
                    // 4160-entry factor area, and a small lwork pushes it under nbmin.
                    nb = (lwork - 4160) / ldwork;
                    nbmin = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DORMQL",
                        ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(), m, n, k, -1));
                }
            }

            if (nb < nbmin || nb >= k)
            {
                //
                // Use unblocked code
                //
                ManagedLapack<A>.Dorm2l(side, trans, m, n, k, a, tau, c, work, out iinfo);
            }
            else
            {
                //
                // Use blocked code
                //
                iwt = nw * nb;
                // Blocks ascend for left without transpose or right with transpose, and otherwise
                // descend from ((k − 1) / nb) × nb + 1, as in Dormqr.
                if ((left & notran) || (!left && !notran))
                {
                    i1 = 1;
                    i2 = k;
                    i3 = nb;
                }
                else
                {
                    i1 = ((k - 1) / nb) * nb + 1;
                    i2 = 1;
                    i3 = -nb;
                }

                if (left)
                {
                    ni = n;
                }
                else
                {
                    mi = m;
                }

                i = i1 - 1;
                while (i3 > 0 ? i <= i2 - 1 : i >= i2 - 1)
                {
                    ib = Math.Min(nb, k - i);
                    //
                    // Form the triangular factor of the block reflector
                    // H = H(i+ib-1) . . . H(i+1) H(i)
                    //
                    ManagedLapack<A>.Dlarft('B', 'C', nq - k + i + ib, ib, a.From(0, i), tau.From(i),
                        work.AsArray2DFrom(iwt, 65));
                    // The block's reflectors are columns i..i+ib−1 of a, running from row 0 down
                    // to row nq − k + i + ib − 1. 'B' builds T for the backward product, and only
                    // that many leading rows or columns of c change, so c is passed without an
                    // offset. Example: m = 10, k = 4, i = 0 and ib = 2 give mi = 8.
                    if (left)
                    {
                        //
                        // H or H' is applied to C(1:m-k+i+ib-1,1:n)
                        //
                        mi = m - k + i + ib;
                    }
                    else
                    {
                        //
                        // H or H' is applied to C(1:m,1:n-k+i+ib-1)
                        //
                        ni = n - k + i + ib;
                    }
                    //
                    // Apply H or H'
                    //
                    ManagedLapack<A>.Dlarfb(side, trans, 'B', 'C', mi, ni, ib, a.From(0, i),
                        work.AsArray2DFrom(iwt, 65), c, work.AsArray2DFrom(0, ldwork));
                    i += i3;
                }
            }
            // As in Dormqr, work[0] reports the optimal size even when nb was reduced.
            work[0] = Operations<A>.FromInt32(lwkopt);
        }
        /// <summary>
        /// Applies an nq-order Q built from nq − 1 reflectors. With upper, reflectors sit in
        /// columns 1.. of a and go to Dormql. With lower, they start at row 1 and go to Dormqr.
        /// </summary>
        public static void Dormtr(MatrixOperationSide side, MatrixTriangle uplo, TransposeOperation trans, int m, int n,
            Array2D<A> a, Array1D<A> tau, Array2D<A> c, Array1D<A> work, int lwork, out int info)
        {
            info = 0;
            Boolean left, upper, lquery;
            int iinfo = 0;
            int lwkopt = 0;
            int mi = 0;
            int nb = 0;
            int ni = 0;
            int nq = 0;
            int nw = 0;
            int mi1 = 0;
            int ni1 = 0;

            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;
            info = 0;
            left = side == MatrixOperationSide.Left;
            upper = uplo == MatrixTriangle.Upper;
            lquery = (lwork == -1);
            //
            // NQ is the order of Q and NW is the minimum dimension of WORK
            //
            if (left)
            {
                nq = m;
                nw = Math.Max(1, n);
            }
            else
            {
                nq = n;
                nw = Math.Max(1, m);
            }
            if (!left && side != MatrixOperationSide.Right)
            {
                info = -1;
            }
            else if (!upper && uplo != MatrixTriangle.Lower)
            {
                info = -2;
            }
            else if (!(trans == TransposeOperation.None || trans == TransposeOperation.Transpose))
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
            else if (lda < Math.Max(1, nq))
            {
                info = -7;
            }
            else if (ldc < Math.Max(1, m))
            {
                info = -10;
            }
            else if (lwork < nw && !lquery)
            {
                info = -12;
            }
            if (info == 0)
            {
                // The block size is requested from the routine the call delegates to, with the
                // problem one smaller along the side Q acts on.
                if (upper)
                {
                    if (left)
                    {
                        nb = ManagedLapack<A>.Ilaenv(1, "DORMQL",
                            ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(), m - 1, n, m - 1,
                            -1);
                    }
                    else
                    {
                        nb = ManagedLapack<A>.Ilaenv(1, "DORMQL",
                            ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(), m, n - 1, n - 1,
                            -1);
                    }
                }
                else
                {
                    if (left)
                    {
                        nb = ManagedLapack<A>.Ilaenv(1, "DORMQR",
                            ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(), m - 1, n, m - 1,
                            -1);
                    }
                    else
                    {
                        nb = ManagedLapack<A>.Ilaenv(1, "DORMQR",
                            ManagedLapack.Encode(side).ToString() + ManagedLapack.Encode(trans).ToString(), m, n - 1, n - 1,
                            -1);
                    }
                }
                lwkopt = Math.Max(1, nw) * nb;
                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DORMTR", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }
            //
            // Quick return if possible
            //
            if (m == 0 || n == 0 || nq == 1)
            {
                // nq = 1 leaves no reflectors, so c is returned unchanged.
                work[0] = Operations<A>.FromInt32(1);
                return;
            }
            if (left)
            {
                // The order of Q drops by one along the side it acts on.
                mi = m - 1;
                ni = n;
            }
            else
            {
                mi = m;
                ni = n - 1;
            }
            if (upper)
            {
                // Upper: a is passed from column 1 and tau from its start. Q acts on the leading
                // nq − 1 rows or columns of c, so the last row or column of c is not changed.
                ManagedLapack<A>.Dormql(side, trans, mi, ni, nq - 1, a.From(0, 1), tau, c, work, lwork, out iinfo);
            }
            else
            {
                if (left)
                {
                    // Lower: a starts at row 1, column 0, and c is offset by one row (left) or one
                    // column (right), so the first row or column of c is not changed.
                    mi1 = 1;
                    ni1 = 0;
                }
                else
                {
                    mi1 = 0;
                    ni1 = 1;
                }
                ManagedLapack<A>.Dormqr(side, trans, mi, ni, nq - 1, a.From(1, 0), tau, c.From(mi1, ni1), work, lwork, out iinfo);
            }
            work[0] = Operations<A>.FromInt32(lwkopt);
        }
        /// <summary>
        /// Overwrites the first m rows of a (which requires n ≥ m) with the leading rows of Q.
        /// Reflector i lies in row i from the diagonal rightward, with scale tau[i].
        /// </summary>
        public static void Dorgl2(int m, int n, int k, Array2D<A> a, Array1D<A> tau, Array1D<A> work, out int info)
        {
            info = 0;
            A one = Operations<A>.One, zero = Operations<A>.Zero;
            int i = 0;
            int j = 0;

            int lda = a.LeadingDimension;

            info = 0;
            if (m < 0)
            {
                info = -1;
            }
            else if (n < m)
            {
                info = -2;
            }
            else if (k < 0 || k > m)
            {
                info = -3;
            }
            else if (lda < Math.Max(1, m))
            {
                info = -5;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DORGL2", -info);
                return;
            }
            //
            // Quick return if possible
            //
            if (m <= 0)
            {
                return;
            }
            // Rows k..m−1 have no reflector. Each column j gets zeros in those rows, plus a one on
            // the diagonal when k ≤ j < m.
            if (k < m)
            {
                //
                // Initialise rows k+1:m to rows of the unit matrix
                //
                for (j = 0; j < n; j++)
                {
                    Array1D<A> Aj = a.Column(j);
                    VectorOperations.SetValue(m - k, zero, Aj.From(k));
                    if ((j + 1 > k) && (j < m))
                    {
                        a[j, j] = one;
                    }
                }
            }
            // As in Dorg2r, reflectors go from last to first.
            for (i = k - 1; i >= 0; i--)
            {
                // The rows below i are first multiplied by H(i) from the right, using a temporary
                // one on the diagonal of row i as v's unit entry.
                if ((i + 1) < n)
                {
                    //
                    // Apply H(i) to A(i+1:m,i:n) from the right
                    //
                    if ((i + 1) < m)
                    {
                        a[i, i] = one;
                        ManagedLapack<A>.Dlarf(MatrixOperationSide.Right, m - i - 1, n - i, a.RowFrom(i, i), tau[i],
                            a.From(i + 1, i), work);
                    }
                    // Row i of H(i) equals e_i − tau·v. Right of the diagonal this is −tau·v, and
                    // the diagonal becomes 1 − tau. Example: tau = 2 and v = (1, 0.5) give row i =
                    // (…, −1, −1).
                    CoreImplementations<A>.LinearAlgebra.MultiplyInPlace(n - i - 1, Operations<A>.Negate(tau[i]), a.RowFrom(i, i + 1));
                }
                a[i, i] = Operations<A>.Subtract(one, tau[i]);
                //
                // Set A(i,1:i-1) to zero
                //
                ArraySlice<A> Ai = a.Row(i);
                // Row i starts with zeros left of the diagonal. Reflectors with smaller index,
                // processed after it, fill in its columns from their own index onward.
                VectorOperations.SetValue(i, zero, Ai);
            }
        }
    }
}
