/*
 * Loads a NRRD volume. Open reads the text header into a dictionary of lowercase field names and
 * their lowercase words, checks the value type and encoding, and derives sizes, spacing, origin
 * and orientation. When readData is set it also reads the voxels as floats. The voxels come either
 * from the bytes after the blank line that ends an attached header, or from a detached file named
 * by the "data file" field and resolved beside the header. Gzip data is fully decompressed into
 * memory first. GetVoxelCount and a remaining-length check reject bad sizes and short data before
 * any voxel is read.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Mice.LinearAlgebra;
using Mice.Types;

namespace Mice.Utility.Nrrd
{
    /// <summary>
    /// Open fills Header first and derives every other property from it, so Header must be set
    /// before the size, spacing and orientation values mean anything.
    /// </summary>
    class NrrdFile
    {
        public int Channels { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public int SizeZ { get; set; }
        public int SizeT { get; set; }

        public double VoxelSizeX { get; set; }
        public double VoxelSizeY { get; set; }
        public double VoxelSizeZ { get; set; }
        public Vector3 Position { get; set; }
        public Matrix3 Orientation { get; set; }
        /// <summary>
        /// Values in the order stored in the file, not reordered, and converted to float whatever
        /// the stored type. It stays null when Open is called with readData false.
        /// </summary>
        public float[] Voxels { get; set; }

        /// <summary>
        /// Keys are trimmed, lowercased field names. Values are the lowercased text after the
        /// colon, split on single spaces, e.g. "sizes: 256 256 100" gives ["256","256","100"].
        /// </summary>
        public Dictionary<string, string[]> Header { get; set; }

        /// <summary>
        /// Sizes default to 1, so a header whose sizes field has neither three nor four entries
        /// leaves a single-channel 1x1x1 shape.
        /// </summary>
        public NrrdFile()
        {
            Channels = 1;
            SizeX = 1;
            SizeY = 1;
            SizeZ = 1;
            SizeT = 1;
        }

        public static NrrdFile Open(string filename, bool readData)
        {
            bool datafile = false;
            NrrdFile par = new NrrdFile();

            par.Header = new Dictionary<string, string[]>();
            using (StreamReader sr = new StreamReader(filename))
            {
                string line = sr.ReadLine().Trim();
                if (!line.StartsWith("NRRD"))
                    throw new System.Exception("Not a valid NRRD-file");

                // Reads field lines until the first blank line after at least one field, or until
                // the stream ends. Lines starting with '#' are skipped.
                while (line.Length > 0 && !sr.EndOfStream)
                {
                    line = sr.ReadLine().Trim();
                    if (line.Length > 0 && !line.StartsWith("#"))
                    {
                        var tmp = line.Split(':');
                        // Dictionary.Add throws on a repeated field name, and a line without a
                        // colon throws on tmp[1].
                        par.Header.Add(tmp[0].Trim().ToLower(), tmp[1].Trim().ToLower().Split(' '));
                    }

                    if (line.Length == 0 && par.Header.Count > 0)
                        break;
                }

                // Accepts float, double and short. Any other type, or a missing type field, throws
                // before the sizes are parsed.
                if (!par.Header["type"][0].Equals("float") && !par.Header["type"][0].Equals("double") && !par.Header["type"][0].Equals("short"))
                    throw new System.Exception("Only float and double value types are supported");

                if (!par.Header["encoding"][0].Equals("raw") && !par.Header["encoding"][0].Equals("gzip"))
                    throw new System.Exception("Only raw encoding supported");
            }

            // Four sizes mean the first axis holds per-voxel channels, e.g. "3 256 256 100" gives
            // Channels 3 and a 256x256x100 grid.
            if (par.Header["sizes"].Length == 4)//vector type
            {
                par.Channels = int.Parse(par.Header["sizes"][0]);
                par.SizeX = int.Parse(par.Header["sizes"][1]);
                par.SizeY = int.Parse(par.Header["sizes"][2]);
                par.SizeZ = int.Parse(par.Header["sizes"][3]);
            }
            else if (par.Header["sizes"].Length == 3)
            {
                par.Channels = 1;
                par.SizeX = int.Parse(par.Header["sizes"][0]);
                par.SizeY = int.Parse(par.Header["sizes"][1]);
                par.SizeZ = int.Parse(par.Header["sizes"][2]);
            }

            par.Position = GetArrayAsVector(par.Header["space origin"][0]);
            var x = Vector3.Zero;
            var y = Vector3.Zero;
            var z = Vector3.Zero;

            // With a channel axis, the first space-directions entry belongs to that axis and is
            // skipped, so the spatial directions are entries 1 to 3.
            if (par.Header["sizes"].Length == 4)//vector type
            {
                x = GetArrayAsVector(par.Header["space directions"][1]);
                y = GetArrayAsVector(par.Header["space directions"][2]);
                z = GetArrayAsVector(par.Header["space directions"][3]);
            }
            else if (par.Header["sizes"].Length == 3)
            {
                x = GetArrayAsVector(par.Header["space directions"][0]);
                y = GetArrayAsVector(par.Header["space directions"][1]);
                z = GetArrayAsVector(par.Header["space directions"][2]);
            }
            // Each direction vector carries both spacing and orientation. Its Norm becomes the
            // voxel size and its normalized form the cosine, e.g. (0.5,0,0) gives VoxelSizeX 0.5
            // and direction (1,0,0).
            par.VoxelSizeX = x.Norm();
            par.VoxelSizeY = y.Norm();
            par.VoxelSizeZ = z.Norm();
            par.Orientation = Image4D.CosinesToMatrix(x.Normalize(), y.Normalize(), z.Normalize());
            datafile = par.Header.ContainsKey("data file");
            if (datafile)
                filename = Path.Combine(Path.GetDirectoryName(filename), par.Header["data file"][0]);

            if (readData)
            {
                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    var voxelCount = GetVoxelCount(par);


                    // With an attached header the stream starts at the header text. Characters are
                    // consumed until two '\n' come in a row, which leaves Position at the first
                    // data byte.
                    if (!datafile)
                    {
                        var buff = new BinaryReader(fs);
                        char p1 = ' ';

                        //skip to text
                        while (fs.Position != fs.Length)
                        {
                            char current = buff.ReadChar();

                            if (current.Equals(p1) && current.Equals('\n'))
                                break;

                            p1 = current;
                        }
                    }

                    // For gzip, br reads the decompressed copy, so the length check below measures
                    // decompressed bytes.
                    BinaryReader br = null;
                    if (par.Header["encoding"][0].Equals("gzip"))
                    {
                        br = new BinaryReader(UnZipStream(fs));
                    }
                    else
                    {
                        br = new BinaryReader(fs);
                    }

                    // Bytes per stored value: 8 for double, 2 for short, 4 otherwise (float).
                    long bytesPerVoxel = par.Header["type"][0].Equals("double") ? 8 : par.Header["type"][0].Equals("short") ? 2 : 4;
                    // Compares the remaining bytes with what is needed, e.g. 3*256*256*100 =
                    // 19,660,800 floats need 78,643,200 bytes. Extra trailing bytes are ignored.
                    if (br.BaseStream.Length - br.BaseStream.Position < voxelCount * bytesPerVoxel)
                        throw new System.Exception("NRRD data is smaller than the sizes given in the header");

                    par.Voxels = new float[voxelCount];
                    if (par.Header["type"][0].Equals("float"))
                    {
                        for (int i = 0; i < par.Voxels.Length; i++)
                        {
                            // BinaryReader reads values in little-endian order.
                            par.Voxels[i] = br.ReadSingle();
                        }
                    }
                    if (par.Header["type"][0].Equals("double"))
                    {
                        for (int i = 0; i < par.Voxels.Length; i++)
                        {
                            par.Voxels[i] = (float)br.ReadDouble();
                        }
                    }

                    if (par.Header["type"][0].Equals("short"))
                    {
                        for (int i = 0; i < par.Voxels.Length; i++)
                        {
                            // Each short value converts to float exactly.
                            par.Voxels[i] = br.ReadInt16();
                        }
                    }
                }
            }
            return par;
        }

        /// <summary>
        /// Multiplies the three grid sizes and Channels in a long. It throws on a negative size or
        /// once the running product passes int.MaxValue; a zero size yields zero voxels.
        /// </summary>
        private static int GetVoxelCount(NrrdFile par)
        {
            long count = 1;
            foreach (var size in new[] { par.SizeX, par.SizeY, par.SizeZ, par.Channels })
            {
                if (size < 0)
                    throw new System.Exception("Invalid sizes in NRRD header");
                count *= size;
                if (count > int.MaxValue)
                    throw new System.Exception("NRRD sizes are too large");
            }
            return (int)count;
        }

        /// <summary>
        /// Decompresses the whole remaining stream into memory and rewinds it. Disposing the
        /// GZipStream also closes fs, so the caller reads only from the returned stream.
        /// </summary>
        private static MemoryStream UnZipStream(Stream fs)
        {
            using (var gzipStream = new GZipStream(fs, CompressionMode.Decompress))
            {
                var result = new MemoryStream();
                gzipStream.CopyTo(result);
                result.Position = 0;
                return result;
            }
        }

        /// <summary>
        /// Parses "(a,b,...)" into doubles, one per comma-separated item, using the current
        /// culture.
        /// </summary>
        static double[] GetArray(string s)
        {
            var numbers = s.TrimStart('(').TrimEnd(')').Split(',');
            var result = new double[numbers.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = double.Parse(numbers[i]);
            return result;
        }

        /// <summary>
        /// Parses "(x,y,z)" into a Vector3. Items past the third are ignored, and fewer than three
        /// throw.
        /// </summary>
        static Vector3 GetArrayAsVector(string s)
        {
            var numbers = s.TrimStart('(').TrimEnd(')').Split(',');
            return new Vector3(double.Parse(numbers[0]), double.Parse(numbers[1]), double.Parse(numbers[2]));
        }
    }
}
