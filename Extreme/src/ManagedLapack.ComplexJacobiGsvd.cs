/*
 * Computes a generalized singular value decomposition of two complex matrices, and measures the
 * norm of a square complex matrix whose entries below the first subdiagonal are ignored. Ztgsja
 * sweeps 2-by-2 rotations from Zlags2 over the trailing lRank-by-lRank blocks of A and B. It
 * applies each rotation to the rows and columns of both matrices and, on request, accumulates them
 * into U, V and Q. It stops once every row pair of the blocks is numerically parallel, then turns
 * the diagonals into alpha/beta pairs. Zlanhs shares no state with it.
 */
using System;
using System.Linq;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Only rows kRank onward of A and the first lRank rows of B, restricted to the last lRank
        /// columns, are rotated, and the resulting triangular block is left in A. The work array
        /// must hold at least 2*lRank entries. On return info is 0 on success, negative for a
        /// rejected argument, and 1 when 40 cycles pass without convergence.
        /// </summary>
        public static void Ztgsja(char jobU, char jobV, char jobQ, int rowsA, int rowsB, int columns, int kRank, int lRank, Collections.Array2D<Complex<A>> a, Collections.Array2D<Complex<A>> b, A toleranceA, A toleranceB, Collections.Array1D<A> alpha, Collections.Array1D<A> beta, Collections.Array2D<Complex<A>> u, Collections.Array2D<Complex<A>> v, Collections.Array2D<Complex<A>> q, Collections.Array1D<Complex<A>> work, out int cycleCount, out int info)
        {
            cycleCount = 0;
            info = 0;
            LinearAlgebraOperations<A> linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            Complex<A> complexZero = Complex<A>.Zero;
            Complex<A> complexOne = Complex<A>.One;
            bool initQ = false;
            bool initU = false;
            bool initV = false;
            bool upper = false;
            bool wantQ = false;
            bool wantU = false;
            bool wantV = false;
            int i = 0;
            int j = 0;
            int cycle = 0;
            A a1 = Operations<A>.Zero;
            A a3 = Operations<A>.Zero;
            A b1 = Operations<A>.Zero;
            A b3 = Operations<A>.Zero;
            A cosineQ = Operations<A>.Zero;
            A cosineU = Operations<A>.Zero;
            A cosineV = Operations<A>.Zero;
            A error = Operations<A>.Zero;
            A gamma = Operations<A>.Zero;
            A workScalar = Operations<A>.Zero;
            A minSingularValue = Operations<A>.Zero;
            Complex<A> a2 = Complex<A>.Zero;
            Complex<A> b2 = Complex<A>.Zero;
            Complex<A> sineQ = Complex<A>.Zero;
            Complex<A> sineU = Complex<A>.Zero;
            Complex<A> sineV = Complex<A>.Zero;
            int ldA = a.LeadingDimension;
            int ldB = b.LeadingDimension;
            int ldU = u.LeadingDimension;
            int ldV = v.LeadingDimension;
            int ldQ = q.LeadingDimension;
            // A code of 'I' starts the matrix from the identity, 'U', 'V' or 'Q' updates the
            // matrix supplied by the caller, and 'N' skips it; any other letter is rejected below.
            initU = jobU == 'I';
            wantU = (initU) || (jobU == 'U');
            initV = jobV == 'I';
            wantV = (initV) || (jobV == 'V');
            initQ = jobQ == 'I';
            wantQ = (initQ) || (jobQ == 'Q');
            info = 0;
            // Only the first failing check sets info, and the negated value is the argument
            // position passed to ReportError.
            if (!wantU && jobU != 'N')
            {
                info = -1;
            }
            else if (!wantV && jobV != 'N')
            {
                info = -2;
            }
            else if (!wantQ && jobQ != 'N')
            {
                info = -3;
            }
            else if (rowsA < 0)
            {
                info = -4;
            }
            else if (rowsB < 0)
            {
                info = -5;
            }
            else if (columns < 0)
            {
                info = -6;
            }
            else if (ldA < Math.Max(1, rowsA))
            {
                info = -10;
            }
            else if (ldB < Math.Max(1, rowsB))
            {
                info = -12;
            }
            else if (ldU < 1 || (wantU && ldU < rowsA))
            {
                info = -18;
            }
            else if (ldV < 1 || (wantV && ldV < rowsB))
            {
                info = -20;
            }
            else if (ldQ < 1 || (wantQ && ldQ < columns))
            {
                info = -22;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZTGSJA", -info);
                return;
            }
            // Zlaset with a zero off-diagonal and a unit diagonal builds the identity, so the
            // rotations below accumulate into a fresh orthogonal basis.
            if (initU)
            {
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, rowsA, rowsA, complexZero, complexOne, u);
            }
            if (initV)
            {
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, rowsB, rowsB, complexZero, complexOne, v);
            }
            if (initQ)
            {
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, columns, columns, complexZero, complexOne, q);
            }
            upper = false;
            bool converged = false;
            for (cycle = 0; cycle < 40; cycle++)
            {
                // Because upper starts false and flips first, cycle 0 zeroes entries above the
                // block diagonal and cycle 1 zeroes entries below it, so sweeps come in pairs.
                upper = !upper;
                i = 0;
                // Every pair i<j inside the block is visited; with lRank below 2 no rotation runs
                // and only the convergence test remains.
                for (; i <= (lRank - 2); i++)
                {
                    // Row i of B and column i of V are taken once per i and reused for every
                    // partner j.
                    Collections.ArraySlice<Complex<A>> bRow = b.Row(i);
                    Collections.Array1D<Complex<A>> vColumn = v.Column(i);
                    j = i + 1;
                    for (; j < lRank; j++)
                    {
                        a1 = zero;
                        a2 = complexZero;
                        a3 = zero;
                        // When rowsA-kRank is smaller than lRank, rows of A past rowsA do not
                        // exist and are treated as zero, so Zlags2 receives zeros for them.
                        if ((kRank + i) < rowsA)
                        {
                            a1 = a[(kRank + i), ((columns - lRank) + i)].Re;
                        }
                        if ((kRank + j) < rowsA)
                        {
                            a3 = a[(kRank + j), ((columns - lRank) + j)].Re;
                        }
                        b1 = bRow[((columns - lRank) + i)].Re;
                        b3 = b[j, ((columns - lRank) + j)].Re;
                        // The upper sweep targets the entry in row i, column j of the block; the
                        // lower sweep targets the mirrored entry in row j, column i.
                        if (upper)
                        {
                            if ((kRank + i) < rowsA)
                            {
                                a2 = a[(kRank + i), ((columns - lRank) + j)];
                            }
                            b2 = bRow[((columns - lRank) + j)];
                        }
                        else
                        {
                            if ((kRank + j) < rowsA)
                            {
                                a2 = a[(kRank + j), ((columns - lRank) + i)];
                            }
                            b2 = b[j, ((columns - lRank) + i)];
                        }
                        // Zlags2 returns three rotations, each with a real cosine and a complex
                        // sine, for the left side of A, the left side of B, and the shared right
                        // side.
                        ManagedLapack<A>.Zlags2(upper, a1, a2, a3, b1, b2, b3, out cosineU, out sineU, out cosineV, out sineV, out cosineQ, out sineQ);
                        if ((kRank + j) < rowsA)
                        {
                            // Row rotations use the conjugated sine, while the later updates of U
                            // and V use the plain sine on columns, so the same transformation is
                            // applied from the other side.
                            ManagedLapack<A>.Zrot(lRank, a.RowFrom((kRank + j), ((columns - lRank))), a.RowFrom((kRank + i), ((columns - lRank))), cosineU, Complex<A>.Conjugate(sineU));
                        }
                        ManagedLapack<A>.Zrot(lRank, b.RowFrom(j, ((columns - lRank))), bRow.From((columns - lRank), ldB), cosineV, Complex<A>.Conjugate(sineV));
                        // The column rotation touches min(kRank+lRank, rowsA) rows of A but only
                        // lRank rows of B.
                        ManagedLapack<A>.Zrot(Math.Min((kRank + lRank), rowsA), a.Column(((columns - lRank) + j)), a.Column(((columns - lRank) + i)), cosineQ, sineQ);
                        ManagedLapack<A>.Zrot(lRank, b.Column(((columns - lRank) + j)), b.Column(((columns - lRank) + i)), cosineQ, sineQ);
                        // The targeted entry is stored as an exact zero instead of keeping the
                        // rounding residue left by the rotation.
                        if (upper)
                        {
                            if ((kRank + i) < rowsA)
                            {
                                a[(kRank + i), ((columns - lRank) + j)] = complexZero;
                            }
                            bRow[((columns - lRank) + j)] = complexZero;
                        }
                        else
                        {
                            if ((kRank + j) < rowsA)
                            {
                                a[(kRank + j), ((columns - lRank) + i)] = complexZero;
                            }
                            b[j, ((columns - lRank) + i)] = complexZero;
                        }
                        // Diagonal entries are made real, dropping imaginary roundoff, because the
                        // next Zlags2 call reads only their real parts.
                        if ((kRank + i) < rowsA)
                        {
                            a[(kRank + i), ((columns - lRank) + i)] = new Complex<A>(a[(kRank + i), ((columns - lRank) + i)].Re);
                        }
                        if ((kRank + j) < rowsA)
                        {
                            a[(kRank + j), ((columns - lRank) + j)] = new Complex<A>(a[(kRank + j), ((columns - lRank) + j)].Re);
                        }
                        bRow[((columns - lRank) + i)] = new Complex<A>(bRow[((columns - lRank) + i)].Re);
                        b[j, ((columns - lRank) + j)] = new Complex<A>(b[j, ((columns - lRank) + j)].Re);
                        // Each rotation is folded into U, V and Q so that they hold the product of
                        // all transformations applied so far.
                        if (wantU && (kRank + j) < rowsA)
                        {
                            ManagedLapack<A>.Zrot(rowsA, u.Column((kRank + j)), u.Column((kRank + i)), cosineU, sineU);
                        }
                        if (wantV)
                        {
                            ManagedLapack<A>.Zrot(rowsB, v.Column(j), vColumn.From(0), cosineV, sineV);
                        }
                        if (wantQ)
                        {
                            ManagedLapack<A>.Zrot(columns, q.Column(((columns - lRank) + j)), q.Column(((columns - lRank) + i)), cosineQ, sineQ);
                        }
                    }
                }
                // Convergence is tested only after a lower sweep, that is on every second cycle.
                if (!upper)
                {
                    error = zero;
                    i = 0;
                    while (i < Math.Min(lRank, (rowsA - kRank)))
                    {
                        // Row i of the A block and row i of the B block, both starting at the
                        // diagonal, go to work[0..] and work[lRank..]. Zlapll returns the smaller
                        // singular value of the two-column matrix they form, which is zero when
                        // the rows are parallel.
                        linearAlgebra.Copy((lRank - i), a.RowFrom((kRank + i), ((columns - lRank) + i)), work);
                        linearAlgebra.Copy((lRank - i), b.RowFrom(i, ((columns - lRank) + i)), work.From(lRank));
                        ManagedLapack<A>.Zlapll((lRank - i), work, work.From(lRank), out minSingularValue);
                        error = Math<A>.Max(error, minSingularValue);
                        i++;
                    }
                    // The largest such value must not exceed the smaller tolerance; for example,
                    // with tolerances 1e-10 and 1e-12 the test needs error ≤ 1e-12.
                    if (Operations<A>.LessThanOrEqual(Operations<A>.Abs(error), Math<A>.Min(toleranceA, toleranceB)))
                    {
                        converged = true;
                        break;
                    }
                }
            }
            // Without convergence, info becomes 1 and alpha and beta are not written.
            if (!converged)
            {
                info = 1;
            }
            else
            {
                i = 0;
                // The first kRank pairs are fixed at alpha 1 and beta 0.
                for (; i < kRank; i++)
                {
                    alpha[i] = one;
                    beta[i] = zero;
                }
                i = 0;
                while (i < Math.Min(lRank, (rowsA - kRank)))
                {
                    a1 = a[(kRank + i), ((columns - lRank) + i)].Re;
                    b1 = b[i, ((columns - lRank) + i)].Re;
                    // gamma is the ratio of the B diagonal to the A diagonal. A negative ratio is
                    // made positive by negating the B row and the matching V column, so the
                    // decomposition is unchanged.
                    if (Operations<A>.NotEqualTo(a1, zero))
                    {
                        gamma = Operations<A>.Divide(b1, a1);
                        if (Operations<A>.LessThan(gamma, zero))
                        {
                            linearAlgebra.MultiplyInPlace((lRank - i), Operations<A>.Negate(one), b.RowFrom(i, ((columns - lRank) + i)));
                            if (wantV)
                            {
                                linearAlgebra.MultiplyInPlace(rowsB, Operations<A>.Negate(one), v.Column(i));
                            }
                        }
                        // Dlartg(|gamma|, 1) writes its cosine into beta and its sine into alpha,
                        // giving alpha²+beta²=1 and beta/alpha=|gamma|. For gamma 0.75 the radius
                        // is 1.25, so beta is 0.6 and alpha is 0.8.
                        ManagedLapack<A>.Dlartg(Operations<A>.Abs(gamma), one, out beta.Values[beta.GetIndex((kRank + i))], out alpha.Values[alpha.GetIndex((kRank + i))], out workScalar);
                        // The row is divided by the larger of alpha and beta. In the other case
                        // the rescaled B row is copied over the A row, so the A block always ends
                        // holding the triangular row.
                        if (Operations<A>.GreaterThanOrEqual(alpha[(kRank + i)], beta[(kRank + i)]))
                        {
                            linearAlgebra.MultiplyInPlace((lRank - i), Operations<A>.Divide(one, alpha[(kRank + i)]), a.RowFrom((kRank + i), ((columns - lRank) + i)));
                        }
                        else
                        {
                            linearAlgebra.MultiplyInPlace((lRank - i), Operations<A>.Divide(one, beta[(kRank + i)]), b.RowFrom(i, ((columns - lRank) + i)));
                            linearAlgebra.Copy((lRank - i), b.RowFrom(i, ((columns - lRank) + i)), a.RowFrom((kRank + i), ((columns - lRank) + i)));
                        }
                    }
                    else
                    {
                        // A zero A diagonal gives the pair alpha 0, beta 1, and the B row becomes
                        // the stored row.
                        alpha[(kRank + i)] = zero;
                        beta[(kRank + i)] = one;
                        linearAlgebra.Copy((lRank - i), b.RowFrom(i, ((columns - lRank) + i)), a.RowFrom((kRank + i), ((columns - lRank) + i)));
                    }
                    i++;
                }
                // Rows kRank+lRank beyond rowsA have no A counterpart and get alpha 0, beta 1; the
                // loop is empty when rowsA ≥ kRank+lRank.
                i = rowsA;
                for (; i < (kRank + lRank); i++)
                {
                    alpha[i] = zero;
                    beta[i] = one;
                }
                // Positions from kRank+lRank up to columns have both alpha and beta set to zero.
                if ((kRank + lRank) < columns)
                {
                    i = kRank + lRank;
                    for (; i < columns; i++)
                    {
                        alpha[i] = zero;
                        beta[i] = zero;
                    }
                }
            }
            // After a convergent break, cycle is the index of the last cycle run, so adding one
            // counts the cycles; convergence is only detected on odd indices, so the count is
            // even.
            cycleCount = cycle + 1;
        }

        /// <summary>
        /// Column j is read only up to row j+1, so every entry below the first subdiagonal is
        /// ignored.
        /// </summary>
        public static A Zlanhs(MatrixNorm norm, int order, Collections.Array2D<Complex<A>> matrix, Collections.Array1D<A> work)
        {
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            int i = 0;
            int j = 0;
            A scale = Operations<A>.Zero;
            A sum = Operations<A>.Zero;
            A value = Operations<A>.Zero;
            // An order of zero returns zero; a norm value that matches no branch also returns
            // zero, because value starts at zero.
            if (order == 0)
            {
                value = zero;
            }
            else if (norm == MatrixNorm.TwoNorm)
            {
                // This branch returns the largest entry modulus, not a spectral norm.
                value = zero;
                j = 0;
                for (; j < order; j++)
                {
                    Collections.Array1D<Complex<A>> column = matrix.Column(j);
                    // With order 4, column 0 reads rows 0 and 1, while column 3 reads min(4, 5) =
                    // 4 rows.
                    for (i = 0; i < Math.Min(order, (j + 2)); i++)
                    {
                        sum = Complex<A>.Abs(column[i]);
                        // Disnan lets a NaN replace the running value; any later LessThan against
                        // NaN is false, so the NaN is kept to the end.
                        if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                        {
                            value = sum;
                        }
                    }
                }
            }
            else if (norm == MatrixNorm.OneNorm)
            {
                value = zero;
                j = 0;
                for (; j < order; j++)
                {
                    Collections.Array1D<Complex<A>> column = matrix.Column(j);
                    sum = zero;
                    i = 0;
                    while (i < Math.Min(order, (j + 2)))
                    {
                        sum = Operations<A>.Add(sum, Complex<A>.Abs(column[i]));
                        i++;
                    }
                    if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                    {
                        value = sum;
                    }
                }
            }
            else if (norm == MatrixNorm.InfinityNorm)
            {
                // work collects the absolute row sums, so it needs at least order entries, and it
                // is cleared first because each column adds into it.
                VectorOperations.SetValue(order, zero, work);
                j = 0;
                for (; j < order; j++)
                {
                    Collections.Array1D<Complex<A>> column = matrix.Column(j);
                    for (i = 0; i < Math.Min(order, (j + 2)); i++)
                    {
                        work[i] = Operations<A>.Add(work[i], Complex<A>.Abs(column[i]));
                    }
                }
                value = zero;
                for (i = 0; i < order; i++)
                {
                    sum = work[i];
                    if (Operations<A>.LessThan(value, sum) || ManagedLapack<A>.Disnan(sum))
                    {
                        value = sum;
                    }
                }
            }
            else if (norm == MatrixNorm.FrobeniusNorm)
            {
                // Zlassq keeps a scaled sum of squares, so the result scale*sqrt(sum) avoids
                // overflow from squaring large entries directly.
                scale = zero;
                sum = one;
                j = 0;
                for (; j < order; j++)
                {
                    ManagedLapack<A>.Zlassq(Math.Min(order, (j + 2)), matrix.Column(j), ref scale, ref sum);
                }
                value = Operations<A>.Multiply(scale, Operations<A>.Sqrt.Invoke(sum));
            }
            return value;
        }
    }
}
