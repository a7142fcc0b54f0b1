namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
	using System;
	using Extreme.Collections;
	using Extreme.Providers;


	/// <summary>
	/// Implements matrix decomposition operations for generic numerical types.
	/// </summary>
	/// <typeparam name="T">
	/// The type for which the operations are implemented.
	/// </typeparam>
	public class GenericDecompositionOperations<T> : DecompositionOperations<T>
	{


		/// <summary>
		/// This stays null until SetLevelThreeProvider receives a non-null provider. While it is
		/// null, every operation runs the managed routines. Only the real-typed overloads check it,
		/// so complex problems always run the managed routines regardless of size.
		/// </summary>
		private DecompositionOperations<T, Complex<T>> levelThreeDecompositionOperations;


		/// <summary>
		/// Creates a new instance of the class <see cref="GenericDecompositionOperations{T}"/>.
		/// </summary>
		/// <param name="dummy">
		/// A dummy parameter to avoid the default constructor.
		/// </param>
		internal GenericDecompositionOperations(int dummy)
		{
		}


		/// <summary>
		/// This holds the size limit at or below which the real-typed operations stay in the
		/// managed routines even when a provider is set.
		/// </summary>
		internal struct ProblemSizeThresholds
		{
			public long MaximumProblemSizeForNoLevelThreeDecompositions;

			/// <summary>
			/// With noLimit the limit is long.MaxValue. No size product, which is at most
			/// long.MaxValue, can be strictly greater than that, so the provider is never used.
			/// </summary>
			public ProblemSizeThresholds(bool noLimit)
			{
				if (noLimit)
					this.MaximumProblemSizeForNoLevelThreeDecompositions = long.MaxValue;
				else
					this.MaximumProblemSizeForNoLevelThreeDecompositions = 100;
			}
		}

		/// <summary>
		/// This is shared by every instance for the same T. It is built with noLimit = false, so
		/// the limit is 100, and every real-typed overload compares its size measure against it
		/// before choosing the provider.
		/// </summary>
		static ProblemSizeThresholds thresholds = new ProblemSizeThresholds(false);


		/// <summary>
		/// Computes the LU factorization of a general complex m-by-n matrix A
		/// using partial pivoting with row interchanges.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.  m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.  n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the m-by-n matrix to be factored.
		/// On exit, the factors L and U from the factorization P*A = L*U;
		/// the unit diagonal elements of L are not stored.
		///
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices; for 1 &lt;= i &lt;= min(M,N), row i of the
		/// matrix was interchanged with row IPIV(i).
		/// </param>
		/// <param name="info">
		/// = 0:  successful exit
		/// &lt;0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void LUDecompose(int m, int n, Array2D<Complex<T>> a, Array1D<int> ipiv, out int info)
		{
			GenericLapack<T>.ZGETRF(m, n, a, ipiv, out info);
		}


		/// <summary>
		/// Solves a general system of linear equations A*X=B using
		/// an LU factorization computed by LUDecompose. 
		/// </summary>
		/// <param name="trans">
		/// The form of the system of equations:
		/// N = no transpose, T = transpose, C = conjugate transpose.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides, i.e., the number of columns
		/// of the matrix B.  nrhs must be at least 0.
		/// </param>
		/// <param name="a">
		/// The factors L and U from the factorization A = L*U
		/// as computed by LUDecompose.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices from LUDecompose.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix B.
		/// On exit, overwritten by the solution matrix X.
		/// </param>
		/// <param name="info">
		/// = 0:  successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		///
		/// </param>
		public override void LUSolve(TransposeOperation trans, int n, int nrhs, Array2D<Complex<T>> a, Array1D<int> ipiv, Array2D<Complex<T>> b, out int info)
		{
			GenericLapack<T>.ZGETRS(trans, n, nrhs, a, ipiv, b, out info);
		}


		/// <summary>
		/// Computes the inverse of a matrix using the LU factorization
		/// computed by LUDecompose.
		/// </summary>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the factors L and U from the factorization A = P*L*U
		/// as computed by LUDecompose.
		/// On exit, if info = 0, the inverse of the matrix A.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices from LUDecompose.
		/// </param>
		/// <param name="info">
		/// = 0:  successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// &gt;0:  if INFO = i, U(i,i) is exactly zero; the matrix is
		/// singular and its inverse could not be computed.
		/// </param>
		public override void LUInvert(int n, Array2D<Complex<T>> a, Array1D<int> ipiv, out int info)
		{
			int nb = GenericLapack<T>.ILAENV(1, "ZGETRI", " ", n, -1, -1, -1);
			// With n = 0 the workspace is empty. nb comes from ILAENV for the DGETRI name's
			// complex counterpart, ZGETRI.
			int lwork = n * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZGETRI(n, a, ipiv, work, lwork, out info);
		}


		/// <summary>
		/// Estimates the reciprocal of the condition number of a matrix
		/// </summary>
		/// <param name="norm">
		/// The norm to minimize.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix. 
		/// </param>
		/// <param name="a">
		/// The LU factorization of the matrix A as computed by the LuDecompose method.
		/// </param>
		/// <param name="anorm">
		/// The norm of matrix A.
		/// </param>
		/// <param name="rcond">
		/// the reciprocal condition number of the matrix A.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		///</param>
		public override void LUEstimateCondition(MatrixNorm norm, int n, Array2D<Complex<T>> a, T anorm, out T rcond, out int info)
		{
			// Both workspaces are sized 2n, so n = 0 gives empty arrays.
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(2 * n);
			Array1D<T> rwork = new Array1D<T>(2 * n);

			GenericLapack<T>.ZGECON(norm, n, a, anorm, out rcond, work, rwork, out info);
		}


		/// <summary>
		/// Computes a QR factorization of a general m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A. m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A. n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the m-by-n matrix A.
		/// On exit, the elements on and above the diagonal of the array
		/// contain the min(m,n)-by-n upper trapezoidal matrix R (R is
		/// upper triangular if m >= n); the elements below the diagonal,
		/// with the array tau, represent the unitary matrix Q.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		/// <remarks>
		/// The matrix Q is represented as a product of elementary
		/// reflectors
		/// 
		/// Q = H(1) H(2) . . . H(k), where k = min(m,n).
		/// 
		/// Each H(i) has the form
		/// 
		/// H(i) = I - tau * v * v'
		/// 
		/// where tau is a complex number and v is a complex vector with
		/// v(1:i-1) = 0 and v(i) = 1; v(i+1:m) * A(i+1:m,i), and tau in
		/// TAU(i).
		/// </remarks>
		public override void QRDecompose(int m, int n, Array2D<Complex<T>> a, Array1D<Complex<T>> tau, out int info)
		{
			int nb = GenericLapack<T>.ILAENV(1, "ZGEQRF", " ", m, n, -1, -1);
			// The length is n times the ILAENV block size. For example, n = 10 and nb = 32 give
			// 320.
			int lwork = n * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZGEQRF(m, n, a, tau, work, lwork, out info);
		}


		/// <summary>
		/// Computes a RQ factorization of a general m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A. m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A. n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the m-by-n matrix A.
		/// On exit, if m &lt;= n, the upper triangle of the subarray
		/// A(1:m,n-m+1:n) contains the m-by-m upper triangular matrix R;
		/// if m &gt;= n, the elements on and above the (m-n)-th subdiagonal
		/// contain the m-by-n upper trapezoidal matrix R; the remaining
		/// elements, with the array tau, represent the orthogonal matrix
		/// Q as a product of min(m,n) elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// 
		/// </param>
		/// <remarks>
		/// The matrix Q is represented as a product of elementary
		/// reflectors
		/// 
		/// Q = H(1) H(2) . . . H(k), where k = min(m,n).
		/// 
		/// Each H(i) has the form
		/// 
		/// H(i) = I - tau * v * v'
		/// 
		/// where tau is a complex number and v is a complex vector with
		/// v(n-k+i+1:n) = 0 and v(n-k+i) = 1; (conjg(a(m-k+i,1:n-k+i-1))*
		/// tau), and tau is stored in TAU(i).
		/// </remarks>
		public override void RQDecompose(int m, int n, Array2D<Complex<T>> a, Array1D<Complex<T>> tau, out int info)
		{
			int nb = GenericLapack<T>.ILAENV(1, "ZGERQF", " ", m, n, -1, -1);
			// The length is n times the block size, the same rule as QRDecompose.
			int lwork = n * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZGERQF(m, n, a, tau, work, lwork, out info);
		}


		/// <summary>
		/// Computes a QL factorization of a general m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A. m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A. n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the m-by-n matrix A.
		/// On exit, 
		/// - if m >= n, the lower triangle of the subarray
		/// A(m-n+1:m,1:n) contains the n-by-n lower triangular matrix L;
		/// - if m &lt;= n, the elements on and below the (n-m)-th
		/// superdiagonal contain the m-by-n lower trapezoidal matrix L;
		/// the remaining elements, with the array tau, represent the
		/// orthogonal matrix Q as a product of min(m,n) elementary
		/// reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// 
		/// </param>
		/// <remarks>
		/// The matrix Q is represented as a product of elementary
		/// reflectors
		/// 
		/// Q = H(k) . . . H(2) H(1), where k = min(m,n).
		/// 
		/// Each H(i) has the form
		/// 
		/// H(i) = I - tau * v * v'
		/// 
		/// where tau is a complex scalar, and v is a complex vector with
		/// v(m-k+i+1:m) = 0 and v(m-k+i) = 1; v(1:m-k+i-1) * A(1:m-k+i-1,n-k+i),
		/// and tau in TAU(i).
		/// </remarks>
		public override void QLDecompose(int m, int n, Array2D<Complex<T>> a, Array1D<Complex<T>> tau, out int info)
		{
			int nb = GenericLapack<T>.ILAENV(1, "ZGEQLF", " ", m, n, -1, -1);
			// The length is n times the block size, the same rule as QRDecompose.
			int lwork = n * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZGEQLF(m, n, a, tau, work, lwork, out info);
		}


		/// <summary>
		/// Computes an LQ factorization of a general m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.  m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.  n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the m by n matrix A.
		/// On exit, the elements on and below the diagonal of the array
		/// contain the m by min(m,n) lower trapezoidal matrix L (L is
		/// lower triangular if m &lt;= n); the elements above the diagonal,
		/// with the array tau, represent the orthogonal matrix Q as a
		/// product of elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		/// <remarks>
		/// The matrix Q is represented as a product of elementary
		/// reflectors
		/// 
		/// Q = H(k)' . . . H(2)' H(1)', where k = min(m,n).
		/// 
		/// Each H(i) has the form
		/// 
		/// H(i) = I - tau * v * v'
		/// 
		/// where tau is a complex scalar, and v is a complex vector with
		/// v(1:i-1) = 0 and v(i) = 1; conjg(v(i+1:n)) is stored on exit in
		/// A(i,i+1:n), and tau in TAU(i).
		/// </remarks>
		public override void LQDecompose(int m, int n, Array2D<Complex<T>> a, Array1D<Complex<T>> tau, out int info)
		{
			int nb = GenericLapack<T>.ILAENV(1, "ZGELQF", " ", m, n, -1, -1);
			// The length is n times the block size, the same rule as QRDecompose.
			int lwork = n * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZGELQF(m, n, a, tau, work, lwork, out info);
		}


		/// <summary>
		/// Overwrites the general complex m-by-n matrix C with 
		/// Q * C, Q' * C, C * Q or C * Q' where Q is a complex unitary
		/// matrix defined as the product of k elementary reflectors returned by QRDecompose.
		/// </summary>
		/// <param name="side">
		/// Indicates whether to perform the operation from the left or the right.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use Q, Q', Q-Transpose or Q-Conjugate
		/// for the operation.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix C. m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix C. n >= 0.
		/// </param>
		/// <param name="k">
		/// The number of elementary reflectors whose product defines
		/// the matrix Q.
		/// If side = Left, m >= k >= 0;
		/// if side = Right, n >= k >= 0.
		/// </param>
		/// <param name="a">
		/// The i-th column must contain the vector which defines the
		/// elementary reflector H(i), for i = 1,2,...,k, as returned by
		/// ZGEQRF in the first k columns of its array argument A.
		/// </param>
		/// <param name="tau">
		/// The scalar factor of the elementary reflector H(i), as returned by
		/// ZGEQRF.
		/// </param>
		/// <param name="c">
		/// On entry, the m-by-n matrix C.
		/// On exit, C is overwritten by Q*C or Q'*C or C*Q' or C*Q.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void QRUnitaryMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<Complex<T>> a, Array1D<Complex<T>> tau, Array2D<Complex<T>> c, out int info)
		{
			// The workspace scales with the dimension of C that the reflectors are not applied
			// along: n for Left and m for Right.
			int na = side == MatrixOperationSide.Left ? n : m;
			// The block size is capped at 64 whatever ILAENV reports. The options string joins the
			// encoded side and transpose codes.
			int nb = Math.Min(64, GenericLapack<T>.ILAENV(1, "ZUNMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
			// Math.Max keeps the workspace non-empty when that dimension is 0. For example, Left
			// with n = 10 and nb = 64 gives lwork = 640, and n = 0 gives 64.
			int lwork = Math.Max(1, na) * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZUNMQR(side, trans, m, n, k, a, tau, c, work, lwork, out info);
		}


		/// <summary>
		/// Overwrites the general complex m-by-n matrix C with 
		/// Q * C, Q' * C, C * Q or C * Q' where Q is a complex unitary
		/// matrix defined as the product of k elementary reflectors returned by RQDecompose.
		/// </summary>
		/// <param name="side">
		/// Indicates whether to perform the operation from the left or the right.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use Q, Q', Q-Transpose or Q-Conjugate
		/// for the operation.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix C. m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix C. n >= 0.
		/// </param>
		/// <param name="k">
		/// The number of elementary reflectors whose product defines
		/// the matrix Q.
		/// If side = Left, m >= k >= 0;
		/// if side = Right, n >= k >= 0.
		/// </param>
		/// <param name="a">
		/// The i-th column must contain the vector which defines the
		/// elementary reflector H(i), for i = 1,2,...,k, as returned by
		/// ZGEQRF in the first k columns of its array argument A.
		/// </param>
		/// <param name="tau">
		/// The scalar factor of the elementary reflector H(i), as returned by
		/// ZGEQRF.
		/// </param>
		/// <param name="c">
		/// On entry, the m-by-n matrix C.
		/// On exit, C is overwritten by Q*C or Q'*C or C*Q' or C*Q.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void RQUnitaryMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<Complex<T>> a, Array1D<Complex<T>> tau, Array2D<Complex<T>> c, out int info)
		{
			// n is used for Left and m for Right, as in QRUnitaryMultiply.
			int na = side == MatrixOperationSide.Left ? n : m;
			int nb = Math.Min(64, GenericLapack<T>.ILAENV(1, "ZUNMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
			// With na = 0 this still allocates nb elements, so the array is never empty.
			int lwork = Math.Max(1, na) * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZUNMRQ(side, trans, m, n, k, a, tau, c, work, lwork, out info);
		}


		/// <summary>
		/// Overwrites the general complex m-by-n matrix C with 
		/// Q * C, Q' * C, C * Q or C * Q' where Q is a complex unitary
		/// matrix defined as the product of k elementary reflectors returned by QLDecompose.
		/// </summary>
		/// <param name="side">
		/// Indicates whether to perform the operation from the left or the right.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use Q, Q', Q-Transpose or Q-Conjugate
		/// for the operation.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix C. m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix C. n >= 0.
		/// </param>
		/// <param name="k">
		/// The number of elementary reflectors whose product defines
		/// the matrix Q.
		/// If side = Left, m >= k >= 0;
		/// if side = Right, n >= k >= 0.
		/// </param>
		/// <param name="a">
		/// The i-th column must contain the vector which defines the
		/// elementary reflector H(i), for i = 1,2,...,k, as returned by
		/// ZGEQRF in the first k columns of its array argument A.
		/// </param>
		/// <param name="tau">
		/// The scalar factor of the elementary reflector H(i), as returned by
		/// ZGEQRF.
		/// </param>
		/// <param name="c">
		/// On entry, the m-by-n matrix C.
		/// On exit, C is overwritten by Q*C or Q'*C or C*Q' or C*Q.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void QLUnitaryMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<Complex<T>> a, Array1D<Complex<T>> tau, Array2D<Complex<T>> c, out int info)
		{
			// n is used for Left and m for Right, as in QRUnitaryMultiply.
			int na = side == MatrixOperationSide.Left ? n : m;
			int nb = Math.Min(64, GenericLapack<T>.ILAENV(1, "ZUNMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
			// The sizing matches the other unitary multiplies: Math.Max(1, na) times a block size
			// of at most 64.
			int lwork = Math.Max(1, na) * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZUNMQL(side, trans, m, n, k, a, tau, c, work, lwork, out info);
		}


		/// <summary>
		/// Overwrites the general complex m-by-n matrix C with 
		/// Q * C, Q' * C, C * Q or C * Q' where Q is a complex unitary
		/// matrix defined as the product of k elementary reflectors returned by LQDecompose.
		/// </summary>
		/// <param name="side">
		/// Indicates whether to perform the operation from the left or the right.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use Q, Q', Q-Transpose or Q-Conjugate
		/// for the operation.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix C. m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix C. n >= 0.
		/// </param>
		/// <param name="k">
		/// The number of elementary reflectors whose product defines
		/// the matrix Q.
		/// If side = Left, m >= k >= 0;
		/// if side = Right, n >= k >= 0.
		/// </param>
		/// <param name="a">
		/// The i-th column must contain the vector which defines the
		/// elementary reflector H(i), for i = 1,2,...,k, as returned by
		/// ZGEQRF in the first k columns of its array argument A.
		/// </param>
		/// <param name="tau">
		/// The scalar factor of the elementary reflector H(i), as returned by
		/// ZGEQRF.
		/// </param>
		/// <param name="c">
		/// On entry, the m-by-n matrix C.
		/// On exit, C is overwritten by Q*C or Q'*C or C*Q' or C*Q.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void LQUnitaryMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<Complex<T>> a, Array1D<Complex<T>> tau, Array2D<Complex<T>> c, out int info)
		{
			// n is used for Left and m for Right, as in QRUnitaryMultiply.
			int na = side == MatrixOperationSide.Left ? n : m;
			int nb = Math.Min(64, GenericLapack<T>.ILAENV(1, "ZUNMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
			// The sizing matches the other unitary multiplies: Math.Max(1, na) times a block size
			// of at most 64.
			int lwork = Math.Max(1, na) * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZUNMLQ(side, trans, m, n, k, a, tau, c, work, lwork, out info);
		}




		/// <summary>
		/// Solves a triangular system of equations with a general m-by-n
		/// matrix right-hand side.
		/// </summary>
		/// <param name="storedTriangle">
		/// Specifies whether the upper or lower triangular part of the matrix A
		/// is stored.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use A, A', A-transpose or A-conjugate
		/// for the solution.
		/// </param>
		/// <param name="diag">
		/// Indicates whether the diagonal of the matrix is assumed to be unit (1.0)
		/// </param>
		/// <param name="n">
		/// The order of the matrix and the number of rows of the right-hand side matrix. 
		/// </param>
		/// <param name="nrhs">
		/// The number of columns of the right-hand side matrix.
		/// </param>
		/// <param name="a">
		/// The matrix of coefficients.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix.
		/// On exit, the solution matrix X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void TriangularSolve(MatrixTriangle storedTriangle, TransposeOperation trans, MatrixDiagonal diag, int n, int nrhs, Array2D<Complex<T>> a, Array2D<Complex<T>> b, out int info)
		{
			GenericLapack<T>.ZTRTRS(storedTriangle, trans, diag, n, nrhs, a, b, out info);
		}


		/// <summary>
		/// Computes the inverse of a triangular matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// Specifies whether the upper or lower triangular part of the matrix A
		/// is stored.
		/// </param>
		/// <param name="diag">
		/// Indicates whether the diagonal of the matrix is assumed to be unit (1.0)
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On entry, the triangular matrix A.
		/// On exit, the elements of the inverse matrix.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void TriangularInvert(MatrixTriangle storedTriangle, MatrixDiagonal diag, int n, Array2D<Complex<T>> a, out int info)
		{
			GenericLapack<T>.ZTRTRI(storedTriangle, diag, n, a, out info);
		}



		/// <summary>
		/// Estimates the condition number of a triangular matrix.
		/// </summary>
		/// <param name="norm">
		/// Indicates which matrix norm will be used to estimate the
		/// condition number: "1" or "O" specifies the 1-norm,
		/// "I" specifies the infinity-norm.
		/// </param>
		/// <param name="storedTriangle">
		/// Specifies whether the upper or lower triangular part of the matrix A
		/// is stored.
		/// </param>
		/// <param name="diag">
		/// Indicates whether the diagonal of the matrix is assumed to be unit (1.0)
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// The triangular matrix A.
		/// If TRIANGLE = 'U', the leading n by n upper triangular part
		/// of the array A contains the upper triangular matrix, and the
		/// strictly lower triangular part of A is not referenced.
		/// If TRIANGLE = 'L', the leading n by n lower triangular part
		/// of the array A contains the lower triangular matrix, and the
		/// strictly upper triangular part of A is not referenced.
		/// If DIAG = 'U', the diagonal elements of A are also not referenced
		/// and are assumed to be 1.
		/// </param>
		/// <param name="rcond">
		/// The estimate of the condition number.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void TriangularEstimateCondition(MatrixNorm norm, MatrixTriangle storedTriangle, MatrixDiagonal diag, int n, Array2D<Complex<T>> a, out T rcond, out int info)
		{
			// The complex workspace has 2n elements and the real one has n.
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(2 * n);
			Array1D<T> rwork = new Array1D<T>(n);

			GenericLapack<T>.ZTRCON(norm, storedTriangle, diag, n, a, out rcond, work, rwork, out info);
		}


		/// <summary>
		/// Computes the Cholesky factorization of a Hermitian positive definite
		/// matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On input, the array containing the matrix A.
		/// On exit, the Cholesky factor U.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -k, the k-th argument had an illegal value
		/// &gt; 0:  if INFO = k, the leading minor of order k is not
		/// positive definite, and the factorization could not be
		/// completed.
		/// </param>
		/// <remarks>
		/// If STORE = 'U', the Cholesky factorization has the form
		/// A = U' * U, where U is an upper triangular matrix.
		/// If STORE = 'L', the Cholesky factorization has the form
		/// A = L * L', where L is a lower triangular matrix.
		/// </remarks>
		public override void CholeskyDecompose(MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a, out int info)
		{
			GenericLapack<T>.ZPOTRF(storedTriangle, n, a, out info);
		}


		/// <summary>
		/// Computes the inverse of a complex Hermitian positive definite matrix A
		/// using the Cholesky factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On entry, the triangular Cholesky factor U.
		/// On exit, the inverse of the input matrix.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if i = -INFO, the i-th argument has an illegal value
		/// &gt; 0:  if i = INFO, the (i,i) element of the factor U or L is
		/// zero, and the inverse could not be computed.
		/// </param>
		public override void CholeskyInvert(MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a, out int info)
		{
			GenericLapack<T>.ZPOTRI(storedTriangle, n, a, out info);
		}


		/// <summary>
		/// Solves a system of linear equations A*X=B where A is an n-by-n
		/// Hermitian positive definite matrix using the Cholesky-factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides, i.e., the number of columns
		/// of the matrix B.  nrhs >= 0.
		/// </param>
		/// <param name="a">
		/// The factors U or L from the Cholesky factorization A = U'*U
		/// or A = L*L', as computed by ZPOTRF.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side n-by-nrhs matrix B.
		/// On exit, the solution X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void CholeskySolve(MatrixTriangle storedTriangle, int n, int nrhs, Array2D<Complex<T>> a, Array2D<Complex<T>> b, out int info)
		{
			GenericLapack<T>.ZPOTRS(storedTriangle, n, nrhs, a, b, out info);
		}


		/// <summary>
		/// Estimates the reciprocal of the condition number of a Hermitian
		/// positive definite matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On input, the Cholesky factor U.
		/// </param>
		/// <param name="aNorm">
		/// The norm of the matrix.
		/// </param>
		/// <param name="rcond">
		/// The estimate of the condition number.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void CholeskyEstimateCondition(MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a, T aNorm, out T rcond, out int info)
		{
			// The same 2n complex and n real workspace sizes are used as in
			// TriangularEstimateCondition.
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(2 * n);
			Array1D<T> rwork = new Array1D<T>(n);

			GenericLapack<T>.ZPOCON(storedTriangle, n, a, aNorm, out rcond, work, rwork, out info);
		}


		/// <summary>
		/// Computes the L*D*L' factorization of a complex Hermitian indefinite matrix
		/// using the Bunch-Kaufman diagonal pivoting method.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On input, the array containing the matrix.
		/// On exit, the factor.
		/// </param>
		/// <param name="ipiv">
		/// On exit, details of the interchanges and the block structure of D.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -k, the k-th argument had an illegal value
		/// &gt; 0:  if INFO = k, D(k,k) is exactly zero; the factorization
		/// has been completed, but the block diagonal matrix D is singular.
		/// </param>
		/// <remarks>
		/// If TRI = 'U', A = U*D*U'.
		/// If TRI = 'L', A = L*D*L'.
		/// </remarks>
		public override void HermitianDecompose(MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a, Array1D<int> ipiv, out int info)
		{
			// The block size depends on which triangle is stored, so its encoded code is passed as
			// the ILAENV option.
			int nb = GenericLapack<T>.ILAENV(1, "ZHETRF", ManagedLapack.Encode(storedTriangle).ToString(), n, -1, -1, -1);
			int lwork = n * nb;
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZHETRF(storedTriangle, n, a, ipiv, work, lwork, out info);
		}


		/// <summary>
		/// Solves a system of linear equations A*X=B where A is an n-by-n
		/// Hermitian matrix using the Bunch-Kaufmann factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides, i.e., the number of columns
		/// of the matrix B.  nrhs >= 0.
		/// </param>
		/// <param name="a">
		/// The factor U or L from the factorization A = U*D*U' or
		/// A = L*D*L'.
		/// </param>
		/// <param name="ipiv">
		/// The pivot order from from the factorization.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side n-by-nrhs matrix B.
		/// On exit, the solution X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -k, the i-th argument had an illegal value
		/// </param>
		public override void HermitianSolve(MatrixTriangle storedTriangle, int n, int nrhs, Array2D<Complex<T>> a, Array1D<int> ipiv, Array2D<Complex<T>> b, out int info)
		{
			GenericLapack<T>.ZHETRS(storedTriangle, n, nrhs, a, ipiv, b, out info);
		}


		/// <summary>
		/// Computes the inverse of a Hermitian indefinite matrix
		/// using the Bunch-Kaufmann factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the diagonal and off-diagonal blocks of D and multipliers
		/// used to obtain the factor L or U from the factorization
		/// A = U*D*U' or A = L*D*L' as computed by ZHETRF.
		/// On exit, the inverse of A.
		/// </param>
		/// <param name="ipiv">
		/// The pivot order from from the factorization.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// &gt; 0: if INFO = i, D(i,i) = 0; the matrix is singular and its
		/// inverse could not be computed.
		/// </param>
		public override void HermitianInvert(MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a, Array1D<int> ipiv, out int info)
		{
			// This needs a complex workspace of length n.
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(n);
			GenericLapack<T>.ZHETRI(storedTriangle, n, a, ipiv, work, out info);
		}


		/// <summary>
		/// Estimates the reciprocal condition number of a Hermitian indefinite matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="a">
		/// The factorized matrix.
		/// </param>
		/// <param name="ipiv">
		/// The pivot order from the factorization.
		/// </param>
		/// <param name="anorm">
		/// The norm of A.
		/// </param>
		/// <param name="rcond">
		/// the reciprocal condition number of the matrix A.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void HermitianEstimateCondition(MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a, Array1D<int> ipiv, T anorm, out T rcond, out int info)
		{
			// Only a complex workspace is needed, of length 2n.
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(2 * n);

			GenericLapack<T>.ZHECON(storedTriangle, n, a, ipiv, anorm, out rcond, work, out info);
		}


		/// <summary>
		/// Computes the singular value decomposition of a general matrix. 
		/// </summary>
		/// <param name="jobz">
		/// Specifies whether the singular vectors should be computed.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="a">
		/// On input, the matrix A.
		/// On exit, if jobz != 'N', a contains the left singular vectors
		/// of A.
		/// </param>
		/// <param name="s">
		/// On exit, the singular values of A.
		/// </param>
		/// <param name="u">
		/// On exit, if jobz != 'N', the left singular vectors of A.
		/// </param>
		/// <param name="vt">
		/// On input, the n-by-n matrix V'.
		/// On exit, if jobz != 'N', V' is overwritten by the
		/// right singular vectors of A.
		/// </param>
		/// <param name="info">
		/// If info = 0: successful exit.
		/// </param>
		public override void SingularValueDecompose(char jobz, int m, int n, Array2D<Complex<T>> a, Array1D<T> s, Array2D<Complex<T>> u, Array2D<Complex<T>> vt, out int info)
		{
			int minmn = Math.Min(m, n);
			int maxmn = Math.Max(m, n);
			int lrwork;
			// The real workspace needs less room when singular vectors are not wanted. For m = 3
			// and n = 5, 'N' gives 5*3 = 15. Any other jobz gives 3*max(22, 17) = 66.
			if (jobz == 'N')
				lrwork = 5 * minmn;
			else
				lrwork = minmn * Math.Max(5 * minmn + 7, 2 * maxmn + 2 * minmn + 1);

			Array1D<T> rwork = new Array1D<T>(lrwork);

			// The integer workspace is 8*min(m,n) in both the complex and real overloads.
			Array1D<int> iwork = new Array1D<int>(8 * minmn);
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(1);
			int lwork = -1;
			// Passing -1 as the workspace length is a size query. The routine reports its
			// preferred length in work[0], and the one-element array only has to hold that answer.
			GenericLapack<T>.ZGESDD(jobz, m, n, a, s, u, vt, work, -1, rwork, iwork, out info);

			// Retrieve optimal size for work and reallocate
			lwork = Operations<Complex<T>>.ToInt32(work[0]);
			// The second call must see the same arguments as the query, because the reported size
			// depends on them.
			work = new Array1D<Complex<T>>(lwork);

			// This is the real computation. The info from the query is overwritten here, so only
			// this call's status reaches the caller.
			GenericLapack<T>.ZGESDD(jobz, m, n, a, s, u, vt, work, lwork, rwork, iwork, out info);
		}


		/// <summary>
		/// Computes the generalized singular value decomposition of a pair of general matrices.
		/// </summary>
		/// <param name="jobu">
		/// Specifies whether the left generalized singular vectors should be computed.
		/// </param>
		/// <param name="jobv">
		/// Specifies whether the right generalized singular vectors should be computed.
		/// </param>
		/// <param name="jobq">
		/// Specifies whether the left and right generalized singular vectors should be computed.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="p">
		/// The number of rows of the matrix B.
		/// </param>
		/// <param name="k">
		/// Zero.
		/// </param>
		/// <param name="l">
		/// Zero.
		/// </param>
		/// <param name="a">
		/// The matrix A.
		/// </param>
		/// <param name="b">
		/// The matrix B.
		/// </param>
		/// <param name="alpha">
		/// Utility data.
		/// </param>
		/// <param name="beta">
		/// Utility data.
		/// </param>
		/// <param name="u">
		/// The unitary matrix U.
		/// </param>
		/// <param name="v">
		/// The unitary matrix V.
		/// </param>
		/// <param name="q">
		/// The unitary matrix Q.
		/// </param>
		/// <param name="ipiv">
		/// No purpose.
		/// </param> 
		/// <param name="info">
		/// If info = 0: successful exit.
		/// </param>
		public override void GeneralizedSingularValueDecompose(char jobu, char jobv, char jobq, int m, int n, int p, out int k, out int l, Array2D<Complex<T>> a, Array2D<Complex<T>> b, Array1D<T> alpha, Array1D<T> beta, Array2D<Complex<T>> u, Array2D<Complex<T>> v, Array2D<Complex<T>> q, Array1D<int> ipiv, out int info)
		{
			// The real workspace is fixed at 2n and is not part of the query.
			Array1D<T> rwork = new Array1D<T>(2 * n);

			Array1D<Complex<T>> work = new Array1D<Complex<T>>(1);
			int lwork = -1;
			// Workspace query: work[0] receives the preferred length. k, l and info from this call
			// are overwritten by the second call.
			GenericLapack<T>.ZGGSVD(jobu, jobv, jobq, m, n, p, out k, out l, a, b, alpha, beta, u, v, q, work, -1, rwork, ipiv, out info);

			// Retrieve optimal size for work and reallocate
			lwork = Operations<Complex<T>>.ToInt32(work[0]);
			work = new Array1D<Complex<T>>(lwork);

			// Same arguments as the query, now with the workspace allocated to the length it
			// reported.
			GenericLapack<T>.ZGGSVD(jobu, jobv, jobq, m, n, p, out k, out l, a, b, alpha, beta, u, v, q, work, lwork, rwork, ipiv, out info);
		}


		/// <summary>
		/// Computes the eigendecomposition of a Hermitian matrix.
		/// </summary>
		/// <param name="jobz">
		/// 'N' Compute eigenvalues only;
		/// 'V' Compute eigenvalues and eigenvectors.
		/// </param>
		/// <param name="uplo">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On input, the Hermitian matrix A.
		/// On exit, if jobz = 'V', then if INFO = 0, A contains the
		/// orthonormal eigenvectors of the matrix A.
		/// </param>
		/// <param name="w">
		/// The eigenvalues of A.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void HermitianEigenvalueDecompose(char jobz, MatrixTriangle uplo, int n, Array2D<Complex<T>> a, Array1D<T> w, out int info)
		{
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(1);
			Array1D<T> rwork = new Array1D<T>(1);
			Array1D<int> iwork = new Array1D<int>(1);
			// All three workspaces are queried at once. Each length is -1, and each array returns
			// its preferred size in element 0.
			GenericLapack<T>.ZHEEVD(jobz, uplo, n, a, w, work, -1, rwork, -1, iwork, -1, out info);

			// Retrieve optimal sizes for the workspaces and reallocate
			int lwork = Operations<T>.ToInt32(work[0].Re);
			work = new Array1D<Complex<T>>(lwork);
			int lrwork = Operations<T>.ToInt32(rwork[0]);
			rwork = new Array1D<T>(lrwork);
			// The integer workspace reports its size directly as an int, so no conversion is
			// needed.
			int liwork = iwork[0];
			iwork = new Array1D<int>(liwork);
			GenericLapack<T>.ZHEEVD(jobz, uplo, n, a, w, work, lwork, rwork, lrwork, iwork, liwork, out info);
		}


		/// <summary>
		/// Computes the eigendecomposition of a pair of Hermitian matrices.
		/// </summary>
		/// <param name="itype">
		/// Specifies the problem to solve:
		/// 1: A*x = (lambda)*B*x;
		/// 2: A*B*x = (lambda)*x;
		/// 3: B*A*x = (lambda)*x.
		/// </param>
		/// <param name="jobz">
		/// 'N' Compute eigenvalues only;
		/// 'V' Compute eigenvalues and eigenvectors.
		/// </param>
		/// <param name="uplo">
		/// The part of the matrices A and B that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrices.
		/// </param>
		/// <param name="a">
		/// On input, the Hermitian matrix A.
		/// On exit, if jobz = 'V', the eigenvectors.
		/// </param>
		/// <param name="b">
		/// On input, the Hermitian positive definite matrix B.
		/// On output, if INFO = 0, its Cholesky factor.
		/// </param>
		/// <param name="w">
		/// The eigenvalues of (A,B).
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void HermitianGeneralizedEigenvalueDecompose(int itype, char jobz, MatrixTriangle uplo, int n, Array2D<Complex<T>> a, Array2D<Complex<T>> b, Array1D<T> w, out int info)
		{
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(1);
			Array1D<int> iwork = new Array1D<int>(1);
			Array1D<T> rwork = new Array1D<T>(1);
			int lwork = -1;
			int lrwork = -1;
			int liwork = -1;
			// The three lengths start at -1, which makes this call a size query for all workspaces
			// together.
			GenericLapack<T>.ZHEGVD(itype, jobz, uplo, n, a, b, w, work, lwork, rwork, lrwork, iwork, liwork, out info);

			// Retrieve optimal sizes for the workspaces and reallocate
			lwork = Operations<T>.ToInt32(work[0].Re);
			work = new Array1D<Complex<T>>(lwork);
			lrwork = Operations<T>.ToInt32(rwork[0]);
			rwork = new Array1D<T>(lrwork);
			liwork = iwork[0];
			iwork = new Array1D<int>(liwork);
			GenericLapack<T>.ZHEGVD(itype, jobz, uplo, n, a, b, w, work, lwork, rwork, lrwork, iwork, liwork, out info);
		}


		/// <summary>
		/// Computes the eigendecomposition of a general complex matrix.
		/// </summary>
		/// <param name="jobvl">
		/// Compute left eigenvectors?
		/// </param>
		/// <param name="jobvr">
		/// Compute right eigenvectors?
		/// </param>
		/// <param name="n">
		/// Order of the matrix A.
		/// </param>
		/// <param name="a">
		/// On entry, the matrix A.
		/// </param>
		/// <param name="w">
		/// The eigenvalues.
		/// </param>
		/// <param name="vl">
		/// Matrix of left eigenvectors.
		/// </param>
		/// <param name="vr">
		/// Matrix of right eigenvectors.
		/// </param>
		/// <param name="info">
		/// status value
		/// </param>
		public override void EigenvalueDecompose(char jobvl, char jobvr, int n, Array2D<Complex<T>> a, Array1D<Complex<T>> w, Array2D<Complex<T>> vl, Array2D<Complex<T>> vr, out int info)
		{
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(1);
			Array1D<T> rwork = new Array1D<T>(2 * n);
			// Size query. rwork is already at its fixed length of 2n, so only work is resized
			// afterwards.
			GenericLapack<T>.ZGEEV(jobvl, jobvr, n, a, w, vl, vr, work, -1, rwork, out info);
			int lwork = Operations<T>.ToInt32(work[0].Re);
			work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZGEEV(jobvl, jobvr, n, a, w, vl, vr, work, lwork, rwork, out info);
		}


		/// <summary>
		/// Computes the generalized eigendecomposition of a pair of general complex matrices.
		/// </summary>
		/// <param name="jobvl">
		/// Compute left eigenvectors?
		/// </param>
		/// <param name="jobvr">
		/// Compute right eigenvectors?
		/// </param>
		/// <param name="n">
		/// Order of the matrices.
		/// </param>
		/// <param name="a">
		/// A*x = lambda*B*x.
		/// </param>
		/// <param name="b">
		/// A*x = lambda*B*x.
		/// </param>
		/// <param name="alpha">
		/// The numerators of the eigenvalues.
		/// </param>
		/// <param name="beta">
		/// The denominators of the eigenvalues.
		/// </param>
		/// <param name="vl">
		/// Matrix of left eigenvectors.
		/// </param>
		/// <param name="vr">
		/// Matrix of right eigenvectors.
		/// </param>
		/// <param name="info">
		/// status value
		/// </param>
		public override void GeneralizedEigenvalueDecompose(char jobvl, char jobvr, int n, Array2D<Complex<T>> a, Array2D<Complex<T>> b, Array1D<Complex<T>> alpha, Array1D<Complex<T>> beta, Array2D<Complex<T>> vl, Array2D<Complex<T>> vr, out int info)
		{
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(1);
			Array1D<T> rwork = new Array1D<T>(8 * n);
			// Size query. rwork is fixed at 8n and only work is resized.
			GenericLapack<T>.ZGGEV(jobvl, jobvr, n, a, b, alpha, beta, vl, vr, work, -1, rwork, out info);
			int lwork = Operations<T>.ToInt32(work[0].Re);
			work = new Array1D<Complex<T>>(lwork);
			GenericLapack<T>.ZGGEV(jobvl, jobvr, n, a, b, alpha, beta, vl, vr, work, lwork, rwork, out info);
		}


		/// <summary>
		/// Computes the singular value decomposition of a general matrix. 
		/// </summary>
		/// <param name="jobz">
		/// Specifies whether the singular vectors should be computed.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="a">
		/// On input, the matrix A.
		/// On exit, if jobz != 'N', a contains the left singular vectors
		/// of A.
		/// </param>
		/// <param name="s">
		/// On exit, the singular values of A.
		/// </param>
		/// <param name="u">
		/// On exit, if jobz != 'N', the left singular vectors of A.
		/// </param>
		/// <param name="vt">
		/// On input, the n-by-n matrix V'.
		/// On exit, if jobz != 'N', V' is overwritten by the
		/// right singular vectors of A.
		/// </param>
		/// <param name="info">
		/// If info = 0: successful exit.
		/// </param>
		public override void SingularValueDecompose(char jobz, int m, int n, Array2D<T> a, Array1D<T> s, Array2D<T> u, Array2D<T> vt, out int info)
		{
			// The product is weighted by 10 and computed in long arithmetic, so a singular value
			// decomposition is handed to the provider much sooner than an LU factorization of the
			// same shape. With the default limit of 100, a 3-by-4 matrix gives 10*3*4 = 120 and is
			// offloaded, while a 3-by-3 matrix gives 90 and stays in the managed routine.
			if (levelThreeDecompositionOperations != null && 10L * m * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.SingularValueDecompose(jobz, m, n, a, s, u, vt, out info);
				return;
			}
			Array1D<int> iwork = new Array1D<int>(8 * Math.Min(m, n));
			Array1D<T> work = new Array1D<T>(1);
			int lwork = -1;
			// This runs only when the problem stayed below the threshold or no provider is set. It
			// asks for the preferred length in work[0].
			GenericLapack<T>.DGESDD(jobz, m, n, a, s, u, vt, work, -1, iwork, out info);

			// Retrieve optimal size for work and reallocate
			lwork = Operations<T>.ToInt32(work[0]);
			work = new Array1D<T>(lwork);

			GenericLapack<T>.DGESDD(jobz, m, n, a, s, u, vt, work, lwork, iwork, out info);
		}


		/// <summary>
		/// Computes the generalized singular value decomposition of a pair of general matrices.
		/// </summary>
		/// <param name="jobu">
		/// Specifies whether the left generalized singular vectors should be computed.
		/// </param>
		/// <param name="jobv">
		/// Specifies whether the right generalized singular vectors should be computed.
		/// </param>
		/// <param name="jobq">
		/// Specifies whether the left and right generalized singular vectors should be computed.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="p">
		/// The number of rows of the matrix B.
		/// </param>
		/// <param name="k">
		/// Zero.
		/// </param>
		/// <param name="l">
		/// Zero.
		/// </param>
		/// <param name="a">
		/// The matrix A.
		/// </param>
		/// <param name="b">
		/// The matrix B.
		/// </param>
		/// <param name="alpha">
		/// Utility data.
		/// </param>
		/// <param name="beta">
		/// Utility data.
		/// </param>
		/// <param name="u">
		/// The unitary matrix U.
		/// </param>
		/// <param name="v">
		/// The unitary matrix V.
		/// </param>
		/// <param name="q">
		/// The unitary matrix Q.
		/// </param>
		/// <param name="ipiv">
		/// No purpose.
		/// </param> 
		/// <param name="info">
		/// If info = 0: successful exit.
		/// </param>
		public override void GeneralizedSingularValueDecompose(char jobu, char jobv, char jobq, int m, int n, int p, out int k, out int l, Array2D<T> a, Array2D<T> b, Array1D<T> alpha, Array1D<T> beta, Array2D<T> u, Array2D<T> v, Array2D<T> q, Array1D<int> ipiv, out int info)
		{
			Array1D<T> work = new Array1D<T>(1);
			int lwork = -1;
			// Size query. The real generalized decomposition never consults the provider, whatever
			// its size.
			GenericLapack<T>.DGGSVD(jobu, jobv, jobq, m, n, p, out k, out l, a, b, alpha, beta, u, v, q, work, -1, ipiv, out info);

			// Retrieve optimal size for work and reallocate
			lwork = Operations<T>.ToInt32(work[0]);
			work = new Array1D<T>(lwork);

			GenericLapack<T>.DGGSVD(jobu, jobv, jobq, m, n, p, out k, out l, a, b, alpha, beta, u, v, q, work, lwork, ipiv, out info);
		}


		/// <summary>
		/// Computes the LU factorization of a general band matrix
		/// using partial pivoting with row interchanges.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.  m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.  n >= 0.
		/// </param>
		/// <param name="kl">
		/// The number of subdiagonals within the band of A. 
		/// </param>
		/// <param name="ku">
		/// The number of superdiagonals within the band of A.  
		/// </param>
		/// <param name="ab">
		/// On entry, the matrix in band storage.
		/// On exit, details of the factorization: U is stored as an upper
		/// triangular band matrix with KL+KU superdiagonals in 
		/// rows 1 to KL+KU+1, and the multipliers used during the 
		/// factorization are stored in rows KL+KU+2 to 2*KL+KU+1.
		/// </param>
		/// <param name="ipiv">
		/// On exit, the pivot indices; for 1 &lt;= i &lt;= min(M,N), row i of the
		/// matrix was interchanged with row IPIV(i).
		/// </param>
		/// <param name="info">
		/// If info = 0: successful exit.
		/// </param>
		public override void BandLUDecompose(int m, int n, int kl, int ku, Array2D<Complex<T>> ab, Array1D<int> ipiv, out int info)
		{
			GenericLapack<T>.ZGBTRF(m, n, kl, ku, ab, ipiv, out info);
		}


		/// <summary>
		/// Solves a general band system of linear equations A*X=B. 
		/// </summary>
		/// <param name="trans">
		/// The form of the system of equations:
		/// N = no transpose, T = transpose, C = conjugate transpose.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="kl">
		/// The number of subdiagonals within the band of A. 
		/// </param>
		/// <param name="ku">
		/// The number of superdiagonals within the band of A.  
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides, i.e., the number of columns
		/// of the matrix B.  nrhs must be at least 0.
		/// </param>
		/// <param name="ab">
		/// On entry, the matrix in band storage.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices from LUDecompose.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix B.
		/// On exit, overwritten by the solution matrix X.
		/// </param>
		/// <param name="info">
		/// = 0:  successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		///
		/// </param>
		public override void BandLUSolve(TransposeOperation trans, int n, int kl, int ku, int nrhs, Array2D<Complex<T>> ab, Array1D<int> ipiv, Array2D<Complex<T>> b, out int info)
		{
			GenericLapack<T>.ZGBTRS(trans, n, kl, ku, nrhs, ab, ipiv, b, out info);
		}


		/// <summary>
		/// Estimates the reciprocal of the condition number of a matrix
		/// </summary>
		/// <param name="norm">
		/// The norm to minimize.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix. 
		/// </param>
		/// <param name="kl">
		/// The number of subdiagonals within the band of A. 
		/// </param>
		/// <param name="ku">
		/// The number of superdiagonals within the band of A.  
		/// </param>
		/// <param name="ab">
		/// The LU factorization of the matrix A as computed by the LuDecompose method.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices from LUDecompose.
		/// </param>
		/// <param name="anorm">
		/// The norm of matrix A.
		/// </param>
		/// <param name="rcond">
		/// the reciprocal condition number of the matrix A.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		///</param>
		public override void BandLUEstimateCondition(MatrixNorm norm, int n, int kl, int ku, Array2D<Complex<T>> ab, Array1D<int> ipiv, T anorm, out T rcond, out int info)
		{
			// The complex workspace is 2n and the real workspace is n.
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(2 * n);
			Array1D<T> rwork = new Array1D<T>(n);

			GenericLapack<T>.ZGBCON(norm, n, kl, ku, ab, ipiv, anorm, out rcond, work, rwork, out info);
		}


		/// <summary>
		/// Computes the Cholesky factorization of a Hermitian positive definite
		/// band matrix.
		/// </summary>
		/// <param name="uplo">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="kd">
		/// The number of off-diagonals that are stored.
		/// </param>
		/// <param name="ab">
		/// On input, the array containing the matrix A in band storage.
		/// On exit, the Cholesky factor U or L.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -k, the k-th argument had an illegal value
		/// &gt; 0:  if INFO = k, the leading minor of order k is not
		/// positive definite, and the factorization could not be
		/// completed.
		/// </param>
		public override void BandCholeskyDecompose(MatrixTriangle uplo, int n, int kd, Array2D<Complex<T>> ab, out int info)
		{
			GenericLapack<T>.ZPBTRF(uplo, n, kd, ab, out info);
		}


		/// <summary>
		/// Solves a system of linear equations A*X=B where A is an n-by-n
		/// positive definite band matrix using the Cholesky-factorization.
		/// </summary>
		/// <param name="uplo">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="kd">
		/// The number of diagonals.
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides, i.e., the number of columns
		/// of the matrix B.  nrhs >= 0.
		/// </param>
		/// <param name="ab">
		/// The factors U or L from the Cholesky factorization A = U'*U
		/// or A = L*L', as computed by ZPBTRF.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side n-by-nrhs matrix B.
		/// On exit, the solution X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void BandCholeskySolve(MatrixTriangle uplo, int n, int kd, int nrhs, Array2D<Complex<T>> ab, Array2D<Complex<T>> b, out int info)
		{
			GenericLapack<T>.ZPBTRS(uplo, n, kd, nrhs, ab, b, out info);
		}


		/// <summary>
		/// Estimates the reciprocal of the condition number of a Hermitian
		/// band positive definite matrix.
		/// </summary>
		/// <param name="uplo">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="kd">
		/// The number of off-diagonals.
		/// </param>
		/// <param name="ab">
		/// On input, the Cholesky factor U or L.
		/// </param>
		/// <param name="anorm">
		/// The norm of the matrix.
		/// </param>
		/// <param name="rcond">
		/// The estimate of the condition number.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void BandCholeskyEstimateCondition(MatrixTriangle uplo, int n, int kd, Array2D<Complex<T>> ab, T anorm, out T rcond, out int info)
		{
			// The complex workspace is 2n and the real workspace is n.
			Array1D<Complex<T>> work = new Array1D<Complex<T>>(2 * n);
			Array1D<T> rwork = new Array1D<T>(n);

			GenericLapack<T>.ZPBCON(uplo, n, kd, ab, anorm, out rcond, work, rwork, out info);
		}


		/// <summary>
		/// Gets the name of the implementation.
		/// </summary>
		public override string Name
		{
			// The name includes the runtime type of T, so each closed generic type reports its own
			// name.
			get { return "Generic implementation for " + typeof(T).ToString(); }
		}


		/// <summary>
		/// Gets the platform of the implementation.
		/// </summary>
		public override Platform Platform
		{
			get { return Platform.AnyCpu; }
		}


		/// <summary>
		/// Sets the provider whose decomposition operations are used for large problems.
		/// </summary>
		/// <param name="provider">
		/// The provider, or <see langword="null"/> to keep the current operations.
		/// </param>
		internal void SetLevelThreeProvider(CoreProvider<T> provider)
		{
			// A null provider leaves the current operations in place, so this method can set a
			// provider but never clear one.
			if (provider != null)
			{
				// From this point on, real-typed calls whose size measure exceeds the threshold
				// are forwarded to this object. The managed routines are not called for those
				// calls.
				levelThreeDecompositionOperations = provider.DecompositionOperations;
			}
		}


		/// <summary>
		/// Computes the LU factorization of a general real m-by-n matrix A
		/// using partial pivoting with row interchanges.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.  m >= 0.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.  n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the matrix to be factored.
		/// On exit, the factors L and U.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices.
		/// </param>
		/// <param name="info">
		/// = 0:  successful exit
		/// </param>
		public override void LUDecompose(int m, int n, Array2D<T> a, Array1D<int> ipiv, out int info)
		{
			// The size measure is m*n, computed in int arithmetic, unlike the long products used
			// further down. With the limit of 100, a 10-by-11 matrix (110) is offloaded and a
			// 10-by-10 matrix (100) is not.
			if (levelThreeDecompositionOperations != null && m * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.LUDecompose(m, n, a, ipiv, out info);
				return;
			}
			GenericLapack<T>.DGETRF(m, n, a, ipiv, out info);
		}


		/// <summary>
		/// Solves a general real system of linear equations A*X=B using
		/// an LU factorization computed by LUDecompose.
		/// </summary>
		/// <param name="trans">
		/// The form of the system of equations.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides.
		/// </param>
		/// <param name="a">
		/// The factors L and U as computed by LUDecompose.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices from LUDecompose.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix B.
		/// On exit, the solution matrix X.
		/// </param>
		/// <param name="info">
		/// = 0:  successful exit
		/// </param>
		public override void LUSolve(TransposeOperation trans, int n, int nrhs, Array2D<T> a, Array1D<int> ipiv, Array2D<T> b, out int info)
		{
			// The measure is n*n in int arithmetic, and nrhs is ignored. For example, n = 11 gives
			// 121, which is offloaded, while n = 10 gives 100, which is kept.
			if (levelThreeDecompositionOperations != null && n * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.LUSolve(trans, n, nrhs, a, ipiv, b, out info);
				return;
			}
			GenericLapack<T>.DGETRS(trans, n, nrhs, a, ipiv, b, out info);
		}


		/// <summary>
		/// Computes the inverse of a real matrix using the LU factorization
		/// computed by LUDecompose.
		/// </summary>
		/// <param name="n">
		/// The order of the matrix A.  n >= 0.
		/// </param>
		/// <param name="a">
		/// On entry, the factors L and U.
		/// On exit, if info = 0, the inverse of the matrix A.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices from LUDecompose.
		/// </param>
		/// <param name="info">
		/// = 0:  successful exit
		/// &gt;0:  if INFO = i, U(i,i) is exactly zero.
		/// </param>
		public override void LUInvert(int n, Array2D<T> a, Array1D<int> ipiv, out int info)
		{
			// Only the order n is compared, so with the default limit an inverse is offloaded only
			// when n > 100. Most other operations cross the limit at far smaller orders.
			if (levelThreeDecompositionOperations != null && n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.LUInvert(n, a, ipiv, out info);
				return;
			}
			int nb = GenericLapack<T>.ILAENV(1, "DGETRI", " ", n, -1, -1, -1);
			// For example, n = 50 with nb = 64 gives 3200 elements.
			int lwork = n * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DGETRI(n, a, ipiv, work, lwork, out info);
		}


		/// <summary>
		/// Estimates the reciprocal of the condition number of a real matrix.
		/// </summary>
		/// <param name="norm">
		/// The norm to use.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// The LU factorization of the matrix A.
		/// </param>
		/// <param name="anorm">
		/// The norm of matrix A.
		/// </param>
		/// <param name="rcond">
		/// the reciprocal condition number of the matrix A.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void LUEstimateCondition(MatrixNorm norm, int n, Array2D<T> a, T anorm, out T rcond, out int info)
		{
			// The real workspace is 4n and the integer workspace is n.
			Array1D<T> work = new Array1D<T>(4 * n);
			Array1D<int> iwork = new Array1D<int>(n);
			GenericLapack<T>.DGECON(norm, n, a, anorm, out rcond, work, iwork, out info);
		}


		/// <summary>
		/// Computes a QR factorization of a general real m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="a">
		/// On entry, the matrix A. On exit, R and the elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void QRDecompose(int m, int n, Array2D<T> a, Array1D<T> tau, out int info)
		{
			if (levelThreeDecompositionOperations != null && m * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.QRDecompose(m, n, a, tau, out info);
				return;
			}
			int nb = GenericLapack<T>.ILAENV(1, "DGEQRF", " ", m, n, -1, -1);
			// The length is n*nb, as in the complex QR. It is reached only when the call is not
			// offloaded.
			int lwork = n * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DGEQRF(m, n, a, tau, work, lwork, out info);
		}


		/// <summary>
		/// Computes a QR factorization with column pivoting of a general real m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="a">
		/// On entry, the matrix A. On exit, R and the elementary reflectors.
		/// </param>
		/// <param name="jpvt">
		/// The column permutation.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void QRDecompose(int m, int n, Array2D<T> a, Array1D<int> jpvt, Array1D<T> tau, out int info)
		{
			if (levelThreeDecompositionOperations != null && m * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.QRDecompose(m, n, a, jpvt, tau, out info);
				return;
			}
			int lwork;
			// When either dimension is zero, ILAENV is skipped and a one-element workspace is
			// used.
			if (Math.Min(m, n) == 0)
			{
				lwork = 1;
			}
			else
			{
				int nb = GenericLapack<T>.ILAENV(1, "DGEQRF", " ", m, n, -1, -1);
				// For example, n = 4 and nb = 32 give 2*4 + 5*32 = 168. The block size is looked
				// up under the DGEQRF name, though DGEQP3 does the work.
				lwork = 2 * n + (n + 1) * nb;
			}
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DGEQP3(m, n, a, jpvt, tau, work, lwork, out info);
		}


		/// <summary>
		/// Computes an RQ factorization of a general real m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="a">
		/// On entry, the matrix A. On exit, R and the elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void RQDecompose(int m, int n, Array2D<T> a, Array1D<T> tau, out int info)
		{
			if (levelThreeDecompositionOperations != null && m * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.RQDecompose(m, n, a, tau, out info);
				return;
			}
			int nb = GenericLapack<T>.ILAENV(1, "DGERQF", " ", m, n, -1, -1);
			// The length is n*nb. It is reached only when the call is not offloaded.
			int lwork = n * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DGERQF(m, n, a, tau, work, lwork, out info);
		}


		/// <summary>
		/// Computes a QL factorization of a general real m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="a">
		/// On entry, the matrix A. On exit, L and the elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void QLDecompose(int m, int n, Array2D<T> a, Array1D<T> tau, out int info)
		{
			if (levelThreeDecompositionOperations != null && m * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.QLDecompose(m, n, a, tau, out info);
				return;
			}
			int nb = GenericLapack<T>.ILAENV(1, "DGEQLF", " ", m, n, -1, -1);
			// The length is n*nb. It is reached only when the call is not offloaded.
			int lwork = n * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DGEQLF(m, n, a, tau, work, lwork, out info);
		}


		/// <summary>
		/// Computes an LQ factorization of a general real m-by-n matrix A.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="a">
		/// On entry, the matrix A. On exit, L and the elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void LQDecompose(int m, int n, Array2D<T> a, Array1D<T> tau, out int info)
		{
			if (levelThreeDecompositionOperations != null && m * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.LQDecompose(m, n, a, tau, out info);
				return;
			}
			int nb = GenericLapack<T>.ILAENV(1, "DGELQF", " ", m, n, -1, -1);
			// The length is n*nb. It is reached only when the call is not offloaded.
			int lwork = n * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DGELQF(m, n, a, tau, work, lwork, out info);
		}


		/// <summary>
		/// Overwrites the general real m-by-n matrix C with Q * C, Q' * C, C * Q or C * Q'
		/// where Q is the orthogonal matrix returned by QRDecompose.
		/// </summary>
		/// <param name="side">
		/// Indicates whether to perform the operation from the left or the right.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use Q or Q'.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix C.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix C.
		/// </param>
		/// <param name="k">
		/// The number of elementary reflectors.
		/// </param>
		/// <param name="a">
		/// The vectors that define the elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="c">
		/// On entry, the matrix C. On exit, the product.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void QROrthogonalMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<T> a, Array1D<T> tau, Array2D<T> c, out int info)
		{
			// The mask is applied before trans is encoded for the ILAENV options string and passed
			// to DORMQR. Both therefore see the same masked value.
			trans &= Operations<T>.TransposeOperationMask;
			// n is used for Left and m for Right. For example, Right with m = 8 and nb = 64 gives
			// lwork = 512.
			int na = side == MatrixOperationSide.Left ? n : m;
			int nb = Math.Min(64, GenericLapack<T>.ILAENV(1, "DORMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
			int lwork = Math.Max(1, na) * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DORMQR(side, trans, m, n, k, a, tau, c, work, lwork, out info);
		}


		/// <summary>
		/// Overwrites the general real m-by-n matrix C with Q * C, Q' * C, C * Q or C * Q'
		/// where Q is the orthogonal matrix returned by RQDecompose.
		/// </summary>
		/// <param name="side">
		/// Indicates whether to perform the operation from the left or the right.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use Q or Q'.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix C.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix C.
		/// </param>
		/// <param name="k">
		/// The number of elementary reflectors.
		/// </param>
		/// <param name="a">
		/// The vectors that define the elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="c">
		/// On entry, the matrix C. On exit, the product.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void RQOrthogonalMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<T> a, Array1D<T> tau, Array2D<T> c, out int info)
		{
			// The mask is applied before both the block-size query and DORMRQ, so they agree on
			// the operation.
			trans &= Operations<T>.TransposeOperationMask;
			// The workspace is sized the same way as in QROrthogonalMultiply.
			int na = side == MatrixOperationSide.Left ? n : m;
			int nb = Math.Min(64, GenericLapack<T>.ILAENV(1, "DORMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
			int lwork = Math.Max(1, na) * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DORMRQ(side, trans, m, n, k, a, tau, c, work, lwork, out info);
		}


		/// <summary>
		/// Overwrites the general real m-by-n matrix C with Q * C, Q' * C, C * Q or C * Q'
		/// where Q is the orthogonal matrix returned by QLDecompose.
		/// </summary>
		/// <param name="side">
		/// Indicates whether to perform the operation from the left or the right.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use Q or Q'.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix C.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix C.
		/// </param>
		/// <param name="k">
		/// The number of elementary reflectors.
		/// </param>
		/// <param name="a">
		/// The vectors that define the elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="c">
		/// On entry, the matrix C. On exit, the product.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void QLOrthogonalMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<T> a, Array1D<T> tau, Array2D<T> c, out int info)
		{
			// The masked value is the one encoded for ILAENV and passed to DORMQL.
			trans &= Operations<T>.TransposeOperationMask;
			// The workspace is sized the same way as in QROrthogonalMultiply.
			int na = side == MatrixOperationSide.Left ? n : m;
			int nb = Math.Min(64, GenericLapack<T>.ILAENV(1, "DORMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
			int lwork = Math.Max(1, na) * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DORMQL(side, trans, m, n, k, a, tau, c, work, lwork, out info);
		}


		/// <summary>
		/// Overwrites the general real m-by-n matrix C with Q * C, Q' * C, C * Q or C * Q'
		/// where Q is the orthogonal matrix returned by LQDecompose.
		/// </summary>
		/// <param name="side">
		/// Indicates whether to perform the operation from the left or the right.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use Q or Q'.
		/// </param>
		/// <param name="m">
		/// The number of rows of the matrix C.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix C.
		/// </param>
		/// <param name="k">
		/// The number of elementary reflectors.
		/// </param>
		/// <param name="a">
		/// The vectors that define the elementary reflectors.
		/// </param>
		/// <param name="tau">
		/// The scalar factors of the elementary reflectors.
		/// </param>
		/// <param name="c">
		/// On entry, the matrix C. On exit, the product.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void LQOrthogonalMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<T> a, Array1D<T> tau, Array2D<T> c, out int info)
		{
			// The masked value is the one encoded for ILAENV and passed to DORMLQ.
			trans &= Operations<T>.TransposeOperationMask;
			// The workspace is sized the same way as in QROrthogonalMultiply.
			int na = side == MatrixOperationSide.Left ? n : m;
			int nb = Math.Min(64, GenericLapack<T>.ILAENV(1, "DORMQR", string.Concat(ManagedLapack.Encode(side).ToString(), ManagedLapack.Encode(trans).ToString()), m, n, k, -1));
			int lwork = Math.Max(1, na) * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DORMLQ(side, trans, m, n, k, a, tau, c, work, lwork, out info);
		}


		/// <summary>
		/// Computes the L*D*L' factorization of a real symmetric indefinite matrix
		/// using the Bunch-Kaufman diagonal pivoting method.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On input, the matrix. On exit, the factor.
		/// </param>
		/// <param name="ipiv">
		/// On exit, details of the interchanges and the block structure of D.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void SymmetricDecompose(MatrixTriangle storedTriangle, int n, Array2D<T> a, Array1D<int> ipiv, out int info)
		{
			// The stored triangle's code selects the block size, and lwork is n times it. This
			// path has no provider check.
			int nb = GenericLapack<T>.ILAENV(1, "DSYTRF", ManagedLapack.Encode(storedTriangle).ToString(), n, -1, -1, -1);
			int lwork = n * nb;
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DSYTRF(storedTriangle, n, a, ipiv, work, lwork, out info);
		}


		/// <summary>
		/// Solves a system of linear equations A*X=B where A is a real symmetric
		/// matrix using the Bunch-Kaufmann factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides.
		/// </param>
		/// <param name="a">
		/// The factorized matrix.
		/// </param>
		/// <param name="ipiv">
		/// The pivot order from the factorization.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix B.
		/// On exit, the solution X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void SymmetricSolve(MatrixTriangle storedTriangle, int n, int nrhs, Array2D<T> a, Array1D<int> ipiv, Array2D<T> b, out int info)
		{
			GenericLapack<T>.DSYTRS(storedTriangle, n, nrhs, a, ipiv, b, out info);
		}


		/// <summary>
		/// Computes the inverse of a real symmetric indefinite matrix
		/// using the Bunch-Kaufmann factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.
		/// </param>
		/// <param name="a">
		/// On entry, the factorized matrix. On exit, the inverse of A.
		/// </param>
		/// <param name="ipiv">
		/// The pivot order from the factorization.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void SymmetricInvert(MatrixTriangle storedTriangle, int n, Array2D<T> a, Array1D<int> ipiv, out int info)
		{
			// The symmetric inverse needs a workspace of length n and is never offloaded.
			Array1D<T> work = new Array1D<T>(n);
			GenericLapack<T>.DSYTRI(storedTriangle, n, a, ipiv, work, out info);
		}


		/// <summary>
		/// Estimates the reciprocal condition number of a real symmetric indefinite matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.
		/// </param>
		/// <param name="a">
		/// The factorized matrix.
		/// </param>
		/// <param name="ipiv">
		/// The pivot order from the factorization.
		/// </param>
		/// <param name="anorm">
		/// The norm of A.
		/// </param>
		/// <param name="rcond">
		/// the reciprocal condition number of the matrix A.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void SymmetricEstimateCondition(MatrixTriangle storedTriangle, int n, Array2D<T> a, Array1D<int> ipiv, T anorm, out T rcond, out int info)
		{
			// The real workspace is 2n and the integer workspace is n.
			Array1D<T> work = new Array1D<T>(2 * n);
			Array1D<int> iwork = new Array1D<int>(n);
			GenericLapack<T>.DSYCON(storedTriangle, n, a, ipiv, anorm, out rcond, work, iwork, out info);
		}


		/// <summary>
		/// Computes the inverse of a real triangular matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// Specifies whether the upper or lower triangular part of the matrix A
		/// is stored.
		/// </param>
		/// <param name="diag">
		/// Indicates whether the diagonal of the matrix is assumed to be unit (1.0)
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On entry, the triangular matrix A.
		/// On exit, the elements of the inverse matrix.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void TriangularInvert(MatrixTriangle storedTriangle, MatrixDiagonal diag, int n, Array2D<T> a, out int info)
		{
			// The measure is n cubed in long arithmetic. n = 5 gives 125 and is offloaded; n = 4
			// gives 64 and is kept.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.TriangularInvert(storedTriangle, diag, n, a, out info);
				return;
			}
			GenericLapack<T>.DTRTRI(storedTriangle, diag, n, a, out info);
		}


		/// <summary>
		/// Solves a real triangular system of equations with a general
		/// matrix right-hand side.
		/// </summary>
		/// <param name="storedTriangle">
		/// Specifies whether the upper or lower triangular part of the matrix A
		/// is stored.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use A or A' for the solution.
		/// </param>
		/// <param name="diag">
		/// Indicates whether the diagonal of the matrix is assumed to be unit (1.0)
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="nrhs">
		/// The number of columns of the right-hand side matrix.
		/// </param>
		/// <param name="a">
		/// The matrix of coefficients.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix.
		/// On exit, the solution matrix X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void TriangularSolve(MatrixTriangle storedTriangle, TransposeOperation trans, MatrixDiagonal diag, int n, int nrhs, Array2D<T> a, Array2D<T> b, out int info)
		{
			// The measure is n*n*nrhs in long arithmetic. With n = 4 and nrhs = 7, it is 112 and
			// goes to the provider. With nrhs = 0 it is 0, so the call always stays managed.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n * nrhs > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.TriangularSolve(storedTriangle, trans, diag, n, nrhs, a, b, out info);
				return;
			}
			GenericLapack<T>.DTRTRS(storedTriangle, trans, diag, n, nrhs, a, b, out info);
		}


		/// <summary>
		/// Estimates the condition number of a real triangular matrix.
		/// </summary>
		/// <param name="norm">
		/// The norm to use.
		/// </param>
		/// <param name="storedTriangle">
		/// Specifies whether the upper or lower triangular part of the matrix A
		/// is stored.
		/// </param>
		/// <param name="diag">
		/// Indicates whether the diagonal of the matrix is assumed to be unit (1.0)
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// The triangular matrix A.
		/// </param>
		/// <param name="rcond">
		/// The estimate of the condition number.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void TriangularEstimateCondition(MatrixNorm norm, MatrixTriangle storedTriangle, MatrixDiagonal diag, int n, Array2D<T> a, out T rcond, out int info)
		{
			// The condition estimate uses n*n, so n = 11 (121) is the first order that is
			// offloaded.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.TriangularEstimateCondition(norm, storedTriangle, diag, n, a, out rcond, out info);
				return;
			}
			// The real workspace is 3n and the integer workspace is n. These are reached only
			// below the threshold.
			Array1D<T> work = new Array1D<T>(3 * n);
			Array1D<int> iwork = new Array1D<int>(n);
			GenericLapack<T>.DTRCON(norm, storedTriangle, diag, n, a, out rcond, work, iwork, out info);
		}


		/// <summary>
		/// Estimates the reciprocal of the condition number of a real symmetric
		/// positive definite matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On input, the Cholesky factor.
		/// </param>
		/// <param name="anorm">
		/// The norm of the matrix.
		/// </param>
		/// <param name="rcond">
		/// The estimate of the condition number.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void CholeskyEstimateCondition(MatrixTriangle storedTriangle, int n, Array2D<T> a, T anorm, out T rcond, out int info)
		{
			// Same n*n measure as the triangular estimate: n = 10 stays managed and n = 11 is
			// offloaded.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.CholeskyEstimateCondition(storedTriangle, n, a, anorm, out rcond, out info);
				return;
			}
			// The real workspace is 3n and the integer workspace is n.
			Array1D<T> work = new Array1D<T>(3 * n);
			Array1D<int> iwork = new Array1D<int>(n);
			GenericLapack<T>.DPOCON(storedTriangle, n, a, anorm, out rcond, work, iwork, out info);
		}


		/// <summary>
		/// Computes the Cholesky factorization of a real symmetric positive definite
		/// matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On input, the matrix A. On exit, the Cholesky factor.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &gt; 0:  if INFO = k, the leading minor of order k is not
		/// positive definite.
		/// </param>
		public override void CholeskyDecompose(MatrixTriangle storedTriangle, int n, Array2D<T> a, out int info)
		{
			// The measure is n cubed, so the factorization is offloaded from n = 5 on (125 > 100).
			if (levelThreeDecompositionOperations != null && (long)n * (long)n * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.CholeskyDecompose(storedTriangle, n, a, out info);
				return;
			}
			GenericLapack<T>.DPOTRF(storedTriangle, n, a, out info);
		}


		/// <summary>
		/// Computes the inverse of a real symmetric positive definite matrix
		/// using the Cholesky factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On entry, the Cholesky factor. On exit, the inverse of the matrix.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void CholeskyInvert(MatrixTriangle storedTriangle, int n, Array2D<T> a, out int info)
		{
			// Same n cubed rule as CholeskyDecompose, so an inverse and a factorization of the
			// same order take the same path.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.CholeskyInvert(storedTriangle, n, a, out info);
				return;
			}
			GenericLapack<T>.DPOTRI(storedTriangle, n, a, out info);
		}


		/// <summary>
		/// Solves a system of linear equations A*X=B where A is a real symmetric
		/// positive definite matrix using the Cholesky factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides.
		/// </param>
		/// <param name="a">
		/// The Cholesky factor.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix B.
		/// On exit, the solution X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void CholeskySolve(MatrixTriangle storedTriangle, int n, int nrhs, Array2D<T> a, Array2D<T> b, out int info)
		{
			// The measure is n*n*nrhs. A single right-hand side with n = 11 gives 121 and is
			// offloaded.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n * nrhs > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.CholeskySolve(storedTriangle, n, nrhs, a, b, out info);
				return;
			}
			GenericLapack<T>.DPOTRS(storedTriangle, n, nrhs, a, b, out info);
		}


		/// <summary>
		/// Computes the LU factorization of a real general band matrix
		/// using partial pivoting with row interchanges.
		/// </summary>
		/// <param name="m">
		/// The number of rows of the matrix A.
		/// </param>
		/// <param name="n">
		/// The number of columns of the matrix A.
		/// </param>
		/// <param name="kl">
		/// The number of subdiagonals within the band of A. 
		/// </param>
		/// <param name="ku">
		/// The number of superdiagonals within the band of A.  
		/// </param>
		/// <param name="ab">
		/// On entry, the matrix in band storage.
		/// On exit, details of the factorization.
		/// </param>
		/// <param name="ipiv">
		/// On exit, the pivot indices.
		/// </param>
		/// <param name="info">
		/// If info = 0: successful exit.
		/// </param>
		public override void BandLUDecompose(int m, int n, int kl, int ku, Array2D<T> ab, Array1D<int> ipiv, out int info)
		{
			// The band width enters as kl + ku. A diagonal band with kl = ku = 0 gives 0, so it
			// never reaches the provider. For m = n = 5 with kl + ku = 5, the measure is 125 and
			// the call is offloaded.
			if (levelThreeDecompositionOperations != null && (long)m * (long)n * (kl + ku) > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.BandLUDecompose(m, n, kl, ku, ab, ipiv, out info);
				return;
			}
			GenericLapack<T>.DGBTRF(m, n, kl, ku, ab, ipiv, out info);
		}


		/// <summary>
		/// Solves a real general band system of linear equations A*X=B. 
		/// </summary>
		/// <param name="trans">
		/// The form of the system of equations.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.
		/// </param>
		/// <param name="kl">
		/// The number of subdiagonals within the band of A. 
		/// </param>
		/// <param name="ku">
		/// The number of superdiagonals within the band of A.  
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides.
		/// </param>
		/// <param name="ab">
		/// The LU factorization in band storage.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices from BandLUDecompose.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix B.
		/// On exit, the solution matrix X.
		/// </param>
		/// <param name="info">
		/// = 0:  successful exit
		/// </param>
		public override void BandLUSolve(TransposeOperation trans, int n, int kl, int ku, int nrhs, Array2D<T> ab, Array1D<int> ipiv, Array2D<T> b, out int info)
		{
			// The measure is n*nrhs*(kl+ku). For example, n = 20, nrhs = 1 and kl + ku = 6 give
			// 120, which is offloaded.
			if (levelThreeDecompositionOperations != null && (long)n * (long)nrhs * (kl + ku) > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.BandLUSolve(trans, n, kl, ku, nrhs, ab, ipiv, b, out info);
				return;
			}
			GenericLapack<T>.DGBTRS(trans, n, kl, ku, nrhs, ab, ipiv, b, out info);
		}


		/// <summary>
		/// Estimates the reciprocal of the condition number of a real band matrix.
		/// </summary>
		/// <param name="norm">
		/// The norm to use.
		/// </param>
		/// <param name="n">
		/// The order of the matrix. 
		/// </param>
		/// <param name="kl">
		/// The number of subdiagonals within the band of A. 
		/// </param>
		/// <param name="ku">
		/// The number of superdiagonals within the band of A.  
		/// </param>
		/// <param name="ab">
		/// The LU factorization of the matrix A in band storage.
		/// </param>
		/// <param name="ipiv">
		/// The pivot indices from BandLUDecompose.
		/// </param>
		/// <param name="anorm">
		/// The norm of matrix A.
		/// </param>
		/// <param name="rcond">
		/// the reciprocal condition number of the matrix A.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void BandLUEstimateCondition(MatrixNorm norm, int n, int kl, int ku, Array2D<T> ab, Array1D<int> ipiv, T anorm, out T rcond, out int info)
		{
			// The measure is n*(kl+ku). With n = 30 and kl + ku = 4 it is 120, so the estimate
			// goes to the provider.
			if (levelThreeDecompositionOperations != null && (long)n * (long)(kl + ku) > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.BandLUEstimateCondition(norm, n, kl, ku, ab, ipiv, anorm, out rcond, out info);
				return;
			}
			// The real workspace is 4n and the integer workspace is n.
			Array1D<T> work = new Array1D<T>(4 * n);
			Array1D<int> iwork = new Array1D<int>(n);
			GenericLapack<T>.DGBCON(norm, n, kl, ku, ab, ipiv, anorm, out rcond, work, iwork, out info);
		}


		/// <summary>
		/// Solves a triangular band system of linear equations with a general
		/// matrix right-hand side.
		/// </summary>
		/// <param name="storedTriangle">
		/// Specifies whether the upper or lower triangular part of the matrix A
		/// is stored.
		/// </param>
		/// <param name="trans">
		/// Indicates whether to use A or A' for the solution.
		/// </param>
		/// <param name="diag">
		/// Indicates whether the diagonal of the matrix is assumed to be unit (1.0)
		/// </param>
		/// <param name="n">
		/// The order of the matrix and the number of rows of the right-hand side matrix. 
		/// </param>
		/// <param name="kd">
		/// The number of non-zero diagonals in the matrix.
		/// </param>
		/// <param name="nrhs">
		/// The number of columns of the right-hand side matrix.
		/// </param>
		/// <param name="ab">
		/// The matrix of coefficients in band storage.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix.
		/// On exit, the solution matrix X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// </param>
		public override void BandTriangularSolve(MatrixTriangle storedTriangle, TransposeOperation trans, MatrixDiagonal diag, int n, int kd, int nrhs, Array2D<T> ab, Array2D<T> b, out int info)
		{
			// With kd = 0 the measure is 0, so a diagonal system always stays managed. n = 10,
			// nrhs = 2 and kd = 6 give 120, which is offloaded.
			if (levelThreeDecompositionOperations != null && (long)n * (long)nrhs * kd > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.BandTriangularSolve(storedTriangle, trans, diag, n, kd, nrhs, ab, b, out info);
				return;
			}
			GenericLapack<T>.DTBTRS(storedTriangle, trans, diag, n, kd, nrhs, ab, b, out info);
		}


		/// <summary>
		/// Computes the Cholesky factorization of a real symmetric positive definite
		/// band matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="kd">
		/// The number of off-diagonals that are stored.
		/// </param>
		/// <param name="ab">
		/// On input, the matrix A in band storage.
		/// On exit, the Cholesky factor.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void BandCholeskyDecompose(MatrixTriangle storedTriangle, int n, int kd, Array2D<T> ab, out int info)
		{
			// The measure is n*n*kd. For n = 5 and kd = 5 it is 125, which is offloaded. With kd =
			// 0 the call is always managed.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n * kd > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.BandCholeskyDecompose(storedTriangle, n, kd, ab, out info);
				return;
			}
			GenericLapack<T>.DPBTRF(storedTriangle, n, kd, ab, out info);
		}


		/// <summary>
		/// Solves a system of linear equations A*X=B where A is a real symmetric
		/// positive definite band matrix using the Cholesky factorization.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix A.
		/// </param>
		/// <param name="kd">
		/// The number of off-diagonals.
		/// </param>
		/// <param name="nrhs">
		/// The number of right hand sides.
		/// </param>
		/// <param name="ab">
		/// The Cholesky factor in band storage.
		/// </param>
		/// <param name="b">
		/// On entry, the right hand side matrix B.
		/// On exit, the solution X.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void BandCholeskySolve(MatrixTriangle storedTriangle, int n, int kd, int nrhs, Array2D<T> ab, Array2D<T> b, out int info)
		{
			// This uses the same n*nrhs*kd measure as BandTriangularSolve.
			if (levelThreeDecompositionOperations != null && (long)n * (long)nrhs * kd > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.BandCholeskySolve(storedTriangle, n, kd, nrhs, ab, b, out info);
				return;
			}
			GenericLapack<T>.DPBTRS(storedTriangle, n, kd, nrhs, ab, b, out info);
		}


		/// <summary>
		/// Estimates the reciprocal of the condition number of a real symmetric
		/// positive definite band matrix.
		/// </summary>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="kd">
		/// The number of off-diagonals.
		/// </param>
		/// <param name="ab">
		/// On input, the Cholesky factor in band storage.
		/// </param>
		/// <param name="aNorm">
		/// The norm of the matrix.
		/// </param>
		/// <param name="rcond">
		/// The estimate of the condition number.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// </param>
		public override void BandCholeskyEstimateCondition(MatrixTriangle storedTriangle, int n, int kd, Array2D<T> ab, T aNorm, out T rcond, out int info)
		{
			// The measure is n*n*kd, the same as the band factorization, even though an estimate
			// does less work.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n * kd > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.BandCholeskyEstimateCondition(storedTriangle, n, kd, ab, aNorm, out rcond, out info);
				return;
			}
			// The real workspace is 3n and the integer workspace is n.
			Array1D<T> work = new Array1D<T>(3 * n);
			Array1D<int> iwork = new Array1D<int>(n);
			GenericLapack<T>.DPBCON(storedTriangle, n, kd, ab, aNorm, out rcond, work, iwork, out info);
		}


		/// <summary>
		/// Computes the eigendecomposition of a symmetric matrix.
		/// </summary>
		/// <param name="jobz">
		/// 'N' Compute eigenvalues only;
		/// 'V' Compute eigenvalues and eigenvectors.
		/// </param>
		/// <param name="storedTriangle">
		/// The part of the matrix that is stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrix.
		/// </param>
		/// <param name="a">
		/// On input, the symmetric matrix A.
		/// On exit, if jobz = 'V', then if INFO = 0, A contains the
		/// orthogonal eigenvectors of the matrix A.
		/// </param>
		/// <param name="w">
		/// The eigenvalues of A.
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// &gt; 0:  if INFO = i, i off-diagonal elements of an intermediate
		/// tridiagonal form did not converge to zero.
		/// </param>
		public override void SymmetricEigenvalueDecompose(char jobz, MatrixTriangle storedTriangle, int n, Array2D<T> a, Array1D<T> w, out int info)
		{
			int lwork = 1;
			int liwork = 1;
			// For n of 0 or 1, both workspaces keep length 1.
			if (n > 1)
			{
				if (jobz == 'V')
				{
					liwork = 5 * n + 3;
					// With eigenvectors, n = 3 gives liwork = 18 and lwork = 18 + 18 + 1 = 37.
					lwork = 6 * n + 2 * n * n + 1;
				}
				else
				{
					lwork = 2 * n + 1;
				}
				// The final size is never smaller than 2n plus the DSYTRD block size. This can
				// raise either branch's value.
				lwork = Math.Max(lwork, 2 * n + GenericLapack<T>.ILAENV(1, "DSYTRD", ManagedLapack.Encode(storedTriangle).ToString(), n, -1, -1, -1));
			}


			Array1D<int> iwork = new Array1D<int>(liwork);
			Array1D<T> work = new Array1D<T>(lwork);
			GenericLapack<T>.DSYEVD(jobz, storedTriangle, n, a, w, work, lwork, iwork, liwork, out info);
		}


		/// <summary>
		/// Computes the eigendecomposition of a pair of symmetric matrices.
		/// </summary>
		/// <param name="itype">
		/// Specifies the problem to solve:
		/// 1: A*x = (lambda)*B*x;
		/// 2: A*B*x = (lambda)*x;
		/// 3: B*A*x = (lambda)*x.
		/// </param>
		/// <param name="jobz">
		/// 'N' Compute eigenvalues only;
		/// 'V' Compute eigenvalues and eigenvectors.
		/// </param>
		/// <param name="uplo">
		/// 'U' Upper triangle of A and B are stored;
		/// 'L' Lower triangle of A and B are stored.
		/// </param>
		/// <param name="n">
		/// The order of the matrices.
		/// </param>
		/// <param name="a">
		/// On input, the symmetric matrix A.
		/// On exit, if jobz = 'V', then if INFO = 0, A contains the
		/// orthogonal eigenvectors of the matrix A.
		/// </param>
		/// <param name="b">
		/// On input, contains the symmetric matrix B.
		/// On output, if INFO = 0, the factor L or U from the Cholesky
		/// factorization B = L*L**T or B = U**T*U.
		/// </param>
		/// <param name="w">
		/// The eigenvalues of (A,B).
		/// </param>
		/// <param name="info">
		/// = 0: successful exit
		/// &lt; 0:  if INFO = -i, the i-th argument had an illegal value
		/// &gt; 0:  if INFO = i, i off-diagonal elements of an intermediate
		/// tridiagonal form did not converge to zero.
		/// </param>
		public override void SymmetricGeneralizedEigenvalueDecompose(int itype, char jobz, MatrixTriangle uplo, int n, Array2D<T> a, Array2D<T> b, Array1D<T> w, out int info)
		{
			Array1D<T> work = new Array1D<T>(1);
			Array1D<int> iwork = new Array1D<int>(1);
			int lwork = -1;
			int liwork = -1;
			// Size query: lwork and liwork are both -1. The lengths are then read back from
			// work[0] and iwork[0].
			GenericLapack<T>.DSYGVD(itype, jobz, uplo, n, a, b, w, work, lwork, iwork, liwork, out info);
			// Optimal workspace sizes are returned in the first elements of the workspaces.
			lwork = Operations<T>.ToInt32(work[0]);
			work = new Array1D<T>(lwork);
			liwork = iwork[0];
			iwork = new Array1D<int>(liwork);
			GenericLapack<T>.DSYGVD(itype, jobz, uplo, n, a, b, w, work, lwork, iwork, liwork, out info);
		}


		/// <summary>
		/// Computes the eigendecomposition of a general real matrix.
		/// </summary>
		/// <param name="jobvl">
		/// Compute left eigenvectors?
		/// </param>
		/// <param name="jobvr">
		/// Compute right eigenvectors?
		/// </param>
		/// <param name="n">
		/// Order of the matrix A.
		/// </param>
		/// <param name="a">
		/// On entry, the matrix A.
		/// </param>
		/// <param name="wr">
		/// Real parts of eigenvalues.
		/// </param>
		/// <param name="wi">
		/// Imaginary parts of eigenvalues.
		/// </param>
		/// <param name="vl">
		/// Matrix of left eigenvectors.
		/// </param>
		/// <param name="vr">
		/// Matrix of right eigenvectors.
		/// </param>
		/// <param name="info">
		/// status value
		/// </param>
		/// <remarks>
		/// A real eigenvalue for which the corresponding eigenvector is real
		/// is stored with its real part in WR(i).
		///
		/// A complex eigenvalue for which the corresponding eigenvector is
		/// complex is stored as a complex conjugate pair: the eigenvalues
		/// are adjacent in the array WR and their imaginary parts are stored
		/// in elements i and i+1 of the array WI.  WI(i) is positive.
		///
		/// The right eigenvector corresponding to a complex eigenvalue
		/// w = (w_re,w_im) is stored in VR with its real part in
		/// column i and its imaginary part in column i+1.
		///
		/// The left eigenvector corresponding to the same complex eigenvalue
		/// is stored in VL with its real part in column i and its imaginary
		/// part in column i+1.
		/// </remarks>
		public override void EigenvalueDecompose(char jobvl, char jobvr, int n, Array2D<T> a, Array1D<T> wr, Array1D<T> wi, Array2D<T> vl, Array2D<T> vr, out int info)
		{
			// The measure is n cubed, so a 5-by-5 eigenproblem is already handed to the provider.
			// The workspace query below runs only when the call stays managed.
			if (levelThreeDecompositionOperations != null && (long)n * (long)n * n > thresholds.MaximumProblemSizeForNoLevelThreeDecompositions)
			{
				levelThreeDecompositionOperations.EigenvalueDecompose(jobvl, jobvr, n, a, wr, wi, vl, vr, out info);
				return;
			}
			Array1D<T> work = new Array1D<T>(1);
			// The workspace length is taken from work[0] after this query.
			GenericLapack<T>.DGEEV(jobvl,  jobvr,  n, a, wr, wi, vl, vr, work,  -1, out info);
			int lwork = Operations<T>.ToInt32(work[0]);
			work = new Array1D<T>(lwork);
			GenericLapack<T>.DGEEV(jobvl, jobvr, n, a, wr, wi, vl, vr, work, lwork, out info);
		}


		/// <summary>
		/// Computes the generalized eigendecomposition of a real matrix.
		/// </summary>
		/// <param name="jobvl">
		/// Compute left eigenvectors?
		/// </param>
		/// <param name="jobvr">
		/// Compute right eigenvectors?
		/// </param>
		/// <param name="n">
		/// Order of the matrix A.
		/// </param>
		/// <param name="a">
		/// A*x = lambda*B*x.
		/// </param>
		/// <param name="b">
		/// A*x = lambda*B*x.
		/// </param>
		/// <param name="alphar">
		/// The real parts of the eigenvalues.
		/// </param>
		/// <param name="alphai">
		/// The imaginary parts of the eigenvalues.
		/// </param>
		/// <param name="beta">
		/// The denominators of the eigenvalues.
		/// </param>
		/// <param name="vl">
		/// Matrix of left eigenvectors.
		/// </param>
		/// <param name="vr">
		/// Matrix of right eigenvectors.
		/// </param>
		/// <param name="info">
		/// status value
		/// </param>
		/// <remarks>
		/// The right eigenvector corresponding to a complex eigenvalue
		/// (alphar+j*alphai)/beta is stored in VR with its real part in
		/// column i and its imaginary part in column i+1.
		///
		/// The left eigenvector corresponding to the same complex eigenvalue
		/// is stored in VL with its real part in column i and its imaginary
		/// part in column i+1.
		/// </remarks>
		public override void GeneralizedEigenvalueDecompose(char jobvl, char jobvr, int n, Array2D<T> a, Array2D<T> b, Array1D<T> alphar, Array1D<T> alphai, Array1D<T> beta, Array2D<T> vl, Array2D<T> vr, out int info)
		{
			Array1D<T> work = new Array1D<T>(1);
			// The general real generalized eigenproblem has no provider path and always runs DGGEV
			// here.
			GenericLapack<T>.DGGEV(jobvl, jobvr, n, a, b, alphar, alphai, beta, vl, vr, work, -1, out info);
			int lwork = Operations<T>.ToInt32(work[0]);
			work = new Array1D<T>(lwork);
			GenericLapack<T>.DGGEV(jobvl, jobvr, n, a, b, alphar, alphai, beta, vl, vr, work, lwork, out info);
		}
	}
}
