// Stand-in for the numerics library's vector kernels that Extreme calls (BlasVectorKernels, VectorOperations, the Blas helpers), run on Extreme's VectorOperationsImplementationFromClass; axpy-style helpers take the target first: (n, y, alpha, x) is y += alpha*x.
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    /// <summary>Scale (Dscal, Zscal), axpy with the target first (Daxpy, Zaxpy, AddScaled) and dot products (Ddot, Zdotu, Dot plain; Zdotc, ConjugateDot conjugating the first operand).</summary>
    internal static class BlasVectorKernels<T>
    {
        public static void Dscal(int n, T alpha, ArraySlice<T> x) => VectorOperationsImplementationFromClass<T>.Scale(n, alpha, x);
        public static void Zscal(int n, Complex<T> alpha, ArraySlice<Complex<T>> x) => VectorOperationsImplementationFromClass<T>.Scale(n, alpha, x);
        public static void Daxpy(int n, ArraySlice<T> y, T alpha, ArraySlice<T> x) => VectorOperationsImplementationFromClass<T>.AddScaled(n, y, alpha, x);
        public static void Zaxpy(int n, ArraySlice<Complex<T>> y, Complex<T> alpha, ArraySlice<Complex<T>> x) => VectorOperationsImplementationFromClass<T>.AddScaled(n, y, alpha, x);
        public static void AddScaled(int n, ArraySlice<T> y, T alpha, ArraySlice<T> x) => VectorOperationsImplementationFromClass<T>.AddScaled(n, y, alpha, x);
        public static void AddScaled(int n, ArraySlice<Complex<T>> y, Complex<T> alpha, ArraySlice<Complex<T>> x) => VectorOperationsImplementationFromClass<T>.AddScaled(n, y, alpha, x);
        public static T Ddot(int n, ArraySlice<T> x, ArraySlice<T> y) => VectorOperationsImplementationFromClass<T>.Dot(n, x, y);
        public static Complex<T> Zdotu(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => VectorOperationsImplementationFromClass<T>.Dot(n, x, y);
        public static Complex<T> Dot(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => VectorOperationsImplementationFromClass<T>.Dot(n, x, y);
        public static Complex<T> Zdotc(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => VectorOperationsImplementationFromClass<T>.ConjugateDot(n, x, y);
        public static Complex<T> ConjugateDot(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => VectorOperationsImplementationFromClass<T>.ConjugateDot(n, x, y);
    }

    internal static class ComplexVectorOperations<T>
    {
        public static void Scale(int n, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zscal(n, alpha, x);
        public static void AddScaled(int n, ArraySlice<Complex<T>> y, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zaxpy(n, y, alpha, x);
        public static Complex<T> DotProduct(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => BlasVectorKernels<T>.Zdotu(n, x, y);
        public static Complex<T> ConjugateDotProduct(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => BlasVectorKernels<T>.Zdotc(n, x, y);
    }

    /// <summary>Searches the sorted indexes[start .. start+count) for value; index is its position in the whole array.</summary>
    internal static class SortedIndexSearch
    {
        public static bool TryFindIndex(int[] indexes, int start, int count, int value, out int index)
        {
            index = Array.BinarySearch(indexes, start, count, value);
            return index >= 0;
        }
    }
}

namespace Extreme.Mathematics
{
    public static class CoreImplementations<T>
    {
        public static readonly LinearAlgebra.Implementation.LinearAlgebraOperations<T> LinearAlgebra = new GenericCoreProvider<T>().LinearAlgebraOperations;
        public static readonly ILinearAlgebraOperations<T> RawLinearAlgebra = new GenericVectorOperations<T>();
    }
}

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    internal static class VectorOperations
    {
        public static void SetValue<T>(int n, T value, ArraySlice<T> x)
        {
            for (int i = 0; i < n; i++)
                x[i] = value;
        }

        /// <summary>y = x.</summary>
        public static void Copy<T>(int n, ArraySlice<T> x, ArraySlice<T> y)
        {
            for (int i = 0; i < n; i++)
                y[i] = x[i];
        }

        public static void Swap<T>(int n, ArraySlice<T> x, ArraySlice<T> y)
        {
            for (int i = 0; i < n; i++)
            {
                T t = x[i];
                x[i] = y[i];
                y[i] = t;
            }
        }
    }

    internal static class VectorDataOperations<T>
    {
        public static void SetValue(int n, T value, ArraySlice<T> x) => VectorOperations.SetValue(n, value, x);
        public static void Copy(int n, ArraySlice<T> x, ArraySlice<T> y) => VectorOperations.Copy(n, x, y);
        public static void Swap(int n, ArraySlice<T> x, ArraySlice<T> y) => VectorOperations.Swap(n, x, y);
    }

    internal static class Blas1<T>
    {
        public static void Axpy(int n, ArraySlice<T> y, T alpha, ArraySlice<T> x) => BlasVectorKernels<T>.Daxpy(n, y, alpha, x);
        public static void axpy(int n, ArraySlice<T> y, T alpha, ArraySlice<T> x) => BlasVectorKernels<T>.Daxpy(n, y, alpha, x);
        public static T Dot(int n, ArraySlice<T> x, ArraySlice<T> y) => BlasVectorKernels<T>.Ddot(n, x, y);
        public static void zscal(int n, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zscal(n, alpha, x);
        public static void zaxpy(int n, ArraySlice<Complex<T>> y, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zaxpy(n, y, alpha, x);
        public static Complex<T> zdotu(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => BlasVectorKernels<T>.Zdotu(n, x, y);
        public static Complex<T> zdotc(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => BlasVectorKernels<T>.Zdotc(n, x, y);
    }

    internal static class BlasLevel1<T>
    {
        public static void Scale(int n, T alpha, ArraySlice<T> x) => BlasVectorKernels<T>.Dscal(n, alpha, x);
        public static void Axpy(int n, ArraySlice<T> y, T alpha, ArraySlice<T> x) => BlasVectorKernels<T>.Daxpy(n, y, alpha, x);
        public static T Dot(int n, ArraySlice<T> x, ArraySlice<T> y) => BlasVectorKernels<T>.Ddot(n, x, y);
    }

    /// <summary>Used with T real and with T complex, so it runs on Operations&lt;T&gt; directly.</summary>
    internal static class BlasKernels<T>
    {
        public static void Axpy(int n, ArraySlice<T> y, T alpha, ArraySlice<T> x) => CoreImplementations<T>.RawLinearAlgebra.MultiplyAndAddInPlace(n, alpha, x, y);
        public static void Axpy(int n, ArraySlice<Complex<T>> y, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zaxpy(n, y, alpha, x);
    }

    internal static class ComplexBlas<T>
    {
        public static void Scale(int n, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zscal(n, alpha, x);
        public static void MultiplyAndAdd(int n, ArraySlice<Complex<T>> y, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zaxpy(n, y, alpha, x);
    }

    internal static class ComplexVectorKernels<T>
    {
        public static void Scale(int n, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zscal(n, alpha, x);
        public static void AddScaled(int n, ArraySlice<Complex<T>> y, Complex<T> alpha, ArraySlice<Complex<T>> x) => BlasVectorKernels<T>.Zaxpy(n, y, alpha, x);
        public static Complex<T> ConjugateDot(int n, ArraySlice<Complex<T>> x, ArraySlice<Complex<T>> y) => BlasVectorKernels<T>.Zdotc(n, x, y);
    }

    /// <summary>Real LAPACK auxiliaries by name: DLACPY, DLANGE, DLANTR, DLANSY.</summary>
    internal static class LapackAuxiliary<T>
    {
        public static void CopyMatrix(MatrixTriangle uplo, int m, int n, Array2D<T> a, Array2D<T> b) => ManagedLapack<T>.Dlacpy(uplo, m, n, a, b);
        public static T Norm(MatrixNorm norm, int m, int n, Array2D<T> a, Array1D<T> work) => ManagedLapack<T>.Dlange(norm, m, n, a, work);
        public static T Norm(MatrixNorm norm, MatrixTriangle uplo, MatrixDiagonal diag, int m, int n, Array2D<T> a, Array1D<T> work) => ManagedLapack<T>.Dlantb(norm, uplo, diag, m, n, a, work);
        public static T Norm(MatrixNorm norm, MatrixTriangle uplo, int n, Array2D<T> a, Array1D<T> work) => ManagedLapack<T>.Dlansy(norm, uplo, n, a, work);
    }

    /// <summary>Complex LAPACK auxiliaries by name: ZLACPY, ZLANGE, ZLANTR, ZLANSY, ZLANHE.</summary>
    internal static class ComplexLapackAuxiliary<T>
    {
        public static void Zlacpy(MatrixTriangle uplo, int m, int n, Array2D<Complex<T>> a, Array2D<Complex<T>> b) => ManagedLapack<T>.Zlacpy(uplo, m, n, a, b);
        public static T Zlange(MatrixNorm norm, int m, int n, Array2D<Complex<T>> a, Array1D<T> work) => ManagedLapack<T>.Zlange(norm, m, n, a, work);
        public static T Zlantr(MatrixNorm norm, MatrixTriangle uplo, MatrixDiagonal diag, int m, int n, Array2D<Complex<T>> a, Array1D<T> work) => ManagedLapack<T>.Zlantr(norm, uplo, diag, m, n, a, work);
        public static T Zlansy(MatrixNorm norm, MatrixTriangle uplo, int n, Array2D<Complex<T>> a, Array1D<T> work) => ManagedLapack<T>.ComplexSymmetricNorm(norm, uplo, n, a, work);
        public static T Zlanhe(MatrixNorm norm, MatrixTriangle uplo, int n, Array2D<Complex<T>> a, Array1D<T> work) => ManagedLapack<T>.Zlanhe(norm, uplo, n, a, work);
    }
}
