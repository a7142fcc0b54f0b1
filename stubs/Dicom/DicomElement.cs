// Stand-in for fo-dicom 4's DicomItem, DicomElement (with DicomDateTime, DicomTime), DicomSequence, DicomFragmentSequence and byte buffers: values per VR and their conversions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dicom.IO.Buffer;

namespace Dicom.IO.Buffer
{
    public interface IByteBuffer
    {
        byte[] Data { get; }
        uint Size { get; }
    }

    public class MemoryByteBuffer : IByteBuffer
    {
        public MemoryByteBuffer(byte[] data) { Data = data; }
        public byte[] Data { get; }
        public uint Size => (uint)Data.Length;
    }
}

namespace Dicom
{
    public abstract class DicomItem
    {
        protected DicomItem(DicomTag tag) { Tag = tag; }
        public DicomTag Tag { get; }
        public abstract DicomVR ValueRepresentation { get; }
    }

    /// <summary>
    /// A data element. String VRs keep their text, binary VRs their bytes in little endian order
    /// (several parts while pixel data frames are being added).
    /// </summary>
    public class DicomElement : DicomItem
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly DicomVR vr;
        private readonly string text;
        private readonly List<byte[]> parts = new List<byte[]>();
        private string[] split;
        /// <summary>The character set the text was read with (for Length).</summary>
        internal Encoding Encoding = DicomEncoding.Default;

        internal DicomElement(DicomTag tag, DicomVR vr, string text) : base(tag)
        {
            this.vr = vr;
            this.text = text ?? "";
        }

        internal DicomElement(DicomTag tag, DicomVR vr, byte[] data) : base(tag)
        {
            this.vr = vr;
            parts.Add(data ?? new byte[0]);
        }

        public override DicomVR ValueRepresentation => vr;

        internal byte[] Data
        {
            get
            {
                if (parts.Count != 1)
                {
                    var all = parts.SelectMany(p => p).ToArray();
                    parts.Clear();
                    parts.Add(all);
                }
                return parts[0];
            }
        }

        internal void Append(byte[] data) => parts.Add(data);

        /// <summary>The text of a string VR with its padding removed.</summary>
        internal string Text => vr.IsString ? text.TrimEnd(' ', '\0') : null;

        private string[] Strings
        {
            get
            {
                if (split == null)
                {
                    string t = Text ?? UnknownText();
                    split = t.Length == 0 ? new string[0] : vr.IsText ? new[] { t } : t.Split('\\').Select(s => s.Trim(' ', '\0')).ToArray();
                }
                return split;
            }
        }

        // UN holds values whose VR is not known here (private tags read in implicit VR): printable
        // bytes are taken as text, others as their byte values.
        private string UnknownText()
        {
            byte[] d = Data;
            return d.All(b => b == 0 || (b >= 0x20 && b < 0x7F)) ? Encoding.ASCII.GetString(d).TrimEnd(' ', '\0') : string.Join("\\", d);
        }

        private bool AsText => vr.IsString || vr == DicomVR.UN;

        public int Count => AsText ? Strings.Length : Data.Length / vr.UnitSize;

        /// <summary>The value length in bytes, padded to even.</summary>
        public uint Length => (uint)(vr.IsString ? (Encoding.GetByteCount(text) + 1) & ~1 : (parts.Sum(p => p.Length) + 1) & ~1);

        private object ValueAt(int i)
        {
            if (AsText)
                return Strings[i];
            byte[] d = Data;
            switch (vr.Code)
            {
                case "AT": return new DicomTag(BitConverter.ToUInt16(d, 4 * i), BitConverter.ToUInt16(d, 4 * i + 2));
                case "FD": case "OD": return BitConverter.ToDouble(d, 8 * i);
                case "FL": case "OF": return BitConverter.ToSingle(d, 4 * i);
                case "SL": return BitConverter.ToInt32(d, 4 * i);
                case "SS": return BitConverter.ToInt16(d, 2 * i);
                case "SV": return BitConverter.ToInt64(d, 8 * i);
                case "UL": case "OL": return BitConverter.ToUInt32(d, 4 * i);
                case "US": case "OW": return BitConverter.ToUInt16(d, 2 * i);
                case "UV": case "OV": return BitConverter.ToUInt64(d, 8 * i);
                default: return d[i];
            }
        }

