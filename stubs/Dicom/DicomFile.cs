// Stand-in for fo-dicom 4's DicomFile and its Part 10 reader and writer: preamble, file meta information, implicit/explicit VR little/big endian and deflated datasets, sequences and encapsulated pixel data.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Dicom.IO;
using Dicom.IO.Buffer;
using Dicom.IO.Writer;

namespace Dicom
{
    public enum FileReadOption
    {
        Default
    }

    public class DicomFile
    {
        public DicomFile() : this(new DicomDataset()) { }

        public DicomFile(DicomDataset dataset)
        {
            Dataset = dataset;
            FileMetaInfo = new DicomFileMetaInformation();
        }

        public DicomFileMetaInformation FileMetaInfo { get; }
        public DicomDataset Dataset { get; }

        public static DicomFile Open(string fileName, FileReadOption readOption = FileReadOption.Default)
            => Open(File.ReadAllBytes(fileName), fileName);

        public static DicomFile Open(Stream stream, FileReadOption readOption = FileReadOption.Default)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Open(ms.ToArray(), "stream");
        }

        private static DicomFile Open(byte[] bytes, string source)
        {
            try
            {
                return new DicomReader(bytes).ReadFile();
            }
            catch (Exception e) when (!(e is DicomDataException))
            {
                throw new DicomDataException("Not a valid DICOM file (" + source + "): " + e.Message);
            }
        }

        public void Save(string fileName)
        {
            using (var fs = File.Create(fileName))
                Save(fs);
        }

        /// <summary>Writes preamble, "DICM", the file meta information and the dataset in the meta's transfer syntax.</summary>
        public void Save(Stream stream)
        {
            DicomTransferSyntax syntax = FileMetaInfo.TransferSyntax ?? Dataset.Syntax;
            var meta = new DicomDataset();
            FileMetaInfo.CopyTo(meta);
            meta.AddOrUpdate(DicomTag.FileMetaInformationVersion, new byte[] { 0, 1 });
            if (!meta.Contains(DicomTag.MediaStorageSOPClassUID) && Dataset.Contains(DicomTag.SOPClassUID))
                meta.AddOrUpdate(DicomTag.MediaStorageSOPClassUID, Dataset.GetString(DicomTag.SOPClassUID));
            if (!meta.Contains(DicomTag.MediaStorageSOPInstanceUID) && Dataset.Contains(DicomTag.SOPInstanceUID))
                meta.AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, Dataset.GetString(DicomTag.SOPInstanceUID));
            meta.AddOrUpdate(DicomTag.TransferSyntaxUID, syntax.UID);
            if (!meta.Contains(DicomTag.ImplementationClassUID))
                meta.AddOrUpdate(DicomTag.ImplementationClassUID, DicomWriter.ImplementationClassUID);
            if (!meta.Contains(DicomTag.ImplementationVersionName))
                meta.AddOrUpdate(DicomTag.ImplementationVersionName, "DICOM_STANDIN_1");
            meta.Remove(DicomTag.FileMetaInformationGroupLength);

            var metaBytes = new MemoryStream();
            new DicomWriter(metaBytes, DicomTransferSyntax.ExplicitVRLittleEndian).WriteDataset(meta, DicomEncoding.Default, true);
            var w = new BinaryWriter(stream);
            w.Write(new byte[128]);
            w.Write(Encoding.ASCII.GetBytes("DICM"));
            new DicomWriter(stream, DicomTransferSyntax.ExplicitVRLittleEndian)
                .WriteItem(DicomElement.Create(DicomTag.FileMetaInformationGroupLength, DicomVR.UL, new object[] { (uint)metaBytes.Length }), DicomEncoding.Default);
            metaBytes.WriteTo(stream);
            if (syntax.IsDeflate)
            {
                using (var deflate = new DeflateStream(stream, CompressionMode.Compress, true))
                    new DicomWriter(deflate, syntax).WriteDataset(Dataset, DicomEncoding.Default);
            }
            else
                new DicomWriter(stream, syntax).WriteDataset(Dataset, DicomEncoding.Default);
            stream.Flush();
        }
    }
}

