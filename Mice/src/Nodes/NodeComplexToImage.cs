/*
 * Splits a complex 4D image into two float images holding its real and imaginary parts, voxel by
 * voxel, and publishes them on the "Real" and "Imaginary" outputs.
 */
using System.Linq;

using Mice.Types;

namespace Mice.Nodes
{
    class NodeComplexToImage : Node
    {
        public NodeComplexToImage()
        {
            Name = "Complex";
            ToolTip = "Calculate the real and imaginary component images from a complex image.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Real");
            AddOutput<Image4DFloat>("Imaginary");

            AddInput<Image4DComplex>("Image");
        }

        public override void Evaluate()
        {
            Image4DComplex input = Inputs["Image"].GetValue<Image4DComplex>();

            // Both outputs copy the input's layout, so one flat index i addresses the same voxel
            // in all three images.
            Image4DFloat outreal = Image4DFloat.CloneEmpty(input);
            Image4DFloat outimag = Image4DFloat.CloneEmpty(input);

            for (int i = 0; i < input.Count; i++)
            {
                // Each part is cast down to float to fit the output image type.
                outreal[i] = (float)input[i].Real;
                outimag[i] = (float)input[i].Imaginary;
            }

            Outputs["Real"].SetValue(outreal);
            Outputs["Imaginary"].SetValue(outimag);

            SetAllOutputsReady();
        }
    }
}
