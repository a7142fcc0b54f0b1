/*
 * Provides generic-precision dense and bidiagonal linear-algebra routines over the numeric type A,
 * with all arithmetic going through Operations<A>: a divide-and-conquer singular value
 * decomposition of a bidiagonal matrix, LU factorization with partial pivoting in recursive and
 * blocked forms, and routines that solve systems, estimate the reciprocal condition number and
 * form the inverse from that factorization. Dgetrf factors panels with Dgetrf2 and leaves L (unit
 * diagonal, not stored) and U in the input array and 1-based row pivots in ipiv. Dgetrs, Dgecon
 * and Dgetri then take that factored array and pivot vector as input, so they must be called only
 * after a successful Dgetrf. Every routine validates its arguments first, sets info to the negated
 * position of the first bad one, reports the positive value through ReportError and returns
 * without touching the data.
 */
namespace Extreme
{
    using Extreme.Collections;
    using Extreme.Mathematics;
    using Extreme.Mathematics.LinearAlgebra;
    using Extreme.Mathematics.LinearAlgebra.Implementation;
    using System;

    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Computes the singular values of an n-by-n bidiagonal matrix with diagonal d and
        /// off-diagonal e, overwriting d with them sorted in decreasing order. compq selects 'N'
        /// for values only, 'I' for explicit singular vectors in u and vt, or 'P' for a compact
        /// form spread over q and iq; e is used as scratch. A positive info from a subproblem
        /// solver makes the routine return early.
        /// </summary>
        public static void Dbdsdc(Extreme.Mathematics.MatrixTriangle uplo, char compq, int n, Extreme.Collections.Array1D<A> d, Extreme.Collections.Array1D<A> e, Extreme.Collections.Array2D<A> u, Extreme.Collections.Array2D<A> vt, Extreme.Collections.Array1D<A> q, Extreme.Collections.Array1D<int> iq, Extreme.Collections.Array1D<A> work, Extreme.Collections.Array1D<int> iwork, out int info)
        {
            info = 0;
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> lapack = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;
            A zero = Extreme.Mathematics.Operations<A>.Zero;
            A one = Extreme.Mathematics.Operations<A>.One;
            A two = Extreme.Mathematics.Operations<A>.FromInt32(2);
            // These integers are 1-based column offsets into the q and iq workspaces, used only by
            // the compact 'P' layout.
            int difl = 0;
            int difr = 0;
            int givcol = 0;
            int givnum = 0;
            int givptr = 0;
            int i = 0;
            int ic = 0;
            int icompq = 0;
            int ierr = 0;
            int ii = 0;
            int isIndex = 0;
            int iu = 0;
            int iuplo = 0;
            int ivt = 0;
            int j = 0;
            int kIndex = 0;
            int kk = 0;
            int mlvl = 0;
            int nm1 = 0;
            int nsize = 0;
            int perm = 0;
            int poles = 0;
            int qstart = 0;
            int smlsiz = 0;
            int smlszp = 0;
            int sqre = 0;
            int start = 0;
            int wstart = 0;
            int zIndex = 0;
            A cs = Extreme.Mathematics.Operations<A>.Zero;
            A eps = Extreme.Mathematics.Operations<A>.Zero;
            A orgnrm = Extreme.Mathematics.Operations<A>.Zero;
            A largest = Extreme.Mathematics.Operations<A>.Zero;
            A r = Extreme.Mathematics.Operations<A>.Zero;
            A sn = Extreme.Mathematics.Operations<A>.Zero;
            int ldu = u.LeadingDimension;
            int ldvt = vt.LeadingDimension;
            info = 0;
            // Maps the triangle to 1 for upper and 2 for lower; any other value stays 0 and is
            // rejected below with info = -1.
            iuplo = 0;
            if (uplo == Extreme.Mathematics.MatrixTriangle.Upper)
            {
                iuplo = 1;
            }
            if (uplo == Extreme.Mathematics.MatrixTriangle.Lower)
            {
                iuplo = 2;
            }

            // Maps compq to icompq 0, 1 or 2; any other character becomes -1 and produces info =
            // -2.
            if (compq == 'N')
            {
                icompq = 0;
            }
            else
            {
                if (compq == 'P')
                {
                    icompq = 1;
                }
                else
                {
                    if (compq == 'I')
                    {
                        icompq = 2;
                    }
                    else
                    {
                        icompq = -1;
                    }
                }
            }
            if (iuplo == 0)
            {
                info = -1;
            }
            else
            {
                if (icompq < 0)
                {
                    info = -2;
                }
                else
                {
                    if (n < 0)
                    {
                        info = -3;
                    }
                    else
                    {
                        // u and vt only need n rows when explicit vectors are requested; in the
                        // other modes a leading dimension of 1 is accepted.
                        if (ldu < 1 || icompq == 2 && ldu < n)
                        {
                            info = -7;
                        }
                        else
                        {
                            if (ldvt < 1 || icompq == 2 && ldvt < n)
                            {
                                info = -9;
                            }
                        }
                    }
                }
            }
            // info holds the negated position of the offending argument; for example n = -5 gives
            // info = -3, reported as 3.
            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("DBDSDC", -info);
                return;
            }

