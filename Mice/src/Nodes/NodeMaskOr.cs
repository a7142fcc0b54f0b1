/*
 * Combines two or more same-sized 4D boolean masks voxel by voxel with logical OR into the Out
 * output. Evaluate checks that all inputs share the 4D size, then visits every voxel index in
 * parallel. A voxel is set true as soon as any input is true there, in a result that starts as an
 * empty copy of the first input.
 */
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeMaskOr : Node
    {
        public NodeMaskOr() : base()
        {
            Name = "OR";
            AddOutput<Image4DBool>("Out");
            AddInputMulti<Image4DBool>("In", 2);
            NodeVersion = "0.1";
            ToolTip = "Output is TRUE if any input is TRUE.";
            NodeType = NodeTypes.Micro;
            MicroIcon = "microOrBitmap";
        }

        public override void Evaluate()
        {
            var addImages = Inputs["In"].GetValues<Image4DBool>();
            var result = addImages[0].CloneEmpty();

            if (!Image4D.IsAllSizeCompatible4D(addImages))
            {
                throw new Exception("Matrix sizes not compatible.");
            }

            SetRunProgress(100);
            System.Threading.Tasks.Parallel.For(0, addImages[0].Count, (i, state) =>
            {
                if (Aborting)
                {
                    // Break stops further iterations from being scheduled, so an aborted run can
                    // leave later voxels at their initial value.
                    state.Break();
                }
                bool value = false;
                foreach (var input in addImages)
                {
                    if (input[i])
                    {
                        value = true;
                        break;
                    }
                }
                result[i] = value;
            });

            Outputs["Out"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
