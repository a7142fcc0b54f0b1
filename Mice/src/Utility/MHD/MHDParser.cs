using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Mice.LinearAlgebra;
using Vector3 = Mice.LinearAlgebra.Vector3;
using Mice.Types;
using Mice.Utility.IO.MetaData;

namespace Mice.Utility.MHD
{
    /// <summary>
    /// Metaimage Header (MHD) reader and writer
    /// </summary>
    static class MHDParser
    {
        #region Public

        /// <summary>
        /// Parses only the header file and returns the Image4D subtype it maps to, without opening
        /// the data file; it throws for the same headers that ParseHeader and the dictionary
        /// overload reject.
        /// </summary>
        public static Type GetImage4DType(string filename)
        {
            return GetImage4DType(ReadHeader(filename));

        }

        /// <summary>
        /// Writes a MHD file to the specified filename.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="filename"></param>
        /// <param name="compression"></param>
        /// <param name="metadata"></param>
        public static void Write(Image4D image, string filename, bool compression, bool metadata)
        {
            // Passes write2d as false, so this overload always produces the 3D or 4D header layout
            // from GenerateHeader.
            Write(image, filename, compression, metadata, false);
        }

        /// <summary>
        /// Produces the header and data as byte arrays in memory instead of files; rawFilename only
        /// supplies the ElementDataFile entry, and the default "Unknown" is written as is when no
        /// name is given.
        /// </summary>
        public static void GenerateFiles(Image4D image, out byte[] head, out byte[] data, bool compression, bool write2d = false, string rawFilename = "Unknown")
        {
            var keyValues = new Dictionary<string, List<string>>();
            // Keeps only the file-name part, so the header names its data file relative to its own
            // folder, which is how ResolveDataFile looks it up on reading; for example
            // "out/scan.raw.gz" is reduced to "scan.raw.gz".
            rawFilename = new FileInfo(rawFilename).Name;

            // GenerateHeader2D throws for an image with more than one slice or time point, so
            // write2d is only usable for single-slice, single-frame images.
            if (!write2d)
            {
                keyValues = GenerateHeader(image,
                    rawFilename,
                    compression);
            }
            else
            {
                keyValues = GenerateHeader2D(image,
                    rawFilename,
                    compression);
            }

            var sb = new StringBuilder();
            // Each entry becomes one line with its values separated by single spaces; for example
            // DimSize with values 64, 64 and 30 gives "DimSize = 64 64 30". ParseHeader undoes
            // this by removing " =" and splitting on spaces.
            foreach (var pair in keyValues)
            {
                string s = pair.Key + " =";
                foreach (string p in pair.Value)
                    s = s + " " + p;
                sb.AppendLine(s);
            }

            // The header is encoded as UTF-8, which matches the UTF-8 decoding in
            // ReadHeader(byte[]).
            head = Encoding.UTF8.GetBytes(sb.ToString());
            // atomStream receives the final bytes, compressed or not, while the inner ms holds the
            // raw voxel bytes until they are copied over.
            using (var atomStream = new MemoryStream())
            {
                using (var ms = new MemoryStream())
                {
                    // leaveOpen is true so that closing the writer below flushes it without
                    // closing ms, which is still rewound and copied afterwards.
                    var bw = new BinaryWriter(ms, Encoding.Default, true);

                    // The runtime type is compared exactly, so an image whose type matches none of
                    // these four branches produces no voxel bytes even though its header is still
                    // generated.
                    if (image.GetType() == typeof(Image4DFloat))
                    {
                        Image4DFloat img = (Image4DFloat)image;
                        for (int i = 0; i < img.Count; i++)
                        {
                            // Values are written in linear index order, one per voxel, which the
                            // met_float case of ReadBinary reads back in the same order.
                            bw.Write(img[i]);
                        }
                    }
                    else if (image.GetType() == typeof(Image4DBool))
                    {
                        Image4DBool img = (Image4DBool)image;
                        for (int i = 0; i < img.Count; i++)
                        {
                            // BinaryWriter writes a bool as a single byte, 0 or 1, which matches
                            // the MET_UCHAR element type in the header; reading turns any non-zero
                            // byte back into true.
                            bw.Write(img[i]);
                        }
                    }
                    else if (image.GetType() == typeof(Image4DComplex))
                    {
                        Image4DComplex img = (Image4DComplex)image;
                        for (int i = 0; i < img.Count; i++)
                        {
                            // Real part then imaginary part for each voxel, interleaved, matching
                            // the two MET_DOUBLE channels declared in the header and the read
                            // order in ReadBinary.
                            bw.Write(img[i].Real);
                            bw.Write(img[i].Imaginary);
                        }
                    }
                    else if (image.GetType() == typeof(Image4DVector3))
                    {
                        Image4DVector3 img = (Image4DVector3)image;
                        for (int i = 0; i < img.Count; i++)
                        {
                            // Writes the three components of each voxel one after another,
                            // matching the three MET_DOUBLE channels that the header declares for
                            // Vector3 images.
                            bw.Write(img[i][0]);
                            bw.Write(img[i][1]);
                            bw.Write(img[i][2]);
                        }
                    }

                    // Closing the writer flushes its buffer into ms; because of leaveOpen, ms
                    // stays usable for the rewind that follows.
                    bw.Close();

                    // reset and read memory stream
                    ms.Position = 0;

                    // With compression on, the whole data block becomes a single gzip stream, and
                    // ReadBinary undoes it by wrapping the input in a decompressing GZipStream
                    // when CompressedData is True.
                    if (compression)
                    {
                        // This GZipStream was created without leaveOpen, so disposing it also
                        // closes atomStream; ToArray below still works, because
                        // MemoryStream.ToArray is allowed on a closed stream.
                        using (var gzip = new GZipStream(atomStream, System.IO.Compression.
                            CompressionLevel.Optimal))
                        {
                            ms.CopyTo(gzip);

                            // Closing the gzip stream writes out its remaining compressed data and
                            // the gzip footer before the bytes are collected.
                            gzip.Close();
                        }
                    }
                    else // no compression
                    {
                        ms.CopyTo(atomStream);
                    }
                }
                data = atomStream.ToArray();
            }
        }

