using System;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using Extreme.Collections;

namespace Extreme
{
    /// <summary>
    /// Implements selected methods of the <see cref="ManagedLapack"/> class, generic for all supported real number types except integer.
    /// </summary>
    /// <typeparam name="A">The type of the array elements.</typeparam>
    internal partial class ManagedLapack<A>
{

        // *  -- LAPACK routine (version 3.0) --
        // *
        // *     Purpose
        // *     =======
        // *
        // *     DLAED7 computes the updated eigensystem of a diagonal
        // *     matrix after modification by a rank-one symmetric matrix. This
        // *     routine is used only for the eigenproblem which requires all
        // *     eigenvalues and optionally eigenvectors of a dense or banded
        // *     matrix that has been reduced to tridiagonal form.
        // *
        // *       T = Q(in) ( D(in) + RHO * Z*Z' ) Q'(in) = Q(out) * D(out) * Q'(out)
        // *
        // *       where Z = Q'u, u is a vector of length N with ones in the
        // *       CUTPNT and CUTPNT + 1 th elements and zeros elsewhere.
        // *
        // *       The eigenvectors of the original matrix are stored in Q, and the
        // *       eigenvalues are in D.  The algorithm consists of three stages:
        // *
        // *          The first stage consists of deflating the size of the problem
        // *          when there are multiple eigenvalues or if there is a zero in
        // *          the Z vector.  For each such occurence the dimension of the
        // *          secular equation problem is reduced by one.  This stage is
        // *          performed by the routine DLAED8.
        // *          
        // *          The second stage consists of calculating the updated
        // *          eigenvalues. This is done by finding the roots of the secular
        // *          equation via the routine DLAED4 (as called by DLAED9).
        // *          This routine also calculates the eigenvectors of the current
        // *          problem.
        // *          
        // *          The final stage consists of computing the updated eigenvectors
        // *          directly using the updated eigenvalues.  The eigenvectors for
        // *          the current problem are multiplied with the eigenvectors from
        // *          the overall problem.
        // *     Arguments
        // *     =========
        // *
        // *     ICOMPQ  (input) INTEGER
        // *             = 0:  Compute eigenvalues only.
        // *             = 1:  Compute eigenvectors of original dense symmetric
        // *                   matrix also.  On entry, Q contains the orthogonal
        // *                   matrix used to reduce the original matrix to
        // *                   tridiagonal form.
        // *
        // *     N      (input) INTEGER
        // *            The dimension of the symmetric tridiagonal matrix.  N >= 0.
        // *
        // *     QSIZ   (input) INTEGER
        // *            The dimension of the orthogonal matrix used to reduce
        // *            the full matrix to tridiagonal form.  QSIZ >= N if ICOMPQ = 1.
        // *
        // *     TLVLS  (input) INTEGER
        // *            The total number of merging levels in the overall divide and
        // *            conquer tree.
        // *
        // *     CURLVL (input) INTEGER
        // *            The current level in the overall merge routine,
        // *            0 <= curlvl <= tlvls.
        // *
        // *     CURPBM (input) INTEGER
        // *            The current problem in the current level in the overall
        // *            merge routine (counting from upper left to lower right).
        // *
        // *     D      (input/output) DOUBLE PRECISION array, dimension (N)
        // *            On entry, the eigenvalues of the rank-1-perturbed matrix.
        // *            On exit, the eigenvalues of the repaired matrix.
        // *
        // *     Q      (input/output) DOUBLE PRECISION array, dimension (LDQ,N)
        // *            On entry, the eigenvectors of the rank-1-perturbed matrix.
        // *            On exit, the eigenvectors of the repaired tridiagonal matrix.
        // *
        // *     LDQ    (input) INTEGER
        // *            The leading dimension of the array Q.  LDQ >= max(1,N).     
        // *
        // *     INDXQ  (output) INTEGER array, dimension (N)
        // *            The permutation which will reintegrate the subproblem just
        // *            solved back into sorted order, i.e.
        // *            D( INDXQ( I = 1, N ) ) will be in ascending order.
        // *
        // *     RHO    (input) DOUBLE PRECISION
        // *            The subdiagonal element used to create the rank-1
        // *            modification.
        // *
        // *     CUTPNT (input) INTEGER
        // *            Contains the location of the last eigenvalue in the leading
        // *            sub-matrix.  min(1,N) <= CUTPNT <= N.
        // *
        // *     QSTORE (workspace) DOUBLE PRECISION array, dimension (N**2+1)
        // *            Stores eigenvectors of submatrices encountered during
        // *            divide and conquer, packed together. QPTR points to
        // *            beginning of the submatrices.
        // *     QPTR   (input/output) INTEGER array, dimension (N+2)
        // *            List of indices pointing to beginning of submatrices stored
        // *            in QSTORE. The submatrices are numbered starting at the
        // *            bottom left of the divide and conquer tree, from left to
        // *            right and bottom to top.
        // *
        // *     PRMPTR (input) INTEGER array, dimension (N lg N)
        // *            Contains a list of pointers which indicate where in PERM a
        // *            level's permutation is stored.  PRMPTR(i+1) - PRMPTR(i)
        // *            indicates the size of the permutation and also the size of
        // *            the full, non-deflated problem.
        // *
        // *     PERM   (input) INTEGER array, dimension (N lg N)
        // *            Contains the permutations (from deflation and sorting) to be
        // *            applied to each eigenblock.
        // *
        // *     GIVPTR (input) INTEGER array, dimension (N lg N)
        // *            Contains a list of pointers which indicate where in GIVCOL a
        // *            level's Givens rotations are stored.  GIVPTR(i+1) - GIVPTR(i)
        // *            indicates the number of Givens rotations.
        // *
        // *     GIVCOL (input) INTEGER array, dimension (2, N lg N)
        // *            Each pair of numbers indicates a pair of columns to take place
        // *            in a Givens rotation.
        // *
        // *     GIVNUM (input) DOUBLE PRECISION array, dimension (2, N lg N)
        // *            Each number indicates the S value to be used in the 
        // *            corresponding Givens rotation.
        // *
        // *     WORK   (workspace) DOUBLE PRECISION array, dimension (N**2+3*N)
        // *
        // *     IWORK  (workspace) INTEGER array, dimension (4*N)
        // *
        // *     INFO   (output) INTEGER
        // *            = 0:  successful exit.
        // *            < 0:  if INFO = -i, the i-th argument had an illegal value.
        // *            > 0:  if INFO = 1, an eigenvalue did not converge                                     
        // *
        // *     =====================================================================
        public static void Dlaed7(
            int ICOMPQ,
            int N, 
            int QSIZ, 
            int TLVLS, 
            int CURLVL, 
            int CURPBM, 
            Array1D<A> D, 
            Array2D<A> Q, 
            Array1D<int> INDXQ,
            A RHO,
            int CUTPNT, 
            Array1D<A> QSTORE, 
            Array1D<int> QPTR, 
            Array1D<int> PRMPTR, 
            Array1D<int> PERM, 
            Array1D<int> GIVPTR, 
            Array2D<int> GIVCOL, 
            Array2D<A> GIVNUM, 
            Array1D<A> WORK, 
            Array1D<int> IWORK, 
            out int INFO)
        {
            // INFO is set here and again after the locals so that every exit path, including the
            // early return for N = 0, leaves it defined.
            INFO = 0;
            
            A ONE = Operations<A>.One;
            A ZERO = Operations<A>.Zero;
            int CURR;
            int I;
            int IDLMDA;
            int INDX;
            int INDXP;
            int IQ2;
            int IS;
            int IW;
            int IZ;
            int K;
            int LDQ2;
            int N2;
            int PTR;
            int LDQ;
            LDQ = Q.LeadingDimension;
            INFO = 0;
            if ((ICOMPQ < 0) || (ICOMPQ > 1)) {
                INFO = -1;
            }
            else if (N < 0) {
                INFO = -2;
            }
            else if ((ICOMPQ == 1) && (QSIZ < N)) {
                INFO = -3;
            }
            else if (LDQ < Math.Max(1, N)) {
                INFO = -9;
            }
            else if ((Math.Min(1, N) > CUTPNT) || (N < CUTPNT)) {
                INFO = -12;
            }
            if (INFO != 0) {
                ManagedLapack.ReportError("DLAED7", -INFO);
                return;
            }

            if (N == 0) {
                return;
            }          
            if (ICOMPQ == 1) {
                LDQ2 = QSIZ;
            }
            else {
                LDQ2 = N;
            }
            IZ = 0;
            IDLMDA = IZ + N;
            IW = IDLMDA + N;
            IQ2 = IW + N;
            IS = IQ2 + N * LDQ2;
            INDX = 0;
            INDXP = INDX + N + 1 + N + N - 1;
            // PTR is the index of the first problem at level CURLVL, counted from the bottom of
            // the tree. The 2^TLVLS leaf problems come first, then each higher level halves. For
            // example, with TLVLS = 3 and CURLVL = 3 the loop adds 8/2 + 8/4 = 4 + 2, so PTR = 9 +
            // 6 = 15.
            PTR = (int)Elementary.Pow(2.0, TLVLS) + 1;
            for (I = 0; I <= CURLVL - 2; I++) {
                PTR += (int)Elementary.Pow(2.0, TLVLS - I - 1);
            }
            // CURR is the 1-based slot of this subproblem in QPTR, PRMPTR and GIVPTR, and slot
            // CURR + 1 receives the start of the next subproblem's data.
            CURR = PTR + CURPBM - 1;
            // This forms the Z vector and the rotation workspace from the stored eigenvector
            // blocks, permutations and rotations of lower levels. It must run before the deflation
            // step, which reads WORK from IZ.
            ManagedLapack<A>.Dlaeda(N, TLVLS, CURLVL, CURPBM, PRMPTR, PERM, GIVPTR, GIVCOL, GIVNUM, QSTORE, 
                QPTR, WORK.From(IZ), WORK.From(IZ + N), out INFO);
            // At the top merge level there are no earlier entries, so the three stores restart at
            // their first 1-based position.
            if (CURLVL == TLVLS) {
                QPTR[CURR] = 1;
                PRMPTR[CURR] = 1;
                GIVPTR[CURR] = 1;
            }
            // The deflation permutation for this subproblem is written into PERM starting at
            // PRMPTR[CURR]. The 1-based pointers are converted to 0-based offsets with the "- 1".
            Array1D<int> perm = PERM.From(PRMPTR[CURR] - 1);
            // A ref alias lets the callee write the rotation count for this problem directly into
            // GIVPTR[CURR + 1]. It is turned into an absolute pointer afterwards.
            ref int givptrNext = ref GIVPTR.Values[GIVPTR.GetIndex(CURR + 1)];
            // This is the deflation step. On return K is the size of the remaining
            // secular-equation problem, with 0 <= K <= N.
            ManagedLapack<A>.Dlaed8(ICOMPQ, out K, N, QSIZ, D, Q, INDXQ, ref RHO, CUTPNT, WORK.From(IZ), WORK.From(IDLMDA),
                WORK.AsArray2DFrom(IQ2, LDQ2), WORK.From(IW), perm, out givptrNext,
                GIVCOL.From(0, GIVPTR[CURR] - 1), GIVNUM.From(0, GIVPTR[CURR] - 1), IWORK.From(INDXP), IWORK.From(INDX), out INFO);
            // Each merge stores a full permutation of length N, so the next permutation starts N
            // entries later.
            PRMPTR[CURR + 1] = PRMPTR[CURR] + N;
            // GIVPTR[CURR + 1] held only this problem's rotation count. Adding the start pointer
            // makes it the start of the next problem's rotations.
            GIVPTR[CURR + 1] += GIVPTR[CURR];
            // When K is 0 every eigenvalue deflated, so there is no secular equation to solve.
            if (K != 0) {

                // This solves the K-by-K secular equation. The eigenvectors of the deflated
                // problem are written into QSTORE at this problem's block, so later levels can
                // reuse them.
                ManagedLapack<A>.Dlaed9(K, 1, K, N, D, WORK.AsArray2DFrom(IS, K), RHO, WORK.From(IDLMDA), WORK.From(IW),
                    QSTORE.AsArray2DFrom(QPTR[CURR] - 1, K), out INFO);

                // When the secular solver reports INFO != 0, QPTR and INDXQ are left unset and
                // INFO is returned to the caller.
                if (INFO == 0) {
                    if (ICOMPQ == 1) {
                        // This forms Q = Q2 * S, the QSIZ-by-K product of the deflated eigenvector
                        // columns with the new K-by-K eigenvectors. Beta is zero, so the old
                        // contents of Q are overwritten rather than accumulated.
                        CoreImplementations<A>.LinearAlgebra.MultiplyAndAddInPlace(
                            TransposeOperation.None, TransposeOperation.None, QSIZ, K, K, ONE,
                            WORK.AsArray2DFrom(IQ2, LDQ2),
                            QSTORE.AsArray2DFrom(QPTR[CURR] - 1, K), ZERO,
                            Q);                        
                    }
                    // The K-by-K block just stored takes K^2 entries of QSTORE. For example, K = 3
                    // advances the pointer by 9.
                    QPTR[CURR + 1] = QPTR[CURR] + (int)Elementary.Pow((double)K, 2);
                    N2 = N - K;
                    // This builds INDXQ, merging the K new eigenvalues (ascending) with the N - K
                    // deflated ones (descending, hence the -1 stride) into one ascending order.
                    ManagedLapack<A>.Dlamrg(K, N2, D, 1, -1, INDXQ);
                    return;
                }
            }
            else {
                // No new eigenvector block was stored, so the next problem's block starts at the
                // same place.
                QPTR[CURR + 1] = QPTR[CURR];
                for (I = 0; I < N; I++){
                    // With everything deflated, D is taken as already in order. INDXQ is the
                    // 1-based identity permutation.
                    INDXQ[I] = I + 1;
                }
            }
        }

