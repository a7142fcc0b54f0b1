/*
 * Inverts, reorders, finds eigenvectors of, estimates the condition of and solves with complex
 * triangular matrices stored in Array2D views, following LAPACK argument and error conventions.
 * Each public method first checks its arguments in a fixed order, reports the first failure
 * through ManagedLapack.ReportError and returns. It then handles N == 0 and, where relevant, a
 * zero diagonal before doing any arithmetic. The numerical work goes to the shared
 * LinearAlgebraOperations instance from CoreImplementations<A> and to sibling routines such as
 * Ztrti2, Zlatrs, Zlacn2 and Zrot. These act in place on sub-views made with From, Column and
 * RowFrom, so writing through a view changes the caller's matrix.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Inverts the triangular matrix in place, replacing the stored triangle of MatrixA by its
        /// inverse. o_INFO is 0 on success, or -k when argument k is invalid (UPLO 1, DIAG 2, N 3,
        /// leading dimension 5). It is the 1-based index of the first zero diagonal entry when the
        /// matrix is singular; MatrixA is then left untouched.
        /// </summary>
        public static void Ztrtri( MatrixTriangle UPLO, MatrixDiagonal DIAG, Int32 N, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> MatrixA, out Int32 o_INFO )
        {
            o_INFO = 0;
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> p_rOper = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;
            Extreme.Mathematics.Complex<A> c_One = Extreme.Mathematics.Complex<A>.One;
            Extreme.Mathematics.Complex<A> c_Zero = Extreme.Mathematics.Complex<A>.Zero;
            Boolean f_NOUNIT = false;
            Boolean f_UPPER = false;
            Int32 J = 0;
            Int32 JB = 0;
            Int32 NB = 0;
            Int32 f_LDA = MatrixA.LeadingDimension;
            o_INFO = 0;
            f_UPPER = UPLO == MatrixTriangle.Upper;
            f_NOUNIT = DIAG == MatrixDiagonal.NonUnit;
            // The checks are nested, so only the first failing argument is recorded and later
            // arguments are not examined once one fails.
            if ( !( f_UPPER ) && ( UPLO != MatrixTriangle.Lower ) )
            {
                o_INFO = -1;
            }
            else
            {
                if ( !( ( f_NOUNIT || ( DIAG == MatrixDiagonal.Unit ) ) ) )
                {
                    o_INFO = -2;
                }
                else
                {
                    if ( N < 0 )
                    {
                        o_INFO = -3;
                    }
                    else
                    {
                        // The leading dimension must be at least max(1, N), so even an empty
                        // matrix needs a stride of at least 1.
                        if ( f_LDA < System.Math.Max( 1, N ) )
                        {
                            o_INFO = -5;
                        };
                    };
                };
            };
            if ( o_INFO != 0 )
            {
                // ReportError receives the positive argument position, e.g. 5 for a short leading
                // dimension. The method then returns with o_INFO still negative.
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError( "ZTRTRI", -o_INFO );
                return;
            };
            if ( N == 0 )
            {
                return;
            };
            // Singularity is tested only for a non-unit diagonal. With DIAG Unit the diagonal is
            // taken as ones and is not examined.
            if ( f_NOUNIT )
            {
                o_INFO = 1;
                // o_INFO doubles as the 1-based loop counter, so an early return leaves it at the
                // position of the zero: a zero at MatrixA[2,2] returns o_INFO = 3.
                for ( ; o_INFO <= N; o_INFO = ( o_INFO + 1 ) )
                {
                    if ( MatrixA[ o_INFO - 1, o_INFO - 1 ] == c_Zero )
                    {
                        return;
                    };
                };
                // Reached only when no zero was found. The loop leaves o_INFO at N + 1, so it must
                // be cleared here.
                o_INFO = 0;
            };
            // Ilaenv picks the block size from the routine name and an option string built from
            // the encoded UPLO and DIAG.
            NB = ManagedLapack<A>.Ilaenv( 1, "ZTRTRI", ( ManagedLapack.Encode( UPLO ).ToString() + ManagedLapack.Encode( DIAG ).ToString() ), N, -1, -1, -1 );
            // Blocking is used only when a block is wider than one column and narrower than the
            // whole matrix. Otherwise the unblocked Ztrti2 inverts everything in one call.
            if ( ( NB <= 1 ) || ( NB >= N ) )
            {
                ManagedLapack<A>.Ztrti2( UPLO, DIAG, N, MatrixA, out o_INFO );
            }
            else
            {
                if ( f_UPPER )
                {
                    // The upper case walks block columns left to right. With N = 10 and NB = 4, J
                    // takes 0, 4, 8 and JB is 4, 4, 2. The loop condition also allows a negative
                    // step, which cannot occur here because NB > 1.
                    J = 0;
                    for ( ; ( ( NB > 0 ) && ( J <= ( N - 1 ) ) || ( NB < 0 ) && ( J >= ( N - 1 ) ) ); J = ( J + NB ) )
                    {
                        JB = System.Math.Min( NB, ( N - J ) );
                        // Rows 0..J-1 of the current block column are first multiplied on the left
                        // by the leading J-by-J triangle, which earlier iterations have already
                        // inverted.
                        p_rOper.TriangularMultiplyInPlace( MatrixOperationSide.Left, MatrixTriangle.Upper, TransposeOperation.NoTranspose, DIAG, J, JB, c_One, MatrixA, MatrixA.From( 0, J ) );
                        // They are then multiplied on the right by minus the inverse of the
                        // diagonal block, done as a solve against that block. The block must still
                        // hold its original values, so this step has to come before Ztrti2 inverts
                        // it.
                        p_rOper.TriangularSolveInPlace( MatrixOperationSide.Right, MatrixTriangle.Upper, TransposeOperation.NoTranspose, DIAG, J, JB, Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Negate( c_One ), MatrixA.From( J, J ), MatrixA.From( 0, J ) );
                        // Finally the JB-by-JB diagonal block is inverted in place by the
                        // unblocked routine.
                        ManagedLapack<A>.Ztrti2( MatrixTriangle.Upper, DIAG, JB, MatrixA.From( J, J ), out o_INFO );
                    };
                }
                else
                {
                    // The lower case walks block columns right to left, starting at the last
                    // multiple of NB not above N - 1. With N = 10 and NB = 4, J is 8, 4, 0 and JB
                    // is 2, 4, 4, so only the first block processed can be narrower than NB.
                    J = ( ( ( N - 1 ) / NB ) * NB );
                    for ( ; ( ( -NB > 0 ) && ( J <= 0 ) || ( -NB < 0 ) && ( J >= 0 ) ); J = ( J - NB ) )
                    {
                        JB = System.Math.Min( NB, ( N - J ) );
                        // The last block column has nothing below its diagonal block, so the
                        // update is skipped when J + JB reaches N.
                        if ( ( J + JB ) < N )
                        {
                            // Rows J+JB..N-1 of the block column are multiplied on the left by the
                            // trailing lower triangle, which earlier iterations have already
                            // inverted. The next call then applies minus the inverse of the
                            // still-original diagonal block on the right.
                            p_rOper.TriangularMultiplyInPlace( MatrixOperationSide.Left, MatrixTriangle.Lower, TransposeOperation.NoTranspose, DIAG, ( ( N - J ) - JB ), JB, c_One, MatrixA.From( ( J + JB ), ( J + JB ) ), MatrixA.From( ( J + JB ), J ) );
                            p_rOper.TriangularSolveInPlace( MatrixOperationSide.Right, MatrixTriangle.Lower, TransposeOperation.NoTranspose, DIAG, ( ( N - J ) - JB ), JB, Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Negate( c_One ), MatrixA.From( J, J ), MatrixA.From( ( J + JB ), J ) );
                        };
                        ManagedLapack<A>.Ztrti2( MatrixTriangle.Lower, DIAG, JB, MatrixA.From( J, J ), out o_INFO );
                    };
                };
            };
        }

        /// <summary>
        /// Reorders the upper triangular Schur form T so that the diagonal entry at 1-based row
        /// IFST moves to row ILST, and the entries in between shift by one place. Each step swaps
        /// one adjacent pair of diagonal entries with a plane rotation applied from both sides.
        /// With COMPQ 'V' the same rotations are accumulated into the columns of Q; with 'N' Q is
        /// not touched.
        /// </summary>
        public static void Ztrexc( Char COMPQ, Int32 N, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> T, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> Q, Int32 IFST, Int32 ILST, out Int32 o_INFO )
        {
            o_INFO = 0;
            Boolean f_WANTQ = false;
            Int32 K = 0;
            Int32 M1 = 0;
            Int32 M2 = 0;
            Int32 M3 = 0;
            A CS = Extreme.Mathematics.Operations<A>.Zero;
            Extreme.Mathematics.Complex<A> SN = Extreme.Mathematics.Complex<A>.Zero;
            Extreme.Mathematics.Complex<A> T11 = Extreme.Mathematics.Complex<A>.Zero;
            Extreme.Mathematics.Complex<A> T22 = Extreme.Mathematics.Complex<A>.Zero;
            Extreme.Mathematics.Complex<A> TEMP = Extreme.Mathematics.Complex<A>.Zero;
            Int32 f_LDT = T.LeadingDimension;
            Int32 f_LDQ = Q.LeadingDimension;
            o_INFO = 0;
            // COMPQ must be exactly 'V' or 'N'. Lower-case letters are rejected with o_INFO = -1.
            f_WANTQ = COMPQ == 'V';
            if ( ( COMPQ != 'N' ) && !( f_WANTQ ) )
            {
                o_INFO = -1;
            }
            else
            {
                if ( N < 0 )
                {
                    o_INFO = -2;
                }
                else
                {
                    if ( f_LDT < System.Math.Max( 1, N ) )
                    {
                        o_INFO = -4;
                    }
                    else
                    {
                        // Q needs a leading dimension of at least 1 even when it is not used, and
                        // at least N when it is updated.
                        if ( ( f_LDQ < 1 ) || ( f_WANTQ && ( f_LDQ < System.Math.Max( 1, N ) ) ) )
                        {
                            o_INFO = -6;
                        }
                        else
                        {
                            if ( ( IFST < 1 ) || ( IFST > N ) )
                            {
                                o_INFO = -7;
                            }
                            else
                            {
                                if ( ( ILST < 1 ) || ( ILST > N ) )
                                {
                                    o_INFO = -8;
                                };
                            };
                        };
                    };
                };
            };
            if ( o_INFO != 0 )
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError( "ZTREXC", -o_INFO );
                return;
            };
            // A single entry, or one already in place, needs no rotation. N == 0 cannot reach this
            // point, because IFST would fail its 1..N range check.
            if ( ( N == 1 ) || ( IFST == ILST ) )
            {
                return;
            };
            // M1, M2 and M3 set the first index, last index and direction of the swap loop. Moving
            // forward from IFST = 2 to ILST = 4 gives K = 1, 2 (0-based), swapping pairs (1,2)
            // then (2,3). Moving back from 4 to 2 gives K = 2, 1, swapping (2,3) then (1,2).
            // Either way the moved entry ends at 0-based index ILST - 1.
            if ( IFST < ILST )
            {
                M1 = 0;
                M2 = -1;
                M3 = 1;
            }
            else
            {
                M1 = -1;
                M2 = 0;
                M3 = -1;
            };
            K = ( IFST + M1 - 1 );
            for ( ; ( ( M3 > 0 ) && ( K <= ( ILST + M2 - 1 ) ) || ( M3 < 0 ) && ( K >= ( ILST + M2 - 1 ) ) ); K = ( K + M3 ) )
            {
                // Both diagonal values are saved before the rotations because they are written
                // back swapped afterwards.
                T11 = T[ K, K ];
                T22 = T[ ( K + 1 ), ( K + 1 ) ];
                // Zlartg builds the rotation from the off-diagonal entry T[K,K+1] and the
                // difference T22 - T11. TEMP receives the rotated value and is not used further.
                ManagedLapack<A>.Zlartg( T[ K, ( K + 1 ) ], Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract( T22, T11 ), out CS, out SN, out TEMP );
                // Rows K and K+1 are rotated only over columns K+2..N-1 (N-K-2 entries), which
                // exist only when K + 3 <= N. Columns K and K+1 of those rows are handled by the
                // diagonal swap below.
                if ( ( K + 3 ) <= N )
                {
                    ManagedLapack<A>.Zrot( ( N - K - 2 ), T.RowFrom( K, ( K + 2 ) ), T.RowFrom( ( K + 1 ), ( K + 2 ) ), CS, SN );
                };
                // Columns K and K+1 are rotated over rows 0..K-1 with the conjugated sine, the
                // counterpart of the row rotation, so the two together form a similarity
                // transformation of T.
                ManagedLapack<A>.Zrot( K, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )T.Column( K ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )T.Column( ( K + 1 ) ), CS, Extreme.Mathematics.Complex<A>.Conjugate( SN ) );
                // The 2x2 block is finished by swapping the saved diagonal values. Its
                // off-diagonal entry T[K,K+1] is left unchanged.
                T[ K, K ] = T22;
                T[ ( K + 1 ), ( K + 1 ) ] = T11;
                if ( f_WANTQ )
                {
                    // All N rows of Q's columns K and K+1 get the same column rotation, so Q
                    // accumulates every swap.
                    ManagedLapack<A>.Zrot( N, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )Q.Column( K ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )Q.Column( ( K + 1 ) ), CS, Extreme.Mathematics.Complex<A>.Conjugate( SN ) );
                };
            };
        }

        /// <summary>
        /// Computes right and/or left eigenvectors of the upper triangular T by back substitution,
        /// one eigenvalue T[KI,KI] at a time. HOWMNY 'A' returns all vectors, and 'S' only those
        /// flagged in SELECT, packed into consecutive columns. 'B' instead multiplies each vector
        /// by the matrix already in VR or VL and overwrites column KI. o_M receives the number of
        /// vectors. T's diagonal is shifted for each eigenvalue and restored afterwards from a copy
        /// kept in WORK.
        /// </summary>
        public static void Ztrevc3( Extreme.Mathematics.MatrixOperationSide SIDE, Char HOWMNY, Extreme.Collections.Array1D<Boolean> SELECT, Int32 N, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> T, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> VL, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> VR, Int32 MM, out Int32 o_M, Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> WORK, Int32 LWORK, Extreme.Collections.Array1D<A> RWORK, Int32 LRWORK, out Int32 o_INFO )
        {
            o_M = 0;
            o_INFO = 0;
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> p_rOper = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;
            A r_Zero = Extreme.Mathematics.Operations<A>.Zero;
            A r_One = Extreme.Mathematics.Operations<A>.One;
            Extreme.Mathematics.Complex<A> c_Zero = Extreme.Mathematics.Complex<A>.Zero;
            Extreme.Mathematics.Complex<A> c_One = Extreme.Mathematics.Complex<A>.One;
            Boolean f_ALLV = false;
            Boolean f_BOTHV = false;
            Boolean f_LEFTV = false;
            Boolean f_LQUERY = false;
            Boolean f_OVER = false;
            Boolean f_RIGHTV = false;
            Boolean f_SOMEV = false;
            Int32 I = 0;
            Int32 II = 0;
            Int32 IS = 0;
            Int32 J = 0;
            Int32 K = 0;
            Int32 KI = 0;
            Int32 IV = 0;
            Int32 MAXWRK = 0;
            Int32 NB = 0;
            A BIGNUM = Extreme.Mathematics.Operations<A>.Zero;
            A REMAX = Extreme.Mathematics.Operations<A>.Zero;
            A SCALE = Extreme.Mathematics.Operations<A>.Zero;
            A SMIN = Extreme.Mathematics.Operations<A>.Zero;
            A SMLNUM = Extreme.Mathematics.Operations<A>.Zero;
            A ULP = Extreme.Mathematics.Operations<A>.Zero;
            A UNFL = Extreme.Mathematics.Operations<A>.Zero;
            Int32 f_LDT = T.LeadingDimension;
            Int32 f_LDVL = VL.LeadingDimension;
            Int32 f_LDVR = VR.LeadingDimension;
            System.Func<Extreme.Mathematics.Complex<A>, A> f_CABS1 = Extreme.Mathematics.Math<A>.Abs;
            f_BOTHV = SIDE == MatrixOperationSide.Both;
            f_RIGHTV = ( SIDE == MatrixOperationSide.Right ) || f_BOTHV;
            f_LEFTV = ( SIDE == MatrixOperationSide.Left ) || f_BOTHV;
            f_ALLV = HOWMNY == 'A';
            f_OVER = HOWMNY == 'B';
            f_SOMEV = HOWMNY == 'S';
            // o_M is counted before validation because the MM check needs it. For 'A' and 'B'
            // every eigenvalue yields a vector, so o_M is N.
            if ( f_SOMEV )
            {
                o_M = 0;
                J = 0;
                for ( ; J < N; J = ( J + 1 ) )
                {
                    if ( SELECT[ J ] )
                    {
                        o_M = ( o_M + 1 );
                    };
                };
            }
            else
            {
                o_M = N;
            };
            o_INFO = 0;
            // The optimal workspace N + 2*N*NB, with NB from Ilaenv, goes into WORK[0] and N into
            // RWORK[0] before validation. A query with LWORK or LRWORK equal to -1 therefore
            // receives both values and returns right after the checks.
            NB = ManagedLapack<A>.Ilaenv( 1, "ZTREVC", ( ManagedLapack.Encode( SIDE ).ToString() + HOWMNY.ToString() ), N, -1, -1, -1 );
            MAXWRK = ( N + ( ( 2 * N ) * NB ) );
            WORK[ 0 ] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.FromInt32( MAXWRK );
            RWORK[ 0 ] = Extreme.Mathematics.Operations<A>.FromInt32( N );
            f_LQUERY = ( LWORK == -1 ) || ( LRWORK == -1 );
            if ( !( f_RIGHTV ) && !( f_LEFTV ) )
            {
                o_INFO = -1;
            }
            else
            {
                if ( !( ( ( f_ALLV || f_OVER ) || f_SOMEV ) ) )
                {
                    o_INFO = -2;
                }
                else
                {
                    if ( N < 0 )
                    {
                        o_INFO = -4;
                    }
                    else
                    {
                        if ( f_LDT < System.Math.Max( 1, N ) )
                        {
                            o_INFO = -6;
                        }
                        else
                        {
                            // VL's leading dimension must reach N only when left vectors are
                            // wanted; otherwise 1 suffices. VR is checked the same way.
                            if ( ( f_LDVL < 1 ) || ( f_LEFTV && ( f_LDVL < N ) ) )
                            {
                                o_INFO = -8;
                            }
                            else
                            {
                                if ( ( f_LDVR < 1 ) || ( f_RIGHTV && ( f_LDVR < N ) ) )
                                {
                                    o_INFO = -10;
                                }
                                else
                                {
                                    if ( MM < o_M )
                                    {
                                        o_INFO = -11;
                                    }
                                    else
                                    {
                                        // The minimum LWORK is max(1, 2N) and the minimum LRWORK
                                        // is max(1, N). Both checks are waived during a query.
                                        if ( ( LWORK < System.Math.Max( 1, ( 2 * N ) ) ) && !( f_LQUERY ) )
                                        {
                                            o_INFO = -14;
                                        }
                                        else
                                        {
                                            if ( ( LRWORK < System.Math.Max( 1, N ) ) && !( f_LQUERY ) )
                                            {
                                                o_INFO = -16;
                                            };
                                        };
                                    };
                                };
                            };
                        };
                    };
                };
            };
            if ( o_INFO != 0 )
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError( "ZTREVC3", -o_INFO );
                return;
            };
            if ( f_LQUERY )
            {
                return;
            };
            if ( N == 0 )
            {
                return;
            };
            // The blocked back-transformation is used only for 'B' when LWORK holds at least N +
            // 16N entries, and NB is then the number of column pairs that fit, capped at 128.
            // Example: N = 10 and LWORK = 500 give NB = 490 / 20 = 24. LWORK = 169 is below the
            // threshold of 170 and forces NB = 1.
            if ( ( f_OVER && ( LWORK >= ( N + ( ( 2 * N ) * 8 ) ) ) ) )
            {
                NB = ( ( LWORK - N ) / ( 2 * N ) );
                NB = System.Math.Min( NB, 128 );
                // The first 2*NB + 1 columns of WORK, viewed as an N-row matrix, are cleared so
                // that unused entries in the work columns start at zero.
                ManagedLapack<A>.Zlaset( MatrixTriangle.UpperAndLower, N, ( ( 2 * NB ) + 1 ), c_Zero, c_Zero, WORK.AsArray2DFrom( 0, N ) );
            }
            else
            {
                // NB = 1 selects the unblocked path, where each vector is handled as soon as it is
                // computed.
                NB = 1;
            };
            // SMLNUM = UNFL * (N / ULP) becomes the lower bound for the magnitude of a shifted
            // diagonal entry.
            UNFL = ManagedLapack<A>.Dlamch( "Safe minimum" );
            BIGNUM = Extreme.Mathematics.Operations<A>.Divide( r_One, UNFL );
            ManagedLapack<A>.Dlabad( ref UNFL, ref BIGNUM );
            ULP = ManagedLapack<A>.Dlamch( "Precision" );
            SMLNUM = Extreme.Mathematics.Operations<A>.Multiply( UNFL, Extreme.Mathematics.Operations<A>.Divide( Extreme.Mathematics.Operations<A>.FromInt32( N ), ULP ) );
            // WORK[0..N-1] keeps a copy of T's diagonal. Each eigenvector step overwrites the
            // diagonal and then restores it from here.
            I = 0;
            for ( ; I < N; I = ( I + 1 ) )
            {
                WORK[ I ] = T[ I, I ];
            };
            // RWORK[J] holds the RealOneNorm of the J entries above the diagonal in column J.
            // RWORK[0] is 0 because column 0 has none. Zlatrs receives these column norms through
            // RWORK.
            RWORK[ 0 ] = r_Zero;
            J = 1;
            for ( ; J < N; J = ( J + 1 ) )
            {
                RWORK[ J ] = p_rOper.RealOneNorm( J, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )T.Column( J ) );
            };
            if ( f_RIGHTV )
            {
                // Right eigenvectors are computed from the last eigenvalue down. IS is the output
                // column for 'A' and 'S', filled from o_M - 1 downward. IV selects the work column
                // at offset IV*N in WORK and starts at NB.
                IV = NB;
                IS = ( o_M - 1 );
                KI = ( N - 1 );
                for ( ; KI >= 0; KI = ( KI - 1 ) )
                {
                    Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> TCOL = T.Column( KI );
                    if ( f_SOMEV )
                    {
                        // Unselected eigenvalues are skipped without touching IS, so the selected
                        // vectors fill consecutive columns.
                        if ( !( SELECT[ KI ] ) )
                        {
                            continue;
                        };
                    };
                    // SMIN = max(ULP * |T[KI,KI]|, SMLNUM) is the smallest magnitude allowed on
                    // the shifted diagonal. It keeps the solve from dividing by zero when an
                    // earlier eigenvalue equals T[KI,KI].
                    SMIN = Extreme.Mathematics.Math<A>.Max( Extreme.Mathematics.Operations<A>.Multiply( ULP, f_CABS1( T[ KI, KI ] ) ), SMLNUM );
                    // The right-hand side is built in the work column: 1 at position KI and
                    // -T[K,KI] above it. This sets up (T[0..KI-1,0..KI-1] - T[KI,KI] I) x =
                    // -T[0..KI-1,KI].
                    WORK[ ( KI + ( IV * N ) ) ] = c_One;
                    K = 0;
                    for ( ; K < KI; K = ( K + 1 ) )
                    {
                        WORK[ ( K + ( IV * N ) ) ] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Negate( TCOL[ K ] );
                    };
                    K = 0;
                    // The leading KI diagonal entries are shifted by the eigenvalue. TCOL[KI]
                    // still reads the unshifted value because only entries above KI change. An
                    // entry that falls below SMIN in magnitude is replaced by the real value SMIN.
                    for ( ; K < KI; K = ( K + 1 ) )
                    {
                        T[ K, K ] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract( T[ K, K ], TCOL[ KI ] );
                        if ( Extreme.Mathematics.Operations<A>.LessThan( f_CABS1( T[ K, K ] ), SMIN ) )
                        {
                            T[ K, K ] = new Extreme.Mathematics.Complex<A>( SMIN );
                        };
                    };
                    // For KI = 0 there is nothing to solve, and the vector stays the unit vector.
                    if ( ( KI + 1 ) > 1 )
                    {
                        // Zlatrs solves the shifted leading KI-by-KI triangle in place in the work
                        // column and returns the factor SCALE it applied to the solution. The
                        // entry at KI is set to SCALE so the whole vector carries the same scale.
                        ManagedLapack<A>.Zlatrs( MatrixTriangle.Upper, TransposeOperation.NoTranspose, MatrixDiagonal.NonUnit, MatrixNorm.OneNorm, KI, T, WORK.From( ( IV * N ) ), out SCALE, RWORK, out o_INFO );
                        WORK[ ( KI + ( IV * N ) ) ] = new Extreme.Mathematics.Complex<A>( SCALE );
                    };
                    // Without back-transformation the vector is copied to VR column IS and scaled
                    // so that its largest entry has absolute value 1. Rows below KI are then
                    // zeroed, since this eigenvector has no entries there.
                    if ( !( f_OVER ) )
                    {
                        p_rOper.Copy( ( KI + 1 ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( WORK.From( ( IV * N ) ) ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VR.Column( IS ) ) );
                        II = p_rOper.AbsoluteMaxIndex( ( KI + 1 ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VR.Column( IS ) ) );
                        REMAX = Extreme.Mathematics.Operations<A>.Divide( r_One, f_CABS1( VR[ II, IS ] ) );
                        p_rOper.MultiplyInPlace( ( KI + 1 ), REMAX, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VR.Column( IS ) ) );
                        Extreme.Mathematics.LinearAlgebra.Implementation.VectorOperations.SetValue<Extreme.Mathematics.Complex<A>>( ( N - KI - 1 ), c_Zero, VR.ColumnFrom( ( KI + 1 ), IS ) );
                        K = N;
                    }
                    else
                    {
                        // In the unblocked 'B' path, VR column KI becomes VR[:,0..KI-1] times the
                        // solution plus SCALE times the old column KI. The column is then
                        // normalized to a largest absolute value of 1.
                        if ( NB == 1 )
                        {
                            if ( ( KI + 1 ) > 1 )
                            {
                                p_rOper.MultiplyAndAddInPlace( TransposeOperation.NoTranspose, N, KI, c_One, VR, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( WORK.From( ( IV * N ) ) ), new Extreme.Mathematics.Complex<A>( SCALE ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VR.Column( KI ) ) );
                            };
                            II = p_rOper.AbsoluteMaxIndex( N, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VR.Column( KI ) ) );
                            REMAX = Extreme.Mathematics.Operations<A>.Divide( r_One, f_CABS1( VR[ II, KI ] ) );
                            p_rOper.MultiplyInPlace( N, REMAX, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VR.Column( KI ) ) );
                        }
                        else
                        {
                            // In the blocked path, entries below KI are cleared so the work column
                            // is a full length-N vector. Vectors are gathered in successive work
                            // columns while IV counts down.
                            Extreme.Mathematics.LinearAlgebra.Implementation.VectorOperations.SetValue<Extreme.Mathematics.Complex<A>>( ( N - KI - 1 ), c_Zero, WORK.From( ( ( KI + 1 ) + ( IV * N ) ) ) );
                            K = N;
                            // The gathered block is flushed when IV reaches 1 or KI = 0. One
                            // matrix product multiplies VR by all gathered columns into a separate
                            // work area, and each result column is normalized. Zlacpy then copies
                            // them into VR starting at column KI, and IV restarts at NB.
                            if ( ( IV == 1 ) || ( ( KI + 1 ) == 1 ) )
                            {
                                p_rOper.MultiplyAndAddInPlace( TransposeOperation.NoTranspose, TransposeOperation.NoTranspose, N, ( ( NB - IV ) + 1 ), ( ( ( KI + NB ) - IV ) + 1 ), c_One, VR, WORK.AsArray2DFrom( ( IV * N ), N ), c_Zero, WORK.AsArray2DFrom( ( ( NB + IV ) * N ), N ) );
                                K = ( IV - 1 );
                                for ( ; K < NB; K = ( K + 1 ) )
                                {
                                    II = p_rOper.AbsoluteMaxIndex( N, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( WORK.From( ( ( NB + K + 1 ) * N ) ) ) );
                                    REMAX = Extreme.Mathematics.Operations<A>.Divide( r_One, f_CABS1( WORK[ ( II + ( ( NB + K + 1 ) * N ) ) ] ) );
                                    p_rOper.MultiplyInPlace( N, REMAX, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( WORK.From( ( ( NB + K + 1 ) * N ) ) ) );
                                };
                                ManagedLapack<A>.Zlacpy( MatrixTriangle.UpperAndLower, N, ( ( NB - IV ) + 1 ), WORK.AsArray2DFrom( ( ( NB + IV ) * N ), N ), VR.From( 0, KI ) );
                                IV = NB;
                            }
                            else
                            {
                                // Otherwise the next vector goes into the preceding work column.
                                IV = ( IV - 1 );
                            };
                        };
                    };
                    // The diagonal entries shifted above are restored from the copy in WORK before
                    // the next eigenvalue.
                    K = 0;
                    for ( ; K < KI; K = ( K + 1 ) )
                    {
                        T[ K, K ] = WORK[ K ];
                    };
                    // IS moves only for processed eigenvalues, because skipped ones continue
                    // before reaching this line.
                    IS = ( IS - 1 );
                };
            };
            if ( f_LEFTV )
            {
                // Left eigenvectors are computed in increasing order of KI. Output columns fill
                // from IS = 0 upward, and work columns count up from IV = 1.
                IV = 1;
                IS = 0;
                KI = 0;
                for ( ; KI < N; KI = ( KI + 1 ) )
                {
                    Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> TROW = T.Row( KI );
                    Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> TCOL = T.Column( KI );
                    if ( f_SOMEV )
                    {
                        if ( !( SELECT[ KI ] ) )
                        {
                            continue;
                        };
                    };
                    SMIN = Extreme.Mathematics.Math<A>.Max( Extreme.Mathematics.Operations<A>.Multiply( ULP, f_CABS1( T[ KI, KI ] ) ), SMLNUM );
                    // The right-hand side is 1 at KI followed by the negated conjugates of row KI
                    // to the right of the diagonal, ready for a solve with the conjugate transpose
                    // of the trailing triangle.
                    WORK[ ( KI + ( IV * N ) ) ] = c_One;
                    K = ( KI + 1 );
                    for ( ; K < N; K = ( K + 1 ) )
                    {
                        WORK[ ( K + ( IV * N ) ) ] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Negate( Extreme.Mathematics.Complex<A>.Conjugate( TROW[ K ] ) );
                    };
                    K = ( KI + 1 );
                    // The trailing diagonal entries K > KI are shifted and clamped to SMIN, as in
                    // the right-vector loop.
                    for ( ; K < N; K = ( K + 1 ) )
                    {
                        T[ K, K ] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract( T[ K, K ], TCOL[ KI ] );
                        if ( Extreme.Mathematics.Operations<A>.LessThan( f_CABS1( T[ K, K ] ), SMIN ) )
                        {
                            T[ K, K ] = new Extreme.Mathematics.Complex<A>( SMIN );
                        };
                    };
                    // Zlatrs solves with the conjugate transpose of the trailing block of size
                    // N-KI-1 starting at T[KI+1,KI+1], writing the solution after position KI.
                    // Nothing is solved for the last eigenvalue.
                    if ( ( KI + 1 ) < N )
                    {
                        ManagedLapack<A>.Zlatrs( MatrixTriangle.Upper, TransposeOperation.ConjTranspose, MatrixDiagonal.NonUnit, MatrixNorm.OneNorm, ( ( N - KI ) - 1 ), T.From( ( KI + 1 ), ( KI + 1 ) ), WORK.From( ( ( KI + ( IV * N ) ) + 1 ) ), out SCALE, RWORK, out o_INFO );
                        WORK[ ( KI + ( IV * N ) ) ] = new Extreme.Mathematics.Complex<A>( SCALE );
                    };
                    if ( !( f_OVER ) )
                    {
                        // The N-KI computed entries are copied into VL column IS from row KI.
                        // AbsoluteMaxIndex works on that slice, so KI is added to turn its result
                        // into a row of VL. Rows above KI are then zeroed.
                        p_rOper.Copy( ( N - KI ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( WORK.From( ( KI + ( IV * N ) ) ) ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VL.ColumnFrom( KI, IS ) ) );
                        II = ( p_rOper.AbsoluteMaxIndex( ( N - KI ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VL.ColumnFrom( KI, IS ) ) ) + KI );
                        REMAX = Extreme.Mathematics.Operations<A>.Divide( r_One, f_CABS1( VL[ II, IS ] ) );
                        p_rOper.MultiplyInPlace( ( N - KI ), REMAX, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VL.ColumnFrom( KI, IS ) ) );
                        Extreme.Mathematics.LinearAlgebra.Implementation.VectorOperations.SetValue<Extreme.Mathematics.Complex<A>>( KI, c_Zero, VL.Column( IS ) );
                        K = KI;
                    }
                    else
                    {
                        // In the unblocked 'B' path, VL column KI becomes VL[:,KI+1..N-1] times
                        // the solution plus SCALE times the old column KI. The column is then
                        // normalized.
                        if ( NB == 1 )
                        {
                            if ( ( KI + 1 ) < N )
                            {
                                p_rOper.MultiplyAndAddInPlace( TransposeOperation.NoTranspose, N, ( ( N - KI ) - 1 ), c_One, VL.From( 0, ( KI + 1 ) ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( WORK.From( ( ( KI + ( IV * N ) ) + 1 ) ) ), new Extreme.Mathematics.Complex<A>( SCALE ), ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VL.Column( KI ) ) );
                            };
                            II = p_rOper.AbsoluteMaxIndex( N, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VL.Column( KI ) ) );
                            REMAX = Extreme.Mathematics.Operations<A>.Divide( r_One, f_CABS1( VL[ II, KI ] ) );
                            p_rOper.MultiplyInPlace( N, REMAX, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( VL.Column( KI ) ) );
                        }
                        else
                        {
                            // In the blocked path, the KI leading entries of the work column are
                            // cleared. Gathered vectors are flushed when IV reaches NB or the last
                            // eigenvalue is done: their product with VL lands at WORK offset
                            // (NB+1)*N and each column is normalized. The IV results are then
                            // copied into VL ending at column KI, and IV restarts at 1.
                            Extreme.Mathematics.LinearAlgebra.Implementation.VectorOperations.SetValue<Extreme.Mathematics.Complex<A>>( KI, c_Zero, WORK.From( ( IV * N ) ) );
                            K = KI;
                            if ( ( IV == NB ) || ( ( KI + 1 ) == N ) )
                            {
                                p_rOper.MultiplyAndAddInPlace( TransposeOperation.NoTranspose, TransposeOperation.NoTranspose, N, IV, ( ( N - KI ) + IV - 1 ), ( Extreme.Mathematics.Complex<A> )r_One, VL.From( 0, ( ( KI - IV ) + 1 ) ), WORK.AsArray2DFrom( ( ( KI - IV ) + N + 1 ), N ), c_Zero, WORK.AsArray2DFrom( ( ( NB + 1 ) * N ), N ) );
                                K = 0;
                                for ( ; K < IV; K = ( K + 1 ) )
                                {
                                    II = p_rOper.AbsoluteMaxIndex( N, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( WORK.From( ( ( NB + K + 1 ) * N ) ) ) );
                                    REMAX = Extreme.Mathematics.Operations<A>.Divide( r_One, f_CABS1( WORK[ ( II + ( ( NB + K + 1 ) * N ) ) ] ) );
                                    p_rOper.MultiplyInPlace( N, REMAX, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )( WORK.From( ( ( NB + K + 1 ) * N ) ) ) );
                                };
                                ManagedLapack<A>.Zlacpy( MatrixTriangle.UpperAndLower, N, IV, WORK.AsArray2DFrom( ( ( NB + 1 ) * N ), N ), VL.From( 0, ( ( KI - IV ) + 1 ) ) );
                                IV = 1;
                            }
                            else
                            {
                                IV = ( IV + 1 );
                            };
                        };
                    };
                    // Restoring the trailing diagonal from WORK leaves T as it was for the next
                    // eigenvalue.
                    K = ( KI + 1 );
                    for ( ; K < N; K = ( K + 1 ) )
                    {
                        T[ K, K ] = WORK[ K ];
                    };
                    IS = ( IS + 1 );
                };
            };
        }

        /// <summary>
        /// Estimates the reciprocal condition number of a triangular matrix in the 1-norm or
        /// infinity norm as 1 / (norm(A) * estimated norm(inv(A))). WORK must hold 2N entries:
        /// Zlacn2 uses WORK[N..2N-1], and WORK[0..N-1] is the vector the solves overwrite. o_RCOND
        /// is 1 for N == 0. It stays 0 when A's norm is 0, when the estimate is 0, or when undoing
        /// a scaling would overflow.
        /// </summary>
        public static void Ztrcon( Extreme.Mathematics.MatrixNorm NORM, Extreme.Mathematics.MatrixTriangle UPLO, Extreme.Mathematics.MatrixDiagonal DIAG, Int32 N, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> MatrixA, out A o_RCOND, Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> WORK, Extreme.Collections.Array1D<A> RWORK, out Int32 o_INFO )
        {
            o_RCOND = Extreme.Mathematics.Operations<A>.Zero;
            o_INFO = 0;
            A r_One = Extreme.Mathematics.Operations<A>.One;
            A r_Zero = Extreme.Mathematics.Operations<A>.Zero;
            Boolean f_NOUNIT = false;
            Boolean f_ONENRM = false;
            Boolean f_UPPER = false;
            Extreme.Mathematics.MatrixNorm NORMIN = MatrixNorm.OneNorm;
            Int32 IX = 0;
            Int32 KASE = 0;
            Int32 KASE1 = 0;
            A AINVNM = Extreme.Mathematics.Operations<A>.Zero;
            A ANORM = Extreme.Mathematics.Operations<A>.Zero;
            A SCALE = Extreme.Mathematics.Operations<A>.Zero;
            A SMLNUM = Extreme.Mathematics.Operations<A>.Zero;
            A XNORM = Extreme.Mathematics.Operations<A>.Zero;
            // ISAVE carries Zlacn2's state between the calls in the loop below, so it must be the
            // same array throughout one estimate.
            Extreme.Collections.Array1D<Int32> ISAVE = new Extreme.Collections.Array1D<Int32>( 3 );
            Int32 f_LDA = MatrixA.LeadingDimension;
            System.Func<Extreme.Mathematics.Complex<A>, A> f_CABS1 = Extreme.Mathematics.Math<A>.Abs;
            o_INFO = 0;
            f_UPPER = UPLO == MatrixTriangle.Upper;
            f_ONENRM = NORM == MatrixNorm.OneNorm;
            f_NOUNIT = DIAG == MatrixDiagonal.NonUnit;
            if ( !( f_ONENRM ) && ( NORM != MatrixNorm.InfinityNorm ) )
            {
                o_INFO = -1;
            }
            else
            {
                if ( !( f_UPPER ) && ( UPLO != MatrixTriangle.Lower ) )
                {
                    o_INFO = -2;
                }
                else
                {
                    if ( !( f_NOUNIT ) && ( DIAG != MatrixDiagonal.Unit ) )
                    {
                        o_INFO = -3;
                    }
                    else
                    {
                        if ( N < 0 )
                        {
                            o_INFO = -4;
                        }
                        else
                        {
                            if ( f_LDA < System.Math.Max( 1, N ) )
                            {
                                o_INFO = -6;
                            };
                        };
                    };
                };
            };
            if ( o_INFO != 0 )
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError( "ZTRCON", -o_INFO );
                return;
            };
            // An empty matrix counts as perfectly conditioned.
            if ( N == 0 )
            {
                o_RCOND = r_One;
                return;
            };
            o_RCOND = r_Zero;
            // SMLNUM = safe minimum * max(1, N) is the threshold used below to detect that undoing
            // a Zlatrs scaling would overflow.
            SMLNUM = Extreme.Mathematics.Operations<A>.Multiply( ManagedLapack<A>.Dlamch( "Safe minimum" ), Extreme.Mathematics.Operations<A>.FromInt32( System.Math.Max( 1, N ) ) );
            // Zlantr computes A's norm of the requested kind, honouring UPLO and DIAG.
            ANORM = ManagedLapack<A>.Zlantr( NORM, UPLO, DIAG, N, N, MatrixA, RWORK );
            if ( Extreme.Mathematics.Operations<A>.GreaterThan( ANORM, r_Zero ) )
            {
                AINVNM = r_Zero;
                NORMIN = MatrixNorm.OneNorm;
                // KASE1 is the request code that calls for a plain solve with A: 1 for the 1-norm
                // and 2 for the infinity norm. The infinity norm of inv(A) equals the 1-norm of
                // its conjugate transpose.
                if ( f_ONENRM )
                {
                    KASE1 = 1;
                }
                else
                {
                    KASE1 = 2;
                };
                KASE = 0;
                do
                {
                    // Zlacn2 works by reverse communication. Each call either returns KASE 0 with
                    // the final estimate in AINVNM, or asks for WORK[0..N-1] to be replaced by
                    // inv(A) or its conjugate transpose times WORK.
                    ManagedLapack<A>.Zlacn2( N, WORK.From( N ), WORK, ref AINVNM, ref KASE, ISAVE );
                    if ( KASE == 0 )
                    {
                        break;
                    };
                    // Multiplying by the inverse is done as a triangular solve, which Zlatrs
                    // performs in place on WORK, returning a scale factor.
                    if ( KASE == KASE1 )
                    {
                        ManagedLapack<A>.Zlatrs( UPLO, TransposeOperation.NoTranspose, DIAG, NORMIN, N, MatrixA, WORK, out SCALE, RWORK, out o_INFO );
                    }
                    else
                    {
                        ManagedLapack<A>.Zlatrs( UPLO, TransposeOperation.ConjTranspose, DIAG, NORMIN, N, MatrixA, WORK, out SCALE, RWORK, out o_INFO );
                    };
                    NORMIN = MatrixNorm.OneNorm;
                    // When Zlatrs scaled the solution, the true product is WORK / SCALE. If SCALE
                    // is zero or below |largest entry| * SMLNUM, that division would overflow, so
                    // the method returns with o_RCOND still 0. Otherwise Zdrscl divides WORK by
                    // SCALE.
                    if ( Extreme.Mathematics.Operations<A>.NotEqualTo( SCALE, r_One ) )
                    {
                        IX = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra.AbsoluteMaxIndex( N, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )WORK );
                        XNORM = f_CABS1.Invoke( WORK[ IX ] );
                        if ( Extreme.Mathematics.Operations<A>.LessThan( SCALE, Extreme.Mathematics.Operations<A>.Multiply( XNORM, SMLNUM ) ) || Extreme.Mathematics.Operations<A>.EqualTo( SCALE, r_Zero ) )
                        {
                            return;
                        };
                        ManagedLapack<A>.Zdrscl( N, SCALE, ( Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> )WORK );
                    };
                } while ( true );
                // After the loop, AINVNM estimates norm(inv(A)). Example: ANORM = 4 and AINVNM =
                // 50 give o_RCOND = (1/4)/50 = 0.005. Dividing twice avoids forming the product
                // ANORM * AINVNM, which could overflow.
                if ( Extreme.Mathematics.Operations<A>.NotEqualTo( AINVNM, r_Zero ) )
                {
                    o_RCOND = Extreme.Mathematics.Operations<A>.Divide( Extreme.Mathematics.Operations<A>.Divide( r_One, ANORM ), AINVNM );
                };
            };
        }

        /// <summary>
        /// Solves op(A) X = B for triangular A, where TRANS selects no transpose, transpose or
        /// conjugate transpose, and overwrites the N-by-NRHS matrix B with X. o_INFO is 0 on
        /// success or -k for invalid argument k. It is the 1-based index of the first zero diagonal
        /// entry when A is singular, in which case B is left unchanged.
        /// </summary>
        public static void Ztrtrs( Extreme.Mathematics.MatrixTriangle UPLO, Extreme.Mathematics.TransposeOperation TRANS, Extreme.Mathematics.MatrixDiagonal DIAG, Int32 N, Int32 NRHS, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> MatrixA, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> MatrixB, out Int32 o_INFO )
        {
            o_INFO = 0;
            Extreme.Mathematics.Complex<A> c_Zero = Extreme.Mathematics.Complex<A>.Zero;
            Extreme.Mathematics.Complex<A> c_One = Extreme.Mathematics.Complex<A>.One;
            Boolean f_NOUNIT = false;
            Int32 f_LDA = MatrixA.LeadingDimension;
            Int32 f_LDB = MatrixB.LeadingDimension;
            o_INFO = 0;
            f_NOUNIT = DIAG == MatrixDiagonal.NonUnit;
            if ( ( UPLO != MatrixTriangle.Upper ) && ( UPLO != MatrixTriangle.Lower ) )
            {
                o_INFO = -1;
            }
            else
            {
                // Any TRANS value other than the three transpose operations is an argument 2
                // error.
                if ( !( ( ( TRANS == TransposeOperation.NoTranspose ) || ( TRANS == TransposeOperation.Transpose ) ) || ( TRANS == TransposeOperation.ConjTranspose ) ) )
                {
                    o_INFO = -2;
                }
                else
                {
                    if ( !( ( f_NOUNIT || ( DIAG == MatrixDiagonal.Unit ) ) ) )
                    {
                        o_INFO = -3;
                    }
                    else
                    {
                        if ( N < 0 )
                        {
                            o_INFO = -4;
                        }
                        else
                        {
                            if ( NRHS < 0 )
                            {
                                o_INFO = -5;
                            }
                            else
                            {
                                if ( f_LDA < System.Math.Max( 1, N ) )
                                {
                                    o_INFO = -7;
                                }
                                else
                                {
                                    // B needs a leading dimension of at least max(1, N) even when
                                    // NRHS is 0.
                                    if ( f_LDB < System.Math.Max( 1, N ) )
                                    {
                                        o_INFO = -9;
                                    };
                                };
                            };
                        };
                    };
                };
            };
            if ( o_INFO != 0 )
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError( "ZTRTRS", -o_INFO );
                return;
            };
            if ( N == 0 )
            {
                return;
            };
            // o_INFO serves as the 1-based counter, so a zero at MatrixA[k-1,k-1] returns k. With
            // DIAG Unit the diagonal is not examined.
            if ( f_NOUNIT )
            {
                o_INFO = 1;
                for ( ; o_INFO <= N; o_INFO = ( o_INFO + 1 ) )
                {
                    if ( MatrixA[ o_INFO - 1, o_INFO - 1 ] == c_Zero )
                    {
                        return;
                    };
                };
            };
            // Clearing o_INFO is needed because the scan leaves it at N + 1 when no zero is found.
            o_INFO = 0;
            // The solve is delegated to TriangularSolveInPlace from the left with alpha 1, which
            // writes X over MatrixB.
            Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra.TriangularSolveInPlace( MatrixOperationSide.Left, UPLO, TRANS, DIAG, N, NRHS, c_One, MatrixA, MatrixB );
        }

    }
}
