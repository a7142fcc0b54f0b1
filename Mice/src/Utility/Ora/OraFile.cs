/*
 * Reads a volume described by an XML header that points to an MHD file. ReadHeader fills the
 * sizes, spacing, origin, rotation, rescale values and MHD path. GetImageType calls it and asks
 * MHDParser which Image4D type the MHD file holds. Read uses that type to allocate an empty volume
 * with the header geometry, loads the MHD data, and copies it voxel by voxel, applying slope and
 * intercept when a slope is given. Read calls ReadHeader itself, and the geometry comes from this
 * header, not from the MHD file.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using Mice.Utility.MHD;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Mice.Utility.Ora
{
    class OraFile
    {
        public int SizeX;
        public int SizeY;
        public int SizeZ;
        /// <summary>
        /// Stays 1 unless the size field has a fourth value.
        /// </summary>
        public int SizeT = 1;
        public double RescaleIntercept;
        /// <summary>
        /// Stays zero when the header has no rescale_slope, and Read treats zero as no rescaling.
        /// </summary>
        public double RescaleSlope;
        public double VoxelSizeX;
        public double VoxelSizeY;
        public double VoxelSizeZ;
        public Vector3 Position = Vector3.Zero;
        public Matrix3 Rotation = Matrix3.Identity;
        FileInfo fileInfo;
        public string Name;
        /// <summary>
        /// Holds the full path once ReadHeader meets mhd_file, which joins the value with the
        /// header's folder.
        /// </summary>
        public string MHDFile = "";

        public Image4D Read(string filename)
        {
            var type = GetImageType(filename);
            if (type == typeof(Image4DFloat))
            {
                // The volume is named after the header file, not after the Name read from
                // rescale_descriptor.
                var result = Image4DFloat.CreateEmpty(fileInfo.Name, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Rotation);
                var mhd = (Image4DFloat)MHDParser.Read(MHDFile);
                // Rescaled value = stored * slope + intercept, e.g. slope 2, intercept -1024 and
                // stored 600 give 176.
                if (RescaleSlope != 0)
                {
                    // Copies result.Count voxels by flat index, so the MHD volume must hold at
                    // least as many voxels as the header sizes describe.
                    for (var i = 0; i < result.Count; i++)
                        result[i] = (float)(mhd[i] * RescaleSlope + RescaleIntercept);
                }
                else
                {
                    for (var i = 0; i < result.Count; i++)
                        result[i] = mhd[i];
                }
                return result;
            }
            if (type == typeof(Image4DBool))
            {
                // Boolean masks are copied without rescaling.
                var result = Image4DBool.CreateEmpty(fileInfo.Name, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Rotation);
                var mhd = (Image4DBool)MHDParser.Read(MHDFile);
                for (var i = 0; i < result.Count; i++)
                    result[i] = mhd[i];
                return result;
            }
            if (type == typeof(Image4DVector3))
            {
                var result = Image4DVector3.CreateEmpty(fileInfo.Name, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Rotation);
                var mhd = (Image4DVector3)MHDParser.Read(MHDFile);
                if (RescaleSlope != 0)
                {
                    for (var i = 0; i < result.Count; i++)
                        result[i] = mhd[i] * RescaleSlope + RescaleIntercept;
                }
                else
                {
                    for (var i = 0; i < result.Count; i++)
                        result[i] = mhd[i];
                }
                return result;
            }
            if (type == typeof(Image4DComplex))
            {
                var result = Image4DComplex.CreateEmpty(fileInfo.Name, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Rotation);
                var mhd = (Image4DComplex)MHDParser.Read(MHDFile);
                if (RescaleSlope != 0)
                {
                    for (var i = 0; i < result.Count; i++)
                        result[i] = mhd[i] * RescaleSlope + RescaleIntercept;
                }
                else
                {
                    for (var i = 0; i < result.Count; i++)
                        result[i] = mhd[i];
                }
                return result;
            }
            // Any other MHD image type gives null.
            return null;
        }

        public Type GetImageType(string filename)
        {
            ReadHeader(filename);
            // MHDFile is already rooted after ReadHeader, and Path.Combine returns a rooted second
            // path unchanged.
            return MHDParser.GetImage4DType(Path.Combine(fileInfo.Directory.FullName, MHDFile));
        }

        public void ReadHeader(string filename)
        {
            fileInfo = new FileInfo(filename);
            var doc = XElement.Parse(File.ReadAllText(filename));

            // If the root has a volume_meta_info child, fields are read from it (the last one if
            // repeated); otherwise from the root's own children. Comparing an XName with a string
            // matches only elements without a namespace.
            foreach (var node in doc.Elements())
            {
                if (node.Name == "volume_meta_info")
                    doc = node;
            }

            foreach (var node in doc.Elements())
            {
                if (node.Name == "image_intensity")
                {
                    foreach (var item in node.Elements())
                    {
                        if (item.Name == "rescale_intercept")
                            RescaleIntercept = double.Parse(item.Value, NumberStyles.Any, CultureInfo.InvariantCulture);

                        if (item.Name == "rescale_slope")
                            RescaleSlope = double.Parse(item.Value, NumberStyles.Any, CultureInfo.InvariantCulture);

                        if (item.Name == "rescale_descriptor")
                            Name = item.Value;
                    }

                }
                // This runs after every child, so Name falls back to the header file name whenever
                // no non-blank rescale_descriptor has been seen yet.
                if (Name == null || Name.Trim().Length == 0)
                    Name = fileInfo.Name;

                if (node.Name == "basic")
                {
                    foreach (var item in node.Elements())
                    {
                        if (item.Name == "direction")
                        {
                            // Nine comma-separated values fill Rotation column by column: values
                            // 0-2 form column 0, 3-5 column 1, and 6-8 column 2. Numbers parse
                            // with the invariant culture, so '.' is the decimal mark whatever the
                            // machine settings.
                            var array = item.Value.Split(',');
                            Rotation[0, 0] = double.Parse(array[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                            Rotation[1, 0] = double.Parse(array[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                            Rotation[2, 0] = double.Parse(array[2], NumberStyles.Any, CultureInfo.InvariantCulture);

                            Rotation[0, 1] = double.Parse(array[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                            Rotation[1, 1] = double.Parse(array[4], NumberStyles.Any, CultureInfo.InvariantCulture);
                            Rotation[2, 1] = double.Parse(array[5], NumberStyles.Any, CultureInfo.InvariantCulture);

                            Rotation[0, 2] = double.Parse(array[6], NumberStyles.Any, CultureInfo.InvariantCulture);
                            Rotation[1, 2] = double.Parse(array[7], NumberStyles.Any, CultureInfo.InvariantCulture);
                            Rotation[2, 2] = double.Parse(array[8], NumberStyles.Any, CultureInfo.InvariantCulture);
                        }
                        if (item.Name == "origin")
                        {
                            var array = item.Value.Split(',');
                            Position[0] = double.Parse(array[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                            Position[1] = double.Parse(array[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                            Position[2] = double.Parse(array[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                        }
                        if (item.Name == "spacing")
                        {
                            var array = item.Value.Split(',');
                            VoxelSizeX = double.Parse(array[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                            VoxelSizeY = double.Parse(array[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                            VoxelSizeZ = double.Parse(array[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                        }
                        // The size field takes three or four values; the fourth, if present, is
                        // SizeT.
                        if (item.Name == "size")
                        {
                            var array = item.Value.Split(',');
                            SizeX = int.Parse(array[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                            SizeY = int.Parse(array[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                            SizeZ = int.Parse(array[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                            if (array.Length == 4)
                                SizeT = int.Parse(array[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                            else
                                SizeT = 1;
                        }
                        if (item.Name == "mhd_file")
                        {
                            MHDFile = Path.Combine(fileInfo.Directory.FullName, item.Value);
                        }
                    }
                }
            }
        }
    }
}
