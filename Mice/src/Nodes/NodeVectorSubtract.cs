using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Subtracts every connected image from the main image voxel by voxel, or subtracts the
    /// per-axis scalars when none is connected.
    /// </summary>
    class NodeVectorSubtract : Node
    {
        private float scalarX;
        /// <summary>
        /// Property for value subtracted from x dimension in each 3D vector of the input image.
        /// </summary>
        [DisplayName("Scalar X")]
        [Category("Subtract"), Browsable(true), Description("A value used to perform the calculation if no secondary image is connected.")]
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
        /// Property for value subtracted from y dimension in each 3D vector of the input image.
        /// </summary>
        [DisplayName("Scalar Y")]
        [Category("Subtract"), Browsable(true), Description("A value used to perform the calculation if no secondary image is connected.")]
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
        /// Property for value subtracted from z dimension in each 3D vector of the input image.
        /// </summary>
        [DisplayName("Scalar Z")]
        [Category("Subtract"), Browsable(true), Description("A value used to perform the calculation if no secondary image is connected.")]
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

        public NodeVectorSubtract() : base()
        {
            Name = "Subtract";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DVector3>("Out");

            AddInput<Image4DVector3>("Image");
            AddInputOptionalMulti<Image4DVector3>("Subtract");
            MicroIcon = "microMinusBitmap";

            // Defaults of 0 make the scalar path pass the image through unchanged.
            ScalarX = 0;
            ScalarY = 0;
            ScalarZ = 0;
        }

        public override void Evaluate()
        {
            Image4DVector3 input = Inputs["Image"].GetValue<Image4DVector3>();

            Image4DVector3 result = input.CloneEmpty();

            // Tick progress as complete.
            SetRunProgress(100);

            // If we have images connected, otherwise we will just use the set scalar.
            if (Inputs["Subtract"].HasConnectedNodes())
            {
                List<Image4DVector3> subtractFrom = Inputs["Subtract"].GetValues<Image4DVector3>();

                // Make sure all the images are compatible.
                List<Image4DVector3> allImages = new List<Image4DVector3>(subtractFrom);
                allImages.Add(input);
                if (!Image4D.IsAllSizeCompatible4D(allImages))
                {
                    throw new Exception("Matrix sizes not compatible.");
                }

                for (int i = 0; i < input.Count; i++)
                {
                    Vector3 value = input[i];
                    foreach (var item in subtractFrom)
                    {
                        // All connected images are subtracted in turn, so image minus A minus B.
                        value -= item[i];
                    }
                    result[i] = value;
                    // Only the final difference is checked for infinity or NaN.
                    CheckResult(result[i]);
                }
            }
            else
            {
                var scalar = new Vector3(scalarX, scalarY, scalarZ);
                for (int i = 0; i < input.Count; i++)
                {
                    result[i] = input[i] - scalar;
                    CheckResult(result[i]);
                }
            }

            Outputs["Out"].SetValue(result);

            //Set all outputs as ready.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Rejects any infinite or NaN component, aborting the whole evaluation without setting an
        /// output.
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
