using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Mice.LinearAlgebra;
using System.Linq;

namespace Mice.Types
{
    internal class Image4DboolIODescriptior : Nodes.NodeIOColorDescriptor
    {
        public Image4DboolIODescriptior()
        {
            IOColor = Color.LightBlue;
            IOType = typeof(Image4DBool);
            Name = "Mask";
        }
    }

    /// <summary>
    /// Implementation of bool 3D/4D object.
    /// </summary>
    internal class Image4DBool : Image4D
    {
        private bool[] Voxels { get; set; }                             // Image data

        #region Constructors

        /// <summary>
        /// Create a 1x1x1x1 image with default grid and without allocated voxel data.
        /// </summary>
        /// <param name="name">Image name.</param>
        /// <returns></returns>
        public static Image4DBool CreateEmpty(string name)
        {
            Image4DBool image = new Image4DBool();
            // Voxels is left null here, so every accessor, statistic or export on this image
            // throws until voxel data is assigned. Only the grid and name are usable.
            image.Setup(name, 1, 1, 1, 1, 1d, 1d, 1d, Vector3.Zero, Matrix3.Identity, null, null);
            return image;
        }

        /// <summary>
        /// Create an empty 4D image with voxels inicialized to false.
        /// </summary>
        /// <param name="name">Image name.</param>
        /// <param name="sizeX">Number of voxels in X dimension.</param>
        /// <param name="sizeY">Number of voxels in Y dimension.</param>
        /// <param name="sizeZ">Number of voxels in Z dimension.</param>
        /// <param name="sizeT">Number of volumes in timeseries.</param>
        /// <param name="voxelSizeX">Size of one voxel of the image in X axis in milimeters.</param>
        /// <param name="voxelSizeY">Size of one voxel of the image in Y axis in milimeters.</param>
        /// <param name="voxelSizeZ">Size of one voxel of the image in Z axis in milimeters.</param>
        /// <param name="position">Position of the central voxel of the image in a 3D world.</param>
        /// <param name="rotation">Rotation of the image in a 3D world expressed by the transformation matrix.</param>
        /// <param name="metaData">Additional metadata.</param>
        /// <param name="timeOffset">Onset time of every volume in the timeseries.</param>
        /// <returns></returns>
        public static Image4DBool CreateEmpty(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, MetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            Image4DBool image = new Image4DBool();
            image.Setup(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // Setup must run first because it fixes SizeX..SizeT and therefore Count. The buffer
            // is sized from Count, so a 4x3x2x5 grid gets 120 voxels, all false by default.
            image.Voxels = new bool[image.Count];
            return image;
        }

        public static Image4DBool CreateEmpty(string name,  int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, double[] rotationCosines, MetaData metaData, TimeSpan[] timeOffset)
        {
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, CosinesToMatrix(rotationCosines), metaData, timeOffset);
        }

        /// <summary>
        /// Create empty image in same grid with the number of timeframes given by the time offsets.
        /// </summary>
        /// <param name="image">Image providing the grid.</param>
        /// <param name="timeOffset">Onset time of every volume in the timeseries.</param>
        /// <param name="metaData">Additional metadata.</param>
        /// <returns></returns>
        public static Image4DBool CreateEmpty(Image4DBool image, TimeSpan[] timeOffset, MetaData metaData)
        {
            int newSizeT = timeOffset.Length;
            // This rejects an empty time offset array, because a zero-frame image would have Count
            // of zero and no volume to hold. A null array fails one line earlier on Length.
            if (newSizeT < 1) throw new Exception("Cant create zero frames.");

            // The frame count is taken from the offsets, not from the source image. The voxels
            // start at false and are not copied from the source.
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, newSizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, metaData, timeOffset);
        }

