// Stand-in for Kitware.VTK's vtkNIFTIImageReader and vtkNIFTIImageHeader: NIfTI-1 (.nii, .nii.gz) read into float scalars.
using System;
using System.IO;
using System.IO.Compression;

namespace Kitware.VTK
{
    public class vtkNIFTIImageHeader : vtkObject
    {
        internal long[] Dim = new long[8];
        internal int QFormCode, SFormCode;
        internal double QuaternB, QuaternC, QuaternD, QOffsetX, QOffsetY, QOffsetZ;
        internal double[] SRowX = new double[4], SRowY = new double[4], SRowZ = new double[4];

        public long GetDim(int i) { return Dim[i]; }
        public int GetQFormCode() { return QFormCode; }
        public int GetSFormCode() { return SFormCode; }
        public double GetQuaternB() { return QuaternB; }
        public double GetQuaternC() { return QuaternC; }
        public double GetQuaternD() { return QuaternD; }
        public double GetQOffsetX() { return QOffsetX; }
        public double GetQOffsetY() { return QOffsetY; }
        public double GetQOffsetZ() { return QOffsetZ; }
        public double[] GetSRowX() { return (double[])SRowX.Clone(); }
        public double[] GetSRowY() { return (double[])SRowY.Clone(); }
        public double[] GetSRowZ() { return (double[])SRowZ.Clone(); }
    }

    /// <summary>
    /// Voxels keep the file's order (x fastest) and raw values (no scl_slope); time points and vector
    /// elements become scalar components. The image origin is 0: the placement is in the header. Like
    /// VTK, a file that cannot be read reports an error and leaves an empty image and a zero header.
    /// </summary>
    public class vtkNIFTIImageReader : vtkImageAlgorithm
    {
        string fileName;
        vtkNIFTIImageHeader header = new vtkNIFTIImageHeader();
        public static vtkNIFTIImageReader New() { return new vtkNIFTIImageReader(); }
        public void SetFileName(string name) { fileName = name; }
        public void TimeAsVectorOn() { Flag(); }
        public vtkNIFTIImageHeader GetNIFTIHeader() { return header; }

        protected override void Execute()
        {
            header = new vtkNIFTIImageHeader();
            output = new vtkImageData();
            try { Read(); }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is NotSupportedException || e is UnauthorizedAccessException)
            {
                header = new vtkNIFTIImageHeader();
                output = new vtkImageData();
                Console.Error.WriteLine("vtkNIFTIImageReader: " + fileName + ": " + e.Message);
            }
        }

        void Read()
        {
            byte[] data;
            using (Stream s = File.OpenRead(fileName))
            using (Stream z = fileName.EndsWith(".gz", StringComparison.OrdinalIgnoreCase) ? new GZipStream(s, CompressionMode.Decompress) : s)
            using (MemoryStream m = new MemoryStream())
            {
                z.CopyTo(m);
                data = m.ToArray();
            }
            if (data.Length < 348) throw new InvalidDataException("too short for a NIfTI-1 header");
            bool swap = BitConverter.ToInt32(data, 0) != 348;
            byte[] Bytes(int at, int n)
            {
                byte[] b = new byte[n];
                Array.Copy(data, at, b, 0, n);
                if (swap) Array.Reverse(b);
                return b;
            }
            if (BitConverter.ToInt32(Bytes(0, 4), 0) != 348) throw new InvalidDataException("not a NIfTI-1 file");
            short I16(int at) => BitConverter.ToInt16(Bytes(at, 2), 0);
            float F32(int at) => BitConverter.ToSingle(Bytes(at, 4), 0);

            vtkNIFTIImageHeader h = new vtkNIFTIImageHeader();
            for (int i = 0; i < 8; i++) h.Dim[i] = I16(40 + 2 * i);
            int type = I16(70);
            h.QFormCode = I16(252); h.SFormCode = I16(254);
            h.QuaternB = F32(256); h.QuaternC = F32(260); h.QuaternD = F32(264);
            h.QOffsetX = F32(268); h.QOffsetY = F32(272); h.QOffsetZ = F32(276);
            for (int i = 0; i < 4; i++) { h.SRowX[i] = F32(280 + 4 * i); h.SRowY[i] = F32(296 + 4 * i); h.SRowZ[i] = F32(312 + 4 * i); }
            int offset = (int)F32(108);

            int[] n = new int[7];
            for (int i = 1; i <= 7; i++) n[i - 1] = i <= h.Dim[0] && h.Dim[i] > 0 ? (int)h.Dim[i] : 1;
            int components = n[3] * n[4] * n[5] * n[6];
            vtkImageData im = new vtkImageData();
            im.SetDimensions(n[0], n[1], n[2]);
            im.SetSpacing(F32(80), F32(84), F32(88));
            im.AllocateScalars(10, components);

            int size;
            Func<int, double> value;
            switch (type)
            {
                case 2: size = 1; value = at => data[at]; break;
                case 256: size = 1; value = at => (sbyte)data[at]; break;
                case 4: size = 2; value = at => BitConverter.ToInt16(Bytes(at, 2), 0); break;
                case 512: size = 2; value = at => BitConverter.ToUInt16(Bytes(at, 2), 0); break;
                case 8: size = 4; value = at => BitConverter.ToInt32(Bytes(at, 4), 0); break;
                case 768: size = 4; value = at => BitConverter.ToUInt32(Bytes(at, 4), 0); break;
                case 16: size = 4; value = at => BitConverter.ToSingle(Bytes(at, 4), 0); break;
                case 64: size = 8; value = at => BitConverter.ToDouble(Bytes(at, 8), 0); break;
                case 1024: size = 8; value = at => BitConverter.ToInt64(Bytes(at, 8), 0); break;
                default: throw new NotSupportedException("NIfTI data type " + type);
            }
            long voxels = (long)n[0] * n[1] * n[2];
            if (offset + voxels * components * size > data.Length) throw new InvalidDataException("data shorter than the header says");
            for (long v = 0; v < voxels; v++)
                for (int c = 0; c < components; c++) im[v * components + c] = value((int)(offset + (c * voxels + v) * size));
            header = h;
            output = im;
        }
    }
}
