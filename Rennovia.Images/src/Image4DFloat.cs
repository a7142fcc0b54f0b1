using Mice.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Rennovia.Images
{
    internal class Image4DFloat : Image4D
    {
        #region GettersSetters

        private float[] Voxels { get; set; }

        #endregion

        #region Operators

        public float this[long index]
        {
            get
            {
                return Voxels[index];
            }
            set
            {
                Voxels[index] = value;
            }
        }

        public float this[long x, long y]
        {
            get
            {
                // Uses only the x and y strides, so it addresses the first plane of the first
                // frame for y below SizeY.
                return Voxels[x + y * SizeX];
            }
            set
            {
                Voxels[x + y * SizeX] = value;
            }
        }

        public float this[long x, long y, long z]
        {
            get
            {
                // Flat index is x + y*SizeX + z*CountXY, with CountXY as the plane stride. Nothing
                // checks that x, y and z stay inside their own axes, so an out-of-range coordinate
                // lands on another voxel rather than throwing, unless the flat index leaves the
                // array.
                return Voxels[x + y * SizeX +z*CountXY];
            }
            set
            {
                Voxels[x + y * SizeX + z * CountXY] = value;
            }
        }

        public float this[long x, long y, long z, long t ]
        {
            get
            {
                // Frames are laid out one after another, CountVolume voxels each. With SizeX 4,
                // CountXY 12 and CountVolume 24, voxel (1, 2, 1, 1) sits at 1 + 8 + 12 + 24 = 45.
                return Voxels[x + y * SizeX + z * CountXY + t * CountVolume];
            }
            set
            {
                Voxels[x + y * SizeX + z * CountXY + t * CountVolume] = value;
            }
        }

        #endregion

        #region Statics

        public static Image4DFloat CreateEmpty(string name,
            long sizeX, long sizeY, long sizeZ, long sizeT,
            double voxelSizeX, double voxelSizeY, double voxelSizeZ,
            Vector3 position, 
            Matrix3 rotation, 
            ImageMetaData metaData = null, 
            TimeSpan[] timeOffset = null)
        {
            var result = new Image4DFloat();
            result.Setup(name, sizeX, sizeY, sizeZ, sizeT,
                voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // Voxels are allocated after Setup, which sets Count, and start as zero.
            result.Voxels = new float[result.Count];
            return result;
        }

        public static Image4DFloat CreateEmpty(string name,
            long sizeX, long sizeY)
        {
            // Shorthand overloads fill unit voxel size, zero position, identity orientation and a
            // single frame or slice where not given.
            return CreateEmpty(name, sizeX, sizeY, 1, 1, 1.0, 1.0, 1.0, Vector3.Zero, Matrix3.Identity, null, null);
        }

        public static Image4DFloat CreateEmpty(string name,
            long sizeX, long sizeY, long sizeZ)
        {
            return CreateEmpty(name, sizeX, sizeY, sizeZ, 1, 1.0, 1.0, 1.0, Vector3.Zero, Matrix3.Identity, null, null);
        }

        public static Image4DFloat CreateEmpty(string name,
            long sizeX, long sizeY, long sizeZ, long sizeT)
        {
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, 1.0, 1.0, 1.0, Vector3.Zero, Matrix3.Identity, null, null);
        }

        public static Image4DFloat CreateEmpty(string name,
            long sizeX, long sizeY, long sizeZ, long sizeT,
            double voxelSizeX, double voxelSizeY, double voxelSizeZ,
            Vector3 position, double[] rotationCosines,
            ImageMetaData metaData, 
            TimeSpan[] timeOffset)
        {
            return Image4DFloat.CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT,
                voxelSizeX, voxelSizeY, voxelSizeZ, position, Image4D.CosinesToMatrix(rotationCosines), metaData, timeOffset);
        }

        public static Image4DFloat CreateEmpty(Image4DFloat image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT,
                image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        public static Image4DFloat CreateEmpty(Image4DFloat image, TimeSpan[] timeOffset)
        {
            // The number of frames comes from timeOffset, so a null array throws here and an empty
            // one is rejected below.
            var frameCount = timeOffset.Length;
            if (frameCount<1) 
                throw new Exception("Cant create zero frames.");
            // Shape, spacing, position, orientation and metadata come from image. Only the frame
            // count and offsets are replaced.
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, frameCount,
                image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, timeOffset);
        }

        public static Image4DFloat CreateEmpty(Image4DFloat image, TimeSpan[] timeOffset, ImageMetaData metaData)
        {
            var frameCount = timeOffset.Length;
            if (frameCount < 1)
                throw new Exception("Cant create zero frames.");
            // Same as above, but the caller's metadata is used in place of the source's.
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, frameCount,
                image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, metaData, timeOffset);
        }

        public static Image4DFloat Create(string name,
            long sizeX, long sizeY, long sizeZ, long sizeT,
            double voxelSizeX, double voxelSizeY, double voxelSizeZ,
            Vector3 position, Matrix3 rotation, ImageMetaData metaData, TimeSpan[] timeOffset, float[] voxels)
        {
            var vox = CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // The input is copied, not kept, so later changes to voxels don't reach the image. A
            // longer array makes CopyTo throw. A shorter one leaves the remaining voxels at zero.
            voxels.CopyTo(vox.Voxels, 0);
            return vox;
        }

        /// <summary>
        /// Clone image to the new one including all voxels. 
        /// Name is same as before.
        /// </summary>
        /// <returns>New <see cref="Image4DFloat"/>.</returns>
        public Image4DFloat Clone()
        {
            return Clone(this.Name);
        }

        /// <summary>
        /// Clone image as Image4DFloat with just one frame and one z plane.
        /// Name is same as before.
        /// </summary>
        /// <returns>New 2D <see cref="Image4DFloat"/>.</returns>
        public Image4DFloat Clone2D()
        {
            return Clone2D(this.Name);
        }

        /// <summary>
        /// Clone image as Image4DFloat with just one frame. Number of z planes stays the same.
        /// Name is same as before.
        /// </summary>
        /// <returns>New 3D <see cref="Image4DFloat"/>.</returns>
        public Image4DFloat Clone3D()
        {
            return Clone3D(this.Name);
        }

        /// <summary>
        /// Clone image metadata to the new one but do not copy voxels. 
        /// Name is same as before.
        /// </summary>
        /// <returns></returns>
        public Image4DFloat CloneEmpty()
        {
            return CloneEmpty(Name);
        }

        /// <summary>
        /// Clone image as 2d image with metadata but not copy voxel values. 
        /// Name is same as before.
        /// </summary>
        /// <returns>New 2D <see cref="Image4DFloat"/> structure with voxels set to zero.</returns>
        public Image4DFloat CloneEmpty2D()
        {
            return CloneEmpty2D(Name);
        }

        /// <summary>
        /// Clone image as 3d image with metadata but not copy voxel values. 
        /// Name is same as before.
        /// </summary>
        /// <returns>New 3D <see cref="Image4DFloat"/> structure with voxels set to zero.</returns>
        public Image4DFloat CloneEmpty3D()
        {
            return CloneEmpty3D(Name);
        }

        /// <summary>
        /// Create image list. Every image in a list is a frame.
        /// </summary>
        /// <returns></returns>
        public List<Image4DFloat> ToFrameList()
        {
            List<Image4DFloat> result = new List<Image4DFloat>();
            for (long i = 0; i < SizeT; i++)
            {
                var voxels = new float[CountVolume];
                // Frame i starts at GetFirstIndexFrame(i) and spans CountVolume voxels.
                Array.Copy(Voxels, GetFirstIndexFrame(i), voxels, 0, CountVolume);
                // Each frame image gets its own copy of that frame's metadata, and its time offset
                // is reset to zero.
                result.Add(Create(Name, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, new ImageMetaData(Metadata[(int)i]), new TimeSpan[] { TimeSpan.Zero }, voxels));
            }
            return result;
        }

        /// <summary>
        /// Clone image to the new one including all voxels. Give a new name.
        /// </summary>
        /// <returns>New <see cref="Image4DFloat"/>.</returns>
        public Image4DFloat Clone(string newName)
        {
            var result = Create(newName, SizeX, SizeY, SizeZ, SizeT,
                VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, Voxels);
            return result;
        }

        /// <summary>
        /// Clone image as Image4DFloat with just one frame and one z plane. Give new name.
        /// </summary>
        /// <returns>New 2D <see cref="Image4DFloat"/>.</returns>
        public Image4DFloat Clone2D(string newName)
        {
            var voxels = new float[CountXY];
            // Only the first plane of the first frame is copied.
            Array.Copy(Voxels, 0, voxels, 0, CountXY);
            var result = Create(newName, SizeX, SizeY, 1, 1,
                VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(),
                new TimeSpan[] { TimeSpan.Zero }, voxels);
            return result;
        }

        /// <summary>
        /// Clone image as Image4DFloat with just one frame. Number of z planes stays the same. Give new name.
        /// </summary>
        /// <returns>New 3D <see cref="Image4DFloat"/>.</returns>
        public Image4DFloat Clone3D(string newName)
        {
            var voxels = new float[CountVolume];
            // Only frame 0 is copied. The z planes are kept.
            Array.Copy(Voxels, 0, voxels, 0, CountVolume);
            var result = Create(newName, SizeX, SizeY, SizeZ, 1,
                VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(),
                new TimeSpan[] { TimeSpan.Zero }, voxels);
            return result;
        }

        /// <summary>
        /// Clone image as Image4DFloat with one frame - frame data is located on first frame in the new one. Give new name.
        /// </summary>
        /// <returns>New 3D <see cref="Image4DFloat"/>.</returns>
        public Image4DFloat Clone3D(string newName, long frame)
        {
            var voxels = new float[CountVolume];
            // The chosen frame is copied into frame 0 of the result. frame must be in 0..SizeT-1.
            Array.Copy(Voxels, GetFirstIndexFrame(frame), voxels, 0, CountVolume);
            var result = Create(newName, SizeX, SizeY, SizeZ, 1,
                VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(),
                new TimeSpan[] { TimeSpan.Zero }, voxels);
            return result;
        }

        /// <summary>
        /// Clone image as Image4DFloat with one frame - frame data is located on first frame in the new one. Give the same name.
        /// </summary>
        /// <returns>New 3D <see cref="Image4DFloat"/>.</returns>
        public Image4DFloat Clone3D(long frame)
        {
            return Clone3D(Name, frame);
        }

        /// <summary>
        /// Clone image metadata to the new one but do not copy voxels. 
        /// Give new name.
        /// </summary>
        /// <returns></returns>
        public Image4DFloat CloneEmpty(string newName)
        {
            // Metadata and TimeOffset are passed as they are, not cloned, so the new image gets
            // the same references.
            return Image4DFloat.CreateEmpty(newName, SizeX, SizeY, SizeZ, SizeT,
                VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset);
        }

        /// <summary>
        /// Clone image as 2d image with metadata but not copy voxel values. 
        /// Give new name.
        /// </summary>
        public Image4DFloat CloneEmpty2D(string newName)
        {
            // Reduced to one plane and one frame, so metadata is cut to a single entry and the
            // time offset is zero.
            return Image4DFloat.CreateEmpty(newName, SizeX, SizeY, 1, 1,
                VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(),
                new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image as 3d image with metadata but not copy voxel values. 
        /// Give new name.
        /// </summary>
        public Image4DFloat CloneEmpty3D(string newName)
        {
            return Image4DFloat.CreateEmpty(newName, SizeX, SizeY, SizeZ, 1,
                VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(),
                new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image metadata to the new one but do not copy voxels. Give new name.
        /// </summary>
        /// <returns></returns>
        public static Image4DFloat CloneEmpty(Image4D image, string newName)
        {
            return Image4DFloat.CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, image.SizeT,
                                            image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// Clone image as 2d image with metadata but not copy voxel values. Give new name.
        /// </summary>
        public static Image4DFloat CloneEmpty2D(Image4D image, string newName)
        {
            return Image4DFloat.CreateEmpty(newName, image.SizeX, image.SizeY, 1, 1,
                                            image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(),
                                            new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image as 3d image with metadata but not copy voxel values. Give new name.
        /// </summary>
        public static Image4DFloat CloneEmpty3D(Image4D image, string newName)
        {
            return Image4DFloat.CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, 1,
                                            image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(),
                                            new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image metadata to the new one but do not copy voxels.
        /// </summary>
        /// <returns></returns>
        public static Image4DFloat CloneEmpty(Image4D image)
        {
            return Image4DFloat.CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT,
                                            image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// Clone image as 2d image with metadata but not copy voxel values.
        /// </summary>
        public static Image4DFloat CloneEmpty2D(Image4D image)
        {
            return Image4DFloat.CreateEmpty(image.Name, image.SizeX, image.SizeY, 1, 1,
                                            image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(),
                                            new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Clone image as 3d image with metadata but not copy voxel values.
        /// </summary>
        public static Image4DFloat CloneEmpty3D(Image4D image)
        {
            return Image4DFloat.CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, 1,
                                            image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(),
                                            new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Get voxel time vector from image specifed by voxel position
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public double[] GetVoxelTimeVector(long x, long y, long z)
        {

            // The position is turned into a first-frame flat index, so the time vector starts at
            // frame 0.
            var index = GetVoxelIndex(x, y, z);

            return GetVoxelTimeVector(index);

        }

        /// <summary>
        /// Get voxel time vector from image specifed by (x,y,z) voxel position of the first frame (time index equals 0)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double[] GetVoxelTimeVector(long index)
        {
            var result = new double[SizeT];
            long k = 0;
            // index is a position inside the first frame. Stepping by CountVolume visits the same
            // voxel in every frame, giving SizeT values.
            for (long i = index; i < Count; i += CountVolume)
            {
                result[k] = Voxels[i];
                k++;
            }
            return result;
        }

        public float Min()
        {

            // LINQ Min, Max and Average throw on an empty array, and they run over all frames.
            return Voxels.Min();

        }

        public float Max()
        {
            return Voxels.Max();
        }

        public float Mean()
        {
            return Voxels.Average();
        }

        public float Sum()
        {
            return Voxels.Sum();
        }

        public float SD()
        {
            // SD is the square root of the n - 1 sample variance.
            return (float)Math.Sqrt(Variance());
        }

        public float Median()
        {
            return Median(Voxels);
        }

        public float Variance()
        {
            return Variance(Voxels);
        }

        /// <summary>
        /// mean and sd must be supplied by the caller and describe all voxels of all frames.
        /// </summary>
        public float Skewness(double mean, double sd)
        {
            return Skewness(Voxels, mean, sd);
        }

        public static float Min(float[] voxels)
        {

            return voxels.Min();

        }

        public static float Max(float[] voxels)
        {
            return voxels.Max();
        }

        /// <summary>
        /// Calculates the mean of voxel intensity values.
        /// </summary>
        /// <returns></returns>
        public static float Mean(float[] voxels)
        {
            return voxels.Average();
        }

        /// <summary>
        /// Calculates the sum of voxel intensity values.
        /// </summary>
        /// <returns></returns>
        public static float Sum(float[] voxels)
        {
            return voxels.Sum();
        }

        /// <summary>
        /// Calculates the standard deviation of voxel intensity values.
        /// </summary>
        /// <returns></returns>
        public static float SD(float[] voxels)
        {
            return (float)Math.Sqrt(Variance(voxels));
        }

        /// <summary>
        /// Calculates the standard deviation of voxel intensity values given voxel mean as parameter.
        /// </summary>
        /// <param name="mean">Mean voxel intensity.</param>
        /// <returns></returns>
        public static float SD(float[] voxels, float mean)
        {
            return (float)Math.Sqrt(Variance(voxels, mean));
        }

        /// <summary>
        /// Calculates the kurtosis of voxels of regions with values given as parameters.
        /// </summary>
        /// <param name="mean">Mean voxel intensity.</param>
        /// <param name="sd">Standard deviation of voxel intensity.</param>
        /// <returns></returns>
        public static float Kurtosis(float[] voxels, double mean, double sd)
        {
            // \left( \sum(x_{1} - \overline{x})^{4} / \mathbf{n} \right )/ \mathbf{s}^{4}$
            return (float)(SumN4Difference(voxels, mean) / voxels.Length / (sd * sd * sd * sd));
        }

        /// <summary>
        /// Kutosis^* Vokslu
        /// </summary>
        /// <param name="kurtosis"></param>
        /// <returns></returns>
        public static float KurtosisUnbiased(float[] voxels, double kurtosis)
        {
            // \left( \left( \mathbf{n} - 1 \right) / \left( \left( \mathbf{n} - 2 \right)* \left( \mathbf{n} - 3 \right) \right) \right)* \left( (\mathbf{n} + 1)* K - 3* \left( \mathbf{n} - 1 \right) \right) + 3 $
            double n = voxels.Length;
            // Bias correction for kurtosis from sample size n. The divisor (n - 2)(n - 3) is zero
            // for 2 or 3 voxels, so the result is infinite or NaN there.
            return (float)(((n - 1) / ((n - 2) * (n - 3))) * ((n + 1) * kurtosis - 3 * (n - 1)) + 3);
        }

        /// <summary>
        /// Calculates the skeweness of voxels of regions with values given as parameters.
        /// </summary>
        /// <param name="mean">Mean voxel intensity.</param>
        /// <param name="sd">Standard deviation of voxel intensity.</param>
        /// <returns></returns>
        public static float Skewness(float[] voxels, double mean, double sd)
        {
            // Population skewness: the third central moment is divided by n, not n - 1, then by sd
            // cubed. The mean and sd are taken from the caller, so they must describe this same
            // array.
            return (float)(SumOfCubeOfDifference(voxels, mean) / voxels.Length / (sd * sd * sd));
        }

        public static float AdjustedSkewness(float[] voxels, double skewness)
        {
            double n = voxels.Length;
            // \sqrt{\mathbf{n}(\mathbf{n}-1)} / (\mathbf{n}-2)* s_{1}$
            return (float)(Math.Sqrt(n * (n - 1)) / (n - 2) * skewness);
        }

        /// <summary>
        /// Calculates the median of voxel intensity values.
        /// </summary>
        /// <returns></returns>
        public static float Median(float[] voxels)
        {
            // The median is the 50th centile of a sorted copy, so the caller's array keeps its
            // order. An empty array throws from LINQ.
            return (float)GetCentile(voxels.OrderBy(val => val).ToArray(), 50);
        }

        /// <summary>
        /// Calculates the median and the p values given the voxel intencity values.
        /// </summary>
        /// <param name="percentiles">Percentiles to calculate.</param>
        public static void Median(float[] voxels, List<long> percentiles, out double median, List<double> p)
        {
            // Sorting happens once here so every requested percentile reuses the same ordered
            // copy. Results are appended to p in the same order as percentiles.
            var orderVoxels = voxels.OrderBy(val => val).ToArray();

            median = GetCentile(orderVoxels, 50);
            foreach (var item in percentiles)
            {
                p.Add(GetCentile(orderVoxels, item));
            }
        }

        /// <summary>
        /// Linear interpolation from http://en.wikipedia.org/wiki/Percentile, used by python
        /// </summary>
        /// <param name="orderedVoxels"></param>
        /// <param name="centile"></param>
        /// <returns></returns>
        private static double GetCentile(float[] orderedVoxels, long centile)
        {
            // Centile 0 or below gives the smallest value and 100 or above the largest, so these
            // never index past the ends. An empty array still throws here.
            if (centile <= 0)
                return orderedVoxels[0];

            if (centile >= 100)
                return orderedVoxels[orderedVoxels.Length - 1];

            // Number of voxels
            var N = (double)(centile / 100D) * orderedVoxels.Length;

            // If n is not an integer  round up (all equivalent with ceil)
            if (N % 1 != 0)
            {
                // When N has a fraction, the value at index floor(N) is taken, which is the
                // ceil(N)-th value counted from one. With 10 voxels and centile 25, N is 2.5 and
                // index 2 is returned.
                return orderedVoxels[(long)Math.Floor(N)];
            }
            else
            {
                // (n-1+n)/2
                return (orderedVoxels[(long)(N - 1)] + orderedVoxels[(long)N]) / 2;
            }
        }

        /// <summary>
        /// Calculates the variance of voxel intensity values.
        /// </summary>
        /// <returns></returns>
        public static float Variance(float[] voxels)
        {
            // Sample variance divides by n - 1. For one voxel this is 0/0 in float arithmetic and
            // gives NaN. An empty array throws while computing the mean.
            return SumOfSquaresOfDifferences(voxels) / (voxels.Length - 1);
        }

        /// <summary>
        /// Calculates the variance of voxel intensity values given voxel mean as parameter.
        /// </summary>
        /// <param name="mean">Mean voxel intensity.</param>
        /// <returns></returns>
        public static float Variance(float[] voxels, float mean)
        {
            // Same n - 1 divisor as above, but with the caller's mean instead of recomputing it.
            return SumOfSquaresOfDifferences(voxels, mean) / (voxels.Length - 1);
        }

        /// <summary>
        ///  $\sum(x_{1} - \overline{x})^{2}$
        /// </summary>
        public static float SumOfSquaresOfDifferences(float[] voxels)
        {
            float mean = Mean(voxels);

            // The differences are squared and summed in float, so large images accumulate in
            // single precision.
            return voxels.Select(val => (val - mean) * (val - mean)).Sum();
        }

        /// <summary>
        ///  $\sum(x_{1} - \overline{x})^{2}$
        /// </summary>
        public static float SumOfSquaresOfDifferences(float[] voxels, float mean)
        {
            return voxels.Select(val => (val - mean) * (val - mean)).Sum();
        }

        /// <summary>
        /// $\sum(x_{1} - \overline{x})^{3}$
        /// </summary>
        public static float SumOfCubeOfDifferences(float[] voxels)
        {
            float mean = Mean(voxels);
            return SumOfCubeOfDifference(voxels, mean);
        }

        /// <summary>
        /// $\sum(x_{1} - \overline{x})^{4}$
        /// </summary>
        public static float SumN4Difference(float[] voxels)
        {
            float mean = Mean(voxels);
            return SumN4Difference(voxels, mean);
        }

        /// <summary>
        /// $\sum(x_{1} - \overline{x})^{4}$
        /// </summary>
        public static float SumN4Difference(float[] voxels, double mean)
        {
            // The arithmetic runs in double because mean is a double. It is narrowed to float only
            // at the end.
            return (float)voxels.Select(val => (val - mean) * (val - mean) * (val - mean) * (val - mean)).Sum();
        }


        /// <summary>
        /// $\sum(x_{1} - \overline{x})^{3}$
        /// </summary>
        /// <param name="mean"></param>
        /// <returns></returns>
        public static float SumOfCubeOfDifference(float[] voxels, double mean)
        {
            return (float)voxels.Select(val => (val - mean) * (val - mean) * (val - mean)).Sum();
        }
        #endregion

        #region Methods

        public Dictionary<long, List<long[]>> GetRegionIndexDictionary()
        {
            var result = new Dictionary<long, List<long[]>>();
            for (long i = 0; i < CountVolume; i++)
            {
                // Only the first frame is scanned, and only positive values count as labels. Each
                // label is truncated to long, so 2.7 and 2.2 both fall under key 2.
                if (Voxels[i] > 0)
                {
                    if (!result.ContainsKey((long)Voxels[i])) result.Add((long)Voxels[i], new List<long[]>());
                    // Each entry holds the coordinates from GetVoxelIndex for that flat index,
                    // grouped by label in scan order.
                    result[(long)Voxels[i]].Add(GetVoxelIndex(i));
                }
            }
            return result;
        }

        public float[] GetVoxels(List<long[]> voxelsIndicies)
        {
            var result = new float[voxelsIndicies.Count];
            for (long i = 0; i < voxelsIndicies.Count; i++)
            {
                // Each index array must hold at least four entries, read as x, y, z, t.
                result[i] = this[voxelsIndicies[(int)i][0], voxelsIndicies[(int)i][1], voxelsIndicies[(int)i][2], voxelsIndicies[(int)i][3]];
            }
            return result;
        }

        public float[] GetVoxels(List<long[]> voxelsIndicies, long frame)
        {
            var result = new float[voxelsIndicies.Count];
            for (long i = 0; i < voxelsIndicies.Count; i++)
            {
                // Only the first three entries of each index array are used. The frame argument
                // replaces the fourth.
                result[i] = this[voxelsIndicies[(int)i][0], voxelsIndicies[(int)i][1], voxelsIndicies[(int)i][2], frame];
            }
            return result;
        }

        /// <summary>
        /// Get voxels that are not zero in the mask.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static float[] GetMaskedVoxels(Image4DFloat image, Image4DBool mask)
        {
            // Image and mask must match in all four sizes, because one flat index is used for
            // both.
            if (!Image4D.IsSizeCompatible4D(image, mask))
                throw new Exception("Lengths has to be the same.");

            // The output length is the number of set mask voxels, so res is filled exactly in
            // flat-index order.
            long length = mask.Sum();

            long ii = 0;
            var res = new float[length];
            for (long i = 0; i < mask.Count; i++)
            {
                if (mask[i])
                {
                    res[ii] = image[i];
                    ii++;
                }
            }
            return res;
        }

        public float[] GetArray()
        {
            // Returns the backing array itself, not a copy. Writes through it change this image.
            return this.Voxels;
        }

        public float[] GetArray(long frame)
        {
            var voxels = new float[CountVolume];
            // Copies one whole frame. frame must be in 0..SizeT-1, or Array.Copy throws.
            Array.Copy(Voxels, GetFirstIndexFrame(frame), voxels, 0, CountVolume);
            return voxels;
        }

        /// <summary>
        /// Get voxel values within index range as an array of bytes.
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public byte[] GetVoxelsAsBytes(long startIndex, long endIndex, double longercept, double slope)
        {
            // Two bytes per voxel, and both index bounds are inclusive. startIndex 10 and endIndex
            // 19 give 20 bytes.
            var bytes = new byte[(endIndex - startIndex + 1) * 2];

            long counter = 0;
            for (var index = startIndex; index < endIndex + 1; index++)
            {
                // The voxel is scaled as (value - longercept) / slope, truncated toward zero to
                // long, and only its first two bytes from BitConverter are kept. Those are the low
                // bytes on little-endian platforms.
                var arr = BitConverter.GetBytes((long)((Voxels[index] - longercept) / slope));
                bytes[counter] = arr[0];
                bytes[counter + 1] = arr[1];
                counter += 2;
            }

            return bytes;

        }

        public byte[] GetVoxelsAsBytes(long startIndex, long endIndex)
        {
            var bytes = new byte[(endIndex - startIndex + 1) * 2];

            long counter = 0;
            for (var index = startIndex; index < endIndex + 1; index++)
            {
                // Same two-byte packing as above, with no rescaling: the value is truncated to
                // long as it stands.
                var arr = BitConverter.GetBytes((long)Voxels[index]);
                bytes[counter] = arr[0];
                bytes[counter + 1] = arr[1];
                counter += 2;
            }

            return bytes;

        }

        public byte[] GetVoxelsAsIntegerBytes(long startIndex, long endIndex, double longercept, double slope)
        {
            var bytes = new byte[(endIndex - startIndex + 1) * 2];

            long counter = 0;
            long value = 0;
            for (var index = startIndex; index < endIndex + 1; index++)
            {
                // The value is rounded before longercept is subtracted and the difference divided
                // by slope. Results are clamped to 0 to 65535 so they fit the ushort.
                value = (long)((Math.Round(Voxels[index]) - longercept) / slope);
                value = value > 65535 ? 65535 : value;
                value = value < 0 ? 0 : value;
                var arr = BitConverter.GetBytes((ushort)value);
                bytes[counter] = arr[0];
                bytes[counter + 1] = arr[1];
                counter += 2;
            }

            return bytes;

        }

        public float[,] GetSlice(long slice, long time, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    var valsXY = new float[SizeX, SizeY];
                    for (long x = 0; x < SizeX; x++)
                    {
                        for (long y = 0; y < SizeY; y++)
                        {
                            // Result is indexed [x, y]. slice picks z and time picks the frame.
                            valsXY[x, y] = this[x, y, slice, time];
                        }
                    }
                    return valsXY;

                case ImagePlane.XZ:
                    var valsXZ = new float[SizeX, SizeZ];
                    for (long x = 0; x < SizeX; x++)
                    {
                        for (long z = 0; z < SizeZ; z++)
                        {
                            // Here slice picks y, and the result is indexed [x, z].
                            valsXZ[x, z] = this[x, slice, z, time];
                        }
                    }
                    return valsXZ;

                case ImagePlane.YZ:
                    var valsYZ = new float[SizeY, SizeZ];
                    for (long y = 0; y < SizeY; y++)
                    {
                        for (long z = 0; z < SizeZ; z++)
                        {
                            // Here slice picks x, and the result is indexed [y, z].
                            valsYZ[y, z] = this[slice, y, z, time];
                        }
                    }
                    return valsYZ;
            }
            throw new Exception("Unknown image plane.");
        }
        

        /// <summary>
        /// Uses the three-index indexer, so for slice below the relevant size it reads frame 0.
        /// </summary>
        public float[,] GetSlice(long slice, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    var valsXY = new float[SizeX, SizeY];
                    for (long x = 0; x < SizeX; x++)
                    {
                        for (long y = 0; y < SizeY; y++)
                        {
                            valsXY[x, y] = this[x, y, slice];
                        }
                    }
                    return valsXY;

                case ImagePlane.XZ:
                    var valsXZ = new float[SizeX, SizeZ];
                    for (long x = 0; x < SizeX; x++)
                    {
                        for (long z = 0; z < SizeZ; z++)
                        {
                            valsXZ[x, z] = this[x, slice, z];
                        }
                    }
                    return valsXZ;

                case ImagePlane.YZ:
                    var valsYZ = new float[SizeY, SizeZ];
                    for (long y = 0; y < SizeY; y++)
                    {
                        for (long z = 0; z < SizeZ; z++)
                        {
                            valsYZ[y, z] = this[slice, y, z];
                        }
                    }
                    return valsYZ;
            }

            throw new Exception("Unknown image plane.");
        }

        /// <summary>
        /// Set 2d slice data of a 3D or 4D image.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="slice"></param>
        /// <param name="plane"></param>
        public void SetSlice(float[,] values, long slice, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:
                    for (long x = 0; x < SizeX; x++)
                    {
                        for (long y = 0; y < SizeY; y++)
                        {
                            // values must be at least SizeX by SizeY, and it is written into frame
                            // 0 for slice below SizeZ.
                            this[x, y, slice] = values[x, y];
                        }
                    }
                    break;
                case ImagePlane.XZ:
                    for (long x = 0; x < SizeX; x++)
                    {
                        for (long z = 0; z < SizeZ; z++)
                        {
                            this[x, slice, z] = values[x, z];
                        }
                    }
                    break;
                case ImagePlane.YZ:
                    for (long y = 0; y < SizeY; y++)
                    {
                        for (long z = 0; z < SizeZ; z++)
                        {
                            this[slice, y, z] = values[y, z];
                        }
                    }
                    break;
                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Sets voxels of frame in 4D image. 
        /// </summary>
        /// <param name="image">3D</param>
        /// <param name="frame">Frame.</param>
        public void SetFrameData(Image4DFloat image, long frame)
        {
            // The source is copied by flat index, so its total voxel count must equal one frame of
            // this image. Its own shape is not compared.
            if (image.Count == CountVolume)
            {
                // Frame must lie in 0..SizeT-1. Any other value throws before anything is written.
                if (frame >= 0 && frame < SizeT)
                {
                    var firstIndexFrame = GetFirstIndexFrame(frame);
                    for (long i = 0; i < CountVolume; i++)
                    {
                        Voxels[firstIndexFrame + i] = image[i];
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

        public override byte[] GetByteArray()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
