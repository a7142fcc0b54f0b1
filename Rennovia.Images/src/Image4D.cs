/*
 * Abstract base for a four-dimensional voxel image (x, y, z, time) that holds the geometry shared
 * by every element type and leaves pixel storage and byte export to subclasses. Setup assigns
 * sizes, spacing, position and orientation, then Updatedimensions derives the cached counts and
 * the private index-to-world transform; SetVoxelSize and SetOrientation rerun that derivation.
 * Voxels are stored in one linear run with x varying fastest, then y, z and t. GetVoxelIndex and
 * the frame and slice helpers compute offsets into that run, and GetCenterOfVoxel turns an index
 * into a world point. Compatibility checks, elementwise float arithmetic, point-file export and a
 * rich-text summary build on these.
 */
using Mice.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Rennovia.Images
{
    abstract class Image4D
    {
        #region Public Enumerators
        /// <summary>
        /// ImageDimension values are numbered to match the positions in the array returned by
        /// GetVoxelIndex(long): 0 is x, 1 is y, 2 is z, 3 is t.
        /// </summary>
        public enum ImageDimension { X = 0, Y = 1, Z = 2, T = 3 }
        public enum ImagePlane { XY = 0, XZ = 1, YZ = 2 }
        #endregion

        #region To Spatial Image

        /// <summary>
        /// Each concrete image type implements this, so the layout of the returned bytes is defined
        /// there.
        /// </summary>
        public abstract Byte[] GetByteArray();

        #endregion



        #region Setup Method

        #region Public Setup Method
        /// <summary>
        /// Must run before any geometry or index method, because the counts and the transform are
        /// only derived inside it through Updatedimensions. name must not be null since it is
        /// trimmed; metaData and timeOffset are optional and get defaults when null.
        /// </summary>
        public void Setup(string name, long sizeX, long sizeY, long sizeZ, long sizeT,
             double voxelSizeX, double voxelSizeY, double voxelSizeZ,
             Vector3 position, Matrix3 orientation, ImageMetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            // A new identifier is generated on every call, so calling Setup again on the same
            // object changes ID.
            this.ID = GenerateUID();
            this.Name = name.Trim();
            this.SizeX = sizeX;
            this.SizeY = sizeY;
            this.SizeZ = sizeZ;
            this.SizeT = sizeT;
            this.VoxelSizeX = voxelSizeX;
            this.VoxelSizeY = voxelSizeY;
            this.VoxelSizeZ = voxelSizeZ;
            this.Position = position.Clone();
            this.Orientation = orientation.Clone().Round(8);
            // Updatedimensions runs only after every size, spacing and the orientation are
            // assigned, because it reads all of them; calling it earlier would cache counts and a
            // transform built from stale values.
            this.Updatedimensions();

            if (metaData != null)
                this.Metadata = metaData.Clone();
            else
                this.Metadata = new ImageMetaData(SizeT);

            if (timeOffset != null)
                this.TimeOffset = (TimeSpan[])timeOffset.Clone();
            else
            {
                // The default is one second per frame: frame 0 gets 0 s and frame 3 gets 3 s. The
                // long counter is cast to int for the TimeSpan constructor.
                TimeOffset = new TimeSpan[SizeT];
                for (long i = 0; i < SizeT; i++)
                    TimeOffset[i] = new TimeSpan(0, 0, (int)i);
            }
        }
        #endregion

        #endregion

        #region Public Metadata Properties

        public ImageMetaData Metadata { get; set; }

        #endregion

        #region Public Image Properties

        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Count and the plane counts below are set only by Updatedimensions. Count covers all
        /// frames and CountVolume one frame; for 4×3×2 voxels and 5 frames: CountXY 12, CountXZ 8,
        /// CountYZ 6, CountVolume 24, Count 120.
        /// </summary>
        public long Count { get; private set; }


        public long CountXY { get; private set; }
        public long CountXZ { get; private set; }
        public long CountYZ { get; private set; }
        public long CountVolume { get; private set; }
        /// <summary>
        /// Holds one entry per frame, either cloned from the array given to Setup or the one-second
        /// default.
        /// </summary>
        public TimeSpan[] TimeOffset { get; private set; }

        /// <summary>
        /// Product of the three spacings, recomputed together with the counts.
        /// </summary>
        public double VoxelVolume { get; private set; }
        #endregion

        #region Voxel Size and Image Size
        /// <summary>
        /// GetCenterOfVoxel maps index (0,0,0) exactly to Position, so Position is the center of
        /// the first voxel.
        /// </summary>
        public Vector3 Position { get; private set; }
        /// <summary>
        /// CosinesToMatrix builds such matrices row by row; Updatedimensions folds this matrix into
        /// the transform.
        /// </summary>
        public Matrix3 Orientation { get; private set; }
        public double VoxelSizeX { get; private set; }
        public double VoxelSizeY { get; private set; }
        public double VoxelSizeZ { get; private set; }
        public Vector3 VoxelSize { get { return new Vector3(VoxelSizeX, VoxelSizeY, VoxelSizeZ); } }


        /// <summary>
        /// DirectionX, DirectionY and DirectionZ read columns 0, 1 and 2 of Orientation, building a
        /// new vector on each call.
        /// </summary>
        public Vector3 DirectionX { get { return new Vector3(Orientation[0, 0], Orientation[1, 0], Orientation[2, 0]); } }
        public Vector3 DirectionY { get { return new Vector3(Orientation[0, 1], Orientation[1, 1], Orientation[2, 1]); } }
        public Vector3 DirectionZ { get { return new Vector3(Orientation[0, 2], Orientation[1, 2], Orientation[2, 2]); } }


        /// <summary>
        /// Voxel centers lie at integer indices, so the outer faces are at -0.5 and Size - 0.5 and
        /// their midpoint is the box center. With SizeX 4 the faces are at -0.5 and 3.5, giving
        /// index 1.5 along x.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                Vector3 centerMin = this.GetCenterOfVoxel(-0.5, -0.5, -0.5);
                Vector3 centerMax = this.GetCenterOfVoxel(SizeX - 0.5, SizeY - 0.5, SizeZ - 0.5);
                return (centerMin + centerMax) / 2;
            }
        }

        /// <summary>
        /// Each entry is the midpoint of two opposite corners of one face from VerticesBounds:
        /// corners 0 and 4 give the face at x = -0.5, 1 and 7 the face at x = SizeX - 0.5, 0 and 6
        /// y minimum, 3 and 7 y maximum, 0 and 2 z minimum, 5 and 7 z maximum. Since
        /// GetCenterOfVoxel is linear plus an offset, each midpoint is the world center of that
        /// face. This depends on the corner order below.
        /// </summary>
        public List<Vector3> VerticesCenterPlanes
        {
            get
            {
                List<Vector3> verticesBounds = this.VerticesBounds;
                return new List<Vector3>()
                {
                    (verticesBounds[0] + verticesBounds[4]) / 2,//back
                    (verticesBounds[1] + verticesBounds[7]) / 2,//right
                    (verticesBounds[0] + verticesBounds[6]) / 2,//front
                    (verticesBounds[3] + verticesBounds[7]) / 2,//left
                    (verticesBounds[0] + verticesBounds[2]) / 2,//top
                    (verticesBounds[5] + verticesBounds[7]) / 2,//bottom
                };
            }
        }
        /// <summary>
        /// Returns the eight world corners of the image box at half-voxel offsets. The first four
        /// lie on the z-minimum face (min x, then max x, then max x and max y, then min x and max
        /// y), and the next four on the z-maximum face. Entry 7 is the corner opposite entry 0.
        /// </summary>
        public List<Vector3> VerticesBounds
        {
            get
            {
                double vMin = -0.5;
                double xMax = SizeX - 0.5;
                double yMax = SizeY - 0.5;
                double zMax = SizeZ - 0.5;
                return new List<Vector3>()
                {
                this.GetCenterOfVoxel(vMin, vMin, vMin),
                this.GetCenterOfVoxel(xMax, vMin, vMin),
                this.GetCenterOfVoxel(xMax, yMax, vMin),
                this.GetCenterOfVoxel(vMin, yMax, vMin),
                this.GetCenterOfVoxel(vMin, yMax, zMax),
                this.GetCenterOfVoxel(vMin, vMin, zMax),
                this.GetCenterOfVoxel(xMax, vMin, zMax),
                this.GetCenterOfVoxel(xMax, yMax, zMax)
                };
            }
        }

        /// <summary>
        /// Holds the same two opposite corners as entries 0 and 7 of VerticesBounds.
        /// </summary>
        public List<Vector3> VerticesDiagonal
        {
            get
            {
                return new List<Vector3>() {
                    GetCenterOfVoxel(-0.5,-0.5,-0.5), // left - top - back
                    GetCenterOfVoxel(SizeX-0.5, SizeY-0.5, SizeZ-0.5) // right - bottom - front
                };
            }
        }

        #endregion


        #region Position Orientation and Pixel Size Method
        /// <summary>
        /// No Updatedimensions call is needed because the transform excludes Position, which
        /// GetCenterOfVoxel adds at call time.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            this.Position = position.Clone();
        }

        public void SetPosition(double x, double y, double z)
        {
            this.Position = new Vector3(x, y, z);
        }

        /// <summary>
        /// Reruns Updatedimensions so the transform and VoxelVolume follow the new spacing; the
        /// counts are recomputed with the same values.
        /// </summary>
        public void SetVoxelSize(double voxelSizeX, double voxelSizeY, double voxelSizeZ)
        {
            this.VoxelSizeX = voxelSizeX;
            this.VoxelSizeY = voxelSizeY;
            this.VoxelSizeZ = voxelSizeZ;
            Updatedimensions();
        }

        /// <summary>
        /// The matrix is stored as given, without the Round(8) step that Setup applies, and the
        /// transform is then rebuilt.
        /// </summary>
        public void SetOrientation(Matrix3 rotation)
        {
            this.Orientation = rotation.Clone();
            Updatedimensions();
        }

        /// <summary>
        /// The transform is (D·O)ᵀ = Oᵀ·D, where D is the diagonal spacing matrix, so an index is
        /// first scaled by spacing and then multiplied by the transpose of Orientation. With an
        /// identity orientation and spacing (2, 2, 3), index (1, 0, 2) becomes (2, 0, 6) before
        /// Position is added. The counts use long multiplication.
        /// </summary>
        private void Updatedimensions()
        {
            this.transform = (new Matrix3(VoxelSizeX, 0, 0, 0, VoxelSizeY, 0, 0, 0, VoxelSizeZ) * Orientation).Transpose();
            this.VoxelVolume = (VoxelSizeX * VoxelSizeY * VoxelSizeZ);
            this.CountXY = SizeX * SizeY;
            this.CountXZ = SizeX * SizeZ;
            this.CountYZ = SizeY * SizeZ;
            this.CountVolume = CountXY * SizeZ;
            this.Count = CountVolume * SizeT;
        }
        #endregion

        #region Geometry

        /// <summary>
        /// Rotates the point about Position by Orientation, keeping Position fixed and world units.
        /// For an orientation whose transpose is its inverse, this undoes the Oᵀ in the transform,
        /// so a voxel center lands on Position + spacing × index, the frame used by
        /// GetHitVoxelLocal and GetCenterOfVoxelLocal.
        /// </summary>
        public Vector3 WorldpointToLocal(Vector3 point)
        {
            return Orientation * (point - Position) + Position;
        }

        public List<Vector3> WorldpointToLocal(List<Vector3> points)
        {
            List<Vector3> result = new List<Vector3>();

            foreach (Vector3 point in points)
                result.Add(this.WorldpointToLocal(point));

            return result;
        }

        /// <summary>
        /// Needs at least six values: the first three form row 0, the next three row 1, and row 2
        /// is their cross product. That third row is a unit vector orthogonal to both only when the
        /// two inputs are orthonormal. For example, (1,0,0, 0,1,0) gives the identity matrix.
        /// </summary>
        public static Matrix3 CosinesToMatrix(double[] cosines) // ImageOrientationPatient
        {
            Matrix3 result = new Matrix3();
            Vector3 rowCosines = new Vector3(cosines[0], cosines[1], cosines[2]);
            Vector3 colCosines = new Vector3(cosines[3], cosines[4], cosines[5]);
            result.SetRow(0, rowCosines);
            result.SetRow(1, colCosines);
            result.SetRow(2, rowCosines.CrossProduct(colCosines));
            return result;
        }

        /// <summary>
        /// Rows are taken as given, with no normalization or checks.
        /// </summary>
        public static Matrix3 CosinesToMatrix(Vector3 rowVector, Vector3 colVector, Vector3 normalVector)
        {
            Matrix3 result = new Matrix3();
            result.SetRow(0, rowVector);
            result.SetRow(1, colVector);
            result.SetRow(2, normalVector);
            return result;
        }
        #endregion

        #region Image Methods

        #region Quick Compatibility Indication List vs One
        /// <summary>
        /// List&lt;T&gt; is invariant, so a List&lt;Image4DFloat&gt; cannot be passed as a
        /// List&lt;Image4D&gt;; hence one overload per type. Each returns true for an empty list
        /// and stops at the first mismatch.
        /// </summary>
        public bool IsGeometricallyEqual(List<Image4D> images)
        {
            foreach (var image in images)
            {
                if (!this.IsGeometricallyEqual(image))
                    return false;
            }
            return true;
        }
        public bool IsGeometricallyEqual(List<Image4DFloat> images)
        {
            foreach (var image in images)
            {
                if (!this.IsGeometricallyEqual(image))
                    return false;
            }
            return true;
        }

        public bool IsGeometricallyEqual(List<Image4DBool> images)
        {
            foreach (var image in images)
            {
                if (!this.IsGeometricallyEqual(image))
                    return false;
            }
            return true;
        }

        public bool IsGeometricallyEqual(List<Image4DComplex> images)
        {
            foreach (var image in images)
            {
                if (!this.IsGeometricallyEqual(image))
                    return false;
            }
            return true;
        }

        public bool IsGeometricallyEqual(List<Image4DVector3> images)
        {
            foreach (var image in images)
            {
                if (!this.IsGeometricallyEqual(image))
                    return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Uses exact comparison, so spacings that differ only by rounding count as unequal.
        /// Position and Orientation are compared with the == operators of Vector3 and Matrix3.
        /// TimeOffset, Metadata, ID and Name are not compared.
        /// </summary>
        public bool IsGeometricallyEqual(Image4D image)
        {
            return image.SizeX == SizeX && image.SizeY == SizeY && image.SizeZ == SizeZ && image.SizeT == SizeT &&
                image.VoxelSizeX == VoxelSizeX && image.VoxelSizeY == VoxelSizeY && image.VoxelSizeZ == VoxelSizeZ &&
                image.Position == Position && image.Orientation == Orientation;
        }

        #region Quick Compatibility Indication List vs One
        public bool IsSizeCompatible4D(List<Image4D> images)
        {
            foreach (Image4D image in images)
            {
                if (!IsSizeCompatible4D(image))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares every element with images[0], starting with the first element against itself.
        /// An empty list returns true without reading images[0], because the loop body never runs.
        /// </summary>
        public static bool IsAllSizeCompatible4D(List<Image4D> images)
        {
            foreach (Image4D image in images)
            {
                if (!IsSizeCompatible4D(image, images[0]))
                    return false;
            }

            return true;
        }

        public bool IsSizeCompatible4D(List<Image4DFloat> images)
        {
            foreach (Image4DFloat image in images)
            {
                if (!IsSizeCompatible4D(image))
                    return false;
            }

            return true;
        }

        public static bool IsAllSizeCompatible4D(List<Image4DFloat> images)
        {
            foreach (Image4DFloat image in images)
            {
                if (!IsSizeCompatible4D(image, images[0]))
                    return false;
            }

            return true;
        }

        public bool IsSizeCompatible4D(List<Image4DBool> images)
        {
            foreach (Image4DBool image in images)
            {
                if (!IsSizeCompatible4D(image))
                    return false;
            }

            return true;
        }

        public static bool IsAllSizeCompatible4D(List<Image4DBool> images)
        {
            foreach (Image4DBool image in images)
            {
                if (!IsSizeCompatible4D(image, images[0]))
                    return false;
            }

            return true;
        }

        public bool IsSizeCompatible4D(List<Image4DVector3> images)
        {
            foreach (Image4DVector3 image in images)
            {
                if (!IsSizeCompatible4D(image))
                    return false;
            }

            return true;
        }

        public static bool IsAllSizeCompatible4D(List<Image4DVector3> images)
        {
            foreach (Image4DVector3 image in images)
            {
                if (!IsSizeCompatible4D(image, images[0]))
                    return false;
            }

            return true;
        }


        #endregion
        /// <summary>
        /// Only voxel counts are compared here; spacing, position and orientation are ignored. The
        /// 3D form ignores T, and the 2D form ignores both Z and T.
        /// </summary>
        public bool IsSizeCompatible4D(Image4D image)
        {
            return SizeX == image.SizeX && SizeY == image.SizeY && SizeZ == image.SizeZ && SizeT == image.SizeT;
        }
        public bool IsSizeCompatible3D(Image4D image)
        {
            return SizeX == image.SizeX && SizeY == image.SizeY && SizeZ == image.SizeZ;
        }
        public bool IsSizeCompatible2D(Image4D image)
        {
            return SizeX == image.SizeX && SizeY == image.SizeY;
        }

        /// <summary>
        /// Static versions with the same rules; the argument order does not matter.
        /// </summary>
        public static bool IsSizeCompatible4D(Image4D image1, Image4D image2)
        {
            return image1.SizeX == image2.SizeX && image1.SizeY == image2.SizeY && image1.SizeZ == image2.SizeZ && image1.SizeT == image2.SizeT;
        }
        public static bool IsSizeCompatible3D(Image4D image1, Image4D image2)
        {
            return image1.SizeX == image2.SizeX && image1.SizeY == image2.SizeY && image1.SizeZ == image2.SizeZ;
        }
        public static bool IsSizeCompatible2D(Image4D image1, Image4D image2)
        {
            return image1.SizeX == image2.SizeX && image1.SizeY == image2.SizeY;
        }

        /// <summary>
        /// Width, Height and Depth give the extent along each index axis as count × spacing,
        /// without rotation: 4 voxels of 2.0 give 8.0.
        /// </summary>
        public double Width { get { return SizeX * VoxelSizeX; } }

        public double Height { get { return SizeY * VoxelSizeY; } }

        public double Depth { get { return SizeZ * VoxelSizeZ; } }

        /// <summary>
        /// The four sizes are set only by Setup.
        /// </summary>
        public long SizeX { get; private set; }

        public long SizeY { get; private set; }

        public long SizeZ { get; private set; }

        public long SizeT { get; private set; }
        #endregion

        #region Conversion

        /// <summary>
        /// Places x fastest. For 4×3×2 voxels, (1, 2, 1, 0) gives 1 + 2·4 + 1·12 = 21, and t = 1
        /// adds 24 to give 45. Coordinates are not bounds-checked.
        /// </summary>
        public long GetVoxelIndex(long x, long y, long z, long t)
        {
            return x + y * SizeX + z * CountXY + t * CountVolume;
        }

        public long GetVoxelIndex(long x, long y, long z)
        {
            return x + y * SizeX + z * CountXY;
        }

        public long GetVoxelIndex(long x, long y)
        {
            return x + y * SizeX;
        }

        /// <summary>
        /// Inverts the 4D form and returns [x, y, z, t]. With 4×3×2 voxels, index 21 gives t 0, z
        /// 21/12 = 1, y (21 − 12)/4 = 2, x 1. An index past Count yields t ≥ SizeT, and a zero
        /// CountVolume throws on integer division.
        /// </summary>
        public long[] GetVoxelIndex(long index)
        {
            long[] result = new long[4];
            result[3] = (index / CountVolume);
            result[2] = (index - result[3] * CountVolume) / CountXY;
            result[1] = (index - result[3] * CountVolume - result[2] * CountXY) / (SizeX);
            result[0] = index - result[3] * CountVolume - result[2] * CountXY - result[1] * (SizeX);
            return result;
        }

        /// <summary>
        /// Expects a point from WorldpointToLocal. Flooring offset / spacing makes voxel k cover
        /// [k, k+1) spacings from Position: with spacing 2, an offset of 5 gives 2. Each
        /// out-of-range axis is set to -1 on its own, so a result can mix valid indices and -1.
        /// </summary>
        public Vector3 GetHitVoxelLocal(Vector3 point)
        {

            long[] centerIndex = new long[3];
            centerIndex[0] = (long)System.Math.Floor((point[0] - Position[0]) / VoxelSizeX);
            centerIndex[1] = (long)System.Math.Floor((point[1] - Position[1]) / VoxelSizeY);
            centerIndex[2] = (long)System.Math.Floor((point[2] - Position[2]) / VoxelSizeZ);

            if (centerIndex[0] < 0 || centerIndex[0] > SizeX - 1)
                centerIndex[0] = -1;

            if (centerIndex[1] < 0 || centerIndex[1] > SizeY - 1)
                centerIndex[1] = -1;

            if (centerIndex[2] < 0 || centerIndex[2] > SizeZ - 1)
                centerIndex[2] = -1;

            return new Vector3(centerIndex[0], centerIndex[1], centerIndex[2]);
        }

        /// <summary>
        /// Same floor mapping without range limits, so negative and oversized indices are returned
        /// as computed.
        /// </summary>
        public Vector3 GetHitVoxelLocalNoLimit(Vector3 point)
        {

            long[] centerIndex = new long[3];
            centerIndex[0] = (long)System.Math.Floor((point[0] - Position[0]) / VoxelSizeX);
            centerIndex[1] = (long)System.Math.Floor((point[1] - Position[1]) / VoxelSizeY);
            centerIndex[2] = (long)System.Math.Floor((point[2] - Position[2]) / VoxelSizeZ);

            return new Vector3(centerIndex[0], centerIndex[1], centerIndex[2]);
        }

        /// <summary>
        /// Takes a world point, applies Orientation to its offset, and rounds to the nearest index
        /// with floor(v + 0.5). With spacing 2, an offset of 4.9 gives 2.45 + 0.5 → 2 and an offset
        /// of 5.0 gives 3, so voxel k covers half a spacing on each side of its center. No range
        /// check is made.
        /// </summary>
        public Vector3 GetHitVoxel(Vector3 machinepoint)
        {
            Vector3 point = this.Orientation * (machinepoint - this.Position);
            return new Vector3((System.Math.Floor((point[0]) / this.VoxelSizeX + 0.5)), (System.Math.Floor((point[1]) / VoxelSizeY + 0.5)), (System.Math.Floor((point[2]) / VoxelSizeZ + 0.5)));
        }

        /// <summary>
        /// Gives one start offset per frame: with CountVolume 24 and three frames, 0, 24 and 48.
        /// </summary>
        public static long[] GetStartIndexAllFrames(Image4D image)
        {
            long[] result = new long[image.SizeT];
            for (long frame = 0; frame < image.SizeT; frame++)
                result[frame] = GetFirstIndexFrame(image, frame);
            return result;
        }

        public long[] GetStartIndexAllFrames()
        {
            long[] result = new long[SizeT];
            for (long frame = 0; frame < SizeT; frame++)
                result[frame] = GetFirstIndexFrame(frame);
            return result;
        }

        public static long GetFirstIndexFrame(Image4D image, long frame)
        {
            return image.CountVolume * frame;
        }

        /// <summary>
        /// Slices are numbered continuously across frames, because CountVolume = CountXY × SizeZ;
        /// slice s of frame t is slice t·SizeZ + s. With CountXY 12, slice 3 starts at 36 and ends
        /// at 47.
        /// </summary>
        public static long GetFirstIndexSlice(Image4D image, long slice)
        {
            return image.CountXY * slice;
        }

        public long GetFirstIndexFrame(long frame)
        {
            return CountVolume * frame;
        }

        public long GetFirstIndexSlice(long slice)
        {
            return CountXY * slice;
        }

        /// <summary>
        /// Last index is the start plus count minus one: with CountVolume 24, frame 1 ends at 47.
        /// </summary>
        public static long GetLastIndexFrame(Image4D image, long frame)
        {
            return image.CountVolume * frame + image.CountVolume - 1;
        }

        public static long GetLastIndexSlice(Image4D image, long slice)
        {
            return image.CountXY * slice + image.CountXY - 1;
        }

        public long GetLastIndexFrame(long frame)
        {
            return CountVolume * frame + CountVolume - 1;
        }

        public long GetLastIndexSlice(long slice)
        {
            return CountXY * slice + CountXY - 1;
        }

        /// <summary>
        /// Applies no rotation: index × spacing + Position, the local frame produced by
        /// WorldpointToLocal.
        /// </summary>
        public Vector3 GetCenterOfVoxelLocal(long x, long y, long z)
        {
            return new Vector3(x * VoxelSizeX, y * VoxelSizeY, z * VoxelSizeZ) + Position;
        }


        /// <summary>
        /// Decomposes the index within one frame. With 4×3×2 voxels, 21 gives z = (21/12) % 2 = 1,
        /// y = (21/4) % 3 = 2 and x = 21 % 4 = 1.
        /// </summary>
        public Vector3 GetCenterOfVoxelLocal(long index)
        {
            if (index > CountVolume)
                throw new Exception("Index is outside image volume.");

            long z = (index / CountXY) % SizeZ;
            long y = (index / SizeX) % SizeY;
            long x = (index) % SizeX;
            return GetCenterOfVoxelLocal(x, y, z);
        }

        /// <summary>
        /// The long and double overloads compute the same thing; the double form accepts fractional
        /// indices such as -0.5, which Center and the vertex lists use for box faces.
        /// </summary>
        public Vector3 GetCenterOfVoxel(long x, long y, long z)
        {
            return this.transform * new Vector3(x, y, z) + Position;
        }

        public Vector3 GetCenterOfVoxel(double x, double y, double z)
        {
            return this.transform * new Vector3(x, y, z) + Position;
        }

        public Vector3 GetCenterOfVoxel(Vector3 v)
        {
            return transform * v + Position;
        }

        /// <summary>
        /// Uses the same within-frame decomposition as GetCenterOfVoxelLocal(long), then applies
        /// the scaled and rotated transform.
        /// </summary>
        public Vector3 GetCenterOfVoxel(long index)
        {
            if (index > CountVolume)
                throw new Exception("Index is outside image volume.");

            long z = (index / CountXY) % SizeZ;
            long y = (index / SizeX) % SizeY;
            long x = (index) % SizeX;
            return GetCenterOfVoxel(x, y, z);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Each operation allocates its result through CloneEmpty of the first operand and loops
        /// over that operand's Count, so a second image must hold at least as many elements.
        /// </summary>
        public static Image4DFloat Abs(Image4DFloat image)
        {
            Image4DFloat result = image.CloneEmpty();

            for (long index = 0; index < image.Count; index++)
                result[index] = System.Math.Abs(image[index]);

            return result;
        }

        public static Image4DFloat Add(Image4DFloat a, Image4DFloat b)
        {
            Image4DFloat result = a.CloneEmpty();

            for (long index = 0; index < a.Count; index++)
                result[index] = a[index] + b[index];

            return result;
        }

        public static Image4DFloat Add(Image4DFloat a, float b)
        {
            Image4DFloat result = a.CloneEmpty();

            for (long index = 0; index < a.Count; index++)
                result[index] = a[index] + b;

            return result;
        }

        /// <summary>
        /// Rounds toward positive infinity: 2.1 becomes 3 and -2.1 becomes -2.
        /// </summary>
        public static Image4DFloat Ceiling(Image4DFloat image)
        {
            Image4DFloat result = image.CloneEmpty();

            for (long index = 0; index < image.Count; index++)
                result[index] = (float)System.Math.Ceiling(image[index]);

            return result;
        }

        /// <summary>
        /// Float division by zero yields infinity or NaN instead of throwing, for both the image
        /// and scalar forms.
        /// </summary>
        public static Image4DFloat Divide(Image4DFloat a, Image4DFloat b)
        {
            Image4DFloat result = a.CloneEmpty();

            for (long index = 0; index < a.Count; index++)
                result[index] = (float)(a[index] / b[index]);

            return result;
        }

        public static Image4DFloat Divide(Image4DFloat a, float b)
        {
            Image4DFloat result = a.CloneEmpty();

            for (long index = 0; index < a.Count; index++)
                result[index] = a[index] / b;

            return result;
        }

        /// <summary>
        /// Rounds toward negative infinity: 2.9 becomes 2 and -2.1 becomes -3.
        /// </summary>
        public static Image4DFloat Floor(Image4DFloat image)
        {
            Image4DFloat result = image.CloneEmpty();

            for (long index = 0; index < image.Count; index++)
                result[index] = (float)System.Math.Floor(image[index]);

            return result;
        }

        public static Image4DFloat Multiply(Image4DFloat a, Image4DFloat b)
        {
            Image4DFloat result = a.CloneEmpty();

            for (long index = 0; index < a.Count; index++)
                result[index] = (float)(a[index] * b[index]);

            return result;
        }

        public static Image4DFloat Multiply(Image4DFloat a, float b)
        {
            Image4DFloat result = a.CloneEmpty();

            for (long index = 0; index < a.Count; index++)
                result[index] = a[index] * b;

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Set only by Updatedimensions; maps a voxel index, possibly fractional, to a world offset
        /// from Position.
        /// </summary>
        private Matrix3 transform { get; set; }

        /// <summary>
        /// Uses exact double equality, so nearly equal spacings are not isotropic.
        /// </summary>
        public bool IsotropicVoxels { get { return VoxelSizeX == VoxelSizeY && VoxelSizeY == VoxelSizeZ; } }

        //Generates a random numeric identifier from GUIDs
        private static string GenerateUID()
        {
            // Each pass concatenates the decimal text of both 64-bit halves of one GUID and the
            // second half of another. Because the first append uses =, the loop rebuilds the
            // string from scratch until it reaches 50 characters. Each value has at most 20
            // digits, so a pass gives at most 60, and small values force another pass.
            byte[] data;
            string randU = "";
            while (randU.Length < 50)
            {
                data = Guid.NewGuid().ToByteArray();
                randU = BitConverter.ToUInt64(data, 0).ToString() + BitConverter.ToUInt64(data, 8).ToString();
                data = Guid.NewGuid().ToByteArray();
                randU += BitConverter.ToUInt64(data, 8).ToString();
            }
            return randU;
        }
        #endregion

        #region Export Method
        /// <summary>
        /// Writes "point", then the voxel count, then one "x y z" line per voxel of one frame in
        /// storage order, using world centers from GetCenterOfVoxel and default number formatting.
        /// </summary>
        public static void WriteVoxelpointFile(Image4D image, string fileName, string outDir)
        {
            if (!Directory.Exists(outDir))
                Directory.CreateDirectory(outDir);

            string[] lines = new string[image.CountVolume + 2];
            lines[0] = "point";
            lines[1] = image.CountVolume.ToString();
            for (long i = 0; i < image.CountVolume; i++)
            {
                Vector3 v3 = image.GetCenterOfVoxel(i);
                lines[i + 2] = v3[0].ToString() + " " + v3[1].ToString() + " " + v3[2].ToString();
            }
            System.IO.File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// The mask is read by spatial index 0 to CountVolume − 1. The array is sized for every
        /// voxel but filled compactly, and the count line is written after the loop once nVoxel is
        /// known.
        /// </summary>
        public static void WriteVoxelpointFile(Image4D image, string fileName, string outDir, Image4DBool mask)
        {
            if (!Directory.Exists(outDir))
                Directory.CreateDirectory(outDir);

            string[] lines = new string[image.CountVolume + 2];
            lines[0] = "point";
            long nVoxel = 0;
            for (long i = 0; i < image.CountVolume; i++)
                if (mask[i])
                {
                    Vector3 v3 = image.GetCenterOfVoxel(i);
                    lines[nVoxel + 2] = v3[0].ToString() + " " + v3[1].ToString() + " " + v3[2].ToString();
                    nVoxel++;
                }
            lines[1] = nVoxel.ToString();
            // Take keeps the two header lines plus the nVoxel filled lines, so unfilled trailing
            // entries are not written.
            System.IO.File.WriteAllLines(fileName, lines.Take((int)(nVoxel + 2)));
        }
        #endregion

        #region Overritting 
        /// <summary>
        /// Builds bold and color tags for a rich-text display. Metadata must be set, as Setup
        /// ensures, and the voxel count covers all frames.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(Metadata.ToString());
            sb.AppendLine("<b>Data Size:</b> X[<color=#90EE90>" + SizeX.ToString() + "</color>] Y[<color=#90EE90>" + SizeY.ToString() + "</color>] Z[<color=#90EE90>" + SizeZ.ToString() + "</color>] T[<color=#90EE90>" + SizeT.ToString() + "</color>]");
            sb.AppendLine("<b>Position:</b> X[<color=#90EE90>" + Position[0].ToString("0.000") + "</color>] Y[<color=#90EE90>" + Position[1].ToString("0.000") + "</color>] Z[<color=#90EE90>" + Position[2].ToString("0.000") + "</color>]");
            sb.AppendLine("<b>Voxel Size:</b> X[<color=#90EE90>" + VoxelSizeX.ToString("0.000") + "</color>] Y[<color=#90EE90>" + VoxelSizeY.ToString("0.000") + "</color>] Z[<color=#90EE90>" + VoxelSizeZ.ToString("0.000") + "</color>]");
            sb.AppendLine("<b>Rotation Matrix:</b>\r\n<color=#90EE90>" + Orientation.ToString() + "</color>");
            sb.AppendLine("<b>Voxel Count:</b> <color=#90EE90>" + Count.ToString() + "</color>");
            sb.AppendLine("<b>Voxel Volume:</b> <color=#90EE90>" + VoxelVolume.ToString() + "</color> mm³");
            return sb.ToString();
        }
        #endregion
    }
}
