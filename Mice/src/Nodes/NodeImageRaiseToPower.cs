using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Raises each voxel to a power taken either from a second image at the same index or from the
    /// Scalar property.
    /// </summary>
    class NodeImageRaiseToPower : Node
    {
        private float scalar;
        /// <summary>
        /// Property for the value that is raised to the input values. Disregarded if an image is connected.
        /// </summary>
        [DisplayName("Number")]
        [Category("Raise To Power"), Browsable(true), Description("Raise each voxel in the input image to the power of specified number. Disregarded if an image is connected to the secondary input.")]
        public float Scalar
        {
            get 
            {
                return scalar;
            }
            set
            {
                scalar = value;
                Invalidate();
            }
        }

        public NodeImageRaiseToPower() : base()
        {
            Name = "Raise To Power";
            NodeVersion = "0.1";
            ToolTip = "Raise each voxel in the input image to the power of the voxel value in the secondary input image, or by a scalar.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Out");

            AddInput<Image4DFloat>("Image");
            AddInputOptional<Image4DFloat>("Raise to");
            MicroIcon = "microRaiseToBitmap";

            // With the default of 0 every voxel becomes 1, including 0 to the power 0, which
            // Math.Pow returns as 1.
            Scalar = 0;
        }

        public override void Evaluate()
        {
            Image4DFloat input = Inputs["Image"].GetValue<Image4DFloat>();

            Image4DFloat output = input.CloneEmpty();

            SetMaxProgressSteps(input.Count);

            if (Inputs["Raise to"].HasConnectedNodes())
            {
                // We need to raise to the power of the values in the image.

                Image4DFloat raisedValueImage = Inputs["Raise to"].GetValue<Image4DFloat>();

                // Make sure the secondary input image is compatible.
                if (!input.IsSizeCompatible4D(raisedValueImage))
                {
                    throw new Exception("Matrix sizes not compatible.");
                }

                for (int i = 0; i < input.Count; i++)
                {
                    // Tick progress as complete.
                    ProgressStep();

                    // Math.Pow gives NaN for a negative base with a non-integer exponent and
                    // infinity for 0 to a negative power; both are rejected by CheckResult.
                    output[i] = (float)Math.Pow(input[i], raisedValueImage[i]);
                    CheckResult(output[i]);
                }
            }
            else
            {
                // We need to raise to the power of the scalar value property.

                for (int i = 0; i < input.Count; i++)
                {
                    // Tick progress as complete.
                    ProgressStep();

                    output[i] = (float)Math.Pow(input[i], scalar);
                    CheckResult(output[i]);
                }
            }


            Outputs["Out"].SetValue(output);

            //Set all outputs as ready.
            SetAllOutputsReady();
        }

        private void CheckResult(float result)
        {
            // We can't represent infinity.
            if (Single.IsInfinity(result))
            {
                throw new Exception("Generates numbers too large to represent with this value type.");
            }

            // We can't represent undefined values
            if (Single.IsNaN(result))
            {
                throw new Exception("Generates numbers that are not defined.");
            }
        }
    }
}
