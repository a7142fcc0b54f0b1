/*
 * Combines two or more same-sized 4D boolean masks voxel by voxel into their parity. Evaluate
 * checks that all inputs share the 4D size, then fills an emptied copy of the first input in
 * parallel over voxel indices.
 */
using Mice.Types;
using System;
using System.Linq;

namespace Mice.Nodes
{
    class NodeMaskXor : Node
    {
        public NodeMaskXor() : base()
        {
            Name = "XOR";
            AddOutput<Image4DBool>("Out");
            AddInputMulti<Image4DBool>("In", 2);
            NodeVersion = "0.1";
            ToolTip = "Output is TRUE if an odd number of inputs are TRUE.";
            NodeType = NodeTypes.Micro;
            MicroIcon = "microXorBitmap";
            Redraw();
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
                    state.Break();
                }
                bool value = false;
                foreach (var input in addImages)
                {
                    // Each true input flips value; for example, inputs true, false, true flip it
                    // to true and then back to false.
                    value = (input[i] && !value) || (!input[i] && value);
                }
                result[i] = value;
            });

            Outputs["Out"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