namespace Dicom.IO
{
    /// <summary>Parses a whole file held in memory.</summary>
    internal class DicomReader
    {
        private const uint Undefined = 0xFFFFFFFF;
        private byte[] b;
        private int pos;
        private bool explicitVR = true, bigEndian;

        internal DicomReader(byte[] bytes) { b = bytes; }

        internal DicomFile ReadFile()
        {
            var file = new DicomFile();
            if (b.Length >= 132 && Encoding.ASCII.GetString(b, 128, 4) == "DICM")
                pos = 132;
            else if (b.Length < 8 || (BitConverter.ToUInt16(b, 0) > 0x0008 && BitConverter.ToUInt16(b, 0) != 0x7FE0))
                throw new DicomDataException("Not a DICOM file: no preamble and no dataset at its start");
            // The file meta information is explicit VR little endian, whatever follows it.
            explicitVR = LooksExplicit();
            while (pos + 6 <= b.Length && BitConverter.ToUInt16(b, pos) == 0x0002)
                ReadItem(file.FileMetaInfo, DicomEncoding.Default);
            DicomTransferSyntax syntax = file.FileMetaInfo.TransferSyntax;
            if (syntax == null)
                syntax = LooksExplicit() ? DicomTransferSyntax.ExplicitVRLittleEndian : DicomTransferSyntax.ImplicitVRLittleEndian;
            if (syntax.IsDeflate)
            {
                var inflated = new MemoryStream();
                using (var deflate = new DeflateStream(new MemoryStream(b, pos, b.Length - pos), CompressionMode.Decompress))
                    deflate.CopyTo(inflated);
                b = inflated.ToArray();
                pos = 0;
            }
            explicitVR = syntax.IsExplicitVR;
            bigEndian = syntax.IsBigEndian;
            file.Dataset.Syntax = syntax;
            ReadDataset(file.Dataset, b.Length, DicomEncoding.Default);
            return file;
        }

        private bool LooksExplicit() => pos + 6 <= b.Length && DicomVR.TryParse(Encoding.ASCII.GetString(b, pos + 4, 2), out _);

        private ushort U16()
        {
            ushort v = bigEndian ? (ushort)(b[pos] << 8 | b[pos + 1]) : BitConverter.ToUInt16(b, pos);
            pos += 2;
            return v;
        }

        private uint U32()
        {
            uint v = bigEndian ? (uint)(b[pos] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3]) : BitConverter.ToUInt32(b, pos);
            pos += 4;
            return v;
        }

        /// <summary>Reads items up to <paramref name="end"/>, or up to an item delimiter.</summary>
        private void ReadDataset(DicomDataset ds, int end, Encoding enc)
        {
            while (pos + 8 <= end)
            {
                enc = ReadItem(ds, enc);
                if (enc == null)
                    return;
            }
        }

