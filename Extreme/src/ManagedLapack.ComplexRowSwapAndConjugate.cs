/*
 * Zlaswp applies a sequence of row interchanges, given as 1-based pivot row numbers, to a
 * two-dimensional array of complex values, swapping each row pair through VectorOperations.Swap.
 * Zlacgv replaces n strided elements of a slice with their complex conjugates in place. The two
 * methods share no state and can be called in any order.
 */
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        #region public void Zlaswp(int n, Array2D<Complex<A>> dx, int incx, int ix, Array1D<int> ipvt, int incpvt)
        /// <param name="n"> int.</param>
        /// <param name="dx"> Array2D&lt;Complex&lt;A&gt;&gt;.</param>
        /// <param name="incx"> int.</param>
        /// <param name="ix"> int.</param>
        /// <param name="ipvt"> Array1D&lt;int&gt;.</param>
        /// <param name="incpvt"> int.</param>
        public static void Zlaswp(int n, Array2D<Complex<A>> dx, int incx,
            int ix, Array1D<int> ipvt, int incpvt)
        {
            //  Local variables
            int i = 0;
            int k = 0;
            int k1 = 0;
            int k2 = 0;
            int j = 0;
            int ix0 = 0;
            int i0 = 0;
            int i1 = 0;
            int n1 = 0;
            Complex<A> t = Complex<A>.Zero;

            int ldx = dx.LeadingDimension;

            // The sign of incpvt picks the direction: positive walks rows incx up to ix reading
            // pivots forward, negative walks rows ix down to incx reading pivots backward, and
            // zero leaves dx unchanged.
            if (incpvt > 0)
            {
                ix0 = incx;
                i0 = incx;
                i1 = ix;
                k = 1;
            }
            else if (incpvt < 0)
            {
                // Example: incx=1, ix=3, incpvt=-1 gives (1-3)*(-1)+1 = 3, so rows 3, 2, 1 pair
                // with pivot entries 3, 2, 1.
                ix0 = (incx - ix) * incpvt + incx;
                i0 = ix;
                i1 = incx;
                k = -1;
            }
            else
            {
                return;
            }

            // Columns go in blocks of 32; n=70 gives n1=64, so two full blocks, then a 6-column
            // tail.
            n1 = (n / 32) * 32;
            if (n1 != 0)
            {
                j = 0;
                while (j < n1)
                {
                    i = ix0 - 1;
                    k1 = i0 - 1;
                    // Swaps run in sequence and later ones act on rows that earlier ones moved, so
                    // the row order must be kept.
                    while (k > 0 ? k1 <= i1 - 1 : k1 >= i1 - 1)
                    {
                        ArraySlice<Complex<A>> rowK = dx.Row(k1);
                        // Pivot entries are 1-based, so 1 is subtracted to get the 0-based row.
                        k2 = ipvt[i] - 1;
                        if (k2 != k1)
                        {
                            VectorOperations.Swap(32, rowK.From(j), dx.RowFrom(k2, j));
                        }
                        i += incpvt;
                        k1 += k;
                    }
                    j += 32;
                }
            }

            if (n1 != n)
            {
                // j is a 1-based column; for n=70 it is 65, so n-j+1 = 6 columns are swapped from
                // 0-based column 64.
                j = n1 + 1;
                i = ix0 - 1;
                k1 = i0 - 1;
                while (k > 0 ? k1 <= i1 - 1 : k1 >= i1 - 1)
                {
                    ArraySlice<Complex<A>> rowK = dx.Row(k1);
                    k2 = ipvt[i] - 1;
                    if (k2 != k1)
                    {
                        VectorOperations.Swap(n - j + 1, rowK.From(j - 1), dx.RowFrom(k2, j - 1));
                    }
                    i += incpvt;
                    k1 += k;
                }
            }
        }
        #endregion

        #region public void Zlacgv(int n, ArraySlice<Complex<A>> zx)
        /// <param name="n"> int.</param>
        /// <param name="zx"> ArraySlice&lt;Complex&lt;A&gt;&gt;.</param>
        public static void Zlacgv(int n, ArraySlice<Complex<A>> zx)
        {
            int i = 0;
            int ix = 0;
            Array1D<Complex<A>> zx_array1D = zx.AsArray1D();
            int incx = zx.Stride;

            if (incx == 1)
            // CODE FOR INCREMENT EQUAL TO 1
            {
                // Nothing changes when n is zero or negative.
                for (i = 0; i < n; i++)
                {
                    zx_array1D[i] = Complex<A>.Conjugate(zx_array1D[i]);
                }
            }
            else
            // CODE FOR INCREMENT NOT EQUAL TO 1
            {
                ix = 0;
                if (incx < 0)
                {
                    // A negative stride starts at -(n-1)*incx; n=4, incx=-2 visits 6, 4, 2, 0.
                    ix = 1 - (n - 1) * incx - 1;
                }
                for (i = 0; i < n; i++)
                {
                    zx_array1D[ix] = Complex<A>.Conjugate(zx_array1D[ix]);
                    ix += incx;
                }
            }
        }
        #endregion
    }
}
