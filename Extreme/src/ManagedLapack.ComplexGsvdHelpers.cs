/*
 * Computes the 2 x 2 unitary rotations and the smallest singular value of a 2 x 2 triangular
 * factor, working on values of the generic real type A and complex numbers over it. Zlags2 reduces
 * a triangular complex pair to a real triangular matrix by pulling out a unit phase. It gets real
 * rotations from Dlasv2, rebuilds complex U and V from them, and generates Q with Zlartg from
 * whichever transformed row has suffered less cancellation. Zlapll applies two Householder
 * reflections from Zlarfg to the columns x and y, overwriting both. It then passes the magnitudes
 * of the resulting triangle to Dlas2.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        #region Complex routines

        /// <summary>
        /// Computes the unitary 2 x 2 transformations U, V and Q
        /// for the given triangular 2 x 2 matrix pair (A, B).
        /// </summary>
        /// <param name="upper">A boolean flag that indicates if the input matrices are upper triangular.</param>
        /// <param name="a1">A 11 element.</param>
        /// <param name="a2">The off-diagonal element of A.</param>
        /// <param name="a3">A 22 element.</param>
        /// <param name="b1">B 11 element.</param>
        /// <param name="b2">The off-diagonal element of B.</param>
        /// <param name="b3">B 22 element.</param>
        /// <param name="csu">The cosine component of U.</param>
        /// <param name="snu">The sine component of U.</param>
        /// <param name="csv">The cosine component of V.</param>
        /// <param name="snv">The sine component of V.</param>
        /// <param name="csq">The cosine component of Q.</param>
        /// <param name="snq">The sine component of Q.</param>
        public static void Zlags2(bool upper, A a1, Complex<A> a2, A a3,
            A b1, Complex<A> b2, A b3,
            out A csu, out Complex<A> snu,
            out A csv, out Complex<A> snv,
            out A csq, out Complex<A> snq)
        {
            // Every out parameter is given a value first so the compiler accepts the method; each
            // return path below overwrites all six.
            csu = Operations<A>.Zero;
            snu = Complex<A>.Zero;
            csv = Operations<A>.Zero;
            snv = Complex<A>.Zero;
            csq = Operations<A>.Zero;
            snq = Complex<A>.Zero;
            A zero = Operations<A>.Zero;
            A one = Operations<A>.One;
            A aua11 = Operations<A>.Zero, aua12 = Operations<A>.Zero, aua21 = Operations<A>.Zero, aua22 = Operations<A>.Zero;
            A avb11 = Operations<A>.Zero, avb12 = Operations<A>.Zero, avb21 = Operations<A>.Zero, avb22 = Operations<A>.Zero;
            A csl = Operations<A>.Zero, csr = Operations<A>.Zero, d = Operations<A>.Zero;
            A fb = Operations<A>.Zero, fc = Operations<A>.Zero;
            A s1 = Operations<A>.Zero, s2 = Operations<A>.Zero;
            A snl = Operations<A>.Zero, snr = Operations<A>.Zero;
            A ua11r = Operations<A>.Zero, ua22r = Operations<A>.Zero, vb11r = Operations<A>.Zero, vb22r = Operations<A>.Zero;
            Complex<A> b = Complex<A>.Zero;
            Complex<A> c = Complex<A>.Zero;
            Complex<A> d1 = Complex<A>.Zero;
            Complex<A> r = Complex<A>.Zero;
            Complex<A> ua11 = Complex<A>.Zero;
            Complex<A> ua12 = Complex<A>.Zero;
            Complex<A> ua21 = Complex<A>.Zero;
            Complex<A> ua22 = Complex<A>.Zero;
            Complex<A> vb11 = Complex<A>.Zero;
            Complex<A> vb12 = Complex<A>.Zero;
            Complex<A> vb21 = Complex<A>.Zero;
            Complex<A> vb22 = Complex<A>.Zero;
            // Delegate for the complex modulus, used in the magnitude bounds and zero tests that
            // follow.
            Func<Complex<A>, A> absComplex = Complex<A>.Abs;
            // The two branches are symmetric: the upper case works on first-row combinations of a2
            // and b2, the lower case on second-row combinations, and each has its own formulas for
            // the outputs.
            if (upper)
            {
                // The real diagonal entries form a 2 x 2 upper triangular matrix [aUpper fb; 0 d],
                // with fb the modulus of the complex off-diagonal b.
                A aUpper = Operations<A>.Multiply(a1, b3);
                d = Operations<A>.Multiply(a3, b1);
                // b is a2*b1 - a1*b2, the only complex entry of the product; its phase is split
                // off so the matrix passed to Dlasv2 is entirely real.
                b = Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(a2, b1), Operations<Complex<A>>.Multiply(a1, b2));
                fb = Complex<A>.Abs(b);
                // d1 is the unit phase b/|b|, for example b = 3+4i gives fb = 5 and d1 = 0.6+0.8i;
                // when b is zero, d1 stays 1 so no division by zero occurs.
                d1 = new Complex<A>(one);
                if (Operations<A>.NotEqualTo(fb, zero))
                {
                    d1 = Operations<Complex<A>>.Divide(b, fb);
                }
                // Dlasv2 supplies the left (csl, snl) and right (csr, snr) real rotations; d1
                // later puts the removed phase back onto their sines.
                ManagedLapack<A>.Dlasv2(aUpper, fb, d, out s1, out s2, out snr, out csr, out snl, out csl);
                // Choose
                if (Operations<A>.GreaterThanOrEqual(
                        Operations<A>.Abs.Invoke(csl), Operations<A>.Abs.Invoke(snl))
                    || Operations<A>.GreaterThanOrEqual(
                        Operations<A>.Abs.Invoke(csr), Operations<A>.Abs.Invoke(snr)))
                {
                    // When either rotation has a cosine at least as large as its sine, the first
                    // rows of the rotated A and B are formed: ua11r and vb11r are real, while ua12
                    // and vb12 are complex.
                    ua11r = Operations<A>.Multiply(csl, a1);
                    ua12 = Operations<Complex<A>>.Add(
                        Operations<Complex<A>>.Multiply(csl, a2),
                        Operations<Complex<A>>.Multiply(
                            Operations<Complex<A>>.Multiply(d1, snl), a3));
                    vb11r = Operations<A>.Multiply(csr, b1);
                    vb12 = Operations<Complex<A>>.Add(
                        Operations<Complex<A>>.Multiply(csr, b2),
                        Operations<Complex<A>>.Multiply(
                            Operations<Complex<A>>.Multiply(d1, snr), b3));
                    // aua12 and avb12 are triangle-inequality bounds on |ua12| and |vb12|, so each
                    // is never smaller than the modulus it bounds; a large bound relative to the
                    // actual entries signals cancellation.
                    aua12 = Operations<A>.Add(
                        Operations<A>.Multiply(Operations<A>.Abs.Invoke(csl), absComplex(a2)),
                        Operations<A>.Multiply(
                            Operations<A>.Abs.Invoke(snl), Operations<A>.Abs.Invoke(a3)));
                    avb12 = Operations<A>.Add(
                        Operations<A>.Multiply(Operations<A>.Abs.Invoke(csr), absComplex(b2)),
                        Operations<A>.Multiply(
                            Operations<A>.Abs.Invoke(snr), Operations<A>.Abs.Invoke(b3)));

                    // If the rotated row of A is entirely zero, Q can only come from the row of B,
                    // and the next test covers the reverse case.
                    if (Operations<A>.EqualTo(
                            Operations<A>.Add(Operations<A>.Abs.Invoke(ua11r), absComplex(ua12)), zero))
                    {
                        // Q is generated from the negated real entry and the conjugated complex
                        // entry of the chosen row.
                        ManagedLapack<A>.Zlartg(
                            Operations<Complex<A>>.Negate(new Complex<A>(vb11r)),
                            Complex<A>.Conjugate(vb12), out csq, out snq, out r);
                    }
                    else if (Operations<A>.EqualTo(
                        Operations<A>.Add(Operations<A>.Abs.Invoke(vb11r), absComplex(vb12)), zero))
                    {
                        ManagedLapack<A>.Zlartg(
                            Operations<Complex<A>>.Negate(new Complex<A>(ua11r)),
                            Complex<A>.Conjugate(ua12), out csq, out snq, out r);
                    }
                    else if (Operations<A>.LessThanOrEqual(
                        Operations<A>.Divide(aua12, Operations<A>.Add(Operations<A>.Abs.Invoke(ua11r), absComplex(ua12))),
                        Operations<A>.Divide(avb12, Operations<A>.Add(Operations<A>.Abs.Invoke(vb11r), absComplex(vb12)))))
                    {
                        // The row whose bound-to-size ratio is smaller has less cancellation, so Q
                        // is taken from it; ties go to A.
                        ManagedLapack<A>.Zlartg(
                            Operations<Complex<A>>.Negate(new Complex<A>(ua11r)),
                            Complex<A>.Conjugate(ua12), out csq, out snq, out r);
                    }
                    else
                    {
                        ManagedLapack<A>.Zlartg(
                            Operations<Complex<A>>.Negate(new Complex<A>(vb11r)),
                            Complex<A>.Conjugate(vb12), out csq, out snq, out r);
                    }

                    // U and V keep the Dlasv2 cosines, and their sines carry the phase d1 with a
                    // minus sign.
                    csu = csl;
                    snu = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(d1, snl));
                    csv = csr;
                    snv = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(d1, snr));
                    return;
                }

                // New choose

                ua21 = Operations<Complex<A>>.Negate(
                    Operations<Complex<A>>.Multiply(
                        Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snl), a1));
                // Reached only when both sines exceed their cosines, so the second rows are used
                // and the roles of sine and cosine are swapped; conj(d1) carries the phase here.
                ua22 = Operations<Complex<A>>.Add(
                    Operations<Complex<A>>.Negate(
                        Operations<Complex<A>>.Multiply(
                            Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snl), a2)),
                    Operations<A>.Multiply(csl, a3));
                // Same second-row construction for B using the right rotation.
                vb21 = Operations<Complex<A>>.Negate(
                    Operations<Complex<A>>.Multiply(
                        Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snr), b1));
                vb22 = Operations<Complex<A>>.Add(
                    Operations<Complex<A>>.Negate(
                        Operations<Complex<A>>.Multiply(
                            Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snr), b2)),
                    Operations<A>.Multiply(csr, b3));
                // Bounds on the second-row entries, with the same role as aua12 and avb12 in the
                // first case.
                aua22 = Operations<A>.Add(
                    Operations<A>.Multiply(Operations<A>.Abs.Invoke(snl), absComplex(a2)),
                    Operations<A>.Multiply(Operations<A>.Abs.Invoke(csl), Operations<A>.Abs.Invoke(a3)));
                avb22 = Operations<A>.Add(
                    Operations<A>.Multiply(Operations<A>.Abs.Invoke(snr), absComplex(b2)),
                    Operations<A>.Multiply(Operations<A>.Abs.Invoke(csr), Operations<A>.Abs.Invoke(b3)));
                // The same zero tests and ratio test pick which row generates Q, using conjugated
                // entries for both arguments.
                if (Operations<A>.EqualTo(Operations<A>.Add(absComplex(ua21), absComplex(ua22)), zero))
                {
                    ManagedLapack<A>.Zlartg(Operations<Complex<A>>.Negate(Complex<A>.Conjugate(vb21)), Complex<A>.Conjugate(vb22), out csq, out snq, out r);
                }
                else if (Operations<A>.EqualTo(Operations<A>.Add(absComplex(vb21), Complex<A>.Abs(vb22)), zero))
                {
                    ManagedLapack<A>.Zlartg(Operations<Complex<A>>.Negate(Complex<A>.Conjugate(ua21)), Complex<A>.Conjugate(ua22), out csq, out snq, out r);
                }
                else if (Operations<A>.LessThanOrEqual(Operations<A>.Divide(aua22, Operations<A>.Add(absComplex(ua21), absComplex(ua22))),
                    Operations<A>.Divide(avb22, Operations<A>.Add(absComplex(vb21), absComplex(vb22)))))
                {
                    ManagedLapack<A>.Zlartg(Operations<Complex<A>>.Negate(Complex<A>.Conjugate(ua21)), Complex<A>.Conjugate(ua22), out csq, out snq, out r);
                }
                else
                {
                    ManagedLapack<A>.Zlartg(Operations<Complex<A>>.Negate(Complex<A>.Conjugate(vb21)), Complex<A>.Conjugate(vb22), out csq, out snq, out r);
                }

                // With the roles swapped, the sines become the cosines of U and V, so each
                // returned cosine is the larger component, and the cosines times d1 become the
                // sines.
                csu = snl;
                snu = Operations<Complex<A>>.Multiply(d1, csl);
                csv = snr;
                snv = Operations<Complex<A>>.Multiply(d1, csr);
                return;
            }
            // Lower-triangular input: the same real diagonal products are formed, and the complex
            // entry comes from the (2,1) positions.
            A aLower = Operations<A>.Multiply(a1, b3);
            d = Operations<A>.Multiply(a3, b1);
            // c is a2*b3 - a3*b2; as with b above, its modulus fc goes to Dlasv2 and its phase
            // becomes d1, which stays 1 if c is zero.
            c = Operations<Complex<A>>.Subtract(
                Operations<Complex<A>>.Multiply(a2, b3),
                Operations<Complex<A>>.Multiply(a3, b2));
            fc = Complex<A>.Abs(c);
            d1 = new Complex<A>(one);
            if (Operations<A>.NotEqualTo(fc, zero))
            {
                d1 = Operations<Complex<A>>.Divide(c, fc);
            }

            // Dlasv2 sees the same [aLower fc; 0 d] triangular shape, but in this case the right
            // rotation is applied to A and the left one to B.
            ManagedLapack<A>.Dlasv2(aLower, fc, d, out s1, out s2, out snr, out csr, out snl, out csl);
            // Choose
            if (Operations<A>.GreaterThanOrEqual(
                    Operations<A>.Abs.Invoke(csr), Operations<A>.Abs.Invoke(snr))
                || Operations<A>.GreaterThanOrEqual(
                    Operations<A>.Abs.Invoke(csl), Operations<A>.Abs.Invoke(snl)))
            {
                // If either cosine dominates, the second rows are formed: ua21 and vb21 are
                // complex, while ua22r and vb22r are real.
                ua21 = Operations<Complex<A>>.Add(
                    Operations<Complex<A>>.Negate(
                        Operations<Complex<A>>.Multiply(
                            Operations<Complex<A>>.Multiply(d1, snr), a1)),
                    Operations<Complex<A>>.Multiply(csr, a2));
                ua22r = Operations<A>.Multiply(csr, a3);
                vb21 = Operations<Complex<A>>.Add(
                    Operations<Complex<A>>.Negate(
                        Operations<Complex<A>>.Multiply(
                            Operations<Complex<A>>.Multiply(d1, snl), b1)),
                    Operations<Complex<A>>.Multiply(csl, b2));
                vb22r = Operations<A>.Multiply(csl, b3);
                // Bounds on |ua21| and |vb21| from the triangle inequality, compared below with
                // the actual row sizes.
                aua21 = Operations<A>.Add(
                    Operations<A>.Multiply(Operations<A>.Abs.Invoke(snr), Operations<A>.Abs.Invoke(a1)),
                    Operations<A>.Multiply(Operations<A>.Abs.Invoke(csr), absComplex(a2)));
                avb21 = Operations<A>.Add(
                    Operations<A>.Multiply(Operations<A>.Abs.Invoke(snl), Operations<A>.Abs.Invoke(b1)),
                    Operations<A>.Multiply(Operations<A>.Abs.Invoke(csl), absComplex(b2)));
                // If one rotated row is zero, Q comes from the other; otherwise the ratio test
                // picks the row with less cancellation.
                if (Operations<A>.EqualTo(
                    Operations<A>.Add(absComplex(ua21), Operations<A>.Abs.Invoke(ua22r)), zero))
                {
                    // In the lower case Zlartg receives the real entry and the complex entry of
                    // the row directly, with no negation or conjugation.
                    ManagedLapack<A>.Zlartg(new Complex<A>(vb22r), vb21, out csq, out snq, out r);
                }
                else if (Operations<A>.EqualTo(
                    Operations<A>.Add(absComplex(vb21), Operations<A>.Abs.Invoke(vb22r)), zero))
                {
                    ManagedLapack<A>.Zlartg(new Complex<A>(ua22r), ua21, out csq, out snq, out r);
                }
                else if (Operations<A>.LessThanOrEqual(Operations<A>.Divide(aua21, Operations<A>.Add(absComplex(ua21), Operations<A>.Abs.Invoke(ua22r))),
                    Operations<A>.Divide(avb21, Operations<A>.Add(absComplex(vb21), Operations<A>.Abs.Invoke(vb22r)))))
                {
                    ManagedLapack<A>.Zlartg(new Complex<A>(ua22r), ua21, out csq, out snq, out r);
                }
                else
                {
                    ManagedLapack<A>.Zlartg(new Complex<A>(vb22r), vb21, out csq, out snq, out r);
                }

                // U uses the right rotation and V the left one; conj(d1) replaces d1 because the
                // phase came from the lower-left entry.
                csu = csr;
                snu = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snr));
                csv = csl;
                snv = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snl));
                return;
            }

            // New choose
            ua11 = Operations<Complex<A>>.Add(
                Operations<A>.Multiply(csr, a1),
                Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snr), a2));
            // Reached when both sines dominate: the first rows of the rotated matrices are used,
            // with the complex entry ua11 and the entry ua12 proportional to a3.
            ua12 = Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snr), a3);
            vb11 = Operations<Complex<A>>.Add(
                Operations<A>.Multiply(csl, b1),
                Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snl), b2));
            vb12 = Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), snl), b3);
            // Bounds on |ua11| and |vb11| used by the ratio test below.
            aua11 = Operations<A>.Add(
                Operations<A>.Multiply(Operations<A>.Abs.Invoke(csr), Operations<A>.Abs.Invoke(a1)),
                Operations<A>.Multiply(Operations<A>.Abs.Invoke(snr), absComplex(a2)));
            avb11 = Operations<A>.Add(
                Operations<A>.Multiply(Operations<A>.Abs.Invoke(csl), Operations<A>.Abs.Invoke(b1)),
                Operations<A>.Multiply(Operations<A>.Abs.Invoke(snl), absComplex(b2)));
            // Same selection rule as the other three cases; here Zlartg receives the second entry
            // of the row first.
            if (Operations<A>.EqualTo(
                    Operations<A>.Add(absComplex(ua11), absComplex(ua12)), zero))
            {
                ManagedLapack<A>.Zlartg(vb12, vb11, out csq, out snq, out r);
            }
            else if (Operations<A>.EqualTo(
                Operations<A>.Add(absComplex(vb11), absComplex(vb12)), zero))
            {
                ManagedLapack<A>.Zlartg(ua12, ua11, out csq, out snq, out r);
            }
            else if (Operations<A>.LessThanOrEqual(
                Operations<A>.Divide(aua11, Operations<A>.Add(absComplex(ua11), absComplex(ua12))),
                Operations<A>.Divide(avb11, Operations<A>.Add(absComplex(vb11), absComplex(vb12)))))
            {
                ManagedLapack<A>.Zlartg(ua12, ua11, out csq, out snq, out r);
            }
            else
            {
                ManagedLapack<A>.Zlartg(vb12, vb11, out csq, out snq, out r);
            }

            // Swapped roles again: the sines become the cosines, and conj(d1) times the cosines
            // gives the complex sines.
            csu = snr;
            snu = Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), csr);
            csv = snl;
            snv = Operations<Complex<A>>.Multiply(Complex<A>.Conjugate(d1), csl);
        }

        /// <summary>
        /// Measures the linear dependency of two complex vectors x and y
        /// by computing the QR factorization of the n x 2 matrix (x y)
        /// and the smallest singular value of the 2 x 2 upper triangular factor R.
        /// </summary>
        /// <param name="n">The length of the vectors.</param>
        /// <param name="x">The first vector. Overwritten on exit.</param>
        /// <param name="y">The second vector. Overwritten on exit.</param>
        /// <param name="ssmin">The smallest singular value of R.</param>
        public static void Zlapll(int n, ArraySlice<Complex<A>> x, ArraySlice<Complex<A>> y,
            out A ssmin)
        {
            // ssmin is set before the early return so it always has a value.
            ssmin = Operations<A>.Zero;
            // Level-1 routines for conjugate dot products and in-place axpy-style updates on the
            // two slices.
            LinearAlgebraOperations<A> o = CoreImplementations<A>.LinearAlgebra;
            A zero = Operations<A>.Zero;
            Complex<A> one = Complex<A>.One;
            A ssmax = Operations<A>.Zero;
            Complex<A> a12 = Complex<A>.Zero;
            Complex<A> a22 = Complex<A>.Zero;
            Complex<A> temp = Complex<A>.Zero;
            Complex<A> tau = Complex<A>.Zero;

            // The backing arrays and strides are taken so Zlarfg can be given a reference to the
            // first element and a strided view of the rest of each vector.
            Array1D<Complex<A>> xarray = x.AsArray1D();
            int xstride = x.Stride;
            Array1D<Complex<A>> yarray = y.AsArray1D();
            int ystride = y.Stride;

            // With zero or one element the n x 2 matrix has rank at most one, so its smallest
            // singular value is reported as zero without computation.
            if (n <= 1)
            {
                ssmin = zero;
                return;
            }

            // Rotate x
            ManagedLapack<A>.Zlarfg(n, ref xarray.Values[x.GetIndex(0)], xarray.From(xstride, xstride),
                out tau);
            // After the reflection, the leading entry of x holds the diagonal R11; it is saved
            // before being set to 1, so that x becomes the Householder vector used next.
            Complex<A> a11 = xarray[0];
            xarray[0] = one;

            // temp = -conj(tau) * (x^H y); adding temp*x to y applies the reflection defined by x
            // and tau to y, which needs the leading 1 set just above.
            temp = Operations<Complex<A>>.Negate(Complex<A>.ConjugateMultiply(tau, o.ConjugateDotProduct(n, x, y)));
            // y now holds the second column of R in its first entry, and the rest of that column
            // is left below it.
            o.MultiplyAndAddInPlace(n, temp, x, y);

            // Rotate y
            ManagedLapack<A>.Zlarfg(n - 1, ref yarray.Values[y.GetIndex(ystride)], yarray.From(2 * ystride, ystride),
                out tau);
            // A second reflection acts only on entries 2..n of y, so y[0] keeps R12 and the entry
            // one stride later becomes R22. The singular values of a 2 x 2 triangle depend only on
            // the moduli of its entries, which is why Dlas2 receives real absolute values. If y is
            // a multiple of x, R22 is zero and so ssmin is zero.
            a12 = yarray[0];
            a22 = yarray[ystride];

            // Compute the singular values of R
            ManagedLapack<A>.Dlas2(Complex<A>.Abs(a11), Complex<A>.Abs(a12), Complex<A>.Abs(a22), out ssmin, out ssmax);
        }
        #endregion
    }

}
