/*
 * Writes a list of System.Drawing bitmaps to an animated GIF file through WPF's GifBitmapEncoder,
 * then patches the encoded bytes. AddFrame turns each bitmap into one frame through a GDI handle.
 * Save encodes to memory and looks for the first occurrence of a fixed three-byte marker. When
 * repeat is set, it inserts a 19-byte block right after that marker's zero byte. It then writes
 * the frame delay at every marker followed by 0x04 and overwrites the target file.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Mice.Utility.Painting
{
    static class GifHelper
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr hObject);

        /// <summary>
        /// Converts map to a WPF BitmapSource through an HBITMAP and appends it as one frame; the
        /// handle from GetHbitmap is released in finally even if the conversion throws.
        /// </summary>
        private static void AddFrame(Bitmap map, GifBitmapEncoder gEnc) {
            System.IntPtr hBitmap = map.GetHbitmap();
            try
            {
                var source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                           hBitmap,
                           System.IntPtr.Zero,
                           System.Windows.Int32Rect.Empty,
                           System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                gEnc.Frames.Add(BitmapFrame.Create(source));
            }
            finally
            {
                try
                {
                    DeleteObject(hBitmap);
                }
                catch (System.Exception e) when (e is System.DllNotFoundException || e is System.EntryPointNotFoundException)
                {
                    // Mono on Linux has no gdi32 DeleteObject; the handle is left as it was.
                }
            }
        }

        /// <summary>
        /// Saves an animated .gif given a set of bitmaps.
        /// </summary>
        /// <param name="bitmaps">The frames of the animated GIF.</param>
        /// <param name="frameDelay">The delay between each frame.</param>
        /// <param name="repeat">Whether the gif should repeat.</param>
        public static void Save(List<Bitmap> bitmaps, ushort frameDelay, bool repeat, string filename)
        {
            GifBitmapEncoder gEnc = new GifBitmapEncoder();
            foreach (Bitmap map in bitmaps)
            {
                AddFrame(map, gEnc);
            }

            MemoryStream stream = new MemoryStream();
            gEnc.Save(stream);
            byte[] data = stream.ToArray();

            // indexA starts at -1 because it is incremented before each test; the loop stops at
            // the first match with indexA on its 0x00 byte, or leaves found false after reaching
            // data.Length - 3.
            int indexA = -1;
            bool found = false;
            while (!found && indexA < data.Length - 3)
            {
                indexA++;
                if (
                    data[indexA] == (byte)0x00 &&
                    data[indexA + 1] == (byte)0x21 &&
                    data[indexA + 2] == (byte)0xF9)
                {
                    found = true;
                }
            }

            if (found)
            {
                if (repeat)
                {
                    // newData is 19 bytes longer. The first copy takes bytes 0..indexA-1, which
                    // leaves newData[indexA] at its default 0, the same as the 0x00 found there.
                    // The block fills indexA+1..indexA+19, and the rest of data follows from
                    // indexA+20.
                    byte[] newData = new byte[data.Length + 19];
                    byte[] extention = new byte[]{ 0x21, 0xff, 0x0b, 0x4e, 0x45, 0x54, 0x53, 0x43, 0x41,
                                                   0x50, 0x45, 0x32, 0x2e, 0x30, 0x03, 0x01, 0x00, 0x00, 0x00};

                    //Blit the data back, before the insertion point
                    System.Array.Copy(data, newData, indexA);

                    //insert the header
                    System.Array.Copy(extention, 0, newData, indexA + 1, 19);

                    //Blit the remainder of the gif back
                    System.Array.Copy(data, indexA + 1, newData, indexA + 20, data.Length - indexA - 1);

                    data = newData;
                }

                // Every marker followed by 0x04 has the two bytes at offsets 5 and 6 from its 0x00
                // replaced, so all frames share one delay.
                for (int indexB = 0; indexB < data.Length; indexB++)
                {
                    if (
                        data[indexB] == (byte)0x00 &&
                        data[indexB + 1] == (byte)0x21 &&
                        data[indexB + 2] == (byte)0xF9 &&
                        data[indexB + 3] == (byte)0x04)
                    {
                        // frameDelay is divided by 10 with integer division and taken low byte
                        // first on a little-endian machine; 250 gives 25, which is bytes 0x19
                        // 0x00, while values under 10 give 0.
                        byte[] delay = System.BitConverter.GetBytes(frameDelay / 10);
                        data[indexB + 5] = delay[0];
                        data[indexB + 6] = delay[1];
                    }
                }

                // The old file is removed first because FileMode.CreateNew throws when the file
                // exists.
                if (File.Exists(filename)) File.Delete(filename);
                using (var writer = File.Open(filename, FileMode.CreateNew, FileAccess.Write))
                {
                    writer.Write(data, 0, data.Length);
                }
            }
            else
            {
                // Reached when the marker never appears in the encoder output; no file is written
                // or deleted.
                throw new System.Exception("Could not generate GIF.");
            }
        }
    }
}
