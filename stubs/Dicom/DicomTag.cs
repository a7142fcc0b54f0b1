// Stand-in for fo-dicom 4's DicomTag, DicomDictionary and DicomDictionaryEntry: tags, their text form and the tag dictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Dicom
{
    public partial class DicomTag : IComparable<DicomTag>, IEquatable<DicomTag>
    {
        public static readonly DicomTag Unknown = new DicomTag(0xFFFF, 0xFFFF);

        public DicomTag(ushort group, ushort element) : this(group, element, null) { }

        internal DicomTag(ushort group, ushort element, string privateCreator)
        {
            Group = group;
            Element = element;
            PrivateCreator = privateCreator;
        }

        public ushort Group { get; }
        public ushort Element { get; }
        /// <summary>The creator of a private data element read from a file; null otherwise.</summary>
        public string PrivateCreator { get; }
        public bool IsPrivate => (Group & 1) == 1;
        public DicomDictionaryEntry DictionaryEntry => DicomDictionary.Default[this];

        // Generated constants register their VRs here (see DicomTag.Generated.cs).
        private static DicomTag E(uint tag, string vrs)
        {
            DicomDictionary.VRCodes[tag] = vrs;
            return new DicomTag((ushort)(tag >> 16), (ushort)tag);
        }

        /// <summary>Parses "gggg,eeee", "(gggg,eeee)" or "ggggeeee" (hex, any case).</summary>
        public static DicomTag Parse(string s)
        {
            string t = (s ?? "").Trim().TrimStart('(').TrimEnd(')').Replace(" ", "");
            string[] p = t.Length == 8 && t.IndexOf(',') < 0 ? new[] { t.Substring(0, 4), t.Substring(4) } : t.Split(',');
            if (p.Length == 2 && ushort.TryParse(p[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort g)
                && ushort.TryParse(p[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort e))
                return new DicomTag(g, e);
            throw new DicomDataException("Error parsing DICOM tag ['" + s + "']");
        }

        public override string ToString() => string.Format("({0:x4},{1:x4})", Group, Element);
        public bool Equals(DicomTag other) => !(other is null) && Group == other.Group && Element == other.Element;
        public override bool Equals(object obj) => Equals(obj as DicomTag);
        public override int GetHashCode() => (Group << 16) | Element;
        public int CompareTo(DicomTag other) => ((uint)GetHashCode()).CompareTo((uint)other.GetHashCode());
        public static bool operator ==(DicomTag a, DicomTag b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(DicomTag a, DicomTag b) => !(a == b);
    }

    public class DicomDictionaryEntry
    {
        internal DicomDictionaryEntry(DicomTag tag, string keyword, params DicomVR[] vrs)
        {
            Tag = tag;
            Keyword = keyword;
            Name = Regex.Replace(keyword, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            ValueRepresentations = vrs;
        }

        public DicomTag Tag { get; }
        public string Keyword { get; }
        public string Name { get; }
        public DicomVR[] ValueRepresentations { get; }
    }

    /// <summary>The tags the program names (generated from dcmtk's dictionary); others are "Unknown" and read as UN.</summary>
    public class DicomDictionary : IEnumerable<DicomDictionaryEntry>
    {
        internal static readonly Dictionary<uint, string> VRCodes = new Dictionary<uint, string>();
        public static readonly DicomDictionaryEntry UnknownTag = new DicomDictionaryEntry(new DicomTag(0xFFFF, 0xFFFF), "Unknown", DicomVR.UN);
        private static DicomDictionary _default;
        private readonly Dictionary<DicomTag, DicomDictionaryEntry> entries = new Dictionary<DicomTag, DicomDictionaryEntry>();

        public static DicomDictionary Default
        {
            get
            {
                if (_default == null)
                {
                    var d = new DicomDictionary();
                    foreach (FieldInfo f in typeof(DicomTag).GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        var tag = (DicomTag)f.GetValue(null);
                        if (VRCodes.TryGetValue((uint)tag.GetHashCode(), out string codes))
                            d.entries[tag] = new DicomDictionaryEntry(tag, f.Name, codes.Split(',').Select(DicomVR.Parse).ToArray());
                    }
                    _default = d;
                }
                return _default;
            }
        }

        public DicomDictionaryEntry this[DicomTag tag]
        {
            get
            {
                if (entries.TryGetValue(tag, out var entry))
                    return entry;
                if (tag.Element == 0)
                    return new DicomDictionaryEntry(tag, "GroupLength", DicomVR.UL);
                if (tag.IsPrivate && tag.Element >= 0x10 && tag.Element <= 0xFF)
                    return new DicomDictionaryEntry(tag, "PrivateCreator", DicomVR.LO);
                // Repeating groups (curves 50xx, overlays 60xx) are listed under their first group.
                if ((tag.Group & 0xFF01) == 0x5000 || (tag.Group & 0xFF01) == 0x6000)
                    if (entries.TryGetValue(new DicomTag((ushort)(tag.Group & 0xFF00), tag.Element), out entry))
                        return entry;
                return UnknownTag;
            }
        }

        public IEnumerator<DicomDictionaryEntry> GetEnumerator() => entries.Values.OrderBy(e => e.Tag).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DicomDataException : Exception
    {
        public DicomDataException(string message) : base(message) { }
    }
}
