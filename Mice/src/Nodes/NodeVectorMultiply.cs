using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Multiplies the voxels of all connected vector images together, or scales a single image by
    /// the per-axis scalars.
    /// </summary>
    class NodeVectorMultiply : Node
    {
        private float scalarX;
        /// <summary>
        /// Property for value multiplied to x dimension on all vectors in the input image.
        /// </summary>
        [DisplayName("Scalar X")]
        [Category("Multiply"), Browsable(true), Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarX
        {
            get 
            {
                return scalarX;
            }
            set
            {
                scalarX = value;
                Invalidate();
            }
        }

        private float scalarY;
        /// <summary>
        /// Property for value multiplied to y dimension on all vectors in the input image.
        /// </summary>
        [DisplayName("Scalar Y")]
        [Category("Multiply"), Browsable(true), Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarY
        {
            get
            {
                return scalarY;
            }
            set
            {
                scalarY = value;
                Invalidate();
            }
        }

        private float scalarZ;
        /// <summary>
        /// Property for value multiplied to z dimension on all vectors in the input image.
        /// </summary>
        [DisplayName("Scalar Z")]
        [Category("Multiply"), Browsable(true), Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarZ
        {
            get
            {
                return scalarZ;
            }
            set
            {
                scalarZ = value;
                Invalidate();
            }
        }

        public NodeVectorMultiply() : base()
        {
            Name = "Multiply";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DVector3>("Out");

            AddInputMulti<Image4DVector3>("Multiply Images");

            MicroIcon = "microMultiBitmap";

            // Defaults of 1 make a lone input pass through unchanged.
            ScalarX = 1;
            ScalarY = 1;
            ScalarZ = 1;
        }

        public override void Evaluate()
        {
            List<Image4DVector3> input = Inputs["Multiply Images"].GetValues<Image4DVector3>();

            // The compatibility check runs after input[0] is read, so an empty input list fails on
            // indexing before this message is reached.
            Image4DVector3 result = input[0].CloneEmpty();

            // Make sure all the images are compatible.
            if (!Image4D.IsAllSizeCompatible4D(input))
            {
                throw new Exception("Matrix sizes not compatible.");
            }

            var scalar = new Vector3(scalarX, scalarY, scalarZ);

            // Tick progress as complete.
            SetRunProgress(100);

            // Connected images take precedence: the scalar properties are only used when exactly
            // one image is connected.
            if (input.Count > 1)
            {
                // We can multiply all images together.
                for (int i = 0; i < input[0].Count; i++)
                {
                    Vector3 value = input[0][i];
                    // Go through all the input images.
                    for (int m = 1; m < input.Count; m++)
                    {
                        // Vector3 multiplication here is whatever the * operator on Vector3
                        // defines; every image from index 1 onward is folded into the running
                        // product for the same voxel.
                        value *= input[m][i];
                    }
                    // Checking only the final product means an intermediate infinity or NaN is
                    // reported only if it survives to the end.
                    CheckResult(value);

                    result[i] = value;
                }
            }
            else
            {
                // We need to use the scalar.
                for (int i = 0; i < input[0].Count; i++)
                {
                    result[i] = input[0][i] * scalar;
                    CheckResult(result[i]);
                }
            }


            Outputs["Out"].SetValue(result);

            //Set all outputs as ready.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Rejects any component that is infinite or NaN, so one bad voxel aborts the whole
        /// evaluation and no output is set.
        /// </summary>
        private void CheckResult(Vector3 result)
        {
            // We can't represent infinity.
            if (Double.IsInfinity(result[0]) || Double.IsInfinity(result[1]) || Double.IsInfinity(result[2]))
            {
                throw new Exception("Generates numbers too large to represent with this value type.");
            }

            // We can't represent undefined values
            if (Double.IsNaN(result[0]) || Double.IsNaN(result[1]) || Double.IsNaN(result[2]))
            {
                throw new Exception("Generates numbers that are not defined.");
            }
        }
    }
}
