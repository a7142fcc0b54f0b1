using System;
using System.Linq;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Multishift QR iteration with aggressive early deflation (DLAQR4).
        /// </summary>
        /// <param name="wantt">If true, the full Schur form is computed.
        /// If false, only the eigenvalues are computed.</param>
        /// <param name="wantz">If true, the Schur vectors are accumulated into Z.</param>
        /// <param name="n">The order of the matrix H.</param>
        /// <param name="ilo">First row and column of the active block.</param>
        /// <param name="ihi">Last row and column of the active block.</param>
        /// <param name="h">The upper Hessenberg matrix.</param>
        /// <param name="wr">Real parts of the computed eigenvalues.</param>
        /// <param name="wi">Imaginary parts of the computed eigenvalues.</param>
        /// <param name="iloz">First row of Z to which transformations are applied.</param>
        /// <param name="ihiz">Last row of Z to which transformations are applied.</param>
        /// <param name="z">The matrix of Schur vectors.</param>
        /// <param name="work">Workspace. On exit, WORK(1) holds the optimal workspace size.</param>
        /// <param name="lwork">The work array size. If -1, only a workspace query is performed.</param>
        /// <param name="info">Zero on success; otherwise the index of the last
        /// unconverged eigenvalue.</param>
        public static void Dlaqr4(bool wantt, bool wantz, int n, int ilo, int ihi,
            Array2D<A> h, Array1D<A> wr, Array1D<A> wi, int iloz, int ihiz,
            Array2D<A> z, Array1D<A> work, int lwork, out int info)
        {
            info = 0;

            // Constants for exceptional shifts
            A wilk1 = Operations<A>.FromDouble.Invoke(0.75), wilk2 = Operations<A>.Negate(Operations<A>.FromDouble.Invoke(0.4375));
            A zero = Operations<A>.Zero, one = Operations<A>.One;

            // Local variables
            A aa, bb, cc, dd, cs, sn, ss, swap;
            int lwkopt;
            bool sorted;

            string jbcmpz = new string(' ', 2);                     // JOB and COMPZ arguments for lapack routines
            Array2D<A> zdum = new Array2D<A>(1, 1);

            // ==== Quick return for N = 0 ====
            if (n == 0)
            {
                work[0] = one;
                return;
            }

            if (n <= 11)
            {
                // ==== Tiny matrices use the double-shift routine ====
                lwkopt = 1;
                if (lwork != -1)
                {
                    ManagedLapack<A>.Dlahqr(wantt, wantz, n, ilo, ihi, h, wr, wi, iloz, ihiz, z, out info);
                }
            }
            else
            {
                info = 0;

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

                // ==== NWR = recommended deflation window size ====
                int nwr = ManagedLapack<A>.Ilaenv(13, "DLAQR4", jbcmpz, n, ilo, ihi, lwork);
                // Keep the window at least 2 wide and never more than (n-1)/3, so the window, its
                // work arrays and the shift area all fit inside H. With n = 30 the cap is 9.
                nwr = System.Math.Max(2, nwr);
                // The window also cannot exceed the active block. With ilo = 1 and ihi = 5 it is
                // at most 5.
                nwr = System.Math.Min(ihi - ilo + 1, System.Math.Min((n - 1) / 3, nwr));

                // ==== NSR = recommended number of simultaneous shifts ====
                int nsr = ManagedLapack<A>.Ilaenv(15, "DLAQR4", jbcmpz, n, ilo, ihi, lwork);
                nsr = System.Math.Min(nsr, System.Math.Min((n + 6) / 9, ihi - ilo));
                // Shifts are used in pairs, so an odd count is rounded down and at least 2 are
                // kept. With nsr = 7 this gives 6; with nsr = 1 it gives 2.
                nsr = System.Math.Max(2, nsr - nsr % 2);

                // ==== Workspace query call to the deflation routine ====
                int ls, ld;
                // Workspace query only (lwork = -1). H is passed as a dummy for the V, T and WV
                // arrays because nothing is written apart from work[0].
                ManagedLapack<A>.Dlaqr2(wantt, wantz, n, ilo, ihi, nwr + 1, h, iloz, ihiz, z, out ls, out ld, wr, wi, h, n, h, n, h, work, -1);

                // ==== Optimal workspace ====
                lwkopt = System.Math.Max(3 * nsr / 2, Operations<A>.ToInt32.Invoke(work[0]));

                // ==== Question for workspace ====
                if (lwork == -1)
                {
                    // A query returns here, before any tuning values are read or H is changed.
                    work[0] = Operations<A>.FromInt32(lwkopt);
                    return;
                }

                // ==== Crossover point and deflation thresholds ====
                int nmin = ManagedLapack<A>.Ilaenv(12, "DLAQR4", jbcmpz, n, ilo, ihi, lwork);
                // The crossover below which the small-matrix path is used is held at 11 or more,
                // the same bound that chose the double-shift routine above.
                nmin = System.Math.Max(11, nmin);
                int nibble = ManagedLapack<A>.Ilaenv(14, "DLAQR4", jbcmpz, n, ilo, ihi, lwork);
                nibble = System.Math.Max(0, nibble);
                int kacc22 = ManagedLapack<A>.Ilaenv(16, "DLAQR4", jbcmpz, n, ilo, ihi, lwork);
                kacc22 = System.Math.Max(0, kacc22);
                // kacc22 is clamped to 0..2, the only modes the sweep accepts.
                kacc22 = System.Math.Min(2, kacc22);

                // ==== Largest deflation window that fits the workspace ====
                int nwmax = System.Math.Min((n - 1) / 3, lwork / 2);
                int nw = nwmax;

                // ==== Largest number of simultaneous shifts ====
                int nsmax = System.Math.Min((n + 6) / 9, 2 * lwork / 3);
                // An even number of shifts is needed because they are applied in pairs.
                nsmax -= nsmax % 2;

                // ==== Iterations since the last deflation ====
                int ndfl = 1;

                // The iteration budget is 30 sweeps per row of the active block, with at least 10
                // rows counted. A 5-row block gets 300 iterations; a 50-row block gets 1500.
                int itmax = System.Math.Max(30, 12) * System.Math.Max(10, ihi - ilo + 1);

                // ==== Last row and column of the active block ====
                int kbot = ihi - 1;
                // ndec starts at -1 in practice once ndfl < 5 and counts how far the window
                // shrinks during stalls.
                int ndec = 0;
                bool done = false;

                for (int it = 0; it < itmax; it++)
                {
                    // ==== Done when KBOT falls below ILO ====
                    if (kbot + 1 < ilo)
                    {
                        // All rows have deflated, so info stays 0.
                        done = true;
                        break;
                    }

                    // ==== Locate the active block ====
                    int k;
                    // Scan upward for a zero subdiagonal, which splits off an independent active
                    // block ending at kbot. If none is found, k ends at ilo - 1 and ktop = ilo.
                    for (k = kbot; k >= ilo; k--)
                    {
                        if (Operations<A>.EqualTo(h[k, k - 1], zero))
                        {
                            break;
                        }
                    }
                    int ktop = k + 1;

                    // ==== Select the deflation window size ====
                    int nh = kbot - ktop + 2;
                    // nh counts the block rows. The window cannot be larger than the block or
                    // nwmax.
                    int nwupbd = System.Math.Min(nh, nwmax);
                    if (ndfl < 5)
                    {
                        // While deflation keeps happening (ndfl < 5), use the recommended size.
                        nw = System.Math.Min(nwupbd, nwr);
                    }
                    else
                    {
                        // After a stall of 5 or more iterations, double the window each time, up
                        // to the bound.
                        nw = System.Math.Min(nwupbd, 2 * nw);
                    }
                    if (nw < nwmax)
                    {
                        // A window covering all but one row of the block is widened to the whole
                        // block.
                        if (nw >= nh - 1)
                        {
                            nw = nh;
                        }
                        else
                        {
                            int kwtop = kbot - nw + 1;
                            // Grow by one row when that moves the window edge to a smaller
                            // subdiagonal, which makes the spike smaller and deflation likelier.
                            if (Operations<A>.GreaterThan(Operations<A>.Abs.Invoke(h[kwtop, kwtop - 1]), Operations<A>.Abs.Invoke(h[kwtop - 1, kwtop - 2])))
                            {
                                nw++;
                            }
                        }
                    }
                    if (ndfl < 5)
                    {
                        // Reset the shrink counter while progress is good.
                        ndec = -1;
                    }
                    else if (ndec >= 0 || nw >= nwupbd)
                    {
                        ndec++;
                        // Once doubling has hit the bound, shrink the window by a growing amount
                        // each stalled iteration, to vary the window. Reset to 0 when that would
                        // leave fewer than 2 rows.
                        if (nw - ndec < 2)
                        {
                            ndec = 0;
                        }
                        nw -= ndec;
                    }

                    // ==== Split workspace under the subdiagonal ====
                    int kv = n - nw;
                    int kt = nw;
                    int nho = n - nw - kt - 1;
                    int kwv = nw + 1;
                    int nve = n - nw - kwv;

                    // ==== Aggressive early deflation ====
                    ManagedLapack<A>.Dlaqr2(wantt, wantz, n, ktop, kbot + 1, nw, h, iloz, ihiz, z, out ls, out ld, wr, wi, h.From(kv, 0), nho, h.From(kv, kt), nve, h.From(kwv, 0), work, lwork);

                    // ==== Adjust KBOT accounting for new deflations ====
                    kbot -= ld;

                    // ==== KS points to the shifts ====
                    int ks = kbot - ls + 1;

                    // ==== Skip the QR sweep if enough eigenvalues deflated ====
                    if (ld == 0 || (100 * ld <= nw * nibble && kbot - ktop + 2 > System.Math.Min(nmin, nwmax)))
                    {
                        // Do a sweep only when nothing deflated, or when few deflated (no more
                        // than nibble percent of the window) and the remaining block is still
                        // bigger than the crossover.
                        int ns = System.Math.Min(nsmax, System.Math.Min(nsr, System.Math.Max(2, kbot - ktop + 1)));
                        // Keep the shift count even and at least 2 when possible.
                        ns -= ns % 2;

                        // Every sixth stalled iteration, use ad hoc shifts built from the
                        // subdiagonals to break a cycle.
                        if (ndfl % 6 == 0)
                        {
                            // ==== Exceptional shifts ====
                            ks = kbot - ns + 1;
                            for (int i = kbot; i >= System.Math.Max(ks + 2, ktop + 2) - 1; i -= 2)
                            {
                                // ss is the sum of the sizes of two consecutive subdiagonals. The
                                // 2x2 matrix [aa bb; cc dd] built from it gives one shift pair per
                                // two rows.
                                ss = Operations<A>.Add(Operations<A>.Abs.Invoke(h[i, i - 1]), Operations<A>.Abs.Invoke(h[i - 1, i - 2]));
                                aa = Operations<A>.Add(Operations<A>.Multiply(wilk1, ss), h[i, i]);
                                bb = ss;
                                cc = Operations<A>.Multiply(wilk2, ss);
                                dd = aa;
                                ManagedLapack<A>.Dlanv2(ref aa, ref bb, ref cc, ref dd, out wr.Values[wr.GetIndex(i - 1)], out wi.Values[wi.GetIndex(i - 1)],
                                    out wr.Values[wr.GetIndex(i)], out wi.Values[wi.GetIndex(i)], out cs, out sn);
                            }
                            // The block is one row shorter than ns. Both entries get the real
                            // diagonal value so that the pair is still even.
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
                            // ==== Too few shifts: compute them from a trailing principal submatrix ====
                            if (kbot - ks < ns / 2)
                            {
                                // The window gave fewer than ns/2 shifts, so compute ns
                                // eigenvalues of the trailing ns-by-ns submatrix, using a copy
                                // held in the free bottom rows of H.
                                ks = kbot - ns + 1;
                                kt = n - ns;
                                ManagedLapack<A>.Dlacpy(MatrixTriangle.Both, ns, ns, h.From(ks, ks), h.From(kt, 0));
                                int inf;
                                ManagedLapack<A>.Dlahqr(false, false, ns, 1, ns, h.From(kt, 0), wr.From(ks), wi.From(ks), 1, 1, zdum, out inf);
                                // If QR fails, the first inf entries are not valid. Skip them.
                                ks += inf;

                                // ==== On a rare failure, use the eigenvalues of the trailing 2-by-2 block ====
                                if (ks >= kbot)
                                {
                                    aa = h[kbot - 1, kbot - 1];
                                    cc = h[kbot, kbot - 1];
                                    bb = h[kbot - 1, kbot];
                                    dd = h[kbot, kbot];
                                    ManagedLapack<A>.Dlanv2(ref aa, ref bb, ref cc, ref dd, out wr.Values[wr.GetIndex(kbot - 1)], out wi.Values[wi.GetIndex(kbot - 1)],
                                        out wr.Values[wr.GetIndex(kbot)], out wi.Values[wi.GetIndex(kbot)], out cs, out sn);
                                    ks = kbot - 1;
                                }
                            }

                            // Sort only when there are more candidates than will be used, so that
                            // the smallest-magnitude ones come last and are picked.
                            if (kbot - ks + 1 > ns)
                            {
                                // Sort the shifts (Helps a little)
                                // Bubble sort keeps complex conjugate
                                // pairs together.
                                sorted = false;
                                for (k = kbot; k >= ks + 1; k--)
                                {
                                    if (sorted)
                                    {
                                        break;
                                    }
                                    sorted = true;
                                    for (int i = ks; i < k; i++)
                                    {
                                        // The test is by |re|+|im|, largest first. Conjugates have
                                        // the same key, so a pair is never split.
                                        if (Operations<A>.LessThan(Operations<A>.Add(Operations<A>.Abs.Invoke(wr[i]), Operations<A>.Abs.Invoke(wi[i])),
                                            Operations<A>.Add(Operations<A>.Abs.Invoke(wr[i + 1]), Operations<A>.Abs.Invoke(wi[i + 1]))))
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

                            // Shuffle shifts into pairs of real shifts
                            // and pairs of complex conjugate shifts
                            // assuming complex conjugate shifts are
                            // already adjacent to one another.
                            for (int i = kbot; i >= ks + 2; i -= 2)
                            {
                                // wi[i] and wi[i-1] are not a conjugate pair, so rotate three
                                // entries. This keeps pairs aligned on even boundaries working up
                                // from kbot.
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

                        // ==== Two real shifts: use only the one closer to H(KBOT,KBOT) ====
                        if (kbot - ks + 1 == 2)
                        {
                            // The pair is real. Double-shifting with the closer value gives
                            // quicker convergence of the last row.
                            if (Operations<A>.EqualTo(wi[kbot], zero))
                            {
                                if (Operations<A>.LessThan(Operations<A>.Abs.Invoke(Operations<A>.Subtract(wr[kbot], h[kbot, kbot])), Operations<A>.Abs.Invoke(Operations<A>.Subtract(wr[kbot - 1], h[kbot, kbot]))))
                                {
                                    wr[kbot - 1] = wr[kbot];
                                }
                                else
                                {
                                    wr[kbot] = wr[kbot - 1];
                                }
                            }
                        }

                        // ==== Use up to NS of the smallest magnitude shifts ====
                        ns = System.Math.Min(ns, kbot - ks + 1);
                        ns -= ns % 2;
                        // The shifts used are the last ns entries, which after sorting are the
                        // smallest in magnitude.
                        ks = kbot - ns + 1;

                        // ==== Split workspace and perform the small-bulge multishift QR sweep ====
                        int kdu = 3 * ns - 3;
                        int ku = n - kdu;
                        int kwh = kdu;
                        nho = n - kdu - kdu - 3;
                        kwv = kdu + 3;
                        nve = n - kdu - kwv;
                        ManagedLapack<A>.Dlaqr5(wantt, wantz, kacc22, n, ktop, kbot + 1, ns, wr.From(ks), wi.From(ks), h, iloz, ihiz, z,
                            work.AsArray2DFrom(0, 3), h.From(ku, 0), nve, h.From(kwv, 0), nho, h.From(ku, kwh));
                    }

                    // ==== Note progress (or the lack of it) ====
                    if (ld > 0)
                    {
                        // Any deflation resets the stall count that drives exceptional shifts and
                        // window growth.
                        ndfl = 1;
                    }
                    else
                    {
                        ndfl++;
                    }
                }

                // ==== Iteration limit exceeded ====
                if (!done)
                {
                    // The budget ran out. Rows ilo..kbot are unconverged and info gives the
                    // 1-based last one.
                    info = kbot + 1;
                }
            }

            // Every non-query path also reports the optimal size, including the small-matrix path,
            // where it is 1.
            work[0] = Operations<A>.FromInt32(lwkopt);
        }

        /// <summary>
        /// Aggressive early deflation (DLAQR3).
        /// </summary>
        /// <param name="wantt">
        /// If .TRUE., then the Hessenberg matrix H is fully updated
        /// so that the quasi-triangular Schur factor may be
        /// computed (in cooperation with the calling subroutine).
        /// If .FALSE., then only enough of H is updated to preserve
        /// the eigenvalues.</param>
        /// <param name="wantz">If .TRUE., then the Schur vectors are updated.
        /// If .FALSE., Schur vectors are not modified.</param>
        /// <param name="n">The order of the matrix H and (if WANTZ is .TRUE.) the
        /// order of the orthogonal matrix Z.</param>
        /// <param name="ktop">It is assumed that either KTOP = 1 or H(KTOP,KTOP-1)=0.</param>
        /// <param name="kbot">It is assumed that either KBOT = N or
        /// H(KBOT+1,KBOT)=0.</param>
        /// <param name="nw">The deflation window size. If
        /// NW .GT. KBOT-KTOP+1, then NW is reduced to KBOT-KTOP+1.</param>
        /// <param name="h">On input the upper Hessenberg matrix.
        /// On output H has been transformed by an orthogonal
        /// similarity transformation, perturbed, and then returned to
        /// Hessenberg form that (it is to be hoped) has deflated
        /// additional rows and columns from the bottom.</param>
        /// <param name="iloz">First row of Z to which transformations are applied.</param>
        /// <param name="ihiz">Last row of Z to which transformations are applied.</param>
        /// <param name="z">If WANTZ is .TRUE., then on output the orthogonal similarity
        /// transformation mentioned above has been accumulated into Z.</param>
        /// <param name="ns">The number of unconverged (ie approximate) eigenvalues
        /// returned in SR and SI that may be used as shifts.</param>
        /// <param name="nd">The number of converged eigenvalues uncovered by this
        /// subroutine.</param>
        /// <param name="sr">Real parts of the converged eigenvalues and shifts.</param>
        /// <param name="si">Imaginary parts of the converged eigenvalues and shifts.</param>
        /// <param name="v">An NW-by-NW work array.</param>
        /// <param name="nh">The number of columns of T.</param>
        /// <param name="t">An NW-by-NH work array.</param>
        /// <param name="nv">The number of rows of WV.</param>
        /// <param name="wv">An NV-by-NW work array.</param>
        /// <param name="work">Workspace of length LWORK.</param>
        /// <param name="lwork">The work array size.
        /// If LWORK = -1 on entry, then on exit, WORK(1) is set to
        /// the optimal value of LWORK, and no computations
        /// are done.</param>
        public static void Dlaqr3(bool wantt, bool wantz, int n, int ktop, int kbot,
            int nw, Array2D<A> h, int iloz, int ihiz, Array2D<A> z,
            out int ns, out int nd, Array1D<A> sr, Array1D<A> si, Array2D<A> v,
            int nh, Array2D<A> t, int nv, Array2D<A> wv, Array1D<A> work, int lwork)
        {
            ns = 0;
            nd = 0;

            // Operations
            LinearAlgebraOperations<A> linearAlgebra = CoreImplementations<A>.LinearAlgebra;

            // Constants
            A zero = Operations<A>.Zero, one = Operations<A>.One;

            // Local variables
            A aa, bb, beta, cc, cs, dd, evi, evk, foo, s;
            A safmax, safmin, smlnum, sn, tau, ulp;
            int i, ifst, ilst, info, infqr, j, k, kcol, kend, kln, krow, kwtop, ltop, lwkopt, nmin;
            bool bulge, sorted;

            int ldh = h.LeadingDimension;
            int ldv = v.LeadingDimension;
            int ldt = t.LeadingDimension;

            // ==== Estimate optimal workspace. JWLAST is the window size minus one ====
            int jwLast = System.Math.Min(nw, kbot - ktop + 1) - 1;
            // A window of 1 or 2 rows needs no factorisation work.
            if (jwLast < 2)
            {
                lwkopt = 1;
            }
            else
            {
                // ==== Workspace query call to DGEHRD ====
                ManagedLapack<A>.Dgehrd(jwLast + 1, 1, jwLast, t, work, work, -1, out info);
                int lwk1 = Operations<A>.ToInt32.Invoke(work[0]);

                // ==== Workspace query call to DORMHR ====
                ManagedLapack<A>.Dormhr(MatrixOperationSide.Right, TransposeOperation.None, jwLast + 1, jwLast + 1, 1, jwLast, t, work, v, work, -1, out info);
                int lwk2 = Operations<A>.ToInt32.Invoke(work[0]);

                // ==== Workspace query call to DLAQR4 ====
                ManagedLapack<A>.Dlaqr4(true, true, jwLast + 1, 1, jwLast + 1, t, sr, si, 1, jwLast + 1, v, work, -1, out infqr);
                int lwk3 = Operations<A>.ToInt32.Invoke(work[0]);

                // ==== Optimal workspace ====
                lwkopt = System.Math.Max(jwLast + System.Math.Max(lwk1, lwk2) + 1, lwk3);
            }

            // ==== Question for workspace ====
            if (lwork == -1)
            {
                work[0] = Operations<A>.FromInt32(lwkopt);
                return;
            }

            // ==== Nothing to do ...
            // ... for an empty active block ... ====
            ns = 0;
            nd = 0;
            // work[0] = 1 is the optimal size reported by the early returns below.
            work[0] = one;
            if (ktop > kbot)
            {
                return;
            }
            // ... nor for an empty deflation window. ====
            if (nw < 1)
            {
                return;
            }

            // ==== Machine constants ====

            safmin = ManagedLapack<A>.Dlamch("SAFE MINIMUM");
            safmax = Operations<A>.Divide(one, safmin);
            // Adjusts the range so that safmin*safmax stays representable on machines where
            // 1/safmin overflows.
            ManagedLapack<A>.Dlabad(ref safmin, ref safmax);
            ulp = ManagedLapack<A>.Dlamch("PRECISION");
            // smlnum scales with n/ulp, so a tiny spike counts as negligible against sizes near
            // underflow.
            smlnum = Operations<A>.Multiply(safmin, Operations<A>.Divide(Operations<A>.FromInt32(n), ulp));

            // ==== Setup deflation window ====

            jwLast = System.Math.Min(nw, kbot - ktop + 1) - 1;
            // kwtop is the 0-based top row of the window. s is the spike value, the subdiagonal
            // just above it, or zero at the block top.
            kwtop = kbot - jwLast - 1;
            if (kwtop + 1 == ktop)
            {
                s = zero;
            }
            else
            {
                s = h[kwtop, kwtop - 1];
            }

            if (kbot == kwtop + 1)
            {
                // ==== 1-by-1 deflation window: not much to do ====
                sr[kwtop] = h[kwtop, kwtop];
                si[kwtop] = zero;
                ns = 1;
                nd = 0;
                // A 1x1 window deflates when its subdiagonal is negligible against the diagonal
                // entry. Zeroing it splits the matrix.
                if (Operations<A>.LessThanOrEqual(Operations<A>.Abs.Invoke(s), Math<A>.Max(smlnum, Operations<A>.Multiply(ulp, Operations<A>.Abs.Invoke(h[kwtop, kwtop])))))
                {
                    ns = 0;
                    nd = 1;
                    if (kwtop + 1 > ktop)
                    {
                        h[kwtop, kwtop - 1] = zero;
                    }
                }
                work[0] = one;
                return;
            }

            // ==== Convert to spike-triangular form ====
            ManagedLapack<A>.Dlacpy(MatrixTriangle.Upper, jwLast + 1, jwLast + 1, h.From(kwtop, kwtop), t);
            linearAlgebra.Copy(jwLast, h.VectorFrom(kwtop + 1, kwtop, ldh + 1), t.VectorFrom(1, 0, ldt + 1));
            ManagedLapack<A>.Dlaset(MatrixTriangle.Both, jwLast + 1, jwLast + 1, zero, one, v);

            nmin = ManagedLapack<A>.Ilaenv(12, "DLAQR3", "SV", jwLast + 1, 1, jwLast + 1, lwork);
            if (jwLast + 1 > nmin)
            {
                // A large window uses this recursive multishift routine; a small one uses the
                // double-shift routine.
                ManagedLapack<A>.Dlaqr4(true, true, jwLast + 1, 1, jwLast + 1, t, sr.From(kwtop), si.From(kwtop), 1, jwLast + 1, v, work, lwork, out infqr);
            }
            else
            {
                ManagedLapack<A>.Dlahqr(true, true, jwLast + 1, 1, jwLast + 1, t, sr.From(kwtop), si.From(kwtop), 1, jwLast + 1, v, out infqr);
            }

            // ==== Clear the margin below the diagonal ====
            for (j = 0; j <= jwLast - 3; j++)
            {
                // The inner QR can leave entries below the first subdiagonal. They are cleared so
                // that T is truly quasi-triangular for the swaps below.
                t[j + 2, j] = zero;
                t[j + 3, j] = zero;
            }
            if (jwLast + 1 > 2)
            {
                t[jwLast, jwLast - 2] = zero;
            }

            // ==== Deflation detection loop ====
            ns = jwLast + 1;
            // Only rows infqr.. converged. Candidates are tested from the bottom (ns) upward; ilst
            // marks where undeflatable blocks are parked.
            ilst = infqr + 1;
            while (ilst <= ns)
            {
                if (ns == 1)
                {
                    bulge = false;
                }
                else
                {
                    bulge = Operations<A>.NotEqualTo(t[ns - 1, ns - 2], zero);
                }

                if (!bulge)
                {
                    // ==== Real eigenvalue: small spike tip test for deflation ====
                    foo = Operations<A>.Abs.Invoke(t[ns - 1, ns - 1]);
                    if (Operations<A>.EqualTo(foo, zero))
                    {
                        foo = Operations<A>.Abs.Invoke(s);
                    }
                    // The spike entry for this eigenvalue is s times the first component of its
                    // Schur vector. Deflate when that is negligible.
                    if (Operations<A>.LessThanOrEqual(Operations<A>.Abs.Invoke(Operations<A>.Multiply(s, v[0, ns - 1])), Math<A>.Max(smlnum, Operations<A>.Multiply(ulp, foo))))
                    {
                        // ==== One more converged eigenvalue ====
                        ns = ns - 1;
                    }
                    else
                    {
                        // ==== Undeflatable: move it up out of the way ====
                        ifst = ns;
                        // Move the block up to position ilst so that the next candidate reaches
                        // the bottom. The order of T and V is kept in step.
                        ManagedLapack<A>.Dtrexc('V', jwLast + 1, t, v, ref ifst, ref ilst, work, out info);
                        ilst++;
                    }
                }
                else
                {
                    // ==== Complex conjugate pair ====
                    foo = Operations<A>.Add(Operations<A>.Abs.Invoke(t[ns - 1, ns - 1]),
                        Operations<A>.Multiply(Operations<A>.Sqrt.Invoke(Operations<A>.Abs.Invoke(t[ns - 1, ns - 2])), Operations<A>.Sqrt.Invoke(Operations<A>.Abs.Invoke(t[ns - 2, ns - 1]))));
                    if (Operations<A>.EqualTo(foo, zero))
                    {
                        foo = Operations<A>.Abs.Invoke(s);
                    }
                    if (Operations<A>.LessThanOrEqual(Math<A>.Max(Operations<A>.Abs.Invoke(Operations<A>.Multiply(s, v[0, ns - 1])), Operations<A>.Abs.Invoke(Operations<A>.Multiply(s, v[0, ns - 2]))),
                        Math<A>.Max(smlnum, Operations<A>.Multiply(ulp, foo))))
                    {
                        // ==== Two more converged eigenvalues ====
                        ns = ns - 2;
                    }
                    else
                    {
                        // ==== Undeflatable pair: move it up out of the way ====
                        ifst = ns;
                        ManagedLapack<A>.Dtrexc('V', jwLast + 1, t, v, ref ifst, ref ilst, work, out info);
                        ilst += 2;
                    }
                }
            }

            // ==== Return to Hessenberg form ====
            if (ns == 0)
            {
                // Everything deflated, so the spike is dropped and H is not reflected back.
                s = zero;
            }

            if (ns < jwLast + 1)
            {
                // ==== Sorting the diagonal blocks of T improves accuracy for graded matrices ====
                sorted = false;
                // Bubble sort by descending size, using block swaps. When a swap fails (info ≠ 0),
                // the block is left in place and the loop moves on.
                i = ns;
                while (!sorted)
                {
                    sorted = true;
                    kend = i;
                    i = infqr;
                    // The first block is 1x1 when it is the last row of the undeflated part or its
                    // subdiagonal is zero; otherwise it is 2x2.
                    if (i + 1 == ns)
                    {
                        k = i + 1;
                    }
                    else if (Operations<A>.EqualTo(t[i + 1, i], zero))
                    {
                        k = i + 1;
                    }
                    else
                    {
                        k = i + 2;
                    }

                    while (k < kend)
                    {
                        if (k + 1 == i + 2)
                        {
                            evi = Operations<A>.Abs.Invoke(t[i, i]);
                        }
                        else
                        {
                            evi = Operations<A>.Add(Operations<A>.Abs.Invoke(t[i, i]),
                                Operations<A>.Multiply(Operations<A>.Sqrt.Invoke(Operations<A>.Abs.Invoke(t[i + 1, i])), Operations<A>.Sqrt.Invoke(Operations<A>.Abs.Invoke(t[i, i + 1]))));
                        }

                        if (k + 1 == kend)
                        {
                            evk = Operations<A>.Abs.Invoke(t[k, k]);
                        }
                        else if (Operations<A>.EqualTo(t[k + 1, k], zero))
                        {
                            evk = Operations<A>.Abs.Invoke(t[k, k]);
                        }
                        else
                        {
                            evk = Operations<A>.Add(Operations<A>.Abs.Invoke(t[k, k]),
                                Operations<A>.Multiply(Operations<A>.Sqrt.Invoke(Operations<A>.Abs.Invoke(t[k + 1, k])), Operations<A>.Sqrt.Invoke(Operations<A>.Abs.Invoke(t[k, k + 1]))));
                        }

                        if (Operations<A>.GreaterThanOrEqual(evi, evk))
                        {
                            i = k;
                        }
                        else
                        {
                            sorted = false;
                            ifst = i + 1;
                            ilst = k + 1;
                            ManagedLapack<A>.Dtrexc('V', jwLast + 1, t, v, ref ifst, ref ilst, work, out info);
                            if (info == 0)
                            {
                                // After a successful swap, the moved block ends just before ilst.
                                i = ilst - 1;
                            }
                            else
                            {
                                i = k;
                            }
                        }

                        if (i + 1 == kend)
                        {
                            k = i + 1;
                        }
                        else if (Operations<A>.EqualTo(t[i + 1, i], zero))
                        {
                            k = i + 1;
                        }
                        else
                        {
                            k = i + 2;
                        }
                    }
                }
            }

            // ==== Restore shift/eigenvalue array from T ====
            i = jwLast;
            // Rows below infqr are read from T: 1x1 blocks give real values, 2x2 blocks are split
            // into a conjugate pair or two real values by the standardising routine.
            while (i >= infqr)
            {
                if (i == infqr)
                {
                    sr[kwtop + i] = t[i, i];
                    si[kwtop + i] = zero;
                    i--;
                }
                else if (Operations<A>.EqualTo(t[i, i - 1], zero))
                {
                    sr[kwtop + i] = t[i, i];
                    si[kwtop + i] = zero;
                    i--;
                }
                else
                {
                    aa = t[i - 1, i - 1];
                    cc = t[i, i - 1];
                    bb = t[i - 1, i];
                    dd = t[i, i];
                    ManagedLapack<A>.Dlanv2(ref aa, ref bb, ref cc, ref dd, out sr.Values[sr.GetIndex(kwtop + i - 1)], out si.Values[si.GetIndex(kwtop + i - 1)],
                        out sr.Values[sr.GetIndex(kwtop + i)], out si.Values[si.GetIndex(kwtop + i)], out cs, out sn);
                    i -= 2;
                }
            }

            // Write back only when something deflated or no spike exists. Otherwise H and Z are
            // left exactly as they were.
            if (ns < jwLast + 1 || Operations<A>.EqualTo(s, zero))
            {
                if (ns > 1 && Operations<A>.NotEqualTo(s, zero))
                {
                    // ==== Reflect spike back into lower triangle ====
                    linearAlgebra.Copy(ns, v.VectorFrom(0, 0, ldv), (ArraySlice<A>)work);
                    beta = work[0];
                    // A Householder reflector maps the spike to a multiple of e1, so that T and V
                    // become Hessenberg form again.
                    ManagedLapack<A>.Dlarfg(ns, ref beta, (ArraySlice<A>)work.From(1), out tau);
                    work[0] = one;

                    // Clears the lower part of T before the reflector is applied and T is reduced
                    // again.
                    ManagedLapack<A>.Dlaset(MatrixTriangle.Lower, jwLast - 1, jwLast - 1, zero, zero, t.From(2, 0));

                    ManagedLapack<A>.Dlarf(MatrixOperationSide.Left, ns, jwLast + 1, (ArraySlice<A>)work, tau, t, work.From(jwLast + 1));
                    ManagedLapack<A>.Dlarf(MatrixOperationSide.Right, ns, ns, (ArraySlice<A>)work, tau, t, work.From(jwLast + 1));
                    ManagedLapack<A>.Dlarf(MatrixOperationSide.Right, jwLast + 1, ns, (ArraySlice<A>)work, tau, v, work.From(jwLast + 1));

                    // The reflector is applied to T and V, and then only the leading ns columns
                    // are reduced to Hessenberg form. The deflated part stays triangular.
                    ManagedLapack<A>.Dgehrd(jwLast + 1, 1, ns, t, work, work.From(jwLast + 1), lwork - jwLast - 1, out info);
                }

                // ==== Copy updated reduced window into place ====
                if (kwtop + 1 > 1)
                {
                    // The new entry above the window is s times v[0,0] from the reflected spike.
                    h[kwtop, kwtop - 1] = Operations<A>.Multiply(s, v[0, 0]);
                }
                ManagedLapack<A>.Dlacpy(MatrixTriangle.Upper, jwLast + 1, jwLast + 1, t, h.From(kwtop, kwtop));
                linearAlgebra.Copy(jwLast, t.VectorFrom(1, 0, ldt + 1), h.VectorFrom(kwtop + 1, kwtop, ldh + 1));

                // ==== Accumulate orthogonal matrix in order to update H and Z ====
                if (ns > 1)
                {
                    if (Operations<A>.NotEqualTo(s, zero))
                    {
                        // The Hessenberg reduction is folded into V, so V now holds the full
                        // window transform.
                        ManagedLapack<A>.Dormhr(MatrixOperationSide.Right, TransposeOperation.None, jwLast + 1, ns, 1, ns, t, work, v, work.From(jwLast + 1), lwork - jwLast - 1, out info);
                    }
                }

                // ==== Update vertical slab in H ====
                if (wantt)
                {
                    // Full Schur form needs every row above the window updated. Eigenvalues only
                    // need rows from ktop.
                    ltop = 1;
                }
                else
                {
                    ltop = ktop;
                }
                krow = ltop - 1;
                // Rows are processed in chunks of nv through WV, because H can't hold both input
                // and output at once.
                while (nv > 0 ? krow <= kwtop - 1 : krow >= kwtop - 1)
                {
                    kln = System.Math.Min(nv, kwtop - krow);
                    linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, kln, jwLast + 1, jwLast + 1, one, h.From(krow, kwtop), v, zero, wv);
                    ManagedLapack<A>.Dlacpy(MatrixTriangle.Both, kln, jwLast + 1, wv, h.From(krow, kwtop));
                    krow += nv;
                }

                // ==== Update horizontal slab in H ====
                if (wantt)
                {
                    // With wantt, the columns right of kbot are updated in chunks of nh, with T as
                    // the buffer.
                    kcol = kbot;
                    while (nh > 0 ? kcol <= n - 1 : kcol >= n - 1)
                    {
                        kln = System.Math.Min(nh, n - kcol);
                        linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.None, jwLast + 1, kln, jwLast + 1, one, v, h.From(kwtop, kcol), zero, t);
                        ManagedLapack<A>.Dlacpy(MatrixTriangle.Both, jwLast + 1, kln, t, h.From(kwtop, kcol));
                        kcol += nh;
                    }
                }

                // ==== Update vertical slab in Z ====
                if (wantz)
                {
                    // Schur vectors are updated in rows iloz..ihiz, in chunks of nv.
                    krow = iloz - 1;
                    while (nv > 0 ? krow <= ihiz - 1 : krow >= ihiz - 1)
                    {
                        kln = System.Math.Min(nv, ihiz - krow);
                        linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, kln, jwLast + 1, jwLast + 1, one, z.From(krow, kwtop), v, zero, wv);
                        ManagedLapack<A>.Dlacpy(MatrixTriangle.Both, kln, jwLast + 1, wv, z.From(krow, kwtop));
                        krow += nv;
                    }
                }
            }

            // ==== Return the number of deflations ... ====
            nd = jwLast - ns + 1;

            // ==== ... and the number of shifts. (Subtracting
            //      INFQR from the spike length takes care
            //      of the case of a rare QR failure while
            //      calculating eigenvalues of the deflation
            //      window.)  ====
            ns = ns - infqr;

            // ==== Return optimal workspace ====
            work[0] = Operations<A>.FromInt32(lwkopt);
        }
    }
}
