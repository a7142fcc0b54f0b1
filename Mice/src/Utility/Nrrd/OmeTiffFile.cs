/*
 * Describes one plane of an OME-TIFF image, the frame at index IFD in FileName, and copies it into
 * slice Z at time point T of a float volume.
 */
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using System.Windows.Media.Imaging;

namespace Mice.Utility.Nrrd
{
    /// <summary>
    /// Each instance is one TiffData plane entry, made by OmeTiff.ProcessHeader with SizeX and
    /// SizeY copied from the image dimensions.
    /// </summary>
    class OmeTiffFile
    {
        public string FileName { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public int Z { get; set; }
        public int T { get; set; }
        public int C { get; set; }
        public int IFD { get; set; }
        public OmeTiffFile(string fileName, int sizeX, int sizeY, int z, int t, int c,int ifd)
        {
            FileName = fileName;
            Z = z;
            T = t;
            C = c;
            SizeX = sizeX;
            SizeY = sizeY;
            IFD = ifd;
        }

        /// <summary>
        /// Copies frame IFD into outImage row by row, x fastest, converting each sample to float.
        /// The type is matched case-insensitively, and an unknown type leaves the slice unchanged.
        /// </summary>
        public void Read(TiffBitmapDecoder tiffImage, Image4DFloat outImage, bool VR, int samplesPerPixel, string type)
        {
            var bm = tiffImage.Frames[IFD];
            // The buffer holds width*height*samplesPerPixel values. The loops read only the first
            // SizeY*SizeX of them, so the frame must be at least the header's size.
            var l = bm.PixelWidth * bm.PixelHeight * samplesPerPixel;
            if (type.ToLower() == "uint8")
            {
                var P = new byte[l];
                // Stride here is PixelWidth bytes, i.e. one byte per pixel in each row.
                bm.CopyPixels(P, bm.PixelWidth, 0);
                var j = 0;

                for (int i = 0; i < SizeY; i++)
                    for (int k = 0; k < SizeX; k++)
                    {
                        // j walks the buffer linearly, so pixel (k, i) is read from index
                        // i*SizeX+k.
                        outImage[k, i, Z, T] = P[j];
                        j++;
                    }
            }
            else if (type.ToLower() == "uint16")
            {
                var P = new ushort[l];
                // Stride is the row size in bytes, rounded up: (PixelWidth*BitsPerPixel+7)/8, e.g.
                // 512 pixels at 16 bits gives 1024.
                bm.CopyPixels(P, (bm.PixelWidth * bm.Format.BitsPerPixel + 7) / 8, 0);
                var j = 0;

                for (int i = 0; i < SizeY; i++)
                    for (int k = 0; k < SizeX; k++)
                    {
                        outImage[k, i, Z, T] = P[j];
                        j++;
                    }
            }
            else if (type.ToLower() == "uint32")
            {
                // Values above 2^24 are rounded when stored as float.
                var P = new uint[l];
                bm.CopyPixels(P, (bm.PixelWidth * bm.Format.BitsPerPixel + 7) / 8, 0);
                var j = 0;

                for (int i = 0; i < SizeY; i++)
                    for (int k = 0; k < SizeX; k++)
                    {
                        outImage[k, i, Z, T] = P[j];
                        j++;
                    }
            }
            else if (type.ToLower() == "uint64")
            {
                var P = new ulong[l];
                bm.CopyPixels(P, (bm.PixelWidth * bm.Format.BitsPerPixel + 7) / 8, 0);
                var j = 0;

                for (int i = 0; i < SizeY; i++)
                    for (int k = 0; k < SizeX; k++)
                    {
                        outImage[k, i, Z, T] = P[j];
                        j++;
                    }
            }
            else if (type.ToLower() == "int8")
            {
                var P = new sbyte[l];
                bm.CopyPixels(P, bm.PixelWidth, 0);
                var j = 0;

                for (int i = 0; i < SizeY; i++)
                    for (int k = 0; k < SizeX; k++)
                    {
                        outImage[k, i, Z, T] = P[j];
                        j++;
                    }
            }
            else if (type.ToLower() == "int16")
            {
                var P = new short[l];
                bm.CopyPixels(P, (bm.PixelWidth * bm.Format.BitsPerPixel + 7) / 8, 0);
                var j = 0;

                for (int i = 0; i < SizeY; i++)
                    for (int k = 0; k < SizeX; k++)
                    {
                        outImage[k, i, Z, T] = P[j];
                        j++;
                    }
            }
            else if (type.ToLower() == "int32")
            {
                var P = new int[l];
                bm.CopyPixels(P, (bm.PixelWidth * bm.Format.BitsPerPixel + 7) / 8, 0);
                var j = 0;

                for (int i = 0; i < SizeY; i++)
                    for (int k = 0; k < SizeX; k++)
                    {
                        outImage[k, i, Z, T] = P[j];
                        j++;
                    }
            }
            else if (type.ToLower() == "int64")
            {
                var P = new long[l];
                bm.CopyPixels(P, (bm.PixelWidth * bm.Format.BitsPerPixel + 7) / 8, 0);
                var j = 0;

                for (int i = 0; i < SizeY; i++)
                    for (int k = 0; k < SizeX; k++)
                    {
                        outImage[k, i, Z, T] = P[j];
                        j++;
                    }
            }
        }
    }
}
