namespace Extreme
{
    using System;

    using Extreme.Collections;
    using Extreme.Mathematics;
    using Extreme.Mathematics.LinearAlgebra.Implementation;

    partial class ManagedLapack<A>
    {
        /// <summary>
        /// Singular values of an n-by-n bidiagonal matrix to high relative accuracy. Scales into a
        /// safe range, squares into the interleaved qd form, runs the dqds solver, then takes
        /// square roots and scales back. On info 2 the partly reduced d and e are returned for the
        /// caller to finish.
        /// </summary>
        public static void Dlasq1(int n, Array1D<A> d, Array1D<A> e, Array1D<A> work, out int info)
        {
            /* * Purpose * ======= * * DLASQ1 computes the singular values of a real N-by-N bidiagonal * matrix with diagonal D and off-diagonal E. The singular values * are computed to high relative accuracy, in the absence of * denormalization, underflow and overflow. * * Arguments * ========= * * N     (input) INTEGER * The number of rows and columns in the matrix. N >= 0. * * D     (input/output) DOUBLE PRECISION array, dimension (N) * On entry, D contains the diagonal elements of the * bidiagonal matrix whose SVD is desired. On normal exit, * D contains the singular values in decreasing order. * * E     (input/output) DOUBLE PRECISION array, dimension (N) * On entry, elements E(1:N-1) contain the off-diagonal elements * of the bidiagonal matrix whose SVD is desired. * On exit, E is overwritten. * * WORK  (workspace) DOUBLE PRECISION array, dimension (4*N) * * INFO  (output) INTEGER * = 0: successful exit * < 0: if INFO = -i, the i-th argument had an illegal value * > 0: the algorithm failed * = 1, a split was marked by a positive value in E * = 2, current block of Z not diagonalized after 100*N * iterations (in inner while loop). On exit D and E * represent a matrix with the same singular values * which the calling subroutine could use to finish the * computation, or even feed back into DLASQ1 * = 3, termination criterion of outer while loop not met * (program created more than N unreduced blocks) */
            info = 0;
            var foperations = CoreImplementations<A>.LinearAlgebra;
            A zero = Operations<A>.Zero;
            int i = 0;
            int iinfo = 0;
            A eps = Operations<A>.Zero;
            A safmin = Operations<A>.Zero;
            A sigmn = Operations<A>.Zero;
            A sigmx = Operations<A>.Zero;
            A sminl = Operations<A>.Zero;
            info = 0;
            if (n < 0)
            {
                info = -1;
                ManagedLapack.ReportError("DLASQ1", -info);
                return;
            }
            else if (n == 0)
            {
                return;
            }
            else if (n == 1)
            {

                // A 1-by-1 matrix has the single singular value |d[0]|; e is never read.
                d[0] =Operations<A>.Abs.Invoke(d[0]);
                return;
            }
            else if (n == 2)
            {
               
                // The 2-by-2 case is closed-form; sigmx is the larger value and goes first, so d
                // ends up in decreasing order like the general path.
                ManagedLapack<A>.Dlas2(d[0], e[0], d[1], out sigmn, out sigmx);
                d[0] = sigmx;
                d[1] = sigmn;
                return;
            }
            sigmx = zero;
            // Only the first n-1 entries of e are read, so e[n-1] may hold anything on entry.
            // Signs of d and e do not change singular values, so taking absolute values here is
            // valid.
            for (i = 0; i <= n - 2; i++)
            {
                d[i] = Operations<A>.Abs.Invoke(d[i]);
                sigmx = Math<A>.Max(sigmx, Operations<A>.Abs.Invoke(e[i]));
            }
            d[(n - 1)] =Operations<A>.Abs.Invoke(d[n - 1]);
            // With every off-diagonal zero the matrix is diagonal, and the answer is just |d|
            // sorted decreasingly ('D').
            if (Operations<A>.EqualTo(sigmx, zero))
            {
                ManagedLapack<A>.Dlasrt('D', n, d, out iinfo);
                return;
            }
            // sigmx becomes the largest absolute entry of the matrix, which sets the scale factor
            // below.
            for (i = 0; i <= n - 1; i++)
            {
                sigmx = Math<A>.Max(sigmx, d[i]);
            }
            eps = ManagedLapack<A>.Dlamch("Precision");
            safmin = ManagedLapack<A>.Dlamch("Safe minimum");
            // Scaling so the largest entry is about sqrt(eps/safmin) keeps the later squaring away
            // from both overflow and underflow. For example, with eps near 1e-16 and safmin near
            // 1e-308, the target is about 1e146, and its square, about 1e292, still fits in a
            // double.
            sminl = Operations<A>.Sqrt.Invoke(Operations<A>.Divide(eps, safmin));
            // Interleave d into the even slots and e into the odd slots of work: d0, e0, d1, e1,
            // ... This gives 2n-1 values, which are scaled together as one column.
            foperations.Copy(n, (ArraySlice<A>)d, work.From(0, 2));
            foperations.Copy(n - 1, (ArraySlice<A>)e, work.From(1, 2));
            ManagedLapack<A>.Dlascl('G' /* ('G'(=general)) */, 0, 0, sigmx, sminl, 2 * n - 1, 1, work.AsArray2DFrom(0, 2 * n - 1), out iinfo);
            for (i = 0; i <= 2 * n - 2; i++)
            {
                // The qd algorithm works on squared entries, so each interleaved value is replaced
                // by its square.
                work[i] = Math<A>.Pow(work[i], 2);
            }
            // The final odd slot has no off-diagonal partner and must be zero before the solver
            // runs.
            work[(2 * n - 1)] = zero;
            ManagedLapack<A>.Dlasq2(n, work, out info);

            if (info == 0)
            {
                for (i = 0; i <= n - 1; i++)
                {
                    // The solver leaves the squared singular values in the first n slots; the
                    // square root recovers the singular values at the scaled magnitude, and the
                    // next call undoes the scaling.
                    d[i] = Operations<A>.Sqrt.Invoke(work[i]);
                }
                ManagedLapack<A>.Dlascl('G' /* ('G'(=general)) */, 0, 0, sminl, sigmx, n, 1, d.AsArray2DFrom(0, n), out iinfo);
            }
            else if (info == 2)
            {
                for (i = 0; i <= n - 1; i++)
                {
                    // On info 2 the work array still holds interleaved squared entries, so even
                    // slots map back to d and odd slots to e. Both are unscaled so the caller gets
                    // a matrix with the original singular values.
                    d[i] = Operations<A>.Sqrt.Invoke(work[2 * (i + 1) - 2]);
                    e[i] = Operations<A>.Sqrt.Invoke(work[2 * (i + 1) - 1]);
                }
                ManagedLapack<A>.Dlascl('G' /* ('G'(=general)) */, 0, 0, sminl, sigmx, n, 1, d.AsArray2DFrom(0, n), out iinfo);
                ManagedLapack<A>.Dlascl('G' /* ('G'(=general)) */, 0, 0, sminl, sigmx, n, 1, e.AsArray2DFrom(0, n), out iinfo);
            }
        }

