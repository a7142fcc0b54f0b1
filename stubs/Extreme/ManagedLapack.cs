// Stand-in for the numerics library's LAPACK support: error reporting, option letters, Fortran intrinsics.
using System;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    public static class ManagedLapack
    {
        /// <summary>XERBLA: argument number argIndex of the routine had an illegal value.</summary>
        public static void ReportError(string routine, int argIndex) =>
            throw new ArgumentException("Parameter " + argIndex + " to routine " + routine + " had an illegal value.");

        public static char Encode(MatrixTriangle triangle) =>
            triangle == MatrixTriangle.Upper ? 'U' : triangle == MatrixTriangle.Lower ? 'L' : 'A';

        public static char Encode(TransposeOperation trans) =>
            (trans & TransposeOperation.Transpose) == 0 ? 'N' : trans == TransposeOperation.Transpose ? 'T' : 'C';

        public static char Encode(MatrixDiagonal diagonal) => diagonal == MatrixDiagonal.UnitDiagonal ? 'U' : 'N';

        public static char Encode(MatrixOperationSide side) =>
            side == MatrixOperationSide.Left ? 'L' : side == MatrixOperationSide.Right ? 'R' : 'B';

        public static MatrixOperationSide DecodeMatrixOperationSide(char side) =>
            char.ToUpperInvariant(side) == 'L' ? MatrixOperationSide.Left : MatrixOperationSide.Right;
    }

    public static class Fortran
    {
        /// <summary>SIGN(a, b): |a| with the sign of b.</summary>
        public static T Sign<T>(T a, T b)
        {
            T abs = Operations<T>.Abs(a);
            return Operations<T>.LessThan(b, Operations<T>.Zero) ? Operations<T>.Negate(abs) : abs;
        }

        /// <summary>NINT: the nearest integer, halves away from zero.</summary>
        public static int Nint<T>(T a) => (int)Math.Round(Convert.ToDouble(a), MidpointRounding.AwayFromZero);

        public static string ReplaceChar(string s, int index, char c)
        {
            char[] chars = s.ToCharArray();
            chars[index] = c;
            return new string(chars);
        }
    }
}
