using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        public static void Zhetrs(
        MatrixTriangle uplo,
        int n,
        int nrhs,
        Array2D<Complex<A>> a,
        Array1D<int> ipiv,
        Array2D<Complex<A>> b,
        out int info)
        {
            // Local variables
            LinearAlgebraOperations<A> linearAlgebraOperationsImplementation =
                CoreImplementations<A>.LinearAlgebra;

            Complex<A> one = Complex<A>.One;

            bool upper;
            int j, k, kp, lda, ldb;
            A s;
            Complex<A> ak, akm1, akm1k, bk, bkm1, denom;

            //   Purpose
            //   =======
            //
            //   ZHETRS solves a system of linear equations A*X = B with a complex
            //   Hermitian matrix A using the factorization A = U*D*U**H or
            //   A = L*D*L**H computed by ZHETRF.
            //
            //   Arguments
            //   =========
            //
            //   UPLO    (input) CHARACTER*1
            //           Specifies whether the details of the factorization are stored
            //           as an upper or lower triangular matrix.
            //           = 'U':  Upper triangular, form is A = U*D*U**H;
            //           = 'L':  Lower triangular, form is A = L*D*L**H.
            //
            //   N       (input) INTEGER
            //           The order of the matrix A.  N >= 0.
            //
            //   NRHS    (input) INTEGER
            //           The number of right hand sides, i.e., the number of columns
            //           of the matrix B.  NRHS >= 0.
            //
            //   A       (input) COMPLEX*16 array, dimension (LDA,N)
            //           The block diagonal matrix D and the multipliers used to
            //           obtain the factor U or L as computed by ZHETRF.
            //
            //   LDA     (input) INTEGER
            //           The leading dimension of the array A.  LDA >= max(1,N).
            //
            //   IPIV    (input) INTEGER array, dimension (N)
            //           Details of the interchanges and the block structure of D
            //           as determined by ZHETRF.
            //
            //   B       (input/output) COMPLEX*16 array, dimension (LDB,NRHS)
            //           On entry, the right hand side vectors B for the system of
            //           linear equations.
            //           On exit, the solution vectors, X.
            //
            //   LDB     (input) INTEGER
            //           The leading dimension of the array B.  LDB >= max(1,N).
            //
            //   INFO    (output) INTEGER
            //           = 0:  successful exit
            //           < 0:  if INFO = -i, the i-th argument had an illegal value
            //
            //   =====================================================================
            lda = a.LeadingDimension;
            ldb = b.LeadingDimension;

            info = 0;
            upper = uplo == MatrixTriangle.Upper;
            // Any value other than Upper or Lower is rejected as argument 1.
            if (!upper && uplo != MatrixTriangle.Lower)
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (nrhs < 0)
            {
                info = -3;
            }
            else if (lda < Math.Max(1, n))
            {
                // The error codes number LDA as argument 5 and LDB as argument 8, following the
                // classic argument list rather than this signature.
                info = -5;
            }
            else if (ldb < Math.Max(1, n))
            {
                info = -8;
            }
            if (info != 0)
            {
                // The error is reported before returning, and B is left untouched.
                ManagedLapack.ReportError("ZHETRS", -info);
                return;
            }

            //     Quick return if possible
            if (n == 0 || nrhs == 0)
            {
                return;
            }

            //     Solve A*X = B, where A = U*D*U'.
            if (upper)
            {
                //        First solve U*D*X = B, overwriting B with X.

                //        K is the main loop index, decreasing from N to 1 in steps of
                //        1 or 2, depending on the size of the diagonal blocks.
                k = n - 1;
                while (true)
                {
                    // K counts down by 1 or 2. A 2 x 2 block ends at K-1, so the loop stops once K
                    // falls below 0.
                    if (k + 1 < 1)
                    {
                        break;
                    }

                    //           If K < 1, exit from loop.
                    if (ipiv[k] > 0)
                    {
                        //              1 x 1 diagonal block
                        //              Interchange rows K and IPIV(K).
                        kp = ipiv[k] - 1;
                        if (kp != k)
                        {
                            linearAlgebraOperationsImplementation.Swap(
                                nrhs, b.Row(k), b.Row(kp));
                        }

                        //              Multiply by inv(U(K)), where U(K) is the transformation
                        //              stored in column K of A.
                        linearAlgebraOperationsImplementation.RankUpdate(
                            k,
                            nrhs,
                            Operations<Complex<A>>.Negate(one),
                            a.Column(k),
                            b.Row(k),
                            b.From(0, 0));

                        //              Multiply by the inverse of the diagonal block.
                        s = Operations<A>.Divide(one.Re, a[k, k].Re);
                        linearAlgebraOperationsImplementation.MultiplyInPlace(nrhs, s, b.Row(k));
                        k--;
                    }
                    else
                    {
                        //              2 x 2 diagonal block
                        //              Interchange rows K-1 and -IPIV(K).
                        kp = -ipiv[k] - 1;
                        if (kp + 1 != k)
                        {
                            linearAlgebraOperationsImplementation.Swap(nrhs, b.Row(k - 1), b.Row(kp));
                        }

                        //              Multiply by inv(U(K)), where U(K) is the transformation
                        //              stored in columns K-1 and K of A.
                        linearAlgebraOperationsImplementation.RankUpdate(
                            k - 1,
                            nrhs,
                            Operations<Complex<A>>.Negate(one),
                            a.Column(k),
                            b.Row(k),
                            b.From(0, 0));
                        linearAlgebraOperationsImplementation.RankUpdate(
                            k - 1, nrhs, Operations<Complex<A>>.Negate(one), a.Column(k - 1), b.Row(k - 1), b.From(0, 0));

                        //              Multiply by the inverse of the diagonal block.
                        akm1k = a[k - 1, k];
                        akm1 = Operations<Complex<A>>.Divide(a[k - 1, k - 1], akm1k);
                        ak = Operations<Complex<A>>.Divide(a[k, k], Complex<A>.Conjugate(akm1k));
                        denom = Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(akm1, ak), one);
                        // Both scaled values are read before either row is written, because each
                        // new value depends on the two old ones.
                        for (j = 0; j < nrhs; j++)
                        {
                            bkm1 = Operations<Complex<A>>.Divide(b[k - 1, j], akm1k);
                            bk = Operations<Complex<A>>.Divide(b[k, j], Complex<A>.Conjugate(akm1k));
                            b[k - 1, j] = Operations<Complex<A>>.Divide(
                                Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(ak, bkm1), bk),
                                denom);
                            b[k, j] = Operations<Complex<A>>.Divide(
                                Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(akm1, bk), bkm1),
                                denom);
                        }
                        k -= 2;
                    }
                }

                //        Next solve U'*X = B, overwriting B with X.

                //        K is the main loop index, increasing from 1 to N in steps of
                //        1 or 2, depending on the size of the diagonal blocks.
                k = 0;
                while (true)
                {
                    // The second pass goes upwards in the opposite order, undoing the interchanges
                    // in the reverse sequence.
                    if (k + 1 > n)
                    {
                        break;
                    }

                    //           If K > N, exit from loop.
                    if (ipiv[k] > 0)
                    {
                        //              1 x 1 diagonal block

                        //              Multiply by inv(U'(K)), where U(K) is the transformation
                        //              stored in column K of A.
                        if (k + 1 > 1)
                        {
                            Zlacgv(nrhs, b.Row(k));

                            // Row K of B is reduced by the conjugate transpose of column K of A
                            // times the rows above it, which are already final.
                            linearAlgebraOperationsImplementation.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, k, nrhs, Operations<Complex<A>>.Negate(one), b, a.Column(k), one, b.Row(k));

                            Zlacgv(nrhs, b.Row(k));
                        }

                        //              Interchange rows K and IPIV(K).
                        kp = ipiv[k] - 1;
                        if (kp != k)
                        {
                            linearAlgebraOperationsImplementation.Swap(nrhs, b.Row(k), b.Row(kp));
                        }

                        k++;
                    }
                    else
                    {
                        //              2 x 2 diagonal block

                        //              Multiply by inv(U'(K+1)), where U(K+1) is the transformation
                        //              stored in columns K and K+1 of A.
                        if (k + 1 > 1)
                        {
                            Zlacgv(nrhs, b.Row(k));
                            linearAlgebraOperationsImplementation.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose, k, nrhs, Operations<Complex<A>>.Negate(one), b, a.Column(k), one, b.Row(k));
                            Zlacgv(nrhs, b.Row(k));

                            // The second row of the block uses column K+1 of A. It is updated
                            // separately with the same rows above.
                            Zlacgv(nrhs, b.Row(k + 1));
                            linearAlgebraOperationsImplementation.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose,
                                k,
                                nrhs,
                                Operations<Complex<A>>.Negate(one),
                                b,
                                a.Column(k + 1),
                                one,
                                b.Row(k + 1));
                            Zlacgv(nrhs, b.Row(k + 1));
                        }

                        //              Interchange rows K and -IPIV(K).
                        kp = -ipiv[k] - 1;
                        if (kp != k)
                        {
                            linearAlgebraOperationsImplementation.Swap(nrhs, b.Row(k), b.Row(kp));
                        }

                        // Both rows of a 2 x 2 block are finished in one step.
                        k += 2;
                    }
                }
            }
            else
            {
                // In lower storage the forward pass runs from the top, and multipliers sit below
                // the diagonal.
                k = 0;
                while (true)
                {
                    if (k + 1 > n)
                    {
                        break;
                    }

                    if (ipiv[k] > 0)
                    {
                        //              1 x 1 diagonal block
                        //              Interchange rows K and IPIV(K).
                        kp = ipiv[k] - 1;
                        if (kp != k)
                        {
                            linearAlgebraOperationsImplementation.Swap(nrhs, b.Row(k), b.Row(kp));
                        }

                        //              Multiply by inv(L(K)), where L(K) is the transformation
                        //              stored in column K of A.
                        if (k + 1 < n)
                        {
                            linearAlgebraOperationsImplementation.RankUpdate(
                                n - k - 1, nrhs, Operations<Complex<A>>.Negate(one), a.ColumnFrom(k + 1, k), b.Row(k), b.From(k + 1, 0));
                        }

                        //              Multiply by the inverse of the diagonal block.
                        s = Operations<A>.Divide(one.Re, a[k, k].Re);
                        linearAlgebraOperationsImplementation.MultiplyInPlace(nrhs, s, b.Row(k));
                        k++;
                    }
                    else
                    {
                        //              2 x 2 diagonal block
                        //              Interchange rows K+1 and -IPIV(K).
                        kp = -ipiv[k] - 1;
                        // This is the same test as KP != K+1. The second row of the block is the
                        // one interchanged.
                        if (kp + 1 != k + 2)
                        {
                            linearAlgebraOperationsImplementation.Swap(nrhs, b.Row(k + 1), b.Row(kp));
                        }

                        //              Multiply by inv(L(K)), where L(K) is the transformation
                        //              stored in columns K and K+1 of A.
                        if (k + 1 < n - 1)
                        {
                            linearAlgebraOperationsImplementation.RankUpdate(
                                n - k - 2, nrhs, Operations<Complex<A>>.Negate(one), a.ColumnFrom(k + 2, k), b.Row(k), b.From(k + 2, 0));
                            linearAlgebraOperationsImplementation.RankUpdate(
                                n - k - 2,
                                nrhs,
                                Operations<Complex<A>>.Negate(one),
                                a.ColumnFrom(k + 2, k + 1),
                                b.Row(k + 1),
                                b.From(k + 2, 0));
                        }

                        //              Multiply by the inverse of the diagonal block.
                        akm1k = a[k + 1, k];
                        akm1 = Operations<Complex<A>>.Divide(a[k, k], Complex<A>.Conjugate(akm1k));
                        ak = Operations<Complex<A>>.Divide(a[k + 1, k + 1], akm1k);
                        denom = Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(akm1, ak), one);
                        for (j = 0; j < nrhs; j++)
                        {
                            bkm1 = Operations<Complex<A>>.Divide(b[k, j], Complex<A>.Conjugate(akm1k));
                            bk = Operations<Complex<A>>.Divide(b[k + 1, j], akm1k);
                            b[k, j] = Operations<Complex<A>>.Divide(
                                Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(ak, bkm1), bk), denom);
                            b[k + 1, j] = Operations<Complex<A>>.Divide(
                                Operations<Complex<A>>.Subtract(Operations<Complex<A>>.Multiply(akm1, bk), bkm1), denom);
                        }

                        k += 2;
                    }
                }

                //        Next solve L'*X = B, overwriting B with X.

                //        K is the main loop index, decreasing from N to 1 in steps of
                //        1 or 2, depending on the size of the diagonal blocks.
                k = n - 1;
                // The lower back substitution runs from the bottom, so the rows below K are
                // already final when row K is updated.
                while (true)
                {
                    if (k + 1 < 1)
                    {
                        break;
                    }

                    //           If K < 1, exit from loop.
                    if (ipiv[k] > 0)
                    {
                        //              1 x 1 diagonal block

                        //              Multiply by inv(L'(K)), where L(K) is the transformation
                        //              stored in column K of A.
                        if (k + 1 < n)
                        {
                            Zlacgv(nrhs, b.Row(k));
                            linearAlgebraOperationsImplementation.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose,
                                n - k - 1,
                                nrhs,
                                Operations<Complex<A>>.Negate(one),
                                b.From(k + 1, 0),
                                a.ColumnFrom(k + 1, k),
                                one,
                                b.Row(k));
                            Zlacgv(nrhs, b.Row(k));
                        }

                        //              Interchange rows K and IPIV(K).
                        kp = ipiv[k] - 1;
                        if (kp != k)
                        {
                            linearAlgebraOperationsImplementation.Swap(nrhs, b.Row(k), b.Row(kp));
                        }

                        k--;
                    }
                    else
                    {
                        //              2 x 2 diagonal block

                        //              Multiply by inv(L'(K-1)), where L(K-1) is the transformation
                        //              stored in columns K-1 and K of A.
                        if (k + 1 < n)
                        {
                            Zlacgv(nrhs, b.Row(k));
                            linearAlgebraOperationsImplementation.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose,
                                n - k - 1,
                                nrhs,
                                Operations<Complex<A>>.Negate(one),
                                b.From(k + 1, 0),
                                a.ColumnFrom(k + 1, k),
                                one,
                                b.Row(k));
                            Zlacgv(nrhs, b.Row(k));

                            // The first row of the block is updated with column K-1 of A, using
                            // the same final rows below K.
                            Zlacgv(nrhs, b.Row(k - 1));
                            linearAlgebraOperationsImplementation.MultiplyAndAddInPlace(
                                TransposeOperation.ConjugateTranspose,
                                n - k - 1,
                                nrhs,
                                Operations<Complex<A>>.Negate(one),
                                b.From(k + 1, 0),
                                a.ColumnFrom(k + 1, k - 1),
                                one,
                                b.Row(k - 1));
                            Zlacgv(nrhs, b.Row(k - 1));
                        }

                        //              Interchange rows K and -IPIV(K).
                        kp = -ipiv[k] - 1;
                        if (kp != k)
                        {
                            linearAlgebraOperationsImplementation.Swap(nrhs, b.Row(k), b.Row(kp));
                        }

                        k -= 2;
                    }
                }
            }
        }



        public static void Zhetri(
            MatrixTriangle uplo,
            int n,
            Array2D<Complex<A>> a,
            Array1D<int> ipiv,
            Array1D<Complex<A>> work,
            out int info)
        {
            // Local variables
            LinearAlgebraOperations<A> linearAlgebraOperationsImplementation =
                CoreImplementations<A>.LinearAlgebra;

            A one = Operations<A>.One;
            Complex<A> cOne = Complex<A>.One;
            Complex<A> zero = Complex<A>.Zero;

            bool upper;
            int i, k, kp, kstep, lda;
            A d;
            A ak, akp1, t;
            Complex<A> akkp1, temp;

            //  Purpose
            //  =======
            //
            //  ZHETRI computes the inverse of a complex Hermitian indefinite matrix
            //  A using the factorization A = U*D*U**H or A = L*D*L**H computed by
            //  ZHETRF.
            //
            //  Arguments
            //  =========
            //
            //  UPLO    (input) CHARACTER*1
            //          Specifies whether the details of the factorization are stored
            //          as an upper or lower triangular matrix.
            //          = 'U':  Upper triangular, form is A = U*D*U**H;
            //          = 'L':  Lower triangular, form is A = L*D*L**H.
            //
            //  N       (input) INTEGER
            //          The order of the matrix A.  N >= 0.
            //
            //  A       (input/output) COMPLEX*16 array, dimension (LDA,N)
            //          On entry, the block diagonal matrix D and the multipliers
            //          used to obtain the factor U or L as computed by ZHETRF.
            //
            //          On exit, if INFO = 0, the (Hermitian) inverse of the original
            //          matrix.  If UPLO = 'U', the upper triangular part of the
            //          inverse is formed and the part of A below the diagonal is not
            //          referenced; if UPLO = 'L' the lower triangular part of the
            //          inverse is formed and the part of A above the diagonal is
            //          not referenced.
            //
            //  LDA     (input) INTEGER
            //          The leading dimension of the array A.  LDA >= max(1,N).
            //
            //  IPIV    (input) INTEGER array, dimension (N)
            //          Details of the interchanges and the block structure of D
            //          as determined by ZHETRF.
            //
            //  WORK    (workspace) COMPLEX*16 array, dimension (N)
            //
            //  INFO    (output) INTEGER
            //          = 0: successful exit
            //          < 0: if INFO = -i, the i-th argument had an illegal value
            //          > 0: if INFO = i, D(i,i) = 0; the matrix is singular and its
            //               inverse could not be computed.
            //
            //  =====================================================================

            lda = a.LeadingDimension;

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
            else if (lda < Math.Max(1, n))
            {
                // The code -4 follows the classic position of LDA. WORK and IPIV are not
                // validated.
                info = -4;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZHETRI", -info);
                return;
            }

            //     Quick return if possible
            if (n == 0)
            {
                return;
            }

            //     Check that the diagonal matrix D is nonsingular.
            if (upper)
            {
                //        Upper triangular storage: examine D from bottom to top
                for (info = n; info >= 1; info--)
                {
                    if (ipiv[info - 1] > 0)
                    {
                        // Only 1 x 1 blocks are tested. Entries of 2 x 2 blocks are checked by
                        // neither scan.
                        if (a[info - 1, info - 1] == zero)
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                //        Lower triangular storage: examine D from top to bottom.
                for (info = 1; info <= n; info++)
                {
                    if (ipiv[info - 1] > 0)
                    {
                        if (a[info - 1, info - 1] == zero)
                        {
                            return;
                        }
                    }
                }
            }

            // When no zero pivot is found, the scan ends with INFO at 0 (upper) or N+1 (lower), so
            // it must be reset before the inversion starts.
            info = 0;
            if (upper)
            {
                //        Compute inv(A) from the factorization A = U*D*U'.
                //        K is the main loop index, increasing from 1 to N in steps of
                //        1 or 2, depending on the size of the diagonal blocks.
                k = 0;
                while (true)
                {
                    if (k + 1 > n)
                    {
                        break;
                    }

                    if (ipiv[k] > 0)
                    {
                        //              1 x 1 diagonal block
                        //              Invert the diagonal block.
                        a[k, k] = new Complex<A>(Operations<A>.Divide(one, a[k, k].Re));

                        //              Compute column K of the inverse.
                        if (k + 1 > 1)
                        {
                            // The old column is copied into WORK before it is overwritten, since
                            // the Hermitian product reads the leading K x K block and writes into
                            // column K at the same time.
                            linearAlgebraOperationsImplementation.Copy(k, a.Column(k), work);

                            linearAlgebraOperationsImplementation.HermitianMultiplyAndAddInPlace(
                                uplo, k, Operations<Complex<A>>.Negate(cOne), a, work, zero, a.Column(k));

                            // The diagonal of a Hermitian inverse is real, so only the real part
                            // of the dot product is subtracted.
                            a[k, k]
                                = Operations<Complex<A>>.Subtract(
                                    a[k, k], (Complex<A>)linearAlgebraOperationsImplementation.ConjugateDotProduct(k, work, a.Column(k)).Re);
                        }
                        kstep = 1;
                    }
                    else
                    {
                        //              2 x 2 diagonal block
                        //              Invert the diagonal block.
                        t = Complex<A>.Abs(a[k, k + 1]);
                        // For the block [[a, c], [conj(c), b]] with t = |c|, scaling by t keeps
                        // the products in range. d = t*(a*b/t^2 - 1) = (a*b - |c|^2)/t, so the
                        // results are b/det, a/det and -c/det. Example: a=2, b=3, c=1 gives t=1
                        // and d=5, so the new entries are 0.6, 0.4 and -0.2.
                        ak = Operations<A>.Divide(a[k, k].Re, t);
                        akp1 = Operations<A>.Divide(a[k + 1, k + 1].Re, t);
                        akkp1 = Operations<Complex<A>>.Divide(a[k, k + 1], (Complex<A>)t);
                        d = Operations<A>.Multiply(t, Operations<A>.Subtract(Operations<A>.Multiply(ak, akp1), one));
                        a[k, k] = new Complex<A>(Operations<A>.Divide(akp1, d));
                        a[k + 1, k + 1] = new Complex<A>(Operations<A>.Divide(ak, d));
                        a[k, k + 1] = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Divide(akkp1, (Complex<A>)d));

                        //              Compute columns K and K+1 of the inverse.
                        if (k + 1 > 1)
                        {
                            linearAlgebraOperationsImplementation.Copy(k, a.Column(k), work);
                            linearAlgebraOperationsImplementation.HermitianMultiplyAndAddInPlace(
                                uplo, k, Operations<Complex<A>>.Negate(cOne), a, work, zero, a.Column(k));
                            a[k, k] =
                                Operations<Complex<A>>.Subtract(
                                    a[k, k], (Complex<A>)linearAlgebraOperationsImplementation.ConjugateDotProduct(k, work, a.Column(k)).Re);
                            // The off-diagonal entry uses the already updated column K together
                            // with the not yet updated column K+1. Its place between the two
                            // column updates must not change.
                            a[k, k + 1] = Operations<Complex<A>>.Subtract(
                                a[k, k + 1], linearAlgebraOperationsImplementation.ConjugateDotProduct(k, a.Column(k), a.Column(k + 1)));
                            linearAlgebraOperationsImplementation.Copy(k, a.Column(k + 1), work);
                            linearAlgebraOperationsImplementation.HermitianMultiplyAndAddInPlace(
                                uplo, k, Operations<Complex<A>>.Negate(cOne), a, work, zero, a.Column(k + 1));
                            a[k + 1, k + 1] = Operations<Complex<A>>.Subtract(
                                a[k + 1, k + 1], (Complex<A>)linearAlgebraOperationsImplementation.ConjugateDotProduct(k, work, a.Column(k + 1))
                                    .Re);
                        }
                        kstep = 2;
                    }

                    // The absolute value gives the 1-based pivot row for both block kinds.
                    // Subtracting 1 converts it to a 0-based index.
                    kp = Math.Abs(ipiv[k]) - 1;
                    if (kp != k)
                    {
                        //              Interchange rows and columns K and KP in the leading
                        //              K x K submatrix.
                        linearAlgebraOperationsImplementation.Swap(kp, a.Column(k), a.Column(kp));

                        // For rows between KP and K, a[i,k] pairs with the transposed entry
                        // a[kp,i]. Both are conjugated because they mirror across the diagonal.
                        for (i = kp + 1; i < k; i++)
                        {
                            temp = Complex<A>.Conjugate(a[i, k]);
                            a[i, k] = Complex<A>.Conjugate(a[kp, i]);
                            a[kp, i] = temp;
                        }

                        // Entry (KP,K) lies on the crossing of the swapped row and column, so it
                        // stays in place and only changes to its conjugate.
                        a[kp, k] = Complex<A>.Conjugate(a[kp, k]);
                        temp = a[k, k];
                        a[k, k] = a[kp, kp];
                        a[kp, kp] = temp;
                        // For a 2 x 2 block, column K+1 also carries the entries at rows K and KP,
                        // and they must move with the interchange.
                        if (kstep == 2)
                        {
                            temp = a[k, k + 1];
                            a[k, k + 1] = a[kp, k + 1];
                            a[kp, k + 1] = temp;
                        }
                    }
                    // KSTEP is 2 after a 2 x 2 block, so both columns of the pair are consumed.
                    k += kstep;
                }
            }
            else
            {
                //        Compute inv(A) from the factorization A = L*D*L'.
                //        K is the main loop index, decreasing from N down to 1 in steps of
                //        1 or 2, depending on the size of the diagonal blocks.
                k = n - 1;
                // The lower case runs from the last column backwards, because each step needs the
                // trailing part of the inverse to be complete already.
                while (true)
                {
                    if (k + 1 < 1)
                    {
                        break;
                    }

                    if (ipiv[k] > 0)
                    {
                        //              1 x 1 diagonal block

                        //              Invert the diagonal block.
                        a[k, k] = new Complex<A>(Operations<A>.Divide(one, a[k, k].Re));

                        //              Compute column K of the inverse.
                        if (k + 1 < n)
                        {
                            // The trailing subcolumn is saved in WORK before the product with the
                            // trailing inverse overwrites it.
                            linearAlgebraOperationsImplementation.Copy(n - k - 1, a.ColumnFrom(k + 1, k), work);

                            linearAlgebraOperationsImplementation.HermitianMultiplyAndAddInPlace(
                                uplo, n - k - 1, Operations<Complex<A>>.Negate(cOne), a.From(k + 1, k + 1), work, zero, a.ColumnFrom(k + 1, k));

                            a[k, k] = Operations<Complex<A>>.Subtract(
                                a[k, k], (Complex<A>)linearAlgebraOperationsImplementation.ConjugateDotProduct(n - k - 1, work, a.ColumnFrom(k + 1, k))
                                    .Re);
                        }
                        kstep = 1;
                    }
                    else
                    {
                        //              2 x 2 diagonal block

                        //              Invert the diagonal block.
                        t = Complex<A>.Abs(a[k, k - 1]);
                        ak = Operations<A>.Divide(a[k - 1, k - 1].Re, t);
                        akp1 = Operations<A>.Divide(a[k, k].Re, t);
                        akkp1 = Operations<Complex<A>>.Divide(a[k, k - 1], (Complex<A>)t);
                        d = Operations<A>.Multiply(t, Operations<A>.Subtract(Operations<A>.Multiply(ak, akp1), one));
                        a[k - 1, k - 1] = new Complex<A>(Operations<A>.Divide(akp1, d));
                        a[k, k] = new Complex<A>(Operations<A>.Divide(ak, d));
                        a[k, k - 1] = Operations<Complex<A>>.Negate(Operations<Complex<A>>.Divide(akkp1, (Complex<A>)d));

                        //              Compute columns K-1 and K of the inverse.
                        if (k + 1 < n)
                        {
                            linearAlgebraOperationsImplementation.Copy(n - k - 1, a.ColumnFrom(k + 1, k), work);

                            linearAlgebraOperationsImplementation.HermitianMultiplyAndAddInPlace(
                                uplo,
                                n - k - 1,
                                Operations<Complex<A>>.Negate(cOne),
                                a.From(k + 1, k + 1),
                                work,
                                zero,
                                a.ColumnFrom(k + 1, k));
                            a[k, k] = Operations<Complex<A>>.Subtract(
                                a[k, k], (Complex<A>)linearAlgebraOperationsImplementation.ConjugateDotProduct(n - k - 1, work, a.ColumnFrom(k + 1, k))
                                    .Re);
                            // The update of the (K,K-1) entry needs the finished column K and the
                            // old column K-1. It must stay between the two column updates.
                            a[k, k - 1]
                                = Operations<Complex<A>>.Subtract(
                                    a[k, k - 1], linearAlgebraOperationsImplementation.ConjugateDotProduct(
                                        n - k - 1,
                                        a.ColumnFrom(k + 1, k),
                                        a.ColumnFrom(k + 1, k - 1)));
                            linearAlgebraOperationsImplementation.Copy(n - k - 1, a.ColumnFrom(k + 1, k - 1), work);
                            linearAlgebraOperationsImplementation.HermitianMultiplyAndAddInPlace(
                                uplo,
                                n - k - 1,
                                Operations<Complex<A>>.Negate(cOne),
                                a.From(k + 1, k + 1),
                                work,
                                zero,
                                a.ColumnFrom(k + 1, k - 1));
                            a[k - 1, k - 1] = Operations<Complex<A>>.Subtract(
                                a[k - 1, k - 1],
                                (Complex<A>)linearAlgebraOperationsImplementation.ConjugateDotProduct(n - k - 1, work, a.ColumnFrom(k + 1, k - 1)).Re);
                        }
                        kstep = 2;
                    }

                    kp = Math.Abs(ipiv[k]) - 1;
                    if (kp != k)
                    {
                        //              Interchange rows and columns K and KP in the trailing
                        //              submatrix a.From( k+1, k+1).
                        if (kp < n - 1)
                        {
                            linearAlgebraOperationsImplementation.Swap(
                                n - kp - 1, a.ColumnFrom(kp + 1, k), a.ColumnFrom(kp + 1, kp));
                        }

                        // For rows between K and KP, the entry in column K is exchanged with the
                        // conjugate of the one in row KP, to keep the lower triangle Hermitian.
                        for (i = k + 1; i < kp; i++)
                        {
                            temp = Complex<A>.Conjugate(a[i, k]);
                            a[i, k] = Complex<A>.Conjugate(a[kp, i]);
                            a[kp, i] = temp;
                        }
                        a[kp, k] = Complex<A>.Conjugate(a[kp, k]);
                        temp = a[k, k];
                        a[k, k] = a[kp, kp];
                        a[kp, kp] = temp;
                        if (kstep == 2)
                        {
                            temp = a[k, k - 1];
                            a[k, k - 1] = a[kp, k - 1];
                            a[kp, k - 1] = temp;
                        }
                    }
                    k -= kstep;
                }
            }
        }

        public static void Zhecon(
            MatrixTriangle uplo,
            int n,
            Array2D<Complex<A>> a,
            Array1D<int> ipiv,
            A anorm,
            out A rcond,
            Array1D<Complex<A>> work,
            out int info)
        {
            // The out parameters are set first so that every early return leaves RCOND = 0 and a
            // defined INFO.
            rcond = Operations<A>.Zero;
            info = 0;

            // Local variables
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;

            bool upper;
            int i, kase;
            // This holds the estimator's state between calls and must stay the same instance for
            // the whole loop.
            Array1D<int> isave = new Array1D<int>(3);
            A ainvnm = zero;

            int lda;

            //  Purpose
            //  =======
            //
            //  ZHECON estimates the reciprocal of the condition number of a complex
            //  Hermitian matrix A using the factorization A = U*D*U**H or
            //  A = L*D*L**H computed by ZHETRF.
            //
            //  An estimate is obtained for norm(inv(A)), and the reciprocal of the
            //  condition number is computed as RCOND = 1 / (ANORM * norm(inv(A))).
            //
            //  Arguments
            //  =========
            //
            //  UPLO    (input) CHARACTER*1
            //          Specifies whether the details of the factorization are stored
            //          as an upper or lower triangular matrix.
            //          = 'U':  Upper triangular, form is A = U*D*U**H;
            //          = 'L':  Lower triangular, form is A = L*D*L**H.
            //
            //  N       (input) INTEGER
            //          The order of the matrix A.  N >= 0.
            //
            //  A       (input) COMPLEX*16 array, dimension (LDA,N)
            //          The block diagonal matrix D and the multipliers used to
            //          obtain the factor U or L as computed by ZHETRF.
            //
            //  LDA     (input) INTEGER
            //          The leading dimension of the array A.  LDA >= max(1,N).
            //
            //  IPIV    (input) INTEGER array, dimension (N)
            //          Details of the interchanges and the block structure of D
            //          as determined by ZHETRF.
            //
            //  ANORM   (input) DOUBLE PRECISION
            //          The 1-norm of the original matrix A.
            //
            //  RCOND   (output) DOUBLE PRECISION
            //          The reciprocal of the condition number of the matrix A,
            //          computed as RCOND = 1/(ANORM * AINVNM), where AINVNM is an
            //          estimate of the 1-norm of inv(A) computed in this routine.
            //
            //  WORK    (workspace) COMPLEX*16 array, dimension (2*N)
            //
            //  INFO    (output) INTEGER
            //          = 0:  successful exit
            //          < 0:  if INFO = -i, the i-th argument had an illegal value
            //
            //  =====================================================================

            // Test the input parameters.
            lda = a.LeadingDimension;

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
            else if (lda < Math.Max(1, n))
            {
                info = -4;
            }
            else if (Operations<A>.LessThan(anorm, zero))
            {
                info = -6;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZHECON", -info);
                return;
            }

            // Quick return if possible
            rcond = zero;
            if (n == 0)
            {
                // By convention the empty matrix is perfectly conditioned.
                rcond = one;
                return;
            }
            else if (Operations<A>.LessThanOrEqual(anorm, zero))
            {
                return;
            }

            // Check that the diagonal matrix d is nonsingular.
            if (upper)
            {
                // Upper triangular storage: examine d from bottom to top
                for (i = n - 1; i >= 0; --i)
                {
                    if (ipiv[i] > 0)
                    {
                        if (a[i, i] == zero)
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                // Lower triangular storage: examine d from top to bottom.
                for (i = 0; i < n; ++i)
                {
                    if (ipiv[i] > 0)
                    {
                        if (a[i, i] == zero)
                        {
                            return;
                        }
                    }
                }
            }

            // Estimate the 1-norm of the inverse.
            kase = 0;

            while (true)
            {
                // The estimator uses work[n..2n) as its own scratch vector and work[0..n) as the
                // vector to be transformed, so work must hold at least 2*N entries. Kase starts at
                // 0 so the first call initialises the estimate; each nonzero kase asks for
                // work[0..n) to be replaced by inv(A) times it.
                Zlacn2(n, work.From(n), work, ref ainvnm, ref kase, isave);

                if (kase == 0)
                {
                    break;
                }

                // Because A is Hermitian, inv(A) equals its conjugate transpose, so the same
                // one-column solve answers both kinds of request the estimator can make. The first
                // n entries of work are viewed as an N x 1 right-hand side and overwritten with
                // the solution.
                Zhetrs(uplo, n, 1, a, ipiv, work.AsArray2DFrom(0, n), out info);
            }

            // Compute the estimate of the reciprocal condition number.
            if (Operations<A>.NotEqualTo(ainvnm, zero))
            {
                // Dividing twice avoids forming ANORM * AINVNM, which could overflow where the two
                // separate quotients do not. ANORM is known to be positive here. For example,
                // AINVNM = 4 and ANORM = 5 give RCOND = 0.25 / 5 = 0.05.
                rcond = Operations<A>.Divide(Operations<A>.Divide(one, ainvnm), anorm);
            }

            return;
        }
    }
}
