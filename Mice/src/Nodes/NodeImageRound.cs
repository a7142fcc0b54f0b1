/*
 * Rounds every voxel of Image to an integer and writes the result to the port named Result,
 * setting progress to 100 before the pass.
 */
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeImageRound : Node
    {
        public NodeImageRound()
            : base()
        {
            Name = "Round";
            NodeVersion = "0.1";
            ToolTip = "Rounds each voxel value to the closest integer.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Result");
            AddInput<Image4DFloat>("Image");
            MicroIcon = "microRoundBitmap";
        }

        public override void Evaluate()
        {
            Image4DFloat inputImage = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DFloat result = inputImage.CloneEmpty();
            this.SetRunProgress(100);
            for (int i = 0; i < inputImage.Count; i++)
            {
                // Math.Round with no mode rounds midpoints to the nearest even integer, so 2.5
                // gives 2 and 3.5 gives 4.
                result[i] = (float)Math.Round(inputImage[i]);
            }
            Outputs["Result"].SetValue(result);
            this.SetAllOutputsReady();
        }
    }
}
