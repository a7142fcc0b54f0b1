/*
 * Derives, from one Image4D, the sizes, orientation and reference points used when displaying the
 * volume. The constructor copies the sizes and voxel spacing and builds a scaled orientation
 * Transform that GetCenterOfVoxel uses. It also lists the eight corners of the box spanning
 * Position to Position plus Width, Height and Depth. It then fills three dictionaries in order:
 * far points along the grid axes with their rotated versions, the grid axis each rotated direction
 * lies nearest to, and display points set LargestDimension away from Center. Each step reads keys
 * added by the one before, so the sequence matters. Clone copies or recomputes every field into a
 * new instance without going back to the image.
 */
using System;
using System.Collections.Generic;
using Mice.LinearAlgebra;
using Mice.Types;
using System.Linq;

namespace Mice.Visualization
{
    class VisualizationGeometry
    {
        /// <summary>
        /// Position offset on each axis by the centre slice index times the voxel size, without
        /// applying Orientation.
        /// </summary>
        public Vector3 CenterVoxel;
        /// <summary>
        /// Midpoint of the box from Position to Position plus the extents; the display points are
        /// measured from here rather than from CenterVoxel.
        /// </summary>
        public Vector3 Center;
        public Vector3 VoxelSizes;
        public Vector3 Position;
        public double VoxelSizeX;
        public double VoxelSizeY;
        public double VoxelSizeZ;
        public Vector3 DirectionX;
        public Vector3 DirectionY;
        public Vector3 DirectionZ;
        public Matrix3 Orientation;
        /// <summary>
        /// Transpose of the voxel-size diagonal times Orientation; GetCenterOfVoxel multiplies
        /// voxel indices by it.
        /// </summary>
        public Matrix3 Transform;
        public List<Vector3> CornerPoints;
        public Dictionary<string, Vector3> GeometricalPoints;
        public Dictionary<string, Vector3> AxialDisplayPoints;
        public Dictionary<string, string> ClosestAxialPoints;
        public bool IsOblique;
        public int CenterSliceX;
        public int CenterSliceY;
        public int CenterSliceZ;
        public int SizeX;
        public int SizeY;
        public int SizeZ;
        public int CountXY;
        public int Count;
        /// <summary>
        /// Greatest of Width, Height and Depth. It stays 0 when the parameterless constructor is
        /// used.
        /// </summary>
        public double LargestDimension;
        /// <summary>
        /// Smallest of the three voxel sizes.
        /// </summary>
        public double SampleDistance;

        /// <summary>
        /// Leaves every field at its default. Clone uses this constructor and fills the fields
        /// afterwards.
        /// </summary>
        public VisualizationGeometry()
        {

        }

