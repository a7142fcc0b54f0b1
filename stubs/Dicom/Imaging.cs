// Stand-in for fo-dicom 4's imaging: DicomPixelData, DicomImage, PhotometricInterpretation, the PixelDataFactory with its grayscale pixel classes, and the transcoder (compressed pixel data is decoded by Debian's GDCM C# binding).
using System;
using System.IO;
using System.Linq;
using Dicom.Imaging.Render;
using Dicom.IO.Buffer;

namespace Dicom.Imaging
{
    public enum PixelRepresentation : ushort
    {
        Unsigned = 0,
        Signed = 1
    }

    public class PhotometricInterpretation
    {
        private PhotometricInterpretation(string value, string description, bool isColor)
        {
            Value = value;
            Description = description;
            IsColor = isColor;
        }

        public string Value { get; }
        public string Description { get; }
        public bool IsColor { get; }

        public static readonly PhotometricInterpretation Monochrome1 = new PhotometricInterpretation("MONOCHROME1", "Monochrome 1", false);
        public static readonly PhotometricInterpretation Monochrome2 = new PhotometricInterpretation("MONOCHROME2", "Monochrome 2", false);
        public static readonly PhotometricInterpretation PaletteColor = new PhotometricInterpretation("PALETTE COLOR", "Palette Color", false);
        public static readonly PhotometricInterpretation Rgb = new PhotometricInterpretation("RGB", "RGB", true);

        public static PhotometricInterpretation Parse(string value)
        {
            value = (value ?? "").Trim();
            foreach (var pi in new[] { Monochrome1, Monochrome2, PaletteColor, Rgb })
                if (pi.Value == value)
                    return pi;
            // YBR_FULL, YBR_FULL_422, YBR_ICT... and anything else unknown are colour.
            return new PhotometricInterpretation(value, value.Replace('_', ' '), true);
        }

        public override string ToString() => Description;
    }

    /// <summary>The pixel data of a dataset: its frames, native or encapsulated.</summary>
    public class DicomPixelData
    {
        private DicomPixelData(DicomDataset dataset) { Dataset = dataset; }

        public DicomDataset Dataset { get; }
        public DicomTransferSyntax Syntax => Dataset.Syntax;
        public ushort Width => Dataset.GetSingleValueOrDefault<ushort>(DicomTag.Columns, 0);
        public ushort Height => Dataset.GetSingleValueOrDefault<ushort>(DicomTag.Rows, 0);
        public ushort BitsAllocated => Dataset.GetSingleValueOrDefault<ushort>(DicomTag.BitsAllocated, 8);
        public ushort BitsStored => Dataset.GetSingleValueOrDefault(DicomTag.BitsStored, BitsAllocated);
        public ushort HighBit => Dataset.GetSingleValueOrDefault(DicomTag.HighBit, (ushort)(BitsStored - 1));
        public ushort SamplesPerPixel => Dataset.GetSingleValueOrDefault<ushort>(DicomTag.SamplesPerPixel, 1);
        public PixelRepresentation PixelRepresentation => (PixelRepresentation)Dataset.GetSingleValueOrDefault<ushort>(DicomTag.PixelRepresentation, 0);
        public PhotometricInterpretation PhotometricInterpretation => PhotometricInterpretation.Parse(Dataset.GetSingleValueOrDefault(DicomTag.PhotometricInterpretation, "MONOCHROME2"));
        public int BytesAllocated => (BitsAllocated - 1) / 8 + 1;
        public int NumberOfFrames => Dataset.GetSingleValueOrDefault(DicomTag.NumberOfFrames, 1);

        /// <summary>The size of one native frame in bits.</summary>
        private long FrameBits => (long)Width * Height * SamplesPerPixel * BitsAllocated;
        public int UncompressedFrameSize => (int)((FrameBits + 7) / 8);

        /// <summary>The pixel data of <paramref name="dataset"/>; with <paramref name="newPixelData"/> an empty one replaces it (BitsAllocated and the other image tags must be set first).</summary>
        public static DicomPixelData Create(DicomDataset dataset, bool newPixelData = false)
        {
            var pd = new DicomPixelData(dataset);
            if (newPixelData)
            {
                if (dataset.Syntax.IsEncapsulated)
                    throw new NotSupportedException("New pixel data is written uncompressed only");
                dataset.AddOrUpdate(new DicomElement(DicomTag.PixelData, pd.BitsAllocated > 8 ? DicomVR.OW : DicomVR.OB, new byte[0]));
                dataset.AddOrUpdate(DicomTag.NumberOfFrames, 0);
            }
            else if (!dataset.Contains(DicomTag.PixelData))
                throw new DicomDataException("Dataset has no pixel data");
            return pd;
        }

        public void AddFrame(IByteBuffer data)
        {
            if (!(Dataset.GetItem(DicomTag.PixelData) is DicomElement el))
                throw new NotSupportedException("Frames are added to native pixel data only");
            int frames = NumberOfFrames;
            el.Append(data.Data);
            Dataset.AddOrUpdate(DicomTag.NumberOfFrames, frames + 1);
        }

