using Mice.LinearAlgebra;
using System;
using System.Linq;

namespace Rennovia.Images
{
    using Voxels = Vector3;
    /// <summary>
    /// Voxels are stored as three parallel arrays, one per vector component, each of length Count.
    /// The layout is x-fastest: index = x + y*SizeX + z*CountXY + t*CountVolume.
    /// </summary>
    internal class Image4DVector3 : Image4D
    {
        private double[] VoxelsX { get; set; }
        private double[] VoxelsY { get; set; }
        private double[] VoxelsZ { get; set; }
        /// <summary>
        /// Returns the array value at given voxel index
        /// </summary>
        /// <param name="index">linear array index</param>
        public Voxels this[long index]
        {
            get { return new Voxels(VoxelsX[index], VoxelsY[index], VoxelsZ[index]); }
            set
            {
                // Components 0, 1 and 2 go to separate arrays. Reads build a new vector, so
                // changing a returned value does not write back to the image.
                VoxelsX[index] = value[0];
                VoxelsY[index] = value[1];
                VoxelsZ[index] = value[2];
            }
        }
        /// <summary>
        /// Returns the array value at an x,y coordinate
        /// </summary>
        /// <param name="x">x-coordinate</param>
        /// <param name="y">y-coordinate</param>
        /// <returns>Array value at given coordinates</returns>
        public Voxels this[long x, long y]
        {
            // There are no bounds checks per axis. An x at or above SizeX, for example, silently
            // wraps into the next row, and only the array limit throws.
            get { long address = x + y * SizeX; return new Voxels(VoxelsX[address], VoxelsY[address], VoxelsZ[address]); }
            set
            {
                long address = x + y * SizeX; VoxelsX[address] = value[0]; VoxelsY[address] = value[1];
                VoxelsZ[address] = value[2];
            }
        }
        /// <summary>
        /// Returns the array value at an x,y,z coordinate
        /// </summary>
        /// <param name="x">x-coordinate</param>
        /// <param name="y">y-coordinate</param>
        /// <param name="z">z-coordinate</param>
        /// <returns>Array value at given coordinates</returns>
        public Voxels this[long x, long y, long z]
        {
            get { long address = x + y * SizeX + z * CountXY; return new Voxels(VoxelsX[address], VoxelsY[address], VoxelsZ[address]); }
            set
            {
                long address = x + y * SizeX + z * CountXY; VoxelsX[address] = value[0]; VoxelsY[address] = value[1];
                VoxelsZ[address] = value[2];
            }
        }
        /// <summary>
        /// Returns the array value at an x,y,z,t coordinate
        /// </summary>
        /// <param name="x">x-coordinate</param>
        /// <param name="y">y-coordinate</param>
        /// <param name="z">z-coordinate</param>
        /// <param name="t">t-coordinate</param>
        /// <returns>Array value at given coordinates</returns>
        public Voxels this[long x, long y, long z, long t]
        {
            // For example, with SizeX=4, SizeY=3 and SizeZ=2, CountXY=12 and CountVolume=24, so
            // voxel (1,2,1,1) is at 1+8+12+24=45.
            get { long address = x + y * SizeX + z * CountXY + t * CountVolume; return new Voxels(VoxelsX[address], VoxelsY[address], VoxelsZ[address]); }
            set
            {
                long address = x + y * SizeX + z * CountXY + t * CountVolume; VoxelsX[address] = value[0]; VoxelsY[address] = value[1];
                VoxelsZ[address] = value[2];
            }
        }

        /// <summary>
        /// Sets a single component of the vector at the given voxel index.
        /// </summary>
        /// <param name="vectorIndex"></param>
        /// <param name="component"></param>
        /// <param name="value"></param>
        public void SetVectorComponent(long vectorIndex, int component, double value)
        {
            // A component outside 0 to 2 is ignored without error.
            if (component == 0)
            {
                VoxelsX[vectorIndex] = value;
            }

            if (component == 1)
            {
                VoxelsY[vectorIndex] = value;
            }

            if (component == 2)
            {
                VoxelsZ[vectorIndex] = value;
            }

            return;
        }

