// Stand-in for the numerics library's array views: strided and column-major windows over a T[].
namespace Extreme.Collections
{
    /// <summary>Element i is Values[Offset + i*Stride].</summary>
    public class ArraySlice<T>
    {
        public ArraySlice(T[] values, int offset, int stride)
        {
            Values = values;
            Offset = offset;
            Stride = stride;
        }

        public T[] Values { get; }
        public int Offset { get; }
        public int Stride { get; }

        public T this[int i]
        {
            get { return Values[Offset + i * Stride]; }
            set { Values[Offset + i * Stride] = value; }
        }

        public int GetIndex(int i) => Offset + i * Stride;
        public ArraySlice<T> From(int i) => new ArraySlice<T>(Values, Offset + i * Stride, Stride);
        public ArraySlice<T> From(int i, int stride) => new ArraySlice<T>(Values, Offset + i * Stride, stride);
        public Array1D<T> AsArray1D() => new Array1D<T>(Values, Offset);
    }

    /// <summary>A contiguous view: stride one.</summary>
    public class Array1D<T> : ArraySlice<T>
    {
        public Array1D(int length) : this(new T[length], 0) { }
        public Array1D(T[] values) : this(values, 0) { }
        public Array1D(T[] values, int offset) : base(values, offset, 1) { }

        public static implicit operator Array1D<T>(T[] values) => values == null ? null : new Array1D<T>(values);

        public new Array1D<T> From(int i) => new Array1D<T>(Values, Offset + i);
        public Array2D<T> AsArray2DFrom(int offset, int leadingDimension) => new Array2D<T>(Values, Offset + offset, leadingDimension);
        public void Initialize(T[] values) => System.Array.Copy(values, 0, Values, Offset, values.Length);
    }

    /// <summary>Column-major: element (i, j) is Values[Offset + i + j*LeadingDimension].</summary>
    public class Array2D<T>
    {
        public Array2D(int rows, int columns) : this(new T[rows * columns], 0, System.Math.Max(rows, 1)) { }

        public Array2D(T[] values, int offset, int leadingDimension)
        {
            Values = values;
            Offset = offset;
            LeadingDimension = leadingDimension;
        }

        public T[] Values { get; }
        public int Offset { get; }
        public int LeadingDimension { get; }

        public T this[int i, int j]
        {
            get { return Values[Offset + i + j * LeadingDimension]; }
            set { Values[Offset + i + j * LeadingDimension] = value; }
        }

        public int GetIndex(int i, int j) => Offset + i + j * LeadingDimension;
        public Array2D<T> From(int i, int j) => new Array2D<T>(Values, GetIndex(i, j), LeadingDimension);
        public Array2D<T> From(int i, int j, int leadingDimension) => new Array2D<T>(Values, GetIndex(i, j), leadingDimension);
        public Array1D<T> Column(int j) => new Array1D<T>(Values, GetIndex(0, j));
        public Array1D<T> ColumnFrom(int i, int j) => new Array1D<T>(Values, GetIndex(i, j));
        public ArraySlice<T> Row(int i) => new ArraySlice<T>(Values, GetIndex(i, 0), LeadingDimension);
        public ArraySlice<T> RowFrom(int i, int j) => new ArraySlice<T>(Values, GetIndex(i, j), LeadingDimension);
        public ArraySlice<T> VectorFrom(int i, int j, int stride) => new ArraySlice<T>(Values, GetIndex(i, j), stride);
    }
}
