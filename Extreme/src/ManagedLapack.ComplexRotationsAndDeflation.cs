/*
 * Holds complex rotation and deflation kernels that are generic over a real scalar type A and
 * build on Operations<A> arithmetic and machine constants from Dlamch. Zlartg computes a rotation
 * that zeroes the second of two complex numbers, scaling the inputs first to avoid overflow and
 * underflow. Zrot applies a rotation of that shape to two strided vectors. Zlarft builds the
 * triangular factor T of a block reflector from reflector vectors and their scalars. Zlaqr2
 * reduces a trailing window of a Hessenberg matrix to Schur form, tests each eigenvalue against
 * the spike, returns reordered shifts, and then restores Hessenberg form and applies the window's
 * unitary transform to H and Z.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        // Generates a plane rotation so that
        //  [  cs  sn ] [ f ]   [ r ]
        //  [ -sn  cs ] [ g ] = [ 0 ]
        public static void Zlartg
        (
            Complex<A> f, Complex<A> g,
            out A cs, out Complex<A> sn, out Complex<A> r
        )
        {
            // The out values start at zero so that every return path leaves them assigned; each
            // branch below overwrites the ones it sets.
            cs = Operations<A>.Zero;
            sn = Complex<A>.Zero;
            r = Complex<A>.Zero;
            
            A two = Operations<A>.FromInt32(2);
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            Complex<A> czero = Complex<A>.Zero;
            int count = 0;
            int i = 0;
            A d = Operations<A>.Zero;
            A di = Operations<A>.Zero;
            A dr = Operations<A>.Zero;
            A eps = Operations<A>.Zero;
            A f2 = Operations<A>.Zero;
            A f2s = Operations<A>.Zero;
            A g2 = Operations<A>.Zero;
            A g2s = Operations<A>.Zero;
            A safmin = Operations<A>.Zero;
            A safmn2 = Operations<A>.Zero;
            A safmx2 = Operations<A>.Zero;
            A scale = Operations<A>.Zero;
            Complex<A> ff = Complex<A>.Zero;
            Complex<A> fs = Complex<A>.Zero;
            Complex<A> gs = Complex<A>.Zero;

            safmin = ManagedLapack<A>.Dlamch('S');
            eps = ManagedLapack<A>.Dlamch('E');
            // safmn2 is the base raised to about half the exponent of safmin/eps, and safmx2 is
            // its reciprocal. For example, if the base is 2 and log(safmin/eps)/log(2) is -968,
            // the exponent is -484, so safmn2 = 2^-484 and safmx2 = 2^484. Squares of values
            // scaled into that range neither overflow nor underflow.
            safmn2 = Math<A>.Pow
            (
                ManagedLapack<A>.Dlamch('B'),
                Operations<A>.ToInt32(
                    Operations<A>.Divide(
                        Operations<A>.Divide(
                            Operations<A>.Log(Operations<A>.Divide(safmin, eps)),
                            Operations<A>.Log(ManagedLapack<A>.Dlamch('B'))),
                        two))
            );
            safmx2 = Operations<A>.Divide(one, safmn2);
            // scale is the larger modulus. fs and gs are working copies scaled by powers of safmn2
            // or safmx2, and count records the net number of steps (positive when shrinking,
            // negative when growing) so r can be rescaled at the end.
            scale = Math<A>.Max(Complex<A>.Abs(f), Complex<A>.Abs(g));
            fs = f;
            gs = g;
            count = 0;
            if (Operations<A>.GreaterThanOrEqual(scale, safmx2))
            {
                // Each pass multiplies both inputs and scale by safmn2 until scale falls below
                // safmx2. cs and sn are ratios that this common factor does not change, so only r
                // needs undoing later.
                do
                {
                    count++;
                    fs = Operations<Complex<A>>.Multiply(fs, (Complex<A>)safmn2);
                    gs = Operations<Complex<A>>.Multiply(gs, (Complex<A>)safmn2);
                    scale = Operations<A>.Multiply(scale, safmn2);
                }
                while (Operations<A>.GreaterThanOrEqual(scale, safmx2));
            }
            else if (Operations<A>.LessThanOrEqual(scale, safmn2))
            {
                // When g is zero or tests true in ManagedLapack<A>.Disnan, no rotation is needed: the identity is
                // returned with r = f before any scaling by safmx2, which could otherwise loop on
                // a zero scale.
                if (g == czero || ManagedLapack<A>.Disnan(Complex<A>.Abs(g)))
                {
                    cs = one;
                    sn = czero;
                    r = f;
                    return;
                }
                // This growing loop mirrors the shrinking one, and count goes negative. Here g is
                // known to be nonzero, so scale is positive and repeated multiplication by safmx2
                // eventually exceeds safmn2.
                do
                {
                    count--;
                    fs = Operations<Complex<A>>.Multiply(fs, (Complex<A>)safmx2);
                    gs = Operations<Complex<A>>.Multiply(gs, (Complex<A>)safmx2);
                    scale = Operations<A>.Multiply(scale, safmx2);
                }
                while (Operations<A>.LessThanOrEqual(scale, safmn2));
            }
            // f2 and g2 are the squared moduli of the scaled values. The test picks the branch
            // where f2 is negligible next to max(g2, 1) times safmin, which keeps g2/f2 in the
            // normal case from overflowing.
            f2 = fs.AbsoluteSquared;
            g2 = gs.AbsoluteSquared;
            if (Operations<A>.LessThanOrEqual(f2, Operations<A>.Multiply(Math<A>.Max(g2, one), safmin)))
            {
                // f is very small compared to g
                if (f == czero)
                {
                    // With f exactly zero: cs = 0, r = |g| taken from the unscaled g, and sn =
                    // conj(gs)/|gs|, so sn*g = |g|^2/|g| = r. Because sn is a unit ratio it needs
                    // no unscaling.
                    cs = zero;
                    r = new Complex<A>(ManagedLapack<A>.Dlapy2(g.Re, g.Im));
                    d = ManagedLapack<A>.Dlapy2(gs.Re, gs.Im);
                    sn = new Complex<A>(Operations<A>.Divide(gs.Re, d), Operations<A>.Negate(Operations<A>.Divide(gs.Im, d)));
                    return;
                }
                // cs = |fs|/|gs| is a ratio, so it is the same for the scaled and unscaled inputs.
                f2s = ManagedLapack<A>.Dlapy2(fs.Re, fs.Im);
                g2s = Operations<A>.Sqrt(g2);
                cs = Operations<A>.Divide(f2s, g2s);
                // ff is the unit phase f/|f|. When |f| <= 1, the parts are first multiplied by
                // safmx2 so that Dlapy2 and the divisions do not underflow; the factor cancels in
                // the quotient.
                if (Operations<A>.GreaterThan(Complex<A>.Abs(f), one))
                {
                    d = ManagedLapack<A>.Dlapy2(f.Re, f.Im);
                    ff = new Complex<A>(Operations<A>.Divide(f.Re, d), Operations<A>.Divide(f.Im, d));
                }
                else
                {
                    dr = Operations<A>.Multiply(safmx2, f.Re);
                    di = Operations<A>.Multiply(safmx2, f.Im);
                    d = ManagedLapack<A>.Dlapy2(dr, di);
                    ff = new Complex<A>(Operations<A>.Divide(dr, d), Operations<A>.Divide(di, d));
                }
                // sn = ff * conj(gs)/|gs|. r is formed directly from the unscaled f and g as cs*f
                // + sn*g, so this path needs no rescaling by count.
                sn = Operations<Complex<A>>.Multiply(ff, new Complex<A>(Operations<A>.Divide(gs.Re, g2s), Operations<A>.Negate(Operations<A>.Divide(gs.Im, g2s))));
                r = Operations<Complex<A>>.Add(Operations<Complex<A>>.Multiply((Complex<A>)cs, f), Operations<Complex<A>>.Multiply(sn, g));
                return;
            }
            // Normal case
            f2s = Operations<A>.Sqrt(Operations<A>.Add(one, Operations<A>.Divide(g2, f2)));
            // f2s = sqrt(1 + g2/f2) = sqrt(f2 + g2)/|fs|. For example, with real f = 3 and g = 4
            // and no scaling: f2 = 9, g2 = 16, f2s = 5/3, r = 5, cs = 3/5, d = 25. sn is first
            // 5/25 = 0.2 and becomes 0.8 after combining with gs = 4. Check: cs*f + sn*g = 1.8 +
            // 3.2 = 5.
            r = new Complex<A>(Operations<A>.Multiply(f2s, fs.Re), Operations<A>.Multiply(f2s, fs.Im));
            cs = Operations<A>.Divide(one, f2s);
            d = Operations<A>.Add(f2, g2);
            sn = new Complex<A>(Operations<A>.Divide(r.Re, d), Operations<A>.Divide(r.Im, d));
            // sn is r/(f2 + g2) combined with gs, so |sn| = sqrt(g2/(f2 + g2)) and cs^2 + |sn|^2 =
            // 1.
            sn = Complex<A>.ConjugateMultiply(gs, sn);
            // Only r carries the scale of the inputs. It is multiplied by safmx2 once per
            // shrinking step or by safmn2 once per growing step. For example, count = 2 means r
            // was computed from inputs scaled by safmn2^2 and is multiplied by safmx2 twice.
            if (count != 0)
            {
                if (count > 0)
                {
                    i = 0;
                    while (i < count)
                    {
                        r = Operations<Complex<A>>.Multiply(r, (Complex<A>)safmx2);
                        i++;
                    }
                }
                else
                {
                    i = 0;
                    while (i < -count)
                    {
                        r = Operations<Complex<A>>.Multiply(r, (Complex<A>)safmn2);
                        i++;
                    }
                }
            }
        }

        // Applies a plane rotation with real cosine and complex sine to the vectors cx and cy.
        public static void Zrot(int n, ArraySlice<Complex<A>> cx, ArraySlice<Complex<A>> cy, A c, Complex<A> s)
        {
            int i = 0;
            int ix = 0;
            int iy = 0;
            Complex<A> temp = Complex<A>.Zero;

            // Both loops index x and y in multiples of the slice strides taken here.
            Array1D<Complex<A>> x = cx.AsArray1D();
            int incx = cx.Stride;
            Array1D<Complex<A>> y = cy.AsArray1D();
            int incy = cy.Stride;


            if (n <= 0)
            {
                // Quick return if possible.
                return;
            }

            // With a negative stride the walk starts at the far end, (1 - n) * inc, and moves back
            // toward 0. For example, n = 3 and incx = -2 give ix = 4, 2, 0.
            if (incx != 1 || incy != 1)
            {
                ix = 0;
                iy = 0;
                if (incx < 0)
                {
                    ix = ((-n + 1) * incx);
                }
                if (incy < 0)
                {
                    iy = ((-n + 1) * incy);
                }

                i = 0;
                while (i < n)
                {
                    // temp holds the new x so that the old x[ix] is still available for y's update
                    // on the next line. Writing x first would feed the rotated value into y.
                    temp = Operations<Complex<A>>.Add(Operations<Complex<A>>.Multiply((Complex<A>)c, x[ix]), Operations<Complex<A>>.Multiply(s, y[iy]));
                    y[iy] = Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply((Complex<A>)c, y[iy]), Complex<A>.ConjugateMultiply(s, x[ix]));
                    x[ix] = temp;
                    ix = ix + incx;
                    iy = iy + incy;
                    i += 1;
                }
            }
            else
            {
                // With unit strides on both sides the loop counter is used directly as the index.
                i = 0;
                while (i < n)
                {
                    temp = Operations<Complex<A>>.Add(Operations<Complex<A>>.Multiply((Complex<A>)c, x[i]), Operations<Complex<A>>.Multiply(s, y[i]));
                    y[i] = Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply((Complex<A>)c, y[i]), Complex<A>.ConjugateMultiply(s, x[i]));
                    x[i] = temp;
                    i += 1;
                }
            }
        }

        // Forms the triangular factor T of a complex block reflector of order n,
        // which is defined as a product of k elementary reflectors.
        // direct = 'F': H = H(1) H(2) ... H(k); otherwise H = H(k) ... H(2) H(1).
        // storev = 'C': the reflector vectors are stored column-wise; otherwise row-wise.
        public static void Zlarft
        (
            char direct,
            char storev,
            int n, int k,
            Array2D<Complex<A>> vectors, Array1D<Complex<A>> tau,  Array2D<Complex<A>> t
        )
        {
            // la supplies the matrix-vector and triangular multiplies that build each column of T
            // from the reflectors already processed.
            LinearAlgebraOperations<A> la = CoreImplementations<A>.LinearAlgebra;
            
            Complex<A> one = Complex<A>.One;
            Complex<A> zero = Complex<A>.Zero;

            int i = 0;
            int j = 0;
            int prevLastV = 0;
            int lastV = 0;
            
            // Quick return if possible
        
            if (n == 0)
            {
                return;
            }

            // Forward direction: T is upper triangular, and column i depends on columns 0..i-1, so
            // i runs upward. prevLastV bounds the rows the product may use.
            if (direct == 'F')
            {
                prevLastV = n;
                i = 0;
                while (i < k)
                {
                    Array1D<Complex<A>> tColumn = t.Column(i);
                    Array1D<Complex<A>> vColumn = vectors.Column(i);
                    ArraySlice<Complex<A>> vRow = vectors.Row(i);
                    prevLastV = Math.Max(prevLastV, i + 1);
                    // A zero tau makes H(i) the identity, so rows 0..i of column i of T are set to
                    // zero.
                    if (tau[i] == zero)
                    {
                        // H(i) = I
                        VectorOperations.SetValue(i + 1, zero, tColumn);
                        j = i + 1;
                    }
                    else
                    {
                        // General case
                        if (storev == 'C')
                        {
                            // lastV scans up from the bottom for the last nonzero entry of
                            // reflector i below row i, so trailing zero rows are left out of the
                            // product. If all of them are zero, it stops at i.
                            lastV = n - 1;
                            while (lastV >= i + 1)
                            {
                                if (vColumn[lastV] != zero)
                                {
                                    break;
                                }
                                lastV -= 1;
                            }
                            j = 0;
                            // Row i of V lines up with reflector i's implicit unit entry, so
                            // T(0:i-1, i) starts as -tau[i] times the conjugates of V(i, 0:i-1).
                            while (j < i)
                            {
                                tColumn[j] = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(tau[i], Complex<A>.Conjugate(vRow[j])));
                                j += 1;
                            }
                            // j is the last row used. The product adds -tau[i] * V(i+1:j, 0:i-1)^H
                            // * V(i+1:j, i), over j - i rows, into T(0:i-1, i). For example, i =
                            // 2, lastV = 4, prevLastV = 6 give j = 4, so rows 3 and 4 are used.
                            j = Math.Min(lastV + 1, prevLastV) - 1;
                            la.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, j - i, i, Operations<Complex<A>>.Negate(tau[i]),
                                vectors.From(i + 1, 0), vectors.ColumnFrom(i + 1, i), one, t.Column(i));
                        }
                        else
                        {
                            // Row storage mirrors the column case: lastV scans row i, the first
                            // part uses V(0:i-1, i) without conjugation, and the update is a
                            // general product of rows of V.
                            lastV = n - 1;
                            while (lastV >= i + 1)
                            {
                                if (vRow[lastV] != zero)
                                {
                                    break;
                                }
                                lastV -= 1;
                            }
                            j = 0;
                            while (j < i)
                            {
                                tColumn[j] = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(tau[i], vColumn[j]));
                                j += 1;
                            }
                            j = Math.Min(lastV + 1, prevLastV) - 1;
                            la.MultiplyAndAddInPlace(
                                TransposeOperation.None, TransposeOperation.ConjugateTranspose, i, 1, j - i, Operations<Complex<A>>.Negate(tau[i]),
                                vectors.From(0, i + 1), vectors.From(i, i + 1), one, t.From(0, i));
                        }
                        // The column is replaced by the already built upper triangle T(0:i-1,
                        // 0:i-1) times it, and then the diagonal entry is set to tau[i].
                        la.TriangularMultiplyInPlace(MatrixTriangle.Upper, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, i, t, t.Column(i));
                        t[i, i] = tau[i];
                        // For i > 0, prevLastV keeps the largest lastV + 1 seen so far; the first
                        // reflector sets it outright.
                        if (i + 1 > 1)
                        {
                            prevLastV = Math.Max(prevLastV, lastV + 1);
                        }
                        else
                        {
                            prevLastV = lastV + 1;
                        }
                    }
                    i += 1;
                }
            }
            else
            {
                // Backward direction: T is lower triangular, and i runs down from the last
                // reflector because each column uses the reflectors after it. Reflector i's unit
                // entry sits at index n - k + i.
                prevLastV = 1;
                i = k - 1;

                while (i >= 0)
                {
                    Array1D<Complex<A>> tColumn = t.Column(i);
                    Array1D<Complex<A>> vColumn = vectors.Column(i);
                    ArraySlice<Complex<A>> vRow = vectors.Row(i);
                    // A zero tau makes H(i) the identity, so T(i:k-1, i) is set to zero.
                    if (tau[i] == zero)
                    {
                        // H(i) = I
                        VectorOperations.SetValue(k - i, zero, tColumn.From(i));
                        j = k;
                    }
                    else
                    {
                        // General case
                        if (i + 1 < k)
                        {
                            if (storev == 'C')
                            {
                                // lastV scans down from the top for the first nonzero of reflector
                                // i, so leading zero rows are left out.
                                lastV = 0;
                                while (lastV < i)
                                {
                                    if (vColumn[lastV] != zero)
                                    {
                                        break;
                                    }
                                    lastV += 1;
                                }
                                j = i + 1;
                                while (j < k)
                                {
                                    // T(i+1:k-1, i) starts as -tau[i] times the conjugates of row
                                    // n - k + i of V, the row holding the later reflectors' unit
                                    // entries.
                                    tColumn[j] = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(tau[i], Complex<A>.Conjugate(vectors[n - k + i, j])));
                                    j += 1;
                                }
                                // j is the first row used, so the product spans rows j..n-k+i-1,
                                // which is n - k + i - j rows. For example, n = 6, k = 3, i = 1, j
                                // = 1 give 3 rows.
                                j = Math.Max(lastV + 1, prevLastV) - 1;
                                la.MultiplyAndAddInPlace(
                                    TransposeOperation.ConjugateTranspose, n - k + i - j, k - i - 1, Operations<Complex<A>>.Negate(tau[i]),
                                    vectors.From(j, i + 1), vectors.ColumnFrom(j, i), one, t.ColumnFrom(i + 1, i));
                            }
                            else
                            {
                                lastV = 0;
                                while (lastV < i)
                                {
                                    if (vRow[lastV] != zero)
                                    {
                                        break;
                                    }
                                    lastV += 1;
                                }
                                j = i + 1;
                                while (j < k)
                                {
                                    tColumn[j] = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(tau[i], vectors[j, n - k + i]));
                                    j = j + 1;
                                }
                                j = Math.Max(lastV + 1, prevLastV) - 1;
                                la.MultiplyAndAddInPlace(
                                    TransposeOperation.None, TransposeOperation.ConjugateTranspose, k - i - 1, 1, n - k + i - j, Operations<Complex<A>>.Negate(tau[i]),
                                    vectors.From(i + 1, j), vectors.From(i, j), one, t.From(i + 1, i));
                            }
                            // The column below the diagonal is replaced by the already built lower
                            // triangle T(i+1:k-1, i+1:k-1) times it.
                            la.TriangularMultiplyInPlace(MatrixTriangle.Lower, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, k - i - 1, t.From(i + 1, i + 1), t.ColumnFrom(i + 1, i));
                            // For i > 0, prevLastV keeps the smallest lastV + 1 seen so far; for i
                            // = 0 it is set outright.
                            if (i + 1 > 1)
                            {
                                prevLastV = Math.Min(prevLastV, lastV + 1);
                            }
                            else
                            {
                                prevLastV = lastV + 1;
                            }
                        }
                        t[i, i] = tau[i];
                    }
                    i -= 1;
                }
            }
        }

        // Aggressive early deflation: examines the trailing window of an upper
        // Hessenberg matrix for converged eigenvalues and deflates them.
        public static void Zlaqr2
        (
            bool wantT, bool wantZ,
            int n, int kTop, int kBot, int nw,
            Array2D<Complex<A>> h, int iLoZ, int iHiZ, 
            Array2D<Complex<A>> z, out int ns, out int nd,
            Array1D<Complex<A>> sh,
            Array2D<Complex<A>> v, int nh, 
            Array2D<Complex<A>> t, int nv,
            Array2D<Complex<A>> wv, Array1D<Complex<A>> work, int lWork
        )
        {
            // The outputs are set first so the workspace-query path also returns them.
            ns = 0;
            nd = 0;
            
            LinearAlgebraOperations<A> la = CoreImplementations<A>.LinearAlgebra;

            Complex<A> zero = Complex<A>.Zero;
            Complex<A> one = Complex<A>.One;
            A rZero = Operations<A>.Zero;
            A rOne = Operations<A>.One;
            Complex<A> beta = Complex<A>.Zero;
            Complex<A> s = Complex<A>.Zero;
            Complex<A> tau = Complex<A>.Zero;
            A foo = Operations<A>.Zero;
            A safMax = Operations<A>.Zero;
            A safMin = Operations<A>.Zero;
            A smlNum = Operations<A>.Zero;
            A ulp = Operations<A>.Zero;
            int i = 0;
            int ifst = 0;
            int ilst = 0;
            int info = 0;
            int infqr = 0;
            int j = 0;
            int jw = 0;
            int kcol = 0;
            int kln = 0;
            int knt = 0;
            int krow = 0;
            int kwTop = 0;
            int lTop = 0;
            int lwk1 = 0;
            int lwk2 = 0;
            int lwkOpt = 0;

            int ldh = h.LeadingDimension;
            int ldv = v.LeadingDimension;
            int ldt = t.LeadingDimension;
            // jw is the window size, capped by the active block. A window of order 2 or less needs
            // no workspace. Otherwise the optimum is jw plus the larger of the Zgehrd and Zunmhr
            // queries, each made by passing -1 as the length and reading work[0]. For example, jw
            // = 10 with results 320 and 10 gives 330.
            jw = Math.Min(nw, kBot - kTop + 1);
            if (jw <= 2)
            {
                lwkOpt = 1;
            }
            else
            {
                // Workspace query
                ManagedLapack<A>.Zgehrd(
                    jw, 1, jw - 1, t, work, work, -1, out info);
                lwk1 = Operations<A>.ToInt32(work[0].Re);
                ManagedLapack<A>.Zunmhr(
                    MatrixOperationSide.Right, TransposeOperation.None, jw, jw, 1, jw - 1, t, work,
                    v, work, -1, out info);
                lwk2 = Operations<A>.ToInt32(work[0].Re);
                lwkOpt = jw + Math.Max(lwk1, lwk2);
            }

            // lWork = -1 is itself a workspace query, and only work[0] is written.
            if (lWork == -1)
            {
                work[0] = new Complex<A>(Operations<A>.FromInt32(lwkOpt), Operations<A>.FromInt32(0));
            }
            else
            {
                ns = 0;
                nd = 0;
                work[0] = one;
                // An empty active block or a window size below 1 returns with nothing deflated.
                if (kTop > kBot)
                {
                    return;
                }

                if (nw < 1)
                {
                    return;
                }

                safMin = ManagedLapack<A>.Dlamch("SAFE MINIMUM");
                safMax = Operations<A>.Divide(rOne, safMin);
                ManagedLapack<A>.Dlabad(ref safMin, ref safMax);
                ulp = ManagedLapack<A>.Dlamch("PRECISION");
                // smlNum = safMin * n / ulp is the floor of the deflation tests, so very small
                // entries still count as negligible next to tiny diagonal values.
                smlNum = Operations<A>.Multiply(safMin, Operations<A>.Divide(Operations<A>.FromInt32(n), ulp));
                
                // kwTop is the zero-based first row of the window, which covers rows
                // kwTop..kBot-1. For example, kTop = 1, kBot = 10, nw = 4 give jw = 4 and rows
                // 6..9. s is the entry joining the window to the row above; it is zero when the
                // window starts at kTop.
                jw = Math.Min(nw, kBot - kTop + 1);
                kwTop = kBot - jw;
                if (kwTop + 1 == kTop)
                {
                    s = zero;
                }
                else
                {
                    s = h[kwTop, kwTop - 1];
                }

                // A 1-by-1 window's eigenvalue is its diagonal entry. It deflates when |s| <=
                // max(smlNum, ulp*|h|), and the subdiagonal entry is cleared unless the window
                // starts at kTop.
                if (kBot == kwTop + 1)
                {
                    // 1-by-1 deflation window
                    sh[kwTop] = h[kwTop, kwTop];
                    ns = 1;
                    nd = 0;
                    if (Operations<A>.LessThanOrEqual(Complex<A>.Abs(s), Math<A>.Max(smlNum, Operations<A>.Multiply(ulp, Complex<A>.Abs(h[kwTop, kwTop])))))
                    {
                        ns = 0;
                        nd = 1;
                        if (kwTop + 1 > kTop)
                        {
                            h[kwTop, kwTop - 1] = zero;
                        }
                    }
                    work[0] = one;
                    return;
                }
                // Copy the deflation window into T and compute its Schur form
                ManagedLapack<A>.Zlacpy(MatrixTriangle.Upper, jw, jw, h.From(kwTop, kwTop), t);
                // The subdiagonal is copied as a strided vector, where a step of leading dimension
                // + 1 moves from one diagonal neighbour to the next. Together with the upper
                // triangle, this gives T the window in Hessenberg form.
                la.Copy(jw - 1, h.VectorFrom(kwTop + 1, kwTop, ldh + 1), t.VectorFrom(1, 0, ldt + 1));

                // V starts as the identity so that Zlahqr accumulates the window's Schur vectors
                // into it. The eigenvalues go to sh starting at kwTop.
                ManagedLapack<A>.Zlaset(MatrixTriangle.UpperAndLower, jw, jw, zero, one, v);
                ManagedLapack<A>.Zlahqr(true, true, jw, 1, jw, t, sh.From(kwTop), 1, jw, v, out infqr);
                ns = jw;
                // Deflation detection loop
                ilst = infqr + 1;
                // ilst is a one-based Ztrexc position. Undeflatable eigenvalues are moved to ilst,
                // which then advances, so they collect at the top after the first infqr positions.
                knt = infqr + 1;
                while (knt <= jw)
                {
                    // After the Schur transform the spike is s times row 0 of V. Position ns-1
                    // deflates when |s * V(0, ns-1)| <= max(smlNum, ulp * |T(ns-1, ns-1)|), with
                    // |s| used as the scale if that diagonal entry is zero.
                    foo = Complex<A>.Abs(t[ns - 1, ns - 1]);
                    if (Operations<A>.EqualTo(foo, rZero))
                    {
                        foo = Complex<A>.Abs(s);
                    }
                    if (Operations<A>.LessThanOrEqual(Operations<A>.Multiply(Complex<A>.Abs(s), Complex<A>.Abs(v[0, ns - 1])), Math<A>.Max(smlNum, Operations<A>.Multiply(ulp, foo))))
                    {
                        // Deflatable
                        ns = ns - 1;
                    }
                    else
                    {
                        // Undeflatable: move it up out of the way
                        ifst = ns - 1;
                        // Ztrexc takes one-based positions, hence ifst + 1 = ns. The move shifts
                        // the next candidate into position ns, so ns stays put and the next pass
                        // tests it.
                        ManagedLapack<A>.Ztrexc(
                            'V', jw, t, v, ifst + 1, ilst, out info);
                        ilst++;
                    }
                    knt += 1;
                }
                // If every eigenvalue deflated, zeroing s marks the spike as gone, so the window
                // is copied back without reflecting.
                if (ns == 0)
                {
                    s = zero;
                }
                // Sort the diagonal of T in decreasing order of magnitude
                if (ns < jw)
                {
                    // Positions infqr..ns-1 are selection-sorted by decreasing modulus, with each
                    // move done by Ztrexc so T and V stay consistent. For example, moduli 1, 3, 2
                    // become 3, 1, 2 and then 3, 2, 1.
                    i = infqr;
                    while (i < ns)
                    {
                        ifst = i;

                        j = i + 1;
                        while (j < ns)
                        {
                            if (Operations<A>.GreaterThan(Complex<A>.Abs(t[j, j]), Complex<A>.Abs(t[ifst, ifst])))
                            {
                                ifst = j;
                            }
                            j += 1;
                        }
                        ilst = i + 1;
                        if (ifst + 1 != ilst)
                        {
                            ManagedLapack<A>.Ztrexc(
                                'V', jw, t, v, ifst + 1, ilst, out info);
                        }
                        i += 1;
                    }
                }
                // Restore the shifts
                i = infqr;
                while (i < jw)
                {
                    // The shifts are rewritten from T's reordered diagonal, from infqr onward.
                    sh[kwTop + i] = t[i, i];
                    i += 1;
                }

                // H and Z change only if something deflated or the spike vanished.
                if (ns < jw || s == zero)
                {
                    if (ns > 1 && s != zero)
                    {
                        // Reflect the spike back into lower triangular form
                        la.Copy(ns, v.VectorFrom(0, 0, ldv), work);
                        // The conjugated first ns entries of row 0 of V, read with stride ldv,
                        // form the spike. Zlarfg turns it into a reflector that maps it onto a
                        // multiple of the first unit vector, and work[0] is set to the reflector's
                        // unit leading entry.
                        i = 0;
                        while (i < ns)
                        {
                            work[i] = Complex<A>.Conjugate(work[i]);
                            i += 1;
                        }
                        beta = work[0];
                        ManagedLapack<A>.Zlarfg(ns, ref beta, work.From(1), out tau);
                        work[0] = one;
                        // Entries of T below the first subdiagonal are set to zero before the
                        // reflector fills in the leading block.
                        ManagedLapack<A>.Zlaset(
                            MatrixTriangle.Lower, jw - 2, jw - 2, zero, zero, t.From(2, 0));
                        // The reflector is applied from the left with conj(tau) and from the right
                        // with tau, to T and then to V. Scratch space starts at work[jw], so the
                        // reflector in work[0..jw-1] is not overwritten.
                        ManagedLapack<A>.Zlarf(
                            MatrixOperationSide.Left, ns, jw, work, Complex<A>.Conjugate(tau), t, work.From(jw));
                        ManagedLapack<A>.Zlarf(
                            MatrixOperationSide.Right, ns, ns, work, tau, t, work.From(jw));
                        ManagedLapack<A>.Zlarf(
                            MatrixOperationSide.Right, jw, ns, work, tau, v, work.From(jw));
                        // Zgehrd returns the leading ns block of T to Hessenberg form and leaves
                        // its scalars at the front of work. Zunmhr reads them below, so nothing
                        // may write there between the two calls.
                        ManagedLapack<A>.Zgehrd(
                            jw, 1, ns, t, work, work.From(jw), lWork - jw, out info);
                    }
                    // Copy the updated window back into H
                    if (kwTop + 1 > 1)
                    {
                        // The new joining entry is formed from v[0,0] and s, unless the window
                        // starts at row 0.
                        h[kwTop, kwTop - 1] = Complex<A>.ConjugateMultiply(v[0, 0], s);
                    }
                    ManagedLapack<A>.Zlacpy(
                        MatrixTriangle.Upper, jw, jw, t, h.From(kwTop, kwTop));
                    la.Copy(jw - 1, t.VectorFrom(1, 0, ldt + 1), h.VectorFrom(kwTop + 1, kwTop, ldh + 1));
                    // Accumulate the orthogonal matrix in V
                    if (ns > 1)
                    {
                        // Zgehrd's reflectors are folded into V only when it ran, which is the
                        // same ns > 1 and s != 0 condition as above.
                        if (s != zero)
                        {
                            ManagedLapack<A>.Zunmhr(
                                MatrixOperationSide.Right, TransposeOperation.None, jw, ns, 1, ns, t, work, v,
                                work.From(jw), lWork - jw, out info);
                        }
                    }
                    // With wantT the full Schur form is kept, so rows above the window are updated
                    // from row 0; otherwise they are updated only from kTop.
                    if (wantT)
                    {
                        lTop = 1;
                    }
                    else
                    {
                        lTop = kTop;
                    }
                    // Update the vertical slab in H
                    krow = lTop - 1;
                    // Rows lTop-1..kwTop-1 in the window's columns are multiplied by V in blocks
                    // of nv rows through wv and then copied back. kln stops the last block at the
                    // window. For example, nv = 3, lTop = 1, kwTop = 6 give blocks 0..2 and 3..5.
                    while ((nv > 0) ? krow <= kwTop - 1 : krow >= kwTop - 1)
                    {
                        kln = Math.Min(nv, kwTop - krow);
                        la.MultiplyAndAddInPlace(
                            TransposeOperation.None, TransposeOperation.None, kln, jw, jw, one, h.From(krow, kwTop), v,
                            zero, wv);
                        ManagedLapack<A>.Zlacpy(
                            MatrixTriangle.UpperAndLower, kln, jw, wv, h.From(krow, kwTop));
                        krow += nv;
                    }
                    // Update the horizontal slab in H
                    if (wantT)
                    {
                        // Columns kBot..n-1 to the right of the window are replaced by V^H times
                        // them, in blocks of nh columns. t serves as the temporary, since its
                        // contents were already copied into h.
                        kcol = kBot;
                        while ((nh > 0) ? kcol <= n - 1 : kcol >= n - 1)
                        {
                            kln = Math.Min(nh, n - kcol);
                            la.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, TransposeOperation.None, jw, kln, jw, one, v, h.From(kwTop, kcol),
                                zero, t);
                            ManagedLapack<A>.Zlacpy(
                                MatrixTriangle.UpperAndLower, jw, kln, t, h.From(kwTop, kcol));
                            kcol += nh;
                        }
                    }
                    // Update Z
                    if (wantZ)
                    {
                        // Rows iLoZ-1..iHiZ-1 of Z in the window's columns are multiplied by V, in
                        // blocks of nv rows as in the vertical slab.
                        krow = iLoZ - 1;
                        while ((nv > 0) ? krow <= iHiZ - 1 : krow >= iHiZ - 1)
                        {
                            kln = Math.Min(nv, iHiZ - krow);
                            la.MultiplyAndAddInPlace(
                                TransposeOperation.None, TransposeOperation.None, kln, jw, jw, one, z.From(krow, kwTop), v,
                                zero, wv);
                            ManagedLapack<A>.Zlacpy(
                                MatrixTriangle.UpperAndLower, kln, jw, wv, z.From(krow, kwTop));
                            krow += nv;
                        }
                    }
                }
                // nd is the number of eigenvalues deflated from the window. ns is reduced by infqr
                // so it leaves out the first infqr positions. For example, jw = 6, ns = 4, infqr =
                // 1 give nd = 2 and ns = 3.
                nd = jw - ns;
                ns = ns - infqr;
                // work[0] reports the optimal workspace length computed at the start.
                work[0] = new Complex<A>(Operations<A>.FromInt32(lwkOpt), Operations<A>.FromInt32(0));
            }
        }
    }
}
