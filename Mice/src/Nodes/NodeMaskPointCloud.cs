/*
 * Generates a regular 3D lattice of small boxes or ellipsoids, called points, inside the grid of a
 * reference image. Evaluate clones the reference and makes one empty single-frame mask per time
 * frame. For each frame it walks a lattice that starts at the image position plus the offset and
 * steps by the spacing on every axis, calling DrawPoint for each lattice position. DrawPoint
 * limits its search to voxels near the point and marks those inside the shape. The half-size
 * fields are set in Evaluate and read by DrawPoint, so they must be set before it runs. Finally
 * the per-frame masks are merged into a mask with the reference's geometry.
 */
using System.ComponentModel;
using Mice.Types;
using System;
using Mice.LinearAlgebra;
using System.Collections.Generic;

namespace Mice.Nodes
{
    internal class NodeMaskPointCloud : Node
    {
        public enum StructureShape
        {
            Ellipsoid,
            Box
        }
        private StructureShape shape = StructureShape.Ellipsoid;
        /// <summary>
        /// Sizes and spacings stay positive because their setters ignore other values; offsets take
        /// any value.
        /// </summary>
        private double sX, sY, sZ, cX, cY, cZ, spX, spY, spZ;
        /// <summary>
        /// Half of each point size, written in Evaluate and read by DrawPoint.
        /// </summary>
        private double hSX, hSY, hSZ;

        [DisplayName("Shape"),
        Category("Point"),
        Browsable(true),
        Description("The shape of each point.")]
        public StructureShape Shape
        {
            get => shape;
            set
            {
                shape = value;
                Invalidate();
            }
        }