        /// <summary>
        /// SVD of the upper triangular 2-by-2 [f g; 0 h]. The larger diagonal magnitude is moved to
        /// the front first, so that every quotient formed later is at most 1 in magnitude.
        /// </summary>
        public static void Dlasv2(A f, A g, A h, out A ssmin, out A ssmax, out A snr, out A csr, out A snl, out A csl)
        {
            /* * Purpose * ======= * * DLASV2 computes the singular value decomposition of a 2-by-2 * triangular matrix * [ F G ] * [ 0 H ]. * On return, abs(SSMAX) is the larger singular value, abs(SSMIN) is the * smaller singular value, and (CSL,SNL) and (CSR,SNR) are the left and * right singular vectors for abs(SSMAX), giving the decomposition * * [ CSL SNL ] [ F G ] [ CSR -SNR ] = [ SSMAX 0 ] * [-SNL CSL ] [ 0 H ] [ SNR CSR ] [ 0 SSMIN ]. * * Arguments * ========= * * F (input) DOUBLE PRECISION * The (1,1) element of the 2-by-2 matrix. * * G (input) DOUBLE PRECISION * The (1,2) element of the 2-by-2 matrix. * * H (input) DOUBLE PRECISION * The (2,2) element of the 2-by-2 matrix. * * SSMIN (output) DOUBLE PRECISION * abs(SSMIN) is the smaller singular value. * * SSMAX (output) DOUBLE PRECISION * abs(SSMAX) is the larger singular value. * * SNL (output) DOUBLE PRECISION * CSL (output) DOUBLE PRECISION * The vector (CSL, SNL) is a unit left singular vector for the * singular value abs(SSMAX). * * SNR (output) DOUBLE PRECISION * CSR (output) DOUBLE PRECISION * The vector (CSR, SNR) is a unit right singular vector for the * singular value abs(SSMAX). * */
            ssmin = Operations<A>.Zero;
            ssmax = Operations<A>.Zero;
            snr = Operations<A>.Zero;
            csr = Operations<A>.Zero;
            snl = Operations<A>.Zero;
            csl = Operations<A>.Zero;
            A zero = Operations<A>.Zero;
            A half = Operations<A>.FromDouble.Invoke(0.5);
            A one = Operations<A>.One;
            A two = Operations<A>.FromInt32(2);
            A four = Operations<A>.FromInt32(4);
            bool gasmal = false;
            int pmax = 0;
            A a = Operations<A>.Zero;
            A clt = Operations<A>.Zero;
            A crt = Operations<A>.Zero;
            A d = Operations<A>.Zero;
            A fa = Operations<A>.Zero;
            A ft = Operations<A>.Zero;
            A ga = Operations<A>.Zero;
            A gt = Operations<A>.Zero;
            A ha = Operations<A>.Zero;
            A ht = Operations<A>.Zero;
            A l = Operations<A>.Zero;
            A m = Operations<A>.Zero;
            A mm = Operations<A>.Zero;
            A r = Operations<A>.Zero;
            A s = Operations<A>.Zero;
            A slt = Operations<A>.Zero;
            A srt = Operations<A>.Zero;
            A t = Operations<A>.Zero;
            A temp = Operations<A>.Zero;
            A tsign = Operations<A>.Zero;
            A tt = Operations<A>.Zero;
            ft = f;
            fa = Operations<A>.Abs.Invoke(ft);
            ht = h;
            ha = Operations<A>.Abs.Invoke(h);
            pmax = 1;
            // Swapping f and h transposes and reverses the matrix. The left and right rotations
            // are exchanged again at the end to undo this.
            bool swap = Operations<A>.GreaterThan(ha, fa);
            if (swap)
            {
                pmax = 3;
                temp = ft;
                ft = ht;
                ht = temp;
                temp = fa;
                fa = ha;
                ha = temp;
            }
            gt = g;
            ga = Operations<A>.Abs.Invoke(gt);
            // A zero g means the matrix is already diagonal; the rotations are the identity, and
            // signs are fixed later through tsign.
            if (Operations<A>.EqualTo(ga, zero))
            {
                ssmin = ha;
                ssmax = fa;
                clt = one;
                crt = one;
                slt = zero;
                srt = zero;
            }
            else
            {
                gasmal = true;
                // pmax records which entry has the largest magnitude (1 for f, 2 for g, 3 for h).
                // It decides which entry fixes the sign of ssmax at the end.
                if (Operations<A>.GreaterThan(ga, fa))
                {
                    pmax = 2;
                    // When g dominates so much that fa/ga is below machine epsilon, ssmax is
                    // simply ga, and ssmin follows from ssmax*ssmin = fa*ha. The general formula
                    // is skipped because its terms would lose all accuracy here.
                    if (Operations<A>.LessThan(Operations<A>.Divide(fa, ga), ManagedLapack<A>.Dlamch("EPS")))
                    {
                        gasmal = false;
                        ssmax = ga;
                        // The order of the products depends on whether ha exceeds 1, which avoids
                        // underflow in the intermediate quotient.
                        if (Operations<A>.GreaterThan(ha, one))
                        {
                            ssmin = Operations<A>.Divide(fa, Operations<A>.Divide(ga, ha));
                        }
                        else
                        {
                            ssmin = Operations<A>.Multiply(Operations<A>.Divide(fa, ga), ha);
                        }
                        clt = one;
                        slt = Operations<A>.Divide(ht, gt);
                        srt = one;
                        crt = Operations<A>.Divide(ft, gt);
                    }
                }
                if (gasmal)
                {
                    d = Operations<A>.Subtract(fa, ha);
                    // When ha is negligible next to fa, d rounds to exactly fa. l is then set to 1
                    // directly rather than divided, so the result is exact.
                    if (Operations<A>.EqualTo(d, fa))
                    {
                        l = one;
                    }
                    else
                    {
                        l = Operations<A>.Divide(d, fa);
                    }
                    m = Operations<A>.Divide(gt, ft);
                    t = Operations<A>.Subtract(two, l);
                    mm = Operations<A>.Multiply(m, m);
                    tt = Operations<A>.Multiply(t, t);
                    // Here s = sqrt((2-l)^2 + m^2) and r = sqrt(l^2 + m^2), so a = (s+r)/2 is at
                    // least 1. For example, with f=3, g=0, h=1: l=2/3, m=0, s=4/3, r=2/3, a=1,
                    // which gives ssmax=3 and ssmin=1.
                    s = Operations<A>.Sqrt.Invoke(Operations<A>.Add(tt, mm));
                    if (Operations<A>.EqualTo(l, zero))
                    {
                        // When l is 0, r is simply |m|; this skips a needless square root of a
                        // sum.
                        r = Operations<A>.Abs.Invoke(m);
                    }
                    else
                    {
                        r = Operations<A>.Sqrt.Invoke(Operations<A>.Add(Operations<A>.Multiply(l, l), mm));
                    }
                    a = Operations<A>.Multiply(half, Operations<A>.Add(s, r));
                    ssmin = Operations<A>.Divide(ha, a);
                    ssmax = Operations<A>.Multiply(fa, a);
                    // If m squared underflows to zero, the general expression for t would divide 0
                    // by 0 or lose accuracy, so t is formed from the limiting values instead.
                    if (Operations<A>.EqualTo(mm, zero))
                    {
                        if (Operations<A>.EqualTo(l, zero))
                        {
                            t = Operations<A>.Multiply(Fortran.Sign(two, ft), Fortran.Sign(one, gt));
                        }
                        else
                        {
                            t = Operations<A>.Add(Operations<A>.Divide(gt, Fortran.Sign(d, ft)), Operations<A>.Divide(m, t));
                        }
                    }
                    else
                    {
                        t = Operations<A>.Multiply(Operations<A>.Add(Operations<A>.Divide(m, Operations<A>.Add(s, t)), Operations<A>.Divide(m, Operations<A>.Add(r, l))), Operations<A>.Add(one, a));
                    }
                    // With t from above, (crt, srt) = (2, t)/sqrt(t^2+4) is a unit vector, and the
                    // left rotation is derived from it and a.
                    l = Operations<A>.Sqrt.Invoke(Operations<A>.Add(Operations<A>.Multiply(t, t), four));
                    crt = Operations<A>.Divide(two, l);
                    srt = Operations<A>.Divide(t, l);
                    clt = Operations<A>.Divide(Operations<A>.Add(crt, Operations<A>.Multiply(srt, m)), a);
                    slt = Operations<A>.Divide(Operations<A>.Multiply(Operations<A>.Divide(ht, ft), srt), a);
                }
            }
            if (swap)
            {
                csl = srt;
                snl = crt;
                csr = slt;
                snr = clt;
            }
            else
            {
                csl = clt;
                snl = slt;
                csr = crt;
                snr = srt;
            }
            // Only one of the three branches runs. tsign makes ssmax carry the sign that keeps the
            // decomposition exact with the computed rotations.
            if (pmax == 1)
            {
                tsign = Operations<A>.Multiply(Operations<A>.Multiply(Fortran.Sign(one, csr), Fortran.Sign(one, csl)), Fortran.Sign(one, f));
            }
            if (pmax == 2)
            {
                tsign = Operations<A>.Multiply(Operations<A>.Multiply(Fortran.Sign(one, snr), Fortran.Sign(one, csl)), Fortran.Sign(one, g));
            }
            if (pmax == 3)
            {
                tsign = Operations<A>.Multiply(Operations<A>.Multiply(Fortran.Sign(one, snr), Fortran.Sign(one, snl)), Fortran.Sign(one, h));
            }
            ssmax = Fortran.Sign(ssmax, tsign);
            // The product of the singular values equals f*h, so ssmin takes the sign that makes
            // ssmax*ssmin match sign(f)*sign(h).
            ssmin = Fortran.Sign(ssmin, Operations<A>.Multiply(Operations<A>.Multiply(tsign, Fortran.Sign(one, f)), Fortran.Sign(one, h)));
        }

