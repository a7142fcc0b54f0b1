/*
 * Combines a real image and an imaginary image into one complex image, pairing element i of the
 * first with element i of the second. Evaluate reads both inputs, passes them to the static
 * GenerateImages, stores the result and marks the outputs ready. The shape of the output is copied
 * from the imaginary image.
 */
using Mice.Types;
using System.Numerics;
using System.Linq;

namespace Mice.Nodes
{
    internal class NodeComplexGenerateImages : Node
    {
        public NodeComplexGenerateImages() : base()
        {
            Name = "Complex";
            NodeVersion = "0.1";
            ToolTip = "Generate a complex image from real and imaginary images.";
            this.AddInput<Image4DFloat>("Real");
            this.AddInput<Image4DFloat>("Imaginary");

            this.AddOutput<Image4DComplex>("Image");
        }

        public override void Evaluate()
        {
            Image4DFloat imageRe = Inputs["Real"].GetValue<Image4DFloat>();
            Image4DFloat imageIm = Inputs["Imaginary"].GetValue<Image4DFloat>();

            Outputs["Image"].SetValue(GenerateImages(imageRe, imageIm));

            SetAllOutputsReady();
        }
        public static Image4DComplex GenerateImages(Image4DFloat reImage, Image4DFloat imImage)
        {
            // The loop runs over the imaginary image's element count and also indexes reImage with
            // the same range, so the real image must hold at least as many elements.
            var compImage = Image4DComplex.CloneEmpty(imImage);

            for (int i = 0; i < compImage.Count; i++)
            {
                compImage[i] = new Complex(reImage[i], imImage[i]);
            }
            return compImage;
        }
    }
}
