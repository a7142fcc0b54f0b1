/*
 * Holds a 4D boolean image as one flat bool array in which x varies fastest, then y, then z, then
 * t, and reads or writes it by linear index or by 2, 3 or 4 coordinates. The factories pass
 * geometry, metadata and time offsets to the base Setup and then allocate or copy the voxel array,
 * and every clone and empty-copy method goes through CreateEmpty or Create. On top of that storage
 * sit 0/1 statistics, per-voxel time series, frame and slice extraction, slice overwrite and
 * OR-merge, and byte exports.
 */
using Rennovia.Images;
using Mice.LinearAlgebra;
using System;
using System.Linq;
using System.Text;

namespace Rennovia.Images
{
    /// <summary>
    /// A 4D boolean image.
    /// </summary>
    class Image4DBool : Image4D
    {
        #region Properties

        //Image data.
        private bool[] Voxels { get; set; }

        /// <summary>
        /// Raw linear access with no coordinate math; the index runs from 0 to Count-1 across all
        /// frames.
        /// </summary>
        public bool this[long index]
        {
            get { return Voxels[index]; }
            set { Voxels[index] = value; }
        }

        /// <summary>
        /// Addresses the first z slice of the first frame as index = x + y*SizeX, so with SizeX=4
        /// the voxel (1,2) is at index 9.
        /// </summary>
        public bool this[long x, long y]
        {
            get
            {
                long index = x + (y * SizeX);
                return Voxels[index];
            }

            set
            {
                long index = x + (y * SizeX);
                Voxels[index] = value;
            }
        }

        /// <summary>
        /// Adds z*CountXY but no t term, so three coordinates address frame 0 only; with SizeX=4
        /// and CountXY=12, the voxel (1,2,1) is at 1+8+12=21.
        /// </summary>
        public bool this[long x, long y, long z]
        {
            get
            {
                long index = x + (y * SizeX) + (z * CountXY);
                return Voxels[index];
            }

            set
            {
                long index = x + (y * SizeX) + (z * CountXY);
                Voxels[index] = value;
            }
        }

        /// <summary>
        /// Adds t*CountVolume to reach frame t; with SizeX=4, CountXY=12 and CountVolume=24, the
        /// voxel (1,2,1,1) is at 1+8+12+24=45. The slice and frame methods below rely on this
        /// layout.
        /// </summary>
        public bool this[long x, long y, long z, long t]
        {
            get
            {
                long index = x + (y * SizeX) + (z * CountXY) + (t * CountVolume);
                return Voxels[index];
            }
            set
            {
                long index = x + (y * SizeX) + (z * CountXY) + (t * CountVolume);
                Voxels[index] = value;
            }
        }

        #endregion

        #region Constructors
        
