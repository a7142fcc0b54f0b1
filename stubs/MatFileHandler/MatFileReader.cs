// Stand-in for MatFileHandler: reads MATLAB level-5 MAT files (numeric, logical, char, cell and struct arrays, compressed or not).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Text;

namespace MatFileHandler
{
    public interface IArray
    {
        int[] Dimensions { get; }
        int Count { get; }
        /// <summary>The values as doubles in storage order (first dimension fastest), or null for complex and non-numeric arrays.</summary>
        double[] ConvertToDoubleArray();
        /// <summary>The values as complex numbers, or null for non-numeric arrays.</summary>
        Complex[] ConvertToComplexArray();
    }

    public interface ICharArray : IArray { char[] Data { get; } }

    public interface ICellArray : IArray { IArray[] Data { get; } }

    public interface IStructureArray : IArray
    {
        IEnumerable<string> FieldNames { get; }
        /// <summary>The field of the first element.</summary>
        IArray this[string field] { get; }
    }

    public interface IVariable
    {
        string Name { get; }
        IArray Value { get; }
    }

    public interface IMatFile
    {
        IVariable[] Variables { get; }
    }

    public class MatFileReader
    {
        readonly Stream stream;

        public MatFileReader(Stream stream) { this.stream = stream; }

        public IMatFile Read()
        {
            var header = new byte[128];
            if (stream.Read(header, 0, 128) != 128)
                throw new InvalidDataException("Not a MAT file: shorter than its header.");
            if (header[126] != 'I' || header[127] != 'M')
                throw new NotSupportedException("Only little-endian level-5 MAT files are supported.");
            if (BitConverter.ToUInt16(header, 124) != 0x0100)
                throw new NotSupportedException("Only level-5 MAT files are supported (v7.3 files are HDF5).");
            var variables = new List<IVariable>();
            var reader = new BinaryReader(stream);
            while (stream.Position < stream.Length)
            {
                var (type, data) = Element(reader);
                if (type == Compressed)
                {
                    // The zlib stream starts with a two-byte header that DeflateStream does not expect.
                    var inflated = new MemoryStream();
                    using (var z = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                        z.CopyTo(inflated);
                    inflated.Position = 0;
                    (type, data) = Element(new BinaryReader(inflated));
                }
                if (type == Matrix)
                    variables.Add(ParseMatrix(data));
            }
            return new MatFile { Variables = variables.ToArray() };
        }

        const int Int8 = 1, UInt8 = 2, Int16 = 3, UInt16 = 4, Int32 = 5, UInt32 = 6, Single = 7, Double = 9, Int64 = 12, UInt64 = 13;
        const int Matrix = 14, Compressed = 15, Utf8 = 16, Utf16 = 17, Utf32 = 18;
        const int CellClass = 1, StructClass = 2, CharClass = 4, FirstNumericClass = 6, LastNumericClass = 15;

        /// <summary>Reads one data element (tag and data), in either the normal or the small (4-byte data) format.</summary>
        static (int type, byte[] data) Element(BinaryReader r)
        {
            uint first = r.ReadUInt32();
            if ((first >> 16) != 0)
            {
                var small = r.ReadBytes(4);
                return ((int)(first & 0xffff), small.Take((int)(first >> 16)).ToArray());
            }
            int size = r.ReadInt32();
            var data = r.ReadBytes(size);
            if (data.Length != size)
                throw new InvalidDataException("MAT file ends inside a data element.");
            // Elements are padded to 8 bytes, except compressed ones, which follow each other directly.
            if (first != Compressed && size % 8 != 0 && r.BaseStream.Position < r.BaseStream.Length)
                r.ReadBytes(8 - size % 8);
            return ((int)first, data);
        }

        static Variable ParseMatrix(byte[] matrix)
        {
            var r = new BinaryReader(new MemoryStream(matrix));
            if (matrix.Length == 0)
                return new Variable("", new NumericArray(new[] { 0, 0 }, new double[0], null));
            var flags = Element(r).data;
            int cls = flags[0];
            bool complex = (flags[1] & 0x08) != 0;
            int[] dims = Numbers(Element(r)).Select(d => (int)d).ToArray();
            string name = Encoding.ASCII.GetString(Element(r).data);
            int count = dims.Aggregate(1, (a, b) => a * b);
            IArray value;
            if (cls >= FirstNumericClass && cls <= LastNumericClass)
            {
                double[] re = Numbers(Element(r));
                value = new NumericArray(dims, re, complex ? Numbers(Element(r)) : null);
            }
            else if (cls == CharClass)
                value = new CharArray(dims, Chars(Element(r)));
            else if (cls == CellClass)
                value = new CellArray(dims, Enumerable.Range(0, count).Select(_ => ParseMatrix(Element(r).data).Value).ToArray());
            else if (cls == StructClass)
            {
                int nameLength = (int)Numbers(Element(r))[0];
                var names = Element(r).data;
                var fields = Enumerable.Range(0, names.Length / nameLength)
                    .Select(i => Encoding.ASCII.GetString(names, i * nameLength, nameLength).TrimEnd('\0')).ToArray();
                var elements = new Dictionary<string, IArray>[count];
                for (int i = 0; i < count; i++)
                    elements[i] = fields.ToDictionary(f => f, f => ParseMatrix(Element(r).data).Value);
                value = new StructureArray(dims, fields, elements);
            }
            else
                value = new OpaqueArray(dims);
            return new Variable(name, value);
        }

        static double[] Numbers((int type, byte[] data) e)
        {
            var d = e.data;
            switch (e.type)
            {
                case Int8: return d.Select(b => (double)(sbyte)b).ToArray();
                case UInt8: return d.Select(b => (double)b).ToArray();
                case Int16: return Enumerable.Range(0, d.Length / 2).Select(i => (double)BitConverter.ToInt16(d, i * 2)).ToArray();
                case UInt16: return Enumerable.Range(0, d.Length / 2).Select(i => (double)BitConverter.ToUInt16(d, i * 2)).ToArray();
                case Int32: return Enumerable.Range(0, d.Length / 4).Select(i => (double)BitConverter.ToInt32(d, i * 4)).ToArray();
                case UInt32: return Enumerable.Range(0, d.Length / 4).Select(i => (double)BitConverter.ToUInt32(d, i * 4)).ToArray();
                case Single: return Enumerable.Range(0, d.Length / 4).Select(i => (double)BitConverter.ToSingle(d, i * 4)).ToArray();
                case Double: return Enumerable.Range(0, d.Length / 8).Select(i => BitConverter.ToDouble(d, i * 8)).ToArray();
                case Int64: return Enumerable.Range(0, d.Length / 8).Select(i => (double)BitConverter.ToInt64(d, i * 8)).ToArray();
                case UInt64: return Enumerable.Range(0, d.Length / 8).Select(i => (double)BitConverter.ToUInt64(d, i * 8)).ToArray();
                default: throw new InvalidDataException("Unexpected MAT data type " + e.type + " for numbers.");
            }
        }

        static char[] Chars((int type, byte[] data) e)
        {
            switch (e.type)
            {
                case Utf8: return Encoding.UTF8.GetChars(e.data);
                case Utf16: return Encoding.Unicode.GetChars(e.data);
                case Utf32: return Encoding.UTF32.GetChars(e.data);
                default: return Numbers(e).Select(v => (char)v).ToArray();
            }
        }

        class MatFile : IMatFile { public IVariable[] Variables { get; set; } }

        class Variable : IVariable
        {
            public Variable(string name, IArray value) { Name = name; Value = value; }
            public string Name { get; }
            public IArray Value { get; }
        }

        abstract class ArrayBase : IArray
        {
            protected ArrayBase(int[] dims) { Dimensions = dims; }
            public int[] Dimensions { get; }
            public int Count => Dimensions.Aggregate(1, (a, b) => a * b);
            public virtual double[] ConvertToDoubleArray() => null;
            public virtual Complex[] ConvertToComplexArray() => null;
        }

        class NumericArray : ArrayBase
        {
            readonly double[] re, im;
            public NumericArray(int[] dims, double[] re, double[] im) : base(dims) { this.re = re; this.im = im; }
            public override double[] ConvertToDoubleArray() => im == null ? (double[])re.Clone() : null;
            public override Complex[] ConvertToComplexArray() => re.Select((v, i) => new Complex(v, im == null ? 0 : im[i])).ToArray();
        }

        class CharArray : ArrayBase, ICharArray
        {
            public CharArray(int[] dims, char[] data) : base(dims) { Data = data; }
            public char[] Data { get; }
        }

        class CellArray : ArrayBase, ICellArray
        {
            public CellArray(int[] dims, IArray[] data) : base(dims) { Data = data; }
            public IArray[] Data { get; }
        }

        class StructureArray : ArrayBase, IStructureArray
        {
            readonly Dictionary<string, IArray>[] elements;
            public StructureArray(int[] dims, string[] fields, Dictionary<string, IArray>[] elements) : base(dims) { FieldNames = fields; this.elements = elements; }
            public IEnumerable<string> FieldNames { get; }
            public IArray this[string field] =>
                elements.Length == 0 ? new NumericArray(new[] { 0, 0 }, new double[0], null) : elements[0][field];
        }

        /// <summary>Sparse, object and function arrays: known by their size only.</summary>
        class OpaqueArray : ArrayBase
        {
            public OpaqueArray(int[] dims) : base(dims) { }
        }
    }
}
