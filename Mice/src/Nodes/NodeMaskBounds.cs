/*
 * Produces a mask that is true over the axis-aligned box of voxel indices holding a true value in
 * any of one or more input masks. The inputs must match in 4D size. The box is built by scanning
 * every voxel, then filled into an empty clone of the first input.
 */
using System;
using System.Collections.Generic;
using Mice;
using Mice.Utility;
using Mice.LinearAlgebra;
using Mice.Types;
using Mice.Utility.DataManagement;

namespace Mice.Nodes
{
    class NodeMaskBounds : Node
    {
        public NodeMaskBounds()
        {
            Name = "Bounds";
            NodeVersion = "0.1";
            ToolTip = "Create a mask which defines the bounding box of the input mask.";
            AddOutput<Image4DBool>("Out");
            AddInputMulti<Image4DBool>("In");
        }

        public override void Evaluate()
        {

            List<Image4DBool> inputs = Inputs["In"].GetValues<Image4DBool>();
            // The first input supplies the output shape and name, so an empty input list fails
            // here.
            Image4DBool output = inputs[0].CloneEmpty();
            output.Name += " Bounds";
            if(!Image4D.IsAllSizeCompatible4D(inputs))
            {
                throw new Exception("Matrix sizes not compatible.");
            }
            SetRunProgress(100);
            BoundingBox bounds = new BoundingBox();
            for(int i = 0; i < inputs[0].Count; i++)
            {
                if(Aborting)
                {
                    break;
                }

                // One true input is enough to record the voxel, so the remaining inputs are
                // skipped.
                foreach(var img in inputs)
                {
                    if (img[i])
                    {
                        bounds.ProcessPoint(img.GetVoxelIndex(i));
                        break;
                    }
                }
            }

            // Runs even after an abort, filling the box found so far.
            for(int i = 0; i < output.Count; i++)
            {
                if(bounds.IsInsideOrOnBorder(output.GetVoxelIndex(i)))
                {
                    output[i] = true;
                }
            }

            Outputs["Out"].SetValue(output);
            SetAllOutputsReady();
        }
    }
}