        /// <summary>Reads one item into <paramref name="ds"/>; returns the character set in force after it, or null at an item delimiter.</summary>
        private Encoding ReadItem(DicomDataset ds, Encoding enc)
        {
            ushort group = U16(), element = U16();
            if (group == 0xFFFE)
            {
                U32();
                return null;
            }
            DicomVR vr;
            uint length;
            if (explicitVR && DicomVR.TryParse(Encoding.ASCII.GetString(b, pos, 2), out vr))
            {
                pos += 2;
                if (vr.Is16BitLength)
                    length = U16();
                else
                {
                    pos += 2;
                    length = U32();
                }
            }
            else
            {
                DicomVR[] vrs = new DicomTag(group, element).DictionaryEntry.ValueRepresentations;
                vr = vrs.Contains(DicomVR.OW) ? DicomVR.OW : vrs[0];
                length = U32();
            }
            DicomTag tag = MakeTag(ds, group, element);
            if (vr == DicomVR.SQ || (length == Undefined && tag != DicomTag.PixelData) || (vr == DicomVR.UN && IsItemAt(pos, length)))
            {
                bool wasExplicit = explicitVR, wasBig = bigEndian;
                if (vr == DicomVR.UN)
                    explicitVR = bigEndian = false;
                ds.AddOrUpdate(ReadSequence(tag, length, enc));
                explicitVR = wasExplicit;
                bigEndian = wasBig;
            }
            else if (length == Undefined)
                ds.AddOrUpdate(ReadFragments(tag, vr));
            else
            {
                if (pos + length > b.Length)
                    throw new DicomDataException("Element " + tag + " runs past the end of the data");
                var data = new byte[length];
                System.Buffer.BlockCopy(b, pos, data, 0, (int)length);
                pos += (int)length;
                DicomElement el;
                if (vr.IsString)
                {
                    el = new DicomElement(tag, vr, enc.GetString(data)) { Encoding = enc };
                    if (tag == DicomTag.SpecificCharacterSet)
                        enc = DicomEncoding.Get(el.Text);
                }
                else
                {
                    if (bigEndian)
                        Swap(data, vr);
                    el = new DicomElement(tag, vr, data);
                }
                ds.AddOrUpdate(el);
            }
            return enc;
        }

        // A private data element (gggg,xxyy) gets the creator named by (gggg,00xx) when there is one.
        private static DicomTag MakeTag(DicomDataset ds, ushort group, ushort element)
        {
            if ((group & 1) == 1 && element >= 0x1000 && ds.GetItem(new DicomTag(group, (ushort)(element >> 8))) is DicomElement creator)
                return new DicomTag(group, element, creator.Get<string>());
            return new DicomTag(group, element);
        }

        private bool IsItemAt(int at, uint length)
            => length == Undefined || (length >= 8 && at + 4 <= b.Length && BitConverter.ToUInt16(b, at) == 0xFFFE && BitConverter.ToUInt16(b, at + 2) == 0xE000);

        /// <summary>Reverses the byte order of each value (of each half of an AT value).</summary>
        internal static void Swap(byte[] data, DicomVR vr)
        {
            int unit = vr == DicomVR.AT ? 2 : vr.UnitSize;
            if (unit > 1)
                for (int i = 0; i + unit <= data.Length; i += unit)
                    Array.Reverse(data, i, unit);
        }

        private DicomSequence ReadSequence(DicomTag tag, uint length, Encoding enc)
        {
            var sq = new DicomSequence(tag);
            int end = length == Undefined ? b.Length : pos + (int)length;
            while (pos + 8 <= end)
            {
                ushort group = U16(), element = U16();
                uint itemLength = U32();
                if (group == 0xFFFE && element == 0xE0DD)
                    break;
                if (group != 0xFFFE || element != 0xE000)
                    throw new DicomDataException("Expected a sequence item in " + tag + " at byte " + (pos - 8));
                var item = new DicomDataset { Syntax = DicomTransferSyntax.ExplicitVRLittleEndian };
                ReadDataset(item, itemLength == Undefined ? b.Length : pos + (int)itemLength, enc);
                sq.Items.Add(item);
            }
            return sq;
        }

        private DicomFragmentSequence ReadFragments(DicomTag tag, DicomVR vr)
        {
            var fs = new DicomFragmentSequence(tag, vr);
            bool first = true;
            while (pos + 8 <= b.Length)
            {
                ushort group = U16(), element = U16();
                int length = (int)U32();
                if (group == 0xFFFE && element == 0xE0DD)
                    break;
                var data = new byte[length];
                System.Buffer.BlockCopy(b, pos, data, 0, length);
                pos += length;
                if (first)
                    for (int i = 0; i + 4 <= length; i += 4)
                        fs.OffsetTable.Add(BitConverter.ToUInt32(data, i));
                else
                    fs.Fragments.Add(new MemoryByteBuffer(data));
                first = false;
            }
            return fs;
        }
    }
}

