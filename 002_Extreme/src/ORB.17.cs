using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using System;

namespace Extreme
{
    internal partial class ORB<T>
    {
        public static void Z(T a, T b, out T c, out T k, out T l)
        {
            c = Operations<T>.Zero;
            k = Operations<T>.Zero;
            l = Operations<T>.Zero;
            T zero = Operations<T>.Zero;
            var one = Operations<T>.One;
            var two = Operations<T>.FromInt32(2);
            int count = 0;
            int i = 0;
            var eps = Operations<T>.Zero;
            var f1 = Operations<T>.Zero;
            var g1 = Operations<T>.Zero;
            var safeMin = Operations<T>.Zero;
            var safeMin2 = Operations<T>.Zero;
            var safeMax2 = Operations<T>.Zero;
            var scale = Operations<T>.Zero;
            safeMin = ORB<T>.bv('S');
            eps = ORB<T>.bv('E');
            // safeMin2 is a power of the base, so scaling by it or by its reciprocal changes only
            // the exponent and adds no rounding error. The exponent is half of log(safeMin/eps) in
            // that base. With base 2 and safeMin/eps equal to 2^-100, safeMin2 would be 2^-50.
            safeMin2 = Math<T>.Pow(ORB<T>.bv('B'), Operations<T>.ToInt32((Operations<T>.Divide(Operations<T>.Divide(
                Operations<T>.Log(Operations<T>.Divide(safeMin, eps)), Operations<T>.Log(ORB<T>.bv('B'))), two))));
            safeMax2 = Operations<T>.Divide(one, safeMin2);
            // A zero second part needs no rotation: the identity (c=1, k=0) already gives l=a,
            // even when a is zero too.
            if (Operations<T>.EqualTo(b, zero))
            {
                c = one;
                k = zero;
                l = a;
                return;
            }
            bool more;
            // With a nonzero b and a zero a, a quarter turn (c=0, k=1) moves b into l.
            if (Operations<T>.EqualTo(a, zero))
            {
                c = zero;
                k = one;
                l = b;
                return;
            }
            f1 = a;
            g1 = b;
            scale = Math<T>.Max(Operations<T>.Abs(f1), Operations<T>.Abs(g1));
            // Inputs are rescaled only when the larger magnitude reaches safeMax2 or falls to
            // safeMin2. Inside that range, squaring f1 and g1 can neither overflow nor underflow.
            if (Operations<T>.GreaterThanOrEqual(scale, safeMax2))
            {
                count = 0;
                // Scale down repeatedly until the larger magnitude is below safeMax2. count
                // records how many factors of safeMin2 were applied.
                do
                {
                    count++;
                    f1 = Operations<T>.Multiply(f1, safeMin2);
                    g1 = Operations<T>.Multiply(g1, safeMin2);
                    scale = Math<T>.Max(Operations<T>.Abs(f1), Operations<T>.Abs(g1));
                    more = Operations<T>.GreaterThanOrEqual(scale, safeMax2);
                } while (more);
                // c and k are ratios of the scaled values, so they need no undoing. Only l is
                // scaled back below.
                l = Operations<T>.Sqrt(Operations<T>.Add(Math<T>.Pow(f1, 2), Math<T>.Pow(g1, 2)));
                c = Operations<T>.Divide(f1, l);
                k = Operations<T>.Divide(g1, l);
                i = 0;
                // Undo the scaling on l only, one factor per loop pass. This multiplies by
                // safeMax2 exactly count times.
                while (i < count)
                {
                    l = Operations<T>.Multiply(l, safeMax2);
                    i++;
                }
            }
            else if (Operations<T>.LessThanOrEqual(scale, safeMin2))
            {
                count = 0;
                do
                {
                    count++;
                    f1 = Operations<T>.Multiply(f1, safeMax2);
                    g1 = Operations<T>.Multiply(g1, safeMax2);
                    scale = Math<T>.Max(Operations<T>.Abs(f1), Operations<T>.Abs(g1));
                    more = Operations<T>.LessThanOrEqual(scale, safeMin2);
                } while (more);
                l = Operations<T>.Sqrt(Operations<T>.Add(Math<T>.Pow(f1, 2), Math<T>.Pow(g1, 2)));
                c = Operations<T>.Divide(f1, l);
                k = Operations<T>.Divide(g1, l);
                i = 0;
                while (i < count)
                {
                    l = Operations<T>.Multiply(l, safeMin2);
                    i++;
                }
            }
            else
            {
                l = Operations<T>.Sqrt(Operations<T>.Add(Math<T>.Pow(f1, 2), Math<T>.Pow(g1, 2)));
                c = Operations<T>.Divide(f1, l);
                k = Operations<T>.Divide(g1, l);
            }
            // When |a| > |b|, the signs are flipped together so that c is non-negative. The flip
            // keeps c*a + k*b = l true. When |a| <= |b|, c keeps whatever sign the division gave.
            if (Operations<T>.GreaterThan(Operations<T>.Abs(a), Operations<T>.Abs(b)))
                if (Operations<T>.LessThan(c, zero))
                {
                    c = Operations<T>.Negate(c);
                    k = Operations<T>.Negate(k);
                    l = Operations<T>.Negate(l);
                }
        }

