using System;

using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        #region SGEBAK
        /// <summary>
        /// Forms the right or left eigenvectors of a real general matrix by backward
        /// transformation on the computed eigenvectors of the balanced
        /// matrix output by DGEBAL.
        /// </summary>
        /// <param name="job">
        /// Specifies the type of backward transformation required:
        /// = 'N', do nothing, return immediately;
        /// = 'P', do backward transformation for permutation only;
        /// = 'S', do backward transformation for scaling only;
        /// = 'B', do backward transformations for both permutation and
        ///        scaling.
        /// JOB must be the same as the argument JOB supplied to DGEBAL.
        /// </param>
        /// <param name="side">
        /// = 'R':  V contains right eigenvectors;
        /// = 'L':  V contains left eigenvectors.
        /// </param>
        /// <param name="n">The number of rows of the matrix V. N &gt;= 0.</param>
        /// <param name="ilo">
        /// The integers ILO and IHI determined by DGEBAL.
        /// 1 &lt;= ILO &lt;= IHI &lt;= N, if N &gt; 0; ILO=1 and IHI=0, if N=0.
        /// </param>
        /// <param name="ihi">
        /// The integers ILO and IHI determined by DGEBAL.
        /// 1 &lt;= ILO &lt;= IHI &lt;= N, if N &gt; 0; ILO=1 and IHI=0, if N=0.
        /// </param>
        /// <param name="scale">
        /// Array, dimension (N). Details of the permutation and
        /// scaling factors, as returned by DGEBAL.
        /// </param>
        /// <param name="m">
        /// The number of columns of the matrix V.  M &gt;= 0.
        /// </param>
        /// <param name="v">
        /// Array, dimension (LDV,M). On entry, the matrix of right or
        /// left eigenvectors to be transformed, as returned by DHSEIN
        /// or DTREVC.
        /// On exit,  V is overwritten by the transformed eigenvectors.
        /// </param>
        /// <param name="info">
        /// = 0:  successful exit
        /// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
        /// </param>
        public static void Dgebak(char @job, MatrixOperationSide side, int n, int ilo, int ihi,
            Array1D<A> scale, int m, Array2D<A> v, out int info) {
            info = 0;

            LinearAlgebraOperations<A> linalg = CoreImplementations<A>.LinearAlgebra;

            A scalem = Operations<A>.One;
            bool leftv = false, rightv = false;
            int i = 0, ii = 0, k = 0;
            A s = Operations<A>.Zero;

            var v_nrows = v.LeadingDimension;

            rightv = (side == MatrixOperationSide.Right);
            leftv = (side == MatrixOperationSide.Left);
            info = 0;
            switch (job)
            {
                case 'N':
                case 'P':
                case 'S':
                case 'B':
                    // The info codes are the negated positions of the offending parameters in the
                    // reference argument list. They skip positions that have no counterpart here,
                    // such as -6 for scale and -8 for v.
                    if (!rightv && !leftv)
                    {
                        info = -2;
                    }
                    else if (n < 0)
                    {
                        info = -3;
                    }
                    else if (ilo < 1 || ilo > Math.Max(1, n))
                    {
                        info = -4;
                    }
                    else if (ihi < Math.Min(ilo, n) || ihi > n)
                    {
                        info = -5;
                    }
                    else if (m < 0)
                    {
                        info = -7;
                    }
                    else if (v_nrows < Math.Max(1, n))
                    {
                        info = -9;
                    }
                    break;

                default:
                    info = -1;
                    break;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("DGEBAK", -info);
                return;
            }

            // Validation comes first so that bad arguments are reported even when n or m is zero
            // and there is nothing to transform.
            if (n == 0) return;
            if (m == 0) return;
            if (job == 'N') return;
            // When ilo equals ihi the balanced block is a single element. It was never scaled, so
            // only the permutation step can apply.
            if (ilo != ihi)
            {
                if (job == 'S' || job == 'B')
                {
                    // Backward balance

                    if (rightv)
                    {
                        for (i = ilo - 1; i < ihi; i++)
                        {
                            s = scale[i];
                            // Right eigenvectors of inv(D)*B*D map back by multiplying row i by
                            // D(i), so each row is scaled by scale[i].
                            linalg.MultiplyInPlace(m, s, v.Row(i));
                        }
                    }

                    if (leftv)
                    {
                        for (i = ilo - 1; i < ihi; i++)
                        {
                            // Left eigenvectors transform with the inverse scaling, so each row is
                            // divided by D(i). For example, scale[i] = 4 multiplies that row by
                            // 0.25.
                            s = Operations<A>.Divide(scalem, scale[i]);
                            linalg.MultiplyInPlace(m, s, v.Row(i));
                        }
                    }
                }
            }

            if (job == 'P' || job == 'B')
            {
                // Backward permutation.

                // For I = ILO-1 step -1 until 1,
                // IHI+1 step 1 until N do ...

                if (rightv)
                {
                    for (ii = 0; ii < n; ii++)
                    {
                        i = ii;
                        // Only rows outside the balanced block [ilo-1, ihi) carry permutation
                        // entries. Inside the block, scale holds scaling factors and must not be
                        // read as an index.
                        if (!(i + 1 >= ilo && i < ihi))
                        {
                            // Exchange rows i and k
                            // (Read the subscript K from the appropriate entry in the permutation vector)

                            if (i + 1 < ilo)
                                i = ilo - ii - 2;
                            // For rows below ilo the loop is walked in reverse. When ii runs
                            // 0..ilo-2, i = ilo-2-ii maps to ilo-2 down to 0. This undoes the
                            // leading interchanges in the opposite order from the balancing pass,
                            // which made them from ilo-1 upward. Rows from ihi onward keep i = ii
                            // and are undone in increasing order.
                            k = Operations<A>.ToInt32(scale[i]) - 1;
                            // scale holds 1-based row indices in the permuted positions, so
                            // subtracting one gives the zero-based partner row. A self-swap is
                            // skipped because the row is already in place.
                            if (k != i) linalg.Swap(m, v.Row(i), v.Row(k));
                        }
                    }
                }

                if (leftv)
                {
                    for (ii = 0; ii < n; ii++)
                    {
                        i = ii;
                        if (!(i + 1 >= ilo && i < ihi))
                        {
                            // Exchange rows i and k
                            // (Read the subscript K from the appropriate entry in the permutation vector)

                            if (i + 1 < ilo)
                                i = ilo - ii - 2;
                            k = Operations<A>.ToInt32(scale[i]) - 1;
                            if (k != i) linalg.Swap(m, v.Row(i), v.Row(k));
                        }
                    }
                }
            }
        }
        #endregion

        #region SGEBAL
        /// <summary>
        /// Balances a general real matrix A.  This involves, first,
        /// permuting A by a similarity transformation to isolate
        /// eigenvalues in the first 1 to ILO-1 and last IHI+1 to N
        /// elements on the diagonal; and second, applying a diagonal
        /// similarity transformation to rows and columns ILO to IHI to
        /// make the rows and columns as close in norm as possible.
        /// Both steps are optional.
        /// 
        /// Balancing may reduce the 1-norm of the matrix, and improve
        /// the accuracy of the computed eigenvalues and/or
        /// eigenvectors.
        /// </summary>
        /// <param name="job">
        /// Specifies the operations to be performed on A:
        /// = 'N':  none:  simply set ILO = 1, IHI = N, SCALE(I) = 1.0
        /// for i = 1,...,N;
        /// = 'P':  permute only;
        /// = 'S':  scale only;
        /// = 'B':  both permute and scale.
        /// </param>
        /// <param name="n">The order of the matrix A.  N &gt;= 0.</param>
        /// <param name="ilo">
        /// The integers ILO and IHI such that A(i,j) = 0 if i &gt; j and
        /// j = 1,...,ILO-1 or I = IHI+1,...,N.
        /// </param>
        /// <param name="ihi">
        /// The integers ILO and IHI such that A(i,j) = 0 if i &gt; j and
        /// j = 1,...,ILO-1 or I = IHI+1,...,N.
        /// </param>
        /// <param name="scale">
        /// Array, dimension(n).
        /// Details of the permutations and scaling factors applied to
        /// A.  If P(j) is the index of the row and column interchanged
        /// with row and column j and D(j) is the scaling factor
        /// applied to row and column j, then
        /// SCALE(j) = P(j)    for j = 1,...,ILO-1
        /// = D(j)    for j = ILO,...,IHI
        /// = P(j)    for j = IHI+1,...,N.
        /// The order in which the interchanges are made is N to
        /// IHI+1, then 1 to ILO-1.
        /// </param>
        /// <param name="info">
        /// = 0:  successful exit
        /// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
        /// = -3: a NaN was encountered while scaling
        /// </param>
        /// <remarks>
        /// The permutations consist of row and column interchanges which put
        /// the matrix in the form
        ///                [ T1   X   Y  ]
        ///        P A P = [  0   B   Z  ]
        ///                [  0   0   T2 ]
        /// where T1 and T2 are upper triangular matrices whose eigenvalues lie
        /// along the diagonal.  The column indices ILO and IHI mark the starting
        /// and ending columns of the submatrix B. Balancing consists of applying
        /// a diagonal similarity transformation inv(D) * B * D to make the
        /// 1-norms of each row of B and its corresponding column nearly equal.
        /// The output matrix is
        ///                [ T1     X*D          Y    ]
        ///        D^(-1) * P * A * P * D =  [  0      inv(D) * B * D  inv(D) * Z ].
        ///                [  0      0           T2  ]
        /// Information about the permutations P and the diagonal matrix D is
        /// returned in the vector SCALE.
        /// This subroutine is based on the EISPACK routine BALANC.
        /// </remarks>
        public static void Dgebal(char @job, int n,
            Array2D<A> a, out int ilo, out int ihi,
            Array1D<A> scale, out int info) {
            ilo = 0; ihi = 0; info = 0;

            LinearAlgebraOperations<A> linalg = CoreImplementations<A>.LinearAlgebra;

            A zero = Operations<A>.Zero, one = Operations<A>.One, two = Operations<A>.FromInt32(2);
            A c = Operations<A>.Zero, ca = Operations<A>.Zero, f = Operations<A>.Zero, g = Operations<A>.Zero;
            A r = Operations<A>.Zero, ra = Operations<A>.Zero, s = Operations<A>.Zero;
            A sfmin1 = Operations<A>.Zero, sfmax1 = Operations<A>.Zero;
            A sfmin2 = Operations<A>.Zero, sfmax2 = Operations<A>.Zero;

            A threshold = Operations<A>.FromDouble(95.0e0 / 100.0e0);

            bool noconv = false, found = false, finished = false, isolated = false;
            int i = 0, ica = 0, ira = 0, j = 0, k = 0, l = 0, target = 0;

            var a_nrows = a.LeadingDimension;

            // Test the input parameters

            info = 0;
            switch (job)
            {
                case 'N':
                case 'P':
                case 'S':
                case 'B':
                    if (n < 0)
                    {
                        info = -2;
                    }
                    else if (a_nrows < Math.Max(1, n))
                    {
                        info = -4;
                    }
                    break;

                default:
                    info = -1;
                    break;
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("DGEBAL", -info);
                return;
            }

            // k is the zero-based start of the submatrix, l its end (exclusive).

            k = 0;
            l = n;

            if (n != 0)
            {
                if (job == 'N')
                {
                    VectorOperations.SetValue(n, one, scale);
                }
                else
                {
                    if (job != 'S')
                    {
                        // Search for rows isolating an eigenvalue and push them down

                        found = true;
                        while (found)
                        {
                            found = false;
                            // Rows are scanned from the bottom of the active block upward. A row
                            // whose only nonzero entry within columns 0..l-1 is its diagonal
                            // isolates an eigenvalue. It is swapped into position l-1 and the
                            // block shrinks by one from below.
                            for (j = l - 1; j >= 0; j--)
                            {
                                var a_row = a.Row(j);

                                isolated = true;
                                for (i = 0; i < l; i++)
                                {
                                    if (i != j && Operations<A>.NotEqualTo(a_row[i], zero))
                                    {
                                        isolated = false;
                                        break;
                                    }
                                }
                                if (!isolated) continue;

                                target = l - 1;
                                // The permutation entry is stored as a 1-based index. The back
                                // transformation subtracts one when it reads this value.
                                scale[target] = Operations<A>.FromInt32(j + 1);
                                if (j != target)
                                {
                                    // The similarity permutation must swap both columns and rows.
                                    // Columns are swapped only over rows 0..l-1 because rows at or
                                    // below l are already final. Rows are swapped from column k
                                    // onward because the columns before k are zero there.
                                    linalg.Swap(l, a.Column(j), a.Column(target));
                                    linalg.Swap(n - k, a.RowFrom(j, k), a.RowFrom(target, k));
                                }

                                // If the block shrinks to one row, every eigenvalue is isolated.
                                // Setting finished skips the column search and the scaling pass,
                                // which leaves k at 0 and l at 1.
                                if (l == 1)
                                {
                                    finished = true;
                                }
                                else
                                {
                                    l--;
                                    found = true;
                                }
                                // The scan restarts after each isolation, because moving a row can
                                // expose a new isolated row that was already examined.
                                break;
                            }
                        }

                        // Search for columns isolating an eigenvalue and push them left

                        found = !finished;
                        while (found)
                        {
                            found = false;
                            // This pass mirrors the row pass. A column with zero off-diagonal
                            // entries in rows k..l-1 is moved to position k, and the block then
                            // starts one later.
                            for (j = k; j < l; j++)
                            {
                                var a_column = a.Column(j);

                                isolated = true;
                                for (i = k; i < l; i++)
                                {
                                    if (i != j && Operations<A>.NotEqualTo(a_column[i], zero))
                                    {
                                        isolated = false;
                                        break;
                                    }
                                }
                                if (!isolated) continue;

                                target = k;
                                scale[target] = Operations<A>.FromInt32(j + 1);
                                if (j != target)
                                {
                                    linalg.Swap(l, a.Column(j), a.Column(target));
                                    linalg.Swap(n - k, a.RowFrom(j, k), a.RowFrom(target, k));
                                }

                                k++;
                                found = true;
                                break;
                            }
                        }
                    }

                    if (!finished)
                    {
                        // Every index inside the remaining block gets the neutral factor 1. If job
                        // is 'P', these stay as the final scale values.
                        VectorOperations.SetValue(l - k, one, scale.From(k));

                        if (job != 'P')
                        {
                            // Now balance the submatrix in rows K to L.

                            sfmin1 = Operations<A>.Divide(ManagedLapack<A>.Dlamch('S'), ManagedLapack<A>.Dlamch('P'));
                            sfmax1 = Operations<A>.Divide(one, sfmin1);
                            sfmin2 = Operations<A>.Multiply(sfmin1, two);
                            sfmax2 = Operations<A>.Divide(one, sfmin2);

                            // Iterative loop for norm reduction

                            do
                            {
                                noconv = false;

                                for (i = k; i < l; i++)
                                {
                                    // c and r are the 2-norms of column i and row i restricted to
                                    // the block. ca and ra are the largest magnitudes in the full
                                    // column (rows 0..l-1) and in the row from column k, and they
                                    // are used only for the overflow checks.
                                    c = linalg.TwoNorm(l - k, a.ColumnFrom(k, i));
                                    r = linalg.TwoNorm(l - k, a.RowFrom(i, k));
                                    ica = linalg.AbsoluteMaxIndex(l, a.Column(i));
                                    ca = Operations<A>.Abs(a[ica, i]);
                                    // AbsoluteMaxIndex appears to return a zero-based position
                                    // here, and the +1/-1 pair turns it back into the column index
                                    // ira+k-1 within the full row.
                                    ira = linalg.AbsoluteMaxIndex(n - k, a.RowFrom(i, k)) + 1;
                                    ra = Operations<A>.Abs(a[i, ira + k - 1]);
                                    // A zero row or column norm gives no ratio to balance, and the
                                    // loops below would never end. Such an index is left unscaled.
                                    if (Operations<A>.EqualTo(c, zero) || Operations<A>.EqualTo(r, zero)) continue;
                                    g = Operations<A>.Divide(r, two);
                                    f = one;
                                    s = Operations<A>.Add(c, r);

                                    // Powers of two are used so that scaling changes only
                                    // exponents and introduces no rounding. This loop doubles f
                                    // while the column norm c is below half the row norm. For
                                    // example, c = 1 and r = 16 stop at f = 4, with c = 4 and r =
                                    // 4.
                                    while (!Operations<A>.GreaterThanOrEqual(c, g))
                                    {
                                        if (Operations<A>.GreaterThanOrEqual(Math<A>.Max(f, Math<A>.Max(c, ca)), sfmax2) ||
                                            Operations<A>.LessThanOrEqual(Math<A>.Min(r, Math<A>.Min(g, ra)), sfmin2))
                                        {
                                            break;
                                        }

                                        // Exit on NaN to avoid an endless loop
                                        if (ManagedLapack<A>.Disnan(Operations<A>.Add(Operations<A>.Add(Operations<A>.Add(
                                            Operations<A>.Add(Operations<A>.Add(c, f), ca), r), g), ra)))
                                        {
                                            info = -3;
                                            ManagedLapack.ReportError("DGEBAL", -info);
                                            return;
                                        }

                                        f = Operations<A>.Multiply(f, two);
                                        c = Operations<A>.Multiply(c, two);
                                        ca = Operations<A>.Multiply(ca, two);
                                        r = Operations<A>.Divide(r, two);
                                        g = Operations<A>.Divide(g, two);
                                        ra = Operations<A>.Divide(ra, two);
                                    }

                                    // The second loop handles the opposite case. It halves f while
                                    // c is at least twice r.
                                    g = Operations<A>.Divide(c, two);
                                    while (!Operations<A>.LessThan(g, r))
                                    {
                                        if (Operations<A>.GreaterThanOrEqual(Math<A>.Max(r, ra), sfmax2) ||
                                            Operations<A>.LessThanOrEqual(Math<A>.Min(f, Math<A>.Min(c, Math<A>.Min(g, ca))), sfmin2))
                                        {
                                            break;
                                        }
                                        f = Operations<A>.Divide(f, two);
                                        c = Operations<A>.Divide(c, two);
                                        g = Operations<A>.Divide(g, two);
                                        ca = Operations<A>.Divide(ca, two);
                                        r = Operations<A>.Multiply(r, two);
                                        ra = Operations<A>.Multiply(ra, two);
                                    }

                                    // A scaling is applied only when it cuts the combined norm c+r
                                    // below 95% of its old value s. This keeps the outer do-while
                                    // loop from cycling on tiny gains.
                                    if (Operations<A>.GreaterThanOrEqual(Operations<A>.Add(c, r), Operations<A>.Multiply(threshold, s)))
                                    {
                                        continue;
                                    }

                                    // This check and the next one stop the cumulative factor in
                                    // scale[i] from leaving the range [sfmin1, sfmax1].
                                    if (Operations<A>.LessThan(f, one) &&
                                        Operations<A>.LessThan(scale[i], one) &&
                                        Operations<A>.LessThanOrEqual(Operations<A>.Multiply(f, scale[i]), sfmin1))
                                    {
                                        continue;
                                    }

                                    if (Operations<A>.GreaterThan(f, one) &&
                                        Operations<A>.GreaterThan(scale[i], one) &&
                                        Operations<A>.GreaterThanOrEqual(scale[i], Operations<A>.Divide(sfmax1, f)))
                                    {
                                        continue;
                                    }

                                    g = Operations<A>.Divide(one, f);
                                    scale[i] = Operations<A>.Multiply(scale[i], f);
                                    // Any accepted change forces another sweep, because scaling
                                    // row and column i alters the norms of the other rows and
                                    // columns.
                                    noconv = true;

                                    // Row i is divided by f and column i is multiplied by f. This
                                    // is the similarity inv(D)*A*D, and it leaves the eigenvalues
                                    // unchanged. The row runs from column k and the column covers
                                    // rows 0..l-1, which matches the extent used by the
                                    // permutation swaps.
                                    linalg.MultiplyInPlace(n - k, g, a.RowFrom(i, k));
                                    linalg.MultiplyInPlace(l, f, a.Column(i));
                                }
                            } while (noconv);
                        }
                    }
                }
            }

            // Conversion back to the 1-based ilo/ihi convention. With n = 0 this gives ilo = 1 and
            // ihi = 0.
            ilo = k + 1;
            ihi = l;
        }
        #endregion

        #region SGEHD2
        /// <summary>
        /// Reduces a real general matrix A to upper Hessenberg form H by
        /// an orthogonal similarity transformation:  Q' * A * Q = H .
        /// </summary>
        /// <param name="n">The order of the matrix A.  N &gt;= 0.</param>
        /// <param name="ilo">
        /// It is assumed that A is already upper triangular in rows
        /// and columns 1:ILO-1 and IHI+1:N. ILO and IHI are normally
        /// set by a previous call to SGEBAL; otherwise they should be
        /// set to 1 and N respectively.
        /// </param>
        /// <param name="ihi">
        /// It is assumed that A is already upper triangular in rows
        /// and columns 1:ILO-1 and IHI+1:N. ILO and IHI are normally
        /// set by a previous call to SGEBAL; otherwise they should be
        /// set to 1 and N respectively.
        /// </param>
        /// <param name="a">Array, dimension (n,n).
        /// On entry, the n by n general matrix to be reduced.
        /// On exit, the upper triangle and the first subdiagonal of A
        /// are overwritten with the upper Hessenberg matrix H, and the
        /// elements below the first subdiagonal, with the array TAU,
        /// represent the orthogonal matrix Q as a product of elementary
        /// reflectors (see Further Details).
        /// </param>
        /// <param name="tau">
        /// Array, dimension (N-1).
        /// The scalar factors of the elementary reflectors (see Further
        /// Details).
        /// </param>
        /// <param name="work">
        /// Array, dimension (N).
        /// </param>
        /// <param name="info">= 0: successful exit </param>
        /// <remarks>
        /// The matrix Q is represented as a product of (ihi-ilo) elementary
        /// reflectors
        /// 
        /// Q = H(ilo) H(ilo+1) . . . H(ihi-1).
        /// 
        /// Each H(i) has the form
        /// 
        /// H(i) = I - tau * v * v'
        /// 
        /// where tau is a real scalar, and v is a real vector with
        /// v(1:i) = 0, v(i+1) = 1 and v(ihi+1:n) = 0; v(i+2:ihi) is stored on
        /// exit in A(i+2:ihi,i), and tau in TAU(i).
        /// 
        /// The contents of A are illustrated by the following example, with
        /// n = 7, ilo = 2 and ihi = 6:
        /// 
        /// on entry,                        on exit,
        /// 
        /// ( a   a   a   a   a   a   a )    (  a   a   h   h   h   h   a )
        /// (     a   a   a   a   a   a )    (      a   h   h   h   h   a )
        /// (     a   a   a   a   a   a )    (      h   h   h   h   h   h )
        /// (     a   a   a   a   a   a )    (      v2  h   h   h   h   h )
        /// (     a   a   a   a   a   a )    (      v2  v3  h   h   h   h )
        /// (     a   a   a   a   a   a )    (      v2  v3  v4  h   h   h )
        /// (                         a )    (                          a )
        /// 
        /// where a denotes an element of the original matrix A, h denotes a
        /// modified element of the upper Hessenberg matrix H, and vi denotes an
        /// element of the vector defining H(i).
        /// </remarks>
        public static void Dgehd2(int n, int ilo, int ihi, Array2D<A> a, Array1D<A> tau, Array1D<A> work, out int info) {
            info = 0;

            A aii = default(A), one = Operations<A>.One;
            int i = 0;

            // Test the input parameters

            info = 0;
            if (n < 0)
            {
                info = -1;
            }
            else if (ilo < 1 || ilo > Math.Max(1, n))
            {
                info = -2;
            }
            else if (ihi < Math.Min(ilo, n) || ihi > n)
            {
                info = -3;
            }
            else if (a.LeadingDimension < Math.Max(1, n))
            {
                info = -5;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("DGEHD2", -info);
                return;
            }

            // One reflector is produced for each column from ilo-1 to ihi-2 (zero-based). If ilo
            // equals ihi, the loop body never runs.
            for (i = ilo - 1; i <= ihi - 2; i++)
            {
                // Generate elementary reflector H(i) to annihilate A(i+2:ihi,i)

                ManagedLapack<A>.Dlarfg(ihi - i - 1, ref a.Values[a.GetIndex(i + 1, i)], a.ColumnFrom(Math.Min(i + 3, n) - 1, i), out tau.Values[tau.GetIndex(i)]);

                // Apply H(I) to A(1:ihi, i+1:ihi) from the right

                aii = a[i + 1, i];
                a[i + 1, i] = one;
                // The right update covers rows 0..ihi-1 only. Rows below ihi are zero in the
                // affected columns, because the trailing block is already triangular.
                ManagedLapack<A>.Dlarf(MatrixOperationSide.Right, ihi, ihi - i - 1, a.ColumnFrom(i + 1, i), tau[i], a.From(0, i + 1), work);

                // Apply H(I) to A(i+2:ihi, i+1:n) from the left

                ManagedLapack<A>.Dlarf(MatrixOperationSide.Left, ihi - i - 1, n - i - 1, a.ColumnFrom(i + 1, i), tau[i], a.From(i + 1, i + 1), work);
                a[i + 1, i] = aii;
            }
        }
        #endregion

        #region SGEHRD
        /// <summary>
        /// Reduces a real general matrix A to upper Hessenberg form H by
        /// an orthogonal similarity transformation:  Q' * A * Q = H .
        /// </summary>
        /// <param name="n">The order of the matrix A.  N &gt;= 0.</param>
        /// <param name="ilo">
        /// It is assumed that A is already upper triangular in rows and columns
        /// 1:ilo-1 and ihi+1:N. ilo and ihi are normally set by a previous call to
        /// SGEBAL. Otherwise, they should be set to 1 and N, respectively.
        /// 1 &lt;= ilo &lt;= ihi &lt;= N if N &gt; 0; ilo=1 and ihi=0 if N=0.
        /// </param>
        /// <param name="ihi">
        /// It is assumed that A is already upper triangular in rows and columns
        /// 1:ilo-1 and ihi+1:N. ilo and ihi are normally set by a previous call to
        /// SGEBAL. Otherwise, they should be set to 1 and N, respectively.
        /// 1 &lt;= ilo &lt;= ihi &lt;= N if N &gt; 0; ilo=1 and ihi=0 if N=0.
        /// </param>
        /// <param name="a">
        /// Array, dimension (N,N). On entry, the N-by-N general matrix to be reduced.
        /// On exit, the upper triangle and the first subdiagonal of A
        /// are overwritten with the upper Hessenberg matrix H, and the
        /// elements below the first subdiagonal, with the array TAU,
        /// represent the orthogonal matrix Q as a product of elementary
        /// reflectors (see Further Details).
        /// </param>
        /// <param name="tau">
        /// Array, dimension (N-1). The scalar factors of the elementary
        /// reflectors (see Further Details). Elements 1:ilo-1 and ihi:N-1
        /// of tau are set to zero.
        /// </param>
        /// <param name="lwork">
        /// The length of the array WORK.  LWORK &gt;= max(1,N).
        /// For optimum performance LWORK &gt;= N*NB, where NB is
        /// the optimal blocksize.
        /// If LWORK = -1, then a workspace query is assumed; the routine
        /// only calculates the optimal size of the WORK array, returns
        /// this value as the first entry of the WORK array, and no error
        /// message related to LWORK is issued.
        /// </param>
        /// <param name="work">
        /// Array, dimension (LWORK).
        /// On exit, if INFO = 0, WORK(1) returns the optimal LWORK.
        /// </param>
        /// <param name="info">= 0:  successful exit</param>
        /// <remarks>
        /// The matrix Q is represented as a product of (ihi-ilo) elementary
        /// reflectors
        /// 
        /// Q = H(ilo) H(ilo+1) . . . H(ihi-1).
        /// 
        /// Each H(i) has the form
        /// 
        /// H(i) = I - tau * v * v'
        /// 
        /// where tau is a real scalar, and v is a real vector with
        /// v(1:i) = 0, v(i+1) = 1 and v(ihi+1:n) = 0; v(i+2:ihi) is stored on
        /// exit in A(i+2:ihi,i), and tau in TAU(i).
        /// 
        /// The contents of A are illustrated by the following example, with
        /// n = 7, ilo = 2 and ihi = 6:
        /// 
        /// on entry,                        on exit,
        /// 
        /// ( a   a   a   a   a   a   a )    (  a   a   h   h   h   h   a )
        /// (     a   a   a   a   a   a )    (      a   h   h   h   h   a )
        /// (     a   a   a   a   a   a )    (      h   h   h   h   h   h )
        /// (     a   a   a   a   a   a )    (      v2  h   h   h   h   h )
        /// (     a   a   a   a   a   a )    (      v2  v3  h   h   h   h )
        /// (     a   a   a   a   a   a )    (      v2  v3  v4  h   h   h )
        /// (                         a )    (                          a )
        /// 
        /// where a denotes an element of the original matrix A, h denotes a
        /// modified element of the upper Hessenberg matrix H, and vi denotes an
        /// element of the vector defining H(i).
        /// </remarks>
        public static void Dgehrd(int n, int ilo, int ihi, Array2D<A> a, Array1D<A> tau, Array1D<A> work, int lwork, out int info) {
            info = 0;

            LinearAlgebraOperations<A> linalg = CoreImplementations<A>.LinearAlgebra;

            A zero = Operations<A>.Zero, one = Operations<A>.One;

            int i = 0, ib = 0, iinfo = 0, j = 0, ldwork = 0, lwkopt = 0, nb = 0, nbmin = 0, nh = 0, nx = 0;
            bool lquery = false;
            int t_size = 0;

            info = 0;
            lquery = (lwork == -1);
            if (n < 0)
            {
                info = -1;
            }
            else if (ilo < 1 || ilo > Math.Max(1, n))
            {
                info = -2;
            }
            else if (ihi < Math.Min(ilo, n) || ihi > n)
            {
                info = -3;
            }
            else if (a.LeadingDimension < Math.Max(1, n))
            {
                info = -5;
            }
            else if (lwork < Math.Max(1, n) && !lquery)
            {
                info = -8;
            }

            // Calculate the optimal work size and allocate the array

            if (info == 0)
            {
                // The block size is capped at 64. The extra 4160 words in the workspace hold a
                // 65-by-64 triangular factor T after the n*nb panel. For example, n = 100 and nb =
                // 32 give lwkopt = 3200 + 4160 = 7360.
                nb = Math.Min(64, ManagedLapack<A>.Ilaenv(1, "DGEHRD", " ", n, ilo, ihi, -1));
                lwkopt = n * nb + 4160;
                // The optimal size is written before the error and query returns, so that a
                // workspace query with lwork = -1 can read it from work[0].
                work[0] = Operations<A>.FromInt32(lwkopt);
            }

            if (info != 0)
            {
                ManagedLapack.ReportError("DGEHRD", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }

            // Set elements 1:ILO-1 and IHI:N-1 of TAU to zero

            VectorOperations.SetValue(ilo - 1, zero, tau);
            // tau entries outside the reduced range belong to no reflector and are zeroed. The
            // Max(1, ihi) guard keeps the start index at zero or above when ihi is 0.
            VectorOperations.SetValue(n - Math.Max(1, ihi), zero, tau.From(Math.Max(1, ihi) - 1));

            // Quick return if possible

            nh = ihi - ilo + 1;
            // A block of order one or less needs no reflectors. The work size is reported as 1
            // because the workspace is not used.
            if (nh <= 1)
            {
                work[0] = Operations<A>.FromInt32(1);
                return;
            }

            nb = Math.Min(64, ManagedLapack<A>.Ilaenv(1, "DGEHRD", " ", n, ilo, ihi, -1));
            nbmin = 2;
            if (nb > 1 && nb < nh)
            {
                // determine when to cross over from blocked to unblocked code.

                nx = Math.Max(nb, ManagedLapack<A>.Ilaenv(3, "DGEHRD", " ", n, ilo, ihi, -1));
                // Determine if workspace is large enough for blocked
                // code.
                if (nx < nh && lwork < n * nb + 4160)
                {
                    // Not enough workspace to use optimal NB:  reduce NB and
                    // determine the minimum value of NB.
                    nbmin = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DGEHRD", " ", n, ilo, ihi, -1));
                    if (lwork >= n * nbmin + 4160)
                    {
                        // With too little workspace, nb shrinks to the largest value whose panel,
                        // n*nb, still fits beside the fixed 4160 words reserved for T.
                        nb = (lwork - 4160) / n;
                    }
                    else
                    {
                        nb = 1;
                    }
                }
            }

            ldwork = n;
            // Blocking is used only when at least nbmin columns fit in a panel and one panel does
            // not cover the whole block. Otherwise the unblocked routine reduces everything from
            // ilo-1.
            if (nb < nbmin || nb >= nh)
            {
                // Use unblocked code below.

                i = ilo - 1;
            }
            else
            {
                // Use blocked code interleaved with partial reduction.

                t_size = n * nb;
                i = ilo - 1;
                // Blocked panels continue while at least nx columns remain for the unblocked
                // finish. Because nb is always positive here, only the first branch of the
                // condition is ever taken.
                while (nb > 0 ? i <= ihi - nx - 2 : i >= ihi - nx - 2)
                {
                    // The last panel is narrowed so that it does not run past column ihi-2.
                    ib = Math.Min(nb, ihi - i - 1);

                    // Get the triangular factor.

                    ManagedLapack<A>.Dlahr2(ihi, i + 1, ib, a.From(0, i), tau.From(i), work.AsArray2DFrom(t_size, 65), work.AsArray2DFrom(0, ldwork));

                    // Explicitly store the initial element of the Householder vector.

                    var aii = a[i + ib, i + ib - 1];
                    a[i + ib, i + ib - 1] = one;

                    // Apply the block reflector to A(1:ihi, i+ib:ihi) from the right.

                    linalg.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.Transpose,
                        ihi, ihi - i - ib, ib, Operations<A>.Negate(one), work.AsArray2DFrom(0, ldwork), a.From(i + ib, i),
                        one, a.From(0, i + ib));

                    // Restore the original value of the element.

                    a[i + ib, i + ib - 1] = aii;

                    // Apply the block reflector to A(1:i, i+1:i+ib-1) from the right.

                    linalg.TriangularMultiplyInPlace(MatrixOperationSide.Right, MatrixTriangle.Lower,
                        TransposeOperation.Transpose, MatrixDiagonal.UnitDiagonal, i + 1, ib - 1, one,
                        a.From(i + 1, i), work.AsArray2DFrom(0, ldwork));

                    for (j = 0; j <= ib - 2; j++)
                    {
                        linalg.MultiplyAndAddInPlace(i + 1, Operations<A>.Negate(one), work.From(ldwork * j), a.Column(i + j + 1));
                    }

                    // Apply the transformation as a blocked Householder transformation

                    ManagedLapack<A>.Dlarfb(MatrixOperationSide.Left, TransposeOperation.Transpose, 'F', 'C',
                        ihi - i - 1, n - i - ib, ib,
                        a.From(i + 1, i), work.AsArray2DFrom(t_size, 65), a.From(i + 1, i + ib),
                        work.AsArray2DFrom(0, ldwork));

                    i += nb;
                }
            }

            // The remaining columns, or all of them when blocking was skipped, are reduced by the
            // unblocked routine, starting at 1-based column i+1.
            ManagedLapack<A>.Dgehd2(n, i + 1, ihi, a, tau, work, out iinfo);

            // work[0] is overwritten with the optimal size because the blocked code used the
            // workspace as scratch.
            work[0] = Operations<A>.FromInt32(lwkopt);
        }
        #endregion
    }
}
