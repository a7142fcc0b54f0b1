// Stand-in for SimpleITK's static helpers: ImportAs*, Resample, and NIfTI-1 (.nii, .nii.gz) ReadImage/WriteImage in ITK's LPS convention.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace itk.simple
{
    public static class SimpleITK
    {
        public static Image ImportAsFloat(IntPtr buffer, VectorUInt32 size, VectorDouble spacing, VectorDouble origin) =>
            Import(buffer, size, spacing, origin, null, PixelIDValueEnum.sitkFloat32);
        public static Image ImportAsFloat(IntPtr buffer, VectorUInt32 size, VectorDouble spacing, VectorDouble origin, VectorDouble direction) =>
            Import(buffer, size, spacing, origin, direction, PixelIDValueEnum.sitkFloat32);
        public static Image ImportAsUInt8(IntPtr buffer, VectorUInt32 size, VectorDouble spacing, VectorDouble origin, VectorDouble direction) =>
            Import(buffer, size, spacing, origin, direction, PixelIDValueEnum.sitkUInt8);
        public static Image ImportAsInt32(IntPtr buffer, VectorUInt32 size, VectorDouble spacing, VectorDouble origin, VectorDouble direction) =>
            Import(buffer, size, spacing, origin, direction, PixelIDValueEnum.sitkInt32);

        /// <summary>Copies the caller's buffer, so the image owns its pixels from the start.</summary>
        static Image Import(IntPtr buffer, VectorUInt32 size, VectorDouble spacing, VectorDouble origin, VectorDouble direction, PixelIDValueEnum type)
        {
            var img = new Image(size, type);
            img.SetSpacing(spacing);
            img.SetOrigin(origin);
            if (direction != null) img.SetDirection(direction);
            Image.CopyMemory(buffer, img.Raw, img.Bytes);
            return img;
        }

        /// <summary>Resamples image onto the grid of reference (identity transform, linear interpolation).</summary>
        public static Image Resample(Image image, Image reference)
        {
            var f = new ResampleImageFilter();
            f.SetReferenceImage(reference);
            return f.Execute(image);
        }

        static readonly (int code, PixelIDValueEnum type)[] codes = {
            (2, PixelIDValueEnum.sitkUInt8), (4, PixelIDValueEnum.sitkInt16), (8, PixelIDValueEnum.sitkInt32), (16, PixelIDValueEnum.sitkFloat32),
            (64, PixelIDValueEnum.sitkFloat64), (256, PixelIDValueEnum.sitkInt8), (512, PixelIDValueEnum.sitkUInt16), (768, PixelIDValueEnum.sitkUInt32) };

        /// <summary>Reads a NIfTI-1 file; the pixels are cast to outputPixelType (the file's type when null).</summary>
        public static Image ReadImage(string fileName, PixelIDValueEnum outputPixelType, string imageIO)
        {
            byte[] f;
            using (Stream s = File.OpenRead(fileName))
            using (var m = new MemoryStream())
            {
                // As zlib reads it: gzip by its magic number, whatever the file is called.
                bool gz = s.ReadByte() == 0x1f & s.ReadByte() == 0x8b;
                s.Position = 0;
                (gz ? new GZipStream(s, CompressionMode.Decompress) : s).CopyTo(m);
                f = m.ToArray();
            }
            if (f.Length < 348) throw new IOException(fileName + " is not a NIfTI-1 file.");
            bool swap = BitConverter.ToInt32(f, 0) != 348;
            Func<int, int, byte[]> raw = (o, n) => { var b = new byte[n]; Array.Copy(f, o, b, 0, n); if (swap) Array.Reverse(b); return b; };
            Func<int, short> i16 = o => BitConverter.ToInt16(raw(o, 2), 0);
            Func<int, float> f32 = o => BitConverter.ToSingle(raw(o, 4), 0);
            if (BitConverter.ToInt32(raw(0, 4), 0) != 348 || f[344] != 'n' || (f[345] != '+' && f[345] != 'i') || f[346] != '1')
                throw new IOException(fileName + " is not a NIfTI-1 file.");

            int nd = Math.Max(2, Math.Min(4, (int)i16(40)));
            while (nd > 3 && i16(40 + 2 * nd) <= 1) nd--;
            var size = Enumerable.Range(1, nd).Select(i => (uint)Math.Max(1, (int)i16(40 + 2 * i))).ToArray();
            var pix = Enumerable.Range(0, 8).Select(i => (double)f32(76 + 4 * i)).ToArray();
            short dt = i16(70);
            var fileType = codes.FirstOrDefault(c => c.code == dt).type ?? throw new IOException("NIfTI data type " + dt + " is not supported.");
            int off = (int)f32(108), bpe = fileType.Bytes;
            double slope = f32(112), inter = f32(116);

            var img = new Image(size, fileType);
            long n = img.N;
            if (off + n * bpe > f.Length) throw new IOException(fileName + " is truncated.");
            var data = new byte[n * bpe];
            Array.Copy(f, off, data, 0, data.Length);
            if (swap && bpe > 1) for (long i = 0; i < data.Length; i += bpe) Array.Reverse(data, (int)i, bpe);
            System.Runtime.InteropServices.Marshal.Copy(data, 0, img.Raw, data.Length);

            // Orientation (RAS) from the sform, else the qform, else the spacing alone.
            double[] dir = { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, org = new double[3], sp = { Sp(pix[1]), Sp(pix[2]), Sp(pix[3]) };
            if (i16(254) > 0)
            {
                var m = Enumerable.Range(0, 12).Select(i => (double)f32(280 + 4 * i)).ToArray();
                for (int c = 0; c < 3; c++)
                {
                    sp[c] = Math.Sqrt(m[c] * m[c] + m[4 + c] * m[4 + c] + m[8 + c] * m[8 + c]);
                    for (int r = 0; r < 3; r++) dir[r * 3 + c] = sp[c] > 0 ? m[r * 4 + c] / sp[c] : r == c ? 1 : 0;
                    if (sp[c] == 0) sp[c] = 1;
                }
                org = new double[] { m[3], m[7], m[11] };
            }
            else if (i16(252) > 0)
            {
                dir = Transform.Rotation(f32(256), f32(260), f32(264));
                double qfac = pix[0] < 0 ? -1 : 1;
                for (int r = 0; r < 3; r++) dir[r * 3 + 2] *= qfac;
                org = new double[] { f32(268), f32(272), f32(276) };
            }
            // RAS -> LPS: negate the x and y rows.
            for (int c = 0; c < 3; c++) { dir[c] = -dir[c]; dir[3 + c] = -dir[3 + c]; }
            org[0] = -org[0]; org[1] = -org[1];

            var D = new double[nd * nd];
            for (int r = 0; r < nd; r++)
                for (int c = 0; c < nd; c++) D[r * nd + c] = r < 3 && c < 3 ? dir[r * 3 + c] : r == c ? 1 : 0;
            img.SetDirection(new VectorDouble(D));
            img.SetOrigin(new VectorDouble(Enumerable.Range(0, nd).Select(i => i < 3 ? org[i] : 0)));
            img.SetSpacing(new VectorDouble(Enumerable.Range(0, nd).Select(i => i < 3 ? sp[i] : Sp(pix[i + 1]))));

            var type = outputPixelType ?? fileType;
            bool scale = slope != 0 && !(slope == 1 && inter == 0);
            if (type == fileType && !scale) return img;
            var v = img.Read();
            if (scale) for (long i = 0; i < v.LongLength; i++) v[i] = v[i] * slope + inter;
            var res = img.Like(type, v);
            img.Dispose();
            return res;
        }

        static double Sp(double v) => v > 0 ? v : 1;

        /// <summary>Writes a NIfTI-1 file (gzip-compressed when asked or when the name ends in .gz); qform and sform both hold the geometry.</summary>
        public static void WriteImage(Image image, string fileName, bool useCompression)
        {
            if (image.Comps != 1) throw new ArgumentException("Only scalar images can be written.");
            int code = codes.FirstOrDefault(c => c.type == image.Type).code;
            if (code == 0) throw new ArgumentException("Cannot write pixel type " + image.Type.Text + ".");
            int nd = image.Dim;
            var h = new byte[352];
            Action<int, short> i16 = (o, v) => BitConverter.GetBytes(v).CopyTo(h, o);
            Action<int, float> f32 = (o, v) => BitConverter.GetBytes(v).CopyTo(h, o);
            BitConverter.GetBytes(348).CopyTo(h, 0);
            h[38] = (byte)'r';
            i16(40, (short)nd);
            for (int i = 0; i < 7; i++) i16(42 + 2 * i, (short)(i < nd ? image.Sz[i] : 1));
            i16(70, (short)code);
            i16(72, (short)(image.Type.Bytes * 8));
            f32(108, 352);
            f32(112, 1);
            h[123] = 2 | 8; // mm, s

            // LPS -> RAS, 2-D images embedded in 3-D.
            var dir = new double[9];
            var org = new double[3];
            var sp = new double[] { 1, 1, 1 };
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++) dir[r * 3 + c] = r < nd && c < nd ? image.Direction[r * nd + c] * (r < 2 ? -1 : 1) : r == c ? 1 : 0;
                if (r < nd) { org[r] = image.Origin[r] * (r < 2 ? -1 : 1); sp[r] = image.Spacing[r]; }
            }
            for (int i = 0; i < 8; i++) f32(76 + 4 * i, i == 0 ? 1 : i <= nd ? (float)image.Spacing[i - 1] : 1);
            double det = dir[0] * (dir[4] * dir[8] - dir[5] * dir[7]) - dir[1] * (dir[3] * dir[8] - dir[5] * dir[6]) + dir[2] * (dir[3] * dir[7] - dir[4] * dir[6]);
            var rot = (double[])dir.Clone();
            if (det < 0) { f32(76, -1); for (int r = 0; r < 3; r++) rot[r * 3 + 2] = -rot[r * 3 + 2]; }
            var qp = new VersorRigid3DTransform { A = rot }.GetParameters();
            i16(252, 1); i16(254, 1);
            for (int i = 0; i < 3; i++) { f32(256 + 4 * i, (float)qp[i]); f32(268 + 4 * i, (float)org[i]); }
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++) f32(280 + 16 * r + 4 * c, (float)(dir[r * 3 + c] * sp[c]));
                f32(280 + 16 * r + 12, (float)org[r]);
            }
            Encoding.ASCII.GetBytes("n+1\0").CopyTo(h, 344);

            var data = new byte[image.Bytes];
            System.Runtime.InteropServices.Marshal.Copy(image.Raw, data, 0, data.Length);
            bool gz = useCompression || fileName.EndsWith(".gz", StringComparison.OrdinalIgnoreCase);
            using (Stream s = File.Create(fileName))
            using (Stream o = gz ? new GZipStream(s, CompressionLevel.Optimal) : s)
            {
                o.Write(h, 0, h.Length);
                o.Write(data, 0, data.Length);
            }
        }
    }
}
