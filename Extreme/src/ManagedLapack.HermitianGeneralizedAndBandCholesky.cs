/*
 * Reduces a Hermitian-definite generalized eigenproblem to standard Hermitian form, solves it, and
 * factors banded Hermitian positive-definite matrices, using complex elements over the generic
 * real type A. Zhegvd drives the dense path: it factors B with Zpotrf and passes that factor to
 * Zhegst. Zhegst either calls Zhegs2 once or splits the matrix into blocks of Ilaenv's size and
 * calls Zhegs2 on each diagonal block; Zhegvd then hands the reduced A to Zheevd and maps the
 * eigenvectors back through the factor. Zpbtf2 computes a band Cholesky factor in place, and
 * Zpbcon uses such a factor to estimate the reciprocal 1-norm condition number. A bad argument
 * gives info equal to minus its position and is reported through ManagedLapack.ReportError.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    /// <summary>
    /// Provides pure managed implementations of LAPACK routines.
    /// </summary>
    /// <typeparam name="A">The data type of the operations.</typeparam>
    /// <remarks>
    /// <para>
    /// LAPACK (Linear Algebra Package) is a standard linear algebra
    /// software package, and is used by all modern linear algebra
    /// systems. Many commercial linear algebra systems also use
    /// LAPACK routines to perform basic linear algebra operations.
    /// </para>
    /// <para>
    /// The &lt;see cref="LinearAlgebraProvider"/&gt; class provides
    /// the best-performing native implementations available, but they
    /// may not be available on your system. The <see cref="ManagedLapack{A}"/> class
    /// provides an alternative (although usually slower) managed
    /// implementation of the routines that are used in the wrappers of
    /// the &lt;see cref="Matrix{T}"/&gt; and &lt;see cref="Vector{T}"/&gt;
    /// classes.
    /// </para>
    /// </remarks>
    internal partial class ManagedLapack<A>
    {
        //
        // HEGS2
        //
        public static void Zhegs2(int itype, MatrixTriangle uplo, int n, Array2D<Complex<A>> A, Array2D<Complex<A>> B, out int info)
        {
            // Unblocked reduction that overwrites A in place: itype 1 forms inv(U')·A·inv(U) or
            // inv(L)·A·inv(L'), and itype 2 and 3 form U·A·U' or L'·A·L. B must already hold the
            // Cholesky factor in the same triangle, as Zhegvd produces with Zpotrf. Only the real
            // parts of the diagonals of A and B are read, and B's diagonal must be nonzero because
            // it is used as a divisor.
            LinearAlgebraOperations<A> linearOps = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            A half = Operations<A>.FromDouble(0.5);
            Complex<A> c_none = Complex<A>.One;
            bool upper = false;
            int k = 0;
            A akk = Operations<A>.Zero;
            A bkk = Operations<A>.Zero;
            Complex<A> ct;
            int lda = A.LeadingDimension;
            int ldb = B.LeadingDimension;
            info = 0;
            // upper is set before validation so that the -2 check can reject any uplo other than
            // Upper or Lower.
            upper = uplo == MatrixTriangle.Upper;
            if (itype < 1 || itype > 3)
            {
                info = -1;
            }
            else if (!upper && uplo != MatrixTriangle.Lower)
            {
                info = -2;
            }
            else if (n < 0)
            {
                info = -3;
            }
            else if (lda < Math.Max(1, n))
            {
                info = -5;
            }
            else if (ldb < Math.Max(1, n))
            {
                info = -7;
            }
            // On an argument error, A is left unchanged. With n == 0 no check fails, and the loops
            // below simply do nothing.
            if (info != 0)
            {
                ManagedLapack.ReportError("ZHEGS2", -info);
                return;
            }
            // itype 1 sweeps forward, finishing row or column k and pushing its effect into the
            // trailing block. itype 2 and 3 build outward from the top-left, folding column or row
            // k into the already-processed leading block.
            if (itype == 1)
            {
                if (upper)
                {
                    // compute inv(U')*A*inv(U)
                    for (k = 0; k < n; k++)
                    {
                        // update the upper triangle of A(k:n,k:n)
                        akk = A[k, k].Re;
                        bkk = B[k, k].Re;
                        // compute s(k,k) = a(k,k)/u(k,k)^2
                        akk = Operations<A>.Divide(akk, Math<A>.Pow(bkk, 2));
                        // Example: akk = 8 and bkk = 2 give a new diagonal of 8/2² = 2, stored as
                        // a real number with zero imaginary part.
                        A[k, k] = new Complex<A>(akk);
                        // The last k has no trailing block, so all vector work is skipped there.
                        if (k + 1 < n)
                        {
                            // Dividing the row by bkk is the first part of applying inv(U') to row
                            // k.
                            linearOps.MultiplyInPlace(n - k - 1, Operations<A>.Divide(one, bkk), A.RowFrom(k, k + 1));
                            ct = new Complex<A>(Operations<A>.Negate(Operations<A>.Multiply(half, akk)));
                            // The vector routines treat row k as a column, so conjugating it makes
                            // them see column k of A and of U'. B's row is restored after the
                            // rank-2 update, and A's row after the triangular solve.
                            ManagedLapack<A>.Zlacgv(n - k - 1, A.RowFrom(k, k + 1));
                            ManagedLapack<A>.Zlacgv(n - k - 1, B.RowFrom(k, k + 1));
                            // Subtracting akk·b in two halves around the rank-2 update makes that
                            // update exact. With a' = a − (akk/2)·b, the sum a'·bᴴ + b·a'ᴴ equals
                            // a·bᴴ + b·aᴴ − akk·b·bᴴ, which is the full correction for the
                            // trailing block, so no separate rank-1 step is needed.
                            linearOps.MultiplyAndAddInPlace(n - k - 1, ct, B.RowFrom(k, k + 1), A.RowFrom(k, k + 1));
                            linearOps.HermitianRankUpdate(uplo, n - k - 1, Operations<Complex<A>>.Negate(c_none), A.RowFrom(k, k + 1), B.RowFrom(k, k + 1), A.From(k + 1, k + 1));
                            // Second half of the akk·b subtraction; after it the row holds a −
                            // akk·b.
                            linearOps.MultiplyAndAddInPlace(n - k - 1, ct, B.RowFrom(k, k + 1), A.RowFrom(k, k + 1));
                            ManagedLapack<A>.Zlacgv(n - k - 1, B.RowFrom(k, k + 1));
                            // Solving with the trailing part of U, conjugate-transposed, completes
                            // row k. It must come after the rank-2 update, which needs the
                            // unsolved vector.
                            linearOps.TriangularSolveInPlace(uplo, TransposeOperation.ConjugateTranspose, MatrixDiagonal.NonUnitDiagonal, n - k - 1, B.From(k + 1, k + 1), A.RowFrom(k, k + 1));
                            ManagedLapack<A>.Zlacgv(n - k - 1, A.RowFrom(k, k + 1));
                        }
                    }

                }
                else
                {
                    // compute inv(L)*A*inv(L')
                    for (k = 0; k < n; k++)
                    {
                        // Update the lower triangle of A(k:n,k:n)
                        akk = A[k, k].Re;
                        bkk = B[k, k].Re;
                        // compute s(k,k) = a(k,k)/l(k,k)^2
                        akk = Operations<A>.Divide(akk, Math<A>.Pow(bkk, 2));
                        A[k, k] = new Complex<A>(akk);
                        if (k + 1 < n)
                        {
                            // Same steps as the upper case, but here column k below the diagonal
                            // is already stored as a column, so no conjugation is needed.
                            linearOps.MultiplyInPlace(n - k - 1, Operations<A>.Divide(one, bkk), A.ColumnFrom(k + 1, k));
                            ct = new Complex<A>(Operations<A>.Negate(Operations<A>.Multiply(half, akk)));
                            linearOps.MultiplyAndAddInPlace(n - k - 1, ct, B.ColumnFrom(k + 1, k), A.ColumnFrom(k + 1, k));
                            linearOps.HermitianRankUpdate(uplo, n - k - 1, Operations<Complex<A>>.Negate(c_none), A.ColumnFrom(k + 1, k), B.ColumnFrom(k + 1, k), A.From(k + 1, k + 1));
                            linearOps.MultiplyAndAddInPlace(n - k - 1, ct, B.ColumnFrom(k + 1, k), A.ColumnFrom(k + 1, k));
                            // This solve must follow the rank-2 update, which uses the column
                            // before it is solved.
                            linearOps.TriangularSolveInPlace(uplo, TransposeOperation.None, MatrixDiagonal.NonUnitDiagonal, n - k - 1, B.From(k + 1, k + 1), A.ColumnFrom(k + 1, k));
                        }
                    }
                }
            }
            else
            {
                // itype 2 and 3 share one reduction; they differ only in how Zhegvd
                // back-transforms the eigenvectors.
                if (upper)
                {
                    // compute U*A*U'
                    for (k = 0; k < n; k++)
                    {
                        // update the upper triangle of A(1:k,1:k)
                        akk = A[k, k].Re;
                        bkk = B[k, k].Re;
                        // compute a(1:k-1,k) = U(1:k-1,1:k-1)*a(1:k-1,k)
                        linearOps.TriangularMultiplyInPlace(uplo, TransposeOperation.None,
                            MatrixDiagonal.NonUnitDiagonal, k, B, A.Column(k));
                        ct = new Complex<A>(Operations<A>.Multiply(half, akk));
                        // update a(1:k-1,1:k-1)
                        linearOps.MultiplyAndAddInPlace(k, ct, B.Column(k), A.Column(k));
                        // Rank-2 update of the leading k×k block, which earlier steps have already
                        // reduced; A is passed whole, but the dimension k limits the update to
                        // that block.
                        linearOps.HermitianRankUpdate(uplo, k, c_none, A.Column(k), B.Column(k), A);
                        linearOps.MultiplyAndAddInPlace(k, ct, B.Column(k), A.Column(k));
                        // Scaling by bkk comes last, so the block update above uses the unscaled
                        // column.
                        linearOps.MultiplyInPlace(k, bkk, A.Column(k));
                        // Example: akk = 2 and bkk = 3 give a new diagonal of 2·3² = 18.
                        A[k, k] = new Complex<A>(Operations<A>.Multiply(akk, Math<A>.Pow(bkk, 2)));
                    }
                }
                else
                {
                    // compute L'*A*L
                    for (k = 0; k < n; k++)
                    {
                        // update the lower triangle of A(1:k,1:k)
                        akk = A[k, k].Re;
                        bkk = B[k, k].Re;
                        // compute a(k,1:k-1) = a(k,1:k-1)*L(1:k-1,1:k-1)
                        ManagedLapack<A>.Zlacgv(k, A.Row(k));
                        linearOps.TriangularMultiplyInPlace(uplo, TransposeOperation.ConjugateTranspose, MatrixDiagonal.NonUnitDiagonal, k, B, A.Row(k));
                        ct = new Complex<A>(Operations<A>.Multiply(half, akk));
                        ManagedLapack<A>.Zlacgv(k, B.Row(k));
                        linearOps.MultiplyAndAddInPlace(k, ct, B.Row(k), A.Row(k));
                        linearOps.HermitianRankUpdate(uplo, k, c_none, A.Row(k), B.Row(k), A);
                        linearOps.MultiplyAndAddInPlace(k, ct, B.Row(k), A.Row(k));
                        ManagedLapack<A>.Zlacgv(k, B.Row(k));
                        linearOps.MultiplyInPlace(k, bkk, A.Row(k));
                        ManagedLapack<A>.Zlacgv(k, A.Row(k));
                        A[k, k] = new Complex<A>(Operations<A>.Multiply(akk, Math<A>.Pow(bkk, 2)));
                    }
                }
            }
        }

        //
        // HEGST
        //
        public static void Zhegst(int itype, MatrixTriangle uplo, int n, Array2D<Complex<A>> A, Array2D<Complex<A>> B, out int info)
        {
            // Blocked form of Zhegs2 with the same arguments and result. It works on blocks of nb
            // columns, using Zhegs2 on each kb×kb diagonal block and matrix-matrix updates for the
            // off-diagonal panel and the remaining block.
            LinearAlgebraOperations<A> linearOps = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            Complex<A> none = Complex<A>.One;
            Complex<A> half = new Complex<A>(Operations<A>.FromDouble(0.5), Operations<A>.Zero);
            bool upper = false;
            int k = 0;
            int kb;
            int nb;
            int lda = A.LeadingDimension;
            int ldb = B.LeadingDimension;
            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            if (itype < 1 || itype > 3)
            {
                info = -1;
            }
            else if (!upper && uplo != MatrixTriangle.Lower)
            {
                info = -2;
            }
            else if (n < 0)
            {
                info = -3;
            }
            else if (lda < Math.Max(1, n))
            {
                info = -5;
            }
            else if (ldb < Math.Max(1, n))
            {
                info = -7;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZHEGST", -info);
                return;
            }
            // n == 0 returns before Ilaenv is consulted.
            if (n == 0)
            {
                return;
            }
            // Ilaenv supplies the block size for this routine and triangle. When blocking would
            // give at most one block, the unblocked routine does the whole job.
            nb = ManagedLapack<A>.Ilaenv(1, "ZHEGST", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1);
            if (nb <= 1 || nb >= n)
            {
                ManagedLapack<A>.Zhegs2(itype, uplo, n, A, B, out info);
                return;
            }
            if (itype == 1)
            {
                if (upper)
                {
                    // compute inv(U')*A*inv(U)
                    for (k = 0; nb > 0 ? k <= n - 1 : k >= n - 1; k += nb)
                    {
                        kb = Math.Min(n - k, nb);
                        // update the upper triangle of A(k:k+kb-1,k:k+kb-1)
                        ManagedLapack<A>.Zhegs2(itype, uplo, kb, A.From(k, k), B.From(k, k), out info);
                        if (k + kb < n)
                        {
                            // update a(k:k+kb-1,k+kb:n)
                            linearOps.TriangularSolveInPlace(MatrixOperationSide.Left, uplo, TransposeOperation.ConjugateTranspose,
                                MatrixDiagonal.NonUnitDiagonal, kb, n - k - kb, none, B.From(k, k), A.From(k, k + kb));
                            linearOps.HermitianMultiplyAndAddInPlace(MatrixOperationSide.Left, uplo, kb, n - k - kb,
                                Operations<Complex<A>>.Negate(half), A.From(k, k), B.From(k, k + kb), none, A.From(k, k + kb));
                            linearOps.HermitianRankUpdate(uplo, TransposeOperation.ConjugateTranspose, n - k - kb, kb,
                                Operations<Complex<A>>.Negate(none), A.From(k, k + kb), B.From(k, k + kb), one, A.From(k + kb, k + kb));
                            linearOps.HermitianMultiplyAndAddInPlace(MatrixOperationSide.Left, uplo, kb, n - k - kb,
                                Operations<Complex<A>>.Negate(half), A.From(k, k), B.From(k, k + kb), none, A.From(k, k + kb));
                            // The right-side solve with the trailing factor must come last, after
                            // the trailing block has been updated using the unsolved panel.
                            linearOps.TriangularSolveInPlace(MatrixOperationSide.Right, uplo, TransposeOperation.None,
                                MatrixDiagonal.NonUnitDiagonal, kb, n - k - kb, none, B.From(k + kb, k + kb), A.From(k, k + kb));
                        }
                    }
                }
                else
                {
                    // compute inv(L)*A*inv(L')
                    for (k = 0; nb > 0 ? k <= n - 1 : k >= n - 1; k += nb)
                    {
                        kb = Math.Min(n - k, nb);
                        // update the lower triangle of A(k:k+kb-1,k:k+kb-1)
                        ManagedLapack<A>.Zhegs2(itype, uplo, kb, A.From(k, k), B.From(k, k), out info);
                        if (k + kb < n)
                        {
                            // update a(k+kb:n,k:k+kb-1)
                            linearOps.TriangularSolveInPlace(MatrixOperationSide.Right, uplo, TransposeOperation.ConjugateTranspose,
                                MatrixDiagonal.NonUnitDiagonal, n - k - kb, kb, none, B.From(k, k), A.From(k + kb, k));
                            linearOps.HermitianMultiplyAndAddInPlace(MatrixOperationSide.Right, uplo, n - k - kb, kb,
                                Operations<Complex<A>>.Negate(half), A.From(k, k), B.From(k + kb, k), none, A.From(k + kb, k));
                            linearOps.HermitianRankUpdate(uplo, TransposeOperation.None, n - k - kb, kb,
                                Operations<Complex<A>>.Negate(none), A.From(k + kb, k), B.From(k + kb, k), one, A.From(k + kb, k + kb));
                            linearOps.HermitianMultiplyAndAddInPlace(MatrixOperationSide.Right, uplo, n - k - kb, kb,
                                Operations<Complex<A>>.Negate(half), A.From(k, k), B.From(k + kb, k), none, A.From(k + kb, k));
                            linearOps.TriangularSolveInPlace(MatrixOperationSide.Left, uplo, TransposeOperation.None,
                                MatrixDiagonal.NonUnitDiagonal, n - k - kb, kb, none, B.From(k + kb, k + kb), A.From(k + kb, k));
                        }
                    }
                }
            }
            else
            {
                if (upper)
                {
                    // compute u*a*u'
                    for (k = 0; nb > 0 ? k <= n - 1 : k >= n - 1; k += nb)
                    {
                        // For itype 2 and 3 the column panel above the diagonal block is updated
                        // first, and Zhegs2 reduces the block last, because the half-updates read
                        // A11 before it is reduced. At k = 0 the panel has no rows, so only Zhegs2
                        // acts.
                        kb = Math.Min(n - k, nb);
                        // update the upper triangle of a(0:k+kb-1,0:k+kb-1)
                        linearOps.TriangularMultiplyInPlace(MatrixOperationSide.Left, uplo, TransposeOperation.None,
                            MatrixDiagonal.NonUnitDiagonal, k, kb, none, B, A.From(0, k));
                        linearOps.HermitianMultiplyAndAddInPlace(MatrixOperationSide.Right, uplo, k, kb,
                            half, A.From(k, k), B.From(0, k), none, A.From(0, k));
                        // Rank-2k update of the leading k×k block, which earlier steps have
                        // already reduced.
                        linearOps.HermitianRankUpdate(uplo, TransposeOperation.None, k, kb, none, A.From(0, k), B.From(0, k),
                            one, A);
                        linearOps.HermitianMultiplyAndAddInPlace(MatrixOperationSide.Right, uplo, k, kb,
                            half, A.From(k, k), B.From(0, k), none, A.From(0, k));
                        // Multiplying by the block's U' on the right finishes the panel, after
                        // which the diagonal block can be reduced.
                        linearOps.TriangularMultiplyInPlace(MatrixOperationSide.Right, uplo, TransposeOperation.ConjugateTranspose,
                            MatrixDiagonal.NonUnitDiagonal, k, kb, none, B.From(k, k), A.From(0, k));
                        ManagedLapack<A>.Zhegs2(itype, uplo, kb, A.From(k, k), B.From(k, k), out info);
                    }
                }
                else
                {
                    // compute l'*a*l
                    for (k = 0; nb > 0 ? k <= n - 1 : k >= n - 1; k += nb)
                    {
                        // Mirrors the upper case, using the row panel left of the diagonal block
                        // with sides and transposes swapped.
                        kb = Math.Min(n - k, nb);
                        // update the lower triangle of a(0:k+kb-1,0:k+kb-1)
                        linearOps.TriangularMultiplyInPlace(MatrixOperationSide.Right, uplo, TransposeOperation.None,
                            MatrixDiagonal.NonUnitDiagonal, kb, k, none, B, A.From(k, 0));
                        linearOps.HermitianMultiplyAndAddInPlace(MatrixOperationSide.Left, uplo, kb, k, half, A.From(k, k),
                            B.From(k, 0), none, A.From(k, 0));
                        linearOps.HermitianRankUpdate(uplo, TransposeOperation.ConjugateTranspose, k, kb, none, A.From(k, 0), B.From(k, 0),
                            one, A);
                        linearOps.HermitianMultiplyAndAddInPlace(MatrixOperationSide.Left, uplo, kb, k, half, A.From(k, k),
                            B.From(k, 0), none, A.From(k, 0));
                        linearOps.TriangularMultiplyInPlace(MatrixOperationSide.Left, uplo, TransposeOperation.ConjugateTranspose,
                            MatrixDiagonal.NonUnitDiagonal, kb, k, none, B.From(k, k), A.From(k, 0));
                        ManagedLapack<A>.Zhegs2(itype, uplo, kb, A.From(k, k), B.From(k, k), out info);
                    }
                }
            }
        }

        //
        // HEGVD
        //
        public static void Zhegvd(int itype, char jobz, MatrixTriangle uplo, int n, Array2D<Complex<A>> A, Array2D<Complex<A>> B, Array1D<A> W, Array1D<Complex<A>> WORK, int lwork, Array1D<A> RWORK, int lrwork, Array1D<int> iWORK, int liwork, out int info)
        {
            // Solves A·x = λ·B·x (itype 1), A·B·x = λ·x (itype 2) or B·A·x = λ·x (itype 3) for
            // Hermitian A and Hermitian positive-definite B. Eigenvalues go to W, and B is
            // overwritten by its Cholesky factor. With jobz 'V', A is overwritten by the
            // eigenvectors.
            LinearAlgebraOperations<A> linearOps = CoreImplementations<A>.LinearAlgebra;
            Complex<A> one = Complex<A>.One;
            bool lquery = false;
            bool wantz = false;
            bool upper = false;
            int lwmin = 0;
            int lrwmin = 0;
            int liwmin = 0;
            int lwopt = 0;
            int lrwopt = 0;
            int liwopt = 0;
            TransposeOperation trans = TransposeOperation.None;
            int lda = A.LeadingDimension;
            int ldb = B.LeadingDimension;
            wantz = jobz == 'V';
            upper = uplo == MatrixTriangle.Upper;
            // A value of -1 in any of the three lengths makes the call a workspace query.
            lquery = lwork == -1 || lrwork == -1 || liwork == -1;
            info = 0;
            // Minimum workspace lengths. For n = 3 with vectors they are liwmin = 3 + 15 = 18,
            // lrwmin = 1 + 15 + 18 = 34 and lwmin = 6 + 9 = 15; without vectors they are 1, n + 1
            // = 4 and n = 3.
            if (n <= 1)
            {
                liwmin = 1;
                lwmin = 1;
                lrwmin = 1;
            }
            else if (wantz)
            {
                liwmin = 3 + 5 * n;
                lrwmin = 1 + 5 * n + 2 * n * n;
                lwmin = 2 * n + n * n;
            }
            else
            {
                liwmin = 1;
                lwmin = n + 1;
                lrwmin = n;
            }
            // The optimum starts at the minimum and is raised later to what Zheevd reports.
            lwopt = lwmin;
            lrwopt = lrwmin;
            liwopt = liwmin;
            if (itype < 1 || itype > 3)
            {
                info = -1;
            }
            else if (!wantz && jobz != 'N')
            {
                info = -2;
            }
            else if (!upper && uplo != MatrixTriangle.Lower)
            {
                info = -3;
            }
            else if (n < 0)
            {
                info = -4;
            }
            else if (lda < Math.Max(1, n))
            {
                info = -6;
            }
            else if (ldb < Math.Max(1, n))
            {
                info = -8;
            }
            if (info == 0)
            {
                // The sizes are written to each workspace's first element before the length
                // checks, so every array needs at least one element, even for a query.
                WORK[0] = Operations<Complex<A>>.FromInt32(lwopt);
                RWORK[0] = Operations<A>.FromInt32(lrwopt);
                iWORK[0] = liwopt;
                if (lwork < lwmin && !lquery)
                {
                    info = -11;
                }
                else if (lrwork < lrwmin && !lquery)
                {
                    info = -13;
                }
                else if (liwork < liwmin && !lquery)
                {
                    info = -15;
                }
            }
            // A query returns here with info 0 and the sizes in WORK[0], RWORK[0] and iWORK[0],
            // leaving A and B untouched.
            if (info != 0)
            {
                ManagedLapack.ReportError("ZHEGVD", -info);
                return;
            }
            else if (lquery)
            {
                return;
            }
            // Quick return if possible
            if (n == 0)
            {
                return;
            }
            // B is replaced by its Cholesky factor, which both Zhegst and the back-transformation
            // read.
            ManagedLapack<A>.Zpotrf(uplo, n, B, out info);
            if (info != 0)
            {
                // A positive info from Zpotrf is shifted by n to mark a failure in B rather than
                // in the eigensolver; for example, n = 4 and a Zpotrf result of 2 give info = 6.
                info = n + info;
                return;
            }
            ManagedLapack<A>.Zhegst(itype, uplo, n, A, B, out info);
            // The info from Zheevd replaces the one from Zhegst, so any nonzero value from here on
            // comes from the eigensolver.
            ManagedLapack<A>.Zheevd(jobz, uplo, n, A, W, WORK, lwork, RWORK, lrwork, iWORK, liwork, out info);
            // Each optimum becomes the larger of this routine's own value and the value Zheevd
            // left in that workspace's first element.
            lwopt = Operations<A>.ToInt32.Invoke(Math<A>.Max(Operations<A>.FromInt32(lwopt), WORK[0].Re));
            lrwopt = Operations<A>.ToInt32.Invoke(Math<A>.Max(Operations<A>.FromInt32(lrwopt), RWORK[0]));
            liwopt = Operations<A>.ToInt32.Invoke(Math<A>.Max(Operations<A>.FromInt32(liwopt), Operations<A>.FromInt32(iWORK[0])));
            // Eigenvectors of the reduced problem are mapped back only when Zheevd succeeded: x =
            // inv(U)·y or inv(L')·y for itype 1 and 2, and x = U'·y or L·y for itype 3. All n
            // columns of A are transformed at once.
            if (wantz && info == 0)
            {
                switch (itype)
                {
                    case 1:
                    case 2:
                        {
                            if (upper)
                            {
                                trans = TransposeOperation.None;
                            }
                            else
                            {
                                trans = TransposeOperation.ConjugateTranspose;
                            }
                            linearOps.TriangularSolveInPlace(MatrixOperationSide.Left, uplo, trans,
                                MatrixDiagonal.NonUnitDiagonal, n, n, one, B, A);
                        }
                        break;
                    case 3:
                        {
                            if (upper)
                            {
                                trans = TransposeOperation.ConjugateTranspose;
                            }
                            else
                            {
                                trans = TransposeOperation.None;
                            }
                            linearOps.TriangularMultiplyInPlace(MatrixOperationSide.Left, uplo, trans,
                                MatrixDiagonal.NonUnitDiagonal, n, n, one, B, A);
                        }
                        break;
                    default:
                        break;
                }
            }
            // The first elements are written again because Zheevd used these arrays as work space.
            WORK[0] = Operations<Complex<A>>.FromInt32(lwopt);
            RWORK[0] = Operations<A>.FromInt32(lrwopt);
            iWORK[0] = liwopt;
        }

        //
        // PBCON
        //
        public static void Zpbcon(MatrixTriangle uplo, int n, int kd, Array2D<Complex<A>> AB, A anorm, out A rcond, Array1D<Complex<A>> WORK, Array1D<A> RWORK, out int info)
        {
            // Estimates the reciprocal 1-norm condition number of a banded Hermitian
            // positive-definite matrix from its Cholesky factor in AB; kd is the bandwidth and
            // anorm the 1-norm of the original matrix. The result is (1/‖inv(A)‖₁)/anorm, where
            // Zlacn2 estimates ‖inv(A)‖₁ from repeated products with inv(A). WORK serves as two
            // vectors of length n: the first holds the vector being multiplied, and the second is
            // passed to Zlacn2.
            rcond = Operations<A>.Zero;
            info = 0;

            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            bool upper = false;
            MatrixNorm normin = MatrixNorm.OneNorm;
            int ix = 0;
            int kase = 0;
            A ainvnm = Operations<A>.Zero;
            A scale = Operations<A>.Zero;
            A scalel = Operations<A>.Zero;
            A scaleu = Operations<A>.Zero;
            A safmin = Operations<A>.Zero;
            // isave carries Zlacn2's state between calls and must persist over the whole loop.
            Array1D<int> isave = new Array1D<int>(3);
            int ldab = AB.LeadingDimension;
            // ABS1 is the inexpensive magnitude |re| + |im|, used only in the overflow test below.
            Func<Complex<A>, A> ABS1 = c => Operations<A>.Add(Math<A>.Abs(c.Re), Math<A>.Abs(c.Im));
            //
            // Test the input parameters.
            //
            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            if (!upper && uplo != MatrixTriangle.Lower)
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (kd < 0)
            {
                info = -3;
            }
            else if (ldab < kd + 1)
            {
                info = -5;
            }
            else if (Operations<A>.LessThan(anorm, zero))
            {
                info = -6;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZPBCON", -info);
                return;
            }
            //
            // Quick return if possible
            //
            rcond = zero;
            // An empty matrix is perfectly conditioned, so rcond is 1.
            if (n == 0)
            {
                rcond = one;
                return;
            }
            else if (Operations<A>.EqualTo(anorm, zero))
            {
                return;
            }
            //
            // Estimate the 1-norm of the inverse.
            //
            safmin = ManagedLapack<A>.Dlamch("Safe minimum");
            kase = 0;
            normin = MatrixNorm.OneNorm;
            while (true)
            {
                // Each call either ends the estimate (kase 0, with the result in ainvnm) or leaves
                // a vector in WORK that must be multiplied by inv(A) before calling again.
                ManagedLapack<A>.Zlacn2(n, WORK.From(n), WORK, ref ainvnm, ref kase, isave);
                if (kase == 0)
                {
                    break;
                }
                // inv(A) = inv(U)·inv(U') (or inv(L')·inv(L)) is Hermitian, so the same pair of
                // band triangular solves serves either product Zlacn2 requests, and kase is not
                // examined.
                if (upper)
                {
                    // Multiply by inv(U').
                    ManagedLapack<A>.Zlatbs(MatrixTriangle.Upper, TransposeOperation.ConjugateTranspose,
                        MatrixDiagonal.NonUnitDiagonal, normin, n, kd, AB, WORK, out scalel, RWORK, out info);
                    normin = MatrixNorm.OneNorm;
                    //
                    // Multiply by inv(U).
                    //
                    ManagedLapack<A>.Zlatbs(MatrixTriangle.Upper, TransposeOperation.None,
                        MatrixDiagonal.NonUnitDiagonal, normin, n, kd, AB, WORK, out scaleu, RWORK, out info);
                }
                else
                {
                    //
                    // Multiply by inv(L).
                    //
                    ManagedLapack<A>.Zlatbs(MatrixTriangle.Lower, TransposeOperation.None,
                        MatrixDiagonal.NonUnitDiagonal, normin, n, kd, AB, WORK, out scalel, RWORK, out info);
                    normin = MatrixNorm.OneNorm;
                    //
                    // Multiply by inv(L').
                    //
                    ManagedLapack<A>.Zlatbs(MatrixTriangle.Lower, TransposeOperation.ConjugateTranspose,
                        MatrixDiagonal.NonUnitDiagonal, normin, n, kd, AB, WORK, out scaleu, RWORK, out info);
                }
                //
                // Multiply by 1/SCALE if doing so will not cause overflow.
                //
                scale = Operations<A>.Multiply(scalel, scaleu);
                if (Operations<A>.NotEqualTo(scale, one))
                {
                    ix = CoreImplementations<A>.LinearAlgebra.AbsoluteMaxIndex(n, WORK);
                    // If scale is zero or smaller than the largest entry's magnitude times safmin,
                    // the division would overflow, so the routine returns with rcond at 0.
                    if (Operations<A>.LessThan(scale, Operations<A>.Multiply(ABS1(WORK[ix]), safmin)) || Operations<A>.EqualTo(scale, zero))
                    {
                        return;
                    }
                    ManagedLapack<A>.Zdrscl(n, scale, WORK);
                }
            }

            //
            // Compute the estimate of the reciprocal condition number.
            //
            if (Operations<A>.NotEqualTo(ainvnm, zero))
            {
                // Example: ainvnm = 4 and anorm = 5 give rcond = (1/4)/5 = 0.05. If ainvnm is 0,
                // rcond stays 0.
                rcond = Operations<A>.Divide(Operations<A>.Divide(one, ainvnm), anorm);
            }
            //
            // End of PBCON
            //
        }

        //
        // PBTF2
        //
        public static void Zpbtf2(MatrixTriangle uplo, int n, int kd, Array2D<Complex<A>> AB, out int info)
        {
            // Unblocked Cholesky factorization of a Hermitian positive-definite band matrix,
            // overwriting AB with U (A = U'·U) or L (A = L·L'). In upper storage A(i, j) sits in
            // column j of AB at row kd + i − j, so the diagonal is row kd; in lower storage it
            // sits at row i − j, so the diagonal is row 0.
            LinearAlgebraOperations<A> linearOps = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            bool upper = false;
            int j = 0;
            int kld;
            int kn;
            A ajj = Operations<A>.Zero;
            int ldab = AB.LeadingDimension;
            //
            // Test the input parameters.
            //
            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            if (!upper && uplo != MatrixTriangle.Lower)
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (kd < 0)
            {
                info = -3;
            }
            else if (ldab < kd + 1)
            {
                info = -5;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZPBTF2", -info);
                return;
            }
            //
            // Quick return if possible
            //
            if (n == 0)
            {
                return;
            }
            // With AB laid out by columns with leading dimension ldab, a stride of ldab − 1 moves
            // one row up and one column right. That walks along a row of A, and it also lets the
            // trailing block be viewed as an ordinary matrix with leading dimension kld. Example:
            // ldab = 3 gives kld = 2. The Max keeps kld at least 1 when ldab is 1, where kd is 0
            // and kn is always 0.
            kld = Math.Max(1, ldab - 1);
            //
            // Compute the Cholesky factorization A = U'*U or A = L*L'.
            //
            if (upper)
            {
                //
                // Compute the Cholesky factorization A = U'*U.
                //
                for (j = 0; j < n; j++)
                {
                    // Only the real part of the diagonal is used; a pivot of zero or less means
                    // the matrix is not positive definite.
                    ajj = AB[kd, j].Re;
                    if (Operations<A>.LessThanOrEqual(ajj, zero))
                    {
                        // The failing diagonal is stored back as a real value, and info is the
                        // 1-based step, so a failure at j = 2 gives info = 3. Columns before j
                        // hold the finished factor.
                        AB[kd, j] = new Complex<A>(ajj);
                        info = j + 1;
                        return;
                    }
                    ajj = Operations<A>.Sqrt(ajj);
                    AB[kd, j] = new Complex<A>(ajj);
                    //
                    // Compute elements J+1:J+KN of row J and update the
                    // trailing submatrix within the band.
                    //
                    kn = Math.Min(kd, n - j - 1);
                    if (kn > 0)
                    {
                        // Row j of U beyond the diagonal starts at AB[kd − 1, j + 1] and is read
                        // with stride kld.
                        linearOps.MultiplyInPlace(kn, Operations<A>.Divide(one, ajj), AB.VectorFrom(kd - 1, j + 1, kld));
                        // Conjugating the row gives the vector whose outer product is subtracted
                        // from the trailing block. The second Zlacgv restores the stored row of U.
                        ManagedLapack<A>.Zlacgv(kn, AB.VectorFrom(kd - 1, j + 1, kld));
                        // Viewed from AB[kd, j + 1] with leading dimension kld, the trailing kn×kn
                        // block is an ordinary upper triangle.
                        linearOps.HermitianRankUpdate(MatrixTriangle.Upper, kn, Operations<A>.Negate(one), AB.VectorFrom(kd - 1, j + 1, kld),
                            AB.From(kd, j + 1, kld));
                        ManagedLapack<A>.Zlacgv(kn, AB.VectorFrom(kd - 1, j + 1, kld));
                    }
                }
            }
            else
            {
                //
                // Compute the Cholesky factorization A = L*L'.
                //
                for (j = 0; j < n; j++)
                {
                    ajj = AB[0, j].Re;
                    if (Operations<A>.LessThanOrEqual(ajj, zero))
                    {
                        AB[0, j] = new Complex<A>(ajj);
                        info = j + 1;
                        return;
                    }
                    ajj = Operations<A>.Sqrt(ajj);
                    AB[0, j] = new Complex<A>(ajj);
                    //
                    // Compute elements J+1:J+KN of column J and update the
                    // trailing submatrix within the band.
                    //
                    kn = Math.Min(kd, n - j - 1);
                    if (kn > 0)
                    {
                        // In lower storage, column j below the diagonal is contiguous at AB[1..,
                        // j], so neither a stride nor conjugation is needed. The trailing block is
                        // viewed from AB[0, j + 1] with leading dimension kld.
                        linearOps.MultiplyInPlace(kn, Operations<A>.Divide(one, ajj), AB.ColumnFrom(1, j));
                        linearOps.HermitianRankUpdate(MatrixTriangle.Lower, kn, Operations<A>.Negate(one), AB.ColumnFrom(1, j),
                            AB.From(0, j + 1, kld));
                    }
                }
            }
        }
    }
}
