/*
 * Finds eigenvalues and optionally the Schur form of an upper Hessenberg matrix, scales a stored
 * matrix by cto/cfrom without needless overflow or underflow, and divides complex numbers in real
 * arithmetic. All of it is generic over the element type A, and every arithmetic step goes through
 * Operations<A>. Dlaqr0 hands orders up to 11 to Dlahqr. For larger orders it repeats three steps:
 * find the active unreduced block, call Dlaqr3 to deflate a trailing window and return candidate
 * shifts, then call Dlaqr5 for a multishift sweep. Both calls borrow scratch views carved out of h
 * itself. Dladiv scales its operands and orders them so that Dladiv1 always sees |d| <= |c|;
 * Dladiv1 then calls Dladiv2 once for each part of the quotient.
 */
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Collections;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {

        /**
        * Computes the eigenvalues of an upper Hessenberg matrix H and, optionally,
        * the matrices T and Z of the Schur decomposition H = Z T Z**T, where T is
        * an upper quasi-triangular matrix (the Schur form) and Z is the orthogonal
        * matrix of Schur vectors (DLAQR0).
        *
        * @param wantt true if the full Schur form T is required; false if only
        *        the eigenvalues are required.
        * @param wantz true if the matrix of Schur vectors Z is required.
        * @param n the order of the matrix H.
        * @param ilo
        * @param ihi H is assumed to be upper triangular in rows and columns
        *        1:ILO-1 and IHI+1:N (one-based).
        * @param h on entry, the upper Hessenberg matrix H. On exit, if INFO = 0
        *        and WANTT is true, the upper quasi-triangular matrix T.
        * @param wr
        * @param wi the real and imaginary parts of the computed eigenvalues.
        * @param iloz
        * @param ihiz the rows of Z to which the transformations are applied.
        * @param z the matrix that receives the Schur vectors if WANTZ is true.
        * @param work workspace. On exit, work[0] holds the optimal workspace size.
        * @param lwork the size of the workspace. If -1, only the optimal
        *        workspace size is computed.
        * @param info 0 on success; otherwise, the one-based index up to which
        *        the eigenvalues could not be computed.
        */
        public static void Dlaqr0(bool wantt, bool wantz, int n, int ilo, int ihi, Array2D<A> h, Array1D<A> wr, Array1D<A> wi, int iloz, int ihiz, Array2D<A> z, Array1D<A> work, int lwork, out int info)
        {
            info = 0;
            A wilk1 = Operations<A>.FromDouble(0.75);
            A wilk2 = Operations<A>.Negate(Operations<A>.FromDouble(0.4375));
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            A aa = Operations<A>.Zero;
            A bb = Operations<A>.Zero;
            A cc = Operations<A>.Zero;
            A cs = Operations<A>.Zero;
            A dd = Operations<A>.Zero;
            A sn = Operations<A>.Zero;
            A ss = Operations<A>.Zero;
            A swap = Operations<A>.Zero;
            int i = 0;
            int inf = 0;
            int it = 0;
            int itmax = 0;
            int k = 0;
            int kacc22 = 0;
            int kbot = 0;
            int kdu = 0;
            int ks = 0;
            int kt = 0;
            int ktop = 0;
            int ku = 0;
            int kv = 0;
            int kwh = 0;
            int kwtop = 0;
            int kwv = 0;
            int ld = 0;
            int ls = 0;
            int lwkopt = 0;
            int ndec = 0;
            int ndfl = 0;
            int nh = 0;
            int nho = 0;
            int nibble = 0;
            int nmin = 0;
            int ns = 0;
            int nsmax = 0;
            int nsr = 0;
            int nve = 0;
            int nw = 0;
            int nwmax = 0;
            int nwr = 0;
            int nwupbd = 0;
            bool sorted = false;
            bool converged = false;
            string jbcmpz = new string(' ', 2);
            Array2D<A> zdum = new Array2D<A>(1, 1);
            info = 0;
            // An empty matrix still reports a workspace size of one, so a workspace query on it
            // returns a usable value.
            if (n == 0)
            {
                work[0] = one;
                return;
            }
            // Orders up to 11 skip the blocked machinery, and the only workspace reported is 1.
            // When lwork is -1 this path does no work and simply falls through to store lwkopt.
            if (n <= 11)
            {
                lwkopt = 1;
                if (lwork != -1)
                {
                    ManagedLapack<A>.Dlahqr(wantt, wantz, n, ilo, ihi, h, wr, wi, iloz, ihiz, z, out info);
                }
            }
            else
            {
                info = 0;
                // jbcmpz is a two-character key: 'S' or 'E' for Schur form versus eigenvalues
                // only, then 'V' or 'N' for Schur vectors. It is passed to every Ilaenv tuning
                // query below.
                if (wantt)
                {
                    jbcmpz = Fortran.ReplaceChar(jbcmpz, 0, 'S');
                }
                else
                {
                    jbcmpz = Fortran.ReplaceChar(jbcmpz, 0, 'E');
                }
                if (wantz)
                {
                    jbcmpz = Fortran.ReplaceChar(jbcmpz, 1, 'V');
                }
                else
                {
                    jbcmpz = Fortran.ReplaceChar(jbcmpz, 1, 'N');
                }
                // nwr is the recommended deflation window size. It is kept at least 2 and at most
                // the active block size and (n-1)/3.
                nwr = ManagedLapack<A>.Ilaenv(13, "DLAQR0", jbcmpz, n, ilo, ihi, lwork);
                nwr = System.Math.Max(2, nwr);
                nwr = System.Math.Min(ihi - ilo + 1, System.Math.Min((n - 1) / 3, nwr));
                // nsr is the recommended shift count, capped by (n+6)/9 and the block size, then
                // rounded down to an even number and kept at least 2, since shifts are applied in
                // pairs.
                nsr = ManagedLapack<A>.Ilaenv(15, "DLAQR0", jbcmpz, n, ilo, ihi, lwork);
                nsr = System.Math.Min(nsr, System.Math.Min((n + 6) / 9, ihi - ilo));
                nsr = System.Math.Max(2, nsr - nsr % 2);
                // Workspace query to Dlaqr3 with lwork -1 and the largest window nwr+1. h stands
                // in for the scratch arguments because nothing is computed. The answer comes back
                // in work[0] and is combined with the 3*nsr/2 needed by the shift stage.
                ManagedLapack<A>.Dlaqr3(wantt, wantz, n, ilo, ihi, nwr + 1, h, iloz, ihiz, z, out ls, out ld, wr, wi, h, n, h, n, h, work, -1);
                lwkopt = System.Math.Max(3 * nsr / 2, Operations<A>.ToInt32(work[0]));
                if (lwork == -1)
                {
                    work[0] = Operations<A>.FromInt32(lwkopt);
                    return;
                }
                nmin = ManagedLapack<A>.Ilaenv(12, "DLAQR0", jbcmpz, n, ilo, ihi, lwork);
                nmin = System.Math.Max(11, nmin);
                nibble = ManagedLapack<A>.Ilaenv(14, "DLAQR0", jbcmpz, n, ilo, ihi, lwork);
                nibble = System.Math.Max(0, nibble);
                kacc22 = ManagedLapack<A>.Ilaenv(16, "DLAQR0", jbcmpz, n, ilo, ihi, lwork);
                kacc22 = System.Math.Max(0, kacc22);
                kacc22 = System.Math.Min(2, kacc22);
                // Both limits depend on lwork as well as n. For example, n = 100 with ample
                // workspace gives nwmax = 33 and nsmax = 11, rounded down to 10.
                nwmax = System.Math.Min((n - 1) / 3, lwork / 2);
                nw = nwmax;
                nsmax = System.Math.Min((n + 6) / 9, 2 * lwork / 3);
                nsmax -= nsmax % 2;
                // ndfl counts consecutive iterations without deflation. Its value of 5 or more
                // switches to a growing window, and every sixth value triggers exceptional shifts.
                ndfl = 1;
                // The iteration budget is 30 times the active size, but at least 300; a 100-row
                // block gets 3000 iterations.
                itmax = System.Math.Max(30, 12) * System.Math.Max(10, ihi - ilo + 1);
                // kbot is a zero-based row index, while ktop below holds the one-based index of
                // the block's first row; mixed arithmetic such as nh = kbot - ktop + 2 relies on
                // this.
                kbot = ihi - 1;
                it = 0;
                for (; it < itmax; it++)
                {
                    // kbot + 1 is the one-based bottom row. Once it drops below ilo, every
                    // eigenvalue in ilo..ihi has deflated.
                    if (kbot + 1 < ilo)
                    {
                        converged = true;
                        break;
                    }
                    k = kbot;
                    // Scans upward for a zero subdiagonal entry, which splits off the active
                    // block. If none is found, k ends at ilo - 1 and ktop becomes ilo. For
                    // example, kbot = 9 with a zero at h[4,3] gives ktop = 5 and nh = 9 - 5 + 2 =
                    // 6 rows.
                    for (; k >= ilo; k--)
                    {
                        if (Operations<A>.EqualTo(h[k, k - 1], zero))
                        {
                            break;
                        }
                    }
                    ktop = k + 1;
                    nh = kbot - ktop + 2;
                    nwupbd = System.Math.Min(nh, nwmax);
                    // During the first non-deflating iterations the recommended window is used;
                    // after that, the window doubles each time until it reaches nwupbd.
                    if (ndfl < 5)
                    {
                        nw = System.Math.Min(nwupbd, nwr);
                    }
                    else
                    {
                        nw = System.Math.Min(nwupbd, 2 * nw);
                    }
                    if (nw < nwmax)
                    {
                        // A window covering all but one row is widened to the whole block.
                        // Otherwise it grows by one row when the subdiagonal entry at its top edge
                        // exceeds the one just above it.
                        if (nw >= nh - 1)
                        {
                            nw = nh;
                        }
                        else
                        {
                            kwtop = kbot - nw + 1;
                            if (Operations<A>.GreaterThan(Operations<A>.Abs(h[kwtop, kwtop - 1]), Operations<A>.Abs(h[kwtop - 1, kwtop - 2])))
                            {
                                nw++;
                            }
                        }
                    }
                    // Once the window has stopped growing, ndec shrinks it by 1, 2, 3, ... rows on
                    // successive stalled iterations. ndec resets to zero when fewer than 2 rows
                    // would remain.
                    if (ndfl < 5)
                    {
                        ndec = -1;
                    }
                    else
                    {
                        if (ndec >= 0 || nw >= nwupbd)
                        {
                            ndec++;
                            if (nw - ndec < 2)
                            {
                                ndec = 0;
                            }
                            nw -= ndec;
                        }
                    }
                    // Scratch layout for Dlaqr3 inside h: an nw-by-nw block at row n - nw, column
                    // 0; another at the same rows starting at column nw; and a third from row nw +
                    // 1, column 0. nho and nve are the row counts available for the second and
                    // third.
                    kv = n - nw;
                    kt = nw;
                    nho = n - nw - kt - 1;
                    kwv = nw + 1;
                    nve = n - nw - kwv;
                    // On return, ld is the number of eigenvalues deflated at the bottom of the
                    // window, and ls is the number of undeflated window eigenvalues left in wr/wi
                    // for use as shifts.
                    ManagedLapack<A>.Dlaqr3(wantt, wantz, n, ktop, kbot + 1, nw, h, iloz, ihiz, z, out ls, out ld, wr, wi, h.From(kv, 0), nho, h.From(kv, kt), nve, h.From(kwv, 0), work, lwork);
                    kbot -= ld;
                    ks = kbot - ls + 1;
                    // Because && binds tighter than ||, a sweep runs when nothing deflated, or
                    // when deflation was small and the remaining block is still large. With nw =
                    // 30 and nibble = 14, "small" means ld <= 4, since 100 * ld <= 420.
                    if (ld == 0 || 100 * ld <= nw * nibble && kbot - ktop + 2 > System.Math.Min(nmin, nwmax))
                    {
                        // The shift count is even and limited by nsmax, nsr and the remaining
                        // block size.
                        ns = System.Math.Min(nsmax, System.Math.Min(nsr, System.Math.Max(2, kbot - ktop + 1)));
                        ns -= ns % 2;
                        // Every sixth stalled iteration uses exceptional shifts instead of the
                        // computed ones.
                        if (ndfl % 6 == 0)
                        {
                            ks = kbot - ns + 1;
                            i = kbot;
                            // Each step builds a 2-by-2 matrix from the diagonal entry and the two
                            // subdiagonal magnitudes, stores its two eigenvalues in positions i -
                            // 1 and i, and moves up two rows.
                            while (i >= System.Math.Max(ks + 2, ktop + 2) - 1)
                            {
                                ss = Operations<A>.Add(Operations<A>.Abs(h[i, i - 1]), Operations<A>.Abs(h[i - 1, i - 2]));
                                aa = Operations<A>.Add(Operations<A>.Multiply(wilk1, ss), h[i, i]);
                                bb = ss;
                                cc = Operations<A>.Multiply(wilk2, ss);
                                dd = aa;
                                // ref locals let Dlanv2 write its out results straight into the wr
                                // and wi storage.
                                ref A wrFirst = ref wr.Values[wr.GetIndex(i - 1)];
                                ref A wiFirst = ref wi.Values[wi.GetIndex(i - 1)];
                                ref A wrSecond = ref wr.Values[wr.GetIndex(i)];
                                ManagedLapack<A>.Dlanv2(ref aa, ref bb, ref cc, ref dd, out wrFirst, out wiFirst, out wrSecond, out wi.Values[wi.GetIndex(i)], out cs, out sn);
                                i -= 2;
                            }
                            // When the shift range starts at the block's first row, that pair is
                            // replaced by a double real shift equal to the diagonal entry h[ks+1,
                            // ks+1].
                            if (ks + 1 == ktop)
                            {
                                wr[ks + 1] = h[ks + 1, ks + 1];
                                wi[ks + 1] = zero;
                                wr[ks] = wr[ks + 1];
                                wi[ks] = wi[ks + 1];
                            }
                        }
                        else
                        {
                            // If Dlaqr3 left fewer than ns/2 shifts, the trailing ns-by-ns block
                            // is copied into scratch rows n - ns of h. Its eigenvalues are then
                            // computed there, without Schur form or vectors, and placed in wr/wi
                            // from ks.
                            if (kbot - ks < ns / 2)
                            {
                                ks = kbot - ns + 1;
                                kt = n - ns;
                                ManagedLapack<A>.Dlacpy(MatrixTriangle.Both, ns, ns, h.From(ks, ks), h.From(kt, 0));
                                if (ns > nmin)
                                {
                                    ManagedLapack<A>.Dlaqr4(false, false, ns, 1, ns, h.From(kt, 0), wr.From(ks), wi.From(ks), 1, 1, zdum, work, lwork, out inf);
                                }
                                else
                                {
                                    ManagedLapack<A>.Dlahqr(false, false, ns, 1, ns, h.From(kt, 0), wr.From(ks), wi.From(ks), 1, 1, zdum, out inf);
                                }
                                // A nonzero inf means leading eigenvalues failed to converge, so
                                // ks skips past them. If that leaves at most one, the eigenvalues
                                // of the trailing 2-by-2 block of h become the shift pair.
                                ks += inf;
                                if (ks >= kbot)
                                {
                                    aa = h[kbot - 1, kbot - 1];
                                    cc = h[kbot, kbot - 1];
                                    bb = h[kbot - 1, kbot];
                                    dd = h[kbot, kbot];
                                    ref A wrFirst = ref wr.Values[wr.GetIndex(kbot - 1)];
                                    ref A wiFirst = ref wi.Values[wi.GetIndex(kbot - 1)];
                                    ref A wrSecond = ref wr.Values[wr.GetIndex(kbot)];
                                    ManagedLapack<A>.Dlanv2(ref aa, ref bb, ref cc, ref dd, out wrFirst, out wiFirst, out wrSecond, out wi.Values[wi.GetIndex(kbot)], out cs, out sn);
                                    ks = kbot - 1;
                                }
                            }
                            // With more candidates than needed, a bubble sort orders them by |wr|
                            // + |wi|, largest first. The smallest then sit nearest kbot, where the
                            // final ks selects from. The sort stops after the first pass with no
                            // swap.
                            if (kbot - ks + 1 > ns)
                            {
                                sorted = false;
                                k = kbot;
                                for (; k >= ks + 1; k--)
                                {
                                    if (sorted)
                                    {
                                        break;
                                    }
                                    sorted = true;
                                    i = ks;
                                    for (; i < k; i++)
                                    {
                                        if (Operations<A>.LessThan(Operations<A>.Add(Operations<A>.Abs(wr[i]), Operations<A>.Abs(wi[i])), Operations<A>.Add(Operations<A>.Abs(wr[i + 1]), Operations<A>.Abs(wi[i + 1]))))
                                        {
                                            sorted = false;
                                            swap = wr[i];
                                            wr[i] = wr[i + 1];
                                            wr[i + 1] = swap;
                                            swap = wi[i];
                                            wi[i] = wi[i + 1];
                                            wi[i + 1] = swap;
                                        }
                                    }
                                }
                            }
                            // Walks pairs from the bottom. When entries i - 1 and i are not a
                            // conjugate pair (two real shifts with wi = 0 pass), the three entries
                            // i - 2..i are rotated so that taking an even count from the bottom
                            // keeps conjugate pairs together.
                            i = kbot;
                            for (; i >= ks + 2; i -= 2)
                            {
                                if (Operations<A>.NotEqualTo(wi[i], Operations<A>.Negate(wi[i - 1])))
                                {
                                    swap = wr[i];
                                    wr[i] = wr[i - 1];
                                    wr[i - 1] = wr[i - 2];
                                    wr[i - 2] = swap;
                                    swap = wi[i];
                                    wi[i] = wi[i - 1];
                                    wi[i - 1] = wi[i - 2];
                                    wi[i - 2] = swap;
                                }
                            }
                        }
                        // With exactly two real shifts, both are set to whichever lies closer to
                        // h[kbot, kbot]. For example, with h[kbot,kbot] = 1 and shifts 0.9 and 5,
                        // both become 0.9.
                        if (kbot - ks + 1 == 2)
                        {
                            if (Operations<A>.EqualTo(wi[kbot], zero))
                            {
                                if (Operations<A>.LessThan(Operations<A>.Abs(Operations<A>.Subtract(wr[kbot], h[kbot, kbot])), Operations<A>.Abs(Operations<A>.Subtract(wr[kbot - 1], h[kbot, kbot]))))
                                {
                                    wr[kbot - 1] = wr[kbot];
                                }
                                else
                                {
                                    wr[kbot] = wr[kbot - 1];
                                }
                            }
                        }
                        // ns is trimmed to the shifts actually available and made even. The
                        // selected shifts are the last ns, at wr[ks..kbot].
                        ns = System.Math.Min(ns, kbot - ks + 1);
                        ns -= ns % 2;
                        ks = kbot - ns + 1;
                        // Scratch layout for Dlaqr5, where kdu = 3*ns - 3. The first block is at
                        // rows n - kdu, column 0. The second is at the same rows from column kdu.
                        // The third starts at row kdu + 3. For example, ns = 4 gives kdu = 9.
                        // work, viewed as a 2-D array, is the remaining scratch argument.
                        kdu = 3 * ns - 3;
                        ku = n - kdu;
                        kwh = kdu;
                        nho = n - kdu - kdu - 3;
                        kwv = kdu + 3;
                        nve = n - kdu - kwv;
                        ManagedLapack<A>.Dlaqr5(wantt, wantz, kacc22, n, ktop, kbot + 1, ns, wr.From(ks), wi.From(ks), h, iloz, ihiz, z, work.AsArray2DFrom(0, 3), h.From(ku, 0), nve, h.From(kwv, 0), nho, h.From(ku, kwh));
                    }
                    // Any deflation resets the stall counter, which returns the window size and
                    // shift choice to their defaults.
                    if (ld > 0)
                    {
                        ndfl = 1;
                    }
                    else
                    {
                        ndfl++;
                    }
                }
                // Running out of iterations reports the one-based bottom row of the still
                // unconverged block.
                if (!converged)
                {
                    info = kbot + 1;
                }
            }
            // Both paths report lwkopt, including the workspace query that returned early at 133.
            work[0] = Operations<A>.FromInt32(lwkopt);
        }

        /**
        * Multiplies a matrix by cto/cfrom without causing unnecessary overflow
        * or underflow (DLASCL). The multiplication is carried out in steps by
        * a safe scaling factor until the full ratio has been applied.
        *
        * @param type the storage type of the matrix:
        *        'G': a full matrix.
        *        'L': a lower triangular matrix.
        *        'U': an upper triangular matrix.
        *        'H': an upper Hessenberg matrix.
        *        'B': a symmetric band matrix with lower bandwidth KL and upper
        *             bandwidth KU, with only the lower half stored.
        *        'Q': a symmetric band matrix with lower bandwidth KL and upper
        *             bandwidth KU, with only the upper half stored.
        *        'Z': a band matrix with lower bandwidth KL and upper bandwidth KU.
        * @param kl the lower bandwidth. Used only for types 'B', 'Q' and 'Z'.
        * @param ku the upper bandwidth. Used only for types 'B', 'Q' and 'Z'.
        * @param cfrom
        * @param cto the elements are multiplied by cto/cfrom. cfrom must be nonzero.
        * @param m the number of rows of the matrix.
        * @param n the number of columns of the matrix.
        * @param matrix the matrix to be scaled.
        * @param info 0 on success; -i if the i-th argument had an illegal value.
        */
        public static void Dlascl(char type, int kl, int ku, A cfrom, A cto, int m, int n, Array2D<A> matrix, out int info)
        {
            info = 0;
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            bool done = false;
            int itype = 0;
            int j = 0;
            int k1 = 0;
            int k2 = 0;
            int k3 = 0;
            int k4 = 0;
            A bignum = Operations<A>.Zero;
            A cfrom1 = Operations<A>.Zero;
            A cfromc = Operations<A>.Zero;
            A cto1 = Operations<A>.Zero;
            A ctoc = Operations<A>.Zero;
            A mul = Operations<A>.Zero;
            A smlnum = Operations<A>.Zero;
            int lda = matrix.LeadingDimension;
            info = 0;
            // Maps the storage type to itype 0..6, or -1 if the type is unrecognised. The scaling
            // loops below select on itype.
            if (type == 'G')
            {
                itype = 0;
            }
            else
            {
                if (type == 'L')
                {
                    itype = 1;
                }
                else
                {
                    if (type == 'U')
                    {
                        itype = 2;
                    }
                    else
                    {
                        if (type == 'H')
                        {
                            itype = 3;
                        }
                        else
                        {
                            if (type == 'B')
                            {
                                itype = 4;
                            }
                            else
                            {
                                if (type == 'Q')
                                {
                                    itype = 5;
                                }
                                else
                                {
                                    if (type == 'Z')
                                    {
                                        itype = 6;
                                    }
                                    else
                                    {
                                        itype = -1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The nested checks report only the first failing argument, in argument order, as a
            // negative position. The lda checks depend on storage: at least m for full or
            // triangular storage, and at least the band height for band types.
            if (itype == -1)
            {
                info = -1;
            }
            else
            {
                if (Operations<A>.EqualTo(cfrom, zero) || ManagedLapack<A>.Disnan(cfrom))
                {
                    info = -4;
                }
                else
                {
                    if (ManagedLapack<A>.Disnan(cto))
                    {
                        info = -5;
                    }
                    else
                    {
                        if (m < 0)
                        {
                            info = -6;
                        }
                        else
                        {
                            // Symmetric band storage, types B and Q, must be square. Those types
                            // also need equal lower and upper bandwidths, which is checked at 499.
                            if (n < 0 || (itype == 4 && n != m || itype == 5 && n != m))
                            {
                                info = -7;
                            }
                            else
                            {
                                if (itype <= 3)
                                {
                                    if (lda < System.Math.Max(1, m))
                                    {
                                        info = -9;
                                    }
                                }
                                if (itype >= 4)
                                {
                                    if (kl < 0 || kl > System.Math.Max(m - 1, 0))
                                    {
                                        info = -2;
                                    }
                                    else
                                    {
                                        if (ku < 0 || (ku > System.Math.Max(n - 1, 0) || (itype == 4 || itype == 5) && kl != ku))
                                        {
                                            info = -3;
                                        }
                                        else
                                        {
                                            if (itype == 4 && lda < kl + 1 || (itype == 5 && lda < ku + 1 || itype == 6 && lda < 2 * kl + ku + 1))
                                            {
                                                info = -9;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DLASCL", -info);
                return;
            }
            // With no rows or no columns there is nothing to scale, and the matrix is left
            // untouched.
            if (n == 0 || m == 0)
            {
                return;
            }
            // smlnum is the safe minimum and bignum its reciprocal; every partial factor applied
            // below lies within their range.
            smlnum = ManagedLapack<A>.Dlamch('S');
            bignum = Operations<A>.Divide(one, smlnum);
            cfromc = cfrom;
            ctoc = cto;
            do
            {
                // cfrom1 equals cfromc only when multiplying by smlnum leaves it unchanged, as for
                // an infinite value. The plain ratio is then applied in a single step.
                cfrom1 = Operations<A>.Multiply(cfromc, smlnum);
                if (Operations<A>.EqualTo(cfrom1, cfromc))
                {
                    mul = Operations<A>.Divide(ctoc, cfromc);
                    done = true;
                    cto1 = ctoc;
                }
                else
                {
                    // cto1 equals ctoc when ctoc is zero or infinite. Its value is applied
                    // directly, and cfromc is set to one.
                    cto1 = Operations<A>.Divide(ctoc, bignum);
                    if (Operations<A>.EqualTo(cto1, ctoc))
                    {
                        mul = ctoc;
                        done = true;
                        cfromc = one;
                    }
                    else
                    {
                        // If the ratio would underflow, the matrix is multiplied by smlnum and
                        // smlnum is folded into cfromc. If it would overflow, the matrix is
                        // multiplied by bignum and ctoc is divided by bignum. Otherwise the
                        // remaining ratio is safe and finishes the loop. For double, with cfrom =
                        // 1e300 and cto = 1e-300, the first pass multiplies by smlnum (about
                        // 2.2e-308). The second pass then multiplies by 1e-300 / 2.2e-8, about
                        // 4.5e-293, for a total of 1e-600.
                        if (Operations<A>.GreaterThan(Operations<A>.Abs(cfrom1), Operations<A>.Abs(ctoc)) && Operations<A>.NotEqualTo(ctoc, zero))
                        {
                            mul = smlnum;
                            done = false;
                            cfromc = cfrom1;
                        }
                        else if (Operations<A>.GreaterThan(Operations<A>.Abs(cto1), Operations<A>.Abs(cfromc)))
                        {
                            mul = bignum;
                            done = false;
                            ctoc = cto1;
                        }
                        else
                        {
                            mul = Operations<A>.Divide(ctoc, cfromc);
                            done = true;
                        }
                    }
                }
                // Each pass scales only the stored part of every column, by the current mul. Full
                // storage scales all m rows.
                if (itype == 0)
                {
                    j = 0;
                    for (; j < n; j++)
                    {
                        Array1D<A> column = matrix.Column(j);
                        BlasVectorKernels<A>.Dscal(m, mul, column);
                    }
                }
                else
                {
                    // Lower triangular storage scales rows j..m-1 of column j.
                    if (itype == 1)
                    {
                        j = 0;
                        for (; j < n; j++)
                        {
                            Array1D<A> column = matrix.Column(j);
                            BlasVectorKernels<A>.Dscal(m - j, mul, column.From(j));
                        }
                    }
                    else
                    {
                        // Upper triangular storage scales rows 0..j, and Hessenberg storage scales
                        // rows 0..j+1, both clipped to m.
                        if (itype == 2)
                        {
                            j = 0;
                            for (; j < n; j++)
                            {
                                Array1D<A> column = matrix.Column(j);
                                BlasVectorKernels<A>.Dscal(System.Math.Min(j + 1, m), mul, column);
                            }
                        }
                        else
                        {
                            if (itype == 3)
                            {
                                j = 0;
                                for (; j < n; j++)
                                {
                                    Array1D<A> column = matrix.Column(j);
                                    BlasVectorKernels<A>.Dscal(System.Math.Min(j + 2, m), mul, column);
                                }
                            }
                            else
                            {
                                // Lower band storage scales the first min(kl + 1, n - j) entries
                                // of column j.
                                if (itype == 4)
                                {
                                    k3 = kl + 1;
                                    k4 = n + 1;
                                    j = 0;
                                    for (; j < n; j++)
                                    {
                                        Array1D<A> column = matrix.Column(j);
                                        BlasVectorKernels<A>.Dscal(System.Math.Min(k3, k4 - j - 1), mul, column);
                                    }
                                }
                                else
                                {
                                    // Upper band storage starts at row max(ku - j, 0) and ends at
                                    // row ku. For ku = 2, column 0 scales row 2 only, column 1
                                    // scales rows 1..2, and later columns scale rows 0..2.
                                    if (itype == 5)
                                    {
                                        k1 = ku + 2;
                                        k3 = ku + 1;
                                        j = 0;
                                        for (; j < n; j++)
                                        {
                                            Array1D<A> column = matrix.Column(j);
                                            BlasVectorKernels<A>.Dscal(k3 - System.Math.Max(k1 - j - 1, 1) + 1, mul, column.From(System.Math.Max(k1 - j - 1, 1) - 1));
                                        }
                                    }
                                    else
                                    {
                                        // General band storage skips kl leading rows in each
                                        // column. For kl = ku = 1 and m = n = 3, column 0 scales
                                        // rows 2..3, column 1 scales rows 1..3, and column 2
                                        // scales rows 1..2.
                                        if (itype == 6)
                                        {
                                            k1 = kl + ku + 2;
                                            k2 = kl + 1;
                                            k3 = 2 * kl + ku + 1;
                                            k4 = kl + ku + m + 1;
                                            j = 0;
                                            for (; j < n; j++)
                                            {
                                                Array1D<A> column = matrix.Column(j);
                                                BlasVectorKernels<A>.Dscal(System.Math.Min(k3, k4 - j - 1) - System.Math.Max(k1 - j - 1, k2) + 1, mul, column.From(System.Math.Max(k1 - j - 1, k2) - 1));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } while (!done);
        }

        /**
        * Performs the complex division (a + ib) / (c + id) = p + iq in real
        * arithmetic, scaling the operands to avoid unnecessary overflow and
        * underflow (DLADIV).
        *
        * @param a
        * @param b the real and imaginary parts of the numerator.
        * @param c
        * @param d the real and imaginary parts of the denominator.
        * @param p
        * @param q the real and imaginary parts of the quotient.
        */
        public static void Dladiv(A a, A b, A c, A d, out A p, out A q)
        {
            p = Operations<A>.Zero;
            q = Operations<A>.Zero;
            // bs and be drive the small-magnitude rescaling; be = 2 / eps^2 is applied when an
            // operand pair is at most 2 * un / eps.
            A bs = Operations<A>.FromInt32(2);
            A half = Operations<A>.FromDouble(0.5);
            A two = Operations<A>.FromInt32(2);
            A aa = Operations<A>.Zero;
            A bb = Operations<A>.Zero;
            A cc = Operations<A>.Zero;
            A dd = Operations<A>.Zero;
            A cd = Operations<A>.Zero;
            A s = Operations<A>.Zero;
            A ov = Operations<A>.Zero;
            A un = Operations<A>.Zero;
            A be = Operations<A>.Zero;
            A eps = Operations<A>.Zero;
            aa = a;
            bb = b;
            cc = c;
            dd = d;
            A ab = Math<A>.Max(Operations<A>.Abs(a), Operations<A>.Abs(b));
            cd = Math<A>.Max(Operations<A>.Abs(c), Operations<A>.Abs(d));
            s = Operations<A>.One;
            ov = ManagedLapack<A>.Dlamch("Overflow threshold");
            un = ManagedLapack<A>.Dlamch("Safe minimum");
            eps = ManagedLapack<A>.Dlamch("Epsilon");
            be = Operations<A>.Divide(bs, Operations<A>.Multiply(eps, eps));
            // A numerator near overflow is halved, so s doubles to restore the quotient. A
            // denominator near overflow is halved, so s halves. The small-magnitude cases mirror
            // this with be.
            if (Operations<A>.GreaterThanOrEqual(ab, Operations<A>.Multiply(half, ov)))
            {
                aa = Operations<A>.Multiply(half, aa);
                bb = Operations<A>.Multiply(half, bb);
                s = Operations<A>.Multiply(two, s);
            }
            if (Operations<A>.GreaterThanOrEqual(cd, Operations<A>.Multiply(half, ov)))
            {
                cc = Operations<A>.Multiply(half, cc);
                dd = Operations<A>.Multiply(half, dd);
                s = Operations<A>.Multiply(half, s);
            }
            if (Operations<A>.LessThanOrEqual(ab, Operations<A>.Divide(Operations<A>.Multiply(un, bs), eps)))
            {
                aa = Operations<A>.Multiply(aa, be);
                bb = Operations<A>.Multiply(bb, be);
                s = Operations<A>.Divide(s, be);
            }
            if (Operations<A>.LessThanOrEqual(cd, Operations<A>.Divide(Operations<A>.Multiply(un, bs), eps)))
            {
                cc = Operations<A>.Multiply(cc, be);
                dd = Operations<A>.Multiply(dd, be);
                s = Operations<A>.Multiply(s, be);
            }
            // When |d| > |c|, the helper is given (b + ia) / (d + ic), which is the complex
            // conjugate of the wanted quotient. Its real part is kept and its imaginary part
            // negated.
            if (Operations<A>.LessThanOrEqual(Operations<A>.Abs(d), Operations<A>.Abs(c)))
            {
                ManagedLapack<A>.Dladiv1(ref aa, bb, cc, dd, out p, out q);
            }
            else
            {
                ManagedLapack<A>.Dladiv1(ref bb, aa, dd, cc, out p, out q);
                q = Operations<A>.Negate(q);
            }
            // Multiplying by s undoes the operand scaling. For example, halving only the numerator
            // gives s = 2.
            p = Operations<A>.Multiply(p, s);
            q = Operations<A>.Multiply(q, s);
        }

        /**
        * Helper for the complex division: computes the real and imaginary parts
        * p and q of (a + ib) / (c + id) when |d| <= |c| (DLADIV1).
        * On exit, a holds its negated value.
        */
        public static void Dladiv1(ref A a, A b, A c, A d, out A p, out A q)
        {
            p = Operations<A>.Zero;
            q = Operations<A>.Zero;
            A one = Operations<A>.One;
            A r = Operations<A>.Zero;
            A t = Operations<A>.Zero;
            // Dividing the identity (a + ib)/(c + id) = ((ac + bd) + i(bc - ad)) / (c^2 + d^2)
            // through by c gives p = (a + b*r)*t and q = (b - a*r)*t. These use r = d/c and t =
            // 1/(c + d*r), and since |d| <= |c|, |r| <= 1.
            r = Operations<A>.Divide(d, c);
            t = Operations<A>.Divide(one, Operations<A>.Add(c, Operations<A>.Multiply(d, r)));
            p = ManagedLapack<A>.Dladiv2(a, b, c, d, r, t);
            // Negating a turns the second call into (b - a*r)*t. This also negates the caller's
            // variable, which the caller does not use afterwards.
            a = Operations<A>.Negate(a);
            q = ManagedLapack<A>.Dladiv2(b, a, c, d, r, t);
        }

        /**
        * Helper for the complex division: returns (a + b*r) * t, evaluated so as
        * to avoid needless underflow, where r = d/c and t = 1/(c + d*r) (DLADIV2).
        */
        public static A Dladiv2(A a, A b, A c, A d, A r, A t)
        {
            A result = Operations<A>.Zero;
            A zero = Operations<A>.Zero;
            A br = Operations<A>.Zero;
            // When b*r underflows to zero, multiplying by t before r keeps the small term. For
            // example, if b*r is below the underflow threshold but b*t is not, the contribution of
            // b still reaches the result.
            if (Operations<A>.NotEqualTo(r, zero))
            {
                br = Operations<A>.Multiply(b, r);
                if (Operations<A>.NotEqualTo(br, zero))
                {
                    result = Operations<A>.Multiply(Operations<A>.Add(a, br), t);
                }
                else
                {
                    result = Operations<A>.Add(Operations<A>.Multiply(a, t), Operations<A>.Multiply(Operations<A>.Multiply(b, t), r));
                }
            }
            else
            {
                // When r itself is zero, because d/c underflowed or d is zero, d*(b/c) is used
                // instead so a tiny d still contributes.
                result = Operations<A>.Multiply(Operations<A>.Add(a, Operations<A>.Multiply(d, Operations<A>.Divide(b, c))), t);
            }
            return result;
        }
    }
}
