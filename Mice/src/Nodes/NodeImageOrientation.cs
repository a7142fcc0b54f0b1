using Mice.Types;

using itk.simple;

namespace Mice.Nodes
{
    // A node part defines the basics of a node. It has an Evaluate() method that gets run when the flowchart is run.
    class NodeImageOrientation : Node
    {
        public NodeImageOrientation() : base()
        {
            // ====================================================================
            // Define meta-data here
            // ====================================================================
            Name = "Orientation";
            
            NodeVersion = "0.1";

            ToolTip = "Change the orientation (i.e. the rotation matrix) of the input image to that of a reference image. It will not affect the pixel data of the image.";

            // ====================================================================
            // Add Inputs and Outputs here
            // ====================================================================
            // Pre-define data Inputs
            AddInput<Image4DFloat>("Reference");
            AddInput<Image4DFloat>("Image");
            
            // Pre-define data output
            AddOutput<Image4DFloat>("Out");
        }

        // Evaluate() runs in a separate thread from the main thread. Use it to calculate and save your outputs.
        public override void Evaluate()
        {
            SetMaxProgressSteps(1);
            ProgressStep();
            // The input is cloned so the upstream node's image is never changed. Only the
            // orientation is replaced, and voxel data and position are left as they are.
            Image4DFloat img = Inputs["Image"].GetValue<Image4DFloat>().Clone();
            img.SetOrientation(Inputs["Reference"].GetValue<Image4DFloat>().Orientation);
            // Send the data to the output plug.
            // These must match with AddOutput<type>() names exactly.
            Outputs["Out"].SetValue(img);

            // Tell the flowchart we are done with the calculations.
            SetAllOutputsReady();
        }
    }
}