        /// <summary>
        /// Computes the eigenvalues of the 2-by-2 symmetric matrix [[a, b], [b, c]].
        /// </summary>
        /// <param name="a">The (1,1) element of the matrix.</param>
        /// <param name="b">The (1,2) and (2,1) element of the matrix.</param>
        /// <param name="c">The (2,2) element of the matrix.</param>
        /// <param name="rt1">On exit, the eigenvalue of larger absolute value.</param>
        /// <param name="rt2">On exit, the eigenvalue of smaller absolute value.</param>
        public static void Dlae2(A a, A b, A c, out A rt1, out A rt2)
        {
            // The out parameters are given values first because C# requires every out parameter to
            // be assigned before return.
            rt1 = Operations<A>.Zero;
            rt2 = Operations<A>.Zero;

            A ONE = Operations<A>.One;
            A TWO = Operations<A>.FromInt32(2);
            A Q;

            A ZERO = Operations<A>.Zero;
            A Half = Operations<A>.FromDouble(0.5);
            A T;
            A Rt;
            A Abs;
            A Abs1;
            A Tb;
            A Tt;
            A Ac;

            Tt = Operations<A>.Add(a, c);
            Ac = Operations<A>.Subtract(a, c);
            Abs = Operations<A>.Abs(Ac);
            Tb = Operations<A>.Add(b, b);
            Abs1 = Operations<A>.Abs(Tb);
            // Q is the diagonal entry of larger magnitude and T the other. This choice keeps the
            // later rt2 = (Q/rt1)*T - (b/rt1)*b from losing accuracy.
            if (Operations<A>.GreaterThan(Operations<A>.Abs(a), Operations<A>.Abs(c)))
            {
                Q = a;
                T = c;
            }
            else
            {
                Q = c;
                T = a;
            }

            // Rt = sqrt((a-c)^2 + (2b)^2), computed by factoring out the larger term so the square
            // cannot overflow or underflow. For example, Abs = 3 and Abs1 = 4 give 4 * sqrt(1 +
            // 0.5625) = 5.
            if (Operations<A>.GreaterThan(Abs, Abs1))
            {
                Rt = Operations<A>.Multiply(Abs, Operations<A>.Sqrt(Operations<A>.Add(ONE, Math<A>.Pow(Operations<A>.Divide(Abs1, Abs), 2))));
            }
            else if (Operations<A>.LessThan(Abs, Abs1))
            {
                Rt = Operations<A>.Multiply(Abs1, Operations<A>.Sqrt(Operations<A>.Add(ONE, Math<A>.Pow(Operations<A>.Divide(Abs, Abs1), 2))));
            }
            else
            {
                // When Abs and Abs1 are equal, the ratio is 1, so Rt = Abs1 * sqrt(2). This branch
                // also covers both being zero, which gives Rt = 0 with no division.
                Rt = Operations<A>.Multiply(Abs1, Operations<A>.Sqrt(TWO));
            }



            // rt1 takes the sign of the trace, so Tt and Rt are added without cancellation. rt2
            // then comes from det = a*c - b*b divided by rt1 instead of the cancelling difference
            // (Tt - Rt)/2.
            if (Operations<A>.LessThan(Tt, ZERO))
            {
                rt1 = Operations<A>.Multiply(Half, Operations<A>.Subtract(Tt, Rt));
                // The product Q*T is split as (Q/rt1)*T so that it cannot overflow. If a, b and c
                // are all zero, rt1 is 0 and this division is by zero.
                rt2 = Operations<A>.Subtract(Operations<A>.Multiply(Operations<A>.Divide(Q, rt1), T), Operations<A>.Multiply(Operations<A>.Divide(b, rt1), b));
            }
            else if (Operations<A>.GreaterThan(Tt, ZERO))
            {
                rt1 = Operations<A>.Multiply(Half, Operations<A>.Add(Tt, Rt));
                rt2 = Operations<A>.Subtract(Operations<A>.Multiply(Operations<A>.Divide(Q, rt1), T), Operations<A>.Multiply(Operations<A>.Divide(b, rt1), b));
            }
            else
            {
                // A zero trace means the eigenvalues are +Rt/2 and -Rt/2. This also avoids
                // dividing by rt1, which can be zero here.
                rt1 = Operations<A>.Multiply(Half, Rt);
                rt2 = Operations<A>.Negate(Operations<A>.Multiply(Half, Rt));
            }
        }

