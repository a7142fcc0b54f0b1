/*
 * Computes a per-voxel cross product of the vector image v1 with one of two operands. When v2 is
 * connected it uses that optional vector image; otherwise it uses a constant vector from the three
 * scalar properties. The result is a vector image with v1's layout. Each voxel is checked for
 * infinite or NaN components, and evaluation stops with an exception at the first one found.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeVectorCrossProduct : Node
    {
        #region Properties

        private float scalarX;

        [DisplayName("Scalar X"), Category("Cross Product"), Browsable(true),
        Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarX
        {
            get { return scalarX; }
            set
            {
                scalarX = value;
                Invalidate();
            }
        }

        private float scalarY;

        [DisplayName("Scalar Y"), Category("Cross Product"), Browsable(true),
        Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarY
        {
            get { return scalarY; }
            set
            {
                scalarY = value;
                Invalidate();
            }
        }


        private float scalarZ;
        [DisplayName("Scalar Z"), Category("Cross Product"), Browsable(true),
        Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarZ
        {
            get { return scalarZ; }
            set
            {
                scalarZ = value;
                Invalidate();
            }
        }

        #endregion Properties

        public NodeVectorCrossProduct()
        {
            Name = "Cross Product";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;

            MicroIcon = "microCrossBitmap";
            this.AddOutput<Image4DVector3>("Out");
            this.AddInput<Image4DVector3>("v1");
            this.AddInputOptional<Image4DVector3>("v2");

            // The constant defaults to (1,1,1), so an unconnected v2 crosses each voxel with that
            // diagonal vector. Crossing with zero would instead give an all-zero result.
            ScalarX = 1;
            ScalarY = 1;
            ScalarZ = 1;
        }

        public override void Evaluate()
        {
            Image4DVector3 img1 = Inputs["v1"].GetValue<Image4DVector3>();
            // Only v1 supplies the output's layout and voxel count, so v2 must match it, which the
            // check below enforces.
            Image4DVector3 resultImage = Image4DVector3.CloneEmpty(img1);

            // The branch depends on whether v2 has a connection, not on its value.
            if (Inputs["v2"].HasConnectedNodes())
            {
                Image4DVector3 img2 = Inputs["v2"].GetValue<Image4DVector3>();
                if (!img1.IsSizeCompatible4D(img2))
                {
                    throw new Exception("Matrix sizes not compatible.");
                }

                for (int i = 0; i < img1.Count; i++)
                {
                    // v1 is the receiver and v2 the argument. A cross product changes sign when
                    // its operands swap, so this order fixes the direction of the result.
                    resultImage[i] = img1[i].CrossProduct(img2[i]);
                    CheckResult(resultImage[i]);
                }
            }
            else
            {
                Vector3 v = new Vector3(scalarX, scalarY, scalarZ);
                for (int i = 0; i < img1.Count; i++)
                {
                    resultImage[i] = img1[i].CrossProduct(v);
                    CheckResult(resultImage[i]);
                }
            }

            Outputs["Out"].SetValue(resultImage);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Infinity is checked before NaN, so a voxel that holds both reports the overflow message.
        /// </summary>
        private void CheckResult(Vector3 result)
        {
            if (double.IsInfinity(result[0]) || double.IsInfinity(result[1]) || double.IsInfinity(result[2]))
            {
                throw new Exception("Generates numbers too large to represent with this value type.");
            }
            if (double.IsNaN(result[0]) || double.IsNaN(result[1]) || double.IsNaN(result[2]))
            {
                throw new Exception("Generates numbers that are not defined.");
            }
        }
    }
}
