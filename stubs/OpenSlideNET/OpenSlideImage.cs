// Stand-in for OpenSlideNET: OpenSlideImage over Debian's libopenslide0 (libopenslide.so.0) by P/Invoke.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OpenSlideNET
{
    public struct ImageDimensions
    {
        public ImageDimensions(long width, long height) { Width = width; Height = height; }
        public long Width { get; }
        public long Height { get; }
    }

    public sealed class OpenSlideImage : IDisposable
    {
        const string Lib = "libopenslide.so.0";

        [DllImport(Lib)] static extern IntPtr openslide_open(string filename);
        [DllImport(Lib)] static extern void openslide_close(IntPtr osr);
        [DllImport(Lib)] static extern IntPtr openslide_get_error(IntPtr osr);
        [DllImport(Lib)] static extern void openslide_get_level_dimensions(IntPtr osr, int level, out long w, out long h);
        [DllImport(Lib)] static extern IntPtr openslide_get_property_value(IntPtr osr, string name);
        [DllImport(Lib)] static extern void openslide_read_region(IntPtr osr, uint[] dest, long x, long y, int level, long w, long h);

        IntPtr handle;

        OpenSlideImage(IntPtr handle) { this.handle = handle; }

        public static OpenSlideImage Open(string filename)
        {
            IntPtr osr = openslide_open(filename);
            if (osr == IntPtr.Zero)
                throw new IOException("OpenSlide cannot read '" + filename + "'.");
            var image = new OpenSlideImage(osr);
            try
            {
                image.CheckError();
            }
            catch
            {
                image.Dispose();
                throw;
            }
            return image;
        }

        /// <summary>Width and height of a level; -1 for a level the slide does not have.</summary>
        public ImageDimensions GetLevelDimensions(int level)
        {
            openslide_get_level_dimensions(Handle, level, out long w, out long h);
            CheckError();
            return new ImageDimensions(w, h);
        }

        public bool TryGetProperty(string name, out string value)
        {
            IntPtr p = openslide_get_property_value(Handle, name);
            value = p == IntPtr.Zero ? null : Utf8(p);
            return value != null;
        }

        /// <summary>
        /// Reads a region of a level, its origin given in level-0 pixels. Four bytes per pixel, B, G, R, A: openslide's
        /// premultiplied ARGB words as they lie in memory, as OpenSlideNET returns them.
        /// </summary>
        public byte[] ReadRegion(int level, long x, long y, long width, long height)
        {
            var pixels = new uint[checked(width * height)];
            openslide_read_region(Handle, pixels, x, y, level, width, height);
            CheckError();
            var bytes = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                uint p = pixels[i];
                bytes[4 * i] = (byte)p;
                bytes[4 * i + 1] = (byte)(p >> 8);
                bytes[4 * i + 2] = (byte)(p >> 16);
                bytes[4 * i + 3] = (byte)(p >> 24);
            }
            return bytes;
        }

        IntPtr Handle => handle != IntPtr.Zero ? handle : throw new ObjectDisposedException(nameof(OpenSlideImage));

        void CheckError()
        {
            IntPtr error = openslide_get_error(handle);
            if (error != IntPtr.Zero)
                throw new IOException("OpenSlide: " + Utf8(error));
        }

        static string Utf8(IntPtr p)
        {
            int n = 0;
            while (Marshal.ReadByte(p, n) != 0) n++;
            var b = new byte[n];
            Marshal.Copy(p, b, 0, n);
            return System.Text.Encoding.UTF8.GetString(b);
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                openslide_close(handle);
            handle = IntPtr.Zero;
        }
    }
}
