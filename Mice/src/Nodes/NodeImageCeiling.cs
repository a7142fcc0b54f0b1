/*
 * Replaces every voxel of Image with its ceiling, so 1.2 becomes 2 and -1.5 becomes -1, and writes
 * the result to Out. Progress is set to 100 before the single pass.
 */
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeImageCeiling : Node
    {

        public NodeImageCeiling()
            : base()
        {
            Name = "Ceiling";
            NodeVersion = "0.1";
            ToolTip = "Rounds each voxel value to the closest, larger integer.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");
            MicroIcon = "microCeilBitmap";
        }

        public override void Evaluate()
        {
            Image4DFloat inputImage = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DFloat output = inputImage.CloneEmpty();
            this.SetRunProgress(100);
            for (int i = 0; i < inputImage.Count; i++)
            {
                // Math.Ceiling is called on the value widened to double, and the result is cast
                // back to float.
                output[i] = (float)Math.Ceiling(inputImage[i]);
            }
            Outputs["Out"].SetValue(output);
            this.SetAllOutputsReady();
        }
    }
}
