/*
 * Adds vector images voxel by voxel. When more than one image is connected, all of them are
 * summed. With a single image, a constant vector built from the three scalar properties is added
 * to every voxel instead. Each result voxel is checked for infinite or NaN components, and the
 * first bad one ends evaluation with an exception.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeVectorAdd : Node
    {
        #region Properties

        private float scalarX;

        [DisplayName("Scalar X"), Category("Add"), Browsable(true),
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

        [DisplayName("Scalar Y"), Category("Add"), Browsable(true),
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
        [DisplayName("Scalar Z"), Category("Add"), Browsable(true),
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

        public NodeVectorAdd()
        {
            Name = "Add";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;

            this.AddOutput<Image4DVector3>("Out");
            this.AddInputMulti<Image4DVector3>("Add");

            MicroIcon = "microPlusBitmap";

            // With these zero defaults, a single connected image comes out with the same values.
            ScalarX = 0f;
            ScalarY = 0f;
            ScalarZ = 0f;
        }

        public override void Evaluate()
        {
            List<Image4DVector3> arrayOfInputs = Inputs["Add"].GetValues<Image4DVector3>();
            // The first connected image supplies the output's layout and the voxel count for both
            // loops, so at least one image must be connected.
            Image4DVector3 resultImag = arrayOfInputs[0].CloneEmpty();

            SetMaxProgressSteps(arrayOfInputs[0].Count);

            if (arrayOfInputs.Count > 1)
            {
                // The size check runs only when several images are summed; a lone image needs no
                // comparison.
                if (!Image4D.IsAllSizeCompatible4D(arrayOfInputs))
                {
                    throw new Exception("Matrix sizes not compatible.");
                }

                for (int i = 0; i < arrayOfInputs[0].Count; i++)
                {
                    Vector3 result = Vector3.Zero;
                    foreach (Image4DVector3 img in arrayOfInputs)
                    {
                        // Sums across all images, the first one included: voxels (1,2,3) and
                        // (4,5,6) give (5,7,9).
                        result += img[i];
                    }
                    resultImag[i] = result;
                    CheckResult(resultImag[i]);
                    this.ProgressStep();
                }
            }
            else
            {
                // The scalar vector is used only in the single-image branch. Once a second image
                // is connected, the scalars have no effect.
                Vector3 v = new Vector3(scalarX, scalarY, scalarZ);
                for (int i = 0; i < arrayOfInputs[0].Count; i++)
                {
                    // With Scalar X = 0.5 and the others zero, a voxel (1,2,3) becomes (1.5,2,3).
                    resultImag[i] = arrayOfInputs[0][i] + v;
                    CheckResult(resultImag[i]);
                    this.ProgressStep();
                }
            }

            Outputs["Out"].SetValue(resultImag);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Infinity is tested before NaN, so a voxel that holds both reports the overflow message.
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