        /// <summary>
        /// Value <paramref name="item"/> as T. Index -1 means the whole value for string T, all
        /// values for array T, else the first value.
        /// </summary>
        public T Get<T>(int item = -1) => (T)Get(typeof(T), item);

        internal object Get(Type t, int item)
        {
            if (t == typeof(string) && item == -1)
                return AsText ? Text ?? UnknownText() : string.Join("\\", Enumerable.Range(0, Count).Select(i => Convert(ValueAt(i), t)));
            if (t.IsArray && t != typeof(object))
            {
                Type et = t.GetElementType();
                if (et == typeof(byte) && !vr.IsString)
                    return Data;
                var arr = Array.CreateInstance(et, Count);
                for (int i = 0; i < arr.Length; i++)
                    arr.SetValue(Convert(ValueAt(i), et), i);
                return arr;
            }
            if (item == -1)
                item = 0;
            if (item < 0 || item >= Count)
                throw new DicomDataException(string.Format("Index out of range: {0} of {1} values in {2}", item, Count, Tag));
            return Convert(ValueAt(item), t);
        }

        private object Convert(object v, Type t)
        {
            if (t.IsInstanceOfType(v))
                return v;
            if (v is string s)
            {
                if (t == typeof(DicomUID)) return DicomUID.Parse(s);
                if (t == typeof(DateTime)) return ParseDateTime(s, vr);
                if (t == typeof(DicomTag)) return DicomTag.Parse(s);
                if (t.IsEnum) return Enum.Parse(t, s, true);
                if (t == typeof(decimal)) return decimal.Parse(s, NumberStyles.Float, Inv);
                return System.Convert.ChangeType(double.Parse(s, NumberStyles.Float, Inv), t, Inv);
            }
            if (t == typeof(string))
                return v is IFormattable f ? f.ToString(null, Inv) : v.ToString();
            if (t.IsEnum)
                return Enum.ToObject(t, v);
            return System.Convert.ChangeType(v, t, Inv);
        }

        private static readonly string[] dateFormats = { "yyyyMMdd", "yyyy.MM.dd", "yyyyMM", "yyyy" };
        private static readonly string[] timeFormats = { "HHmmss.FFFFFF", "HHmmss", "HHmm", "HH", "HH:mm:ss.FFFFFF", "HH:mm:ss", "HH:mm" };

        /// <summary>DA, TM and DT values; a TM value gets the date 0001-01-01.</summary>
        internal static DateTime ParseDateTime(string s, DicomVR vr)
        {
            s = s.Trim();
            if (vr == DicomVR.TM)
                return DateTime.ParseExact(s, timeFormats, Inv, DateTimeStyles.None);
            if (vr == DicomVR.DT)
            {
                int z = s.IndexOfAny(new[] { '+', '-' }, Math.Min(s.Length, 4));
                string local = z > 0 ? s.Substring(0, z) : s;
                string date = local.Substring(0, Math.Min(8, local.Length));
                DateTime d = DateTime.ParseExact(date, dateFormats, Inv, DateTimeStyles.None);
                return local.Length > 8 ? d + DateTime.ParseExact(local.Substring(8), timeFormats, Inv, DateTimeStyles.None).TimeOfDay : d;
            }
            return DateTime.ParseExact(s, dateFormats, Inv, DateTimeStyles.None);
        }

        /// <summary>An element of VR <paramref name="vr"/> holding <paramref name="values"/>, converted as fo-dicom's Add does.</summary>
        internal static DicomElement Create(DicomTag tag, DicomVR vr, object[] values)
        {
            if (vr.IsString)
                return new DicomElement(tag, vr, string.Join("\\", values.Select(v => ToDicomString(v, vr))));
            if (values.All(v => v is string))
            {
                string[] strings = values.SelectMany(v => ((string)v).Split('\\')).Where(v => v.Trim().Length > 0).ToArray();
                if (vr == DicomVR.UN || vr == DicomVR.OB)
                    return new DicomElement(tag, vr, Encoding.ASCII.GetBytes(string.Join("\\", strings)));
                values = strings.Select(v => vr == DicomVR.AT ? (object)DicomTag.Parse(v) : double.Parse(v, NumberStyles.Float, Inv)).ToArray();
            }
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            foreach (object v in values)
            {
                switch (vr.Code)
                {
                    case "AT": var t = (DicomTag)v; w.Write(t.Group); w.Write(t.Element); break;
                    case "FD": case "OD": w.Write(System.Convert.ToDouble(v, Inv)); break;
                    case "FL": case "OF": w.Write(System.Convert.ToSingle(v, Inv)); break;
                    case "SL": w.Write(System.Convert.ToInt32(v, Inv)); break;
                    case "SS": w.Write(System.Convert.ToInt16(v, Inv)); break;
                    case "SV": w.Write(System.Convert.ToInt64(v, Inv)); break;
                    case "UL": case "OL": w.Write(System.Convert.ToUInt32(v, Inv)); break;
                    case "US": case "OW": w.Write(System.Convert.ToUInt16(v, Inv)); break;
                    case "UV": case "OV": w.Write(System.Convert.ToUInt64(v, Inv)); break;
                    default: w.Write(System.Convert.ToByte(v, Inv)); break;
                }
            }
            return new DicomElement(tag, vr, ms.ToArray());
        }

