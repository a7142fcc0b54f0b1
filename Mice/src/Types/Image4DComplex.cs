/*
 * Holds a 4D grid of complex voxel values in one flat array ordered x fastest, then y, z and
 * frame, and declares a node input/output descriptor that tags this type with a color and a label.
 * Every creation path ends in the full CreateEmpty, which configures the grid through the base
 * Setup and only then allocates Count voxels. Create and the Clone methods copy data into that
 * fresh array, while the empty-clone helpers keep the grid and differ only in how many slices and
 * frames they keep. The indexers and GetVoxelTimeVector read the array with the strides SizeX,
 * CountXY and CountVolume. CloneReal and CloneImaginary split the data into two float images,
 * which GetByteArray joins with the real part first.
 */
using System;
using System.Drawing;
using System.Numerics;
using Mice.LinearAlgebra;
using Vector3 = Mice.LinearAlgebra.Vector3;
using System.Linq;

namespace Mice.Types
{
    /// <summary>
    /// Pairs the complex image type with the color and label used for node inputs and outputs that
    /// carry it.
    /// </summary>
    internal class Image4DComplexIODescriptior : Nodes.NodeIOColorDescriptor
    {
        public Image4DComplexIODescriptior()
        {
            IOColor = Color.FromArgb(160, 56, 221);
            IOType = typeof(Image4DComplex);
            Name = "Complex Image";
        }
    }

    internal class Image4DComplex : Image4D
    {
        /// <summary>
        /// Flat storage of Count values, where a voxel sits at x + y * SizeX + z * CountXY + t *
        /// CountVolume; GetArray hands out this same array, so writes through it change the image.
        /// </summary>
        private Complex[] Voxels { get; set; }

        #region Constructors

        /// <summary>
        /// Every other factory and clone ends here; metaData and timeOffset default to null and go
        /// to Setup exactly as given.
        /// </summary>
        public static Image4DComplex CreateEmpty(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, MetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            Image4DComplex image = new Image4DComplex();

            image.Setup(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);

            // Count is read after Setup, so the array length follows the grid that was just
            // configured rather than any earlier state.
            image.Voxels = new Complex[image.Count];
            for (int i = 0; i < image.Count; i++)
            {
                image[i] = Complex.Zero;
            }

            return image;
        }

        public static Image4DComplex CreateEmpty(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, double[] rotationCosines, MetaData metaData, TimeSpan[] timeOffset)
        {
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, CosinesToMatrix(rotationCosines), metaData, timeOffset);
        }

        /// <summary>
        /// A single slice and a single frame with unit voxel size, origin position, identity
        /// rotation, metadata sized for one frame and a zero onset.
        /// </summary>
        public static Image4DComplex CreateEmpty(string name, int sizeX, int sizeY)
        {
            return CreateEmpty(name, sizeX, sizeY, 1, 1, 1, 1, 1, new Vector3(), Matrix3.Identity, new MetaData(1), new TimeSpan[] { TimeSpan.Zero });
        }

        public static Image4DComplex CreateEmpty(Image4DComplex image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        public static Image4DComplex CreateEmpty(Image4DComplex image, TimeSpan[] timeOffset)
        {
            // The frame count comes from the offsets, not from the source image, so an empty
            // offsets array throws before anything is allocated; the source metadata is passed on
            // unchanged even when the frame count differs.
            int newSizeT = timeOffset.Length;
            if (newSizeT < 1) throw new Exception("Cant create zero frames.");

            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, newSizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, timeOffset);
        }

        public static Image4DComplex Create(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, MetaData metaData, TimeSpan[] timeOffset, Complex[] voxels)
        {
            Image4DComplex image = CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // CopyTo writes into the new array from index 0, so the image never shares the
            // caller's array; a longer input makes CopyTo throw, and a shorter one leaves the
            // remaining voxels at zero.
            voxels.CopyTo(image.Voxels, 0);
            return image;
        }

        #endregion

        #region Clone

        public Image4DComplex Clone()
        {
            return Clone(Name);
        }

        public Image4DComplex Clone2D()
        {
            return Clone2D(Name);
        }

        public Image4DComplex Clone3D()
        {
            return Clone3D(Name);
        }

        public Image4DComplex CloneEmpty()
        {
            return CloneEmpty(Name);
        }

        public Image4DComplex CloneEmpty2D()
        {
            return CloneEmpty2D(Name);
        }

        public Image4DComplex CloneEmpty3D()
        {
            return CloneEmpty3D(Name);
        }

        public Image4DComplex Clone(string newName)
        {
            // Create copies Voxels, so the clone has its own voxel storage, while Metadata and
            // TimeOffset are handed over as the same references.
            return Create(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, Voxels);
        }

        public Image4DComplex Clone2D(string newName)
        {
            // Because x and y vary fastest, the first CountXY values are slice zero of frame zero;
            // for a 4x3 grid these are the first 12 values.
            var data = new Complex[CountXY];
            Array.Copy(Voxels, 0, data, 0, CountXY);
            return Create(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, data);
        }

        public Image4DComplex Clone3D(string newName)
        {
            // The first CountVolume values form frame zero, so later frames are dropped and the
            // single frame gets a zero onset.
            Complex[] data = new Complex[CountVolume];
            Array.Copy(Voxels, 0, data, 0, CountVolume);
            return Create(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, data);
        }

