/*
 * Holds a scalar image of up to four dimensions (x, y, z, time) as one flat float array with x
 * varying fastest, then y, z and t. Every factory and clone ends in the full CreateEmpty, which
 * lets the Image4D base Setup fix sizes, geometry, metadata and time offsets before the array is
 * sized to Count. Clones, frame extraction, slices and masked reads copy ranges out of that array
 * using the CountXY and CountVolume strides. Static statistics skip NaN voxels and work on any
 * float sequence, and the instance versions apply them to the whole array. The descriptor class
 * tags the image type for node inputs and outputs.
 */
using Mice.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Mice.Types
{
    /// <summary>
    /// Describes how an Image4DFloat port appears on a node: a light green colour and the label
    /// "Image", bound to the Image4DFloat type.
    /// </summary>
    internal class Image4DFloatIODescriptior : Nodes.NodeIOColorDescriptor
    {
        /// <summary>
        /// Sets all three descriptor values in the constructor, so every instance describes the
        /// same port style.
        /// </summary>
        public Image4DFloatIODescriptior()
        {
            IOColor = Color.LightGreen;
            IOType = typeof(Image4DFloat);
            Name = "Image";
        }
    }

    /// <summary>
    /// Float voxel image built on Image4D, whose SizeX, CountXY, CountVolume, Count, geometry and
    /// metadata members supply the layout used by every indexer and copy below.
    /// </summary>
    internal class Image4DFloat : Image4D
    {
        /// <summary>
        /// Backing store for every voxel, allocated by CreateEmpty to Count elements. GetArray
        /// returns this same array, so writes through it change the image.
        /// </summary>
        private float[] Voxels { get; set; }

        /// <summary>
        /// Raw flat access. The index goes straight to the array, so any value from 0 to Count - 1
        /// reaches any frame.
        /// </summary>
        public float this[int index]
        {
            get { return Voxels[index]; }
            set { Voxels[index] = value; }
        }

        /// <summary>
        /// Two-index access with no z or t term, so it reads and writes only the first slice of the
        /// first frame.
        /// </summary>
        public float this[int x, int y]
        {
            get { return Voxels[x + y * this.SizeX]; }
            set { Voxels[x + y * this.SizeX] = value; }
        }

        /// <summary>
        /// Three-index access with no t term, so it always addresses frame 0. GetSlice and SetSlice
        /// without a time argument go through here.
        /// </summary>
        public float this[int x, int y, int z]
        {
            get { return Voxels[x + y * this.SizeX + z * this.CountXY]; }
            set { Voxels[x + y * this.SizeX + z* this.CountXY] = value; }
        }

        /// <summary>
        /// Full address x + y*SizeX + z*CountXY + t*CountVolume. For example, with SizeX 4, CountXY
        /// 12 and CountVolume 60, voxel (1, 2, 3, 1) is at 1 + 8 + 36 + 60 = 105.
        /// </summary>
        public float this[int x, int y, int z, int t]
        {
            get { return Voxels[x + y * this.SizeX + z * this.CountXY + t* this.CountVolume]; }
            set { Voxels[x + y * this.SizeX + z * this.CountXY + t* this.CountVolume] = value; }
        }


        /// <summary>
        /// Every other factory and clone in the class ends up here. Optional metaData and
        /// timeOffset default to null and are passed to Setup as given.
        /// </summary>
        public static Image4DFloat CreateEmpty(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, MetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            var image = new Image4DFloat();
            image.Setup(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            // Allocation must follow Setup, because Count is read from the state that Setup has
            // just filled in. Every voxel starts at 0.
            image.Voxels = new float[image.Count];
            return image;
        }

        /// <summary>
        /// Shortcut for a single slice and frame with unit voxel sizes, zero position and identity
        /// orientation.
        /// </summary>
        public static Image4DFloat CreateEmpty(string name, int sizeX, int sizeY)
        {
            return CreateEmpty(name, sizeX, sizeY, 1, 1, 1, 1, 1, Vector3.Zero, Matrix3.Identity);
        }

        /// <summary>
        /// Same defaults as the 2D shortcut, with the caller's slice count.
        /// </summary>
        public static Image4DFloat CreateEmpty(string name, int sizeX, int sizeY, int sizeZ)
        {
            return CreateEmpty(name, sizeX, sizeY, sizeZ, 1, 1, 1, 1, Vector3.Zero, Matrix3.Identity);
        }

        /// <summary>
        /// Same defaults, with the caller's slice and frame counts.
        /// </summary>
        public static Image4DFloat CreateEmpty(string name, int sizeX, int sizeY, int sizeZ, int sizeT)
        {
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, 1, 1, 1, Vector3.Zero, Matrix3.Identity);
        }

        /// <summary>
        /// Turns the direction-cosine array into a Matrix3 with Image4D.CosinesToMatrix, then
        /// builds the image like the matrix overload.
        /// </summary>
        public static Image4DFloat CreateEmpty(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, double[] rotationCosines, MetaData metaData, TimeSpan[] timeOffset)
        {
            return CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, Image4D.CosinesToMatrix(rotationCosines), metaData, timeOffset);
        }

        /// <summary>
        /// Copies the source's name, sizes, geometry, metadata and time offsets into a new
        /// zero-filled image.
        /// </summary>
        public static Image4DFloat CreateEmpty(Image4DFloat image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        /// <summary>
        /// The frame count comes from timeOffset.Length, not from the source's SizeT. An empty
        /// array throws, and a null array fails on Length.
        /// </summary>
        public static Image4DFloat CreateEmpty(Image4DFloat image, TimeSpan[] timeOffset)
        {
            var frames = timeOffset.Length;

            // Guards against a zero-frame image, which would leave Voxels with no frame data.
            if (frames < 1)
                throw new Exception("Cant create zero frames.");

            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, frames, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, timeOffset);
        }

        /// <summary>
        /// Same as the previous overload, but the caller's metaData replaces the source's metadata.
        /// </summary>
        public static Image4DFloat CreateEmpty(Image4DFloat image, TimeSpan[] timeOffset, MetaData metaData)
        {
            var frames = timeOffset.Length;

            if (frames < 1)
                throw new Exception("Cant create zero frames.");

            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, frames, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, metaData, timeOffset);
        }

        /// <summary>
        /// Builds a zero-filled image and copies the caller's array into it from index 0. A shorter
        /// array leaves the tail at 0, and a longer one makes Array.CopyTo throw.
        /// </summary>
        public static Image4DFloat Create(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY, double voxelSizeZ, Vector3 position, Matrix3 rotation, MetaData metaData, TimeSpan[] timeOffset, float[] voxels)
        {
            var image = CreateEmpty(name, sizeX, sizeY, sizeZ, sizeT, voxelSizeX, voxelSizeY, voxelSizeZ, position, rotation, metaData, timeOffset);
            voxels.CopyTo(image.Voxels, 0);
            return image;
        }

        /// <summary>
        /// The parameterless clones below keep the current Name and forward to the named overloads.
        /// </summary>
        public Image4DFloat Clone()
        {
            return Clone(this.Name);
        }

        public Image4DFloat Clone2D()
        {
            return Clone2D(this.Name);
        }

        public Image4DFloat Clone3D()
        {
            return Clone3D(this.Name);
        }

        public Image4DFloat CloneEmpty()
        {
            return CloneEmpty(this.Name);
        }

        public Image4DFloat CloneEmpty2D()
        {
            return CloneEmpty2D(this.Name);
        }

        public Image4DFloat CloneEmpty3D()
        {
            return CloneEmpty3D(this.Name);
        }

        /// <summary>
        /// Splits the image into SizeT single-frame images. Each copies one CountVolume block,
        /// wraps that frame's Metadata[i] in a new MetaData, and resets its time offset to zero.
        /// </summary>
        public List<Image4DFloat> ToFrameList()
        {
            var frames = new List<Image4DFloat>();

            for (int i = 0; i < this.SizeT; i++)
            {
                var v = new float[CountVolume];
                Array.Copy(Voxels, this.GetFirstIndexFrame(i), v, 0, CountVolume);
                // Each frame gets a fresh voxel array v, so later edits to a frame do not reach
                // this image's array.
                var frame = Image4DFloat.Create(Name, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, new MetaData(Metadata[i]), new TimeSpan[] { TimeSpan.Zero }, v);
                frames.Add(frame);
            }

            return frames;
        }

        /// <summary>
        /// Full copy: Create copies Voxels into a new array and keeps every size, geometry,
        /// metadata and time value.
        /// </summary>
        public Image4DFloat Clone(string newName)
        {
            return Create(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset, Voxels);
        }

        /// <summary>
        /// Copies only the first CountXY voxels, which is slice z = 0 of frame 0, into a one-slice,
        /// one-frame image with single-frame metadata and a zero time offset.
        /// </summary>
        public Image4DFloat Clone2D(string newName)
        {
            var v = new float[CountXY];
            Array.Copy(Voxels, 0, v, 0, CountXY);
            return Create(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, v);
        }

        /// <summary>
        /// Copies the first CountVolume voxels, which is frame 0, into a one-frame image.
        /// </summary>
        public Image4DFloat Clone3D(string newName)
        {
            var v = new float[CountVolume];
            Array.Copy(Voxels, 0, v, 0, CountVolume);
            return Create(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, v);
        }

        /// <summary>
        /// Like Clone3D(newName), but the copy starts at the index GetFirstIndexFrame returns for
        /// the given frame.
        /// </summary>
        public Image4DFloat Clone3D(string newName, int frame)
        {
            var v = new float[CountVolume];
            Array.Copy(Voxels, this.GetFirstIndexFrame(frame), v, 0, CountVolume);
            return Create(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero }, v);
        }

        public Image4DFloat Clone3D(int frame)
        {
            return Clone3D(Name, frame);
        }

        /// <summary>
        /// Same shape, geometry, metadata and time offsets as this image, with all voxels at 0.
        /// </summary>
        public Image4DFloat CloneEmpty(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, SizeT, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata, TimeOffset);
        }

        /// <summary>
        /// One slice and one frame, using CloneSingle metadata and a zero time offset.
        /// </summary>
        public Image4DFloat CloneEmpty2D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, 1, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public Image4DFloat CloneEmpty3D(string newName)
        {
            return CreateEmpty(newName, SizeX, SizeY, SizeZ, 1, VoxelSizeX, VoxelSizeY, VoxelSizeZ, Position, Orientation, Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        /// <summary>
        /// Static versions accept any Image4D, bool masks included, but always return a zero-filled
        /// Image4DFloat with the source's geometry.
        /// </summary>
        public static Image4DFloat CloneEmpty(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        public static Image4DFloat CloneEmpty2D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public static Image4DFloat CloneEmpty3D(Image4D image, string newName)
        {
            return CreateEmpty(newName, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public static Image4DFloat CloneEmpty(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, image.SizeT, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata, image.TimeOffset);
        }

        public static Image4DFloat CloneEmpty2D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, 1, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public static Image4DFloat CloneEmpty3D(Image4D image)
        {
            return CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, 1, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, image.Metadata.CloneSingle(), new TimeSpan[] { TimeSpan.Zero });
        }

        public double[] GetVoxelTimeVector(int x, int y, int z)
        {
            // Converts (x, y, z) to a flat index with GetVoxelIndex, then collects that voxel
            // across frames.
            return GetVoxelTimeVector(GetVoxelIndex(x, y, z));
        }

        public double[] GetVoxelTimeVector(int index)
        {
            // Steps through the array one frame at a time, adding CountVolume each time. For
            // example, with CountVolume 1000, Count 3000 and index 5 it reads 5, 1005 and 2005. An
            // index past the first volume fills fewer entries and leaves the rest at 0.
            var vector = new double[this.SizeT];
            int j = 0;

            for (int i = index; i < this.Count; i += CountVolume)
            {
                vector[j] = Voxels[i];
                j++;
            }

            return vector;
        }

        // Basic statistics ----------------------------------------------------------
        public float Min()
        {
            // NaN voxels are dropped first. If every voxel is NaN, Enumerable.Min throws on the
            // empty sequence, and Max and Average do the same below.
            return Voxels.Where(n => float.IsNaN(n) == false).Min();
        }

        public float Max()
        {
            return Voxels.Where(n => float.IsNaN(n) == false).Max();
        }

        public float Mean()
        {
            return Voxels.Where(n => float.IsNaN(n) == false).Average();
        }

        public float Sum()
        {
            // With every voxel NaN the filtered sum is 0, not an exception.
            return Voxels.Where(n => float.IsNaN(n) == false).Sum();
        }

        public float SD()
        {
            // Square root of the sample variance, which divides by n - 1.
            return (float)Math.Sqrt(this.Variance());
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
        /// The caller supplies mean and sd, so the result depends on their values and is not
        /// recomputed here.
        /// </summary>
        public float Skewness(double mean, double sd)
        {
            return Skewness(Voxels, mean, sd);
        }

        public static float Min(IEnumerable<float> voxels)
        {
            return voxels.Where(n => float.IsNaN(n) == false).Min();
        }

        public static float Max(IEnumerable<float> voxels)
        {
            return voxels.Where(n => float.IsNaN(n) == false).Max();
        }

        public static float Mean(IEnumerable<float> voxels)
        {
            return voxels.Where(n => float.IsNaN(n) == false).Average();
        }

        public static float Sum(IEnumerable<float> voxels)
        {
            return voxels.Where(n => float.IsNaN(n) == false).Sum();
        }

        /// <summary>
        /// Sample standard deviation of the non-NaN values, with the mean worked out inside
        /// Variance.
        /// </summary>
        public static float SD(IEnumerable<float> voxels)
        {
            return (float)Math.Sqrt(Variance(voxels));
        }

        /// <summary>
        /// Same, but with the caller's mean in place of a computed one.
        /// </summary>
        public static float SD(IEnumerable<float> voxels, float mean)
        {
            return (float)Math.Sqrt(Variance(voxels, mean));
        }

        public static float Kurtosis(IEnumerable<float> voxels, double mean, double sd)
        {
            // Fourth central moment divided by sd^4, with no 3 subtracted. The deferred query data
            // is enumerated twice, once for the sum and once for Count.
            var data = voxels.Where(a => !float.IsNaN(a));
            var sum = SumN4Difference(data, mean);
            return (float)(sum / data.Count() / (sd * sd * sd * sd));
        }

        public static float KurtosisUnbiased(IEnumerable<float> voxels, double kurtosis)
        {
            double n = voxels.Where(a => !float.IsNaN(a)).Count();
            // Corrects for a sample of n non-NaN values. Example: n = 10, kurtosis 3 gives 9 / 56
            // * (33 - 27) + 3, about 3.964. An n of 2 or 3 makes the denominator zero.
            var kurtosisB = (n - 1) / ((n - 2) * (n - 3)) * ((n + 1) * kurtosis - 3 * (n - 1)) + 3;

            return (float)kurtosisB;
        }

        public static float Skewness(IEnumerable<float> voxels, double mean, double sd)
        {
            var data = voxels.Where(n => float.IsNaN(n) == false);
            var sum = SumOfCubeOfDifference(data, mean);
            // Third central moment divided by sd^3, using the count of non-NaN values as n.
            return (float)(sum / data.Count() / (sd * sd * sd));
        }

        /// <summary>
        /// The factor is sqrt(N(N - 1)) / (N - 2). Example: N = 10 gives sqrt(90) / 8, about 1.186
        /// times the input skewness.
        /// </summary>
        public static float AdjustedSkewness(IEnumerable<float> voxels, double skewness)
        {
            // N counts only non-NaN values. N = 2 makes the divisor zero, so the double result
            // becomes infinity or NaN before the cast.
            double N = voxels.Where(n => float.IsNaN(n) == false).Count();
            return (float)(Math.Sqrt(N * (N - 1)) / (N - 2) * skewness);
        }

        public static float Median(IEnumerable<float> voxels)
        {
            // Sorts the non-NaN values in ascending order and takes the 50th centile from
            // GetCentile.
            return (float)GetCentile(voxels.Where(n => float.IsNaN(n) == false).OrderBy(val => val), 50);
        }

        public static float Quantile(IEnumerable<float> voxels, int centiles)
        {
            // The centiles argument is an integer percentage handled the way GetCentile defines
            // it.
            return (float)GetCentile(voxels.Where(n => float.IsNaN(n) == false).OrderBy(val => val), centiles);
        }

        public static void Median(IEnumerable<float> voxels, List<int> percentiles, out double median, List<double> p)
        {
            // cleanVoxels is a deferred LINQ query, so each GetCentile call below filters and
            // sorts it again.
            var cleanVoxels = voxels.Where(n => float.IsNaN(n) == false).OrderBy(val => val);
            median = GetCentile(cleanVoxels, 50);


            // Appends one value to the caller's list p for each requested percentile, in the same
            // order. Existing entries in p are kept.
            foreach (var c in percentiles)
            {
                p.Add(GetCentile(cleanVoxels, c));
            }
        }

        /// Determines the centile value of an array using linear
        /// interpolation (http://en.wikipedia.org/wiki/Percentile#Third_variant.2C_xlsx).
        /// Assumes that the array is sorted and contains only valid values.
        static double GetCentile(IEnumerable<float> orderedVoxels, int centile)
        {
            // Centile bounds
            if (centile <= 0)
                return orderedVoxels.First();
            // Values of 100 or more return the largest value. On an empty sequence, First and Last
            // throw.
            if (centile >= 100)
                return orderedVoxels.Last();

            // L is the rank position scaled to the element count. For example, 5 values at centile
            // 50 give L = 2.5, and 4 values give L = 2.
            var L = centile / 100.0 * orderedVoxels.Count();


            // A fractional L picks the zero-based element floor(L). With 5 values and L = 2.5 that
            // is the third value, the middle one.
            if (L % 1 != 0)
                return orderedVoxels.ElementAt((int)Math.Floor(L));

            // A whole L averages elements L - 1 and L. With 4 values and L = 2 that is the mean of
            // the second and third. An empty sequence gives L = 0 and ElementAt(-1) throws.
            return (orderedVoxels.ElementAt((int)(L - 1)) + orderedVoxels.ElementAt((int)L)) / 2f;
        }

        /// <summary>
        /// Sample variance: the sum of squared deviations from the NaN-free mean, divided by count
        /// - 1. A single value gives 0 / 0 in float arithmetic, which is NaN.
        /// </summary>
        public static float Variance(IEnumerable<float> voxels)
        {
            var data = voxels.Where(n => float.IsNaN(n) == false);
            var sum = SumOfSquaresOfDifferences(data);
            return sum / (data.Count() - 1);
        }

        /// <summary>
        /// Same as the overload above, with the caller's mean.
        /// </summary>
        public static float Variance(IEnumerable<float> voxels, float mean)
        {
            var data = voxels.Where(n => float.IsNaN(n) == false);
            var sum = SumOfSquaresOfDifferences(data, mean);
            return sum / (data.Count() - 1);
        }

        public static float SumOfSquaresOfDifferences(IEnumerable<float> voxels)
        {
            // Mean already skips NaN, so the mean and the squared terms are taken over the same
            // values.
            var mean = Image4DFloat.Mean(voxels);

            var sum = voxels.Where(n => float.IsNaN(n) == false)
                            .Select(val => (val - mean) * (val - mean))
                            .Sum();

            return sum;
        }

        /// <summary>
        /// Squares and sums in float, so precision is that of float.
        /// </summary>
        public static float SumOfSquaresOfDifferences(IEnumerable<float> voxels, float mean)
        {
            var sum = voxels.Where(n => float.IsNaN(n) == false)
                            .Select(val => (val - mean) * (val - mean))
                            .Sum();

            return sum;
        }

        /// <summary>
        /// Computes the NaN-free mean in float and passes it on as a double to
        /// SumOfCubeOfDifference.
        /// </summary>
        public static float SumOfCubeOfDifferences(IEnumerable<float> voxels)
        {
            var mean = Image4DFloat.Mean(voxels);
            return SumOfCubeOfDifference(voxels, mean);
        }

        /// <summary>
        /// Computes the NaN-free mean in float and passes it on as a double to the overload below.
        /// </summary>
        public static float SumN4Difference(IEnumerable<float> voxels)
        {
            var mean = Image4DFloat.Mean(voxels);
            return SumN4Difference(voxels, mean);
        }

        public static float SumN4Difference(IEnumerable<float> voxels, double mean)
        {
            // Each difference is taken against a double mean, so the powers and the sum are
            // computed in double and cast to float only at the end.
            var sum = voxels.Where(n => float.IsNaN(n) == false)
                            .Select(val => (val - mean) * (val - mean) * (val - mean) * (val - mean))
                            .Sum();

            return (float)sum;
        }

        public static float SumOfCubeOfDifference(IEnumerable<float> voxels, double mean)
        {
            // Same double arithmetic as SumN4Difference, with the third power.
            var sum = voxels.Where(n => float.IsNaN(n) == false)
                            .Select(val => (val - mean) * (val - mean) * (val - mean))
                            .Sum();

            return (float)sum;
        }

        /// <summary>
        /// Groups voxel positions by integer label, reading only the first CountVolume voxels,
        /// which is frame 0. Keys are the labels and values hold one GetVoxelIndex result per
        /// voxel.
        /// </summary>
        public Dictionary<int, List<int[]>> GetRegionIndexDictionary()
        {
            var dic = new Dictionary<int, List<int[]>>();

            for (int i = 0; i < CountVolume; i++)
            {
                // Only positive values count as labelled. The (int) cast truncates, so 2.7 is
                // filed under label 2, and 0.5 passes this test but lands under key 0.
                if (Voxels[i] > 0)
                {
                    // Creates the list the first time each label appears, so later voxels with
                    // that label append to it.
                    if (!dic.ContainsKey((int)Voxels[i]))
                        dic.Add((int)Voxels[i], new List<int[]>());

                    dic[(int)Voxels[i]].Add(this.GetVoxelIndex(i));
                }
            }

            return dic;
        }

        /// <summary>
        /// Reads elements 0 to 3 of each entry as x, y, z and t, so every entry needs at least four
        /// elements. The output order follows the list order.
        /// </summary>
        public float[] GetVoxels(List<int[]> voxelsIndicies)
        {
            var voxels = new float[voxelsIndicies.Count];

            for (int i = 0; i < voxelsIndicies.Count; i++)
            {
                voxels[i] = this[voxelsIndicies[i][0], voxelsIndicies[i][1], voxelsIndicies[i][2], voxelsIndicies[i][3]];
            }

            return voxels;
        }

        /// <summary>
        /// Reads elements 0 to 2 of each entry as x, y and z, and takes the time index from frame,
        /// ignoring any fourth element.
        /// </summary>
        public float[] GetVoxels(List<int[]> voxelsIndicies, int frame)
        {
            var voxels = new float[voxelsIndicies.Count];

            for (int i = 0; i < voxelsIndicies.Count; i++)
            {
                voxels[i] = this[voxelsIndicies[i][0], voxelsIndicies[i][1], voxelsIndicies[i][2], frame];
            }

            return voxels;
        }

        /// <summary>
        /// Returns image values at every position where the mask is true, in flat index order, with
        /// the size check done first.
        /// </summary>
        public static float[] GetMaskedVoxels(Image4D image, Image4DBool mask)
        {
            if (!Image4D.IsSizeCompatible4D(image, mask))
                throw new Exception("Lengths has to be the same.");

            // The output is sized from mask.Sum(), and i fills it in step with each true mask
            // voxel.
            var lengths = mask.Sum();
            var i = 0;
            var voxels = new float[lengths];

            // The check is on the exact runtime type. Only Image4DFloat and Image4DBool are read,
            // and any other type returns an array of zeros.
            if (image.GetType() == typeof(Image4DFloat))
            {
                var img = image as Image4DFloat;

                for (int k = 0; k < mask.Count; k++)
                {
                    if (mask[k])
                    {
                        voxels[i] = img[k];
                        i++;
                    }
                }
            }

            if (image.GetType() == typeof(Image4DBool))
            {
                var img = image as Image4DBool;

                for (int k = 0; k < mask.Count; k++)
                {
                    if (mask[k])
                    {
                        // Bool voxels become 1 for true and 0 for false.
                        voxels[i] = img[k] ? 1 : 0;
                        i++;
                    }
                }
            }

            return voxels;
        }

        /// <summary>
        /// Like GetMaskedVoxels, but the mask is a single volume and only flat indices below
        /// CountVolume are visited, so only the image's first frame is read.
        /// </summary>
        public static float[] GetMaskedVoxels3D(Image4D image, Image4DBool mask)
        {
            if (!Image4D.IsSizeCompatible3D(image, mask))
                throw new Exception("Lengths has to be the same.");

            // A mask with more than one frame is rejected before anything is read.
            if (mask.SizeT > 1)
                throw new Exception("Dynamic masks not supported.");

            var lengths = mask.Sum();
            var i = 0;
            var voxels = new float[lengths];

            if (image.GetType() == typeof(Image4DFloat))
            {
                var img = image as Image4DFloat;

                for (int k = 0; k < mask.CountVolume; k++)
                {
                    if (mask[k])
                    {
                        voxels[i] = img[k];
                        i++;
                    }
                }
            }

            if (image.GetType() == typeof(Image4DBool))
            {
                var img = image as Image4DBool;

                for (int k = 0; k < mask.CountVolume; k++)
                {
                    if (mask[k])
                    {
                        voxels[i] = img[k] ? 1 : 0;
                        i++;
                    }
                }
            }

            return voxels;
        }

        /// <summary>
        /// Returns the backing array itself, not a copy, so callers share and can change the image
        /// data.
        /// </summary>
        public float[] GetArray()
        {
            return this.Voxels;
        }

        /// <summary>
        /// Copies one frame of CountVolume voxels, starting at GetFirstIndexFrame(frame), into a
        /// new array.
        /// </summary>
        public float[] GetArray(int frame)
        {
            var v = new float[CountVolume];
            Array.Copy(Voxels, this.GetFirstIndexFrame(frame), v, 0, CountVolume);
            return v;
        }

        /// <summary>
        /// Converts the inclusive range startIndex to endIndex into two bytes per voxel. Each value
        /// becomes (voxel - intercept) / slope, truncated toward zero to int.
        /// </summary>
        public byte[] GetVoxelsAsBytes(int startIndex, int endIndex, double intercept, double slope)
        {
            int wordCount = endIndex - startIndex + 1;
            var bytes = new byte[wordCount * 2];

            int j = 0;
            byte[] b;

            for (int i = startIndex; i < endIndex + 1; i++)
            {
                // Only the first two bytes of BitConverter's four-byte int are kept. On a
                // little-endian machine these are the low 16 bits, so 500 gives bytes F4 01 and
                // 70000 wraps to 4464.
                b = BitConverter.GetBytes((int)((Voxels[i] - intercept) / slope));
                bytes[j] = b[0];
                bytes[j + 1] = b[1];
                j = j + 2;
            }

            return bytes;
        }

        /// <summary>
        /// Same two-byte layout with no rescaling. Each voxel is only truncated to int.
        /// </summary>
        public byte[] GetVoxelsAsBytes(int startIndex, int endIndex)
        {
            int wordCount = endIndex - startIndex + 1;
            var bytes = new byte[wordCount * 2];

            int j = 0;
            byte[] b;

            for (int i = startIndex; i < endIndex + 1; i++)
            {
                b = BitConverter.GetBytes((int)Voxels[i]);
                bytes[j] = b[0];
                bytes[j + 1] = b[1];
                j = j + 2;
            }

            return bytes;
        }

        /// <summary>
        /// Like GetVoxelsAsBytes, but the voxel is rounded before rescaling and the result is
        /// clamped so it fits an unsigned 16-bit word.
        /// </summary>
        public byte[] GetVoxelsAsIntegerBytes(int startIndex, int endIndex, double intercept, double slope)
        {
            int wordCount = endIndex - startIndex + 1;
            var bytes = new byte[wordCount * 2];

            int j = 0;
            byte[] b;
            int v = 0;
            for (int i = startIndex; i < endIndex + 1; i++)
            {
                // Math.Round uses round-half-to-even, so 10.5 becomes 10 and 11.5 becomes 12
                // before intercept and slope are applied. The division result is then truncated to
                // int.
                v = (int)((Math.Round(Voxels[i]) - intercept) / slope);
                // Values are clamped to the range 0 to 65535 before the cast to ushort.
                v = v > 65535 ? 65535 : v;
                v = v < 0 ? 0 : v;
                b = BitConverter.GetBytes((ushort)v);
                bytes[j] = b[0];
                bytes[j + 1] = b[1];
                j = j + 2;
            }

            return bytes;
        }

        /// <summary>
        /// Copies one plane of the given frame into a 2D array indexed by the two in-plane axes, in
        /// the order the plane name gives them. slice fixes the third axis.
        /// </summary>
        public float[,] GetSlice(int slice, int time, Image4D.ImagePlane plane)
        {
            switch (plane)
            {
                // XY fixes z = slice and returns [SizeX, SizeY].
                case ImagePlane.XY:

                    float[,] vXY = new float[SizeX, SizeY];

                    for (int x = 0; x < this.SizeX; x++)
                    {
                        for (int y = 0; y < this.SizeY; y++)
                        {
                            vXY[x, y] = this[x, y, slice, time];
                        }
                    }

                    return vXY;

                // XZ fixes y = slice and returns [SizeX, SizeZ].
                case ImagePlane.XZ:

                    float[,] vXZ = new float[SizeX, SizeZ];

                    for (int x = 0; x < this.SizeX; x++)
                    {
                        for (int z = 0; z < this.SizeZ; z++)
                        {
                            vXZ[x, z] = this[x, slice, z, time];
                        }
                    }

                    return vXZ;

                // YZ fixes x = slice and returns [SizeY, SizeZ].
                case ImagePlane.YZ:

                    float[,] vYZ = new float[SizeY, SizeZ];

                    for (int y = 0; y < this.SizeY; y++)
                    {
                        for (int z = 0; z < this.SizeZ; z++)
                        {
                            vYZ[y, z] = this[slice, y, z, time];
                        }
                    }

                    return vYZ;
            }

            // Reached only for an ImagePlane value that none of the cases handles.
            throw new Exception("Unknown image plane.");
        }

        /// <summary>
        /// Same planes as the overload above, but through the three-index indexer, so it always
        /// reads frame 0.
        /// </summary>
        public float[,] GetSlice(int slice, Image4D.ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:

                    float[,] vXY = new float[SizeX, SizeY];

                    for (int x = 0; x < this.SizeX; x++)
                    {
                        for (int y = 0; y < this.SizeY; y++)
                        {
                            vXY[x, y] = this[x, y, slice];
                        }
                    }

                    return vXY;

                case ImagePlane.XZ:

                    float[,] vXZ = new float[SizeX, SizeZ];

                    for (int x = 0; x < this.SizeX; x++)
                    {
                        for (int z = 0; z < this.SizeZ; z++)
                        {
                            vXZ[x, z] = this[x, slice, z];
                        }
                    }

                    return vXZ;

                case ImagePlane.YZ:

                    float[,] vYZ = new float[SizeY, SizeZ];

                    for (int y = 0; y < this.SizeY; y++)
                    {
                        for (int z = 0; z < this.SizeZ; z++)
                        {
                            vYZ[y, z] = this[slice, y, z];
                        }
                    }

                    return vYZ;
            }

            throw new Exception("Unknown image plane.");
        }


        /// <summary>
        /// Writes a plane of frame 0, the reverse of GetSlice(slice, plane). values must be at
        /// least as large as that plane's array from GetSlice, or indexing throws.
        /// </summary>
        public void SetSlice(float[,] values, int slice, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:

                    for (int x = 0; x < this.SizeX; x++)
                    {
                        for (int y = 0; y < this.SizeY; y++)
                        {
                            this[x, y, slice] = values[x, y];
                        }
                    }

                    break;

                case ImagePlane.XZ:

                    for (int x = 0; x < this.SizeX; x++)
                    {
                        for (int z = 0; z < this.SizeZ; z++)
                        {
                            this[x, slice, z] = values[x, z];
                        }
                    }

                    break;

                case ImagePlane.YZ:

                    for (int y = 0; y < this.SizeY; y++)
                    {
                        for (int z = 0; z < this.SizeZ; z++)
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
        /// Writes a plane of the given frame, using the same axis order as GetSlice with a time
        /// argument, so a slice read there can be written back unchanged.
        /// </summary>
        public void SetSlice(float[,] values, int slice, int time, ImagePlane plane)
        {
            switch (plane)
            {
                case ImagePlane.XY:

                    for (int x = 0; x < this.SizeX; x++)
                    {
                        for (int y = 0; y < this.SizeY; y++)
                        {
                            this[x, y, slice, time] = values[x, y];
                        }
                    }

                    break;

                case ImagePlane.XZ:

                    for (int x = 0; x < this.SizeX; x++)
                    {
                        for (int z = 0; z < this.SizeZ; z++)
                        {
                            this[x, slice, z, time] = values[x, z];
                        }
                    }

                    break;

                case ImagePlane.YZ:

                    for (int y = 0; y < this.SizeY; y++)
                    {
                        for (int z = 0; z < this.SizeZ; z++)
                        {
                            this[slice, y, z, time] = values[y, z];
                        }
                    }

                    break;

                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        /// <summary>
        /// Overwrites one whole frame of this image with the first CountVolume flat voxels of
        /// image.
        /// </summary>
        public void SetFrameData(Image4DFloat image, int frame)
        {
            // The source's total Count must equal one volume of this image. A single-frame image
            // of the same volume passes this check.
            if (image.Count == this.CountVolume)
            {
                if (frame >= 0 && frame < this.SizeT)
                {
                    var index = this.GetFirstIndexFrame(frame);
                    for (int i = 0; i < this.CountVolume; i++)
                    {
                        // Frames are contiguous, so one volume fills the range from index to index
                        // + CountVolume - 1.
                        this.Voxels[index + i] = image[i];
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
        /// Raw memory copy of the floats, four bytes each, in the machine's byte order.
        /// </summary>
        public override byte[] GetByteArray()
        {
            byte[] output = new byte[this.Voxels.Length * 4];
            // Buffer.BlockCopy counts in bytes, so output.Length (Voxels.Length * 4) covers every
            // float.
            Buffer.BlockCopy(this.Voxels, 0, output, 0, output.Length);
            return output;
        }

        /// <summary>
        /// Same layout as GetByteArray, but each value is first rounded to precision decimal
        /// places.
        /// </summary>
        public override byte[] GetByteArray(int precision)
        {
            byte[] output = new byte[this.Voxels.Length * 4];
            // Rounding works on the value widened to double, and the result is cast back to float.
            // For example, 1.23456 with precision 2 becomes 1.23, stored as the nearest float.
            // Math.Round throws for a precision outside 0 to 15.
            var rounded = Voxels.Select(d => (float)Math.Round(d, precision)).ToArray();

            Buffer.BlockCopy(rounded, 0, output, 0, output.Length);
            return output;
        }
    }
}
