// Stand-in for WPF's imaging, clipboard and keyboard types (PresentationCore, absent from Mono): TIFF frames decoded by LibTiff.NET, GDI bitmaps as sources, a GIF89a encoder of its own, Windows Forms underneath.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;

namespace System.Windows
{
    public struct Int32Rect
    {
        public static Int32Rect Empty => new Int32Rect();
    }

    /// <summary>The Windows Forms clipboard under WPF's name.</summary>
    public static class Clipboard
    {
        public static void SetText(string text) => System.Windows.Forms.Clipboard.SetText(text);
    }
}

namespace System.Windows.Interop
{
    using System.Windows.Media.Imaging;

    public static class Imaging
    {
        /// <summary>A copy of the bitmap behind a GDI bitmap handle, as 32-bit BGRA pixels.</summary>
        public static BitmapSource CreateBitmapSourceFromHBitmap(IntPtr bitmap, IntPtr palette, Int32Rect sourceRect, BitmapSizeOptions sizeOptions)
        {
            using (var image = Image.FromHbitmap(bitmap))
            using (var argb = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(argb))
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                var data = argb.LockBits(new Rectangle(0, 0, argb.Width, argb.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var pixels = new byte[argb.Width * argb.Height * 4];
                for (int y = 0; y < argb.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * argb.Width * 4, argb.Width * 4);
                argb.UnlockBits(data);
                return new BitmapSource(argb.Width, argb.Height, 32, () => pixels);
            }
        }
    }
}

namespace System.Windows.Media
{
    public struct PixelFormat
    {
        public PixelFormat(int bitsPerPixel) => BitsPerPixel = bitsPerPixel;

        public int BitsPerPixel { get; }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { PreservePixelFormat }

    public enum BitmapCacheOption { OnLoad }

    public class BitmapSizeOptions
    {
        BitmapSizeOptions() { }
        public static BitmapSizeOptions FromEmptyOptions() => new BitmapSizeOptions();
    }

    public class BitmapSource
    {
        readonly Func<byte[]> samples;

        internal BitmapSource(int width, int height, int bitsPerPixel, Func<byte[]> samples)
        {
            PixelWidth = width;
            PixelHeight = height;
            Format = new PixelFormat(bitsPerPixel);
            this.samples = samples;
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }
        public PixelFormat Format { get; }

        internal byte[] Samples => samples();

        /// <summary>
        /// Copies the pixels, row after row without padding, into the array from element <paramref name="offset"/> on.
        /// The rows are packed, so the stride is not needed.
        /// </summary>
        public void CopyPixels(Array pixels, int stride, int offset)
        {
            byte[] b = Samples;
            int elementSize = Buffer.ByteLength(pixels) / Math.Max(1, pixels.Length);
            Buffer.BlockCopy(b, 0, pixels, offset * elementSize, Math.Min(b.Length, Buffer.ByteLength(pixels) - offset * elementSize));
        }
    }

    public class BitmapFrame : BitmapSource
    {
        internal BitmapFrame(int width, int height, int bitsPerPixel, Func<byte[]> samples) : base(width, height, bitsPerPixel, samples) { }

        public static BitmapFrame Create(BitmapSource source) => new BitmapFrame(source.PixelWidth, source.PixelHeight, source.Format.BitsPerPixel, () => source.Samples);
    }

    /// <summary>The pages (directories) of a TIFF file, each decoded when its pixels are copied.</summary>
    public class TiffBitmapDecoder
    {
        sealed class QuietErrors : TiffErrorHandler
        {
            public override void WarningHandler(Tiff tif, string method, string format, params object[] args) { }
            public override void WarningHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args) { }
        }

        static TiffBitmapDecoder() => Tiff.SetErrorHandler(new QuietErrors());

        public TiffBitmapDecoder(Uri bitmapUri, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption)
        {
            string path = bitmapUri.LocalPath;
            var frames = new List<BitmapFrame>();
            using (var tif = Open(path))
                for (short d = 0; d < tif.NumberOfDirectories(); d++)
                {
                    tif.SetDirectory(d);
                    short dir = d;
                    int bits = tif.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt() * tif.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                    frames.Add(new BitmapFrame(tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt(), bits, () => Read(path, dir)));
                }
            Frames = frames.AsReadOnly();
        }

        public ReadOnlyCollection<BitmapFrame> Frames { get; }

        static Tiff Open(string path) => Tiff.Open(path, "r") ?? throw new FileNotFoundException("Cannot open the TIFF file.", path);

        /// <summary>The samples of one directory, row after row, in the file's sample type.</summary>
        static byte[] Read(string path, short directory)
        {
            using (var tif = Open(path))
            {
                tif.SetDirectory(directory);
                int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                int row = tif.ScanlineSize();
                var result = new byte[row * height];
                if (!tif.IsTiled())
                {
                    for (int y = 0; y < height; y++)
                        tif.ReadScanline(result, y * row, y, 0);
                    return result;
                }
                int tw = tif.GetField(TiffTag.TILEWIDTH)[0].ToInt(), th = tif.GetField(TiffTag.TILELENGTH)[0].ToInt();
                int pixelBytes = row / width;
                var tile = new byte[tif.TileSize()];
                for (int ty = 0; ty < height; ty += th)
                    for (int tx = 0; tx < width; tx += tw)
                    {
                        tif.ReadTile(tile, 0, tx, ty, 0, 0);
                        int w = Math.Min(tw, width - tx) * pixelBytes;
                        for (int y = 0; y < Math.Min(th, height - ty); y++)
                            Buffer.BlockCopy(tile, y * tw * pixelBytes, result, (ty + y) * row + tx * pixelBytes, w);
                    }
                return result;
            }
        }
    }