        /// <summary>
        /// Same grid, frames, metadata and offsets as this image, but every voxel is zero.
        /// </summary>
        public Image4DComplex CloneEmpty(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset);
        }

        public Image4DComplex CloneEmpty2D(string newName)
        {
            // The reduced empty clones keep the spacing, position and orientation but have one
            // frame with a zero onset and metadata from CloneSingle.
            return CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public Image4DComplex CloneEmpty3D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// The static forms accept any Image4D, so a zeroed complex image can be built on the grid
        /// of an image with a different voxel type.
        /// </summary>
        public static Image4DComplex CloneEmpty(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        public static Image4DComplex CloneEmpty2D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public static Image4DComplex CloneEmpty3D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public static Image4DComplex CloneEmpty(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        public static Image4DComplex CloneEmpty2D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public static Image4DComplex CloneEmpty3D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        #endregion

        #region Accessors

        public Complex this[int index] 
        {
            get => Voxels[index];
            set => Voxels[index] = value;
        }
        /// <summary>
        /// Coordinates are folded into one flat index, so callers must keep each one inside its
        /// axis size; the array itself checks only the combined index.
        /// </summary>
        public Complex this[int x, int y] 
        {
            get => Voxels[x + y * SizeX];
            set => Voxels[x + y * SizeX] = value;
        }
        public Complex this[int x, int y, int z] 
        {
            get => Voxels[x + y * SizeX + z * CountXY];
            set => Voxels[x + y * SizeX + z * CountXY] = value;
        }
        public Complex this[int x, int y, int z, int t] 
        {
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
        public Complex[] GetVoxelTimeVector(int x, int y, int z)
        {
            return GetVoxelTimeVector(GetVoxelIndex(x, y, z));
        }

        /// <summary>
        /// Return timecourse of a vector.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Complex[] GetVoxelTimeVector(int index)
        {
            // The result has one entry per frame, filled by starting at the index within frame
            // zero and stepping by CountVolume.
            Complex[] timeVector = new Complex[SizeT];

            // With CountVolume 24 and index 7 the loop reads 7, 31, 55 and so on, stopping once
            // the index reaches Count.
            for (int i = 0, voxelIndex = index; voxelIndex < Count; voxelIndex += CountVolume, i++)
            {
                timeVector[i] = Voxels[voxelIndex];
            }

            return timeVector;
        }

        /// <summary>
        /// Filter the voxels with the mask.
        /// </summary>
        /// <param name="voxels"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static Complex[] GetMaskedVoxels(Complex[] voxels, byte[] mask)
        {
            // Mask and voxels must line up value for value, so differing lengths throw before
            // anything is allocated.
            if (mask.Length != voxels.Length)
            {
                throw new Exception("Lengths has to be the same.");
            }

            // The nonzero mask bytes are counted first so the output is sized exactly; voxel order
            // is kept, so a mask of 0, 2, 0, 1 yields voxels 1 and 3.
            int filteredLength = mask.Count(val => val > 0);
            int maskIndex = 0;
            Complex[] filteredVoxels = new Complex[filteredLength];

            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i] > 0)
                {
                    filteredVoxels[maskIndex] = voxels[i];
                    maskIndex++;
                }
            }

            return filteredVoxels;
        }

        /// <summary>
        /// Returns image with the same grid with values set to this.Voxels.Real .
        /// </summary>
        /// <returns></returns>
        public Image4DFloat CloneReal()
        {
            // Each real part is narrowed from double to float, so precision can be lost; name,
            // grid, metadata and time offsets are taken from this image.
            float[] voxels = new float[Count];
            for (int i = 0; i < Count; i++)
            {
                voxels[i] = (float)Voxels[i].Real;
            }
            return Image4DFloat.Create(Name, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, voxels);
        }

        /// <summary>
        /// Returns image with the same grid with values set to this.Voxels.Imaginary .
        /// </summary>
        /// <returns></returns>
        public Image4DFloat CloneImaginary()
        {
            // Mirrors CloneReal but keeps the imaginary part, narrowed the same way.
            float[] voxels = new float[Count];
            for (int i = 0; i < Count; i++)
            {
                voxels[i] = (float)Voxels[i].Imaginary;
            }
            return Image4DFloat.Create(Name, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, voxels);
        }

        /// <summary>
        /// Returns the live array rather than a copy.
        /// </summary>
        public Complex[] GetArray()
        {
            return Voxels;
        }

        #endregion

        /// <summary>
        /// Get image data as byte array. One value per voxel.
        /// </summary>
        /// <returns></returns>
        public override byte[] GetByteArray()
        {
            // Both halves come from float images built on this grid, and the result is the real
            // block followed by the imaginary block, so a reader must know where the real block
            // ends.
            var real = CloneReal().GetByteArray();
            var imaginary = CloneImaginary().GetByteArray();
            var bytes = new byte[real.Length + imaginary.Length];
            Buffer.BlockCopy(real, 0, bytes, 0, real.Length);
            Buffer.BlockCopy(imaginary, 0, bytes, real.Length, imaginary.Length);
            return bytes;
        }

        /// <summary>
        /// Get image data as byte array. One value per voxel with specific precision.
        /// </summary>
        /// <returns></returns>
        public override byte[] GetByteArray(int precision)
        {
            // Each half is rounded voxel data as Image4DFloat.GetByteArray(precision) produces it.
            var real = CloneReal().GetByteArray(precision);
            var imaginary = CloneImaginary().GetByteArray(precision);
            var bytes = new byte[real.Length + imaginary.Length];
            // BlockCopy counts bytes, and both arrays are byte arrays, so the imaginary half
            // starts right after the real half.
            Buffer.BlockCopy(real, 0, bytes, 0, real.Length);
            Buffer.BlockCopy(imaginary, 0, bytes, real.Length, imaginary.Length);
            return bytes;
        }
    }
}
