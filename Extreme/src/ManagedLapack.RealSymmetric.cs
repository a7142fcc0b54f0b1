namespace Extreme
{
    using System;
    using Extreme.Collections;
    using Extreme.Mathematics;
    using Extreme.Mathematics.LinearAlgebra;
    using Extreme.Mathematics.LinearAlgebra.Implementation;

    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Unblocked reduction of a symmetric matrix to tridiagonal form Q**T * A * Q. On return d
        /// holds the diagonal, e the off-diagonal, and tau the n-1 reflector scalars. The reflector
        /// vectors overwrite the reduced triangle of a. Only the triangle named by uplo is read or
        /// written.
        /// </summary>
        public static void Dsytd2(
            MatrixTriangle uplo, 
            int n, 
            Array2D<A> a, 
            Array1D<A> d, 
            Array1D<A> e, 
            Array1D<A> tau, 
            out int info
            )
        {
            info = 0;
            var la = CoreImplementations<A>.LinearAlgebra;

            // Constants
            var one = Operations<A>.One;
            var zero = Operations<A>.Zero;
            var half = Operations<A>.Divide(Operations<A>.One, Operations<A>.FromInt32(2));

            // Local scalars
            var upper = false;
            var i = 0;
            var alpha = Operations<A>.Zero;
            var taui = Operations<A>.Zero;

            // Executable Statements
            int lda = a.LeadingDimension;
            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            // Argument errors are reported as negative positions: -1 uplo, -2 n, -4 leading
            // dimension. The routine returns before touching any output.
            if (!upper && uplo != MatrixTriangle.Lower) {
                info = -1;
            } else if (n < 0) {
                info = -2;
            } else if (lda < Math.Max(1, n)) {
                info = -4;
            }
            if (info != 0) {
                ManagedLapack.ReportError("DSYTD2", -info);
                return;
            }

            //Quick return if possible

            if (n <= 0)
            {
                return;
            }
            // Upper storage works from the last column back toward the first, so each reflector
            // only touches the leading block A(0:i, 0:i), which has not been reduced yet.
            if (upper)
            {

                // Reduce the upper triangle of A

                for (i = n - 2; i >= 0; i--)
                {
                    //Generate elementary reflector H(i) = I - tau * v * v**T
                    // to annihilate A(1:i-1, i+1)
                    ManagedLapack<A>.Dlarfg(i + 1, ref a.Values[a.GetIndex(i, i + 1)], a.Column(i + 1), out taui);
                    // The generator leaves the resulting off-diagonal value beta in a[i, i+1], so
                    // it becomes the superdiagonal entry e[i].
                    e[i] = a[i, i + 1];
                    // When taui is zero, H(i) is the identity and the two-sided update is skipped
                    // entirely.
                    if (Operations<A>.NotEqualTo(taui, zero))
                    {

                        // Apply H(i) from both sides to A(1:i,1:i)

                        a[i, i + 1] = one;

                        // Compute  x = tau * A * v  storing X in TAU(1:i)

                        la.SymmetricMultiplyAndAddInPlace(
                            uplo,
                            i + 1,
                            taui,
                            a,
                            a.Column(i + 1),
                            zero,
                            tau);

                        // Compute  w = x - 1/2 * tau * (x**T * v) * v

                        alpha = Operations<A>.Negate(Operations<A>.Multiply(Operations<A>.Multiply(half, taui), la.DotProduct(i + 1, tau, a.Column(i + 1))));
                        // The correction keeps the symmetric rank-2 update exact. With w = x -
                        // (tau/2)(x**T v) v, the product H A H equals A - v w**T - w v**T.
                        la.MultiplyAndAddInPlace(i + 1, alpha, a.Column(i + 1), tau);

                        // Apply the rank update, assuming x in TAU(1:i)
                        la.SymmetricRankUpdate(uplo, i + 1, Operations<A>.Negate(one), a.Column(i + 1), tau, a);
                        // a[i, i+1] was temporarily set to one so the column could act as the full
                        // vector v. Putting beta back restores the superdiagonal value.
                        a[i, i + 1] = e[i];
                    }

                    d[i + 1] = a[i + 1, i + 1];
                    // tau(0:i) served as scratch for x and w during this step. The final tau[i] is
                    // written only after that scratch use is over, because entries below i are
                    // overwritten again by later iterations.
                    tau[i] = taui;
                }
                // The loop stops at i = 0 and only fills d[i+1], so the first diagonal entry is
                // copied here.
                d[0] = a[0, 0];
            } 
            else 
            {
                //Reduce the lower triangle of A
                for (i = 0; i <= n - 2; i++)
                {
                    //Generate elementary reflector H(i) = I - tau * v*v**T
                    // to annihilate A(i+2:n, i)
                    int index = a.GetIndex(i + 1, i);
                    int length = n - i - 1;
                    // The reflector acts on the length n-i-1 vector a[i+1:n, i]. Its tail starts
                    // at row i+2, clamped to n-1 so the view stays in range when i = n-2 and the
                    // tail is empty.
                    ManagedLapack<A>.Dlarfg(length, ref a.Values[index], a.ColumnFrom(Math.Min(i + 3, n) - 1, i), out taui);
                    e[i] = a[i + 1, i];
                    if (Operations<A>.NotEqualTo(taui, zero))
                    {
                        // Apply H(i) from both sides to A(i+1:n, i+1:n)
                        a[i + 1, i] = one;

                        // Compute x = tau * A * v and store in tau
                        la.SymmetricMultiplyAndAddInPlace(
                            uplo,
                            n - i - 1,
                            taui,
                            a.From(i + 1, i + 1),
                            a.ColumnFrom(i + 1, i),
                            zero,
                            tau.From(i));

                        //Compute w = x - 0.5 * tau * (x**T * v) * v
                        alpha = Operations<A>.Negate(Operations<A>.Multiply(Operations<A>.Multiply(half, taui), la.DotProduct(n - i - 1, tau.From(i), a.ColumnFrom(i + 1, i))));
                        // w is built in tau.From(i). The entries below i in tau already hold
                        // finished scalars and must not be disturbed.
                        la.MultiplyAndAddInPlace(n - i - 1, alpha, a.ColumnFrom(i + 1, i), tau.From(i));

                        //Apply the rank update, using the vector w previously synthesized in tau.

                        la.SymmetricRankUpdate(uplo, n - i - 1, Operations<A>.Negate(one), a.ColumnFrom(i + 1, i), tau.From(i), a.From(i + 1, i + 1));
                        // Restore beta, which the temporary unit entry displaced.
                        a[i + 1, i] = e[i];

                    }
                    d[i] = a[i, i];
                    tau[i] = taui;
                }
                // The last diagonal entry is never visited by the loop, which ends at i = n-2.
                d[n - 1] = a[n - 1, n - 1];
            }
        }

        /// <summary>
        /// Blocked tridiagonal reduction. Panels of nb columns are reduced, and the trailing or
        /// leading part is updated with a rank-2k operation. The remaining block is always finished
        /// by the unblocked routine Dsytd2. lwork = -1 is a workspace query: it only writes the optimal
        /// size into work[0].
        /// </summary>
        public static void Dsytrd(
            MatrixTriangle uplo,
            int n,
            Array2D<A> a,
            Array1D<A> d,
            Array1D<A> e,
            Array1D<A> tau,
            Array1D<A> work,
            int lwork,
            out int info
            )
        {
            info = 0;

            // References
            var la = CoreImplementations<A>.LinearAlgebra;

            // Constants
            var one = Operations<A>.One;

            // Local scalars

            var lquery = false;
            var upper = false;
            var i = 0;
            var j = 0;
            var iinfo = 0;
            var iws = 0;

            // Calculated
            var nx = 0;
            var kk = 0;
            var ldwork = 0;
            var lwkopt = 0;
            var nb = 0;
            var nbmin = 0;

            // Executable Statements

            int lda = a.LeadingDimension;
            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            lquery = lwork == -1;
            if (!upper && uplo != MatrixTriangle.Lower) {
                info = -1;
            } else if (n < 0) {
                info = -2;
            } else if (lda < Math.Max(1, n)) {
                info = -4;
            } else if (lwork < 1 && !lquery) {
                info = -9;
            }
            if (info == 0) {
                // Block size from the tuning query. The optimal workspace is n*nb, reported even
                // when validation passes only for a query.
                nb = ManagedLapack<A>.Ilaenv(1, "DSYTRD", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1);
                lwkopt = n * nb;

                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0) {
                ManagedLapack.ReportError("DSYTRD", -info);
                return;
            }

            if (lquery)
            {
                return;
            }
            // Quick return if possible
            if (n == 0) {
                work[0] = Operations<A>.FromInt32(1);
                return;
            }

            nx = n;
            iws = 1;
            // Blocked code is used only when 1 < nb < n. Otherwise nb = 1 and the unblocked
            // routine does everything.
            if (nb > 1 && nb < n)
            {

                // determine when to cross over from blocked to unblocked
                //code (last block is always handled by unblocked code)

                nx = Math.Max(nb, ManagedLapack<A>.Ilaenv(3, "DSYTRD", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1));
                if (nx < n)
                {

                    // determine if workspace is large enough for blocked code
                    ldwork = n;
                    // The blocked path needs an n-by-nb panel W. For example, n = 1000 and nb = 32
                    // need 32000 elements.
                    iws = ldwork * nb;
                    if (lwork < iws)
                    {

                        // not enough workspace to use optimal nb; determine largest workspace that will fit
                        // and determine corresponding block size.
                        nb = Math.Max(lwork / ldwork, 1);
                        nbmin = ManagedLapack<A>.Ilaenv(2, "DSYTRD", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1);
                        if (nb < nbmin)
                        {
                            nx = n;
                        }
                    }
                }
                else
                {
                    nx = n;
                }
            } else
            {
                nb = 1;
            }
            if (upper)
            {

                // reduce to upper triangular form
                kk = n - (n - nx + nb - 1) / nb * nb;
                // The step is -nb, so the condition always reduces to i >= kk.
                for (i = n - nb; (-nb > 0 ? i <= kk : i >= kk); i += -nb)
                {

                    //Reduce columns i: i+nb-1 to symmetric tridiagonal form and form matrix 
                    // W which is needed to update the unreduced part of the matrix.
                    ManagedLapack<A>.Dlatrd(uplo, i + nb, nb, a, e, tau, work.AsArray2DFrom(0, ldwork));

                    // update the unreduced submatrix A(1:i-1, 1:i-1), using an
                    // update of form A := A - V * W**T - W * V**T.

                    la.SymmetricRankUpdate(
                        uplo,
                        TransposeOperation.None, // kind
                        i, // n
                        nb, // k
                        Operations<A>.Negate(one), // alpha
                        a.From(0, i), // A
                        work.AsArray2DFrom(0, ldwork), // W,
                        one, // beta
                        a // C
                        );

                    for (j = i; j < i + nb; j++)
                    {
                        // The panel routine leaves unit entries on the superdiagonal for the
                        // reflectors. Put the true off-diagonal values back and record the
                        // diagonal.
                        a[j - 1, j] = e[j - 1];
                        d[j] = a[j, j];
                    }
                } 
                
                ManagedLapack<A>.Dsytd2(uplo, kk, a, d, e, tau, out iinfo);
            } else
            {
                // reduce to lower triangle
                for (i = 0; (nb > 0 ? i <= n - nx - 1 : i >= n - nx - 1); i += nb)
                {

                    // Reduce columns i:i+nb-1 to tridiagonal form and form the
                    // matrix W which is needed to update the unreduced part of
                    // the matrix.
                    ManagedLapack<A>.Dlatrd(uplo, n - i, nb, a.From(i, i), e.From(i), tau.From(i), work.AsArray2DFrom(0, ldwork));

                    // Update the unreduced submatrix A(i+nb:n, i+nb:n),
                    // using an update of form A := A - V * W**T - W * V**T.
                    la.SymmetricRankUpdate(
                        uplo,
                        TransposeOperation.None, // kind
                        n - i - nb, // n
                        nb, // k
                        Operations<A>.Negate(one), // alpha
                        a.From(i + nb, i), // A
                        work.AsArray2DFrom(nb, ldwork), // W
                        one, // beta
                        a.From(i + nb, i + nb) // C
                        );
                    for (j = i; j < i + nb; j++) {
                        // Restore the subdiagonal, which the panel routine set to one during the
                        // update.
                        a[j + 1, j] = e[j];
                        d[j] = a[j, j];
                    }
                }

                // Finish the trailing block of order n-i. When blocking was skipped, i is 0 and
                // this covers the whole matrix.
                ManagedLapack<A>.Dsytd2(uplo, n - i, a.From(i, i), d.From(i), e.From(i), tau.From(i), out iinfo);
            }

            // set work[0] to the optimal workspace size
            work[0] = Operations<A>.FromInt32(lwkopt);
        }

        /// <summary>
        /// Eigenvalues, and if jobz is 'V' also eigenvectors, of a symmetric matrix by divide and
        /// conquer. Eigenvalues go to w. Eigenvectors overwrite a. lwork or liwork equal to -1 only
        /// queries workspace sizes.
        /// </summary>
        public static void Dsyevd(char jobz, MatrixTriangle uplo, int n, Array2D<A> a, Array1D<A> w, Array1D<A> work, int lwork, Array1D<int> iwork, int liwork, out int info)
        {
            info = 0;

            var zero = Operations<A>.Zero;
            var one = Operations<A>.One;

            // Local Scalars
            var lower = false;
            var lquery = false;
            var wantz = false;
            var iinfo = 0;
            var inde = 0;
            var indtau = 0;
            var indwk2 = 0;
            var indwrk = 0;
            var iscale = 0;
            var liopt = 0;
            var liwmin = 0;
            var llwork = 0;
            var llwrk2 = 0;
            var lopt = 0;
            var lwmin = 0;
            var anrm = Operations<A>.Zero;
            var bignum = Operations<A>.Zero;
            var eps = Operations<A>.Zero;
            var rmax = Operations<A>.Zero;
            var rmin = Operations<A>.Zero;
            var sigma = Operations<A>.Zero;
            var smlnum = Operations<A>.Zero;

            int lda = a.LeadingDimension;
            wantz = jobz == 'V';
            lower = uplo == MatrixTriangle.Lower;
            lquery = lwork == -1 || liwork == -1;
            info = 0;
            if (!wantz 
                && jobz != 'N')
            {
                info = -1;
            } else if (!lower 
                && uplo != MatrixTriangle.Upper) {
                info = -2;
            } else if (n < 0) {
                info = -3;
            } else if (lda < Math.Max(1, n)) {
                info = -5;
            }
            if (info == 0)
            {
                if (
                    n <= 1
                    )
                {
                    liwmin = 1;
                    lwmin = 1;
                    lopt = lwmin;
                    liopt = liwmin;
                }
                else
                {
                    if (wantz)
                    {
                        liwmin = 5 * n + 3;
                        // Minimum real workspace for eigenvectors is 6n + 2n^2 + 1. For example, n
                        // = 10 gives 261.
                        lwmin = 6 * n + 2 * (int) Elementary.Pow(n, 2) + 1;
                    } else
                    {
                        liwmin = 1;
                        lwmin = 2 * n + 1;
                    }
                    // The optimal size adds the tridiagonal reduction's own block workspace after
                    // the 2n entries reserved for e and tau.
                    lopt = Math.Max(lwmin, 2 * n + ManagedLapack<A>.Ilaenv(1, "DSYTRD", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1));
                    liopt = liwmin;
                }
                work[0] = Operations<A>.FromInt32(lopt);
                iwork[0] = liopt;
                // Size checks are skipped during a query, so a query with small buffers still
                // returns the sizes.
                if (lwork < lwmin && !lquery) {
                    info = -8;
                } else if (liwork < liwmin && !lquery) {
                    info = -10;
                }
            }
            if (info != 0) {
                ManagedLapack.ReportError("DSYEVD", -info);
                return;
            } else if (lquery) {
                return;
            }

            //Quick return if possible ...

            if (n == 0) {
                return;
            } else if (n == 1) {
                w[0] = a[0, 0];
                if (wantz) {
                    // A 1-by-1 matrix is already diagonal, and its eigenvector is 1.
                    a[0, 0] = one;
                }
                return;
            }

            // Get machine constants

            var safmin = ManagedLapack<A>.Dlamch("Safe minimum");
            eps = ManagedLapack<A>.Dlamch("Precision");
            // rmin and rmax bound the max-norm so the later computations neither underflow nor
            // overflow. A matrix outside that range is scaled into it.
            smlnum = Operations<A>.Divide(safmin, eps);
            bignum = Operations<A>.Divide(one, smlnum);
            rmin = Operations<A>.Sqrt.Invoke(smlnum);
            rmax = Operations<A>.Sqrt.Invoke(bignum);

            // Scale matrix to allowable range if necessary

            anrm = ManagedLapack<A>.Dlansy(MatrixNorm.Max, uplo, n, a, work);
            iscale = 0;
            // A zero matrix is never scaled, since it needs no scaling and sigma would divide by
            // zero.
            if (Operations<A>.GreaterThan(anrm, zero) && Operations<A>.LessThan(anrm, rmin))
            {
                iscale = 1;
                sigma = Operations<A>.Divide(rmin, anrm);
            } else if (Operations<A>.GreaterThan(anrm, rmax))
            {
                iscale = 1;
                sigma = Operations<A>.Divide(rmax, anrm);
            }
            if (iscale == 1)
            {
                ManagedLapack<A>.Dlascl(
                    ManagedLapack.Encode(uplo),
                    0,
                    0,
                    one,
                    sigma,
                    n,
                    n,
                    a,
                    out info
                );
            }

            // Call DSYTRD to reduce symmetric matrix to tridiagonal form

            inde = 0;
            // Workspace layout: e in [0, n), tau in [n, 2n), the tridiagonal reduction's work from
            // 2n, and for eigenvectors an n-by-n matrix from 2n followed by a second work area at
            // 2n + n^2.
            indtau = inde + n;
            indwrk = indtau + n;
            llwork = lwork - indwrk;
            indwk2 = indwrk + n * n;
            llwrk2 = lwork - indwk2;
            ManagedLapack<A>.Dsytrd(uplo, n, a, w, work.From(inde), work.From(indtau), work.From(indwrk), llwork, out iinfo);

            // For eigenvalues only, compute them from the tridiagonal form

            if (!wantz)
            {
                ManagedLapack<A>.Dsterf(n, w, work.From(inde), out info);
            } else
            {

                // 'I' computes the eigenvectors of the tridiagonal matrix itself into the n-by-n
                // work block.
                ManagedLapack<A>.Dstedc('I', n, w, work.From(inde), work.AsArray2DFrom(indwrk, n), work.From(indwk2), llwrk2, iwork, liwork, out info);

                // Backtransform eigenvectors to the original matrix

                ManagedLapack<A>.Dormtr(
                    MatrixOperationSide.Left,
                    uplo,
                    TransposeOperation.None,
                    n,
                    n,
                    a,
                    work.From(indtau),
                    work.AsArray2DFrom(indwrk, n),
                    work.From(indwk2),
                    llwrk2,
                    out iinfo
                    );
                // Multiplying by Q left the eigenvectors in the work block, so they are copied
                // back over a.
                ManagedLapack<A>.Dlacpy(
                    MatrixTriangle.Full,
                    n,
                    n,
                    work.AsArray2DFrom(indwrk, n),
                    a
                    );
                
            }

            // IF matrix was scaled, then rescale eigenvalues appropriately
            if (iscale == 1) {
                // Undo the scaling. The eigenvalues of sigma*A are sigma times those of A.
                CoreImplementations<A>.LinearAlgebra.MultiplyInPlace(n, Operations<A>.Divide(one, sigma), w);
            }

            work[0] = Operations<A>.FromInt32(lopt);
            iwork[0] = liopt;
        }

        /// <summary>
        /// Unblocked Bunch-Kaufman factorization A = U*D*U**T or L*D*L**T, with 1-by-1 and 2-by-2
        /// pivot blocks. info &gt; 0 gives the 1-based first column found zero or undefined. The
        /// factorization still completes in that case.
        /// </summary>
        public static void Dsytf2(
            MatrixTriangle uplo,
            int n,
            Array2D<A> a,
            Array1D<int> ipiv,
            out int info
            )
        {
            info = 0;
            // Reference numeric types
            var la = CoreImplementations<A>.LinearAlgebra;

            // Constants
            var ZERO = Operations<A>.Zero;
            var ONE = Operations<A>.One;
            var EIGHT = Operations<A>.FromInt32(8);
            var SEVTEN = Operations<A>.FromInt32(17);

            // Local scalars
            var upper = false;
            var i = 0;
            var imax = 0;
            var j = 0;
            var jmax = 0;
            var k = 0;
            var kk = 0;
            var kp = 0;
            var kstep = 0;
            var absakk = Operations<A>.Zero;
            var alpha = Operations<A>.Zero;
            var colmax = Operations<A>.Zero;
            var d11 = Operations<A>.Zero;
            var d12 = Operations<A>.Zero;
            var d21 = Operations<A>.Zero;
            var d22 = Operations<A>.Zero;
            var r1 = Operations<A>.Zero;
            var rowmax = Operations<A>.Zero;
            var t = Operations<A>.Zero;
            var wk = Operations<A>.Zero;
            var wkm1 = Operations<A>.Zero;
            var wkp1 = Operations<A>.Zero;

            int lda = a.LeadingDimension;
            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            if (!upper 
                && uplo != MatrixTriangle.Lower)
            {
                info = -1;
            } else if (n < 0)
            {
                info = -2;
            } else if (lda < Math.Max(1, n))
            {
                info = -4;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DSYTF2", -info);
            } else
            {
                // Initialize ALPHA for use in choosing pivot block size

                alpha = Operations<A>.Divide(Operations<A>.Add(ONE, Operations<A>.Sqrt.Invoke(SEVTEN)), EIGHT);

                // Factorize A as u*d*u**T using the upper triangle of A
                if (upper)
                {
                    k = n - 1;
                    while (true)
                    {
                        // k runs from n-1 down to 0 and drops by one or two per step.
                        if (k + 1 < 1) break;
                        // Determine rows and columns to be interchanged and whether
                        // a 1-by-1 or a 2-by-2 pivot block will be used

                        kstep = 1;
                        absakk = Operations<A>.Abs.Invoke(a[k, k]);

                        //IMAX is the row-index of the largest off-diagonal element in
                        //column K, and COLMAX is its absolute value

                        if (k + 1 > 1)
                        {
                            // Only rows 0..k-1 lie above the diagonal in column k.
                            imax = la.AbsoluteMaxIndex(k, a.Column(k));
                            colmax = Operations<A>.Abs.Invoke(a[imax, k]);
                        } else {
                            colmax = ZERO;
                        }
                        // A zero column, or a diagonal entry for which Disnan(absakk) is true, is
                        // flagged. The step continues with a 1-by-1 pivot and no elimination.
                        if (Operations<A>.EqualTo(Math<A>.Max(absakk, colmax), ZERO) || ManagedLapack<A>.Disnan(absakk))
                        {
                            // Column K is zero or undefined: set INFO and continue
                            if (info == 0)
                            {
                                info = k + 1;
                            }
                            kp = k;
                        } else
                        {

                            if (Operations<A>.GreaterThanOrEqual(absakk, Operations<A>.Multiply(alpha, colmax)))
                            {
                                // no interchange, use 1-by-1 pivot block

                                kp = k;
                            } else
                            {

                                // JMAX is the column-index of the largest off-diagonal
                                // element in row IMAX, and ROWMAX is its absolute value
                                jmax = imax + la.AbsoluteMaxIndex(k - imax, a.RowFrom(imax, imax + 1)) + 1;
                                rowmax = Operations<A>.Abs.Invoke(a[imax, jmax]);
                                if (imax + 1 > 1)
                                {
                                    jmax = la.AbsoluteMaxIndex(imax, a.Column(imax));
                                    rowmax = Math<A>.Max(rowmax, Operations<A>.Abs.Invoke(a[jmax, imax]));
                                }
                                if (Operations<A>.GreaterThanOrEqual(absakk, Operations<A>.Multiply(Operations<A>.Multiply(alpha, colmax), Operations<A>.Divide(colmax, rowmax))))
                                {
                                    // no interchange use 1-by-1 pivot block
                                    kp = k;
                                } else if (Operations<A>.GreaterThanOrEqual(Operations<A>.Abs.Invoke(a[imax, imax]), Operations<A>.Multiply(alpha, rowmax))){
                                    // interchange rows and columns K and IMAX, use 1-by-1 pivot block

                                    kp = imax;
                                } else {
                                    // Neither the 1-by-1 test nor the swap test passed, so a
                                    // 2-by-2 block at rows k-1 and k is used, with row imax moved
                                    // to k-1.
                                    kp = imax;
                                    kstep = 2;
                                }
                            }
                            kk = k - kstep + 1;
                            if (kp != kk)
                            {
                                // Interchange rows and columns KK and KP in the leading
                                // submatrix A(1:k,1:k)
                                la.Swap(kp, a.Column(kk), a.Column(kp));
                                // Because only the upper triangle is stored, the elements strictly
                                // between kp and kk are swapped between part of a column and part
                                // of a row.
                                la.Swap(kk - kp - 1, a.ColumnFrom(kp + 1, kk), a.RowFrom(kp, kp + 1));
                                t = a[kk, kk];
                                a[kk, kk] = a[kp, kp];
                                a[kp, kp] = t;
                                if (kstep == 2)
                                {
                                    t = a[k - 1, k];
                                    a[k - 1, k] = a[kp, k];
                                    a[kp, k] = t;
                                }
                            }
                            if (kstep == 1)
                            {
                                // Perform the 1-by-1 pivot and update the leading
                                // (k-1) by (k-1) submatrix as A := A - U(k) * D(k) * U(k)**T

                                r1 = Operations<A>.Divide(ONE, a[k, k]);
                                la.SymmetricRankUpdate(
                                    uplo,
                                    /*n*/ k, 
                                    /*alpha*/ Operations<A>.Negate(r1),
                                    /* x */ a.Column(k),
                                    /* A */ a
                                    ); 

                                // Store u(k) in column k

                                la.MultiplyInPlace(k, r1, a.Column(k));
                                
                            } else if (k + 1 > 2) {
                                
                                // For a 2-by-2 pivot block D(k), perform a rank-2 update
                                // of A(1:k-2,1:k-2) as
                                //
                                // A := A - ( W(k-1) W(k) )*inv(D(k))*( W(k-1) W(k) )**T
                                //
                                // and store U(k) in columns k-1 and k.

                                d12 = a[k - 1, k];
                                // Dividing by d12 first keeps the 2-by-2 inverse well scaled. The
                                // inverse is t/d12 times [[d11, -1], [-1, d22]], where t =
                                // 1/(d11*d22 - 1).
                                d22 = Operations<A>.Divide(a[k - 1, k - 1], d12);
                                d11 = Operations<A>.Divide(a[k, k], d12);
                                t = Operations<A>.Divide(ONE, Operations<A>.Subtract(Operations<A>.Multiply(d11, d22), ONE));
                                d12 = Operations<A>.Divide(t, d12);
                                j = k - 2;
                                while (j >= 0)
                                {
                                    var column = a.Column(j);
                                    wkm1 = Operations<A>.Multiply(d12, Operations<A>.Subtract(Operations<A>.Multiply(d11, a[j, k - 1]), a[j, k]));
                                    wk = Operations<A>.Multiply(d12, Operations<A>.Subtract(Operations<A>.Multiply(d22, a[j, k]), a[j, k - 1]));
                                    i = j;
                                    while (i >= 0)
                                    {
                                        // Only entries on or above the diagonal of column j are
                                        // updated, matching upper storage.
                                        column[i] = Operations<A>.Subtract(Operations<A>.Subtract(column[i], Operations<A>.Multiply(a[i, k], wk)), Operations<A>.Multiply(a[i, k - 1], wkm1));
                                        i--;
                                    }
                                    a[j, k] = wk;
                                    a[j, k - 1] = wkm1;
                                    j -= 1;
                                }
                            }
                        }

                        if (kstep == 1)
                        {

                            // 1 x 1 Diagonal Block
                            ipiv[k] = kp + 1;
                        } else
                        {

                            // 2 x 2 diagonal block
                            ipiv[k] = -(kp + 1);
                            ipiv[k - 1] = -(kp + 1);
                        }

                        k -= kstep;
                    } 
                } 
                else
                {
                    // Factorize A as L*D*L**T using the lower triangle of A
                    k = 0;
                    while (true)
                    {
                        if (k + 1 > n) break;

                        // Determine rows and columns to be interchanged and whether
                        // a 1-by-1 or a 2-by-2 pivot block will be used
                        kstep = 1;
                        absakk = Operations<A>.Abs.Invoke(a[k, k]);

                        // IMAX is the row index of largest off-diagonal element in
                        // column k
                        if (k + 1 < n)
                        {
                            // Offset by k+1 because the search starts just below the diagonal.
                            imax = k + la.AbsoluteMaxIndex(n - k - 1, a.ColumnFrom(k + 1, k)) + 1;
                            colmax = Operations<A>.Abs.Invoke(a[imax, k]);
                        } else
                        {
                            colmax = ZERO;
                        }
                        if (Operations<A>.EqualTo(Math<A>.Max(absakk, colmax), ZERO) || ManagedLapack<A>.Disnan(absakk))
                        {
                            // Column k is zero or undefined

                            if (info == 0)
                            {
                                info = k + 1;
                            }
                            kp = k;
                        }
                        else
                        {
                            if (Operations<A>.GreaterThanOrEqual(absakk, Operations<A>.Multiply(alpha, colmax)))
                            {

                                // No interchange, use 1-by-1 pivot block
                                kp = k;
                            } else
                            {
                                // JMAX is the column index of the largest off-diagonal 
                                // element in row IMAX, and ROWMAX is its absolute value

                                jmax = k + la.AbsoluteMaxIndex(imax - k, a.RowFrom(imax, k));
                                rowmax = Operations<A>.Abs.Invoke(a[imax, jmax]);
                                if (imax + 1 < n)
                                {
                                    jmax = imax + la.AbsoluteMaxIndex(n - imax - 1, a.ColumnFrom(imax + 1, imax)) + 1;
                                    rowmax = Math<A>.Max(rowmax, Operations<A>.Abs.Invoke(a[jmax, imax]));
                                }
                                if (Operations<A>.GreaterThanOrEqual(absakk, Operations<A>.Multiply(Operations<A>.Multiply(alpha, colmax), Operations<A>.Divide(colmax, rowmax))))
                                {

                                    // no interchange use 1-by-1 pivot block
                                    kp = k;
                                }
                                else if (Operations<A>.GreaterThanOrEqual(Operations<A>.Abs.Invoke(a[imax, imax]), Operations<A>.Multiply(alpha, rowmax)))
                                {

                                    // Interchange rows and columns K and IMAX, use 1-by-1 pivot block
                                    kp = imax;
                                }
                                else
                                {
                                    kp = imax;
                                    kstep = 2;
                                }
                            }
                            kk = k + kstep - 1;
                            if (kp != kk)
                            {

                                // Interchange rows and columns KK and KP in the trailing
                                // submatrix A(k:n,k:n)
                                if (kp + 1 < n)
                                {
                                    // The parts below row kp are swapped only when such rows
                                    // exist.
                                    la.Swap(n - kp - 1, a.ColumnFrom(kp + 1, kk), a.ColumnFrom(kp + 1, kp));
                                }
                                la.Swap(kp - kk - 1, a.ColumnFrom(kk + 1, kk), a.RowFrom(kp, kk + 1));
                                t = a[kk, kk];
                                a[kk, kk] = a[kp, kp];
                                a[kp, kp] = t;
                                if (kstep == 2)
                                {
                                    t = a[k + 1, k];
                                    a[k + 1, k] = a[kp, k];
                                    a[kp, k] = t;
                                }
                            }
                            if(kstep==1)
                            {

                                // Perform the 1-by-1 pivot and update the trailing
                                // (n - k - 1) by (n - k - 1) submatrix, then divide the
                                // remaining elements of column k by the diagonal element.
                                if (k + 1 < n)
                                {
                                    d11 = Operations<A>.Divide(ONE, a[k, k]);

                                    la.SymmetricRankUpdate(uplo, n - k - 1, 
                                        Operations<A>.Negate(d11), 
                                        a.ColumnFrom(k + 1, k), 
                                        a.From(k + 1, k + 1));
                                    la.MultiplyInPlace(n - k - 1, d11, a.ColumnFrom(k + 1, k));
                                }
                            } else if (k + 1 < n - 1)
                            {
                                
                                // For a 2-by-2 pivot block D(k), perform a rank-2 update
                                // of A(k+2:n,k+2:n) as
                                //
                                // A := A - ( W(k) W(k+1) )*inv(D(k))*( W(k) W(k+1) )**T
                                //
                                // and store L(k) in columns k and k+1.


                                d21 = a[k + 1, k];
                                d11 = Operations<A>.Divide(a[k + 1, k + 1], d21);
                                d22 = Operations<A>.Divide(a[k, k], d21);
                                t = Operations<A>.Divide(ONE, Operations<A>.Subtract(Operations<A>.Multiply(d11, d22), ONE));
                                d21 = Operations<A>.Divide(t, d21);
                                j = k + 2;
                                while (j < n)
                                {
                                    var column = a.Column(j);
                                    
                                    wk = Operations<A>.Multiply(d21, Operations<A>.Subtract(Operations<A>.Multiply(d11, a[j, k]), a[j, k + 1]));
                                    wkp1 = Operations<A>.Multiply(d21, Operations<A>.Subtract(Operations<A>.Multiply(d22, a[j, k + 1]), a[j, k]));
                                    i = j;
                                    while (i < n)
                                    {
                                        column[i] = Operations<A>.Subtract(
                                            Operations<A>.Subtract(column[i], Operations<A>.Multiply(a[i, k], wk)), 
                                            Operations<A>.Multiply(a[i, k + 1], wkp1));
                                        i++;
                                    }
                                    a[j, k] = wk;
                                    a[j, k + 1] = wkp1;
                                    j++;
                                }
                            }
                        }
                        if (kstep == 1)
                        {

                            // 1-by-1 diagonal block
                            ipiv[k] = kp + 1;
                        } else
                        {
                            
                            // 2-by-2 diagonal block
                            ipiv[k] = -(kp + 1);
                            // Marks rows k and k+1 as one 2-by-2 block sharing the same
                            // interchange.
                            ipiv[k + 1] = -(kp + 1);
                        }
                        k += kstep;
                    }
                }
            }
        }

        /// <summary>
        /// Blocked Bunch-Kaufman factorization. Panels come from Dlasyf with nb columns, and the rest is
        /// done by the unblocked Dsytf2. It returns info &gt; 0 for the first zero pivot column, counted
        /// across the whole matrix.
        /// </summary>
        public static void Dsytrf(
            MatrixTriangle uplo,
            int n,
            Array2D<A> a,
            Array1D<int> ipiv,
            Array1D<A> work,
            int lwork,
            out int info
            )
        {
            info = 0;
            bool lquery = false;
            bool upper = false;
            int iinfo = 0;
            int iws = 0;
            int i = 0;
            int k = 0;
            int kb = 0;
            int ldwork = 0;
            int lwkopt = 0;
            int nb = 0;
            int nbmin = 0;
            
            int lda = a.LeadingDimension;
            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            lquery = lwork == -1;
            if (!upper && uplo != MatrixTriangle.Lower) {
                info = -1;
            } else if (n < 0) {
                info = -2;
            } else if (lda < Math.Max(1, n)) {
                info = -4;
            } else if (lwork < 1 && !lquery) {
                info = -7;
            }
            if (info == 0)
            {
                nb = ManagedLapack<A>.Ilaenv(1, "DSYTRF", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1);
                lwkopt = n * nb;

                work[0] = Operations<A>.FromInt32(lwkopt);
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DSYTRF", -info);
                return;
            }

            if (lquery)
            {
                return;
            }

            // Determine the block size

            nbmin = 2;

            // IWS is the size of the workspace needed by the blocked code
            ldwork = n;
            if (nb > 1 && nb < n)
            {
                iws = ldwork * nb;
                if (lwork < iws) {
                    // Fit nb to the available workspace. If it falls below nbmin, nb = n below
                    // forces the whole factorization onto the unblocked path.
                    nb = Math.Max(lwork / ldwork, 1);
                    nbmin = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DSYTRF", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1));
                }
            } else 
            {
                iws = 1;
            }
            if (nb < nbmin)
            {
                nb = n;
            }
            if (upper)
            {
                k = n - 1;
                while (true)
                {
                    if (k + 1 < 1) break;
                    if (k + 1 > nb)
                    {

                        // Factorize columns K-KB+1:K of A and use blocked code to
                        // update columns 1: K-KB

                        ManagedLapack<A>.Dlasyf(uplo, k + 1, nb, out kb, a, ipiv, work.AsArray2DFrom(0, ldwork), out iinfo);
                    } else
                    {
                        ManagedLapack<A>.Dsytf2(uplo, k + 1, a, ipiv, out iinfo);
                        kb = k + 1;
                    }
                    if (info == 0 && iinfo > 0)
                    {
                        info = iinfo;
                    }
                    k = k - kb;
                }
            } else
            {
                k = 0;
                while (true)
                {
                    if (k + 1 > n) break;
                    if (k < (n - nb))
                    {
                        // Submatrix calls index ipiv and info locally, so both are shifted to
                        // global positions below.
                        ManagedLapack<A>.Dlasyf(uplo, n - k, nb, out kb, a.From(k, k), ipiv.From(k), work.AsArray2DFrom(0, ldwork), out iinfo);
                    } else
                    {
                        ManagedLapack<A>.Dsytf2(uplo, n - k, a.From(k, k), ipiv.From(k), out iinfo);
                        kb = n - k;
                    }
                    if (info == 0 && iinfo > 0)
                    {
                        // The local column index is offset by k to give a position in the full
                        // matrix.
                        info = iinfo + k;
                    }

                    // Adjust IPIV
                    i = k;
                    while (i < k + kb)
                    {
                        if (ipiv[i] > 0)
                        {
                            // Shifting keeps the sign, so 2-by-2 markers stay negative.
                            ipiv[i] += k;
                        } else
                        {
                            ipiv[i] -= k;
                        }
                        i++;
                    }

                    k += kb;
                }
            }

            // Reports the optimal size n*nb computed before nb was adjusted.
            work[0] = Operations<A>.FromInt32(lwkopt);
        }
    }
}
