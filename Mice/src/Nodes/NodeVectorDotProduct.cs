/*
 * Computes a per-voxel dot product of the vector image v1 with one of two operands. When v2 is
 * connected it uses that optional vector image; otherwise it uses a constant vector from the three
 * scalar properties. The output is a scalar float image with v1's layout. Each result is checked
 * after the cast to float, so a product too large for float is caught as infinity.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeVectorDotProduct : Node
    {
        #region Properties

        private float scalarX;

        [DisplayName("Scalar X"), Category("Dot Product"), Browsable(true),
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

        [DisplayName("Scalar Y"), Category("Dot Product"), Browsable(true),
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
        [DisplayName("Scalar Z"), Category("Dot Product"), Browsable(true),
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

        public NodeVectorDotProduct()
        {
            Name = "Dot Product";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;

            MicroIcon = "microDotProduct";
            this.AddOutput<Image4DFloat>("Out");
            this.AddInput<Image4DVector3>("v1");
            this.AddInputOptional<Image4DVector3>("v2");

            // With these defaults of (1,1,1), the unconnected case gives the sum of the three
            // components: (2,3,4) gives 9.
            ScalarX = 1;
            ScalarY = 1;
            ScalarZ = 1;
        }

        public override void Evaluate()
        {
            Image4DVector3 img1 = Inputs["v1"].GetValue<Image4DVector3>();
            // The output is a float image with v1's layout, holding one scalar per voxel instead
            // of a vector.
            Image4DFloat resultImage = Image4DFloat.CloneEmpty(img1);

            // The branch is selected by whether v2 has a connection, not by its value.
            if (Inputs["v2"].HasConnectedNodes())
            {
                Image4DVector3 img2 = Inputs["v2"].GetValue<Image4DVector3>();
                // v2 must match v1 in all four dimensions, because the loop indexes both images by
                // v1's voxel count.
                if (!img1.IsSizeCompatible4D(img2))
                {
                    throw new Exception("Matrix sizes not compatible.");
                }

                for (int i = 0; i < img1.Count; i++)
                {
                    resultImage[i] = (float)img1[i].DotProduct(img2[i]);
                    CheckResult(resultImage[i]);
                }
            }
            else
            {
                Vector3 v = new Vector3(scalarX, scalarY, scalarZ);
                for (int i = 0; i < img1.Count; i++)
                {
                    resultImage[i] = (float)img1[i].DotProduct(v);
                    CheckResult(resultImage[i]);
                }
            }

            Outputs["Out"].SetValue(resultImage);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Receives the stored float value, so infinity and NaN are judged at float precision, with
        /// infinity reported first.
        /// </summary>
        private void CheckResult(float result)
        {
            if (float.IsInfinity(result))
            {
                throw new Exception("Generates numbers too large to represent with this value type.");
            }
            if (float.IsNaN(result))
            {
                throw new Exception("Generates numbers that are not defined.");
            }
        }
    }
}
