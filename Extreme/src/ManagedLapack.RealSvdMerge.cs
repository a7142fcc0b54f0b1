/*
 * Merges two adjacent bidiagonal SVD subproblems into one, and separately computes the singular
 * values of a 2-by-2 triangular matrix, following the LAPACK routines named in the comments.
 * Dlasd1 scales the merged diagonal and passes it to Dlasd2 for deflation and then to Dlasd3.
 * Dlasd3 solves the secular equation with Dlasd4 once per remaining root and rebuilds the left and
 * right singular vectors by multiplying the deflated bases u2 and vt2 by normalised vector
 * matrices. Dlasd1 then unscales the values and builds a sorting permutation with Dlamrg. Its work
 * arrays are all carved from one real and one integer buffer, and the idxc indices are one-based.
 * Dlas2 is independent of the rest.
 */
namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        // From: Fortran code of DLASD3
        // Purpose: DLASD3 finds all the square roots of the roots of the secular equation, as defined by
        // the values in D and Z.  It makes the appropriate calls to DLASD4 and then updates the singular
        // vectors by matrix multiplication.
        public static void Dlasd3(int leftSize, int rightSize, int sqre, int deflatedSize, Collections.Array1D<A> singularValues, Collections.Array2D<A> q, Collections.Array1D<A> dsigma, Collections.Array2D<A> u, Collections.Array2D<A> u2, Collections.Array2D<A> vt, Collections.Array2D<A> vt2, Collections.Array1D<int> idxc, Collections.Array1D<int> ctot, Collections.Array1D<A> z, out int info)
        {
            info = 0;
            Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> ops = Mathematics.CoreImplementations<A>.LinearAlgebra;
            A one = Mathematics.Operations<A>.One;
            A zero = Mathematics.Operations<A>.Zero;
            A negOne = Mathematics.Operations<A>.Negate(Mathematics.Operations<A>.One);
            int ctemp = 0;
            int i = 0;
            int j = 0;
            int jc = 0;
            int ktemp = 0;
            int mSize = 0;
            int nSize = 0;
            int nlp1 = 0;
            int nlp2 = 0;
            int nrp1 = 0;
            A rho = Mathematics.Operations<A>.Zero;
            A temp = Mathematics.Operations<A>.Zero;
            // Leading dimensions come from the arrays themselves, and each negative info value
            // below follows the Fortran argument numbering of DLASD3.
            int ldq = q.LeadingDimension;
            int ldu = u.LeadingDimension;
            int ldu2 = u2.LeadingDimension;
            int ldvt = vt.LeadingDimension;
            int ldvt2 = vt2.LeadingDimension;
            info = 0;
            if (leftSize < 1)
            {
                info = -1;
            }
            else if (rightSize < 1)
            {
                info = -2;
            }
            else if (((sqre != 1) && (sqre != 0)))
            {
                info = -3;
            }
            // nSize counts rows of the merged problem and mSize counts columns, one more when sqre
            // is 1. nlp1 is the zero-based index of the row between the two blocks, and nlp2 is
            // the first row of the right block; e.g. leftSize 2, rightSize 3, sqre 1 gives nSize
            // 6, mSize 7, nlp1 2, nlp2 3.
            nSize = ((leftSize + rightSize) + 1);
            mSize = (nSize + sqre);
            nlp1 = leftSize;
            nlp2 = (leftSize + 1);
            if (((deflatedSize < 1) || deflatedSize > nSize))
            {
                info = -4;
            }
            else if ((ldq < deflatedSize))
            {
                info = -7;
            }
            else if ((ldu < nSize))
            {
                info = -10;
            }
            else if ((ldu2 < nSize))
            {
                info = -12;
            }
            else if ((ldvt < mSize))
            {
                info = -14;
            }
            else if ((ldvt2 < mSize))
            {
                info = -16;
            }

            // A failed check reports the positive argument number and returns before any output is
            // written.
            if ((info != 0))
            {
                Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("DLASD3", -info);
                return;
            }

            // With a single root there is no secular equation to solve. The singular value is
            // |z[0]|, row 0 of vt comes straight from vt2, and column 0 of u is u2's column,
            // negated when z[0] is not positive so the singular value stays nonnegative.
            if ((deflatedSize == 1))
            {
                singularValues[0] = Mathematics.Operations<A>.Abs(z[0]);
                ops.Copy(mSize, vt2.Row(0), vt.Row(0));
                if (Mathematics.Operations<A>.GreaterThan(z[0], zero))
                {
                    ops.Copy(nSize, u2.Column(0), u.Column(0));
                }
                else
                {
                    i = 0;
                    for (; (i < nSize); i += 1)
                    {
                        u[i, 0] = Mathematics.Operations<A>.Negate(u2[i, 0]);
                    }
                }

                return;
            }

            i = 0;
            for (; (i < deflatedSize); i += 1)
            {
                // Passing each pole through Dlamc3 and subtracting it back is DLASD3's adjustment
                // that lets the differences dsigma[i]-dsigma[j] below be formed with high relative
                // accuracy; it must precede Dlasd4 and the products that divide by those
                // differences.
                dsigma[i] = Mathematics.Operations<A>.Subtract(ManagedLapack<A>.Dlamc3(dsigma[i], dsigma[i]), dsigma[i]);
            }

            // Keeps the unscaled z in column 0 of q, because its signs are read back when z is
            // recomputed; that column is only overwritten afterwards.
            ops.Copy(deflatedSize, z, q.VectorFrom(0, 0, 1));
            // z is scaled to unit norm, and rho becomes its squared norm, the weight passed to
            // Dlasd4; e.g. z = (3, 4) gives rho 5, then z = (0.6, 0.8) and rho 25.
            rho = ops.TwoNorm(deflatedSize, z);
            ManagedLapack<A>.Dlascl('G', 0, 0, rho, one, deflatedSize, 1, z.AsArray2DFrom(0, deflatedSize), out info);
            rho = Mathematics.Operations<A>.Multiply(rho, rho);
            j = 0;
            for (; (j < deflatedSize); j += 1)
            {
                // Solves for root j (Dlasd4 takes a one-based index), writing its pole differences
                // into column j of u and its work vector into column j of vt; the z update below
                // reads both columns. The root is stored through the raw storage index of
                // singularValues, and a nonzero info stops the merge at once.
                int count = deflatedSize;
                int index = (j + 1);
                Collections.Array1D<A> poles = dsigma;
                Collections.Array1D<A> updating = z;
                Collections.Array1D<A> delta = u.Column(j);
                A rhoValue = rho;
                int valueIndex = singularValues.GetIndex(j);
                A sigma = singularValues.Values[valueIndex];
                ManagedLapack<A>.Dlasd4(count, index, poles, updating, delta, rhoValue, out sigma, vt.Column(j), out info);
                singularValues.Values[valueIndex] = sigma;
                if ((info != 0))
                {
                    return;
                }
            }

            i = 0;
            for (; (i < deflatedSize); i += 1)
            {
                Collections.ArraySlice<A> uRow = u.Row(i);
                Collections.ArraySlice<A> vtRow = vt.Row(i);
                // Recomputes z[i] from the computed roots. It starts from the product for the last
                // root, and each further factor divides u·vt for one root by dsigma[i]^2 minus a
                // squared neighbouring pole, formed as a difference times a sum. Poles below i use
                // dsigma[j] and those from i on use dsigma[j+1], so dsigma[i] is never paired with
                // itself.
                z[i] = Mathematics.Operations<A>.Multiply(u[i, (deflatedSize - 1)], vt[i, (deflatedSize - 1)]);
                j = 0;
                for (; (j < i); j += 1)
                {
                    z[i] = Mathematics.Operations<A>.Multiply(z[i], Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Multiply(uRow[j], vtRow[j]), Mathematics.Operations<A>.Subtract(dsigma[i], dsigma[j])), Mathematics.Operations<A>.Add(dsigma[i], dsigma[j])));
                }

                for (j = i; (j <= (deflatedSize - 2)); j += 1)
                {
                    z[i] = Mathematics.Operations<A>.Multiply(z[i], Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Multiply(uRow[j], vtRow[j]), Mathematics.Operations<A>.Subtract(dsigma[i], dsigma[(j + 1)])), Mathematics.Operations<A>.Add(dsigma[i], dsigma[(j + 1)])));
                }

                // The magnitude comes from the product and the sign from the original z saved in q
                // column 0.
                z[i] = Mathematics.LinearAlgebra.Implementation.Fortran.Sign(Mathematics.Operations<A>.Sqrt(Mathematics.Operations<A>.Abs(z[i])), q[i, 0]);
            }

            i = 0;
            for (; (i < deflatedSize); i += 1)
            {
                Collections.Array1D<A> vtColumn = vt.Column(i);
                Collections.Array1D<A> uColumn = u.Column(i);
                Collections.Array1D<A> qColumn = q.Column(i);
                // For root i, vt column i becomes z[j]/(u[j,i]·vt[j,i]), the right-vector entries.
                // Column i of u becomes dsigma[j] times those entries, with -1 in row 0, and both
                // columns still need normalising.
                vt[0, i] = Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Divide(z[0], u[0, i]), vt[0, i]);
                u[0, i] = negOne;
                j = 1;
                for (; (j < deflatedSize); j += 1)
                {
                    vtColumn[j] = Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Divide(z[j], uColumn[j]), vtColumn[j]);
                    uColumn[j] = Mathematics.Operations<A>.Multiply(dsigma[j], vtColumn[j]);
                }

                // The normalised left vector becomes column i of q, with rows after the first
                // reordered by idxc; its entries are one-based, hence the -1.
                temp = ops.TwoNorm(deflatedSize, u.Column(i));
                q[0, i] = Mathematics.Operations<A>.Divide(u[0, i], temp);
                j = 1;
                for (; (j < deflatedSize); j += 1)
                {
                    jc = (idxc[j] - 1);
                    qColumn[j] = Mathematics.Operations<A>.Divide(uColumn[jc], temp);
                }
            }

            // Left vectors are u = u2·q. With two roots one full product suffices; otherwise the
            // product is split by the group sizes in ctot so each block of rows multiplies only
            // the u2 columns it uses.
            if ((deflatedSize == 2))
            {
                ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, nSize, deflatedSize, deflatedSize, one, u2, q, zero, u);
            }
            else
            {
                if ((ctot[0] > 0))
                {
                    // The top leftSize rows use u2 columns 1..ctot[0] and the ctot[2] group
                    // starting at ctot[0]+ctot[1]+1, skipping column 0 and the ctot[1] group. With
                    // ctot = (2, 1, 3) that is columns 1-2 and 4-6, and the second product adds to
                    // the first because its beta is one.
                    ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, leftSize, deflatedSize, ctot[0], one, u2.From(0, 1), q.From(1, 0), zero, u.From(0, 0));
                    if ((ctot[2] > 0))
                    {
                        ktemp = ((ctot[0] + ctot[1]) + 1);
                        ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, leftSize, deflatedSize, ctot[2], one, u2.From(0, ktemp), q.From(ktemp, 0), one, u.From(0, 0));
                    }
                }
                else if ((ctot[2] > 0))
                {
                    ktemp = ((ctot[0] + ctot[1]) + 1);
                    // Without a ctot[0] group, the ctot[2] product writes the top rows on its own
                    // (beta zero).
                    ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, leftSize, deflatedSize, ctot[2], one, u2.From(0, ktemp), q.From(ktemp, 0), zero, u.From(0, 0));
                }
                else
                {
                    for (j = 0; (j < deflatedSize); j += 1)
                    {
                        for (i = 0; (i < leftSize); i += 1)
                        {
                            u[i, j] = u2[i, j];
                        }
                    }
                }

                // The middle row of u is taken directly from q's first row. The bottom rightSize
                // rows use the ctot[1] and ctot[2] groups that follow column ctot[0]; e.g. ctot =
                // (2, 1, 3) multiplies u2 columns 3..6 by q rows 3..6.
                ops.Copy(deflatedSize, q.Row(0), u.Row(nlp1));
                ktemp = (ctot[0] + 1);
                ctemp = (ctot[1] + ctot[2]);
                ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, rightSize, deflatedSize, ctemp, one, u2.From(nlp2, ktemp), q.From(ktemp, 0), zero, u.From(nlp2, 0));
            }

            i = 0;
            for (; (i < deflatedSize); i += 1)
            {
                // Right vectors: each vt column is normalised and stored as row i of q, reusing q
                // now that the left product is finished. Rows after the first are again reordered
                // through the one-based idxc.
                Collections.ArraySlice<A> qRow = q.Row(i);
                Collections.Array1D<A> vtColumn = vt.Column(i);
                temp = ops.TwoNorm(deflatedSize, vt.Column(i));
                q[i, 0] = Mathematics.Operations<A>.Divide(vt[0, i], temp);
                j = 1;
                for (; (j < deflatedSize); j += 1)
                {
                    jc = (idxc[j] - 1);
                    qRow[j] = Mathematics.Operations<A>.Divide(vtColumn[jc], temp);
                }
            }

            // Computes vt = q·vt2, either as one product for two roots, or in a left part for
            // columns 0..leftSize and a right part for the last rightSize+sqre columns.
            if ((deflatedSize == 2))
            {
                ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, deflatedSize, mSize, deflatedSize, one, q, vt2, zero, vt);
            }
            else
            {
                ktemp = ctot[0];
                // Left part: q columns 0..ctot[0] times the matching vt2 rows, plus the ctot[2]
                // group when its start index is below vt2's leading dimension.
                ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, deflatedSize, (nlp1 + 1), (ktemp + 1), one, q.From(0, 0), vt2.From(0, 0), zero, vt.From(0, 0));
                ktemp = ((ctot[0] + ctot[1]) + 1);
                if ((ktemp < ldvt2))
                {
                    ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, deflatedSize, (nlp1 + 1), ctot[2], one, q.From(0, ktemp), vt2.From(ktemp, 0), one, vt.From(0, 0));
                }

                ktemp = ctot[0];
                nrp1 = (rightSize + sqre);
                // When ctot[0] > 0, q column 0 and the right-part entries of vt2 row 0 are copied
                // into index ctot[0], the last slot of the ctot[0] group, which the left product
                // has already used. The right product can then start at ctot[0] and still include
                // the first row, so this copy must come after the left product.
                if (((ktemp + 1) > 1))
                {
                    Mathematics.LinearAlgebra.Implementation.VectorOperations.Copy(deflatedSize, q.Column(0), q.Column(ktemp));
                    i = nlp2;
                    for (; (i < mSize); i += 1)
                    {
                        vt2[ktemp, i] = vt2[0, i];
                    }
                }

                ctemp = ((ctot[1] + ctot[2]) + 1);
                // Right part: ctot[1]+ctot[2]+1 rows starting at ctot[0] fill the rightSize+sqre
                // columns from nlp2; e.g. leftSize 2, rightSize 3, sqre 1 gives columns 3 to 6.
                ops.MultiplyAndAddInPlace(Mathematics.TransposeOperation.NoTranspose, Mathematics.TransposeOperation.NoTranspose, deflatedSize, nrp1, ctemp, one, q.From(0, ktemp), vt2.From(ktemp, nlp2), zero, vt.From(0, nlp2));
            }
        }
        // C*****************************************************************************
        // Subroutine DLASD1 (NL, NR, SQRE, D, ALPHA, BETA, U, VT, IDXQ, IWORK, WORK, INFO)
        public static void Dlasd1(int leftSize, int rightSize, int sqre, Collections.Array1D<A> d, ref A alpha, ref A beta, Collections.Array2D<A> u, Collections.Array2D<A> vt, Collections.Array1D<int> idxq, Collections.Array1D<int> iwork, Collections.Array1D<A> work, out int info)
        {
            info = 0;
            A one = Mathematics.Operations<A>.One;
            A zero = Mathematics.Operations<A>.Zero;
            int coltyp = 0;
            int i = 0;
            int idx = 0;
            int idxc = 0;
            int idxp = 0;
            int iq = 0;
            int isigma = 0;
            int iu2 = 0;
            int ivt2 = 0;
            int iz = 0;
            int deflatedSize = 0;
            int ldq = 0;
            int ldu2 = 0;
            int ldvt2 = 0;
            int mSize = 0;
            int nSize = 0;
            int n2 = 0;
            A orgnrm = Mathematics.Operations<A>.Zero;
            int ldu = u.LeadingDimension;
            int ldvt = vt.LeadingDimension;
            info = 0;
            if ((leftSize < 1))
            {
                info = -1;
            }
            else if ((rightSize < 1))
            {
                info = -2;
            }
            else if (((sqre < 0) || (sqre > 1)))
            {
                info = -3;
            }

            if ((info != 0))
            {
                Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("DLASD1", -info);
                return;
            }

            // nSize and mSize are the merged row and column counts and become the leading
            // dimensions of u2 and vt2.
            nSize = ((leftSize + rightSize) + 1);
            mSize = (nSize + sqre);
            ldu2 = nSize;
            ldvt2 = mSize;
            // Splits the real workspace into z, dsigma, u2, vt2 and q, and the integer workspace
            // into four nSize-long index arrays. For nSize 6 and mSize 7 this puts z at 0, dsigma
            // at 7, u2 at 13, vt2 at 49 and q at 98, with the index arrays at 0, 6, 12 and 18.
            iz = 0;
            isigma = (iz + mSize);
            iu2 = (isigma + nSize);
            ivt2 = (iu2 + (ldu2 * nSize));
            iq = (ivt2 + (ldvt2 * mSize));
            idx = 0;
            idxc = (idx + nSize);
            coltyp = (idxc + nSize);
            idxp = (coltyp + nSize);
            // orgnrm becomes the largest of |alpha|, |beta| and every |d[i]|; d[leftSize] is
            // zeroed first so the middle slot does not count.
            orgnrm = Mathematics.Math<A>.Max(Mathematics.Operations<A>.Abs(alpha), Mathematics.Operations<A>.Abs(beta));
            d[leftSize] = zero;
            i = 0;
            for (; (i < nSize); i += 1)
            {
                if (Mathematics.Operations<A>.GreaterThan(Mathematics.Operations<A>.Abs(d[i]), orgnrm))
                {
                    orgnrm = Mathematics.Operations<A>.Abs(d[i]);
                }
            }

            // d, alpha and beta are divided by orgnrm so the merge works on magnitudes of at most
            // one; d is multiplied back after Dlasd3.
            ManagedLapack<A>.Dlascl('G', 0, 0, orgnrm, one, nSize, 1, d.AsArray2DFrom(0, nSize), out info);
            alpha = Mathematics.Operations<A>.Divide(alpha, orgnrm);
            beta = Mathematics.Operations<A>.Divide(beta, orgnrm);
            // The same buffer regions flow from Dlasd2 into Dlasd3: z, dsigma, u2, vt2, idxc, and
            // the coltyp area, which Dlasd3 reads as its group sizes ctot. The root count returned
            // by Dlasd2 sets q's leading dimension.
            ManagedLapack<A>.Dlasd2(leftSize, rightSize, sqre, out deflatedSize, d, work.From(iz), alpha, beta, u, vt, work.From(isigma), work.AsArray2DFrom(iu2, ldu2), work.AsArray2DFrom(ivt2, ldvt2), iwork.From(idxp), iwork.From(idx), iwork.From(idxc), idxq, iwork.From(coltyp), out info);
            ldq = deflatedSize;
            ManagedLapack<A>.Dlasd3(leftSize, rightSize, sqre, deflatedSize, d, work.AsArray2DFrom(iq, ldq), work.From(isigma), u, work.AsArray2DFrom(iu2, ldu2), vt, work.AsArray2DFrom(ivt2, ldvt2), iwork.From(idxc), iwork.From(coltyp), work.From(iz), out info);
            // If Dlasd3 fails, the method returns with d still scaled.
            if ((info != 0))
            {
                return;
            }

            ManagedLapack<A>.Dlascl('G', 0, 0, one, orgnrm, nSize, 1, d.AsArray2DFrom(0, nSize), out info);
            // idxq receives the order that merges the first deflatedSize values, read forward,
            // with the remaining ones read backward (strides 1 and -1).
            int n1 = deflatedSize;
            n2 = (nSize - deflatedSize);
            ManagedLapack<A>.Dlamrg(n1, n2, d, 1, -1, idxq);
        }
        // Purpose: DLAS2 computes the singular values of the 2-by-2 matrix [ F G ; 0 H ],
        // returning the smaller one in SSMIN and the larger one in SSMAX.
        public static void Dlas2(A f, A g, A h, out A ssmin, out A ssmax)
        {
            ssmin = Mathematics.Operations<A>.Zero;
            ssmax = Mathematics.Operations<A>.Zero;
            A zero = Mathematics.Operations<A>.Zero;
            A one = Mathematics.Operations<A>.One;
            A two = Mathematics.Operations<A>.FromInt32(2);
            A asValue = Mathematics.Operations<A>.Zero;
            A atValue = Mathematics.Operations<A>.Zero;
            A au = Mathematics.Operations<A>.Zero;
            A scale = Mathematics.Operations<A>.Zero;
            A fhmn = Mathematics.Operations<A>.Zero;
            A fhmx = Mathematics.Operations<A>.Zero;
            A ga = Mathematics.Operations<A>.Zero;
            A ha = Mathematics.Operations<A>.Zero;
            // Only magnitudes are used, so both results are nonnegative, and in every branch
            // ssmin·ssmax equals fhmn·fhmx, i.e. |f·h|.
            A fa = Mathematics.Operations<A>.Abs(f);
            ga = Mathematics.Operations<A>.Abs(g);
            ha = Mathematics.Operations<A>.Abs(h);
            fhmn = Mathematics.Math<A>.Min(fa, ha);
            fhmx = Mathematics.Math<A>.Max(fa, ha);
            // A zero diagonal entry makes the matrix singular, so ssmin is 0 and ssmax is the
            // length of (fhmx, ga), scaled by the larger to avoid overflow; e.g. f 0, g 3, h 4
            // gives 4·sqrt(1+0.5625) = 5.
            if (Mathematics.Operations<A>.EqualTo(fhmn, zero))
            {
                ssmin = zero;
                if (Mathematics.Operations<A>.EqualTo(fhmx, zero))
                {
                    ssmax = ga;
                }
                else
                {
                    ssmax = Mathematics.Operations<A>.Multiply(Mathematics.Math<A>.Max(fhmx, ga), Mathematics.Operations<A>.Sqrt(Mathematics.Operations<A>.Add(one, Mathematics.Math<A>.Pow(Mathematics.Operations<A>.Divide(Mathematics.Math<A>.Min(fhmx, ga), Mathematics.Math<A>.Max(fhmx, ga)), 2))));
                }

                return;
            }

            // When |g| is below the larger diagonal entry, every ratio is taken to fhmx and stays
            // at most one; e.g. f 2, g 0, h 1 gives as 1.5, at 0.5, au 0 and scale 1, so ssmin is
            // 1 and ssmax is 2.
            if (Mathematics.Operations<A>.LessThan(ga, fhmx))
            {
                asValue = Mathematics.Operations<A>.Add(one, Mathematics.Operations<A>.Divide(fhmn, fhmx));
                atValue = Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Subtract(fhmx, fhmn), fhmx);
                au = Mathematics.Math<A>.Pow(Mathematics.Operations<A>.Divide(ga, fhmx), 2);
                scale = Mathematics.Operations<A>.Divide(two, Mathematics.Operations<A>.Add(Mathematics.Operations<A>.Sqrt(Mathematics.Operations<A>.Add(Mathematics.Operations<A>.Multiply(asValue, asValue), au)), Mathematics.Operations<A>.Sqrt(Mathematics.Operations<A>.Add(Mathematics.Operations<A>.Multiply(atValue, atValue), au))));
                ssmin = Mathematics.Operations<A>.Multiply(fhmn, scale);
                ssmax = Mathematics.Operations<A>.Divide(fhmx, scale);
            }
            else
            {
                // Otherwise ratios are taken to |g|. au is zero only when fhmx/ga underflows, and
                // then ssmin falls back to fhmn·fhmx/ga with ssmax equal to ga.
                au = Mathematics.Operations<A>.Divide(fhmx, ga);
                if (Mathematics.Operations<A>.EqualTo(au, zero))
                {
                    ssmin = Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Multiply(fhmn, fhmx), ga);
                    ssmax = ga;
                }
                else
                {
                    // e.g. f 1, g 2, h 1: au 0.5, as 2, at 0, scale 1/(sqrt 2 + 1) ≈ 0.414, so
                    // ssmin ≈ 0.414 and ssmax ≈ 2.414, i.e. sqrt 2 - 1 and sqrt 2 + 1.
                    asValue = Mathematics.Operations<A>.Add(one, Mathematics.Operations<A>.Divide(fhmn, fhmx));
                    atValue = Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.Subtract(fhmx, fhmn), fhmx);
                    scale = Mathematics.Operations<A>.Divide(one, Mathematics.Operations<A>.Add(Mathematics.Operations<A>.Sqrt(Mathematics.Operations<A>.Add(one, Mathematics.Math<A>.Pow(Mathematics.Operations<A>.Multiply(asValue, au), 2))), Mathematics.Operations<A>.Sqrt(Mathematics.Operations<A>.Add(one, Mathematics.Math<A>.Pow(Mathematics.Operations<A>.Multiply(atValue, au), 2)))));
                    ssmin = Mathematics.Operations<A>.Multiply(Mathematics.Operations<A>.Multiply(fhmn, scale), au);
                    ssmin = Mathematics.Operations<A>.Add(ssmin, ssmin);
                    ssmax = Mathematics.Operations<A>.Divide(ga, Mathematics.Operations<A>.Add(scale, scale));
                }
            }
        }
    }
}