namespace Dicom.IO.Writer
{
    /// <summary>Writes datasets in one transfer syntax; sequences and items get undefined lengths.</summary>
    internal class DicomWriter
    {
        internal static readonly string ImplementationClassUID = "2.25.278591686279448684618480916581344886527";
        private readonly BinaryWriter w;
        private readonly DicomTransferSyntax syntax;

        internal DicomWriter(Stream stream, DicomTransferSyntax syntax)
        {
            w = new BinaryWriter(stream);
            this.syntax = syntax;
        }

        /// <summary>Writes the items but group lengths, and group 0002 only when <paramref name="meta"/> is set.</summary>
        internal void WriteDataset(DicomDataset ds, Encoding enc, bool meta = false)
        {
            if (ds.GetItem(DicomTag.SpecificCharacterSet) is DicomElement cs)
                enc = DicomEncoding.Get(cs.Text);
            foreach (DicomItem item in ds)
                if (item.Tag.Element != 0 && (item.Tag.Group != 0x0002) != meta)
                    WriteItem(item, enc);
            w.Flush();
        }

        internal void WriteItem(DicomItem item, Encoding enc)
        {
            if (item is DicomElement el)
            {
                byte[] data;
                if (el.ValueRepresentation.IsString)
                    data = enc.GetBytes(el.Get<string>() ?? "");
                else
                {
                    data = el.Data;
                    if (syntax.IsBigEndian && el.ValueRepresentation.UnitSize > 1)
                    {
                        data = (byte[])data.Clone();
                        DicomReader.Swap(data, el.ValueRepresentation);
                    }
                }
                int padded = (data.Length + 1) & ~1;
                Header(el.Tag, el.ValueRepresentation, (uint)padded);
                w.Write(data);
                if (padded > data.Length)
                    w.Write(el.ValueRepresentation.Padding);
            }
            else if (item is DicomSequence sq)
            {
                Header(sq.Tag, DicomVR.SQ, 0xFFFFFFFF);
                foreach (DicomDataset ds in sq.Items)
                {
                    Tag(0xFFFE, 0xE000, 0xFFFFFFFF);
                    WriteDataset(ds, enc);
                    Tag(0xFFFE, 0xE00D, 0);
                }
                Tag(0xFFFE, 0xE0DD, 0);
            }
            else if (item is DicomFragmentSequence fs)
            {
                Header(fs.Tag, fs.ValueRepresentation, 0xFFFFFFFF);
                Tag(0xFFFE, 0xE000, (uint)(fs.OffsetTable.Count * 4));
                foreach (uint offset in fs.OffsetTable)
                    U32(offset);
                foreach (IByteBuffer fragment in fs.Fragments)
                {
                    Tag(0xFFFE, 0xE000, (fragment.Size + 1) & ~1u);
                    w.Write(fragment.Data);
                    if ((fragment.Size & 1) == 1)
                        w.Write((byte)0);
                }
                Tag(0xFFFE, 0xE0DD, 0);
            }
        }

        private void Header(DicomTag tag, DicomVR vr, uint length)
        {
            U16(tag.Group);
            U16(tag.Element);
            if (!syntax.IsExplicitVR)
            {
                U32(length);
                return;
            }
            // A value too long for a 16-bit length is written as UN.
            if (vr.Is16BitLength && length > 0xFFFF)
                vr = DicomVR.UN;
            w.Write(Encoding.ASCII.GetBytes(vr.Code));
            if (vr.Is16BitLength)
                U16((ushort)length);
            else
            {
                U16(0);
                U32(length);
            }
        }

        // Item tags and their lengths follow the dataset's byte order.
        private void Tag(ushort group, ushort element, uint length)
        {
            U16(group);
            U16(element);
            U32(length);
        }

        private void U16(ushort v)
        {
            if (syntax.IsBigEndian)
                w.Write(new[] { (byte)(v >> 8), (byte)v });
            else
                w.Write(v);
        }

        private void U32(uint v)
        {
            if (syntax.IsBigEndian)
                w.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
            else
                w.Write(v);
        }
    }
}
