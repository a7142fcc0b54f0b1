/*
 * Splits a complex-valued 4D image into two float images holding each voxel's magnitude and phase.
 * Both outputs are created from the input with CloneEmpty and filled in one pass over every voxel
 * index.
 */
using Mice.Types;

namespace Mice.Nodes
{
    class NodeComplexToPMImage : Node
    {
        public NodeComplexToPMImage()
        {
            Name = "Complex";
            NodeVersion = "0.1";
            ToolTip = "Calculate the magnitude and phase component images from a complex image.";
            AddOutput<Image4DFloat>("Magnitude");
            AddOutput<Image4DFloat>("Phase");
            AddInput<Image4DComplex>("Image");
        }


        public override void Evaluate()
        {
            Image4DComplex cImg = Inputs["Image"].GetValue<Image4DComplex>();
            Image4DFloat magImg = Image4DFloat.CloneEmpty(cImg);
            Image4DFloat phaImg = Image4DFloat.CloneEmpty(cImg);

            for (int i = 0; i < cImg.Count; i++)
            {
                // Both values are narrowed to float, so precision beyond single float is lost in
                // the outputs.
                magImg[i] = (float)cImg[i].Magnitude;
                phaImg[i] = (float)cImg[i].Phase;
            }

            Outputs["Magnitude"].SetValue(magImg);
            Outputs["Phase"].SetValue(phaImg);

            SetAllOutputsReady();
        }
    }
}
