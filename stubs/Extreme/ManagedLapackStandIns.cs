// Stand-in for the LAPACK routines Extreme's ManagedLapack<A> calls that never shipped with it and that no job reaches: each throws NotSupportedException.
using System;
using Extreme.Collections;
using Extreme.Mathematics;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        static Exception NotPorted(string routine) => new NotSupportedException("LAPACK " + routine + " is not part of this build.");

        public static A Dlamc3(A p0, A p1) => throw NotPorted("DLAMC3");
        public static void Dlatrd(MatrixTriangle p0, int p1, int p2, Array2D<A> p3, Array1D<A> p4, Array1D<A> p5, Array2D<A> p6) => throw NotPorted("DLATRD");
        public static void Zlassq(int p0, ArraySlice<Complex<A>> p1, ref A p2, ref A p3) => throw NotPorted("ZLASSQ");
        public static void Dlaqr1(int p0, Array2D<A> p1, A p2, A p3, A p4, A p5, Array1D<A> p6) => throw NotPorted("DLAQR1");
        public static void Dgeqrf(int p0, int p1, Array2D<A> p2, Array1D<A> p3, Array1D<A> p4, int p5, out int p6) => throw NotPorted("DGEQRF");
        public static void Dgeqr2(int p0, int p1, Array2D<A> p2, Array1D<A> p3, Array1D<A> p4, out int p5) => throw NotPorted("DGEQR2");
        public static A Dlapy3(A p0, A p1, A p2) => throw NotPorted("DLAPY3");
        public static void Dtrexc(char p0, int p1, Array2D<A> p2, Array2D<A> p3, ref int p4, ref int p5, Array1D<A> p6, out int p7) => throw NotPorted("DTREXC");
        public static void Zpotrf(MatrixTriangle p0, int p1, Array2D<Complex<A>> p2, out int p3) => throw NotPorted("ZPOTRF");
        public static void Zunmr2(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<Complex<A>> p5, Array1D<Complex<A>> p6, Array2D<Complex<A>> p7, Array1D<Complex<A>> p8, out int p9) => throw NotPorted("ZUNMR2");
        public static void Dsterf(int p0, Array1D<A> p1, Array1D<A> p2, out int p3) => throw NotPorted("DSTERF");
        public static void Dormr2(MatrixOperationSide p0, TransposeOperation p1, int p2, int p3, int p4, Array2D<A> p5, Array1D<A> p6, Array2D<A> p7, Array1D<A> p8, out int p9) => throw NotPorted("DORMR2");
        public static Complex<A> Zladiv(Complex<A> p0, Complex<A> p1) => throw NotPorted("ZLADIV");
        public static A Dlansy(MatrixNorm p0, MatrixTriangle p1, int p2, Array2D<A> p3, Array1D<A> p4) => throw NotPorted("DLANSY");
        public static A Dlanst(MatrixNorm p0, int p1, Array1D<A> p2, Array1D<A> p3) => throw NotPorted("DLANST");
        public static A Dlanhs(MatrixNorm p0, int p1, Array2D<A> p2, Array1D<A> p3) => throw NotPorted("DLANHS");
        public static A Dlange(MatrixNorm p0, int p1, int p2, Array2D<A> p3, Array1D<A> p4) => throw NotPorted("DLANGE");
        public static A Zlange(MatrixNorm p0, int p1, int p2, Array2D<Complex<A>> p3, Array1D<A> p4) => throw NotPorted("ZLANGE");
        public static void Ztrti2(MatrixTriangle p0, MatrixDiagonal p1, int p2, Array2D<Complex<A>> p3, out int p4) => throw NotPorted("ZTRTI2");
        public static void Dlatbs(MatrixTriangle p0, TransposeOperation p1, MatrixDiagonal p2, MatrixNorm p3, int p4, int p5, Array2D<A> p6, Array1D<A> p7, out A p8, Array1D<A> p9, out int p10) => throw NotPorted("DLATBS");
        public static void Zlatbs(MatrixTriangle p0, TransposeOperation p1, MatrixDiagonal p2, MatrixNorm p3, int p4, int p5, Array2D<Complex<A>> p6, Array1D<Complex<A>> p7, out A p8, Array1D<A> p9, out int p10) => throw NotPorted("ZLATBS");
        public static void Zlacpy(MatrixTriangle p0, int p1, int p2, Array2D<Complex<A>> p3, Array2D<Complex<A>> p4) => throw NotPorted("ZLACPY");
        public static void Zlaset(MatrixTriangle p0, int p1, int p2, Complex<A> p3, Complex<A> p4, Array2D<Complex<A>> p5) => throw NotPorted("ZLASET");
        public static void Zunmtr(MatrixOperationSide p0, MatrixTriangle p1, TransposeOperation p2, int p3, int p4, Array2D<Complex<A>> p5, Array1D<Complex<A>> p6, Array2D<Complex<A>> p7, Array1D<Complex<A>> p8, int p9, out int p10) => throw NotPorted("ZUNMTR");
        public static void Ztgevc(MatrixOperationSide p0, char p1, Array1D<bool> p2, int p3, Array2D<Complex<A>> p4, Array2D<Complex<A>> p5, Array2D<Complex<A>> p6, Array2D<Complex<A>> p7, int p8, out int p9, Array1D<Complex<A>> p10, Array1D<A> p11, out int p12) => throw NotPorted("ZTGEVC");
        public static void Zlarf(MatrixOperationSide p0, int p1, int p2, ArraySlice<Complex<A>> p3, Complex<A> p4, Array2D<Complex<A>> p5, Array1D<Complex<A>> p6) => throw NotPorted("ZLARF");
        public static void Zlahqr(bool p0, bool p1, int p2, int p3, int p4, Array2D<Complex<A>> p5, Array1D<Complex<A>> p6, int p7, int p8, Array2D<Complex<A>> p9, out int p10) => throw NotPorted("ZLAHQR");
        public static void Zlaqr5(bool p0, bool p1, int p2, int p3, int p4, int p5, int p6, Array1D<Complex<A>> p7, Array2D<Complex<A>> p8, int p9, int p10, Array2D<Complex<A>> p11, Array2D<Complex<A>> p12, Array2D<Complex<A>> p13, int p14, Array2D<Complex<A>> p15, int p16, Array2D<Complex<A>> p17) => throw NotPorted("ZLAQR5");
        public static void Dlapmt(bool p0, int p1, int p2, Array2D<A> p3, Array1D<int> p4) => throw NotPorted("DLAPMT");
        public static void Zlapmt(bool p0, int p1, int p2, Array2D<Complex<A>> p3, Array1D<int> p4) => throw NotPorted("ZLAPMT");
        public static void Zhgeqz(char p0, char p1, char p2, int p3, int p4, int p5, Array2D<Complex<A>> p6, Array2D<Complex<A>> p7, Array1D<Complex<A>> p8, Array1D<Complex<A>> p9, Array2D<Complex<A>> p10, Array2D<Complex<A>> p11, Array1D<Complex<A>> p12, int p13, Array1D<A> p14, out int p15) => throw NotPorted("ZHGEQZ");
        public static void Dtgsja(char p0, char p1, char p2, int p3, int p4, int p5, int p6, int p7, Array2D<A> p8, Array2D<A> p9, A p10, A p11, Array1D<A> p12, Array1D<A> p13, Array2D<A> p14, Array2D<A> p15, Array2D<A> p16, Array1D<A> p17, out int p18, out int p19) => throw NotPorted("DTGSJA");
        public static void Dstedc(char p0, int p1, Array1D<A> p2, Array1D<A> p3, Array2D<A> p4, Array1D<A> p5, int p6, Array1D<int> p7, int p8, out int p9) => throw NotPorted("DSTEDC");
        public static void Zlascl(char p0, int p1, int p2, A p3, A p4, int p5, int p6, Array2D<Complex<A>> p7, out int p8) => throw NotPorted("ZLASCL");
        public static void Drscl(int p0, A p1, ArraySlice<A> p2) => throw NotPorted("DRSCL");
        public static void Zdrscl(int p0, A p1, ArraySlice<Complex<A>> p2) => throw NotPorted("ZDRSCL");
        public static void Dlacn2(int p0, Array1D<A> p1, Array1D<A> p2, Array1D<int> p3, ref A p4, ref int p5, Array1D<int> p6) => throw NotPorted("DLACN2");
        public static void Dlasq2(int p0, Array1D<A> p1, out int p2) => throw NotPorted("DLASQ2");
        public static void Zlacn2(int p0, Array1D<Complex<A>> p1, Array1D<Complex<A>> p2, ref A p3, ref int p4, Array1D<int> p5) => throw NotPorted("ZLACN2");
        public static void Dlasd4(int p0, int p1, Array1D<A> p2, Array1D<A> p3, Array1D<A> p4, A p5, out A p6, Array1D<A> p7, out int p8) => throw NotPorted("DLASD4");
        public static void Dlamrg(int p0, int p1, Array1D<A> p2, int p3, int p4, Array1D<int> p5) => throw NotPorted("DLAMRG");
        public static void Dlahr2(int p0, int p1, int p2, Array2D<A> p3, Array1D<A> p4, Array2D<A> p5, Array2D<A> p6) => throw NotPorted("DLAHR2");
        public static void Zgehrd(int p0, int p1, int p2, Array2D<Complex<A>> p3, Array1D<Complex<A>> p4, Array1D<Complex<A>> p5, int p6, out int p7) => throw NotPorted("ZGEHRD");
        public static void Dlasda(int p0, int p1, int p2, int p3, Array1D<A> p4, Array1D<A> p5, Array2D<A> p6, Array2D<A> p7, Array1D<int> p8, Array2D<A> p9, Array2D<A> p10, Array2D<A> p11, Array2D<A> p12, Array1D<int> p13, Array2D<int> p14, int p15, Array2D<int> p16, Array2D<A> p17, Array1D<A> p18, Array1D<A> p19, Array1D<A> p20, Array1D<int> p21, out int p22) => throw NotPorted("DLASDA");
        public static void Dlaed9(int p0, int p1, int p2, int p3, Array1D<A> p4, Array2D<A> p5, A p6, Array1D<A> p7, Array1D<A> p8, Array2D<A> p9, out int p10) => throw NotPorted("DLAED9");
        public static void Dlaeda(int p0, int p1, int p2, int p3, Array1D<int> p4, Array1D<int> p5, Array1D<int> p6, Array2D<int> p7, Array2D<A> p8, Array1D<A> p9, Array1D<int> p10, Array1D<A> p11, Array1D<A> p12, out int p13) => throw NotPorted("DLAEDA");
        public static void Dlasd2(int p0, int p1, int p2, out int p3, Array1D<A> p4, Array1D<A> p5, A p6, A p7, Array2D<A> p8, Array2D<A> p9, Array1D<A> p10, Array2D<A> p11, Array2D<A> p12, Array1D<int> p13, Array1D<int> p14, Array1D<int> p15, Array1D<int> p16, Array1D<int> p17, out int p18) => throw NotPorted("DLASD2");
        public static void Dlaed8(int p0, out int p1, int p2, int p3, Array1D<A> p4, Array2D<A> p5, Array1D<int> p6, ref A p7, int p8, Array1D<A> p9, Array1D<A> p10, Array2D<A> p11, Array1D<A> p12, Array1D<int> p13, out int p14, Array2D<int> p15, Array2D<A> p16, Array1D<int> p17, Array1D<int> p18, out int p19) => throw NotPorted("DLAED8");
        public static void Dlabad(ref A p0, ref A p1) => throw NotPorted("DLABAD");
        public static void Dlag2(Array2D<A> p0, Array2D<A> p1, A p2, out A p3, out A p4, out A p5, out A p6, out A p7) => throw NotPorted("DLAG2");
        public static void Dtrtri(MatrixTriangle p0, MatrixDiagonal p1, int p2, Array2D<A> p3, out int p4) => throw NotPorted("DTRTRI");
        public static void Dlarfb(MatrixOperationSide p0, TransposeOperation p1, char p2, char p3, int p4, int p5, int p6, Array2D<A> p7, Array2D<A> p8, Array2D<A> p9, Array2D<A> p10) => throw NotPorted("DLARFB");
        public static void Dsteqr(char p0, int p1, Array1D<A> p2, Array1D<A> p3, Array2D<A> p4, Array1D<A> p5, out int p6) => throw NotPorted("DSTEQR");
        public static void Zstedc(char p0, int p1, Array1D<A> p2, Array1D<A> p3, Array2D<Complex<A>> p4, Array1D<Complex<A>> p5, int p6, Array1D<A> p7, int p8, Array1D<int> p9, int p10, out int p11) => throw NotPorted("ZSTEDC");
        public static void Dlasrt(char p0, int p1, Array1D<A> p2, out int p3) => throw NotPorted("DLASRT");
        public static void Dlassq(int p0, Array1D<A> p1, ref A p2, ref A p3) => throw NotPorted("DLASSQ");
        public static void Zlarfg(int p0, ref Complex<A> p1, ArraySlice<Complex<A>> p2, out Complex<A> p3) => throw NotPorted("ZLARFG");
        public static void Dlanv2(ref A p0, ref A p1, ref A p2, ref A p3, out A p4, out A p5, out A p6, out A p7, out A p8, out A p9) => throw NotPorted("DLANV2");
    }
}
