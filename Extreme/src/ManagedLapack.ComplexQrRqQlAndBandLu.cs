/*
 * Computes complex matrix factorizations in place: QR with column pivoting, RQ and QL (each as an
 * unblocked kernel plus a blocked driver that calls it), a reciprocal condition estimate for a
 * band matrix from its LU factors, and an unblocked band LU with partial pivoting. Every routine
 * validates its sizes first, stores the negated position of a bad argument in its out status,
 * reports it through ManagedLapack.ReportError and returns. The blocked drivers treat a workspace
 * length of -1 as a size query: they write the optimal length into the first workspace entry and
 * do nothing else. They take block size and crossover from Ilaenv, shrink the block when the given
 * workspace is too short, and finish the leftover part with the unblocked kernel.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// QR factorization with column pivoting. A nonzero entry in k marks a column that must
        /// lead the pivot order. On return k holds the 1-based original column numbers, l holds the
        /// reflector scalars and m[0] holds the optimal workspace length. p needs 2*b entries
        /// because each column norm is stored twice.
        /// </summary>
        public static void Zgeqp3(int a, int b, Array2D<Complex<A>> c, Array1D<int> k, Array1D<Complex<A>> l, Array1D<Complex<A>> m, int n, Array1D<A> p, out int q)
        {
            q = 0;
            var linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            var lquery = false;
            var fjb = 0;
            var iws = 0;
            var j = 0;
            var jb = 0;
            var lwkopt = 0;
            var minmn = 0;
            var minws = 0;
            var na = 0;
            var nb = 0;
            var nbmin = 0;
            var nfxd = 0;
            var nx = 0;
            var sm = 0;
            var sminmn = 0;
            var sn = 0;
            var topbmn = 0;
            var lda = c.LeadingDimension;
            q = 0;
            lquery = n == (-1);
            if (a < 0) {
                q = -1;
            }
            else if (b < 0) {
                q = -2;
            }
            else if (lda < Math.Max(1, a)) {
                q = -4;
            }
            if (q == 0) {
                minmn = Math.Min(a, b);
                if (minmn == 0) {
                    iws = 1;
                    lwkopt = 1;
                }
                else {
                    // The minimum workspace is b+1 and the optimal one grows with the block size;
                    // for example b=10 and nb=32 give 352.
                    iws = b + 1;
                    nb = Ilaenv(1, "ZGEQRF", " ", a, b, -1, -1);
                    lwkopt = ((b + 1)*nb);
                }

                m[0] = Operations<Complex<A>>.FromInt32(lwkopt);
                // The minimum is enforced only when not querying, so a query with n=-1 still gets
                // lwkopt written to m[0].
                if (n < iws && !lquery) {
                    q = -8;
                }
            }
            if (q != 0) {
                ManagedLapack.ReportError("ZGEQP3", -q);
                return;
            }
            if (lquery) {
                return;
            }
            // Moves every column marked nonzero in k to the front, keeping their order, and turns
            // k into 1-based original column numbers. For k=[0,1,0,1,0] the columns become
            // C1,C3,C2,C0,C4 and k ends as [2,4,3,1,5]. Swapping the k entries along with the
            // columns keeps each number attached to its column.
            nfxd = 0;
            j = 0;
            while (j < b) {
                if (k[j] != 0) {
                    if (j != nfxd) {
                        linearAlgebra.Swap(a, c.Column(j), c.Column(nfxd));
                        k[j] = k[nfxd];
                        k[nfxd] = j + 1;
                    }
                    else {
                        k[j] = j + 1;
                    }

                    nfxd = nfxd + 1;
                }
                else {
                    k[j] = j + 1;
                }
                j = j + 1;
            }

            // From here nfxd is the 0-based index of the last fixed column, so nfxd+1 is their
            // count and -1 means there are none.
            nfxd = nfxd - 1;
            if ((nfxd + 1) > 0) {
                na = Math.Min(a, nfxd + 1);
                // Fixed columns are factored without pivoting. Q^H from that factorization is then
                // applied to all later columns, so the free part sees the updated rows. The
                // workspace each call reports is folded into iws.
                Zgeqrf(a, na, c, l, m, n, out q);
                iws = Math.Max(iws, Operations<A>.ToInt32(m[0].Re));

                if (na < b) {
                    Zunmqr(MatrixOperationSide.Left, TransposeOperation.ConjugateTranspose, a, b - na, na, c, l, c.From(0, na), m, n ,out q);
                    iws = Math.Max(iws, Operations<A>.ToInt32(m[0].Re));
                }
            }
            // Pivoting runs only on the trailing sm by sn block below and to the right of the
            // fixed columns, and only if that block still has diagonal left to eliminate.
            if ((nfxd + 1) < minmn) {
                sm = (a - nfxd) - 1;
                sn = (b - nfxd) - 1;
                sminmn = (minmn - nfxd) - 1;
                nb = Ilaenv(1, "ZGEQRF", " ", sm, sn, -1, -1);
                nbmin = 2;
                nx = 0;
                if (nb > 1 && nb < sminmn) {
                    nx = Math.Max(0, Ilaenv(3, "ZGEQRF", " ", sm, sn, -1, -1));
                    if (nx < sminmn) {
                        minws = ((sn + 1)*nb);
                        iws = Math.Max(iws, minws);
                        // With too little workspace the block shrinks to what fits, n/(sn+1). If
                        // that falls below nbmin, the blocked loop below is skipped.
                        if (n < minws) {
                            nb = n/(sn + 1);
                            nbmin = Math.Max(2, Ilaenv(2, "ZGEQRF", " ", sm, sn, -1, -1));
                        }
                    }
                }
                // Computes the norm of each free column over rows nfxd+1 onward. The same value is
                // copied to p[b+j], so both halves start equal before they are passed as separate
                // arrays.
                j = nfxd + 1;
                while (j < b) {
                    p[j] = linearAlgebra.TwoNorm(sm, c.ColumnFrom((nfxd + 1), j));
                    p[b + j] = p[j];
                    j = j + 1;
                }
                // Blocked pivoted steps stop at minmn-nx. Zlaqps reports in fjb how many columns
                // it actually factored, which may be fewer than jb, so j advances by fjb rather
                // than jb.
                if (nb >= nbmin && nb < sminmn && nx < sminmn) {
                    j = nfxd + 1;
                    topbmn = minmn - nx;
                    while (j < topbmn) {
                        jb = Math.Min(nb, topbmn - j);
                        Zlaqps(a, b - j, j, jb, out fjb, c.From(0, j), k.From(j), l.From(j), p.From(j), p.From(b + j), m.From(0), m.AsArray2DFrom(jb, (b - j)));
                        j = j + fjb;
                    }
                }
                else {
                    j = nfxd + 1;
                }
                // Whatever diagonal is still unfactored goes to the unblocked pivoting kernel.
                // That is the crossover tail, or everything when blocking was off.
                if (j < minmn) {
                    Zlaqp2(a, b - j, j, c.From(0, j), k.From(j), l.From(j), p.From(j), p.From(b + j), m.From(0));
                }
            }

            // m[0] is rewritten because the inner calls used m as scratch.
            m[0] = Operations<Complex<A>>.FromInt32(lwkopt);
            return;
        }

        /// <summary>
        /// Unblocked RQ: works from the last of count=min(a,b) rows upward, and each reflector
        /// zeroes its row to the left of the diagonal entry at (a-count+i, b-count+i). For a=3, b=5
        /// those entries are (2,4), (1,3) and (0,2), so R fills the last three columns. k receives
        /// the reflector scalars and l is scratch for Zlarf.
        /// </summary>
        public static void Zgerq2(int a, int b, Array2D<Complex<A>> c, Array1D<Complex<A>> k, Array1D<Complex<A>> l, out int m)
        {
            m = 0;
            var one = Complex<A>.One;
            var i = 0;
            var count = 0;
            var alpha = Complex<A>.Zero;
            var lda = c.LeadingDimension;
            m = 0;
            if (a < 0) {
                m = -1;
            }
            else if (b < 0) {
                m = -2;
            }
            else if (lda < Math.Max(1, a)) {
                m = -4;
            }
            if (m != 0) {
                ManagedLapack.ReportError("ZGERQ2", -m);
                return;
            }
            count = Math.Min(a, b);
            i = count - 1;
            while (i >= 0) {
                // Row reflectors act on conjugated rows: the first b-count+i+1 entries of the row
                // are conjugated before the reflector is generated, with the diagonal entry passed
                // separately as alpha.
                Zlacgv(((b - count) + i) + 1, c.Row((a - count) + i));
                alpha = c[(a - count) + i, (b - count) + i];
                Zlarfg(((b - count) + i) + 1, ref alpha, c.Row((a - count) + i), out k.Values[k.GetIndex(i)]);
                // The diagonal is set to one while the reflector is applied, so the stored row
                // acts as the full vector. Afterwards alpha, now the R entry, is written back.
                c[(a - count) + i, (b - count) + i] = one;
                // Only the a-count+i rows above are updated, over the columns up to and including
                // the diagonal; the rows below were finished in earlier steps.
                Zlarf(MatrixOperationSide.Right, (a - count) + i, (b - count) + i + 1, c.Row((a - count) + i), k[i], c, l);
                c[(a - count) + i, (b - count) + i] = alpha;
                // Conjugates back only the reflector entries, leaving the diagonal as Zlarfg
                // returned it.
                Zlacgv(((b - count) + i), c.Row((a - count) + i));
                i = i - 1;
            }

            return;
        }

        /// <summary>
        /// Blocked RQ factorization, processing blocks of rows from the bottom upward and using
        /// Zgerq2 for each block and for the leftover top part. The workspace must hold at least
        /// max(1,a) entries, and the optimal size is a*nb.
        /// </summary>
        public static void Zgerqf(int a, int b, Array2D<Complex<A>> c, Array1D<Complex<A>> k, Array1D<Complex<A>> l, int m, out int n)
        {
            n = 0;
            var lquery = false;
            var i = 0;
            var ib = 0;
            var iinfo = 0;
            var iws = 0;
            var count = 0;
            var ki = 0;
            var kk = 0;
            var ldwork = 0;
            var lwkopt = 0;
            var mu = 0;
            var nb = 0;
            var nbmin = 0;
            var nu = 0;
            var nx = 0;
            var lda = c.LeadingDimension;
            n = 0;
            lquery = m == (-1);
            if (a < 0) {
                n = -1;
            }
            else if (b < 0) {
                n = -2;
            }
            else if (lda < Math.Max(1, a)) {
                n = -4;
            }
            if (n == 0) {
                count = Math.Min(a, b);
                if (count == 0) {
                    lwkopt = 1;
                }
                else {
                    nb = Ilaenv(1, "ZGERQF", " ", a, b, -1, -1);
                    lwkopt = (a*nb);
                }

                l[0] = Operations<Complex<A>>.FromInt32(lwkopt);
                if (m < Math.Max(1, a) && !lquery) {
                    n = -7;
                }
            }
            if (n != 0) {
                ManagedLapack.ReportError("ZGERQF", -n);
                return;
            }
            if (lquery) {
                return;
            }
            if (count == 0) {
                return;
            }
            nbmin = 2;
            nx = 1;
            iws = a;
            if (nb > 1 && nb < count) {
                nx = Math.Max(0, Ilaenv(3, "ZGERQF", " ", a, b, -1, -1));
                if (nx < count) {
                    ldwork = a;
                    iws = (ldwork*nb);
                    if (m < iws) {
                        nb = m/ldwork;
                        nbmin = Math.Max(2, Ilaenv(2, "ZGERQF", " ", a, b, -1, -1));
                    }
                }
            }
            if (nb >= nbmin && nb < count && nx < count) {
                // Example: count=100, nx=32, nb=32 gives ki=64, kk=96 and a start of i=68. The
                // blocks then start at 68, 36 and 4, and the loop exits at i=-28 once i drops
                // below count-kk=4. The loop test reduces to i >= count-kk because nb is at least
                // 2 here.
                ki = (count - nx - 1)/nb*nb;
                kk = Math.Min(count, ki + nb);
                i = ((count - kk) + ki);
                while ((-(nb) > 0 ? i <= (count - kk) : i >= (count - kk))) {
                    ib = Math.Min(count - i, nb);
                    // Factors the ib rows of the block over every column up to its last diagonal.
                    Zgerq2(ib, ((b - count) + i) + ib, c.From((a - count) + i, 0), k.From(i), l, out iinfo);
                    // When rows remain above the block, the triangular factor of its block
                    // reflector is built at the start of l, with the backward, rowwise options. It
                    // is then applied from the right to those rows, using l from offset ib as
                    // further scratch; ldwork is the row count a.
                    if (((a - count) + i + 1) > 1) {
                        Zlarft('B', 'R', ((b - count) + i) + ib, ib, c.From((a - count) + i, 0), k.From(i), l.AsArray2DFrom(0, ldwork));
                        Zlarfb(MatrixOperationSide.Right, TransposeOperation.None, 'B', 'R', (a - count) + i, ((b - count) + i) + ib, ib, c.From((a - count) + i, 0), l.AsArray2DFrom(0, ldwork), c, l.AsArray2DFrom(ib, ldwork));
                    }
                    i = i - nb;
                }
                // i has already stepped past the last block, so adding nb back gives the row and
                // column counts left for the unblocked pass. In the example with a=count=100 this
                // leaves mu=4. Without blocking, the whole matrix goes to that pass.
                mu = (((a - count) + i) + nb);
                nu = (((b - count) + i) + nb);
            }
            else {
                mu = a;
                nu = b;
            }
            if (mu > 0 && nu > 0) {
                Zgerq2(mu, nu, c, k, l, out iinfo);
            }

            // Reports iws, the workspace size this path was planned for, rather than lwkopt.
            l[0] = Operations<Complex<A>>.FromInt32(iws);
            return;
        }

        /// <summary>
        /// Unblocked QL: works from the last of min(a,b) columns leftward. Each reflector zeroes
        /// its column above the diagonal entry at (a-count+i, b-count+i), so L ends up in the
        /// bottom rows. No conjugation of the data is needed because the vectors are columns.
        /// </summary>
        public static void Zgeql2(int a, int b, Array2D<Complex<A>> c, Array1D<Complex<A>> k, Array1D<Complex<A>> l, out int m)
        {
            m = 0;
            var one = Complex<A>.One;
            var i = 0;
            var count = 0;
            var alpha = Complex<A>.Zero;
            var lda = c.LeadingDimension;
            m = 0;
            if (a < 0) {
                m = -1;
            }
            else if (b < 0) {
                m = -2;
            }
            else if (lda < Math.Max(1, a)) {
                m = -4;
            }
            if (m != 0) {
                ManagedLapack.ReportError("ZGEQL2", -m);
                return;
            }
            count = Math.Min(a, b);
            i = count - 1;
            while (i >= 0) {
                alpha = c[((a - count) + i), ((b - count) + i)];
                Zlarfg(((a - count) + i) + 1, ref alpha, c.Column((b - count) + i), out k.Values[k.GetIndex(i)]);
                c[((a - count) + i), ((b - count) + i)] = one;
                // H^H is applied from the left to the columns left of the current one, which is
                // why the conjugated scalar is passed. Only the rows up to the diagonal row take
                // part.
                Zlarf(MatrixOperationSide.Left, ((a - count) + i) + 1, ((b - count) + i), c.Column((b - count) + i), Complex<A>.Conjugate(k[i]), c, l);
                c[((a - count) + i), ((b - count) + i)] = alpha;
                i = i - 1;
            }

            return;
        }

        /// <summary>
        /// Blocked QL factorization, processing blocks of columns from the right leftward, with the
        /// same block arithmetic as Zgerqf. The minimum workspace here is tied to the column count
        /// b, and the optimal size is b*nb.
        /// </summary>
        public static void Zgeqlf(int a, int b, Array2D<Complex<A>> c, Array1D<Complex<A>> k, Array1D<Complex<A>> l, int m, out int n)
        {
            n = 0;
            var lquery = false;
            var i = 0;
            var ib = 0;
            var iinfo = 0;
            var iws = 0;
            var count = 0;
            var ki = 0;
            var kk = 0;
            var ldwork = 0;
            var lwkopt = 0;
            var mu = 0;
            var nb = 0;
            var nbmin = 0;
            var nu = 0;
            var nx = 0;
            var lda = c.LeadingDimension;
            n = 0;
            lquery = m == (-1);
            if (a < 0) {
                n = -1;
            }
            else if (b < 0) {
                n = -2;
            }
            else if (lda < Math.Max(1, a)) {
                n = -4;
            }
            if (n == 0) {
                count = Math.Min(a, b);
                if (count == 0) {
                    lwkopt = 1;
                }
                else {
                    nb = Ilaenv(1, "ZGEQLF", " ", a, b, -1, -1);
                    lwkopt = (b*nb);
                }

                l[0] = Operations<Complex<A>>.FromInt32(lwkopt);
                if (m < Math.Max(1, b) && !lquery) {
                    n = -7;
                }
            }
            if (n != 0) {
                ManagedLapack.ReportError("ZGEQLF", -n);
                return;
            }
            if (lquery) {
                return;
            }
            if (count == 0) {
                return;
            }
            nbmin = 2;
            nx = 1;
            iws = b;
            if (nb > 1 && nb < count) {
                nx = Math.Max(0, Ilaenv(3, "ZGEQLF", " ", a, b, -1, -1));
                if (nx < count) {
                    ldwork = b;
                    iws = (ldwork*nb);
                    if (m < iws) {
                        nb = m/ldwork;
                        nbmin = Math.Max(2, Ilaenv(2, "ZGEQLF", " ", a, b, -1, -1));
                    }
                }
            }
            if (nb >= nbmin && nb < count && nx < count) {
                ki = (count - nx - 1)/nb*nb;
                kk = Math.Min(count, ki + nb);
                i = ((count - kk) + ki);
                while ((-(nb) > 0 ? i <= (count - kk) : i >= (count - kk))) {
                    ib = Math.Min(count - i, nb);
                    // Factors the block's ib columns over all rows up to its last diagonal row.
                    Zgeql2(((a - count) + i) + ib, ib, c.From(0, (b - count) + i), k.From(i), l, out iinfo);
                    // When columns remain to its left, the block reflector's triangular factor is
                    // built with the backward, columnwise options and applied as Q^H from the left
                    // to those columns.
                    if ((((b - count) + i) + 1) > 1) {
                        Zlarft('B', 'C', ((a - count) + i) + ib, ib, c.From(0, (b - count) + i), k.From(i), l.AsArray2DFrom(0, ldwork));
                        Zlarfb(MatrixOperationSide.Left, TransposeOperation.ConjugateTranspose, 'B', 'C', ((a - count) + i) + ib, (b - count) + i, ib, c.From(0, (b - count) + i), l.AsArray2DFrom(0, ldwork), c, l.AsArray2DFrom(ib, ldwork));
                    }
                    i = i - nb;
                }
                mu = (((a - count) + i) + nb);
                nu = (((b - count) + i) + nb);
            }
            else {
                mu = a;
                nu = b;
            }
            if (mu > 0 && nu > 0) {
                Zgeql2(mu, nu, c, k, l, out iinfo);
            }

            l[0] = Operations<Complex<A>>.FromInt32(iws);
            return;
        }

        /// <summary>
        /// Estimates the reciprocal condition number of a band matrix from its LU factors. In l, U
        /// fills the top c+k+1 rows and the multipliers lie below them; m holds 1-based pivot rows
        /// and n is the norm of the original matrix. q needs 2*b entries because Zlacn2 uses both
        /// halves.
        /// </summary>
        public static void Zgbcon(MatrixNorm a, int b, int c, int k, Array2D<Complex<A>> l, Array1D<int> m, A n, out A p, Array1D<Complex<A>> q, Array1D<A> s, out int u)
        {
            p = Operations<A>.Zero;
            u = 0;
            var linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            var one = Operations<A>.One;
            var zero = Operations<A>.Zero;
            var lnoti = false;
            var onenrm = false;
            var normin = MatrixNorm.One;
            var ix = 0;
            var j = 0;
            var jp = 0;
            var kase = 0;
            var kase1 = 0;
            var kd = 0;
            var lm = 0;
            var ainvnm = Operations<A>.Zero;
            var scale = Operations<A>.Zero;
            var smlnum = Operations<A>.Zero;
            var t = Complex<A>.Zero;
            var isave = new Array1D<int>(3);
            var lda = l.LeadingDimension;
            u = 0;
            onenrm = (a==MatrixNorm.One || a==MatrixNorm.One);
            if (!onenrm && a != MatrixNorm.Infinity) {
                u = -1;
            }
            else if (b < 0) {
                u = -2;
            }
            else if (c < 0) {
                u = -3;
            }
            else if (k < 0) {
                u = -4;
            }
            else if (lda < (2*c + k + 1)) {
                u = -6;
            }
            else if (Operations<A>.LessThan(n, zero)) {
                u = -8;
            }
            if (u != 0) {
                ManagedLapack.ReportError("ZGBCON", -u);
                return;
            }
            p = zero;
            // An empty matrix gives rcond 1. A zero norm leaves rcond at 0 without any estimating.
            if (b == 0) {
                p = one;
                return;
            }
            if (Operations<A>.EqualTo(n, zero)) {
                return;
            }
            smlnum = Dlamch("Safe minimum");
            ainvnm = zero;
            normin = MatrixNorm.One;
            // kase1 picks which Zlacn2 request means solving with A rather than A^H. It is 1 for
            // the one-norm and 2 for the infinity-norm, because the infinity-norm of inv(A) equals
            // the one-norm of inv(A^H).
            if (onenrm) {
                kase1 = 1;
            }
            else {
                kase1 = 2;
            }
            // kd is the storage row of the first multiplier; the diagonal sits at row c+k.
            kd = ((c + k) + 1);
            lnoti = c > 0;
            kase = 0;
            while (true) {
                // Reverse communication: Zlacn2 fills q and sets kase, the loop applies the
                // requested inverse to q, and the call repeats until kase is 0. At that point
                // ainvnm holds the estimated norm of the inverse.
                Zlacn2(b, q.From(b), q, ref ainvnm, ref kase, isave);
                if (kase == 0) {
                    break;
                }
                if (kase == kase1) {
                    // Solving with L replays the elimination: each step swaps the entries by the
                    // pivot, then subtracts t times the column's multipliers. There are lm
                    // multipliers, fewer near the bottom.
                    if (lnoti) {
                        j = 0;
                        while (j <= (b - 2)) {
                            lm = Math.Min(c, ((b - j)) - 1);
                            jp = m[j] - 1;
                            t = q[jp];
                            if (jp != j) {
                                q[jp] = q[j];
                                q[j] = t;
                            }
                            linearAlgebra.MultiplyAndAddInPlace(lm, Operations<Complex<A>>.Negate(t), l.ColumnFrom(kd, j), q.From(j + 1));
                            j = j + 1;
                        }
                    }
                    // Zlatbs solves with U, an upper band of width c+k. It may scale q down to
                    // avoid overflow and returns the factor it used in scale.
                    Zlatbs(MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, normin, b, (c + k), l, q, out scale, s, out u);
                }
                else {
                    Zlatbs(MatrixTriangle.Upper, TransposeOperation.ConjugateTranspose, MatrixDiagonal.NonUnitDiagonal, normin, b, (c + k), l, q, out scale, s, out u);
                    // The conjugate-transpose case reverses the order: it solves with U^H first,
                    // then with L^H from the second-last column back. For each column it takes the
                    // dot product before undoing that column's swap.
                    if (lnoti) {
                        j = b - 2;
                        while (j >= 0) {
                            lm = Math.Min(c, ((b - j)) - 1);
                            q[j] = Operations<Complex<A>>.Subtract(q[j], linearAlgebra.ConjugateDotProduct(lm, l.ColumnFrom(kd, j), q.From(j + 1)));
                            jp = m[j] - 1;
                            if (jp != j) {
                                t = q[jp];
                                q[jp] = q[j];
                                q[j] = t;
                            }
                            j = j - 1;
                        }
                    }
                }
                normin = MatrixNorm.One;
                // If Zlatbs scaled, q is divided by scale so the estimate stays consistent. When
                // scale is zero or too small relative to q's largest entry, the routine returns
                // early with p still zero.
                if (Operations<A>.NotEqualTo(scale, one)) {
                    ix = linearAlgebra.AbsoluteMaxIndex(b, q);
                    if (Operations<A>.LessThan(scale, Operations<A>.Multiply(linearAlgebra.RealOneNorm(q[ix]), smlnum)) || Operations<A>.EqualTo(scale, zero)) {
                        return;
                    }
                    Zdrscl(b, scale, q);
                }
            }
            if (Operations<A>.NotEqualTo(ainvnm, zero)) {
                // rcond = 1/(ainvnm*anorm), computed as two divisions; for example anorm 4 and
                // ainvnm 50 give 0.005.
                p = Operations<A>.Divide(Operations<A>.Divide(one, ainvnm), n);
            }
            return;
        }

        /// <summary>
        /// Unblocked LU with partial pivoting of an a by b band matrix with c subdiagonals and k
        /// superdiagonals. Pivoting can widen U to c+k superdiagonals, which is why the top c
        /// storage rows are reserved for fill-in. m receives 1-based pivot rows. n becomes j+1 at
        /// the first zero pivot found, and elimination continues past it.
        /// </summary>
        public static void Zgbtf2(int a, int b, int c, int k, Array2D<Complex<A>> l, Array1D<int> m, out int n)
        {
            n = 0;
            var linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            var one = Complex<A>.One;
            var zero = Complex<A>.Zero;
            var j = 0;
            var jp = 0;
            var ju = 0;
            var km = 0;
            var kv = 0;
            var ldab = l.LeadingDimension;
            // kv is c+k-1, one less than the diagonal's storage row, so kv+1 addresses the
            // diagonal and kv+1+i the i-th subdiagonal.
            kv = (k + c) - 1;
            n = 0;
            if (a < 0) {
                n = -1;
            }
            else if (b < 0) {
                n = -2;
            }
            else if (c < 0) {
                n = -3;
            }
            else if (k < 0) {
                n = -4;
            }
            else if (ldab < ((c + kv) + 2)) {
                n = -6;
            }
            if (n != 0) {
                ManagedLapack.ReportError("ZGBTF2", -n);
                return;
            }
            if (a == 0 || b == 0) {
                return;
            }
            // Clears fill-in rows in the early columns above the stored band, because later row
            // swaps move nonzeros into them. Columns from kv+1 onward are cleared inside the main
            // loop just as they become reachable.
            j = k + 1;
            while (j < Math.Min((kv + 1), b)) {
                VectorOperations.SetValue<Complex<A>>((c - ((kv - j))) - 1, zero, l.Column(j).From((kv - j) + 1));
                j = j + 1;
            }

            ju = 1;
            j = 0;
            while (j < Math.Min(a, b)) {
                if (((j + kv) + 2) <= b) {
                    VectorOperations.SetValue<Complex<A>>(c, zero, l.Column(j + kv + 1));
                }
                km = Math.Min(c, ((a - j)) - 1);
                // jp is the 1-based offset of the largest-magnitude entry among the diagonal and
                // the km entries below it. m[j]=jp+j converts it to a 1-based row number, so jp=1
                // means the diagonal itself and no swap.
                jp = linearAlgebra.AbsoluteMaxIndex(km + 1, l.ColumnFrom(kv + 1, j)) + 1;
                m[j] = jp + j;
                if (l[kv + jp, j] != zero) {
                    // ju tracks, as a count, the rightmost column any pivot row has reached so
                    // far. For example j=0, k=2, jp=3 gives min(5,b).
                    ju = Math.Max(ju, Math.Min(((j + k) + jp), b));
                    if (jp != 1) {
                        // A matrix row runs diagonally through band storage, so a stride of ldab-1
                        // walks along one row. Here ju-j entries are exchanged between the pivot
                        // row and the diagonal row.
                        linearAlgebra.Swap(ju - j, l.VectorFrom(kv + jp, j, ldab - 1), l.VectorFrom(kv + 1, j, ldab - 1));
                    }
                    if (km > 0) {
                        // The multipliers are the subdiagonal entries divided by the pivot. A
                        // rank-one update then subtracts their product with the pivot row from the
                        // km by ju-j-1 trailing block.
                        linearAlgebra.MultiplyInPlace(km, Operations<Complex<A>>.Divide(one, l[kv + 1, j]), l.ColumnFrom(kv + 2, j));
                        if (ju > (j + 1)) {
                            linearAlgebra.RankUpdate(km, ((ju - j)) - 1, Operations<Complex<A>>.Negate(one), l.ColumnFrom(kv + 2, j), l.VectorFrom(kv, j + 1, ldab - 1), l.From(kv + 1, j + 1, ldab - 1));
                        }
                    }
                }
                else if (n == 0) {
                    // Only the first zero pivot is recorded, and its column is left uneliminated.
                    n = j + 1;
                }
                j = j + 1;
            }

            return;
        }
    }
}
