// Stand-in for the numerics library's provider plumbing: core provider base, provider manager, generic ring interfaces.
using System;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme.Providers
{
    public enum Platform
    {
        AnyCpu,
        Managed,
        C,
    }

    public interface IParallelized
    {
        int MaxDegreeOfParallelism { get; set; }
        bool HasSharedDegreeOfParallelism { get; }
    }

    /// <summary>Nothing here looks providers up, so a registration is not kept.</summary>
    public class ProviderManager
    {
        public void RegisterGenericProviderType(Type openGenericType) { }
    }
}

namespace Extreme.Mathematics
{
    public abstract class CoreProvider<T>
    {
        public int MaxDegreeOfParallelism { get; set; }
        public abstract LinearAlgebraOperations<T> LinearAlgebraOperations { get; }
        public abstract DecompositionOperations<T> DecompositionOperations { get; }
        public abstract SparseLinearAlgebraOperations<T> SparseLinearAlgebra { get; }
        public abstract SignalProcessing.FftOperations<T> Fft { get; }
        public abstract IVectorFunctions<T> ArrayFunctions { get; }
        public abstract IVectorFunctions<Complex<T>> ComplexArrayFunctions { get; }
        public abstract bool HasSharedDegreeOfParallelism { get; }
    }
}

namespace Extreme.Mathematics.SignalProcessing
{
    /// <summary>No FFT is provided: the core provider returns null for it.</summary>
    public abstract class FftOperations<T> { }
}

namespace Extreme.Mathematics.Generic
{
    public interface IRingOperations<T>
    {
        T Zero { get; }
        T Add(T a, T b);
        T Subtract(T a, T b);
        T Multiply(T a, T b);
    }

    public interface IComplexRingOperations<TComplex, TReal> : IRingOperations<TComplex>
    {
        /// <summary>conj(a) * b.</summary>
        TComplex ConjugateMultiply(TComplex a, TComplex b);
    }

    public struct ComplexOperations<T> : IComplexRingOperations<Complex<T>, T>
    {
        public Complex<T> Zero => Complex<T>.Zero;
        public Complex<T> Add(Complex<T> a, Complex<T> b) => a + b;
        public Complex<T> Subtract(Complex<T> a, Complex<T> b) => a - b;
        public Complex<T> Multiply(Complex<T> a, Complex<T> b) => a * b;
        public Complex<T> ConjugateMultiply(Complex<T> a, Complex<T> b) => Complex<T>.ConjugateMultiply(a, b);
    }

    /// <summary>Ring operations of a real type, through Operations&lt;T&gt;.</summary>
    internal sealed class RingOperations<T> : IRingOperations<T>
    {
        public T Zero => Operations<T>.Zero;
        public T Add(T a, T b) => Operations<T>.Add(a, b);
        public T Subtract(T a, T b) => Operations<T>.Subtract(a, b);
        public T Multiply(T a, T b) => Operations<T>.Multiply(a, b);
    }

    public static class TypeAssociationRegistry
    {
        /// <summary>For "Arithmetic", the ring operations of a real type; null for complex types (their callers fall back) and other keys.</summary>
        public static object GetInstance(Type type, string key)
        {
            if (key != "Arithmetic" || type.IsGenericType)
                return null;
            return Activator.CreateInstance(typeof(RingOperations<>).MakeGenericType(type));
        }
    }
}
