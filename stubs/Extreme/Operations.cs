// Stand-in for the numerics library's generic arithmetic: Operations<T>, Math<T> and Elementary for double and Complex<T>.
using System;
using Extreme.Mathematics.LinearAlgebra;

namespace Extreme.Mathematics
{
    /// <summary>Arithmetic on T through delegates, set up once per T (double, or Complex of a supported type).</summary>
    public static class Operations<T>
    {
        public static readonly T Zero, One;
        public static readonly Func<T, T, T> Add, Subtract, Multiply, Divide, ConjugateMultiply, Pow;
        public static readonly Func<T, T> Negate, Abs, Sqrt, Log, Sqr;
        public static readonly Func<T, T, bool> EqualTo, NotEqualTo, LessThan, GreaterThan, LessThanOrEqual, GreaterThanOrEqual;
        public static readonly Func<T, bool> IsZero, IsOne;
        public static readonly Func<int, T> FromInt32;
        public static readonly Func<double, T> FromDouble;
        public static readonly Func<T, int> ToInt32;
        public static readonly Func<T, int, T> PowN;
        public static readonly Func<T, T, int> Compare;
        /// <summary>Masks ConjugateTranspose down to Transpose for real T.</summary>
        public static readonly TransposeOperation TransposeOperationMask;

        static Operations()
        {
            object o = typeof(T) == typeof(double) ? new DoubleArithmetic()
                : typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(Complex<>)
                ? Activator.CreateInstance(typeof(ComplexArithmetic<>).MakeGenericType(typeof(T).GetGenericArguments()))
                : throw new NotSupportedException("No arithmetic for " + typeof(T));
            var a = (Arithmetic<T>)o;
            Zero = a.FromInt(0);
            One = a.FromInt(1);
            Add = a.Add; Subtract = a.Subtract; Multiply = a.Multiply; Divide = a.Divide;
            ConjugateMultiply = a.ConjugateMultiply; Pow = a.Pow;
            Negate = a.Negate; Abs = a.Abs; Sqrt = a.Sqrt; Log = a.Log;
            Sqr = x => a.Multiply(x, x);
            Compare = a.Compare;
            EqualTo = (x, y) => a.Compare(x, y) == 0;
            NotEqualTo = (x, y) => a.Compare(x, y) != 0;
            LessThan = (x, y) => a.Compare(x, y) == -1;
            GreaterThan = (x, y) => a.Compare(x, y) == 1;
            LessThanOrEqual = (x, y) => (uint)(a.Compare(x, y) + 1) <= 1;
            GreaterThanOrEqual = (x, y) => (uint)a.Compare(x, y) <= 1;
            T zero = Zero, one = One;
            IsZero = x => a.Compare(x, zero) == 0;
            IsOne = x => a.Compare(x, one) == 0;
            FromInt32 = a.FromInt; FromDouble = a.FromDouble; ToInt32 = a.ToInt;
            PowN = (x, n) =>
            {
                T r = one, p = x;
                for (int k = Math.Abs(n); k > 0; k >>= 1, p = a.Multiply(p, p))
                    if ((k & 1) != 0)
                        r = a.Multiply(r, p);
                return n < 0 ? a.Divide(one, r) : r;
            };
            TransposeOperationMask = a.Real ? TransposeOperation.Transpose : TransposeOperation.ConjugateTranspose;
        }
    }

    internal abstract class Arithmetic<T>
    {
        public abstract bool Real { get; }
        public abstract T Add(T a, T b);
        public abstract T Subtract(T a, T b);
        public abstract T Multiply(T a, T b);
        public abstract T Divide(T a, T b);
        public abstract T ConjugateMultiply(T a, T b);
        public abstract T Pow(T a, T b);
        public abstract T Negate(T a);
        public abstract T Abs(T a);
        public abstract T Sqrt(T a);
        public abstract T Log(T a);
        /// <summary>-1, 0 or 1, or 2 when a NaN leaves the pair unordered. Complex values are ordered by real part, then imaginary part.</summary>
        public abstract int Compare(T a, T b);
        public abstract T FromInt(int i);
        public abstract T FromDouble(double d);
        public abstract int ToInt(T a);
    }

    internal sealed class DoubleArithmetic : Arithmetic<double>
    {
        public override bool Real => true;
        public override double Add(double a, double b) => a + b;
        public override double Subtract(double a, double b) => a - b;
        public override double Multiply(double a, double b) => a * b;
        public override double Divide(double a, double b) => a / b;
        public override double ConjugateMultiply(double a, double b) => a * b;
        public override double Pow(double a, double b) => Math.Pow(a, b);
        public override double Negate(double a) => -a;
        public override double Abs(double a) => Math.Abs(a);
        public override double Sqrt(double a) => Math.Sqrt(a);
        public override double Log(double a) => Math.Log(a);
        public override int Compare(double a, double b) => a < b ? -1 : a > b ? 1 : a == b ? 0 : 2;
        public override double FromInt(int i) => i;
        public override double FromDouble(double d) => d;
        public override int ToInt(double a) => (int)a;
    }

    internal sealed class ComplexArithmetic<U> : Arithmetic<Complex<U>>
    {
        public override bool Real => false;
        public override Complex<U> Add(Complex<U> a, Complex<U> b) => a + b;
        public override Complex<U> Subtract(Complex<U> a, Complex<U> b) => a - b;
        public override Complex<U> Multiply(Complex<U> a, Complex<U> b) => a * b;
        public override Complex<U> Divide(Complex<U> a, Complex<U> b) => a / b;
        public override Complex<U> ConjugateMultiply(Complex<U> a, Complex<U> b) => Complex<U>.ConjugateMultiply(a, b);
        public override Complex<U> Pow(Complex<U> a, Complex<U> b) => throw new NotSupportedException("Complex power");
        public override Complex<U> Negate(Complex<U> a) => -a;
        public override Complex<U> Abs(Complex<U> a) => Complex<U>.Abs(a);
        public override Complex<U> Sqrt(Complex<U> a) => Complex<U>.Sqrt(a);
        public override Complex<U> Log(Complex<U> a) => throw new NotSupportedException("Complex logarithm");
        public override int Compare(Complex<U> a, Complex<U> b)
        {
            int c = Operations<U>.Compare(a.Re, b.Re);
            return c != 0 ? c : Operations<U>.Compare(a.Im, b.Im);
        }
        public override Complex<U> FromInt(int i) => Operations<U>.FromInt32(i);
        public override Complex<U> FromDouble(double d) => Operations<U>.FromDouble(d);
        public override int ToInt(Complex<U> a) => Operations<U>.ToInt32(a.Re);
    }

    public static class Math<T>
    {
        public static T Max(T a, T b) => Operations<T>.GreaterThanOrEqual(a, b) || Operations<T>.NotEqualTo(b, b) ? a : b;
        public static T Min(T a, T b) => Operations<T>.LessThanOrEqual(a, b) || Operations<T>.NotEqualTo(b, b) ? a : b;
        public static T Pow(T a, int n) => Operations<T>.PowN(a, n);
        public static T Log10(T a) => Operations<T>.Divide(Operations<T>.Log(a), Operations<T>.Log(Operations<T>.FromInt32(10)));
        public static T Abs(T a) => Operations<T>.Abs(a);
        public static T Abs(Complex<T> z) => Complex<T>.Abs(z);
    }

    public static class Elementary
    {
        public static double Pow(double x, double y) => Math.Pow(x, y);
    }
}
