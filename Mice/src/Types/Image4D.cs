/*
 * Abstract base for voxel images of up to four axes (X, Y, Z and time T) that holds grid sizes,
 * voxel spacing, world position, orientation, per-frame metadata and frame time offsets. Setup
 * must run first: it fills the geometry and calls Updatedimensions, which caches the plane and
 * volume counts and the voxel-to-world transform that the coordinate methods use. Voxels live in
 * one linear array with X varying fastest, then Y, Z and T. Every index helper, slice or frame
 * offset and buffer copy here depends on that layout. Data goes to ITK as pinned managed arrays
 * that are imported and then made unique, and comes back through SetupITKCopy, which builds an
 * empty image from the ITK geometry, followed by a CopyVoxels overload. Element-wise float
 * arithmetic, SHA-256 style checksums, text point export, VTK conversions and ITK-based padding
 * and resampling are built on these pieces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using itk.simple;
using Kitware.VTK;
using Mice.LinearAlgebra;
using Vector3 = Mice.LinearAlgebra.Vector3;
using Mice.Utility;
using Mice.Utility.ITK;

namespace Mice.Types
{
    /// <summary>
    /// This class describes 1D,2D,3D, or 4D image where each voxel has value
    /// of generic type, eg. float.
    /// </summary>

    abstract class Image4D
    {
        #region Getter Setter

        /// <summary>
        /// Per-frame metadata; Setup fits it so that MetaNodes ends up with exactly SizeT entries
        /// named "1" to SizeT.
        /// </summary>
        public MetaData Metadata { get; set; }

        /// <summary>
        /// Set by Setup from GenerateUID, so every Setup call gives the image a new decimal-digit
        /// identifier, even when the geometry is unchanged.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Name of image.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Number of elements in voxel array.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Number of voxels on XY plane.
        /// </summary>
        public int CountXY { get; private set; }

        /// <summary>
        /// Number of voxels on XZ plane.
        /// </summary>
        public int CountXZ { get; private set; }

        /// <summary>
        /// Number of voxels on YZ plane.
        /// </summary>
        public int CountYZ { get; private set; }

        /// <summary>
        /// Number of voxels in volume.
        /// </summary>
        public int CountVolume { get; private set; }

        /// <summary>
        /// Time of each dynamic from image aquisition
        /// </summary>
        public TimeSpan[] TimeOffset { get; private set; }

        /// <summary>
        /// Volume of voxels in mm3.
        /// </summary>
        public double VoxelVolume { get; private set; }

        /// <summary>
        /// Number of voxels in dimension X, inside the volume.
        /// </summary>
        public int SizeX { get; private set; }

        /// <summary>
        /// Number of voxels in dimension Y, inside the volume.
        /// </summary>
        public int SizeY { get; private set; }

        /// <summary>
        /// Number of voxels in dimension Z, inside the volume.
        /// </summary>
        public int SizeZ { get; private set; }

        /// <summary>
        /// Number of dynamics.
        /// </summary>
        public int SizeT { get; private set; }

        /// <summary>
        /// Number of voxels in each dimension.
        /// </summary>
        public int[] Size { get { return new int[3] { SizeX, SizeY, SizeZ }; } }

        /// <summary>
        /// Position of the point cloud. Positive coordinates as in Cartesian coordinates.
        /// </summary>
        public Vector3 Position { get; private set; }

        /// <summary>
        /// 3x3 Normalized orientation matrix of point cloud. Right handed coodinate system.
        /// Default is identity matrix.
        /// D * Orientation + Position = Positive position in dimension D
        /// </summary>
        public Matrix3 Orientation { get; private set; }

        /// <summary>
        /// Voxel size in X direction
        /// </summary>
        public double VoxelSizeX { get; private set; }

        /// <summary>
        /// Voxel size in Y direction
        /// </summary>
        public double VoxelSizeY { get; private set; }

        /// <summary>
        /// Voxel size in Z direction
        /// </summary>
        public double VoxelSizeZ { get; private set; }

        /// <summary>
        /// Bundles the three spacing values into a new Vector3 on each call, so changing the
        /// returned vector does not change the image.
        /// </summary>
        public Vector3 VoxelSize { get { return new Vector3(VoxelSizeX, VoxelSizeY, VoxelSizeZ); } }

        /// <summary>
        /// Column 0 of Orientation; DirectionY and DirectionZ below return columns 1 and 2 the same
        /// way.
        /// </summary>
        public Mice.LinearAlgebra.Vector3 DirectionX { get { return new Vector3(Orientation[0, 0], Orientation[1, 0], Orientation[2, 0]); } }

        public Mice.LinearAlgebra.Vector3 DirectionY { get { return new Vector3(Orientation[0, 1], Orientation[1, 1], Orientation[2, 1]); } }

        public Mice.LinearAlgebra.Vector3 DirectionZ { get { return new Vector3(Orientation[0, 2], Orientation[1, 2], Orientation[2, 2]); } }

        /// <summary>
        /// Midpoint of two opposite outer corners. GetCenterOfVoxel puts voxel centres at integer
        /// coordinates, so -0.5 and Size-0.5 are the outer voxel edges. Example: SizeX 4, spacing
        /// 2, identity orientation and Position 0 put the x edges at -1 and 7, so the centre x is
        /// 3.
        /// </summary>
        public Mice.LinearAlgebra.Vector3 Center 
        { 
            get 
            {
                Vector3 f = GetCenterOfVoxel(-0.5, -0.5, -0.5);
                Vector3 s = GetCenterOfVoxel(SizeX - 0.5, SizeY - 0.5, SizeZ - 0.5);
                
                return  (f+s)/2.0;
            } 
        }

        /// <summary>
        /// Six face centres, each the midpoint of two VerticesBounds corners lying diagonally
        /// across one face, in the order xMin, xMax, yMin, yMax, zMin, zMax faces. The index pairs
        /// only work with the corner order that VerticesBounds builds.
        /// </summary>
        public List<Vector3> VerticesCenterPlanes
        {
            get
            {
                List<Vector3> verticies = VerticesBounds;
                List<Vector3> cp = new List<Vector3>();
                cp.Add((verticies[0] + verticies[4]) / 2d);
                cp.Add((verticies[1] + verticies[7]) / 2d);
                cp.Add((verticies[0] + verticies[6]) / 2d);
                cp.Add((verticies[3] + verticies[7]) / 2d);
                cp.Add((verticies[0] + verticies[2]) / 2d);
                cp.Add((verticies[5] + verticies[7]) / 2d);
                
                return cp;
            }
        }

        /// <summary>
        /// Eight world-space corners of the outer voxel edges in a fixed order: the four zMin
        /// corners go (min,min), (max,min), (max,max), (min,max) in x,y, followed by
        /// (xMin,yMax,zMax), (xMin,yMin,zMax), (xMax,yMin,zMax) and (xMax,yMax,zMax).
        /// VerticesCenterPlanes reads these by index.
        /// </summary>
        public List<Mice.LinearAlgebra.Vector3> VerticesBounds
        {
            get
            {
                double xMin = -0.5, xMax = SizeX - 0.5, yMin = -0.5, yMax = SizeY - 0.5, zMin = -0.5, zMax = SizeZ - 0.5;
                List<Vector3> verticies = new List<Vector3>();

                verticies.Add(GetCenterOfVoxel(xMin, yMin, zMin));
                verticies.Add(GetCenterOfVoxel(xMax, yMin, zMin));
                verticies.Add(GetCenterOfVoxel(xMax, yMax, zMin));
                verticies.Add(GetCenterOfVoxel(xMin, yMax, zMin));
                verticies.Add(GetCenterOfVoxel(xMin, yMax, zMax));
                verticies.Add(GetCenterOfVoxel(xMin, yMin, zMax));
                verticies.Add(GetCenterOfVoxel(xMax, yMin, zMax));
                verticies.Add(GetCenterOfVoxel(xMax, yMax, zMax));

                return verticies;
            }
        }

        /// <summary>
        /// The first and last corners of the volume, the same pair that Center averages.
        /// </summary>
        public List<Mice.LinearAlgebra.Vector3> VerticesDiagonal
        {
            get
            {
                List<Vector3> verticies = new List<Vector3>();

                verticies.Add(GetCenterOfVoxel(-0.5, -0.5, -0.5));
                verticies.Add(GetCenterOfVoxel(SizeX - 0.5, SizeY - 0.5, SizeZ - 0.5));

                return verticies;
            }
        }

        /// <summary>
        /// Transformation matrix between voxel array and world coordinates.
        /// </summary>
        private Matrix3 transform { get; set; }

        #endregion

        /// <summary>
        /// Image type enumerator.
        /// </summary>
        public enum ImageType { Mask = 0, Image, Complex, Vector };

        /// <summary>
        /// Axis selector whose values 0 to 3 follow the x, y, z, t argument order of GetVoxelIndex.
        /// </summary>
        public enum ImageDimension { X = 0, Y, Z, T };

        /// <summary>
        /// Plane selector; CountXY, CountXZ and CountYZ hold the voxel counts of these three
        /// planes.
        /// </summary>
        public enum ImagePlane { XY = 0, XZ, YZ };

        /// <summary>
        /// Gets voxels of the image in a byte array from different type of images
        /// pixels and convert the values as Float.
        /// </summary>
        public abstract byte[] GetByteArray();

        /// <summary>
        /// Precision-taking form of the serialisation. Each subclass decides what precision means.
        /// GetVoxelChecksum always passes 5, so that handling decides which value differences
        /// change the voxel checksum.
        /// </summary>
        public abstract byte[] GetByteArray(int precision);

        /// <summary>
        /// Initialize the image metadata, dimensions and geometry.
        /// </summary>
        public void Setup(string name, int sizeX, int sizeY, int sizeZ, int sizeT, double voxelSizeX, double voxelSizeY,
            double voxelSizeZ, Vector3 position, Matrix3 orientation, MetaData metaData = null, TimeSpan[] timeOffset = null)
        {
            // The ID is regenerated on every call. Sizes and spacing are stored before
            // Updatedimensions runs, because the cached counts and the transform are computed from
            // them.
            ID = GenerateUID();
            // Trim is called on name directly, so a null name throws at this point, after ID has
            // already been replaced.
            Name = name.Trim();

            // Copy data
            SizeX = sizeX;
            SizeY = sizeY;
            SizeZ = sizeZ;
            SizeT = sizeT;
            VoxelSizeX = voxelSizeX;
            VoxelSizeY = voxelSizeY;
            VoxelSizeZ = voxelSizeZ;
            // Position is stored as a clone, so later changes to the caller's vector do not move
            // this image.
            Position = position.Clone();
            // Orientation is cloned and passed through Matrix3.Round(8). IsGeometricallyEqual
            // compares Orientation with ==, so it compares these rounded values and not the raw
            // input.
            Orientation = orientation.Clone().Round(8);

            // Calculate image dimensions
            Updatedimensions();

            // A supplied MetaData goes through Clone before the fitting below renames nodes.
            // Without one, new MetaData(SizeT) is used, and it is then fitted like any other.
            if (metaData != null)
            {
                Metadata = metaData.Clone();
            }
            else
            {
                Metadata = new MetaData(SizeT);
            }

            // Fit metadata
            if (Metadata.MetaNodes.Length < SizeT)
            {
                // Too few nodes: the existing ones are placed first and renamed "1", "2", and so
                // on, then every remaining slot gets a clone of the last node with its own number.
                // Example: 2 nodes and SizeT 4 give names 1 and 2 from the originals and 3 and 4
                // as clones of node 2. If MetaNodes is empty, Last() throws
                // InvalidOperationException.
                MetaData newMetadata = new MetaData(SizeT);

                for (int i = 0; i < Metadata.MetaNodes.Length; i++)
                {
                    MetaNode metaData1 = Metadata.MetaNodes[i];
                    metaData1.Name = (i + 1).ToString();
                    newMetadata.MetaNodes[i] = metaData1;

                }

                // Cloned once so the loop below can rename it without touching the source node.
                // Each slot still receives a separate Clone, so the filled slots do not share one
                // object.
                MetaNode lastNode = Metadata.MetaNodes.Last().Clone();

                for (int i = Metadata.MetaNodes.Length; i < SizeT; i++)
                {
                    lastNode.Name = (i + 1).ToString();
                    newMetadata.MetaNodes[i] = lastNode.Clone();
                }

                Metadata = newMetadata;
            }
            // Too many nodes: only the first SizeT are kept, renamed 1 to SizeT, and the rest are
            // dropped. After both branches the node count equals SizeT.
            if (Metadata.MetaNodes.Length > SizeT)
            {
                MetaData newMetadata = new MetaData(SizeT);

                for (int i = 0; i < sizeT; i++)
                {
                    var metaData1 = Metadata.MetaNodes[i];
                    metaData1.Name = (i + 1).ToString();
                    newMetadata.MetaNodes[i] = metaData1;

                }

                Metadata = newMetadata;
            }

            //
            // Fit time offset
            //
            if (timeOffset != null)
            {
                // Array.Clone gives an independent copy, because TimeSpan is a value type. The
                // copy keeps whatever length the caller passed, whatever SizeT is.
                TimeOffset = (TimeSpan[])timeOffset.Clone();
            }
            else
            {
                // Without offsets, frame i gets i seconds, so SizeT 3 gives 0 s, 1 s and 2 s.
                // ToItkImage later uses TimeOffset[1] as the time spacing of a 4D ITK image.
                TimeOffset = new TimeSpan[SizeT];

                for (int i = 0; i < SizeT; i++)
                {
                    TimeOffset[i] = new TimeSpan(0, 0, i);
                }
            }
        }

        /// <summary>
        /// Rotates the offset from Position by Orientation and adds Position back, so the result
        /// stays in world units around the same origin. It is a rotation about Position and not a
        /// conversion to voxel indices. With the identity orientation the point comes back
        /// unchanged.
        /// </summary>
        public Vector3 WorldPointToLocal(Vector3 point)
        {
            return Orientation * (point - Position) + Position;
        }

        /// <summary>
        /// Runs the single-point form on each point and returns a new list in the same order; the
        /// input list is not modified.
        /// </summary>
        public List<Vector3> WorldPointToLocal(List<Vector3> points)
        {
            List<Vector3> newPoints = new List<Vector3>();

            foreach (var point in points)
            {
                newPoints.Add(WorldPointToLocal(point));
            }

            return newPoints;
        }

        /// <summary>
        /// Only Position changes. The cached transform and the counts do not depend on it, so
        /// Updatedimensions is not needed, and voxel-to-world calls use the new value on their next
        /// call.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            Position = position.Clone();
        }

        public void SetPosition(double x, double y, double z)
        {
            Position = new Vector3(x, y, z);
        }

        /// <summary>
        /// Updatedimensions must follow any spacing change, because VoxelVolume and the transform
        /// used by GetCenterOfVoxel are cached from the spacing.
        /// </summary>
        public void SetVoxelSize(double voxelSizeX, double voxelSizeY, double voxelSizeZ)
        {
            VoxelSizeX = voxelSizeX;
            VoxelSizeY = voxelSizeY;
            VoxelSizeZ = voxelSizeZ;
            Updatedimensions();
        }

        /// <summary>
        /// Unlike Setup, this stores the matrix without rounding. Updatedimensions then rebuilds
        /// the cached transform from it.
        /// </summary>
        public void SetOrientation(Matrix3 rotation)
        {
            Orientation = rotation.Clone();
            Updatedimensions();
        }

        /// <summary>
        /// Recomputes every cached value derived from sizes and spacing. The transform is
        /// (diag(spacing) × Orientation) transposed, so GetCenterOfVoxel maps voxel coordinate v to
        /// Orientationᵀ·diag(spacing)·v + Position. Example: with identity orientation and spacing
        /// (2,2,3), voxel (1,1,1) lies 2, 2 and 3 units from Position. Counts: SizeX 4, SizeY 5,
        /// SizeZ 6 and SizeT 2 give CountXY 20, CountVolume 120 and Count 240.
        /// </summary>
        private void Updatedimensions()
        {
            transform = (new Matrix3(VoxelSizeX,0,0,0,VoxelSizeY,0,0,0,VoxelSizeZ) * Orientation).Transpose();

            VoxelVolume = (VoxelSizeX * VoxelSizeY * VoxelSizeZ);

            CountXY = SizeX * SizeY;
            CountXZ = SizeX * SizeZ;
            CountYZ = SizeY * SizeZ;
            CountVolume = CountXY * SizeZ;
            Count = CountVolume * SizeT;
        }

        /// <summary>
        /// Builds the orientation from six direction cosines: entries 0 to 2 become row 0, entries
        /// 3 to 5 become row 1, and their cross product becomes row 2. The array must hold at least
        /// six values, or indexing throws.
        /// </summary>
        public static Matrix3 CosinesToMatrix(double[] cosines)
        {
            Matrix3 orientMat = new Matrix3();
            Vector3 xO, yO;

            //DICOM cosines with right handed Z axis vector convention at 3rd matrix row
            xO = new Vector3(cosines[0], cosines[1], cosines[2]);
            yO = new Vector3(cosines[3], cosines[4], cosines[5]);

            orientMat.SetRow(0, xO);
            orientMat.SetRow(1, yO);
            orientMat.SetRow(2, xO.CrossProduct(yO));

            return orientMat;
        }

        /// <summary>
        /// Same as CosinesToMatrix except that row 2 is the negated cross product. When the first
        /// two rows are orthonormal, the determinant becomes -1 instead of +1.
        /// </summary>
        public static Matrix3 CosinesToMatrixFlip(double[] cosines)
        {
            Matrix3 orientMat = new Matrix3();
            Vector3 xO, yO;

            xO = new Vector3(cosines[0], cosines[1], cosines[2]);
            yO = new Vector3(cosines[3], cosines[4], cosines[5]);

            orientMat.SetRow(0, xO);
            orientMat.SetRow(1, yO);
            orientMat.SetRow(2, -xO.CrossProduct(yO));

            return orientMat;
        }

        /// <summary>
        /// Uses the three vectors directly as rows. No cross product is computed, so the caller
        /// supplies the third row.
        /// </summary>
        public static Matrix3 CosinesToMatrix(Vector3 rowVector, Vector3 colVector, Vector3 normalVector)
        {
            Matrix3 orientMat = new Matrix3();

            orientMat.SetRow(0, rowVector);
            orientMat.SetRow(1, colVector);
            orientMat.SetRow(2, normalVector);

            return orientMat;
        }

        /// <summary>
        /// True only when every listed image passes IsGeometricallyEqual(Image4D). It stops at the
        /// first mismatch, and an empty list returns true.
        /// </summary>
        public bool IsGeometricallyEqual(List<Image4D> images)
        {
            foreach (var image in images)
            {
                if (!IsGeometricallyEqual(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same check for a List&lt;Image4DFloat&gt;. A separate overload is needed because a
        /// generic List of a subclass does not convert to List&lt;Image4D&gt;.
        /// </summary>
        public bool IsGeometricallyEqual(List<Image4DFloat> images)
        {
            foreach (var image in images)
            {
                if (!IsGeometricallyEqual(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same list check for masks, for the same generic-conversion reason.
        /// </summary>
        public bool IsGeometricallyEqual(List<Image4DBool> images)
        {
            foreach (var image in images)
            {
                if (!IsGeometricallyEqual(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same list check for complex images.
        /// </summary>
        public bool IsGeometricallyEqual(List<Image4DComplex> images)
        {
            foreach (var image in images)
            {
                if (!IsGeometricallyEqual(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same list check for Vector3 images.
        /// </summary>
        public bool IsGeometricallyEqual(List<Image4DVector3> images)
        {
            foreach (var image in images)
            {
                if (!IsGeometricallyEqual(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sizes are compared with ==, and spacing with exact double equality, so spacings that
        /// differ only by rounding count as different. Position and Orientation use the ==
        /// operators of Vector3 and Matrix3. Name, metadata and time offsets play no part.
        /// </summary>
        public bool IsGeometricallyEqual(Image4D image)
        {
            return (image.SizeX == SizeX && image.SizeY == SizeY && image.SizeZ == SizeZ
                && image.SizeT == SizeT && image.VoxelSizeX == VoxelSizeX
                && image.VoxelSizeY == VoxelSizeY && image.VoxelSizeZ == VoxelSizeZ
                && image.Position == Position && image.Orientation == Orientation);
        }

        /// <summary>
        /// Compares the four sizes of each image with this one's; spacing, position and orientation
        /// are ignored. An empty list returns true.
        /// </summary>
        public bool IsSizeCompatible4D(List<Image4D> images)
        {
            foreach (var image in images)
            {
                if (!IsSizeCompatible4D(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares every image with images[0], so the first test is the first image against
        /// itself. For an empty list the loop body never runs and the result is true.
        /// </summary>
        public static bool IsAllSizeCompatible4D(List<Image4D> images)
        {
            foreach (var image in images)
            {
                if (!IsSizeCompatible4D(image, images[0]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Instance size check for a list of float images; see the Image4D list overload.
        /// </summary>
        public bool IsSizeCompatible4D(List<Image4DFloat> images)
        {
            foreach (var image in images)
            {
                if (!IsSizeCompatible4D(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Static all-match size check for float images against the first element.
        /// </summary>
        public static bool IsAllSizeCompatible4D(List<Image4DFloat> images)
        {
            foreach (var image in images)
            {
                if (!IsSizeCompatible4D(image, images[0]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Instance size check for a list of masks.
        /// </summary>
        public bool IsSizeCompatible4D(List<Image4DBool> images)
        {
            foreach (var image in images)
            {
                if (!IsSizeCompatible4D(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Static all-match size check for masks.
        /// </summary>
        public static bool IsAllSizeCompatible4D(List<Image4DBool> images)
        {
            foreach (var image in images)
            {
                if (!IsSizeCompatible4D(image, images[0]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Instance size check for a list of Vector3 images.
        /// </summary>
        public bool IsSizeCompatible4D(List<Image4DVector3> images)
        {
            foreach (var image in images)
            {
                if (!IsSizeCompatible4D(image))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Static all-match size check for Vector3 images.
        /// </summary>
        public static bool IsAllSizeCompatible4D(List<Image4DVector3> images)
        {
            foreach (var image in images)
            {
                if (!IsSizeCompatible4D(image, images[0]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Real size of image in X dimension (mm).
        /// </summary>
        public double Width { get { return SizeX * VoxelSizeX; } }

        /// <summary>
        /// Real size of image in Y dimension (mm).
        /// </summary>
        public double Height { get { return SizeY * VoxelSizeY; } }

        /// <summary>
        /// Real size of image in Z dimension (mm).
        /// </summary>
        public double Depth { get { return SizeZ * VoxelSizeZ; } }

        /// <summary>
        /// All four axes must match; the list overloads call this for each element.
        /// </summary>
        public bool IsSizeCompatible4D(Image4D image)
        {
            return SizeX == image.SizeX && SizeY == image.SizeY && SizeZ == image.SizeZ && SizeT == image.SizeT;
        }

        /// <summary>
        /// SizeT is ignored, so images with different frame counts still pass.
        /// </summary>
        public bool IsSizeCompatible3D(Image4D image)
        {
            return SizeX == image.SizeX && SizeY == image.SizeY && SizeZ == image.SizeZ;
        }

        /// <summary>
        /// Only X and Y are compared, so images with different slice or frame counts still pass.
        /// </summary>
        public bool IsSizeCompatible2D(Image4D image)
        {
            return SizeX == image.SizeX && SizeY == image.SizeY;
        }

        /// <summary>
        /// Static form of the four-axis check; swapping the arguments gives the same result.
        /// </summary>
        public static bool IsSizeCompatible4D(Image4D image1, Image4D image2)
        {
            return image1.SizeX == image2.SizeX && image1.SizeY == image2.SizeY && image1.SizeZ == image2.SizeZ && image1.SizeT == image2.SizeT;
        }

        /// <summary>
        /// Static three-axis check that ignores SizeT.
        /// </summary>
        public static bool IsSizeCompatible3D(Image4D image1, Image4D image2)
        {
            return image1.SizeX == image2.SizeX && image1.SizeY == image2.SizeY && image1.SizeZ == image2.SizeZ;
        }

        /// <summary>
        /// Static check on X and Y only.
        /// </summary>
        public static bool IsSizeCompatible2D(Image4D image1, Image4D image2)
        {
            return image1.SizeX == image2.SizeX && image1.SizeY == image2.SizeY;
        }

        /// <summary>
        /// Linear index in the X-fastest layout. Example: SizeX 4, SizeY 5, SizeZ 6 (CountXY 20,
        /// CountVolume 120) turn (1,2,3,1) into 1 + 8 + 60 + 120 = 189. No bounds are checked.
        /// </summary>
        public int GetVoxelIndex(int x, int y, int z, int t)
        {
            return x + y * SizeX + z * CountXY + t * CountVolume;
        }

        /// <summary>
        /// Index within frame 0; adding GetFirstIndexFrame(t) moves it into frame t.
        /// </summary>
        public int GetVoxelIndex(int x, int y, int z)
        {
            return x + y * SizeX + z * CountXY;
        }

        /// <summary>
        /// Index within slice 0 of frame 0.
        /// </summary>
        public int GetVoxelIndex(int x, int y)
        {
            return x + y * SizeX;
        }

        /// <summary>
        /// Inverse of the four-argument form, returned as [x, y, z, t]. Continuing the example, 189
        /// gives t = 189/120 = 1, then z = 69/20 = 3, y = 9/4 = 2 and x = 1. A CountVolume, CountXY
        /// or SizeX of zero makes the integer division throw DivideByZeroException.
        /// </summary>
        public int[] GetVoxelIndex(int index)
        {
            int[] voxelIndex = new int[4];

            voxelIndex[3] = index / CountVolume;
            voxelIndex[2] = (index - voxelIndex[3] * CountVolume) / CountXY;
            voxelIndex[1] = (index - voxelIndex[3] * CountVolume - voxelIndex[2] * CountXY) / SizeX;
            voxelIndex[0] = (index - voxelIndex[3] * CountVolume - voxelIndex[2] * CountXY - voxelIndex[1] * SizeX);

            return voxelIndex;
        }

        /// <summary>
        /// Turns a point in the image's unrotated frame into integer voxel indices by flooring
        /// (point − Position)/spacing on each axis; Orientation is not used. Here Position acts as
        /// the corner of voxel 0, whereas GetHitVoxel rounds so that Position is a voxel centre.
        /// Example: Position 0, spacing 2 and x = 5 give floor(2.5) = 2.
        /// </summary>
        public Vector3 GetHitVoxelLocal(Vector3 point)
        {
            //ITK is looking into the point cloud but point cloud is not rotated thus local rotation has to used
            int[] voxel = new int[3];

            voxel[0] = (int)Math.Floor((point[0] - Position[0]) / VoxelSizeX);
            voxel[1] = (int)Math.Floor((point[1] - Position[1]) / VoxelSizeY);
            voxel[2] = (int)Math.Floor((point[2] - Position[2]) / VoxelSizeZ);

            // Each axis is tested on its own, so a point outside only in X gives (-1, y, z).
            // Callers must check every component for -1.
            if (voxel[0] < 0 || voxel[0] > SizeX - 1)
            {
                voxel[0] = -1;
            }

            if (voxel[1] < 0 || voxel[1] > SizeY - 1)
            {
                voxel[1] = -1;
            }

            if (voxel[2] < 0 || voxel[2] > SizeZ - 1)
            {
                voxel[2] = -1;
            }

            return new Vector3(voxel[0], voxel[1], voxel[2]);
        }

        /// <summary>
        /// Same flooring as GetHitVoxelLocal without the range test, so components can be negative
        /// or reach Size and beyond.
        /// </summary>
        public Vector3 GetHitVoxelLocalNoLimit(Vector3 point)
        {
            //ITK is looking into the point cloud but point cloud is not rotated thus local rotation has to used
            int[] voxel = new int[3];

            voxel[0] = (int)Math.Floor((point[0] - Position[0]) / VoxelSizeX);
            voxel[1] = (int)Math.Floor((point[1] - Position[1]) / VoxelSizeY);
            voxel[2] = (int)Math.Floor((point[2] - Position[2]) / VoxelSizeZ);

            return new Vector3(voxel[0], voxel[1], voxel[2]);
        }

        /// <summary>
        /// Casts the world hit point into voxel coordinate value.
        /// </summary>
        /// <param name="machinepoint">World coordinate.</param>
        /// <returns>Voxel coordinate.</returns>
        public Vector3 GetHitVoxel(Vector3 machinepoint)
        {
            //ITK is looking into the point cloud but point cloud is not rotated thus local rotation has to used
            Vector3 point = Orientation * (machinepoint - Position);

            //
            // You should realize that the center of voxel (0,0,0) is at (VoxelSizeX/2,VoxelSizeY,VoxelSizeZ/2) position,
            // i.e. you need to translate a half of each voxel size to center around origin (0,0)
            //
            return new Vector3(Math.Floor((point[0] / VoxelSizeX) + 0.5), Math.Floor((point[1] / VoxelSizeY) + 0.5), Math.Floor((point[2] / VoxelSizeZ) + 0.5));
        }

        /// <summary>
        /// Start index of each frame in the linear array: 0, CountVolume, 2·CountVolume and so on.
        /// CountVolume 120 with SizeT 3 gives 0, 120 and 240.
        /// </summary>
        public static int[] GetStartIndexAllFrames(Image4D image)
        {
            int[] indices = new int[image.SizeT];

            for (int i = 0; i < image.SizeT; i++)
			{
                indices[i] = GetFirstIndexFrame(image,i);
			}

            return indices;
        }

        /// <summary>
        /// Instance form of the same list of frame start indices.
        /// </summary>
        public int[] GetStartIndexAllFrames()
        {
            int[] indices = new int[SizeT];

            for (int i = 0; i < SizeT; i++)
            {
                indices[i] = GetFirstIndexFrame(i);
            }

            return indices;
        }

        /// <summary>
        /// Frame f starts at CountVolume·f because whole volumes are stored one after another, with
        /// T as the slowest axis.
        /// </summary>
        public static int GetFirstIndexFrame(Image4D image, int frame)
        {
            return image.CountVolume * frame;
        }

        /// <summary>
        /// Slice s of frame 0 starts at CountXY·s; add GetFirstIndexFrame to reach the same slice
        /// in a later frame.
        /// </summary>
        public static int GetFirstIndexSlice(Image4D image, int slice)
        {
            return image.CountXY * slice;
        }

        /// <summary>
        /// Instance form of the frame start.
        /// </summary>
        public int GetFirstIndexFrame(int frame)
        {
            return CountVolume * frame;
        }

        /// <summary>
        /// Instance form of the slice start within frame 0.
        /// </summary>
        public int GetFirstIndexSlice(int slice)
        {
            return CountXY * slice;
        }

        /// <summary>
        /// Inclusive last index of a frame: with CountVolume 120, frame 1 ends at 239.
        /// </summary>
        public static int GetLastIndexFrame(Image4D image, int frame)
        {
            return image.CountVolume * frame + image.CountVolume - 1;
        }

        /// <summary>
        /// Inclusive last index of a slice: with CountXY 20, slice 2 ends at 59.
        /// </summary>
        public static int GetLastIndexSlice(Image4D image, int slice)
        {
            return image.CountXY * slice + image.CountXY - 1;
        }

        /// <summary>
        /// Instance form of the inclusive frame end.
        /// </summary>
        public int GetLastIndexFrame(int frame)
        {
            return CountVolume * frame + CountVolume - 1;
        }

        /// <summary>
        /// Instance form of the inclusive slice end.
        /// </summary>
        public int GetLastIndexSlice(int slice)
        {
            return CountXY * slice + CountXY - 1;
        }

        /// <summary>
        /// Unrotated position: the index scaled by spacing plus Position, with no Orientation
        /// applied, so voxel (0,0,0) sits at Position.
        /// </summary>
        public Vector3 GetCenterOfVoxelLocal(int x, int y, int z)
        {
            // Coordinate = Voxel Size * Voxel coords
            return new Vector3(x * VoxelSizeX, y * VoxelSizeY, z * VoxelSizeZ) + Position;
        }

        /// <summary>
        /// Decodes a volume index as x = index % SizeX, y = (index / SizeX) % SizeY and z = (index
        /// / CountXY) % SizeZ. Example: SizeX 4 and CountXY 20 turn index 27 into (3, 1, 1). Only
        /// an index greater than CountVolume throws.
        /// </summary>
        public Vector3 GetCenterOfVoxelLocal(int index)
        {
            if (index > CountVolume)
            {
                throw new Exception("Index is outside image volume.");
            }

            return GetCenterOfVoxelLocal(index % SizeX, (index / SizeX) % SizeY, (index / CountXY) % SizeZ);
        }

        /// <summary>
        /// World position of a voxel centre through the cached transform. Integer coordinates are
        /// centres, so the volume's outer edges lie at -0.5 and Size-0.5, the values that Center
        /// and VerticesBounds pass in.
        /// </summary>
        public Vector3 GetCenterOfVoxel(int x, int y, int z)
        {
            // Return real world coordinates
            // Real = Transform * Voxel coords
            return transform * new Vector3(x, y, z) + Position;

        }

        /// <summary>
        /// Converts voxel index into real coordinates
        /// </summary>
        /// <param name="x">Double type to be able use floating values</param>
        /// <param name="y">Double type to be able use floating values</param>
        /// <param name="z">Double type to be able use floating values</param>
        /// <returns></returns>
        public Vector3 GetCenterOfVoxel(double x, double y, double z)
        {
            // Return real world coordinates
            // Real = Transform * Voxel coords

            return transform * new Vector3(x, y, z) + Position;

        }

        /// <summary>
        /// Same mapping for a Vector3 of voxel coordinates, which may be fractional.
        /// </summary>
        public Vector3 GetCenterOfVoxel(Vector3 v)
        {
            return transform * v + Position;
        }

        /// <summary>
        /// Same index decoding as GetCenterOfVoxelLocal(int), but through the transform, so
        /// Orientation and spacing are both applied. The point-file writers walk indices 0 to
        /// CountVolume−1 through this.
        /// </summary>
        public Vector3 GetCenterOfVoxel(int index)
        {
            if (index > CountVolume)
            {
                throw new Exception("Index is outside image volume.");
            }

            return GetCenterOfVoxel(index % SizeX, (index / SizeX) % SizeY, (index / CountXY) % SizeZ);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="index">Voxel index.</param>
        /// <param name="timeSeries">True: Point index; False: Image index.</param>
        /// <returns></returns>
        public Vector3 GetCenterOfVoxel(int index, bool timeSeries)
        {
            // Both branches decode the index identically and differ only in the bound. With
            // timeSeries the index may run up to Count, and the % SizeZ on z folds every frame
            // onto the same grid. Example: 120 + 27 = 147 gives x = 3, y = 36 % 5 = 1 and z = 7 %
            // 6 = 1, the same point as index 27.
            if (timeSeries)
            {
                if (index > Count)
                {
                    throw new Exception("Index is outside image volume.");
                }

                return GetCenterOfVoxel(index % SizeX, (index / SizeX) % SizeY, (index / CountXY) % SizeZ);
            }
            else
            {
                if (index > CountVolume)
                {
                    throw new Exception("Index is outside image volume.");
                }

                return GetCenterOfVoxel(index % SizeX, (index / SizeX) % SizeY, (index / CountXY) % SizeZ);
            }


        }

        #region Image arithmetics static functions

        /// <summary>
        /// Returns image that has value of absolute value of corresponding image.
        /// </summary>
        /// <param name="image">Image to be absolute value.</param>
        /// <returns></returns>
        public static Image4DFloat Abs(Image4DFloat image)
        {
            // The result comes from image.CloneEmpty() and is filled over all Count elements,
            // every frame included; the input is only read.
            Image4DFloat result = image.CloneEmpty();

            for (int i = 0; i < image.Count; i++)
            {
                result[i] = (float)Math.Abs(image[i]);
            }

            return result;
        }

        /// <summary>
        /// Adds one image to another.
        /// </summary>
        /// <param name="a">First image to be added.</param>
        /// <param name="b">Second image to be added.</param>
        /// <returns></returns>
        public static Image4DFloat Add(Image4DFloat a, Image4DFloat b)
        {
            // Element-wise float sum over a.Count elements. b is read at the same linear indices,
            // so it needs at least that many elements in the same layout, which IsSizeCompatible4D
            // can confirm. Overflow gives infinity, not an exception.
            Image4DFloat result = a.CloneEmpty();

            for (int i = 0; i < a.Count; i++)
            {
                result[i] = a[i] + b[i];
            }

            return result;
        }

        /// <summary>
        /// Adds the specified value to image.
        /// </summary>
        /// <param name="a">Image to be operated.</param>
        /// <param name="b">Value to be added.</param>
        /// <returns></returns>
        public static Image4DFloat Add(Image4DFloat a, float b)
        {
            // Adds the same scalar to every element of every frame.
            Image4DFloat result = a.CloneEmpty();

            for (int i = 0; i < a.Count; i++)
            {
                result[i] = a[i] + b;
            }

            return result;
        }

        /// <summary>
        /// Returns image where each element that has value equal 
        /// or greater than one is rounded to next integer.
        /// </summary>
        /// <param name="image">Source image.</param>
        /// <returns></returns>
        public static Image4DFloat Ceiling(Image4DFloat image)
        {
            // Math.Ceiling rounds toward positive infinity, so 1.2 becomes 2 and -1.2 becomes -1,
            // before the cast back to float.
            Image4DFloat result = image.CloneEmpty();

            for (int i = 0; i < image.Count; i++)
            {
                result[i] = (float)Math.Ceiling(image[i]);
            }

            return result;
        }

        /// <summary>
        /// Divides one image with another.
        /// </summary>
        /// <param name="a">Image to be divided.</param>
        /// <param name="b">Image to be divide by.</param>
        /// <returns></returns>
        public static Image4DFloat Divide(Image4DFloat a, Image4DFloat b)
        {
            // Float division: a zero in b gives infinity, or NaN for 0/0, instead of an exception.
            // b must share a's layout.
            Image4DFloat result = a.CloneEmpty();

            for (int i = 0; i < a.Count; i++)
            {
                result[i] = a[i] / b[i];
            }

            return result;
        }

        /// <summary>
        /// Divides image by specific value.
        /// </summary>
        /// <param name="a">Image to be divided.</param>
        /// <param name="b">Divisor.</param>
        /// <returns></returns>
        public static Image4DFloat Divide(Image4DFloat a, float b)
        {
            // A divisor of 0 turns every element into ±infinity, or NaN where the element is 0,
            // without throwing.
            Image4DFloat result = a.CloneEmpty();

            for (int i = 0; i < a.Count; i++)
            {
                result[i] = a[i] / b;
            }

            return result;
        }

        /// <summary>
        /// Returns image where each element is rounded to smaller integer value.
        /// </summary>
        /// <param name="image">Image to be floored.</param>
        /// <returns></returns>
        public static Image4DFloat Floor(Image4DFloat image)
        {
            // Math.Floor rounds toward negative infinity, so 1.7 becomes 1 and -1.2 becomes -2.
            Image4DFloat result = image.CloneEmpty();

            for (int i = 0; i < image.Count; i++)
            {
                result[i] = (float)Math.Floor(image[i]);
            }

            return result;
        }

        /// <summary>
        /// Multiplies one image with another.
        /// </summary>
        /// <param name="a">Image to be multiplied.</param>
        /// <param name="b">Image to be multiplied with.</param>
        /// <returns></returns>
        public static Image4DFloat Multiply(Image4DFloat a, Image4DFloat b)
        {
            // Element-wise product over a.Count elements, with b read at the same indices.
            Image4DFloat result = a.CloneEmpty();

            for (int i = 0; i < a.Count; i++)
            {
                result[i] = a[i] * b[i];
            }

            return result;
        }

        /// <summary>
        /// Multiplies image with specific value.
        /// </summary>
        /// <param name="a">Image to be multiplied.</param>
        /// <param name="b">Value to be multiplied with.</param>
        /// <returns></returns>
        public static Image4DFloat Multiply(Image4DFloat a, float b)
        {
            // Scales every element of every frame by the same factor.
            Image4DFloat result = a.CloneEmpty();

            for (int i = 0; i < a.Count; i++)
            {
                result[i] = a[i] * b;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Gets geometry data in as a byte array.
        /// </summary>
        private byte[] GetGeometryByteArray()
        {
            // Serialises the geometry in a fixed order: four int sizes, three double spacings,
            // three position values, the nine Orientation entries, then the Ticks of each
            // TimeOffset. BitConverter writes 4 bytes per int and 8 per double or long, so the
            // fixed part is 16 + 24 + 24 + 72 = 136 bytes plus 8 per frame, in the machine's byte
            // order.
            List<byte> bytes = new List<byte>();

            bytes.AddRange(BitConverter.GetBytes(SizeX));
            bytes.AddRange(BitConverter.GetBytes(SizeY));
            bytes.AddRange(BitConverter.GetBytes(SizeZ));
            bytes.AddRange(BitConverter.GetBytes(SizeT));
            bytes.AddRange(BitConverter.GetBytes(VoxelSizeX));
            bytes.AddRange(BitConverter.GetBytes(VoxelSizeY));
            bytes.AddRange(BitConverter.GetBytes(VoxelSizeZ));
            bytes.AddRange(BitConverter.GetBytes(Position[0]));
            bytes.AddRange(BitConverter.GetBytes(Position[1]));
            bytes.AddRange(BitConverter.GetBytes(Position[2]));
            // Orientation is written column by column, starting with [0,0], [1,0], [2,0]. Changing
            // this order changes every geometry checksum.
            bytes.AddRange(BitConverter.GetBytes(Orientation[0, 0]));
            bytes.AddRange(BitConverter.GetBytes(Orientation[1, 0]));
            bytes.AddRange(BitConverter.GetBytes(Orientation[2, 0]));
            bytes.AddRange(BitConverter.GetBytes(Orientation[0, 1]));
            bytes.AddRange(BitConverter.GetBytes(Orientation[1, 1]));
            bytes.AddRange(BitConverter.GetBytes(Orientation[2, 1]));
            bytes.AddRange(BitConverter.GetBytes(Orientation[0, 2]));
            bytes.AddRange(BitConverter.GetBytes(Orientation[1, 2]));
            bytes.AddRange(BitConverter.GetBytes(Orientation[2, 2]));

            // Frame timing is part of the bytes, so two images on the same grid but with different
            // time offsets get different geometry checksums.
            foreach (var t in TimeOffset)
            {
                bytes.AddRange(BitConverter.GetBytes(t.Ticks));
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Hashes GetByteArray(5), so the result depends on how each subclass serialises at that
        /// precision. Name, metadata and geometry are excluded.
        /// </summary>
        public string GetVoxelChecksum()
        {
            return Utility.Settings.CryptoHelper.ComputeSha256Hash(GetByteArray(5));
        }

        /// <summary>
        /// Geometry-only hash; voxel values, name and metadata do not affect it.
        /// </summary>
        public string GetGeometryChecksum()
        {
            return Utility.Settings.CryptoHelper.ComputeSha256Hash(GetGeometryByteArray());
        }

        /// <summary>
        /// Hashes Name joined with Metadata.ToString() as ASCII. Encoding.ASCII replaces non-ASCII
        /// characters with '?', so names that differ only in such characters hash the same.
        /// </summary>
        public string GetMetadataChecksum()
        {
            return Utility.Settings.CryptoHelper.ComputeSha256Hash(Encoding.ASCII.GetBytes(Name + Metadata.ToString()));

        }

        /// <summary>
        /// Hashes GetByteArray() followed by the geometry bytes. Name and metadata are left out,
        /// and since the parts are joined before hashing, the result cannot be rebuilt from the
        /// separate voxel and geometry checksums.
        /// </summary>
        public string GetCheckSum()
        {
            List<byte> data = GetByteArray().ToList();
            data.AddRange(GetGeometryByteArray());
            return Utility.Settings.CryptoHelper.ComputeSha256Hash(data.ToArray());
        }

        /// <summary>
        /// Exact double comparison, so spacings of 1.0 and 1.0000001 count as anisotropic.
        /// </summary>
        public bool IsotropicVoxels { get { return VoxelSizeX == VoxelSizeY && VoxelSizeY == VoxelSizeZ; } }

        /// <summary>
        /// Builds a decimal string from GUID bytes: both 8-byte halves of one new GUID printed as
        /// unsigned 64-bit numbers, then the second half of another new GUID. Each ulong prints up
        /// to 20 digits, so one pass gives at most 60, and shorter numbers give fewer. The loop
        /// starts over whenever the result is under 50 characters.
        /// </summary>
        private static string GenerateUID()
        {
            string id = "";
            byte[] b;

            while (id.Length < 50)
            {
                b = Guid.NewGuid().ToByteArray();
                id = BitConverter.ToUInt64(b, 0).ToString() + BitConverter.ToUInt64(b, 8).ToString();

                b = Guid.NewGuid().ToByteArray();
                id += BitConverter.ToUInt64(b, 8).ToString();
            }

            return id;
        }

        public static void WriteVoxelPointFile3D(Image4D image, string fileName, string outDir)
        {
            // outDir is created if it is missing but is not joined to fileName; the file is
            // written wherever fileName points. Only frame 0's CountVolume voxels are written.
            if (!Directory.Exists(outDir))
            {
                Directory.CreateDirectory(outDir);
            }

            // Two header lines, "point" and the point count, then one "x y z" line per voxel
            // centre. The invariant culture keeps the decimal separator a dot on every system.
            string[] lines = new string[image.CountVolume + 2];

            lines[0] = "point";
            lines[1] = image.CountVolume.ToString();

            for (int i = 0; i < image.CountVolume; i++)
            {
                var p = image.GetCenterOfVoxel(i);
                lines[i + 2] = p[0].ToString(CultureInfo.InvariantCulture) + " " + p[1].ToString(CultureInfo.InvariantCulture) + " " + p[2].ToString(CultureInfo.InvariantCulture);
            }

            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// Same layout as the 3D writer with only x and y on each line. Every voxel of the volume
        /// is still listed, and z is simply dropped.
        /// </summary>
        public static void WriteVoxelPointFile2D(Image4D image, string fileName, string outDir)
        {
            if (!Directory.Exists(outDir))
            {
                Directory.CreateDirectory(outDir);
            }

            string[] lines = new string[image.CountVolume + 2];

            lines[0] = "point";
            lines[1] = image.CountVolume.ToString();

            for (int i = 0; i < image.CountVolume; i++)
            {
                var p = image.GetCenterOfVoxel(i);
                lines[i + 2] = p[0].ToString(CultureInfo.InvariantCulture) + " " + p[1].ToString(CultureInfo.InvariantCulture);
            }

            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// Writes only voxels whose mask value is true. The mask is read at the same volume
        /// indices, so it must cover at least CountVolume elements.
        /// </summary>
        public static void WriteVoxelPointFile3D(Image4D image, string fileName, string outDir, Image4DBool mask)
        {
            if (!Directory.Exists(outDir))
            {
                Directory.CreateDirectory(outDir);
            }

            string[] lines = new string[image.CountVolume + 2];

            lines[0] = "point";

            // c counts the written points and also gives the next free text line, offset by the
            // two header lines.
            int c = 0;
            for (int i = 0; i < image.CountVolume; i++)
            {
                if (mask[i])
                {
                    var p = image.GetCenterOfVoxel(i);
                    lines[c + 2] = p[0].ToString(CultureInfo.InvariantCulture) + " " + p[1].ToString(CultureInfo.InvariantCulture) + " " + p[2].ToString(CultureInfo.InvariantCulture);

                    c++;
                }
            }

            // The count is known only after the loop, so the second header line is filled last.
            // Take(c + 2) then drops the unused null slots at the end of the array.
            lines[1] = c.ToString();

            File.WriteAllLines(fileName, lines.Take(c + 2));
        }

        /// <summary>
        /// Masked form of the 2D writer: x and y only, for voxels whose mask is true.
        /// </summary>
        public static void WriteVoxelPointFile2D(Image4D image, string fileName, string outDir, Image4DBool mask)
        {
            if (!Directory.Exists(outDir))
            {
                Directory.CreateDirectory(outDir);
            }

            string[] lines = new string[image.CountVolume + 2];

            lines[0] = "point";

            int c = 0;
            for (int i = 0; i < image.CountVolume; i++)
            {
                if (mask[i])
                {
                    var p = image.GetCenterOfVoxel(i);
                    lines[c + 2] = p[0].ToString(CultureInfo.InvariantCulture) + " " + p[1].ToString(CultureInfo.InvariantCulture);

                    c++;
                }
            }

            lines[1] = c.ToString();

            File.WriteAllLines(fileName, lines.Take(c + 2));
        }

        /// <summary>
        /// Formatted string containg the image information.
        /// </summary>
        public override string ToString()
        {
            // Labels and values are wrapped in <b> and <color> markup tags. Position and spacing
            // use the "0.000" format, which follows the current culture's decimal separator,
            // unlike the invariant-culture point files.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(Metadata.ToString());
            sb.AppendLine("<b>Data Size:</b> X[<color=#90EE90>" + SizeX + "</color>] Y[<color=#90EE90>" + SizeY + "</color>] Z[<color=#90EE90>" + SizeZ + "</color>] T[<color=#90EE90>" + SizeT + "</color>]");
            sb.AppendLine("<b>Position:</b> X[<color=#90EE90>" + Position[0].ToString("0.000") + "</color>] Y[<color=#90EE90>" + Position[1].ToString("0.000") + "</color>] Z[<color=#90EE90>" + Position[2].ToString("0.000") + "</color>]");
            sb.AppendLine("<b>Voxel Size:</b> X[<color=#90EE90>" + VoxelSizeX.ToString("0.000") + "</color>] Y[<color=#90EE90>" + VoxelSizeY.ToString("0.000") + "</color>] Z[<color=#90EE90>" + VoxelSizeZ.ToString("0.000") + "</color>]");
            sb.AppendLine("<b>Rotation Matrix:</b>\r\n<color=#90EE90>" + Orientation.ToString() + "</color>");
            sb.AppendLine("<b>Voxel Count:</b> <color=#90EE90>" + Count + "</color>");
            sb.AppendLine("<b>Voxel Volume:</b> <color=#90EE90>" + VoxelVolume + "</color> mm³");

            return sb.ToString();
        }

        /// <summary>
        /// Dispatches on the runtime type's full name, so only these four exact classes are
        /// handled. Any other type, including a subclass of one of them, reaches the exception.
        /// </summary>
        public Image ToItkImage()
        {
            switch (GetType().ToString())
            {
                case "Mice.Types.Image4DFloat":

                    return ToItkImage(this as Image4DFloat);

                case "Mice.Types.Image4DBool":

                    return ToItkImage(this as Image4DBool);

                case "Mice.Types.Image4DVector3":

                    return ToItkImage(this as Image4DVector3);

                case "Mice.Types.Image4DComplex":

                    return ToItkImage(this as Image4DComplex);

                default:
                    throw new Exception("Unknown image type.");
            }
        }

        /// <summary>
        /// Splits every complex voxel into separate real and imaginary float images, converts both
        /// to ITK, and merges them with RealAndImaginaryToComplexImageFilter. The values are cast
        /// to float, so precision beyond float is lost.
        /// </summary>
        private static Image ToItkImage(Image4DComplex image)
        {
            RealAndImaginaryToComplexImageFilter filter = new RealAndImaginaryToComplexImageFilter();

            Image4DFloat realImage = Image4DFloat.CloneEmpty(image);
            Image4DFloat imaginaryImage = Image4DFloat.CloneEmpty(image);

            for (int i = 0; i < image.Count; i++)
            {
                realImage[i] = (float)image[i].Real;
                imaginaryImage[i] = (float)image[i].Imaginary;
            }

            return filter.Execute(ToItkImage(realImage), ToItkImage(imaginaryImage));
        }

        /// <summary>
        /// Two paths: a single frame is imported straight from the pinned managed array, while a
        /// time series becomes a 4D ITK image filled voxel by voxel.
        /// </summary>
        private static Image ToItkImage(Image4DFloat image)
        {
            // Get array of data
            float[] data = image.GetArray();

            // Create handle to pin array in memory (this prevents garbage collector from moving array in memory)
            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);

            // Create pointer to pinned handle
            IntPtr dataPtr = dataHandle.AddrOfPinnedObject();

            Image image2 = null;

            // SizeT 1 gives a 3D ITK image. More frames give a 4D image whose fourth spacing is
            // TimeOffset[1] in seconds, so only the gap between the first two frames is kept.
            bool isTimeSeries = image.SizeT > 1;

            VectorUInt32 size = (!isTimeSeries) ? new VectorUInt32(new uint[] { 
                    (uint)image.SizeX, (uint)image.SizeY, (uint)image.SizeZ
                }) : new VectorUInt32(new uint[] { 
                    (uint)image.SizeX, (uint)image.SizeY, (uint)image.SizeZ, (uint)image.SizeT
                });

            VectorDouble voxelSizes = (!isTimeSeries) ? new VectorDouble(new double[] { image.VoxelSizeX, 
                    image.VoxelSizeY, image.VoxelSizeZ }) : new VectorDouble(new double[] { image.VoxelSizeX, 
                        image.VoxelSizeY, image.VoxelSizeZ, image.TimeOffset[1].TotalSeconds});

            if (!isTimeSeries)
            {
                // Create ITK image
                image2 = SimpleITK.ImportAsFloat(dataPtr, size, voxelSizes, new VectorDouble(image.Position.ToArray()), new VectorDouble(image.Orientation.ToArrayColumnMajor()));
                // ImportAsFloat wraps the pinned buffer. Copying into a new Image and calling
                // MakeUnique gives ITK its own data before the handle is freed at the end, after
                // which the garbage collector may move the array.
                image2 = new Image(image2);
                image2.MakeUnique();
            }
            else
            {
                // The 4D image is allocated empty and filled with SetPixelAsFloat, so the pinned
                // pointer is not used on this path.
                image2 = new Image(size, PixelIDValueEnum.sitkFloat32);

                image2.SetSpacing(voxelSizes);

                // The time axis gets origin 0.
                VectorDouble origin = new VectorDouble(new double[4] { image.Position[0], image.Position[1], image.Position[2], 0 });
                double[] dir = image.Orientation.ToArrayColumnMajor();
                // Embeds the column-major 3×3 direction into a 4×4: each run of three dir values
                // is followed by 0, and the last row is 0, 0, 0, 1, so time stays independent of
                // space.
                VectorDouble direction = new VectorDouble(new double[16] {
                    dir[0], dir[1], dir[2], 0,
                    dir[3], dir[4], dir[5], 0,
                    dir[6], dir[7], dir[8], 0,
                    0, 0, 0, 1
                });

                image2.SetOrigin(origin);
                image2.SetDirection(direction);

                for (int t = 0; t < image.SizeT; t++)
                {
                    // Frames run one after another, and each frame is parallel over X. Every task
                    // creates its own index4d, so threads do not share an index object.
                    Parallel.For(0, image.SizeX, (x, state) =>
                    {
                        VectorUInt32 index4d = new VectorUInt32(new uint[] { (uint)x, 0, 0, (uint)t });
                        VectorDouble vector = new VectorDouble(new double[3]);

                        for (int y = 0; y < image.SizeY; y++)
                        {
                            index4d[1] = (uint)y;

                            for (int z = 0; z < image.SizeZ; z++)
                            {
                                index4d[2] = (uint)z;


                                image2.SetPixelAsFloat(index4d, image[x, y, z, t]);
                            }
                        }
                    });
                }
            }

            // Free handle
            dataHandle.Free();

            return image2;
        }

        /// <summary>
        /// Imports SizeX·SizeY·SizeZ 8-bit values from the start of GetByteArray's result, with
        /// this image's spacing, position and column-major orientation.
        /// </summary>
        private static Image ToItkImage(Image4DBool image)
        {
            // Get array of data
            byte[] array = image.GetByteArray();

            // Create handle to pin array in memory (this prevents garbage collector from moving array in memory)
            GCHandle dataHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
            IntPtr dataPtr = dataHandle.AddrOfPinnedObject();

            // Create ITK image
            Image image2 = new Image(SimpleITK.ImportAsUInt8(dataPtr,
                new VectorUInt32(new uint[] {
                    (uint)image.SizeX, (uint)image.SizeY, (uint)image.SizeZ
                }),
                new VectorDouble(new double[] {
                    image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ
                }), new VectorDouble(image.Position.ToArray()), new VectorDouble(image.Orientation.ToArrayColumnMajor())));

            // As on the float path, MakeUnique runs while the array is still pinned, so the handle
            // can be freed afterwards.
            image2.MakeUnique();

            // Free handle
            dataHandle.Free();

            return image2;
        }

        /// <summary>
        /// No pinned import here: a 3D image of 64-bit float vectors is created, given spacing,
        /// origin and column-major direction, and filled voxel by voxel through the three-index
        /// indexer.
        /// </summary>
        private static Image ToItkImage(Image4DVector3 image)
        {
            Image image2 = new Image(new VectorUInt32(new uint[] {
                    (uint)image.SizeX, (uint)image.SizeY, (uint)image.SizeZ
                }), PixelIDValueEnum.sitkVectorFloat64);

            image2.SetSpacing(new VectorDouble(new double[] { image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ }));
            image2.SetOrigin(new VectorDouble(image.Position.ToArray()));
            image2.SetDirection(new VectorDouble(image.Orientation.ToArrayColumnMajor()));

            // Parallel over X with one index object per task. Each voxel is read from the indexer
            // three times, once per component.
            Parallel.For(0, image.SizeX, (x, state) =>
            {
                VectorUInt32 index = new VectorUInt32(new uint[] { (uint)x, 0, 0 });
                VectorDouble vector = new VectorDouble(new double[3]);

                for (int y = 0; y < image.SizeY; y++)
                {
                    index[1] = (uint)y;

                    for (int z = 0; z < image.SizeZ; z++)
                    {
                        index[2] = (uint)z;

                        vector[0] = image[x, y, z][0];
                        vector[1] = image[x, y, z][1];
                        vector[2] = image[x, y, z][2];

                        image2.SetPixelAsVectorFloat64(index, vector);
                    }
                }
            });

            return image2;
        }

        /// <summary>
        /// Only Image4DFloat is converted; every other runtime type throws.
        /// </summary>
        public Image ToItkImageInt32()
        {
            switch (GetType().ToString())
            {
                case "Mice.Types.Image4DFloat":

                    return ToItkImageInt32(this as Image4DFloat);

                default:
                    throw new Exception("Unknown image type.");
            }
        }

        /// <summary>
        /// Values are cast to int, which truncates toward zero, so 2.9 becomes 2 and -2.9 becomes
        /// -2. All Count values are converted, but the 3D import reads only the first
        /// SizeX·SizeY·SizeZ of them.
        /// </summary>
        private static Image ToItkImageInt32(Image4DFloat image)
        {
            int[] data = new int[image.Count];

            for (int i = 0; i < image.Count; i++)
            {
                data[i] = (int)image[i];
            }

            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);

            Image image2 = new Image(SimpleITK.ImportAsInt32(dataHandle.AddrOfPinnedObject(),
                new VectorUInt32(new uint[] {
                    (uint)image.SizeX, (uint)image.SizeY, (uint)image.SizeZ
                }),
                new VectorDouble(new double[] {
                    image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ
                }), new VectorDouble(image.Position.ToArray()), new VectorDouble(image.Orientation.ToArrayColumnMajor())));

            image2.MakeUnique();

            dataHandle.Free();

            return image2;
        }

        /// <summary>
        /// Imports one XY slice as a 3D image with Z size 1. The byte offset is (CountVolume·frame
        /// + CountXY·slice)·4 because each float takes 4 bytes. With CountVolume 120 and CountXY
        /// 20, frame 1 slice 2 starts at element 160, byte 640. The origin is the world centre of
        /// voxel (0,0,slice), so the slice keeps its place in space.
        /// </summary>
        public static Image ToItkImage(Image4DFloat image, int frame, int slice)
        {
            GCHandle dataHandle = GCHandle.Alloc(image.GetArray(), GCHandleType.Pinned);

            Image image2 = new Image(SimpleITK.ImportAsFloat(dataHandle.AddrOfPinnedObject() + ((image.CountVolume * frame) + (image.CountXY * slice)) * 4,
                new VectorUInt32(new uint[] {
                    (uint)image.SizeX, (uint)image.SizeY, 1
                }),
                new VectorDouble(new double[] {
                    image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ
                }), new VectorDouble(image.GetCenterOfVoxel(0, 0, slice).ToArray()), new VectorDouble(image.Orientation.ToArrayColumnMajor())));

            image2.MakeUnique();

            dataHandle.Free();

            return image2;
        }

        /// <summary>
        /// Float and mask images import only the requested frame. Vector3 and complex images ignore
        /// frame and convert as ToItkImage() does.
        /// </summary>
        public Image ToItkImage(int frame)
        {
            switch (GetType().ToString())
            {
                case "Mice.Types.Image4DFloat":

                    return ToItkImage(this as Image4DFloat, frame);

                case "Mice.Types.Image4DBool":

                    return ToItkImage(this as Image4DBool, frame);

                case "Mice.Types.Image4DVector3":

                    return ToItkImage(this as Image4DVector3);

                case "Mice.Types.Image4DComplex":

                    return ToItkImage(this as Image4DComplex);

                default:
                    throw new Exception("Unknown image type.");
            }
        }

        /// <summary>
        /// 2D-capable per-frame variant; only float images are supported, and all others throw.
        /// </summary>
        public Image ToItkImage(int frame, bool is2D)
        {
            switch (GetType().ToString())
            {
                case "Mice.Types.Image4DFloat":

                    return ToItkImage(this as Image4DFloat, frame, is2D);

                default:
                    throw new Exception("Unknown image type.");
            }
        }

        /// <summary>
        /// One ITK image per frame, in frame order, which is the order CopyVoxels(…,
        /// List&lt;Image&gt;) expects when copying back.
        /// </summary>
        public List<Image> ToItkImageList()
        {
            List<Image> list = new List<Image>();

            for (int i = 0; i < this.SizeT; i++)
            {
                list.Add(this.ToItkImage(i));
            }

            return list;
        }

        /// <summary>
        /// When is2D is set and SizeZ is 1, a true 2D image is imported with only X/Y size, spacing
        /// and origin. No direction is passed, so Orientation does not reach ITK. Otherwise it
        /// matches ToItkImage(image, frame). The single &amp; evaluates both sides but gives the
        /// same boolean result.
        /// </summary>
        private static Image ToItkImage(Image4DFloat image, int frame, bool is2D)
        {
            // Get array of data
            float[] data = image.GetArray();

            // Create handle to pin array in memory (this prevents garbage collector from moving array in memory)
            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            // Byte offset of the frame: CountVolume·frame floats at 4 bytes each.
            IntPtr dataPtr = dataHandle.AddrOfPinnedObject() + ((image.CountVolume * frame) * 4);

            Image image2 = new Image();

            if (is2D & image.SizeZ == 1)
            {

                image2 = SimpleITK.ImportAsFloat(dataPtr,
                    new VectorUInt32(new uint[] {
                    (uint)image.SizeX, (uint)image.SizeY
                }),
                    new VectorDouble(new double[] {
                    image.VoxelSizeX, image.VoxelSizeY
                }), new VectorDouble(new double[] { image.Position[0], image.Position[1]}.ToArray()));
            }
            else
            {

                // Create ITK image
                image2 = SimpleITK.ImportAsFloat(dataPtr,
                    new VectorUInt32(new uint[] {
                    (uint)image.SizeX, (uint)image.SizeY, (uint)image.SizeZ
                }),
                    new VectorDouble(new double[] {
                    image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ
                }), new VectorDouble(image.Position.ToArray()), new VectorDouble(image.Orientation.ToArrayColumnMajor()));
            }

            // The copy plus MakeUnique gives ITK its own buffer before the pin is released.
            image2 = new Image(image2);
            image2.MakeUnique();

            // Free handle
            dataHandle.Free();

            return image2;
        }

        /// <summary>
        /// Imports the block of CountVolume floats starting at element CountVolume·frame as a 3D
        /// image with this image's full geometry.
        /// </summary>
        private static Image ToItkImage(Image4DFloat image, int frame)
        {
            // Get array of data
            float[] data = image.GetArray();

            // Create handle to pin array in memory (this prevents garbage collector from moving array in memory)
            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr dataPtr = dataHandle.AddrOfPinnedObject() + ((image.CountVolume * frame) * 4);

            // Create ITK image
            Image image2 = new Image(SimpleITK.ImportAsFloat(dataPtr,
                new VectorUInt32(new uint[] {
                    (uint)image.SizeX, (uint)image.SizeY, (uint)image.SizeZ
                }),
                new VectorDouble(new double[] {
                    image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ
                }), new VectorDouble(image.Position.ToArray()), new VectorDouble(image.Orientation.ToArrayColumnMajor())));

            image2.MakeUnique();

            // Free handle
            dataHandle.Free();

            return image2;
        }

        /// <summary>
        /// No × 4 here, because the import reads 8-bit values and the byte offset equals the
        /// element offset CountVolume·frame.
        /// </summary>
        private static Image ToItkImage(Image4DBool image, int frame)
        {
            // Get array of data
            byte[] array = image.GetByteArray();

            // Create handle to pin array in memory (this prevents garbage collector from moving array in memory)
            GCHandle dataHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
            IntPtr dataPtr = dataHandle.AddrOfPinnedObject() + (image.CountVolume * frame);

            // Create ITK image
            Image image2 = new Image(SimpleITK.ImportAsUInt8(dataPtr,
                new VectorUInt32(new uint[] {
                    (uint)image.SizeX, (uint)image.SizeY, (uint)image.SizeZ
                }),
                new VectorDouble(new double[] {
                    image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ
                }), new VectorDouble(image.Position.ToArray()), new VectorDouble(image.Orientation.ToArrayColumnMajor())));

            image2.MakeUnique();

            // Free handle
            dataHandle.Free();

            return image2;
        }

        #region Pad

        /// <summary>
        /// Pad specified amout of voxels into filling valu with.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="value"></param>
        /// <param name="xLower"></param>
        /// <param name="yLower"></param>
        /// <param name="zLower"></param>
        /// <param name="xUpper"></param>
        /// <param name="yUpper"></param>
        /// <param name="zUpper"></param>
        /// <returns></returns>
        public static Image4DFloat Pad(Image4DFloat image, float value, int xLower, int yLower, int zLower, int xUpper, int yUpper, int zUpper)
        {
            // Pads through ITK. The image is converted with ToItkImage(), ConstantPadImageFilter
            // adds the given voxel counts below and above each axis filled with value, and
            // CopyVoxels rebuilds size, spacing, origin and direction from the padded result.
            // Example: SizeX 10 with xLower 2 and xUpper 3 gives SizeX 15. The counts are cast to
            // uint, so negative values wrap to large numbers.
            ConstantPadImageFilter filter = new ConstantPadImageFilter();

            filter.SetPadLowerBound(new VectorUInt32(new uint[] {
                    (uint)xLower, (uint)yLower, (uint)zLower
                }));

            filter.SetPadUpperBound(new VectorUInt32(new uint[] {
                    (uint)xUpper, (uint)yUpper, (uint)zUpper
                }));

            filter.SetConstant(value);

            return CopyVoxels(image, filter.Execute(image.ToItkImage()));
        }

        #endregion

        /// <summary>
        /// Creates a new Image having same properties of the parameter image.
        /// </summary>
        /// <param name="referenceImage">Reference image.</param>
        /// <param name="fromImage">ITK image.</param>
        /// <returns>A new image.</returns>
        private static Image4DFloat SetupITKCopy(Image4DFloat referenceImage, Image fromImage)
        {
            // Builds an empty float image from an ITK image's geometry. The direction length gives
            // the dimension: 4 entries fill the upper-left 2×2 and leave Z as identity, 9 fill the
            // whole 3×3, and any other length is read as a row-major 4×4 whose upper-left 3×3 sits
            // at indices 0–2, 4–6 and 8–10.
            VectorDouble origin = fromImage.GetOrigin();
            VectorDouble direction = fromImage.GetDirection();
            VectorDouble spacing = fromImage.GetSpacing();
            VectorUInt32 size = fromImage.GetSize();

            Matrix3 m = new Matrix3();

            if (direction.Count == 4)
            {
                m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = 0;
                m[1, 0] = direction[2]; m[1, 1] = direction[3]; m[1, 2] = 0;
                m[2, 0] = 0; m[2, 1] = 0; m[2, 2] = 1;
            }
            else if (direction.Count == 9)
            {
                m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
                m[1, 0] = direction[3]; m[1, 1] = direction[4]; m[1, 2] = direction[5];
                m[2, 0] = direction[6]; m[2, 1] = direction[7]; m[2, 2] = direction[8];
            }
            else
            {
                m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
                m[1, 0] = direction[4]; m[1, 1] = direction[5]; m[1, 2] = direction[6];
                m[2, 0] = direction[8]; m[2, 1] = direction[9]; m[2, 2] = direction[10];
            }

            // A fourth size component becomes SizeT; otherwise there is one frame. Offsets are i
            // times the fourth spacing, so 2.5 s gives 0, 2.5 and 5 s, which is the reverse of how
            // ToItkImage writes TimeOffset[1] as that spacing.
            int sizet = (size.Count == 4) ? (int)size[3] : 1;

            TimeSpan[] timeOffset = new TimeSpan[sizet];
            timeOffset[0] = TimeSpan.Zero;

            if (sizet > 1)
            {
                for (int i = 1; i < sizet; i++)
                {
                    timeOffset[i] = TimeSpan.FromSeconds(i * spacing[3]);
                }
            }

            // Missing axes default to size 1, spacing 1 and origin 0, so a 2D ITK image becomes a
            // one-slice volume.
            int[] sizeArray = new int[4] { 1, 1, 1, 1 };

            for (int i = 0; i < size.Count; i++)
            {
                sizeArray[i] = (int)size[i];
            }

            double[] spacingArray = new double[4] { 1, 1, 1, 1 };

            for (int i = 0; i < spacing.Count; i++)
            {
                spacingArray[i] = spacing[i];
            }

            double[] originArray = new double[4];

            for (int i = 0; i < origin.Count; i++)
            {
                originArray[i] = origin[i];
            }

            // The name comes from the reference and the metadata is reduced with CloneSingle,
            // while the grid and timing come entirely from the ITK image.
            return Image4DFloat.CreateEmpty(referenceImage.Name, sizeArray[0], sizeArray[1], sizeArray[2], sizet,
                spacingArray[0], spacingArray[1], spacingArray[2], new Vector3(originArray), m, referenceImage.Metadata.CloneSingle(), timeOffset);
        }

        /// <summary>
        /// Creates a new Image having same properties of the parameter image.
        /// </summary>
        /// <param name="referenceImage">Reference image.</param>
        /// <param name="fromImage">ITK image.</param>
        /// <returns>A new image.</returns>
        private static Image4DVector3 SetupITKCopy(Image4DVector3 referenceImage, Image fromImage)
        {
            // Reads nine direction entries and three sizes directly, so the ITK image must be 3D.
            // The result has one frame at time zero.
            VectorDouble origin = fromImage.GetOrigin();
            VectorDouble direction = fromImage.GetDirection();
            VectorDouble spacing = fromImage.GetSpacing();
            VectorUInt32 size = fromImage.GetSize();

            Matrix3 m = new Matrix3();
            m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
            m[1, 0] = direction[3]; m[1, 1] = direction[4]; m[1, 2] = direction[5];
            m[2, 0] = direction[6]; m[2, 1] = direction[7]; m[2, 2] = direction[8];

            return Image4DVector3.CreateEmpty(referenceImage.Name, (int)size[0], (int)size[1], (int)size[2], 1,
                spacing[0], spacing[1], spacing[2], new Vector3(origin.ToArray()), m, referenceImage.Metadata.CloneSingle(), new TimeSpan[1] { TimeSpan.Zero });
        }

        private static Image4DVector3 SetupITKCopy(Image4DVector3 referenceImage, Image fromImage, int sizeT)
        {
            // Keeps the reference's full Metadata and TimeOffset with sizeT frames. The frame-list
            // copy methods use this form to rebuild a time series from per-frame ITK images.
            VectorDouble origin = fromImage.GetOrigin();
            VectorDouble direction = fromImage.GetDirection();
            VectorDouble spacing = fromImage.GetSpacing();
            VectorUInt32 size = fromImage.GetSize();

            Matrix3 m = new Matrix3();
            m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
            m[1, 0] = direction[3]; m[1, 1] = direction[4]; m[1, 2] = direction[5];
            m[2, 0] = direction[6]; m[2, 1] = direction[7]; m[2, 2] = direction[8];

            return Image4DVector3.CreateEmpty(referenceImage.Name, (int)size[0], (int)size[1], (int)size[2], sizeT,
                spacing[0], spacing[1], spacing[2], new Vector3(origin.ToArray()), m, referenceImage.Metadata, referenceImage.TimeOffset);
        }

        private static Image4DFloat SetupITKCopy(Image4DFloat referenceImage, Image fromImage, int sizeT)
        {
            // Completes 2D ITK results from the reference: the missing Z origin, Z spacing and Z
            // size 1 are added, and a 4-entry direction is widened to nine entries, five of them
            // taken from the reference's column-major Orientation array. This lets 2D frames from
            // ToItkImage(frame, is2D) be copied back.
            VectorDouble origin = fromImage.GetOrigin();
            VectorDouble direction = fromImage.GetDirection();
            VectorDouble spacing = fromImage.GetSpacing();
            VectorUInt32 size = fromImage.GetSize();

            // Fix planar conditions
            if (origin.Count == 2)
            {
                // A planar origin takes its Z from the reference's Position.
                origin.Add(referenceImage.Position[2]);
            }

            if (direction.Count == 4)
            {
                var dOri = referenceImage.Orientation.ToArrayColumnMajor();

                direction = new VectorDouble { direction[0], direction[1], dOri[2],
                        direction[2], direction[3], dOri[5],
                        dOri[6], dOri[7], dOri[8] } ;
            }

            if (spacing.Count == 2)
            {
                spacing.Add(referenceImage.VoxelSizeZ);
            }

            if (size.Count == 2)
            {
                size.Add(1);
            }

            Matrix3 m = new Matrix3();
            m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
            m[1, 0] = direction[3]; m[1, 1] = direction[4]; m[1, 2] = direction[5];
            m[2, 0] = direction[6]; m[2, 1] = direction[7]; m[2, 2] = direction[8];

            return Image4DFloat.CreateEmpty(referenceImage.Name, (int)size[0], (int)size[1], (int)size[2], sizeT,
                spacing[0], spacing[1], spacing[2], new Vector3(origin.ToArray()), m, referenceImage.Metadata, referenceImage.TimeOffset);
        }

        private static Image4DBool SetupITKCopy(Image4DBool referenceImage, Image fromImage, int sizeT)
        {
            // Mask form of the sizeT overload. It expects a 3D ITK image and keeps the reference's
            // metadata and time offsets.
            VectorDouble origin = fromImage.GetOrigin();
            VectorDouble direction = fromImage.GetDirection();
            VectorDouble spacing = fromImage.GetSpacing();
            VectorUInt32 size = fromImage.GetSize();

            Matrix3 m = new Matrix3();
            m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
            m[1, 0] = direction[3]; m[1, 1] = direction[4]; m[1, 2] = direction[5];
            m[2, 0] = direction[6]; m[2, 1] = direction[7]; m[2, 2] = direction[8];

            return Image4DBool.CreateEmpty(referenceImage.Name, (int)size[0], (int)size[1], (int)size[2], sizeT,
                spacing[0], spacing[1], spacing[2], new Vector3(origin.ToArray()), m, referenceImage.Metadata, referenceImage.TimeOffset);
        }

        /// <summary>
        /// Creates a new Image having same properties of the parameter image.
        /// </summary>
        /// <param name="referenceImage">Reference image.</param>
        /// <param name="fromImage">ITK image.</param>
        /// <returns>A new image.</returns>
        private static Image4DComplex SetupITKCopyComplex(Image4DFloat referenceImage, Image fromImage)
        {
            // Single-frame complex image on the ITK grid, named after the float reference and
            // carrying its first-frame metadata.
            VectorDouble origin = fromImage.GetOrigin();
            VectorDouble direction = fromImage.GetDirection();
            VectorDouble spacing = fromImage.GetSpacing();
            VectorUInt32 size = fromImage.GetSize();

            Matrix3 m = new Matrix3();
            m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
            m[1, 0] = direction[3]; m[1, 1] = direction[4]; m[1, 2] = direction[5];
            m[2, 0] = direction[6]; m[2, 1] = direction[7]; m[2, 2] = direction[8];

            return Image4DComplex.CreateEmpty(referenceImage.Name, (int)size[0], (int)size[1], (int)size[2], 1,
                spacing[0], spacing[1], spacing[2], new Vector3(origin.ToArray()), m, referenceImage.Metadata.CloneSingle(), new TimeSpan[1] { TimeSpan.Zero });
        }

        private static Image4DComplex SetupITKCopyComplex(Image4DComplex referenceImage, Image fromImage)
        {
            // Same single-frame complex setup, with a complex reference.
            VectorDouble origin = fromImage.GetOrigin();
            VectorDouble direction = fromImage.GetDirection();
            VectorDouble spacing = fromImage.GetSpacing();
            VectorUInt32 size = fromImage.GetSize();

            Matrix3 m = new Matrix3();
            m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
            m[1, 0] = direction[3]; m[1, 1] = direction[4]; m[1, 2] = direction[5];
            m[2, 0] = direction[6]; m[2, 1] = direction[7]; m[2, 2] = direction[8];

            return Image4DComplex.CreateEmpty(referenceImage.Name, (int)size[0], (int)size[1], (int)size[2], 1,
                spacing[0], spacing[1], spacing[2], new Vector3(origin.ToArray()), m, referenceImage.Metadata.CloneSingle(), new TimeSpan[1] { TimeSpan.Zero });
        }

        private static Image4DBool SetupITKCopy(Image4DBool referenceImage, Image fromImage)
        {
            // Single-frame mask on the ITK grid, with first-frame metadata from the reference.
            VectorDouble origin = fromImage.GetOrigin();
            VectorDouble direction = fromImage.GetDirection();
            VectorDouble spacing = fromImage.GetSpacing();
            VectorUInt32 size = fromImage.GetSize();

            Matrix3 m = new Matrix3();
            m[0, 0] = direction[0]; m[0, 1] = direction[1]; m[0, 2] = direction[2];
            m[1, 0] = direction[3]; m[1, 1] = direction[4]; m[1, 2] = direction[5];
            m[2, 0] = direction[6]; m[2, 1] = direction[7]; m[2, 2] = direction[8];

            return Image4DBool.CreateEmpty(referenceImage.Name, (int)size[0], (int)size[1], (int)size[2], 1,
                spacing[0], spacing[1], spacing[2], new Vector3(origin.ToArray()), m, referenceImage.Metadata.CloneSingle(), new TimeSpan[1] { TimeSpan.Zero });
        }

        #region Copy voxels

        /// <summary>
        /// Reads scalar component 0 as the real part and component 1 as the imaginary part of each
        /// voxel, one call per component. Orientation comes from the reference, not from the VTK
        /// data.
        /// </summary>
        public static Image4DComplex CopyVoxelsComplex(Image4D referenceImage, vtkImageData fromImage)
        {
            Image4DComplex image = SetupVTKCopyComplex(referenceImage, fromImage);

            for (int x = 0; x < image.SizeX; x++)
            {
                for (int y = 0; y < image.SizeY; y++)
                {
                    for (int z = 0; z < image.SizeZ; z++)
                    {
                        image[x, y, z] = new Complex(fromImage.GetScalarComponentAsDouble(x, y, z, 0), fromImage.GetScalarComponentAsDouble(x, y, z, 1));
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Splits the complex ITK image into real and imaginary float images and copies Count
        /// values from each buffer. The result has one frame sized from fromImage, so Count equals
        /// its voxel count.
        /// </summary>
        public static Image4DComplex CopyVoxelsComplex(Image4DComplex referenceImage, Image fromImage)
        {
            Image4DComplex image = SetupITKCopyComplex(referenceImage, fromImage);

            ComplexToRealImageFilter realFilter = new ComplexToRealImageFilter();
            ComplexToImaginaryImageFilter imaginaryFilter = new ComplexToImaginaryImageFilter();

            Image realImage = new Image();
            Image imaginaryImage = new Image();

            realImage = realFilter.Execute(fromImage);
            imaginaryImage = imaginaryFilter.Execute(fromImage);

            float[] real = new float[image.Count];
            float[] imaginary = new float[image.Count];

            Marshal.Copy(realImage.GetBufferAsFloat(), real, 0, image.Count);
            Marshal.Copy(imaginaryImage.GetBufferAsFloat(), imaginary, 0, image.Count);

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = new Complex(real[i], imaginary[i]);
            }

            return image;
        }

        /// <summary>
        /// Same split-and-copy as the complex-reference overload, with name and metadata taken from
        /// a float reference.
        /// </summary>
        public static Image4DComplex CopyVoxelsComplex(Image4DFloat referenceImage, Image fromImage)
        {
            Image4DComplex image = SetupITKCopyComplex(referenceImage, fromImage);

            ComplexToRealImageFilter realFilter = new ComplexToRealImageFilter();
            ComplexToImaginaryImageFilter imaginaryFilter = new ComplexToImaginaryImageFilter();

            Image realImage = new Image();
            Image imaginaryImage = new Image();

            realImage = realFilter.Execute(fromImage);
            imaginaryImage = imaginaryFilter.Execute(fromImage);

            float[] real = new float[image.Count];
            float[] imaginary = new float[image.Count];

            Marshal.Copy(realImage.GetBufferAsFloat(), real, 0, image.Count);
            Marshal.Copy(imaginaryImage.GetBufferAsFloat(), imaginary, 0, image.Count);

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = new Complex(real[i], imaginary[i]);
            }

            return image;
        }

        /// <summary>
        /// Chooses the read path from the lowercased ITK pixel type string. Types mentioning
        /// "32-bit" are copied as raw floats straight into the backing array, types mentioning
        /// "16-bit" and "signed" are widened element by element, and anything else throws.
        /// </summary>
        public static Image4DFloat CopyVoxels(Image4DFloat referenceImage, Image fromImage)
        {
            Image4DFloat image = SetupITKCopy(referenceImage, fromImage);

            string pixelType = fromImage.GetPixelIDTypeAsString().ToLower();

            if (pixelType.Contains("32-bit") == true)
            {
                Marshal.Copy(fromImage.GetBufferAsFloat(), image.GetArray(), 0, image.Count);
            }
            else if (pixelType.Contains("16-bit") == true && pixelType.Contains("signed") == true)
            {
                short[] data = new short[image.Count];
                IntPtr dataPtr = fromImage.GetBufferAsInt16();
                Marshal.Copy(dataPtr, data, 0, image.Count);

                for (int i = 0; i < image.Count; i++)
                {
                    image[i] = (float)data[i];
                }
            }
            else
            {
                throw new Exception("Conversion of " +  pixelType + " not supported yet.");
            }



            return image;
        }

        /// <summary>
        /// Reads each voxel through GetPixelAsVectorFloat32 with a freshly built 3-element index,
        /// so the ITK pixels must be 32-bit float vectors.
        /// </summary>
        public static Image4DVector3 CopyVoxels(Image4DVector3 referenceImage, Image fromImage)
        {
            Image4DVector3 image = SetupITKCopy(referenceImage, fromImage);

            VectorUInt32 index = new VectorUInt32();
            VectorFloat vector = new VectorFloat();

            for (int x = 0; x < image.SizeX; x++)
            {
                for (int y = 0; y < image.SizeY; y++)
                {
                    for (int z = 0; z < image.SizeZ; z++)
                    {
                        index.Clear();
                        index.Add(Convert.ToUInt32(x));
                        index.Add(Convert.ToUInt32(y));
                        index.Add(Convert.ToUInt32(z));

                        vector = fromImage.GetPixelAsVectorFloat32(index);

                        image[x, y, z] = new Vector3(vector[0], vector[1], vector[2]);
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Same per-voxel loop for 64-bit float vector pixels.
        /// </summary>
        public static Image4DVector3 CopyVoxelsAsVector64(Image4DVector3 referenceImage, Image fromImage)
        {
            Image4DVector3 image = SetupITKCopy(referenceImage, fromImage);

            VectorUInt32 index = new VectorUInt32();
            VectorDouble vector = new VectorDouble();

            for (int x = 0; x < image.SizeX; x++)
            {
                for (int y = 0; y < image.SizeY; y++)
                {
                    for (int z = 0; z < image.SizeZ; z++)
                    {
                        index.Clear();
                        index.Add(Convert.ToUInt32(x));
                        index.Add(Convert.ToUInt32(y));
                        index.Add(Convert.ToUInt32(z));

                        vector = fromImage.GetPixelAsVectorFloat64(index);

                        image[x, y, z] = new Vector3(vector[0], vector[1], vector[2]);
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Frame t of the result comes from fromImage[t], so the list needs at least the
        /// reference's SizeT entries. The grid comes from the first entry.
        /// </summary>
        public static Image4DVector3 CopyVoxelsAsVector64(Image4DVector3 referenceImage, List<Image> fromImage)
        {
            Image4DVector3 image = SetupITKCopy(referenceImage, fromImage[0], referenceImage.SizeT);

            VectorUInt32 index = new VectorUInt32();
            VectorDouble vector = new VectorDouble();

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                var fi = fromImage[t];

                for (int x = 0; x < image.SizeX; x++)
                {
                    for (int y = 0; y < image.SizeY; y++)
                    {
                        for (int z = 0; z < image.SizeZ; z++)
                        {
                            index.Clear();
                            index.Add(Convert.ToUInt32(x));
                            index.Add(Convert.ToUInt32(y));
                            index.Add(Convert.ToUInt32(z));

                            vector = fi.GetPixelAsVectorFloat64(index);

                            image[x, y, z, t] = new Vector3(vector[0], vector[1], vector[2]);
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Copies each ITK frame's buffer into its own block of CountVolume floats starting at
        /// GetFirstIndexFrame(t). Frames must be in frame order and each must hold at least
        /// CountVolume 32-bit floats. The grid comes from frames[0], and metadata and timing come
        /// from the reference.
        /// </summary>
        public static Image4DFloat CopyVoxels(Image4DFloat referenceImage, List<Image> frames)
        {
            Image4DFloat image = SetupITKCopy(referenceImage, frames[0], referenceImage.SizeT);

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                Marshal.Copy(frames[t].GetBufferAsFloat(), image.GetArray(), image.GetFirstIndexFrame(t), image.CountVolume);
            }

            return image;
        }

        /// <summary>
        /// Copy voxels from image to image with different parameters.
        /// </summary>
        /// <param name="referenceImage"></param>
        /// <param name="frames"></param>
        /// <returns></returns>
        public static Image4DBool CopyVoxels(Image4DBool referenceImage, List<Image> frames)
        {
            // All frames are gathered into one byte buffer at their frame offsets, then every byte
            // above 0 becomes true.
            Image4DBool image = SetupITKCopy(referenceImage, frames[0], referenceImage.SizeT);
            byte[] vbuffer = new byte[image.Count];

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                Marshal.Copy(frames[t].GetBufferAsUInt8(), vbuffer, image.GetFirstIndexFrame(t), image.CountVolume);
            }

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = (vbuffer[i] > 0) ? true : false;
            }

            return image;
        }

        /// <summary>
        /// Copy specific type of voxels from image to image
        /// </summary>
        /// <param name="referenceImage"></param>
        /// <param name="frames"></param>
        /// <returns></returns>
        public static Image4DBool CopyVoxels(Image4DBool referenceImage, List<Image4DBool> frames)
        {
            // Each mask frame goes through ToItkImage() to obtain an 8-bit buffer, which is then
            // gathered and thresholded as in the ITK-list overload.
            Image4DBool image = SetupITKCopy(referenceImage, frames[0].ToItkImage(), referenceImage.SizeT);
            byte[] vbuffer = new byte[image.Count];

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                Marshal.Copy(frames[t].ToItkImage().GetBufferAsUInt8(), vbuffer, image.GetFirstIndexFrame(t), image.CountVolume);
            }

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = (vbuffer[i] > 0) ? true : false;
            }

            return image;
        }

        /// <summary>
        /// Per-voxel copy of 32-bit float vector frames, where frame t is read from frames[t].
        /// </summary>
        public static Image4DVector3 CopyVoxels(Image4DVector3 referenceImage, List<Image> frames)
        {
            Image4DVector3 image = SetupITKCopy(referenceImage, frames[0], referenceImage.SizeT);

            VectorUInt32 index = new VectorUInt32();
            VectorFloat vector = new VectorFloat();

            for (int t = 0; t < image.SizeT; t++)
            {
                var fi = frames[t];

                for (int x = 0; x < image.SizeX; x++)
                {
                    for (int y = 0; y < image.SizeY; y++)
                    {
                        for (int z = 0; z < image.SizeZ; z++)
                        {
                            index.Clear();
                            index.Add(Convert.ToUInt32(x));
                            index.Add(Convert.ToUInt32(y));
                            index.Add(Convert.ToUInt32(z));

                            vector = fi.GetPixelAsVectorFloat32(index);

                            image[x, y, z, t] = new Vector3(vector[0], vector[1], vector[2]);
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Copies 64-bit values into a double staging array at each frame's offset, then narrows
        /// them to float. Values beyond float range become infinity.
        /// </summary>
        public static Image4DFloat CopyVoxelsAsDouble(Image4DFloat referenceImage, List<Image> frames)
        {
            Image4DFloat image = SetupITKCopy(referenceImage, frames[0], referenceImage.SizeT);
            double[] dataFrame = new double[image.GetArray().Length];

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                Marshal.Copy(frames[t].GetBufferAsDouble(), dataFrame, image.GetFirstIndexFrame(t), image.CountVolume);
            }

            for (int i = 0; i < image.Count; i++)
			{
                image[i] = (float)dataFrame[i];
			}

            return image;
        }

        /// <summary>
        /// Marshal.Copy has no uint[] overload, so the 32-bit unsigned buffer passes through int[]
        /// and is reinterpreted with (uint) before widening. For example, 4294967295 becomes about
        /// 4.29e9 rather than -1.
        /// </summary>
        public static Image4DFloat CopyVoxelsAsUInt(Image4DFloat referenceImage, List<Image> frames)
        {
            Image4DFloat image = SetupITKCopy(referenceImage, frames[0], referenceImage.SizeT);
            int[] dataFrame = new int[image.GetArray().Length];

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                Marshal.Copy(frames[t].GetBufferAsUInt32(), dataFrame, image.GetFirstIndexFrame(t), image.CountVolume);
            }

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = (float)(uint)dataFrame[i];
            }

            return image;
        }

        /// <summary>
        /// Same approach through short[]: the (ushort) cast restores unsigned values, so 65535
        /// stays 65535 instead of becoming -1.
        /// </summary>
        public static Image4DFloat CopyVoxelsAsUInt16(Image4DFloat referenceImage, List<Image> frames)
        {
            Image4DFloat image = SetupITKCopy(referenceImage, frames[0], referenceImage.SizeT);
            short[] dataFrame = new short[image.GetArray().Length];

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                Marshal.Copy(frames[t].GetBufferAsUInt16(), dataFrame, image.GetFirstIndexFrame(t), image.CountVolume);
            }

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = (float)(ushort)dataFrame[i];
            }

            return image;
        }

        /// <summary>
        /// Signed 16-bit values are widened to float unchanged.
        /// </summary>
        public static Image4DFloat CopyVoxelsAsShort(Image4DFloat referenceImage, List<Image> frames)
        {
            Image4DFloat image = SetupITKCopy(referenceImage, frames[0], referenceImage.SizeT);
            short[] dataFrame = new short[image.GetArray().Length];

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                Marshal.Copy(frames[t].GetBufferAsInt16(), dataFrame, image.GetFirstIndexFrame(t), image.CountVolume);
            }

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = (float)dataFrame[i];
            }

            return image;
        }

        /// <summary>
        /// 8-bit values from 0 to 255 become floats.
        /// </summary>
        public static Image4DFloat CopyVoxelsAsByte(Image4DFloat referenceImage, List<Image> frames)
        {
            Image4DFloat image = SetupITKCopy(referenceImage, frames[0], referenceImage.SizeT);
            byte[] dataFrame = new byte[image.GetArray().Length];

            for (int t = 0; t < referenceImage.SizeT; t++)
            {
                Marshal.Copy(frames[t].GetBufferAsUInt8(), dataFrame, image.GetFirstIndexFrame(t), image.CountVolume);
            }

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = (float)dataFrame[i];
            }

            return image;
        }

        /// <summary>
        /// Single-image double copy. The grid, and so Count, come from the ITK image through
        /// SetupITKCopy.
        /// </summary>
        public static Image4DFloat CopyVoxelsAsDouble(Image4DFloat referenceImage, Image image)
        {
            Image4DFloat image2 = SetupITKCopy(referenceImage, image);
            double[] dataFrame = new double[image2.GetArray().Length];

            Marshal.Copy(image.GetBufferAsDouble(), dataFrame, 0, image2.Count);

            for (int i = 0; i < image2.Count; i++)
            {
                image2[i] = (float)dataFrame[i];
            }

            return image2;
        }

        /// <summary>
        /// Copies Count bytes from the 8-bit buffer, and any nonzero byte becomes true.
        /// </summary>
        public static Image4DBool CopyVoxels(Image4DBool referenceImage, Image fromImage)
        {
            Image4DBool image = SetupITKCopy(referenceImage, fromImage);

            IntPtr dataPtr = fromImage.GetBufferAsUInt8();

            byte[] data = new byte[image.Count];
            Marshal.Copy(dataPtr, data, 0, image.Count);

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = (data[i] > 0) ? true : false;
            }

            return image;
        }

        /// <summary>
        /// Size, spacing and origin come from the VTK data, orientation and name from the
        /// reference, with one frame at time zero.
        /// </summary>
        public static Image4DComplex SetupVTKCopyComplex(Image4D referenceImage, vtkImageData fromImage)
        {
            double[] origin = fromImage.GetOrigin();
            double[] spacing = fromImage.GetSpacing();
            int[] size = fromImage.GetDimensions();

            return Image4DComplex.CreateEmpty(referenceImage.Name, size[0], size[1], size[2], 1,
                spacing[0], spacing[1], spacing[2], new Vector3(origin), referenceImage.Orientation, referenceImage.Metadata.CloneSingle(), new TimeSpan[1] { TimeSpan.Zero });
        }

        /// <summary>
        /// Mask form of the VTK geometry setup, with the same sources for each field.
        /// </summary>
        public static Image4DBool SetupVTKCopy(Image4DBool referenceImage, vtkImageData fromImage)
        {
            double[] origin = fromImage.GetOrigin();
            double[] spacing = fromImage.GetSpacing();
            int[] size = fromImage.GetDimensions();

            return Image4DBool.CreateEmpty(referenceImage.Name, size[0], size[1], size[2], 1,
                spacing[0], spacing[1], spacing[2], new Vector3(origin), referenceImage.Orientation, referenceImage.Metadata.CloneSingle(), new TimeSpan[1] { TimeSpan.Zero });
        }

        /// <summary>
        /// Reads Count bytes from the raw scalar pointer, so the VTK scalars must be one byte per
        /// voxel; any nonzero byte becomes true.
        /// </summary>
        public static Image4DBool CopyVoxels(Image4DBool referenceImage, vtkImageData fromImage)
        {
            Image4DBool image = SetupVTKCopy(referenceImage, fromImage);

            IntPtr dataPtr = fromImage.GetScalarPointer();

            byte[] data = new byte[image.Count];
            Marshal.Copy(dataPtr, data, 0, image.Count);

            for (int i = 0; i < image.Count; i++)
            {
                image[i] = (data[i] > 0) ? true : false;
            }

            return image;
        }

        #endregion

        /// <summary>
        /// Dispatches on the exact runtime type name. Float and mask images are converted; any
        /// other type returns null instead of throwing, unlike ToItkImage.
        /// </summary>
        public static vtkImageData[] ToVTKImageData(Image4D image)
        {
            switch (image.GetType().ToString())
            {
                case "Mice.Types.Image4DFloat":

                    return ToVTKImageData(image as Image4DFloat);

                case "Mice.Types.Image4DBool":

                    return ToVTKImageData(image as Image4DBool);

                default:
                    return null;
            }
        }

        /// <summary>
        /// One vtkImageData per frame, as ToVTKImageData(Image4D).
        /// </summary>
        public vtkImageData[] ToVTKImageData()
        {
            return ToVTKImageData(this);
        }

        /// <summary>
        /// One vtkImageData per frame, with origin, spacing and extent 0 to Size−1 taken from this
        /// image. Frame t copies CountVolume floats starting at CountVolume·t into the scalar
        /// buffer that AllocateScalars created. Orientation is not passed to VTK.
        /// </summary>
        public static vtkImageData[] ToVTKImageData(Image4DFloat image)
        {
            vtkImageData[] vtkImages = new vtkImageData[image.SizeT];

            for (int t = 0; t < image.SizeT; t++)
            {
                vtkImageData imageData = vtkImageData.New();
                imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
                imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
                imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, image.SizeZ - 1);
                imageData.AllocateScalars(10, 1);

                IntPtr dataPtr = imageData.GetScalarPointer();

                Marshal.Copy(image.GetArray(), image.CountVolume * t, dataPtr, image.CountVolume);

                vtkImages[t] = imageData;
            }

            return vtkImages;
        }

        /// <summary>
        /// Two scalar components per voxel, real then imaginary, set one value at a time through
        /// the three-index indexer. A single vtkImageData is returned.
        /// </summary>
        public static vtkImageData ToVTKImageData(Image4DComplex image)
        {
            vtkImageData imageData = new vtkImageData();
            imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
            imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
            imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, image.SizeZ - 1);
            imageData.AllocateScalars(11, 2);

            for (int x = 0; x < image.SizeX; x++)
            {
                for (int y = 0; y < image.SizeY; y++)
                {
                    for (int z = 0; z < image.SizeZ; z++)
                    {
                        imageData.SetScalarComponentFromDouble(x, y, z, 0, image[x, y, z].Real);
                        imageData.SetScalarComponentFromDouble(x, y, z, 1, image[x, y, z].Imaginary);
                    }
                }
            }

            return imageData;
        }

        /// <summary>
        /// Copies one XY slice of one frame into a float array and tracks its minimum and maximum,
        /// which come back through min and max. If CountXY is 0, min stays double.MaxValue and max
        /// stays double.MinValue.
        /// </summary>
        public static vtkImageData ToVTKImageData(Image4DFloat image, int slice, int frame, out double min, out double max)
        {
            // Slice start in the linear array: with CountVolume 120 and CountXY 20, frame 1 slice
            // 2 starts at 160.
            int startIndex = (image.CountVolume * frame) + (image.CountXY * slice);

            float[] data = new float[image.CountXY];

            double minV = double.MaxValue;
            double maxV = double.MinValue;

            float actual = 0;

            for (int i = startIndex; i < (startIndex + image.CountXY); i++)
            {
                actual = (float)image[i];
                data[i - startIndex] = actual;

                if (actual < minV)
                {
                    minV = actual;
                }

                if (actual > maxV)
                {
                    maxV = actual;
                }
            }

            min = minV;
            max = maxV;

            vtkImageData imageData = vtkImageData.New();
            imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
            imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
            imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, 1);
            imageData.AllocateScalars(10, 1);

            IntPtr dataPtr = imageData.GetScalarPointer();
            Marshal.Copy(data, 0, dataPtr, image.CountXY);

            return imageData;
        }

        /// <summary>
        /// Same slice export without the range scan; the values are copied directly from the
        /// backing array at the slice's start index.
        /// </summary>
        public static vtkImageData ToVTKImageData(Image4DFloat image, int slice, int frame)
        {
            vtkImageData imageData = vtkImageData.New();
            imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
            imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
            imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, 1);
            imageData.AllocateScalars(10, 1);

            IntPtr dataPtr = imageData.GetScalarPointer();

            Marshal.Copy(image.GetArray(), (image.CountVolume * frame) + (image.CountXY * slice), dataPtr, image.CountXY);

            return imageData;
        }

        /// <summary>
        /// Converts the slice to 0/1 bytes before copying it into the VTK buffer.
        /// </summary>
        public static vtkImageData ToVTKImageData(Image4DBool image, int slice, int frame)
        {
            int startIndex = (image.CountVolume * frame) + (image.CountXY * slice);

            byte[] data = new byte[image.CountXY];

            for (int i = startIndex; i < (startIndex + image.CountXY); i++)
            {
                data[i - startIndex] = (image[i] == true) ? (byte)1 : (byte)0;
            }

            vtkImageData imageData = vtkImageData.New();
            imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
            imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
            imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, 1);
            imageData.AllocateScalars(3, 1);

            IntPtr dataPtr = imageData.GetScalarPointer();
            Marshal.Copy(data, 0, dataPtr, image.CountXY);

            return imageData;
        }

        /// <summary>
        /// Exports only the real part; min and max are taken over those real values.
        /// </summary>
        public static vtkImageData ToVTKImageData(Image4DComplex image, int slice, int frame, out double min, out double max)
        {
            int startIndex = (image.CountVolume * frame) + (image.CountXY * slice);

            float[] data = new float[image.CountXY];

            double minV = double.MaxValue;
            double maxV = double.MinValue;

            float actual = 0;

            for (int i = startIndex; i < (startIndex + image.CountXY); i++)
            {
                actual = (float)image[i].Real;
                data[i - startIndex] = actual;

                if (actual < minV)
                {
                    minV = actual;
                }

                if (actual > maxV)
                {
                    maxV = actual;
                }
            }

            min = minV;
            max = maxV;

            vtkImageData imageData = vtkImageData.New();
            imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
            imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
            imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, 1);
            imageData.AllocateScalars(10, 1);

            IntPtr dataPtr = imageData.GetScalarPointer();
            Marshal.Copy(data, 0, dataPtr, image.CountXY);

            return imageData;
        }

        /// <summary>
        /// Each voxel becomes the Norm() of its vector, and min and max are taken over these
        /// values.
        /// </summary>
        public static vtkImageData ToVTKImageData(Image4DVector3 image, int slice, int frame, out double min, out double max)
        {
            int startIndex = (image.CountVolume * frame) + (image.CountXY * slice);

            double minV = double.MaxValue;
            double maxV = double.MinValue;

            float[] data = new float[image.CountXY];

            float actual = 0;

            for (int i = startIndex; i < (startIndex + image.CountXY); i++)
            {
                actual = (float)image[i].Norm();
                data[i - startIndex] = actual;

                if (actual < minV)
                {
                    minV = actual;
                }

                if (actual > maxV)
                {
                    maxV = actual;
                }
            }

            min = minV;
            max = maxV;

            vtkImageData imageData = vtkImageData.New();
            imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
            imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
            imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, 1);
            imageData.AllocateScalars(10, 1);

            IntPtr dataPtr = imageData.GetScalarPointer();
            Marshal.Copy(data, 0, dataPtr, image.CountXY);

            return imageData;
        }

        /// <summary>
        /// One three-component image per frame. vect holds all Count voxels interleaved as x, y, z,
        /// and frame t copies 3·CountVolume values starting at 3·CountVolume·t. The interleaved
        /// array is rebuilt for every frame. SetActiveVectors marks the "ImageScalars" array as the
        /// active vectors.
        /// </summary>
        public static vtkImageData[] ToVTKImageData(Image4DVector3 image)
        {
            vtkImageData[] vtkImages = new vtkImageData[image.SizeT];

            for (int t = 0; t < image.SizeT; t++)
            {
                vtkImageData imageData = vtkImageData.New();
                imageData.GlobalReleaseDataFlagOn();
                imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
                imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
                imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, image.SizeZ - 1);
                imageData.AllocateScalars(10, 3);

                IntPtr dataPtr = imageData.GetScalarPointer();

                float[] vect = new float[image.Count * 3];

                int index = 0;

                for (int i = 0; i < image.Count; i++)
                {
                    vect[index] = (float)image[i][0];
                    vect[index + 1] = (float)image[i][1];
                    vect[index + 2] = (float)image[i][2];

                    index += 3;
                }

                Marshal.Copy(vect, (image.CountVolume * 3) * t, dataPtr, image.CountVolume * 3);

                imageData.GetPointData().SetActiveVectors("ImageScalars");

                vtkImages[t] = imageData;
            }

            return vtkImages;
        }

        /// <summary>
        /// The whole mask is converted to 0/1 bytes once, and each frame then copies its own
        /// CountVolume-byte block.
        /// </summary>
        public static vtkImageData[] ToVTKImageData(Image4DBool image)
        {
            vtkImageData[] vtkImages = new vtkImageData[image.SizeT];

            byte[] data = new byte[image.Count];

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (image[i] == true) ? (byte)1 : (byte)0;
            }

            for (int t = 0; t < image.SizeT; t++)
            {
                vtkImageData imageData = vtkImageData.New();
                imageData.SetOrigin(image.Position[0], image.Position[1], image.Position[2]);
                imageData.SetSpacing(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);
                imageData.SetExtent(0, image.SizeX - 1, 0, image.SizeY - 1, 0, image.SizeZ - 1);
                imageData.AllocateScalars(3, 1);

                IntPtr dataPtr = imageData.GetScalarPointer();
                Marshal.Copy(data, image.CountVolume * t, dataPtr, image.CountVolume);
                vtkImages[t] = imageData;
            }

            return vtkImages;
        }

        /// <summary>
        /// Returns a one-element array holding a new image with data[0]'s structure and a
        /// zero-filled byte scalar buffer. Only data[0] is read, and its values are not copied.
        /// </summary>
        public static vtkImageData[] ToMaskVTKImageData(vtkImageData[] data)
        {
            vtkImageData[] image = new vtkImageData[1];

            byte[] maskData = new byte[data[0].GetNumberOfPoints()];

            vtkImageData imageData = vtkImageData.New();
            imageData.CopyStructure(data[0]);
            imageData.AllocateScalars(3, 1);

            IntPtr dataPtr = imageData.GetScalarPointer();
            Marshal.Copy(maskData, 0, dataPtr, maskData.Length);

            image[0] = imageData;

            return image;
        }

        /// <summary>
        /// Returns a new image resampled to this image.
        /// </summary>
        /// <param name="image">Image to be resampled.</param>
        public static Image4DFloat Resample(Image4DFloat reference, Image4DFloat image, ITKEnumHelper.ResampleInterpolatorType interpolator)
        {
            // Resamples every frame of image onto the grid of the reference's frame 0 with the
            // chosen interpolator, then copies back with CopyVoxels. The result keeps image's
            // name, metadata and timing but takes the reference's grid.
            ResampleImageFilter resampler = new ResampleImageFilter();
            resampler.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));

            resampler.SetReferenceImage(reference.ToItkImage(0));

            List<Image> frames = new List<Image>();
            List<Image> resampledFrames = new List<Image>();

            for (int i = 0; i < image.SizeT; i++)
            {
                frames.Add(image.ToItkImage(i));
            }

            foreach (var item in frames)
            {
                resampledFrames.Add(resampler.Execute(item));
            }

            return CopyVoxels(image, resampledFrames);
        }

        /// <summary>
        /// Resample using a reference image size
        /// </summary>
        /// <param name="inputImage">Image to be resampled.</param>
        /// <returns>A new image resampled.</returns>
        public static Image4DFloat Resample(Image4DFloat inputImage, int sizeX, int sizeY, int sizeZ, ITKEnumHelper.ResampleInterpolatorType interpolator)
        {
            // Calculate new voxel spacing
            double sX = (inputImage.VoxelSizeX * (inputImage.SizeX / (double)sizeX));
            // Spacing scales by old size over new size, so the physical extent stays the same:
            // SizeX 100 at 0.5 resized to 50 gives 1.0.
            double sY = (inputImage.VoxelSizeY * (inputImage.SizeY / (double)sizeY));
            double sZ = (inputImage.VoxelSizeZ * (inputImage.SizeZ / (double)sizeZ));

            return Resample(inputImage, sX, sY, sZ, interpolator);
        }

        /// <summary>
        /// Resample using a target voxelsize
        /// </summary>
        /// <param name="inputImage"></param>
        /// <param name="voxelSizeX"></param>
        /// <param name="voxelSizeY"></param>
        /// <param name="voxelSizeZ"></param>
        /// <returns></returns>
        public static Image4DFloat Resample(Image4DFloat inputImage, double voxelSizeX, double voxelSizeY, double voxelSizeZ, ITKEnumHelper.ResampleInterpolatorType interpolator)
        {

            // Target-spacing resample: the new grid keeps each axis's old physical extent (size ×
            // spacing) and starts at the old outer edge.
            double wOld = (inputImage.VoxelSizeX * inputImage.SizeX);
            double hOld = (inputImage.VoxelSizeY * inputImage.SizeY);
            double dOld = (inputImage.VoxelSizeZ * inputImage.SizeZ);

            double startX = inputImage.Position[0] - inputImage.VoxelSizeX/2;
            double startY = inputImage.Position[1] - inputImage.VoxelSizeY / 2;
            double startZ = inputImage.Position[2] - inputImage.VoxelSizeZ / 2;
            // Start is the first new voxel centre: the old edge (Position − old spacing/2) plus
            // half the new spacing. Example: Position 0, old spacing 1 and new spacing 2 give −0.5
            // + 1 = 0.5. These offsets are added along the world axes, not along Orientation.
            Vector3 start = new Vector3(startX + (voxelSizeX / 2.0), startY + (voxelSizeY / 2.0), startZ + (voxelSizeZ / 2.0));

            // Counts round up, so the new grid may extend past the old edge: 10 mm at 3 mm spacing
            // gives 4 voxels covering 12 mm.
            uint sizeX = (uint)Math.Ceiling(wOld / voxelSizeX);
            uint sizeY = (uint)Math.Ceiling(hOld / voxelSizeY);
            uint sizeZ = (uint)Math.Ceiling(dOld / voxelSizeZ);

            // Create new reference image
            GCHandle referenceHandle = GCHandle.Alloc(new float[sizeX * sizeY * sizeZ], GCHandleType.Pinned);

            // The zero-filled pinned array only serves to build a reference image that carries the
            // target grid. The copy and MakeUnique below let the handle be freed right away.
            Image reference = SimpleITK.ImportAsFloat(referenceHandle.AddrOfPinnedObject(),
                new VectorUInt32(new uint[] {
                    sizeX, sizeY, sizeZ
                }),
                new VectorDouble(new double[] {
                    voxelSizeX, voxelSizeY, voxelSizeZ
                }), new VectorDouble(start.ToArray()), new VectorDouble(inputImage.Orientation.ToArrayColumnMajor()));

            reference = new Image(reference);
            reference.MakeUnique();

            referenceHandle.Free();

            // Resample
            ResampleImageFilter resampler = new ResampleImageFilter();
            // Each frame is resampled separately onto the same reference and collected in order,
            // as CopyVoxels expects.
            resampler.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));
            resampler.SetReferenceImage(reference);

            List<Image> frames = new List<Image>();
            List<Image> resampledFrames = new List<Image>();

            for (int i = 0; i < inputImage.SizeT; i++)
            {
                frames.Add(inputImage.ToItkImage(i));
            }

            foreach (var item in frames)
            {
                resampledFrames.Add(resampler.Execute(item));
            }

            // Copy resample to native image
            var resampledImage = CopyVoxels(inputImage, resampledFrames);

            return resampledImage;
        }

    }
}
