/*
 * Replaces every voxel of the input 4D float image with its absolute value and publishes the
 * result on the Out output.
 */
using System;

namespace Mice.Nodes
{
    internal class NodeImageAbs : Node
    {
        public NodeImageAbs()
        {
            Name = "Absolute Value";
            NodeVersion = "0.1";
            ToolTip = "Calculates the absolute value of each voxel in the image.";
            NodeType = NodeTypes.Micro;
            AddOutput<Types.Image4DFloat>("Out");
            AddInput<Types.Image4DFloat>("Image");
            MicroIcon = "microAbsBitmap";
        }

        public override void Evaluate()
        {
            Types.Image4DFloat input = Inputs["Image"].GetValue<Types.Image4DFloat>();
            Types.Image4DFloat result = input.CloneEmpty();

            // There is one progress step per voxel, so the maximum equals input.Count and the
            // ProgressStep calls in the loop reach it exactly.
            SetMaxProgressSteps(input.Count);

            for (int i = 0; i < input.Count; i++)
            {
                result[i] = Math.Abs(input[i]);
                ProgressStep();
            }


            Outputs["Out"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
