/*
 * Divides the Image input voxel by voxel, either by each image connected to Divide Images in turn
 * or, when none is connected, by the Scalar property. Divisor images must match Image in 4D size.
 * A zero divisor voxel throws, and CheckResult throws on infinite or NaN results, so any failure
 * aborts the whole evaluation.
 */
using Mice.Types;
using System;
using System.Collections.Generic;

namespace Mice.Nodes
{
    class NodeImageDivide : Node
    {
        private float scalar;

        [System.ComponentModel.DisplayName("Scalar")]
        [System.ComponentModel.Category("Divide")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Divide the input with this scalar. Disregarded if more than one image is connected to the inputs. Cannot be 0.")]
        public float Scalar
        {
            get { return scalar; }
            // Zero is rejected outright, without Invalidate, so Scalar keeps its previous value.
            // Since the constructor sets it to 1, the scalar path never divides by zero.
            set
            {
                if (value == 0)
                {
                    return;
                }
                scalar = value;
                this.Invalidate();
            }
        }


        public NodeImageDivide()
            : base()
        {
            Name = "Divide";
            NodeVersion = "0.1";
            ToolTip = "Divides one image with one or more others, or an image by a scalar. If an image is divided by one or several others, all matrix sizes must be equal.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");
            AddInputOptionalMulti<Image4DFloat>("Divide Images");
            Scalar = 1f;
            MicroIcon = "microDivBitmap";
        }

        public override void Evaluate()
        {
            Image4DFloat inputImg = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DFloat output = inputImg.CloneEmpty();
            if (Inputs["Divide Images"].HasConnectedNodes())
            {
                // All divisor sizes are checked before any voxel is computed.
                List<Image4DFloat> images = Inputs["Divide Images"].GetValues<Image4DFloat>();
                foreach (Image4DFloat img in images)
                {
                    if (!img.IsSizeCompatible4D(inputImg))
                    {
                        throw new Exception("Matrix sizes not compatible.");
                    }
                }
                this.SetRunProgress(100);
                for (int i = 0; i < inputImg.Count; i++)
                {
                    // Divisions run left to right. Voxel 12 with divisor voxels 2 and 3 gives 12 /
                    // 2 / 3 = 2.
                    float result = inputImg[i];
                    for (int n = 0; n < images.Count; n++)
                    {
                        if (images[n][i] == 0)
                        {
                            throw new Exception("Division by zero.");
                        }
                        result /= images[n][i];
                    }
                    output[i] = result;
                    CheckResult(output[i]);
                }
            }
            else
            {
                ProgressStep();
                for (int i = 0; i < inputImg.Count; i++)
                {
                    // A very small nonzero Scalar can still push a result to infinity, which
                    // CheckResult catches.
                    output[i] = inputImg[i] / Scalar;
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