        /// <summary>
        /// Computes the eigendecomposition of the 2-by-2 symmetric matrix [[a, b], [b, c]].
        /// </summary>
        /// <param name="a">The (1,1) element of the matrix.</param>
        /// <param name="b">The (1,2) and (2,1) element of the matrix.</param>
        /// <param name="c">The (2,2) element of the matrix.</param>
        /// <param name="rt1">On exit, the eigenvalue of larger absolute value.</param>
        /// <param name="rt2">On exit, the eigenvalue of smaller absolute value.</param>
        /// <param name="cs1">On exit, the vector (cs1, sn1) is a unit right eigenvector for rt1.</param>
        /// <param name="sn1">On exit, the vector (cs1, sn1) is a unit right eigenvector for rt1.</param>
        public static void Dlaev2(A a, A b, A c, out A rt1, out A rt2, out A cs1, out A sn1)
        {
            // The out parameters are given values first because C# requires every out parameter to
            // be assigned before return.
            rt1 = Operations<A>.Zero;
            rt2 = Operations<A>.Zero;
            cs1 = Operations<A>.Zero;
            sn1 = Operations<A>.Zero;

            A ONE = Operations<A>.One;
            A TWO = Operations<A>.FromInt32(2);
            A Q;

            int i = 0;
            int iT = 0;
            A ZERO = Operations<A>.Zero;
            A Half = Operations<A>.FromDouble(0.5);
            A T;
            A Rt;
            A Abs;
            A Abs1;
            A Tb;
            A Tt;
            A Ac;
            A A11R;
            A A11S;
            A T2;


            Tt = Operations<A>.Add(a, c);
            Ac = Operations<A>.Subtract(a, c);
            Abs = Operations<A>.Abs(Ac);
            Tb = Operations<A>.Add(b, b);
            Abs1 = Operations<A>.Abs(Tb);
            // Q is the diagonal entry of larger magnitude and T the other. This choice keeps the
            // later rt2 computation accurate.
            if (Operations<A>.GreaterThan(Operations<A>.Abs(a), Operations<A>.Abs(c)))
            {
                Q = a;
                T = c;
            }
            else
            {
                Q = c;
                T = a;
            }

            // Rt = sqrt((a-c)^2 + (2b)^2) is computed without overflow, by the same scaling as in
            // the eigenvalue-only routine.
            if (Operations<A>.GreaterThan(Abs, Abs1))
            {
                Rt = Operations<A>.Multiply(Abs, Operations<A>.Sqrt(Operations<A>.Add(ONE, Math<A>.Pow(Operations<A>.Divide(Abs1, Abs), 2))));
            }
            else if (Operations<A>.LessThan(Abs, Abs1))
            {
                Rt = Operations<A>.Multiply(Abs1, Operations<A>.Sqrt(Operations<A>.Add(ONE, Math<A>.Pow(Operations<A>.Divide(Abs, Abs1), 2))));
            }
            else
            {
                Rt = Operations<A>.Multiply(Abs1, Operations<A>.Sqrt(TWO));
            }



            // iT records the sign taken for rt1. When the trace is zero, rt1 = +Rt/2, so the sign
            // is +1.
            if (Operations<A>.LessThan(Tt, ZERO))
            {
                rt1 = Operations<A>.Multiply(Half, Operations<A>.Subtract(Tt, Rt));
                iT = -1;
                rt2 = Operations<A>.Subtract(Operations<A>.Multiply(Operations<A>.Divide(Q, rt1), T), Operations<A>.Multiply(Operations<A>.Divide(b, rt1), b));
            }
            else if (Operations<A>.GreaterThan(Tt, ZERO))
            {
                rt1 = Operations<A>.Multiply(Half, Operations<A>.Add(Tt, Rt));
                iT = 1;
                rt2 = Operations<A>.Subtract(Operations<A>.Multiply(Operations<A>.Divide(Q, rt1), T), Operations<A>.Multiply(Operations<A>.Divide(b, rt1), b));
            }
            else
            {
                rt1 = Operations<A>.Multiply(Half, Rt);
                rt2 = Operations<A>.Negate(Operations<A>.Multiply(Half, Rt));
                iT = 1;
            }
            // A11R = (a-c) + sign(a-c)*Rt. Choosing the sign to match avoids cancellation. i
            // records that sign so it can be compared with iT below.
            if (Operations<A>.GreaterThanOrEqual(Ac, ZERO))
            {
                A11R = Operations<A>.Add(Ac, Rt);
                i = 1;
            }
            else
            {
                A11R = Operations<A>.Subtract(Ac, Rt);
                i = -1;
            }

            // The eigenvector is proportional to (-2b, A11R). The larger of the two components is
            // normalized first so the ratio stays at most 1. For example, A11R = 8 and Tb = 4 give
            // ratio -0.5, sn1 = 1/sqrt(1.25) and cs1 = -0.5*sn1.
            if (Operations<A>.GreaterThan(Operations<A>.Abs(A11R), Abs1))
            {
                A11S = Operations<A>.Negate(Operations<A>.Divide(Tb, A11R));
                sn1 = Operations<A>.Divide(ONE, Operations<A>.Sqrt(Operations<A>.Add(ONE, Operations<A>.Multiply(A11S, A11S))));
                cs1 = Operations<A>.Multiply(A11S, sn1);
            }
            else if (Operations<A>.EqualTo(Abs1, ZERO))
            {
                sn1 = ZERO;
                cs1 = ONE;
            }
            else
            {
                T2 = Operations<A>.Negate(Operations<A>.Divide(A11R, Tb));
                cs1 = Operations<A>.Divide(ONE, Operations<A>.Sqrt(Operations<A>.Add(ONE, Operations<A>.Multiply(T2, T2))));
                sn1 = Operations<A>.Multiply(T2, cs1);
            }

            // When rt1 and a-c have the same sign, the vector built above belongs to the other
            // eigenvalue. Rotating it by 90 degrees to (-sn1, cs1) gives the eigenvector for rt1.
            if (iT == i)
            {
                T2 = cs1;
                cs1 = Operations<A>.Negate(sn1);
                sn1 = T2;
            }
        }