        /// <summary>
        /// Does the same work as GenerateFiles but writes the header to headerFilename and streams
        /// the voxel data straight to dataFilename; rawFilename again only feeds the
        /// ElementDataFile entry.
        /// </summary>
        public static void WriteFiles(Image4D image, string headerFilename, string dataFilename, bool compression,
            bool write2d = false, string rawFilename = "Unknown")
        {
            var keyValues = new Dictionary<string, List<string>>();
            rawFilename = new FileInfo(rawFilename).Name;

            if (!write2d)
            {
                keyValues = GenerateHeader(image,
                    rawFilename,
                    compression);
            }
            else
            {
                keyValues = GenerateHeader2D(image,
                    rawFilename,
                    compression);
            }

            var sb = new StringBuilder();
            foreach (var pair in keyValues)
            {
                string s = pair.Key + " =";
                foreach (string p in pair.Value)
                    s = s + " " + p;
                sb.AppendLine(s);
            }

            // WriteAllBytes replaces any existing file at headerFilename.
            System.IO.File.WriteAllBytes(headerFilename, Encoding.UTF8.GetBytes(sb.ToString()));

            // FileMode.Create truncates an existing data file, so a shorter image never leaves old
            // trailing bytes behind.
            using (var fs =
                new FileStream(dataFilename, FileMode.Create))
            using (var gzip = new GZipStream(fs, System.IO.Compression.
                CompressionLevel.Optimal))
            {
                // All voxel writes go through this chosen stream: the gzip wrapper when
                // compression is on, or the plain file stream when it is off.
                var stream = compression ? (Stream)gzip : fs;
                // leaveOpen keeps the chosen stream open when the writer is closed, so shutting
                // the streams down is left to the explicit gzip.Close and the using blocks.
                var bw = new BinaryWriter(stream, Encoding.Default, true);

                if (image.GetType() == typeof(Image4DFloat))
                {
                    Image4DFloat img = (Image4DFloat)image;
                    for (int i = 0; i < img.Count; i++)
                    {
                        bw.Write(img[i]);
                    }
                }
                else if (image.GetType() == typeof(Image4DBool))
                {
                    Image4DBool img = (Image4DBool)image;
                    for (int i = 0; i < img.Count; i++)
                    {
                        bw.Write(img[i]);
                    }
                }
                else if (image.GetType() == typeof(Image4DComplex))
                {
                    Image4DComplex img = (Image4DComplex)image;
                    for (int i = 0; i < img.Count; i++)
                    {
                        bw.Write(img[i].Real);
                        bw.Write(img[i].Imaginary);
                    }
                }
                else if (image.GetType() == typeof(Image4DVector3))
                {
                    Image4DVector3 img = (Image4DVector3)image;
                    for (int i = 0; i < img.Count; i++)
                    {
                        bw.Write(img[i][0]);
                        bw.Write(img[i][1]);
                        bw.Write(img[i][2]);
                    }
                }

                bw.Close();
                // gzip was created without leaveOpen, so closing it also closes fs; the using
                // blocks then dispose streams that are already closed, which Stream.Dispose
                // allows.
                gzip.Close();
            }
        }

        /// <summary>
        /// Writes a MHD file to the specified filename.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="filename">the specified savename, usually ends with .mhd</param>
        /// <param name="compression"></param>
        /// <param name="metadata"></param>
        public static void Write(Image4D image, string filename, bool compression, bool metadata, bool write2d)
        {
            // Only an exact lowercase ".mhd" suffix is removed before the names are built, so
            // "scan.mhd" becomes the base "scan", while "scan.MHD" keeps its suffix and becomes
            // "scan.MHD.mhd".
            if (filename.EndsWith(".mhd"))
            {
                filename = filename.Substring(0, filename.Length - ".mhd".Length);
            }

            // A compressed data file therefore ends in ".raw.gz" and an uncompressed one in
            // ".raw".
            string compressionExtension = compression ? ".gz" : "";

            // if the filenames already exist we add a guid to the name
            string rawFilename = filename + ".raw" + compressionExtension;
            string mhdFilename = filename + ".mhd";
            string metaDataFilename = filename + ".xml";
            // The loop repeats until none of the three names exists, drawing a new suffix each
            // time, so an earlier image is never overwritten; for example "scan" may become "scan
            // (xxxxxxxx).mhd" with matching .raw and .xml names.
            while (System.IO.File.Exists(rawFilename) || System.IO.File.Exists(mhdFilename) || System.IO.File.Exists(metaDataFilename))
            {
                // The first eight characters of the GUID string, which in its default format are
                // the hex digits before the first dash.
                string guid = Guid.NewGuid().ToString().Substring(0, 8);
                rawFilename = filename + " (" + guid + ").raw" + compressionExtension;
                mhdFilename = filename + " (" + guid + ").mhd";
                metaDataFilename = filename + " (" + guid + ").xml";
            }



            // An empty directory part means the current directory, which needs no creation;
            // otherwise missing folders are created before anything is written.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(mhdFilename)) && !Directory.Exists(Path.GetDirectoryName(mhdFilename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(mhdFilename));
            }

            if (metadata)
            {
                // The XML metadata is written under the same base name, which is the name Read
                // later derives with Path.ChangeExtension to find it.
                MetaDataXML.Write(image.Metadata, metaDataFilename);
            }

            // rawFilename is passed both as the path to write and as the header entry; WriteFiles
            // strips it to its file name for the header, which keeps the header portable.
            WriteFiles(image, mhdFilename, rawFilename, compression, write2d, rawFilename);

        }

        #endregion Public

        /// <summary>
        /// Get appropriate character based on which index supplied for each LAI orientation
        /// </summary>
        /// <param name="index">The index of the largest element in the orientation Vector3</param>
        /// <param name="v">The vector of direction cosines</param>
        /// <returns>A character representing L,R,P,A,S,I given a vector and index</returns>
        public static char GetAnatomicalOrient(int index, Vector3 v)
        {
            // The index selects the axis letter pair and the sign of that component selects the
            // letter: for x, positive gives 'R' and zero or negative gives 'L'; for y, 'A' or 'P';
            // for z, 'I' or 'S'. Any other index yields '?'. For example, index 1 with v = (0,
            // -0.9, 0.1) returns 'P'.
            if (index == 0)
            {
                if (v[index] > 0)
                    return 'R';
                return 'L';
            }
            else if (index == 1)
            {
                if (v[index] > 0)
                    return 'A';
                return 'P';
            }
            else if (index == 2)
            {
                if (v[index] > 0)
                    return 'I';
                return 'S';
            }

            return '?';

        }

