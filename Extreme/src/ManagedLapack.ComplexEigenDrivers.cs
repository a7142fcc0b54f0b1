/*
 * Provides three complex eigenvalue drivers that share LAPACK-style conventions. Zggev scales the
 * pencil (H, T), balances it, makes T triangular with a QR step and applies the same transform to
 * H. It then reduces the pair to Hessenberg-triangular form, runs the QZ iteration and optionally
 * computes and back-transforms the left and right vectors. Zhetrd reduces a Hermitian matrix to
 * real tridiagonal form, handling panels of nb columns with Zlatrd plus a rank-2k update and
 * handing the last block to Zhetd2, which works one Householder reflector at a time. Zheevd scales
 * a Hermitian matrix, calls Zhetrd, then solves the tridiagonal problem with Dsterf (values only)
 * or Zstedc and Zunmtr (with vectors). In every driver, a length of -1 turns the call into a size
 * query that only writes the sizes into element 0 of the workspaces, and a bad argument is
 * reported through ManagedLapack.ReportError with the positive argument index.
 */
#nullable disable

using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using System;
using System.Runtime.CompilerServices;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Fills ALPHA and BETA for the m×m pencil (H, T) and optionally VSL and VSR, overwriting H
        /// and T on the way. A positive INFO maps a QZ failure to 1..m+1 and an eigenvector failure
        /// to m+2.
        /// </summary>
        public static void Zggev(
            char jobvsl, char jobvsr, int m, Array2D<Complex<A>> H, Array2D<Complex<A>> T, Array1D<Complex<A>> ALPHA, Array1D<Complex<A>> BETA,
            Array2D<Complex<A>> VSL, Array2D<Complex<A>> VSR, Array1D<Complex<A>> WORK, int LWORK, Array1D<A> RWORK, out int INFO)
        {
            INFO = 0;
            A ZERO = Operations<A>.Zero;
            A ONE = Operations<A>.One;
            Complex<A> CZERO = Complex<A>.Zero;
            Complex<A> CONE = Complex<A>.One;
            bool ilimit = false, ilvsl = false, ilvsr = false, ilascl = false, ilbscl = false, ilv = false;
            char chtemp = '\0';
            int icols = 0, iinfo = 0, ihi = 0, ijobvl = 0, ijobvr = 0, ileft = 0, ilo = 0, nvec = 0, iright = 0, irows = 0, irwrk = 0, itau = 0;
            int iwrk = 0, j = 0, jr = 0, maxwrk = 0, minwrk = 0;
            A ANRM = Operations<A>.Zero;
            A ANRMTO = Operations<A>.Zero;
            A BIGNUM = Operations<A>.Zero;
            A BNRM = Operations<A>.Zero;
            A BNRMTO = Operations<A>.Zero;
            A EPS = Operations<A>.Zero;
            A SMLNUM = Operations<A>.Zero;
            A TEMP = Operations<A>.Zero;
            Array1D<bool> LDUMMA = new Array1D<bool>(1);

            int _szH0 = H.LeadingDimension;
            int _szT0 = T.LeadingDimension;
            int _szVSL0 = VSL.LeadingDimension;
            int _szVSR0 = VSR.LeadingDimension;

            // Returns the squared modulus re² + im², not the modulus; the column normalisation
            // below compares and divides by this squared value.
            Func<Complex<A>, A> c1 = (Complex<A> a) => Operations<A>.Add(Operations<A>.Sqr(a.Re), Operations<A>.Sqr(a.Im));


            //
            //     Decode the input arguments
            //
            if (jobvsl == 'N')
            {
                // ijobvl and ijobvr only record whether the job character was valid (1 = 'N', 2 =
                // 'V', -1 = anything else) and are used only by the argument tests.
                ijobvl = 1;
                ilvsl = false;
            }
            else if (jobvsl == 'V')
            {
                ijobvl = 2;
                ilvsl = true;
            }
            else
            {
                ijobvl = -1;
                ilvsl = false;
            }

            if (jobvsr == 'N')
            {
                ijobvr = 1;
                ilvsr = false;
            }
            else if (jobvsr == 'V')
            {
                ijobvr = 2;
                ilvsr = true;
            }
            else
            {
                ijobvr = -1;
                ilvsr = false;
            }

            ilv = ilvsl || ilvsr;

            //     Test the input arguments
            INFO = 0;
            // A workspace query still runs the argument checks and writes maxwrk into WORK[0],
            // then returns before any matrix is read or written.
            ilimit = (LWORK == -1);
            // The tests run as one else-if chain, so INFO reports only the first bad argument.
            // Vector leading dimensions must be at least 1 even when no vectors are requested.
            if (ijobvl <= 0)
            {
                INFO = -1;
            }
            else if (ijobvr <= 0)
            {
                INFO = -2;
            }
            else if (m < 0)
            {
                INFO = -3;
            }
            else if (_szH0 < Math.Max(1, m))
            {
                INFO = -5;
            }
            else if (_szT0 < Math.Max(1, m))
            {
                INFO = -7;
            }
            else if ((_szVSL0 < 1) || (ilvsl && (_szVSL0 < m)))
            {
                INFO = -11;
            }
            else if ((_szVSR0 < 1) || (ilvsr && (_szVSR0 < m)))
            {
                INFO = -13;
            }

            //
            //     Compute workspace
            //     (The workspace is computed assuming ILO = 1 and IHI = N,
            //     the worst case.)
            //
            if (INFO == 0)
            {
                // minwrk is the hard minimum, e.g. m = 5 gives 10. maxwrk adds Ilaenv block-size
                // estimates and is stored in WORK[0] before the LWORK test, so a query receives it
                // even with LWORK = -1.
                minwrk = Math.Max(1, 2 * m);
                maxwrk = Math.Max(1,
                    m + m * ManagedLapack<A>.Ilaenv(1, "ZGEQRF", " ", m, 1, m, 0));
                maxwrk = Math.Max(maxwrk, m + m * ManagedLapack<A>.Ilaenv(1, "ZUNMQR", " ", m, 1, m, 0));
                if (ilvsl)
                {
                    maxwrk = Math.Max(maxwrk, m + m * ManagedLapack<A>.Ilaenv(1, "ZUNGQR", " ", m, 1, m, -1));
                }
                WORK[0] = Operations<Complex<A>>.FromInt32(maxwrk);

                if ((LWORK < minwrk) && !ilimit)
                {
                    INFO = -15;
                }

            }

            // On an argument error nothing has been modified except WORK[0].
            if (INFO != 0)
            {
                ManagedLapack.ReportError("ZGGEV ", -INFO);
                return;
            }

            if (ilimit)
            {
                return;
            }

            //     Quick return if possible
            if (m == 0)
            {
                return;
            }

            //     Get machine constants
            EPS = Operations<A>.Multiply(ManagedLapack<A>.Dlamch('E'), ManagedLapack<A>.Dlamch('B'));
            SMLNUM = ManagedLapack<A>.Dlamch('S');
            BIGNUM = Operations<A>.Divide(ONE, SMLNUM);
            ManagedLapack<A>.Dlabad(ref SMLNUM, ref BIGNUM);
            SMLNUM = Operations<A>.Divide(Operations<A>.Sqrt.Invoke(SMLNUM), EPS);
            BIGNUM = Operations<A>.Divide(ONE, SMLNUM);

            //     Scale H if max element outside range [SMLNUM,BIGNUM]
            ANRM = ManagedLapack<A>.Zlange((MatrixNorm)3, m, m, H, RWORK);
            ilascl = false;
            if (Operations<A>.GreaterThan(ANRM, ZERO) && Operations<A>.LessThan(ANRM, SMLNUM))
            {
                ANRMTO = SMLNUM;
                ilascl = true;
            }
            else if (Operations<A>.GreaterThan(ANRM, BIGNUM))
            {
                ANRMTO = BIGNUM;
                ilascl = true;
            }

            if (ilascl)
            {
                ManagedLapack<A>.Zlascl('G', 0, 0, ANRM, ANRMTO, m, m, H, out iinfo);
            }

            //     Scale T if max element outside range [SMLNUM,BIGNUM]
            BNRM = ManagedLapack<A>.Zlange((MatrixNorm)3, m, m, T, RWORK);
            ilbscl = false;
            if (Operations<A>.GreaterThan(BNRM, ZERO) && Operations<A>.LessThan(BNRM, SMLNUM))
            {
                BNRMTO = SMLNUM;
                ilbscl = true;
            }
            else if (Operations<A>.GreaterThan(BNRM, BIGNUM))
            {
                BNRMTO = BIGNUM;
                ilbscl = true;
            }

            if (ilbscl)
            {
                ManagedLapack<A>.Zlascl('G', 0, 0, BNRM, BNRMTO, m, m, T, out iinfo);
            }

            //     Permute the matrix to make it more nearly triangular
            //     (Real Workspace: need 6*N)
            ileft = 0;
            // RWORK layout: [0, m) holds the left permutation data, [m, 2m) the right data, and
            // scratch for the balancing, QZ and eigenvector stages starts at 2m. Zggbak later
            // reads the first two segments, so scratch must not overlap them.
            iright = m;
            irwrk = iright + m;
            ManagedLapack<A>.Zggbal('P', m, H, T, out ilo, out ihi, RWORK.From(ileft), RWORK.From(iright), RWORK.From(irwrk), out iinfo);
            // ilo and ihi come back 1-based, hence every ilo - 1 offset below. With vectors, icols
            // reaches from ilo to the last column so the Q^H update covers every column later
            // touched on the full matrices. Example: m = 6, ilo = 2, ihi = 5 gives irows = 4 and
            // icols = 5 (or 4 without vectors).
            irows = ihi - ilo + 1;
            if (ilv)
            {
                icols = m + 1 - ilo;
            }
            else
            {
                icols = irows;
            }

            //     Reduce T to triangular form (QR decomposition)
            itau = 0;
            // WORK layout: the irows tau values at [0, irows), then scratch from iwrk, with LWORK
            // - iwrk passed as the remaining length.
            iwrk = itau + irows;
            // The reflectors stay stored below T's diagonal. Zunmqr and the VSL copy must read
            // them before Zgghrd overwrites that part of T.
            ManagedLapack<A>.Zgeqrf(irows, icols, T.From(ilo - 1, ilo - 1), WORK.From(itau), WORK.From(iwrk), LWORK - iwrk, out iinfo);

            //     Apply the unitary transformation to H
            ManagedLapack<A>.Zunmqr(MatrixOperationSide.Left, TransposeOperation.ConjugateTranspose, irows, icols, irows, T.From(ilo - 1, ilo - 1), WORK.From(itau), H.From(ilo - 1, ilo - 1), WORK.From(iwrk), LWORK - iwrk, out iinfo);

            //     Initialize VSL
            if (ilvsl)
            {
                // VSL starts as the identity. The strictly lower reflector part of T's block is
                // copied into the matching block of VSL, and Zungqr expands it in place into Q so
                // later stages accumulate onto it.
                ManagedLapack<A>.Zlaset(MatrixTriangle.Full, m, m, CZERO, CONE, VSL);
                if (irows > 1)
                {
                    ManagedLapack<A>.Zlacpy(MatrixTriangle.Lower, irows - 1, irows - 1, T.From(ilo, ilo - 1), VSL.From(ilo, ilo - 1));
                }

                ManagedLapack<A>.Zungqr(irows, irows, irows, VSL.From(ilo - 1, ilo - 1), WORK.From(itau), WORK.From(iwrk), LWORK - iwrk, out iinfo);
            }

            //     Initialize VSR
            if (ilvsr)
            {
                // VSR starts as the identity; only Zgghrd and Zhgeqz accumulate right
                // transformations into it.
                ManagedLapack<A>.Zlaset(MatrixTriangle.Full, m, m, CZERO, CONE, VSR);
            }

            //     Reduce to generalized Hessenberg form
            if (ilv)
            {
                // With vectors, the full m×m matrices are reduced between ilo and ihi so VSL and
                // VSR accumulate consistently. Without vectors, only the irows block is reduced,
                // addressed as 1..irows of the submatrix.
                ManagedLapack<A>.Zgghrd(jobvsl, jobvsr, m, ilo, ihi, H, T, VSL, VSR, out iinfo);
            }
            else
            {
                ManagedLapack<A>.Zgghrd('N', 'N', irows, 1, irows, H.From(ilo - 1, ilo - 1), T.From(ilo - 1, ilo - 1), VSL, VSR, out iinfo);
            }

            //     Perform QZ algorithm (compute eigenvalues, and optionally,
            //     the Schur form and Schur vectors)
            iwrk = itau;
            // 'S' also requests the Schur form of H and T, which the eigenvector step reads; 'E'
            // computes eigenvalues only.
            if (ilv)

            {
                chtemp = 'S';

            }
            else
            {
                chtemp = 'E';
            }

            ManagedLapack<A>.Zhgeqz(chtemp, jobvsl, jobvsr, m, ilo, ihi, H, T, ALPHA, BETA, VSL, VSR, WORK.From(iwrk), LWORK - iwrk, RWORK.From(irwrk), out iinfo);
            // Example with m = 4: iinfo 3 gives INFO 3, iinfo 6 gives INFO 2, and any other
            // nonzero code gives INFO 5. On any QZ failure the eigenvector step is skipped but the
            // scaling is still undone below.
            if (iinfo != 0)
            {
                if ((iinfo > 0) && (iinfo <= m))
                {
                    INFO = iinfo;

                }
                else if ((iinfo > m) && (iinfo <= 2 * m))
                {
                    INFO = iinfo - m;

                }
                else
                {
                    INFO = m + 1;
                }

            }
            else if (ilv)
            {
                //     Compute eigenvectors
                if (ilvsl)
                {
                    // 'B', 'L' or 'R' selects both, left or right vectors and is converted to a
                    // side value by DecodeMatrixOperationSide. VSL and VSR then hold the vectors
                    // in place of the Schur vectors.
                    if (ilvsr)
                    {
                        chtemp = 'B';

                    }
                    else
                    {
                        chtemp = 'L';
                    }
                }
                else
                {
                    chtemp = 'R';
                }

                ManagedLapack<A>.Ztgevc(ManagedLapack.DecodeMatrixOperationSide(chtemp), 'B', LDUMMA, m, H, T, VSL, VSR, m, out nvec, WORK.From(iwrk),
                    RWORK.From(irwrk), out iinfo);
                if (iinfo != 0)
                {
                    // An eigenvector failure is reported as m + 2, leaving VSL and VSR without the
                    // back-transform and normalisation.
                    INFO = m + 2;
                }
                else
                {
                    //     Undo balancing on VSL and VSR and normalization
                    if (ilvsl)
                    {
                        // Zggbak undoes the balancing permutation using the data Zggbal stored at
                        // RWORK[0] and RWORK[m]. Each column is then divided by its largest
                        // squared modulus; e.g. a largest entry of modulus 2 gives TEMP = 4 and
                        // the column is multiplied by 0.25. Columns whose TEMP is below SMLNUM,
                        // including zero columns, are left unchanged, so no tiny divisor is used.
                        ManagedLapack<A>.Zggbak('P', MatrixOperationSide.Left, m, ilo, ihi, RWORK.From(ileft), RWORK.From(iright), m, VSL, out iinfo);
                        for (j = 0; j <= m - 1; j++)
                        {
                            Array1D<Complex<A>> VSLcol_j = VSL.Column(j);
                            TEMP = ZERO;
                            for (jr = 0; jr <= m - 1; jr++)
                            {
                                TEMP = Math<A>.Max(TEMP, c1(VSLcol_j[jr]));
                            }
                            if (!Operations<A>.LessThan(TEMP, SMLNUM))
                            {
                                TEMP = Operations<A>.Divide(ONE, TEMP);
                                BlasVectorKernels<A>.Zscal(m, new Complex<A>(TEMP), VSLcol_j);
                            }
                        }
                    }

                    if (ilvsr)
                    {
                        // The right vectors get the same permutation undo and the same column
                        // scaling as the left ones.
                        ManagedLapack<A>.Zggbak('P', MatrixOperationSide.Right, m, ilo, ihi, RWORK.From(ileft), RWORK.From(iright), m, VSR, out iinfo);
                        for (j = 0; j <= m - 1; j++)
                        {
                            Array1D<Complex<A>> VSRcol_j = VSR.Column(j);
                            TEMP = ZERO;
                            for (jr = 0; jr <= m - 1; jr++)
                            {
                                TEMP = Math<A>.Max(TEMP, c1(VSRcol_j[jr]));
                            }
                            if (!Operations<A>.LessThan(TEMP, SMLNUM))
                            {
                                TEMP = Operations<A>.Divide(ONE, TEMP);
                                BlasVectorKernels<A>.Zscal(m, new Complex<A>(TEMP), VSRcol_j);
                            }
                        }
                    }
                }
            }

            //     Undo scaling
            if (ilascl)
            {
                // ALPHA is viewed as an m×1 matrix and multiplied by ANRM/ANRMTO, reversing the
                // earlier scaling of H; BETA is treated likewise with T's factors.
                ManagedLapack<A>.Zlascl('G', 0, 0, ANRMTO, ANRM, m, 1, ALPHA.AsArray2DFrom(0, m), out iinfo);
            }

            if (ilbscl)
            {
                ManagedLapack<A>.Zlascl('G', 0, 0, BNRMTO, BNRM, m, 1, BETA.AsArray2DFrom(0, m), out iinfo);
            }

            // WORK[0] is rewritten with maxwrk because the called routines used WORK[0] as
            // scratch.
            WORK[0] = Operations<Complex<A>>.FromInt32(maxwrk);
        }

        /// <summary>
        /// Unblocked reduction of the Hermitian matrix a to real tridiagonal form. d receives n
        /// diagonal entries, e and tau receive n - 1 off-diagonal values and reflector scalars, and
        /// the reflector vectors stay in a outside the tridiagonal band. The opposite triangle of a
        /// is never read.
        /// </summary>
        public static void Zhetd2(
            MatrixTriangle uplo, int n, Array2D<Complex<A>> a, Array1D<A> d, Array1D<A> e,
            Array1D<Complex<A>> tau, out int INFO)
        {
            INFO = 0;
            LinearAlgebraOperations<A> LAO = CoreImplementations<A>.LinearAlgebra;
            Complex<A> ONE = Complex<A>.One;
            Complex<A> ZERO = Complex<A>.Zero;
            // HALF is the complex value 0.5 used in w := x - ½·tau·(x^H v)·v.
            Complex<A> HALF = new Complex<A>(Operations<A>.FromDouble.Invoke(0.5), Operations<A>.Zero);
            bool upper = false;
            int _szA0 = a.LeadingDimension;

            int i = 0;
            Complex<A> TAUI = Complex<A>.Zero;
            Complex<A> ALPHA = Complex<A>.Zero;
            INFO = 0;

            upper = uplo == MatrixTriangle.Upper;
            if (!upper && uplo != MatrixTriangle.Lower)
            {
                INFO = -1;
            }
            else if (n < 0)
            {
                INFO = -2;
            }
            else if (_szA0 < Math.Max(1, n))
            {
                INFO = -4;
            }
            if ((INFO != 0))
            {
                ManagedLapack.ReportError("ZHETD2", -INFO);

                return;

            }

            //     Quick return if possible
            if (n <= 0)
            {
                return;
            }
            // The upper case runs from the last column down to the first. Diagonal entries are
            // forced real because a Hermitian diagonal's imaginary part is ignored.
            if (upper)
            {
                //     Reduce the upper triangle of A
                a[n - 1, n - 1] = new Complex<A>(a[n - 1, n - 1].Re);

                for (i = n - 2; i >= 0; i--)
                {
                    //     Generate elementary reflector H(i) = I - tau * v * v**H
                    //     to annihilate A(1:i-1,i+1)
                    ALPHA = a[i, i + 1];
                    // The reflector has order i + 1: ALPHA is a[i, i+1] and the vector is rows
                    // 0..i-1 of column i+1. On return ALPHA holds the real value that becomes
                    // e[i].
                    ManagedLapack<A>.Zlarfg(i + 1, ref ALPHA, (ArraySlice<Complex<A>>)a.Column(i + 1), out TAUI);

                    e[i] = ALPHA.Re;
                    // A zero TAUI means H(i) is the identity, so the two-sided update is skipped
                    // and only a[i, i] is made real.
                    if (TAUI != ZERO)
                    {
                        //     Apply H(i) from both sides to A(1:i,1:i)
                        a[i, i + 1] = ONE;

                        //     Compute  x := tau * A * v  storing x in TAU(1:i)
                        LAO.HermitianMultiplyAndAddInPlace(uplo, i + 1, TAUI, a,
                             a.Column(i + 1), ZERO, tau);

                        //     Compute  w := x - 1/2 * tau * (x**H * v) * v
                        ALPHA = -Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(HALF, TAUI), LAO.ConjugateDotProduct(i + 1, tau, a.Column(i + 1)));

                        LAO.MultiplyAndAddInPlace(i + 1, ALPHA, a.Column(i + 1), tau);
                        //     Apply the transformation as a rank-2 update:
                        //        A := A - v * w**H - w * v**H

                        LAO.HermitianRankUpdate(uplo, i + 1, -ONE, a.Column(i + 1), tau, a);
                    }
                    else
                    {
                        a[i, i] = new Complex<A>(a[i, i].Re);
                    }

                    // d[i + 1] can be read here because the update for this step has finished
                    // changing a[i+1, i+1]; d[0] is read after the loop.
                    a[i, i + 1] = new Complex<A>(e[i]);
                    d[i + 1] = a[i + 1, i + 1].Re;
                    tau[i] = TAUI;
                }

                d[0] = a[0, 0].Re;
            }
            else
            {
                //     Reduce the lower triangle of A
                a[0, 0] = new Complex<A>(a[0, 0].Re);
                // The lower case runs from the first column forward, with the reflector for column
                // i acting on rows i+1..n-1.
                for (i = 0; i <= n - 2; i++)
                {
                    //     Generate elementary reflector H(i) = I - tau * v * v**H
                    //     to annihilate A(i+2:n,i)
                    ALPHA = a[i + 1, i];
                    // Math.Min keeps the vector start inside the matrix on the last step. With i =
                    // n - 2 the reflector order is 1, the vector is empty and its start row is
                    // irrelevant.
                    ManagedLapack<A>.Zlarfg(n - i - 1, ref ALPHA, (ArraySlice<Complex<A>>)a.ColumnFrom(Math.Min(i + 3, n) - 1, i), out TAUI);

                    e[i] = ALPHA.Re;
                    if (TAUI != ZERO)
                    {
                        //     Apply H(i) from both sides to A(i+1:n,i+1:n)
                        a[i + 1, i] = ONE;

                        //     Compute  x := tau * A * v  storing y in TAU(i:n-1)
                        LAO.HermitianMultiplyAndAddInPlace(uplo, n - i - 1, TAUI, a.From(i + 1, i + 1),
                             a.ColumnFrom(i + 1, i), ZERO, tau.From(i));

                        //     Compute  w := x - 1/2 * tau * (x**H * v) * v
                        ALPHA = -Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(HALF, TAUI), LAO.ConjugateDotProduct(n - i - 1, tau.From(i), a.ColumnFrom(i + 1, i)));

                        LAO.MultiplyAndAddInPlace(n - i - 1, ALPHA, a.ColumnFrom(i + 1, i), tau.From(i));

                        //     Apply the transformation as a rank-2 update:
                        //        A := A - v * w**H - w * v**H

                        LAO.HermitianRankUpdate(uplo, n - i - 1, -ONE, a.ColumnFrom(i + 1, i), tau.From(i), a.From(i + 1, i + 1));
                    }

                    else
                    {
                        // With no reflector the next diagonal entry is still made real, as the
                        // upper case does.
                        a[i + 1, i + 1] = new Complex<A>(a[i + 1, i + 1].Re);
                    }

                    a[i + 1, i] = new Complex<A>(e[i]);
                    d[i] = a[i, i].Re;
                    tau[i] = TAUI;
                }

                d[n - 1] = a[n - 1, n - 1].Re;
            }
        }

        /// <summary>
        /// Blocked reduction of a Hermitian matrix to tridiagonal form with the same outputs as
        /// Zhetd2. Panels of nb columns are reduced by Zlatrd and applied as a rank-2k update, and
        /// the remaining block goes to Zhetd2. work needs n·nb entries for the blocked path.
        /// </summary>
        public static void Zhetrd(
            MatrixTriangle uplo, int n, Array2D<Complex<A>> a, Array1D<A> d, Array1D<A> e,
            Array1D<Complex<A>> tau, Array1D<Complex<A>> work, int lwork, out int INFO)
        {
            INFO = 0;

            LinearAlgebraOperations<A> LAO = CoreImplementations<A>.LinearAlgebra;

            A ONE = Operations<A>.One;
            Complex<A> ZONE = Complex<A>.One;
            bool upper = false, lquery = false;
            int _szA0 = a.LeadingDimension;

            int i = 0, iinfo = 0, iws = 0, j = 0, kk = 0, ldwork = 0, lwkopt = 0, nb = 0, nbmin = 0, nx = 0;

            //
            //     Test the input parameters
            //
            INFO = 0;
            lquery = lwork == -1;
            upper = uplo == MatrixTriangle.Upper;
            if (!upper && uplo != MatrixTriangle.Lower)
            {
                INFO = -1;
            }
            else if (n < 0)
            {
                INFO = -2;
            }
            else if (_szA0 < Math.Max(1, n))
            {
                INFO = -4;
            }
            else if ((lwork < 1) && !lquery)
            {
                INFO = -9;
            }
            if (INFO == 0)
            {
                //    Determine the block size.
                nb = ManagedLapack<A>.Ilaenv(1, "ZHETRD", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1);
                // lwkopt = n·nb is reported in work[0] both for a query and at the end.
                lwkopt = n * nb;
                work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
            }

            if ((INFO != 0))
            {
                ManagedLapack.ReportError("ZHETRD", -INFO);
                return;
            }
            else if (lquery)
            {
                return;
            }

            //    Quick return if possible
            if (n == 0)
            {
                // For n = 0 the reported size is 1 rather than 0.
                work[0] = Operations<Complex<A>>.FromInt32(1);
                return;
            }

            // The defaults nx = n and iws = 1 select the purely unblocked path.
            nx = n;
            iws = 1;

            // Blocking is used only when 1 < nb < n and the crossover nx is below n. If lwork is
            // short, nb shrinks to lwork / n; e.g. n = 100 with lwork = 1000 gives nb = 10. The
            // code falls back to unblocked if that is under the minimum from Ilaenv(2).
            if (nb > 1 && nb < n)
            {
                //     Determine when to cross over from blocked to unblocked code
                //     (last block is always handled by unblocked code).

                nx = Math.Max(nb, ManagedLapack<A>.Ilaenv(3, "ZHETRD", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1));
                if (nx < n)
                {
                    //Determine if workspace is large enough for blocked code.
                    ldwork = n;
                    iws = ldwork * nb;
                    if (lwork < iws)
                    {
                        //Not enough workspace to use optimal NB:  determine the
                        //minimum value of NB, and reduce NB or force use of
                        //unblocked code by setting NX = N.
                        nb = Math.Max(lwork / ldwork, 1);
                        nbmin = ManagedLapack<A>.Ilaenv(2, "ZHETRD", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1);
                        if (nb < nbmin)
                        {
                            nx = n;
                        }
                    }
                }
                else
                {
                    nx = n;
                }
            }
            else
            {
                // nb is at least 1 on every path, so the nb > 0 branch of each loop condition is
                // the one that applies.
                nb = 1;
            }

            if (upper)
            {
                //     Reduce the upper triangle of A.
                //     Columns 1:kk are handled by the unblocked method.
                kk = n - (n - nx + nb - 1) / nb * nb;
                i = n - nb;
                while (nb > 0 ? i >= kk : i <= kk)
                {
                    //     Reduce columns i:i+nb-1 to tridiagonal form and form the
                    //     matrix W which is needed to update the unreduced part of
                    //     the matrix
                    ManagedLapack<A>.Zlatrd(uplo, i + nb, nb, a, e, tau, work.AsArray2DFrom(0, ldwork));

                    //     Update the unreduced submatrix A(1:i-1,1:i-1), using an
                    //     update of the form:  A := A - V*W**H - W*V**H
                    LAO.HermitianRankUpdate(uplo, TransposeOperation.None,
                        i, nb, -ZONE, a.From(0, i), work.AsArray2DFrom(0, ldwork), ONE, a);

                    //     Copy the superdiagonal elements back into A, and diagonal
                    //     elements into D
                    for (j = i; j < i + nb; j++)
                    {
                        a[j - 1, j] = new Complex<A>(e[j - 1]);
                        d[j] = a[j, j].Re;
                    }

                    i -= nb;
                }

                //     Use unblocked code to reduce the last or only block
                ManagedLapack<A>.Zhetd2(uplo, kk, a, d, e, tau, out iinfo);
            }
            else
            {
                //     Reduce the lower triangle of A
                i = 0;
                // The lower loop steps i by nb while i ≤ n - nx - 1. For n = 100 and nx = nb = 32
                // it handles panels at 0, 32 and 64 and leaves the trailing 4×4 block to Zhetd2.
                // Because nx ≥ nb, j + 1 stays at most n - 1.
                while (nb > 0 ? i <= n - nx - 1 : i >= n - nx - 1)
                {
                    //     Reduce columns i:i+nb-1 to tridiagonal form and form the
                    //     matrix W which is needed to update the unreduced part of
                    //     the matrix
                    ManagedLapack<A>.Zlatrd(uplo, n - i, nb, a.From(i, i), e.From(i), tau.From(i), work.AsArray2DFrom(0, ldwork));

                    //     Update the unreduced submatrix A(i+nb:n,i+nb:n), using
                    //     an update of the form:  A := A - V*W**H - W*V**H
                    LAO.HermitianRankUpdate(uplo, TransposeOperation.None,
                        n - i - nb, nb, -ZONE, a.From(i + nb, i), work.AsArray2DFrom(nb, ldwork), ONE, a.From(i + nb, i + nb));

                    //     Copy the subdiagonal elements back into A, and diagonal
                    //     elements into D
                    for (j = i; j < i + nb; j++)
                    {
                        a[j + 1, j] = new Complex<A>(e[j]);
                        d[j] = a[j, j].Re;
                    }

                    i += nb;
                }

                //Use unblocked code to reduce the last or only block.
                ManagedLapack<A>.Zhetd2(uplo, n - i, a.From(i, i), d.From(i), e.From(i), tau.From(i), out iinfo);
            }

            work[0] = Operations<Complex<A>>.FromInt32(lwkopt);
        }

        /// <summary>
        /// Computes all eigenvalues of the Hermitian matrix a into W and, when jobz is 'V',
        /// overwrites a with the eigenvectors. Three workspaces are used, each with its own minimum
        /// length, and a positive INFO comes from the tridiagonal solver.
        /// </summary>
        public static void Zheevd(
            char jobz, MatrixTriangle uplo, int n, Array2D<Complex<A>> a, Array1D<A> W,
             Array1D<Complex<A>> WORK, int LWORK, Array1D<A> RWORK, int LRWORK,
             Array1D<int> IWORK, int LIWORK, out int INFO)
        {
            INFO = 0;
            A ZERO = Operations<A>.Zero;
            A ONE = Operations<A>.One;
            Complex<A> CONE = Complex<A>.One;
            bool lower = false, wantz = false, lquery = false;
            int _szA0 = a.LeadingDimension;

            int iinfo = 0, imax = 0, inde = 0, indrwk = 0, indtau = 0, indwk2 = 0, indwrk = 0, iscale = 0, liopt = 0, liwmin = 0;
            int llrwork = 0, llwork = 0, llwrk2 = 0, lopt = 0, lropt = 0, lrwmin = 0, lwmin = 0;
            A ANRM = Operations<A>.Zero;
            A BIGNUM = Operations<A>.Zero;
            A EPS = Operations<A>.Zero;
            A RMAX = Operations<A>.Zero;
            A RMIN = Operations<A>.Zero;
            A SAFMIN = Operations<A>.Zero;
            A SIGMA = Operations<A>.Zero;
            A SMLNUM = Operations<A>.Zero;

            wantz = jobz == 'V';
            lower = (uplo == MatrixTriangle.Lower);
            // A -1 in any of the three lengths makes the call a query for all of them.
            lquery = (((LWORK == -1) || (LRWORK == -1)) || (LIWORK == -1));
            INFO = 0;
            if (!wantz && jobz != 'N')
            {
                INFO = -1;
            }
            else if (!lower && uplo != MatrixTriangle.Upper)
            {
                INFO = -2;
            }
            else if (n < 0)
            {
                INFO = -3;
            }
            else if (_szA0 < Math.Max(1, n))
            {
                INFO = -5;
            }

            if ((INFO == 0))
            {
                if (n <= 1)
                {
                    lwmin = 1;
                    lrwmin = 1;
                    liwmin = 1;
                    lopt = lwmin;
                    lropt = lrwmin;
                    liopt = liwmin;
                }
                else
                {
                    if (wantz)
                    {
                        // Example n = 10 with vectors: lwmin = 120, lrwmin = 251 and liwmin = 53;
                        // without vectors they are 11, 10 and 1. The sizes match the workspace
                        // layout set up before the Zhetrd call.
                        lwmin = 2 * n + n * n;
                        lrwmin = 5 * n + 2 * (int)Elementary.Pow((double)n, 2) + 1;
                        liwmin = 5 * n + 3;
                    }
                    else
                    {
                        lwmin = n + 1;
                        lrwmin = n;
                        liwmin = 1;
                    }

                    // The optimal complex length covers tau plus an Ilaenv block size. All three
                    // optimal sizes are written before the length tests, so a query receives them.
                    lopt = Math.Max(lwmin, n + ManagedLapack<A>.Ilaenv(1, "ZHETRD", ManagedLapack.Encode(uplo).ToString(), n, -1, -1, -1));
                    lropt = lrwmin;
                    liopt = liwmin;
                }

                WORK[0] = Operations<Complex<A>>.FromInt32(lopt);
                RWORK[0] = Operations<A>.FromInt32(lropt);
                IWORK[0] = liopt;

                if (LWORK < lwmin && !lquery)
                {
                    INFO = -8;
                }
                else if (LRWORK < lrwmin && !lquery)
                {
                    INFO = -10;
                }
                else if (LIWORK < liwmin && !lquery)
                {
                    INFO = -12;
                }
            }

            if ((INFO != 0))
            {
                ManagedLapack.ReportError("ZHEEVD", -INFO);
                return;
            }
            else if (lquery)
            {
                return;
            }
            //    Quick return if possible
            if (n == 0)
            {
                return;
            }
            if (n == 1)
            {
                // For n = 1 the eigenvalue is the real part of the single entry and the
                // eigenvector is 1.
                W[0] = a[0, 0].Re;

                if (wantz)
                {
                    a[0, 0] = CONE;
                }
                return;
            }
            //     Get machine constants.

            SAFMIN = ManagedLapack<A>.Dlamch("Safe minimum");
            EPS = ManagedLapack<A>.Dlamch("Precision");

            // RMIN = sqrt(SAFMIN/EPS) and RMAX = 1/RMIN. A norm outside [RMIN, RMAX] is moved to
            // the nearer end by the factor SIGMA.
            SMLNUM = Operations<A>.Divide(SAFMIN, EPS);
            BIGNUM = Operations<A>.Divide(ONE, SMLNUM);
            RMIN = Operations<A>.Sqrt.Invoke(SMLNUM);
            RMAX = Operations<A>.Sqrt.Invoke(BIGNUM);

            //     Scale matrix to allowable range, if necessary.
            ANRM = ManagedLapack<A>.Zlanhe((MatrixNorm)3, uplo, n, a, RWORK);
            iscale = 0;
            if (Operations<A>.GreaterThan(ANRM, ZERO) && Operations<A>.LessThan(ANRM, RMIN))
            {
                iscale = 1;
                SIGMA = Operations<A>.Divide(RMIN, ANRM);
            }
            else if (Operations<A>.GreaterThan(ANRM, RMAX))
            {
                iscale = 1;
                SIGMA = Operations<A>.Divide(RMAX, ANRM);
            }

            if ((iscale == 1))
            {
                // Only the triangle named by uplo is scaled, by SIGMA/1. INFO receives Zlascl's
                // status here and is overwritten later by the solver.
                ManagedLapack<A>.Zlascl(ManagedLapack.Encode(uplo), 0, 0, ONE, SIGMA, n, n, a, out INFO);
            }

            //     Call ZHETRD to reduce Hermitian matrix to tridiagonal form.

            inde = 0;
            // RWORK holds e at [0, n) with solver scratch from n. WORK holds tau at [0, n), the
            // n×n tridiagonal eigenvector matrix at [n, n + n²) and scratch after that, matching
            // lwmin = 2n + n².
            indtau = 0;
            indwrk = indtau + n;
            indrwk = inde + n;
            indwk2 = indwrk + n * n;
            llwork = LWORK - indwrk;
            llwrk2 = LWORK - indwk2;
            llrwork = LRWORK - indrwk;

            // Zhetrd writes the diagonal directly into W, which the solver then overwrites with
            // the eigenvalues.
            ManagedLapack<A>.Zhetrd(uplo, n, a, W, RWORK.From(inde), WORK.From(indtau), WORK.From(indwrk), llwork, out iinfo);

            //     For eigenvalues only, call DSTERF.  For eigenvectors, first call
            //     ZSTEDC to generate the eigenvector matrix, WORK(INDWRK), of the
            //     tridiagonal matrix, then call ZUNMTR to multiply it to the
            //     Householder transformations represented as Householder vectors in A.

            if (!wantz)
            {
                ManagedLapack<A>.Dsterf(n, W, RWORK.From(inde), out INFO);
            }
            else
            {
                // Zstedc builds the tridiagonal eigenvectors in WORK and Zunmtr multiplies them by
                // the reflectors left in a and tau. The copy into a must come last because it
                // destroys those reflectors.
                ManagedLapack<A>.Zstedc('I', n, W, RWORK.From(inde), WORK.AsArray2DFrom(indwrk, n), WORK.From(indwk2), llwrk2, RWORK.From(indrwk), llrwork, IWORK, LIWORK, out INFO);
                ManagedLapack<A>.Zunmtr(MatrixOperationSide.Left, uplo, TransposeOperation.None, n, n, a, WORK.From(indtau), WORK.AsArray2DFrom(indwrk, n), WORK.From(indwk2), llwrk2, out iinfo);
                ManagedLapack<A>.Zlacpy(MatrixTriangle.Full, n, n, WORK.AsArray2DFrom(indwrk, n), a);
            }

            //     If matrix was scaled, then rescale eigenvalues appropriately.
            if ((iscale == 1))
            {
                // On solver failure only the first INFO - 1 eigenvalues are rescaled by 1/SIGMA;
                // e.g. INFO = 4 rescales 3.
                if (INFO == 0)
                {
                    imax = n;
                }
                else
                {
                    imax = INFO - 1;
                }
                CoreImplementations<A>.LinearAlgebra.MultiplyInPlace(imax, Operations<A>.Divide(ONE, SIGMA), W);
            }

            // The optimal sizes are reported again because the called routines used element 0 of
            // each workspace.
            WORK[0] = Operations<Complex<A>>.FromInt32(lopt);
            RWORK[0] = Operations<A>.FromInt32(lropt);
            IWORK[0] = liopt;

        }

    }
}