        /// <summary>
        /// Create an empty 4D image.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Image4DBool CreateEmpty(Image4DBool image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// Create a 4D image with voxels inicialized with the input data array.
        /// </summary>
        /// <param name="name">Image name.</param>
        /// <param name="sizeX">Number of voxels in X dimension.</param>
        /// <param name="sizeY">Number of voxels in Y dimension.</param>
        /// <param name="sizeZ">Number of voxels in Z dimension.</param>
        /// <param name="sizeT">Number of volumes in timeseries.</param>
        /// <param name="voxelSizeX">Size of one voxel of the image in X axis in milimeters.</param>
        /// <param name="voxelSizeY">Size of one voxel of the image in Y axis in milimeters.</param>
        /// <param name="voxelSizeZ">Size of one voxel of the image in Z axis in milimeters.</param>
        /// <param name="position">Position of the central voxel of the image in a 3D world.</param>
        /// <param name="rotation">Rotation of the image in a 3D world expressed by the transformation matrix.</param>
        /// <param name="metaData">Additional metadata.</param>
        /// <param name="timeOffset">Onset time of every volume in the timeseries.</param>
        /// <param name="voxels">Voxels of the image.</param>
        /// <returns></returns>
        public static Image4DBool Create(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, MetaData metaData, TimeSpan[] timeOffset, bool[] voxels)
        {
            Image4DBool image = CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // CopyTo writes from index 0 of the new buffer. If voxels is longer than
            // SizeX*SizeY*SizeZ*SizeT it throws, and if it is shorter the remaining voxels stay
            // false.
            voxels.CopyTo(image.Voxels, 0);
            return image;
        }

        #endregion

        #region Acessort

        /// <summary>
        /// Access voxel value by a multidimenzional index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool this[int index]
        {
            get => Voxels[index];
            set => Voxels[index] = value;
        }

        /// <summary>
        /// Access voxel value by a multidimenzional index.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool this[int x, int y] 
        {
            // The layout is X-fastest. On a 4-wide image, (x=1, y=2) maps to 1 + 2*4 = 9. With no
            // z or t given, this only reaches the first slice of the first frame.
            get => Voxels[x + y * SizeX];
            set => Voxels[x + y * SizeX] = value;
        }
        
        /// <summary>
        /// Access voxel value by a multidimenzional index.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool this[int x, int y, int z] 
        {
            // CountXY is the number of voxels in one slice. For a 4x3 slice, (1,2,1) maps to 1 + 8
            // + 12 = 21.
            get => Voxels[x + y * SizeX + z * CountXY];
            set => Voxels[x + y * SizeX + z * CountXY] = value;
        }

        /// <summary>
        /// Access voxel value by a multidimenzional index.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public bool this[int x, int y, int z, int t] 
        {
            // CountVolume is the number of voxels in one frame. For a 4x3x2 volume, (1,2,1,1) maps
            // to 21 + 24 = 45. Indices are not range-checked per axis, so an out-of-range x
            // silently lands on a neighbouring row.
            get => Voxels[x + y * SizeX + z * CountXY + t * CountVolume]; 
            set => Voxels[x + y * SizeX + z * CountXY + t * CountVolume] = value;
        }

        /// <summary>
        /// Return timecourse of a vector.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool[] GetVoxelTimeVector(int x, int y, int z)
        {
            return GetVoxelTimeVector(GetVoxelIndex(x, y, z));
        }

        /// <summary>
        /// Return timecourse of a vector.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool[] GetVoxelTimeVector(int index)
        {
            bool[] timeVector = new bool[SizeT];

            // The loop steps by one whole volume per frame. For index 5 in a 24-voxel volume with
            // 3 frames, it reads 5, 29 and 53, then stops at Count 72, which yields exactly SizeT
            // values.
            for (int i = 0, voxelIndex = index; voxelIndex < Count; voxelIndex += CountVolume, i++)
            {
                timeVector[i] = Voxels[voxelIndex];
            }

            return timeVector;
        }

        #endregion

        #region Clone

        /// <summary>
        /// Clone the current image as 4D image.
        /// </summary>
        /// <returns></returns>
        public Image4DBool Clone()
        {
            return Clone(Name);
        }

        /// <summary>
        /// Clone the current image as a 2D image (extracting the first slice).
        /// </summary>
        /// <returns></returns>
        public Image4DBool Clone2D()
        {
            return Clone2D(Name);
        }

        /// <summary>
        /// Clone the current image as a 3D image (extracting the first volume).
        /// </summary>
        /// <returns></returns>
        public Image4DBool Clone3D()
        {
            return Clone3D(Name);
        }

        /// <summary>
        /// Clone image grid of the current image.
        /// </summary>
        /// <returns></returns>
        public Image4DBool CloneEmpty()
        {
            return CloneEmpty(Name);
        }

        /// <summary>
        /// Clone image grid of the current image in 2D.
        /// </summary>
        /// <returns></returns>
        public Image4DBool CloneEmpty2D()
        {
            return CloneEmpty2D(Name);
        }

