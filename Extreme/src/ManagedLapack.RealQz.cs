/*
 * Computes the generalized eigenvalues of a real pair (H, T) by QZ iteration, where H is upper
 * Hessenberg and T is upper triangular. Each eigenvalue is returned as (alphaReal +
 * i·alphaImaginary)/beta, and on request the pair is left in generalized Schur form with the
 * transformations accumulated into Q and Z. One method does all the work: it checks the options
 * and records the eigenvalues outside rows ilo..ihi. It then loops over the active window, either
 * deflating 1x1 or 2x2 blocks from the bottom or running a single-shift rotation sweep or a
 * double-shift reflector sweep. The locals last, first, firstColumn, lastColumn, iterationCount
 * and eshift carry the window and shift state from pass to pass.
 */
using System;
using System.Runtime.CompilerServices;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.LinearAlgebra.Implementation;


namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// job 'E' asks for eigenvalues only; 'S' also keeps H and T updated as a Schur form. compQ
        /// and compZ take 'N' (leave untouched), 'V' (multiply into the given matrix) or 'I' (start
        /// from the identity). ilo and ihi are one-based bounds of the active rows, while every
        /// array is indexed from zero. work needs at least max(1,n) entries unless workLength is
        /// -1, which only reports that size in work[0]. info is 0 on success, negative for a
        /// rejected argument, and positive when the iteration budget runs out.
        /// </summary>
        public static void Dhgeqz(char 	job,
             char 	compQ,
             char 	compZ,
             int 	n,
             int 	ilo,
             int 	ihi,
             Array2D<A> 	h,
             Array2D<A> 	t,
             Array1D<A> 	alphaReal,
             Array1D<A> 	alphaImaginary,
             Array1D<A> 	beta,
             Array2D<A> 	q,
             Array2D<A> 	z,
             Array1D<A> 	work,
             int 	workLength,
             out int 	info)
        {
            info=0;
            var linearAlgebra= CoreImplementations<A>.LinearAlgebra;
            // half trims safmax in the single-shift overflow guard; safety, the constant 100,
            // multiplies safmin to form the small threshold passed to Dlag2.
            var half=Operations<A>.FromDouble(0.5);
            var zero=Operations<A>.Zero;
            var one=Operations<A>.One;
            var safety=Operations<A>.FromInt32(100);
            // Flags for the deflation search and for the double-shift reflector solve; each one is
            // assigned afresh before it is read within a pass.
            var smallProduct=false;
            var zeroSubdiagonal=false;
            var pivoted=false;
            var updateQ=false;
            var computeSchur=false;
            var updateZ=false;
            var workspaceQuery=false;
            // A mode of 0 marks an unrecognized option letter, which validation turns into a
            // negative info; mode 3 ('I') also resets the matrix to the identity before use.
            var compQMode=0;
            var compZMode=0;
            // Window state: last is the zero-based bottom row of the part not yet deflated and
            // first is the top of the block being swept. firstColumn..lastColumn-1 is the range of
            // rows and columns that transformations must touch. iterationCount counts sweeps since
            // the last deflation and drives the exceptional shift.
            var first=0;
            var firstColumn=0;
            var iterationCount=0;
            var last=0;
            var lastColumn=0;
            var activeSize=0;
            var schurMode=0;
            var start=0;
            var j=0;
            var jc=0;
            var jch=0;
            var iteration=0;
            var jr=0;
            var maxIterations=0;
            // Scalar temporaries: the a.., b.., c.., sq.. and sz.. values standardize a complex
            // 2x2 block, ad.. and u12.. build the double-shift start vector, and w.., u1 and u2
            // solve the small system for the right reflector.
            var a11=Operations<A>.Zero;
            var a12=Operations<A>.Zero;
            var a1i=Operations<A>.Zero;
            var a1r=Operations<A>.Zero;
            var a21=Operations<A>.Zero;
            var a22=Operations<A>.Zero;
            var a2i=Operations<A>.Zero;
            var a2r=Operations<A>.Zero;
            var ad11=Operations<A>.Zero;
            var ad11l=Operations<A>.Zero;
            var ad12=Operations<A>.Zero;
            var ad12l=Operations<A>.Zero;
            var ad21=Operations<A>.Zero;
            var ad21l=Operations<A>.Zero;
            var ad22=Operations<A>.Zero;
            var ad22l=Operations<A>.Zero;
            var ad32l=Operations<A>.Zero;
            var an=Operations<A>.Zero;
            var anorm=Operations<A>.Zero;
            var ascale=Operations<A>.Zero;
            var atol=Operations<A>.Zero;
            var b11=Operations<A>.Zero;
            var b1a=Operations<A>.Zero;
            var b1i=Operations<A>.Zero;
            var b1r=Operations<A>.Zero;
            var b22=Operations<A>.Zero;
            var b2a=Operations<A>.Zero;
            var b2i=Operations<A>.Zero;
            var b2r=Operations<A>.Zero;
            var bn=Operations<A>.Zero;
            var bnorm=Operations<A>.Zero;
            var bscale=Operations<A>.Zero;
            var btol=Operations<A>.Zero;
            var c=Operations<A>.Zero;
            var c11i=Operations<A>.Zero;
            var c11r=Operations<A>.Zero;
            var c12=Operations<A>.Zero;
            var c21=Operations<A>.Zero;
            var c22i=Operations<A>.Zero;
            var c22r=Operations<A>.Zero;
            var cl=Operations<A>.Zero;
            var cq=Operations<A>.Zero;
            var cr=Operations<A>.Zero;
            var cz=Operations<A>.Zero;
            var eshift=Operations<A>.Zero;
            var s=Operations<A>.Zero;
            var s1=Operations<A>.Zero;
            var s1inv=Operations<A>.Zero;
            var s2=Operations<A>.Zero;
            var safmax=Operations<A>.Zero;
            var safmin=Operations<A>.Zero;
            var scale=Operations<A>.Zero;
            var sl=Operations<A>.Zero;
            var sqi=Operations<A>.Zero;
            var sqr=Operations<A>.Zero;
            var sr=Operations<A>.Zero;
            var szi=Operations<A>.Zero;
            var szr=Operations<A>.Zero;
            var t1=Operations<A>.Zero;
            var tau=Operations<A>.Zero;
            var temp=Operations<A>.Zero;
            var temp2=Operations<A>.Zero;
            var tempi=Operations<A>.Zero;
            var tempr=Operations<A>.Zero;
            var u1=Operations<A>.Zero;
            var u12=Operations<A>.Zero;
            var u12l=Operations<A>.Zero;
            var u2=Operations<A>.Zero;
            var ulp=Operations<A>.Zero;
            var vs=Operations<A>.Zero;
            var w11=Operations<A>.Zero;
            var w12=Operations<A>.Zero;
            var w21=Operations<A>.Zero;
            var w22=Operations<A>.Zero;
            var wabs=Operations<A>.Zero;
            var wi=Operations<A>.Zero;
            var wr=Operations<A>.Zero;
            var wr2=Operations<A>.Zero;
            // Holds a 3-element reflector. After each Dlarfg call v[0] is reset to 1 and v[1],
            // v[2] keep the essential part, so the reflector is I - tau·v·vᵀ.
            var v=new Array1D<A>(3);
            // Leading dimensions are used only to validate that each matrix has room for n rows;
            // for q and z this is enforced only when they are updated.
            int ldh=h.LeadingDimension;
            int ldt=t.LeadingDimension;
            int ldq=q.LeadingDimension;
            int ldz=z.LeadingDimension;
            // 'S' sets computeSchur, which widens every update to the whole matrix and makes sign
            // fixes negate full columns. 'E' limits the work to what the eigenvalues need.
            if(job=='E')
            {
                computeSchur=false;
                schurMode=1;
            }
            else if(job=='S')
            {
                computeSchur=true;
                schurMode=2;
            }
            else
            {
                schurMode=0;
            }
            // updateQ decides whether the left rotations and reflectors are also applied to the
            // columns of q.
            if(compQ=='N')
            {
                updateQ=false;
                compQMode=1;
            }
            else if(compQ=='V')
            {
                updateQ=true;
                compQMode=2;
            }
            else if(compQ=='I')
            {
                updateQ=true;
                compQMode=3;
            }
            else
            {
                compQMode=0;
            }
            // updateZ decides whether the right rotations and reflectors are also applied to the
            // columns of z.
            if(compZ=='N')
            {
                updateZ=false;
                compZMode=1;
            }
            else if(compZ=='V')
            {
                updateZ=true;
                compZMode=2;
            }
            else if(compZ=='I')
            {
                updateZ=true;
                compZMode=3;
            }
            else
            {
                compZMode=0;
            }
            info=0;
            // The size answer max(1,n) is written before any check, so work must have at least one
            // entry even for a query or a rejected call.
            work[0]=Operations<A>.FromInt32(Math.Max(1,n));
            workspaceQuery=workLength==-1;
            // Checks run in a fixed order and only the first failure is reported; the negative
            // info identifies the offending argument, and ReportError receives its positive value.
            if(schurMode==0)
            {
                info=-1;
            }
            else if(compQMode==0)
            {
                info=-2;
            }
            else if(compZMode==0)
            {
                info=-3;
            }
            else if(n < 0)
            {
                info=-4;
            }
            else if(ilo < 1)
            {
                info=-5;
            }
            else if(ihi > n || ihi < ilo-1)
            {
                info=-6;
            }
            else if(ldh < n)
            {
                info=-8;
            }
            else if(ldt < n)
            {
                info=-10;
            }
            else if(ldq < 1 || updateQ && ldq < n)
            {
                info=-15;
            }
            else if(ldz < 1 || updateZ && ldz < n)
            {
                info=-17;
            }
            else if(workLength < Math.Max(1,n) && !workspaceQuery)
            {
                info=-19;
            }
            if(info!=0)
            {
                ManagedLapack.ReportError("DHGEQZ", -info);
                return;
            }
            // A workspace query (workLength == -1) ends here after validation, with the size
            // already in work[0] and the matrices untouched.
            if(workspaceQuery)
            {
                return;
            }
            // With n = 0 nothing is computed and the minimal workspace size 1 is reported.
            if(n<=0)
            {
                work[0]=Operations<A>.FromInt32(1);
                return;
            }
            // Dlaset with off-diagonal zero and diagonal one makes the matrix the n-by-n identity.
            // The accumulated transformations are then returned by themselves instead of being
            // multiplied into a caller's matrix.
            if(compQMode==3)
            {
                Dlaset(MatrixTriangle.Both,n,n,zero,one,q);
            }
            if(compZMode==3)
            {
                Dlaset(MatrixTriangle.Both,n,n,zero,one,z);
            }
            // ilo and ihi are one-based, so the active block spans zero-based rows ilo-1..ihi-1.
            // Example: n = 5, ilo = 2, ihi = 4 gives activeSize 3 (rows 1..3). Row 4 is handled by
            // the loop just below and row 0 by the loop at the end.
            activeSize=ihi-ilo+1;
            // safmin is the smallest safe normalized value and ulp is the relative precision times
            // the base; together they set the negligibility thresholds and overflow bounds below.
            safmin=Dlamch('S');
            safmax=Operations<A>.Divide(one,safmin);
            ulp=Operations<A>.Multiply(Dlamch('E'),Dlamch('B'));
            // The max-abs norms cover only the active block, read from its top-left corner, with
            // work used as scratch.
            anorm=Dlanhs(MatrixNorm.MaxAbs,activeSize,h.From(ilo-1,ilo-1),work);
            bnorm=Dlanhs(MatrixNorm.MaxAbs,activeSize,t.From(ilo-1,ilo-1),work);
            // atol and btol are the levels at or below which a subdiagonal of H or a diagonal
            // entry of T counts as zero; taking the max with safmin keeps them positive. Guarding
            // the reciprocals with safmin makes an all-zero block give ascale = 1/safmin instead
            // of dividing by zero.
            atol=Math<A>.Max(safmin,Operations<A>.Multiply(ulp,anorm));
            btol=Math<A>.Max(safmin,Operations<A>.Multiply(ulp,bnorm));
            ascale=Operations<A>.Divide(one,Math<A>.Max(safmin,anorm));
            bscale=Operations<A>.Divide(one,Math<A>.Max(safmin,bnorm));
            // Rows ihi..n-1 (zero-based) below the active block are already decoupled, so their
            // eigenvalues are read straight from the diagonals after T's diagonal entry is made
            // nonnegative.
            j=ihi;
            while(j < n)
            {
                Array1D<A> hColumn=h.Column(j);
                Array1D<A> tColumn=t.Column(j);
                Array1D<A> zColumn=z.Column(j);
                // Negating column j of both H and T keeps the ratio h[j,j]/t[j,j] and makes beta
                // nonnegative. In Schur mode the whole column down to the diagonal is flipped so
                // the pair stays a consistent form, and Z's column is negated to match. In
                // eigenvalue-only mode just the two diagonal entries change.
                if(Operations<A>.LessThan(t[j,j],zero))
                {
                    if(computeSchur)
                    {
                        jr=0;
                        while(jr <= j)
                        {
                            hColumn[jr]=Operations<A>.Negate(hColumn[jr]);
                            tColumn[jr]=Operations<A>.Negate(tColumn[jr]);
                            jr=jr+1;
                        }
                    }
                    else
                    {
                        h[j,j]=Operations<A>.Negate(h[j,j]);
                        t[j,j]=Operations<A>.Negate(t[j,j]);
                    }
                    if(updateZ)
                    {
                        jr=0;
                        while(jr < n)
                        {
                            zColumn[jr]=Operations<A>.Negate(zColumn[jr]);
                            jr=jr+1;
                        }
                    }
                }

                alphaReal[j]=h[j,j];
                alphaImaginary[j]=zero;
                beta[j]=t[j,j];
                j=j+1;
            }
            // An empty window (ihi = ilo - 1) skips the iteration entirely and goes straight to
            // the rows above ilo.
            if(ihi >= ilo)
            {
                // In Schur mode transformations always span columns 0..n-1. Otherwise they are
                // restricted to the active block, and these bounds narrow further as the window
                // shrinks.
                last=ihi-1;
                if(computeSchur)
                {
                    firstColumn=0;
                    lastColumn=n;
                }
                else
                {
                    firstColumn=ilo-1;
                    lastColumn=ihi;
                }
                iterationCount=0;
                eshift=zero;
                // The budget is 30 passes per active row, counting every pass of the loop
                // including deflating ones; ilo = 2 and ihi = 4 allow 90.
                maxIterations=30*(ihi-ilo+1);
                var converged=false;
                for(iteration=0; iteration < maxIterations; iteration++)
                {
                    var reduceLast=false;
                    var startSweep=false;
                    // When last is the top row of the window (last + 1 == ilo), it is a 1x1 block:
                    // the tests are skipped and, since startSweep stays false, the pass falls
                    // through to single deflation.
                    if(last+1!=ilo)
                    {
                        // First test: a negligible subdiagonal at the bottom is set to zero, which
                        // splits off h[last,last]; the pass then deflates it.
                        if(Operations<A>.LessThanOrEqual(Operations<A>.Abs(h[last,last-1]),atol))
                        {
                            h[last,last-1]=zero;
                        }
                        else
                        {
                            // Second test: a negligible t[last,last] is zeroed. reduceLast later
                            // removes h[last,last-1] with a right rotation, so last can still
                            // deflate as a 1x1 block.
                            if(Operations<A>.LessThanOrEqual(Operations<A>.Abs(t[last,last]),btol))
                            {
                                t[last,last]=zero;
                                reduceLast=true;
                            }
                            else
                            {
                                // Neither bottom test passed, so scan upward from last-1 for the
                                // nearest split. A split is either a negligible subdiagonal
                                // h[j,j-1], where a block starts at j, or a negligible t[j,j]. The
                                // window's top row counts as a split because nothing above it
                                // belongs to the window.
                                var splitFound=false;
                                j=last-1;
                                while(j >= ilo-1)
                                {
                                    if(j+1==ilo)
                                    {
                                        zeroSubdiagonal=true;
                                    }
                                    else if(Operations<A>.LessThanOrEqual(Operations<A>.Abs(h[j,j-1]),atol))
                                    {
                                        h[j,j-1]=zero;
                                        zeroSubdiagonal=true;
                                    }
                                    else
                                    {
                                        zeroSubdiagonal=false;
                                    }
                                    // t[j,j] is negligible, so it is zeroed. smallProduct asks
                                    // whether the subdiagonals on both sides of row j, h[j,j-1]
                                    // and h[j+1,j], have a product small enough against
                                    // h[j,j]·atol to split at j, even though neither factor alone
                                    // is negligible.
                                    if(Operations<A>.LessThan(Operations<A>.Abs(t[j,j]),btol))
                                    {
                                        t[j,j]=zero;
                                        smallProduct=false;
                                        if(!zeroSubdiagonal)
                                        {
                                            temp=Operations<A>.Abs(h[j,j-1]);
                                            temp2=Operations<A>.Abs(h[j,j]);
                                            tempr=Math<A>.Max(temp,temp2);
                                            // When both magnitudes are below one, each is divided
                                            // by the larger so the comparison keeps its ratio
                                            // without underflowing. Example: |h[j,j-1]| = 1e-9 and
                                            // |h[j,j]| = 2e-9 give tempr = 2e-9, temp = 0.5 and
                                            // temp2 = 1. The test then becomes
                                            // 0.5·ascale·|h[j+1,j]| ≤ ascale·atol.
                                            if(Operations<A>.LessThan(tempr,one) && Operations<A>.NotEqualTo(tempr,zero))
                                            {
                                                temp=Operations<A>.Divide(temp,tempr);
                                                temp2=Operations<A>.Divide(temp2,tempr);
                                            }
                                            if(Operations<A>.LessThanOrEqual(Operations<A>.Multiply(temp,Operations<A>.Multiply(ascale,Operations<A>.Abs(h[j+1,j]))),Operations<A>.Multiply(temp2,Operations<A>.Multiply(ascale,atol))))
                                            {
                                                smallProduct=true;
                                            }
                                        }
                                        // Split above row j: push the zero on T's diagonal down
                                        // with rotations from the left. Each rotation zeroes
                                        // h[jch+1,jch] and updates the trailing parts of rows jch
                                        // and jch+1 of H and T, plus columns of Q. The rotated
                                        // value is written into h[jch,jch] through the out
                                        // argument.
                                        if(zeroSubdiagonal || smallProduct)
                                        {
                                            reduceLast=true;
                                            jch=j;
                                            while(jch < last)
                                            {
                                                temp=h[jch,jch];
                                                Dlartg(temp,h[jch+1,jch],out c,out s,out h.Values[h.GetIndex(jch,jch)]);
                                                h[jch+1,jch]=zero;
                                                linearAlgebra.Rotate(lastColumn-jch - 1,h.RowFrom(jch,jch+1),h.RowFrom(jch+1,jch+1),c,s);
                                                linearAlgebra.Rotate(lastColumn-jch - 1,t.RowFrom(jch,jch+1),t.RowFrom(jch+1,jch+1),c,s);
                                                if(updateQ)
                                                {
                                                    linearAlgebra.Rotate(n,q.Column(jch),q.Column(jch+1),c,s);
                                                }
                                                // Rotate leaves column jch-1 alone. On the first
                                                // step the rotation would scale h[jch,jch-1] by c
                                                // and put -s·h[jch,jch-1] below it; only the scaling
                                                // is applied, because the small-product test showed
                                                // the fill negligible. Later steps need nothing,
                                                // since the previous step zeroed that entry.
                                                if(smallProduct)
                                                {
                                                    h[jch,jch-1]=Operations<A>.Multiply(h[jch,jch-1],c);
                                                }
                                                smallProduct=false;
                                                // The chase stops at the first diagonal entry of T
                                                // that is not negligible. If two or more rows remain
                                                // (jch+2 ≤ last), a sweep starts at jch+1; otherwise
                                                // h[last,last-1] was just zeroed and last deflates.
                                                // Example: last = 5 and j = 3 with a sound t[4,4]
                                                // gives first = 4 and a sweep on rows 4..5.
                                                if(Operations<A>.GreaterThanOrEqual(Operations<A>.Abs(t[jch+1,jch+1]),btol))
                                                {
                                                    reduceLast=false;
                                                    if(jch+2 <= last)
                                                    {
                                                        first=jch+1;
                                                        startSweep=true;
                                                    }
                                                    break;
                                                }
                                                // If every diagonal entry down to last is
                                                // negligible, the loop ends with t[last,last] zero
                                                // and reduceLast still true, so the bottom is then
                                                // handled like the second test.
                                                t[jch+1,jch+1]=zero;
                                                jch=jch+1;
                                            }
                                        }
                                        else
                                        {
                                            // Only t[j,j] is negligible and the block cannot split
                                            // at j, so that zero is moved down to t[last,last]. A
                                            // left rotation zeroes t[jch+1,jch+1] and creates fill
                                            // at h[jch+1,jch-1], which a right rotation on columns
                                            // jch and jch-1 removes. T's row jch needs no right
                                            // update, since t[jch,jch] and t[jch,jch-1] are both
                                            // zero.
                                            jch=j;
                                            while(jch < last)
                                            {
                                                temp=t[jch,jch+1];
                                                Dlartg(temp,t[jch+1,jch+1],out c,out s,out t.Values[t.GetIndex(jch,jch+1)]);
                                                t[jch+1,jch+1]=zero;
                                                // When jch+1 is the last updated column, no columns
                                                // of T lie to its right, so the row rotation is
                                                // skipped.
                                                if(jch+1 < lastColumn-1)
                                                {
                                                    linearAlgebra.Rotate(lastColumn-jch - 2,t.RowFrom(jch,jch+2),t.RowFrom(jch+1,jch+2),c,s);
                                                }
                                                linearAlgebra.Rotate(lastColumn-jch+1,h.RowFrom(jch,jch-1),h.RowFrom(jch+1,jch-1),c,s);
                                                if(updateQ)
                                                {
                                                    linearAlgebra.Rotate(n,q.Column(jch),q.Column(jch+1),c,s);
                                                }
                                                temp=h[jch+1,jch];
                                                Dlartg(temp,h[jch+1,jch-1],out c,out s,out h.Values[h.GetIndex(jch+1,jch)]);
                                                h[jch+1,jch-1]=zero;
                                                linearAlgebra.Rotate(jch-firstColumn+1,h.ColumnFrom(firstColumn,jch),h.ColumnFrom(firstColumn,jch-1),c,s);
                                                linearAlgebra.Rotate(jch-firstColumn,t.ColumnFrom(firstColumn,jch),t.ColumnFrom(firstColumn,jch-1),c,s);
                                                if(updateZ)
                                                {
                                                    linearAlgebra.Rotate(n,z.Column(jch),z.Column(jch-1),c,s);
                                                }
                                                jch=jch+1;
                                            }
                                            reduceLast=true;
                                        }
                                        splitFound=true;
                                        break;
                                    }
                                    if(zeroSubdiagonal)
                                    {
                                        first=j;
                                        startSweep=true;
                                        splitFound=true;
                                        break;
                                    }
                                    j=j-1;
                                }
                                if(!splitFound)
                                {
                                    info=n+1;
                                    work[0]=Operations<A>.FromInt32(n);
                                    return;
                                }
                            }
                            // Zero h[last,last-1] with a right rotation on columns last and
                            // last-1. Because t[last,last] and t[last,last-1] are both zero, the
                            // rotation creates no fill in T, so only rows above last are rotated
                            // there.
                            if(reduceLast)
                            {
                                temp=h[last,last];
                                Dlartg(temp,h[last,last-1],out c,out s,out h.Values[h.GetIndex(last,last)]);
                                h[last,last-1]=zero;
                                linearAlgebra.Rotate(last-firstColumn,h.ColumnFrom(firstColumn,last),h.ColumnFrom(firstColumn,last-1),c,s);
                                linearAlgebra.Rotate(last-firstColumn,t.ColumnFrom(firstColumn,last),t.ColumnFrom(firstColumn,last-1),c,s);
                                if(updateZ)
                                {
                                    linearAlgebra.Rotate(n,z.Column(last),z.Column(last-1),c,s);
                                }
                            }
                        }
                    }
                    // Deflate the single eigenvalue at row last. This is reached through the first
                    // test, a one-row window, a finished reduceLast, or a chase that stopped at
                    // last.
                    if(!startSweep)
                    {
                        // Same sign rule as for rows outside the window: beta is made nonnegative
                        // by negating column last of H and T, and of Z when it is updated.
                        if(Operations<A>.LessThan(t[last,last],zero))
                        {
                            if(computeSchur)
                            {
                                j=firstColumn;
                                while(j <= last)
                                {
                                    h[j,last]=Operations<A>.Negate(h[j,last]);
                                    t[j,last]=Operations<A>.Negate(t[j,last]);
                                    j=j+1;
                                }
                            }
                            else
                            {
                                h[last,last]=Operations<A>.Negate(h[last,last]);
                                t[last,last]=Operations<A>.Negate(t[last,last]);
                            }
                            if(updateZ)
                            {
                                j=0;
                                while(j < n)
                                {
                                    z[j,last]=Operations<A>.Negate(z[j,last]);
                                    j=j+1;
                                }
                            }
                        }

                        alphaReal[last]=h[last,last];
                        alphaImaginary[last]=zero;
                        beta[last]=t[last,last];
                        // Shrink the window; last + 1 < ilo means every row of the block is done,
                        // and the loop ends as converged.
                        last=last-1;
                        if(last+1 < ilo)
                        {
                            converged=true;
                            break;
                        }
                        // A new bottom resets the sweep count and the exceptional shift. Outside
                        // Schur mode lastColumn follows the new bottom. firstColumn, left at the
                        // previous sweep's first, falls back to ilo-1 if it now lies below last.
                        iterationCount=0;
                        eshift=zero;
                        if(computeSchur)
                        {
                            continue;
                        }

                        lastColumn=last+1;
                        if(firstColumn <= last)
                        {
                            continue;
                        }

                        firstColumn=ilo-1;
                        continue;
                    }
                    // A sweep on rows first..last begins. In eigenvalue-only mode rows above first
                    // are not needed, so updates start at first.
                    iterationCount=iterationCount+1;
                    if(!computeSchur)
                    {
                        firstColumn=first;
                    }

                    var complexShift=false;
                    // Every tenth sweep since the last deflation (iterationCount 10, 20, ...) uses
                    // an exceptional real shift instead of an eigenvalue of the trailing 2x2
                    // pencil. Integer division makes the test true only for multiples of ten.
                    if(iterationCount/10*10==iterationCount)
                    {
                        // The quotient h[last,last-1]/t[last-1,last-1] is used when
                        // t[last-1,last-1] exceeds maxIterations·safmin·|h[last,last-1]|, which
                        // keeps it below 1/(maxIterations·safmin). Otherwise eshift grows by that
                        // bound. Setting s1 = 1 makes wr the shift itself.
                        if(Operations<A>.LessThan(Operations<A>.Multiply(Operations<A>.Multiply(Operations<A>.FromInt32(maxIterations),safmin),Operations<A>.Abs(h[last,last - 1])),Operations<A>.Abs(t[last - 1,last - 1])))
                        {
                            eshift=Operations<A>.Divide(h[last,last - 1],t[last - 1,last - 1]);
                        }
                        else
                        {
                            eshift=Operations<A>.Add(eshift,Operations<A>.Divide(one,Operations<A>.Multiply(safmin,Operations<A>.FromInt32(maxIterations))));
                        }
                        s1=one;
                        wr=eshift;
                    }
                    else
                    {
                        // Dlag2 returns the trailing 2x2 pencil's eigenvalues as wr/s1 and wr2/s2
                        // with a shared imaginary part wi. The one closer to
                        // h[last,last]/t[last,last] is moved into wr and s1, compared via
                        // |wr/s·t[last,last] - h[last,last]| so t[last,last] is never a divisor. A
                        // nonzero wi selects a double-shift step.
                        Dlag2(h.From(last - 1,last - 1),t.From(last - 1,last - 1),Operations<A>.Multiply(safmin,safety),out s1,out s2,out wr,out wr2,out wi);
                        if(Operations<A>.GreaterThan(Operations<A>.Abs(Operations<A>.Subtract(Operations<A>.Multiply(Operations<A>.Divide(wr,s1),t[last,last]),h[last,last])),Operations<A>.Abs(Operations<A>.Subtract(Operations<A>.Multiply(Operations<A>.Divide(wr2,s2),t[last,last]),h[last,last]))))
                        {
                            temp=wr;
                            wr=wr2;
                            wr2=temp;
                            temp=s1;
                            s1=s2;
                            s2=temp;
                        }
                        temp=Math<A>.Max(s1,Operations<A>.Multiply(safmin,Math<A>.Max(one,Math<A>.Max(Operations<A>.Abs(wr),Operations<A>.Abs(wi)))));
                        if(Operations<A>.NotEqualTo(wi,zero))
                        {
                            complexShift=true;
                        }
                    }
                    if(!complexShift)
                    {
                        // s1 and wr are scaled by one common factor, which preserves the shift
                        // wr/s1. It keeps s1 within min(ascale,1)·safmax/2 and |wr| within
                        // min(bscale,1)·safmax/2, so s1·h and wr·t below cannot overflow.
                        temp=Operations<A>.Multiply(Math<A>.Min(ascale,one),Operations<A>.Multiply(half,safmax));
                        if(Operations<A>.GreaterThan(s1,temp))
                        {
                            scale=Operations<A>.Divide(temp,s1);
                        }
                        else
                        {
                            scale=one;
                        }
                        temp=Operations<A>.Multiply(Math<A>.Min(bscale,one),Operations<A>.Multiply(half,safmax));
                        if(Operations<A>.GreaterThan(Operations<A>.Abs(wr),temp))
                        {
                            scale=Math<A>.Min(scale,Operations<A>.Divide(temp,Operations<A>.Abs(wr)));
                        }
                        s1=Operations<A>.Multiply(scale,s1);
                        wr=Operations<A>.Multiply(scale,wr);
                        // Look upward from last-1 for a later start row j, where starting the
                        // sweep disturbs h[j,j-1] only negligibly. The test compares
                        // |h[j+1,j]|·|s1·h[j,j-1]| with atol·|s1·h[j,j] - wr·t[j,j]|, normalized
                        // like the small-product test. If no row qualifies, start stays at first.
                        start=first;
                        j=last-1;
                        while(j >= first+1)
                        {
                            temp=Operations<A>.Abs(Operations<A>.Multiply(s1,h[j,j - 1]));
                            temp2=Operations<A>.Abs(Operations<A>.Subtract(Operations<A>.Multiply(s1,h[j,j]),Operations<A>.Multiply(wr,t[j,j])));
                            tempr=Math<A>.Max(temp,temp2);
                            if(Operations<A>.LessThan(tempr,one))
                            {
                                if(Operations<A>.NotEqualTo(tempr,zero))
                                {
                                    temp=Operations<A>.Divide(temp,tempr);
                                    temp2=Operations<A>.Divide(temp2,tempr);
                                }
                            }
                            if(Operations<A>.LessThanOrEqual(Operations<A>.Abs(Operations<A>.Multiply(Operations<A>.Multiply(ascale,h[j+1,j]),temp)),Operations<A>.Multiply(Operations<A>.Multiply(ascale,atol),temp2)))
                            {
                                start=j;
                                break;
                            }
                            j=j-1;
                        }
                        // The first rotation comes from the leading two entries of column start of
                        // s1·H - wr·T; the norm Dlartg returns in tempr is not used.
                        temp=Operations<A>.Subtract(Operations<A>.Multiply(s1,h[start,start]),Operations<A>.Multiply(wr,t[start,start]));
                        temp2=Operations<A>.Multiply(s1,h[start+1,start]);
                        Dlartg(temp,temp2,out c,out s,out tempr);
                        j=start;
                        // Bulge chase. Past start, a left rotation removes the bulge h[j+1,j-1]
                        // and is applied to rows j, j+1 of H and T from column j on, and to
                        // columns j, j+1 of Q. This fills t[j+1,j], so a right rotation zeroes it
                        // and is applied to columns j, j+1 of H, T and Z, moving the bulge to
                        // h[j+2,j].
                        while(j < last)
                        {
                            var hRow=h.Row(j);
                            var tRow=t.Row(j);
                            var qColumn=q.Column(j);
                            var hColumn=h.Column(j);
                            var tColumn=t.Column(j);
                            var zColumn=z.Column(j);
                            if(j > start)
                            {
                                temp=h[j,j - 1];
                                Dlartg(temp,h[j+1,j - 1],out c,out s,out h.Values[h.GetIndex(j,j - 1)]);
                                h[j+1,j - 1]=zero;
                            }
                            jc=j;
                            while(jc < lastColumn)
                            {
                                temp=Operations<A>.Add(Operations<A>.Multiply(c,hRow[jc]),Operations<A>.Multiply(s,h[j+1,jc]));
                                h[j+1,jc]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,hRow[jc])),Operations<A>.Multiply(c,h[j+1,jc]));
                                hRow[jc]=temp;
                                temp2=Operations<A>.Add(Operations<A>.Multiply(c,tRow[jc]),Operations<A>.Multiply(s,t[j+1,jc]));
                                t[j+1,jc]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,tRow[jc])),Operations<A>.Multiply(c,t[j+1,jc]));
                                tRow[jc]=temp2;
                                jc=jc+1;
                            }
                            if(updateQ)
                            {
                                jr=0;
                                while(jr < n)
                                {
                                    temp=Operations<A>.Add(Operations<A>.Multiply(c,qColumn[jr]),Operations<A>.Multiply(s,q[jr,j+1]));
                                    q[jr,j+1]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,qColumn[jr])),Operations<A>.Multiply(c,q[jr,j+1]));
                                    qColumn[jr]=temp;
                                    jr=jr+1;
                                }
                            }
                            temp=t[j+1,j+1];
                            Dlartg(temp,t[j+1,j],out c,out s,out t.Values[t.GetIndex(j+1,j+1)]);
                            t[j+1,j]=zero;
                            jr=firstColumn;
                            // H rows up to j+2, the new bulge row, are touched but never beyond
                            // last: min(j+3, last+1) is the exclusive bound.
                            while(jr < Math.Min(j+3,last+1))
                            {
                                temp=Operations<A>.Add(Operations<A>.Multiply(c,h[jr,j+1]),Operations<A>.Multiply(s,hColumn[jr]));
                                hColumn[jr]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,h[jr,j+1])),Operations<A>.Multiply(c,hColumn[jr]));
                                h[jr,j+1]=temp;
                                jr=jr+1;
                            }
                            jr=firstColumn;
                            // Apart from t[j+1,j], T is triangular in these columns, so only rows
                            // firstColumn..j need the right rotation; t[j+1,j+1] already holds the
                            // rotated value.
                            while(jr <= j)
                            {
                                temp=Operations<A>.Add(Operations<A>.Multiply(c,t[jr,j+1]),Operations<A>.Multiply(s,tColumn[jr]));
                                tColumn[jr]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,t[jr,j+1])),Operations<A>.Multiply(c,tColumn[jr]));
                                t[jr,j+1]=temp;
                                jr=jr+1;
                            }
                            if(updateZ)
                            {
                                jr=0;
                                while(jr < n)
                                {
                                    temp=Operations<A>.Add(Operations<A>.Multiply(c,z[jr,j+1]),Operations<A>.Multiply(s,zColumn[jr]));
                                    zColumn[jr]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,z[jr,j+1])),Operations<A>.Multiply(c,zColumn[jr]));
                                    z[jr,j+1]=temp;
                                    jr=jr+1;
                                }
                            }
                            j=j+1;
                        }
                    }
                    else if(first+2==last+1)
                    {
                        // Complex shift on a window of exactly two rows (first = last-1): the
                        // block is standardized directly instead of swept. Dlasv2 yields the
                        // singular values of T's 2x2 triangle plus left (cl, sl) and right (cr,
                        // sr) rotations that diagonalize it. Flipping the right rotation's sign
                        // when b11 < 0 negates both values, making b11 nonnegative.
                        Dlasv2(t[last - 1,last - 1],t[last - 1,last],t[last,last],out b22,out b11,out sr,out cr,out sl,out cl);
                        if(Operations<A>.LessThan(b11,zero))
                        {
                            cr=Operations<A>.Negate(cr);
                            sr=Operations<A>.Negate(sr);
                            b11=Operations<A>.Negate(b11);
                            b22=Operations<A>.Negate(b22);
                        }
                        // Both rotations are applied to H and Q or Z, and to the parts of T
                        // outside the block; inside the block T is then overwritten with the
                        // diagonal result, including exact zeros off the diagonal.
                        linearAlgebra.Rotate(lastColumn-first,h.RowFrom(last - 1,last - 1),h.RowFrom(last,last - 1),cl,sl);
                        linearAlgebra.Rotate(last-firstColumn+1,h.ColumnFrom(firstColumn,last - 1),h.ColumnFrom(firstColumn,last),cr,sr);
                        if(last+1 < lastColumn)
                        {
                            linearAlgebra.Rotate(lastColumn-last - 1,t.RowFrom(last - 1,last+1),t.RowFrom(last,last+1),cl,sl);
                        }
                        if(firstColumn+1 < last)
                        {
                            linearAlgebra.Rotate(first-firstColumn,t.ColumnFrom(firstColumn,last - 1),t.ColumnFrom(firstColumn,last),cr,sr);
                        }
                        if(updateQ)
                        {
                            linearAlgebra.Rotate(n,q.Column(last - 1),q.Column(last),cl,sl);
                        }
                        if(updateZ)
                        {
                            linearAlgebra.Rotate(n,z.Column(last - 1),z.Column(last),cr,sr);
                        }
                        t[last - 1,last - 1]=b11;
                        t[last - 1,last]=zero;
                        t[last,last - 1]=zero;
                        t[last,last]=b22;
                        // If b22 is negative, column last of H, T and Z is negated, so both
                        // diagonal entries of T are nonnegative.
                        if(Operations<A>.LessThan(b22,zero))
                        {
                            j=firstColumn;
                            while(j <= last)
                            {
                                h[j,last]=Operations<A>.Negate(h[j,last]);
                                t[j,last]=Operations<A>.Negate(t[j,last]);
                                j=j+1;
                            }
                            if(updateZ)
                            {
                                j=0;
                                while(j < n)
                                {
                                    z[j,last]=Operations<A>.Negate(z[j,last]);
                                    j=j+1;
                                }
                            }
                            b22=Operations<A>.Negate(b22);
                        }
                        // Recompute the block's eigenvalues from the diagonalized pencil. If wi is
                        // zero they are real: nothing is stored, and later passes keep working on
                        // the same block.
                        Dlag2(h.From(last-1,last-1),t.From(last-1,last-1),Operations<A>.Multiply(safmin,safety),out s1,out temp,out wr,out temp2,out wi);
                        if(!Operations<A>.EqualTo(wi,zero))
                        {
                            // Complex pair (wr ± i·wi)/s1. C = s1·A - (wr + i·wi)·B is formed for
                            // the H block A and B = diag(b11, b22). The complex right vector (cz,
                            // szr + i·szi) is chosen so the row of C with the larger 1-norm
                            // annihilates it. If that row's diagonal modulus is at most safmin,
                            // the vector becomes (0, 1).
                            s1inv=Operations<A>.Divide(one,s1);
                            a11=h[last - 1,last - 1];
                            a21=h[last,last - 1];
                            a12=h[last - 1,last];
                            a22=h[last,last];
                            c11r=Operations<A>.Subtract(Operations<A>.Multiply(s1,a11),Operations<A>.Multiply(wr,b11));
                            c11i=Operations<A>.Negate(Operations<A>.Multiply(wi,b11));
                            c12=Operations<A>.Multiply(s1,a12);
                            c21=Operations<A>.Multiply(s1,a21);
                            c22r=Operations<A>.Subtract(Operations<A>.Multiply(s1,a22),Operations<A>.Multiply(wr,b22));
                            c22i=Operations<A>.Negate(Operations<A>.Multiply(wi,b22));
                            if(Operations<A>.GreaterThan(Operations<A>.Add(Operations<A>.Add(Operations<A>.Abs(c11r),Operations<A>.Abs(c11i)),Operations<A>.Abs(c12)),Operations<A>.Add(Operations<A>.Add(Operations<A>.Abs(c21),Operations<A>.Abs(c22r)),Operations<A>.Abs(c22i))))
                            {
                                t1=Dlapy3(c12,c11r,c11i);
                                cz=Operations<A>.Divide(c12,t1);
                                szr=Operations<A>.Negate(Operations<A>.Divide(c11r,t1));
                                szi=Operations<A>.Negate(Operations<A>.Divide(c11i,t1));
                            }
                            else
                            {
                                cz=Dlapy2(c22r,c22i);
                                if(Operations<A>.LessThanOrEqual(cz,safmin))
                                {
                                    cz=zero;
                                    szr=one;
                                    szi=zero;
                                }
                                else
                                {
                                    tempr=Operations<A>.Divide(c22r,cz);
                                    tempi=Operations<A>.Divide(c22i,cz);
                                    t1=Dlapy2(cz,c21);
                                    cz=Operations<A>.Divide(cz,t1);
                                    szr=Operations<A>.Negate(Operations<A>.Divide(Operations<A>.Multiply(c21,tempr),t1));
                                    szi=Operations<A>.Divide(Operations<A>.Multiply(c21,tempi),t1);
                                }
                            }
                            // The left vector (cq, sqr + i·sqi) is derived from B times the right
                            // vector when s1·|A| exceeds |w|·|B| in these sums, else from A times
                            // it. It is then normalized with Dlapy3; a first entry at most safmin
                            // again gives (0, 1).
                            an=Operations<A>.Add(Operations<A>.Add(Operations<A>.Add(Operations<A>.Abs(a11),Operations<A>.Abs(a12)),Operations<A>.Abs(a21)),Operations<A>.Abs(a22));
                            bn=Operations<A>.Add(Operations<A>.Abs(b11),Operations<A>.Abs(b22));
                            wabs=Operations<A>.Add(Operations<A>.Abs(wr),Operations<A>.Abs(wi));
                            if(Operations<A>.GreaterThan(Operations<A>.Multiply(s1,an),Operations<A>.Multiply(wabs,bn)))
                            {
                                cq=Operations<A>.Multiply(cz,b11);
                                sqr=Operations<A>.Multiply(szr,b22);
                                sqi=Operations<A>.Negate(Operations<A>.Multiply(szi,b22));
                            }
                            else
                            {
                                a1r=Operations<A>.Add(Operations<A>.Multiply(cz,a11),Operations<A>.Multiply(szr,a12));
                                a1i=Operations<A>.Multiply(szi,a12);
                                a2r=Operations<A>.Add(Operations<A>.Multiply(cz,a21),Operations<A>.Multiply(szr,a22));
                                a2i=Operations<A>.Multiply(szi,a22);
                                cq=Dlapy2(a1r,a1i);
                                if(Operations<A>.LessThanOrEqual(cq,safmin))
                                {
                                    cq=zero;
                                    sqr=one;
                                    sqi=zero;
                                }
                                else
                                {
                                    tempr=Operations<A>.Divide(a1r,cq);
                                    tempi=Operations<A>.Divide(a1i,cq);
                                    sqr=Operations<A>.Add(Operations<A>.Multiply(tempr,a2r),Operations<A>.Multiply(tempi,a2i));
                                    sqi=Operations<A>.Subtract(Operations<A>.Multiply(tempi,a2r),Operations<A>.Multiply(tempr,a2i));
                                }
                            }
                            t1=Dlapy3(cq,sqr,sqi);
                            cq=Operations<A>.Divide(cq,t1);
                            sqr=Operations<A>.Divide(sqr,t1);
                            sqi=Operations<A>.Divide(sqi,t1);
                            // b1 and b2 are the diagonal entries of B after both complex
                            // transformations. Their moduli become the betas, and each alpha is
                            // (wr ± i·wi)·beta/s1, giving a conjugate pair. Example: wr = 1, wi =
                            // 2, s1 = 1 and b1a = 3 give alpha = 3 + 6i over beta = 3, which is
                            // the eigenvalue 1 + 2i.
                            tempr=Operations<A>.Subtract(Operations<A>.Multiply(sqr,szr),Operations<A>.Multiply(sqi,szi));
                            tempi=Operations<A>.Add(Operations<A>.Multiply(sqr,szi),Operations<A>.Multiply(sqi,szr));
                            b1r=Operations<A>.Add(Operations<A>.Multiply(Operations<A>.Multiply(cq,cz),b11),Operations<A>.Multiply(tempr,b22));
                            b1i=Operations<A>.Multiply(tempi,b22);
                            b1a=Dlapy2(b1r,b1i);
                            b2r=Operations<A>.Add(Operations<A>.Multiply(Operations<A>.Multiply(cq,cz),b22),Operations<A>.Multiply(tempr,b11));
                            b2i=Operations<A>.Negate(Operations<A>.Multiply(tempi,b11));
                            b2a=Dlapy2(b2r,b2i);
                            beta[last - 1]=b1a;
                            beta[last]=b2a;
                            alphaReal[last - 1]=Operations<A>.Multiply(Operations<A>.Multiply(wr,b1a),s1inv);
                            alphaImaginary[last - 1]=Operations<A>.Multiply(Operations<A>.Multiply(wi,b1a),s1inv);
                            alphaReal[last]=Operations<A>.Multiply(Operations<A>.Multiply(wr,b2a),s1inv);
                            alphaImaginary[last]=Operations<A>.Negate(Operations<A>.Multiply(Operations<A>.Multiply(wi,b2a),s1inv));
                            // Both rows deflate at once, so last drops below first. The same
                            // end-of-block and narrowing checks as for a single deflation follow,
                            // and the loop then reaches its next pass.
                            last=first-1;
                            if(last+1 < ilo)
                            {
                                converged=true;
                                break;
                            }
                            iterationCount=0;
                            eshift=zero;
                            if(!computeSchur)
                            {
                                lastColumn=last+1;
                                if(firstColumn > last)
                                {
                                    firstColumn=ilo-1;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Complex shift on a window of at least three rows: an implicit
                        // double-shift sweep. The ad.. values are entries of ascale·H over
                        // diagonal entries of bscale·T, taken from the bottom 2x2 and, with suffix
                        // l, the top of the window; u12 and u12l are off-diagonal ratios of T. v
                        // receives the three leading entries of the starting column.
                        ad11=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[last - 1,last - 1]),Operations<A>.Multiply(bscale,t[last - 1,last - 1]));
                        ad21=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[last,last - 1]),Operations<A>.Multiply(bscale,t[last - 1,last - 1]));
                        ad12=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[last - 1,last]),Operations<A>.Multiply(bscale,t[last,last]));
                        ad22=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[last,last]),Operations<A>.Multiply(bscale,t[last,last]));
                        u12=Operations<A>.Divide(t[last - 1,last],t[last,last]);
                        ad11l=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[first,first]),Operations<A>.Multiply(bscale,t[first,first]));
                        ad21l=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[first+1,first]),Operations<A>.Multiply(bscale,t[first,first]));
                        ad12l=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[first,first+1]),Operations<A>.Multiply(bscale,t[first+1,first+1]));
                        ad22l=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[first+1,first+1]),Operations<A>.Multiply(bscale,t[first+1,first+1]));
                        ad32l=Operations<A>.Divide(Operations<A>.Multiply(ascale,h[first+2,first+1]),Operations<A>.Multiply(bscale,t[first+1,first+1]));
                        u12l=Operations<A>.Divide(t[first,first+1],t[first+1,first+1]);
                        v[0]=Operations<A>.Add(Operations<A>.Add(Operations<A>.Subtract(Operations<A>.Multiply(Operations<A>.Subtract(ad11,ad11l),Operations<A>.Subtract(ad22,ad11l)),Operations<A>.Multiply(ad12,ad21)),Operations<A>.Multiply(Operations<A>.Multiply(ad21,u12),ad11l)),Operations<A>.Multiply(Operations<A>.Subtract(ad12l,Operations<A>.Multiply(ad11l,u12l)),ad21l));
                        v[1]=Operations<A>.Multiply(Operations<A>.Add(Operations<A>.Add(Operations<A>.Subtract(Operations<A>.Add(Operations<A>.Subtract(Operations<A>.Subtract(Operations<A>.Subtract(ad22l,ad11l),Operations<A>.Multiply(ad21l,u12l)),ad11),ad11l),ad22),ad11l),Operations<A>.Multiply(ad21,u12)),ad21l);
                        v[2]=Operations<A>.Multiply(ad32l,ad21l);
                        start=first;
                        // Dlarfg builds a reflector mapping v onto a multiple of the first unit
                        // vector and overwrites v[0] with that multiple; v[0] is set back to 1 so
                        // v is the reflector's vector.
                        Dlarfg(3,ref v.Values[v.GetIndex(0)],v.From(1,1),out tau);
                        v[0]=one;
                        j=start;
                        // Sweep j = first..last-2 with 3-element reflectors; the last two rows are
                        // finished with rotations after this loop.
                        while(j <= last - 2)
                        {
                            var hRow=h.Row(j);
                            var tRow=t.Row(j);
                            var qColumn=q.Column(j);
                            var hColumn=h.Column(j);
                            var tColumn=t.Column(j);
                            var zColumn=z.Column(j);
                            // Past start, the reflector instead removes the bulge h[j+1,j-1] and
                            // h[j+2,j-1]. Its multiple is written into h[j,j-1], and the two
                            // entries below are set to exact zeros.
                            if(j > start)
                            {
                                v[0]=h[j,j - 1];
                                v[1]=h[j+1,j - 1];
                                v[2]=h[j+2,j - 1];
                                Dlarfg(3,ref h.Values[h.GetIndex(j,j - 1)],v.From(1,1),out tau);
                                v[0]=one;
                                h[j+1,j - 1]=zero;
                                h[j+2,j - 1]=zero;

                            }
                            // Apply I - tau·v·vᵀ from the left to rows j..j+2 of H and T from
                            // column j on, and from the right to columns j..j+2 of Q; each target
                            // x loses tau·(vᵀx)·v.
                            jc=j;
                            while(jc < lastColumn)
                            {
                                temp=Operations<A>.Multiply(tau,Operations<A>.Add(Operations<A>.Add(hRow[jc],Operations<A>.Multiply(v[1],h[j+1,jc])),Operations<A>.Multiply(v[2],h[j+2,jc])));
                                hRow[jc]=Operations<A>.Subtract(hRow[jc],temp);
                                h[j+1,jc]=Operations<A>.Subtract(h[j+1,jc],Operations<A>.Multiply(temp,v[1]));
                                h[j+2,jc]=Operations<A>.Subtract(h[j+2,jc],Operations<A>.Multiply(temp,v[2]));
                                temp2=Operations<A>.Multiply(tau,Operations<A>.Add(Operations<A>.Add(tRow[jc],Operations<A>.Multiply(v[1],t[j+1,jc])),Operations<A>.Multiply(v[2],t[j+2,jc])));
                                tRow[jc]=Operations<A>.Subtract(tRow[jc],temp2);
                                t[j+1,jc]=Operations<A>.Subtract(t[j+1,jc],Operations<A>.Multiply(temp2,v[1]));
                                t[j+2,jc]=Operations<A>.Subtract(t[j+2,jc],Operations<A>.Multiply(temp2,v[2]));
                                jc=jc+1;
                            }
                            if(updateQ)
                            {
                                jr=0;
                                while(jr < n)
                                {
                                    temp=Operations<A>.Multiply(tau,Operations<A>.Add(Operations<A>.Add(qColumn[jr],Operations<A>.Multiply(v[1],q[jr,j+1])),Operations<A>.Multiply(v[2],q[jr,j+2])));
                                    qColumn[jr]=Operations<A>.Subtract(qColumn[jr],temp);
                                    q[jr,j+1]=Operations<A>.Subtract(q[jr,j+1],Operations<A>.Multiply(temp,v[1]));
                                    q[jr,j+2]=Operations<A>.Subtract(q[jr,j+2],Operations<A>.Multiply(temp,v[2]));
                                    jr=jr+1;
                                }
                            }
                            // The left reflector filled t[j+1,j] and t[j+2,j], and a right
                            // reflector on columns j..j+2 removes them. With W = t[j+1..j+2,
                            // j+1..j+2], u solves W·u = scale·(t[j+1,j], t[j+2,j]). Rows j+1 and
                            // j+2 of T then annihilate x = (scale, -u1, -u2).
                            pivoted=false;
                            temp=Math<A>.Max(Operations<A>.Abs(t[j+1,j+1]),Operations<A>.Abs(t[j+1,j+2]));
                            temp2=Math<A>.Max(Operations<A>.Abs(t[j+2,j+1]),Operations<A>.Abs(t[j+2,j+2]));
                            // If all four entries of W are below safmin, the solve is skipped with
                            // scale 0 and u = (1, 0).
                            if(Operations<A>.LessThan(Math<A>.Max(temp,temp2),safmin))
                            {
                                scale=zero;
                                u1=one;
                                u2=zero;
                            }
                            else
                            {
                                // Partial pivoting swaps rows when the second row holds the larger
                                // entry, and swaps columns (pivoted) when |w12| > |w11|. The
                                // column swap is undone on u afterwards. Elimination then makes W
                                // upper triangular.
                                if(Operations<A>.GreaterThanOrEqual(temp,temp2))
                                {
                                    w11=t[j+1,j+1];
                                    w21=t[j+2,j+1];
                                    w12=t[j+1,j+2];
                                    w22=t[j+2,j+2];
                                    u1=t[j+1,j];
                                    u2=t[j+2,j];
                                }
                                else
                                {
                                    w21=t[j+1,j+1];
                                    w11=t[j+2,j+1];
                                    w22=t[j+1,j+2];
                                    w12=t[j+2,j+2];
                                    u2=t[j+1,j];
                                    u1=t[j+2,j];
                                }
                                if(Operations<A>.GreaterThan(Operations<A>.Abs(w12),Operations<A>.Abs(w11)))
                                {
                                    pivoted=true;
                                    temp=w12;
                                    temp2=w22;
                                    w12=w11;
                                    w22=w21;
                                    w11=temp;
                                    w21=temp2;
                                }
                                temp=Operations<A>.Divide(w21,w11);
                                u2=Operations<A>.Subtract(u2,Operations<A>.Multiply(temp,u1));
                                w22=Operations<A>.Subtract(w22,Operations<A>.Multiply(temp,w12));
                                w21=zero;
                                scale=one;
                                // A w22 below safmin makes W singular, and scale 0 with u =
                                // (-w12/w11, 1) gives a null vector of the triangular W. Otherwise
                                // scale drops below 1 when |w22| < |u2| or |w11| < |u1|, damping
                                // the divisions that follow.
                                if(Operations<A>.LessThan(Operations<A>.Abs(w22),safmin))
                                {
                                    scale=zero;
                                    u2=one;
                                    u1=Operations<A>.Negate(Operations<A>.Divide(w12,w11));
                                }
                                else
                                {
                                    if(Operations<A>.LessThan(Operations<A>.Abs(w22),Operations<A>.Abs(u2)))
                                    {
                                        scale=Operations<A>.Abs(Operations<A>.Divide(w22,u2));
                                    }
                                    if(Operations<A>.LessThan(Operations<A>.Abs(w11),Operations<A>.Abs(u1)))
                                    {
                                        scale=Math<A>.Min(scale,Operations<A>.Abs(Operations<A>.Divide(w11,u1)));
                                    }
                                    u2=Operations<A>.Divide(Operations<A>.Multiply(scale,u2),w22);
                                    u1=Operations<A>.Divide(Operations<A>.Subtract(Operations<A>.Multiply(scale,u1),Operations<A>.Multiply(w12,u2)),w11);
                                }
                            }
                            if(pivoted)
                            {
                                temp=u2;
                                u2=u1;
                                u1=temp;
                            }
                            // t1 is the length of x. With vs = -1/(scale + t1), v = (1, vs·u1,
                            // vs·u2) is x + t1·e1 scaled to lead with 1, and tau = 1 + scale/t1
                            // gives the reflector mapping x to -t1·e1. Its first column is
                            // parallel to x, so column j of T times it vanishes in rows j+1 and
                            // j+2.
                            t1=Operations<A>.Sqrt(Operations<A>.Add(Operations<A>.Add(Math<A>.Pow(scale,2),Math<A>.Pow(u1,2)),Math<A>.Pow(u2,2)));
                            tau=Operations<A>.Add(one,Operations<A>.Divide(scale,t1));
                            vs=Operations<A>.Negate(Operations<A>.Divide(one,Operations<A>.Add(scale,t1)));
                            v[0]=one;
                            v[1]=Operations<A>.Multiply(vs,u1);
                            v[2]=Operations<A>.Multiply(vs,u2);
                            // The right reflector is applied to H rows firstColumn..min(j+3,last),
                            // where j+3 is the new bulge row, to T rows up to j+2, and to columns
                            // j..j+2 of Z. The two annihilated T entries are then stored as exact
                            // zeros.
                            jr=firstColumn;
                            while(jr < Math.Min(j+4,last+1))
                            {
                                temp=Operations<A>.Multiply(tau,Operations<A>.Add(Operations<A>.Add(hColumn[jr],Operations<A>.Multiply(v[1],h[jr,j+1])),Operations<A>.Multiply(v[2],h[jr,j+2])));
                                hColumn[jr]=Operations<A>.Subtract(hColumn[jr],temp);
                                h[jr,j+1]=Operations<A>.Subtract(h[jr,j+1],Operations<A>.Multiply(temp,v[1]));
                                h[jr,j+2]=Operations<A>.Subtract(h[jr,j+2],Operations<A>.Multiply(temp,v[2]));
                                jr=jr+1;
                            }
                            jr=firstColumn;
                            while(jr <= j + 2)
                            {
                                temp=Operations<A>.Multiply(tau,Operations<A>.Add(Operations<A>.Add(tColumn[jr],Operations<A>.Multiply(v[1],t[jr,j+1])),Operations<A>.Multiply(v[2],t[jr,j+2])));
                                tColumn[jr]=Operations<A>.Subtract(tColumn[jr],temp);
                                t[jr,j+1]=Operations<A>.Subtract(t[jr,j+1],Operations<A>.Multiply(temp,v[1]));
                                t[jr,j+2]=Operations<A>.Subtract(t[jr,j+2],Operations<A>.Multiply(temp,v[2]));
                                jr=jr+1;
                            }
                            if(updateZ)
                            {
                                jr=0;
                                while(jr < n)
                                {
                                    temp=Operations<A>.Multiply(tau,Operations<A>.Add(Operations<A>.Add(zColumn[jr],Operations<A>.Multiply(v[1],z[jr,j+1])),Operations<A>.Multiply(v[2],z[jr,j+2])));
                                    zColumn[jr]=Operations<A>.Subtract(zColumn[jr],temp);
                                    z[jr,j+1]=Operations<A>.Subtract(z[jr,j+1],Operations<A>.Multiply(temp,v[1]));
                                    z[jr,j+2]=Operations<A>.Subtract(z[jr,j+2],Operations<A>.Multiply(temp,v[2]));
                                    jr=jr+1;
                                }
                            }
                            t[j+1,j]=zero;
                            t[j+2,j]=zero;
                            j=j+1;
                        }
                        // Final step at j = last-1, where only two rows remain. A left rotation
                        // removes the last bulge h[last,last-2], and a right rotation clears
                        // t[last,last-1], mirroring one step of the single-shift chase.
                        j=last-1;
                        temp=h[j,j - 1];
                        Dlartg(temp,h[j+1,j - 1],out c,out s,out h.Values[h.GetIndex(j,j - 1)]);
                        h[j+1,j - 1]=zero;
                        jc=j;
                        while(jc < lastColumn)
                        {
                            temp=Operations<A>.Add(Operations<A>.Multiply(c,h[j,jc]),Operations<A>.Multiply(s,h[j+1,jc]));
                            h[j+1,jc]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,h[j,jc])),Operations<A>.Multiply(c,h[j+1,jc]));
                            h[j,jc]=temp;
                            temp2=Operations<A>.Add(Operations<A>.Multiply(c,t[j,jc]),Operations<A>.Multiply(s,t[j+1,jc]));
                            t[j+1,jc]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,t[j,jc])),Operations<A>.Multiply(c,t[j+1,jc]));
                            t[j,jc]=temp2;
                            jc=jc+1;
                        }
                        if(updateQ)
                        {
                            jr=0;
                            while(jr < n)
                            {
                                temp=Operations<A>.Add(Operations<A>.Multiply(c,q[jr,j]),Operations<A>.Multiply(s,q[jr,j+1]));
                                q[jr,j+1]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,q[jr,j])),Operations<A>.Multiply(c,q[jr,j+1]));
                                q[jr,j]=temp;
                                jr=jr+1;
                            }
                        }
                        temp=t[j+1,j+1];
                        Dlartg(temp,t[j+1,j],out c,out s,out t.Values[t.GetIndex(j+1,j+1)]);
                        t[j+1,j]=zero;
                        // H rows up to last and T rows above last are rotated; t[last,last] itself
                        // was produced by Dlartg.
                        jr=firstColumn;
                        while(jr <= last)
                        {
                            temp=Operations<A>.Add(Operations<A>.Multiply(c,h[jr,j+1]),Operations<A>.Multiply(s,h[jr,j]));
                            h[jr,j]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,h[jr,j+1])),Operations<A>.Multiply(c,h[jr,j]));
                            h[jr,j+1]=temp;
                            jr=jr+1;
                        }
                        jr=firstColumn;
                        while(jr < last)
                        {
                            temp=Operations<A>.Add(Operations<A>.Multiply(c,t[jr,j+1]),Operations<A>.Multiply(s,t[jr,j]));
                            t[jr,j]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,t[jr,j+1])),Operations<A>.Multiply(c,t[jr,j]));
                            t[jr,j+1]=temp;
                            jr=jr+1;
                        }
                        if(updateZ)
                        {
                            jr=0;
                            while(jr < n)
                            {
                                temp=Operations<A>.Add(Operations<A>.Multiply(c,z[jr,j+1]),Operations<A>.Multiply(s,z[jr,j]));
                                z[jr,j]=Operations<A>.Add(Operations<A>.Negate(Operations<A>.Multiply(s,z[jr,j+1])),Operations<A>.Multiply(c,z[jr,j]));
                                z[jr,j+1]=temp;
                                jr=jr+1;
                            }
                        }
                    }
                }
                // The budget is exhausted. info = last + 1 marks the window bottom, and output
                // entries at indices above last hold results already found; work[0] still reports
                // n.
                if(!converged)
                {
                    info=last+1;
                    work[0]=Operations<A>.FromInt32(n);
                    return;
                }
            }
            // Rows 0..ilo-2 above the active block get the same sign fix and direct eigenvalue
            // readout as the rows below it.
            j=0;
            while(j <= ilo - 2)
            {
                var hColumn=h.Column(j);
                var tColumn=t.Column(j);
                var zColumn=z.Column(j);
                if(Operations<A>.LessThan(t[j,j],zero))
                {
                    if(computeSchur)
                    {
                        jr=0;
                        while(jr <= j)
                        {
                            hColumn[jr]=Operations<A>.Negate(hColumn[jr]);
                            tColumn[jr]=Operations<A>.Negate(tColumn[jr]);
                            jr=jr+1;
                        }
                    }
                    else
                    {
                        h[j,j]=Operations<A>.Negate(h[j,j]);
                        t[j,j]=Operations<A>.Negate(t[j,j]);
                    }
                    if(updateZ)
                    {
                        jr=0;
                        while(jr < n)
                        {
                            zColumn[jr]=Operations<A>.Negate(zColumn[jr]);
                            jr=jr+1;
                        }
                    }
                }
                alphaReal[j]=h[j,j];
                alphaImaginary[j]=zero;
                beta[j]=t[j,j];
                j=j+1;
            }
            // Success: info is 0 and work[0] reports n as the workspace size.
            info=0;
            work[0]=Operations<A>.FromInt32(n);
        }
    }
}
