/*
 * Takes the square root of every voxel of a float image and writes the results into a new image of
 * the same size. It stops the whole evaluation with an exception at the first negative input, or
 * at any result that is infinite or NaN, and sets the "Result" output only if every voxel
 * succeeds.
 */
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeImageSquareRoot : Node
    {
        public NodeImageSquareRoot() : base()
        {
            Name = "Square Root";
            NodeVersion = "0.1";
            ToolTip = "Calculate the square root of each voxel in the input image.";
            NodeType = NodeTypes.Micro;
            AddOutput<Image4DFloat>("Result");

            AddInput<Image4DFloat>("Image");
            MicroIcon = "microSquareRootBitmap";
        }

        public override void Evaluate()
        {
            Image4DFloat input = Inputs["Image"].GetValue<Image4DFloat>();

            Image4DFloat output = input.CloneEmpty();
            // Tick progress as complete.
            SetRunProgress(100);

            // Progress was already set to 100 before this loop, so no per-voxel progress steps are
            // reported.
            for (int i = 0; i < input.Count; i++)
            {
                // A NaN input fails the < 0 test and reaches Math.Sqrt, which returns NaN, so
                // CheckResult rejects it as undefined. Negative zero also passes and yields
                // negative zero.
                if (input[i] < 0)
                {
                    throw new Exception("Can't find the square root of a negative number, this would generate a complex number and is not supported by this image format.");
                }
                output[i] = (float)Math.Sqrt(input[i]);
                CheckResult(output[i]);
            }


            Outputs["Result"].SetValue(output);

            //Set all outputs as ready.
            SetAllOutputsReady();
        }
        /// <summary>
        /// Only infinity and NaN are rejected. Here an infinite result can come only from an
        /// infinite input, because the square root of any finite float is finite.
        /// </summary>
        private void CheckResult(float result)
        {
            // We can't represent infinity.
            if (Single.IsInfinity(result))
            {
                throw new Exception("Generates numbers too large to represent with this value type.");
            }

            // We can't represent undefined values
            if (Single.IsNaN(result))
            {
                throw new Exception("Generates numbers that are not defined.");
            }
        }
    }
}