        /// <summary>
        /// SVD of an upper or lower bidiagonal matrix, square or with one extra column or row (sqre
        /// 1). The rotations are applied to vt, u and c only when their counts are positive, and
        /// singular values return in ascending order.
        /// </summary>
        public static void Dlasdq(MatrixTriangle uplo, int sqre, int n, int ncvt, int nru, int ncc, Array1D<A> d, Array1D<A> e, Array2D<A> vt, Array2D<A> u, Array2D<A> c, Array1D<A> work, out int info)
        {
            /* * Purpose * ======= * * DLASDQ computes the singular value decomposition (SVD) of a real * (upper or lower) bidiagonal matrix with diagonal D and offdiagonal * E, accumulating the transformations if desired. Letting B denote * the input bidiagonal matrix, the algorithm computes orthogonal * matrices Q and P such that B = Q * S * P' (P' denotes the transpose * of P). The singular values S are overwritten on D. * * The input matrix U is changed to U * Q if desired. * The input matrix VT is changed to P' * VT if desired. * The input matrix C is changed to Q' * C if desired. * * Arguments * ========= * * UPLO (input) * On entry, UPLO specifies whether the input bidiagonal matrix * is upper or lower bidiagonal. * * SQRE (input) INTEGER * = 0: then the input matrix is N-by-N. * = 1: then the input matrix is N-by-(N+1) if UPLU = 'U' and * (N+1)-by-N if UPLU = 'L'. * * N (input) INTEGER * On entry, N specifies the number of rows and columns * in the matrix. N must be at least 0. * * NCVT (input) INTEGER * On entry, NCVT specifies the number of columns of * the matrix VT. NCVT must be at least 0. * * NRU (input) INTEGER * On entry, NRU specifies the number of rows of * the matrix U. NRU must be at least 0. * * NCC (input) INTEGER * On entry, NCC specifies the number of columns of * the matrix C. NCC must be at least 0. * * D (input/output) DOUBLE PRECISION array, dimension (N) * On entry, D contains the diagonal entries of the * bidiagonal matrix whose SVD is desired. On normal exit, * D contains the singular values in ascending order. * * E (input/output) DOUBLE PRECISION array. * dimension is (N-1) if SQRE = 0 and N if SQRE = 1. * On entry, the entries of E contain the offdiagonal entries * of the bidiagonal matrix whose SVD is desired. * * VT (input/output) DOUBLE PRECISION array, dimension (LDVT, NCVT) * On entry, contains a matrix which on exit has been * premultiplied by P', dimension N-by-NCVT if SQRE = 0 * and (N+1)-by-NCVT if SQRE = 1 (not referenced if NCVT=0). * * U (input/output) DOUBLE PRECISION array, dimension (LDU, N) * On entry, contains a matrix which on exit has been * postmultiplied by Q, dimension NRU-by-N if SQRE = 0 * and NRU-by-(N+1) if SQRE = 1 (not referenced if NRU=0). * * C (input/output) DOUBLE PRECISION array, dimension (LDC, NCC) * On entry, contains a matrix which on exit has been * premultiplied by Q', dimension N-by-NCC if SQRE = 0 * and (N+1)-by-NCC if SQRE = 1 (not referenced if NCC=0). * * WORK (workspace) DOUBLE PRECISION array, dimension (4*N) * * INFO (output) INTEGER * On exit, a value of 0 indicates a successful exit. * If INFO < 0, argument number -INFO is illegal. * If INFO > 0, the algorithm did not converge, and INFO * specifies how many superdiagonals did not converge. */
            info = 0;

            var foperations = CoreImplementations<A>.LinearAlgebra;
            A zero = Operations<A>.Zero;
            bool rotate = false;
            int i = 0;
            int isub = 0;
            int iuplo = 0;
            int j = 0;
            int workOffset = 0;
            int sqre1 = 0;
            A cs = Operations<A>.Zero;
            A r = Operations<A>.Zero;
            A smin = Operations<A>.Zero;
            A sn = Operations<A>.Zero;

            int ldvt = vt.LeadingDimension;
            int ldu = u.LeadingDimension;
            int ldc = c.LeadingDimension;

            info = 0;

            iuplo = 0;
            if (uplo == MatrixTriangle.Upper)
            {
                iuplo = 1;
            }
            if (uplo == MatrixTriangle.Lower)
            {
                iuplo = 2;
            }
            if (iuplo == 0)
            {
                info = -1;
            }
            else if (sqre < 0 || sqre > 1)
            {
                info = -2;
            }
            else if (n < 0)
            {
                info = -3;
            }
            else if (ncvt < 0)
            {
                info = -4;
            }
            else if (nru < 0)
            {
                info = -5;
            }
            else if (ncc < 0)
            {
                info = -6;
            }
            else if (ncvt == 0 && ldvt < 1 || ncvt > 0 && ldvt < System.Math.Max(1, n))
            {
                info = -10;
            }
            else if (ldu < System.Math.Max(1, nru))
            {
                info = -12;
            }
            else if (ncc == 0 && ldc < 1 || ncc > 0 && ldc < System.Math.Max(1, n))
            {
                info = -14;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DLASDQ", -info);
                return;
            }

            if (n == 0)
            {
                return;
            }
            // work[0..n-1] holds cosines and work[n..2n-1] holds sines. They are saved only if
            // some matrix is to receive the rotations.
            rotate = ncvt > 0 || nru > 0 || ncc > 0;
            workOffset = n;
            sqre1 = sqre;
            // An upper matrix with an extra column is first turned into a lower one by rotating
            // from the right. Each rotation zeroes e[i] and pushes fill into the subdiagonal. The
            // final rotation also removes the extra column, so the problem becomes square and
            // lower.
            if (iuplo == 1 && sqre1 == 1)
            {
                for (i = 0; i <= n - 2; i++)
                {
                    ManagedLapack<A>.Dlartg(d[i], e[i], out cs, out sn, out r);
                    d[i] = r;
                    e[i] = Operations<A>.Multiply(sn, d[i + 1]);
                    d[i + 1] = Operations<A>.Multiply(cs, d[i + 1]);
                    if (rotate)
                    {
                        work[i] = cs;
                        work[n + i] = sn;
                    }
                }
                ManagedLapack<A>.Dlartg(d[n - 1], e[n - 1], out cs, out sn, out r);
                d[n - 1] = r;
                e[n - 1] = zero;
                if (rotate)
                {
                    work[n - 1] = cs;
                    work[(n + n) - 1] = sn;
                }
                iuplo = 2;
                sqre1 = 0;
                if (ncvt > 0)
                {
                    // These were right rotations, so they act on the n+1 rows of vt.
                    ManagedLapack<A>.Dlasr(MatrixOperationSide.Left, 'V', 'F', workOffset + 1, ncvt, work.From(0), work.From(workOffset), vt);
                }
            }
            // A lower matrix is made upper by rotating from the left; these rotations go to the
            // columns of u and the rows of c. With sqre1 still 1, the extra row is folded in by
            // one more rotation, which touches n+1 columns or rows.
            if (iuplo == 2)
            {
                for (i = 0; i <= n - 2; i++)
                {
                    ManagedLapack<A>.Dlartg(d[i], e[i], out cs, out sn, out r);
                    d[i] = r;
                    e[i] = Operations<A>.Multiply(sn, d[i + 1]);
                    d[i + 1] = Operations<A>.Multiply(cs, d[i + 1]);
                    if (rotate)
                    {
                        work[i] = cs;
                        work[n + i] = sn;
                    }
                }
                if (sqre1 == 1)
                {
                    ManagedLapack<A>.Dlartg(d[n - 1], e[n - 1], out cs, out sn, out r);
                    d[n - 1] = r;
                    if (rotate)
                    {
                        work[n - 1] = cs;
                        work[(n + n) - 1] = sn;
                    }
                }
                if (nru > 0)
                {
                    if (sqre1 == 0)
                    {
                        ManagedLapack<A>.Dlasr(MatrixOperationSide.Right, 'V', 'F', nru, n, work.From(0), work.From(workOffset), u);
                    }
                    else
                    {
                        ManagedLapack<A>.Dlasr(MatrixOperationSide.Right, 'V', 'F', nru, workOffset + 1, work.From(0), work.From(workOffset), u);
                    }
                }
                if (ncc > 0)
                {
                    if (sqre1 == 0)
                    {
                        ManagedLapack<A>.Dlasr(MatrixOperationSide.Left, 'V', 'F', n, ncc, work.From(0), work.From(workOffset), c);
                    }
                    else
                    {
                        ManagedLapack<A>.Dlasr(MatrixOperationSide.Left, 'V', 'F', workOffset + 1, ncc, work.From(0), work.From(workOffset), c);
                    }
                }
            }
            // The matrix is now square and upper bidiagonal, so the general bidiagonal QR solver
            // finishes the job.
            ManagedLapack<A>.Dbdsqr(MatrixTriangle.Upper, n, ncvt, nru, ncc, d, e, vt, u, c, work, out info);
            // Selection sort into ascending order. Each swap of d also swaps the matching vt row,
            // u column and c row, so the vectors stay paired with their values. It is O(n^2),
            // which is fine for the small blocks handled here.
            for (i = 0; i <= n - 1; i++)
            {
                isub = i;
                smin = d[i];
                for (j = i + 1; j <= n - 1; j++)
                {
                    if (Operations<A>.LessThan(d[j], smin))
                    {
                        isub = j;
                        smin = d[j];
                    }
                }
                if (isub != i)
                {
                    d[isub] = d[i];
                    d[i] = smin;
                    if (ncvt > 0)
                    {
                        foperations.Swap(ncvt, vt.Row(isub), vt.Row(i));
                    }
                    if (nru > 0)
                    {
                        foperations.Swap(nru, (ArraySlice<A>)u.Column(isub), (ArraySlice<A>)u.Column(i));
                    }
                    if (ncc > 0)
                    {
                        foperations.Swap(ncc, c.Row(isub), c.Row(i));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the binary tree of subproblems for divide and conquer. Each node has a middle row
        /// inode (one-based), a left size ndiml and a right size ndimr, with lvl levels and nd
        /// nodes in total. The caller must size all three arrays for nd entries.
        /// </summary>
        public static void Dlasdt(int n, out int lvl, out int nd, Array1D<int> inode, Array1D<int> ndiml, Array1D<int> ndimr, int msub)
        {
            lvl = 0;
            nd = 0;
            A two = Operations<A>.FromInt32(2);
            int i = 0;
            int il = 0;
            int ir = 0;
            int llst = 0;
            int maxn = 0;
            int ncrnt = 0;
            int nlvl = 0;
            A temp = Operations<A>.Zero;
            maxn = System.Math.Max(1, n);
            // lvl = floor(log2(max(n,1)/(msub+1))) + 1, so leaves have about msub rows at most.
            // For example, with n=100 and msub=25, log2(100/26) is about 1.94, which gives lvl 2
            // and nd 3.
            temp = Operations<A>.Divide(Operations<A>.Log.Invoke(Operations<A>.Divide(Operations<A>.FromInt32(maxn), Operations<A>.FromInt32(msub + 1))), Operations<A>.Log.Invoke(two));
            lvl = Operations<A>.ToInt32.Invoke(temp) + 1;
            // The root splits around row n/2. Its left part has n/2 rows, and its right part has
            // the rest minus the middle row.
            i = n / 2;
            inode[0] = i + 1;
            ndiml[0] = i;
            ndimr[0] = n - i - 1;
            il = -1;
            ir = 0;
            llst = 1;
            for (nlvl = 0; nlvl <= lvl - 2; llst *= 2, nlvl++)
            {
                for (i = 0; i <= llst - 1; i++)
                {
                    // Nodes are stored level by level: the children of node ncrnt go to 2*ncrnt+1
                    // and 2*ncrnt+2 (zero-based). Each child splits its parent's half the same
                    // way, and each child's center is offset from the parent's center.
                    il += 2;
                    ir += 2;
                    ncrnt = llst + i - 1;
                    ndiml[il] = ndiml[ncrnt] / 2;
                    ndimr[il] = ndiml[ncrnt] - ndiml[il] - 1;
                    inode[il] = inode[ncrnt] - ndimr[il] - 1;
                    ndiml[ir] = ndimr[ncrnt] / 2;
                    ndimr[ir] = ndimr[ncrnt] - ndiml[ir] - 1;
                    inode[ir] = inode[ncrnt] + ndiml[ir] + 1;
                }
            }
            nd = llst * 2 - 1;
        }

        /// <summary>
        /// Divide-and-conquer SVD of an upper bidiagonal n-by-(n+sqre) matrix. Leaves are solved
        /// directly and then merged bottom up. smlsiz must be at least 3.
        /// </summary>
        public static void Dlasd0(int n, int sqre, Array1D<A> d, Array1D<A> e, Array2D<A> u, Array2D<A> vt, int smlsiz, Array1D<int> iwork, Array1D<A> work, out int info)
        {
            /* * Purpose * ======= * * DLASD0 computes the singular values of a real upper bidiagonal * N-by-M matrix B with diagonal D and offdiagonal E, where M = N + SQRE. * The algorithm computes orthogonal matrices U and VT such that * B = U * S * VT. The singular values S are overwritten on D. * * Arguments * ========= * * N (input) INTEGER * On entry, N specifies the row dimension of the upper bidiagonal * matrix. * * SQRE (input) INTEGER * Specifies the column dimension of the bidiagonal matrix. * = 0: The bidiagonal matrix has column dimension M = N; * = 1: The bidiagonal matrix has column dimension M = N + 1. * * D (input/output) DOUBLE PRECISION array, dimension (N) * On entry D contains the main diagonal of the bidiagonal * matrix. On exit D, if INFO = 0, contains its singular values. * * E (input) DOUBLE PRECISION array, dimension (M-1) * Contains the subdiagonal entries of the bidiagonal matrix. * On exit, E has been destroyed. * * U (output) DOUBLE PRECISION array, dimension (LDU, N) * On exit, U contains the left singular vectors. * * VT (output) DOUBLE PRECISION array, dimension (LDVT,M) * On exit, VT' contains the right singular vectors. * * INFO (output) INTEGER * On exit, a value of 0 indicates a successful exit. * If INFO < 0, argument number -INFO is illegal. * If INFO > 0, the algorithm did not converge. */
            info = 0;
            int i = 0;
            int i1 = 0;
            int ic = 0;
            int idxq = 0;
            int idxqc = 0;
            int im1 = 0;
            int inode = 0;
            int itemp = 0;
            int iwk = 0;
            int j = 0;
            int lf = 0;
            int ll = 0;
            int lvl = 0;
            int m = 0;
            int ncc = 0;
            int nd = 0;
            int ndiml = 0;
            int ndimr = 0;
            int nl = 0;
            int nlf = 0;
            int nlp1 = 0;
            int nlvl = 0;
            int nr = 0;
            int nrf = 0;
            int nrp1 = 0;
            int sqrei = 0;
            A alpha = Operations<A>.Zero;
            A beta = Operations<A>.Zero;

            int ldu = u.LeadingDimension;
            int ldvt = vt.LeadingDimension;

            info = 0;
            if (n < 0)
            {
                info = -1;
            }
            else if (sqre < 0 || sqre > 1)
            {
                info = -2;
            }
            m = n + sqre;
            if (ldu < n)
            {
                info = -6;
            }
            else if (ldvt < m)
            {
                info = -8;
            }
            else if (smlsiz < 3)
            {
                info = -9;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DLASD0", -info);
                return;
            }
            // A small problem is solved directly, with u and vt starting as identity-driven
            // outputs of the direct solver.
            if (n <= smlsiz)
            {
                ManagedLapack<A>.Dlasdq(MatrixTriangle.Upper, sqre, n, m, n, 0, d, e, vt, u, u, work, out info);
                return;
            }
            // iwork is split into the node table (inode, ndiml, ndimr, each n long), then the
            // permutation area idxq, then scratch space starting at iwk.
            inode = 0;
            ndiml = inode + n;
            ndimr = ndiml + n;
            idxq = ndimr + n + 1;
            iwk = idxq + n - 1;
            ManagedLapack<A>.Dlasdt(n, out nlvl, out nd, iwork.From(inode), iwork.From(ndiml), iwork.From(ndimr), smlsiz);
            // Leaves are nodes ndb1..nd (one-based), the last level of the level-ordered tree.
            int ndb1 = (nd + 1) / 2;
            ncc = 0;
            for (i = ndb1; i <= nd; i++)
            {
                i1 = i - 1;
                ic = iwork[inode + i1] - 1;
                nl = iwork[ndiml + i1];
                nlp1 = nl + 1;
                nr = iwork[ndimr + i1];
                nrp1 = nr + 1;
                nlf = ic - nl;
                nrf = ic + 1;
                // Each left leaf gets the extra column that links it to its parent's middle row,
                // so sqrei is 1.
                sqrei = 1;
                ManagedLapack<A>.Dlasdq(MatrixTriangle.Upper, sqrei, nl, nlp1, nl, ncc, d.From(nlf), e.From(nlf), vt.From(nlf, nlf), u.From(nlf, nlf), u.From(nlf, nlf), work, out info);
                if (info != 0)
                {
                    return;
                }
                itemp = idxq + nlf - 1;
                for (j = 0; j <= nl - 1; j++)
                {
                    // Each solved leaf's values are already sorted, so its local permutation in
                    // idxq is the identity, 1..nl.
                    iwork[itemp + j] = j + 1;
                }
                // Only the rightmost leaf inherits the overall sqre. Every other right leaf
                // borders a middle row and takes sqrei 1.
                if (i == nd)
                {
                    sqrei = sqre;
                }
                else
                {
                    sqrei = 1;
                }
                nrp1 = nr + sqrei;
                ManagedLapack<A>.Dlasdq(MatrixTriangle.Upper, sqrei, nr, nrp1, nr, ncc, d.From(nrf), e.From(nrf), vt.From(nrf, nrf), u.From(nrf, nrf), u.From(nrf, nrf), work, out info);
                if (info != 0)
                {
                    return;
                }
                itemp = idxq + ic + 1;
                for (j = 0; j <= nr - 1; j++)
                {
                    iwork[itemp + j - 1] = j + 1;
                }
            }
            // Merging runs from the deepest level up to the root. Level lvl holds nodes 2^(lvl-1)
            // .. 2^lvl - 1 (one-based).
            for (lvl = nlvl; lvl >= 1; lvl--)
            {
                if (lvl == 1)
                {
                    lf = 1;
                    ll = 1;
                }
                else
                {
                    lf = (int)Elementary.Pow(2.0, (lvl - 1));
                    ll = 2 * lf - 1;
                }
                for (i = lf; i <= ll; i++)
                {
                    im1 = i - 1;
                    ic = iwork[inode + im1] - 1;
                    nl = iwork[ndiml + im1];
                    nr = iwork[ndimr + im1];
                    nlf = ic - nl;
                    // Only the rightmost node of a level can lack the extra column, and only when
                    // the whole matrix is square.
                    if (sqre == 0 && i == ll)
                    {
                        sqrei = sqre;
                    }
                    else
                    {
                        sqrei = 1;
                    }
                    idxqc = idxq + nlf - 1;
                    // alpha and beta are the middle row's diagonal and off-diagonal, which join
                    // the two child problems. They are passed by reference, so the merge may
                    // update them.
                    alpha = d[ic];
                    beta = e[ic];
                    ManagedLapack<A>.Dlasd1(nl, nr, sqrei, d.From(nlf), ref alpha, ref beta, u.From(nlf, nlf), vt.From(nlf, nlf), iwork.From(idxqc), iwork.From(iwk), work, out info);
                    if (info != 0)
                    {
                        return;
                    }
                }
            }
        }
    }
}