        /// <summary>
        /// Clone image grid of the current image in 3D.
        /// </summary>
        /// <returns></returns>
        public Image4DBool CloneEmpty3D()
        {
            return CloneEmpty3D(Name);
        }

        /// <summary>
        /// Clone the current image as 4D image.
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <returns></returns>
        public Image4DBool Clone(string newName)
        {
            return Create(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, Voxels);
        }

        /// <summary>
        /// Clone the current image as a 2D image (extracting the first slice).
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <returns></returns>
        public Image4DBool Clone2D(string newName)
        {
            var data = new bool[CountXY];
            Array.Copy(Voxels, 0, data, 0, CountXY);
            // Only the first XY slice of the first frame is copied. Metadata is reduced to a
            // single-frame copy and the time offsets are reset to zero, so the result is a
            // one-slice, one-frame image.
            return Create(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, data);
        }

        /// <summary>
        /// Clone the current image as a 3D image (extracting the first volume).
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <returns></returns>
        public Image4DBool Clone3D(string newName)
        {
            bool[] data = new bool[CountVolume];
            Array.Copy(Voxels, 0, data, 0, CountVolume);
            return Create(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, data);
        }

        /// <summary>
        /// Clone the current image as a 3D image (extracting chosen volume).
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <param name="frame">Chosed volume.</param>
        /// <returns></returns>
        public Image4DBool Clone3D(string newName, int frame)
        {
            bool[] data = new bool[CountVolume];
            // GetFirstIndexFrame gives the buffer offset of the chosen frame. An out-of-range
            // frame makes Array.Copy throw rather than returning a partial volume.
            Array.Copy(Voxels, GetFirstIndexFrame(frame), data, 0, CountVolume);
            return Create(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, data);
        }

        public Image4DBool Clone3D(int frame)
        {
            return Clone3D(Name, frame);
        }

