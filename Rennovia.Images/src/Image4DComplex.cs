/*
 * Holds a 4D image of System.Numerics.Complex values in one flat array laid out with x fastest,
 * then y, z and t, and addresses it by linear index or by 2, 3 or 4 coordinates. The factories
 * pass geometry, metadata and time offsets to the base Setup before allocating the array, and
 * every clone and empty-copy method goes through CreateEmpty or Create. A static helper packs the
 * voxels selected by a byte mask, and this type does not support the byte export.
 */
using System;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;

using Rennovia;
using Mice.LinearAlgebra;
using Vector3 = Mice.LinearAlgebra.Vector3;
using Rennovia.Images;

namespace Rennovia.Images
{
    /// <summary>
    /// A 4D double image with complex numbers.
    /// </summary>
    class Image4DComplex : Image4D
    {
        #region Properties

        /// <summary>
        /// Flat storage with index = x + y*SizeX + z*CountXY + t*CountVolume, so with SizeX=4,
        /// CountXY=12 and CountVolume=24 the voxel (1,2,1,1) is at 45.
        /// </summary>
        private Complex[] Voxels { get; set; }

        public Complex this[long index]
        {
            get { return Voxels[index]; }
            set { Voxels[index] = value; }
        }

        /// <summary>
        /// The two- and three-coordinate indexers add no t term, so they address frame 0 only.
        /// </summary>
        public Complex this[long x, long y]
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

        public Complex this[long x, long y, long z]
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

        public Complex this[long x, long y, long z, long t]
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
        public static Image4DComplex CreateEmpty(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, ImageMetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            Image4DComplex image = new Image4DComplex();
            image.Setup(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            image.Voxels = new Complex[image.Count];
            // Sets every voxel to Complex.Zero so an empty image reads zero everywhere. The
            // allocation follows Setup so that Count reflects the sizes just passed.
            for (long i = 0; i < image.Count; i++)
                image[i] = Complex.Zero;
            return image;
        }
        //Create empty
        public static Image4DComplex CreateEmpty(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, double[] rotationCosines, ImageMetaData metaData, TimeSpan[] timeOffset)
        {
            // Turns the direction cosines into a Matrix3 through Image4D.CosinesToMatrix before
            // calling the matrix overload.
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, Image4D.CosinesToMatrix(rotationCosines), metaData, timeOffset);
        }
        public static Image4DComplex CreateEmpty(string name, long sizeX, long sizeY)
        {
            // Builds a single-slice, single-frame image with unit voxel sizes at the origin,
            // identity orientation, metadata from new ImageMetaData(1) and one zero time offset.
            return CreateEmpty(name, sizeX, sizeY, 1, 1, 1f, 1f, 1f, Vector3.Zero, Matrix3.Identity, new ImageMetaData(1), new TimeSpan[] { TimeSpan.Zero });
        }
        public static Image4DComplex CreateEmpty(Image4DComplex image)
        {
            // Takes the geometry, metadata and time axis from image but not its voxels, so the
            // result is all zero.
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }
        public static Image4DComplex CreateEmpty(Image4DComplex image, TimeSpan[] timeOffset)
        {
            long sizeT = timeOffset.Length;
            // The frame count comes from the number of offsets given and replaces image.SizeT, so
            // three offsets give three frames of the image's spatial size. An empty array throws,
            // so an image made this way has at least one frame.
            if (sizeT < 1) throw new Exception("Cant create zero frames.");
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, sizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, timeOffset);
        }

        //Create with data.
        public static Image4DComplex Create(string name, long sizeX, long sizeY, long sizeZ, long sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, ImageMetaData metaData, TimeSpan[] timeOffset, Complex[] voxels)
        {
            //Create as empty image.
            Image4DComplex image = CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            //Copy voxels to new image
            voxels.CopyTo(image.Voxels, 0);
            // CopyTo fills from index 0. A voxels array longer than Count throws, and a shorter
            // one leaves the remaining voxels at zero.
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
            // The new image gets its own copy of the voxels, so changes to either image do not
            // reach the other. Metadata and TimeOffset are passed on as they are.
            return Create(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, (Complex[])Voxels.Clone());
        }
        public Image4DComplex Clone2D(string newName)
        {
            Complex[] voxels = new Complex[CountXY];
            // The first CountXY voxels are slice z=0 of frame 0, and Clone3D's first CountVolume
            // voxels are all of frame 0. Both reduced clones use CloneSingle metadata and one zero
            // offset to match a sizeT of 1.
            Array.Copy(Voxels, 0, voxels, 0, CountXY);
            return Create(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, voxels);
        }
        public Image4DComplex Clone3D(string newName)
        {
            Complex[] voxels = new Complex[CountVolume];
            Array.Copy(Voxels, 0, voxels, 0, CountVolume);
            return Create(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, voxels);
        }
        public Image4DComplex CloneEmpty(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset);
        }
        public Image4DComplex CloneEmpty2D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        public Image4DComplex CloneEmpty3D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        /// <summary>
        /// The static empty copies take geometry from any Image4D, so an image of another voxel
        /// type can set up an empty complex image.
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

        public Complex[] GetVoxelTimeVector(long x, long y, long z)
        {
            return GetVoxelTimeVector(GetVoxelIndex(x, y, z));
        }
        public Complex[] GetVoxelTimeVector(long index)
        {
            // Reads one voxel in each frame by stepping from index in strides of CountVolume while
            // below Count. With CountVolume=24 and Count=72, index 5 gives voxels 5, 29 and 53 in
            // a SizeT-long array.
            Complex[] voxelsTimeVector = new Complex[SizeT];
            int t = 0;
            for (long i = index; i < Count; i += CountVolume)
            {
                voxelsTimeVector[t] = Voxels[i];
                t++;
            }
            return voxelsTimeVector;
        }

        //Static Methods
        public static Complex[] GetMaskedVoxels(Complex[] voxels, byte[] mask)
        {
            // Mask and voxels pair up by index, so arrays of unequal length are rejected.
            if (mask.Length != voxels.Length) throw new Exception("Lengths has to be the same.");

            // Counts the nonzero mask bytes first to size the output, then copies the matching
            // voxels in order. Mask {0,2,0,1} keeps voxels[1] and voxels[3], because any nonzero
            // byte selects a voxel.
            long count = mask.Count(val => val > 0);
            long j = 0;
            Complex[] maskedVoxels = new Complex[count];
            for (long i = 0; i < mask.Length; i++)
            {
                if (mask[i] > 0)
                {
                    maskedVoxels[j] = voxels[i];
                    j++;
                }
            }
            return maskedVoxels;
        }

        public Complex[] GetArray()
        {
            // Returns the storage array itself, so writes through it change this image.
            return Voxels;
        }

        public override byte[] GetByteArray()
        {
            // No byte form is defined for complex voxels, so calling GetByteArray on this type
            // throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
