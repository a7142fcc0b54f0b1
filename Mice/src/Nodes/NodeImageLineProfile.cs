/*
 * Samples an image along one axis through a voxel fixed by the other indices and returns the
 * values as a single curve. The abscissa is the world coordinate of each voxel centre along the
 * chosen spatial axis, or the frame's time offset in seconds for T. The index setters reject
 * negatives, while upper bounds can only be checked in Evaluate against the connected image.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static Mice.Types.Image4D;

namespace Mice.Nodes
{
    /// <summary>
    /// This node generates a line profile of an image in any given dimension.
    /// </summary>
    class NodeImageLineProfile : Node
    {
        /// <summary>
        /// T by default, so a new node plots the time course of voxel (0, 0, 0).
        /// </summary>
        private ImageDimension dimension = ImageDimension.T;
        [DisplayName("Dimension")]
        [Category("Profile")]
        [Browsable(true)]
        [Description("Sets the dimension to create the profile from.")]
        public ImageDimension Dimension
        {
            get { return dimension; }
            set
            {
                dimension = value;
                this.Invalidate();
            }
        }

        private int iX = 0;
        [DisplayName("X")]
        [Category("Voxel Index")]
        [Browsable(true)]
        [Description("X-Index of the voxel to create the profile from.")]
        public int IX
        {
            get { return iX; }
            set
            {
                // A negative value is silently ignored: the previous index stays and no Invalidate
                // is issued.
                if (value >= 0)
                {
                    iX = value;
                    this.Invalidate();
                }
            }
        }
        private int iY = 0;
        [DisplayName("Y")]
        [Category("Voxel Index")]
        [Browsable(true)]
        [Description("Y-Index of the voxel to create the profile from.")]
        public int IY
        {
            get { return iY; }
            set
            {
                if (value >= 0)
                {
                    iY = value;
                    this.Invalidate();
                }
            }
        }
        private int iZ = 0;
        [DisplayName("Z")]
        [Category("Voxel Index")]
        [Browsable(true)]
        [Description("Z-Index of the voxel to create the profile from.")]
        public int IZ
        {
            get { return iZ; }
            set
            {
                if (value >= 0)
                {
                    iZ = value;
                    this.Invalidate();
                }
            }
        }

        public NodeImageLineProfile()
        {
            this.Name = "Line Profile";
            this.NodeVersion = "0.1";
            this.ToolTip = "Extracts a line profile from one dimension in an image.";
            this.AddOutput<CurveCollection>("Profile");
            this.AddInput<Image4DFloat>("Image");
        }

        public override void Evaluate()
        {
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            string xTitle = "";
            string yTitle = "";

            Image4DFloat image = Inputs["Image"].GetValue<Image4DFloat>();
            // Indices run from 0 to Size - 1, so IX 64 on an image with SizeX 64 throws here; all
            // three checks run whichever Dimension is chosen.
            if (IX >= image.SizeX)
            {
                throw new Exception("X-Index too large for this image.");
            }
            if (IY >= image.SizeY)
            {
                throw new Exception("Y-Index too large for this image.");
            }
            if (IZ >= image.SizeZ)
            {
                throw new Exception("Z-Index too large for this image.");
            }

            // For a spatial axis the abscissa is the matching component of the voxel centre from
            // GetCenterOfVoxel, and the values come from the three-index indexer.
            if (dimension == ImageDimension.X)
            {
                for (int i = 0; i < image.SizeX; i++)
                {
                    x.Add((image.GetCenterOfVoxel(i, IY, IZ))[0]);
                    y.Add(image[i, IY, IZ]);
                }
                xTitle = "X Position (mm)";
                // The curve name lists the fixed indices with a leading space, e.g. " Y:3 Z:0".
                yTitle = " Y:" + IY.ToString() + " Z:" + IZ.ToString();
            }
            else if (dimension == ImageDimension.Y)
            {
                for (int i = 0; i < image.SizeY; i++)
                {
                    x.Add((image.GetCenterOfVoxel(IX, i, IZ))[1]);
                    y.Add(image[IX, i, IZ]);
                }
                xTitle = "Y Position (mm)";
                yTitle = " X:" + IX.ToString() + " Z:" + IZ.ToString();
            }
            else if (dimension == ImageDimension.Z)
            {
                for (int i = 0; i < image.SizeZ; i++)
                {
                    x.Add((image.GetCenterOfVoxel(IX, IY, i))[2]);
                    y.Add(image[IX, IY, i]);
                }
                xTitle = "Z Position (mm)";
                yTitle = " X:" + IX.ToString() + " Y:" + IY.ToString();
            }
            else if (dimension == ImageDimension.T)
            {
                for (int i = 0; i < image.SizeT; i++)
                {
                    // The time axis comes from each frame's TimeOffset in seconds, so uneven frame
                    // timing shows on the plot.
                    x.Add(image.TimeOffset[i].TotalSeconds);
                    y.Add(image[IX, IY, IZ, i]);
                }
                xTitle = "Time (s)";
                yTitle = " X:" + IX.ToString() + " Y:" + IY.ToString() + " Z:" + IZ.ToString();
            }

            // Chart title, the x-axis title set by the branch, y-axis "Value", and a single curve
            // named after the fixed indices.
            CurveCollection curves = new CurveCollection("Line Profile", xTitle, "Value");
            curves.Curves.Add(new Curve(yTitle, x.ToArray(), y.ToArray()));

            Outputs["Profile"].SetValue(curves);
            SetAllOutputsReady();
        }
    }
}
