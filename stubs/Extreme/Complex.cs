// Stand-in for the numerics library's generic complex number (arithmetic through Operations<T>).
namespace Extreme.Mathematics
{
    public struct Complex<T>
    {
        public Complex(T re) : this(re, Operations<T>.Zero) { }

        public Complex(T re, T im)
        {
            Re = re;
            Im = im;
        }

        public T Re { get; }
        public T Im { get; }

        public static Complex<T> Zero => new Complex<T>(Operations<T>.Zero, Operations<T>.Zero);
        public static Complex<T> One => new Complex<T>(Operations<T>.One, Operations<T>.Zero);

        public bool IsZero => Operations<T>.IsZero(Re) && Operations<T>.IsZero(Im);
        public T AbsoluteSquared => Operations<T>.Add(Operations<T>.Multiply(Re, Re), Operations<T>.Multiply(Im, Im));
        public T MagnitudeSquared => AbsoluteSquared;

        /// <summary>The modulus, scaled so that it neither overflows nor underflows needlessly.</summary>
        public static T Abs(Complex<T> z)
        {
            T x = Operations<T>.Abs(z.Re), y = Operations<T>.Abs(z.Im);
            T w = Math<T>.Max(x, y), v = Math<T>.Min(x, y);
            if (Operations<T>.IsZero(v))
                return w;
            T q = Operations<T>.Divide(v, w);
            return Operations<T>.Multiply(w, Operations<T>.Sqrt(Operations<T>.Add(Operations<T>.One, Operations<T>.Multiply(q, q))));
        }

        public static Complex<T> Conjugate(Complex<T> z) => new Complex<T>(z.Re, Operations<T>.Negate(z.Im));

        /// <summary>conj(a) * b.</summary>
        public static Complex<T> ConjugateMultiply(Complex<T> a, Complex<T> b) => Conjugate(a) * b;

        public static Complex<T> Sqrt(Complex<T> z)
        {
            if (z.IsZero)
                return Zero;
            T half = Operations<T>.FromDouble(0.5);
            T t = Operations<T>.Sqrt(Operations<T>.Multiply(half, Operations<T>.Add(Abs(z), Operations<T>.Abs(z.Re))));
            if (Operations<T>.GreaterThanOrEqual(z.Re, Operations<T>.Zero))
                return new Complex<T>(t, Operations<T>.Divide(Operations<T>.Multiply(half, z.Im), t));
            T im = Operations<T>.LessThan(z.Im, Operations<T>.Zero) ? Operations<T>.Negate(t) : t;
            return new Complex<T>(Operations<T>.Divide(Operations<T>.Multiply(half, Operations<T>.Abs(z.Im)), t), im);
        }

        public static implicit operator Complex<T>(T re) => new Complex<T>(re);

        public static Complex<T> operator +(Complex<T> a, Complex<T> b) => new Complex<T>(Operations<T>.Add(a.Re, b.Re), Operations<T>.Add(a.Im, b.Im));
        public static Complex<T> operator -(Complex<T> a, Complex<T> b) => new Complex<T>(Operations<T>.Subtract(a.Re, b.Re), Operations<T>.Subtract(a.Im, b.Im));
        public static Complex<T> operator -(Complex<T> a) => new Complex<T>(Operations<T>.Negate(a.Re), Operations<T>.Negate(a.Im));

        public static Complex<T> operator *(Complex<T> a, Complex<T> b) => new Complex<T>(
            Operations<T>.Subtract(Operations<T>.Multiply(a.Re, b.Re), Operations<T>.Multiply(a.Im, b.Im)),
            Operations<T>.Add(Operations<T>.Multiply(a.Re, b.Im), Operations<T>.Multiply(a.Im, b.Re)));

        /// <summary>Smith's division, which keeps the intermediate products in range.</summary>
        public static Complex<T> operator /(Complex<T> a, Complex<T> b)
        {
            if (Operations<T>.GreaterThanOrEqual(Operations<T>.Abs(b.Re), Operations<T>.Abs(b.Im)))
            {
                T r = Operations<T>.Divide(b.Im, b.Re);
                T d = Operations<T>.Add(b.Re, Operations<T>.Multiply(r, b.Im));
                return new Complex<T>(Operations<T>.Divide(Operations<T>.Add(a.Re, Operations<T>.Multiply(r, a.Im)), d),
                    Operations<T>.Divide(Operations<T>.Subtract(a.Im, Operations<T>.Multiply(r, a.Re)), d));
            }
            else
            {
                T r = Operations<T>.Divide(b.Re, b.Im);
                T d = Operations<T>.Add(b.Im, Operations<T>.Multiply(r, b.Re));
                return new Complex<T>(Operations<T>.Divide(Operations<T>.Add(Operations<T>.Multiply(r, a.Re), a.Im), d),
                    Operations<T>.Divide(Operations<T>.Subtract(Operations<T>.Multiply(r, a.Im), a.Re), d));
            }
        }

        public static bool operator ==(Complex<T> a, Complex<T> b) => Operations<T>.EqualTo(a.Re, b.Re) && Operations<T>.EqualTo(a.Im, b.Im);
        public static bool operator !=(Complex<T> a, Complex<T> b) => !(a == b);
        public override bool Equals(object obj) => obj is Complex<T> z && this == z;
        public override int GetHashCode() => Re.GetHashCode() ^ (Im.GetHashCode() * 31);
    }

    public static class Complex
    {
        public static T Abs<T>(Complex<T> z) => Complex<T>.Abs(z);
    }
}
