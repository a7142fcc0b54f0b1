/*
 * Builds a box- or ellipsoid-shaped boolean mask in the voxel grid of a reference float image.
 * Evaluate takes the reference's grid as an empty mask. It then visits every voxel by flat index
 * and measures how the voxel's centre is offset from the configured centre. The voxel is set true
 * when that offset lies inside the shape. Sizes are full extents in mm, so half of each serves as
 * the semi-axis, and progress advances once per voxel.
 */
using Mice.Types;
using System;
using System.ComponentModel;
using Mice.LinearAlgebra;

namespace Mice.Nodes
{
    internal class NodeMaskCustom : Node
    {
        public enum StructureShape
        {
            Ellipsoid,
            Box
        }
        private StructureShape shape = StructureShape.Ellipsoid;
        /// <summary>
        /// Sizes must stay positive because their setters ignore zero and negative values; centres
        /// take any value and start at 0.
        /// </summary>
        private double sX, sY, sZ, cX, cY, cZ;

        [DisplayName("Shape"),
        Category("Custom Mask"),
        Browsable(true),
        Description("Select the shape of the mask.")]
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
        Category("Custom Mask"),
        Browsable(true),
        Description("The size of the mask in mm in the X direction.")]
        public double SX
        {
            get => sX;
            set
            {
                // Keeping sizes above zero keeps the ellipsoid scaling in Evaluate from dividing
                // by zero.
                if (value > 0)
                {
                    sX = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Size Y (mm)"),
        Category("Custom Mask"),
        Browsable(true),
        Description("The size of the mask in mm in the Y direction.")]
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
        Category("Custom Mask"),
        Browsable(true),
        Description("The size of the mask in mm in the Z direction.")]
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

        [DisplayName("Center X (mm)"),
        Category("Custom Mask"),
        Browsable(true),
        Description("The position of the mask in the X direction.")]
        public double CX
        {
            get => cX;
            set
            {
                cX = value;
                Invalidate();
            }
        }

        [DisplayName("Center Y (mm)"),
        Category("Custom Mask"),
        Browsable(true),
        Description("The position of the mask in the Y direction.")]
        public double CY
        {
            get => cY;
            set
            {
                cY = value;
                Invalidate();
            }
        }

        [DisplayName("Center Z (mm)"),
        Category("Custom Mask"),
        Browsable(true),
        Description("The position of the mask in the Z direction.")]
        public double CZ
        {
            get => cZ;
            set
            {
                cZ = value;
                Invalidate();
            }
        }

        public NodeMaskCustom()
        {
            Name = "Generate Mask";
            NodeVersion = "0.1";
            ToolTip = "Generates an elliptical or box shaped mask of a specified size at " +
                "a specified position in the image space defined by the reference image.";

            AddOutput<Image4DBool>("Result");
            AddInput<Image4DFloat>("Reference");

            SX = 10;
            SY = 10;
            SZ = 10;
        }

        public override void Evaluate()
        {
            // Only the reference's grid is used; its voxel values play no part.
            Image4DBool structure = Image4DBool.CloneEmpty(Inputs["Reference"].GetValue<Image4DFloat>());
            Vector3 center = new Vector3(CX, CY, CZ);
            double halfSX = sX / 2;
            double halfSY = sY / 2;
            double halfSZ = sZ / 2;
            // Progress advances once per voxel: with 1000 voxels each step adds 0.1.
            double increment = 100.0 / structure.Count;
            int counter = 0;

            if (shape == StructureShape.Box)
            {
                Vector3 p = Vector3.Zero;
                for (int i = 0; i < structure.Count; i++)
                {
                    // The offset is multiplied by the orientation matrix first, so the half-size
                    // tests run in the frame that the matrix defines.
                    p = structure.Orientation * (structure.GetCenterOfVoxel(i, true) - center);
                    // The box test is inclusive on every face, so a voxel centre exactly halfSX
                    // from the centre counts as inside.
                    structure[i] = Math.Abs(p[0]) <= halfSX &&
                    Math.Abs(p[1]) <= halfSY &&
                    Math.Abs(p[2]) <= halfSZ;
                    counter++;
                    SetRunProgress(counter * increment);
                }
            }
            if (shape == StructureShape.Ellipsoid)
            {
                Vector3 p = Vector3.Zero;
                Vector3 s = new Vector3(halfSX, halfSY, halfSZ);
                // Each axis offset is scaled by the largest half-size over that axis's half-size,
                // which turns the ellipsoid into a sphere of radius max. With half-sizes (5, 10,
                // 5), max = 10 and s = (2, 1, 2). A centre 4 mm off along X scales to 8 < 10,
                // inside; one 6 mm off scales to 12, outside.
                int maxInd = s.AbsoluteMaxIndex();
                double max = s[maxInd];
                s = new Vector3(s[maxInd] / s[0], s[maxInd] / s[1], s[maxInd] / s[2]);
                Vector3 t = Vector3.Zero;
                double c = 0;
                for (int i = 0; i < structure.Count; i++)
                {
                    t = structure.GetCenterOfVoxel(i, true);
                    // Unlike the box branch, this offset is not multiplied by the orientation
                    // matrix.
                    c = ((t - center) * s).Norm();
                    // The comparison is strict, so a voxel centre exactly on the ellipsoid surface
                    // stays false.
                    structure[i] = c < max;
                    counter++;
                    SetRunProgress(counter * increment);
                }
            }

            Outputs["Result"].SetValue(structure);
            SetAllOutputsReady();
        }
    }
}
