/*
 * Rounds each component of every vector in a 3D-vector image to a whole number and writes the
 * results into a new image of the same size on the "Result" port.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeVectorRound : Node
    {
        public NodeVectorRound() : base()
        {
            Name = "Round";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DVector3>("Result");

            AddInput<Image4DVector3>("Image");
            MicroIcon = "microRoundBitmap";
        }

        public override void Evaluate()
        {
            Image4DVector3 input = Inputs["Image"].GetValue<Image4DVector3>();

            Image4DVector3 output = input.CloneEmpty();

            SetMaxProgressSteps(input.Count);

            // Tick progress as complete.
            SetRunProgress(100);

            // Math.Round without a MidpointRounding argument rounds halves to even, so 2.5 becomes
            // 2 and 3.5 becomes 4. Each vector ticks one progress step, even though run progress
            // was already set to 100.
            for (int i = 0; i < input.Count; i++)
            {
                output[i] = new Vector3(Math.Round(input[i][0]), Math.Round(input[i][1]), Math.Round(input[i][2]));
                ProgressStep();
            }


            Outputs["Result"].SetValue(output);

            //Set all outputs as ready.
            SetAllOutputsReady();
        }
    }
}