        /// <summary>
        /// This applies the sequence of plane rotations (C[k], S[k]) to A from the left (on rows,
        /// with M - 1 rotations) or from the right (on columns, with N - 1 rotations). PIVOT
        /// selects the plane pairs: 'V' uses adjacent pairs (k, k+1), 'T' pairs each line with the
        /// first, and 'B' pairs each line with the last. DIRECT gives the order, 'F' forward or 'B'
        /// backward. Validation errors are reported with a positive argument position, not as a
        /// negated INFO.
        /// </summary>
        public static void Dlasr(MatrixOperationSide APPLY, char PIVOT, char DIRECT, int M, int N, Array1D<A> C, Array1D<A> S, Array2D<A> A)
        {
            A ONE = Operations<A>.One;
            A ZERO = Operations<A>.Zero;
            int INFO = 0;
            int I0;
            int J0;
            A TEMP;
            A CTEMP;
            A STEMP;

            int LDAX;
            LDAX = A.LeadingDimension;
            INFO = 0;

            switch (APPLY) {
                case MatrixOperationSide.Left:
                case MatrixOperationSide.Right:
                    if ((PIVOT != 'V') && (PIVOT != 'T') && (PIVOT != 'B')) {
                        INFO = 2;
                    }
                    else if ((DIRECT != 'F') && (DIRECT != 'B')) {
                        INFO = 3;
                    }
                    else if (M < 0) {
                        INFO = 4;
                    }
                    else if (N < 0) {
                        INFO = 5;
                    }
                    else if (LDAX < Math.Max(1, M)) {
                        INFO = 9;
                    }
                    break;
                default:
                    INFO = 1;
                    break;
            }
            if (INFO != 0) {
                ManagedLapack.ReportError("DLASR ", INFO);
                return;
            }

            // An empty matrix needs no work. The return also keeps the M-2 and N-2 loop bounds
            // from being used with zero sizes.
            if ((M == 0) || (N == 0)) {
                return;
            }
            if(APPLY == MatrixOperationSide.Left) {
                if(PIVOT == 'V') {
                    if(DIRECT == 'F') {
                        for(J0 = 0; J0 <= M-2; J0++) {
                            ArraySlice<A> Astar = A.Row(J0);
                            CTEMP = C[J0];
                            STEMP = S[J0];
                            // A rotation with c = 1 and s = 0 is the identity, so that whole row
                            // pass is skipped.
                            if(Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for(I0 = 0; I0 < N; I0++) {
                                    TEMP = A[J0+1, I0];
                                    // The old value of row J0+1 is saved in TEMP before it is
                                    // overwritten, because the update of row J0 needs it.
                                    A[J0 + 1, I0] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, TEMP), Operations<A>.Multiply(STEMP, Astar[I0]));
                                    Astar[I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, TEMP), Operations<A>.Multiply(CTEMP, Astar[I0]));
                                }
                            }
                        }
                        return;
                    }
                    else if(DIRECT == 'B') {
                        for(J0 = M-2; J0 >= 0; J0--) {
                            ArraySlice<A> Astar = A.Row(J0);
                            CTEMP = C[J0];
                            STEMP = S[J0];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < N; I0++) {
                                    TEMP = A[J0+1, I0];
                                    A[J0 + 1, I0] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, TEMP), Operations<A>.Multiply(STEMP, Astar[I0]));
                                    Astar[I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, TEMP), Operations<A>.Multiply(CTEMP, Astar[I0]));
                                }
                            }
                        }
                        return;
                    }
                }
                else if(PIVOT == 'T') {
                    if(DIRECT == 'F') {
                        // For pivot 'T', rotation k-1 combines row k with row 0. Row 0 accumulates
                        // every rotation, so the loop order ('F' or 'B') changes the result.
                        for(J0 = 1; J0 < M; J0++) {
                            ArraySlice<A> Astar = A.Row(J0);
                            CTEMP = C[J0-1];
                            STEMP = S[J0-1];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < N; I0++) {
                                    TEMP = Astar[I0];
                                    Astar[I0] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, TEMP), Operations<A>.Multiply(STEMP, A[0, I0]));
                                    A[0, I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, TEMP), Operations<A>.Multiply(CTEMP, A[0, I0]));
                                }
                            }
                        }
                    }
                    else if(DIRECT == 'B') {
                        for(J0 = M-1; J0 >= 1; J0--) {
                            ArraySlice<A> Astar = A.Row(J0);
                            CTEMP = C[J0-1];
                            STEMP = S[J0-1];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < N; I0++) {
                                    TEMP = Astar[I0];
                                    Astar[I0] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, TEMP), Operations<A>.Multiply(STEMP, A[0, I0]));
                                    A[0, I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, TEMP), Operations<A>.Multiply(CTEMP, A[0, I0]));
                                }
                            }
                        }
                    }
                }
                else if(PIVOT == 'B') {
                    if(DIRECT == 'F') {
                        // For pivot 'B', each rotation combines row J0 with the last row M-1. The
                        // last row accumulates the updates in loop order.
                        for(J0 = 0; J0 <= M-2; J0++) {
                            ArraySlice<A> Astar = A.Row(J0);
                            CTEMP = C[J0];
                            STEMP = S[J0];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < N; I0++) {
                                    TEMP = Astar[I0];
                                    Astar[I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, A[M-1, I0]), Operations<A>.Multiply(CTEMP, TEMP));
                                    A[M - 1, I0] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, A[M-1, I0]), Operations<A>.Multiply(STEMP, TEMP));
                                }
                            }
                        }
                    }
                    else if(DIRECT == 'B') {
                        for(J0 = M-2; J0 >= 0; J0--) {
                            ArraySlice<A> Astar = A.Row(J0);
                            CTEMP = C[J0];
                            STEMP = S[J0];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < N; I0++) {
                                    TEMP = Astar[I0];
                                    Astar[I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, A[M - 1, I0]), Operations<A>.Multiply(CTEMP, TEMP));
                                    A[M - 1, I0] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, A[M - 1, I0]), Operations<A>.Multiply(STEMP, TEMP));
                                }
                            }
                        }
                        return;
                    }
                }
            }
            else if(APPLY == MatrixOperationSide.Right) {
                if(PIVOT == 'V') {
                    if(DIRECT == 'F') {
                        // These column loops mirror the row cases above, with C and S of length N
                        // - 1 applied to column pairs.
                        for(J0 = 0; J0 <= N-2; J0++) {
                            Array1D<A> Astar = A.Column(J0);
                            CTEMP = C[J0];
                            STEMP = S[J0];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < M; I0++) {
                                    TEMP = A[I0, J0+1];
                                    A[I0, J0 + 1] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, TEMP), Operations<A>.Multiply(STEMP, Astar[I0]));
                                    Astar[I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, TEMP), Operations<A>.Multiply(CTEMP, Astar[I0]));
                                }
                            }
                        }
                        return;
                    }
                    else if(DIRECT == 'B') {
                        for(J0 = N-2; J0 >= 0; J0--) {
                            Array1D<A> Astar = A.Column(J0);
                            CTEMP = C[J0];
                            STEMP = S[J0];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < M; I0++) {
                                    TEMP = A[I0, J0 + 1];
                                    A[I0, J0 + 1] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, TEMP), Operations<A>.Multiply(STEMP, Astar[I0]));
                                    Astar[I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, TEMP), Operations<A>.Multiply(CTEMP, Astar[I0]));
                                }
                            }
                        }
                        return;
                    }
                }
                else if(PIVOT == 'T') {
                    if(DIRECT == 'F') {
                        for(J0 = 1; J0 < N; J0++) {
                            Array1D<A> Astar = A.Column(J0);
                            CTEMP = C[J0-1];
                            STEMP = S[J0-1];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < M; I0++) {
                                    TEMP = Astar[I0];
                                    Astar[I0] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, TEMP), Operations<A>.Multiply(STEMP, A[I0, 0]));
                                    A[I0, 0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, TEMP), Operations<A>.Multiply(CTEMP, A[I0, 0]));
                                }
                            }
                        }
                        return;
                    }
                    else if(DIRECT == 'B') {
                        for(J0 = N-1; J0 >= 1; J0--) {
                            Array1D<A> Astar = A.Column(J0);
                            CTEMP = C[J0-1];
                            STEMP = S[J0-1];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < M; I0++) {
                                    TEMP = Astar[I0];
                                    Astar[I0] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, TEMP), Operations<A>.Multiply(STEMP, A[I0, 0]));
                                    A[I0, 0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, TEMP), Operations<A>.Multiply(CTEMP, A[I0, 0]));
                                }
                            }
                        }
                        return;
                    }
                }
                else if(PIVOT == 'B') {
                    if(DIRECT == 'F') {
                        for(J0 = 0; J0 <= N-2; J0++) {
                            Array1D<A> Astar = A.Column(J0);
                            CTEMP = C[J0];
                            STEMP = S[J0];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < M; I0++) {
                                    TEMP = Astar[I0];
                                    Astar[I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, A[I0, N-1]), Operations<A>.Multiply(CTEMP, TEMP));
                                    A[I0, N - 1] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, A[I0, N-1]), Operations<A>.Multiply(STEMP, TEMP));
                                }
                            }
                        }
                        return;
                    }
                    else if(DIRECT == 'B') {
                        for(J0 = N-2; J0 >= 0; J0--) {
                            Array1D<A> Astar = A.Column(J0);
                            CTEMP = C[J0];
                            STEMP = S[J0];
                            if (Operations<A>.NotEqualTo(CTEMP, ONE) || Operations<A>.NotEqualTo(STEMP, ZERO)) {
                                for (I0 = 0; I0 < M; I0++) {
                                    TEMP = Astar[I0];
                                    Astar[I0] = Operations<A>.Add(Operations<A>.Multiply(STEMP, A[I0, N - 1]), Operations<A>.Multiply(CTEMP, TEMP));
                                    A[I0, N - 1] = Operations<A>.Subtract(Operations<A>.Multiply(CTEMP, A[I0, N - 1]), Operations<A>.Multiply(STEMP, TEMP));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