        /// <summary>
        /// Returns a new image with the given properties where all voxels are set to 0.
        /// </summary>
        /// <returns>New empty image.</returns>
        public static Image4DVector3 CreateEmpty(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, ImageMetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            Image4DVector3 image = new Image4DVector3();
            image.Setup(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // The arrays are sized from Count as set up by Setup. All three start at zero, which
            // is where the empty image gets its value.
            image.VoxelsX = new double[image.Count];
            image.VoxelsY = new double[image.Count];
            image.VoxelsZ = new double[image.Count];
            return image;
        }

        /// <summary>
        /// Returns a new image with the given properties where all voxels are set to 0.
        /// </summary>
        /// <returns>New empty image.</returns>
        public static Image4DVector3 CreateEmpty(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, double[] rotationCosines, ImageMetaData metaData, TimeSpan[] timeOffset)
        {
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, Image4D.CosinesToMatrix(rotationCosines), metaData, timeOffset);
        }

        /// <summary>
        /// Returns a new 2D image with the given size where all voxels are set to 0.
        /// </summary>
        /// <returns>New empty image.</returns>
        public static Image4DVector3 CreateEmpty(string name, long sizeX, long sizeY)
        {
            // A 1x1 voxel size, origin position, identity orientation and a single zero time
            // offset, with one metadata frame to match SizeT=1.
            return CreateEmpty(name, sizeX, sizeY, 1, 1, 1, 1, 1, new Vector3(), Matrix3.Identity, new ImageMetaData(1), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Returns a new image with the same size, voxel size, position
        /// orientation and metadata as the input image. All voxels are set to 0.
        /// </summary>
        /// <param name="image">Input image to clone</param>
        /// <returns>New empty image with same size and properties as <paramref name="image"/>.</returns>
        public static Image4DVector3 CreateEmpty(Image4DVector3 image)
        {
            // The source's Metadata and TimeOffset are passed as they are. Whether the new image
            // copies or shares them depends on Setup.
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// Returns a new image with the same size, voxel size, position
        /// orientation and metadata as the input image. All voxels are set to 0.
        /// </summary>
        /// <param name="image">Input image to clone</param>
        /// <param name="timeOffset">Times in the new image.</param>
        /// <returns>New empty image with same size and properties as <paramref name="image"/>.</returns>
        public static Image4DVector3 CreateEmpty(Image4DVector3 image, TimeSpan[] timeOffset)
        {
            // The frame count comes from timeOffset, not from the source image. The source's
            // metadata is passed on even when its frame count differs.
            long sizeT = timeOffset.Length;
            if (sizeT < 1)
            {
                throw new Exception("Cant create zero frames.");
            }
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, sizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, timeOffset);
        }

        /// <summary>
        /// Returns a new image with the given properties,
        /// and copies the voxel values from the input image.
        /// </summary>
        /// <param name="clone">Input image to copy voxel values from</param>
        /// <returns>New image with the voxel values of <paramref name="clone"/>.</returns>
        public static Image4DVector3 Create(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, ImageMetaData metaData, TimeSpan[] timeOffset, Image4DVector3 clone)
        {
            Image4DVector3 image = CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // CopyTo copies the whole source array from index 0. It throws if the source is longer
            // than the new arrays, and leaves the tail at zero if it is shorter.
            clone.VoxelsX.CopyTo(image.VoxelsX, 0);
            clone.VoxelsY.CopyTo(image.VoxelsY, 0);
            clone.VoxelsZ.CopyTo(image.VoxelsZ, 0);
            return image;
        }

        /// <summary>
        /// Returns a new image with the same size, voxel size, position,
        /// orientation and metadata as this image, and the voxels of this image.
        /// </summary>
        /// <returns></returns>
        public Image4DVector3 Clone()
        {
            return Clone(Name);
        }

        /// <summary>
        /// Returns a new image with the same size in the XY plane, 
        /// voxel size, position, orientation and  voxeldata as this image
        /// but with XY metadata.
        /// </summary>
        /// <returns></returns>
        public Image4DVector3 Clone2D()
        {
            return Clone2D(Name);
        }

        /// <summary>
        /// Returns a new image with the same size in the XYZ, 
        /// voxel size, position, orientation and  voxeldata as this image
        /// but with single frame metadata.
        /// </summary>
        /// <returns></returns>
        public Image4DVector3 Clone3D()
        {
            return Clone3D(Name);
        }

        /// <summary>
        /// Returns a new image with the same size, position,
        /// orientation and metadata as this image, and the voxels set to zero.
        /// </summary>
        /// <returns></returns>
        public Image4DVector3 CloneEmpty()
        {
            return CloneEmpty(Name);
        }

        /// <summary>
        /// Returns a new empty image with the same size in the XY plane, 
        /// voxel size, position and orientation as this image
        /// but with XY metadata.
        /// </summary>
        /// <returns></returns>
        public Image4DVector3 CloneEmpty2D()
        {
            return CloneEmpty2D(Name);
        }

        /// <summary>
        /// Returns a new empty image with the same size in the XYZ, 
        /// voxel size, position and orientation as this image
        /// but with single frame metadata.
        /// </summary>
        /// <returns></returns>
        public Image4DVector3 CloneEmpty3D()
        {
            return CloneEmpty3D(Name);
        }

        /// <summary>
        /// Returns a new image with the same size, voxel size, position,
        /// orientation and metadata as this image, and the voxels of this image.
        /// </summary>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public Image4DVector3 Clone(string newName)
        {
            return Create(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, this);
        }

        /// <summary>
        /// Returns a new image with the same size in the XY plane, 
        /// voxel size, position, orientation and  voxeldata as this image
        /// but with XY metadata.
        /// </summary>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public Image4DVector3 Clone2D(string newName)
        {
            // Only the first CountXY elements are copied, which is plane z=0 of frame 0.
            Image4DVector3 image = CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
            Array.Copy(VoxelsX, 0, image.VoxelsX, 0, CountXY);
            Array.Copy(VoxelsY, 0, image.VoxelsY, 0, CountXY);
            Array.Copy(VoxelsZ, 0, image.VoxelsZ, 0, CountXY);
            return image;
        }

        /// <summary>
        /// Returns a new image with the same size in the XYZ plane, 
        /// voxel size, position, orientation and voxeldata as this image.
        /// </summary>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public Image4DVector3 Clone3D(string newName)
        {
            Image4DVector3 image = CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
            // Copies the first CountVolume elements, which is the whole volume of frame 0.
            Array.Copy(VoxelsX, 0, image.VoxelsX, 0, CountVolume);
            Array.Copy(VoxelsY, 0, image.VoxelsY, 0, CountVolume);
            Array.Copy(VoxelsZ, 0, image.VoxelsZ, 0, CountVolume);
            return image;
        }

        /// <summary>
        /// Returns a new image with the same size, voxel size, position,
        /// orientation and metadata as this image, and the voxels set to zero.
        /// </summary>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public Image4DVector3 CloneEmpty(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset);
        }

        /// <summary>
        /// Returns a new empty image with the same size in the XY plane, 
        /// voxel size, position and orientation as this image
        /// but with XY metadata.
        /// </summary>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public Image4DVector3 CloneEmpty2D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Returns a new empty image with the same size in the XYZ, 
        /// voxel size, position and orientation as this image
        /// but with single frame metadata.
        /// </summary>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public Image4DVector3 CloneEmpty3D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Returns a new empty image with the same size, voxel size, position,
        /// orientation and metadata as the input image.
        /// </summary>
        /// <param name="image">Image to clone size from.</param>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public static Image4DVector3 CloneEmpty(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// Returns a new empty image with the same size in the XY plane, 
        /// voxel size, position and orientation as the input image
        /// but with XY metadata.
        /// </summary>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public static Image4DVector3 CloneEmpty2D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Returns a new empty image with the same size in the XYZ, 
        /// voxel size, position and orientation as the input image
        /// but with single frame metadata.
        /// </summary>
        /// <param name="newName">Name of the new image.</param>
        /// <returns></returns>
        public static Image4DVector3 CloneEmpty3D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Returns a new empty image with the same name, size, voxel size, position,
        /// orientation and metadata as the input image.
        /// </summary>
        /// <param name="image">Image to clone size from.</param>
        /// <returns></returns>
        public static Image4DVector3 CloneEmpty(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// Returns a new empty 2D image with the same size in the XY, 
        /// voxel size, position and orientation as the input image
        /// and XY metadata from the input image.
        /// </summary>
        /// <returns></returns>
        public static Image4DVector3 CloneEmpty2D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Returns a new empty 3D image with the same size in the XYZ, 
        /// voxel size, position and orientation as the input image but with single frame metadata.
        /// </summary>
        /// <returns></returns>
        public static Image4DVector3 CloneEmpty3D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Returns a voxel time vector in the input voxel.
        /// </summary>
        /// <param name="x">Input voxel x-coordinate</param>
        /// <param name="y">Input voxel y-coordinate</param>
        /// <param name="z">Input voxel z-coordinate</param>
        /// <returns>An array of voxel time sample values.</returns>
        public Vector3[] GetVoxelTimeVector(long x, long y, long z)
        {
            return GetVoxelTimeVector(GetVoxelIndex(x, y, z));
        }

        /// <summary>
        /// Returns a voxel time vector in the input voxel.
        /// </summary>
        /// <param name="index">Index of the voxel to access.</param>
        /// <returns>An array of voxel time sample values.</returns>
        public Vector3[] GetVoxelTimeVector(long index)
        {
            // Samples of one voxel are CountVolume apart, one per frame. Index must be below
            // CountVolume, or the loop writes past SizeT entries.
            Vector3[] vector = new Vector3[SizeT];
            long j = 0;
            for (long i = index; i < Count; i += CountVolume)
            {
                vector[j] = new Vector3(VoxelsX[i], VoxelsY[i], VoxelsZ[i]);
                j++;
            }
            return vector;
        }

        /// <summary>
        /// Returns the input voxels that are not masked (element > 0) in corresponding mask.
        /// </summary>
        /// <param name="voxels"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static Voxels[] GetMaskedVoxels(Voxels[] voxels, byte[] mask)
        {
            if (mask.Length != voxels.Length)
            {
                throw new Exception("Lengths has to be the same.");
            }
            // Counts mask entries that are non-zero first, so the result is allocated once at its
            // exact size. Values are cloned, so the output shares nothing with the input.
            long count = mask.Count(val => val > 0);
            long j = 0;

            Voxels[] result = new Voxels[count];

            for (long i = 0; i < mask.Length; i++)
            {
                if (mask[i] > 0)
                {
                    result[j] = voxels[i].Clone();
                    j++;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets frame data at frame index frame to image.
        /// </summary>
        /// <param name="image">Input frame image with same number of voxels as this.CountVolume</param>
        /// <param name="frame">Frame index</param>.
        public void SetFrameData(Image4DVector3 image, long frame)
        {
            // The frame image must hold exactly one volume, meaning Count == CountVolume, and
            // frame must lie in [0, SizeT). Each element is read through the indexer, which builds
            // a new vector per component read.
            if (image.Count == CountVolume)
            {
                if (frame >= 0 && frame < SizeT)
                {
                    long Start = GetFirstIndexFrame(frame);
                    for (long i = 0; i < CountVolume; i++)
                    {
                        VoxelsX[Start + i] = image[i][0];
                        VoxelsY[Start + i] = image[i][1];
                        VoxelsZ[Start + i] = image[i][2];
                    }
                }
                else
                {
                    throw new Exception("Can't set frame data for frame " + frame + ".");
                }
            }
            else
            {
                throw new Exception("Frame image voxel count is not the same as CountVolume");
            }
        }

        /// <summary>
        /// All x values, then all y values, then all z values, 8 bytes per double, in machine byte
        /// order (the layout of Mice.Types.Image4DVector3.GetByteArray).
        /// </summary>
        public override byte[] GetByteArray()
        {
            byte[] bytes = new byte[VoxelsX.Length * 8 * 3];
            System.Buffer.BlockCopy(VoxelsX, 0, bytes, 0, VoxelsX.Length * 8);
            System.Buffer.BlockCopy(VoxelsY, 0, bytes, VoxelsX.Length * 8, VoxelsY.Length * 8);
            System.Buffer.BlockCopy(VoxelsZ, 0, bytes, (VoxelsX.Length + VoxelsY.Length) * 8, VoxelsZ.Length * 8);
            return bytes;
        }
    }
}
