/*
 * Reduces the leading part of a complex matrix toward bidiagonal form with Householder reflectors,
 * and supplies three helpers: copying a real matrix into a complex one, multiplying a real square
 * matrix by a complex matrix, and measuring the norm of a trapezoidal complex matrix. Zlabrd runs
 * c steps. Each step first applies the earlier steps' updates to one column and one row of K using
 * the panels Q and S. It then generates reflectors through Zlarfg and builds the next column of Q
 * and S, which later steps read. The helpers are independent and work column by column on the
 * arrays they are given.
 */
using System;

using Extreme;
using Extreme.Mathematics;
using Extreme.Collections;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    partial class ManagedLapack<A>
    {
        /// <summary>
        /// Works in place on K, whose leading c columns and rows end up holding the reflector
        /// vectors. L and M receive the real parts of the new diagonal and off-diagonal entries, N
        /// and P receive the scalars that Zlarfg returns, and column i of Q and S holds what later
        /// steps need to update K. With a &gt;= b the column reflector of each step comes first;
        /// otherwise the row reflector does.
        /// </summary>
        public static void Zlabrd(int a, int b, int c, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> K, Extreme.Collections.Array1D<A> L, Extreme.Collections.Array1D<A> M, Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> N, Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> P, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> Q, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> S)
        {
            LinearAlgebraOperations<A> it = CoreImplementations<A>.LinearAlgebra;
            Complex<A> Zero = Complex<A>.Zero;
            Complex<A> One = Complex<A>.One;
            int i = 0;

            Complex<A> alpha = Complex<A>.Zero;

            int lda = K.LeadingDimension;
            int ldb = Q.LeadingDimension;
            int ldc = S.LeadingDimension;
            // A matrix with no rows or no columns is left untouched. A value of c at or below zero
            // also changes nothing, because neither loop runs.
            if ((a <= 0) || (b <= 0))
            {
                return;
            }

            {
                // The branch chooses the order of the two reflectors in each step: column then row
                // when a >= b, row then column when a < b.
                if (a >= b)
                {
                    //        m >= n: reduce to upper bidiagonal form
                    //

                    for (i = 0; i < c; i++)
                    {
                        // The matching call after the update restores row i of S, so the row is
                        // changed only for the length of the multiply.
                        ManagedLapack<A>.Zlacgv(i, S.Row(i));
                        // Column i from row i down has the effect of the previous i steps
                        // subtracted through K and S, then through Q and K. At i = 0 both products
                        // have zero length, so the first column is used as it stands.
                        it.MultiplyAndAddInPlace(
                            TransposeOperation.None, a - i, i,
                            Zero - One, K.From(i, 0), S.Row(i),
                            One, K.ColumnFrom(i, i));

                        ManagedLapack<A>.Zlacgv(i, S.Row(i));
                        it.MultiplyAndAddInPlace(
                            TransposeOperation.None, a - i, i,
                            Zero - One, Q.From(i, 0), K.Column(i),
                            One, K.ColumnFrom(i, i));
                        // Zlarfg replaces alpha with the resulting diagonal entry and overwrites the
                        // rest of the column with the reflector vector; only the real part is
                        // stored in L.
                        alpha = K[i, i];
                        // The reflector vector starts one row below the diagonal, clamped to the
                        // last row. For a = 5 and i = 4 the start is min(6, 5) - 1 = 4 and the
                        // length is 1, so no entry below the diagonal is touched.
                        ManagedLapack<A>.Zlarfg(a - i, ref alpha,
                            K.ColumnFrom(System.Math.Min(i + 2, a) - 1, i),
                            out N.Values[N.GetIndex(i)]);
                        L[i] = alpha.Re;

                        // The row reflector exists only while a column lies to the right of i. On
                        // the last column of a square or tall matrix the step stops after the
                        // column reflector.
                        if (i + 1 < b)
                        {
                            // With a unit leading entry, column i from row i down can serve as the
                            // reflector vector in the products below. The diagonal value is kept
                            // in L, and the entry keeps the One afterwards.
                            K[i, i] = One;

                            // This begins building S from row i+1 down in column i. The full
                            // result is N[i] times K's trailing block applied to the reflector,
                            // minus the corrections for the earlier i steps.
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, a - i, b - i - 1, One,
                                K.From(i, i + 1), K.ColumnFrom(i, i), Zero,
                                S.ColumnFrom(i + 1, i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, a - i, i, One,
                                K.From(i, 0), K.ColumnFrom(i, i), Zero,
                                S.Column(i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, b - i - 1, i,
                                Zero - One, S.From(i + 1, 0), S.Column(i),
                                One, S.ColumnFrom(i + 1, i)
                                );
                            // The scratch is reused for Q's contribution, and the following call
                            // subtracts it through K's upper block. Swapping the order of these
                            // calls would mix up the two corrections.
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, a - i, i, One,
                                Q.From(i, 0), K.ColumnFrom(i, i), Zero,
                                S.Column(i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, i, b - i - 1,
                                Zero - One, K.From(0, i + 1), S.Column(i),
                                One, S.ColumnFrom(i + 1, i)
                                );
                            // The scale by the reflector scalar is applied last, so every
                            // subtracted term above is scaled along with the main product.
                            it.MultiplyInPlace(
                                b - i - 1, N[i], S.ColumnFrom(i + 1, i));

                            ManagedLapack<A>.Zlacgv(
                                b - i - 1, K.RowFrom(i, i + 1));
                            ManagedLapack<A>.Zlacgv(i + 1, K.Row(i));
                            // The multiply uses i + 1 columns of S, which include column i built
                            // just above, so this step's column reflector also reaches row i.
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, b - i - 1, i + 1,
                                Zero - One, S.From(i + 1, 0), K.Row(i),
                                One, K.RowFrom(i, i + 1)
                                );
                            ManagedLapack<A>.Zlacgv(i + 1, K.Row(i));
                            ManagedLapack<A>.Zlacgv(i, Q.Row(i));
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, i, b - i - 1,
                                Zero - One, K.From(0, i + 1), Q.Row(i),
                                One, K.RowFrom(i, i + 1)
                                );
                            ManagedLapack<A>.Zlacgv(i, Q.Row(i));

                            alpha = K[i, i + 1];
                            // The row reflector starts at K[i, i+1], and its vector begins two
                            // columns past the diagonal, clamped to the last column. For b = 4 and
                            // i = 2 the start is min(5, 4) - 1 = 3 with length 1.
                            ManagedLapack<A>.Zlarfg(b - i - 1, ref alpha,
                                K.RowFrom(i, System.Math.Min(i + 3, b) - 1),
                                out P.Values[P.GetIndex(i)]);
                            M[i] = alpha.Re;
                            // As with the diagonal, the entry now holds One so that the row can
                            // act as the reflector vector, and its value is kept in M.
                            K[i, i + 1] = One;

                            // This builds Q below row i in column i. The result is P[i] times K's
                            // trailing block applied to the row reflector, minus the corrections
                            // through S and K and through K and Q.
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, a - i - 1, b - i - 1,
                                One, K.From(i + 1, i + 1), K.RowFrom(i, i + 1), Zero,
                                Q.ColumnFrom(i + 1, i)
                                );
                            // The top entries of Q's column i are scratch space. First they hold i
                            // + 1 values from S, then i values from K's upper block, and each is
                            // consumed by the call that follows it.
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, b - i - 1, i + 1,
                                One, S.From(i + 1, 0), K.RowFrom(i, i + 1), Zero,
                                Q.Column(i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, a - i - 1, i + 1,
                                Zero - One, K.From(i + 1, 0), Q.Column(i), One,
                                Q.ColumnFrom(i + 1, i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, i, b - i - 1, One,
                                K.From(0, i + 1), K.RowFrom(i, i + 1), Zero,
                                Q.Column(i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, a - i - 1, i,
                                Zero - One, Q.From(i + 1, 0), Q.Column(i),
                                One, Q.ColumnFrom(i + 1, i)
                                );
                            it.MultiplyInPlace(
                                a - i - 1, P[i], Q.ColumnFrom(i + 1, i));

                            ManagedLapack<A>.Zlacgv(b - i - 1, K.RowFrom(i, i + 1));
                        }
                    }
                }
                else
                {
                    //        m < n: reduce to lower bidiagonal form
                    //
                    for (i = 0; i < c; i++)
                    {
                        ManagedLapack<A>.Zlacgv(b - i, K.RowFrom(i, i));
                        ManagedLapack<A>.Zlacgv(i, K.Row(i));
                        it.MultiplyAndAddInPlace(
                            TransposeOperation.None, b - i, i, Zero - One,
                            S.From(i, 0), K.Row(i), One, K.RowFrom(i, i)
                            );
                        ManagedLapack<A>.Zlacgv(i, K.Row(i));
                        ManagedLapack<A>.Zlacgv(i, Q.Row(i));
                        it.MultiplyAndAddInPlace(
                            TransposeOperation.ConjugateTranspose, i, b - i, Zero - One,
                            K.From(0, i), Q.Row(i), One, K.RowFrom(i, i)
                            );
                        ManagedLapack<A>.Zlacgv(i, Q.Row(i));

                        alpha = K[i, i];
                        // This generates the row reflector for the wide case from K[i, i]. Its
                        // vector starts one column right of the diagonal, clamped to the last
                        // column.
                        ManagedLapack<A>.Zlarfg(b - i, ref alpha,
                            K.RowFrom(i, System.Math.Min(i + 2, b) - 1),
                            out P.Values[P.GetIndex(i)]);
                        L[i] = alpha.Re;

                        // A column reflector below the diagonal exists only while a row lies
                        // beneath i. The last row of the panel takes the else branch, which only
                        // restores the row's conjugation.
                        if (i + 1 < a)
                        {
                            K[i, i] = One;

                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, a - i - 1, b - i,
                                One, K.From(i + 1, i), K.RowFrom(i, i),
                                Zero, Q.ColumnFrom(i + 1, i));
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, b - i, i, One,
                                S.From(i, 0), K.RowFrom(i, i), Zero,
                                Q.Column(i));
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, a - i - 1, i,
                                Zero - One, K.From(i + 1, 0), Q.Column(i),
                                One, Q.ColumnFrom(i + 1, i));
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, i, b - i, One,
                                K.From(0, i), K.RowFrom(i, i), Zero,
                                Q.Column(i));
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, a - i - 1, i,
                                Zero - One, Q.From(i + 1, 0), Q.Column(i),
                                One, Q.ColumnFrom(i + 1, i));
                            it.MultiplyInPlace(
                                a - i - 1, P[i], Q.ColumnFrom(i + 1, i));

                            // This restores the row from the diagonal, once Q's column no longer
                            // needs the conjugated reflector.
                            ManagedLapack<A>.Zlacgv(b - i, K.RowFrom(i, i));

                            ManagedLapack<A>.Zlacgv(i, S.Row(i));
                            // The entries below row i in column i are updated through K with S,
                            // then through Q with K. The second update uses i + 1 columns, so it
                            // includes the Q column built just above.
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, a - i - 1, i, Zero - One,
                                K.From(i + 1, 0), S.Row(i), One,
                                K.ColumnFrom(i + 1, i));
                            ManagedLapack<A>.Zlacgv(i, S.Row(i));
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, a - i - 1, i + 1,
                                Zero - One, Q.From(i + 1, 0), K.Column(i),
                                One, K.ColumnFrom(i + 1, i));
                            alpha = K[i + 1, i];
                            // The column reflector starts at K[i+1, i], and its vector begins two
                            // rows below the diagonal, clamped to the last row.
                            ManagedLapack<A>.Zlarfg(a - i - 1, ref alpha,
                                K.ColumnFrom(System.Math.Min(i + 3, a) - 1, i),
                                out N.Values[N.GetIndex(i)]);
                            M[i] = alpha.Re;
                            K[i + 1, i] = One;

                            // Column i of S is built the same way as in the tall case but is
                            // shifted down one row. Its top entries serve again as scratch, filled
                            // and consumed one call at a time.
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, a - i - 1,
                                b - i - 1, One,
                                K.From(i + 1, i + 1), K.ColumnFrom(i + 1, i), Zero,
                                S.ColumnFrom(i + 1, i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, a - i - 1, i, One,
                                K.From(i + 1, 0), K.ColumnFrom(i + 1, i), Zero,
                                S.Column(i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.None, b - i - 1, i,
                                Zero - One, S.From(i + 1, 0), S.Column(i),
                                One, S.ColumnFrom(i + 1, i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, a - i - 1, i + 1,
                                One, Q.From(i + 1, 0), K.ColumnFrom(i + 1, i), Zero,
                                S.Column(i)
                                );
                            it.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, i + 1, b - i - 1,
                                Zero - One, K.From(0, i + 1), S.Column(i),
                                One, S.ColumnFrom(i + 1, i)
                                );
                            it.MultiplyInPlace(
                                b - i - 1, N[i], S.ColumnFrom(i + 1, i));
                        }
                        else
                        {
                            ManagedLapack<A>.Zlacgv(b - i, K.RowFrom(i, i));
                        }
                    }
                }
            }

            return;
        }


        /// <summary>
        /// Copies real A into complex B column by column, building each complex entry from the real
        /// entry alone. Upper copies rows 0 to j of column j, clamped to m. Lower copies rows j to
        /// m - 1. Any other value copies every row. Entries of B outside the chosen part are left
        /// unchanged.
        /// </summary>
        public static void Zlacp2(
            MatrixTriangle uplo, int m, int n,
            Array2D<A> A, Array2D<Complex<A>> B)
        {
            int i = 0;
            int j = 0;
            int lda = A.LeadingDimension;
            int ldb = B.LeadingDimension;
            if (uplo == MatrixTriangle.Upper)
            {
                for (j = 0; j < n; j++)
                {
                    Array1D<Complex<A>> bco = B.Column(j);
                    Array1D<A> acol = A.Column(j);
                    // For m = 2 and n = 3, columns 0, 1 and 2 copy 1, 2 and 2 rows respectively.
                    for (i = 0; i < System.Math.Min(j + 1, m); i++)
                    {
                        bco[i] = new Complex<A>(acol[i]);
                    }
                }
            }
            else if (uplo == MatrixTriangle.Lower)
            {
                for (j = 0; j < n; j++)
                {
                    Array1D<Complex<A>> bco = B.Column(j);
                    Array1D<A> acol = A.Column(j);
                    // A column index at or past m copies nothing, because the loop starts at j.
                    for (i = j; i < m; i++)
                    {
                        bco[i] = new Complex<A>(acol[i]);
                    }
                }

            }
            else
            {
                for (j = 0; j < n; j++)
                {
                    Array1D<Complex<A>> bco = B.Column(j);
                    Array1D<A> acol = A.Column(j);
                    for (i = 0; i < m; i++)
                    {
                        bco[i] = new Complex<A>(acol[i]);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Sets B2 to the product of the m-by-m real matrix A and the m-by-n complex B1. It does
        /// this as two real multiplies, one for the real parts and one for the imaginary parts.
        /// WORK needs at least 2*m*n entries: the first m*n hold a column-major copy of one part of
        /// B1, and the next m*n hold the product.
        /// </summary>
        public static void Zlarcm(
            int m, int n, Array2D<A> A,
            Array2D<Complex<A>> B1, Array2D<Complex<A>> B2, Array1D<A> WORK)
        {
            LinearAlgebraOperations<A> it = CoreImplementations<A>.LinearAlgebra;
            A C1 = Operations<A>.One, C0 = Operations<A>.Zero;
            int i = 0;
            int j = 0;
            int k = 0;
            int lda = A.LeadingDimension;
            int ldb1 = B1.LeadingDimension;
            int ldb2 = B2.LeadingDimension;
            if (m == 0 || n == 0)
            {
                return;
            }
            for (j = 0; j < n; j++)
            {
                Array1D<Complex<A>> b1co = B1.Column(j);
                for (i = 0; i < m; i++)
                {
                    // Entry (i, j) lands at j*m + i. For m = 2 the entry (1, 2) goes to WORK[5].
                    WORK[j * m + i] = b1co[i].Re;
                }
            }
            // The product area starts right after the input copy. For m = 2 and n = 3 it is
            // WORK[6] to WORK[11].
            k = m * n;
            it.MultiplyAndAddInPlace(
                TransposeOperation.None, TransposeOperation.None, m, n, m,
                C1, A, WORK.AsArray2DFrom(0, m),
                C0, WORK.AsArray2DFrom(k, m));
            for (j = 0; j < n; j++)
            {
                Array1D<Complex<A>> b2co = B2.Column(j);
                for (i = 0; i < m; i++)
                {
                    // This pass writes whole entries of B2 from the real product. The imaginary
                    // pass below then keeps each real part and replaces the imaginary part, so it
                    // must run second.
                    b2co[i] = new Complex<A>(WORK[k + j * m + i]);
                }
            }

            // The input half of WORK is overwritten with the imaginary parts, since the real parts
            // are no longer needed.
            for (j = 0; j < n; j++)
            {
                Array1D<Complex<A>> b1co = B1.Column(j);
                for (i = 0; i < m; i++)
                {
                    WORK[j * m + i] = b1co[i].Im;
                }
            }
            it.MultiplyAndAddInPlace(
                TransposeOperation.None, TransposeOperation.None, m, n, m,
                C1, A, WORK.AsArray2DFrom(0, m), C0,
                WORK.AsArray2DFrom(k, m));
            for (j = 0; j < n; j++)
            {
                Array1D<Complex<A>> b2co = B2.Column(j);
                for (i = 0; i < m; i++)
                {
                    // Each entry is rebuilt from its stored real part and the new imaginary
                    // product.
                    b2co[i] = new Complex<A>(
                        b2co[i].Re, WORK[k + j * m + i]);
                }
            }
            return;
        }

        /// <summary>
        /// Returns the chosen norm of the upper or lower trapezoid of A. With a unit diagonal the
        /// stored diagonal is ignored and taken as ones. Maximum is the largest modulus, One the
        /// largest column sum, Infinity the largest row sum (WORK needs m entries), and Frobenius
        /// the square root of the sum of squared moduli.
        /// </summary>
        public static A Zlantr(
            MatrixNorm norm, MatrixTriangle uplo, MatrixDiagonal diag,
            int m, int n, Array2D<Complex<A>> A, Array1D<A> WORK)
        {
            A C1 = Operations<A>.One;
            A C0 = Operations<A>.Zero;
            bool noDiag = false;
            int i = 0;
            int j = 0;

            A sum = Operations<A>.Zero;
            A value = Operations<A>.Zero;
            A scale = Operations<A>.Zero;
            int lda = A.LeadingDimension;
            // An empty matrix has norm zero whatever the other options are.
            if (System.Math.Min(m, n) == 0)
            {
                value = C0;
            }
            else if (norm == MatrixNorm.Maximum)
            {
                if (diag == MatrixDiagonal.Unit)
                {
                    // Starting at One accounts for the implied unit diagonal, so only the strictly
                    // off-diagonal entries are scanned.
                    value = C1;
                    if (uplo == MatrixTriangle.Upper)
                    {
                        for (j = 0; j < n; j++)
                        {
                            Array1D<Complex<A>> aco = A.Column(j);
                            // Column j contributes its rows above the diagonal, clamped to m.
                            // Column 0 contributes none.
                            for (i = 0; i < System.Math.Min(m, j); i++)
                            {
                                sum = Complex<A>.Abs(aco[i]);
                                // The second test lets a value that Disnan(sum) flags become the
                                // result, so it is not lost in the comparison.
                                if (Operations<A>.LessThan(value, sum) ||
                                    ManagedLapack<A>.Disnan(sum))
                                {
                                    value = sum;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            Array1D<Complex<A>> aco = A.Column(j);
                            for (i = j + 1; i < m; i++)
                            {
                                sum = Complex<A>.Abs(aco[i]);
                                if (Operations<A>.LessThan(value, sum) ||
                                    ManagedLapack<A>.Disnan(sum))
                                {
                                    value = sum;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a unit diagonal the scan includes the diagonal, and it starts from
                    // zero.
                    value = C0;
                    if (uplo == MatrixTriangle.Upper)
                    {
                        for (j = 0; j < n; j++)
                        {
                            Array1D<Complex<A>> aco = A.Column(j);
                            for (i = 0; i < System.Math.Min(m, j + 1); i++)
                            {
                                sum = Complex<A>.Abs(aco[i]);
                                if (Operations<A>.LessThan(value, sum) ||
                                    ManagedLapack<A>.Disnan(sum))
                                {
                                    value = sum;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            Array1D<Complex<A>> aco = A.Column(j);
                            for (i = j; i < m; i++)
                            {
                                sum = Complex<A>.Abs(aco[i]);
                                if (Operations<A>.LessThan(value, sum) ||
                                    ManagedLapack<A>.Disnan(sum))
                                {
                                    value = sum;
                                }
                            }
                        }
                    }
                }
            }
            else if (norm == MatrixNorm.One || norm == MatrixNorm.One)
            {
                value = C0;
                // For unit diagonals each column sum starts at one in place of the stored diagonal
                // entry. In the upper case this happens only when column j reaches the diagonal,
                // that is, j < m.
                noDiag = diag == MatrixDiagonal.Unit;
                if (uplo == MatrixTriangle.Upper)
                {
                    for (j = 0; j < n; j++)
                    {
                        Array1D<Complex<A>> aco = A.Column(j);
                        if (noDiag && j < m)
                        {
                            sum = C1;
                            for (i = 0; i < j; i++)
                            {
                                sum = Operations<A>.Add(
                                    sum, Complex<A>.Abs(aco[i]));
                            }
                        }
                        else
                        {
                            sum = C0;
                            for (i = 0; i < System.Math.Min(m, j + 1); i++)
                            {
                                sum = Operations<A>.Add(
                                    sum, Complex<A>.Abs(aco[i]));
                            }
                        }
                        if (Operations<A>.LessThan(value, sum) ||
                            ManagedLapack<A>.Disnan(sum))
                        {
                            value = sum;
                        }

                    }
                }
                else
                {
                    for (j = 0; j < n; j++)
                    {
                        Array1D<Complex<A>> aco = A.Column(j);
                        // The lower branch starts each column sum at one, then adds the entries
                        // strictly below the diagonal.
                        if (noDiag)
                        {
                            sum = C1;
                            for (i = j + 1; i < m; i++)
                            {
                                sum = Operations<A>.Add(
                                    sum, Complex<A>.Abs(aco[i]));
                            }
                        }
                        else
                        {
                            sum = C0;
                            for (i = j; i < m; i++)
                            {
                                sum = Operations<A>.Add(
                                    sum, Complex<A>.Abs(aco[i]));
                            }
                        }
                        if (Operations<A>.LessThan(value, sum) ||
                            ManagedLapack<A>.Disnan(sum))
                        {
                            value = sum;
                        }

                    }
                }
            }
            else if (norm == MatrixNorm.Infinity)
            {
                if (uplo == MatrixTriangle.Upper)
                {
                    if (diag == MatrixDiagonal.Unit)
                    {
                        // WORK collects the row sums. With a unit diagonal each of the first m
                        // rows starts at one, and only entries above the diagonal are added.
                        VectorOperations.SetValue<A>(m, C1, WORK);
                        i = m;
                        for (j = 0; j < n; j++)
                        {
                            Array1D<Complex<A>> aco = A.Column(j);
                            for (i = 0; i < System.Math.Min(m, j); i++)
                            {
                                WORK[i] = Operations<A>.Add(WORK[i], Complex<A>.Abs(aco[i]));
                            }
                        }
                    }
                    else
                    {
                        VectorOperations.SetValue<A>(m, C0, WORK);
                        i = m;
                        for (j = 0; j < n; j++)
                        {
                            Array1D<Complex<A>> aco = A.Column(j);
                            for (i = 0; i < System.Math.Min(m, j + 1); i++)
                            {
                                WORK[i] = Operations<A>.Add(WORK[i], Complex<A>.Abs(aco[i]));
                            }
                        }
                    }
                }
                else
                {
                    if (diag == MatrixDiagonal.Unit)
                    {
                        // Only the first n rows hold a unit diagonal entry, so those start at one
                        // and rows n to m - 1 start at zero. For m = 4 and n = 2, WORK starts as
                        // 1, 1, 0, 0.
                        VectorOperations.SetValue<A>(n, C1, WORK);
                        i = n;
                        VectorOperations.SetValue<A>(m - n, C0, WORK.From(n));
                        i = m;
                        for (j = 0; j < n; j++)
                        {
                            Array1D<Complex<A>> aco = A.Column(j);
                            for (i = j + 1; i < m; i++)
                            {
                                WORK[i] = Operations<A>.Add(WORK[i], Complex<A>.Abs(aco[i]));
                            }
                        }
                    }
                    else
                    {
                        VectorOperations.SetValue<A>(m, C0, WORK);
                        i = m;
                        for (j = 0; j < n; j++)
                        {
                            Array1D<Complex<A>> aco = A.Column(j);
                            for (i = j; i < m; i++)
                            {
                                WORK[i] = Operations<A>.Add(WORK[i], Complex<A>.Abs(aco[i]));
                            }
                        }
                    }
                }

                // The largest of the m row sums becomes the result, using the same comparison as
                // the other norms.
                value = C0;
                for (i = 0; i < m; i++)
                {
                    sum = WORK[i];
                    if (Operations<A>.LessThan(value, sum) ||
                        ManagedLapack<A>.Disnan(sum))
                    {
                        value = sum;
                    }
                }
            }
            else if (norm == MatrixNorm.Frobenius || norm == MatrixNorm.Frobenius)
            {
                if (uplo == MatrixTriangle.Upper)
                {
                    if (diag == MatrixDiagonal.Unit)
                    {
                        // Starting with scale one and sum min(m, n) counts the unit diagonal,
                        // since scale squared times sum equals min(m, n).
                        scale = C1;
                        sum = Operations<A>.FromInt32(System.Math.Min(m, n));
                        // The loop starts at column 1 because column 0 has nothing above the
                        // diagonal.
                        for (j = 1; j < n; j++)
                        {
                            // Zlassq adds the squares of the column to the pair (scale, sum), where
                            // the running total is scale squared times sum; this helps avoid
                            // overflow.
                            ManagedLapack<A>.Zlassq(System.Math.Min(m, j),
                                A.Column(j), ref scale, ref sum);
                        }
                    }
                    else
                    {
                        // Scale zero with sum one represents a total of zero before any column is
                        // added.
                        scale = C0;
                        sum = C1;
                        for (j = 0; j < n; j++)
                        {
                            ManagedLapack<A>.Zlassq(System.Math.Min(m, j + 1),
                                A.Column(j), ref scale, ref sum);
                        }
                    }
                }
                else
                {
                    if (diag == MatrixDiagonal.Unit)
                    {
                        scale = C1;
                        sum = Operations<A>.FromInt32(System.Math.Min(m, n));
                        for (j = 0; j < n; j++)
                        {
                            // Column j adds its m - j - 1 entries below the diagonal, and the
                            // start row is clamped to the last row. For m = 3 and j = 2 the count
                            // is 0 and the start is row 2.
                            ManagedLapack<A>.Zlassq(m - j - 1,
                                A.ColumnFrom(System.Math.Min(m, j + 2) - 1, j),
                                ref scale, ref sum);
                        }
                    }
                    else
                    {
                        scale = C0;
                        sum = C1;
                        for (j = 0; j < n; j++)
                        {
                            ManagedLapack<A>.Zlassq(m - j,
                                A.ColumnFrom(j, j), ref scale, ref sum);
                        }
                    }
                }
                // Undoing the scaled form gives scale times the square root of sum. For a 2-by-2
                // unit triangle with a zero off-diagonal entry this is the square root of 2.
                value = Operations<A>.Multiply(scale, Operations<A>.Sqrt.Invoke(sum));
            }
            return value;
        }
    }
}