        /// <summary>
        /// Solves a 1x1, 1x2, 2x1 or 2x2 system for s from m, n, p and the sign c. q is a scale
        /// factor in (0, 1] applied to the right-hand side, and u is a norm of the result. v
        /// becomes 1 when a pivot had to be replaced by a small value, which marks a near-singular
        /// system.
        /// </summary>
        public static void AB(bool a, bool b, int c, int k, int l, Array2D<T> m, Array2D<T> n,
            Array2D<T> p, out T q, Array2D<T> s, out T u, out int v)
        {
            q = Operations<T>.Zero;
            u = Operations<T>.Zero;
            v = 0;
            LinearAlgebraOperations<T> w = CoreImplementations<T>.LinearAlgebra;
            var zero = Operations<T>.Zero;
            var one = Operations<T>.One;
            var two = Operations<T>.FromInt32(2);
            var half = Operations<T>.FromDouble(0.5);
            var eight = Operations<T>.FromInt32(8);
            int i = 0;
            int ip = 0;
            int pivot = 0;
            int rowPivot = 0;
            int j = 0;
            int jp = 0;
            int columnPivot = 0;
            int kind = 0;
            var beta = Operations<T>.Zero;
            var eps = Operations<T>.Zero;
            var absRhs = Operations<T>.Zero;
            var lower21 = Operations<T>.Zero;
            var sign = Operations<T>.Zero;
            var minimum = Operations<T>.Zero;
            var smallNumber = Operations<T>.Zero;
            var tau = Operations<T>.Zero;
            var temp = Operations<T>.Zero;
            var upper11 = Operations<T>.Zero;
            var upper12 = Operations<T>.Zero;
            var upper22 = Operations<T>.Zero;
            var maxAbs = Operations<T>.Zero;
            Array1D<bool> swapRhs = new Array1D<bool>(4);
            Array1D<bool> swapSolution = new Array1D<bool>(4);
            Array1D<int> columnPivots = new Array1D<int>(4);
            Array1D<int> lower21Location = new Array1D<int>(4);
            Array1D<int> upper12Location = new Array1D<int>(4);
            Array1D<int> upper22Location = new Array1D<int>(4);
            Array1D<T> rhs = new Array1D<T>(4);
            Array2D<T> system = new Array2D<T>(4, 4);
            Array1D<T> work = new Array1D<T>(4);
            Array1D<T> pair = new Array1D<T>(2);
            // Lookup tables for the 2x2 path. work holds a 2x2 matrix column by column:
            // work[0]=(0,0), work[1]=(1,0), work[2]=(0,1), work[3]=(1,1). For each pivot position,
            // they give the 1-based position of the entry beside it in its row (upper12), below or
            // above it (lower21) and diagonally opposite (upper22). Example: pivot 1, which is
            // (1,0), maps to 4, 1 and 3.
            upper12Location.Initialize(new int[] { 3, 4, 1, 2 });
            lower21Location.Initialize(new int[] { 2, 1, 4, 3 });
            upper22Location.Initialize(new int[] { 4, 3, 2, 1 });
            // Swap the two unknowns when the pivot lies in the second column. Swap the two
            // right-hand-side rows when the pivot lies in the second row.
            swapSolution.Initialize(new bool[] { false, false, true, true });
            swapRhs.Initialize(new bool[] { false, true, false, true });
            v = 0;
            // An empty size returns at once, with q, u and v all zero and s untouched.
            if (k == 0 || l == 0)
                return;
            eps = ORB<T>.bv('P');
            smallNumber = Operations<T>.Divide(ORB<T>.bv('S'), eps);
            sign = Operations<T>.FromInt32(c);
            // kind = 2k + l - 3 gives 0 for (1,1), 1 for (1,2), 2 for (2,1) and 3 for (2,2). Any
            // other value takes the scalar path.
            kind = k + k + l - 3;
            if (kind != 1 && kind != 2 && kind != 3)
            {
                tau = Operations<T>.Add(m[0, 0], Operations<T>.Multiply(sign, n[0, 0]));
                beta = Operations<T>.Abs(tau);
                // A tiny divisor is replaced by smallNumber and flagged with v=1, so the division
                // below stays finite.
                if (Operations<T>.LessThanOrEqual(beta, smallNumber))
                {
                    tau = smallNumber;
                    beta = smallNumber;
                    v = 1;
                }
                q = one;
                absRhs = Operations<T>.Abs(p[0, 0]);
                // If p/tau could overflow, the right-hand side is scaled down by q=1/|p|. The
                // result is then s*q.
                if (Operations<T>.GreaterThan(Operations<T>.Multiply(smallNumber, absRhs), beta))
                    q = Operations<T>.Divide(one, absRhs);
                s[0, 0] = Operations<T>.Divide(Operations<T>.Multiply(p[0, 0], q), tau);
                u = Operations<T>.Abs(s[0, 0]);
                return;
            }
            if (kind == 1 || kind == 2)
            {
                if (kind == 1)
                {
                    // Pivots below eps times the largest entry, but never below smallNumber, are
                    // counted as singular.
                    minimum = Math<T>.Max(Operations<T>.Multiply(eps, Math<T>.Max(Operations<T>.Abs(m[0, 0]), Math<T>.Max(Operations<T>.Abs(n[0, 0]),
                        Math<T>.Max(Operations<T>.Abs(n[0, 1]), Math<T>.Max(Operations<T>.Abs(n[1, 0]), Operations<T>.Abs(n[1, 1])))))),
                        smallNumber);
                    work[0] = Operations<T>.Add(m[0, 0], Operations<T>.Multiply(sign, n[0, 0]));
                    work[3] = Operations<T>.Add(m[0, 0], Operations<T>.Multiply(sign, n[1, 1]));
                    if (b)
                    {
                        work[1] = Operations<T>.Multiply(sign, n[1, 0]);
                        work[2] = Operations<T>.Multiply(sign, n[0, 1]);
                    }
                    else
                    {
                        work[1] = Operations<T>.Multiply(sign, n[0, 1]);
                        work[2] = Operations<T>.Multiply(sign, n[1, 0]);
                    }
                    rhs[0] = p[0, 0];
                    rhs[1] = p[0, 1];
                }
                else
                {
                    minimum = Math<T>.Max(Operations<T>.Multiply(eps, Math<T>.Max(Operations<T>.Abs(n[0, 0]), Math<T>.Max(Operations<T>.Abs(m[0, 0]),
                        Math<T>.Max(Operations<T>.Abs(m[0, 1]), Math<T>.Max(Operations<T>.Abs(m[1, 0]), Operations<T>.Abs(m[1, 1])))))),
                        smallNumber);
                    work[0] = Operations<T>.Add(m[0, 0], Operations<T>.Multiply(sign, n[0, 0]));
                    work[3] = Operations<T>.Add(m[1, 1], Operations<T>.Multiply(sign, n[0, 0]));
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
                // Complete pivoting on the 2x2 matrix: the largest entry becomes upper11. The
                // tables then pick the rest of the LU factors.
                pivot = w.AbsoluteMaxIndex(4, work);
                upper11 = work[pivot];
                if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(upper11), minimum))
                {
                    v = 1;
                    upper11 = minimum;
                }
                upper12 = work[upper12Location[pivot] - 1];
                lower21 = Operations<T>.Divide(work[lower21Location[pivot] - 1], upper11);
                upper22 = Operations<T>.Subtract(work[upper22Location[pivot] - 1], Operations<T>.Multiply(upper12, lower21));
                bool swapResult = swapSolution[pivot];
                bool swapInput = swapRhs[pivot];
                if (Operations<T>.LessThanOrEqual(Operations<T>.Abs(upper22), minimum))
                {
                    v = 1;
                    upper22 = minimum;
                }
                if (swapInput)
                {
                    temp = rhs[1];
                    rhs[1] = Operations<T>.Subtract(rhs[0], Operations<T>.Multiply(lower21, temp));
                    rhs[0] = temp;
                }
                else
                    rhs[1] = Operations<T>.Subtract(rhs[1], Operations<T>.Multiply(lower21, rhs[0]));
                q = one;
                // Scale the right-hand side when a division by a pivot could overflow. The factor
                // 2 leaves room for the back-substitution step to add two terms.
                if (Operations<T>.GreaterThan(Operations<T>.Multiply(Operations<T>.Multiply(two, smallNumber), Operations<T>.Abs(rhs[1])),
                        Operations<T>.Abs(upper22))
                    || Operations<T>.GreaterThan(Operations<T>.Multiply(Operations<T>.Multiply(two, smallNumber), Operations<T>.Abs(rhs[0])),
                        Operations<T>.Abs(upper11)))
                {
                    // After scaling, the larger right-hand-side value has magnitude 0.5.
                    q = Operations<T>.Divide(half, Math<T>.Max(Operations<T>.Abs(rhs[0]), Operations<T>.Abs(rhs[1])));
                    rhs[0] = Operations<T>.Multiply(rhs[0], q);
                    rhs[1] = Operations<T>.Multiply(rhs[1], q);
                }
                pair[1] = Operations<T>.Divide(rhs[1], upper22);
                pair[0] = Operations<T>.Subtract(Operations<T>.Divide(rhs[0], upper11), Operations<T>.Multiply(Operations<T>.Divide(upper12, upper11), pair[1]));
                if (swapResult)
                {
                    temp = pair[1];
                    pair[1] = pair[0];
                    pair[0] = temp;
                }
                s[0, 0] = pair[0];
                // For the 2x1 case the result is a column, and u is the larger magnitude. For the
                // 1x2 case the result is a row, and u is the sum of magnitudes.
                if (k != 1)
                {
                    s[1, 0] = pair[1];
                    u = Math<T>.Max(Operations<T>.Abs(s[0, 0]), Operations<T>.Abs(s[1, 0]));
                    return;
                }
                s[0, 1] = pair[1];
                u = Operations<T>.Add(Operations<T>.Abs(s[0, 0]), Operations<T>.Abs(s[0, 1]));
                return;
            }
            // For the 2x2 case, the singularity threshold scales with the largest entry of both m
            // and n.
            minimum = Math<T>.Max(Operations<T>.Abs(n[0, 0]), Math<T>.Max(Operations<T>.Abs(n[0, 1]),
                Math<T>.Max(Operations<T>.Abs(n[1, 0]), Operations<T>.Abs(n[1, 1]))));
            minimum = Math<T>.Max(minimum, Math<T>.Max(Operations<T>.Abs(m[0, 0]), Math<T>.Max(Operations<T>.Abs(m[0, 1]),
                Math<T>.Max(Operations<T>.Abs(m[1, 0]), Operations<T>.Abs(m[1, 1])))));
            minimum = Math<T>.Max(Operations<T>.Multiply(eps, minimum), smallNumber);
            rhs[0] = zero;
            // rhs[0] was just set to zero. All 16 entries of system are filled from it before the
            // nonzero entries are placed.
            w.Copy(16, rhs.From(0, 0), system.VectorFrom(0, 0, 1));
            system[0, 0] = Operations<T>.Add(m[0, 0], Operations<T>.Multiply(sign, n[0, 0]));
            system[1, 1] = Operations<T>.Add(m[1, 1], Operations<T>.Multiply(sign, n[0, 0]));
            system[2, 2] = Operations<T>.Add(m[0, 0], Operations<T>.Multiply(sign, n[1, 1]));
            system[3, 3] = Operations<T>.Add(m[1, 1], Operations<T>.Multiply(sign, n[1, 1]));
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
                system[0, 2] = Operations<T>.Multiply(sign, n[0, 1]);
                system[1, 3] = Operations<T>.Multiply(sign, n[0, 1]);
                system[2, 0] = Operations<T>.Multiply(sign, n[1, 0]);
                system[3, 1] = Operations<T>.Multiply(sign, n[1, 0]);
            }
            else
            {
                system[0, 2] = Operations<T>.Multiply(sign, n[1, 0]);
                system[1, 3] = Operations<T>.Multiply(sign, n[1, 0]);
                system[2, 0] = Operations<T>.Multiply(sign, n[0, 1]);
                system[3, 1] = Operations<T>.Multiply(sign, n[0, 1]);
            }
            // Unknowns and right-hand side are ordered column by column: (0,0), (1,0), (0,1),
            // (1,1).
            rhs[0] = p[0, 0];
            rhs[1] = p[1, 0];
            rhs[2] = p[0, 1];
            rhs[3] = p[1, 1];
            // Gaussian elimination with complete pivoting over the first three columns. The last
            // pivot is checked after the loop.
            for (i = 0; i <= 2; i++)
            {
                Array1D<T> columnI = system.Column(i);
                ArraySlice<T> rowI = system.Row(i);
                maxAbs = zero;
                for (ip = i; ip <= 3; ip++)
                {
                    ArraySlice<T> rowIp = system.Row(ip);
                    for (jp = i; jp <= 3; jp++)
                    {
                        if (Operations<T>.GreaterThanOrEqual(Operations<T>.Abs(rowIp[jp]), maxAbs))
                        {
                            maxAbs = Operations<T>.Abs(rowIp[jp]);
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
                // Column swaps are stored 1-based so they can be undone on the solution afterward.
                columnPivots[i] = columnPivot + 1;
                if (Operations<T>.LessThan(Operations<T>.Abs(system[i, i]), minimum))
                {
                    v = 1;
                    system[i, i] = minimum;
                }
                for (j = i + 1; j <= 3; j++)
                {
                    ArraySlice<T> rowJ = system.Row(j);
                    columnI[j] = Operations<T>.Divide(columnI[j], columnI[i]);
                    rhs[j] = Operations<T>.Subtract(rhs[j], Operations<T>.Multiply(columnI[j], rhs[i]));
                    KRB<T>.Z(3 - i, rowJ.From(i + 1), Operations<T>.Negate(columnI[j]), rowI.From(i + 1));
                }
            }
            if (Operations<T>.LessThan(Operations<T>.Abs(system[3, 3]), minimum))
            {
                v = 1;
                system[3, 3] = minimum;
            }
            q = one;
            // The factor 8 bounds growth over four back-substitution steps, so the scaled solution
            // stays finite.
            if (Operations<T>.GreaterThan(Operations<T>.Multiply(Operations<T>.Multiply(eight, smallNumber), Operations<T>.Abs(rhs[0])), Operations<T>.Abs(system[0, 0]))
                || Operations<T>.GreaterThan(Operations<T>.Multiply(Operations<T>.Multiply(eight, smallNumber), Operations<T>.Abs(rhs[1])), Operations<T>.Abs(system[1, 1]))
                || Operations<T>.GreaterThan(Operations<T>.Multiply(Operations<T>.Multiply(eight, smallNumber), Operations<T>.Abs(rhs[2])), Operations<T>.Abs(system[2, 2]))
                || Operations<T>.GreaterThan(Operations<T>.Multiply(Operations<T>.Multiply(eight, smallNumber), Operations<T>.Abs(rhs[3])), Operations<T>.Abs(system[3, 3])))
            {
                q = Operations<T>.Divide(Operations<T>.Divide(one, eight), Math<T>.Max(Operations<T>.Abs(rhs[0]), Math<T>.Max(Operations<T>.Abs(rhs[1]), Math<T>.Max(Operations<T>.Abs(rhs[2]), Operations<T>.Abs(rhs[3])))));
                rhs[0] = Operations<T>.Multiply(rhs[0], q);
                rhs[1] = Operations<T>.Multiply(rhs[1], q);
                rhs[2] = Operations<T>.Multiply(rhs[2], q);
                rhs[3] = Operations<T>.Multiply(rhs[3], q);
            }
            for (i = 0; i <= 3; i++)
            {
                // kind runs 3, 2, 1, 0, so back substitution starts from the last row.
                kind = 5 - i - 2;
                temp = Operations<T>.Divide(one, system[kind, kind]);
                work[kind] = Operations<T>.Multiply(rhs[kind], temp);
                for (j = kind + 1; j <= 3; j++)
                {
                    work[kind] = Operations<T>.Subtract(work[kind], Operations<T>.Multiply(Operations<T>.Multiply(temp, system[kind, j]), work[j]));
                }
            }
            // Column swaps are undone in reverse order (positions 2, 1, 0), because later swaps
            // acted on already-permuted columns.
            for (i = 0; i <= 2; i++)
            {
                if (columnPivots[4 - i - 2] != 4 - i - 1)
                {
                    temp = work[4 - i - 2];
                    work[4 - i - 2] = work[columnPivots[4 - i - 2] - 1];
                    work[columnPivots[4 - i - 2] - 1] = temp;
                }
            }
            s[0, 0] = work[0];
            s[1, 0] = work[1];
            s[0, 1] = work[2];
            s[1, 1] = work[3];
            // u is the largest row sum of |s|, its infinity norm.
            u = Math<T>.Max(Operations<T>.Add(Operations<T>.Abs(work[0]), Operations<T>.Abs(work[2])), Operations<T>.Add(Operations<T>.Abs(work[1]), Operations<T>.Abs(work[3])));
        }
    }
}