        private static string ToDicomString(object v, DicomVR vr)
        {
            switch (v)
            {
                case string s: return s;
                case DicomUID u: return u.UID;
                case DateTime d:
                    return d.ToString(vr == DicomVR.TM ? "HHmmss.ffffff" : vr == DicomVR.DT ? "yyyyMMddHHmmss.ffffff" : "yyyyMMdd", Inv);
                case double _:
                case float _:
                case decimal _:
                    string r = ((IFormattable)v).ToString("R", Inv);
                    for (int p = 15; vr == DicomVR.DS && r.Length > 16 && p > 0; p--)
                        r = ((IFormattable)v).ToString("G" + p, Inv);
                    return r;
                case IFormattable f: return f.ToString(null, Inv);
                default: return v?.ToString() ?? "";
            }
        }
    }

    public class DicomDateTime : DicomElement
    {
        public DicomDateTime(DicomTag tag, params string[] values) : base(tag, DicomVR.DT, string.Join("\\", values)) { }
    }

    public class DicomTime : DicomElement
    {
        public DicomTime(DicomTag tag, params string[] values) : base(tag, DicomVR.TM, string.Join("\\", values)) { }
    }

    public class DicomSequence : DicomItem
    {
        public DicomSequence(DicomTag tag, params DicomDataset[] items) : base(tag)
        {
            Items = new List<DicomDataset>(items);
        }

        public override DicomVR ValueRepresentation => DicomVR.SQ;
        public IList<DicomDataset> Items { get; }
    }

    /// <summary>Encapsulated (compressed) pixel data: the basic offset table and the fragments.</summary>
    public class DicomFragmentSequence : DicomItem
    {
        private readonly DicomVR vr;

        internal DicomFragmentSequence(DicomTag tag, DicomVR vr) : base(tag) { this.vr = vr; }

        public override DicomVR ValueRepresentation => vr;
        public IList<uint> OffsetTable { get; } = new List<uint>();
        public IList<IByteBuffer> Fragments { get; } = new List<IByteBuffer>();
    }

    /// <summary>Specific Character Set values to .NET encodings.</summary>
    internal static class DicomEncoding
    {
        internal static readonly Encoding Default = Encoding.GetEncoding(28591);

        internal static Encoding Get(string specificCharacterSet)
        {
            string cs = (specificCharacterSet ?? "").Split('\\').Select(s => s.Trim()).FirstOrDefault(s => s.Length > 0) ?? "";
            int page;
            switch (cs.Replace("ISO 2022 ", "ISO_"))
            {
                case "ISO_IR 192": return Encoding.UTF8;
                case "ISO_IR 101": page = 28592; break;
                case "ISO_IR 109": page = 28593; break;
                case "ISO_IR 110": page = 28594; break;
                case "ISO_IR 144": page = 28595; break;
                case "ISO_IR 127": page = 28596; break;
                case "ISO_IR 126": page = 28597; break;
                case "ISO_IR 138": page = 28598; break;
                case "ISO_IR 148": page = 28599; break;
                case "ISO_IR 203": page = 28605; break;
                case "ISO_IR 13": page = 932; break;
                case "ISO_IR 166": page = 874; break;
                case "ISO_IR 149": page = 949; break;
                case "GB18030": page = 54936; break;
                case "GBK": page = 936; break;
                default: return Default;
            }
            try { return Encoding.GetEncoding(page); }
            catch (Exception) { return Default; }
        }
    }
}
