/*
 * Overwrites d with the singular values of the bidiagonal matrix whose diagonal is d and whose
 * off-diagonal is e, and optionally updates vt, u and c with the same plane rotations. After the
 * arguments are checked, a request with no vectors goes to Dlasq1 first. Otherwise a lower matrix
 * is rotated to upper form, a tolerance and threshold are set, and a loop repeatedly finds an
 * unconverged diagonal block and either solves it directly (2 by 2) or chases a bulge through it.
 * Each chase records its rotations in four consecutive segments of work, and Dlasr then applies
 * them to the vector arrays. Finally, negative values are flipped and values are sorted, with the
 * matching vectors moved along.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class LinearAlgebra<T>
    {
        // Computes the singular values and, optionally, the singular vectors
        // of a real upper or lower bidiagonal matrix using implicit zero-shift
        // or shifted QR iterations. Lower bidiagonal input is first rotated
        // to upper bidiagonal form.
        public static void DBDSQR(
            MatrixTriangle uplo, int n, int ncvt, int nru, int ncc,
            Array1D<T> d, Array1D<T> e, Array2D<T> vt, Array2D<T> u, Array2D<T> c,
            Array1D<T> work, out int info)
        {
            info = 0;
            // Supplies the Rotate, MultiplyInPlace and Swap helpers used on rows of vt and c and
            // on columns of u.
            LinearAlgebraOperations<T> ops = CoreImplementations<T>.LinearAlgebra;
            T ZERO = Operations<T>.Zero, ONE = Operations<T>.One, NEGONE = Operations<T>.Negate(Operations<T>.One);

            // Constants for the tolerance formula and the shift test: 0.01, 10, 100, and the
            // exponent -1/8 applied to eps.
            T HNDRTH = Operations<T>.FromDouble(0.01D), TEN = Operations<T>.FromInt32(10), HNDRD = Operations<T>.FromInt32(100);
            T MEIGTH = Operations<T>.Negate(Operations<T>.FromDouble(0.125D));

            T abse = ZERO;
            T abss = ZERO;
            T cosl = ZERO;
            T cosr = ZERO;
            T cs = ZERO;
            T eps = ZERO;
            T f = ZERO;
            T g = ZERO;
            T h = ZERO;
            T mu = ZERO;
            T oldcs = ZERO;
            T oldsn = ZERO;
            T r = ZERO;
            T shift = ZERO;
            T sigmn = ZERO;
            T sigmx = ZERO;
            T sinl = ZERO;
            T sinr = ZERO;
            T sll = ZERO;
            T smax = ZERO;
            T smin = ZERO;
            T sminl = ZERO;
            T sminoa = ZERO;
            T sn = ZERO;
            T thresh = ZERO;
            T tol = ZERO;
            T unfl = ZERO;

            int i = 0;
            int idir = 0;
            int isub = 0;
            int iter = 0;
            int j = 0;
            int ll = 0;
            int lll = 0;
            int m = 0;
            int maxit = 0;
            int nm1 = 0;
            int nm12 = 0;
            int nm13 = 0;
            int oldll = 0;
            int oldm = 0;

            // Leading dimensions come from the arrays themselves and are checked against n, nru
            // and the requested vector counts below.
            int ldvt = vt.LeadingDimension;
            int ldu = u.LeadingDimension;
            int ldc = c.LeadingDimension;

            // Test the input parameters.
            bool lower = uplo == MatrixTriangle.Lower;
            // Each failed check gives its own negative code, and only the first failing check is
            // recorded.
            if (uplo != MatrixTriangle.Upper && !lower)
                info = -1;
            else if (n < 0)
                info = -2;
            else if (ncvt < 0)
                info = -3;
            else if (nru < 0)
                info = -4;
            else if (ncc < 0)
                info = -5;
            else if ((ncvt == 0 && ldvt < 1) || (ncvt > 0 && ldvt < System.Math.Max(1, n)))
                info = -9;
            else if (ldu < System.Math.Max(1, nru))
                info = -11;
            else if ((ncc == 0 && ldc < 1) || (ncc > 0 && ldc < System.Math.Max(1, n)))
                info = -13;

            // ReportError receives the positive code, and the method returns with info still
            // negative and every array untouched.
            if (info != 0)
            {
                ManagedLapack.ReportError("DBDSQR", -info);
                return;
            }
            // When n is 1 the whole block below is skipped, and only the sign fix at the end runs,
            // because the sort loop has no passes.
            if (n == 0)
                return;

            if (n != 1)
            {
                // Without singular vectors, the qd algorithm is used.
                if (ncvt <= 0 && nru <= 0 && ncc <= 0)
                {
                    // Dlasq1 computes only values. Any info other than 2 ends the call here. On 2
                    // the code clears info and falls through to the QR iteration.
                    Dlasq1(n, d, e, work, out info);
                    if (info != 2)
                        return;
                    info = 0;
                }

                // nm1, nm12 and nm13 are the offsets of four work segments, each n-1 long, so work
                // must hold at least 4(n-1) entries once vectors are involved.
                nm1 = n - 1;
                nm12 = nm1 + nm1;
                nm13 = nm12 + nm1;
                idir = 0;

                // eps sets the relative tolerance and unfl is the safe minimum that gives the
                // threshold its floor.
                eps = Dlamch("Epsilon");
                unfl = Dlamch("Safe minimum");

                // Rotate a lower bidiagonal matrix to upper bidiagonal form.
                if (lower)
                {
                    // Each step zeroes the subdiagonal entry e[i] with a rotation from the left.
                    // This creates the new superdiagonal e[i] = sn*d[i+1] and scales d[i+1] by cs.
                    for (i = 0; i <= n - 2; i++)
                    {
                        // r replaces d[i]. The cosine and sine are saved in the first two work
                        // segments for Dlasr below.
                        Dlartg(d[i], e[i], out cs, out sn, out r);
                        d[i] = r;
                        e[i] = Operations<T>.Multiply(sn, d[i + 1]);
                        d[i + 1] = Operations<T>.Multiply(cs, d[i + 1]);
                        work[i] = cs;
                        work[nm1 + i] = sn;
                    }
                    // Left rotations of B are undone by applying them to u from the right and to c
                    // from the left. vt is untouched because no column operations were done.
                    if (nru > 0)
                        Dlasr(MatrixOperationSide.Right, 'V', 'F', nru, n, work.From(0), work.From(n - 1), u);
                    if (ncc > 0)
                        Dlasr(MatrixOperationSide.Left, 'V', 'F', n, ncc, work.From(0), work.From(n - 1), c);
                }

                // Relative accuracy tolerance.
                tol = Operations<T>.Multiply(Math<T>.Max(TEN, Math<T>.Min(HNDRD, Operations<T>.Pow(eps, MEIGTH))), eps);

                // Largest absolute element of the bidiagonal matrix.
                smax = ZERO;
                // smax is the largest magnitude among all entries and scales the absolute
                // threshold and the zero-shift test.
                for (i = 0; i < n; i++)
                    smax = Math<T>.Max(smax, Operations<T>.Abs(d[i]));
                for (i = 0; i <= n - 2; i++)
                    smax = Math<T>.Max(smax, Operations<T>.Abs(e[i]));

                sminl = ZERO;
                // tol is positive here: it is eps times eps^(-1/8) clamped to [10, 100]. For
                // example, eps = 2.2e-16 gives a factor of about 90.5 and a tol of about 2.0e-14.
                if (Operations<T>.GreaterThanOrEqual(tol, ZERO))
                {
                    // Relative accuracy: estimate the smallest singular value.
                    sminoa = Operations<T>.Abs(d[0]);
                    if (!Operations<T>.EqualTo(sminoa, ZERO))
                    {
                        mu = sminoa;
                        // The recurrence mu = |d[i]|*mu/(mu+|e[i-1]|) gives a lower-bound style
                        // estimate of the smallest singular value. For d = [2, 3] and e = [1], mu
                        // goes 2 then 3*2/3 = 2, so sminoa is 2.
                        for (i = 1; i < n; i++)
                        {
                            mu = Operations<T>.Multiply(Operations<T>.Abs(d[i]),
                                Operations<T>.Divide(mu, Operations<T>.Add(mu, Operations<T>.Abs(e[i - 1]))));
                            sminoa = Math<T>.Min(sminoa, mu);
                            // Once the estimate reaches zero it cannot grow, so the scan stops
                            // early.
                            if (Operations<T>.EqualTo(sminoa, ZERO))
                                break;
                        }
                    }
                    // Dividing by sqrt(n) makes the estimate more conservative. In the example,
                    // 2/sqrt(2) gives about 1.414. The floor 6n²·unfl keeps thresh above underflow
                    // level.
                    sminoa = Operations<T>.Divide(sminoa, Operations<T>.Sqrt(Operations<T>.FromInt32(n)));
                    thresh = Math<T>.Max(Operations<T>.Multiply(tol, sminoa),
                        Operations<T>.Multiply(Operations<T>.FromInt32(6 * n * n), unfl));
                }
                else
                {
                    // Absolute accuracy.
                    thresh = Math<T>.Max(Operations<T>.Multiply(Operations<T>.Abs(tol), smax),
                        Operations<T>.Multiply(Operations<T>.FromInt32(6 * n * n), unfl));
                }

                // The iteration budget is counted in inner rotation steps rather than sweeps. For
                // n = 4 it is 96.
                maxit = 6 * n * n;
                iter = 0;
                // oldll and oldm record the last processed block, one past its zero-based bounds.
                // Starting at -1 forces a direction choice on the first pass.
                oldll = -1;
                oldm = -1;
                m = n - 1;

                // Main loop: m is the index of the last element of the
                // unconverged part of the matrix.
                while (m >= 1)
                {
                    // On exhausting the budget, info becomes the number of nonzero off-diagonal
                    // entries. The method returns before the sign and sort steps, leaving d
                    // unsorted.
                    if (iter > maxit)
                    {
                        // No convergence: count the nonzero off-diagonal elements.
                        info = 0;
                        for (i = 0; i <= n - 2; i++)
                        {
                            if (Operations<T>.NotEqualTo(e[i], ZERO))
                                info = info + 1;
                        }
                        return;
                    }

                    // Find the diagonal block to work on.
                    if (Operations<T>.LessThan(tol, ZERO) && Operations<T>.LessThanOrEqual(Operations<T>.Abs(d[m]), thresh))
                        d[m] = ZERO;
                    // smax and smin are rebuilt for the current block only. The walk below moves
                    // upward from row m.
                    smax = Operations<T>.Abs(d[m]);
                    smin = smax;
                    bool split = false;
                    for (lll = 0; lll < m; lll++)
                    {
                        // ll runs from m-1 down to 0. The first off-diagonal at or below thresh
                        // marks the top of the block.
                        ll = m - lll - 1;
                        abss = Operations<T>.Abs(d[ll]);
                        abse = Operations<T>.Abs(e[ll]);
                        if (Operations<T>.LessThan(tol, ZERO) && Operations<T>.LessThanOrEqual(abss, thresh))
                            d[ll] = ZERO;
                        // A negligible e[ll] splits the matrix, so rows above ll no longer
                        // interact with the block ending at m.
                        if (Operations<T>.LessThanOrEqual(abse, thresh))
                        {
                            split = true;
                            break;
                        }
                        smin = Math<T>.Min(smin, abss);
                        smax = Math<T>.Max(smax, Math<T>.Max(abss, abse));
                    }
                    if (split)
                    {
                        e[ll] = ZERO;
                        // A split right above m isolates d[m] as a converged value, so m shrinks
                        // by one and the search restarts.
                        if (ll + 1 == m)
                        {
                            // Bottom singular value has converged.
                            m--;
                            continue;
                        }
                    }
                    else
                    {
                        // With no split, the block reaches the top. Setting -1 here makes the
                        // shared increment below give 0.
                        ll = -1;
                    }
                    // ll now points at the first row of the block, either just below the split or
                    // at row 0.
                    ll++;

                    // A 2 by 2 block is solved exactly by Dlasv2, which returns the larger and
                    // smaller singular values and the right and left rotations that diagonalize
                    // it.
                    if (ll + 1 == m)
                    {
                        // 2 by 2 block: handle separately.
                        Dlasv2(d[m - 1], e[m - 1], d[m], out sigmn, out sigmx, out sinr, out cosr, out sinl, out cosl);
                        d[m - 1] = sigmx;
                        e[m - 1] = ZERO;
                        d[m] = sigmn;
                        // The right rotation acts on rows m-1 and m of vt, and the left rotation
                        // acts on columns of u and rows of c, keeping the vectors consistent with
                        // the new d.
                        if (ncvt > 0)
                            ops.Rotate(ncvt, vt.Row(m - 1), vt.Row(m), cosr, sinr);
                        if (nru > 0)
                            ops.Rotate(nru, (ArraySlice<T>)u.Column(m - 1), (ArraySlice<T>)u.Column(m), cosl, sinl);
                        if (ncc > 0)
                            ops.Rotate(ncc, c.Row(m - 1), c.Row(m), cosl, sinl);
                        // Both values of the 2 by 2 block are final, so m drops by two.
                        m -= 2;
                        continue;
                    }

                    // On a new submatrix, choose the shift direction.
                    if (ll + 1 > oldm || m + 1 < oldll)
                    {
                        // A block that does not overlap the previous one gets a new direction. The
                        // chase starts from the larger end: idir 1 goes top to bottom when |d[ll]|
                        // is at least |d[m]|, and idir 2 goes the other way.
                        if (Operations<T>.GreaterThanOrEqual(Operations<T>.Abs(d[ll]), Operations<T>.Abs(d[m])))
                            idir = 1;
                        else
                            idir = 2;
                    }

                    // Apply the convergence tests.
                    bool deflated = false;
                    if (idir == 1)
                    {
                        // The off-diagonal at the far end of the chase is tested against tol times
                        // its diagonal neighbour. When it is small enough it is zeroed, and
                        // continue lets the block search deflate it.
                        if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[m - 1]),
                                Operations<T>.Multiply(Operations<T>.Abs(tol), Operations<T>.Abs(d[m])))
                            || (Operations<T>.LessThan(tol, ZERO) && Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[m - 1]), thresh)))
                        {
                            e[m - 1] = ZERO;
                            // The next pass finds the zero, splits there and lowers m.
                            continue;
                        }
                        if (Operations<T>.GreaterThanOrEqual(tol, ZERO))
                        {
                            // The same recurrence as the initial estimate runs down the block. Any
                            // e[lll] below tol times the running mu is zeroed as a split, and
                            // sminl keeps the smallest mu for the shift decision.
                            mu = Operations<T>.Abs(d[ll]);
                            sminl = mu;
                            for (lll = ll; lll < m; lll++)
                            {
                                if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[lll]), Operations<T>.Multiply(tol, mu)))
                                {
                                    e[lll] = ZERO;
                                    deflated = true;
                                    break;
                                }
                                mu = Operations<T>.Multiply(Operations<T>.Abs(d[lll + 1]),
                                    Operations<T>.Divide(mu, Operations<T>.Add(mu, Operations<T>.Abs(e[lll]))));
                                sminl = Math<T>.Min(sminl, mu);
                            }
                        }
                    }
                    else
                    {
                        // Mirror of the idir 1 test: here the top off-diagonal e[ll] is checked
                        // against |d[ll]|, because the chase will end at the top.
                        if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[ll]),
                                Operations<T>.Multiply(Operations<T>.Abs(tol), Operations<T>.Abs(d[ll])))
                            || (Operations<T>.LessThan(tol, ZERO) && Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[ll]), thresh)))
                        {
                            e[ll] = ZERO;
                            continue;
                        }
                        if (Operations<T>.GreaterThanOrEqual(tol, ZERO))
                        {
                            mu = Operations<T>.Abs(d[m]);
                            sminl = mu;
                            // The recurrence now runs upward from d[m], using d[lll] as the next
                            // diagonal entry.
                            for (lll = m - 1; lll >= ll; lll--)
                            {
                                if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[lll]), Operations<T>.Multiply(tol, mu)))
                                {
                                    e[lll] = ZERO;
                                    deflated = true;
                                    break;
                                }
                                mu = Operations<T>.Multiply(Operations<T>.Abs(d[lll]),
                                    Operations<T>.Divide(mu, Operations<T>.Add(mu, Operations<T>.Abs(e[lll]))));
                                sminl = Math<T>.Min(sminl, mu);
                            }
                        }
                    }
                    // A split found inside the block sends control back to the block search
                    // instead of doing a sweep.
                    if (deflated)
                        continue;

                    // Remembering the block lets the next pass keep the same direction while it
                    // works on an overlapping submatrix.
                    oldll = ll + 1;
                    oldm = m + 1;

                    // Compute the shift.
                    if (Operations<T>.GreaterThanOrEqual(tol, ZERO)
                        && Operations<T>.LessThanOrEqual(
                            Operations<T>.Multiply(Operations<T>.Multiply(Operations<T>.FromInt32(n), tol), Operations<T>.Divide(sminl, smax)),
                            Math<T>.Max(eps, Operations<T>.Multiply(HNDRTH, tol))))
                    {
                        // A zero shift is chosen when n·tol·sminl/smax is no more than max(eps,
                        // 0.01·tol), which means the smallest value is tiny relative to the
                        // largest. The zero-shift sweep then keeps high relative accuracy.
                        shift = ZERO;
                    }
                    else
                    {
                        // The shift is the smaller singular value from Dlas2 of the 2 by 2 corner
                        // at the end where the chase finishes. sll is the diagonal magnitude at
                        // the starting end.
                        if (idir == 1)
                        {
                            sll = Operations<T>.Abs(d[ll]);
                            Dlas2(d[m - 1], e[m - 1], d[m], out shift, out r);
                        }
                        else
                        {
                            sll = Operations<T>.Abs(d[m]);
                            Dlas2(d[ll], e[ll], d[ll + 1], out shift, out r);
                        }
                        if (Operations<T>.GreaterThan(sll, ZERO))
                        {
                            // If (shift/sll)² is below eps, the shift would not change the first
                            // rotation noticeably, so the zero-shift path is used instead.
                            if (Operations<T>.LessThan(Math<T>.Pow(Operations<T>.Divide(shift, sll), 2), eps))
                                shift = ZERO;
                        }
                    }

                    // The budget is charged one unit per rotation step. For example, a block from
                    // ll = 2 to m = 5 costs 3.
                    iter = iter + m - ll;

                    if (Operations<T>.EqualTo(shift, ZERO))
                    {
                        if (idir == 1)
                        {
                            // Zero shift chase from top to bottom.
                            cs = ONE;
                            oldcs = ONE;
                            for (i = ll; i < m; i++)
                            {
                                // Each step pairs a right rotation (cs, sn) with a left rotation
                                // (oldcs, oldsn) carried from the previous step. The products with
                                // the previous cosine move the bulge down without forming it
                                // explicitly.
                                Dlartg(Operations<T>.Multiply(d[i], cs), e[i], out cs, out sn, out r);
                                if (i > ll)
                                    e[i - 1] = Operations<T>.Multiply(oldsn, r);
                                // C# cannot pass an indexer as an out argument, so the result goes
                                // straight into the backing storage at d's index for i.
                                Dlartg(Operations<T>.Multiply(oldcs, r), Operations<T>.Multiply(d[i + 1], sn),
                                    out oldcs, out oldsn, out d.Values[d.GetIndex(i)]);
                                // Offsets 0 and nm1 hold the right rotations for vt. Offsets nm12
                                // and nm13 hold the left rotations for u and c, one entry per step
                                // relative to ll.
                                work[i - ll] = cs;
                                work[i - ll + nm1] = sn;
                                work[i - ll + nm12] = oldcs;
                                work[i - ll + nm13] = oldsn;
                            }
                            // The last diagonal entry takes both final cosines, and the last
                            // off-diagonal picks up the leftover left sine.
                            h = Operations<T>.Multiply(d[m], cs);
                            d[m] = Operations<T>.Multiply(h, oldcs);
                            e[m - 1] = Operations<T>.Multiply(h, oldsn);

                            // Dlasr with 'V' and 'F' applies rotation k to adjacent rows or
                            // columns k and k+1 in increasing order, over the m-ll+1 rows starting
                            // at ll.
                            if (ncvt > 0)
                                Dlasr(MatrixOperationSide.Left, 'V', 'F', m - ll + 1, ncvt, work.From(0), work.From(n - 1), vt.From(ll, 0));
                            if (nru > 0)
                                Dlasr(MatrixOperationSide.Right, 'V', 'F', nru, m - ll + 1, work.From(nm12), work.From(nm13), u.From(0, ll));
                            if (ncc > 0)
                                Dlasr(MatrixOperationSide.Left, 'V', 'F', m - ll + 1, ncc, work.From(nm12), work.From(nm13), c.From(ll, 0));

                            // The sweep tends to shrink e[m-1] first, so it is checked against
                            // thresh right away.
                            if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[m - 1]), thresh))
                                e[m - 1] = ZERO;
                        }
                        else
                        {
                            // Zero shift chase from bottom to top.
                            cs = ONE;
                            oldcs = ONE;
                            // The mirrored sweep walks i from m down to ll+1 and uses e[i-1] as
                            // the entry coupling rows i-1 and i.
                            for (i = m; i >= ll + 1; i--)
                            {
                                Dlartg(Operations<T>.Multiply(d[i], cs), e[i - 1], out cs, out sn, out r);
                                if (i < m)
                                    e[i] = Operations<T>.Multiply(oldsn, r);
                                Dlartg(Operations<T>.Multiply(oldcs, r), Operations<T>.Multiply(d[i - 1], sn),
                                    out oldcs, out oldsn, out d.Values[d.GetIndex(i)]);
                                // Sines are stored negated because Dlasr applies them in backward
                                // order 'B' to the pair (i-1, i). The left and right segments also
                                // swap roles, with nm12 and nm13 feeding vt.
                                work[i - ll - 1] = cs;
                                work[i - ll + nm1 - 1] = Operations<T>.Negate(sn);
                                work[i - ll + nm12 - 1] = oldcs;
                                work[i - ll + nm13 - 1] = Operations<T>.Negate(oldsn);
                            }
                            // The first row of the block now holds the finished diagonal entry and
                            // the leftover off-diagonal.
                            h = Operations<T>.Multiply(d[ll], cs);
                            d[ll] = Operations<T>.Multiply(h, oldcs);
                            e[ll] = Operations<T>.Multiply(h, oldsn);

                            if (ncvt > 0)
                                Dlasr(MatrixOperationSide.Left, 'V', 'B', m - ll + 1, ncvt, work.From(nm12), work.From(nm13), vt.From(ll, 0));
                            if (nru > 0)
                                Dlasr(MatrixOperationSide.Right, 'V', 'B', nru, m - ll + 1, work.From(0), work.From(n - 1), u.From(0, ll));
                            if (ncc > 0)
                                Dlasr(MatrixOperationSide.Left, 'V', 'B', m - ll + 1, ncc, work.From(0), work.From(n - 1), c.From(ll, 0));

                            // With a bottom-to-top chase, e[ll] is the entry expected to become
                            // negligible.
                            if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[ll]), thresh))
                                e[ll] = ZERO;
                        }
                    }
                    else if (idir == 1)
                    {
                        // Shifted chase from top to bottom.
                        f = Operations<T>.Multiply(Operations<T>.Subtract(Operations<T>.Abs(d[ll]), shift),
                            Operations<T>.Add(Fortran.Sign(ONE, d[ll]), Operations<T>.Divide(shift, d[ll])));
                        // The f just computed equals (d[ll]² - shift²)/d[ll]. For d[ll] = 4 and
                        // shift = 1 it is (4-1)·(1+0.25) = 3.75 = 15/4, the first entry of the
                        // shifted product matrix scaled back by d[ll].
                        g = e[ll];
                        // Each step applies a right rotation that creates a bulge g below the
                        // diagonal and then a left rotation that removes it, pushing a new bulge
                        // one column along.
                        for (i = ll; i < m; i++)
                        {
                            Dlartg(f, g, out cosr, out sinr, out r);
                            if (i > ll)
                                e[i - 1] = r;
                            // f and e[i] are the rotated pair from row i. g collects the fill-in
                            // from d[i+1] for the left rotation.
                            f = Operations<T>.Add(Operations<T>.Multiply(cosr, d[i]), Operations<T>.Multiply(sinr, e[i]));
                            e[i] = Operations<T>.Subtract(Operations<T>.Multiply(cosr, e[i]), Operations<T>.Multiply(sinr, d[i]));
                            g = Operations<T>.Multiply(sinr, d[i + 1]);
                            d[i + 1] = Operations<T>.Multiply(cosr, d[i + 1]);
                            Dlartg(f, g, out cosl, out sinl, out r);
                            d[i] = r;
                            f = Operations<T>.Add(Operations<T>.Multiply(cosl, e[i]), Operations<T>.Multiply(sinl, d[i + 1]));
                            d[i + 1] = Operations<T>.Subtract(Operations<T>.Multiply(cosl, d[i + 1]), Operations<T>.Multiply(sinl, e[i]));
                            // On the last step there is no e[i+1], so no new bulge is formed and
                            // the chase ends.
                            if (i + 1 < m)
                            {
                                g = Operations<T>.Multiply(sinl, e[i + 1]);
                                e[i + 1] = Operations<T>.Multiply(cosl, e[i + 1]);
                            }
                            work[i - ll] = cosr;
                            work[i - ll + nm1] = sinr;
                            work[i - ll + nm12] = cosl;
                            work[i - ll + nm13] = sinl;
                        }
                        // The final f is the last off-diagonal entry left after the bulge leaves
                        // the block.
                        e[m - 1] = f;

                        // Right rotations go to vt and left rotations to u and c, matching the
                        // storage order of the four work segments.
                        if (ncvt > 0)
                            Dlasr(MatrixOperationSide.Left, 'V', 'F', m - ll + 1, ncvt, work.From(0), work.From(n - 1), vt.From(ll, 0));
                        if (nru > 0)
                            Dlasr(MatrixOperationSide.Right, 'V', 'F', nru, m - ll + 1, work.From(nm12), work.From(nm13), u.From(0, ll));
                        if (ncc > 0)
                            Dlasr(MatrixOperationSide.Left, 'V', 'F', m - ll + 1, ncc, work.From(nm12), work.From(nm13), c.From(ll, 0));

                        if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[m - 1]), thresh))
                            e[m - 1] = ZERO;
                    }
                    else
                    {
                        // Shifted chase from bottom to top.
                        f = Operations<T>.Multiply(Operations<T>.Subtract(Operations<T>.Abs(d[m]), shift),
                            Operations<T>.Add(Fortran.Sign(ONE, d[m]), Operations<T>.Divide(shift, d[m])));
                        // The mirrored chase starts from (d[m]² - shift²)/d[m], built the same way
                        // as the top-to-bottom version, with e[m-1] as the first partner.
                        g = e[m - 1];
                        for (i = m; i >= ll + 1; i--)
                        {
                            Dlartg(f, g, out cosr, out sinr, out r);
                            if (i < m)
                                e[i] = r;
                            f = Operations<T>.Add(Operations<T>.Multiply(cosr, d[i]), Operations<T>.Multiply(sinr, e[i - 1]));
                            e[i - 1] = Operations<T>.Subtract(Operations<T>.Multiply(cosr, e[i - 1]), Operations<T>.Multiply(sinr, d[i]));
                            g = Operations<T>.Multiply(sinr, d[i - 1]);
                            d[i - 1] = Operations<T>.Multiply(cosr, d[i - 1]);
                            Dlartg(f, g, out cosl, out sinl, out r);
                            d[i] = r;
                            f = Operations<T>.Add(Operations<T>.Multiply(cosl, e[i - 1]), Operations<T>.Multiply(sinl, d[i - 1]));
                            d[i - 1] = Operations<T>.Subtract(Operations<T>.Multiply(cosl, d[i - 1]), Operations<T>.Multiply(sinl, e[i - 1]));
                            // A new bulge from e[i-2] exists only while a row above the current
                            // pair remains in the block, that is, while i > ll+1.
                            if (i + 1 > ll + 2)
                            {
                                g = Operations<T>.Multiply(sinl, e[i - 2]);
                                e[i - 2] = Operations<T>.Multiply(cosl, e[i - 2]);
                            }
                            work[i - ll - 1] = cosr;
                            work[i - ll + nm1 - 1] = Operations<T>.Negate(sinr);
                            work[i - ll + nm12 - 1] = cosl;
                            work[i - ll + nm13 - 1] = Operations<T>.Negate(sinl);
                        }
                        // The last off-diagonal of this sweep sits at the top of the block.
                        e[ll] = f;

                        if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(e[ll]), thresh))
                            e[ll] = ZERO;

                        // Backward application with negated sines matches the order the rotations
                        // were produced in. The left rotations at nm12 and nm13 update vt here.
                        if (ncvt > 0)
                            Dlasr(MatrixOperationSide.Left, 'V', 'B', m - ll + 1, ncvt, work.From(nm12), work.From(nm13), vt.From(ll, 0));
                        if (nru > 0)
                            Dlasr(MatrixOperationSide.Right, 'V', 'B', nru, m - ll + 1, work.From(0), work.From(n - 1), u.From(0, ll));
                        if (ncc > 0)
                            Dlasr(MatrixOperationSide.Left, 'V', 'B', m - ll + 1, ncc, work.From(0), work.From(n - 1), c.From(ll, 0));
                    }
                }
            }

            // Make the singular values positive.
            for (i = 0; i < n; i++)
            {
                // Negating d[i] together with row i of vt leaves U·diag(d)·VT unchanged, so u and
                // c need no change.
                if (Operations<T>.LessThan(d[i], ZERO))
                {
                    d[i] = Operations<T>.Negate(d[i]);
                    if (ncvt > 0)
                        ops.MultiplyInPlace(ncvt, NEGONE, vt.Row(i));
                }
            }

            // Sort the singular values into decreasing order.
            for (i = 0; i <= n - 2; i++)
            {
                // Selection sort: each pass finds the smallest of the first n-i values and moves
                // it to position n-i-1. With <=, the last of several equal minima is chosen.
                isub = 0;
                smin = d[0];
                // For d = [1, 3, 2], the first pass moves 1 to the end, giving [2, 3, 1]. The
                // second pass swaps 2 into position 1, giving [3, 2, 1].
                for (j = 1; j < n - i; j++)
                {
                    if (Operations<T>.LessThanOrEqual(d[j], smin))
                    {
                        isub = j;
                        smin = d[j];
                    }
                }
                // When the minimum is already in place no swap is made. Otherwise the vt rows, u
                // columns and c rows for both positions are exchanged to keep them paired with
                // their values.
                if (isub + 1 != n - i)
                {
                    d[isub] = d[n - i - 1];
                    d[n - i - 1] = smin;
                    if (ncvt > 0)
                        ops.Swap(ncvt, vt.Row(isub), vt.Row(n - i - 1));
                    if (nru > 0)
                        ops.Swap(nru, (ArraySlice<T>)u.Column(isub), (ArraySlice<T>)u.Column(n - i - 1));
                    if (ncc > 0)
                        ops.Swap(ncc, c.Row(isub), c.Row(n - i - 1));
                }
            }
        }
    }
}
