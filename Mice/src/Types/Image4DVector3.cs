namespace Mice.Types
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using LinearAlgebra;
    using System.Runtime.CompilerServices;

    /// <summary>An image consisting of vectors.</summary>
    internal class Image4DVector3 : Image4D
    {
        /// <summary>Gets or sets the x-component voxels.</summary>
        /// <value>The x-component voxels.</value>
        private double[] VoxelsX { get; set; }
        /// <summary>Gets or sets the y-component voxels.</summary>
        /// <value>The y-component voxels.</value>
        private double[] VoxelsY { get; set; }
        /// <summary>Gets or sets the z-component voxels.</summary>
        /// <value>The z-component voxels.</value>
        private double[] VoxelsZ { get; set; }

        /// <summary>Gets or sets the <see cref="Vector3"/> at the specified index.</summary>
        /// <param name="index">An index.</param>
        /// <returns>A <see cref="Vector3"/>.</returns>
        public Vector3 this[int index]
        {
            // Components are stored as three parallel arrays sharing one flat index, so a get
            // builds a new Vector3 from three reads.
            get { return new Vector3(VoxelsX[index], VoxelsY[index], VoxelsZ[index]); }
            // Indexing the value with 0, 1 and 2 writes x, y and z into their own arrays at the
            // same index.
            set { VoxelsX[index] = value[0]; VoxelsY[index] = value[1]; VoxelsZ[index] = value[2]; }
        }
        /// <summary>Gets or sets the <see cref="Vector3"/> at the specified x.</summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <returns>A <see cref="Vector3"/>.</returns>
        public Vector3 this[int x, int y]
        {
            get {
                // Row-major within a slice: with SizeX = 4, voxel (1, 2) is at 1 + 2 * 4 = 9. z
                // and t are taken as 0, so this only reaches the first slice of the first frame.
                int index = x + y * SizeX;
                return new Vector3(VoxelsX[index], VoxelsY[index], VoxelsZ[index]);
            }
            set {
                int index = x + y * SizeX;
                VoxelsX[index] = value[0]; VoxelsY[index] = value[1]; VoxelsZ[index] = value[2];
            }
        }
        /// <summary>Gets or sets the <see cref="Vector3"/> at the specified x.</summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        /// <returns>A <see cref="Vector3"/>.</returns>
        public Vector3 this[int x, int y, int z]
        {
            get {
                // If CountXY is 12 (4 by 3), voxel (1, 2, 1) is at 1 + 8 + 12 = 21. t is taken as
                // 0.
                int index = x + y * SizeX + z * CountXY;
                return new Vector3(VoxelsX[index], VoxelsY[index], VoxelsZ[index]);
            }
            set {
                int index = x + y * SizeX + z * CountXY;
                VoxelsX[index] = value[0]; VoxelsY[index] = value[1]; VoxelsZ[index] = value[2];
            }
        }
        /// <summary>Gets or sets the <see cref="Vector3"/> at the specified x.</summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        /// <param name="t">The t coordinate.</param>
        /// <returns>A <see cref="Vector3"/>.</returns>
        public Vector3 this[int x, int y, int z, int t]
        {
            get {
                // Frames are stacked one volume after another. If CountVolume is 24, (1, 2, 1, 2)
                // is at 21 + 2 * 24 = 69.
                int index = x + y * SizeX + z * CountXY + t * CountVolume;
                return new Vector3(VoxelsX[index], VoxelsY[index], VoxelsZ[index]);
            }
            set {
                int index = x + y * SizeX + z * CountXY + t * CountVolume;
                VoxelsX[index] = value[0]; VoxelsY[index] = value[1]; VoxelsZ[index] = value[2];
            }
        }
        /// <summary>Sets the <see cref="Vector3"/> component at the specified index.</summary>
        /// <param name="vectorIndex">The index.</param>
        /// <param name="component">The component.</param>
        /// <param name="value">The value.</param>
        public void SetVectorComponent(int vectorIndex, int component, double value)
        {
            // Components outside 0 to 2 are silently ignored and nothing is written.
            if (component == 0)
                VoxelsX[vectorIndex] = value;
            else if (component == 1)
                VoxelsY[vectorIndex] = value;
            else if (component == 2)
                VoxelsZ[vectorIndex] = value;
        }

        /// <summary>Creates an empty frame.</summary>
        /// <param name="name">The name.</param>
        /// <param name="sizeX">The size x coordinate.</param>
        /// <param name="sizeY">The size y coordinate.</param>
        /// <param name="sizeZ">The size z coordinate.</param>
        /// <param name="sizeT">Size of the t.</param>
        /// <param name="voxelSizeX">The voxel size x coordinate.</param>
        /// <param name="voxelSizeY">The voxel size y coordinate.</param>
        /// <param name="voxelSizeZ">The voxel size z coordinate.</param>
        /// <param name="position">The position.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="metaData">Information describing the meta.</param>
        /// <param name="timeOffset">The time offset.</param>
        /// <returns>An Image4DVector3.</returns>
        public static new Image4DVector3 CreateEmpty(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, MetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            Image4DVector3 newImage4DVector3 = new Image4DVector3();
            // Setup must run first because the arrays below are sized from Count, which is read
            // after it.
            newImage4DVector3.Setup(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // All three arrays get the same length, which every indexer and GetByteArray rely on.
            newImage4DVector3.VoxelsX = new double[newImage4DVector3.Count];
            newImage4DVector3.VoxelsY = new double[newImage4DVector3.Count];
            newImage4DVector3.VoxelsZ = new double[newImage4DVector3.Count];
            return newImage4DVector3;
        }
        /// <summary>Creates an empty frame.</summary>
        /// <param name="name">The name.</param>
        /// <param name="sizeX">The size x coordinate.</param>
        /// <param name="sizeY">The size y coordinate.</param>
        /// <param name="sizeZ">The size z coordinate.</param>
        /// <param name="sizeT">Size of the t.</param>
        /// <param name="voxelSizeX">The voxel size x coordinate.</param>
        /// <param name="voxelSizeY">The voxel size y coordinate.</param>
        /// <param name="voxelSizeZ">The voxel size z coordinate.</param>
        /// <param name="position">The position.</param>
        /// <param name="rotationCosines">The rotation cosines.</param>
        /// <param name="metaData">Information describing the meta.</param>
        /// <param name="timeOffset">The time offset.</param>
        /// <returns>An Image4DVector3.</returns>
        public static new Image4DVector3 CreateEmpty(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, double[] rotationCosines, MetaData metaData, TimeSpan[] timeOffset)
        {
            // The flat cosine array is turned into a Matrix3 and passed to the main overload.
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, CosinesToMatrix(rotationCosines), metaData, timeOffset);
        }
        /// <summary>Creates an empty frame.</summary>
        /// <param name="name">The name.</param>
        /// <param name="sizeX">The size x coordinate.</param>
        /// <param name="sizeY">The size y coordinate.</param>
        /// <returns>The new empty.</returns>
        public static Image4DVector3 CreateEmpty(string name, int sizeX, int sizeY)
        {
            // This is a single-slice, single-frame image with unit voxel size, an identity
            // orientation and one metadata node.
            return CreateEmpty(name, sizeX, sizeY, 1, 1, 1.0, 1.0, 1.0, new Vector3(), Matrix3.Identity, new MetaData(1), new TimeSpan[] { TimeSpan.Zero });
        }
        /// <summary>Creates a new Image4DVector3 from the dimensions of the givel Image4DVector3.</summary>
        /// <param name="image">The image.</param>
        /// <returns>An Image4DVector3.</returns>
        public static Image4DVector3 CreateEmpty(Image4DVector3 image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }
        /// <summary>Creates a new Image4DVector3 from the dimensions of the givel Image4DVector3.</summary>
        /// <exception cref="Exception">
        /// Thrown when the requested operation is invalid.
        /// </exception>
        /// <param name="image">The image.</param>
        /// <param name="timeOffset">The time offset.</param>
        /// <returns>An Image4DVector3.</returns>
        public static Image4DVector3 CreateEmpty(Image4DVector3 image, TimeSpan[] timeOffset)
        {
            // Only the frame count comes from timeOffset. Every other dimension is copied from the
            // source image.
            int frames = timeOffset.Length;
            if (frames < 1)
                throw new Exception("Cant create zero frames.");
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, frames, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, timeOffset);
        }
        /// <summary>Creates a new Image4DVector3.</summary>
        /// <param name="name">The name.</param>
        /// <param name="sizeX">The size x coordinate.</param>
        /// <param name="sizeY">The size y coordinate.</param>
        /// <param name="sizeZ">The size z coordinate.</param>
        /// <param name="sizeT">Size of the t.</param>
        /// <param name="voxelSizeX">The voxel size x coordinate.</param>
        /// <param name="voxelSizeY">The voxel size y coordinate.</param>
        /// <param name="voxelSizeZ">The voxel size z coordinate.</param>
        /// <param name="position">The position.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="metaData">Information describing the meta.</param>
        /// <param name="timeOffset">The time offset.</param>
        /// <param name="clone">    The clone.</param>
        /// <returns>An Image4DVector3.</returns>
        public static Image4DVector3 Create(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, MetaData metaData, TimeSpan[] timeOffset, Image4DVector3 clone)
        {
            Image4DVector3 image4DVector3 = CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // CopyTo writes from index 0. It throws if the clone has more voxels than the new
            // image. If it has fewer, the remaining voxels stay zero.
            clone.VoxelsX.CopyTo(image4DVector3.VoxelsX, 0);
            clone.VoxelsY.CopyTo(image4DVector3.VoxelsY, 0);
            clone.VoxelsZ.CopyTo(image4DVector3.VoxelsZ, 0);
            return image4DVector3;
        }
        /// <summary>Clones this Image4DVector3.</summary>
        /// <returns>An Image4DVector3 that is a clone of the current Image4DVector3.</returns>
        public Image4DVector3 Clone()
        {
            return Clone(Name);
        }
        /// <summary>Clone the image to 2D.</summary>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 Clone2D()
        {
            return Clone2D(Name);
        }
		/// <summary>Clone the image to 3D.</summary>
		/// <returns>An Image4DVector3.</returns>
		public Image4DVector3 Clone3D()
		{
            return Clone3D(Name);
		}
        /// <summary>Clones the empty.</summary>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 CloneEmpty()
        {
            return CloneEmpty(this.Name);
        }
        /// <summary>Clones the empty 2d.</summary>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 CloneEmpty2D()
        {
            return CloneEmpty2D(this.Name);
        }
        /// <summary>Clones the empty 3d.</summary>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 CloneEmpty3D()
        {
            return CloneEmpty3D(this.Name);
        }
        /// <summary>Clones the given newName.</summary>
        /// <param name="newName">Name of the new.</param>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 Clone(string newName)
        {
            return Create(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, this);
        }
        /// <summary>Clone the image to 2D.</summary>
        /// <param name="newName">    Name of the new.</param>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 Clone2D(string newName)
        {
            // The 2D copy keeps only the first slice of the first frame. Metadata is reduced to
            // its first node, and the time offset is reset to zero.
            Image4DVector3 img = CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
            // The first CountXY entries of the flat arrays are exactly slice z = 0 of frame t = 0.
            Array.Copy(VoxelsX, 0, img.VoxelsX, 0, CountXY);
            Array.Copy(VoxelsY, 0, img.VoxelsY, 0, CountXY);
            Array.Copy(VoxelsZ, 0, img.VoxelsZ, 0, CountXY);
            return img;
        }
		/// <summary>Clone the image to 3D.</summary>
		/// <param name="newName">Name of the new.</param>
		/// <returns>An Image4DVector3.</returns>
		public Image4DVector3 Clone3D(string newName)
		{
			// The 3D copy keeps only the first frame. Because frame 0 occupies the first
			// CountVolume entries, one contiguous copy is enough.
			Image4DVector3 img = CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
			Array.Copy(VoxelsX, 0, img.VoxelsX, 0, CountVolume);
            Array.Copy(VoxelsY, 0, img.VoxelsY, 0, CountVolume);
            Array.Copy(VoxelsZ, 0, img.VoxelsZ, 0, CountVolume);
            return img;
		}
        /// <summary>Clones the given newName.</summary>
        /// <param name="newName">Name of the new.</param>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 CloneEmpty(string newName)
        {
            // The full-size empty clone passes the same Metadata object, unlike the 2D and 3D
            // variants, which pass CloneSingle.
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset);
        }
        /// <summary>Clones the empty 2d.</summary>
        /// <param name="newName">Name of the new.</param>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 CloneEmpty2D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        /// <summary>Clones the empty 3d.</summary>
        /// <param name="newName">Name of the new.</param>
        /// <returns>An Image4DVector3.</returns>
        public Image4DVector3 CloneEmpty3D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        /// <summary>Clones the empty.</summary>
        /// <param name="image">The image.</param>
        /// <param name="newName">Name of the new.</param>
        /// <returns>An Image4DVector3.</returns>
        public static Image4DVector3 CloneEmpty(Image4D image, string newName)
        {
            // Only dimensions, geometry and metadata are taken from the image. Any Image4D works
            // as a source, because no voxels are read.
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }
        /// <summary>Clones the empty 2d.</summary>
        /// <param name="image">The image.</param>
        /// <param name="newName">Name of the new.</param>
        /// <returns>An Image4DVector3.</returns>
        public static Image4DVector3 CloneEmpty2D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        /// <summary>Clones the empty 3d.</summary>
        /// <param name="image">The image.</param>
        /// <param name="newName">Name of the new.</param>
        /// <returns>An Image4DVector3.</returns>
        public static Image4DVector3 CloneEmpty3D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
		/// <summary>Clones the empty.</summary>
		/// <param name="image">The image.</param>
		/// <returns>An Image4DVector3.</returns>
		public static Image4DVector3 CloneEmpty(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }
        /// <summary>Clones the empty 2d.</summary>
        /// <param name="image">The image.</param>
        /// <returns>An Image4DVector3.</returns>
        public static Image4DVector3 CloneEmpty2D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }
        /// <summary>Clones the empty 3d.</summary>
        /// <param name="image">The image.</param>
        /// <returns>An Image4DVector3.</returns>
        public static Image4DVector3 CloneEmpty3D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>Gets the time vector voxels positioned at the given x, y and z.</summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        /// <returns>The voxel time vector.</returns>
        public Vector3[] GetVoxelTimeVector(int x, int y, int z)
        {
            // The (x, y, z) position is turned into its flat index in frame 0 and then walked
            // across the frames.
            return GetVoxelTimeVector(GetVoxelIndex(x, y, z));
        }
        /// <summary>Gets the time vector voxels positioned at the given x, y and z.</summary>
        /// <param name="index">The index.</param>
        /// <returns>The voxel time vector.</returns>
        public Vector3[] GetVoxelTimeVector(int index)
        {
            // The result has one entry per frame. index must lie inside the first volume.
            // Otherwise the loop visits fewer than SizeT positions, and the trailing entries keep
            // their default value.
            Vector3[] vectorTimeVector = new Vector3[SizeT];
            int idx = 0;
            // Stepping by CountVolume gives the same voxel in each frame. With CountVolume = 24
            // and index 5, the visited indices are 5, 29, 53 and so on.
            for (int i = index; i < Count; i += CountVolume)
            {
                vectorTimeVector[idx] = new Vector3(VoxelsX[i], VoxelsY[i], VoxelsZ[i]);
                idx++;
            }
            return vectorTimeVector;
        }
        /// <summary>Gets the masked voxels.</summary>
        /// <exception cref="Exception">
        /// Thrown when the requested operation is invalid.
        /// </exception>
        /// <param name="voxels">The voxels.</param>
        /// <param name="mask">  The mask.</param>
        /// <returns>An array of vector 3.</returns>
        public static Vector3[] GetMaskedVoxels(Vector3[] voxels, byte[] mask)
        {
            // The mask and voxels are matched position by position, so their lengths must be
            // equal.
            if (mask.Length != voxels.Length)
                throw new Exception("Lengths has to be the same.");
            //Return Count voxel values not null in mask
            int count = mask.Count(val => val > 0);
            // Any nonzero mask byte selects a voxel. Selected voxels keep their original order in
            // the result.
            int cpt = 0;
            Vector3[] result = new Vector3[count];
            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i] > 0)
                {
                    result[cpt] = voxels[i].Clone();
                    cpt++;
                }
            }
            return result;
        }
        /// <summary>Sets a frame from the values of the given <see cref="Image4DVector3"/>.</summary>
        /// <exception cref="Exception">
        /// Thrown when Frame image voxel count is not the same as CountVolume.
        /// </exception>
        /// <param name="image">The image.</param>
        /// <param name="frame">The frame.</param>
        public void SetFrameData(Image4DVector3 image, int frame)
        {
            // The source must hold exactly one volume's worth of voxels. Any extra frames it has
            // would make the counts differ.
            if (image.Count == CountVolume)
            {
                // Out-of-range frames are rejected here, before any voxel is written.
                if(frame >= 0 && frame < SizeT)
                {
                    int firstFrameIndex = this.GetFirstIndexFrame(frame);
                    for (int i = 0; i < CountVolume; i++)
                    {
                        // The source is read through its flat indexer, so only its first volume is
                        // used.
                        VoxelsX[firstFrameIndex + i] = image[i][(int)Vector3.Components.X];
                        VoxelsY[firstFrameIndex + i] = image[i][(int)Vector3.Components.Y];
                        VoxelsZ[firstFrameIndex + i] = image[i][(int)Vector3.Components.Z];
                    }
                }
                else
                    throw new Exception("Can't set frame data for frame " + frame + ".");
            }
            else
                throw new Exception("Frame image voxel count is not the same as CountVolume");
        }

        /// <summary>
        /// The layout is all x values, then all y values, then all z values, 8 bytes per double, in
        /// machine byte order. For 10 voxels the result is 240 bytes, with y starting at byte 80
        /// and z at byte 160.
        /// </summary>
        public override byte[] GetByteArray()
        {
            byte[] bytes = new byte[VoxelsX.Length * 8 * 3];
            System.Buffer.BlockCopy(VoxelsX, 0, bytes, 0, VoxelsX.Length * 8);
            System.Buffer.BlockCopy(VoxelsY, 0, bytes, VoxelsX.Length * 8, VoxelsY.Length * 8);
            System.Buffer.BlockCopy(VoxelsZ, 0, bytes, (VoxelsX.Length + VoxelsY.Length) * 8, VoxelsZ.Length * 8);

            return bytes;
        }
        /// <summary>
        /// Each component is rounded to the given number of decimal places before packing, in the
        /// same x, y, z layout. Math.Round accepts 0 to 15 digits and throws outside that range.
        /// </summary>
        public override byte[] GetByteArray(int precision)
        {
            byte[] bytes = new byte[VoxelsX.Length * 8 * 3];
            System.Buffer.BlockCopy(VoxelsX.Select(d => Math.Round(d, precision)).ToArray(), 0, bytes, 0, VoxelsX.Length * 8);
            System.Buffer.BlockCopy(VoxelsY.Select(d => Math.Round(d, precision)).ToArray(), 0, bytes, VoxelsX.Length * 8, VoxelsY.Length * 8);
            System.Buffer.BlockCopy(VoxelsZ.Select(d => Math.Round(d, precision)).ToArray(), 0, bytes, (VoxelsX.Length + VoxelsY.Length) * 8, VoxelsZ.Length * 8);

            return bytes;
        }
    }
}