        //Create empty
        public static Image4DBool CreateEmpty(string name)
        {
            // Sets up a 1x1x1x1 geometry with unit voxels at the origin, and passes null metadata
            // and time offsets to Setup. The voxel array is allocated after Setup.
            Image4DBool image = new Image4DBool();
            image.Setup(name, 1, 1, 1, 1, 1, 1, 1, Vector3.Zero, Matrix3.Identity, null, null);
            image.Voxels = new bool[image.Count];
            return image;
        }
        //Create empty
        public static Image4DBool CreateEmpty(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, ImageMetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            Image4DBool image = new Image4DBool();
            image.Setup(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // The array is allocated after Setup so that Count reflects the sizes just passed. A
            // new bool array starts all false, which makes the image empty without a fill loop.
            image.Voxels = new bool[image.Count];
            return image;
        }
        //Create empty
        public static Image4DBool CreateEmpty(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, double[] rotationCosines, ImageMetaData metaData, TimeSpan[] timeOffset)
        {
            // Turns the direction cosines into a Matrix3 through Image4D.CosinesToMatrix and then
            // calls the matrix overload.
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, Image4D.CosinesToMatrix(rotationCosines), metaData, timeOffset);
        }
        public static Image4DBool CreateEmpty(Image4DBool image)
        {
            // Takes only the geometry, metadata and time axis of the given image, not its voxels,
            // so the result is all false.
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        //Create with data.
        public static Image4DBool Create(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, ImageMetaData metaData, TimeSpan[] timeOffset, bool[] voxels)
        {
            //Create as empty image.
            Image4DBool image = CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            //Copy voxels to new image
            voxels.CopyTo(image.Voxels, 0);
            // CopyTo fills from index 0. A voxels array longer than Count throws, and a shorter
            // one leaves the remaining voxels false.
            return image;
        }
        #endregion

        #region Clone

        /// <summary>
        /// The parameterless clone variants keep the current Name and call the named overloads
        /// below.
        /// </summary>
        public Image4DBool Clone()
        {
            return Clone(Name);
        }
        public Image4DBool Clone2D()
        {
            return Clone2D(Name);
        }
        public Image4DBool Clone3D()
        {
            return Clone3D(Name);
        }
        public Image4DBool CloneEmpty()
        {
            return CloneEmpty(Name);
        }
        public Image4DBool CloneEmpty2D()
        {
            return CloneEmpty2D(Name);
        }
        public Image4DBool CloneEmpty3D()
        {
            return CloneEmpty3D(Name);
        }

        public Image4DBool Clone(string newName)
        {
            // Voxels.Clone() gives a separate array, which Create copies into the new image's
            // storage, so later writes to either image do not reach the other. Metadata and
            // TimeOffset are passed on as they are.
            return Create(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, (bool[])Voxels.Clone());
        }
        public Image4DBool Clone2D(string newName)
        {
            bool[] voxels = new bool[CountXY];
            // Because x and y vary fastest, the first CountXY entries are slice z=0 of frame 0.
            // The result is a single-slice, single-frame image, so its metadata is reduced with
            // CloneSingle and its time axis to one zero offset.
            Array.Copy(Voxels, 0, voxels, 0, CountXY);
            return Create(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, voxels);
        }
        public Image4DBool Clone3D(string newName)
        {
            bool[] voxels = new bool[CountVolume];
            // The first CountVolume entries make up all of frame 0.
            Array.Copy(Voxels, 0, voxels, 0, CountVolume);
            return Create(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, voxels);
        }
        public Image4DBool Clone3D(string newName, long frame)
        {
            bool[] voxels = new bool[CountVolume];
            // The copy starts at the index GetFirstIndexFrame returns for frame and takes one
            // frame's worth of voxels.
            Array.Copy(Voxels, GetFirstIndexFrame(frame), voxels, 0, CountVolume);
            return Create(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, voxels);
        }
        public Image4DBool Clone3D(long frame)
        {
            return Clone3D(Name, frame);
        }
        public Image4DBool CloneEmpty(string newName)
        {
            // Keeps the same geometry and time axis as this image, with every voxel false.
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset);
        }
        public Image4DBool CloneEmpty2D(string newName)
        {
            // The empty single-slice and single-volume copies use CloneSingle metadata and one
            // zero time offset to match a sizeT of 1.
            return CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        public Image4DBool CloneEmpty3D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        /// <summary>
        /// The static variants accept any Image4D, so an image of another voxel type can supply the
        /// geometry for an empty boolean image.
        /// </summary>
        public static Image4DBool CloneEmpty(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }
        public static Image4DBool CloneEmpty2D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        public static Image4DBool CloneEmpty3D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        public static Image4DBool CloneEmpty(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }
        public static Image4DBool CloneEmpty2D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        public static Image4DBool CloneEmpty3D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        #endregion

        //Methods
        public bool[] GetVoxelTimeVector(long x, long y, long z)
        {
            return GetVoxelTimeVector(GetVoxelIndex(x, y, z));
        }
        public bool[] GetVoxelTimeVector(long index)
        {
            // Collects one voxel across the frames by starting at index and stepping by
            // CountVolume while below Count. With CountVolume=24, Count=72 and SizeT=3, index 5
            // yields voxels 5, 29 and 53. An index past the first frame reads fewer frames and
            // leaves the trailing entries false.
            bool[] voxelsTimeVector = new bool[SizeT];
            int t = 0;
            for (long i = index; i < Count; i += CountVolume)
            {
                voxelsTimeVector[t] = Voxels[i];
                t++;
            }
            return voxelsTimeVector;
        }

        /// <summary>
        /// The statistics map true to 1 and false to 0. Min is 0 unless every voxel is true, and
        /// Max is 1 if any voxel is true.
        /// </summary>
        public double Min()
        {
            return Voxels.Select(val => val ? 1L : 0L).Min();
        }
        public double Max()
        {
            return Voxels.Select(val => val ? 1L : 0L).Max();
        }
        /// <summary>
        /// Mean is the fraction of true voxels: 3 true out of 12 gives 0.25.
        /// </summary>
        public double Mean()
        {
            return Voxels.Select(val => val ? 1L : 0L).Average();
        }
        /// <summary>
        /// Counts the true voxels directly.
        /// </summary>
        public long Sum()
        {
            long sum = 0;
            foreach (var val in Voxels)
            {
                if (val)
                    sum++;
            }
            return sum;
        }
        public double SD()
        {
            // The square root of the sample variance.
            return Math.Sqrt(Variance());
        }
        public double Variance()
        {
            var avg = Mean();
            // Sums the squared deviations of the 0/1 values from Mean and divides by Count-1,
            // which gives the sample variance. With 3 of 4 voxels true, the mean is 0.75, the
            // squares sum to 0.0625*3+0.5625=0.75, and dividing by 3 gives 0.25. A one-voxel image
            // gives 0/0, which is NaN.
            return Voxels.Select(val => val ? 1L : 0L).Select(val => (val - avg) * (val - avg)).Sum() / (Count - 1);
        }

        /// <summary>
        /// The static helpers work on any long array, independent of this image, through LINQ
        /// aggregates; Sum widens the long total to double.
        /// </summary>
        public static double Min(long[] voxels)
        {
            return voxels.Min();
        }
        public static double Max(long[] voxels)
        {
            return voxels.Max();
        }
        public static double Mean(long[] voxels)
        {
            return voxels.Average();
        }
        public static double Sum(long[] voxels)
        {
            return voxels.Sum();
        }
        public static double SD(long[] voxels)
        {
            return Math.Sqrt(Variance(voxels));
        }
        public static double Variance(long[] voxels)
        {
            var avg = Mean(voxels);
            // Computes the same sample variance over the array, dividing by Length-1. For {0,2,4}
            // the mean is 2 and the result is (4+0+4)/2 = 4.
            return voxels.Select(val => (val - avg) * (val - avg)).Sum() / (voxels.Length - 1);
        }

        public byte[] GetVoxelsAsBytes(long startIndex, long endIndex)
        {
            // Emits two bytes per voxel over the inclusive range startIndex..endIndex, so 3 voxels
            // give 6 bytes.
            byte[] bytes = new byte[(endIndex - startIndex + 1) * 2];
            long j = 0;
            for (long i = startIndex; i < endIndex + 1; i++)
            {
                // BitConverter.GetBytes on the int 1 or 0 yields four bytes in machine byte order.
                // Only the first two are kept, which on a little-endian machine are 1,0 for true
                // and 0,0 for false.
                byte[] bytesBytes = BitConverter.GetBytes(Voxels[i] ? 1 : 0);
                bytes[j] = bytesBytes[0];
                bytes[j + 1] = bytesBytes[1];
                j += 2;
            }
            return bytes;
        }
        public bool[] GetArray()
        {
            // Returns the live storage array rather than a copy, so writes to it change this
            // image.
            return Voxels;
        }
        public bool[] GetArray(long frame)
        {
            // Unlike the parameterless overload, this returns a copy of a single frame.
            bool[] voxels = new bool[CountVolume];
            Array.Copy(Voxels, GetFirstIndexFrame(frame), voxels, 0, CountVolume);
            return voxels;
        }

        /// <summary>
        /// Scans one plane at the given slice and returns false at the first true voxel. It reads
        /// through the three-coordinate indexer, so only frame 0 is examined. The slice is the
        /// fixed z for XY, the fixed y for XZ and the fixed x for YZ, and any other plane value
        /// throws.
        /// </summary>
        public bool IsEmpty(long slice, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    {
                        for (long x = 0; x < SizeX; x++)
                        {
                            for (long y = 0; y < SizeY; y++)
                            {
                                if (this[x, y, slice])
                                    return false;
                            }
                        }
                        return true;
                    }

                case ImagePlane.XZ:
                    {
                        for (long x = 0; x < SizeX; x++)
                        {
                            for (long z = 0; z < SizeZ; z++)
                            {
                                if (this[x, slice, z])
                                    return false;
                            }
                        }
                        return true;
                    }

                case ImagePlane.YZ:
                    {
                        for (long y = 0; y < SizeY; y++)
                        {
                            for (long z = 0; z < SizeZ; z++)
                            {
                                if (this[slice, y, z])
                                    return false;
                            }
                        }
                        return true;
                    }

                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Copies one plane of frame 0 into a 2D array whose first dimension is the first axis of
        /// the plane: [x,y] for XY, [x,z] for XZ and [y,z] for YZ. SetSlice and UnionSlice expect
        /// data shaped the same way.
        /// </summary>
        public bool[,] GetSlice(long slice, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    {
                        bool[,] data = new bool[SizeX, SizeY];
                        for (long x = 0; x < SizeX; x++)
                        {
                            for (long y = 0; y < SizeY; y++)
                            {
                                data[x, y] = this[x, y, slice];
                            }
                        }
                        return data;
                    }

                case ImagePlane.XZ:
                    {
                        bool[,] data = new bool[SizeX, SizeZ];
                        for (long x = 0; x < SizeX; x++)
                        {
                            for (long z = 0; z < SizeZ; z++)
                            {
                                data[x, z] = this[x, slice, z];
                            }
                        }
                        return data;
                    }

                case ImagePlane.YZ:
                    {
                        bool[,] data = new bool[SizeY, SizeZ];
                        for (long y = 0; y < SizeY; y++)
                        {
                            for (long z = 0; z < SizeZ; z++)
                            {
                                data[y, z] = this[slice, y, z];
                            }
                        }
                        return data;
                    }

                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Overwrites one plane of frame 0 from data. The loops run over the image's sizes, so data
        /// must be at least that large in both dimensions or an IndexOutOfRangeException is thrown.
        /// </summary>
        public void SetSlice(long slice, bool[,] data, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    {
                        for (long x = 0; x < SizeX; x++)
                        {
                            for (long y = 0; y < SizeY; y++)
                            {
                                this[x, y, slice] = data[x, y];
                            }
                        }
                        break;
                    }

                case ImagePlane.XZ:
                    {
                        for (long x = 0; x < SizeX; x++)
                        {
                            for (long z = 0; z < SizeZ; z++)
                            {
                                this[x, slice, z] = data[x, z];
                            }
                        }
                        break;
                    }

                case ImagePlane.YZ:
                    {
                        for (long y = 0; y < SizeY; y++)
                        {
                            for (long z = 0; z < SizeZ; z++)
                            {
                                this[slice, y, z] = data[y, z];
                            }
                        }
                        break;
                    }

                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Merges data into one plane of frame 0 with a logical OR, so voxels that are already true
        /// stay true and only false voxels can change. Calling it repeatedly with different masks
        /// builds up their union.
        /// </summary>
        public void UnionSlice(long slice, bool[,] data, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    {
                        for (long x = 0; x < SizeX; x++)
                        {
                            for (long y = 0; y < SizeY; y++)
                            {
                                this[x, y, slice] = this[x, y, slice] || data[x, y];
                            }
                        }
                        break;
                    }

                case ImagePlane.XZ:
                {
                    for (long x = 0; x < SizeX; x++)
                    {
                        for (long z = 0; z < SizeZ; z++)
                        {
                            this[x, slice, z] = this[x, slice, z] || data[x, z];
                        }
                    }
                    break;
                }

                case ImagePlane.YZ:
                {
                    for (long y = 0; y < SizeY; y++)
                    {
                        for (long z = 0; z < SizeZ; z++)
                        {
                            this[slice, y, z] = this[slice, y, z] || data[y, z];
                        }
                    }
                    break;
                }

                default:
	                throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Buffer.BlockCopy treats bool as a one-byte primitive, so the result holds one byte per
        /// voxel in storage order.
        /// </summary>
        public override byte[] GetByteArray()
        {
            var array = new byte[Voxels.Length];
            Buffer.BlockCopy(Voxels, 0, array, 0, array.Length);
            return array;
        }
    }
}