        /// <summary>Frame <paramref name="frame"/>: native bytes, or for encapsulated data the compressed bytes.</summary>
        public IByteBuffer GetFrame(int frame)
        {
            if (frame < 0 || frame >= NumberOfFrames)
                throw new IndexOutOfRangeException("Frame " + frame + " of " + NumberOfFrames);
            DicomItem item = Dataset.GetItem(DicomTag.PixelData);
            if (item is DicomFragmentSequence fs)
                return new MemoryByteBuffer(FrameFragments(fs, frame).SelectMany(f => f.Data).ToArray());
            byte[] all = ((DicomElement)item).Data;
            int size = UncompressedFrameSize;
            var result = new byte[size];
            if (FrameBits % 8 == 0)
                Buffer.BlockCopy(all, frame * size, result, 0, Math.Min(size, all.Length - frame * size));
            else
            {
                // Single-bit frames that do not end on a byte boundary.
                long start = frame * FrameBits;
                for (long i = 0; i < FrameBits; i++)
                    if ((all[(start + i) / 8] >> (int)((start + i) % 8) & 1) == 1)
                        result[i / 8] |= (byte)(1 << (int)(i % 8));
            }
            return new MemoryByteBuffer(result);
        }

        private IByteBuffer[] FrameFragments(DicomFragmentSequence fs, int frame)
        {
            if (NumberOfFrames == 1)
                return fs.Fragments.ToArray();
            if (fs.OffsetTable.Count == NumberOfFrames)
            {
                // Fragment start offsets count each fragment's 8-byte item header.
                uint start = fs.OffsetTable[frame], end = frame + 1 < NumberOfFrames ? fs.OffsetTable[frame + 1] : uint.MaxValue;
                uint at = 0;
                return fs.Fragments.Where(f => { uint here = at; at += f.Size + 8; return here >= start && here < end; }).ToArray();
            }
            if (fs.Fragments.Count == NumberOfFrames)
                return new[] { fs.Fragments[frame] };
            throw new DicomDataException("Cannot tell which fragments belong to frame " + frame);
        }
    }

    public class DicomImage
    {
        public DicomImage(DicomDataset dataset, int frame = 0)
        {
            PixelData = DicomPixelData.Create(dataset);
            if (frame < 0 || frame >= PixelData.NumberOfFrames)
                throw new ArgumentOutOfRangeException(nameof(frame));
        }

        public DicomPixelData PixelData { get; }
        public PhotometricInterpretation PhotometricInterpretation => PixelData.PhotometricInterpretation;
    }
}

namespace Dicom.Imaging.Render
{
    public interface IPixelData
    {
        int Width { get; }
        int Height { get; }
        int Components { get; }
    }

