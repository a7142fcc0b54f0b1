/*
 * Complex banded triangular matrices are condition-estimated and solved here, and the unitary Q of
 * a QR, QL or Hessenberg factorization is applied to a matrix or formed explicitly from its stored
 * Householder reflectors. Each routine first checks its arguments and reports the first bad one to
 * ManagedLapack.ReportError as a negative info. Routines that take lwork treat -1 as a size query
 * and write their optimal workspace size into work[0]. Zunmhr hands its work to Zunmqr on an
 * offset submatrix, and Zunmqr falls back to the one-reflector-at-a-time Zunm2r when blocking does
 * not pay. In the same way, Zunghr shifts the reflector vectors into place and calls Zungqr, which
 * uses Zung2r for its trailing part and inside every block.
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
        /// Estimates the reciprocal condition number 1/(norm(A) * est(norm(inv(A)))) of a complex
        /// triangular band matrix stored as kd+1 diagonals in ab. work needs at least 2n entries:
        /// work[0..n) is the vector Zlatbs solves against and work[n..2n) is the scratch vector
        /// handed to Zlacn2. rwork is scratch for Zlantb and Zlatbs. A result near zero means A is
        /// nearly singular; an argument error leaves rcond at zero with info negative.
        /// </summary>
        public static void Ztbcon(MatrixNorm norm, MatrixTriangle uplo, MatrixDiagonal diag, int n, int kd, Array2D<Complex<A>> ab, out A rcond, Array1D<Complex<A>> work, Array1D<A> rwork, out int info)
        {
            // Both out values are set first, so every early return, including the argument-error
            // path, leaves rcond at zero.
            rcond = Operations<A>.Zero;
            info = 0;
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            bool nounit = false;
            bool onenrm = false;
            bool upper = false;
            MatrixNorm normin = MatrixNorm.OneNorm;
            int ix = 0;
            int kase = 0;
            int kase1 = 0;
            A ainvnm = Operations<A>.Zero;
            A anorm = Operations<A>.Zero;
            A scale = Operations<A>.Zero;
            A smlnum = Operations<A>.Zero;
            A xnorm = Operations<A>.Zero;

            // Zlacn2 keeps its iteration state here between the calls of the estimation loop, so
            // the array must live across every pass.
            Array1D<int> isave = new Array1D<int>(3);

            int ldab = ab.LeadingDimension;

            // The sum of the absolute real and imaginary parts of the largest entry is used as its
            // size when judging whether rescaling the work vector could overflow.
            Func<Complex<A>, A> elementValue = (x) => Operations<A>.Add(Operations<A>.Abs(x.Re), Operations<A>.Abs(x.Im));

            //
            // Test the input arguments.
            //
            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            onenrm = norm == MatrixNorm.OneNorm;
            nounit = diag == MatrixDiagonal.NonUnit;

            // Tests run in order and only the first failure sets info; ReportError is given its
            // positive value.
            if ((!onenrm) && norm != MatrixNorm.InfinityNorm)
            {
                info = -1;
            }
            else if ((!upper) && uplo != MatrixTriangle.Lower)
            {
                info = -2;
            }
            else if ((!nounit) && diag != MatrixDiagonal.Unit)
            {
                info = -3;
            }
            else if (n < 0)
            {
                info = -4;
            }
            else if (kd < 0)
            {
                info = -5;
            }
            else if (ldab < (kd + 1))
            {
                info = -7;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZTBCON", -info);
                return;
            }

            //
            // Quick return if possible
            //
            if (n == 0)
            {
                // An empty matrix counts as perfectly conditioned.
                rcond = one;
                return;
            }

            rcond = zero;

            //
            // Compute the norm of the triangular matrix A.
            //
            smlnum = Operations<A>.Multiply(Dlamch("Safe minimum"), Operations<A>.FromInt32(Math.Max(n, 1)));
            // anorm is the one- or infinity-norm of the band matrix; a zero norm skips the
            // estimate and returns rcond = 0.
            anorm = Zlantb(norm, uplo, diag, n, kd, ab, rwork);

            //
            // Continue only if ANORM > 0.
            //
            if (Operations<A>.GreaterThan(anorm, zero))
            {
                //
                // Estimate the norm of the inverse of A.
                //
                ainvnm = zero;
                normin = MatrixNorm.OneNorm;

                // kase1 chooses which of Zlacn2's two requests means multiply by inv(A). The
                // infinity-norm of inv(A) equals the one-norm of inv(A^H), so that norm swaps the
                // roles of the two requests.
                if (onenrm)
                {
                    kase1 = 1;
                }
                else
                {
                    kase1 = 2;
                }

                kase = 0;

                // Reverse-communication loop. Each call to Zlacn2 refines ainvnm and either sets
                // kase to 1 or 2, asking for work[0..n) to be replaced by inv(A)*x or inv(A^H)*x,
                // or sets kase to 0 when the estimate is final.
                while (true)
                {
                    Zlacn2(n, work.From(n), work, ref ainvnm, ref kase, isave);

                    if (kase == 0)
                    {
                        break;
                    }

                    // Zlatbs solves the band triangular system in place and may shrink the
                    // solution by the factor scale to keep it from overflowing.
                    if (kase == kase1)
                    {
                        //
                        // Multiply by inv(A).
                        //
                        Zlatbs(uplo, TransposeOperation.NoTranspose, diag, normin, n, kd, ab, work, out scale, rwork, out info);
                    }
                    else
                    {
                        //
                        // Multiply by inv(A').
                        //
                        Zlatbs(uplo, TransposeOperation.ConjugateTranspose, diag, normin, n, kd, ab, work, out scale, rwork, out info);
                    }
                    normin = MatrixNorm.OneNorm;

                    // A scaled-down solution must be divided by scale to give the true product. If
                    // scale is below xnorm*smlnum (smlnum is the safe minimum times max(n,1), e.g.
                    // 10*safemin for n = 10), or is zero, that division would overflow. The
                    // routine then returns with rcond still zero, treating A as singular to
                    // working precision.
                    if (Operations<A>.NotEqualTo(scale, one))
                    {
                        // The largest entry's size is measured as |re| + |im| by elementValue,
                        // which avoids a square root.
                        ix = CoreImplementations<A>.LinearAlgebra.AbsoluteMaxIndex(n, (ArraySlice<Complex<A>>)work);
                        xnorm = elementValue(work[ix]);

                        if (Operations<A>.LessThan(scale, Operations<A>.Multiply(xnorm, smlnum)) || Operations<A>.EqualTo(scale, zero))
                        {
                            return;
                        }

                        // Zdrscl multiplies the vector by 1/scale, undoing the scaling Zlatbs
                        // applied.
                        Zdrscl(n, scale, (ArraySlice<Complex<A>>)work);
                    }
                }

                //
                // Compute the estimate of the reciprocal condition number
                //
                if (Operations<A>.NotEqualTo(ainvnm, zero))
                {
                    // Example: anorm = 4 and ainvnm = 0.5 give rcond = (1/4)/0.5 = 0.5. A zero
                    // ainvnm leaves rcond at zero.
                    rcond = Operations<A>.Divide(Operations<A>.Divide(one, anorm), ainvnm);
                }
            }

            //
            //     End of ZTBCON
            //
        }


        /// <summary>
        /// Solves op(A) X = B for nrhs right-hand sides, where A is a complex triangular band
        /// matrix with kd off-diagonals and op is none, transpose or conjugate transpose. B is
        /// overwritten with X. A positive info is the 1-based index of a zero diagonal entry; in
        /// that case B is left unchanged.
        /// </summary>
        public static void Ztbtrs(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, int kd, int nrhs, Array2D<Complex<A>> ab, Array2D<Complex<A>> b, out int info)
        {
            info = 0;
            Complex<A> zero = Complex<A>.Zero;

            bool nounit = false;
            bool upper = false;
            int j = 0;
            int ldab = ab.LeadingDimension;
            int ldb = b.LeadingDimension;

            // Test the input parameters.
            //
            info = 0;
            nounit = diag == MatrixDiagonal.NonUnit;
            upper = uplo == MatrixTriangle.Upper;

            if (!upper && uplo != MatrixTriangle.Lower)
            {
                info = -1;
            }
            else if (trans != TransposeOperation.NoTranspose && trans != TransposeOperation.Transpose && trans != TransposeOperation.ConjugateTranspose)
            {
                info = -2;
            }
            else if (!nounit && diag != MatrixDiagonal.Unit)
            {
                info = -3;
            }
            else if (n < 0)
            {
                info = -4;
            }
            else if (kd < 0)
            {
                info = -5;
            }
            else if (nrhs < 0)
            {
                info = -6;
            }
            else if (ldab < (kd + 1))
            {
                info = -8;
            }
            else if (ldb < Math.Max(1, n))
            {
                info = -10;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZTBTRS", -info);
                return;
            }

            //
            // Quick return if possible
            //
            if (n == 0)
            {
                return;
            }

            //
            // Check for singularity.
            //
            if (nounit)
            {
                if (upper)
                {
                    // info doubles as the loop counter, so returning from inside the loop leaves
                    // it at the 1-based column of the zero diagonal. In upper band storage the
                    // diagonal lies in row kd: with kd = 2, A(j,j) is ab[2, j]. In lower band
                    // storage it is row 0.
                    for (info = 1; info <= n; info++)
                    {
                        if (ab[kd, info - 1] == zero)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    for (info = 1; info <= n; info++)
                    {
                        if (ab[0, info - 1] == zero)
                        {
                            return;
                        }
                    }
                }
            }
            // A loop that finds no zero ends with info = n+1, so it must be reset to signal
            // success.
            info = 0;

            //
            // Solve A * X = B, A' * X = B, or conjg(A') * X = B.
            //
            for (j = 0; j < nrhs; j++)
            {
                // Every column of B is an independent right-hand side and is solved in place.
                CoreImplementations<A>.LinearAlgebra.BandTriangularSolveInPlace(uplo, trans, diag, n, kd, ab, (ArraySlice<Complex<A>>)b.Column(j));
            }

            //
            //     End of ZTBTRS
            //
        }

        /// <summary>
        /// Multiplies C by Q or Q^H from the left or right, where Q = H(1)...H(k) comes from a QR
        /// factorization. Reflector i is stored below the diagonal of column i of a, with an
        /// implicit 1 on the diagonal, and its scalar is tau[i]. One reflector is applied per step.
        /// work needs n entries for the left side and m for the right.
        /// </summary>
        public static void Zunm2r(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<Complex<A>> a, Array1D<Complex<A>> tau, Array2D<Complex<A>> c, Array1D<Complex<A>> work, out int info)
        {
            info = 0;
            Complex<A> one = Complex<A>.One;
            bool left = false;
            bool notran = false;
            int i = 0;
            int i1 = 0;
            int i2 = 0;
            int i3 = 0;
            int ic = 0;
            int jc = 0;
            int mi = 0;
            int ni = 0;
            int nq = 0;
            Complex<A> aii = Complex<A>.Zero;
            Complex<A> taui = Complex<A>.Zero;

            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;

            info = 0;
            left = side == MatrixOperationSide.Left;
            notran = trans == TransposeOperation.NoTranspose;

            //
            // NQ is the order of Q
            //
            if (left)
            {
                // Q is m-by-m when applied from the left and n-by-n from the right, so k may not
                // exceed that order and a needs that many rows.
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
            else if (!notran && trans != TransposeOperation.ConjugateTranspose)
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
                ManagedLapack.ReportError("ZUNM2R", -info);
                return;
            }

            //
            // Quick return if possible
            //
            if ((m == 0) || (n == 0) || k == 0)
            {
                return;
            }
            // Picks the order in which reflectors are applied. Q^H C = H(k)^H...H(1)^H C and C Q =
            // C H(1)...H(k) both start with H(1), so they run forward. Q C and C Q^H start with
            // H(k), so they run backward. i1 and i2 are 1-based; for k = 3 backward, i takes 2, 1,
            // 0.
            if ((left && !notran) || (!left && notran))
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
            if (left)
            {
                ni = n;
                jc = 0;
            }
            else
            {
                mi = m;
                ic = 0;
            }
            i = i1 - 1;

            // One condition covers both directions: with a positive step it stops past i2-1, and
            // with a negative step it stops below it.
            while (i3 > 0 ? i <= i2 - 1 : i >= i2 - 1)
            {
                if (left)
                {
                    //
                    // H or H' is applied to C(i:m,1:n)
                    //
                    mi = m - i;
                    // Reflector i is zero in its first i entries, so it only changes rows i..m-1
                    // of C (or columns i..n-1 on the right), and the submatrix is offset to match.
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
                if (notran)
                {
                    taui = tau[i];
                }
                else
                {
                    // H = I - tau v v^H, so H^H is the same reflector with tau conjugated.
                    taui = Complex<A>.Conjugate(tau[i]);
                }
                // The diagonal of a holds a factor entry rather than the reflector's leading 1. It
                // is set to 1 for the call so the column from row i is the full vector v, then
                // restored, which means a is briefly modified.
                aii = a[i, i];
                a[i, i] = one;
                // Zlarf applies I - taui v v^H to the selected submatrix of C, using work as
                // scratch.
                Zlarf(side, mi, ni, (ArraySlice<Complex<A>>)a.ColumnFrom(i, i), taui, c.From(ic, jc), work);
                a[i, i] = aii;

                i = i + i3;
            }

            //
            //     End of ZUNM2R
            //
        }

        /// <summary>
        /// Blocked form of Zunm2r with the same arguments plus lwork. Up to nb reflectors are
        /// grouped into one block reflector I - V T V^H, with T built by Zlarft and applied by
        /// Zlarfb. nb is capped at 64, and T is kept in work from offset iwt with leading dimension
        /// 65, which accounts for the fixed 4160 = 64*65 entries in the workspace size.
        /// </summary>
        public static void Zunmqr(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<Complex<A>> a, Array1D<Complex<A>> tau, Array2D<Complex<A>> c, Array1D<Complex<A>> work, int lwork, out int info)
        {
            info = 0;
            bool left = false;
            bool lquery = false;
            bool notran = false;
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
            int nbmin = 0;
            int ni = 0;
            int nq = 0;
            int nw = 0;
            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;

            info = 0;
            left = side == MatrixOperationSide.Left;
            notran = trans == TransposeOperation.NoTranspose;
            // lwork == -1 is a size query: arguments are checked, the optimal size is written to
            // work[0], and nothing else happens.
            lquery = lwork == -1;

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
            if (!left && side != MatrixOperationSide.Right)
            {
                info = -1;
            }
            else if (!notran && trans != TransposeOperation.ConjugateTranspose)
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
                //
                // Determine the block size.
                //
                nb = Math.Min(64, Ilaenv(1, "ZUNMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
                // Example: left side with n = 100 and nb = 32 gives lwkopt = 100*32 + 4160 = 7360.
                lwkopt = Math.Max(1, nw) * nb + 4160;
                work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZUNMQR", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }

            //
            // Quick return if possible
            //
            if (m == 0 || n == 0 || k == 0)
            {
                work[0] = Operations<Complex<A>>.FromInt32(1);
                return;
            }
            nbmin = 2;
            ldwork = nw;
            // With too little workspace the block size shrinks to fit: lwork = 5000 and nw = 100
            // give nb = (5000-4160)/100 = 8. If the result falls below nbmin, the unblocked path
            // is used.
            if (nb > 1 && nb < k && lwork < nw * nb + 4160)
            {
                //
                // Reduce the block size to fit the workspace.
                //
                nb = (lwork - 4160) / ldwork;
                nbmin = Math.Max(2, Ilaenv(2, "ZUNMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
            }
            // Blocking is skipped when blocks would be too small, or when one block would already
            // cover all k reflectors.
            if (nb < nbmin || nb >= k)
            {
                //
                // Use unblocked code
                //
                Zunm2r(side, trans, m, n, k, a, tau, c, work, out iinfo);

            }
            else
            {
                //
                // Use blocked code
                //
                iwt = nw * nb;
                // Same direction rule as Zunm2r, but stepping by whole blocks. Backward, i1 is the
                // first column of the last block: k = 10 and nb = 4 give i1 = (9/4)*4 + 1 = 9, so
                // blocks start at zero-based columns 8, 4 and 0.
                if ((left && !notran) || (!left && notran))
                {
                    i1 = 1;
                    i2 = k;
                    i3 = nb;
                }
                else
                {
                    i1 = (k - 1) / nb * nb + 1;
                    i2 = 1;
                    i3 = -nb;
                }
                if (left)
                {
                    ni = n;
                    jc = 0;
                }
                else
                {
                    mi = m;
                    ic = 0;
                }
                i = i1 - 1;
                while (i3 > 0 ? i <= i2 - 1 : i >= i2 - 1)
                {
                    // ib trims the last block: with k = 10 and i = 8, ib = min(4, 2) = 2. Zlarft
                    // then builds the ib-by-ib triangular factor T of this block into work at
                    // offset iwt.
                    ib = Math.Min(nb, k - i);
                    //
                    // Form the triangular factor of the block reflector
                    // H = H(i) H(i+1) . . . H(i+ib-1)
                    //
                    Zlarft('F', 'C', nq - i, ib, a.From(i, i), tau.From(i), work.AsArray2DFrom(iwt, 65));
                    // Zlarfb uses work[0..nw*nb) as scratch with leading dimension nw. T starts at
                    // iwt = nw*nb so that this scratch cannot overwrite it.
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
                    Zlarfb(side, trans, 'F', 'C', mi, ni, ib, a.From(i, i), work.AsArray2DFrom(iwt, 65), c.From(ic, jc), work.AsArray2DFrom(0, ldwork));
                    i += i3;
                }
            }
            // The scratch use overwrote work[0], so the optimal size is written back for the
            // caller.
            work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
        }

        /// <summary>
        /// Applies the unitary Q from a Hessenberg reduction to C. Q is the product of nh = ihi-ilo
        /// reflectors that act only on rows and columns ilo+1..ihi (1-based), so the work is passed
        /// to Zunmqr on the matching submatrices of a, tau and C. ilo and ihi are 1-based.
        /// </summary>
        public static void Zunmhr(MatrixOperationSide side, TransposeOperation trans, int m, int n, int ilo, int ihi, Array2D<Complex<A>> a, Array1D<Complex<A>> tau, Array2D<Complex<A>> c, Array1D<Complex<A>> work, int lwork, out int info)
        {
            info = 0;
            bool left = false;
            bool lquery = false;
            int i1 = 0;
            int i2 = 0;
            int iinfo = 0;
            int lwkopt = 0;
            int mi = 0;
            int nb = 0;
            int nh = 0;
            int ni = 0;
            int nq = 0;
            int nw = 0;
            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;

            info = 0;
            // nh is the number of reflectors; ilo = 1 and ihi = n give n-1.
            nh = ihi - ilo;
            left = side == MatrixOperationSide.Left;
            lquery = lwork == -1;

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
            if (!left && side != MatrixOperationSide.Right)
            {
                info = -1;
            }
            else if (trans != TransposeOperation.NoTranspose && trans != TransposeOperation.ConjugateTranspose)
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
                //
                // Determine the block size.
                //
                if (left)
                {
                    // The block size is asked for under the name of Zunmqr, since that routine
                    // does the work, sized to the nh-wide part of Q.
                    nb = Ilaenv(1, "ZUNMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), nh, n, nh, -1);
                }
                else
                {
                    nb = Ilaenv(1, "ZUNMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, nh, nh, -1);
                }
                lwkopt = Math.Max(1, nw) * nb;
                work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZUNMHR", -info);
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
                work[0] = Operations<Complex<A>>.FromInt32(1);
                return;
            }
            // Zero-based offsets follow from ilo being 1-based. Example, left side: ilo = 2 and
            // ihi = 5 give nh = 3, and Q touches zero-based rows 2..4 of C, so c starts at row ilo
            // and column 0.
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

            // a.From(ilo, ilo-1) starts at the subdiagonal of 1-based column ilo, where the first
            // reflector vector begins, and tau.From(ilo-1) is that reflector's scalar.
            Zunmqr(side, trans, mi, ni, nh, a.From(ilo, ilo - 1), tau.From(ilo - 1), c.From(i1, i2), work, lwork, out iinfo);

            //
            //     End of ZUNMHR
            //
            work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
        }

        /// <summary>
        /// Overwrites a with the m-by-n matrix made of the first n columns of Q = H(1)...H(k). The
        /// reflector vectors start below the diagonal of a's first k columns with scalars in tau,
        /// and m &gt;= n &gt;= k is required. Reflectors are applied one at a time, from last to
        /// first, so each acts only on columns already formed to its right. work needs n entries.
        /// </summary>
        public static void Zung2r(int m, int n, int k, Array2D<Complex<A>> a, Array1D<Complex<A>> tau, Array1D<Complex<A>> work, out int info)
        {
            info = 0;
            Complex<A> one = Complex<A>.One;
            Complex<A> zero = Complex<A>.Zero;
            int i = 0;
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
                ManagedLapack.ReportError("ZUNG2R", -info);
                return;
            }
            if (n <= 0)
            {
                return;
            }
            // Columns beyond the k reflectors start as identity columns e_j, which the reflectors
            // then transform.
            j = k;
            for (; j < n; j++)
            {
                Array1D<Complex<A>> column = a.Column(j);
                VectorOperations.SetValue(m, zero, column);
                a[j, j] = one;
            }
            // Going from the last reflector to the first lets H(i) act only on columns i+1..n-1,
            // which by then hold H(i+1)...H(k) applied to the identity. The same pass also reads
            // column i's vector before it is overwritten.
            i = k - 1;
            for (; i >= 0; i--)
            {
                Array1D<Complex<A>> column = a.Column(i);
                if (i + 1 < n)
                {
                    a[i, i] = one;
                    // Applies H(i) to rows i..m-1 of the columns to its right. The 1 written just
                    // before completes v as in Zunm2r.
                    Zlarf(MatrixOperationSide.Left, m - i, n - i - 1, (ArraySlice<Complex<A>>)a.ColumnFrom(i, i), tau[i], a.From(i, i + 1), work);
                }
                if (i + 1 < m)
                {
                    // Column i of the result is H(i) e_i = e_i - tau v, since v's leading entry is
                    // 1. Rows below i become -tau*v and row i becomes 1 - tau. Example: tau = 0.5
                    // and v = (1, 2) give (0.5, -1).
                    CoreImplementations<A>.LinearAlgebra.MultiplyInPlace(m - i - 1, Operations<Complex<A>>.Negate(tau[i]), (ArraySlice<Complex<A>>)a.ColumnFrom(i + 1, i));
                }
                a[i, i] = Operations<Complex<A>>.Subtract(one, tau[i]);
                // H(i) leaves rows above i untouched, and those rows of e_i are zero, so they are
                // cleared over the stored factor data.
                VectorOperations.SetValue(i, zero, column);
            }
        }
        /// <summary>
        /// Blocked form of Zung2r. Reflectors split into a trailing part, handled by one Zung2r
        /// call, and leading blocks of nb reflectors. The blocks are handled last to first, each
        /// applying its block reflector to the columns on its right and then forming its own
        /// columns with Zung2r. nx, from Ilaenv, is the number of trailing reflectors left to the
        /// unblocked code.
        /// </summary>
        public static void Zungqr(int m, int n, int k, Array2D<Complex<A>> a, Array1D<Complex<A>> tau, Array1D<Complex<A>> work, int lwork, out int info)
        {
            info = 0;
            Complex<A> zero = Complex<A>.Zero;
            bool lquery = false;

            int i = 0;
            int ib = 0;
            int iinfo = 0;
            int iws = 0;
            int j = 0;
            int ki = 0;
            int kk = 0;
            int ldwork = 0;
            int lwkopt = 0;
            int nb = 0;
            int nbmin = 0;
            int nx = 0;
            int lda = a.LeadingDimension;

            info = 0;

            // work[0] receives the optimal size before the arguments are checked.
            nb = Ilaenv(1, "ZUNGQR", " ", m, n, k, -1);
            lwkopt = Math.Max(1, n) * nb;
            work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
            lquery = lwork == -1;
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
                ManagedLapack.ReportError("ZUNGQR", -info);
                return;
            }
            if (lquery)
            {
                return;
            }

            //
            // Quick return if possible
            //
            if (n <= 0)
            {
                work[0] = Operations<Complex<A>>.FromInt32(1);
                return;
            }
            nbmin = 2;
            nx = 0;
            iws = n;
            // The blocked path needs nb > 1 and nb < k, plus n*nb workspace for T and scratch. If
            // lwork is smaller, nb shrinks to lwork/n and may then fall below nbmin, which forces
            // the unblocked path.
            if (nb > 1 && nb < k)
            {
                //
                // Determine when to cross over from blocked to unblocked code.
                //
                nx = Math.Max(0, Ilaenv(3, "ZUNGQR", " ", m, n, k, -1));
                if (nx < k)
                {
                    //
                    // Determine if workspace is large enough for blocked code.
                    //
                    ldwork = n;
                    iws = ldwork * nb;
                    if (lwork < iws)
                    {
                        //
                        // Not enough workspace to use optimal NB:  reduce NB and
                        // determine the minimum value of NB.
                        //
                        nb = lwork / ldwork;
                        nbmin = Math.Max(2, Ilaenv(2, "ZUNGQR", " ", m, n, k, -1));
                    }
                }
            }
            //
            //     Use blocked code after the last block.
            //     The first kk columns are handled by the block method.
            //
            if (nb >= nbmin && nb < k && nx < k)
            {
                // ki is the first column of the last block and kk the number of columns covered by
                // blocks. Example: k = 10, nx = 2, nb = 4 give ki = (7/4)*4 = 4 and kk = min(10,
                // 8) = 8. Blocks start at columns 4 and 0, and Zung2r handles columns 8..n-1 with
                // 2 reflectors.
                ki = (k - nx - 1) / nb * nb;
                kk = Math.Min(k, ki + nb);

                //
                //        Set A(1:kk,kk+1:n) to zero.
                //
                j = kk;
                // Zung2r below only writes from row kk of these columns, so their top kk rows are
                // cleared here.
                for (; j < n; j++)
                {
                    Array1D<Complex<A>> column = a.Column(j);
                    VectorOperations.SetValue(kk, zero, column);
                    i = kk;
                }
            }
            else
            {
                kk = 0;
            }

            //
            // Use unblocked code for the last or only block.
            //
            if (kk < n)
            {
                // Forms the trailing columns, which the blocks then update from the left.
                Zung2r(m - kk, n - kk, k - kk, a.From(kk, kk), tau.From(kk), work, out iinfo);
            }
            if (kk > 0)
            {
                //
                //        Use blocked code
                //
                i = ki;
                // nb is at least 2 here, so the condition reduces to i >= 0, and i steps down by
                // nb.
                while (-nb > 0 ? i <= 0 : i >= 0)
                {
                    ib = Math.Min(nb, k - i);
                    // Only when columns lie to the right of the block is T formed and the block
                    // reflector applied to them. T sits at the start of work with leading
                    // dimension n, and Zlarfb's scratch starts at offset ib with the same leading
                    // dimension. T therefore fills rows 0..ib-1 of each work column and the
                    // scratch fills the rows after them.
                    if (i + ib < n)
                    {
                        //
                        //           Form the triangular factor of the block reflector
                        //           H = H(i) H(i+1) . . . H(i+ib-1)
                        //
                        Zlarft('F', 'C', m - i, ib, a.From(i, i), tau.From(i), work.AsArray2DFrom(0, ldwork));

                        //
                        // Apply H to A(i:m,i+ib:n) from the left
                        //
                        Zlarfb(MatrixOperationSide.Left, TransposeOperation.NoTranspose, 'F', 'C', m - i, n - i - ib, ib, a.From(i, i), work.AsArray2DFrom(0, ldwork), a.From(i, i + ib), work.AsArray2DFrom(ib, ldwork));
                    }

                    //
                    // Apply H to rows i:m of current block
                    //
                    Zung2r(m - i, ib, ib, a.From(i, i), tau.From(i), work, out iinfo);

                    //
                    // Set rows 1:i-1 of current block to zero
                    //
                    j = i;
                    // After Zung2r has formed rows i..m-1 of the block's own columns, their rows
                    // 0..i-1 are cleared, because the earlier blocks' reflectors do not touch
                    // those columns.
                    for (; j < i + ib; j++)
                    {
                        Array1D<Complex<A>> column = a.Column(j);
                        VectorOperations.SetValue(i, zero, column);
                    }
                    i -= nb;
                }
            }
            // iws reports the workspace actually needed: n for the unblocked path, n*nb for the
            // blocked one.
            work[0] = Operations<Complex<A>>.FromInt32(iws);
        }

        /// <summary>
        /// Overwrites a with the n-by-n unitary Q from a Hessenberg reduction. Q equals the
        /// identity outside rows and columns ilo+1..ihi (1-based). The reflector vectors are moved
        /// one column right so that they form a QR-style block, and Zungqr then forms that nh-by-nh
        /// part. ilo and ihi are 1-based.
        /// </summary>
        public static void Zunghr(int n, int ilo, int ihi, Array2D<Complex<A>> a, Array1D<Complex<A>> tau, Array1D<Complex<A>> work, int lwork, out int info)
        {
            info = 0;
            Complex<A> zero = Complex<A>.Zero;
            Complex<A> one = Complex<A>.One;
            bool lquery = false;
            int iinfo = 0;
            int j = 0;
            int lwkopt = 0;
            int nb = 0;
            int nh = 0;
            int lda = a.LeadingDimension;

            info = 0;
            nh = ihi - ilo;
            lquery = lwork == -1;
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
                nb = Ilaenv(1, "ZUNGQR", " ", nh, nh, nh, -1);
                lwkopt = Math.Max(1, nh) * nb;
                work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("ZUNGHR", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }

            if (n == 0)
            {
                work[0] = Operations<Complex<A>>.FromInt32(1);
                return;
            }

            // Column j takes the vector stored in column j-1, rows j+1..ihi-1, and its other
            // off-diagonal rows are cleared; the diagonal entry is left for Zungqr to write. Going
            // from right to left reads each source column before it is overwritten.
            j = ihi - 1;
            for (; j >= ilo; j--)
            {
                Array1D<Complex<A>> column = a.Column(j);
                VectorOperations.SetValue(j, zero, column);
                VectorOperations.Copy(ihi - j - 1, a.ColumnFrom(j + 1, j - 1), column.From(j + 1));
                VectorOperations.SetValue(n - ihi, zero, column.From(ihi));
            }
            // Columns 0..ilo-1 and ihi..n-1 are identity columns, since Q does not act there.
            j = 0;
            for (; j < ilo; j++)
            {
                Array1D<Complex<A>> column = a.Column(j);
                VectorOperations.SetValue(n, zero, column);
                a[j, j] = one;
            }
            j = ihi;
            for (; j < n; j++)
            {
                Array1D<Complex<A>> column = a.Column(j);
                VectorOperations.SetValue(n, zero, column);
                a[j, j] = one;
            }
            // The block starts at zero-based (ilo, ilo), which is 1-based ilo+1, and uses the nh
            // scalars from tau(ilo) onward.
            if (nh > 0)
            {
                //
                // Generate Q(ilo+1:ihi,ilo+1:ihi)
                //
                Zungqr(nh, nh, nh, a.From(ilo, ilo), tau.From(ilo - 1), work, lwork, out iinfo);
            }
            // Zungqr leaves its own size in work[0], so this routine's optimum is written back.
            work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
        }

        /// <summary>
        /// QL counterpart of Zunm2r: multiplies C by Q or Q^H, where Q = H(k)...H(2)H(1). Reflector
        /// i is stored in column i of a, with its implicit 1 at row nq-k+i and its other entries
        /// above that row. H(i) therefore changes only the first nq-k+i+1 rows (left) or columns
        /// (right) of C.
        /// </summary>
        public static void Zunm2l(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<Complex<A>> a, Array1D<Complex<A>> tau, Array2D<Complex<A>> c, Array1D<Complex<A>> work, out int info)
        {
            info = 0;
            Complex<A> one = Complex<A>.One;

            bool left = false;
            bool notran = false;
            int i = 0;
            int i1 = 0;
            int i2 = 0;
            int i3 = 0;
            int mi = 0;
            int ni = 0;
            int nq = 0;
            Complex<A> aii = Complex<A>.Zero;
            Complex<A> taui = Complex<A>.Zero;

            int lda = a.LeadingDimension;
            int ldc = c.LeadingDimension;

            info = 0;
            left = side == MatrixOperationSide.Left;
            notran = trans == TransposeOperation.NoTranspose;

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
            else if (!notran && trans != TransposeOperation.ConjugateTranspose)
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
                ManagedLapack.ReportError("ZUNM2L", -info);
                return;
            }

            //
            // Quick return if possible
            //
            if (m == 0 || n == 0 || k == 0)
            {
                return;
            }
            // Q C = H(k)...H(1) C starts with H(1), as does C Q^H, so those cases run forward and
            // the others backward, the reverse of the QR case.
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
                if (left)
                {
                    //
                    // H or H' is applied to C(1:m-k+i,1:n)
                    //
                    mi = m - k + i + 1;
                }
                else
                {
                    //
                    // H or H' is applied to C(1:m,1:n-k+i)
                    //
                    ni = n - k + i + 1;
                }
                //
                // Apply H or H'
                //
                if (notran)
                {
                    taui = tau[i];
                }
                else
                {
                    taui = Complex<A>.Conjugate(tau[i]);
                }
                // Example: nq = 5, k = 2, i = 1 place the implicit 1 at row 4. The stored value is
                // swapped out for 1 and restored after the call, as in Zunm2r.
                aii = a[nq - k + i, i];
                a[nq - k + i, i] = one;
                // The vector starts at row 0 and C at (0,0), and Zlarf uses only the first mi (or
                // ni) entries of each, so no offsets are needed.
                Zlarf(side, mi, ni, (ArraySlice<Complex<A>>)a.Column(i), taui, c, work);
                a[nq - k + i, i] = aii;
                i = i + i3;
            }

            //
            // End of ZUNM2L
            //
        }
    }
}
