/*
 * Multiplies voxel by voxel all images connected to Multiply Images, or a single connected image
 * by Scalar, and writes the product to Out. All connected images must be 4D size compatible; this
 * check runs even when only one is connected. Any infinite or NaN product throws through
 * CheckResult.
 */
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeImageMultiply : Node
    {
        private float scalar;

        [System.ComponentModel.DisplayName("Scalar")]
        [System.ComponentModel.Category("Multiply")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The scalar to multiply with an image. Disregarded if more than one image is connected to the input.")]
        public float Scalar
        {
            get { return scalar; }
            set
            {
                scalar = value;
                this.Invalidate();
            }
        }

        public NodeImageMultiply()
            :base()
        {
            Name = "Multiply";
            NodeVersion = "0.1";
            ToolTip = "Multiplies two or more images together, or an image with a scalar. If multiple images are multiplied, matrix sizes must be equal.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Out");
            AddInputMulti<Image4DFloat>("Multiply Images");
            MicroIcon = "microMultiBitmap";
            // The default of 1 leaves a single image unchanged.
            Scalar = 1f;
        }

        public override void Evaluate()
        {
            var images = Inputs["Multiply Images"].GetValues<Image4DFloat>();
            Image4DFloat output = images[0].CloneEmpty();
            if (!Image4DFloat.IsAllSizeCompatible4D(images))
            {
                throw new Exception("Matrix sizes not compatible.");
            }
            this.SetRunProgress(100);
            // With several images, Scalar is ignored.
            if (images.Count > 1)
            {
                for (int i = 0; i < images[0].Count; i++)
                {
                    // The product starts from the first image's voxel and multiplies in the rest,
                    // so 2, 3 and 4 give 24.
                    float result = images[0][i];
                    for (int n = 1; n < images.Count; n++)
                    {
                        result *= images[n][i];
                    }
                    // Only the final product is checked, so an intermediate overflow that ends as
                    // infinity or NaN is reported here.
                    CheckResult(result);
                    output[i] = result;
                }
            }
            else
            {

                for (int i = 0; i < images[0].Count; i++)
                {
                    output[i] = images[0][i] * scalar;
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