    public abstract class PixelDataBase<T> : IPixelData
    {
        internal PixelDataBase(int width, int height, T[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public int Width { get; }
        public int Height { get; }
        public virtual int Components => 1;
        public T[] Data { get; }
    }

    public class GrayscalePixelDataU8 : PixelDataBase<byte>
    {
        internal GrayscalePixelDataU8(int width, int height, byte[] data) : base(width, height, data) { }
    }

    /// <summary>One-bit pixels, unpacked to one byte (0 or 1) each.</summary>
    public class SingleBitPixelData : GrayscalePixelDataU8
    {
        internal SingleBitPixelData(int width, int height, byte[] packed)
            : base(width, height, Enumerable.Range(0, width * height).Select(i => (byte)(packed[i / 8] >> (i % 8) & 1)).ToArray()) { }
    }

    public class GrayscalePixelDataS16 : PixelDataBase<short>
    {
        internal GrayscalePixelDataS16(int width, int height, short[] data) : base(width, height, data) { }
    }

    public class GrayscalePixelDataU16 : PixelDataBase<ushort>
    {
        internal GrayscalePixelDataU16(int width, int height, ushort[] data) : base(width, height, data) { }
    }

    public class GrayscalePixelDataS32 : PixelDataBase<int>
    {
        internal GrayscalePixelDataS32(int width, int height, int[] data) : base(width, height, data) { }
    }

    public class GrayscalePixelDataU32 : PixelDataBase<uint>
    {
        internal GrayscalePixelDataU32(int width, int height, uint[] data) : base(width, height, data) { }
    }

    /// <summary>Colour pixels, three samples each.</summary>
    public class ColorPixelData24 : PixelDataBase<byte>
    {
        internal ColorPixelData24(int width, int height, byte[] data) : base(width, height, data) { }
        public override int Components => 3;
    }

    public static class PixelDataFactory
    {
        /// <summary>
        /// Frame <paramref name="frame"/> as typed pixels. Values are taken from bits
        /// HighBit-BitsStored+1..HighBit; signed ones are sign-extended.
        /// </summary>
        public static IPixelData Create(DicomPixelData pixelData, int frame)
        {
            if (pixelData.Syntax.IsEncapsulated)
                throw new NotSupportedException("Decode compressed pixel data first (DicomFile.Clone)");
            int w = pixelData.Width, h = pixelData.Height, n = w * h;
            byte[] bytes = pixelData.GetFrame(frame).Data;
            if (pixelData.PhotometricInterpretation.IsColor || pixelData.SamplesPerPixel != 1)
                return new ColorPixelData24(w, h, bytes);
            int bits = pixelData.BitsAllocated, stored = pixelData.BitsStored, low = pixelData.HighBit + 1 - stored;
            bool signed = pixelData.PixelRepresentation == PixelRepresentation.Signed;
            if (bits == 1)
                return new SingleBitPixelData(w, h, bytes);
            if (bits == 8)
                return new GrayscalePixelDataU8(w, h, bytes.Take(n).ToArray());
            long mask = (1L << stored) - 1, sign = 1L << (stored - 1);
            Func<long, long> value = raw => { long v = raw >> low & mask; return signed && (v & sign) != 0 ? v - (1L << stored) : v; };
            if (bits == 16)
            {
                var raw = new ushort[n];
                Buffer.BlockCopy(bytes, 0, raw, 0, Math.Min(bytes.Length, 2 * n));
                if (stored == 16 && low == 0)
                {
                    if (!signed)
                        return new GrayscalePixelDataU16(w, h, raw);
                    var s16 = new short[n];
                    Buffer.BlockCopy(raw, 0, s16, 0, 2 * n);
                    return new GrayscalePixelDataS16(w, h, s16);
                }
                if (signed)
                    return new GrayscalePixelDataS16(w, h, raw.Select(r => (short)value(r)).ToArray());
                return new GrayscalePixelDataU16(w, h, raw.Select(r => (ushort)value(r)).ToArray());
            }
            if (bits == 32)
            {
                var raw = new uint[n];
                Buffer.BlockCopy(bytes, 0, raw, 0, Math.Min(bytes.Length, 4 * n));
                if (signed)
                    return new GrayscalePixelDataS32(w, h, raw.Select(r => (int)value(r)).ToArray());
                return new GrayscalePixelDataU32(w, h, raw.Select(r => (uint)value(r)).ToArray());
            }
            throw new NotSupportedException("BitsAllocated " + bits + " is not supported");
        }
    }
}

namespace Dicom.Imaging.Codec
{
    public static class DicomTranscoderExtensions
    {
        /// <summary>
        /// The file in another uncompressed transfer syntax; compressed pixel data (JPEG, JPEG-LS,
        /// JPEG 2000, RLE) is decoded by GDCM.
        /// </summary>
        public static DicomFile Clone(this DicomFile file, DicomTransferSyntax syntax)
        {
            if (syntax.IsEncapsulated)
                throw new NotSupportedException("Encoding to " + syntax + " is not supported");
            var result = new DicomFile(file.Dataset.Clone());
            file.FileMetaInfo.CopyTo(result.FileMetaInfo);
            if (file.Dataset.GetItem(DicomTag.PixelData) is DicomFragmentSequence)
#if GDCM
                GdcmDecoder.Decode(file, result.Dataset);
#else
                throw new NotSupportedException("Decoding " + file.Dataset.Syntax + " needs GDCM (Debian package libgdcm-cil)");
#endif
            result.Dataset.Syntax = syntax;
            result.FileMetaInfo.TransferSyntax = syntax;
            return result;
        }
    }

#if GDCM
    /// <summary>Decodes encapsulated pixel data with Debian's GDCM C# binding (package libgdcm-cil).</summary>
    internal static class GdcmDecoder
    {
        internal static void Decode(DicomFile file, DicomDataset target)
        {
            string tmp = Path.GetTempFileName();
            try
            {
                file.Save(tmp);
                gdcm.Trace.WarningOff();
                gdcm.Trace.ErrorOff();
                using (var reader = new gdcm.ImageReader())
                {
                    reader.SetFileName(tmp);
                    if (!reader.Read())
                        throw new DicomDataException("GDCM could not read the compressed pixel data");
                    gdcm.Image image = reader.GetImage();
                    var buffer = new byte[image.GetBufferLength()];
                    if (!image.GetBuffer(buffer))
                        throw new DicomDataException("GDCM could not decode the pixel data (" + file.Dataset.Syntax + ")");
                    target.AddOrUpdate(new DicomElement(DicomTag.PixelData, target.GetSingleValueOrDefault<ushort>(DicomTag.BitsAllocated, 8) > 8 ? DicomVR.OW : DicomVR.OB, buffer));
                    target.AddOrUpdate(DicomTag.PhotometricInterpretation, image.GetPhotometricInterpretation().GetString().Trim());
                    if (target.Contains(DicomTag.PlanarConfiguration))
                        target.AddOrUpdate(DicomTag.PlanarConfiguration, (ushort)image.GetPlanarConfiguration());
                }
            }
            finally
            {
                File.Delete(tmp);
            }
        }
    }
#endif
}