            if (n == 0)
            {
                return;
            }
            // smlsiz is the largest subproblem solved directly. It decides between the direct and
            // divide-and-conquer paths and also serves as a column count in the compact layout.
            smlsiz = ManagedLapack<A>.Ilaenv(9, "DBDSDC", " ", 0, 0, 0, 0);
            if (n == 1)
            {
                // With one entry the singular value is |d[0]| and its sign is moved into the left
                // vector. For example, d[0] = -3 gives u = -1, vt = 1 and d = 3.
                if (icompq == 1)
                {
                    q[0] = Extreme.Mathematics.LinearAlgebra.Implementation.Fortran.Sign<A>(one, d[0]);
                    q[smlsiz * n] = one;
                }
                else
                {
                    if (icompq == 2)
                    {
                        u[0, 0] = Extreme.Mathematics.LinearAlgebra.Implementation.Fortran.Sign<A>(one, d[0]);
                        vt[0, 0] = one;
                    }
                }
                d[0] = Extreme.Mathematics.Operations<A>.Abs(d[0]);
                return;
            }

            // wstart is where scratch space in work begins, and qstart is the first q column
            // (1-based) of the compact layout after the saved copies of d, e and any rotations.
            nm1 = n - 1;
            wstart = 0;
            qstart = 3;
            if (icompq == 1)
            {
                // In compact mode the original d and e are kept in the first two n-long columns of
                // q.
                lapack.Copy(n, d, q.From(0));
                lapack.Copy(n - 1, e, q.From(n));
            }
            // A lower bidiagonal matrix is turned into an upper one by plane rotations on rows i
            // and i+1. Each rotation folds e[i] into d[i] and pushes a new superdiagonal entry
            // sn*d[i+1]. The rotations are saved, and work's first 2n-2 entries are reserved so
            // later scratch use cannot overwrite them.
            if (iuplo == 2)
            {
                qstart = 5;
                wstart = 2 * n - 2;
                i = 0;
                for (; i <= n - 2; i++)
                {
                    ManagedLapack<A>.Dlartg(d[i], e[i], out cs, out sn, out r);
                    d[i] = r;
                    e[i] = Extreme.Mathematics.Operations<A>.Multiply(sn, d[i + 1]);
                    d[i + 1] = Extreme.Mathematics.Operations<A>.Multiply(cs, d[i + 1]);
                    if (icompq == 1)
                    {
                        // Compact mode stores cosines and sines in the third and fourth n-long
                        // columns of q, which is why qstart moves to 5.
                        q[i + 2 * n] = cs;
                        q[i + 3 * n] = sn;
                    }
                    else
                    {
                        if (icompq == 2)
                        {
                            // Explicit mode keeps cosines in work[0..n-2] and negated sines from
                            // work[nm1], to be applied to u by Dlasr at the very end.
                            work[i] = cs;
                            work[nm1 + i] = Extreme.Mathematics.Operations<A>.Negate(sn);
                        }
                    }
                }
            }
            if (icompq == 0)
            {
                // Values only: Dlasdq runs with zero vector columns and rows, so u and vt are
                // passed only to fill parameter slots.
                ManagedLapack<A>.Dlasdq(Extreme.Mathematics.MatrixTriangle.Upper, 0, n, 0, 0, 0, d, e, vt, u, u, work.From(0), out info);
            }
            else
            {
                // Small problems skip divide and conquer. Dlasdq is started from identity matrices
                // so it accumulates the singular vectors directly.
                if (n <= smlsiz)
                {
                    if (icompq == 2)
                    {
                        ManagedLapack<A>.Dlaset(Extreme.Mathematics.MatrixTriangle.UpperAndLower, n, n, zero, one, u);
                        ManagedLapack<A>.Dlaset(Extreme.Mathematics.MatrixTriangle.UpperAndLower, n, n, zero, one, vt);
                        ManagedLapack<A>.Dlasdq(Extreme.Mathematics.MatrixTriangle.Upper, 0, n, n, n, 0, d, e, vt, u, u, work.From(wstart), out info);
                    }
                    else
                    {
                        if (icompq == 1)
                        {
                            iu = 1;
                            ivt = iu + n;
                            // The identity blocks for the left and right vectors are placed inside
                            // q as 2-D views with leading dimension n, starting after the first
                            // qstart-1 columns.
                            ManagedLapack<A>.Dlaset(Extreme.Mathematics.MatrixTriangle.UpperAndLower, n, n, zero, one, q.AsArray2DFrom(iu + (qstart - 1) * n - 1, n));
                            ManagedLapack<A>.Dlaset(Extreme.Mathematics.MatrixTriangle.UpperAndLower, n, n, zero, one, q.AsArray2DFrom(ivt + (qstart - 1) * n - 1, n));
                            ManagedLapack<A>.Dlasdq(Extreme.Mathematics.MatrixTriangle.Upper, 0, n, n, n, 0, d, e, q.AsArray2DFrom(ivt + (qstart - 1) * n - 1, n), q.AsArray2DFrom(iu + (qstart - 1) * n - 1, n), q.AsArray2DFrom(iu + (qstart - 1) * n - 1, n), work.From(wstart), out info);
                        }
                    }
                }
                else
                {
                    if (icompq == 2)
                    {
                        ManagedLapack<A>.Dlaset(Extreme.Mathematics.MatrixTriangle.UpperAndLower, n, n, zero, one, u);
                        ManagedLapack<A>.Dlaset(Extreme.Mathematics.MatrixTriangle.UpperAndLower, n, n, zero, one, vt);
                    }
                    // The matrix is scaled so that its largest absolute entry is 1 and restored
                    // after the solve. An all-zero matrix returns at once with d already zero and,
                    // in explicit mode, u and vt set to identity.
                    orgnrm = ManagedLapack<A>.Dlanst(Extreme.Mathematics.MatrixNorm.Max, n, d, e);
                    if (Extreme.Mathematics.Operations<A>.EqualTo(orgnrm, zero))
                    {
                        return;
                    }
                    ManagedLapack<A>.Dlascl('G', 0, 0, orgnrm, one, n, 1, d.AsArray2DFrom(0, n), out ierr);
                    ManagedLapack<A>.Dlascl('G', 0, 0, orgnrm, one, nm1, 1, e.AsArray2DFrom(0, nm1), out ierr);
                    // Entries whose magnitude is below 0.9 times machine epsilon are treated as
                    // negligible after scaling.
                    eps = Extreme.Mathematics.Operations<A>.Multiply(Extreme.Mathematics.Operations<A>.FromDouble(0.9), ManagedLapack<A>.Dlamch("Epsilon"));
                    // mlvl is the number of levels in the subdivision tree, about
                    // log2(n/(smlsiz+1)) plus one. For example, n = 104 with smlsiz = 25 gives
                    // log2(4) + 1 = 3.
                    mlvl = Extreme.Mathematics.Operations<A>.ToInt32(Extreme.Mathematics.Operations<A>.Divide(Extreme.Mathematics.Operations<A>.Log(Extreme.Mathematics.Operations<A>.Divide(Extreme.Mathematics.Operations<A>.FromInt32(n), Extreme.Mathematics.Operations<A>.FromInt32(smlsiz + 1))), Extreme.Mathematics.Operations<A>.Log(two))) + 1;
                    smlszp = smlsiz + 1;
                    if (icompq == 1)
                    {
                        // These assign each compact-form array its own column range. Floating
                        // arrays go in q at columns (offset + qstart - 2); integer arrays go in iq
                        // at column offset, and each range is n long per column.
                        iu = 1;
                        ivt = smlsiz + 1;
                        difl = ivt + smlszp;
                        difr = difl + mlvl;
                        zIndex = difr + mlvl * 2;
                        ic = zIndex + mlvl;
                        isIndex = ic + 1;
                        poles = isIndex + 1;
                        givnum = poles + 2 * mlvl;
                        kIndex = 1;
                        givptr = 2;
                        perm = 3;
                        givcol = perm + mlvl;
                    }
                    i = 0;
                    for (; i < n; i++)
                    {
                        // Tiny diagonal entries are raised to magnitude eps, keeping their sign,
                        // so the subproblem solvers never see an exact or near zero on the
                        // diagonal.
                        if (Extreme.Mathematics.Operations<A>.LessThan(Extreme.Mathematics.Operations<A>.Abs(d[i]), eps))
                        {
                            d[i] = Extreme.Mathematics.LinearAlgebra.Implementation.Fortran.Sign<A>(eps, d[i]);
                        }
                    }
                    start = 0;
                    sqre = 0;
                    i = 0;
                    // Splits the matrix into independent blocks wherever |e[i]| is negligible,
                    // solving each block as it is closed off. The last index is forced to close
                    // the final block.
                    for (; i < nm1; i++)
                    {
                        if (Extreme.Mathematics.Operations<A>.LessThan(Extreme.Mathematics.Operations<A>.Abs(e[i]), eps) || i + 1 == nm1)
                        {
                            // Before the last index, the block ends at row i. For example, with n
                            // = 6 and only e[2] negligible, the first block is rows 0..2 (nsize 3)
                            // and the next starts at 3.
                            if (i + 1 < nm1)
                            {
                                nsize = i - start + 1;
                            }
                            else
                            {
                                // At the last index, a significant e[n-2] keeps the final row in
                                // the current block. Otherwise the last diagonal entry forms its
                                // own 1-by-1 block, handled inline as in the n == 1 case.
                                if (Extreme.Mathematics.Operations<A>.GreaterThanOrEqual(Extreme.Mathematics.Operations<A>.Abs(e[i]), eps))
                                {
                                    nsize = n - start;
                                }
                                else
                                {
                                    nsize = i - start + 1;
                                    if (icompq == 2)
                                    {
                                        u[n - 1, n - 1] = Extreme.Mathematics.LinearAlgebra.Implementation.Fortran.Sign<A>(one, d[n - 1]);
                                        vt[n - 1, n - 1] = one;
                                    }
                                    else
                                    {
                                        if (icompq == 1)
                                        {
                                            q[n + (qstart - 1) * n - 1] = Extreme.Mathematics.LinearAlgebra.Implementation.Fortran.Sign<A>(one, d[n - 1]);
                                            q[n + (smlsiz + qstart - 1) * n - 1] = one;
                                        }
                                    }
                                    d[n - 1] = Extreme.Mathematics.Operations<A>.Abs(d[n - 1]);
                                }
                            }
                            if (icompq == 2)
                            {
                                // Explicit vectors are computed in place on the block's diagonal
                                // sub-views of u and vt.
                                ManagedLapack<A>.Dlasd0(nsize, sqre, d.From(start), e.From(start), u.From(start, start), vt.From(start, start), smlsiz, iwork, work.From(wstart), out info);
                            }
                            else
                            {
                                // Compact mode writes the block's tree data into its column ranges
                                // of q and iq, offset by start rows.
                                ManagedLapack<A>.Dlasda(icompq, smlsiz, nsize, sqre, d.From(start), e.From(start), q.AsArray2DFrom(start + (iu + qstart - 2) * n, n), q.AsArray2DFrom(start + (ivt + qstart - 2) * n, n), iq.From(start + kIndex * n), q.AsArray2DFrom(start + (difl + qstart - 2) * n, n), q.AsArray2DFrom(start + (difr + qstart - 2) * n, n), q.AsArray2DFrom(start + (zIndex + qstart - 2) * n, n), q.AsArray2DFrom(start + (poles + qstart - 2) * n, n), iq.From(start + givptr * n), iq.AsArray2DFrom(start + givcol * n, n), n, iq.AsArray2DFrom(start + perm * n, n), q.AsArray2DFrom(start + (givnum + qstart - 2) * n, n), q.From(start + (ic + qstart - 2) * n), q.From(start + (isIndex + qstart - 2) * n), work.From(wstart), iwork, out info);
                            }
                            // A failure leaves d still scaled and unsorted.
                            if (info != 0)
                            {
                                return;
                            }
                            start = i + 1;
                        }
                    }
                    // Undoes the earlier scaling by orgnrm.
                    ManagedLapack<A>.Dlascl('G', 0, 0, one, orgnrm, n, 1, d.AsArray2DFrom(0, n), out ierr);
                }
            }
            // Selection sort into decreasing order: each pass moves the largest remaining value to
            // position i. In explicit mode the matching column of u and row of vt are swapped to
            // keep vector pairs aligned. In compact mode the 1-based source index goes into iq;
            // for example, d = [1,3,2] gives d = [3,2,1] with iq[0] = 2 and iq[1] = 3.
            ii = 2;
            for (; ii <= n; ii++)
            {
                i = ii - 2;
                kk = i;
                largest = d[i];
                j = ii - 1;
                for (; j < n; j++)
                {
                    if (Extreme.Mathematics.Operations<A>.GreaterThan(d[j], largest))
                    {
                        kk = j;
                        largest = d[j];
                    }
                }
                if (kk != i)
                {
                    d[kk] = d[i];
                    d[i] = largest;
                    if (icompq == 1)
                    {
                        iq[i] = kk + 1;
                    }
                    else
                    {
                        if (icompq == 2)
                        {
                            lapack.Swap(n, u.Column(i), u.Column(kk));
                            lapack.Swap(n, vt.Row(i), vt.Row(kk));
                        }
                    }
                }
                else
                {
                    if (icompq == 1)
                    {
                        iq[i] = i + 1;
                    }
                }
            }
            // The last iq slot records whether the input was upper (1) or lower (0).
            if (icompq == 1)
            {
                if (iuplo == 1)
                {
                    iq[n - 1] = 1;
                }
                else
                {
                    iq[n - 1] = 0;
                }
            }
            // Applies the saved lower-to-upper rotations to the rows of u. Because they act from
            // the left, they do not disturb the column swaps made by the sort.
            if (iuplo == 2 && icompq == 2)
            {
                ManagedLapack<A>.Dlasr(Extreme.Mathematics.MatrixOperationSide.Left, 'V', 'B', n, n, work.From(0), work.From(n - 1), u);
            }
        }

        /// <summary>
        /// Estimates the reciprocal condition number of a matrix from its LU factors in a, given
        /// anorm, the one-norm or infinity-norm of the original matrix. The result is 1/(anorm *
        /// estimated norm of the inverse). work must hold 4n entries: the vector being multiplied,
        /// estimator scratch, and two column-norm buffers.
        /// </summary>
        public static void Dgecon(Extreme.Mathematics.MatrixNorm norm, int n, Extreme.Collections.Array2D<A> a, A anorm, out A rcond, Extreme.Collections.Array1D<A> work, Extreme.Collections.Array1D<int> iwork, out int info)
        {
            rcond = Extreme.Mathematics.Operations<A>.Zero;
            info = 0;
            A one = Extreme.Mathematics.Operations<A>.One;
            A zero = Extreme.Mathematics.Operations<A>.Zero;
            bool onenrm = false;
            Extreme.Mathematics.MatrixNorm normin = Extreme.Mathematics.MatrixNorm.One;
            int ix = 0;
            int kase = 0;
            int kase1 = 0;
            A ainvnm = Extreme.Mathematics.Operations<A>.Zero;
            A scale = Extreme.Mathematics.Operations<A>.Zero;
            A sl = Extreme.Mathematics.Operations<A>.Zero;
            A smlnum = Extreme.Mathematics.Operations<A>.Zero;
            A su = Extreme.Mathematics.Operations<A>.Zero;
            // isave carries the estimator's internal state between the reverse-communication calls
            // below.
            Extreme.Collections.Array1D<int> isave = new Extreme.Collections.Array1D<int>(3);
            int lda = a.LeadingDimension;
            info = 0;
            onenrm = norm == Extreme.Mathematics.MatrixNorm.One;
            if (!onenrm && norm != Extreme.Mathematics.MatrixNorm.Infinity)
            {
                info = -1;
            }
            else
            {
                if (n < 0)
                {
                    info = -2;
                }
                else
                {
                    if (lda < System.Math.Max(1, n))
                    {
                        info = -4;
                    }
                    else
                    {
                        // A negative norm is rejected, but a zero norm is allowed and yields rcond
                        // = 0 further down.
                        if (Extreme.Mathematics.Operations<A>.LessThan(anorm, zero))
                        {
                            info = -5;
                        }
                    }
                }
            }
            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("DGECON", -info);
                return;
            }

            rcond = zero;

            // An empty matrix is taken as perfectly conditioned.
            if (n == 0)
            {
                rcond = one;
                return;
            }

            if (Extreme.Mathematics.Operations<A>.EqualTo(anorm, zero))
            {
                return;
            }

            smlnum = ManagedLapack<A>.Dlamch("Safe minimum");
            ainvnm = zero;
            normin = Extreme.Mathematics.MatrixNorm.One;
            // kase1 is the estimator request that means multiply by the inverse itself; the other
            // request means multiply by its transpose. Which is which depends on the chosen norm.
            if (onenrm)
            {
                kase1 = 1;
            }
            else
            {
                kase1 = 2;
            }
            kase = 0;
            while (true)
            {
                // Reverse communication: Dlacn2 updates ainvnm and sets kase to ask for a product
                // with work[0..n-1], or to 0 when the estimate is final.
                ManagedLapack<A>.Dlacn2(n, work.From(n), work, iwork, ref ainvnm, ref kase, isave);
                if (kase == 0)
                {
                    break;
                }

                if (kase == kase1)
                {
                    // Applies inv(A) = inv(U)*inv(L) by solving with the unit lower factor, then
                    // the upper factor. Each solve returns a scale factor that prevents overflow.
                    ManagedLapack<A>.Dlatrs(Extreme.Mathematics.MatrixTriangle.Lower, Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.MatrixDiagonal.Unit, normin, n, a, work, out sl, work.From(2 * n), out info);
                    ManagedLapack<A>.Dlatrs(Extreme.Mathematics.MatrixTriangle.Upper, Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.MatrixDiagonal.NonUnit, normin, n, a, work, out su, work.From(3 * n), out info);
                }
                else
                {
                    // Applies inv(A) transposed by solving with U transposed first, then L
                    // transposed, which reverses the factor order.
                    ManagedLapack<A>.Dlatrs(Extreme.Mathematics.MatrixTriangle.Upper, Extreme.Mathematics.TransposeOperation.Transpose, Extreme.Mathematics.MatrixDiagonal.NonUnit, normin, n, a, work, out su, work.From(3 * n), out info);
                    ManagedLapack<A>.Dlatrs(Extreme.Mathematics.MatrixTriangle.Lower, Extreme.Mathematics.TransposeOperation.Transpose, Extreme.Mathematics.MatrixDiagonal.Unit, normin, n, a, work, out sl, work.From(2 * n), out info);
                }
                scale = Extreme.Mathematics.Operations<A>.Multiply(sl, su);
                normin = Extreme.Mathematics.MatrixNorm.One;
                // If the solves had to scale, the vector is divided by the scale. When that
                // division would overflow, or the scale is zero, the matrix is numerically
                // singular and rcond is left at 0.
                if (Extreme.Mathematics.Operations<A>.NotEqualTo(scale, one))
                {
                    ix = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra.AbsoluteMaxIndex(n, work);

                    if (Extreme.Mathematics.Operations<A>.LessThan(scale, Extreme.Mathematics.Operations<A>.Multiply(Extreme.Mathematics.Operations<A>.Abs(work[ix]), smlnum)) || Extreme.Mathematics.Operations<A>.EqualTo(scale, zero))
                    {
                        return;
                    }
                    ManagedLapack<A>.Drscl(n, scale, work);
                }
            }
            // For example, anorm = 10 and ainvnm = 5 give rcond = (1/5)/10 = 0.02.
            if (Extreme.Mathematics.Operations<A>.NotEqualTo(ainvnm, zero))
            {
                rcond = Extreme.Mathematics.Operations<A>.Divide(Extreme.Mathematics.Operations<A>.Divide(one, ainvnm), anorm);
            }
        }

        /// <summary>
        /// Factors an m-by-n matrix in place as P*L*U by splitting the columns in half recursively.
        /// ipiv receives 1-based row interchanges. info is set to the 1-based index of the first
        /// exactly zero pivot, but the factorization still completes.
        /// </summary>
        public static void Dgetrf2(int m, int n, Extreme.Collections.Array2D<A> a, Extreme.Collections.Array1D<int> ipiv, out int info)
        {
            info = 0;
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> lapack = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;
            A one = Extreme.Mathematics.Operations<A>.One;
            A zero = Extreme.Mathematics.Operations<A>.Zero;
            A sfmin = Extreme.Mathematics.Operations<A>.Zero;
            A temp = Extreme.Mathematics.Operations<A>.Zero;
            int i = 0;
            int iinfo = 0;
            int n1 = 0;
            int n2 = 0;
            int lda = a.LeadingDimension;
            info = 0;
            if (m < 0)
            {
                info = -1;
            }
            else
            {
                if (n < 0)
                {
                    info = -2;
                }
                else
                {
                    if (lda < System.Math.Max(1, m))
                    {
                        info = -4;
                    }
                }
            }
            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("DGETRF2", -info);
                return;
            }

            if (m == 0 || n == 0)
            {
                return;
            }

            // A single row needs no elimination: the pivot is the row itself, and a zero leading
            // entry only flags singularity.
            if (m == 1)
            {
                ipiv[0] = 1;
                if (Extreme.Mathematics.Operations<A>.EqualTo(a[0, 0], zero))
                {
                    info = 1;
                    return;
                }
            }
            else
            {
                // A single column: the largest-magnitude entry is swapped into row 0 and the rest
                // of the column is divided by it. Multiplying by the reciprocal is used only when
                // the pivot is at least the safe minimum, because below that 1/pivot could
                // overflow.
                if (n == 1)
                {
                    sfmin = ManagedLapack<A>.Dlamch('S');
                    i = lapack.AbsoluteMaxIndex(m, a.Column(0));
                    ipiv[0] = i + 1;
                    if (Extreme.Mathematics.Operations<A>.NotEqualTo(a[i, 0], zero))
                    {
                        if (i + 1 != 1)
                        {
                            temp = a[0, 0];
                            a[0, 0] = a[i, 0];
                            a[i, 0] = temp;
                        }
                        if (Extreme.Mathematics.Operations<A>.GreaterThanOrEqual(Extreme.Mathematics.Operations<A>.Abs(a[0, 0]), sfmin))
                        {
                            lapack.MultiplyInPlace(m - 1, Extreme.Mathematics.Operations<A>.Divide(one, a[0, 0]), a.ColumnFrom(1, 0));
                        }
                        else
                        {
                            for (int r = 1; r < m; r++)
                            {
                                a[r, 0] = Extreme.Mathematics.Operations<A>.Divide(a[r, 0], a[0, 0]);
                            }
                        }
                        return;
                    }
                    else
                    {
                        // A zero column is left unscaled and reported as a zero first pivot.
                        info = 1;
                        return;
                    }
                }
                // Here min(m,n) is at least 2, so the left half n1 has at least one column.
                n1 = System.Math.Min(m, n) / 2;
                n2 = n - n1;
                ManagedLapack<A>.Dgetrf2(m, n1, a, ipiv, out iinfo);
                if (info == 0 && iinfo > 0)
                {
                    info = iinfo;
                }
                // Replays the left half's row swaps on the right n2 columns so both halves refer
                // to the same row order.
                ManagedLapack<A>.Dlaswp(n2, a.From(0, n1), 1, n1, ipiv, 1);
                // Computes the U12 block as inv(L11)*A12, then updates the trailing block A22 by
                // subtracting A21*U12.
                lapack.TriangularSolveInPlace(Extreme.Mathematics.MatrixOperationSide.Left, Extreme.Mathematics.MatrixTriangle.Lower, Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.MatrixDiagonal.Unit, n1, n2, one, a, a.From(0, n1));
                lapack.MultiplyAndAddInPlace(Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.TransposeOperation.None, m - n1, n2, n1, Extreme.Mathematics.Operations<A>.Negate(one), a.From(n1, 0), a.From(0, n1), one, a.From(n1, n1));
                // The trailing factorization only sees rows from n1 on, so its pivots are relative
                // to that block.
                ManagedLapack<A>.Dgetrf2(m - n1, n2, a.From(n1, n1), ipiv.From(n1), out iinfo);
                if (info == 0 && iinfo > 0)
                {
                    // A zero pivot in the second half is reported at its global column, only if
                    // none was found earlier.
                    info = iinfo + n1;
                }
                // Shifts the second half's pivots to whole-matrix row numbers; a local pivot of 1
                // becomes n1 + 1.
                for (i = n1; i < System.Math.Min(m, n); i++)
                {
                    ipiv[i] += n1;
                }
                // Applies the second half's swaps to the already-factored left columns so that L
                // stays consistent with the final row order.
                ManagedLapack<A>.Dlaswp(n1, a.From(0, 0), n1 + 1, System.Math.Min(m, n), ipiv, 1);
            }
        }

        /// <summary>
        /// Blocked LU with partial pivoting. Panels of nb columns are factored with Dgetrf2, and
        /// each is followed by row-swap propagation, a triangular solve and a trailing update. The
        /// output is the same as Dgetrf2, including how info reports the first zero pivot.
        /// </summary>
        public static void Dgetrf(int m, int n, Extreme.Collections.Array2D<A> a, Extreme.Collections.Array1D<int> ipiv, out int info)
        {
            info = 0;
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> lapack = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;
            A one = Extreme.Mathematics.Operations<A>.One;
            int i = 0;
            int iinfo = 0;
            int j = 0;
            int jb = 0;
            int nb = 0;
            int lda = a.LeadingDimension;
            info = 0;
            if (m < 0)
            {
                info = -1;
            }
            else
            {
                if (n < 0)
                {
                    info = -2;
                }
                else
                {
                    if (lda < System.Math.Max(1, m))
                    {
                        info = -4;
                    }
                }
            }
            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("DGETRF", -info);
                return;
            }

            if (m == 0 || n == 0)
            {
                return;
            }

            nb = ManagedLapack<A>.Ilaenv(1, "DGETRF", " ", m, n, -1, -1);
            // When blocking gives no benefit (block size 1 or covering the whole matrix), the
            // recursive routine handles everything.
            if (nb <= 1 || nb >= System.Math.Min(m, n))
            {
                ManagedLapack<A>.Dgetrf2(m, n, a, ipiv, out info);
            }
            else
            {
                j = 0;
                // nb is at least 2 here, so the loop walks panel starts j = 0, nb, 2nb and so on.
                // For example, m = n = 10 and nb = 4 give panels at 0, 4 and 8 with widths 4, 4
                // and 2.
                while (nb > 0 ? j <= System.Math.Min(m, n) - 1 : j >= System.Math.Min(m, n) - 1)
                {
                    jb = System.Math.Min(System.Math.Min(m, n) - j, nb);
                    ManagedLapack<A>.Dgetrf2(m - j, jb, a.From(j, j), ipiv.From(j), out iinfo);
                    if (info == 0 && iinfo > 0)
                    {
                        info = iinfo + j;
                    }
                    // Panel pivots are relative to row j; adding j makes them whole-matrix 1-based
                    // row numbers.
                    for (i = j; i < System.Math.Min(m, j + jb); i++)
                    {
                        ipiv[i] = j + ipiv[i];
                    }
                    // Applies this panel's swaps to the columns left of the panel, which already
                    // hold L.
                    ManagedLapack<A>.Dlaswp(j, a, j + 1, j + jb, ipiv, 1);
                    if (j + jb < n)
                    {
                        // The columns right of the panel get the same swaps before the block row
                        // of U is solved and the trailing submatrix is updated.
                        ManagedLapack<A>.Dlaswp(n - j - jb, a.From(0, j + jb), j + 1, j + jb, ipiv, 1);
                        lapack.TriangularSolveInPlace(Extreme.Mathematics.MatrixOperationSide.Left, Extreme.Mathematics.MatrixTriangle.Lower, Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.MatrixDiagonal.Unit, jb, n - j - jb, one, a.From(j, j), a.From(j, j + jb));
                        if (j + jb < m)
                        {
                            lapack.MultiplyAndAddInPlace(Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.TransposeOperation.None, m - j - jb, n - j - jb, jb, Extreme.Mathematics.Operations<A>.Negate(one), a.From(j + jb, j), a.From(j, j + jb), one, a.From(j + jb, j + jb));
                        }
                    }
                    j += nb;
                }
            }
        }

        /// <summary>
        /// Solves A*X = B or its transposed form for nrhs right-hand sides, using the LU factors
        /// and pivots produced by Dgetrf. The solution overwrites b. ConjugateTranspose takes the
        /// same path as Transpose.
        /// </summary>
        public static void Dgetrs(Extreme.Mathematics.TransposeOperation trans, int n, int nrhs, Extreme.Collections.Array2D<A> a, Extreme.Collections.Array1D<int> ipiv, Extreme.Collections.Array2D<A> b, out int info)
        {
            info = 0;
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> lapack = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;
            A one = Extreme.Mathematics.Operations<A>.One;
            bool notran = false;
            int lda = a.LeadingDimension;
            int ldb = b.LeadingDimension;
            info = 0;
            notran = trans == Extreme.Mathematics.TransposeOperation.None;
            if (!notran && trans != Extreme.Mathematics.TransposeOperation.Transpose && trans != Extreme.Mathematics.TransposeOperation.ConjugateTranspose)
            {
                info = -1;
            }
            else
            {
                if (n < 0)
                {
                    info = -2;
                }
                else
                {
                    if (nrhs < 0)
                    {
                        info = -3;
                    }
                    else
                    {
                        if (lda < System.Math.Max(1, n))
                        {
                            info = -5;
                        }
                        else
                        {
                            if (ldb < System.Math.Max(1, n))
                            {
                                info = -8;
                            }
                        }
                    }
                }
            }
            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("DGETRS", -info);
                return;
            }

            if (n == 0 || nrhs == 0)
            {
                return;
            }

            if (notran)
            {
                // For A*X = B, the pivot row swaps are applied to B first, then the unit lower and
                // upper triangular solves.
                ManagedLapack<A>.Dlaswp(nrhs, b, 1, n, ipiv, 1);
                lapack.TriangularSolveInPlace(Extreme.Mathematics.MatrixOperationSide.Left, Extreme.Mathematics.MatrixTriangle.Lower, Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.MatrixDiagonal.Unit, n, nrhs, one, a, b);
                lapack.TriangularSolveInPlace(Extreme.Mathematics.MatrixOperationSide.Left, Extreme.Mathematics.MatrixTriangle.Upper, Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.MatrixDiagonal.NonUnit, n, nrhs, one, a, b);
            }
            else
            {
                // For the transposed system the order reverses: U transposed, then L transposed,
                // and finally the swaps are undone in reverse order (increment -1).
                lapack.TriangularSolveInPlace(Extreme.Mathematics.MatrixOperationSide.Left, Extreme.Mathematics.MatrixTriangle.Upper, Extreme.Mathematics.TransposeOperation.Transpose, Extreme.Mathematics.MatrixDiagonal.NonUnit, n, nrhs, one, a, b);
                lapack.TriangularSolveInPlace(Extreme.Mathematics.MatrixOperationSide.Left, Extreme.Mathematics.MatrixTriangle.Lower, Extreme.Mathematics.TransposeOperation.Transpose, Extreme.Mathematics.MatrixDiagonal.Unit, n, nrhs, one, a, b);
                ManagedLapack<A>.Dlaswp(nrhs, b, 1, n, ipiv, -1);
            }
        }

        /// <summary>
        /// Overwrites the LU factors in a with the inverse of the original matrix. It does this by
        /// inverting U and then solving inv(A)*L = inv(U) from the rightmost columns leftwards,
        /// before undoing the pivoting with column swaps. work[0] reports the optimal workspace
        /// n*nb on entry and the size actually used on exit.
        /// </summary>
        public static void Dgetri(int n, Extreme.Collections.Array2D<A> a, Extreme.Collections.Array1D<int> ipiv, Extreme.Collections.Array1D<A> work, int lwork, out int info)
        {
            info = 0;
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> lapack = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;
            A zero = Extreme.Mathematics.Operations<A>.Zero;
            A one = Extreme.Mathematics.Operations<A>.One;
            bool lquery = false;
            int i = 0;
            int iws = 0;
            int j = 0;
            int jb = 0;
            int jj = 0;
            int jp = 0;
            int ldwork = 0;
            int lwkopt = 0;
            int nb = 0;
            int nbmin = 0;
            int lda = a.LeadingDimension;
            info = 0;
            nb = ManagedLapack<A>.Ilaenv(1, "DGETRI", " ", n, -1, -1, -1);
            lwkopt = n * nb;
            // work[0] is written before any checks, so even a size query needs at least one
            // element of work.
            work[0] = Extreme.Mathematics.Operations<A>.FromInt32(lwkopt);
            // lwork = -1 is a size query: the arguments are validated and the routine returns with
            // only work[0] set.
            lquery = lwork == -1;
            if (n < 0)
            {
                info = -1;
            }
            else
            {
                if (lda < System.Math.Max(1, n))
                {
                    info = -3;
                }
                else
                {
                    if (lwork < System.Math.Max(1, n) && !lquery)
                    {
                        info = -6;
                    }
                }
            }
            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("DGETRI", -info);
                return;
            }

            if (lquery)
            {
                return;
            }

            if (n == 0)
            {
                return;
            }

            // A zero diagonal entry in U makes Dtrtri return a positive info, and the matrix is
            // left only partly inverted.
            ManagedLapack<A>.Dtrtri(Extreme.Mathematics.MatrixTriangle.Upper, Extreme.Mathematics.MatrixDiagonal.NonUnit, n, a, out info);
            if (info > 0)
            {
                return;
            }

            nbmin = 2;
            ldwork = n;
            // If work is too small for full blocks, the block width is cut to lwork/n. Blocking is
            // abandoned if that drops below nbmin.
            if (nb > 1 && nb < n)
            {
                iws = System.Math.Max(ldwork * nb, 1);
                if (lwork < iws)
                {
                    nb = lwork / ldwork;
                    nbmin = System.Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DGETRI", " ", n, -1, -1, -1));
                }
            }
            else
            {
                iws = n;
            }
            if (nb < nbmin || nb >= n)
            {
                // Unblocked path: for each column j from the right, the strictly lower part of L's
                // column is moved into work and zeroed in a. Column j then has the later columns,
                // weighted by that part, subtracted from it.
                for (j = n - 1; j >= 0; j--)
                {
                    Extreme.Collections.Array1D<A> column = a.Column(j);
                    for (i = j + 1; i < n; i++)
                    {
                        work[i] = column[i];
                        column[i] = zero;
                    }
                    if (j + 1 < n)
                    {
                        lapack.MultiplyAndAddInPlace(Extreme.Mathematics.TransposeOperation.None, n, n - j - 1, Extreme.Mathematics.Operations<A>.Negate(one), a.From(0, j + 1), work.From(j + 1), one, a.Column(j));
                    }
                }
            }
            else
            {
                // Starts at the last block boundary, (n-1)/nb*nb. For example, n = 10 and nb = 4
                // give blocks starting at 8 (width 2), 4 and 0.
                j = (n - 1) / nb * nb + 1 - 1;
                while (-nb > 0 ? j <= 0 : j >= 0)
                {
                    jb = System.Math.Min(nb, n - j);
                    for (jj = j; jj < j + jb; jj++)
                    {
                        Extreme.Collections.Array1D<A> column = a.Column(jj);
                        for (i = jj + 1; i < n; i++)
                        {
                            // The block's L columns are copied into work with leading dimension n
                            // and zeroed in a. They then act as the unit lower triangular factor
                            // in the update and in the right-side solve.
                            work[i + (jj - j) * ldwork] = column[i];
                            column[i] = zero;
                        }
                    }
                    if (j + jb < n)
                    {
                        lapack.MultiplyAndAddInPlace(Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.TransposeOperation.None, n, jb, n - j - jb, Extreme.Mathematics.Operations<A>.Negate(one), a.From(0, j + jb), work.AsArray2DFrom(j + jb, ldwork), one, a.From(0, j));
                    }
                    lapack.TriangularSolveInPlace(Extreme.Mathematics.MatrixOperationSide.Right, Extreme.Mathematics.MatrixTriangle.Lower, Extreme.Mathematics.TransposeOperation.None, Extreme.Mathematics.MatrixDiagonal.Unit, n, jb, one, work.AsArray2DFrom(j, ldwork), a.From(0, j));
                    j -= nb;
                }
            }
            // Undoes the row pivoting of the factorization as column swaps, in reverse pivot
            // order.
            for (j = n - 2; j >= 0; j--)
            {
                jp = ipiv[j] - 1;
                if (jp != j)
                {
                    lapack.Swap(n, a.Column(j), a.Column(jp));
                }
            }
            // Reports the workspace size actually needed for the chosen path.
            work[0] = Extreme.Mathematics.Operations<A>.FromInt32(iws);
        }
    }
}