        public VisualizationGeometry(Image4D image)
        {
            // Starting at double.MaxValue lets any finite VoxelSizeX replace it; for example,
            // sizes 0.5, 0.5 and 2 give 0.5.
            this.SampleDistance = Double.MaxValue;
            if (image.VoxelSizeX < this.SampleDistance)
            {
                this.SampleDistance = image.VoxelSizeX;
            }

            if (image.VoxelSizeY < this.SampleDistance)
            {
                this.SampleDistance = image.VoxelSizeY;

            }

            if (image.VoxelSizeZ < this.SampleDistance)
            {
                this.SampleDistance = image.VoxelSizeZ;
            }


            // LargestDimension starts at 0, so these checks keep the largest of the three extents;
            // for example, 120, 80 and 200 give 200.
            if (image.Width > this.LargestDimension)
            {
                this.LargestDimension = image.Width;
            }

            if (image.Height > this.LargestDimension)
            {
                this.LargestDimension = image.Height;
            }

            if (image.Depth > this.LargestDimension)
            {
                this.LargestDimension = image.Depth;
            }

            this.GeometricalPoints = new Dictionary<string, Vector3>();
            this.AxialDisplayPoints = new Dictionary<string, Vector3>();
            this.ClosestAxialPoints = new Dictionary<string, string>();

            this.DirectionX = image.DirectionX;
            this.DirectionY = image.DirectionY;
            this.DirectionZ = image.DirectionZ;

            this.SizeX = image.SizeX;
            this.SizeY = image.SizeY;
            this.SizeZ = image.SizeZ;

            // Voxel counts in int arithmetic; for example, sizes 4 x 5 x 6 give CountXY 20 and
            // Count 120.
            this.Count = this.SizeX * this.SizeY * this.SizeZ;
            this.CountXY = this.SizeX * this.SizeY;
            this.VoxelSizeX = image.VoxelSizeX;
            this.VoxelSizeY = image.VoxelSizeY;
            this.VoxelSizeZ = image.VoxelSizeZ;

            this.Orientation = image.Orientation.Clone();
            // Scaling the orientation by voxel size and transposing it lets GetCenterOfVoxel map
            // an integer index straight to a position.
            this.Transform = (new Matrix3(VoxelSizeX, 0, 0,
                                         0, VoxelSizeY, 0,
                                         0, 0, VoxelSizeZ) * Orientation).Transpose();
            this.Position = image.Position.Clone();

            // Middle index on each axis, rounded down: a size of 5 gives 2, and a size of 4 also
            // gives 2.
            this.CenterSliceX = (int)Math.Floor(SizeX/2.0);
            this.CenterSliceY = (int)Math.Floor(SizeY/2.0);
            this.CenterSliceZ = (int)Math.Floor(SizeZ/2.0);
            this.VoxelSizes = new Vector3(image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ);

            // For example, Position X 10, CenterSliceX 2 and a voxel size of 0.5 give an X of 11.
            this.CenterVoxel = new Vector3(image.Position[0] + CenterSliceX * VoxelSizes[0],
                                            image.Position[1] + CenterSliceY * VoxelSizes[1],
                                            image.Position[2] + CenterSliceZ * VoxelSizes[2]);

            // Center uses half of each extent while CenterVoxel uses a rounded-down slice index,
            // so the two generally differ.
            this.Center = new Vector3(image.Position[0] + image.Width / 2.0,
                                      image.Position[1] + image.Height / 2.0,
                                      image.Position[2] + image.Depth / 2.0);
     

            Vector3 p1 = new Vector3(image.Position[0], 
                                     image.Position[1], 
                                     image.Position[2]);
            Vector3 p2 = new Vector3(image.Position[0] + image.Width,
                                     image.Position[1] + image.Height,
                                     image.Position[2] + image.Depth);


            // The first four corners go around the face at p1's Z, and the last four go around the
            // face at p2's Z, ending at p2.
            this.CornerPoints = new List<Vector3>();
            this.CornerPoints.Add(p1.Clone());
            this.CornerPoints.Add(new Vector3(p2[0], p1[1], p1[2]));
            this.CornerPoints.Add(new Vector3(p2[0], p2[1], p1[2]));
            this.CornerPoints.Add(new Vector3(p1[0], p2[1], p1[2]));
            this.CornerPoints.Add(new Vector3(p1[0], p2[1], p2[2]));
            this.CornerPoints.Add(new Vector3(p1[0], p1[1], p2[2]));
            this.CornerPoints.Add(new Vector3(p2[0], p1[1], p2[2]));
            this.CornerPoints.Add(p2.Clone());

            
            // Far points lie a hundred times the largest dimension from CenterVoxel along each
            // grid axis; for example, a LargestDimension of 200 puts X+ 20000 units along X.
            double LPA = this.LargestDimension * 100.0;
            this.GeometricalPoints.Add("X-", new Vector3(this.CenterVoxel[0] - LPA, this.CenterVoxel[1], this.CenterVoxel[2]));
            this.GeometricalPoints.Add("X+", new Vector3(this.CenterVoxel[0] + LPA, this.CenterVoxel[1], this.CenterVoxel[2]));

            this.GeometricalPoints.Add("Y-", new Vector3(this.CenterVoxel[0], this.CenterVoxel[1] - LPA, this.CenterVoxel[2]));
            this.GeometricalPoints.Add("Y+", new Vector3(this.CenterVoxel[0], this.CenterVoxel[1] + LPA, this.CenterVoxel[2]));

            this.GeometricalPoints.Add("Z-", new Vector3(this.CenterVoxel[0], this.CenterVoxel[1], this.CenterVoxel[2] - LPA));
            this.GeometricalPoints.Add("Z+", new Vector3(this.CenterVoxel[0], this.CenterVoxel[1], this.CenterVoxel[2] + LPA));

            // Rotates each far point about CenterVoxel by the image orientation. With an identity
            // orientation, the AX, AY and AZ points equal the X, Y and Z ones.
            this.GeometricalPoints.Add("AX-", image.Orientation * (this.GeometricalPoints["X-"] - this.CenterVoxel) + this.CenterVoxel);
            this.GeometricalPoints.Add("AX+", image.Orientation * (this.GeometricalPoints["X+"] - this.CenterVoxel) + this.CenterVoxel);
            this.GeometricalPoints.Add("AY-", image.Orientation * (this.GeometricalPoints["Y-"] - this.CenterVoxel) + this.CenterVoxel);
            this.GeometricalPoints.Add("AY+", image.Orientation * (this.GeometricalPoints["Y+"] - this.CenterVoxel) + this.CenterVoxel);
            this.GeometricalPoints.Add("AZ-", image.Orientation * (this.GeometricalPoints["Z-"] - this.CenterVoxel) + this.CenterVoxel);
            this.GeometricalPoints.Add("AZ+", image.Orientation * (this.GeometricalPoints["Z+"] - this.CenterVoxel) + this.CenterVoxel);

            this.GeometricalPoints.Add("A", this.GeometricalPoints["AY-"].Clone());
            this.GeometricalPoints.Add("P", this.GeometricalPoints["AY+"].Clone());
            this.GeometricalPoints.Add("R", this.GeometricalPoints["AX-"].Clone());
            this.GeometricalPoints.Add("L", this.GeometricalPoints["AX+"].Clone());
            this.GeometricalPoints.Add("S", this.GeometricalPoints["AZ+"].Clone());
            this.GeometricalPoints.Add("I", this.GeometricalPoints["AZ-"].Clone());

            // Each lookup compares the labelled point against the six unrotated axis points added
            // above.
            this.ClosestAxialPoints.Add("A", this.FindClosestAxialPoint("A"));
            this.ClosestAxialPoints.Add("P", this.FindClosestAxialPoint("P"));
            this.ClosestAxialPoints.Add("R", this.FindClosestAxialPoint("R"));
            this.ClosestAxialPoints.Add("L", this.FindClosestAxialPoint("L"));
            this.ClosestAxialPoints.Add("S", this.FindClosestAxialPoint("S"));
            this.ClosestAxialPoints.Add("I", this.FindClosestAxialPoint("I"));
            
            // Display points sit exactly LargestDimension from Center, in the direction of each
            // far point. Because the far points are so distant, that direction stays close to the
            // axis direction even though the points were placed around CenterVoxel.
            this.AxialDisplayPoints.Add("A", (this.GeometricalPoints["A"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("P", (this.GeometricalPoints["P"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("R", (this.GeometricalPoints["R"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("L", (this.GeometricalPoints["L"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("S", (this.GeometricalPoints["S"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("I", (this.GeometricalPoints["I"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            
            this.AxialDisplayPoints.Add("X-", (this.GeometricalPoints["X-"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("X+", (this.GeometricalPoints["X+"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("Y-", (this.GeometricalPoints["Y-"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("Y+", (this.GeometricalPoints["Y+"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("Z-", (this.GeometricalPoints["Z-"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            this.AxialDisplayPoints.Add("Z+", (this.GeometricalPoints["Z+"] - this.Center).Normalize() * this.LargestDimension + this.Center);
            
            // The difference of two unit vectors is near zero only when the grid axis chosen for A
            // points the same way as A itself. With an identity orientation, A equals Y-, the
            // closest key is Y-, the difference is zero, and IsOblique is false. A rotation that
            // tilts A off every grid axis makes it true. Only A is tested.
            Vector3 v1 = (this.GeometricalPoints[this.ClosestAxialPoints["A"]] - this.CenterVoxel).Normalize() - (this.GeometricalPoints["A"] - this.CenterVoxel).Normalize();
            this.IsOblique = !(v1.Norm() < 1e-11);
        }

        /// <summary>
        /// Maps voxel indices through Transform and then offsets by Position, so index (0,0,0)
        /// returns Position.
        /// </summary>
        public Vector3 GetCenterOfVoxel(int x, int y, int z)
        {
            return this.Transform * new Vector3(x,y,z) + this.Position;
        }

        /// <summary>
        /// Vectors, dictionaries and the corner list are cloned entry by entry. Transform is
        /// rebuilt from the voxel sizes and Orientation, and the counts are recomputed from the
        /// sizes. DirectionX, DirectionY and DirectionZ are assigned as they are rather than
        /// cloned.
        /// </summary>
        public VisualizationGeometry Clone()
        {
            VisualizationGeometry visualizationGeometry = new VisualizationGeometry();
            visualizationGeometry.SampleDistance = this.SampleDistance;
            visualizationGeometry.LargestDimension = this.LargestDimension;
            visualizationGeometry.GeometricalPoints = new Dictionary<string, Vector3>();
            foreach (KeyValuePair<string, Vector3> entry in this.GeometricalPoints)
            {
                visualizationGeometry.GeometricalPoints.Add(entry.Key, entry.Value.Clone());
            }
            visualizationGeometry.AxialDisplayPoints = new Dictionary<string, Vector3>();
            foreach (KeyValuePair<string, Vector3> entry in this.AxialDisplayPoints)
            {
                visualizationGeometry.AxialDisplayPoints.Add(entry.Key, entry.Value.Clone());
            }
            visualizationGeometry.ClosestAxialPoints = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> entry in this.ClosestAxialPoints)
            {
                visualizationGeometry.ClosestAxialPoints.Add(entry.Key, entry.Value);
            }
            visualizationGeometry.DirectionX = this.DirectionX;
            visualizationGeometry.DirectionY = this.DirectionY;
            visualizationGeometry.DirectionZ = this.DirectionZ;
            visualizationGeometry.SizeX = this.SizeX;
            visualizationGeometry.SizeY = this.SizeY;
            visualizationGeometry.SizeZ = this.SizeZ;
            visualizationGeometry.CountXY = this.SizeX * this.SizeY;
            visualizationGeometry.Count = this.SizeX * this.SizeY * this.SizeZ;
            visualizationGeometry.VoxelSizeX = this.VoxelSizeX;
            visualizationGeometry.VoxelSizeY = this.VoxelSizeY;
            visualizationGeometry.VoxelSizeZ = this.VoxelSizeZ;

            visualizationGeometry.Orientation = this.Orientation.Clone();
            visualizationGeometry.Transform = (new Matrix3(VoxelSizeX, 0, 0,
                                         0, VoxelSizeY, 0,
                                         0, 0, VoxelSizeZ) * Orientation).Transpose();
            visualizationGeometry.Position = this.Position.Clone();

            visualizationGeometry.CenterSliceX = this.CenterSliceX;
            visualizationGeometry.CenterSliceY = this.CenterSliceY;
            visualizationGeometry.CenterSliceZ = this.CenterSliceZ;
            visualizationGeometry.VoxelSizes = this.VoxelSizes.Clone();

            visualizationGeometry.CenterVoxel = this.CenterVoxel.Clone();
            visualizationGeometry.Center = this.Center.Clone();
            visualizationGeometry.CornerPoints = new List<Vector3>();
            foreach (Vector3 v in this.CornerPoints)
            {
                visualizationGeometry.CornerPoints.Add(v.Clone());
            }
            visualizationGeometry.IsOblique = this.IsOblique;

            return visualizationGeometry;
        }

        /// <summary>
        /// Scores each grid axis by the dot product of unit vectors from CenterVoxel, where 1 means
        /// the same direction and -1 the opposite, and returns the key with the highest score.
        /// OrderBy is stable and Reverse flips it, so among equal top scores the one added last
        /// wins; for example, a tie between X+ and Y+ returns Y+.
        /// </summary>
        private string FindClosestAxialPoint(string direction)
        {
            Dictionary<string, double> distanceKeys = new Dictionary<string, double>();
            Vector3 d = (this.GeometricalPoints[direction] - this.CenterVoxel).Normalize();
            distanceKeys.Add("X-", d.DotProduct((this.GeometricalPoints["X-"] - this.CenterVoxel).Normalize()));
            distanceKeys.Add("X+", d.DotProduct((this.GeometricalPoints["X+"] - this.CenterVoxel).Normalize()));
            distanceKeys.Add("Y-", d.DotProduct((this.GeometricalPoints["Y-"] - this.CenterVoxel).Normalize()));
            distanceKeys.Add("Y+", d.DotProduct((this.GeometricalPoints["Y+"] - this.CenterVoxel).Normalize()));
            distanceKeys.Add("Z-", d.DotProduct((this.GeometricalPoints["Z-"] - this.CenterVoxel).Normalize()));
            distanceKeys.Add("Z+", d.DotProduct((this.GeometricalPoints["Z+"] - this.CenterVoxel).Normalize()));

            
            string key = null;
            foreach (var v in distanceKeys.OrderBy(pair => pair.Value).Reverse())
            {
                key = v.Key;
                break;
            }

            return key;
        }
    }
}
