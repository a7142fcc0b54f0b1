// Stand-in for the LAPACK routines Extreme's ManagedLapack<A> calls on its LU and pivoted QR paths (DLAMCH, ILAENV, DLASWP, DORM2R), and forwards to routines Extreme has under other names.
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>DLAMCH: machine parameters of A, chosen by the first letter (S, E, P, B, N, R, M, U, L, O).</summary>
        public static A Dlamch(char cmach)
        {
            double eps = Math.Pow(2, -53);
            switch (char.ToUpperInvariant(cmach))
            {
                case 'E': return Operations<A>.FromDouble(eps);
                case 'P': return Operations<A>.FromDouble(2 * eps);
                case 'S': case 'U': return Operations<A>.FromDouble(2.2250738585072014e-308);
                case 'B': return Operations<A>.FromInt32(2);
                case 'N': return Operations<A>.FromInt32(53);
                case 'R': return Operations<A>.One;
                case 'M': return Operations<A>.FromInt32(-1021);
                case 'L': return Operations<A>.FromInt32(1024);
                case 'O': return Operations<A>.FromDouble(double.MaxValue);
                default: return Operations<A>.Zero;
            }
        }

        /// <summary>DLAMCH by name, e.g. "Safe minimum", "Epsilon", "Precision".</summary>
        public static A Dlamch(string cmach) => Dlamch(cmach[0]);

        /// <summary>ILAENV: block size (1), minimum block size (2), crossover point (3), divide-and-conquer leaf size (9); -1 for the others, which only routines this build does not run ask for.</summary>
        public static int Ilaenv(int ispec, string name, string opts, int n1, int n2, int n3, int n4)
        {
            switch (ispec)
            {
                case 1: return 32;
                case 2: return 2;
                case 3: return 128;
                case 9: return 25;
                default: return -1;
            }
        }

        /// <summary>DLASWP: row interchanges k1..k2 (1-based) of the n columns of a, from 1-based ipiv read with stride incx.</summary>
        public static void Dlaswp(int n, Array2D<A> a, int k1, int k2, Array1D<int> ipiv, int incx)
        {
            if (incx == 0)
                return;
            int step = incx > 0 ? 1 : -1;
            int ix = incx > 0 ? k1 - 1 : (k1 - 1) + (k1 - k2) * incx;
            for (int i = incx > 0 ? k1 : k2; step > 0 ? i <= k2 : i >= k1; i += step, ix += incx)
            {
                int ip = ipiv[ix];
                if (ip != i)
                    VectorOperations.Swap(n, a.Row(i - 1), a.Row(ip - 1));
            }
        }

        /// <summary>DORM2R: C := Q*C, Q'*C, C*Q or C*Q' with Q = H(1)...H(k) from a QR factorization, one reflector at a time.</summary>
        public static void Dorm2r(MatrixOperationSide side, TransposeOperation trans, int m, int n, int k,
            Array2D<A> a, Array1D<A> tau, Array2D<A> c, Array1D<A> work, out int info)
        {
            info = 0;
            bool left = side == MatrixOperationSide.Left, notran = (trans & TransposeOperation.Transpose) == 0;
            if (m == 0 || n == 0 || k == 0)
                return;
            bool forward = left != notran;
            for (int s = 0; s < k; s++)
            {
                int i = forward ? s : k - 1 - s;
                A aii = a[i, i];
                a[i, i] = Operations<A>.One;
                if (left)
                    Dlarf(side, m - i, n, a.ColumnFrom(i, i), tau[i], c.From(i, 0), work);
                else
                    Dlarf(side, m, n - i, a.ColumnFrom(i, i), tau[i], c.From(0, i), work);
                a[i, i] = aii;
            }
        }

        /// <summary>DLAQP2, as Orthogonalization.QrPivotFactor.</summary>
        public static void Dlaqp2(int m, int n, int offset, Array2D<A> a, Array1D<int> jpvt, Array1D<A> tau, Array1D<A> vn1, Array1D<A> vn2, Array1D<A> work) =>
            Orthogonalization<A>.QrPivotFactor(m, n, offset, a, jpvt, tau, vn1, vn2, work);

        /// <summary>DLAQPS, as Orthogonalization.QrPivotFactorBlock.</summary>
        public static void Dlaqps(int m, int n, int offset, int nb, out int kb, Array2D<A> a, Array1D<int> jpvt, Array1D<A> tau, Array1D<A> vn1, Array1D<A> vn2, Array1D<A> auxv, Array2D<A> f) =>
            Orthogonalization<A>.QrPivotFactorBlock(m, n, offset, nb, out kb, a, jpvt, tau, vn1, vn2, auxv, f);

        /// <summary>ZLAQP2, as ComplexPivotedQRUnblocked.</summary>
        public static void Zlaqp2(int m, int n, int offset, Array2D<Complex<A>> a, Array1D<int> jpvt, Array1D<Complex<A>> tau, Array1D<A> vn1, Array1D<A> vn2, Array1D<Complex<A>> work) =>
            ComplexPivotedQRUnblocked(m, n, offset, a, jpvt, tau, vn1, vn2, work);

        /// <summary>ZLAQPS, as ComplexPivotedQRBlockStep.</summary>
        public static void Zlaqps(int m, int n, int offset, int nb, out int kb, Array2D<Complex<A>> a, Array1D<int> jpvt, Array1D<Complex<A>> tau, Array1D<A> vn1, Array1D<A> vn2, Array1D<Complex<A>> auxv, Array2D<Complex<A>> f) =>
            ComplexPivotedQRBlockStep(m, n, offset, nb, out kb, a, jpvt, tau, vn1, vn2, auxv, f);

        /// <summary>ZLANTB, as Zlantr, which takes the same arguments.</summary>
        public static A Zlantb(MatrixNorm norm, MatrixTriangle uplo, MatrixDiagonal diag, int m, int n, Array2D<Complex<A>> a, Array1D<A> work) =>
            Zlantr(norm, uplo, diag, m, n, a, work);

        /// <summary>DLAQR2: the aggressive early deflation of DLAQR3 (Dlaqr3) serves for it.</summary>
        public static void Dlaqr2(bool wantt, bool wantz, int n, int ktop, int kbot, int nw, Array2D<A> h, int iloz, int ihiz, Array2D<A> z,
            out int ns, out int nd, Array1D<A> sr, Array1D<A> si, Array2D<A> v, int nh, Array2D<A> t, int nv, Array2D<A> wv, Array1D<A> work, int lwork) =>
            Dlaqr3(wantt, wantz, n, ktop, kbot, nw, h, iloz, ihiz, z, out ns, out nd, sr, si, v, nh, t, nv, wv, work, lwork);

        /// <summary>DBDSQR, as LinearAlgebra.DBDSQR.</summary>
        public static void Dbdsqr(MatrixTriangle uplo, int n, int ncvt, int nru, int ncc, Array1D<A> d, Array1D<A> e, Array2D<A> vt, Array2D<A> u, Array2D<A> c, Array1D<A> work, out int info) =>
            LinearAlgebra<A>.DBDSQR(uplo, n, ncvt, nru, ncc, d, e, vt, u, c, work, out info);
    }
}
