using System;
using Extreme.Collections;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
public partial class GenericLinearAlgebraOperations< T>
{
             /// <summary>
             /// Symmetric rank-2 update A := alpha*x*y' + alpha*y*x' + A on one triangle of the n
             /// by n matrix a. The strides of x and y act as the increments, and the leading
             /// dimension of a is checked against n. The other triangle is never read or written.
             /// </summary>
             public override void SymmetricRankUpdate(MatrixTriangle uplo, int n, T alpha, ArraySlice< T> x, ArraySlice< T> y, Array2D< T> a)
            {
                /*		.. Scalar Arguments ..		INTEGER            INCX, INCY, LDA, N		*/
                /*		..		.. Array Arguments ..		DOUBLE PRECISION   A( LDA, * ), X( * ), Y( * )		..		*/
                /*			Purpose		=======		DSYR2  performs the symmetric rank 2 operation			A := alpha*x*y' + alpha*y*x' + A,		where alpha is a scalar, x and y are n element vectors and A is an		n by n symmetric matrix.		Arguments		==========		UPLO   - CHARACTER*1.		On entry, UPLO specifies whether the upper or lower		triangular part of the array A is to be referenced as		follows:			UPLO = 'U' or 'u'   Only the upper triangular part of A		is to be referenced.			UPLO = 'L' or 'l'   Only the lower triangular part of A		is to be referenced.		Unchanged on exit.		N      - INTEGER.		On entry, N specifies the order of the matrix A.		N must be at least zero.		Unchanged on exit.		ALPHA  - DOUBLE PRECISION.		On entry, ALPHA specifies the scalar alpha.		Unchanged on exit.		X      - DOUBLE PRECISION array of dimension at least		( 1 + ( n - 1 )*abs( INCX ) ).		Before entry, the incremented array X must contain the n		element vector x.		Unchanged on exit.		INCX   - INTEGER.		On entry, INCX specifies the increment for the elements of		X. INCX must not be zero.		Unchanged on exit.		Y      - DOUBLE PRECISION array of dimension at least		( 1 + ( n - 1 )*abs( INCY ) ).		Before entry, the incremented array Y must contain the n		element vector y.		Unchanged on exit.		INCY   - INTEGER.		On entry, INCY specifies the increment for the elements of		Y. INCY must not be zero.		Unchanged on exit.		A      - DOUBLE PRECISION array of DIMENSION ( LDA, n ).		Before entry with  UPLO = 'U' or 'u', the leading n by n		upper triangular part of the array A must contain the upper		triangular part of the symmetric matrix and the strictly		lower triangular part of A is not referenced. On exit, the		upper triangular part of the array A is overwritten by the		upper triangular part of the updated matrix.		Before entry with UPLO = 'L' or 'l', the leading n by n		lower triangular part of the array A must contain the lower		triangular part of the symmetric matrix and the strictly		upper triangular part of A is not referenced. On exit, the		lower triangular part of the array A is overwritten by the		lower triangular part of the updated matrix.		LDA    - INTEGER.		On entry, LDA specifies the first dimension of A as declared		in the calling (sub) program. LDA must be at least		max( 1, n ).		Unchanged on exit.	*/
                /*		Test the input parameters.	*/
                T temp1 ,  temp2 ;
                int i, j;
                // kx and ky stay 0 when both strides are 1, because the unit-stride branches index
                // x0 and y0 directly by j and i.
                int _jx , _ix , _iy , _jy , info, kx = 0, ky = 0;
                int incx, incy;
                Array1D<T> 
                x0 = x.AsArray1D(),
                y0 = y.AsArray1D();
                incx = x.Stride;
                incy = y.Stride;
                var lda = a.LeadingDimension;
                // Each info code is the position of the faulty argument in the reference routine's
                // argument list, not in this method's signature. That is why the codes jump (5, 7,
                // 9).
                info = 0;
                if (uplo != MatrixTriangle.Upper && uplo != MatrixTriangle.Lower)
                {
                    info = 1;
                }
                else if (n < 0)
                {
                    info = 2;
                }
                else if (incx == 0)
                {
                    info = 5;
                }
                else if (incy == 0)
                {
                    info = 7;
                }
                else if (lda < Math.Max(1, n))
                {
                    info = 9;
                }
                // Only the first failing check is reported. The method then returns with a
                // untouched.
                if (info > 0)
                {
                    ManagedLapack.ReportError("DSYR2 ", info);
                    return;
                }
                /*		Quick return if possible.	*/
                if (n == 0 || Operations<T>.EqualTo(alpha, Operations<T>.Zero))
                {
                    return;
                }
                /*		Set up the start points in X and Y if the increments are not both		unity.	*/
                if (incx != 1 || incy != 1)
                {
                    if (incx > 0)
                    {
                        kx = 1;
                    }
                    else
                    {
                        // With a negative stride the vector is walked from the far end, so the
                        // start sits (n - 1)*|incx| past the first element. Example: n = 4 and
                        // incx = -2 give kx = 1 + 6 = 7, so _jx starts at 6 and visits 6, 4, 2, 0.
                        kx = 1 - (n - 1) * incx;
                    }
                    if (incy > 0)
                    {
                        ky = 1;
                    }
                    else
                    {
                        ky = 1 - (n - 1) * incy;
                    }
                    _jx = kx - 1;
                    _jy = ky - 1;
                }
                else
                {
                    _jx = default(int);
                    _jy = default(int);
                }
                /*		Start the operations. In this version the elements of A are		accessed sequentially with one pass through the triangular part		of A.

		First form  A  when A is stored in the upper triangle.	*/
                if (uplo == MatrixTriangle.Upper)
                {
                    // The unit-stride branch is kept separate so the common case needs no index
                    // bookkeeping. Both branches must compute the same thing.
                    if (incx == 1 && incy == 1)
                    {
                        for (j = 0; j < n; j++)
                        {
                            var d = a.Column(j);
                            // When x[j] and y[j] are both zero, column j gets nothing added, so
                            // the inner loop is skipped.
                            if (!Operations<T>.EqualTo(x0[j ] , Operations<T>.Zero) || !Operations<T>.EqualTo(y0[j ] , Operations<T>.Zero))
                            {
                                // temp1 pairs with x[i] and temp2 with y[i]. Together they add
                                // alpha*(x[i]*y[j] + y[i]*x[j]) to A[i,j], which is both rank-1
                                // terms at once.
                                temp1 = Operations<T>.Multiply(alpha , y0[j ]);
                                temp2 = Operations<T>.Multiply(alpha , x0[j ]);
                                // Upper triangle: column j is updated only in rows 0..j.
                                for (i = 0; i <= j; i++)
                                {
                                    d[i] = Operations<T>.Add(Operations<T>.Add(d[i], Operations<T>.Multiply(x0[i ] , temp1)), Operations<T>.Multiply(y0[i ] , temp2));
                                }
                            }
                        }
                    }
                    else
                    {
                        _jx = kx - 1;
                        _jy = ky - 1;
                        // _jx and _jy advance in the loop header, so they move on even for columns
                        // that are skipped.
                        for (j = 0; j < n; _jx += incx, _jy += incy, j++)
                        {
                            var d = a.Column(j);
                            if (!Operations<T>.EqualTo(x0[_jx], Operations<T>.Zero) || !Operations<T>.EqualTo(y0[_jy], Operations<T>.Zero))
                            {
                                temp1 = Operations<T>.Multiply(alpha , y0[_jy]);
                                temp2 = Operations<T>.Multiply(alpha , x0[_jx]);
                                // Upper rows start at the first vector element, so _ix and _iy
                                // restart from the strided start for every column.
                                _ix = kx- 1;
                                _iy = ky - 1;
                                for (i = 0; i <= j; i++)
                                {
                                    d[i] = Operations<T>.Add(Operations<T>.Add(d[i] , Operations<T>.Multiply(x0[_ix] , temp1)) , Operations<T>.Multiply(y0[_iy] , temp2));
                                    _ix += incx;
                                    _iy += incy;
                                }
                            }
                        }
                    }
                }
                else
                {
                    /*			Form  A  when A is stored in the lower triangle.	*/
                    if (incx == 1 && incy == 1)
                    {
                        for (j = 0; j < n; j++)
                        {
                            var d = a.Column(j);
                            if (!Operations<T>.EqualTo(x0[j ] , Operations<T>.Zero) || !Operations<T>.EqualTo(y0[j] , Operations<T>.Zero))
                            {
                                temp1 = Operations<T>.Multiply(alpha , y0[j ]);
                                temp2 = Operations<T>.Multiply(alpha , x0[j ]);
                                // Lower triangle: column j is updated only in rows j..n-1.
                                for (i = j; i < n; i++)
                                {
                                    d[i] = Operations<T>.Add(Operations<T>.Add(d[i],Operations<T>.Multiply(x0[i] , temp1)) , Operations<T>.Multiply(y0[i] , temp2));
                                }
                            }
                        }
                    }
                    else
                    {
                        // _jx and _jy were set before the triangle split. They advance at the end
                        // of each iteration, including skipped columns.
                        for (j = 0; j < n; j++)
                        {
                            var d = a.Column(j);
                            if (!Operations<T>.EqualTo(x0[_jx], Operations<T>.Zero) || !Operations<T>.EqualTo(y0[_jy], Operations<T>.Zero))
                            {
                                temp1 = Operations<T>.Multiply(alpha , y0[_jy]);
                                temp2 = Operations<T>.Multiply(alpha , x0[_jx]);
                                // Lower rows begin at row j, so the row walk starts at the current
                                // column's position in x and y.
                                _ix = _jx;
                                _iy = _jy;
                                for (i = j; i < n; i++)
                                {
                                    d[i] = Operations<T>.Add(Operations<T>.Add(d[i] , Operations<T>.Multiply(x0[_ix] , temp1)) , Operations<T>.Multiply(y0[_iy] , temp2));
                                    _ix += incx;
                                    _iy += incy;
                                }
                            }
                            _jx += incx;
                            _jy += incy;
                        }
                    }
                }
            }
            /// <summary>
            /// Symmetric rank-2k update on one triangle of C. With NoTranspose it computes C :=
            /// alpha*A*B' + alpha*B*A' + beta*C, with A and B n by k. Otherwise it computes C :=
            /// alpha*A'*B + alpha*B'*A + beta*C, with A and B k by n. Transpose and
            /// ConjugateTranspose behave the same here.
            /// </summary>
            public override void SymmetricRankUpdate(MatrixTriangle uplo, TransposeOperation trans, int n, int k, T alpha, Array2D< T> a, Array2D< T> b, T beta, Array2D< T> c)
            {
                /*		.. Scalar Arguments ..		INTEGER            K, LDA, LDB, LDC, N		CHARACTER*1        TRANS, UPLO		..		.. Array Arguments ..		DOUBLE PRECISION   A( LDA, * ), B( LDB, * ), C( LDC, * )		..		Purpose		=======		DSYR2K  performs one of the symmetric rank 2k operations		C := alpha*A*B' + alpha*B*A' + beta*C,		or		C := alpha*A'*B + alpha*B'*A + beta*C,		where  alpha and beta  are scalars, C is an  n by n  symmetric matrix		and  A and B  are  n by k  matrices  in the  first  case  and  k by n		matrices in the second case.		Arguments		==========		UPLO   - CHARACTER*1.		On  entry,   UPLO  specifies  whether  the  upper  or  lower		triangular  part  of the  array  C  is to be  referenced  as		follows:			UPLO = 'U' or 'u'   Only the  upper triangular part of  C		is to be referenced.			UPLO = 'L' or 'l'   Only the  lower triangular part of  C		is to be referenced.		Unchanged on exit.		TRANS  - CHARACTER*1.		On entry,  TRANS  specifies the operation to be performed as		follows:			TRANS = 'N' or 'n'   C := alpha*A*B' + alpha*B*A' +		beta*C.			TRANS = 'T' or 't'   C := alpha*A'*B + alpha*B'*A +		beta*C.			TRANS = 'C' or 'c'   C := alpha*A'*B + alpha*B'*A +		beta*C.		Unchanged on exit.		N      - INTEGER.		On entry,  N specifies the order of the matrix C.  N must be		at least zero.		Unchanged on exit.		K      - INTEGER.		On entry with  TRANS = 'N' or 'n',  K  specifies  the number		of  columns  of the  matrices  A and B,  and on  entry  with		TRANS = 'T' or 't' or 'C' or 'c',  K  specifies  the  number		of rows of the matrices  A and B.  K must be at least  zero.		Unchanged on exit.		ALPHA  - DOUBLE PRECISION.		On entry, ALPHA specifies the scalar alpha.		Unchanged on exit.		A      - DOUBLE PRECISION array of DIMENSION ( LDA, ka ), where ka is		k  when  TRANS = 'N' or 'n',  and is  n  otherwise.		Before entry with  TRANS = 'N' or 'n',  the  leading  n by k		part of the array  A  must contain the matrix  A,  otherwise		the leading  k by n  part of the array  A  must contain  the		matrix A.		Unchanged on exit.		LDA    - INTEGER.		On entry, LDA specifies the first dimension of A as declared		in  the  calling  (sub)  program.   When  TRANS = 'N' or 'n'		then  LDA must be at least  max( 1, n ), otherwise  LDA must		be at least  max( 1, k ).		Unchanged on exit.		B      - DOUBLE PRECISION array of DIMENSION ( LDB, kb ), where kb is		K  when  TRANS = 'N' or 'n',  and is  n  otherwise.		Before entry with  TRANS = 'N' or 'n',  the  leading  n by k		part of the array  B  must contain the matrix  B,  otherwise		the leading  k by n  part of the array  B  must contain  the		matrix B.		Unchanged on exit.		LDB    - INTEGER.		On entry, LDB specifies the first dimension of B as declared		in  the  calling  (sub)  program.   When  TRANS = 'N' or 'n'		then  LDB must be at least  max( 1, n ), otherwise  LDB must		be at least  max( 1, k ).		Unchanged on exit.		BETA   - DOUBLE PRECISION.		On entry, BETA specifies the scalar beta.		Unchanged on exit.		C      - DOUBLE PRECISION array of DIMENSION ( LDC, n ).		Before entry  with  UPLO = 'U' or 'u',  the leading  n by n		upper triangular part of the array C must contain the upper		triangular part  of the  symmetric matrix  and the strictly		lower triangular part of C is not referenced.  On exit, the		upper triangular part of the array  C is overwritten by the		upper triangular part of the updated matrix.		Before entry  with  UPLO = 'L' or 'l',  the leading  n by n		lower triangular part of the array C must contain the lower		triangular part  of the  symmetric matrix  and the strictly		upper triangular part of C is not referenced.  On exit, the		lower triangular part of the array  C is overwritten by the		lower triangular part of the updated matrix.		LDC    - INTEGER.		On entry, LDC specifies the first dimension of C as declared		in  the  calling  (sub)  program.   LDC  must  be  at  least		max( 1, n ).		Unchanged on exit.	*/
                //		Test the input parameters.
                T temp1, temp2;
                T zero = Operations<T>.Zero;
                T one = Operations<T>.One;
                int i, j, l;
                int info , nrowa;
                int upper;
                var lda = a.LeadingDimension;
                var ldb = b.LeadingDimension;
                var ldc = c.LeadingDimension;

                // nrowa is the number of rows A and B must have. It sets the minimum leading
                // dimension checked below.
                if (trans == TransposeOperation.NoTranspose)
                {
                    nrowa = n;
                }
                else
                {
                    nrowa = k;
                }

                upper = (uplo == MatrixTriangle.Upper ? 1 : 0);
                // As in the reference routine, the info codes are argument positions there: 7, 9
                // and 12 refer to LDA, LDB and LDC.
                info = 0;
                if (upper == 0 && uplo != MatrixTriangle.Lower)
                {
                    info = 1;
                }
                else if (trans != TransposeOperation.NoTranspose && trans != TransposeOperation.Transpose && trans != TransposeOperation.ConjugateTranspose)
                {
                    info = 2;
                }
                else if (n < 0)
                {
                    info = 3;
                }
                else if (k < 0)
                {
                    info = 4;
                }
                else if (lda < Math.Max(1, nrowa))
                {
                    info = 7;
                }
                else if (ldb < Math.Max(1, nrowa))
                {
                    info = 9;
                }
                else if (ldc < Math.Max(1, n))
                {
                    info = 12;
                }
                if (info > 0)
                {
                    ManagedLapack.ReportError("DSYR2K", info);
                    return;
                }
                /*		Quick return if possible.	*/
                if (n == 0 || ((Operations<T>.EqualTo(alpha , zero) || k == 0) && Operations<T>.EqualTo(beta , one)))
                {
                    return;
                }
                /*		And when  alpha.eq.zero.	*/
                if (Operations<T>.EqualTo(alpha , zero))
                {
                    if (upper != 0)
                    {
                        // beta zero stores explicit zeros instead of multiplying, so the old
                        // contents of C are never read. Stale or non-finite values are
                        // overwritten, not propagated.
                        if (Operations<T>.EqualTo(beta , zero))
                        {
                            for (j = 0; j < n; j++)
                            {
                                var cj = c.Column(j);
                                // Upper triangle: column j holds rows 0..j, which is j + 1
                                // entries. Example: n = 3 touches 1, 2, then 3 entries.
                                VectorDataOperations<T>.SetValue(j + 1, zero, cj);
                                i = j + 1;
                            }
                        }
                        else
                        {
                            for (j = 0; j < n; j++)
                            {
                                var cj = c.Column(j);
                                BlasLevel1<T>.Scale(j + 1, beta, cj);
                                i = j + 1;
                            }
                        }
                    }
                    else
                    {
                        if (Operations<T>.EqualTo(beta , zero))
                        {
                            for (j = 0; j < n; j++)
                            {
                                var cj = c.Column(j);
                                // Lower triangle: column j holds rows j..n-1, which is n - j
                                // entries starting at row j. Example: n = 3 touches 3, 2, then 1
                                // entries.
                                VectorDataOperations<T>.SetValue(n - j, zero, cj.From(j));
                                i = n;
                            }
                        }
                        else
                        {
                            for (j = 0; j < n; j++)
                            {
                                var cj = c.Column(j);
                                BlasLevel1<T>.Scale(n - j, beta, cj.From(j));
                                i = n;
                            }
                        }
                    }
                    return;
                }
                //		Start the operations.
                if (trans == TransposeOperation.NoTranspose)
                {
                    //			Form  C := alpha*A*B' + alpha*B*A' + C.
                    if (upper != 0)
                    {
                        // NoTranspose: column j is first scaled by beta. Then, for each l, column
                        // l of A and of B is added with weights taken from row j of B and of A.
                        for (j = 0; j < n; j++)
                        {
                            var dj = c.Column(j);
                            var aj = a.Row(j);
                            var bj = b.Row(j);
                            // beta one needs no scaling. beta zero clears the triangle first so
                            // the old values of C are not read.
                            if (Operations<T>.EqualTo(beta, zero))
                            {
                                VectorDataOperations<T>.SetValue(j + 1, zero, dj);
                                i = j + 1;
                            }
                            else if (!Operations<T>.EqualTo(beta , one))
                            {
                                BlasLevel1<T>.Scale(j + 1, beta, dj);
                                i = j + 1;
                            }
                            for (l = 0; l < k; l++)
                            {
                                var al = a.Column(l);
                                var bl = b.Column(l);
                                // aj[l] is A[j,l] and bj[l] is B[j,l]. If both are zero, the l-th
                                // contribution to column j is zero and is skipped.
                                if (!Operations<T>.EqualTo(aj[l] , zero) || !Operations<T>.EqualTo(bj[l] , zero))
                                {
                                    temp1 = Operations<T>.Multiply(alpha , bj[l]);
                                    temp2 = Operations<T>.Multiply(alpha, aj[l]);
                                    // Row i of column j gains alpha*(A[i,l]*B[j,l] +
                                    // B[i,l]*A[j,l]). Summed over l, this gives both products in
                                    // one pass.
                                    for (i = 0; i <= j; i++)
                                    {
                                        dj[i] = Operations<T>.Add(Operations<T>.Add(dj[i] , Operations<T>.Multiply(al[i] , temp1)) , Operations<T>.Multiply(bl[i] , temp2));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            var dj = c.Column(j);
                            var aj = a.Row(j);
                            var bj = b.Row(j);
                            if (Operations<T>.EqualTo(beta , zero))
                            {
                                VectorDataOperations<T>.SetValue(n - j, zero, dj.From(j));
                                i = n;
                            }
                            else if (!Operations<T>.EqualTo(beta , one))
                            {
                                BlasLevel1<T>.Scale(n - j, beta, dj.From(j));
                                i = n;
                            }
                            for (l = 0; l < k; l++)
                            {
                                var al = a.Column(l);
                                var bl = b.Column(l);
                                if (!Operations<T>.EqualTo(aj[l] , zero) || !Operations<T>.EqualTo(bj[l] , zero))
                                {
                                    temp1 = Operations<T>.Multiply(alpha, bj[l]);
                                    temp2 = Operations<T>.Multiply(alpha , aj[l]);
                                    for (i = j; i < n; i++)
                                    {
                                        dj[i] = Operations<T>.Add(Operations<T>.Add(dj[i] , Operations<T>.Multiply(al[i] , temp1)) , Operations<T>.Multiply(bl[i] , temp2));
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //			Form  C := alpha*A'*B + alpha*B'*A + C.
                    if (upper != 0)
                    {
                        // Transposed form: each entry C[i,j] is a pair of dot products over the k
                        // rows, so C is written once per entry instead of accumulated.
                        for (j = 0; j < n; j++)
                        {
                            var bj = b.Column(j);
                            var aj = a.Column(j);
                            var cj = c.Column(j);
                            for (i = 0; i <= j; i++)
                            {
                                var ai = a.Column(i);
                                var bi = b.Column(i);
                                temp1 = zero;
                                temp2 = zero;
                                for (l = 0; l < k; l++)
                                {
                                    // temp1 collects column i of A dotted with column j of B.
                                    // temp2 collects column i of B dotted with column j of A.
                                    temp1 = Operations<T>.Add(temp1 , Operations<T>.Multiply(ai[l] , bj[l]));
                                    temp2 = Operations<T>.Add(temp2,  Operations<T>.Multiply(bi[l] , aj[l]));
                                }
                                // With beta zero, C[i,j] is assigned outright so its old value is
                                // never read.
                                if (Operations<T>.EqualTo(beta , zero))
                                {
                                    cj[i] = Operations<T>.Add(Operations<T>.Multiply(alpha , temp1), Operations<T>.Multiply(alpha , temp2));
                                }
                                else
                                {
                                    cj[i] = Operations<T>.Add(Operations<T>.Add(Operations<T>.Multiply(beta , cj[i]) , Operations<T>.Multiply(alpha , temp1)) , Operations<T>.Multiply(alpha , temp2));
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            var bj = b.Column(j);
                            var aj = a.Column(j);
                            var cj = c.Column(j);
                            
                            // Lower triangle: only rows i >= j of column j are formed.
                            for (i = j; i < n; i++)
                            {
                                var ai = a.Column(i);
                                var bi = b.Column(i);
                                temp1 = zero;
                                temp2 = zero;
                                for (l = 0; l < k; l++)
                                {
                                    temp1 = Operations<T>.Add(temp1 , Operations<T>.Multiply(ai[l] , bj[l]));
                                    temp2 = Operations<T>.Add(temp2 , Operations<T>.Multiply(bi[l] ,aj[l]));
                                }
                                if (Operations<T>.EqualTo(beta , zero))
                                {
                                    cj[i] = Operations<T>.Add(Operations<T>.Multiply(alpha , temp1) , (Operations<T>.Multiply(alpha , temp2)));
                                }
                                else
                                {
                                    cj[i] = Operations<T>.Add(Operations<T>.Add(Operations<T>.Multiply(beta , cj[i]) , Operations<T>.Multiply(alpha , temp1)) , Operations<T>.Multiply(alpha , temp2));
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Symmetric rank-k update on one triangle of C. With NoTranspose it computes C :=
            /// alpha*A*A' + beta*C, with A n by k. Otherwise it computes C := alpha*A'*A + beta*C,
            /// with A k by n.
            /// </summary>
            public override void SymmetricRankUpdate(MatrixTriangle uplo, TransposeOperation trans, int n, int k, T alpha, Array2D< T> a, T beta, Array2D< T> c)
            {
                /*		.. Scalar Arguments ..		INTEGER            K, LDA, LDC, N		CHARACTER*1        TRANS, UPLO		..		.. Array Arguments ..		DOUBLE PRECISION   A( LDA, * ), C( LDC, * )		..		Purpose		=======		DSYRK  performs one of the symmetric rank k operations		C := alpha*A*A' + beta*C,		or		C := alpha*A'*A + beta*C,		where  alpha and beta  are scalars, C is an  n by n  symmetric matrix		and  A  is an  n by k  matrix in the first case and a  k by n  matrix		in the second case.		Arguments		==========		UPLO   - CHARACTER*1.		On  entry,   UPLO  specifies  whether  the  upper  or  lower		triangular  part  of the  array  C  is to be  referenced  as		follows:			UPLO = 'U' or 'u'   Only the  upper triangular part of  C		is to be referenced.			UPLO = 'L' or 'l'   Only the  lower triangular part of  C		is to be referenced.		Unchanged on exit.		TRANS  - CHARACTER*1.		On entry,  TRANS  specifies the operation to be performed as		follows:			TRANS = 'N' or 'n'   C := alpha*A*A' + beta*C.			TRANS = 'T' or 't'   C := alpha*A'*A + beta*C.			TRANS = 'C' or 'c'   C := alpha*A'*A + beta*C.		Unchanged on exit.		N      - INTEGER.		On entry,  N specifies the order of the matrix C.  N must be		at least zero.		Unchanged on exit.		K      - INTEGER.		On entry with  TRANS = 'N' or 'n',  K  specifies  the number		of  columns   of  the   matrix   A,   and  on   entry   with		TRANS = 'T' or 't' or 'C' or 'c',  K  specifies  the number		of rows of the matrix  A.  K must be at least zero.		Unchanged on exit.		ALPHA  - DOUBLE PRECISION.		On entry, ALPHA specifies the scalar alpha.		Unchanged on exit.		A      - DOUBLE PRECISION array of DIMENSION ( LDA, ka ), where ka is		k  when  TRANS = 'N' or 'n',  and is  n  otherwise.		Before entry with  TRANS = 'N' or 'n',  the  leading  n by k		part of the array  A  must contain the matrix  A,  otherwise		the leading  k by n  part of the array  A  must contain  the		matrix A.		Unchanged on exit.		LDA    - INTEGER.		On entry, LDA specifies the first dimension of A as declared		in  the  calling  (sub)  program.   When  TRANS = 'N' or 'n'		then  LDA must be at least  max( 1, n ), otherwise  LDA must		be at least  max( 1, k ).		Unchanged on exit.		BETA   - DOUBLE PRECISION.		On entry, BETA specifies the scalar beta.		Unchanged on exit.		C      - DOUBLE PRECISION array of DIMENSION ( LDC, n ).		Before entry  with  UPLO = 'U' or 'u',  the leading  n by n		upper triangular part of the array C must contain the upper		triangular part  of the  symmetric matrix  and the strictly		lower triangular part of C is not referenced.  On exit, the		upper triangular part of the array  C is overwritten by the		upper triangular part of the updated matrix.		Before entry  with  UPLO = 'L' or 'l',  the leading  n by n		lower triangular part of the array C must contain the lower		triangular part  of the  symmetric matrix  and the strictly		upper triangular part of C is not referenced.  On exit, the		lower triangular part of the array  C is overwritten by the		lower triangular part of the updated matrix.		LDC    - INTEGER.		On entry, LDC specifies the first dimension of C as declared		in  the  calling  (sub)  program.   LDC  must  be  at  least		max( 1, n ).		Unchanged on exit.	*/
                T temp, zero = Operations<T>.Zero, one = Operations<T>.One;
                int i , j, l;
                int info;
                int nrowa;
                int upper;
                var lda = a.LeadingDimension;
                var ldc = c.LeadingDimension;

                if (trans == TransposeOperation.NoTranspose)
                {
                    nrowa = n;
                }
                else
                {
                    nrowa = k;
                }
                // Argument checks match the rank-2k routine, without B. That is why the error for
                // LDC is 10 here instead of 12.
                upper = (uplo == MatrixTriangle.Upper ? 1 : 0);
                info = 0;
                if (upper == 0 && uplo != MatrixTriangle.Lower)
                {
                    info = 1;
                }
                else if (trans != TransposeOperation.NoTranspose && trans != TransposeOperation.Transpose && trans != TransposeOperation.ConjugateTranspose)
                {
                    info = 2;
                }
                else if (n < 0)
                {
                    info = 3;
                }
                else if (k < 0)
                {
                    info = 4;
                }
                else if (lda < Math.Max(1, nrowa))
                {
                    info = 7;
                }
                else if (ldc < Math.Max(1, n))
                {
                    info = 10;
                }
                if (info > 0)
                {
                    ManagedLapack.ReportError("DSYRK ", info);
                    return;
                }
                /*		Quick return if possible.	*/
                if (n == 0 || ((Operations<T>.EqualTo(alpha , zero) || k == 0) && Operations<T>.EqualTo(beta , one)))
                {
                    return;
                }
                /*		And when  alpha.eq.zero.	*/
                if (Operations<T>.EqualTo(alpha , zero))
                {
                    if (upper != 0)
                    {
                        if (Operations<T>.EqualTo(beta , zero))
                        {
                            for (j = 0; j < n; j++)
                            {
                                var cj = c.Column(j);
                                VectorDataOperations<T>.SetValue(j + 1, zero, cj);
                                i = j + 1;
                            }
                        }
                        else
                        {
                            for (j = 0; j < n; j++)
                            {
                                var cj = c.Column(j);
                                BlasLevel1<T>.Scale(j + 1, beta, cj);
                                i = j + 1;
                            }
                        }
                    }
                    else
                    {
                        if (Operations<T>.EqualTo(beta , zero))
                        {
                            for (j = 0; j < n; j++)
                            {
                                var cj = c.Column(j);
                                VectorDataOperations<T>.SetValue(n - j, zero, cj.From(j));
                                i = n;
                            }
                        }
                        else
                        {
                            for (j = 0; j < n; j++)
                            {
                                var cj = c.Column(j);
                                BlasLevel1<T>.Scale(n - j, beta, cj.From(j));
                                i = n;
                            }
                        }
                    }
                    return;
                }
                //		Start the operations.
                if (trans == TransposeOperation.NoTranspose)
                {
                    //			Form  C := alpha*A*A' + beta*C.
                    if (upper != 0)
                    {
                        for (j = 0; j < n; j++)
                        {
                            var cj = c.Column(j);
                            var aj = a.Row(j);
                            // Scale or clear column j before accumulating. The accumulation adds
                            // into the scaled values, so this order matters.
                            if (Operations<T>.EqualTo(beta , zero))
                            {
                                VectorDataOperations<T>.SetValue(j + 1, zero, cj);
                                i = j + 1;
                            }
                            else if (!Operations<T>.EqualTo(beta , one))
                            {
                                BlasLevel1<T>.Scale(j + 1, beta, cj);
                                i = j + 1;
                            }
                            for (l = 0; l < k; l++)
                            {
                                var al = a.Column(l); 
                                // aj[l] is A[j,l]. A zero entry adds nothing to column j, so the
                                // update is skipped.
                                if (!Operations<T>.EqualTo(aj[l] , zero))
                                {
                                    temp = Operations<T>.Multiply(alpha , aj[l]);
                                    // Adds alpha*A[j,l] times column l of A into rows 0..j of
                                    // column j of C.
                                    BlasLevel1<T>.Axpy(j + 1, cj, temp, al);
                                    i = j + 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            var cj = c.Column(j);
                            var aj = a.Row(j);
                            if (Operations<T>.EqualTo(beta , zero))
                            {
                                VectorDataOperations<T>.SetValue(n - j, zero, cj.From(j));
                                i = n;
                            }
                            else if (!Operations<T>.EqualTo(beta , one))
                            {
                                BlasLevel1<T>.Scale(n - j, beta, cj.From(j));
                                i = n;
                            }
                            for (l = 0; l < k; l++)
                            {
                                var al = a.Column(l);
                                if (!Operations<T>.EqualTo(aj[l] , zero))
                                {
                                    temp = Operations<T>.Multiply(alpha , aj[l]);
                                    // Lower triangle: both C's column and A's column are offset to
                                    // row j, so the same rows line up. This covers n - j entries.
                                    BlasLevel1<T>.Axpy(n-j, cj.From(j), temp, al.From(j));
                                    i = n;
                                }
                            }
                        }
                    }
                }
                else
                {
                    //			Form  C := alpha*A'*A + beta*C.
                    if (upper != 0)
                    {
                        // Transposed form: C[i,j] is alpha times the dot product of columns i and
                        // j of A over their first k entries, combined with beta*C[i,j].
                        for (j = 0; j < n; j++)
                        {
                            var aj = a.Column(j);
                            var temps = Operations<T>.Zero;
                            var cj = c.Column(j);
                            for (i = 0; i <= j; i++)
                            {
                                var ai = a.Column(i);
                                temps = Operations<T>.Zero;
                                temps = Operations<T>.Add(temps, BlasLevel1<T>.Dot(k, ai, aj));

                                // beta zero writes the product directly, so the previous contents
                                // of C are not read.
                                if (Operations<T>.EqualTo(beta , zero))
                                    cj[i] = Operations<T>.Multiply(alpha , temps);
                                else
                                    cj[i] = Operations<T>.Add(Operations<T>.Multiply(alpha , temps) , Operations<T>.Multiply(beta , cj[i]));
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j < n; j++)
                        {
                            var aj = a.Column(j);
                            var temps = Operations<T>.Zero;
                            var cj = c.Column(j);
                            // Lower triangle: only rows i >= j of column j are computed.
                            for (i = j; i < n; i++)
                            {
                                var ai = a.Column(i);
                                temps = Operations<T>.Zero;
                                temps = Operations<T>.Add(temps, BlasLevel1<T>.Dot(k, ai, aj));

                                if (Operations<T>.EqualTo(beta , zero))
                                {
                                    cj[i] = Operations<T>.Multiply(alpha, temps);
                                }
                                else
                                {
                                    cj[i] = Operations<T>.Add(Operations<T>.Multiply(alpha , temps) , Operations<T>.Multiply(beta , cj[i]));
                                }
                            }
                        }
                    }
                }
            }
}
}
