/*
 * Computes eigenvalues, and optionally the Schur form and Schur vectors, of a complex upper
 * Hessenberg matrix by a multishift QR iteration with deflation windows. Zlaqr4 drives the
 * iteration: on each pass it finds the bottom active block, asks Zlaqr2 to deflate a trailing
 * window and return candidate shifts, and then chases a bundle of shifts through the block with
 * Zlaqr5. Zlaqr3 handles one deflation window and calls back into Zlaqr4 when the window is large.
 * Both routines answer a workspace query when lwork is -1, returning the size in work[0] and
 * returning early.
 */
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using System;
using static Extreme.Mathematics.LinearAlgebra.Implementation.Fortran;

namespace Extreme {
    internal partial class ManagedLapack<A> {
        /// <summary>
        /// ilo and ihi are 1-based bounds of the active rows and columns, while h, w and z are
        /// indexed from 0. On return info is 0, or the 1-based row above which eigenvalues did not
        /// converge within the iteration limit.
        /// </summary>
        public static void Zlaqr4(bool wantT, bool wantZ, int n, int ilo, int ihi, Array2D<Complex<A>> h, Array1D<Complex<A>> w, int iloZ, int ihiZ, Array2D<Complex<A>> z, Array1D<Complex<A>> work, int lwork, out int info) {
            // Exceptional shifts add 0.75 times the magnitude of a subdiagonal entry to the
            // diagonal entry next to it.
            var shiftFactor = Operations<A>.FromDouble(0.75);
            var zero = Complex<A>.Zero;
            var one = Complex<A>.One;
            var two = Operations<A>.FromInt32(2);
            var h12 = Complex<A>.Zero;
            var h21 = Complex<A>.Zero;
            var h22 = Complex<A>.Zero;
            var det = Complex<A>.Zero;
            var swap = Complex<A>.Zero;
            var tr2 = Complex<A>.Zero;
            var scale = Operations<A>.Zero;
            int i = default(Int32);
            int inf = default(Int32);
            int iteration = default(Int32);
            int itmax = default(Int32);
            int k = default(Int32);
            int kacc22 = default(Int32);
            int kbot = default(Int32);
            int kdu = default(Int32);
            int ks = default(Int32);
            int kt = default(Int32);
            int ktop = default(Int32);
            int ku = default(Int32);
            int kv = default(Int32);
            int kwh = default(Int32);
            int kwtop = default(Int32);
            int kwv = default(Int32);
            int ld = default(Int32);
            int ls = default(Int32);
            int lwkopt = default(Int32);
            int ndec = default(Int32);
            int ndfl = default(Int32);
            int nh = default(Int32);
            int nve = default(Int32);
            int nibble = default(Int32);
            int nmin = default(Int32);
            int ns = default(Int32);
            int nsmax = default(Int32);
            int nsr = default(Int32);
            int nho = default(Int32);
            int nw = default(Int32);
            int nwmax = default(Int32);
            int nwr = default(Int32);
            int nwupbd = default(Int32);
            var sorted = default(Boolean);
            var converged = default(Boolean);
            var jbcmpz = new string(' ', 2);
            var zdum = new Array2D<Complex<A>>(1, 1);
            var ldh = h.LeadingDimension;
            var ldz = z.LeadingDimension;
            var abs1 = default(Func<Complex<A>, A>);
            // Uses |Re| + |Im| as a cheap magnitude instead of the true modulus; every comparison
            // and tolerance in both routines goes through this measure.
            abs1 = c => Operations<A>.Add(Operations<A>.Abs(c.Re), Operations<A>.Abs(c.Im));
            info = 0;
            // An empty matrix still reports a workspace size of one.
            if (n == 0) {
                work[0] = one;
                return;
            }
            // Matrices of order 11 or less go straight to the single-shift routine Zlahqr, so
            // lwkopt stays 1 and no window or shift tuning is done.
            if (n <= 11) {
                lwkopt = 1;
                if (lwork != -1) {
                    Zlahqr(wantT, wantZ, n, ilo, ihi, h, w, iloZ, ihiZ, z, out info);
                }
            } else {
                info = 0;
                if (wantT) {
                    jbcmpz = ReplaceChar(jbcmpz, 0, 'S');
                } else {
                    jbcmpz = ReplaceChar(jbcmpz, 0, 'E');
                }
                if (wantZ) {
                    jbcmpz = ReplaceChar(jbcmpz, 1, 'V');
                } else {
                    jbcmpz = ReplaceChar(jbcmpz, 1, 'N');
                }
                // The window size comes from a tuning value, is at least 2, and is capped by the
                // active block size and (n-1)/3, so the scratch blocks carved from h later on fit.
                nwr = Ilaenv(13, "ZLAQR4", jbcmpz, n, ilo, ihi, lwork);
                nwr = Math.Max(2, nwr);
                nwr = Math.Min(ihi - ilo + 1, Math.Min((n - 1) / 3, nwr));
                // The shift count is capped by (n+6)/9 and ihi-ilo, then rounded down to an even
                // number of at least 2. For example, a tuning value of 11 with n = 100 gives
                // min(11, 11, 99) = 11, which becomes 10.
                nsr = Ilaenv(15, "ZLAQR4", jbcmpz, n, ilo, ihi, lwork);
                nsr = Math.Min(nsr, Math.Min((n + 6) / 9, ihi - ilo));
                nsr = Math.Max(2, nsr - (nsr % 2));
                // Workspace query to Zlaqr2 with lwork = -1; its size comes back in work[0] and is
                // combined with the 3*nsr/2 that the shift bundle needs.
                Zlaqr2(wantT, wantZ, n, ilo, ihi, nwr + 1, h, iloZ, ihiZ, z, out ls, out ld, w, h, n, h, n, h, work, -1);
                lwkopt = Math.Max(3 * nsr / 2, Operations<A>.ToInt32(work[0].Re));
                if (lwork == -1) {
                    work[0] = new Complex<A>(Operations<A>.FromInt32(lwkopt), Operations<A>.FromInt32(0));
                    return;
                }
                nmin = Ilaenv(12, "ZLAQR4", jbcmpz, n, ilo, ihi, lwork);
                nmin = Math.Max(11, nmin);
                nibble = Ilaenv(14, "ZLAQR4", jbcmpz, n, ilo, ihi, lwork);
                nibble = Math.Max(0, nibble);
                kacc22 = Ilaenv(16, "ZLAQR4", jbcmpz, n, ilo, ihi, lwork);
                kacc22 = Math.Max(0, kacc22);
                kacc22 = Math.Min(2, kacc22);
                // The hard limits on window and shift counts also depend on lwork, so a short
                // workspace shrinks them instead of overrunning work.
                nwmax = Math.Min((n - 1) / 3, lwork / 2);
                nw = nwmax;
                nsmax = Math.Min((n + 6) / 9, 2 * lwork / 3);
                nsmax = nsmax - (nsmax % 2);
                ndfl = 1;
                // The iteration budget is 30 times the active size, with a floor of 10. For
                // example, 100 active rows give 3000 passes.
                itmax = Math.Max(30, 12) * Math.Max(10, ihi - ilo + 1);
                // kbot is the 0-based index of the bottom of the unconverged part; it moves up by
                // ld after each deflation.
                kbot = ihi - 1;
                iteration = 0;
                for (; iteration < itmax; iteration++) {
                    // Once kbot is above row ilo, every eigenvalue has deflated and the loop ends
                    // with converged set.
                    if (kbot + 1 < ilo) {
                        converged = true;
                        break;
                    }
                    // Searches upward for a zero subdiagonal entry. If none is found, k ends at
                    // ilo-1, so the active block starts at row ilo.
                    for (k = kbot; k >= ilo; k--) {
                        if (h[k, k - 1] == zero) {
                            break;
                        }
                    }
                    // ktop is a 1-based row number while kbot is a 0-based index, which is why nh
                    // = kbot - ktop + 2 gives the block size.
                    ktop = k + 1;
                    nh = kbot - ktop + 2;
                    nwupbd = Math.Min(nh, nwmax);
                    // ndfl counts passes since the last deflation. For the first four it uses the
                    // tuned window; after that the window doubles on each pass, up to nwupbd.
                    if (ndfl < 5) {
                        nw = Math.Min(nwupbd, nwr);
                    } else {
                        nw = Math.Min(nwupbd, 2 * nw);
                    }
                    // Below the limit, a window that nearly covers the block takes the whole
                    // block. Otherwise it grows by one row when the subdiagonal entry at its top
                    // is larger than the one above it.
                    if (nw < nwmax) {
                        if (nw >= nh - 1) {
                            nw = nh;
                        } else {
                            kwtop = kbot - nw + 1;
                            if (Operations<A>.GreaterThan(abs1(h[kwtop, kwtop - 1]), abs1(h[kwtop - 1, kwtop - 2]))) {
                                nw += 1;
                            }
                        }
                    }
                    // When deflation stalls and the window is already at its bound, ndec grows by
                    // one each pass and shrinks the window by that amount, wrapping back to 0
                    // before the window would drop below 2.
                    if (ndfl < 5) {
                        ndec = -1;
                    } else if ((ndec >= 0) || (nw >= nwupbd)) {
                        ndec += 1;
                        if (nw - ndec < 2) {
                            ndec = 0;
                        }
                        nw -= ndec;
                    }
                    // The deflation routine gets scratch blocks V, T and WV carved from the
                    // lower-left of h, at rows n-nw and nw+1, instead of separate arrays.
                    kv = n - nw;
                    kt = nw;
                    nve = n - nw - kt - 1;
                    kwv = nw + 1;
                    nho = n - nw - kwv;
                    // Returns ld, the number of deflated eigenvalues, and ls, the number of
                    // unconverged eigenvalues left in w that can serve as shifts.
                    Zlaqr2(wantT, wantZ, n, ktop, kbot + 1, nw, h, iloZ, ihiZ, z, out ls, out ld, w, h.From(kv, 0), nve, h.From(kv, kt), nho, h.From(kwv, 0), work, lwork);
                    // Deflated rows are dropped from the bottom, and ks marks where the usable
                    // shifts start in w.
                    kbot -= ld;
                    ks = kbot - ls + 1;
                    // A QR sweep runs when nothing deflated, or when fewer than nibble percent of
                    // the window deflated and the remaining block is still larger than min(nmin,
                    // nwmax).
                    if ((ld == 0) || ((100 * ld) <= (nw * nibble) && (kbot - ktop + 2) > Math.Min(nmin, nwmax))) {
                        ns = Math.Min(nsmax, Math.Min(nsr, Math.Max(2, kbot - ktop + 1)));
                        ns = ns - (ns % 2);
                        // Every sixth pass without deflation uses exceptional shifts: each pair of
                        // equal shifts is built from the diagonal and subdiagonal at the bottom of
                        // the block.
                        if (ndfl % 6 == 0) {
                            ks = kbot - ns + 1;
                            i = kbot;
                            for (; i >= ks + 1; i -= 2) {
                                w[i] = h[i, i] + (Complex<A>)Operations<A>.Multiply(shiftFactor, abs1(h[i, i - 1]));
                                w[i - 1] = w[i];
                            }
                        } else {
                            // When the window supplied fewer than ns/2 shifts, the trailing ns by
                            // ns block is copied into the scratch area at row n-ns, and its
                            // eigenvalues from Zlahqr become the shifts; inf skips any that did
                            // not converge.
                            if (kbot - ks < (ns / 2)) {
                                ks = kbot - ns + 1;
                                kt = n - ns;
                                Zlacpy(MatrixTriangle.Both, ns, ns, h.From(ks, ks), h.From(kt, 0));
                                Zlahqr(false, false, ns, 1, ns, h.From(kt, 0), w.From(ks), 1, 1, zdum, out inf);
                                ks += inf;
                                // If Zlahqr left fewer than two shifts, the eigenvalues of the
                                // trailing 2 by 2 block are used instead. The block is divided by
                                // its entry magnitude sum first to avoid overflow, and the results
                                // are multiplied back after the quadratic formula.
                                if (ks >= kbot) {
                                    scale = Operations<A>.Add(Operations<A>.Add(Operations<A>.Add(abs1(h[kbot - 1, kbot - 1]), abs1(h[kbot, kbot - 1])), abs1(h[kbot - 1, kbot])), abs1(h[kbot, kbot]));
                                    var h11 = h[kbot - 1, kbot - 1] / (Complex<A>)scale;
                                    h21 = h[kbot, kbot - 1] / (Complex<A>)scale;
                                    h12 = h[kbot - 1, kbot] / (Complex<A>)scale;
                                    h22 = h[kbot, kbot] / (Complex<A>)scale;
                                    tr2 = (h11 + h22) / (Complex<A>)two;
                                    det = Complex<A>.Sqrt(-((h11 - tr2) * (h22 - tr2) - (h12 * h21)));
                                    w[kbot - 1] = (tr2 + det) * (Complex<A>)scale;
                                    w[kbot] = (tr2 - det) * (Complex<A>)scale;
                                    ks = kbot - 1;
                                }
                            }
                            // With more candidates than needed, a bubble sort orders them by
                            // decreasing magnitude, stopping early after a pass with no swap, so
                            // the sweep takes the largest ones from the bottom.
                            if ((kbot - ks + 1) > ns) {
                                sorted = false;
                                for (k = kbot; k >= ks + 1; k--) {
                                    if (sorted) {
                                        break;
                                    }
                                    sorted = true;
                                    for (i = ks; i < k; i++) {
                                        if (Operations<A>.LessThan(abs1(w[i]), abs1(w[i + 1]))) {
                                            sorted = false;
                                            swap = w[i];
                                            w[i] = w[i + 1];
                                            w[i + 1] = swap;
                                        }
                                    }
                                }
                            }
                        }
                        // With exactly two shifts, the one nearer the bottom diagonal entry is
                        // used twice.
                        if (((kbot - ks) + 1) == 2) {
                            if (Operations<A>.LessThan(abs1(w[kbot] - h[kbot, kbot]), abs1(w[kbot - 1] - h[kbot, kbot]))) {
                                w[kbot - 1] = w[kbot];
                            } else {
                                w[kbot] = w[kbot - 1];
                            }
                        }
                        // The shift count is trimmed to what is available and made even; ks then
                        // points at the first of the ns shifts used.
                        ns = Math.Min(ns, (kbot - ks) + 1);
                        ns = ns - (ns % 2);
                        ks = kbot - ns + 1;
                        // Zlaqr5 gets scratch blocks U, WH and WV of size about 3*ns-3, placed in
                        // the lower-left of h, plus a three-column view of work.
                        kdu = (3 * ns) - 3;
                        ku = n - kdu;
                        kwh = kdu;
                        nve = n - kdu - kdu - 3;
                        kwv = kdu + 3;
                        nho = n - kdu - kwv;
                        Zlaqr5(wantT, wantZ, kacc22, n, ktop, kbot + 1, ns, w.From(ks), h, iloZ, ihiZ, z, work.AsArray2DFrom(0, 3), h.From(ku, 0), nho, h.From(kwv, 0), nve, h.From(ku, kwh));
                    }
                    // Any deflation resets the stall counter, which controls window growth and
                    // exceptional shifts.
                    if (ld > 0) {
                        ndfl = 1;
                    } else {
                        ndfl += 1;
                    }
                }
                // On running out of iterations, the 1-based row kbot+1 is reported, and rows below
                // it hold converged eigenvalues.
                if (!converged) {
                    info = kbot + 1;
                }
            }
            // The optimal workspace size is written back on every path that reaches the end,
            // including the small-matrix path.
            work[0] = new Complex<A>(Operations<A>.FromInt32(lwkopt), Operations<A>.FromInt32(0));
        }
        /// <summary>
        /// Handles one deflation window of jw trailing rows of the active block. It returns nd, the
        /// number of deflated eigenvalues, and ns, the number of unconverged eigenvalues left in sh
        /// as shifts. kTop is 1-based, and kBot is used as the 1-based bottom row.
        /// </summary>
        public static void Zlaqr3(bool wantT, bool wantZ, int n, int kTop, int kBot, int nw, Array2D<Complex<A>> h, int iloZ, int ihiZ, Array2D<Complex<A>> z, out int ns, out int nd, Array1D<Complex<A>> sh, Array2D<Complex<A>> v, int nh, Array2D<Complex<A>> t, int nv, Array2D<Complex<A>> wv, Array1D<Complex<A>> work, int lwork) {
            ns = 0; nd = 0;
            var linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            var zero = Complex<A>.Zero;
            var one = Complex<A>.One;
            var realZero = Operations<A>.Zero;
            var realOne = Operations<A>.One;
            var beta = Complex<A>.Zero;
            var s = Complex<A>.Zero;
            var tau = Complex<A>.Zero;
            var foo = Operations<A>.Zero;
            var safMax = Operations<A>.Zero;
            var safMin = Operations<A>.Zero;
            var smlNum = Operations<A>.Zero;
            var ulp = Operations<A>.Zero;
            int i = default(Int32);
            int ifst = default(Int32);
            int ilst = default(Int32);
            int info = default(Int32);
            int infqr = default(Int32);
            int j = default(Int32);
            int jw = default(Int32);
            int jcol = default(Int32);
            int kln = default(Int32);
            int knt = default(Int32);
            int krow = default(Int32);
            int kwTop = default(Int32);
            int lTop = default(Int32);
            int lwk1 = default(Int32);
            int lwk2 = default(Int32);
            int lwk3 = default(Int32);
            int lwkopt = default(Int32);
            int nmin = default(Int32);
            int ldh = h.LeadingDimension;
            int ldz = z.LeadingDimension;
            int ldv = v.LeadingDimension;
            int ldt = t.LeadingDimension;
            int ldwv = wv.LeadingDimension;
            var abs1 = default(Func<Complex<A>, A>);
            abs1 = c => Operations<A>.Add(Operations<A>.Abs(c.Re), Operations<A>.Abs(c.Im));
            // The workspace needed is the larger of what the Hessenberg reduction plus
            // back-multiplication needs beyond the jw Householder entries, and what the recursive
            // Zlaqr4 on the window needs.
            jw = Math.Min(nw, kBot - kTop + 1);
            if (jw <= 2) {
                lwkopt = 1;
            } else {
                Zgehrd(jw, 1, jw - 1, t, work, work, -1, out info);
                lwk1 = Operations<A>.ToInt32(work[0].Re);
                Zunmhr(MatrixOperationSide.Right, TransposeOperation.None, jw, jw, 1, jw - 1, t, work, v, work, -1, out info);
                lwk2 = Operations<A>.ToInt32(work[0].Re);
                Zlaqr4(true, true, jw, 1, jw, t, sh, 1, jw, v, work, -1, out infqr);
                lwk3 = Operations<A>.ToInt32(work[0].Re);
                lwkopt = Math.Max(jw + Math.Max(lwk1, lwk2), lwk3);
            }
            if (lwork == -1) {
                work[0] = new Complex<A>(Operations<A>.FromInt32(lwkopt), Operations<A>.FromInt32(0));
                return;
            }
            ns = 0; nd = 0;
            work[0] = one;
            // An empty block or window returns with ns = nd = 0.
            if (kTop > kBot) {
                return;
            }
            if (nw < 1) {
                return;
            }
            safMin = Dlamch("SAFE MINIMUM");
            safMax = Operations<A>.Divide(realOne, safMin);
            Dlabad(ref safMin, ref safMax);
            ulp = Dlamch("PRECISION");
            // smlNum is the threshold below which a spike entry counts as negligible regardless of
            // scale, grown by n/ulp from the safe minimum.
            smlNum = Operations<A>.Multiply(safMin, Operations<A>.Divide(Operations<A>.FromInt32(n), ulp));
            jw = Math.Min(nw, kBot - kTop + 1);
            // kwTop is the 0-based row of the window top. s is the spike, the subdiagonal entry
            // linking the window to the rows above, and it is zero when the window starts at the
            // block top.
            kwTop = kBot - jw;
            if (kwTop + 1 == kTop) {
                s = zero;
            } else {
                s = h[kwTop, kwTop - 1];
            }
            // For a 1 by 1 window, the eigenvalue deflates when the spike is at most max(smlNum,
            // ulp times the diagonal entry), and the spike is then zeroed in h.
            if (kBot == (kwTop + 1)) {
                sh[kwTop] = h[kwTop, kwTop];
                ns = 1;
                nd = 0;
                if (Operations<A>.LessThanOrEqual(abs1(s), Extreme.Mathematics.Math<A>.Max(smlNum, Operations<A>.Multiply(ulp, abs1(h[kwTop, kwTop]))))) {
                    ns = 0;
                    nd = 1;
                    if (kwTop + 1 > kTop) {
                        h[kwTop, kwTop - 1] = zero;
                    }
                }
                work[0] = one;
                return;
            }
            // t receives the window's upper triangle and subdiagonal, and v starts as the identity
            // so that it gathers the Schur vectors of the window.
            Zlacpy(MatrixTriangle.Upper, jw, jw, h.From(kwTop, kwTop), t);
            linearAlgebra.Copy(jw - 1, h.VectorFrom(kwTop + 1, kwTop, ldh + 1), t.VectorFrom(1, 0, ldt + 1));
            Zlaset(MatrixTriangle.Both, jw, jw, zero, one, v);
            // Windows larger than the tuning threshold nmin use the multishift routine
            // recursively; smaller ones use Zlahqr. infqr counts leading eigenvalues that did not
            // converge.
            nmin = Ilaenv(12, "ZLAQR3", "SV", jw, 1, jw, lwork);
            if (jw > nmin) {
                Zlaqr4(true, true, jw, 1, jw, t, sh.From(kwTop), 1, jw, v, work, lwork, out infqr);
            } else {
                Zlahqr(true, true, jw, 1, jw, t, sh.From(kwTop), 1, jw, v, out infqr);
            }
            ns = jw;
            ilst = infqr + 1;
            // Works from the bottom of the Schur form. An eigenvalue deflates when the spike times
            // the first entry of its Schur vector is negligible against its diagonal entry, or
            // against the spike itself when that entry is zero; otherwise Ztrexc moves it up to
            // position ilst and ilst advances.
            for (knt = infqr + 1; knt <= jw; knt++) {
                foo = abs1(t[ns - 1, ns - 1]);
                if (Operations<A>.EqualTo(foo, realZero)) {
                    foo = abs1(s);
                }
                if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(abs1(s), abs1(v[0, ns - 1])), Extreme.Mathematics.Math<A>.Max(smlNum, Operations<A>.Multiply(ulp, foo)))) {
                    ns -= 1;
                } else {
                    ifst = ns - 1;
                    Ztrexc('V', jw, t, v, ifst + 1, ilst, out info);
                    ilst++;
                }
            }
            // When everything deflated, the spike is dropped so the window is copied back without
            // a new spike.
            if (ns == 0) {
                s = zero;
            }
            // A selection sort with Ztrexc puts the undeflated eigenvalues in decreasing magnitude
            // order along the diagonal, so the smallest ones end up at the bottom.
            if (ns < jw) {
                for (i = infqr; i < ns; i++) {
                    ifst = i;
                    for (j = i + 1; j < ns; j++) {
                        if (Operations<A>.GreaterThan(abs1(t[j, j]), abs1(t[ifst, ifst]))) {
                            ifst = j;
                        }
                    }
                    ilst = i + 1;
                    if (ifst + 1 != ilst) {
                        Ztrexc('V', jw, t, v, ifst + 1, ilst, out info);
                    }
                }
            }
            // Every eigenvalue of the window, converged or not, is copied into sh at the window's
            // position.
            for (i = infqr; i < jw; i++) {
                sh[kwTop + i] = t[i, i];
            }
            // The window is written back when something deflated or the spike is zero. When more
            // than one eigenvalue stays and a spike exists, t must first be returned to Hessenberg
            // form.
            if (ns < jw || s == zero) {
                if (ns > 1 && s != zero) {
                    // The spike is proportional to the conjugated first row of v. A Householder
                    // reflector that maps it onto its first entry is applied to t and v, and
                    // Zgehrd reduces the leading ns columns of t back to Hessenberg form.
                    linearAlgebra.Copy(ns, v.VectorFrom(0, 0, ldv), (Extreme.Collections.ArraySlice<Complex<A>>)work);
                    for (i = 0; i < ns; i++) {
                        work[i] = Complex<A>.Conjugate(work[i]);
                    }
                    beta = work[0];
                    Zlarfg(ns, ref beta, (Extreme.Collections.ArraySlice<Complex<A>>)work.From(1), out tau);
                    work[0] = one;
                    // Clears t below the first subdiagonal before the reflectors are applied, so
                    // stale entries do not leak into the reduction.
                    Zlaset(MatrixTriangle.Lower, jw - 2, jw - 2, zero, zero, t.From(2, 0));
                    Zlarf(MatrixOperationSide.Left, ns, jw, (Extreme.Collections.ArraySlice<Complex<A>>)work, Complex<A>.Conjugate(tau), t, work.From(jw));
                    Zlarf(MatrixOperationSide.Right, ns, ns, (Extreme.Collections.ArraySlice<Complex<A>>)work, tau, t, work.From(jw));
                    Zlarf(MatrixOperationSide.Right, jw, ns, (Extreme.Collections.ArraySlice<Complex<A>>)work, tau, v, work.From(jw));
                    Zgehrd(jw, 1, ns, t, work, work.From(jw), lwork - jw, out info);
                }
                if (kwTop + 1 > 1) {
                    // The new spike is s combined with v[0,0], which after the reflection is the
                    // only nonzero spike entry left.
                    h[kwTop, kwTop - 1] = Complex<A>.ConjugateMultiply(v[0, 0], s);
                }
                // Unlike the copy into t, this writes back the upper triangle and subdiagonal
                // together, and Zunmhr then folds the Hessenberg reflectors into v.
                Zlacpy(MatrixTriangle.Upper, jw, jw, t, h.From(kwTop, kwTop));
                linearAlgebra.Copy(jw - 1, t.VectorFrom(1, 0, ldt + 1), h.VectorFrom(kwTop + 1, kwTop, ldh + 1));
                if (ns > 1) {
                    if (s != zero) {
                        Zunmhr(MatrixOperationSide.Right, TransposeOperation.None, jw, ns, 1, ns, t, work, v, work.From(jw), lwork - jw, out info);
                    }
                }
                if (wantT) {
                    lTop = 1;
                } else {
                    lTop = kTop;
                }
                // Rows above the window are multiplied by v in chunks of nv rows through wv. With
                // wantT they start at the matrix top, otherwise at the block top.
                for (krow = lTop - 1; (nv > 0) ? krow <= kwTop - 1 : krow >= kwTop - 1; krow += nv) {
                    kln = Math.Min(nv, kwTop - krow);
                    linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, kln, jw, jw, one, h.From(krow, kwTop), v, zero, wv);
                    Zlacpy(MatrixTriangle.Both, kln, jw, wv, h.From(krow, kwTop));
                }
                if (wantT) {
                    // With wantT, columns to the right of the window are multiplied by the
                    // conjugate transpose of v in chunks of nh columns, using t as scratch.
                    for (jcol = kBot; (nh > 0) ? jcol <= n - 1 : jcol >= n - 1; jcol += nh) {
                        kln = Math.Min(nh, n - jcol);
                        linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.ConjugateTranspose, TransposeOperation.None, jw, kln, jw, one, v, h.From(kwTop, jcol), zero, t);
                        Zlacpy(MatrixTriangle.Both, jw, kln, t, h.From(kwTop, jcol));
                    }
                }
                if (wantZ) {
                    // With wantZ, rows iloZ to ihiZ of z receive the same update from the right.
                    for (krow = iloZ - 1; (nv > 0) ? krow <= ihiZ - 1 : krow >= ihiZ - 1; krow += nv) {
                        kln = Math.Min(nv, ihiZ - krow);
                        linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, kln, jw, jw, one, z.From(krow, kwTop), v, zero, wv);
                        Zlacpy(MatrixTriangle.Both, kln, jw, wv, z.From(krow, kwTop));
                    }
                }
            }
            // nd counts deflated eigenvalues. Subtracting infqr from ns leaves only converged,
            // undeflated eigenvalues as shifts.
            nd = jw - ns;
            ns = ns - infqr;
            work[0] = new Complex<A>(Operations<A>.FromInt32(lwkopt), Operations<A>.FromInt32(0));
        }
    }
}
