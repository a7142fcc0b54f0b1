/*
 * Performs one multishift QR sweep on the active block top..bottom of the upper Hessenberg matrix
 * h. Shifts are first grouped into pairs, and each pair seeds a small bulge. The bulges are then
 * chased down the diagonal by 3-element reflectors, with a 2-element reflector where a bulge meets
 * the bottom edge. The outer loop walks the diagonal in chunks of 3*bulgeCount-2 positions; each
 * step rebuilds every bulge's reflector, applies it to h from both sides, folds it into the
 * accumulator or straight into zMatrix, and clears negligible subdiagonal entries. With
 * accumulation on, the parts of h and zMatrix outside a chunk are updated afterwards by block
 * products. The integer arguments top, bottom, order, zLow and zHigh are 1-based while every array
 * is indexed from 0, so most index expressions subtract one.
 */
using System;
using Extreme.Collections;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// realShifts and imaginaryShifts hold shiftCount shifts and are reordered in place;
        /// reflectors needs at least 3 rows and one column per bulge; when accumulating, the
        /// accumulator must be at least kdu x kdu, horizontalWork at least kdu rows by
        /// horizontalBlockSize columns, and verticalWork at least verticalBlockSize rows by kdu
        /// columns, where kdu is derived below.
        /// </summary>
        public static void Dlaqr5(bool wantT, bool wantZ, int accumulateMode, int order, int top, int bottom, int shiftCount, Array1D<A> realShifts, Array1D<A> imaginaryShifts, Array2D<A> h, int zLow, int zHigh, Array2D<A> zMatrix, Array2D<A> reflectors, Array2D<A> accumulator, int verticalBlockSize, Array2D<A> verticalWork, int horizontalBlockSize, Array2D<A> horizontalWork)
        {
            // Supplies the dense and triangular block products, which are used only in the wrap-up
            // at the end of each chunk.
            var linearAlgebra = Mathematics.CoreImplementations<A>.LinearAlgebra;

            var zero = Mathematics.Operations<A>.Zero;
            var one = Mathematics.Operations<A>.One;
            var alpha = Mathematics.Operations<A>.Zero;
            var beta = Mathematics.Operations<A>.Zero;
            var h11 = Mathematics.Operations<A>.Zero;
            var h12 = Mathematics.Operations<A>.Zero;
            var h21 = Mathematics.Operations<A>.Zero;
            // refSum carries the scalar tau*(x1 + v1*x2 + v2*x3) when a reflector with vector (1,
            // v1, v2) is applied to entries x1..x3; those entries then lose refSum, refSum*v1 and
            // refSum*v2 in turn, which is the pattern every update below follows.
            var refSum = Mathematics.Operations<A>.Zero;
            var safeMaximum = Mathematics.Operations<A>.Zero;
            var safeMinimum = Mathematics.Operations<A>.Zero;
            var scale = Mathematics.Operations<A>.Zero;
            var smallNumber = Mathematics.Operations<A>.Zero;
            var swap = Mathematics.Operations<A>.Zero;
            var test1 = Mathematics.Operations<A>.Zero;
            var test2 = Mathematics.Operations<A>.Zero;
            var ulp = Mathematics.Operations<A>.Zero;
            int i = 0;
            int i2 = 0;
            int i4 = 0;
            int incol = 0;
            int j = 0;
            int j2 = 0;
            int j4 = 0;
            int jBottom = 0;
            int jColumn = 0;
            int jLength = 0;
            int jRow = 0;
            int jTop = 0;
            int k = 0;
            int k1 = 0;
            int kdu = 0;
            int kms = 0;
            int knz = 0;
            int krcol = 0;
            int kzs = 0;
            int bulge = 0;
            int m22 = 0;
            int mBottom = 0;
            int mEnd = 0;
            int mStart = 0;
            int mTop = 0;
            int bulgeCount = 0;
            int ndcol = 0;
            int evenShifts = 0;
            int nu = 0;
            bool accumulate = false;
            bool blocked22 = false;
            bool bump22 = false;
            // Scratch for a trial reflector, built only when a bulge must be rebuilt from the
            // shifts instead of taken from column k.
            var vt = new Array1D<A>(3);

            // With fewer than two shifts no bulge can be formed, and with top >= bottom there is
            // no subdiagonal to sweep; both cases return before the shifts or h are touched.
            if (shiftCount < 2)
                return;
            if (top >= bottom)
                return;

            //     INITIALIZE

            for (i = 0; i <= shiftCount - 3; i += 2)
            {
                // Conjugate pairs are expected to be adjacent; when entry i does not pair with
                // i+1, the three entries i..i+2 rotate left so that pairs start on even indices.
                // Example: imaginary parts (0, 2, -2) become (2, -2, 0). The bound shiftCount-3
                // keeps i+2 in range.
                if (Mathematics.Operations<A>.NotEqualTo(imaginaryShifts[i], Mathematics.Operations<A>.Negate(imaginaryShifts[i + 1])))
                {
                    swap = realShifts[i];
                    realShifts[i] = realShifts[i + 1];
                    realShifts[i + 1] = realShifts[i + 2];
                    realShifts[i + 2] = swap;
                    swap = imaginaryShifts[i];
                    imaginaryShifts[i] = imaginaryShifts[i + 1];
                    imaginaryShifts[i + 1] = imaginaryShifts[i + 2];
                    imaginaryShifts[i + 2] = swap;
                }
            }
            // An odd count drops the last shift: 7 shifts give evenShifts = 6, that is three
            // bulges of two shifts each.
            evenShifts = shiftCount - shiftCount % 2;

            safeMinimum = ManagedLapack<A>.Dlamch("SAFE MINIMUM");
            safeMaximum = Mathematics.Operations<A>.Divide(one, safeMinimum);
            ManagedLapack<A>.Dlabad(ref safeMinimum, ref safeMaximum);
            ulp = ManagedLapack<A>.Dlamch("PRECISION");
            // smallNumber = safeMinimum*order/ulp is the absolute floor below which a subdiagonal
            // entry counts as negligible whatever its neighbours are.
            smallNumber = Mathematics.Operations<A>.Multiply(safeMinimum, Mathematics.Operations<A>.Divide(Mathematics.Operations<A>.FromInt32(order), ulp));

            // accumulateMode 1 or 2 routes reflectors into the accumulator and defers all work
            // outside the chunk; any other value applies them directly to h and zMatrix.
            accumulate = accumulateMode == 1 || accumulateMode == 2;
            // The structured 2x2 block wrap-up needs mode 2 and at least two bulges.
            blocked22 = evenShifts > 2 && accumulateMode == 2;
            // Zeroes the entry two rows below the diagonal at column top (1-based), so the block
            // is strictly Hessenberg before the first bulge is introduced.
            if (top + 2 <= bottom)
                h[top + 1, top - 1] = zero;
            bulgeCount = evenShifts / 2;
            // kdu = 6*bulgeCount-3 is the width of rows and columns one chunk touches and the
            // order of its accumulator; three bulges give 15.
            kdu = 6 * bulgeCount - 3;
            // The first chunk starts 3*(bulgeCount-1) positions above top, so the last bulge sits
            // exactly at top while the others lie virtually above the matrix and are filtered out
            // by mTop; three bulges with top = 1 give incol = -6.
            incol = 3 * (1 - bulgeCount) + top - 1;
            // bulgeCount is at least 1, so the step 3*bulgeCount-2 is positive and only the first
            // branch applies; incol advances by that step after each chunk, for example 7 for
            // three bulges.
            while (3 * bulgeCount - 2 > 0 ? incol <= bottom - 2 : incol >= bottom - 2)
            {
                // ndcol is the last column (1-based) covered by this chunk's accumulator, whose
                // local index 0 stands for zero-based position incol of h.
                ndcol = incol + kdu;

                // Setting the accumulator to the identity

                if (accumulate)
                {
                    // Resets the leading kdu x kdu block to the identity, so the accumulator
                    // collects only this chunk's reflectors.
                    ManagedLapack<A>.Dlaset(Mathematics.MatrixTriangle.UpperAndLower, kdu, kdu, zero, one, accumulator);
                }

                // Outer loop over positions along diagonal

                krcol = incol;
                // Each pass moves every active bulge down one position; bulge b (zero-based)
                // occupies zero-based rows and columns krcol+3b through krcol+3b+2.
                while (krcol <= Math.Min(incol + 3 * bulgeCount - 3, bottom - 2))
                {
                    // Starting column, ending column, number of elements

                    mTop = Math.Max(1, (top - krcol - -1) / 3 + 1);
                    // mBottom drops bulges that no longer fit above bottom.
                    mBottom = Math.Min(bulgeCount, (bottom - krcol) / 3);
                    // Example: three bulges, bottom = 10, krcol = 2 give mBottom = 2 and
                    // krcol+3*m22 = 8 = bottom-2, so bump22 marks zero-based bulge 2 as squeezed
                    // into a 2-element reflector at the lower edge.
                    m22 = mBottom;

                    // If the process overflows out of the diagonal bound, set
                    // a varaible to remember that this is the case and
                    // decrement the number of elements in the process

                    bump22 = mBottom < bulgeCount && krcol + 3 * m22 == bottom - 2;

                    // Initialize accumulating vectors.
                    // Start bulge chases


                    bulge = mTop - 1;
                    for (; bulge < mBottom; bulge++)
                    {
                        // k is zero-based, so the bulge's reflector acts on rows and columns
                        // k+1..k+3.
                        k = krcol + 3 * bulge - 1;

                        // Create rotation
                        // If we're just getting started along the diagonal, we need
                        // to create the rotation from scratch

                        if (k + 1 == top - 1)
                        {
                            // At the top there is no bulge to take over yet, so Dlaqr1 derives a
                            // 3-vector from the leading 3x3 block and shift pair 2*bulge,
                            // 2*bulge+1; that vector becomes the reflector.
                            ManagedLapack<A>.Dlaqr1(3, h.From(top - 1, top - 1), realShifts[2 * (bulge + 1) - 2], imaginaryShifts[2 * (bulge + 1) - 2],
                              realShifts[2 * (bulge + 1) - 1], imaginaryShifts[2 * (bulge + 1) - 1], reflectors.Column(bulge));
                            alpha = reflectors[0, bulge];
                            // Dlarfg writes the scale factor into row 0 of the column and the
                            // vector tail into rows 1-2; the leading entry of the vector is an
                            // implied one, as the update code relies on.
                            ManagedLapack<A>.Dlarfg(3, ref alpha, reflectors.ColumnFrom(1, bulge),
                              out reflectors.Values[reflectors.GetIndex(0, bulge)]);

                            // Continuing along diagonal (Case for all but the first in the
                            // set of rotations from the GZeroS routine)

                        }
                        else
                        {
                            // Otherwise the reflector comes from the bulge the previous step left
                            // in entries k+1..k+3 of column k; beta returns the value that
                            // survives in h[k+1,k].
                            beta = h[k + 1, k];
                            reflectors[1, bulge] = h[k + 2, k];
                            reflectors[2, bulge] = h[k + 3, k];
                            ManagedLapack<A>.Dlarfg(3, ref beta, reflectors.ColumnFrom(1, bulge),
                              out reflectors.Values[reflectors.GetIndex(0, bulge)]);

                            // Apply rotation to theta-hat 2x2 matrix

                            if (Mathematics.Operations<A>.NotEqualTo(h[k + 3, k], zero) || Mathematics.Operations<A>.NotEqualTo(h[k + 3, k + 1], zero) || Mathematics.Operations<A>.EqualTo(h[k + 3, k + 2], zero))
                            {
                                h[k + 1, k] = beta;
                                h[k + 2, k] = zero;
                                h[k + 3, k] = zero;
                            }
                            else
                            {
                                // The trial reflector is built from the 3x3 block at k+1 with this
                                // bulge's shifts. refSum then measures what applying it to column
                                // k would leave in rows k+2 and k+3, and that residue is compared
                                // with ulp times the three nearby diagonal entries.
                                ManagedLapack<A>.Dlaqr1(3, h.From(k + 1, k + 1), realShifts[2 * (bulge + 1) - 2], imaginaryShifts[2 * (bulge + 1) - 2],
                                  realShifts[2 * (bulge + 1) - 1], imaginaryShifts[2 * (bulge + 1) - 1], vt);
                                alpha = vt[0];
                                ManagedLapack<A>.Dlarfg(3, ref alpha, vt.From(1, 1), out vt.Values[vt.GetIndex(0)]);

                                // Compute temp1*(s2+temp2*s3)

                                refSum = Mathematics.Operations<A>.Multiply(vt[0], Mathematics.Operations<A>.Add(h[k + 1, k], Mathematics.Operations<A>.Multiply(vt[1], h[k + 2, k])));

                                // If resulting Givens rotation will not remove diagonal
                                // element to tolerance then give up

                                if (Mathematics.Operations<A>.GreaterThan(
                                  Mathematics.Operations<A>.Add(
                                    Mathematics.Operations<A>.Abs.Invoke(Mathematics.Operations<A>.Subtract(h[k + 2, k], Mathematics.Operations<A>.Multiply(refSum, vt[1]))),
                                    Mathematics.Operations<A>.Abs.Invoke(Mathematics.Operations<A>.Multiply(refSum, vt[2]))),
                                  Mathematics.Operations<A>.Multiply(ulp, Mathematics.Operations<A>.Add(
                                    Mathematics.Operations<A>.Add(Mathematics.Operations<A>.Abs.Invoke(h[k, k]), Mathematics.Operations<A>.Abs.Invoke(h[k + 1, k + 1])),
                                    Mathematics.Operations<A>.Abs.Invoke(h[k + 2, k + 2])))))
                                {
                                    // The residue is too large, so the reflector from column k is
                                    // kept and the column is reduced to beta over two zeros.
                                    h[k + 1, k] = beta;
                                    h[k + 2, k] = zero;
                                    h[k + 3, k] = zero;

                                    // Otherwise, remove the element to get the theta-hat
                                    //     matrix back to proper form

                                }
                                else
                                {
                                    // The residue is negligible, so it is dropped: column k keeps
                                    // only its updated top entry, and vt replaces the stored
                                    // reflector.
                                    h[k + 1, k] = Mathematics.Operations<A>.Subtract(h[k + 1, k], refSum);
                                    h[k + 2, k] = zero;
                                    h[k + 3, k] = zero;
                                    reflectors[0, bulge] = vt[0];
                                    reflectors[1, bulge] = vt[1];
                                    reflectors[2, bulge] = vt[2];
                                }
                            }
                        }
                    }

                    // If we ran out of diagonal to chase, we'll need to apply this last
                    //     series of rotations

                    k = krcol + 3 * m22 - 1;
                    // The squeezed bottom bulge has only two rows left, so a 2-element reflector
                    // is used. At top it comes from the 2x2 block and the shift pair; otherwise it
                    // comes from h[k+1,k] and h[k+2,k], and the column is reduced at once.
                    if (bump22)
                    {
                        if (k + 1 == top - 1)
                        {
                            ManagedLapack<A>.Dlaqr1(2, h.From(k + 1, k + 1), realShifts[2 * (m22 + 1) - 2], imaginaryShifts[2 * (m22 + 1) - 2],
                              realShifts[2 * (m22 + 1) - 1], imaginaryShifts[2 * (m22 + 1) - 1], reflectors.Column(m22));
                            beta = reflectors[0, m22];
                            ManagedLapack<A>.Dlarfg(2, ref beta, reflectors.ColumnFrom(1, m22),
                              out reflectors.Values[reflectors.GetIndex(0, m22)]);
                        }
                        else
                        {
                            beta = h[k + 1, k];
                            reflectors[1, m22] = h[k + 2, k];
                            ManagedLapack<A>.Dlarfg(2, ref beta, reflectors.ColumnFrom(1, m22),
                              out reflectors.Values[reflectors.GetIndex(0, m22)]);
                            h[k + 1, k] = beta;
                            h[k + 2, k] = zero;
                        }
                    }

                    // Setup limits on geru operations

                    jBottom = accumulate ? Math.Min(ndcol, bottom) : wantT ? order : bottom;

                    // Apply the rotations across theta hat (and P from above)

                    j = Math.Max(top, krcol) - 1;
                    // Left application to columns from max(top,krcol) on. jBottom stops at ndcol
                    // when accumulating, because columns beyond it receive the accumulator product
                    // later. It reaches order when the full triangular form is wanted (wantT), and
                    // bottom otherwise.
                    for (; j < jBottom; j++)
                    {
                        Array1D<A> column = h.Column(j);
                        // Bulge b touches column j only when j >= k+1. Example: krcol = 4, j = 6
                        // give mEnd = 1, so only bulge 0 (k = 3) is applied.
                        mEnd = Math.Min(mBottom, (j - krcol + 3) / 3);

                        // For a column in theta hat get factors from X and P and apply

                        bulge = mTop - 1;
                        for (; bulge < mEnd; bulge++)
                        {
                            k = krcol + 3 * bulge - 1;
                            // Applies bulge's reflector to entries k+1..k+3 of column j.
                            refSum = Mathematics.Operations<A>.Multiply(reflectors[0, bulge], Mathematics.Operations<A>.Add(
                              Mathematics.Operations<A>.Add(column[k + 1], Mathematics.Operations<A>.Multiply(reflectors[1, bulge], column[k + 2])),
                              Mathematics.Operations<A>.Multiply(reflectors[2, bulge], column[k + 3])));

                            column[k + 1] = Mathematics.Operations<A>.Subtract(column[k + 1], refSum);
                            column[k + 2] = Mathematics.Operations<A>.Subtract(column[k + 2], Mathematics.Operations<A>.Multiply(refSum, reflectors[1, bulge]));
                            column[k + 3] = Mathematics.Operations<A>.Subtract(column[k + 3], Mathematics.Operations<A>.Multiply(refSum, reflectors[2, bulge]));
                        }
                    }
                    // Apply final diagonal to P if necessary

                    if (bump22)
                    {
                        // The squeezed reflector is applied from the left to zero-based columns
                        // k+1 onward; column k was already set when the reflector was made.
                        k = krcol + 3 * m22 - 1;
                        j = Math.Max(k + 2, top) - 1;
                        for (; j < jBottom; j++)
                        {
                            refSum = Mathematics.Operations<A>.Multiply(reflectors[0, m22], Mathematics.Operations<A>.Add(h[k + 1, j], Mathematics.Operations<A>.Multiply(reflectors[1, m22], h[k + 2, j])));
                            h[k + 1, j] = Mathematics.Operations<A>.Subtract(h[k + 1, j], refSum);
                            h[k + 2, j] = Mathematics.Operations<A>.Subtract(h[k + 2, j], Mathematics.Operations<A>.Multiply(refSum, reflectors[1, m22]));
                        }
                    }

                    // TEMPQ apply previous transformations to the columns of
                    //      theta hat and P (if necessary)

                    jTop = accumulate ? Math.Max(top, incol) : wantT ? 1 : top;
                    // Right application. jTop is max(top,incol) when accumulating, leaving the
                    // rows above for the wrap-up; it is 1 for wantT and top otherwise. Rows stop
                    // at zero-based k+3; row k+4 is updated separately further down.
                    bulge = mTop - 1;
                    for (; bulge < mBottom; bulge++)
                    {
                        Array1D<A> reflector = reflectors.Column(bulge);
                        // A zero scale factor means the reflector is the identity, so its whole
                        // update is skipped.
                        if (Mathematics.Operations<A>.NotEqualTo(reflectors[0, bulge], zero))
                        {
                            k = krcol + 3 * bulge - 1;
                            j = jTop - 1;
                            while (j < Math.Min(bottom, k + 4))
                            {
                                refSum = Mathematics.Operations<A>.Multiply(reflector[0], Mathematics.Operations<A>.Add(
                                  Mathematics.Operations<A>.Add(h[j, k + 1], Mathematics.Operations<A>.Multiply(reflector[1], h[j, k + 2])),
                                  Mathematics.Operations<A>.Multiply(reflector[2], h[j, k + 3])));
                                h[j, k + 1] = Mathematics.Operations<A>.Subtract(h[j, k + 1], refSum);
                                h[j, k + 2] = Mathematics.Operations<A>.Subtract(h[j, k + 2], Mathematics.Operations<A>.Multiply(refSum, reflector[1]));
                                h[j, k + 3] = Mathematics.Operations<A>.Subtract(h[j, k + 3], Mathematics.Operations<A>.Multiply(refSum, reflector[2]));
                                ++j;
                            }
                            // Upper if needed

                            if (accumulate)
                            {
                                // kms maps h column k+1 to the accumulator column, because
                                // accumulator index 0 stands for zero-based h index incol. Rows
                                // that stand for positions above top are skipped.
                                kms = k - incol + 1;
                                j = Math.Max(1, top - incol) - 1;
                                for (; j < kdu; j++)
                                {
                                    refSum = Mathematics.Operations<A>.Multiply(reflector[0], Mathematics.Operations<A>.Add(
                                      Mathematics.Operations<A>.Add(accumulator[j, kms], Mathematics.Operations<A>.Multiply(reflector[1], accumulator[j, kms + 1])),
                                      Mathematics.Operations<A>.Multiply(reflector[2], accumulator[j, kms + 2])));
                                    accumulator[j, kms] = Mathematics.Operations<A>.Subtract(accumulator[j, kms], refSum);
                                    accumulator[j, kms + 1] = Mathematics.Operations<A>.Subtract(accumulator[j, kms + 1], Mathematics.Operations<A>.Multiply(refSum, reflector[1]));
                                    accumulator[j, kms + 2] = Mathematics.Operations<A>.Subtract(accumulator[j, kms + 2], Mathematics.Operations<A>.Multiply(refSum, reflector[2]));
                                }
                            }
                            else
                            {
                                if (wantZ)
                                {
                                    // Without accumulation the reflector goes straight into rows
                                    // zLow..zHigh of zMatrix.
                                    j = zLow - 1;
                                    for (; j < zHigh; j++)
                                    {
                                        refSum = Mathematics.Operations<A>.Multiply(reflector[0], Mathematics.Operations<A>.Add(
                                          Mathematics.Operations<A>.Add(zMatrix[j, k + 1], Mathematics.Operations<A>.Multiply(reflector[1], zMatrix[j, k + 2])),
                                          Mathematics.Operations<A>.Multiply(reflector[2], zMatrix[j, k + 3])));
                                        zMatrix[j, k + 1] = Mathematics.Operations<A>.Subtract(zMatrix[j, k + 1], refSum);
                                        zMatrix[j, k + 2] = Mathematics.Operations<A>.Subtract(zMatrix[j, k + 2], Mathematics.Operations<A>.Multiply(refSum, reflector[1]));
                                        zMatrix[j, k + 3] = Mathematics.Operations<A>.Subtract(zMatrix[j, k + 3], Mathematics.Operations<A>.Multiply(refSum, reflector[2]));
                                    }
                                }
                            }
                        }
                    }

                    // GERU apply previous transform to last row of theta hat
                    //      known to be nonzero

                    k = krcol + 3 * m22 - 1;
                    // Same right-side update for the squeezed 2-element reflector, with the same
                    // row range and the same choice between accumulator and zMatrix.
                    if (bump22)
                    {
                        if (Mathematics.Operations<A>.NotEqualTo(reflectors[0, m22], zero))
                        {
                            j = jTop - 1;
                            while (j < Math.Min(bottom, k + 4))
                            {
                                refSum = Mathematics.Operations<A>.Multiply(reflectors[0, m22], Mathematics.Operations<A>.Add(h[j, k + 1], Mathematics.Operations<A>.Multiply(reflectors[1, m22], h[j, k + 2])));
                                h[j, k + 1] = Mathematics.Operations<A>.Subtract(h[j, k + 1], refSum);
                                h[j, k + 2] = Mathematics.Operations<A>.Subtract(h[j, k + 2], Mathematics.Operations<A>.Multiply(refSum, reflectors[1, m22]));
                                ++j;
                            }
                            // Apply the same to P if necessary

                            if (accumulate)
                            {
                                kms = k - incol + 1;
                                j = Math.Max(1, top - incol) - 1;
                                for (; j < kdu; j++)
                                {
                                    refSum = Mathematics.Operations<A>.Multiply(reflectors[0, m22], Mathematics.Operations<A>.Add(accumulator[j, kms], Mathematics.Operations<A>.Multiply(reflectors[1, m22], accumulator[j, kms + 1])));
                                    accumulator[j, kms] = Mathematics.Operations<A>.Subtract(accumulator[j, kms], refSum);
                                    accumulator[j, kms + 1] = Mathematics.Operations<A>.Subtract(accumulator[j, kms + 1], Mathematics.Operations<A>.Multiply(refSum, reflectors[1, m22]));
                                }
                            }
                            else
                            {
                                if (wantZ)
                                {
                                    j = zLow - 1;
                                    for (; j < zHigh; j++)
                                    {
                                        refSum = Mathematics.Operations<A>.Multiply(reflectors[0, m22], Mathematics.Operations<A>.Add(zMatrix[j, k + 1], Mathematics.Operations<A>.Multiply(reflectors[1, m22], zMatrix[j, k + 2])));
                                        zMatrix[j, k + 1] = Mathematics.Operations<A>.Subtract(zMatrix[j, k + 1], refSum);
                                        zMatrix[j, k + 2] = Mathematics.Operations<A>.Subtract(zMatrix[j, k + 2], Mathematics.Operations<A>.Multiply(refSum, reflectors[1, m22]));
                                    }
                                }
                            }
                        }
                    }

                    // Some of the off-diagonal elements near the diagonal
                    // can be set to zero under certain conditions. We
                    // will remove these occasionally.

                    mStart = mTop;
                    // Skips a bulge whose checked subdiagonal entry lies at or above row top
                    // (1-based), outside the active block.
                    if (krcol + 3 * (mStart - 1) < top)
                        ++mStart;
                    mEnd = mBottom;
                    if (bump22)
                        ++mEnd;
                    // mEnd includes the squeezed bulge and, on the last step (krcol == bottom-2),
                    // one more entry; the clamp to bottom-1 below keeps it in the block.
                    if (krcol == bottom - 2)
                        ++mEnd;
                    bulge = mStart - 1;
                    for (; bulge < mEnd; bulge++)
                    {
                        // Checks the subdiagonal h[k+1,k] where bulge b starts, clamped to the
                        // last subdiagonal of the block.
                        k = Math.Min(bottom - 1, krcol + 3 * bulge) - 1;
                        if (Mathematics.Operations<A>.NotEqualTo(h[k + 1, k], zero))
                        {
                            // test1 is the local scale from the two adjacent diagonal entries;
                            // only if both are zero are nearby entries that lie inside the block
                            // summed instead.
                            test1 = Mathematics.Operations<A>.Add(Mathematics.Operations<A>.Abs.Invoke(h[k, k]), Mathematics.Operations<A>.Abs.Invoke(h[k + 1, k + 1]));
                            if (Mathematics.Operations<A>.EqualTo(test1, zero))
                            {
                                if (k >= top)
                                    test1 = Mathematics.Operations<A>.Add(test1, Mathematics.Operations<A>.Abs.Invoke(h[k, k - 1]));
                                if (k + 1 >= top + 2)
                                    test1 = Mathematics.Operations<A>.Add(test1, Mathematics.Operations<A>.Abs.Invoke(h[k, k + -2]));
                                if (k + 1 >= top + 3)
                                    test1 = Mathematics.Operations<A>.Add(test1, Mathematics.Operations<A>.Abs.Invoke(h[k, k + -3]));
                                if (k < bottom - 2)
                                    test1 = Mathematics.Operations<A>.Add(test1, Mathematics.Operations<A>.Abs.Invoke(h[k + 2, k + 1]));
                                if (k < bottom - 3)
                                    test1 = Mathematics.Operations<A>.Add(test1, Mathematics.Operations<A>.Abs.Invoke(h[k + 3, k + 1]));
                                if (k < bottom - 4)
                                    test1 = Mathematics.Operations<A>.Add(test1, Mathematics.Operations<A>.Abs.Invoke(h[k + 4, k + 1]));
                            }
                            // First test: the subdiagonal is no larger than max(smallNumber,
                            // ulp*test1). A second test then compares h21*(h12/scale) with
                            // ulp*h22*(h11/scale), and the entry is kept (continue) if it fails.
                            if (Mathematics.Operations<A>.LessThanOrEqual(Mathematics.Operations<A>.Abs.Invoke(h[k + 1, k]), Mathematics.Math<A>.Max(smallNumber, Mathematics.Operations<A>.Multiply(ulp, test1))))
                            {
                                h12 = Mathematics.Math<A>.Max(Mathematics.Operations<A>.Abs.Invoke(h[k + 1, k]), Mathematics.Operations<A>.Abs.Invoke(h[k, k + 1]));
                                h21 = Mathematics.Math<A>.Min(Mathematics.Operations<A>.Abs.Invoke(h[k + 1, k]), Mathematics.Operations<A>.Abs.Invoke(h[k, k + 1]));
                                h11 = Mathematics.Math<A>.Max(
                                  Mathematics.Operations<A>.Abs.Invoke(h[k + 1, k + 1]),
                                  Mathematics.Operations<A>.Abs.Invoke(Mathematics.Operations<A>.Subtract(h[k, k], h[k + 1, k + 1])));
                                A h22 = Mathematics.Math<A>.Min(
                                  Mathematics.Operations<A>.Abs.Invoke(h[k + 1, k + 1]),
                                  Mathematics.Operations<A>.Abs.Invoke(Mathematics.Operations<A>.Subtract(h[k, k], h[k + 1, k + 1])));
                                scale = Mathematics.Operations<A>.Add(h11, h12);
                                test2 = Mathematics.Operations<A>.Multiply(h22, Mathematics.Operations<A>.Divide(h11, scale));

                                // When test2 is exactly zero the second test is skipped, and the
                                // entry is zeroed on the first test alone.
                                if (!Mathematics.Operations<A>.EqualTo(test2, zero))
                                {
                                    if (!Mathematics.Operations<A>.LessThanOrEqual(Mathematics.Operations<A>.Multiply(h21, Mathematics.Operations<A>.Divide(h12, scale)), Mathematics.Math<A>.Max(smallNumber, Mathematics.Operations<A>.Multiply(ulp, test2))))
                                        continue;
                                }
                                // Deflation: the subdiagonal entry is set to exact zero.
                                h[k + 1, k] = zero;
                            }
                        }
                    }
                    // Finally, need to set the off-diagonal elements to zero
                    //      who would get annihilated by next generation of revolutions

                    mEnd = Math.Min(bulgeCount, (bottom - krcol - 1) / 3);
                    // Row k+4 of columns k+1..k+3 receives the right-side reflector here. That row
                    // holds only h[k+4,k+3], so the product is written directly as -refSum,
                    // -refSum*v1 and h[k+4,k+3] - refSum*v2, with refSum = tau*v2*h[k+4,k+3]. mEnd
                    // keeps only bulges whose row k+4 is inside the block.
                    bulge = mTop - 1;
                    for (; bulge < mEnd; bulge++)
                    {
                        k = krcol + 3 * bulge - 1;
                        refSum = Mathematics.Operations<A>.Multiply(Mathematics.Operations<A>.Multiply(reflectors[0, bulge], reflectors[2, bulge]), h[k + 4, k + 3]);
                        h[k + 4, k + 1] = Mathematics.Operations<A>.Negate(refSum);
                        h[k + 4, k + 2] = Mathematics.Operations<A>.Negate(Mathematics.Operations<A>.Multiply(refSum, reflectors[1, bulge]));
                        h[k + 4, k + 3] = Mathematics.Operations<A>.Subtract(h[k + 4, k + 3], Mathematics.Operations<A>.Multiply(refSum, reflectors[2, bulge]));
                    }

                    // End of outer loop over diagonal

                    ++krcol;
                }

                // Finalize accumulation by giving X and Y another shot.
                //      WRAPUP

                if (accumulate)
                {
                    // Wrap-up: the chunk's transform is applied to the parts outside the chunk.
                    // These are the columns right of it up to jBottom, the rows above it from
                    // jTop, and zMatrix rows zLow..zHigh; wantT widens the ranges to the whole
                    // matrix.
                    if (wantT)
                    {
                        jTop = 1;
                        jBottom = order;
                    }
                    else
                    {
                        jTop = top;
                        jBottom = bottom;
                    }
                    // The general path multiplies by the trimmed accumulator as a dense block. It
                    // is taken whenever the structured path is off, or when the chunk sticks out
                    // past top or bottom.
                    if (!blocked22 || incol < top || ndcol > bottom || evenShifts <= 2)
                    {
                        // k1 and nu trim the accumulator to the positions inside the block.
                        // Example: kdu = 15, top = 1, incol = -6, bottom = 20 give ndcol = 9, k1 =
                        // 6 and nu = 9.
                        k1 = Math.Max(1, top - incol) - 1;
                        nu = kdu - Math.Max(0, ndcol - bottom) - k1;
                        jColumn = Math.Min(ndcol, bottom);
                        // Columns right of the chunk are done in slabs of horizontalBlockSize, and
                        // the last slab may be narrower. Each slab is replaced by the transposed
                        // accumulator times itself, formed in horizontalWork and copied back,
                        // because the product cannot overwrite its own input.
                        while (horizontalBlockSize > 0 ? jColumn <= jBottom - 1 : jColumn >= jBottom - 1)
                        {
                            jLength = Math.Min(horizontalBlockSize, jBottom - jColumn);
                            linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.ConjugateTranspose, Mathematics.TransposeOperation.None,
                              nu, jLength, nu, one, accumulator.From(k1, k1), h.From(incol + k1, jColumn),
                              zero, horizontalWork);
                            ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, nu, jLength, horizontalWork, h.From(incol + k1, jColumn));
                            jColumn = jColumn + horizontalBlockSize;
                        }
                        jRow = jTop - 1;
                        // Rows above the chunk, from jTop to just before max(top,incol), are
                        // multiplied from the right by the accumulator in slabs of
                        // verticalBlockSize rows, going through verticalWork.
                        while (verticalBlockSize > 0 ? jRow <= Math.Max(top, incol) - 2 : jRow >= Math.Max(top, incol) - 2)
                        {
                            jLength = Math.Min(verticalBlockSize, Math.Max(top, incol) - jRow - 1);
                            linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.None, Mathematics.TransposeOperation.None,
                              jLength, nu, nu, one, h.From(jRow, incol + k1), accumulator.From(k1, k1),
                              zero, verticalWork);
                            ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, jLength, nu, verticalWork, h.From(jRow, incol + k1));
                            jRow = jRow + verticalBlockSize;
                        }
                        if (wantZ)
                        {
                            // Rows zLow..zHigh of zMatrix get the same right multiplication on
                            // columns incol+k1 onward.
                            jRow = zLow - 1;
                            while (verticalBlockSize > 0 ? jRow <= zHigh - 1 : jRow >= zHigh - 1)
                            {
                                jLength = Math.Min(verticalBlockSize, zHigh - jRow);
                                linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.None, Mathematics.TransposeOperation.None,
                                  jLength, nu, nu, one, zMatrix.From(jRow, incol + k1), accumulator.From(k1, k1),
                                  zero, verticalWork);
                                ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, jLength, nu, verticalWork, zMatrix.From(jRow, incol + k1));
                                jRow = jRow + verticalBlockSize;
                            }
                        }
                    }
                    else
                    {
                        // i2 and j2 = kdu-i2 split the accumulator into 2x2 blocks. The lower-left
                        // block is treated as zero except for an upper triangle of order knz =
                        // evenShifts+1 in its first knz rows and last knz columns from column kzs,
                        // and the upper-right j2 x j2 block is treated as lower triangular. Three
                        // bulges give kdu = 15, i2 = 8, j2 = 7, knz = 7, kzs = 1.
                        i2 = (kdu + 1) / 2;
                        i4 = kdu;
                        j2 = i4 - i2;
                        j4 = kdu;
                        kzs = j4 - j2 - evenShifts - 1;
                        knz = evenShifts + 1;
                        jColumn = Math.Min(ndcol, bottom);
                        // Work rows 0..i2-1 become the triangular product with the lower half of
                        // the slab plus the dense product with its upper half; rows i2.. become
                        // the lower-triangular product with the upper half plus the dense product
                        // with the lower half. h is read throughout and overwritten only by the
                        // final copy.
                        while (horizontalBlockSize > 0 ? jColumn <= jBottom - 1 : jColumn >= jBottom - 1)
                        {
                            jLength = Math.Min(horizontalBlockSize, jBottom - jColumn);
                            // Places the first knz rows of the slab's lower half at work rows
                            // kzs.. so the in-place triangular product lands directly in position.
                            ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, knz, jLength, h.From(incol + j2, jColumn), horizontalWork.From(kzs, 0));
                            // Clears work rows 0..kzs-1, which the triangular product does not
                            // reach, before the dense product adds into them.
                            ManagedLapack<A>.Dlaset(Mathematics.MatrixTriangle.UpperAndLower, kzs, jLength, zero, zero, horizontalWork);
                            linearAlgebra.TriangularMultiplyInPlace(Mathematics.MatrixOperationSide.Left, Mathematics.MatrixTriangle.Upper, Mathematics.TransposeOperation.ConjugateTranspose, Mathematics.MatrixDiagonal.NonUnitDiagonal,
                              knz, jLength, one, accumulator.From(j2, kzs), horizontalWork.From(kzs, 0));
                            // Adds the transposed upper-left block times the slab's upper half,
                            // with beta one, to work rows 0..i2-1.
                            linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.ConjugateTranspose, Mathematics.TransposeOperation.None,
                              i2, jLength, j2, one, accumulator, h.From(incol, jColumn), one, horizontalWork);
                            // Copies the slab's upper half into work rows i2.., then multiplies it
                            // in place by the transposed lower-triangular block.
                            ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, j2, jLength, h.From(incol, jColumn), horizontalWork.From(i2, 0));
                            linearAlgebra.TriangularMultiplyInPlace(Mathematics.MatrixOperationSide.Left, Mathematics.MatrixTriangle.Lower, Mathematics.TransposeOperation.ConjugateTranspose, Mathematics.MatrixDiagonal.NonUnitDiagonal,
                              j2, jLength, one, accumulator.From(0, i2), horizontalWork.From(i2, 0));
                            // Adds the transposed lower-right block times the slab's lower half to
                            // work rows i2...
                            linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.ConjugateTranspose, Mathematics.TransposeOperation.None,
                              i4 - i2, jLength, j4 - j2, one, accumulator.From(j2, i2),
                              h.From(incol + j2, jColumn), one, horizontalWork.From(i2, 0));
                            // Overwrites all kdu rows of the slab only after the four products
                            // have read it.
                            ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, kdu, jLength, horizontalWork, h.From(incol, jColumn));
                            jColumn = jColumn + horizontalBlockSize;
                        }
                        jRow = jTop - 1;
                        // Rows above the chunk follow the same four-product scheme from the right;
                        // verticalWork columns play the part that horizontalWork rows play above.
                        while (verticalBlockSize > 0 ? jRow <= Math.Max(incol, top) - 2 : jRow >= Math.Max(incol, top) - 2)
                        {
                            jLength = Math.Min(verticalBlockSize, Math.Max(incol, top) - jRow - 1);
                            ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, jLength, knz, h.From(jRow, incol + j2), verticalWork.From(0, kzs));
                            ManagedLapack<A>.Dlaset(Mathematics.MatrixTriangle.UpperAndLower, jLength, kzs, zero, zero, verticalWork);
                            // Places the triangular product with the slab's last knz columns at
                            // work columns kzs.., after the leading kzs columns were zeroed.
                            linearAlgebra.TriangularMultiplyInPlace(Mathematics.MatrixOperationSide.Right, Mathematics.MatrixTriangle.Upper, Mathematics.TransposeOperation.None, Mathematics.MatrixDiagonal.NonUnitDiagonal,
                              jLength, knz, one, accumulator.From(j2, kzs), verticalWork.From(0, kzs));
                            linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.None, Mathematics.TransposeOperation.None,
                              jLength, i2, j2, one, h.From(jRow, incol), accumulator, one, verticalWork);
                            // Copies the slab's first j2 columns into work columns i2.. for the
                            // lower-triangular product that follows.
                            ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, jLength, j2, h.From(jRow, incol), verticalWork.From(0, i2));
                            linearAlgebra.TriangularMultiplyInPlace(Mathematics.MatrixOperationSide.Right, Mathematics.MatrixTriangle.Lower, Mathematics.TransposeOperation.None, Mathematics.MatrixDiagonal.NonUnitDiagonal,
                              jLength, i4 - i2, one, accumulator.From(0, i2), verticalWork.From(0, i2));
                            linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.None, Mathematics.TransposeOperation.None,
                              jLength, i4 - i2, j4 - j2, one, h.From(jRow, incol + j2),
                              accumulator.From(j2, i2), one, verticalWork.From(0, i2));
                            ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, jLength, kdu, verticalWork, h.From(jRow, incol));
                            jRow = jRow + verticalBlockSize;
                        }
                        // zMatrix rows zLow..zHigh get the same structured right multiplication
                        // across all kdu columns of the chunk.
                        if (wantZ)
                        {
                            jRow = zLow - 1;
                            while (verticalBlockSize > 0 ? jRow <= zHigh - 1 : jRow >= zHigh - 1)
                            {
                                jLength = Math.Min(verticalBlockSize, zHigh - jRow);
                                ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, jLength, knz, zMatrix.From(jRow, incol + j2), verticalWork.From(0, kzs));
                                ManagedLapack<A>.Dlaset(Mathematics.MatrixTriangle.UpperAndLower, jLength, kzs, zero, zero, verticalWork);
                                linearAlgebra.TriangularMultiplyInPlace(Mathematics.MatrixOperationSide.Right, Mathematics.MatrixTriangle.Upper, Mathematics.TransposeOperation.None, Mathematics.MatrixDiagonal.NonUnitDiagonal,
                                  jLength, knz, one, accumulator.From(j2, kzs), verticalWork.From(0, kzs));
                                linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.None, Mathematics.TransposeOperation.None, jLength, i2, j2, one, zMatrix.From(jRow, incol),
                                  accumulator, one, verticalWork);
                                ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, jLength, j2, zMatrix.From(jRow, incol), verticalWork.From(0, i2));
                                linearAlgebra.TriangularMultiplyInPlace(Mathematics.MatrixOperationSide.Right, Mathematics.MatrixTriangle.Lower, Mathematics.TransposeOperation.None, Mathematics.MatrixDiagonal.NonUnitDiagonal,
                                  jLength, i4 - i2, one, accumulator.From(0, i2), verticalWork.From(0, i2));
                                linearAlgebra.MultiplyAndAddInPlace(Mathematics.TransposeOperation.None, Mathematics.TransposeOperation.None,
                                  jLength, i4 - i2, j4 - j2, one, zMatrix.From(jRow, incol + j2), accumulator.From(j2, i2), one, verticalWork.From(0, i2));
                                ManagedLapack<A>.Dlacpy(Mathematics.MatrixTriangle.UpperAndLower, jLength, kdu, verticalWork, zMatrix.From(jRow, incol));
                                jRow = jRow + verticalBlockSize;
                            }
                        }
                    }
                }
                // End of outer loop over chunks of the theta-hat matrix

                incol += 3 * bulgeCount - 2;
            }
        }
    }
}
