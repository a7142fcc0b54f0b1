/*
 * Holds three generic dense-matrix kernels that work for any numeric type A, with all arithmetic
 * going through Operations<A> and Math<A>. Dlahqr runs double-shift QR sweeps on rows and columns
 * low..high of an upper Hessenberg matrix. It deflates one- and two-row blocks from the bottom and
 * stores their eigenvalues in two arrays. When asked, it applies every transformation to the whole
 * matrix and accumulates the transformations into z. Dlaset writes one value off the diagonal and
 * another on it, in all of a matrix or in its strictly upper or lower part. Dlarft combines count
 * elementary reflectors, stored in the columns or rows of a matrix, into the triangular factor of
 * one block reflector; each method works in place on the arrays it is given and keeps no state
 * between calls.
 */
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;
namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// low, high, zLow and zHigh are one-based inclusive bounds, while h, z and the eigenvalue
        /// arrays are indexed zero-based, so row low is index low-1. On return info is 0 when every
        /// eigenvalue in the range has been found. Otherwise info is the one-based index of the
        /// bottom row of the block that did not converge; rows below it already hold their
        /// eigenvalues.
        /// </summary>
        public static void Dlahqr(bool wantT, bool wantZ, int size, int low, int high, Extreme.Collections.Array2D<A> h, Extreme.Collections.Array1D<A> realParts, Extreme.Collections.Array1D<A> imaginaryParts, int zLow, int zHigh, Extreme.Collections.Array2D<A> z, out int info)
        {
            info = 0;
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            A two = Operations<A>.FromInt32(2);
            // Coefficients of the artificial shift block used on sweeps 10 and 20: 0.75 and
            // -0.4375 times a local subdiagonal scale.
            A shiftFactor1 = Operations<A>.Divide(Operations<A>.FromInt32(3), Operations<A>.FromInt32(4));
            A shiftFactor2 = Operations<A>.Negate(Operations<A>.FromDouble.Invoke(0.4375));
            A aa = Operations<A>.Zero;
            A ab = Operations<A>.Zero;
            A bb = Operations<A>.Zero;
            A cosine = Operations<A>.Zero;
            A det = Operations<A>.Zero;
            A h11 = Operations<A>.Zero;
            A h12 = Operations<A>.Zero;
            A h21 = Operations<A>.Zero;
            A h21s = Operations<A>.Zero;
            A h22 = Operations<A>.Zero;
            A rt1i = Operations<A>.Zero;
            A rt1r = Operations<A>.Zero;
            A rt2i = Operations<A>.Zero;
            A rt2r = Operations<A>.Zero;
            A rtDisc = Operations<A>.Zero;
            A scale = Operations<A>.Zero;
            A safeMax = Operations<A>.Zero;
            A safeMin = Operations<A>.Zero;
            A smallNum = Operations<A>.Zero;
            A sine = Operations<A>.Zero;
            A sum = Operations<A>.Zero;
            A t1 = Operations<A>.Zero;
            A t2 = Operations<A>.Zero;
            A t3 = Operations<A>.Zero;
            A trace = Operations<A>.Zero;
            A test = Operations<A>.Zero;
            A ulp = Operations<A>.Zero;
            A v2 = Operations<A>.Zero;
            A v3 = Operations<A>.Zero;
            int i = 0;
            int updateStart = 0;
            int updateEnd = 0;
            int iteration = 0;
            int maxIterations = 0;
            int j = 0;
            int k = 0;
            int l = 0;
            int m = 0;
            int activeSize = 0;
            int reflectorSize = 0;
            int zRows = 0;
            // Work vector of three entries. It first holds the start of the shift polynomial's
            // first column, then the Householder vector that Dlarfg returns, with beta in slot 0.
            Extreme.Collections.Array1D<A> reflector = new Array1D<A>(3);
            if (size == 0)
            {
                return;
            }
            // A one-row active block needs no iteration, because its diagonal entry is the
            // eigenvalue.
            if (low == high)
            {
                realParts[low - 1] = h[low - 1, low - 1];
                imaginaryParts[low - 1] = zero;
                return;
            }
            // Zeroes the second and third subdiagonals of the active block, and then the one entry
            // the loop misses, h[high-1, high-3]. The bulge chase reads and updates entries up to
            // three rows below the diagonal, so leftover values there would leak into the
            // reflectors.
            j = low - 1;
            for (; j <= high - 4; j++)
            {
                h[j + 2, j] = zero;
                h[j + 3, j] = zero;
            }
            if (low <= high - 2)
            {
                h[high - 1, high - 3] = zero;
            }
            activeSize = high - low + 1;
            zRows = zHigh - zLow + 1;
            // smallNum is an absolute floor: a subdiagonal entry at or below it counts as zero
            // whatever its neighbours. For a 100-row block it equals safeMin * 100 / ulp.
            safeMin = ManagedLapack<A>.Dlamch("SAFE MINIMUM");
            safeMax = Operations<A>.Divide(one, safeMin);
            ManagedLapack<A>.Dlabad(ref safeMin, ref safeMax);
            ulp = ManagedLapack<A>.Dlamch("PRECISION");
            smallNum = Operations<A>.Multiply(safeMin, Operations<A>.Divide(Operations<A>.FromInt32(activeSize), ulp));
            // With wantT, row and column updates span the whole matrix for the entire run.
            // Otherwise they are reset on each sweep to the active block only.
            if (wantT)
            {
                updateStart = 0;
                updateEnd = size;
            }
            // Sweep budget for each deflation. A 4-row block gets 30 * 10 = 300 and a 25-row block
            // gets 750; the loop bound is inclusive, so one more sweep than that runs.
            maxIterations = 30 * System.Math.Max(10, activeSize);
            // i is the zero-based bottom row of the unreduced part. Each outer pass peels a one-
            // or two-row block off the bottom and moves i above it, ending once i falls below
            // low-1.
            i = high - 1;
            while (true)
            {
                // l keeps its value across the sweeps of one pass, so later split searches look
                // only below the last split found.
                l = low - 1;
                if (i + 1 < low)
                {
                    break;
                }
                bool deflated = false;
                iteration = 0;
                // Each pass looks for a split, then either stops to deflate or runs one
                // double-shift sweep over rows l..i.
                for (; iteration <= maxIterations; iteration++)
                {
                    k = i;
                    // Scans upward from the bottom for the lowest negligible subdiagonal entry
                    // h[k,k-1]. If none is found the loop ends with k == l.
                    for (; k >= l + 1; k--)
                    {
                        if (Operations<A>.LessThanOrEqual(Operations<A>.Abs.Invoke(h[k, k - 1]), smallNum))
                        {
                            break;
                        }
                        // Relative test against ulp times the two adjacent diagonal magnitudes.
                        // When both are zero, neighbouring subdiagonal entries inside the block
                        // are borrowed, so the test does not compare against zero.
                        test = Operations<A>.Add(Operations<A>.Abs.Invoke(h[k - 1, k - 1]), Operations<A>.Abs.Invoke(h[k, k]));
                        if (Operations<A>.EqualTo(test, zero))
                        {
                            if (k + -1 >= low)
                            {
                                test = Operations<A>.Add(test, Operations<A>.Abs.Invoke(h[k - 1, k + -2]));
                            }
                            if (k + 2 <= high)
                            {
                                test = Operations<A>.Add(test, Operations<A>.Abs.Invoke(h[k + 1, k]));
                            }
                        }
                        if (Operations<A>.LessThanOrEqual(Operations<A>.Abs.Invoke(h[k, k - 1]), Operations<A>.Multiply(ulp, test)))
                        {
                            // Stricter second check on the 2x2 at rows k-1..k. ab and ba are the
                            // larger and smaller off-diagonal magnitudes, and aa and bb are the
                            // larger and smaller of |h[k,k]| and the diagonal difference. The
                            // split is accepted only if ba*(ab/scale) <= max(smallNum,
                            // ulp*bb*(aa/scale)); dividing by scale = aa + ab first keeps the
                            // products in range. If the check fails, the scan continues upward.
                            ab = Math<A>.Max(Operations<A>.Abs.Invoke(h[k, k - 1]), Operations<A>.Abs.Invoke(h[k - 1, k]));
                            A ba = Math<A>.Min(Operations<A>.Abs.Invoke(h[k, k - 1]), Operations<A>.Abs.Invoke(h[k - 1, k]));
                            aa = Math<A>.Max(Operations<A>.Abs.Invoke(h[k, k]), Operations<A>.Abs.Invoke(Operations<A>.Subtract(h[k - 1, k - 1], h[k, k])));
                            bb = Math<A>.Min(Operations<A>.Abs.Invoke(h[k, k]), Operations<A>.Abs.Invoke(Operations<A>.Subtract(h[k - 1, k - 1], h[k, k])));
                            scale = Operations<A>.Add(aa, ab);
                            if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(ba, Operations<A>.Divide(ab, scale)), Math<A>.Max(smallNum, Operations<A>.Multiply(ulp, Operations<A>.Multiply(bb, Operations<A>.Divide(aa, scale))))))
                            {
                                break;
                            }
                        }
                    }
                    // l is now the top row of the lowest unreduced block. Zeroing h[l,l-1] makes
                    // the split exact; this is skipped when l is already the top of the active
                    // range.
                    l = k;
                    if (l + 1 > low)
                    {
                        h[l, l - 1] = zero;
                    }
                    // The block l..i has one or two rows, so the sweep loop ends and its
                    // eigenvalues are stored below.
                    if (l + 1 >= i)
                    {
                        deflated = true;
                        break;
                    }
                    if (!wantT)
                    {
                        updateStart = l;
                        updateEnd = i + 1;
                    }
                    // After 10 or 20 sweeps without a split, the trailing 2x2 is replaced by an
                    // artificial block. It is built from two subdiagonal magnitudes near the top
                    // of the block (sweep 10) or near the bottom (sweep 20), which gives a
                    // different shift from the standard one.
                    if (iteration == 10)
                    {
                        scale = Operations<A>.Add(Operations<A>.Abs.Invoke(h[l + 1, l]), Operations<A>.Abs.Invoke(h[l + 2, l + 1]));
                        h11 = Operations<A>.Add(Operations<A>.Multiply(shiftFactor1, scale), h[l, l]);
                        h12 = Operations<A>.Multiply(shiftFactor2, scale);
                        h21 = scale;
                        h22 = h11;
                    }
                    else if (iteration == 20)
                    {
                        scale = Operations<A>.Add(Operations<A>.Abs.Invoke(h[i, i - 1]), Operations<A>.Abs.Invoke(h[i - 1, i + -2]));
                        h11 = Operations<A>.Add(Operations<A>.Multiply(shiftFactor1, scale), h[i, i]);
                        h12 = Operations<A>.Multiply(shiftFactor2, scale);
                        h21 = scale;
                        h22 = h11;
                    }
                    else
                    {
                        // Standard case: the shifts are the eigenvalues of the trailing 2x2 of the
                        // active block.
                        h11 = h[i - 1, i - 1];
                        h21 = h[i, i - 1];
                        h12 = h[i - 1, i];
                        h22 = h[i, i];
                    }
                    // The eigenvalues of the shift block are computed after dividing by the sum of
                    // its absolute entries, which keeps squares in range. An all-zero block gives
                    // zero shifts.
                    scale = Operations<A>.Add(Operations<A>.Add(Operations<A>.Add(Operations<A>.Abs.Invoke(h11), Operations<A>.Abs.Invoke(h12)), Operations<A>.Abs.Invoke(h21)), Operations<A>.Abs.Invoke(h22));
                    if (Operations<A>.EqualTo(scale, zero))
                    {
                        rt1r = zero;
                        rt1i = zero;
                        rt2r = zero;
                        rt2i = zero;
                    }
                    else
                    {
                        h11 = Operations<A>.Divide(h11, scale);
                        h21 = Operations<A>.Divide(h21, scale);
                        h12 = Operations<A>.Divide(h12, scale);
                        h22 = Operations<A>.Divide(h22, scale);
                        // trace is half the trace. det holds (h11-trace)(h22-trace) - h12*h21,
                        // which is the determinant minus trace squared, so det >= 0 means a
                        // complex pair trace ± i*sqrt(det). A negative det means two real roots
                        // trace ± sqrt(-det).
                        trace = Operations<A>.Divide(Operations<A>.Add(h11, h22), two);
                        det = Operations<A>.Subtract(Operations<A>.Multiply(Operations<A>.Subtract(h11, trace), Operations<A>.Subtract(h22, trace)), Operations<A>.Multiply(h12, h21));
                        rtDisc = Operations<A>.Sqrt.Invoke(Operations<A>.Abs.Invoke(det));
                        if (Operations<A>.GreaterThanOrEqual(det, zero))
                        {
                            rt1r = Operations<A>.Multiply(trace, scale);
                            rt2r = rt1r;
                            rt1i = Operations<A>.Multiply(rtDisc, scale);
                            rt2i = Operations<A>.Negate(rt1i);
                        }
                        else
                        {
                            rt1r = Operations<A>.Add(trace, rtDisc);
                            rt2r = Operations<A>.Subtract(trace, rtDisc);
                            // With two real roots, both shifts are set to the root nearer h22.
                            // Example: h11 = 1, h22 = 3 and zero off-diagonal entries give scale
                            // 4, scaled values 0.25 and 0.75, trace 0.5, det -0.0625 and roots
                            // 0.75 and 0.25. 0.75 matches h22, so both shifts become 3.
                            if (Operations<A>.LessThanOrEqual(Operations<A>.Abs.Invoke(Operations<A>.Subtract(rt1r, h22)), Operations<A>.Abs.Invoke(Operations<A>.Subtract(rt2r, h22))))
                            {
                                rt1r = Operations<A>.Multiply(rt1r, scale);
                                rt2r = rt1r;
                            }
                            else
                            {
                                rt2r = Operations<A>.Multiply(rt2r, scale);
                                rt1r = rt2r;
                            }
                            rt1i = zero;
                            rt2i = zero;
                        }
                    }
                    // Searches upward from i-2 for the row m where the bulge starts. At each m,
                    // reflector receives rows m..m+2 of the first column of (H - shift1)(H -
                    // shift2), divided by its 1-norm to stay in range. The search stops at m == l,
                    // or when h[m,m-1] is so small next to this vector that starting at m changes
                    // H only negligibly.
                    m = i + -2;
                    for (; m >= l; m--)
                    {
                        h21s = h[m + 1, m];
                        scale = Operations<A>.Add(Operations<A>.Add(Operations<A>.Abs.Invoke(Operations<A>.Subtract(h[m, m], rt2r)), Operations<A>.Abs.Invoke(rt2i)), Operations<A>.Abs.Invoke(h21s));
                        h21s = Operations<A>.Divide(h[m + 1, m], scale);
                        reflector[0] = Operations<A>.Subtract(Operations<A>.Add(Operations<A>.Multiply(h21s, h[m, m + 1]), Operations<A>.Multiply(Operations<A>.Subtract(h[m, m], rt1r), Operations<A>.Divide(Operations<A>.Subtract(h[m, m], rt2r), scale))), Operations<A>.Multiply(rt1i, Operations<A>.Divide(rt2i, scale)));
                        reflector[1] = Operations<A>.Multiply(h21s, Operations<A>.Subtract(Operations<A>.Subtract(Operations<A>.Add(h[m, m], h[m + 1, m + 1]), rt1r), rt2r));
                        reflector[2] = Operations<A>.Multiply(h21s, h[m + 2, m + 1]);
                        scale = Operations<A>.Add(Operations<A>.Add(Operations<A>.Abs.Invoke(reflector[0]), Operations<A>.Abs.Invoke(reflector[1])), Operations<A>.Abs.Invoke(reflector[2]));
                        reflector[0] = Operations<A>.Divide(reflector[0], scale);
                        reflector[1] = Operations<A>.Divide(reflector[1], scale);
                        reflector[2] = Operations<A>.Divide(reflector[2], scale);
                        if (m == l)
                        {
                            break;
                        }
                        if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(Operations<A>.Abs.Invoke(h[m, m - 1]), Operations<A>.Add(Operations<A>.Abs.Invoke(reflector[1]), Operations<A>.Abs.Invoke(reflector[2]))), Operations<A>.Multiply(Operations<A>.Multiply(ulp, Operations<A>.Abs.Invoke(reflector[0])), Operations<A>.Add(Operations<A>.Add(Operations<A>.Abs.Invoke(h[m - 1, m - 1]), Operations<A>.Abs.Invoke(h[m, m])), Operations<A>.Abs.Invoke(h[m + 1, m + 1])))))
                        {
                            break;
                        }
                    }
                    // Bulge chase: for each k from m to i-1, a reflector on rows and columns
                    // k..k+2 is applied from both sides, pushing the bulge down one row. On the
                    // last step, k == i-1, only two rows remain, so the reflector has length 2.
                    k = m;
                    for (; k < i; k++)
                    {
                        // Views of row k and column k of h and of column k of z; writes through
                        // them update the matrices directly.
                        Extreme.Collections.ArraySlice<A> hRow = h.Row(k);
                        Extreme.Collections.Array1D<A> hColumn = h.Column(k);
                        Extreme.Collections.Array1D<A> zColumn = z.Column(k);
                        reflectorSize = System.Math.Min(3, i - k + 1);
                        // After the first step, the reflector comes from the bulge in column k-1,
                        // rows k onward. At k == m it is the vector from the shift search.
                        if (k > m)
                        {
                            linearAlgebra.Copy(reflectorSize, (ArraySlice<A>)h.ColumnFrom(k, k - 1), (ArraySlice<A>)reflector);
                        }
                        // Dlarfg overwrites reflector[0] with beta and the tail with v, whose
                        // first entry is an implied 1, and returns tau in t1.
                        ManagedLapack<A>.Dlarfg(reflectorSize, ref reflector.Values[reflector.GetIndex(0)], reflector.From(1, 1), out t1);
                        if (k > m)
                        {
                            // The reflector maps that column segment to (beta, 0, 0), so beta is
                            // written and the bulge entries are zeroed explicitly. The third entry
                            // exists only for a length-3 reflector.
                            h[k, k - 1] = reflector[0];
                            h[k + 1, k - 1] = zero;
                            if (k + 1 < i)
                            {
                                h[k + 2, k - 1] = zero;
                            }
                        }
                        else if (m > l)
                        {
                            // At the first step with m > l, the only nonzero entry of column m-1
                            // in these rows is h[m,m-1]. Applying I - t1*v*v^T with v0 = 1 to (h,
                            // 0, 0) leaves h*(1 - t1) in that entry, and the entries below it stay
                            // zero.
                            h[k, k - 1] = Operations<A>.Multiply(h[k, k - 1], Operations<A>.Subtract(one, t1));
                        }
                        // t2 and t3 are precomputed as t1*v2 and t1*v3, so each element update is
                        // x_r -= sum * t_r with sum = v^T x.
                        v2 = reflector[1];
                        t2 = Operations<A>.Multiply(t1, v2);
                        if (reflectorSize == 3)
                        {
                            v3 = reflector[2];
                            t3 = Operations<A>.Multiply(t1, v3);
                            // Left application: rows k..k+2 across columns k..updateEnd-1.
                            j = k;
                            for (; j < updateEnd; j++)
                            {
                                sum = Operations<A>.Add(Operations<A>.Add(hRow[j], Operations<A>.Multiply(v2, h[k + 1, j])), Operations<A>.Multiply(v3, h[k + 2, j]));
                                hRow[j] = Operations<A>.Subtract(hRow[j], Operations<A>.Multiply(sum, t1));
                                h[k + 1, j] = Operations<A>.Subtract(h[k + 1, j], Operations<A>.Multiply(sum, t2));
                                h[k + 2, j] = Operations<A>.Subtract(h[k + 2, j], Operations<A>.Multiply(sum, t3));
                            }
                            // Right application: columns k..k+2 down to row min(k+3, i). Rows
                            // below k+3 are zero in these columns, so they are skipped.
                            j = updateStart;
                            for (; j < System.Math.Min(k + 4, i + 1); j++)
                            {
                                sum = Operations<A>.Add(Operations<A>.Add(hColumn[j], Operations<A>.Multiply(v2, h[j, k + 1])), Operations<A>.Multiply(v3, h[j, k + 2]));
                                hColumn[j] = Operations<A>.Subtract(hColumn[j], Operations<A>.Multiply(sum, t1));
                                h[j, k + 1] = Operations<A>.Subtract(h[j, k + 1], Operations<A>.Multiply(sum, t2));
                                h[j, k + 2] = Operations<A>.Subtract(h[j, k + 2], Operations<A>.Multiply(sum, t3));
                            }
                            // z is accumulated over rows zLow-1..zHigh-1, independent of
                            // updateStart and updateEnd.
                            if (wantZ)
                            {
                                j = zLow - 1;
                                for (; j < zHigh; j++)
                                {
                                    sum = Operations<A>.Add(Operations<A>.Add(zColumn[j], Operations<A>.Multiply(v2, z[j, k + 1])), Operations<A>.Multiply(v3, z[j, k + 2]));
                                    zColumn[j] = Operations<A>.Subtract(zColumn[j], Operations<A>.Multiply(sum, t1));
                                    z[j, k + 1] = Operations<A>.Subtract(z[j, k + 1], Operations<A>.Multiply(sum, t2));
                                    z[j, k + 2] = Operations<A>.Subtract(z[j, k + 2], Operations<A>.Multiply(sum, t3));
                                }
                            }
                        }
                        else if (reflectorSize == 2)
                        {
                            // Final step of a sweep: a two-element reflector on rows and columns
                            // i-1 and i, with the column update reaching down to row i.
                            j = k;
                            for (; j < updateEnd; j++)
                            {
                                sum = Operations<A>.Add(hRow[j], Operations<A>.Multiply(v2, h[k + 1, j]));
                                hRow[j] = Operations<A>.Subtract(hRow[j], Operations<A>.Multiply(sum, t1));
                                h[k + 1, j] = Operations<A>.Subtract(h[k + 1, j], Operations<A>.Multiply(sum, t2));
                            }
                            j = updateStart;
                            for (; j <= i; j++)
                            {
                                sum = Operations<A>.Add(hColumn[j], Operations<A>.Multiply(v2, h[j, k + 1]));
                                hColumn[j] = Operations<A>.Subtract(hColumn[j], Operations<A>.Multiply(sum, t1));
                                h[j, k + 1] = Operations<A>.Subtract(h[j, k + 1], Operations<A>.Multiply(sum, t2));
                            }
                            if (wantZ)
                            {
                                j = zLow - 1;
                                for (; j < zHigh; j++)
                                {
                                    sum = Operations<A>.Add(zColumn[j], Operations<A>.Multiply(v2, z[j, k + 1]));
                                    zColumn[j] = Operations<A>.Subtract(zColumn[j], Operations<A>.Multiply(sum, t1));
                                    z[j, k + 1] = Operations<A>.Subtract(z[j, k + 1], Operations<A>.Multiply(sum, t2));
                                }
                            }
                        }
                    }
                }
                // The sweep budget ran out with no split. info becomes the one-based index of row
                // i and the method returns; eigenvalue entries for rows above the failed block are
                // left unwritten.
                if (!deflated)
                {
                    info = i + 1;
                    return;
                }
                if (l == i)
                {
                    realParts[i] = h[i, i];
                    imaginaryParts[i] = zero;
                }
                else if (l + 1 == i)
                {
                    // Dlanv2 receives references into h and into the eigenvalue arrays. It
                    // rewrites the 2x2 block in standard form and stores both eigenvalues in
                    // place, and cosine and sine describe the rotation it applied.
                    ref A h11Ref = ref h.Values[h.GetIndex(i - 1, i - 1)];
                    ref A h12Ref = ref h.Values[h.GetIndex(i - 1, i)];
                    ref A h21Ref = ref h.Values[h.GetIndex(i, i - 1)];
                    ref A h22Ref = ref h.Values[h.GetIndex(i, i)];
                    ref A realPart1Ref = ref realParts.Values[realParts.GetIndex(i - 1)];
                    ref A imaginaryPart1Ref = ref imaginaryParts.Values[imaginaryParts.GetIndex(i - 1)];
                    ref A realPart2Ref = ref realParts.Values[realParts.GetIndex(i)];
                    ManagedLapack<A>.Dlanv2(ref h11Ref, ref h12Ref, ref h21Ref, ref h22Ref, out realPart1Ref, out imaginaryPart1Ref, out realPart2Ref, out imaginaryParts.Values[imaginaryParts.GetIndex(i)], out cosine, out sine);
                    // With wantT, the same rotation goes to the rest of rows i-1 and i (columns
                    // i+1..updateEnd-1) and of columns i-1 and i (rows updateStart..i-2), keeping
                    // the full matrix similar. A count of zero leaves that part unchanged.
                    if (wantT)
                    {
                        if (updateEnd > i + 1)
                        {
                            linearAlgebra.Rotate(updateEnd - i - 1, h.RowFrom(i - 1, i + 1), h.RowFrom(i, i + 1), cosine, sine);
                        }
                        linearAlgebra.Rotate(i - updateStart - 1, (ArraySlice<A>)h.ColumnFrom(updateStart, i - 1), (ArraySlice<A>)h.ColumnFrom(updateStart, i), cosine, sine);
                    }
                    if (wantZ)
                    {
                        // Rotates columns i-1 and i of z over its zRows rows starting at zLow-1.
                        linearAlgebra.Rotate(zRows, (ArraySlice<A>)z.ColumnFrom(zLow - 1, i - 1), (ArraySlice<A>)z.ColumnFrom(zLow - 1, i), cosine, sine);
                    }
                }
                // Continues with the part above the block just deflated.
                i = l - 1;
            }
        }
        /// <summary>
        /// MatrixTriangle.Upper fills only the strictly upper part, Lower only the strictly lower
        /// part, and any other value every entry. The first min(rows, columns) diagonal entries are
        /// then set to diagonalValue, overwriting the fill in the full case. Entries outside the
        /// chosen part are left as they are.
        /// </summary>
        public static void Dlaset(MatrixTriangle triangle, int rows, int columns, A offDiagonalValue, A diagonalValue, Extreme.Collections.Array2D<A> matrix)
        {
            int i = 0;
            int j = 0;
            if (triangle == MatrixTriangle.Upper)
            {
                // Column j gets its first min(j, rows) entries. For a 2x4 matrix that is row 0 of
                // column 1 and rows 0..1 of columns 2 and 3; column 0 gets none.
                j = 1;
                for (; j < columns; j++)
                {
                    Extreme.Collections.Array1D<A> column = matrix.Column(j);
                    VectorOperations.SetValue<A>(System.Math.Min(j, rows), offDiagonalValue, column);
                }
            }
            else if (triangle == MatrixTriangle.Lower)
            {
                // Column j is filled from row j+1 to the bottom, rows-j-1 entries. Columns at or
                // past the row count have no entries below the diagonal, so the loop stops at
                // min(rows, columns).
                j = 0;
                for (; j < System.Math.Min(rows, columns); j++)
                {
                    Extreme.Collections.Array1D<A> column = matrix.Column(j);
                    VectorOperations.SetValue<A>(rows - j - 1, offDiagonalValue, column.From(j + 1));
                }
            }
            else
            {
                // Fills every entry; the diagonal is overwritten by the loop below.
                j = 0;
                for (; j < columns; j++)
                {
                    Extreme.Collections.Array1D<A> column = matrix.Column(j);
                    VectorOperations.SetValue<A>(rows, offDiagonalValue, column);
                }
            }
            i = 0;
            while (i < System.Math.Min(rows, columns))
            {
                matrix[i, i] = diagonalValue;
                i++;
            }
        }
        /// <summary>
        /// direction 'F' builds an upper triangular factor front to back; any other character
        /// builds a lower triangular one back to front. storage 'C' reads reflector vectors from
        /// the columns of reflectors, and any other character reads them from the rows. order is
        /// the vector length and count the number of reflectors, and an order of 0 writes nothing.
        /// </summary>
        public static void Dlarft(char direction, char storage, int order, int count, Extreme.Collections.Array2D<A> reflectors, Extreme.Collections.Array1D<A> tau, Extreme.Collections.Array2D<A> factor)
        {
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            int i = 0;
            int j = 0;
            int previousLast = 0;
            int last = 0;
            if (order == 0)
            {
                return;
            }
            if (direction == 'F')
            {
                // previousLast is an exclusive bound on the positions where earlier reflectors can
                // be nonzero. It starts at order, so the first reflector is not clipped.
                previousLast = order;
                i = 0;
                for (; i < count; i++)
                {
                    Extreme.Collections.Array1D<A> factorColumn = factor.Column(i);
                    Extreme.Collections.Array1D<A> reflectorColumn = reflectors.Column(i);
                    Extreme.Collections.ArraySlice<A> reflectorRow = reflectors.Row(i);
                    previousLast = System.Math.Max(i + 1, previousLast);
                    // A zero tau makes H(i) the identity, so column i of the factor is zero
                    // through the diagonal.
                    if (Operations<A>.EqualTo(tau[i], zero))
                    {
                        VectorOperations.SetValue<A>(i + 1, zero, factorColumn);
                    }
                    else
                    {
                        if (storage == 'C')
                        {
                            // Finds the last nonzero entry of v_i below its implied unit at row i.
                            // If there is none, last stays at i.
                            last = order - 1;
                            for (; last >= i + 1; last--)
                            {
                                if (Operations<A>.NotEqualTo(reflectorColumn[last], zero))
                                {
                                    break;
                                }
                            }
                            // The unit entry of v_i meets row i of the earlier vectors: T(j,i) =
                            // -tau_i * V(i,j).
                            j = 0;
                            for (; j < i; j++)
                            {
                                factorColumn[j] = Operations<A>.Negate(Operations<A>.Multiply(tau[i], reflectorRow[j]));
                            }
                            // Adds -tau_i * V(i+1..j, 0..i-1)^T * v_i(i+1..j), cut off at the
                            // smaller of v_i's extent and previousLast, because products past
                            // either bound are zero. Example: with order 5, previousLast 5 and
                            // column 1 nonzero to row 3, j = 3, so rows 2..3 are used.
                            j = System.Math.Min(last + 1, previousLast) - 1;
                            linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.Transpose, j - i, i, Operations<A>.Negate(tau[i]), reflectors.From(i + 1, 0), (ArraySlice<A>)reflectors.ColumnFrom(i + 1, i), one, (ArraySlice<A>)factor.Column(i));
                        }
                        else
                        {
                            last = order - 1;
                            for (; last >= i + 1; last--)
                            {
                                if (Operations<A>.NotEqualTo(reflectorRow[last], zero))
                                {
                                    break;
                                }
                            }
                            j = 0;
                            for (; j < i; j++)
                            {
                                factorColumn[j] = Operations<A>.Negate(Operations<A>.Multiply(tau[i], reflectorColumn[j]));
                            }
                            j = System.Math.Min(last + 1, previousLast) - 1;
                            linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, i, j - i, Operations<A>.Negate(tau[i]), reflectors.From(0, i + 1), reflectors.RowFrom(i, i + 1), one, (ArraySlice<A>)factor.Column(i));
                        }
                        // Multiplies the new column by the upper triangle T(0..i-1, 0..i-1) built
                        // so far, then puts tau on the diagonal.
                        linearAlgebra.TriangularMultiplyInPlace(MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, i, factor, (ArraySlice<A>)factor.Column(i));
                        factor[i, i] = tau[i];
                        // The first reflector sets previousLast from its own extent; later ones
                        // widen it to the largest extent seen.
                        if (i + 1 > 1)
                        {
                            previousLast = System.Math.Max(previousLast, last + 1);
                        }
                        else
                        {
                            previousLast = last + 1;
                        }
                    }
                }
                return;
            }
            // Backward order: v_i has its implied unit at position order-count+i, zeros after it
            // and possibly nonzero entries before it. previousLast then tracks the earliest
            // position that can be nonzero.
            previousLast = 1;
            i = count - 1;
            for (; i >= 0; i--)
            {
                Extreme.Collections.Array1D<A> factorColumn = factor.Column(i);
                Extreme.Collections.Array1D<A> reflectorColumn = reflectors.Column(i);
                Extreme.Collections.ArraySlice<A> reflectorRow = reflectors.Row(i);
                if (Operations<A>.EqualTo(tau[i], zero))
                {
                    // A zero tau clears T(i..count-1, i).
                    VectorOperations.SetValue<A>(count - i, zero, factorColumn.From(i));
                }
                else
                {
                    // The last reflector has no later ones to couple with, so only its diagonal
                    // entry is set.
                    if (i + 1 < count)
                    {
                        if (storage == 'C')
                        {
                            // Finds the first nonzero entry of column i among rows 0..i-1, or
                            // leaves last at i if there is none.
                            last = 0;
                            for (; last < i; last++)
                            {
                                if (Operations<A>.NotEqualTo(reflectorColumn[last], zero))
                                {
                                    break;
                                }
                            }
                            // The unit entry of v_i, at row order-count+i, meets the later
                            // vectors: T(j,i) = -tau_i * V(order-count+i, j).
                            j = i + 1;
                            for (; j < count; j++)
                            {
                                factorColumn[j] = Operations<A>.Negate(Operations<A>.Multiply(tau[i], reflectors[order - count + i, j]));
                            }
                            // Accumulates over rows from the later of v_i's first nonzero and
                            // previousLast-1 up to the row before the unit entry, into
                            // T(i+1..count-1, i).
                            j = System.Math.Max(last + 1, previousLast) - 1;
                            linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.Transpose, order - count + i - j, count - i - 1, Operations<A>.Negate(tau[i]), reflectors.From(j, i + 1), (ArraySlice<A>)reflectors.ColumnFrom(j, i), one, (ArraySlice<A>)factor.ColumnFrom(i + 1, i));
                        }
                        else
                        {
                            // Same steps for vectors stored in rows: scan row i, read column
                            // order-count+i, then use a non-transposed product.
                            last = 0;
                            for (; last < i; last++)
                            {
                                if (Operations<A>.NotEqualTo(reflectorRow[last], zero))
                                {
                                    break;
                                }
                            }
                            j = i + 1;
                            for (; j < count; j++)
                            {
                                factorColumn[j] = Operations<A>.Negate(Operations<A>.Multiply(tau[i], reflectors[j, order - count + i]));
                            }
                            j = System.Math.Max(last + 1, previousLast) - 1;
                            linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, count - i - 1, order - count + i - j, Operations<A>.Negate(tau[i]), reflectors.From(i + 1, j), reflectors.RowFrom(i, j), one, (ArraySlice<A>)factor.ColumnFrom(i + 1, i));
                        }
                        // Multiplies by the lower triangular trailing block T(i+1.., i+1..) built
                        // on earlier passes.
                        linearAlgebra.TriangularMultiplyInPlace(MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, count - i - 1, factor.From(i + 1, i + 1), (ArraySlice<A>)factor.ColumnFrom(i + 1, i));
                        // previousLast narrows to the smallest starting position seen.
                        if (i + 1 > 1)
                        {
                            previousLast = System.Math.Min(previousLast, last + 1);
                        }
                        else
                        {
                            previousLast = last + 1;
                        }
                    }
                    // Every reflector with a nonzero tau, including the last, gets tau on the
                    // diagonal.
                    factor[i, i] = tau[i];
                }
            }
        }
    }
}
