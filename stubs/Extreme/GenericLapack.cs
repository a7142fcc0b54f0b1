// Stand-in for the numerics library's LAPACK-named façade that GenericDecompositionOperations<T> calls: each driver forwards to Extreme's ManagedLapack<T> routine; DTRTRS is written here.
using Extreme.Collections;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
    internal static partial class GenericLapack<T>
    {
        public static void DGBCON(MatrixNorm p0, int p1, int p2, int p3, Array2D<T> p4, Array1D<int> p5, T p6, out T p7, Array1D<T> p8, Array1D<int> p9, out int p10) => ManagedLapack<T>.Dgbcon(p0, p1, p2, p3, p4, p5, p6, out p7, p8, p9, out p10);
        public static void DGBTRF(int p0, int p1, int p2, int p3, Array2D<T> p4, Array1D<int> p5, out int p6) => ManagedLapack<T>.Dgbtrf(p0, p1, p2, p3, p4, p5, out p6);
        public static void DGBTRS(TransposeOperation p0, int p1, int p2, int p3, int p4, Array2D<T> p5, Array1D<int> p6, Array2D<T> p7, out int p8) => ManagedLapack<T>.Dgbtrs(p0, p1, p2, p3, p4, p5, p6, p7, out p8);
        public static void DGECON(MatrixNorm p0, int p1, Array2D<T> p2, T p3, out T p4, Array1D<T> p5, Array1D<int> p6, out int p7) => ManagedLapack<T>.Dgecon(p0, p1, p2, p3, out p4, p5, p6, out p7);
        public static void DGEQLF(int p0, int p1, Array2D<T> p2, Array1D<T> p3, Array1D<T> p4, int p5, out int p6) => ManagedLapack<T>.Dgeqlf(p0, p1, p2, p3, p4, p5, out p6);
        public static void DGEQP3(int p0, int p1, Array2D<T> p2, Array1D<int> p3, Array1D<T> p4, Array1D<T> p5, int p6, out int p7) => ManagedLapack<T>.Dgeqp3(p0, p1, p2, p3, p4, p5, p6, out p7);
        public static void DGERQF(int p0, int p1, Array2D<T> p2, Array1D<T> p3, Array1D<T> p4, int p5, out int p6) => ManagedLapack<T>.Dgerqf(p0, p1, p2, p3, p4, p5, out p6);
        public static void DGETRF(int p0, int p1, Array2D<T> p2, Array1D<int> p3, out int p4) => ManagedLapack<T>.Dgetrf(p0, p1, p2, p3, out p4);
        public static void DGETRI(int p0, Array2D<T> p1, Array1D<int> p2, Array1D<T> p3, int p4, out int p5) => ManagedLapack<T>.Dgetri(p0, p1, p2, p3, p4, out p5);
        public static void DGETRS(TransposeOperation p0, int p1, int p2, Array2D<T> p3, Array1D<int> p4, Array2D<T> p5, out int p6) => ManagedLapack<T>.Dgetrs(p0, p1, p2, p3, p4, p5, out p6);
        public static void DGGSVD(char p0, char p1, char p2, int p3, int p4, int p5, out int p6, out int p7, Array2D<T> p8, Array2D<T> p9, Array1D<T> p10, Array1D<T> p11, Array2D<T> p12, Array2D<T> p13, Array2D<T> p14, Array1D<T> p15, int p16, Array1D<int> p17, out int p18) => ManagedLapack<T>.Dggsvd3(p0, p1, p2, p3, p4, p5, out p6, out p7, p8, p9, p10, p11, p12, p13, p14, p15, p16, p17, out p18);
        public static void DORMQL(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<T> p5, Array1D<T> p6, Array2D<T> p7, Array1D<T> p8, int p9, out int p10) => ManagedLapack<T>.Dormql(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, out p10);
        public static void DORMQR(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<T> p5, Array1D<T> p6, Array2D<T> p7, Array1D<T> p8, int p9, out int p10) => ManagedLapack<T>.Dormqr(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, out p10);
        public static void DSYEVD(char p0, MatrixTriangle p1, int p2, Array2D<T> p3, Array1D<T> p4, Array1D<T> p5, int p6, Array1D<int> p7, int p8, out int p9) => ManagedLapack<T>.Dsyevd(p0, p1, p2, p3, p4, p5, p6, p7, p8, out p9);
        public static void DSYTRF(MatrixTriangle p0, int p1, Array2D<T> p2, Array1D<int> p3, Array1D<T> p4, int p5, out int p6) => ManagedLapack<T>.Dsytrf(p0, p1, p2, p3, p4, p5, out p6);
        public static int ILAENV(int p0, string p1, string p2, int p3, int p4, int p5, int p6) => ManagedLapack<T>.Ilaenv(p0, p1, p2, p3, p4, p5, p6);
        public static void ZGBCON(MatrixNorm p0, int p1, int p2, int p3, Array2D<Complex<T>> p4, Array1D<int> p5, T p6, out T p7, Array1D<Complex<T>> p8, Array1D<T> p9, out int p10) => ManagedLapack<T>.Zgbcon(p0, p1, p2, p3, p4, p5, p6, out p7, p8, p9, out p10);
        public static void ZGBTRF(int p0, int p1, int p2, int p3, Array2D<Complex<T>> p4, Array1D<int> p5, out int p6) => ManagedLapack<T>.Zgbtrf(p0, p1, p2, p3, p4, p5, out p6);
        public static void ZGBTRS(TransposeOperation p0, int p1, int p2, int p3, int p4, Array2D<Complex<T>> p5, Array1D<int> p6, Array2D<Complex<T>> p7, out int p8) => ManagedLapack<T>.Zgbtrs(p0, p1, p2, p3, p4, p5, p6, p7, out p8);
        public static void ZGELQF(int p0, int p1, Array2D<Complex<T>> p2, Array1D<Complex<T>> p3, Array1D<Complex<T>> p4, int p5, out int p6) => ManagedLapack<T>.Zgelqf(p0, p1, p2, p3, p4, p5, out p6);
        public static void ZGEQLF(int p0, int p1, Array2D<Complex<T>> p2, Array1D<Complex<T>> p3, Array1D<Complex<T>> p4, int p5, out int p6) => ManagedLapack<T>.Zgeqlf(p0, p1, p2, p3, p4, p5, out p6);
        public static void ZGEQRF(int p0, int p1, Array2D<Complex<T>> p2, Array1D<Complex<T>> p3, Array1D<Complex<T>> p4, int p5, out int p6) => ManagedLapack<T>.Zgeqrf(p0, p1, p2, p3, p4, p5, out p6);
        public static void ZGERQF(int p0, int p1, Array2D<Complex<T>> p2, Array1D<Complex<T>> p3, Array1D<Complex<T>> p4, int p5, out int p6) => ManagedLapack<T>.Zgerqf(p0, p1, p2, p3, p4, p5, out p6);
        public static void ZGGEV(char p0, char p1, int p2, Array2D<Complex<T>> p3, Array2D<Complex<T>> p4, Array1D<Complex<T>> p5, Array1D<Complex<T>> p6, Array2D<Complex<T>> p7, Array2D<Complex<T>> p8, Array1D<Complex<T>> p9, int p10, Array1D<T> p11, out int p12) => ManagedLapack<T>.Zggev(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, out p12);
        public static void ZGGSVD(char p0, char p1, char p2, int p3, int p4, int p5, out int p6, out int p7, Array2D<Complex<T>> p8, Array2D<Complex<T>> p9, Array1D<T> p10, Array1D<T> p11, Array2D<Complex<T>> p12, Array2D<Complex<T>> p13, Array2D<Complex<T>> p14, Array1D<Complex<T>> p15, int p16, Array1D<T> p17, Array1D<int> p18, out int p19) => ManagedLapack<T>.Zggsvd3(p0, p1, p2, p3, p4, p5, out p6, out p7, p8, p9, p10, p11, p12, p13, p14, p15, p16, p17, p18, out p19);
        public static void ZHECON(MatrixTriangle p0, int p1, Array2D<Complex<T>> p2, Array1D<int> p3, T p4, out T p5, Array1D<Complex<T>> p6, out int p7) => ManagedLapack<T>.Zhecon(p0, p1, p2, p3, p4, out p5, p6, out p7);
        public static void ZHEEVD(char p0, MatrixTriangle p1, int p2, Array2D<Complex<T>> p3, Array1D<T> p4, Array1D<Complex<T>> p5, int p6, Array1D<T> p7, int p8, Array1D<int> p9, int p10, out int p11) => ManagedLapack<T>.Zheevd(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, out p11);
        public static void ZHEGVD(int p0, char p1, MatrixTriangle p2, int p3, Array2D<Complex<T>> p4, Array2D<Complex<T>> p5, Array1D<T> p6, Array1D<Complex<T>> p7, int p8, Array1D<T> p9, int p10, Array1D<int> p11, int p12, out int p13) => ManagedLapack<T>.Zhegvd(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, out p13);
        public static void ZHETRF(MatrixTriangle p0, int p1, Array2D<Complex<T>> p2, Array1D<int> p3, Array1D<Complex<T>> p4, int p5, out int p6) => ManagedLapack<T>.Zhetrf(p0, p1, p2, p3, p4, p5, out p6);
        public static void ZHETRI(MatrixTriangle p0, int p1, Array2D<Complex<T>> p2, Array1D<int> p3, Array1D<Complex<T>> p4, out int p5) => ManagedLapack<T>.Zhetri(p0, p1, p2, p3, p4, out p5);
        public static void ZHETRS(MatrixTriangle p0, int p1, int p2, Array2D<Complex<T>> p3, Array1D<int> p4, Array2D<Complex<T>> p5, out int p6) => ManagedLapack<T>.Zhetrs(p0, p1, p2, p3, p4, p5, out p6);
        public static void ZPBCON(MatrixTriangle p0, int p1, int p2, Array2D<Complex<T>> p3, T p4, out T p5, Array1D<Complex<T>> p6, Array1D<T> p7, out int p8) => ManagedLapack<T>.Zpbcon(p0, p1, p2, p3, p4, out p5, p6, p7, out p8);
        public static void ZPBTRF(MatrixTriangle p0, int p1, int p2, Array2D<Complex<T>> p3, out int p4) => ManagedLapack<T>.Zpbtf2(p0, p1, p2, p3, out p4);
        public static void ZTRCON(MatrixNorm p0, MatrixTriangle p1, MatrixDiagonal p2, int p3, Array2D<Complex<T>> p4, out T p5, Array1D<Complex<T>> p6, Array1D<T> p7, out int p8) => ManagedLapack<T>.Ztrcon(p0, p1, p2, p3, p4, out p5, p6, p7, out p8);
        public static void ZTRTRI(MatrixTriangle p0, MatrixDiagonal p1, int p2, Array2D<Complex<T>> p3, out int p4) => ManagedLapack<T>.Ztrtri(p0, p1, p2, p3, out p4);
        public static void ZTRTRS(MatrixTriangle p0, TransposeOperation p1, MatrixDiagonal p2, int p3, int p4, Array2D<Complex<T>> p5, Array2D<Complex<T>> p6, out int p7) => ManagedLapack<T>.Ztrtrs(p0, p1, p2, p3, p4, p5, p6, out p7);
        public static void ZUNMQR(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<Complex<T>> p5, Array1D<Complex<T>> p6, Array2D<Complex<T>> p7, Array1D<Complex<T>> p8, int p9, out int p10) => ManagedLapack<T>.Zunmqr(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, out p10);

        /// <summary>DTRTRS: solves op(A)*X = B with A triangular; info = i+1 when A(i,i) is exactly zero.</summary>
        public static void DTRTRS(MatrixTriangle uplo, TransposeOperation trans, MatrixDiagonal diag, int n, int nrhs, Array2D<T> a, Array2D<T> b, out int info)
        {
            info = 0;
            if (diag == MatrixDiagonal.NonUnitDiagonal)
                for (int i = 0; i < n; i++)
                    if (Operations<T>.IsZero(a[i, i]))
                    {
                        info = i + 1;
                        return;
                    }
            CoreImplementations<T>.LinearAlgebra.TriangularSolveInPlace(MatrixOperationSide.Left, uplo, trans, diag, n, nrhs, Operations<T>.One, a, b);
        }
    }
}