        /// <summary>
        /// Builds the header for a single-slice, single-frame image, with two-value DimSize,
        /// ElementSpacing and Offset and a fixed identity TransformMatrix; only the three-letter
        /// AnatomicalOrientation still comes from the full 3x3 orientation.
        /// </summary>
        private static Dictionary<string, List<string>> GenerateHeader2D(Image4D image, string rawFilename, bool compression)
        {

            // These checks come first so that an image that cannot be flattened to 2D fails before
            // any header value is built.
            if (image.SizeT > 1)
            {
                throw new Exception("MHD 2D image with time dimension not supported.");
            }
            if (image.SizeZ > 1)
            {
                throw new Exception("Image has more than 1 slice, can't write as 2D MHD.");
            }


            Type imageType = image.GetType();

            // anatomical orientation 
            char[] ao = new char[3];

            // convert from ijk to RAI
            Vector3 PxPyPz = new Vector3(new double[] { 1, 0, 0 });
            // These are the unit x, y and z vectors; taking the dot product of an orientation
            // column with each of them just picks out that column's x, y and z components.
            Vector3 PxPyPz1 = new Vector3(new double[] { 0, 1, 0 });
            Vector3 PxPyPz2 = new Vector3(new double[] { 0, 0, 1 });

            //create vector for corresponding directions in RSL
            Vector3 RrCr2 = new Vector3(new double[] { image.Orientation[0, 0],
            image.Orientation[1, 0],
            image.Orientation[2, 0] });

            // RrCr2 holds column 0 of Orientation, RrCr1 holds column 1 and RrCr holds column 2,
            // so the numbering of these names runs opposite to the columns.
            Vector3 RrCr1 = new Vector3(new double[] { image.Orientation[0, 1],
            image.Orientation[1, 1],
            image.Orientation[2, 1] });

            Vector3 RrCr = new Vector3(new double[] { image.Orientation[0, 2],
            image.Orientation[1, 2],
            image.Orientation[2, 2] });

            // create direction cosine vectors
            Vector3 AGCr0 = new Vector3();
            Vector3 AGCr1 = new Vector3();
            Vector3 AGCr2 = new Vector3();

            // calculate direction cosines 
            AGCr0[0] = RrCr2.DotProduct(PxPyPz);
            // Each AGCr vector therefore ends up equal to one orientation column: AGCr0 is column
            // 0, AGCr1 is column 1 and AGCr2 is column 2. For example, column 0 = (0, 0, -1) gives
            // AGCr0 = (0, 0, -1).
            AGCr0[1] = RrCr2.DotProduct(PxPyPz1);
            AGCr0[2] = RrCr2.DotProduct(PxPyPz2);

            AGCr1[0] = RrCr1.DotProduct(PxPyPz);
            AGCr1[1] = RrCr1.DotProduct(PxPyPz1);
            AGCr1[2] = RrCr1.DotProduct(PxPyPz2);

            AGCr2[0] = RrCr.DotProduct(PxPyPz);
            AGCr2[1] = RrCr.DotProduct(PxPyPz1);
            AGCr2[2] = RrCr.DotProduct(PxPyPz2);

            // assign appropriate anatomical orientation codes
            ao[0] = GetAnatomicalOrient(AGCr0.AbsoluteMaxIndex(),
                AGCr0);

            // The index from AbsoluteMaxIndex picks the axis letter for each column and the sign
            // of that component picks the side; an identity orientation gives columns (1,0,0),
            // (0,1,0) and (0,0,1) and so the code "RAI".
            ao[1] = GetAnatomicalOrient(AGCr1.AbsoluteMaxIndex(),
                AGCr1);

            ao[2] = GetAnatomicalOrient(AGCr2.AbsoluteMaxIndex(),
                AGCr2);


            // Keys are written in this mixed case, while ParseHeader lowercases them on reading,
            // so their case does not matter for a round trip.
            var dict = new Dictionary<string, List<string>>();
            dict["ObjectType"] = new List<string>() { "Image" };
            dict["NDims"] = new List<string>() { "2" };
            dict["BinaryData"] = new List<string>() { "True" };
            dict["BinaryDataByteOrderMSB"] = new List<string>() { "False" };
            dict["CompressedData"] = new List<string>() { compression ? "True" : "False" };

            // The 2x2 identity is written whatever the image's orientation, so the in-plane
            // rotation is not stored in a 2D header.
            dict["TransformMatrix"] = new List<string>() { "1 0 0 1" };
            dict["CenterOfRotation"] = new List<string>() { "0", "0" };
            dict["AnatomicalOrientation"] = new List<string>() { new string(ao) };
            // The format "0.############" with the invariant culture prints up to twelve decimals
            // with a dot and drops trailing zeros; for example 0.5 prints as "0.5", 1.0 as "1" and
            // one third as "0.333333333333".
            dict["Offset"] = new List<string>() {
               image.Position[0].ToString("0.############", CultureInfo.InvariantCulture),
               image.Position[1].ToString("0.############", CultureInfo.InvariantCulture),
            };

            // Only the in-plane sizes and spacings are written; SizeZ and SizeT are known to be 1
            // from the checks above.
            dict["DimSize"] = new List<string>() { image.SizeX.ToString(), image.SizeY.ToString() };
            dict["ElementSpacing"] = new List<string>() {
                image.VoxelSizeX.ToString("0.############", CultureInfo.InvariantCulture),
                image.VoxelSizeY.ToString("0.############", CultureInfo.InvariantCulture) };
            // Float images are stored as MET_FLOAT, bool images as bytes, complex images as two
            // double channels and vectors as three double channels, which matches how
            // GetImage4DType maps channel counts back to types.
            if (imageType == typeof(Image4DFloat))
            {
                dict["ElementType"] = new List<string>() { "MET_FLOAT" };
                dict["ElementNumberOfChannels"] = new List<string>() { "1" };
            }
            else if (imageType == typeof(Image4DBool))
            {
                dict["ElementType"] = new List<string>() { "MET_UCHAR" };
                dict["ElementNumberOfChannels"] = new List<string>() { "1" };
            }
            else if (imageType == typeof(Image4DComplex))
            {
                dict["ElementType"] = new List<string>() { "MET_DOUBLE" };
                dict["ElementNumberOfChannels"] = new List<string>() { "2" };
            }
            else if (imageType == typeof(Image4DVector3))
            {
                dict["ElementType"] = new List<string>() { "MET_DOUBLE" };
                dict["ElementNumberOfChannels"] = new List<string>() { "3" };
            }
            // ImageName can hold spaces; reading rejoins its space-separated values into one name.
            dict["ImageName"] = new List<string>() { image.Name };
            dict["ElementDataFile"] = new List<string>() {
                rawFilename
            };
            return dict;
        }