        [DisplayName("Size X (mm)"),
        Category("Point"),
        Browsable(true),
        Description("The size of the point in the X direction")]
        public double SX
        {
            get => sX;
            set
            {
                if (value > 0)
                {
                    sX = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Size Y (mm)"),
        Category("Point"),
        Browsable(true),
        Description("The size of the point in the Y direction")]
        public double SY
        {
            get => sY;
            set
            {
                if (value > 0)
                {
                    sY = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Size Z (mm)"),
        Category("Point"),
        Browsable(true),
        Description("The size of the point in the Z direction")]
        public double SZ
        {
            get => sZ;
            set
            {
                if (value > 0)
                {
                    sZ = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Offset X (mm)"),
        Category("Point"),
        Browsable(true),
        Description("The offset of the first point in the X direction.")]
        public double CX
        {
            get => cX;
            set
            {
                cX = value;
                Invalidate();
            }
        }

        [DisplayName("Offset Y (mm)"),
        Category("Point"),
        Browsable(true),
        Description("The offset of the first point in the Y direction.")]
        public double CY
        {
            get => cY;
            set
            {
                cY = value;
                Invalidate();
            }
        }

        [DisplayName("Offset Z (mm)"),
        Category("Point"),
        Browsable(true),
        Description("The offset of the first point in the Z direction.")]
        public double CZ
        {
            get => cZ;
            set
            {
                cZ = value;
                Invalidate();
            }
        }

        [DisplayName("Spacing X (mm)"),
        Category("Cloud"),
        Browsable(true),
        Description("The spacing between points in X direction.")]
        public double SPX
        {
            get => spX;
            set
            {
                if (value > 0)
                {
                    spX = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Spacing Y (mm)"),
        Category("Cloud"),
        Browsable(true),
        Description("The spacing between points in Y direction.")]
        public double SPY
        {
            get => spY;
            set
            {
                if (value > 0)
                {
                    spY = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Spacing Z (mm)"),
        Category("Cloud"),
        Browsable(true),
        Description("The spacing between points in Z direction.")]
        public double SPZ
        {
            get => spZ;
            set
            {
                if (value > 0)
                {
                    spZ = value;
                    Invalidate();
                }
            }
        }

        public NodeMaskPointCloud()
        {
            Name = "Point Cloud";
            NodeVersion = "0.1";
            ToolTip = "Generates a cloud of points that are true in a reference space.";

            AddOutput<Image4DBool>("Result");
            AddInput<Image4DFloat>("Reference");

            SX = 5;
            SY = 5;
            SZ = 5;
            SPX = 10;
            SPY = 10;
            SPZ = 10;
        }

        public override void Evaluate()
        {
            // The clone is the source for extracting single frames; its voxel values are never
            // read for the result.
            Image4D tempImage = Inputs["Reference"].GetValue<Image4DFloat>().Clone();
            Image4DBool mask = Image4DBool.CloneEmpty(tempImage);
            List<Image4DBool> resultImages = new List<Image4DBool>();
            for (int i = 0; i < mask.SizeT; i++)
            {
                // Frames are requested with the 1-based range i+1 to i+1, giving one empty
                // single-frame mask per time point.
                resultImages.Add(Image4DBool.CloneEmpty(NodeExtractFrames.ExtractFrames(tempImage, i + 1, i + 1)));
            }

            foreach (var img in resultImages)
            {
                Vector3 center = new Vector3(CX, CY, CZ);
                Vector3 spacing = new Vector3(SPX, SPY, SPZ);
                hSX = sX / 2;
                hSY = sY / 2;
                hSZ = sZ / 2;

                // The count per axis covers the extent plus one point size, plus one extra point:
                // Width 100, sX 5 and SPX 10 give ceil(10.5) + 1 = 12 points along X.
                int xClusterCount = (int) Math.Ceiling((((double) img.Width + sX) / SPX)) + 1;
                int yClusterCount = (int) Math.Ceiling((((double) img.Height + sY) / SPY)) + 1;
                int zClusterCount = (int) Math.Ceiling((((double) img.Depth + sZ) / SPZ)) + 1;
                // The lattice starts at the image position shifted by the offset and only grows in
                // the positive direction of each axis.
                Vector3 pointCloudStart = img.Position + center.Clone();

                // For every frame the step count is set to the number of X columns, and each
                // column advances it once.
                this.SetMaxProgressSteps(xClusterCount);

                for (int i = 0; i < xClusterCount; i++)
                {
                    this.ProgressStep();
                    for (int j = 0; j < yClusterCount; j++)
                    {
                        for (int k = 0; k < zClusterCount; k++)
                        {
                            this.DrawPoint(
                            pointCloudStart + new Vector3(i * SPX, j * SPY, k * SPZ),
                            img,
                            center);
                        }
                    }
                }
            }

            // The single-frame results are merged back in frame order into a mask with the
            // reference's geometry.
            mask = Image4D.CopyVoxels(mask, resultImages);
            Outputs["Result"].SetValue(mask);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Marks the voxels of one point in a single-frame mask, searching only an index range
        /// around the point. The half-size fields must already hold values from Evaluate.
        /// </summary>
        public void DrawPoint(Vector3 pointcenter, Image4DBool mask, Vector3 spacing)
        {
            // The two corners lie 10% beyond the half-sizes, so the index range between them
            // surrounds the whole shape.
            Vector3 hitPoint1 = mask.GetHitVoxelLocal(pointcenter - (new Vector3(hSX, hSY, hSZ)) * 1.1);
            Vector3 hitPoint2 = mask.GetHitVoxelLocal(pointcenter + (new Vector3(hSX, hSY, hSZ)) * 1.1);
            // A -1 component means no voxel index was found on that axis; when every component of
            // both corners is -1, the point is skipped.
            if (hitPoint1[0] == -1 && hitPoint1[1] == -1 && hitPoint1[2] == -1 && hitPoint2[0] == -1 && hitPoint2[1] == -1 && hitPoint2[2] == -1) return;
            // The range starts as the full image and is narrowed only on axes where a corner was
            // found. For example, a first-corner x of -1 and a second-corner x of 4 give i from 0
            // to 4.
            int xSPos = 0, ySPos = 0, zSPos = 0, xEPos = mask.SizeX - 1, yEPos = mask.SizeY - 1, zEPos = mask.SizeZ - 1;
            if (hitPoint1[0] > -1) xSPos = (int) hitPoint1[0];
            if (hitPoint1[1] > -1) ySPos = (int) hitPoint1[1];
            if (hitPoint1[2] > -1) zSPos = (int) hitPoint1[2];
            if (hitPoint2[0] > -1) xEPos = (int) hitPoint2[0];
            if (hitPoint2[1] > -1) yEPos = (int) hitPoint2[1];
            if (hitPoint2[2] > -1) zEPos = (int) hitPoint2[2];

            if (shape == StructureShape.Box)
            {
                Vector3 p = Vector3.Zero;
                for (int i = xSPos; i <= xEPos; i++)
                {
                    for (int j = ySPos; j <= yEPos; j++)
                    {
                        for (int k = zSPos; k <= zEPos; k++)
                        {
                            p = mask.GetCenterOfVoxelLocal(i, j, k);
                            // The box test compares the point centre with each voxel centre in
                            // local coordinates and is inclusive on every face.
                            if (Math.Abs(pointcenter[0] - p[0]) <= hSX &&
                                Math.Abs(pointcenter[1] - p[1]) <= hSY &&
                                Math.Abs(pointcenter[2] - p[2]) <= hSZ)
                            {
                                mask[i, j, k] = true;
                            }
                        }
                    }
                }
            }
            if (shape == StructureShape.Ellipsoid)
            {
                Vector3 p = Vector3.Zero;
                // As in the mask generator, scaling by max over each half-size turns the ellipsoid
                // into a sphere: half-sizes (2.5, 2.5, 5) give max 5 and s = (2, 2, 1).
                Vector3 s = new Vector3(hSX, hSY, hSZ);
                int maxInd = s.AbsoluteMaxIndex();
                double max = s[maxInd];
                s = new Vector3(s[maxInd] / s[0], s[maxInd] / s[1], s[maxInd] / s[2]);
                Vector3 t = Vector3.Zero;
                for (int i = xSPos; i <= xEPos; i++)
                {
                    for (int j = ySPos; j <= yEPos; j++)
                    {
                        for (int k = zSPos; k <= zEPos; k++)
                        {
                            // The test is strict, so a voxel centre exactly on the surface is not
                            // set.
                            if (((mask.GetCenterOfVoxelLocal(i, j, k) - pointcenter) * s).Norm() < max)
                            {
                                mask[i, j, k] = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
