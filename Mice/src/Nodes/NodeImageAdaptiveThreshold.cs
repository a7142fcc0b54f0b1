/*
 * Turns a 4D float image into a boolean image by comparing each voxel with the mean or median of
 * its neighbours inside a box-shaped kernel, scaled by a criterion. Evaluate first builds the list
 * of integer offsets that make up the box without its centre. It then handles the time points one
 * after another, spreading the Z slices of each time point over parallel iterations. Each
 * iteration scans every Y,X voxel and only reads neighbours from the same time point. The kernel
 * radii, statistic, criterion and polarity are fields that Evaluate reads, and each property
 * setter calls Invalidate so the node is evaluated again after a change. The result starts as an
 * empty clone of the input, and only voxels that pass the comparison are set true.
 */
using MathNet.Numerics.Statistics;
using Mice.LinearAlgebra;
using Mice.Properties;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeImageAdaptiveThreshold : Node
    {
        /// <summary>
        /// Kernel half-widths in voxels, so the box spans 2r+1 voxels along each axis and a radius
        /// of 0 means that axis is not searched.
        /// </summary>
        int radiusX = 0;
        int radiusY = 0;
        int radiusZ = 0;
        ValueType vType = ValueType.Mean;
        /// <summary>
        /// Multiplier applied to the neighbourhood statistic; with the default of 0.8, a voxel
        /// passes under normal polarity when it is at least 80% of the local value.
        /// </summary>
        double crit = 0.8;
        /// <summary>
        /// Polarity: false tests the voxel with &gt;=, true tests it with &lt;=.
        /// </summary>
        bool sp = false;

        public enum ValueType
        {
            Mean,
            Median
        }

        [DisplayName("Radius X")]
        [Category("Kernel")]
        [Browsable(true)]
        [Description("Radius in the X-direction of the kernel in voxels.")]
        public int RadiusX
        {
            get
            {
                return radiusX;
            }
            set
            {
                // A negative value is silently ignored, so the field keeps its previous value and
                // Invalidate is not called.
                if (value >= 0)
                {
                    radiusX = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Radius Y")]
        [Category("Kernel")]
        [Browsable(true)]
        [Description("Radius in the Y-direction of the kernel in voxels.")]
        public int RadiusY
        {
            get
            {
                return radiusY;
            }
            set
            {
                if (value >= 0)
                {
                    radiusY = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Radius Z")]
        [Category("Kernel")]
        [Browsable(true)]
        [Description("Radius in the Z-direction of the kernel in voxels.")]
        public int RadiusZ
        {
            get
            {
                return radiusZ;
            }
            set
            {
                if (value >= 0)
                {
                    radiusZ = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Value Type")]
        [Category("Threshold")]
        [Browsable(true)]
        [Description("Sets the type of value to be calculated for the kernel.")]
        public ValueType VType
        {
            get
            {
                return vType;
            }
            set
            {
                vType = value;
                Invalidate();
            }
        }

        [DisplayName("Threshold Criteria")]
        [Category("Threshold")]
        [Browsable(true)]
        [Description("Sets the relative thershold between the mean/median value of the kernel and the active voxel for it to be set to true. If this value is set to 1.1 the voxel will be true if the voxel value is equal or higher/lower (depending on polarity) than 1.1 times the median/mean value of the kernel voxels.")]
        public double Crit
        {
            get
            {
                return crit;
            }
            set
            {
                // Any value is accepted without a range check; for example, with 0 and normal
                // polarity every voxel whose value is at least 0 passes.
                crit = value;
                Invalidate();
            }
        }

        [DisplayName("Switch Polarity")]
        [Category("Threshold")]
        [Browsable(true)]
        [Description("If set to true the resulting voxel will be set to true if the voxel value is less or equal to (Criteria * median/mean) value.")]
        public bool SP
        {
            get
            {
                return sp;
            }
            set
            {
                sp = value;
                Invalidate();
            }
        }

        public NodeImageAdaptiveThreshold()
        {
            Name = "Adaptive Threshold";
            ToolTip = "Binarizes an image using adaptive thresholding. This filter calculates a median/mean value in the neighbourhood of each voxel as defined by the kernel radius. The value is multiplied with a threshold criteria and compared with the value of the active voxel, if the voxel value is above or below (depending on polarity) the neighbourhood value of the resulting voxel will be set to true.";
            NodeVersion = "0.1";

            AddOutput<Image4DBool>("Output");
            AddInput<Image4DFloat>("Image");

            // The radii are assigned through the properties so that their checks and Invalidate
            // run, while the statistic is written straight to the field.
            RadiusX = 5;
            RadiusY = 5;
            RadiusZ = 0;
            vType = ValueType.Mean;
        }

        public override void Evaluate()
        {
            // With all radii at zero the offset list would be empty and no voxel would have any
            // neighbours to average.
            if (radiusX == 0 && radiusY == 0 && radiusZ == 0)
            {
                throw new Exception("The kernel has radius of zero in all dimensions.");
            }

            /// Generating neighbours list
            List<Vector3> neighbours = new List<Vector3>();

            // Builds (2rx+1)(2ry+1)(2rz+1)-1 offsets; the default radii 5,5,0 give 11*11*1-1 =
            // 120.
            for (int xOffset = -radiusX; xOffset <= radiusX; xOffset++)
            {
                for (int yOffset = -radiusY; yOffset <= radiusY; yOffset++)
                {
                    for (int zOffset = -radiusZ; zOffset <= radiusZ; zOffset++)
                    {
                        /// Don't add the active voxel as a neighbour of itself
                        if (xOffset != 0 || yOffset != 0 || zOffset != 0)
                        {
                            // Offsets are stored as Vector3 and cast back to int when they are
                            // applied.
                            neighbours.Add(new Vector3(xOffset, yOffset, zOffset));
                        }
                    }
                }
            }


            Image4DFloat image = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DBool result = Image4DBool.CloneEmpty(image);

            // One step for each (Z slice, time point) pair, which matches the single ProgressStep
            // call at the end of each parallel iteration.
            SetMaxProgressSteps(image.SizeZ * image.SizeT);

            for (int t = 0; t < image.SizeT; t++)
            {
                // Each iteration only writes voxels in its own slice z, and its accumulators are
                // declared inside the lambda, so no iteration shares them with another.
                System.Threading.Tasks.Parallel.For(0, image.SizeZ, (z, state) =>
                {
                    double val = 0;
                    int countForAvg = 0;

                    int neighX = 0;
                    int neighY = 0;
                    int neighZ = 0;

                    for (int y = 0; y < image.SizeY; y++)
                    {
                        for (int x = 0; x < image.SizeX; x++)
                        {
                            // The accumulators live for the whole slice, so they must be reset for
                            // every voxel.
                            val = 0;
                            countForAvg = 0;

                            /// Getting median/mean value in the neighbourhood
                            if (vType == ValueType.Mean)
                            {
                                /// Calculating average value in the neighbourhood
                                foreach (Vector3 offset in neighbours)
                                {
                                    neighX = x + (int)offset[0];
                                    neighY = y + (int)offset[1];
                                    neighZ = z + (int)offset[2];

                                    /// Checking if we are inside the image region
                                    if (neighX > -1 && neighX < image.SizeX && neighY > -1 && neighY < image.SizeY && neighZ > -1 && neighZ < image.SizeZ)
                                    {
                                        val += image[neighX, neighY, neighZ, t];
                                        /// We have to count the number of neighbours added because some of the offsets are out of bounds
                                        countForAvg += 1;
                                    }
                                }
                                // Divides by the number of neighbours actually inside the image;
                                // for example, at voxel (0,0) with radii 5,5,0 only a 6x6 block
                                // minus the centre fits, which is 35 values.
                                val /= countForAvg;
                            }
                            else
                            {
                                // A new list is made for every voxel, and it holds only the
                                // in-bounds neighbours, without the centre voxel.
                                List<float> neighValues = new List<float>();

                                /// Calculating median value in the neighbourhood
                                foreach (Vector3 offset in neighbours)
                                {
                                    neighX = x + (int)offset[0];
                                    neighY = y + (int)offset[1];
                                    neighZ = z + (int)offset[2];

                                    /// Checking if we are inside the image region
                                    if (neighX > -1 && neighX < image.SizeX && neighY > -1 && neighY < image.SizeY && neighZ > -1 && neighZ < image.SizeZ)
                                    {
                                        neighValues.Add(image[neighX, neighY, neighZ, t]);
                                    }
                                }

                                // Takes the median of whatever neighbours were gathered, so the
                                // border voxels use fewer samples.
                                val = MathNet.Numerics.Statistics.Statistics.Median(neighValues);
                            }

                            // Worked example: with a local value of 100 and a criterion of 0.8 the
                            // threshold is 80, so a voxel of 85 becomes true under normal polarity
                            // and stays false when polarity is switched.
                            if (!SP)
                            {
                                if (image[x, y, z, t] >= val * crit)
                                {
                                    result[x, y, z, t] = true;
                                }
                            }
                            else
                            {
                                if (image[x, y, z, t] <= val * crit)
                                {
                                    result[x, y, z, t] = true;
                                }
                            }

                        }
                    }

                    // The abort flag is only checked after a whole slice is done; Break stops
                    // later slices from being scheduled, while slices already running finish.
                    if (Aborting)
                    {
                        state.Break();
                    }

                    ProgressStep();
                });
            }
            
            Outputs["Output"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