        /// <summary>
        /// Builds the 3D header, or a 4D header when SizeT is greater than 1, from the image's
        /// orientation, position, sizes, spacing and, for 4D, its frame offsets; every geometric
        /// list grows from three to four values in the 4D case.
        /// </summary>
        public static Dictionary<string, List<string>> GenerateHeader(Image4D image, string rawFilename, bool compression)
        {
            Type imageType = image.GetType();

            // anatomical orientation 
            char[] ao = new char[3];

            // convert from ijk to RAI
            Vector3 PxPyPz = new Vector3(new double[] { 1, 0, 0 });
            Vector3 PxPyPz1 = new Vector3(new double[] { 0, 1, 0 });
            Vector3 PxPyPz2 = new Vector3(new double[] { 0, 0, 1 });

            //create vector for corresponding directions in RSL
            Vector3 RrCr2 = new Vector3(new double[] { image.Orientation[0, 0],
            image.Orientation[1, 0],
            image.Orientation[2, 0] });

            Vector3 RrCr1 = new Vector3(new double[] { image.Orientation[0, 1],
            image.Orientation[1, 1],
            image.Orientation[2, 1] });

            Vector3 RrCr = new Vector3(new double[] { image.Orientation[0, 2],
            image.Orientation[1, 2],
            image.Orientation[2, 2] });

            // create direction cosine vectors
            Vector3 AGCr0 = new Vector3();
            Vector3 AGCr1 = new Vector3();
            Vector3 AGCr2 = new Vector3();

            // calculate direction cosines 
            AGCr0[0] = RrCr2.DotProduct(PxPyPz);
            AGCr0[1] = RrCr2.DotProduct(PxPyPz1);
            AGCr0[2] = RrCr2.DotProduct(PxPyPz2);

            AGCr1[0] = RrCr1.DotProduct(PxPyPz);
            AGCr1[1] = RrCr1.DotProduct(PxPyPz1);
            AGCr1[2] = RrCr1.DotProduct(PxPyPz2);

            AGCr2[0] = RrCr.DotProduct(PxPyPz);
            AGCr2[1] = RrCr.DotProduct(PxPyPz1);
            AGCr2[2] = RrCr.DotProduct(PxPyPz2);

            // assign appropriate anatomical orientation codes
            ao[0] = GetAnatomicalOrient(AGCr0.AbsoluteMaxIndex(),
                AGCr0);
            ao[1] = GetAnatomicalOrient(AGCr1.AbsoluteMaxIndex(),
                AGCr1);
            ao[2] = GetAnatomicalOrient(AGCr2.AbsoluteMaxIndex(),
                AGCr2);


            var dict = new Dictionary<string, List<string>>();
            dict["ObjectType"] = new List<string>() { "Image" };
            dict["NDims"] = new List<string>() { image.SizeT > 1 ? "4" : "3" };  // if we have more than 1 time point we write as 4d, else 3d
            dict["BinaryData"] = new List<string>() { "True" };
            dict["BinaryDataByteOrderMSB"] = new List<string>() { "False" };
            dict["CompressedData"] = new List<string>() { compression ? "True" : "False" };

            // The nine values are the orientation written column by column; Read fills o[0,0],
            // o[1,0] and o[2,0] from the first three values and so on, so the matrix comes back
            // unchanged.
            if (image.SizeT <= 1)
            {
                dict["TransformMatrix"] = new List<string>() {
                    image.Orientation[0, 0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1, 0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2, 0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[0, 1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1, 1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2, 1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[0, 2].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1, 2].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2, 2].ToString("0.############", CultureInfo.InvariantCulture),
                };
            }
            else // we write 3d matrix and time offset
            {
                // The 3x3 orientation is placed in a 4x4 matrix with zeros for the time row and
                // column and 1 in the last place, so the 16 values run column by column; Read
                // takes indices 0–2, 4–6 and 8–10 and skips the rest.
                dict["TransformMatrix"] = new List<string>() {
                    image.Orientation[0, 0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1, 0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2, 0].ToString("0.############", CultureInfo.InvariantCulture),
                    "0", //  time offset
                    image.Orientation[0, 1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1, 1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2, 1].ToString("0.############", CultureInfo.InvariantCulture),
                    "0", // time offset
                    image.Orientation[0, 2].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1, 2].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2, 2].ToString("0.############", CultureInfo.InvariantCulture),
                    "0",  // time offset
                    "0", // time offset
                    "0", // time offset
                    "0", // time offset
                    "1" // time offset
                };
            }
            // The center of rotation is always zero, with one extra entry for the time axis in the
            // 4D case.
            if (image.SizeT <= 1)
            {
                dict["CenterOfRotation"] = new List<string>() { "0", "0", "0" };
            }
            else
            {
                dict["CenterOfRotation"] = new List<string>() { "0", "0", "0", "0" };
            }
            dict["AnatomicalOrientation"] = new List<string>() { new string(ao) };
            // The position is written as the origin; the 4D form adds a time origin of 0, which
            // Read does not parse because it only reads up to three offset values.
            if (image.SizeT <= 1)
            {
                dict["Offset"] = new List<string>() {
                                image.Position[0].ToString("0.############", CultureInfo.InvariantCulture),
                                image.Position[1].ToString("0.############", CultureInfo.InvariantCulture),
                                image.Position[2].ToString("0.############", CultureInfo.InvariantCulture)
                };
            }
            else // write 4d offset infos
            {
                dict["Offset"] = new List<string>() {
                                image.Position[0].ToString("0.############", CultureInfo.InvariantCulture),
                                image.Position[1].ToString("0.############", CultureInfo.InvariantCulture),
                                image.Position[2].ToString("0.############", CultureInfo.InvariantCulture),
                                "0"
                };
            }


            // For 4D the time axis adds a fourth size and a fourth spacing; that spacing is the
            // second frame's offset in seconds, which equals the frame interval only when the
            // first frame starts at zero.
            if (image.SizeT > 1)
            {
                dict["DimSize"] = new List<string>() { image.SizeX.ToString(), image.SizeY.ToString(), image.SizeZ.ToString(), image.SizeT.ToString() };
                dict["ElementSpacing"] = new List<string>() {
                image.VoxelSizeX.ToString("0.############", CultureInfo.InvariantCulture),
                image.VoxelSizeY.ToString("0.############", CultureInfo.InvariantCulture),
                image.VoxelSizeZ.ToString("0.############", CultureInfo.InvariantCulture),
                image.TimeOffset[1].TotalSeconds.ToString("0.############", CultureInfo.InvariantCulture),
                };
                dict["FrameOffset"] = new List<string>(); // always write frame offsets, so they can be read by mice even though mhd doesnt support it
                // One value per entry in TimeOffset, in seconds; Read prefers these over the
                // fourth spacing value when FrameOffset is present.
                foreach (var item in image.TimeOffset)
                {
                    dict["FrameOffset"].Add(item.TotalSeconds.ToString("0.############", CultureInfo.InvariantCulture));
                }
            }
            else
            {
                dict["DimSize"] = new List<string>() { image.SizeX.ToString(), image.SizeY.ToString(), image.SizeZ.ToString() };
                dict["ElementSpacing"] = new List<string>() {
                image.VoxelSizeX.ToString("0.############", CultureInfo.InvariantCulture),
                image.VoxelSizeY.ToString("0.############", CultureInfo.InvariantCulture),
                image.VoxelSizeZ.ToString("0.############", CultureInfo.InvariantCulture)
                    };
            }
            // The same element-type mapping as the 2D header, so both layouts are decoded by the
            // same GetImage4DType rules.
            if (imageType == typeof(Image4DFloat))
            {
                dict["ElementType"] = new List<string>() { "MET_FLOAT" };
                dict["ElementNumberOfChannels"] = new List<string>() { "1" };
            }
            else if (imageType == typeof(Image4DBool))
            {
                dict["ElementType"] = new List<string>() { "MET_UCHAR" };
                dict["ElementNumberOfChannels"] = new List<string>() { "1" };
            }
            else if (imageType == typeof(Image4DComplex))
            {
                dict["ElementType"] = new List<string>() { "MET_DOUBLE" };
                dict["ElementNumberOfChannels"] = new List<string>() { "2" };
            }
            else if (imageType == typeof(Image4DVector3))
            {
                dict["ElementType"] = new List<string>() { "MET_DOUBLE" };
                dict["ElementNumberOfChannels"] = new List<string>() { "3" };
            }
            dict["ImageName"] = new List<string>() { image.Name };
            dict["ElementDataFile"] = new List<string>() {
                rawFilename
            };
            return dict;
        }



        /// <summary>
        /// Reads MHD from the specified filename.
        /// </summary>
        /// <param name="filename">path to the mhd file to read</param>
        /// <returns>returns the image read in from the .mhd file</returns>
        public static Image4D Read(string filename)
        {

            // The FileInfo serves both the existence check and, below, the default image name and
            // the directory that the data file is resolved against.
            FileInfo fileForSize = new FileInfo(filename);

            if (!fileForSize.Exists)
            {
                throw new Exception("Could not parse MHD.");
            }

            // Parsing the header throws if its object type is anything but image, or if a key
            // appears twice.
            var header = ReadHeader(filename);

            // The type is decided before the dimension check below, and GetImage4DType already
            // requires the ndims key, so a header without NDims fails there.
            var imageType = GetImage4DType(header);

            // support 2,3,4 dimensions. if its in an unsupported format, provide the user some help
            if (header.ContainsKey("ndims") && (header["ndims"][0] != "2" && header["ndims"][0] != "3" && header["ndims"][0] != "4"))
            {
                throw new Exception("Invalid number of dimensions, only 3 and 4 dimensions are supported.");

            }


            // orientation and position
            Matrix3 o = Matrix3.Identity;
            Vector3 p = Vector3.Zero;

            // resolution and dimensions
            var rx = 1.0;
            var ry = 1.0;
            var rz = 1.0;
            int dx = 1;
            int dy = 1;
            int dz = 1;
            int dt = 1;
            // time offset
            var ft = 1.0;
            // binary data
            bool compressed = false;

            // file info
            string name = fileForSize.Name;

            // values for misc.
            var values = new List<string>();

            // NDims and ElementNumberOfChannels are read without a key check; the channel count
            // always exists because ParseHeader inserts a default of 1.
            var ndims = int.Parse(header["ndims"][0], NumberStyles.Any, CultureInfo.InvariantCulture);
            var elementChannels = int.Parse(header["elementnumberofchannels"][0]);

            //// parse the data

            // transform
            if (header.ContainsKey("transformmatrix"))
            {
                values = header["transformmatrix"];
                // For 2D only the upper-left 2x2 block of the identity is replaced; a header with
                // fewer values than its NDims calls for throws on the missing index.
                if (ndims == 2) // 2D
                {
                    o[0, 0] = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 0] = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);

                    o[0, 1] = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 1] = double.Parse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                else if (ndims == 3) // 3D
                {
                    o[0, 0] = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 0] = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 0] = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);

                    o[0, 1] = double.Parse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 1] = double.Parse(values[4], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 1] = double.Parse(values[5], NumberStyles.Any, CultureInfo.InvariantCulture);

                    o[0, 2] = double.Parse(values[6], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 2] = double.Parse(values[7], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 2] = double.Parse(values[8], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                else if (ndims == 4) // 4D
                {
                    // In the 4x4 layout every fourth value belongs to the time axis, so these
                    // indices skip 3 and 7, matching what GenerateHeader writes.
                    o[0, 0] = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 0] = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 0] = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                    // 3 = time offset

                    o[0, 1] = double.Parse(values[4], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 1] = double.Parse(values[5], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 1] = double.Parse(values[6], NumberStyles.Any, CultureInfo.InvariantCulture);
                    // 7 = time offset

                    o[0, 2] = double.Parse(values[8], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 2] = double.Parse(values[9], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 2] = double.Parse(values[10], NumberStyles.Any, CultureInfo.InvariantCulture);
                    // 11... 12, 13, 14, 15 = time offset
                }
            }

            // name
            if (header.ContainsKey("imagename"))
            {
                values = header["imagename"];
                // ParseHeader splits on spaces and drops empty parts, so a name is rejoined with
                // single spaces; for example a stored "my  scan" comes back as "my scan".
                name = string.Join(" ", values);
            }

            // compression
            if (header.ContainsKey("compresseddata"))
            {
                values = header["compresseddata"];
                // bool.Parse accepts "True" or "False" in any letter case, so the "True"/"False"
                // written by GenerateHeader parse; any other text throws a FormatException.
                compressed = bool.Parse(values[0]);
            }

            // compression
            if (header.ContainsKey("compresseddata"))
            {
                values = header["compresseddata"];
                compressed = bool.Parse(values[0]);
            }

            // offset
            if (header.ContainsKey("offset"))
            {
                values = header["offset"];
                p[0] = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                p[1] = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                // Only 3D and 4D headers carry a z value; a 2D image keeps the default z position
                // of 0.
                if (ndims > 2) // 3D
                {
                    p[2] = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
            }

            // spacing
            if (header.ContainsKey("elementspacing"))
            {
                values = header["elementspacing"];
                rx = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                ry = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                if (ndims > 2) // 3D
                {
                    rz = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                // The presence of a fourth spacing value is decided by counting values, not by
                // ndims; that fourth value becomes the frame interval ft used when FrameOffset is
                // absent.
                if (values.Count == 4) // 4D
                {
                    ft = double.Parse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                }

            }

            // dimsize
            bool channelImage = false;
            if (header.ContainsKey("dimsize"))
            {
                values = header["dimsize"];
                dx = int.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                dy = int.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                if (ndims > 2) // 3D
                {
                    dz = int.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                // As with spacing, the time size is taken whenever a fourth value exists, whatever
                // NDims says.
                if (values.Count == 4) // 4D
                {

                    dt = int.Parse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                // A 3D header with more than three channels stores one frame per channel; for
                // example ElementNumberOfChannels 10 with DimSize 64 64 30 gives dt = 10, and this
                // replaces any fourth DimSize value. GetImage4DType maps such a header to
                // Image4DFloat.
                if (ndims == 3 && elementChannels > 3) // if we got a channel image (4th dimension is being stored in channel information)
                {
                    channelImage = true;
                    dt = elementChannels;
                }
            }

            // raw file
            var rawFile = ResolveDataFile(fileForSize.DirectoryName, header["elementdatafile"][0]);

            // binary format
            string elementType = header["elementtype"][0].ToLower();

            // time points
            TimeSpan[] timeOffset = new TimeSpan[dt];
            // With FrameOffset, each frame takes its own value in seconds, and a list shorter than
            // dt throws on the missing index while extra values are ignored; without it, frames
            // are evenly spaced, so ft = 2.5 and dt = 3 give 0, 2.5 and 5 seconds.
            if (header.ContainsKey("frameoffset"))
            {
                values = header["frameoffset"];
                for (int i = 0; i < dt; i++)
                {
                    timeOffset[i] =
                        TimeSpan.FromSeconds(double.Parse(values[i], NumberStyles.Any, CultureInfo.InvariantCulture));
                }
            }
            else
            {
                for (int i = 0; i < dt; i++)
                {
                    timeOffset[i] = TimeSpan.FromSeconds(ft * i);
                }
            }

            // metadata
            MetaData metaData = null;
            // The metadata sidecar shares the header's base name with an .xml extension; if that
            // file is absent the image gets null metadata.
            var metaDataFilename = Path.ChangeExtension(filename, ".xml");
            if (File.Exists(metaDataFilename))
            {
                metaData = MetaDataXML.Read(metaDataFilename);
            }
            // bind read into the appropriate image type... :-(

            using (FileStream stream = new FileStream(rawFile, FileMode.Open, FileAccess.Read))
            {
                if (imageType == typeof(Image4DFloat))
                {
                    // The image is allocated empty with the parsed geometry, and ReadBinary then
                    // fills its voxels in place.
                    Image4DFloat img = Image4DFloat.CreateEmpty(
                        name,
                        dx, dy, dz, dt,
                        rx, ry, rz,
                        p,
                        o,
                        metaData,
                        timeOffset);

                    // Only the float path passes channelImage, since GetImage4DType routes channel
                    // images only to Image4DFloat.
                    ReadBinary(img, elementType, img.Count, stream, compressed, channelImage);
                    return img;
                }

                // Boolean ----------------------------------------------------------------------------
                else if (imageType == typeof(Image4DBool))
                {
                    var img = Image4DBool.CreateEmpty(
                        name,
                        dx, dy, dz, dt,
                        rx, ry, rz,
                        p,
                        o,
                        metaData,
                        timeOffset
                        );

                    ReadBinary(img, elementType, img.Count, stream, compressed);
                    return img;
                }

                // Complex ----------------------------------------------------------------------------

                else if (imageType == typeof(Image4DComplex))
                {
                    var img = Image4DComplex.CreateEmpty(
                        name,
                        dx, dy, dz, dt,
                        rx, ry, rz,
                        p,
                        o,
                        metaData,
                        timeOffset
                        );

                    ReadBinary(img, elementType, img.Count, stream, compressed);

                    return img;
                }

                // Vector3 ----------------------------------------------------------------------------

                else if (imageType == typeof(Image4DVector3))
                {
                    var img = Image4DVector3.CreateEmpty(
                        name,
                        dx, dy, dz, dt,
                        rx, ry, rz,
                        p,
                        o,
                        metaData,
                        timeOffset
                        );

                    ReadBinary(img, elementType, img.Count, stream, compressed);

                    return img;
                }
            }

            throw new Exception("Unknown error.");
        }

        /// <summary>
        /// Applies the same parsing as the file overload to a header and data held in memory; the
        /// name argument is used unless the header has ImageName, the ElementDataFile entry is
        /// ignored, and the metadata comes from the caller instead of a sidecar file.
        /// </summary>
        public static Image4D Read(string name, byte[] head, byte[] data, MetaData metaData)
        {
            // The header bytes are decoded as UTF-8 and split on any line-ending style before
            // ParseHeader sees them.
            var header = ReadHeader(head);

            var imageType = GetImage4DType(header);

            // support 2,3,4 dimensions. if its in an unsupported format, provide the user some help
            if (header.ContainsKey("ndims") && (header["ndims"][0] != "2" && header["ndims"][0] != "3" && header["ndims"][0] != "4"))
            {
                throw new Exception("Invalid number of dimensions, only 3 and 4 dimensions are supported.");

            }

            // orientation and position
            Matrix3 o = Matrix3.Identity;
            Vector3 p = Vector3.Zero;

            // resolution and dimensions
            var rx = 1.0;
            var ry = 1.0;
            var rz = 1.0;
            int dx = 1;
            int dy = 1;
            int dz = 1;
            int dt = 1;
            // time offset
            var ft = 1.0;
            // binary data
            bool compressed = false;

            // values for misc.
            var values = new List<string>();

            // As in the file overload, these two keys are read without a presence check: ndims
            // must exist, and ParseHeader always supplies a channel count.
            var ndims = int.Parse(header["ndims"][0], NumberStyles.Any, CultureInfo.InvariantCulture);
            var elementChannels = int.Parse(header["elementnumberofchannels"][0]);

            //// parse the data

            // transform
            if (header.ContainsKey("transformmatrix"))
            {
                values = header["transformmatrix"];
                if (ndims == 2) // 2D
                {
                    o[0, 0] = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 0] = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);

                    o[0, 1] = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 1] = double.Parse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                else if (ndims == 3) // 3D
                {
                    o[0, 0] = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 0] = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 0] = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);

                    o[0, 1] = double.Parse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 1] = double.Parse(values[4], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 1] = double.Parse(values[5], NumberStyles.Any, CultureInfo.InvariantCulture);

                    o[0, 2] = double.Parse(values[6], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 2] = double.Parse(values[7], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 2] = double.Parse(values[8], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                else if (ndims == 4) // 4D
                {
                    o[0, 0] = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 0] = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 0] = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                    // 3 = time offset

                    o[0, 1] = double.Parse(values[4], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 1] = double.Parse(values[5], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 1] = double.Parse(values[6], NumberStyles.Any, CultureInfo.InvariantCulture);
                    // 7 = time offset

                    o[0, 2] = double.Parse(values[8], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[1, 2] = double.Parse(values[9], NumberStyles.Any, CultureInfo.InvariantCulture);
                    o[2, 2] = double.Parse(values[10], NumberStyles.Any, CultureInfo.InvariantCulture);
                    // 11... 12, 13, 14, 15 = time offset
                }
            }

            // name
            if (header.ContainsKey("imagename"))
            {
                values = header["imagename"];
                // name here is the caller's argument, which ImageName overrides when present.
                name = string.Join(" ", values);
            }

            // compression
            if (header.ContainsKey("compresseddata"))
            {
                values = header["compresseddata"];
                compressed = bool.Parse(values[0]);
            }

            // compression
            if (header.ContainsKey("compresseddata"))
            {
                values = header["compresseddata"];
                compressed = bool.Parse(values[0]);
            }

            // offset
            if (header.ContainsKey("offset"))
            {
                values = header["offset"];
                p[0] = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                p[1] = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                if (ndims > 2) // 3D
                {
                    p[2] = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
            }

            // spacing
            if (header.ContainsKey("elementspacing"))
            {
                values = header["elementspacing"];
                rx = double.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                ry = double.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                if (ndims > 2) // 3D
                {
                    rz = double.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                if (values.Count == 4) // 4D
                {
                    ft = double.Parse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                }

            }

            // dimsize
            bool channelImage = false;
            if (header.ContainsKey("dimsize"))
            {
                values = header["dimsize"];
                dx = int.Parse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                dy = int.Parse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                if (ndims > 2) // 3D
                {
                    dz = int.Parse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                if (values.Count == 4) // 4D
                {

                    dt = int.Parse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                if (ndims == 3 && elementChannels > 3) // if we got a channel image (4th dimension is being stored in channel information)
                {
                    channelImage = true;
                    dt = elementChannels;
                }
            }

            // binary format
            string elementType = header["elementtype"][0].ToLower();

            // time points
            TimeSpan[] timeOffset = new TimeSpan[dt];
            if (header.ContainsKey("frameoffset"))
            {
                values = header["frameoffset"];
                for (int i = 0; i < dt; i++)
                {
                    timeOffset[i] =
                        TimeSpan.FromSeconds(double.Parse(values[i], NumberStyles.Any, CultureInfo.InvariantCulture));
                }
            }
            else
            {
                for (int i = 0; i < dt; i++)
                {
                    timeOffset[i] = TimeSpan.FromSeconds(ft * i);
                }
            }

            // bind read into the appropriate image type... :-(
            using (MemoryStream stream = new MemoryStream(data))
            {
                if (imageType == typeof(Image4DFloat))
                {
                    Image4DFloat img = Image4DFloat.CreateEmpty(
                        name,
                        dx, dy, dz, dt,
                        rx, ry, rz,
                        p,
                        o,
                        metaData,
                        timeOffset);

                    ReadBinary(img, elementType, img.Count, stream, compressed, channelImage);
                    return img;
                }

                // Boolean ----------------------------------------------------------------------------
                else if (imageType == typeof(Image4DBool))
                {
                    var img = Image4DBool.CreateEmpty(
                        name,
                        dx, dy, dz, dt,
                        rx, ry, rz,
                        p,
                        o,
                        metaData,
                        timeOffset
                        );

                    ReadBinary(img, elementType, img.Count, stream, compressed);
                    return img;
                }

                // Complex ----------------------------------------------------------------------------

                else if (imageType == typeof(Image4DComplex))
                {
                    var img = Image4DComplex.CreateEmpty(
                        name,
                        dx, dy, dz, dt,
                        rx, ry, rz,
                        p,
                        o,
                        metaData,
                        timeOffset
                        );

                    ReadBinary(img, elementType, img.Count, stream, compressed);

                    return img;
                }

                // Vector3 ----------------------------------------------------------------------------

                else if (imageType == typeof(Image4DVector3))
                {
                    var img = Image4DVector3.CreateEmpty(
                        name,
                        dx, dy, dz, dt,
                        rx, ry, rz,
                        p,
                        o,
                        metaData,
                        timeOffset
                        );

                    ReadBinary(img, elementType, img.Count, stream, compressed);

                    return img;
                }
            }

            throw new Exception("Unknown error.");
        }

        /// <summary>
        /// Fills newImage by reading voxels sequentially from byteStream, converting each stored
        /// element type to the image's own voxel type. The count argument is not consulted, since
        /// the loops run to the image's own Count. Disposing the reader at the end also closes
        /// byteStream.
        /// </summary>
        private static void ReadBinary(Image4D newImage, string elementType, int count, Stream byteStream, bool compress, bool channelImage = false)
        {
            Stream bs = byteStream;

            if (compress)
            {
                // The decompressing wrapper owns byteStream, so disposing the reader closes both
                // streams.
                bs = new GZipStream(byteStream, CompressionMode.Decompress);
            }

            using (var br = new BinaryReader(bs))
            {
                Type imgType = newImage.GetType();

                if (imgType == typeof(Image4DFloat))
                {
                    Image4DFloat img = (Image4DFloat)newImage;

                    switch (elementType)
                    {
                        case "met_float":
                            // Float images honour the channel layout for every element type. The
                            // other cases map each read position through ChannelIndex.
                            if (channelImage)
                            {
                                // In a channel image the file stores all frames of voxel 0, then
                                // all frames of voxel 1, and so on, so the outer loop runs over
                                // voxels and the inner loop over frames; with SizeT = 3, the first
                                // three floats go to voxel 0 of frames 0, 1 and 2.
                                for (int sizeT = 0; sizeT < img.CountVolume; sizeT++)
                                {
                                    for (int sizeC = 0; sizeC < img.SizeT; sizeC++)
                                    {
                                        img[img.GetFirstIndexFrame(sizeC) + sizeT] = br.ReadSingle();
                                    }
                                }
                            }
                            else
                            {
                                // Without channels, the file order is the image's own linear
                                // order, so values are copied index by index.
                                for (int i = 0; i < img.Count; i++)
                                {
                                    img[i] = br.ReadSingle();
                                }
                            }

                            break;

                        case "met_double":
                            for (int i = 0; i < img.Count; i++)
                            {
                                // Each stored double is narrowed to float, and ChannelIndex moves
                                // it to the right frame when the file is a channel image;
                                // otherwise the index is unchanged.
                                img[ChannelIndex(img, i, channelImage)] = (float)br.ReadDouble();
                            }
                            break;

                        case "met_int":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[ChannelIndex(img, i, channelImage)] = (float)br.ReadInt32();
                            }
                            break;

                        case "met_uint":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[ChannelIndex(img, i, channelImage)] = (float)br.ReadUInt32();
                            }
                            break;

                        case "met_short":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[ChannelIndex(img, i, channelImage)] = (float)br.ReadInt16();
                            }
                            break;

                        case "met_ushort":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[ChannelIndex(img, i, channelImage)] = (float)br.ReadUInt16();
                            }
                            break;

                        case "met_char":
                            for (int i = 0; i < img.Count; i++)
                            {
                                // Signed bytes are widened to float, so stored values from -128 to
                                // 127 keep their sign.
                                img[ChannelIndex(img, i, channelImage)] = br.ReadSByte();
                            }
                            break;

                        case "met_uchar":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[ChannelIndex(img, i, channelImage)] = br.ReadByte();
                            }
                            break;

                        default:
                            throw new Exception("Unsupported element type.");
                    }
                }
                else if (imgType == typeof(Image4DBool))
                {
                    // Bool images ignore the element type and read exactly one byte per voxel,
                    // turning any non-zero byte into true; this matches the byte that BinaryWriter
                    // writes for each bool.
                    Image4DBool img = (Image4DBool)newImage;
                    for (int i = 0; i < img.Count; i++)
                    {
                        img[i] = br.ReadByte() > 0;
                    }
                }
                else if (imgType == typeof(Image4DComplex))
                {
                    Image4DComplex img = (Image4DComplex)newImage;
                    switch (elementType)
                    {
                        case "met_float":
                            for (int i = 0; i < img.Count; i++)
                            {
                                // C# evaluates arguments left to right, so the first value read is
                                // the real part and the second the imaginary part, which is the
                                // order the writers use.
                                img[i] = new Complex(br.ReadSingle(), br.ReadSingle());
                            }
                            break;

                        case "met_double":
                            for (int i = 0; i < img.Count; i++)
                            {
                                // Two 8-byte reads per voxel, matching the MET_DOUBLE layout with
                                // two channels that GenerateFiles and WriteFiles produce.
                                img[i] = new Complex(br.ReadDouble(), br.ReadDouble());
                            }
                            break;

                        case "met_int":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Complex(br.ReadInt32(), br.ReadInt32());
                            }
                            break;

                        case "met_uint":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Complex(br.ReadUInt32(), br.ReadUInt32());
                            }
                            break;

                        case "met_short":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Complex(br.ReadInt16(), br.ReadInt16());
                            }
                            break;

                        case "met_ushort":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Complex(br.ReadUInt16(), br.ReadUInt16());
                            }
                            break;

                        case "met_char":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Complex(br.ReadSByte(), br.ReadSByte());
                            }
                            break;

                        case "met_uchar":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Complex(br.ReadByte(), br.ReadByte());
                            }
                            break;

                        default:
                            throw new Exception("Unsupported element type.");
                    }
                }
                else if (imgType == typeof(Image4DVector3))
                {
                    Image4DVector3 img = (Image4DVector3)newImage;
                    switch (elementType)
                    {
                        case "met_float":
                            for (int i = 0; i < img.Count; i++)
                            {
                                // Arguments are evaluated left to right, so the three consecutive
                                // values become the x, y and z components in file order.
                                img[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                            }
                            break;

                        case "met_double":
                            for (int i = 0; i < img.Count; i++)
                            {
                                // Three doubles per voxel, the layout that the writers produce for
                                // Vector3 images.
                                img[i] = new Vector3(br.ReadDouble(), br.ReadDouble(), br.ReadDouble());
                            }
                            break;

                        case "met_int":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Vector3(br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
                            }
                            break;

                        case "met_uint":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Vector3(br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32());
                            }
                            break;

                        case "met_short":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Vector3(br.ReadInt16(), br.ReadInt16(), br.ReadInt16());
                            }
                            break;

                        case "met_ushort":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Vector3(br.ReadUInt16(), br.ReadUInt16(), br.ReadUInt16());
                            }
                            break;

                        case "met_char":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Vector3(br.ReadSByte(), br.ReadSByte(), br.ReadSByte());
                            }
                            break;

                        case "met_uchar":
                            for (int i = 0; i < img.Count; i++)
                            {
                                img[i] = new Vector3(br.ReadByte(), br.ReadByte(), br.ReadByte());
                            }
                            break;

                        default:
                            throw new Exception("Unsupported element type.");
                    }
                }
            }
        }

        /// <summary>
        /// Maps the header to an image class: 2 channels give complex, 3 give Vector3, 1 channel
        /// gives bool for MET_UCHAR and float otherwise, and more than 3 channels give float only
        /// when NDims is 3. For example, 4 channels with NDims 4 throws. A header without NDims
        /// fails with a missing-key error.
        /// </summary>
        private static Type GetImage4DType(Dictionary<string, List<string>> header)
        {
            if (header.ContainsKey("elementtype") && header.ContainsKey("elementnumberofchannels"))
            {
                string elementType = header["elementtype"][0].ToLower();
                int channels = int.Parse(header["elementnumberofchannels"][0]);
                int ndims = int.Parse(header["ndims"][0]);

                // The channel count is checked before the element type, so a 2- or 3-channel
                // header maps to complex or Vector3 whatever its element type; ReadBinary then
                // converts each stored value.
                if (channels == 2)
                {
                    return typeof(Image4DComplex);
                }

                if (channels == 3)
                {
                    return typeof(Image4DVector3);
                }

                if (channels == 1)
                {
                    // A single-channel MET_UCHAR image is always read as a bool image, so byte
                    // values other than 0 collapse to true.
                    if (elementType == "met_uchar")
                    {
                        return typeof(Image4DBool);
                    }
                    else
                    {
                        return typeof(Image4DFloat);
                    }
                }
                if (channels > 3 && ndims == 3)
                {
                    return typeof(Image4DFloat);
                }
            }

            throw new Exception("Could not determine correct MICE-type for MHD-file.");
        }

        /// <summary>
        /// Turns header lines into a dictionary with lowercase keys: each line has " =" removed, is
        /// trimmed and split on single spaces, and its first token is the key. A line written as
        /// "Key=Value" without spaces therefore becomes the single key "key=value". Blank lines are
        /// skipped, and a repeated key makes Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, List<string>> ParseHeader(string[] lines)
        {
            var R = new Dictionary<string, List<string>>();

            foreach (var line in lines)
            {
                var parts = line.Replace(" =", "").Trim().Split(' ');

                var key = parts[0].Trim().ToLower();

                // ElementDataFile values may contain spaces, so its tokens are joined back into
                // one string instead of being kept as separate values.
                if (key == "elementdatafile")
                {
                    // this is a special case IO filenames with spaces
                    parts = line.Replace(" =", "").Trim().Split(' ');

                    // The first slot only stands in for the key, so that the loop below, which
                    // starts at index 1, sees the joined file name as the single value.
                    var value = new string[] { "elementdatafile", "" };

                    // Joining with spaces keeps inner runs of spaces, because empty tokens are
                    // added too; for example "my  scan.raw" is rebuilt with its double space, and
                    // the trailing space is trimmed off below.
                    for (int v = 1; v < parts.Length; v++)
                    {
                        value[1] += parts[v] + " ";
                    }
                    parts = value;
                }

                if (key.Length > 0)
                {
                    var values = new List<string>();
                    for (int v = 1; v < parts.Length; v++)
                    {
                        // Empty tokens produced by repeated spaces are dropped, so "64  64" yields
                        // two values.
                        if (parts[v].Trim().Length > 0)
                        {
                            values.Add(parts[v].Trim());
                        }
                    }
                    R.Add(parts[0].Trim().ToLower(), values);
                }
            }

            // A header without ObjectType is treated as an image; any other object type is
            // rejected below.
            if (!R.ContainsKey("objecttype"))
            {
                R.Add("objecttype", new List<string>() { "image" });
            }

            if (R["objecttype"][0].ToLower() == "image")
            {
                // Headers that omit ElementNumberOfChannels get 1, which is why Read can index
                // this key without a check.
                if (!R.ContainsKey("elementnumberofchannels"))
                {
                    R.Add("elementnumberofchannels", new List<string>() { "1" });
                }
                return R;
            }
            else
            {
                throw new Exception("Missing or unsupported object type in MHD header");
            }
        }

        /// <summary>
        /// Maps the i-th value in a channel-layout file to its place in the image: the frame is i %
        /// SizeT and the voxel is i / SizeT. For example, with SizeT = 3, i = 7 goes to frame 1,
        /// voxel 2, at GetFirstIndexFrame(1) + 2.
        /// </summary>
        private static int ChannelIndex(Image4DFloat img, int i, bool channelImage)
        {
            if (!channelImage)
            {
                return i;
            }
            return img.GetFirstIndexFrame(i % img.SizeT) + i / img.SizeT;
        }

        private static string ResolveDataFile(string headerDirectory, string dataFile)
        {
            // The trailing separator is added so that the prefix check below cannot accept a
            // sibling folder whose name starts the same way, such as "data2" when the header
            // folder is "data".
            string baseDir = Path.GetFullPath(headerDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            // Path.Combine returns dataFile unchanged when it is absolute, and GetFullPath
            // resolves any ".." segments, so both cases are caught by the prefix test.
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, dataFile));
            // The comparison ignores case; any data path that resolves outside the header's folder
            // is rejected with the same message used for a missing header file.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Could not parse MHD.");
            }
            return fullPath;
        }

        private static Dictionary<string, List<string>> ReadHeader(string filename)
        {
            // ReadAllLines splits on any line-ending style and removes the line breaks.
            string[] lines = System.IO.File.ReadAllLines(filename);
            return ParseHeader(lines);
        }

        private static Dictionary<string, List<string>> ReadHeader(byte[] bytes)
        {
            // The split accepts Windows, old Mac and Unix line endings, matching what ReadAllLines
            // does for the file overload.
            string[] lines = Regex.Split(Encoding.UTF8.GetString(bytes), "\r\n|\r|\n");
            return ParseHeader(lines);
        }
    }
}
