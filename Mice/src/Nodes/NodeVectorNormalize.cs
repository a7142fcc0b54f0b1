/*
 * Replaces every vector of a 3D-vector image with the result of its Normalize method and writes
 * them into a new image of the same size on the "Out" port.
 */
using System;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeVectorNormalize : Node
    {
        public NodeVectorNormalize() : base()
        {
            Name = "Normalize";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;
            MicroIcon = "microUnitVectorBitmap";

            AddOutput<Image4DVector3>("Out");
            AddInput<Image4DVector3>("v");
        }

        public override void Evaluate()
        {
            Image4DVector3 input = Inputs["v"].GetValue<Image4DVector3>();

            Image4DVector3 output = input.CloneEmpty();

            // Tick progress as complete.
            SetRunProgress(100);

            for (int i = 0; i < input.Count; i++)
            {
                // What comes back for a zero-length vector is decided by Vector3.Normalize; this
                // loop adds no check for infinity or NaN.
                output[i] = input[i].Normalize();
            }


            Outputs["Out"].SetValue(output);

            //Set all outputs as ready.
            SetAllOutputsReady();
        }
    }
}
