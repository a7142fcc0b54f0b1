/*
 * Combines two or more boolean masks voxel by voxel with a logical AND, after checking that every
 * input has the same 4D size; the result takes the shape of the first input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeMaskAnd : Node
    {
        public NodeMaskAnd()
        {
            Name = "AND";
            NodeVersion = "0.1";
            ToolTip = "Output is TRUE if all inputs are TRUE.";
            NodeType = NodeTypes.Micro;

            AddOutput<Image4DBool>("Out");
            AddInputMulti<Image4DBool>("In",2);
            MicroIcon = "microAndBitmap";
        }

        public override void Evaluate()
        {
            List<Image4DBool> addImages = Inputs["In"].GetValues<Image4DBool>();
            Image4DBool result = addImages[0].CloneEmpty();

            if (!Image4DBool.IsAllSizeCompatible4D(addImages))
            {
                throw new Exception("Matrix sizes not compatible.");
            }

            SetRunProgress(100);
            // Each voxel is independent, so the loop runs in parallel; after an abort request,
            // Break stops further iterations, but the current one still writes its voxel.
            Parallel.For(0, addImages[0].Count, (i, state) =>
            {
                if (Aborting)
                {
                    state.Break();
                }
                bool operation = true;
                // The scan stops at the first FALSE input, since one is enough to make the voxel
                // FALSE.
                foreach (Image4DBool image in addImages)
                {
                    if (!image[i])
                    {
                        operation = false;
                        break;
                    }
                }                
                result[i] = operation;
            });

            Outputs["Out"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
