/*
 * Outputs the voxel-wise logical NOT of the "In" mask, inverting voxels in parallel into a
 * same-shaped empty clone.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mice.Types;

namespace Mice.Nodes
{
  class NodeMaskNot : Node
  {
    public NodeMaskNot()
    {
      this.Name = "NOT";
      this.NodeVersion = "0.1";
      this.ToolTip = "Output is TRUE if input is FALSE.";

      this.AddOutput<Image4DBool>("Out");
      this.AddInput<Image4DBool>("In");

      this.NodeType = NodeTypes.Micro;
      this.MicroIcon = "microNotBitmap";
      Redraw();
    }

    public override void Evaluate()
    {
      var sourceImage = this.Inputs["In"].GetValue<Image4DBool>();

      var result = sourceImage.CloneEmpty();

      this.SetRunProgress(100);

      Parallel.For(0, sourceImage.Count, (i, state) =>
      {
        // Break stops iterations with higher indices from starting, but this iteration still
        // writes its voxel.
        if (Aborting)
          state.Break();

        result[i] = !sourceImage[i];

      });




      this.Outputs["Out"].SetValue(result);
      this.SetAllOutputsReady();
    }

  }



}
