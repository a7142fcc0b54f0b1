/*
 * Supplies managed generic implementations of the core numeric operations for element type T
 * through the CoreProvider<T> property overrides. The constructor always creates the real and
 * complex array-function objects. It creates the dense, decomposition and sparse operation objects
 * only when T is not a constructed Complex<>. Fft always returns null. WithMaxDegreeOfParallelism
 * maps a requested parallelism to a slot in a static cache shared by each T and lazily creates one
 * instance per slot.
 */
using System;
using System.Threading;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using Extreme.Providers;

namespace Extreme.Mathematics
{
    public class GenericCoreProvider<T> : CoreProvider<T>, IParallelized
    {
        LinearAlgebraOperations<T> linAlg;
        DecompositionOperations<T> decomp;
        IVectorFunctions<T> arrayFunctions;
        IVectorFunctions<Complex<T>> complexArrayFunctions;
        SparseLinearAlgebraOperations<T> sparseLinAlg;

        CoreProvider<T> innerProvider;

        public GenericCoreProvider()
            : this(-1)
        {
        }

        internal GenericCoreProvider(int maxDegreeOfParallelism)
        {
            // -1 is the value the public constructor passes, and WithMaxDegreeOfParallelism maps
            // it to cache slot 0.
            this.MaxDegreeOfParallelism = maxDegreeOfParallelism;

            arrayFunctions = new ManagedArrayFunctions<T>();
            complexArrayFunctions = new ManagedArrayFunctions<Complex<T>>();

            // For complex numbers, we need to register a real algebra provider instead, or
            // we get into a circular dependency with conversions.

            if (typeof(T).IsGenericType)
            {
                if (typeof(T).GetGenericTypeDefinition() == typeof(Complex<>))
                {
                    // Returning here leaves linAlg, decomp and sparseLinAlg null, so their
                    // properties return null for complex element types.
                    return;
                }
            }

            linAlg = new LinearAlgebra.Implementation.GenericLinearAlgebraOperations<T>();
            decomp = new GenericDecompositionOperations<T>(maxDegreeOfParallelism);
            sparseLinAlg = new GenericSparseLinearAlgebraOperations<T>();
        }

        #region Methods

        /// <summary>
        /// Slot 0 holds the -1 instance, and slots 1 to ProcessorCount hold one instance per exact
        /// degree.
        /// </summary>
        private static GenericCoreProvider<T>[] instances = new GenericCoreProvider<T>[1 + Environment.ProcessorCount];

        public GenericCoreProvider<T> WithMaxDegreeOfParallelism(
            int maxDegreeOfParallelism)
        {
            int index = -1;

            if (maxDegreeOfParallelism == -1)
            {
                index = 0;
            }
            else if (maxDegreeOfParallelism >= instances.Length)
            {
                // With 8 processors the array has 9 slots, so a request of 12 uses slot 8, which
                // keeps the degree of whichever request first filled it.
                index = instances.Length - 1;
            }
            else if (maxDegreeOfParallelism > 0)
            {
                index = maxDegreeOfParallelism;
            }

            // Zero and negative values other than -1 leave index at -1 and are rejected.
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "maxDegreeOfParallelism");
            }

            GenericCoreProvider<T> instance =
                instances[index];

            if (instance == null)
            {
                GenericCoreProvider<T> newInstance =
                    new GenericCoreProvider<T>(maxDegreeOfParallelism);

                // The new instance is stored only if the slot is still null, so racing callers all
                // reread and return the same winning instance.
                Interlocked.CompareExchange(
                    ref instances[index], newInstance, null);

                instance = instances[index];
            }

            return instance;
        }

        #endregion

        internal CoreProvider<T> InnerProvider
        {
            get { return innerProvider; }
            set { innerProvider = value; }
        }

        public override LinearAlgebraOperations<T> LinearAlgebraOperations
        {
            get { return linAlg; }
        }

        public override DecompositionOperations<T> DecompositionOperations
        {
            get { return decomp; }
        }

        public override SparseLinearAlgebraOperations<T> SparseLinearAlgebra
        {
            get { return sparseLinAlg; }
        }

        public override Mathematics.SignalProcessing.FftOperations<T> Fft
        {
            get { return null; }
        }

        public override Extreme.Mathematics.LinearAlgebra.Implementation.IVectorFunctions<T> ArrayFunctions
        {
            get { return arrayFunctions; }
        }

        public override Extreme.Mathematics.LinearAlgebra.Implementation.IVectorFunctions<Complex<T>> ComplexArrayFunctions
        {
            get { return complexArrayFunctions; }
        }

        /// <summary>
        /// Always false here; each instance's degree of parallelism comes through its own
        /// constructor.
        /// </summary>
        public override bool HasSharedDegreeOfParallelism
        {
            get { return false; }
        }
    }
}
