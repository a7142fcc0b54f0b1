/*
 * Fills a 3D float volume by sampling a Mandelbox-style fractal over the box from (PosX, PosY,
 * PosZ) to (EndPosX, EndPosY, EndPosZ). Each voxel centre is iterated up to ten times: box fold,
 * weighting, ball fold, scaling, then adding back the start point. A point that never exceeds a
 * squared radius of 16 gets the largest squared radius it reached, divided by its starting squared
 * norm. Points that escape, and the origin, are never written. BoxFold and BallFold are public
 * static helpers that take a vector and return the folded result.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using Mice.Utility.DataManagement;

namespace Mice.Nodes
{
    internal class NodeMandelBox : Node
    {
        /// <summary>
        /// Voxel counts per axis of the generated volume.
        /// </summary>
        private int sizeX;
        private int sizeY;
        private int sizeZ;
        private double posX;
        private double posY;
        private double posZ;
        private double endPosX;
        private double endPosY;
        private double endPosZ;
        private double scale;
        private double minRadius;
        private double bFold;

        [System.ComponentModel.DisplayName("Resolution X")]
        [System.ComponentModel.Category("Resolution")]
        [System.ComponentModel.Browsable(true)]
        public int SizeX
        {
            get
            {
                return sizeX;
            }
            set
            {
                sizeX = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Resolution Y")]
        [System.ComponentModel.Category("Resolution")]
        [System.ComponentModel.Browsable(true)]
        public int SizeY
        {
            get
            {
                return sizeY;
            }
            set
            {
                sizeY = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Resolution Z")]
        [System.ComponentModel.Category("Resolution")]
        [System.ComponentModel.Browsable(true)]
        public int SizeZ
        {
            get
            {
                return sizeZ;
            }
            set
            {
                sizeZ = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Position X")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        public double PosX
        {
            get { return posX; }
            set
            {
                // Each start and end coordinate accepts only values from -4 to 4. Values outside
                // that range are ignored.
                if (value <= 4 && value >= -4)
                {
                    posX = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Position Y")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        public double PosY
        {
            get { return posY; }
            set
            {
                if (value <= 4 && value >= -4)
                {
                    posY = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Position Z")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        public double PosZ
        {
            get { return posZ; }
            set
            {
                if (value <= 4 && value >= -4)
                {
                    posZ = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("End Position X")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        public double EndPosX
        {
            get { return endPosX; }
            set
            {
                if (value <= 4 && value >= -4)
                {
                    endPosX = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("End Position Y")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        public double EndPosY
        {
            get { return endPosY; }
            set
            {
                if (value <= 4 && value >= -4)
                {
                    endPosY = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("End Position Z")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        public double EndPosZ
        {
            get { return endPosZ; }
            set
            {
                if (value <= 4 && value >= -4)
                {
                    endPosZ = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Scale")]
        [System.ComponentModel.Category("Mandelbox Parameters")]
        [System.ComponentModel.Browsable(true)]
        public double Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Min Radius")]
        [System.ComponentModel.Category("Mandelbox Parameters")]
        [System.ComponentModel.Browsable(true)]
        public double MinRadius
        {
            get
            {
                return minRadius;
            }
            set
            {
                minRadius = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Box Folding Weight")]
        [System.ComponentModel.Category("Mandelbox Parameters")]
        [System.ComponentModel.Browsable(true)]
        public double BFold
        {
            get { return bFold; }
            set
            {
                bFold = value;
                Invalidate();
            }
        }
        public NodeMandelBox()
        {
            Name = "Mandelbox";
            AddOutput<Image4DFloat>("Image");
            NodeVersion = "0.1";
            Redraw();
            // Defaults are set through the properties, so -2.5 and 2.5 pass the range check.
            SizeX = 200;
            SizeY = 200;
            SizeZ = 200;
            PosX = -2.5;
            PosY = -2.5;
            PosZ = -2.5;
            EndPosX = 2.5;
            EndPosY = 2.5;
            EndPosZ = 2.5;
            Scale = -1.1;
            MinRadius = 0.5;
            BFold = 1;
        }

        public override void Evaluate()
        {
            // Identity orientation, so voxel axes line up with the fractal's x, y and z.
            Matrix3 orientation = new Matrix3();
            orientation[0, 0] = 1;
            orientation[1, 1] = 1;
            orientation[2, 2] = 1;
            // Spacing is the extent divided by the count. For example, (2.5 − (−2.5)) / 200 =
            // 0.025 per voxel, with the first voxel placed from (PosX, PosY, PosZ).
            Image4DFloat output = Image4DFloat.CreateEmpty("Mandelbox", SizeX, SizeY, SizeZ, 1, (EndPosX - PosX) / SizeX, (EndPosY - PosY) / SizeY, (EndPosZ - PosZ) / SizeZ,
                new Vector3(PosX, PosY, PosZ), orientation, null, null);
            // Parameters are copied into locals once, before the parallel loop, and every voxel
            // uses those copies.
            double scale = Scale;
            double minRadius = MinRadius;
            double bFold = BFold;
            int maxIterations = 10;
            // A squared radius above 16, which is a radius above 4, counts as escaped.
            double bailOut = 16;

            SetMaxProgressSteps(output.CountVolume);
            // Each iteration handles one voxel index of a single volume and writes only that
            // voxel.
            System.Threading.Tasks.Parallel.For(0, output.CountVolume, (i, state) =>
            {
                Vector3 pos = output.GetCenterOfVoxel(i);
                // The starting squared norm becomes the divisor of the stored value.
                double c = pos.NormSquared();

                // The start coordinates are kept so that they can be added back after every fold
                // step.
                double x = pos[0];
                double y = pos[1];
                double z = pos[2];
                double iterations = 0;
                double minval = 0;
                double radius2 = 0;
                

                for (;iterations < maxIterations; iterations++)
                {
                    // The order is box fold, then multiply by the fold weight, then ball fold with
                    // MinRadius, then multiply by Scale.
                    pos = scale * BallFold(minRadius, bFold * BoxFold(pos));

                    pos[0] += x;
                    pos[1] += y;
                    pos[2] += z;

                    radius2 = pos.NormSquared();
                    // On escape, the loop stops with iterations below maxIterations, so this voxel
                    // is not written.
                    if (radius2 > bailOut)
                    {
                        break;
                    }
                    // Despite its name, minval holds the largest squared radius seen so far.
                    if (radius2 > minval)
                        minval = radius2;
                }

                // Only points that ran all iterations are stored. The c != 0 test skips the
                // origin, whose divisor would be zero.
                if (iterations == maxIterations && c != 0)
                {
                    output[i] = (float)(minval / c);
                }


                // Break starts no higher indices, but iterations already running still finish and
                // report progress.
                if (Aborting)
                {
                    state.Break();
                }
                ProgressStep();
            });

            Outputs["Image"].SetValue(output);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Reflects each component that lies outside [-1, 1] back inside it: 1.5 becomes 0.5 and
        /// -1.3 becomes -0.7. Components already inside are unchanged, and the result is returned
        /// as v.Clone().
        /// </summary>
        public static Vector3 BoxFold(Vector3 v)
        {
            if (v[0] > 1)
            {
                v[0] = 2.0 - v[0];
            }
            else if (v[0] < -1)
            {
                v[0] = -2.0 - v[0];
            }

            if (v[1] > 1)
            {
                v[1] = 2.0 - v[1];
            }
            else if (v[1] < -1)
            {
                v[1] = -2.0 - v[1];
            }

            if (v[2] > 1)
            {
                v[2] = 2.0 - v[2];
            }
            else if (v[2] < -1)
            {
                v[2] = -2.0 - v[2];
            }
            return v.Clone();
        }
        /// <summary>
        /// With r = 0.5, a vector of length 0.3 is multiplied by r × r = 0.25. A vector of length
        /// 0.8 is scaled by 1/0.8 to unit length. A vector of length 1 or more is returned as a
        /// clone.
        /// </summary>
        public static Vector3 BallFold(double r, Vector3 v)
        {
            double norm = v.Norm();
            if (norm < r)
            {
                return v * (r * r);
            }
            else if (norm < 1)
            {
                return v * (1 / norm);
            }
            return v.Clone();
        }
    }
}
