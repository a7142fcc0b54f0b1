// Stand-in for the numerics library's matrix option enums (each alias the code uses shares its value).
using System;

namespace Extreme.Mathematics
{
    public enum MatrixTriangle
    {
        Upper = 1,
        Lower = 2,
        /// <summary>Any other value means the whole matrix.</summary>
        UpperAndLower = 3, Both = 3, Full = 3,
    }

    /// <summary>Flags: bit 0 transposes, bit 1 conjugates.</summary>
    [Flags]
    public enum TransposeOperation
    {
        None = 0, NoTranspose = 0, Normal = 0,
        Transpose = 1,
        Conjugate = 2,
        ConjugateTranspose = 3, ConjTranspose = 3,
    }

    public enum MatrixDiagonal
    {
        NonUnitDiagonal = 0, NonUnit = 0, NonUnitTriangular = 0,
        UnitDiagonal = 1, Unit = 1, UnitTriangular = 1,
    }

    public enum MatrixOperationSide
    {
        Left,
        Right,
        Both,
    }

    /// <summary>(MatrixNorm)3 is the largest absolute value.</summary>
    public enum MatrixNorm
    {
        OneNorm = 0, One = 0,
        InfinityNorm = 1, Infinity = 1,
        FrobeniusNorm = 2, Frobenius = 2,
        MaxAbsNorm = 3, MaxAbs = 3, Max = 3, Maximum = 3, MaximumNorm = 3,
        TwoNorm = 4,
    }

    public enum MatrixStructure
    {
        Dense,
        Triangular,
        Symmetric,
        Diagonal,
        Tridiagonal,
        HermiteanTridiagonal,
    }
}
