/*
 * Computes the first column of (H - shift1·I)(H - shift2·I) for the leading rows of h, divided by
 * a positive real scale, and writes it into column. Order 2 fills two entries from the top 2×2
 * block; any other order fills three entries from the top 3×3 block.
 */
namespace Extreme {
    using System;
    using Extreme.Collections;
    using Extreme.Mathematics;

    internal class HessenbergShiftColumn<A> {
        /// <summary>
        /// column must hold at least two entries, or three when order is not 2, and h must be at
        /// least that size.
        /// </summary>
        public static void Compute(int order, 
            Array2D<Complex<A>> h, Complex<A> shift1, 
            Complex<A> shift2, Array1D<Complex<A>> column)
        {
            var zero = Complex<A>.Zero;
            var realZero = Operations<A>.Zero;
            var h21s = Complex<A>.Zero;
            var h31s = Complex<A>.Zero;
            var scale = Operations<A>.Zero;
            Func<Complex<A>, A> abs = z => Extreme.Mathematics.Complex.Abs(z);

            if (order == 2) {
                scale = Operations<A>.Add(
                    abs(Operations<Complex<A>>.Subtract(h[0, 0], shift2)),
                    abs(h[1, 0]));

                // A zero scale means h[0,0] equals shift2 and h[1,0] is zero, so the product
                // column is zero; returning here also avoids dividing by zero.
                if (Operations<A>.EqualTo(scale, realZero)) {
                    column[0] = zero;
                    column[1] = zero;
                    return;
                }

                // Dividing by scale gives a positive multiple of the true column. Example: h =
                // [[3,1],[2,4]], shift1 = 1, shift2 = 2 gives scale 3, column[0] = 4/3 and
                // column[1] = 8/3, that is (4, 8) / 3.
                h21s = Operations<Complex<A>>.Divide(h[1, 0], scale);
                column[0] = Operations<Complex<A>>.Add(
                    Operations<Complex<A>>.Multiply(h21s, h[0, 1]),
                    Operations<Complex<A>>.Multiply(
                        Operations<Complex<A>>.Subtract(h[0, 0], shift1),
                        Operations<Complex<A>>.Divide(
                            Operations<Complex<A>>.Subtract(h[0, 0], shift2),
                            scale)));
                column[1] = Operations<Complex<A>>.Multiply(h21s,
                    Operations<Complex<A>>.Subtract(
                        Operations<Complex<A>>.Subtract(
                           Operations<Complex<A>>.Add(h[0, 0], h[1, 1]), shift1),
                        shift2));
                return;
            }

            // Any order other than 2 reaches here, and |h[2,0]| joins the scale.
            scale = Operations<A>.Add(Operations<A>.Add(
                    abs(Operations<Complex<A>>.Subtract(h[0, 0], shift2)),
                    abs(h[1, 0])),
                    abs(h[2, 0]));
            if (scale == zero) {
                column[0] = zero;
                column[1] = zero;
                column[2] = zero;
                return;
            }
            h21s = Operations<Complex<A>>.Divide(h[1, 0], scale);
            h31s = Operations<Complex<A>>.Divide(h[2, 0], scale);
            // Each entry is the unscaled product term with one factor divided by scale; column[1]
            // adds h[1,2]·h[2,0] and column[2] adds h[2,1]·h[1,0] to the 2×2 terms.
            column[0] = Operations<Complex<A>>.Add(Operations<Complex<A>>.Add(
                Operations<Complex<A>>.Multiply(
                    Operations<Complex<A>>.Subtract(h[0, 0], shift1),
                    Operations<Complex<A>>.Divide(
                        Operations<Complex<A>>.Subtract(h[0, 0], shift2), scale)),
                Operations<Complex<A>>.Multiply(h[0, 1], h21s)),
                Operations<Complex<A>>.Multiply(h[0, 2], h31s));
            column[1] = Operations<Complex<A>>.Add(
                Operations<Complex<A>>.Multiply(h21s,
                    Operations<Complex<A>>.Subtract(
                        Operations<Complex<A>>.Subtract(
                           Operations<Complex<A>>.Add(h[0, 0], h[1, 1]), shift1), shift2)),
                Operations<Complex<A>>.Multiply(h[1, 2], h31s));
            column[2] = Operations<Complex<A>>.Add(
                Operations<Complex<A>>.Multiply(h31s,
                    Operations<Complex<A>>.Subtract(
                        Operations<Complex<A>>.Subtract(
                           Operations<Complex<A>>.Add(h[0, 0], h[2, 2]), shift1), shift2)),
                Operations<Complex<A>>.Multiply(h21s, h[2, 1]));
        }
    }
}