    /// <summary>Writes the frames as a GIF89a: no global colour table, and per frame a graphic control extension and a local 256-entry colour table.</summary>
    public class GifBitmapEncoder
    {
        public IList<BitmapFrame> Frames { get; } = new List<BitmapFrame>();

        public void Save(Stream stream)
        {
            if (Frames.Count == 0)
                throw new InvalidOperationException("A GIF needs at least one frame.");
            var o = new BinaryWriter(stream);
            o.Write("GIF89a".ToCharArray());
            o.Write((ushort)Frames.Max(f => f.PixelWidth));
            o.Write((ushort)Frames.Max(f => f.PixelHeight));
            o.Write(new byte[] { 0, 0, 0 });
            foreach (var frame in Frames)
            {
                var (palette, indices) = Quantize(frame.Samples);
                o.Write(new byte[] { 0x21, 0xF9, 4, 0, 0, 0, 0, 0 });
                o.Write((byte)0x2C);
                o.Write((ushort)0);
                o.Write((ushort)0);
                o.Write((ushort)frame.PixelWidth);
                o.Write((ushort)frame.PixelHeight);
                o.Write((byte)0x87);
                o.Write(palette);
                o.Write((byte)8);
                Lzw(indices, o);
                o.Write((byte)0);
            }
            o.Write((byte)0x3B);
            o.Flush();
        }

        /// <summary>
        /// A palette of 256 RGB entries and one index per BGRA pixel: the frame's own colours when there
        /// are at most 256, otherwise a 6x7x6 colour cube.
        /// </summary>
        static (byte[] palette, byte[] indices) Quantize(byte[] bgra)
        {
            int n = bgra.Length / 4;
            var palette = new byte[768];
            var indices = new byte[n];
            var colours = new Dictionary<int, byte>();
            bool exact = true;
            for (int i = 0; i < n && exact; i++)
            {
                int c = bgra[i * 4 + 2] << 16 | bgra[i * 4 + 1] << 8 | bgra[i * 4];
                if (!colours.TryGetValue(c, out byte index))
                {
                    if (!(exact = colours.Count < 256))
                        break;
                    colours.Add(c, index = (byte)colours.Count);
                    palette[index * 3] = (byte)(c >> 16);
                    palette[index * 3 + 1] = (byte)(c >> 8);
                    palette[index * 3 + 2] = (byte)c;
                }
                indices[i] = index;
            }
            if (exact)
                return (palette, indices);
            for (int i = 0; i < 252; i++)
            {
                palette[i * 3] = (byte)(i / 42 * 51);
                palette[i * 3 + 1] = (byte)(i / 6 % 7 * 255 / 6);
                palette[i * 3 + 2] = (byte)(i % 6 * 51);
            }
            for (int i = 0; i < n; i++)
            {
                int r = (bgra[i * 4 + 2] * 5 + 127) / 255, g = (bgra[i * 4 + 1] * 6 + 127) / 255, b = (bgra[i * 4] * 5 + 127) / 255;
                indices[i] = (byte)(r * 42 + g * 6 + b);
            }
            return (palette, indices);
        }

        /// <summary>GIF's variable-width LZW (8-bit symbols, codes of 9 to 12 bits, least significant bit first), in sub-blocks of at most 255 bytes.</summary>
        static void Lzw(byte[] symbols, BinaryWriter o)
        {
            const int clear = 256, end = 257;
            var table = new Dictionary<int, int>();
            int next = 258, size = 9, bits = 0, bitCount = 0;
            var block = new List<byte>(255);
            void Emit(int code)
            {
                bits |= code << bitCount;
                for (bitCount += size; bitCount >= 8; bitCount -= 8, bits >>= 8)
                {
                    block.Add((byte)bits);
                    if (block.Count == 255) { o.Write((byte)255); o.Write(block.ToArray()); block.Clear(); }
                }
            }
            Emit(clear);
            int prefix = symbols.Length > 0 ? symbols[0] : 0;
            for (int i = 1; i < symbols.Length; i++)
            {
                int key = prefix << 8 | symbols[i];
                if (table.TryGetValue(key, out int code)) { prefix = code; continue; }
                Emit(prefix);
                if (next < 4096)
                {
                    table[key] = next++;
                    if (next > 1 << size && size < 12) size++;
                }
                else
                {
                    Emit(clear);
                    table.Clear();
                    next = 258;
                    size = 9;
                }
                prefix = symbols[i];
            }
            Emit(prefix);
            Emit(end);
            if (bitCount > 0) block.Add((byte)bits);
            if (block.Count > 0) { o.Write((byte)block.Count); o.Write(block.ToArray()); }
        }
    }
}

namespace System.Windows.Input
{
    public enum Key { LeftCtrl, RightCtrl }

    /// <summary>Keyboard state from Windows Forms, which tells only whether a Ctrl key is down, not which.</summary>
    public static class Keyboard
    {
        public static bool IsKeyDown(Key key) => (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0;
    }
}
