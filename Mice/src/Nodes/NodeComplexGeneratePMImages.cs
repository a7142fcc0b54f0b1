/*
 * Builds a complex image voxel by voxel from a magnitude image and a phase image in polar form.
 */
using System.Linq;
using System.Numerics;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Generates a new complex image from magnitude and phase images.
    /// </summary>
    class NodeComplexGeneratePMImages : Node
    {
        public NodeComplexGeneratePMImages()
        {
            Name = "Complex";
            NodeVersion = "0.1";
            ToolTip = "Generate a complex image from magnitude and phase images.";
            AddInput<Image4DFloat>("Magnitude");
            AddInput<Image4DFloat>("Phase");
            AddOutput<Image4DComplex>("Image");
        }

        public override void Evaluate()
        {
            Image4DFloat magnitude = Inputs["Magnitude"].GetValue<Image4DFloat>();
            Image4DFloat phase = Inputs["Phase"].GetValue<Image4DFloat>();
            // Shape and geometry come from the phase image; magnitude is read at the same flat
            // index, so it needs at least as many voxels.
            Image4DComplex cImage = Image4DComplex.CloneEmpty(phase);

            for (int i = 0; i < cImage.Count; i++)
            {
                // Phase is taken in radians: magnitude 2 with phase π/2 gives about (0, 2).
                cImage[i] = Complex.FromPolarCoordinates(magnitude[i], phase[i]);
            }

            Outputs["Image"].SetValue(cImage);
            SetAllOutputsReady();
        }
    }
}
