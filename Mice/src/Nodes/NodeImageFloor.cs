/*
 * Replaces every voxel of Image with its floor, so 1.7 becomes 1 and -1.5 becomes -2, and writes
 * the result to the port named Result. Progress is set to 100 before the pass.
 */
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeImageFloor : Node
    {

        public NodeImageFloor()
            : base()
        {
            Name = "Floor";
            NodeVersion = "0.1";
            ToolTip = "Rounds each voxel value to the closest, smaller integer.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Result");
            AddInput<Image4DFloat>("Image");
            MicroIcon = "microFloorBitmap";
        }

        public override void Evaluate()
        {
            Image4DFloat inputImage = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DFloat result = inputImage.CloneEmpty();
            this.SetRunProgress(100);
            for (int i = 0; i < inputImage.Count; i++)
            {
                // Math.Floor works on the value as a double, and the result is cast back to float.
                result[i] = (float)Math.Floor(inputImage[i]);
            }
            Outputs["Result"].SetValue(result);
            this.SetAllOutputsReady();
        }
    }
}