        /// <summary>
        /// Clone image grid of the current image.
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <returns></returns>
        public Image4DBool CloneEmpty(string newName)
        {
            // The metadata and time offsets are passed as the same references, not copies, so the
            // new image shares them with this one.
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset);
        }
        
        /// <summary>
        /// Clone image grid of the current image in 2D.
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <returns></returns>
        public Image4DBool CloneEmpty2D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        
        /// <summary>
        /// Clone image grid of the current image in 3D.
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <returns></returns>
        public Image4DBool CloneEmpty3D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image grid of the image.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static Image4DBool CloneEmpty(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// Clone image grid of the image in 2D.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static Image4DBool CloneEmpty2D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image grid of the image in 3D.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static Image4DBool CloneEmpty3D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image grid of the image.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Image4DBool CloneEmpty(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// Clone image grid of the image in 2D.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Image4DBool CloneEmpty2D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image grid of the image in 3D.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Image4DBool CloneEmpty3D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        #endregion

        #region BasicStats

        /// <summary>
        /// Get minimum voxel value.
        /// </summary>
        /// <returns></returns>
        public double Min()
        {
            // Voxels are mapped true->1 and false->0 before aggregating. Min is therefore 0 or 1,
            // and it throws on an empty sequence.
            return Voxels.Select(val => val ? 1 : 0).Min();
        }

        /// <summary>
        /// Get maximum voxel value.
        /// </summary>
        /// <returns></returns>
        public double Max()
        {
            return Voxels.Select(val => val ? 1 : 0).Max();
        }

        /// <summary>
        /// Get mean voxel value.
        /// </summary>
        /// <returns></returns>
        public double Mean()
        {
            // The mean is the fraction of true voxels. For example, 3 true voxels out of 12 gives
            // 0.25.
            return Voxels.Select(val => val ? 1 : 0).Average();
        }

        /// <summary>
        /// Get voxels sum.
        /// </summary>
        /// <returns></returns>
        public int Sum()
        {
            int sum = 0;
            foreach (var item in Voxels)
            {
                if (item)
                {
                    sum += 1;
                }
            }
            return sum;
        }

        /// <summary>
        /// Get volume standard deviation.
        /// </summary>
        /// <returns></returns>
        public double SD()
        {
            // The square root of the variance is returned unrounded, so an SD of 0.48 stays 0.48.
            return Math.Sqrt(Variance());
        }

        /// <summary>
        /// Get volume variance.
        /// </summary>
        /// <returns></returns>
        public double Variance()
        {
            double mean = Mean();
            double sumOfSquaresOfDifferences = Voxels.Select(val => val ? 1 : 0).Select(val => (val - mean) * (val - mean)).Sum();
            // The divisor is Count - 1, which gives the sample variance. With 3 true voxels out of
            // 4, the mean is 0.75, the sum of squares is 0.75, and the result is 0.75 / 3 = 0.25.
            // A single-voxel image divides by zero and yields NaN.
            double sd = sumOfSquaresOfDifferences / (Count - 1);
            return sd;
        }

        /// <summary>
        /// Get minimum voxel value.
        /// </summary>
        /// <returns></returns>
        public static double Min(int[] voxels)
        {
            return voxels.Min();
        }

        /// <summary>
        /// Get maximum voxel value.
        /// </summary>
        /// <returns></returns>
        public static double Max(int[] voxels)
        {
            return voxels.Max();
        }

        /// <summary>
        /// Get mean voxel value.
        /// </summary>
        /// <returns></returns>
        public static double Mean(int[] voxels)
        {
            return voxels.Average();
        }

        /// <summary>
        /// Get voxels sum.
        /// </summary>
        /// <returns></returns>
        public static double Sum(int[] voxels)
        {
            return voxels.Sum();
        }

        /// <summary>
        /// Get volume standard deviation.
        /// </summary>
        /// <returns></returns>
        public static double SD(int[] voxels)
        {
            // Same unrounded square root as the instance SD.
            return Math.Sqrt(Variance(voxels));
        }

        /// <summary>
        /// Get volume variance.
        /// </summary>
        /// <returns></returns>
        public static double Variance(int[] voxels)
        {
            double mean = Mean(voxels);
            double sumOfSquaresOfDifferences = voxels.Select(val => (val - mean) * (val - mean)).Sum();
            // A one-element array gives 0/0, which is NaN. An empty array throws in Average before
            // reaching this line.
            double sd = sumOfSquaresOfDifferences / (voxels.Length - 1);
            return sd;
        }

        #endregion

        /// <summary>
        /// Get bytes of the image data (first 2 bytes of every voxel).
        /// Useful for sending parts of data buffer.
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public byte[] GetVoxelsAsBytes(int startIndex, int endIndex)
        {
            // Both bounds are inclusive, so the range 0..9 gives 10 voxels and 20 bytes. Each
            // voxel takes the low two bytes of a 32-bit int, little-endian on the usual platforms.
            byte[] data = new byte[(endIndex - startIndex + 1) * 2];
            int dataIndex = 0;
            for (int i = startIndex; i < endIndex + 1; i++)
            {
                // A true voxel becomes the bytes 01 00 and a false voxel becomes 00 00.
                byte[] temp = BitConverter.GetBytes(Voxels[i] ? 1 : 0);
                data[dataIndex] = temp[0];
                data[dataIndex+1] = temp[1];

                dataIndex += 2;
            }
            return data;
        }

        /// <summary>
        /// Get array of data in the image.
        /// </summary>
        /// <returns></returns>
        public bool[] GetArray()
        {
            // This returns the internal buffer itself, not a copy. Writes through it change the
            // image.
            return Voxels;
        }

        public bool[] GetArray(int frame)
        {
            bool[] data = new bool[CountVolume];
            // The method copies one frame, so callers get an independent array of CountVolume
            // voxels.
            Array.Copy(Voxels, GetFirstIndexFrame(frame), data, 0, CountVolume);
            return data;
        }

        /// <summary>
        /// Check if image slice does not contain voxels with assigned values.
        /// </summary>
        /// <param name="slice"></param>
        /// <param name="plane"></param>
        /// <returns></returns>
        public bool IsEmpty(int slice, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeY; j++)
                            if (this[i, j, slice])
                                return false;
                    return true;
                case ImagePlane.XZ:
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeZ; j++)
                            if (this[i, slice, j])
                                return false;
                    return true;
                case ImagePlane.YZ:
                    for (int i = 0; i < SizeY; i++)
                        for (int j = 0; j < SizeZ; j++)
                            if (this[slice, i, j])
                                return false;
                    return true;
                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Check if image slice does not contain voxels with assigned values.
        /// </summary>
        /// <param name="plane"></param>
        /// <returns></returns>
        public bool IsEmpty(int slice, int frame, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeY; j++)
                            if (this[i, j, slice, frame])
                                return false;
                    return true;
                case ImagePlane.XZ:
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeZ; j++)
                            if (this[i, slice, j, frame])
                                return false;
                    return true;
                case ImagePlane.YZ:
                    for (int i = 0; i < SizeY; i++)
                        for (int j = 0; j < SizeZ; j++)
                            if (this[slice, i, j, frame])
                                return false;
                    return true;
                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Get image slice as an 2D array.
        /// </summary>
        /// <param name="slice"></param>
        /// <param name="plane"></param>
        /// <returns></returns>
        public bool[,] GetSlice(int slice, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    // The array is indexed [first axis, second axis] as named by the plane, so an
                    // XY slice is [x, y] and not [row, column].
                    bool[,] resultXY = new bool[SizeX, SizeY];
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeY; j++)
                            resultXY[i, j] = this[i, j, slice];
                    return resultXY;
                case ImagePlane.XZ:
                    bool[,] resultXZ = new bool[SizeX, SizeZ];
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeZ; j++)
                            resultXZ[i, j] = this[i, slice, j];
                    return resultXZ;
                case ImagePlane.YZ:
                    bool[,] resultYZ = new bool[SizeY, SizeZ];
                    for (int i = 0; i < SizeY; i++)
                        for (int j = 0; j < SizeZ; j++)
                            resultYZ[i, j] = this[slice, i, j];
                    return resultYZ;
                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Get timeframe slice as an 2D array.
        /// </summary>
        /// <param name="slice"></param>
        /// <param name="frame"></param>
        /// <param name="plane"></param>
        /// <returns></returns>
        public bool[,] GetSlice(int slice, int frame, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    bool[,] resultXY = new bool[SizeX, SizeY];
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeY; j++)
                            resultXY[i, j] = this[i, j, slice, frame];
                    return resultXY;
                case ImagePlane.XZ:
                    bool[,] resultXZ = new bool[SizeX, SizeZ];
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeZ; j++)
                            resultXZ[i, j] = this[i, slice, j, frame];
                    return resultXZ;
                case ImagePlane.YZ:
                    bool[,] resultYZ = new bool[SizeY, SizeZ];
                    for (int i = 0; i < SizeY; i++)
                        for (int j = 0; j < SizeZ; j++)
                            resultYZ[i, j] = this[slice, i, j, frame];
                    return resultYZ;
                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Set specific slice in the image with the provided values.
        /// </summary>
        /// <param name="slice"></param>
        /// <param name="data"></param>
        /// <param name="plane"></param>
        public void SetSlice(int slice, bool[,] data, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeY; j++)
                            this[i, j, slice] =  data[i, j];
                    break;
                case ImagePlane.XZ:
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeZ; j++)
                            this[i, slice, j] = data[i, j];
                    break;
                case ImagePlane.YZ:
                    for (int i = 0; i < SizeY; i++)
                        for (int j = 0; j < SizeZ; j++)
                            this[slice, i, j] = data[i, j];
                    break;
                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Union val slice in the image with the new provided values. Only positive values of the provided values are used.
        /// </summary>
        /// <param name="slice"></param>
        /// <param name="frame"></param>
        /// <param name="data"></param>
        /// <param name="plane"></param>
        public void UnionSlice(int slice, int frame, bool[,] data, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeY; j++)
                            this[i, j, slice, frame] = this[i, j, slice, frame] || data[i, j];
                    break;
                case ImagePlane.XZ:
                    for (int i = 0; i < SizeX; i++)
                        for (int j = 0; j < SizeZ; j++)
                            this[i, slice, j, frame] = this[i, slice, j, frame] || data[i, j];
                    break;
                case ImagePlane.YZ:
                    for (int i = 0; i < SizeY; i++)
                        for (int j = 0; j < SizeZ; j++)
                            this[slice, i, j, frame] = this[slice, i, j, frame] || data[i, j];
                    break;
                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Get image data as byte array. One value per voxel.
        /// </summary>
        /// <returns></returns>
        public override byte[] GetByteArray()
        {
            byte[] bytes = new byte[Voxels.Length];
            // BlockCopy copies bool storage byte by byte, one byte per voxel. A true voxel gives 1
            // and a false voxel gives 0.
            Buffer.BlockCopy(Voxels, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Get image data as byte array. One value per voxel with specific precision.
        /// </summary>
        /// <returns></returns>
        public override byte[] GetByteArray(int precision)
        {
            byte[] bytes = new byte[Voxels.Length];
            Buffer.BlockCopy(Voxels, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
