// Stand-in for the numerics library's abstract operation sets that Extreme's Generic*Operations<T> classes fill in.
// The abstract members are those Extreme overrides; the dense real BLAS members Extreme calls but never overrides are written here.
using System;
using Extreme.Collections;
using Extreme.Providers;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    /// <summary>The vector operations the sparse code asks of any element type.</summary>
    public interface ILinearAlgebraOperations<T>
    {
        void MultiplyAndAddInPlace(int n, T alpha, ArraySlice<T> x, ArraySlice<T> y);
        void MultiplyInPlace(int n, T alpha, ArraySlice<T> x);
        void Copy(int n, ArraySlice<T> x, ArraySlice<T> y);
    }

    /// <summary>y += alpha*x, x *= alpha and y = x for any T that Operations&lt;T&gt; supports.</summary>
    internal sealed class GenericVectorOperations<T> : ILinearAlgebraOperations<T>
    {
        public void MultiplyAndAddInPlace(int n, T alpha, ArraySlice<T> x, ArraySlice<T> y)
        {
            for (int i = 0; i < n; i++)
                y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(alpha, x[i]));
        }

        public void MultiplyInPlace(int n, T alpha, ArraySlice<T> x)
        {
            for (int i = 0; i < n; i++)
                x[i] = Operations<T>.Multiply(alpha, x[i]);
        }

        public void Copy(int n, ArraySlice<T> x, ArraySlice<T> y) => VectorOperations.Copy(n, x, y);
    }

    public interface IVectorFunctions<T> { }

    public class ManagedArrayFunctions<T> : IVectorFunctions<T> { }

    public abstract class LinearAlgebraOperations<T> : ILinearAlgebraOperations<T>
    {
        public abstract Complex<T> ConjugateDotProduct(int n, ArraySlice<Complex<T>> zx, ArraySlice<Complex<T>> zy);
        public abstract Complex<T> DotProduct(int n, ArraySlice<Complex<T>> zx, ArraySlice<Complex<T>> zy);
        public abstract Platform Platform { get; }
        public abstract T FullMatrixNorm(MatrixNorm norm, int m, int n, Array2D<Complex<T>> a);
        public abstract T FullMatrixNorm(MatrixNorm norm, int m, int n, Array2D<T> a);
        public abstract T HermitianMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a);
        public abstract T OneNorm(int n, ArraySlice<T> dx);
        public abstract T RealOneNorm(int n, ArraySlice<Complex<T>> zx);
        public abstract T SymmetricMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, int n, Array2D<Complex<T>> a);
        public abstract T SymmetricMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, int n, Array2D<T> a);
        public abstract T TriangularMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, MatrixDiagonal diag, int m, int n, Array2D<Complex<T>> a);
        public abstract T TriangularMatrixNorm(MatrixNorm norm, MatrixTriangle storedTriangle, MatrixDiagonal diag, int m, int n, Array2D<T> a);
        public abstract T TwoNorm(int n, ArraySlice<Complex<T>> x);
        public abstract bool HasSharedDegreeOfParallelism { get; }
        public abstract int AbsoluteMaxIndex(int n, ArraySlice<Complex<T>> zx);
        public abstract int AbsoluteMaxIndex(int n, ArraySlice<T> dx);
        public abstract int MaxDegreeOfParallelism { get; set; }
        public abstract string Name { get; }
        public abstract void BandMultiplyAndAddInPlace(TransposeOperation trans, int m, int n, int kl, int ku, Complex<T> alpha, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y);
        public abstract void BandTriangularMultiplyInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, int k, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x);
        public abstract void BandTriangularMultiplyInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, int k, Array2D<T> a, ArraySlice<T> x);
        public abstract void BandTriangularSolveInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, int k, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x);
        public abstract void BandTriangularSolveInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, int k, Array2D<T> a, ArraySlice<T> x);
        public abstract void ConjugateRankUpdate(int m, int n, Complex<T> alpha, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y, Array2D<Complex<T>> a);
        public abstract void Copy(MatrixTriangle storedTriangle, int m, int n, Array2D<Complex<T>> a, Array2D<Complex<T>> b);
        public abstract void Copy(MatrixTriangle storedTriangle, int m, int n, Array2D<T> a, Array2D<T> b);
        public abstract void Copy(int n, ArraySlice<Complex<T>> zx, ArraySlice<Complex<T>> zy);
        public abstract void CreateGivensRotation(ref Complex<T> ca, Complex<T> cb, out T c, out Complex<T> s);
        public abstract void HermitianMultiplyAndAddInPlace(MatrixOperationSide side, MatrixTriangle uplo, int m, int n, Complex<T> alpha, Array2D<Complex<T>> a, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c);
        public abstract void HermitianMultiplyAndAddInPlace(MatrixTriangle uplo, int n, Complex<T> alpha, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y);
        public abstract void HermitianRankUpdate(MatrixTriangle uplo, TransposeOperation trans, int n, int k, Complex<T> alpha, Array2D<Complex<T>> a, Array2D<Complex<T>> b, T beta, Array2D<Complex<T>> c);
        public abstract void HermitianRankUpdate(MatrixTriangle uplo, TransposeOperation trans, int n, int k, T alpha, Array2D<Complex<T>> a, T beta, Array2D<Complex<T>> c);
        public abstract void HermitianRankUpdate(MatrixTriangle uplo, int n, Complex<T> alpha, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y, Array2D<Complex<T>> a);
        public abstract void HermitianRankUpdate(MatrixTriangle uplo, int n, T alpha, ArraySlice<Complex<T>> x, Array2D<Complex<T>> a);
        public abstract void MultiplyAndAddInPlace(Extreme.Mathematics.TransposeOperation trans, int m, int n, Complex<T> alpha, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y);
        public abstract void MultiplyAndAddInPlace(Extreme.Mathematics.TransposeOperation transa, Extreme.Mathematics.TransposeOperation transb, int m, int n, int k, Complex<T> alpha, Array2D<Complex<T>> a, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c);
        public abstract void MultiplyAndAddInPlace(int n, Complex<T> za, ArraySlice<Complex<T>> zx, ArraySlice<Complex<T>> zy);
        public abstract void MultiplyAndAddInPlace(int n, T da, ArraySlice<T> dx, ArraySlice<T> dy);
        public abstract void MultiplyInPlace(int n, Complex<T> za, ArraySlice<Complex<T>> zx);
        public abstract void MultiplyInPlace(int n, T da, ArraySlice<Complex<T>> zx);
        public abstract void RankUpdate(int m, int n, Complex<T> alpha, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y, Array2D<Complex<T>> a);
        public abstract void Rotate(int n, ArraySlice<Complex<T>> cx, ArraySlice<Complex<T>> cy, T c, T s);
        public abstract void Swap(int n, ArraySlice<Complex<T>> zx, ArraySlice<Complex<T>> zy);
        public abstract void SymmetricRankUpdate(MatrixTriangle uplo, TransposeOperation trans, int n, int k, T alpha, Array2D<T> a, Array2D<T> b, T beta, Array2D<T> c);
        public abstract void SymmetricRankUpdate(MatrixTriangle uplo, TransposeOperation trans, int n, int k, T alpha, Array2D<T> a, T beta, Array2D<T> c);
        public abstract void SymmetricRankUpdate(MatrixTriangle uplo, int n, T alpha, ArraySlice<T> x, ArraySlice<T> y, Array2D<T> a);
        public abstract void TriangularMultiplyInPlace(MatrixOperationSide side, MatrixTriangle uplo, TransposeOperation transa, MatrixDiagonal diag, int m, int n, Complex<T> alpha, Array2D<Complex<T>> a, Array2D<Complex<T>> b);
        public abstract void TriangularMultiplyInPlace(MatrixOperationSide side, MatrixTriangle uplo, TransposeOperation transa, MatrixDiagonal diag, int m, int n, T alpha, Array2D<T> a, Array2D<T> b);
        public abstract void TriangularMultiplyInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x);
        public abstract void TriangularMultiplyInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, Array2D<T> a, ArraySlice<T> x);
        public abstract void TriangularSolveInPlace(MatrixOperationSide side, MatrixTriangle uplo, TransposeOperation transa, MatrixDiagonal diag, int m, int n, Complex<T> alpha, Array2D<Complex<T>> a, Array2D<Complex<T>> b);
        public abstract void TriangularSolveInPlace(MatrixOperationSide side, MatrixTriangle uplo, TransposeOperation transa, MatrixDiagonal diag, int m, int n, T alpha, Array2D<T> a, Array2D<T> b);
        public abstract void TriangularSolveInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, Array2D<Complex<T>> a, ArraySlice<Complex<T>> x);
        public abstract void TriangularSolveInPlace(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, Array2D<T> a, ArraySlice<T> x);
        public abstract T ComplexOneNorm(Complex<T> z);

        public T RealEuclideanNorm(Complex<T> z) => Complex<T>.Abs(z);
        public T RealOneNorm(Complex<T> z) => Operations<T>.Add(Operations<T>.Abs(z.Re), Operations<T>.Abs(z.Im));

        // Real level 1: x and y are strided views of n elements.
        public virtual void Copy(int n, ArraySlice<T> x, ArraySlice<T> y) => VectorOperations.Copy(n, x, y);
        public virtual void Swap(int n, ArraySlice<T> x, ArraySlice<T> y) => VectorOperations.Swap(n, x, y);
        public virtual T DotProduct(int n, ArraySlice<T> x, ArraySlice<T> y) => VectorOperationsImplementationFromClass<T>.Dot(n, x, y);
        public virtual void MultiplyInPlace(int n, T alpha, ArraySlice<T> x) => VectorOperationsImplementationFromClass<T>.Scale(n, alpha, x);
        public virtual void Rotate(int n, ArraySlice<T> x, ArraySlice<T> y, T c, T s)
        {
            if (n > 0)
                VectorOperationsImplementationFromClass<T>.Rotate(n, x, y, c, s);
        }

        /// <summary>The Euclidean norm, accumulated as scale^2 * ssq so that it cannot overflow.</summary>
        public virtual T TwoNorm(int n, ArraySlice<T> x)
        {
            T scale = Operations<T>.Zero, ssq = Operations<T>.One;
            for (int i = 0; i < n; i++)
            {
                T a = Operations<T>.Abs(x[i]);
                if (Operations<T>.IsZero(a))
                    continue;
                if (Operations<T>.LessThan(scale, a))
                {
                    T r = Operations<T>.Divide(scale, a);
                    ssq = Operations<T>.Add(Operations<T>.One, Operations<T>.Multiply(ssq, Operations<T>.Multiply(r, r)));
                    scale = a;
                }
                else
                {
                    T r = Operations<T>.Divide(a, scale);
                    ssq = Operations<T>.Add(ssq, Operations<T>.Multiply(r, r));
                }
            }
            return Operations<T>.Multiply(scale, Operations<T>.Sqrt(ssq));
        }

        // Real level 2.

        /// <summary>y = alpha*op(A)*x + beta*y with A m-by-n; y is not read when beta is zero.</summary>
        public virtual void MultiplyAndAddInPlace(TransposeOperation trans, int m, int n, T alpha, Array2D<T> a, ArraySlice<T> x, T beta, ArraySlice<T> y)
        {
            if ((trans & TransposeOperation.Transpose) == 0)
                DenseMatrixVectorKernels<T>.MultiplyAdd(m, n, alpha, a, x, beta, y);
            else
                DenseMatrixVectorKernels<T>.TransposeMultiplyAdd(m, n, alpha, a, x, beta, y);
        }

        /// <summary>A += alpha*x*y'.</summary>
        public virtual void RankUpdate(int m, int n, T alpha, ArraySlice<T> x, ArraySlice<T> y, Array2D<T> a)
        {
            for (int j = 0; j < n; j++)
                MultiplyAndAddInPlace(m, Operations<T>.Multiply(alpha, y[j]), x, a.Column(j));
        }

        /// <summary>y = alpha*A*x + beta*y with A symmetric, read from the stored triangle only.</summary>
        public virtual void SymmetricMultiplyAndAddInPlace(MatrixTriangle uplo, int n, T alpha, Array2D<T> a, ArraySlice<T> x, T beta, ArraySlice<T> y)
        {
            MultiplyInPlace(n, beta, y);
            for (int j = 0; j < n; j++)
            {
                T t = Operations<T>.Multiply(alpha, x[j]);
                for (int i = 0; i < n; i++)
                {
                    T aij = (uplo == MatrixTriangle.Upper) == (i <= j) ? a[i, j] : a[j, i];
                    y[i] = Operations<T>.Add(y[i], Operations<T>.Multiply(t, aij));
                }
            }
        }

        /// <summary>A += alpha*x*x' on the stored triangle.</summary>
        public virtual void SymmetricRankUpdate(MatrixTriangle uplo, int n, T alpha, ArraySlice<T> x, Array2D<T> a)
        {
            for (int j = 0; j < n; j++)
            {
                T t = Operations<T>.Multiply(alpha, x[j]);
                int from = uplo == MatrixTriangle.Upper ? 0 : j, to = uplo == MatrixTriangle.Upper ? j + 1 : n;
                for (int i = from; i < to; i++)
                    a[i, j] = Operations<T>.Add(a[i, j], Operations<T>.Multiply(t, x[i]));
            }
        }

        // Real level 3.

        /// <summary>C = alpha*op(A)*op(B) + beta*C with C m-by-n and k the inner dimension; C is not read when beta is zero.</summary>
        public virtual void MultiplyAndAddInPlace(TransposeOperation transa, TransposeOperation transb, int m, int n, int k, T alpha, Array2D<T> a, Array2D<T> b, T beta, Array2D<T> c)
        {
            bool ta = (transa & TransposeOperation.Transpose) != 0, tb = (transb & TransposeOperation.Transpose) != 0;
            for (int j = 0; j < n; j++)
            {
                Array1D<T> cj = c.Column(j);
                MultiplyInPlace(m, beta, cj);
                for (int l = 0; l < k; l++)
                {
                    T t = Operations<T>.Multiply(alpha, tb ? b[j, l] : b[l, j]);
                    if (!Operations<T>.IsZero(t))
                        MultiplyAndAddInPlace(m, t, ta ? a.Row(l) : a.Column(l), cj);
                }
            }
        }
    }

    public abstract class DecompositionOperations<T, TComplex>
    {
        public abstract void LUDecompose(int m, int n, Array2D<TComplex> a, Array1D<int> ipiv, out int info);
        public abstract void LUSolve(TransposeOperation trans, int n, int nrhs, Array2D<TComplex> a, Array1D<int> ipiv, Array2D<TComplex> b, out int info);
        public abstract void LUInvert(int n, Array2D<TComplex> a, Array1D<int> ipiv, out int info);
        public abstract void LUEstimateCondition(MatrixNorm norm, int n, Array2D<TComplex> a, T anorm, out T rcond, out int info);
        public abstract void QRDecompose(int m, int n, Array2D<TComplex> a, Array1D<TComplex> tau, out int info);
        public abstract void RQDecompose(int m, int n, Array2D<TComplex> a, Array1D<TComplex> tau, out int info);
        public abstract void QLDecompose(int m, int n, Array2D<TComplex> a, Array1D<TComplex> tau, out int info);
        public abstract void LQDecompose(int m, int n, Array2D<TComplex> a, Array1D<TComplex> tau, out int info);
        public abstract void QRUnitaryMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<TComplex> a, Array1D<TComplex> tau, Array2D<TComplex> c, out int info);
        public abstract void RQUnitaryMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<TComplex> a, Array1D<TComplex> tau, Array2D<TComplex> c, out int info);
        public abstract void QLUnitaryMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<TComplex> a, Array1D<TComplex> tau, Array2D<TComplex> c, out int info);
        public abstract void LQUnitaryMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<TComplex> a, Array1D<TComplex> tau, Array2D<TComplex> c, out int info);
        public abstract void TriangularSolve(MatrixTriangle storedTriangle, TransposeOperation trans, MatrixDiagonal diag, int n, int nrhs, Array2D<TComplex> a, Array2D<TComplex> b, out int info);
        public abstract void TriangularInvert(MatrixTriangle storedTriangle, MatrixDiagonal diag, int n, Array2D<TComplex> a, out int info);
        public abstract void TriangularEstimateCondition(MatrixNorm norm, MatrixTriangle storedTriangle, MatrixDiagonal diag, int n, Array2D<TComplex> a, out T rcond, out int info);
        public abstract void CholeskyDecompose(MatrixTriangle storedTriangle, int n, Array2D<TComplex> a, out int info);
        public abstract void CholeskyInvert(MatrixTriangle storedTriangle, int n, Array2D<TComplex> a, out int info);
        public abstract void CholeskySolve(MatrixTriangle storedTriangle, int n, int nrhs, Array2D<TComplex> a, Array2D<TComplex> b, out int info);
        public abstract void CholeskyEstimateCondition(MatrixTriangle storedTriangle, int n, Array2D<TComplex> a, T aNorm, out T rcond, out int info);
        public abstract void HermitianDecompose(MatrixTriangle storedTriangle, int n, Array2D<TComplex> a, Array1D<int> ipiv, out int info);
        public abstract void HermitianSolve(MatrixTriangle storedTriangle, int n, int nrhs, Array2D<TComplex> a, Array1D<int> ipiv, Array2D<TComplex> b, out int info);
        public abstract void HermitianInvert(MatrixTriangle storedTriangle, int n, Array2D<TComplex> a, Array1D<int> ipiv, out int info);
        public abstract void HermitianEstimateCondition(MatrixTriangle storedTriangle, int n, Array2D<TComplex> a, Array1D<int> ipiv, T anorm, out T rcond, out int info);
        public abstract void SingularValueDecompose(char jobz, int m, int n, Array2D<TComplex> a, Array1D<T> s, Array2D<TComplex> u, Array2D<TComplex> vt, out int info);
        public abstract void GeneralizedSingularValueDecompose(char jobu, char jobv, char jobq, int m, int n, int p, out int k, out int l, Array2D<TComplex> a, Array2D<TComplex> b, Array1D<T> alpha, Array1D<T> beta, Array2D<TComplex> u, Array2D<TComplex> v, Array2D<TComplex> q, Array1D<int> ipiv, out int info);
        public abstract void HermitianEigenvalueDecompose(char jobz, MatrixTriangle uplo, int n, Array2D<TComplex> a, Array1D<T> w, out int info);
        public abstract void HermitianGeneralizedEigenvalueDecompose(int itype, char jobz, MatrixTriangle uplo, int n, Array2D<TComplex> a, Array2D<TComplex> b, Array1D<T> w, out int info);
        public abstract void EigenvalueDecompose(char jobvl, char jobvr, int n, Array2D<TComplex> a, Array1D<TComplex> w, Array2D<TComplex> vl, Array2D<TComplex> vr, out int info);
        public abstract void GeneralizedEigenvalueDecompose(char jobvl, char jobvr, int n, Array2D<TComplex> a, Array2D<TComplex> b, Array1D<TComplex> alpha, Array1D<TComplex> beta, Array2D<TComplex> vl, Array2D<TComplex> vr, out int info);
        public abstract void SingularValueDecompose(char jobz, int m, int n, Array2D<T> a, Array1D<T> s, Array2D<T> u, Array2D<T> vt, out int info);
        public abstract void GeneralizedSingularValueDecompose(char jobu, char jobv, char jobq, int m, int n, int p, out int k, out int l, Array2D<T> a, Array2D<T> b, Array1D<T> alpha, Array1D<T> beta, Array2D<T> u, Array2D<T> v, Array2D<T> q, Array1D<int> ipiv, out int info);
        public abstract void BandLUDecompose(int m, int n, int kl, int ku, Array2D<TComplex> ab, Array1D<int> ipiv, out int info);
        public abstract void BandLUSolve(TransposeOperation trans, int n, int kl, int ku, int nrhs, Array2D<TComplex> ab, Array1D<int> ipiv, Array2D<TComplex> b, out int info);
        public abstract void BandLUEstimateCondition(MatrixNorm norm, int n, int kl, int ku, Array2D<TComplex> ab, Array1D<int> ipiv, T anorm, out T rcond, out int info);
        public abstract void BandCholeskyDecompose(MatrixTriangle uplo, int n, int kd, Array2D<TComplex> ab, out int info);
        public abstract void BandCholeskySolve(MatrixTriangle uplo, int n, int kd, int nrhs, Array2D<TComplex> ab, Array2D<TComplex> b, out int info);
        public abstract void BandCholeskyEstimateCondition(MatrixTriangle uplo, int n, int kd, Array2D<TComplex> ab, T anorm, out T rcond, out int info);
        public abstract string Name { get; }
        public abstract Platform Platform { get; }
        public abstract void LUDecompose(int m, int n, Array2D<T> a, Array1D<int> ipiv, out int info);
        public abstract void LUSolve(TransposeOperation trans, int n, int nrhs, Array2D<T> a, Array1D<int> ipiv, Array2D<T> b, out int info);
        public abstract void LUInvert(int n, Array2D<T> a, Array1D<int> ipiv, out int info);
        public abstract void LUEstimateCondition(MatrixNorm norm, int n, Array2D<T> a, T anorm, out T rcond, out int info);
        public abstract void QRDecompose(int m, int n, Array2D<T> a, Array1D<T> tau, out int info);
        public abstract void QRDecompose(int m, int n, Array2D<T> a, Array1D<int> jpvt, Array1D<T> tau, out int info);
        public abstract void RQDecompose(int m, int n, Array2D<T> a, Array1D<T> tau, out int info);
        public abstract void QLDecompose(int m, int n, Array2D<T> a, Array1D<T> tau, out int info);
        public abstract void LQDecompose(int m, int n, Array2D<T> a, Array1D<T> tau, out int info);
        public abstract void QROrthogonalMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<T> a, Array1D<T> tau, Array2D<T> c, out int info);
        public abstract void RQOrthogonalMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<T> a, Array1D<T> tau, Array2D<T> c, out int info);
        public abstract void QLOrthogonalMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<T> a, Array1D<T> tau, Array2D<T> c, out int info);
        public abstract void LQOrthogonalMultiply(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k, Array2D<T> a, Array1D<T> tau, Array2D<T> c, out int info);
        public abstract void SymmetricDecompose(MatrixTriangle storedTriangle, int n, Array2D<T> a, Array1D<int> ipiv, out int info);
        public abstract void SymmetricSolve(MatrixTriangle storedTriangle, int n, int nrhs, Array2D<T> a, Array1D<int> ipiv, Array2D<T> b, out int info);
        public abstract void SymmetricInvert(MatrixTriangle storedTriangle, int n, Array2D<T> a, Array1D<int> ipiv, out int info);
        public abstract void SymmetricEstimateCondition(MatrixTriangle storedTriangle, int n, Array2D<T> a, Array1D<int> ipiv, T anorm, out T rcond, out int info);
        public abstract void TriangularInvert(MatrixTriangle storedTriangle, MatrixDiagonal diag, int n, Array2D<T> a, out int info);
        public abstract void TriangularSolve(MatrixTriangle storedTriangle, TransposeOperation trans, MatrixDiagonal diag, int n, int nrhs, Array2D<T> a, Array2D<T> b, out int info);
        public abstract void TriangularEstimateCondition(MatrixNorm norm, MatrixTriangle storedTriangle, MatrixDiagonal diag, int n, Array2D<T> a, out T rcond, out int info);
        public abstract void CholeskyEstimateCondition(MatrixTriangle storedTriangle, int n, Array2D<T> a, T anorm, out T rcond, out int info);
        public abstract void CholeskyDecompose(MatrixTriangle storedTriangle, int n, Array2D<T> a, out int info);
        public abstract void CholeskyInvert(MatrixTriangle storedTriangle, int n, Array2D<T> a, out int info);
        public abstract void CholeskySolve(MatrixTriangle storedTriangle, int n, int nrhs, Array2D<T> a, Array2D<T> b, out int info);
        public abstract void BandLUDecompose(int m, int n, int kl, int ku, Array2D<T> ab, Array1D<int> ipiv, out int info);
        public abstract void BandLUSolve(TransposeOperation trans, int n, int kl, int ku, int nrhs, Array2D<T> ab, Array1D<int> ipiv, Array2D<T> b, out int info);
        public abstract void BandLUEstimateCondition(MatrixNorm norm, int n, int kl, int ku, Array2D<T> ab, Array1D<int> ipiv, T anorm, out T rcond, out int info);
        public abstract void BandTriangularSolve(MatrixTriangle storedTriangle, TransposeOperation trans, MatrixDiagonal diag, int n, int kd, int nrhs, Array2D<T> ab, Array2D<T> b, out int info);
        public abstract void BandCholeskyDecompose(MatrixTriangle storedTriangle, int n, int kd, Array2D<T> ab, out int info);
        public abstract void BandCholeskySolve(MatrixTriangle storedTriangle, int n, int kd, int nrhs, Array2D<T> ab, Array2D<T> b, out int info);
        public abstract void BandCholeskyEstimateCondition(MatrixTriangle storedTriangle, int n, int kd, Array2D<T> ab, T aNorm, out T rcond, out int info);
        public abstract void SymmetricEigenvalueDecompose(char jobz, MatrixTriangle storedTriangle, int n, Array2D<T> a, Array1D<T> w, out int info);
        public abstract void SymmetricGeneralizedEigenvalueDecompose(int itype, char jobz, MatrixTriangle uplo, int n, Array2D<T> a, Array2D<T> b, Array1D<T> w, out int info);
        public abstract void EigenvalueDecompose(char jobvl, char jobvr, int n, Array2D<T> a, Array1D<T> wr, Array1D<T> wi, Array2D<T> vl, Array2D<T> vr, out int info);
        public abstract void GeneralizedEigenvalueDecompose(char jobvl, char jobvr, int n, Array2D<T> a, Array2D<T> b, Array1D<T> alphar, Array1D<T> alphai, Array1D<T> beta, Array2D<T> vl, Array2D<T> vr, out int info);
    }

    public abstract class DecompositionOperations<T> : DecompositionOperations<T, Complex<T>> { }

    public abstract class SparseLinearAlgebraOperations<T>
    {
        public abstract string Name { get; }
        public abstract Platform Platform { get; }
        public abstract void MultiplyAndAddInPlace(TransposeOperation transA, int m, int n, int k, T alpha, MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<T> b, T beta, Array2D<T> c);
        public abstract void MultiplyAndAddInPlace(TransposeOperation transA, int m, int k, T alpha, MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> x, T beta, ArraySlice<T> y);
        public abstract void MultiplyAndAddInPlace(TransposeOperation transA, int m, int n, int k, Complex<T> alpha, MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c);
        public abstract void MultiplyAndAddInPlace(TransposeOperation transA, int m, int k, Complex<T> alpha, MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y);
        public abstract void TriangularSolve(TransposeOperation transA, int m, T alpha, MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<T> x, ArraySlice<T> y);
        public abstract void TriangularSolve(TransposeOperation transA, int m, int n, T alpha, MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, T[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<T> b, Array2D<T> c);
        public abstract void TriangularSolve(TransposeOperation transA, int m, Complex<T> alpha, MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y);
        public abstract void TriangularSolve(TransposeOperation transA, int m, int n, Complex<T> alpha, MatrixStructure structure, MatrixTriangle storedTriangle, MatrixDiagonal matrixDiagonal, Complex<T>[] a, int[] aRows, int[] aPointerB, int[] aPointerE, Array2D<Complex<T>> b, Array2D<Complex<T>> c);
    }
}
