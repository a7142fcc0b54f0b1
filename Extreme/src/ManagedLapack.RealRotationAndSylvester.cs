/*
 * Builds plane rotations and solves small Sylvester equations over a generic numeric type A, with
 * all arithmetic done through Operations<A> and Math<A>. Dlartg turns two values into a cosine,
 * sine and radius, rescaling them first when they are very large or very small. Dlasy2 solves
 * op(m)·X + c·X·op(n) = q·p for an X with one or two rows and one or two columns. It forms a 1×1,
 * 2×2 or 4×4 linear system and eliminates with complete pivoting, raising tiny pivots and scaling
 * the right side to keep results bounded. The two methods share no state, and each takes its
 * machine constants from Dlamch.
 */
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using System;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Finds c, k and l with c·a + k·b = l and −k·a + c·b = 0, where c² + k² = 1 and l is
        /// ±sqrt(a² + b²). For example, a = 3 and b = 4 give l = 5, c = 0.6 and k = 0.8. All
        /// outputs are assigned before any early return.
        /// </summary>
        public static void Dlartg(A a, A b, out A c, out A k, out A l)
        {
            c = Operations<A>.Zero;
            k = Operations<A>.Zero;
            l = Operations<A>.Zero;
            A zero = Operations<A>.Zero;
            var one = Operations<A>.One;
            var two = Operations<A>.FromInt32(2);
            int count = 0;
            int i = 0;
            var eps = Operations<A>.Zero;
            var f1 = Operations<A>.Zero;
            var g1 = Operations<A>.Zero;
            var safeMin = Operations<A>.Zero;
            var safeMin2 = Operations<A>.Zero;
            var safeMax2 = Operations<A>.Zero;
            var scale = Operations<A>.Zero;
            safeMin = ManagedLapack<A>.Dlamch('S');
            eps = ManagedLapack<A>.Dlamch('E');
            // safeMin2 is the base raised to half the exponent of safeMin/eps, truncated by
            // ToInt32. The squares f1² + g1² below are taken only once the larger magnitude lies
            // strictly between safeMin2 and safeMax2 = 1/safeMin2.
            safeMin2 = Math<A>.Pow(ManagedLapack<A>.Dlamch('B'), Operations<A>.ToInt32((Operations<A>.Divide(Operations<A>.Divide(
                Operations<A>.Log(Operations<A>.Divide(safeMin, eps)), Operations<A>.Log(ManagedLapack<A>.Dlamch('B'))), two))));
            safeMax2 = Operations<A>.Divide(one, safeMin2);
            // b = 0 is tested first, so a = b = 0 yields the identity rotation c = 1, k = 0, l =
            // 0.
            if (Operations<A>.EqualTo(b, zero))
            {
                c = one;
                k = zero;
                l = a;
                return;
            }
            bool more;
            // With a = 0 the rotation is a pure swap, c = 0, k = 1, l = b, even when b is
            // negative.
            if (Operations<A>.EqualTo(a, zero))
            {
                c = zero;
                k = one;
                l = b;
                return;
            }
            f1 = a;
            g1 = b;
            scale = Math<A>.Max(Operations<A>.Abs(f1), Operations<A>.Abs(g1));
            if (Operations<A>.GreaterThanOrEqual(scale, safeMax2))
            {
                // Large inputs are multiplied by safeMin2 until the larger magnitude drops below
                // safeMax2. count records the steps so that l can be multiplied back by safeMax2
                // the same number of times. c and k are ratios, so they need no undoing.
                count = 0;
                do
                {
                    count++;
                    f1 = Operations<A>.Multiply(f1, safeMin2);
                    g1 = Operations<A>.Multiply(g1, safeMin2);
                    scale = Math<A>.Max(Operations<A>.Abs(f1), Operations<A>.Abs(g1));
                    more = Operations<A>.GreaterThanOrEqual(scale, safeMax2);
                } while (more);
                l = Operations<A>.Sqrt(Operations<A>.Add(Math<A>.Pow(f1, 2), Math<A>.Pow(g1, 2)));
                c = Operations<A>.Divide(f1, l);
                k = Operations<A>.Divide(g1, l);
                i = 0;
                while (i < count)
                {
                    l = Operations<A>.Multiply(l, safeMax2);
                    i++;
                }
            }
            else if (Operations<A>.LessThanOrEqual(scale, safeMin2))
            {
                // This mirrors the large case for tiny inputs: scale up by safeMax2 until above
                // safeMin2, then scale l back down by safeMin2 count times.
                count = 0;
                do
                {
                    count++;
                    f1 = Operations<A>.Multiply(f1, safeMax2);
                    g1 = Operations<A>.Multiply(g1, safeMax2);
                    scale = Math<A>.Max(Operations<A>.Abs(f1), Operations<A>.Abs(g1));
                    more = Operations<A>.LessThanOrEqual(scale, safeMin2);
                } while (more);
                l = Operations<A>.Sqrt(Operations<A>.Add(Math<A>.Pow(f1, 2), Math<A>.Pow(g1, 2)));
                c = Operations<A>.Divide(f1, l);
                k = Operations<A>.Divide(g1, l);
                i = 0;
                while (i < count)
                {
                    l = Operations<A>.Multiply(l, safeMin2);
                    i++;
                }
            }
            else
            {
                // Middle range: the squares can be formed directly without rescaling.
                l = Operations<A>.Sqrt(Operations<A>.Add(Math<A>.Pow(f1, 2), Math<A>.Pow(g1, 2)));
                c = Operations<A>.Divide(f1, l);
                k = Operations<A>.Divide(g1, l);
            }
            // When |a| > |b|, all three outputs are negated if needed so that c is positive, which
            // still keeps c·a + k·b = l. Example: a = −4 and b = 3 first give c = −0.8, k = 0.6, l
            // = 5, and after the flip c = 0.8, k = −0.6, l = −5.
            if (Operations<A>.GreaterThan(Operations<A>.Abs(a), Operations<A>.Abs(b)))
                if (Operations<A>.LessThan(c, zero))
                {
                    c = Operations<A>.Negate(c);
                    k = Operations<A>.Negate(k);
                    l = Operations<A>.Negate(l);
                }
        }

        /// <summary>
        /// Solves op(m)·X + c·X·op(n) = q·p for the k×l matrix X written to s, with k and l equal
        /// to 1 or 2. op transposes m when a is true and n when b is true. q ≤ 1 is the scale
        /// applied to p, u is the infinity norm of X, and v becomes 1 when a small pivot was
        /// replaced.
        /// </summary>
        public static void Dlasy2(bool a, bool b, int c, int k, int l, Array2D<A> m, Array2D<A> n,
            Array2D<A> p, out A q, Array2D<A> s, out A u, out int v)
        {
            q = Operations<A>.Zero;
            u = Operations<A>.Zero;
            v = 0;
            LinearAlgebraOperations<A> w = CoreImplementations<A>.LinearAlgebra;
            var zero = Operations<A>.Zero;
            var one = Operations<A>.One;
            var two = Operations<A>.FromInt32(2);
            var half = Operations<A>.FromDouble(0.5);
            var eight = Operations<A>.FromInt32(8);
            int i = 0;
            int ip = 0;
            int pivot = 0;
            int rowPivot = 0;
            int j = 0;
            int jp = 0;
            int columnPivot = 0;
            int kind = 0;
            var beta = Operations<A>.Zero;
            var eps = Operations<A>.Zero;
            var absRhs = Operations<A>.Zero;
            var lower21 = Operations<A>.Zero;
            var sign = Operations<A>.Zero;
            var minimum = Operations<A>.Zero;
            var smallNumber = Operations<A>.Zero;
            var tau = Operations<A>.Zero;
            var temp = Operations<A>.Zero;
            var upper11 = Operations<A>.Zero;
            var upper12 = Operations<A>.Zero;
            var upper22 = Operations<A>.Zero;
            var maxAbs = Operations<A>.Zero;
            Array1D<bool> swapRhs = new Array1D<bool>(4);
            Array1D<bool> swapSolution = new Array1D<bool>(4);
            Array1D<int> columnPivots = new Array1D<int>(4);
            Array1D<int> lower21Location = new Array1D<int>(4);
            Array1D<int> upper12Location = new Array1D<int>(4);
            Array1D<int> upper22Location = new Array1D<int>(4);
            Array1D<A> rhs = new Array1D<A>(4);
            Array2D<A> system = new Array2D<A>(4, 4);
            Array1D<A> work = new Array1D<A>(4);
            Array1D<A> pair = new Array1D<A>(2);
            // These tables are indexed by the position (0 to 3) of the largest entry in work,
            // which holds the 2×2 matrix column by column. The entries give 1-based positions of
            // the pivot's row partner, its column partner and the opposite corner. The flags
            // record whether that pivot choice swaps the columns (solution) or the rows (right
            // side).
            upper12Location.Initialize(new int[] { 3, 4, 1, 2 });
            lower21Location.Initialize(new int[] { 2, 1, 4, 3 });
            upper22Location.Initialize(new int[] { 4, 3, 2, 1 });
            swapSolution.Initialize(new bool[] { false, false, true, true });
            swapRhs.Initialize(new bool[] { false, true, false, true });
            v = 0;
            // An empty X returns at once, leaving q, u and v at zero.
            if (k == 0 || l == 0)
                return;
            eps = ManagedLapack<A>.Dlamch('P');
            // smallNumber is Dlamch('S') divided by Dlamch('P'), and it serves as the floor for
            // every pivot and perturbation below.
            smallNumber = Operations<A>.Divide(ManagedLapack<A>.Dlamch('S'), eps);
            sign = Operations<A>.FromInt32(c);
            // kind encodes the shape: (k, l) = (1,1) → 0, (1,2) → 1, (2,1) → 2, (2,2) → 3. Any
            // value other than 1, 2 or 3 takes the scalar path.
            kind = k + k + l - 3;
            if (kind != 1 && kind != 2 && kind != 3)
            {
                // Scalar case: X = q·p/(m + c·n). For example, m = 2, c = 1, n = 3 and p = 10 give
                // tau = 5, q = 1 and X = 2. A tau no larger than smallNumber in magnitude is
                // replaced by positive smallNumber whatever its sign, and v is set.
                tau = Operations<A>.Add(m[0, 0], Operations<A>.Multiply(sign, n[0, 0]));
                beta = Operations<A>.Abs(tau);
                if (Operations<A>.LessThanOrEqual(beta, smallNumber))
                {
                    tau = smallNumber;
                    beta = smallNumber;
                    v = 1;
                }
                q = one;
                absRhs = Operations<A>.Abs(p[0, 0]);
                // If |p|/beta could exceed 1/smallNumber, q = 1/|p| first scales the right side to
                // magnitude one.
                if (Operations<A>.GreaterThan(Operations<A>.Multiply(smallNumber, absRhs), beta))
                    q = Operations<A>.Divide(one, absRhs);
                s[0, 0] = Operations<A>.Divide(Operations<A>.Multiply(p[0, 0], q), tau);
                u = Operations<A>.Abs(s[0, 0]);
                return;
            }
            if (kind == 1 || kind == 2)
            {
                if (kind == 1)
                {
                    // The 1×2 case gives two equations in X's two entries, with coefficients
                    // placed in work as a11, a21, a12, a22. minimum is eps times the largest
                    // magnitude in m and n, but never below smallNumber.
                    minimum = Math<A>.Max(Operations<A>.Multiply(eps, Math<A>.Max(Operations<A>.Abs(m[0, 0]), Math<A>.Max(Operations<A>.Abs(n[0, 0]),
                        Math<A>.Max(Operations<A>.Abs(n[0, 1]), Math<A>.Max(Operations<A>.Abs(n[1, 0]), Operations<A>.Abs(n[1, 1])))))),
                        smallNumber);
                    work[0] = Operations<A>.Add(m[0, 0], Operations<A>.Multiply(sign, n[0, 0]));
                    work[3] = Operations<A>.Add(m[0, 0], Operations<A>.Multiply(sign, n[1, 1]));
                    // Which off-diagonal entry of n lands below the diagonal depends on whether n
                    // is transposed.
                    if (b)
                    {
                        work[1] = Operations<A>.Multiply(sign, n[1, 0]);
                        work[2] = Operations<A>.Multiply(sign, n[0, 1]);
                    }
                    else
                    {
                        work[1] = Operations<A>.Multiply(sign, n[0, 1]);
                        work[2] = Operations<A>.Multiply(sign, n[1, 0]);
                    }
                    rhs[0] = p[0, 0];
                    rhs[1] = p[0, 1];
                }
                else
                {
                    // In the 2×1 case, m's 2×2 block supplies the off-diagonals and n[0,0] shifts
                    // both diagonal entries.
                    minimum = Math<A>.Max(Operations<A>.Multiply(eps, Math<A>.Max(Operations<A>.Abs(n[0, 0]), Math<A>.Max(Operations<A>.Abs(m[0, 0]),
                        Math<A>.Max(Operations<A>.Abs(m[0, 1]), Math<A>.Max(Operations<A>.Abs(m[1, 0]), Operations<A>.Abs(m[1, 1])))))),
                        smallNumber);
                    work[0] = Operations<A>.Add(m[0, 0], Operations<A>.Multiply(sign, n[0, 0]));
                    work[3] = Operations<A>.Add(m[1, 1], Operations<A>.Multiply(sign, n[0, 0]));
                    if (a)
                    {
                        work[1] = m[0, 1];
                        work[2] = m[1, 0];
                    }
                    else
                    {
                        work[1] = m[1, 0];
                        work[2] = m[0, 1];
                    }
                    rhs[0] = p[0, 0];
                    rhs[1] = p[1, 0];
                }
                // The largest-magnitude entry becomes upper11, and the tables give the other LU
                // factors. Example: work = {1, 2, 3, 4} picks index 3, giving upper12 = work[1] =
                // 2, lower21 = 3/4 = 0.75 and upper22 = 1 − 2·0.75 = −0.5. Both rows and columns
                // are swapped in that case.
                pivot = w.AbsoluteMaxIndex(4, work);
                upper11 = work[pivot];
                if (Operations<A>.LessThanOrEqual(Operations<A>.Abs(upper11), minimum))
                {
                    v = 1;
                    upper11 = minimum;
                }
                upper12 = work[upper12Location[pivot] - 1];
                lower21 = Operations<A>.Divide(work[lower21Location[pivot] - 1], upper11);
                upper22 = Operations<A>.Subtract(work[upper22Location[pivot] - 1], Operations<A>.Multiply(upper12, lower21));
                bool swapResult = swapSolution[pivot];
                bool swapInput = swapRhs[pivot];
                if (Operations<A>.LessThanOrEqual(Operations<A>.Abs(upper22), minimum))
                {
                    v = 1;
                    upper22 = minimum;
                }
                // Forward substitution with L = [1 0; lower21 1]. When rows were swapped, the two
                // right-side entries trade places within the same step.
                if (swapInput)
                {
                    temp = rhs[1];
                    rhs[1] = Operations<A>.Subtract(rhs[0], Operations<A>.Multiply(lower21, temp));
                    rhs[0] = temp;
                }
                else
                    rhs[1] = Operations<A>.Subtract(rhs[1], Operations<A>.Multiply(lower21, rhs[0]));
                // If either back-substitution division could exceed 1/(2·smallNumber), both
                // right-side entries are scaled so the larger becomes 0.5, and q keeps the factor.
                q = one;
                if (Operations<A>.GreaterThan(Operations<A>.Multiply(Operations<A>.Multiply(two, smallNumber), Operations<A>.Abs(rhs[1])),
                        Operations<A>.Abs(upper22))
                    || Operations<A>.GreaterThan(Operations<A>.Multiply(Operations<A>.Multiply(two, smallNumber), Operations<A>.Abs(rhs[0])),
                        Operations<A>.Abs(upper11)))
                {
                    q = Operations<A>.Divide(half, Math<A>.Max(Operations<A>.Abs(rhs[0]), Operations<A>.Abs(rhs[1])));
                    rhs[0] = Operations<A>.Multiply(rhs[0], q);
                    rhs[1] = Operations<A>.Multiply(rhs[1], q);
                }
                // Back substitution on U = [upper11 upper12; 0 upper22]. A column swap makes the
                // two unknowns come out reversed, which is undone just below.
                pair[1] = Operations<A>.Divide(rhs[1], upper22);
                pair[0] = Operations<A>.Subtract(Operations<A>.Divide(rhs[0], upper11), Operations<A>.Multiply(Operations<A>.Divide(upper12, upper11), pair[1]));
                if (swapResult)
                {
                    temp = pair[1];
                    pair[1] = pair[0];
                    pair[0] = temp;
                }
                s[0, 0] = pair[0];
                // k == 2 means a 2×1 X, whose infinity norm is its larger entry magnitude. A 1×2 X
                // instead uses the sum of both magnitudes.
                if (k != 1)
                {
                    s[1, 0] = pair[1];
                    u = Math<A>.Max(Operations<A>.Abs(s[0, 0]), Operations<A>.Abs(s[1, 0]));
                    return;
                }
                s[0, 1] = pair[1];
                u = Operations<A>.Add(Operations<A>.Abs(s[0, 0]), Operations<A>.Abs(s[0, 1]));
                return;
            }
            // Full case: X's entries, taken column by column (x00, x10, x01, x11), become the
            // unknowns of a 4×4 system. minimum is formed as in the smaller cases, but over all
            // eight entries of m and n.
            minimum = Math<A>.Max(Operations<A>.Abs(n[0, 0]), Math<A>.Max(Operations<A>.Abs(n[0, 1]),
                Math<A>.Max(Operations<A>.Abs(n[1, 0]), Operations<A>.Abs(n[1, 1]))));
            minimum = Math<A>.Max(minimum, Math<A>.Max(Operations<A>.Abs(m[0, 0]), Math<A>.Max(Operations<A>.Abs(m[0, 1]),
                Math<A>.Max(Operations<A>.Abs(m[1, 0]), Operations<A>.Abs(m[1, 1])))));
            minimum = Math<A>.Max(Operations<A>.Multiply(eps, minimum), smallNumber);
            // rhs[0] is cleared because the 16-entry copy into system reads from it.
            rhs[0] = zero;
            w.Copy(16, rhs.From(0, 0), system.VectorFrom(0, 0, 1));
            // Each equation pairs a diagonal entry of m with one of n. For example, row 2 (unknown
            // x01) uses m[0,0] + c·n[1,1].
            system[0, 0] = Operations<A>.Add(m[0, 0], Operations<A>.Multiply(sign, n[0, 0]));
            system[1, 1] = Operations<A>.Add(m[1, 1], Operations<A>.Multiply(sign, n[0, 0]));
            system[2, 2] = Operations<A>.Add(m[0, 0], Operations<A>.Multiply(sign, n[1, 1]));
            system[3, 3] = Operations<A>.Add(m[1, 1], Operations<A>.Multiply(sign, n[1, 1]));
            // m's off-diagonals couple x00 with x10 and x01 with x11, while n's couple x00 with
            // x01 and x10 with x11. Each is placed in the orientation chosen by a or b.
            if (a)
            {
                system[0, 1] = m[1, 0];
                system[1, 0] = m[0, 1];
                system[2, 3] = m[1, 0];
                system[3, 2] = m[0, 1];
            }
            else
            {
                system[0, 1] = m[0, 1];
                system[1, 0] = m[1, 0];
                system[2, 3] = m[0, 1];
                system[3, 2] = m[1, 0];
            }
            if (b)
            {
                system[0, 2] = Operations<A>.Multiply(sign, n[0, 1]);
                system[1, 3] = Operations<A>.Multiply(sign, n[0, 1]);
                system[2, 0] = Operations<A>.Multiply(sign, n[1, 0]);
                system[3, 1] = Operations<A>.Multiply(sign, n[1, 0]);
            }
            else
            {
                system[0, 2] = Operations<A>.Multiply(sign, n[1, 0]);
                system[1, 3] = Operations<A>.Multiply(sign, n[1, 0]);
                system[2, 0] = Operations<A>.Multiply(sign, n[0, 1]);
                system[3, 1] = Operations<A>.Multiply(sign, n[0, 1]);
            }
            rhs[0] = p[0, 0];
            rhs[1] = p[1, 0];
            rhs[2] = p[0, 1];
            rhs[3] = p[1, 1];
            // Steps 0 to 2 move the largest magnitude in the trailing block to (i, i). A row swap
            // moves the right side too, and a column swap is recorded 1-based in columnPivots. The
            // >= test makes the last of several equal maxima win.
            for (i = 0; i <= 2; i++)
            {
                Array1D<A> columnI = system.Column(i);
                ArraySlice<A> rowI = system.Row(i);
                maxAbs = zero;
                for (ip = i; ip <= 3; ip++)
                {
                    ArraySlice<A> rowIp = system.Row(ip);
                    for (jp = i; jp <= 3; jp++)
                    {
                        if (Operations<A>.GreaterThanOrEqual(Operations<A>.Abs(rowIp[jp]), maxAbs))
                        {
                            maxAbs = Operations<A>.Abs(rowIp[jp]);
                            rowPivot = ip;
                            columnPivot = jp;
                        }
                    }
                }
                if (rowPivot != i)
                {
                    w.Swap(4, system.Row(rowPivot), system.Row(i));
                    temp = rhs[i];
                    rhs[i] = rhs[rowPivot];
                    rhs[rowPivot] = temp;
                }
                if (columnPivot != i)
                    w.Swap(4, system.Column(columnPivot), system.Column(i));
                columnPivots[i] = columnPivot + 1;
                // A pivot below minimum is raised to minimum and v is set, which keeps the
                // divisions that follow bounded.
                if (Operations<A>.LessThan(Operations<A>.Abs(system[i, i]), minimum))
                {
                    v = 1;
                    system[i, i] = minimum;
                }
                // Each lower row stores its multiplier in column i, reduces its right-side entry,
                // and has the multiplier times row i subtracted from its trailing entries.
                for (j = i + 1; j <= 3; j++)
                {
                    ArraySlice<A> rowJ = system.Row(j);
                    columnI[j] = Operations<A>.Divide(columnI[j], columnI[i]);
                    rhs[j] = Operations<A>.Subtract(rhs[j], Operations<A>.Multiply(columnI[j], rhs[i]));
                    BlasVectorKernels<A>.AddScaled(3 - i, rowJ.From(i + 1), Operations<A>.Negate(columnI[j]), rowI.From(i + 1));
                }
            }
            // The loop never checks the last pivot, so it gets its own test here.
            if (Operations<A>.LessThan(Operations<A>.Abs(system[3, 3]), minimum))
            {
                v = 1;
                system[3, 3] = minimum;
            }
            // The same rule as the 2×2 case, with factor 8: if any rhs[i]/system[i,i] could exceed
            // 1/(8·smallNumber), all four entries are scaled so the largest becomes 1/8.
            q = one;
            if (Operations<A>.GreaterThan(Operations<A>.Multiply(Operations<A>.Multiply(eight, smallNumber), Operations<A>.Abs(rhs[0])), Operations<A>.Abs(system[0, 0]))
                || Operations<A>.GreaterThan(Operations<A>.Multiply(Operations<A>.Multiply(eight, smallNumber), Operations<A>.Abs(rhs[1])), Operations<A>.Abs(system[1, 1]))
                || Operations<A>.GreaterThan(Operations<A>.Multiply(Operations<A>.Multiply(eight, smallNumber), Operations<A>.Abs(rhs[2])), Operations<A>.Abs(system[2, 2]))
                || Operations<A>.GreaterThan(Operations<A>.Multiply(Operations<A>.Multiply(eight, smallNumber), Operations<A>.Abs(rhs[3])), Operations<A>.Abs(system[3, 3])))
            {
                q = Operations<A>.Divide(Operations<A>.Divide(one, eight), Math<A>.Max(Operations<A>.Abs(rhs[0]), Math<A>.Max(Operations<A>.Abs(rhs[1]), Math<A>.Max(Operations<A>.Abs(rhs[2]), Operations<A>.Abs(rhs[3])))));
                rhs[0] = Operations<A>.Multiply(rhs[0], q);
                rhs[1] = Operations<A>.Multiply(rhs[1], q);
                rhs[2] = Operations<A>.Multiply(rhs[2], q);
                rhs[3] = Operations<A>.Multiply(rhs[3], q);
            }
            for (i = 0; i <= 3; i++)
            {
                // Back substitution runs from row 3 up to row 0. kind is reused as the row index 3
                // − i, and temp folds in the division by the pivot.
                kind = 5 - i - 2;
                temp = Operations<A>.Divide(one, system[kind, kind]);
                work[kind] = Operations<A>.Multiply(rhs[kind], temp);
                for (j = kind + 1; j <= 3; j++)
                {
                    work[kind] = Operations<A>.Subtract(work[kind], Operations<A>.Multiply(Operations<A>.Multiply(temp, system[kind, j]), work[j]));
                }
            }
            // Column swaps are undone in reverse order (steps 2, 1, 0), since step 3 never
            // swapped. columnPivots holds 1-based entries, hence the comparison with the position
            // plus one.
            for (i = 0; i <= 2; i++)
            {
                if (columnPivots[4 - i - 2] != 4 - i - 1)
                {
                    temp = work[4 - i - 2];
                    work[4 - i - 2] = work[columnPivots[4 - i - 2] - 1];
                    work[columnPivots[4 - i - 2] - 1] = temp;
                }
            }
            // work holds the unknowns column by column. u is the infinity norm, the larger of the
            // two row sums of magnitudes.
            s[0, 0] = work[0];
            s[1, 0] = work[1];
            s[0, 1] = work[2];
            s[1, 1] = work[3];
            u = Math<A>.Max(Operations<A>.Add(Operations<A>.Abs(work[0]), Operations<A>.Abs(work[2])), Operations<A>.Add(Operations<A>.Abs(work[1]), Operations<A>.Abs(work[3])));
        }
    }
}
