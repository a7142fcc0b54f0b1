/*
 * Subtracts from the Image input either each image connected to the optional Subtract input or,
 * when none is connected, the Scalar property, and writes the result to Out. Subtracted images
 * must be 4D size compatible with Image. CheckResult throws on the first infinite or NaN voxel.
 */
using Mice.Types;
using System;
using System.Collections.Generic;

namespace Mice.Nodes
{
    class NodeImageSubtract : Node
    {
        private float scalar;

        [System.ComponentModel.DisplayName("Number")]
        [System.ComponentModel.Category("Subtract")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The scalar to subtract from an image. Disregarded if more than one image is connected to the inputs.")]
        public float Scalar
        {
            get { return scalar; }
            set
            {
                scalar = value;
                this.Invalidate();
            }
        }

        public NodeImageSubtract()
            : base()
        {
            Name = "Subtract";
            NodeVersion = "0.1";
            ToolTip = "Subtracts two or more images from another, or a scalar from an image. If one or several images are subtracted from another, all matrix sizes must be equal.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");
            AddInputOptionalMulti<Image4DFloat>("Subtract");
            MicroIcon = "microMinusBitmap";
            // The default of 0 leaves the image unchanged until a Number is set.
            Scalar = 0f;
        }

        public override void Evaluate()
        {
            var inputImage = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DFloat output = inputImage.CloneEmpty();
            this.SetRunProgress(100);
            if (this.Inputs["Subtract"].HasConnectedNodes())
            {
                List<Image4DFloat> sImages = Inputs["Subtract"].GetValues<Image4DFloat>();
                // The whole list is checked against Image in one call before any voxel is
                // computed.
                if (!inputImage.IsSizeCompatible4D(sImages))
                {
                    throw new Exception("Matrix sizes not compatible.");
                }
                for (int i = 0; i < inputImage.Count; i++)
                {
                    // Images are subtracted in order, so a voxel of 10 with 3 and 2 connected
                    // gives 5.
                    float result = inputImage[i];
                    foreach (Image4DFloat n in sImages)
                    {
                        result -= n[i];
                    }
                    output[i] = result;
                    CheckResult(output[i]);
                }
            }
            else
            {
                for (int i = 0; i < inputImage.Count; i++)
                {
                    // The scalar path is used only when nothing is connected to Subtract.
                    output[i] = inputImage[i] - Scalar;
                    CheckResult(output[i]);
                }
            }
            Outputs["Out"].SetValue(output);
            this.SetAllOutputsReady();
        }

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
