/*
 * Carries out two steps of the generalized eigenvalue problem for a real matrix pair (A,B), for
 * any numeric type A, using Operations<A> for arithmetic and the shared LinearAlgebraOperations<A>
 * kernels for vector work. Dggbal swaps rows and columns of both matrices to split off eigenvalues
 * that need no further work, and returns the block that is still coupled as the 1-based range
 * ilo..ihi. It can then scale that block by powers of ten, found by a conjugate-gradient solve on
 * logarithms of entry magnitudes. Dgghrd takes an ilo..ihi range and applies Givens rotations that
 * make A upper Hessenberg while keeping B upper triangular, and can gather those rotations into Q
 * and Z. Both methods report a bad argument by setting info to a negative code and calling
 * ReportError before returning.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using LINF = Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        ///  Balances a pair of general matrices (A,B).  This
        ///  involves, first, permuting A and B by similarity transformations to
        ///  isolate eigenvalues in the first 1 to ILO-1 and last IHI+1 to N
        ///  elements on the diagonal; and second, applying a diagonal similarity
        ///  transformation to rows and columns ILO to IHI to make the rows
        ///  and columns as close in norm as possible. Both steps are optional.
        ///  
        ///  Balancing may reduce the 1-norm of the matrices, and improve the
        ///  accuracy of the computed eigenvalues and/or eigenvectors in the
        ///  generalized eigenvalue problem A*x = lambda*B*x.
        /// </summary>
        public static void Dggbal(char job, int n,
                            Array2D<A> a, Array2D<A> b, out int ilo, out int ihi,
                            Array1D<A> lscale, Array1D<A> rscale, Array1D<A> work, out int info)
        {
            // Outputs are assigned first so they are defined on every early return, including the
            // argument-error path.
            ilo = 0;
            ihi = 0;
            info = 0;

            LinearAlgebraOperations<A> ops = CoreImplementations<A>.LinearAlgebra;

            A Zero = Operations<A>.Zero;
            A Half = Operations<A>.FromDouble(0.5);
            A One = Operations<A>.One;
            A Three = Operations<A>.FromInt32(3);
            A Ten = Operations<A>.FromInt32(10);

            int i = 0, icab = 0, iter = 0, ir = 0, irab = 0, j = 0,
                jc = 0, k = 0, kount = 0, l = 0, lcab = 0, lm1 = 0,
                lrab = 0, lsfmax = 0, lsfmin = 0, m = 0, nr = 0, nrp2 = 0;

            A alpha = Zero, basl = Zero, beta = Zero, cab = Zero, cmax = Zero,
                coef = Zero, coef2 = Zero, coef5 = Zero, cor = Zero, ew = Zero,
                ewc = Zero, gamma = Zero, pgamma = Zero, rab = Zero, sfmax = Zero,
                sfmin = Zero, sum = Zero, tn = Zero, ta = Zero, tb = Zero, tc = Zero;

            // The leading dimensions are read only for the argument checks below.
            int lda = a.LeadingDimension;
            int ldb = b.LeadingDimension;

            info = 0;
            // Only the first failing check sets info, as a negative code. ReportError receives the
            // positive code, and the method returns without touching the matrices.
            if (job != 'N' && job != 'P' && job != 'S' && job != 'B')
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (lda < Math.Max(1, n))
            {
                info = -4;
            }
            else if (ldb < Math.Max(1, n))
            {
                info = -6;
            }
            if (info != 0)
            {
                LINF.ReportError("DGGBAL", -info);
                return;
            }

            // For n = 0 the active block is empty: ilo = 1 and ihi = 0.
            if (n == 0)
            {
                ilo = 1;
                ihi = n;
                return;
            }

            if (n == 1)
            {
                ilo = 1;
                ihi = n;
                lscale[0] = One;
                rscale[0] = One;
                return;
            }

            // No balancing requested.

            if (job == 'N')
            {
                // With job 'N' nothing is permuted or scaled, the whole matrix is the active block
                // and every scale factor is one.
                ilo = 1;
                ihi = n;
                for (i = 0; i < n; i++)
                {
                    lscale[i] = One;
                    rscale[i] = One;
                }
                return;
            }

            // Permutation to isolate eigenvalues if possible

            k = 0;
            // k and l bound the active block as 0-based rows and columns k..l-1. Row searches
            // shrink l from the bottom and column searches grow k from the top.
            l = n;

            // Job 'S' skips permutation, which leaves k = 0 and l = n so the whole matrix is
            // scaled.
            if (job != 'S')
            {
                // Row searches repeat until one fails. After that only column searches run, until
                // they fail as well.
                bool searchRows = true;
                while (true)
                {
                    if (searchRows)
                    {
                        // Row search

                        lm1 = l - 1;
                        // Look from row l-1 upward for a row with at most one nonzero in columns
                        // 0..l-1 of A and B together; such a row isolates an eigenvalue and is
                        // moved to the bottom of the active block.
                        for (i = l - 1; i >= 0; i--)
                        {
                            ArraySlice<A> rowA = a.Row(i);
                            ArraySlice<A> rowB = b.Row(i);
                            bool found = false;
                            for (j = 0; j < lm1; j++)
                            {
                                if (Operations<A>.NotEqualTo(rowA[j], Zero) || Operations<A>.NotEqualTo(rowB[j], Zero))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                // No nonzero was found in columns 0..l-2, so the row's only
                                // possible nonzero column is taken as l-1.
                                j = l - 1;
                                break;
                            }
                            // j is the first nonzero column. The row qualifies only if columns
                            // j+1..l-1 are zero in both matrices, and then the outer loop stops
                            // with i and j marking the row and its single nonzero column.
                            int j2 = j + 1;
                            while (j2 < l && Operations<A>.EqualTo(rowA[j2], Zero) && Operations<A>.EqualTo(rowB[j2], Zero))
                            {
                                j2++;
                            }
                            if (j2 == l)
                            {
                                break;
                            }
                        }
                        // i below zero means no row qualified, so the search switches to columns
                        // without changing l.
                        if (i < 0)
                        {
                            searchRows = false;
                            continue;
                        }
                        // A qualifying row is moved to position l-1, the bottom of the active
                        // block.
                        m = l - 1;
                    }
                    else
                    {
                        // Column search

                        // Look for a column with at most one nonzero in rows k..l-1 of A and B
                        // together; such a column is moved to the front of the active block.
                        for (j = k; j < l; j++)
                        {
                            Array1D<A> columnA = a.Column(j);
                            Array1D<A> columnB = b.Column(j);
                            bool found = false;
                            // lm1 still holds l-1 from the last row search, because l does not
                            // change during column searches. Rows k..l-2 are scanned, and row l-1
                            // is the fallback.
                            for (i = k; i < lm1; i++)
                            {
                                if (Operations<A>.NotEqualTo(columnA[i], Zero) || Operations<A>.NotEqualTo(columnB[i], Zero))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                i = l - 1;
                                break;
                            }
                            int i2 = i + 1;
                            while (i2 < l && Operations<A>.EqualTo(columnA[i2], Zero) && Operations<A>.EqualTo(columnB[i2], Zero))
                            {
                                i2++;
                            }
                            if (i2 == l)
                            {
                                break;
                            }
                        }
                        // j reaching l means no column qualified, which ends all permutation.
                        if (j >= l)
                        {
                            break;
                        }
                        // A qualifying column is moved to position k, the top of the active block.
                        m = k;
                    }

                    // Permute rows And columns

                    lscale[m] = Operations<A>.FromInt32(i + 1);
                    // lscale[m] records the 1-based row index swapped into position m, stored as a
                    // value of type A. The later steps only overwrite positions ilo-1..ihi-1, so
                    // entries outside the block keep these indices on return. Rows are swapped
                    // only from column k rightward.
                    if (i != m)
                    {
                        ops.Swap(n - k, a.RowFrom(i, k), a.RowFrom(m, k));
                        ops.Swap(n - k, b.RowFrom(i, k), b.RowFrom(m, k));
                    }
                    // rscale[m] records the 1-based column index in the same way. Columns are
                    // swapped over rows 0..l-1 only.
                    rscale[m] = Operations<A>.FromInt32(j + 1);
                    if (j != m)
                    {
                        ops.Swap(l, a.Column(j), a.Column(m));
                        ops.Swap(l, b.Column(j), b.Column(m));
                    }

                    if (searchRows)
                    {
                        l = lm1;
                        // Row searches happen only while k is still 0, so when l drops to 1 the
                        // search ends with ilo = ihi = 1 and unit scales for that single position.
                        if (l == 1)
                        {
                            rscale[0] = One;
                            lscale[0] = One;
                            break;
                        }
                    }
                    else
                    {
                        k++;
                    }
                }
            }

            // The range is returned 1-based. For example, k = 2 and l = 5 give ilo = 3 and ihi =
            // 5, meaning 0-based rows and columns 2..4 remain coupled.
            ilo = k + 1;
            ihi = l;

            // Permutation only

            if (job == 'P')
            {
                // Job 'P' stops after permutation and sets unit scales inside the active block.
                for (i = ilo - 1; i < ihi; i++)
                {
                    lscale[i] = One;
                    rscale[i] = One;
                }
                return;
            }

            // Quit If Matrix has been balanced

            if (ilo == ihi)
            {
                return;
            }

            // Balance the submatrix in rows ILO to IHI.

            nr = ihi - ilo + 1;

            // zero out the scaling and work vectors
            for (i = ilo - 1; i < ihi; i++)
            {
                // work must hold at least 6n entries, in six segments of length n. [0,n) and
                // [n,2n) are the column and row search directions, [2n,3n) and [3n,4n) are their
                // products with the implicit system matrix, and [4n,5n) and [5n,6n) are the row
                // and column residuals.
                rscale[i] = Zero;
                lscale[i] = Zero;
                work[i] = Zero;
                work[i + n] = Zero;
                work[i + 2 * n] = Zero;
                work[i + 3 * n] = Zero;
                work[i + 4 * n] = Zero;
                work[i + 5 * n] = Zero;
            }

            // Compute right side vector in resulting linear equations

            basl = Math<A>.Log10(Ten);

            // basl is log10(10), which is 1, so the divisions leave plain base-10 logarithms. Each
            // nonzero entry in the block subtracts log10 of its magnitude from both its row's and
            // its column's right-hand side, and zeros contribute nothing. For example, a row
            // holding 100 in A and 0.1 in B gets -2 + 1 = -1.
            for (i = ilo - 1; i < ihi; i++)
            {
                ArraySlice<A> rowB = b.Row(i);
                ArraySlice<A> rowA = a.Row(i);
                for (j = ilo - 1; j < ihi; j++)
                {
                    tb = rowB[j];
                    ta = rowA[j];
                    if (!Operations<A>.EqualTo(ta, Zero))
                    {
                        ta = Operations<A>.Divide(Math<A>.Log10(Operations<A>.Abs(ta)), basl);
                    }
                    if (!Operations<A>.EqualTo(tb, Zero))
                    {
                        tb = Operations<A>.Divide(Math<A>.Log10(Operations<A>.Abs(tb)), basl);
                    }
                    work[i + 4 * n] = Operations<A>.Subtract(Operations<A>.Subtract(work[i + 4 * n], ta), tb);
                    work[j + 5 * n] = Operations<A>.Subtract(Operations<A>.Subtract(work[j + 5 * n], ta), tb);
                }
            }

            // coef = 1/(2·nr), its square and half its square are the preconditioning constants.
            // For nr = 4 they are 0.125, 0.015625 and 0.0078125. The loop runs at most nr + 2
            // times.
            coef = Operations<A>.Divide(One, Operations<A>.FromInt32(2 * nr));
            coef2 = Operations<A>.Multiply(coef, coef);
            coef5 = Operations<A>.Multiply(Half, coef2);
            nrp2 = nr + 2;
            beta = Zero;
            iter = 1;
            do
            {
                // Start generalized conjugate gradient iteration

                gamma = Operations<A>.Add(ops.DotProduct(nr, work.From(ilo + 4 * n - 1), work.From(ilo + 4 * n - 1)),
                    ops.DotProduct(nr, work.From(ilo + 5 * n - 1), work.From(ilo + 5 * n - 1)));
                // ew and ewc, the sums of the row and column residuals, enter the preconditioned
                // residual norm gamma together with the squared residual norms.
                ew = Zero;
                ewc = Zero;

                for (i = ilo - 1; i < ihi; i++)
                {
                    ew = Operations<A>.Add(ew, work[i + 4 * n]);
                    ewc = Operations<A>.Add(ewc, work[i + 5 * n]);
                }

                gamma = Operations<A>.Subtract(Operations<A>.Subtract(Operations<A>.Multiply(coef, gamma), Operations<A>.Multiply(coef2, Operations<A>.Add(Math<A>.Pow(ew, 2), Math<A>.Pow(ewc, 2)))),
                    Operations<A>.Multiply(coef5, Math<A>.Pow(Operations<A>.Subtract(ew, ewc), 2)));

                // A zero gamma ends the iteration with the current lscale and rscale as the solved
                // exponents.
                if (Operations<A>.EqualTo(gamma, Zero))
                {
                    break;
                }
                // On the first pass beta stays zero, so the directions are built from the
                // residuals alone. Later passes use the ratio of successive gamma values.
                if (iter != 1)
                {
                    beta = Operations<A>.Divide(gamma, pgamma);
                }
                tn = Operations<A>.Multiply(coef5, Operations<A>.Subtract(ewc, Operations<A>.Multiply(Three, ew)));
                tc = Operations<A>.Multiply(coef5, Operations<A>.Subtract(ew, Operations<A>.Multiply(Three, ewc)));

                // Each direction is scaled by beta and combined with coef times a residual. The
                // column direction uses the column residual and the row direction uses the row
                // residual. Every entry is then shifted by tc or tn, the preconditioner's
                // correction for the residual sums.
                ops.MultiplyInPlace(nr, beta, work.From(ilo - 1));
                ops.MultiplyInPlace(nr, beta, work.From(ilo + n - 1));
                ops.MultiplyAndAddInPlace(nr, coef, work.From(ilo + 4 * n - 1), work.From(ilo + n - 1));
                ops.MultiplyAndAddInPlace(nr, coef, work.From(ilo + 5 * n - 1), work.From(ilo - 1));

                for (i = ilo - 1; i < ihi; i++)
                {
                    work[i] = Operations<A>.Add(work[i], tc);
                    work[i + n] = Operations<A>.Add(work[i + n], tn);
                }

                // Apply matrix to vector

                for (i = ilo - 1; i < ihi; i++)
                {
                    // The system matrix is applied implicitly. For row i, kount counts the
                    // nonzeros in row i of A plus those of B, and the product is kount times the
                    // row direction plus the column-direction value at each nonzero. A position
                    // that is nonzero in both A and B counts twice.
                    ArraySlice<A> rowA = a.Row(i);
                    ArraySlice<A> rowB = b.Row(i);
                    kount = 0;
                    sum = Zero;
                    for (j = ilo - 1; j < ihi; j++)
                    {
                        if (!Operations<A>.EqualTo(rowA[j], Zero))
                        {
                            kount++;
                            sum = Operations<A>.Add(sum, work[j]);
                        }
                        if (!Operations<A>.EqualTo(rowB[j], Zero))
                        {
                            kount++;
                            sum = Operations<A>.Add(sum, work[j]);
                        }
                    }
                    work[i + 2 * n] = Operations<A>.Add(Operations<A>.Multiply(Operations<A>.FromInt32(kount), work[i + n]), sum);
                }

                // This mirrors the row pass for each column j, counting its nonzeros in A and B
                // and summing the row-direction values at those rows.
                for (j = ilo - 1; j < ihi; j++)
                {
                    Array1D<A> columnA = a.Column(j);
                    Array1D<A> columnB = b.Column(j);
                    kount = 0;
                    sum = Zero;
                    for (i = ilo - 1; i < ihi; i++)
                    {
                        if (!Operations<A>.EqualTo(columnA[i], Zero))
                        {
                            kount++;
                            sum = Operations<A>.Add(sum, work[i + n]);
                        }
                        if (!Operations<A>.EqualTo(columnB[i], Zero))
                        {
                            kount++;
                            sum = Operations<A>.Add(sum, work[i + n]);
                        }
                    }
                    work[j + 3 * n] = Operations<A>.Add(Operations<A>.Multiply(Operations<A>.FromInt32(kount), work[j]), sum);
                }

                // The step length alpha is gamma divided by the inner product of the directions
                // with their matrix products.
                sum = Operations<A>.Add(ops.DotProduct(nr, work.From(ilo + n - 1), work.From(ilo + 2 * n - 1)),
                           ops.DotProduct(nr, work.From(ilo - 1), work.From(ilo + 3 * n - 1)));
                alpha = Operations<A>.Divide(gamma, sum);

                // Determine correction to current iteration

                cmax = Zero;
                // Both scale vectors move by alpha times their direction, while cmax tracks the
                // largest single move.
                for (i = ilo - 1; i < ihi; i++)
                {
                    cor = Operations<A>.Multiply(alpha, work[i + n]);
                    if (Operations<A>.GreaterThan(Operations<A>.Abs(cor), cmax))
                    {
                        cmax = Operations<A>.Abs(cor);
                    }
                    lscale[i] = Operations<A>.Add(lscale[i], cor);
                    cor = Operations<A>.Multiply(alpha, work[i]);
                    if (Operations<A>.GreaterThan(Operations<A>.Abs(cor), cmax))
                    {
                        cmax = Operations<A>.Abs(cor);
                    }
                    rscale[i] = Operations<A>.Add(rscale[i], cor);
                }

                // The iteration stops once every correction is below one half; the exponents are
                // rounded to integers afterwards.
                if (Operations<A>.LessThan(cmax, Half))
                {
                    break;
                }

                // The residuals are reduced by alpha times the matrix products, and gamma is kept
                // for the next beta.
                ops.MultiplyAndAddInPlace(nr, Operations<A>.Negate(alpha), work.From(ilo + 2 * n - 1), work.From(ilo + 4 * n - 1));
                ops.MultiplyAndAddInPlace(nr, Operations<A>.Negate(alpha), work.From(ilo + 3 * n - 1), work.From(ilo + 5 * n - 1));
                pgamma = gamma;
                iter++;
            } while (iter <= nrp2);

            // End generalized conjugate gradient iteration

            sfmin = ManagedLapack<A>.Dlamch('S');
            sfmax = Operations<A>.Divide(One, sfmin);
            // lsfmin and lsfmax are the smallest and largest decimal exponents that can be
            // represented, taken from the safe minimum reported by Dlamch('S').
            lsfmin = Operations<A>.ToInt32(Operations<A>.Add(Operations<A>.Divide(Math<A>.Log10(sfmin), basl), One));
            lsfmax = Operations<A>.ToInt32(Operations<A>.Divide(Math<A>.Log10(sfmax), basl));

            // Compute left and right scaling factors

            for (i = ilo - 1; i < ihi; i++)
            {
                // rab is the largest magnitude in row i of A or B from column ilo-1 to the end.
                // AbsoluteMaxIndex gives an offset within the slice, and adding 1 and then ilo-2
                // maps it back to a column of the full matrix. lrab is its decimal exponent plus
                // one, and sfmin keeps the logarithm finite for an all-zero row.
                irab = ops.AbsoluteMaxIndex(n - ilo + 1, a.RowFrom(i, ilo - 1)) + 1;
                rab = Operations<A>.Abs(a[i, irab + ilo - 2]);
                irab = ops.AbsoluteMaxIndex(n - ilo + 1, b.RowFrom(i, ilo - 1)) + 1;
                rab = Math<A>.Max(rab, Operations<A>.Abs(b[i, irab + ilo - 2]));
                lrab = Operations<A>.ToInt32(Operations<A>.Add(Operations<A>.Divide(Math<A>.Log10(Operations<A>.Add(rab, sfmin)), basl), One));
                // The exponent is rounded by adding a half with its own sign before conversion,
                // e.g. -2.6 becomes -3.1 and 2.6 becomes 3.1. It is then held at no less than
                // lsfmin and no more than lsfmax or lsfmax - lrab. From here lscale[i] holds the
                // factor 10^ir rather than an exponent.
                ir = Operations<A>.ToInt32(Operations<A>.Add(lscale[i], Fortran.Sign<A>(Half, lscale[i])));
                ir = Math.Min(Math.Max(ir, lsfmin), Math.Min(lsfmax, lsfmax - lrab));
                lscale[i] = Math<A>.Pow(Ten, ir);
                // cab is the largest magnitude in column i of A or B over rows 0..ihi-1, with the
                // index used directly as a 0-based row. jc is rounded and clamped the same way as
                // ir.
                icab = ops.AbsoluteMaxIndex(ihi, a.Column(i));
                cab = Operations<A>.Abs(a[icab, i]);
                icab = ops.AbsoluteMaxIndex(ihi, b.Column(i));
                cab = Math<A>.Max(cab, Operations<A>.Abs(b[icab, i]));
                lcab = Operations<A>.ToInt32(Operations<A>.Add(Operations<A>.Divide(Math<A>.Log10(Operations<A>.Add(cab, sfmin)), basl), One));
                jc = Operations<A>.ToInt32(Operations<A>.Add(rscale[i], Fortran.Sign<A>(Half, rscale[i])));
                jc = Math.Min(Math.Max(jc, lsfmin), Math.Min(lsfmax, lsfmax - lcab));
                rscale[i] = Math<A>.Pow(Ten, jc);
            }

            // Row scaling of matrices A and B

            for (i = ilo - 1; i < ihi; i++)
            {
                // Rows are scaled from column ilo-1 rightward and columns over rows 0..ihi-1, the
                // same ranges over which rab and cab were measured.
                ops.MultiplyInPlace(n - ilo + 1, lscale[i], a.RowFrom(i, ilo - 1));
                ops.MultiplyInPlace(n - ilo + 1, lscale[i], b.RowFrom(i, ilo - 1));
            }

            // Column scaling of matrices A and B

            for (j = ilo - 1; j < ihi; j++)
            {
                ops.MultiplyInPlace(ihi, rscale[j], a.Column(j));
                ops.MultiplyInPlace(ihi, rscale[j], b.Column(j));
            }
        }

        /// <summary>
        /// Reduces a pair of matrices (A,B) to generalized upper Hessenberg
        /// form using orthogonal transformations.
        /// 
        /// The pair of matrices (A,B) is reduced to the form:
        /// 
        /// H = Q**T A Z,    T = Q**T B Z
        /// 
        /// where H is upper Hessenberg, T is upper triangular, and Q and Z
        /// are orthogonal matrices. B is assumed to be upper triangular
        /// on entry; its subdiagonal part is set to zero.
        /// </summary>
        public static void Dgghrd(char compq, char compz, int n, int ilo, int ihi,
                            Array2D<A> a, Array2D<A> b, Array2D<A> q, Array2D<A> z, out int info)
        {
            // info is set before anything else so it is defined on every return path.
            info = 0;

            LinearAlgebraOperations<A> ops = CoreImplementations<A>.LinearAlgebra;

            A One = Operations<A>.One;
            A Zero = Operations<A>.Zero;

            bool ilq = false, ilz = false;
            int icompq = 0, icompz = 0, jcol = 0, jrow = 0;
            A c = Zero, s = Zero;

            int lda = a.LeadingDimension;
            int ldb = b.LeadingDimension;
            int ldq = q.LeadingDimension;
            int ldz = z.LeadingDimension;

            // compq and compz map to code 1 (no matrix), 2 (rotate the matrix passed in) or 3
            // (start from the identity). Any other character yields 0, which the checks below
            // reject. ilq and ilz decide whether Q and Z are rotated at all.
            if (compq == 'N')
            {
                ilq = false;
                icompq = 1;
            }
            else if (compq == 'V')
            {
                ilq = true;
                icompq = 2;
            }
            else if (compq == 'I')
            {
                ilq = true;
                icompq = 3;
            }
            else
            {
                icompq = 0;
            }
            if (compz == 'N')
            {
                ilz = false;
                icompz = 1;
            }
            else if (compz == 'V')
            {
                ilz = true;
                icompz = 2;
            }
            else if (compz == 'I')
            {
                ilz = true;
                icompz = 3;
            }
            else
            {
                icompz = 0;
            }

            // Check arguments
            info = 0;
            // Only the first failing check sets info. ReportError receives the positive code and
            // the method returns with the matrices unchanged.
            if (icompq <= 0)
            {
                info = -1;
            }
            else if (icompz <= 0)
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
            else if (ihi > n || ihi < ilo - 1)
            {
                info = -5;
            }
            else if (lda < Math.Max(1, n))
            {
                info = -7;
            }
            else if (ldb < Math.Max(1, n))
            {
                info = -9;
            }
            else if (ilq && ldq < n || ldq < 1)
            {
                info = -11;
            }
            else if (ilz && ldz < n || ldz < 1)
            {
                info = -13;
            }
            if (info != 0)
            {
                LINF.ReportError("DGGHRD", -info);
                return;
            }

            // Initialize Q And Z If desired.
            if (icompq == 3)
            {
                // Dlaset with Zero off the diagonal and One on it makes Q the n-by-n identity
                // before any rotation is gathered.
                ManagedLapack<A>.Dlaset(MatrixTriangle.Both, n, n, Zero, One, q);
            }

            if (icompz == 3)
            {
                ManagedLapack<A>.Dlaset(MatrixTriangle.Both, n, n, Zero, One, z);
            }

            // Quick return if possible.
            if (n <= 1)
            {
                // Q and Z are set up before this return, so n = 1 still yields identity matrices
                // when 'I' is requested.
                return;
            }

            // Zero out the lower triangle of B.
            for (jcol = 0; jcol <= n - 2; jcol++)
            {
                // Entries below the diagonal are set to zero in every column from 0 to n-2,
                // whatever the values of ilo and ihi.
                Array1D<A> columnB = b.Column(jcol);
                VectorOperations.SetValue<A>(n - jcol - 1, Zero, columnB.From(jcol + 1));
            }

            // Reduce A And B

            for (jcol = ilo - 1; jcol <= ihi - 3; jcol++)
            {
                // Each block column jcol is cleared from the bottom up, below its subdiagonal.
                // With ilo = 1 and ihi = 4, jcol runs over 0 and 1: column 0 clears rows 3 then 2,
                // and column 1 clears row 3, leaving A upper Hessenberg inside the block.
                Array1D<A> columnA = a.Column(jcol);
                for (jrow = ihi - 1; jrow >= jcol + 2; jrow--)
                {
                    // Step 1: rotate rows Jrow-1, Jrow To kill A(Jrow,Jcol)
                    ManagedLapack<A>.Dlartg(columnA[jrow - 1], columnA[jrow], out c, out s, out columnA.Values[columnA.GetIndex(jrow - 1)]);
                    // Dlartg wrote the rotated value r straight into the storage of
                    // A(jrow-1,jcol), so only A(jrow,jcol) is cleared here. The row rotation
                    // covers A from column jcol+1 and B from column jrow-1, because B's entries
                    // left of that column are zero in both rows.
                    columnA[jrow] = Zero;
                    ops.Rotate(n - jcol - 1, a.RowFrom(jrow - 1, jcol + 1), a.RowFrom(jrow, jcol + 1), c, s);
                    ops.Rotate(n - jrow + 1, b.RowFrom(jrow - 1, jrow - 1), b.RowFrom(jrow, jrow - 1), c, s);
                    // The same rotation is applied to columns jrow-1 and jrow of Q, so Q gathers
                    // the left transformations.
                    if (ilq)
                    {
                        ops.Rotate(n, q.Column(jrow - 1), q.Column(jrow), c, s);
                    }

                    // Step 2: rotate columns Jrow, Jrow-1 To kill B(Jrow,Jrow-1)
                    ManagedLapack<A>.Dlartg(b[jrow, jrow], b[jrow, jrow - 1], out c, out s, out b.Values[b.GetIndex(jrow, jrow)]);

                    // The row rotation left a nonzero at B(jrow,jrow-1). The column rotation built
                    // from B(jrow,jrow) and that entry removes it and stores r into B(jrow,jrow).
                    b[jrow, jrow - 1] = Zero;
                    // A's columns are rotated over rows 0..ihi-1 only, and B's over rows
                    // 0..jrow-1, since B's row jrow was settled by Dlartg. Both rotated columns
                    // lie right of jcol (jrow-1 is at least jcol+1), so zeros already made in
                    // column jcol stay zero.
                    ops.Rotate(ihi, a.Column(jrow), a.Column(jrow - 1), c, s);
                    ops.Rotate(jrow, b.Column(jrow), b.Column(jrow - 1), c, s);
                    // Z gathers the column rotations over all n of its rows.
                    if (ilz)
                    {
                        ops.Rotate(n, z.Column(jrow), z.Column(jrow - 1), c, s);
                    }
                }
            }
        }
    }
}
