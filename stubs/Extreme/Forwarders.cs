// Stand-in for the helpers that Extreme's LinearAlgebra<T>, Orthogonalization<T> and sparse operations call by short names: forwards to Extreme's ManagedLapack<T> routines, and the sparse gather/scatter kernels.
using Extreme.Collections;
using Extreme.Mathematics;

namespace Extreme
{
    internal partial class LinearAlgebra<T>
    {
        static T Dlamch(string cmach) => ManagedLapack<T>.Dlamch(cmach);
        static void Dlartg(T f, T g, out T cs, out T sn, out T r) => ManagedLapack<T>.Dlartg(f, g, out cs, out sn, out r);
        static void Dlas2(T f, T g, T h, out T ssmin, out T ssmax) => ManagedLapack<T>.Dlas2(f, g, h, out ssmin, out ssmax);
        static void Dlasq1(int n, Array1D<T> d, Array1D<T> e, Array1D<T> work, out int info) => ManagedLapack<T>.Dlasq1(n, d, e, work, out info);
        static void Dlasr(MatrixOperationSide side, char pivot, char direct, int m, int n, Array1D<T> c, Array1D<T> s, Array2D<T> a) => ManagedLapack<T>.Dlasr(side, pivot, direct, m, n, c, s, a);
        static void Dlasv2(T f, T g, T h, out T ssmin, out T ssmax, out T snr, out T csr, out T snl, out T csl) =>
            ManagedLapack<T>.Dlasv2(f, g, h, out ssmin, out ssmax, out snr, out csr, out snl, out csl);
    }

    internal partial class Orthogonalization<T>
    {
        static bool IsNaN(T value) => ManagedLapack<T>.Disnan(value);
        static T MachineParameter(string cmach) => ManagedLapack<T>.Dlamch(cmach);
        static int EnvironmentParameter(int ispec, string name, string opts, int n1, int n2, int n3, int n4) => ManagedLapack<T>.Ilaenv(ispec, name, opts, n1, n2, n3, n4);
        static void ReflectorGeneration(int n, ref T alpha, ArraySlice<T> x, out T tau) => ManagedLapack<T>.Dlarfg(n, ref alpha, x, out tau);
        static void ReflectorApply(MatrixOperationSide side, int m, int n, ArraySlice<T> v, T tau, Array2D<T> c, Array1D<T> work) => ManagedLapack<T>.Dlarf(side, m, n, v, tau, c, work);
        static void SumOfSquares(int n, Array1D<T> x, ref T scale, ref T sumsq) => ManagedLapack<T>.Dlassq(n, x, ref scale, ref sumsq);
    }
}

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    public partial class GenericSparseLinearAlgebraOperations<T>
    {
        /// <summary>Sum of values[i] * x[indexes[i]].</summary>
        static T DotProduct(int n, Array1D<T> values, Array1D<int> indexes, ArraySlice<T> x)
        {
            T sum = Operations<T>.Zero;
            for (int i = 0; i < n; i++)
                sum = Operations<T>.Add(sum, Operations<T>.Multiply(values[i], x[indexes[i]]));
            return sum;
        }

        /// <summary>y[indexes[i]] += alpha * values[i].</summary>
        static void ScaleAndAddInPlace(int n, T alpha, Array1D<T> values, Array1D<int> indexes, ArraySlice<T> y)
        {
            for (int i = 0; i < n; i++)
                y[indexes[i]] = Operations<T>.Add(y[indexes[i]], Operations<T>.Multiply(alpha, values[i]));
        }
    }
}
