/*
 * Adds images voxel by voxel and writes the result to Out. With several images on the multi input
 * Add it sums them all; with a single image it adds the Scalar property to it. Every result goes
 * through CheckResult, so evaluation stops with an exception at the first infinite or NaN voxel.
 */
using Mice.Types;
using System;
using System.Collections.Generic;

namespace Mice.Nodes
{
    class NodeImageAdd : Node
    {
        private float scalar;

        [System.ComponentModel.DisplayName("Number")]
        [System.ComponentModel.Category("Add")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The scalar to add to an image. Disregarded if more than one image is connected to the input.")]
        public float Scalar
        {
            get { return scalar; }
            set
            {
                scalar = value;
                this.Invalidate();
            }
        }

        public NodeImageAdd()
            : base()
        {
            Name = "Add";
            NodeVersion = "0.1";
            ToolTip = "Adds two or more images together, or a scalar to an image. If multiple images are added, matrix sizes must be equal.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Out");
            AddInputMulti<Image4DFloat>("Add");
            Scalar = 0f;
            MicroIcon = "microPlusBitmap";
        }

        public override void Evaluate()
        {
            List<Image4DFloat> inputs = this.Inputs["Add"].GetValues<Image4DFloat>();
            // The output takes the shape of the first image, and progress counts one step per
            // voxel.
            Image4DFloat output = inputs[0].CloneEmpty();
            this.SetMaxProgressSteps(inputs[0].Count);
            // With several images, Scalar is ignored and output voxel i is the sum of voxel i of
            // every image, so 1, 2 and 3 give 6. With one image, each voxel gets Scalar added.
            if (inputs.Count > 1)
            {
                if (!Image4DFloat.IsAllSizeCompatible4D(inputs))
                {
                    throw new Exception("Matrix sizes not compatible.");
                }
                for (int i = 0; i < inputs[0].Count; i++)
                {
                    float result = 0;
                    foreach (Image4DFloat n in inputs)
                    {
                        result += n[i];
                    }
                    output[i] = result;
                    CheckResult(output[i]);
                    ProgressStep();
                }
            }
            else
            {
                for (int i = 0; i < inputs[0].Count; i++)
                {
                    output[i] = inputs[0][i] + this.scalar;
                    CheckResult(output[i]);
                    ProgressStep();
                }
            }
            Outputs["Out"].SetValue(output);
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Throws when a result has overflowed to infinity or is NaN. A NaN already present in an
        /// input also triggers it.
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
