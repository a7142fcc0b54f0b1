// Stand-in for the LAPACK drivers GenericDecompositionOperations<T> calls that never shipped with Extreme and that no job reaches: each throws NotSupportedException.
using System;
using Extreme.Collections;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    internal static partial class GenericLapack<T>
    {
        static Exception NotPorted(string routine) => new NotSupportedException("LAPACK " + routine + " is not part of this build.");

        public static void DGEEV(char p0, char p1, int p2, Array2D<T> p3, Array1D<T> p4, Array1D<T> p5, Array2D<T> p6, Array2D<T> p7, Array1D<T> p8, int p9, out int p10) => throw NotPorted("DGEEV");
        public static void DGELQF(int p0, int p1, Array2D<T> p2, Array1D<T> p3, Array1D<T> p4, int p5, out int p6) => throw NotPorted("DGELQF");
        public static void DGEQRF(int p0, int p1, Array2D<T> p2, Array1D<T> p3, Array1D<T> p4, int p5, out int p6) => throw NotPorted("DGEQRF");
        public static void DGESDD(char p0, int p1, int p2, Array2D<T> p3, Array1D<T> p4, Array2D<T> p5, Array2D<T> p6, Array1D<T> p7, int p8, Array1D<int> p9, out int p10) => throw NotPorted("DGESDD");
        public static void DGGEV(char p0, char p1, int p2, Array2D<T> p3, Array2D<T> p4, Array1D<T> p5, Array1D<T> p6, Array1D<T> p7, Array2D<T> p8, Array2D<T> p9, Array1D<T> p10, int p11, out int p12) => throw NotPorted("DGGEV");
        public static void DORMLQ(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<T> p5, Array1D<T> p6, Array2D<T> p7, Array1D<T> p8, int p9, out int p10) => throw NotPorted("DORMLQ");
        public static void DORMRQ(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<T> p5, Array1D<T> p6, Array2D<T> p7, Array1D<T> p8, int p9, out int p10) => throw NotPorted("DORMRQ");
        public static void DPBCON(MatrixTriangle p0, int p1, int p2, Array2D<T> p3, T p4, out T p5, Array1D<T> p6, Array1D<int> p7, out int p8) => throw NotPorted("DPBCON");
        public static void DPBTRF(MatrixTriangle p0, int p1, int p2, Array2D<T> p3, out int p4) => throw NotPorted("DPBTRF");
        public static void DPBTRS(MatrixTriangle p0, int p1, int p2, int p3, Array2D<T> p4, Array2D<T> p5, out int p6) => throw NotPorted("DPBTRS");
        public static void DPOCON(MatrixTriangle p0, int p1, Array2D<T> p2, T p3, out T p4, Array1D<T> p5, Array1D<int> p6, out int p7) => throw NotPorted("DPOCON");
        public static void DPOTRF(MatrixTriangle p0, int p1, Array2D<T> p2, out int p3) => throw NotPorted("DPOTRF");
        public static void DPOTRI(MatrixTriangle p0, int p1, Array2D<T> p2, out int p3) => throw NotPorted("DPOTRI");
        public static void DPOTRS(MatrixTriangle p0, int p1, int p2, Array2D<T> p3, Array2D<T> p4, out int p5) => throw NotPorted("DPOTRS");
        public static void DSYCON(MatrixTriangle p0, int p1, Array2D<T> p2, Array1D<int> p3, T p4, out T p5, Array1D<T> p6, Array1D<int> p7, out int p8) => throw NotPorted("DSYCON");
        public static void DSYGVD(int p0, char p1, MatrixTriangle p2, int p3, Array2D<T> p4, Array2D<T> p5, Array1D<T> p6, Array1D<T> p7, int p8, Array1D<int> p9, int p10, out int p11) => throw NotPorted("DSYGVD");
        public static void DSYTRI(MatrixTriangle p0, int p1, Array2D<T> p2, Array1D<int> p3, Array1D<T> p4, out int p5) => throw NotPorted("DSYTRI");
        public static void DSYTRS(MatrixTriangle p0, int p1, int p2, Array2D<T> p3, Array1D<int> p4, Array2D<T> p5, out int p6) => throw NotPorted("DSYTRS");
        public static void DTBTRS(MatrixTriangle p0, TransposeOperation p1, MatrixDiagonal p2, int p3, int p4, int p5, Array2D<T> p6, Array2D<T> p7, out int p8) => throw NotPorted("DTBTRS");
        public static void DTRCON(MatrixNorm p0, MatrixTriangle p1, MatrixDiagonal p2, int p3, Array2D<T> p4, out T p5, Array1D<T> p6, Array1D<int> p7, out int p8) => throw NotPorted("DTRCON");
        public static void DTRTRI(MatrixTriangle p0, MatrixDiagonal p1, int p2, Array2D<T> p3, out int p4) => throw NotPorted("DTRTRI");
        public static void ZGECON(MatrixNorm p0, int p1, Array2D<Complex<T>> p2, T p3, out T p4, Array1D<Complex<T>> p5, Array1D<T> p6, out int p7) => throw NotPorted("ZGECON");
        public static void ZGEEV(char p0, char p1, int p2, Array2D<Complex<T>> p3, Array1D<Complex<T>> p4, Array2D<Complex<T>> p5, Array2D<Complex<T>> p6, Array1D<Complex<T>> p7, int p8, Array1D<T> p9, out int p10) => throw NotPorted("ZGEEV");
        public static void ZGESDD(char p0, int p1, int p2, Array2D<Complex<T>> p3, Array1D<T> p4, Array2D<Complex<T>> p5, Array2D<Complex<T>> p6, Array1D<Complex<T>> p7, int p8, Array1D<T> p9, Array1D<int> p10, out int p11) => throw NotPorted("ZGESDD");
        public static void ZGETRF(int p0, int p1, Array2D<Complex<T>> p2, Array1D<int> p3, out int p4) => throw NotPorted("ZGETRF");
        public static void ZGETRI(int p0, Array2D<Complex<T>> p1, Array1D<int> p2, Array1D<Complex<T>> p3, int p4, out int p5) => throw NotPorted("ZGETRI");
        public static void ZGETRS(TransposeOperation p0, int p1, int p2, Array2D<Complex<T>> p3, Array1D<int> p4, Array2D<Complex<T>> p5, out int p6) => throw NotPorted("ZGETRS");
        public static void ZPBTRS(MatrixTriangle p0, int p1, int p2, int p3, Array2D<Complex<T>> p4, Array2D<Complex<T>> p5, out int p6) => throw NotPorted("ZPBTRS");
        public static void ZPOCON(MatrixTriangle p0, int p1, Array2D<Complex<T>> p2, T p3, out T p4, Array1D<Complex<T>> p5, Array1D<T> p6, out int p7) => throw NotPorted("ZPOCON");
        public static void ZPOTRF(MatrixTriangle p0, int p1, Array2D<Complex<T>> p2, out int p3) => throw NotPorted("ZPOTRF");
        public static void ZPOTRI(MatrixTriangle p0, int p1, Array2D<Complex<T>> p2, out int p3) => throw NotPorted("ZPOTRI");
        public static void ZPOTRS(MatrixTriangle p0, int p1, int p2, Array2D<Complex<T>> p3, Array2D<Complex<T>> p4, out int p5) => throw NotPorted("ZPOTRS");
        public static void ZUNMLQ(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<Complex<T>> p5, Array1D<Complex<T>> p6, Array2D<Complex<T>> p7, Array1D<Complex<T>> p8, int p9, out int p10) => throw NotPorted("ZUNMLQ");
        public static void ZUNMQL(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<Complex<T>> p5, Array1D<Complex<T>> p6, Array2D<Complex<T>> p7, Array1D<Complex<T>> p8, int p9, out int p10) => throw NotPorted("ZUNMQL");
        public static void ZUNMRQ(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<Complex<T>> p5, Array1D<Complex<T>> p6, Array2D<Complex<T>> p7, Array1D<Complex<T>> p8, int p9, out int p10) => throw NotPorted("ZUNMRQ");
    }
}
