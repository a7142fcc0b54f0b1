/*
 * Exposes the name of an input image as a string output. Choosing an image type rebuilds the
 * node's ports so that the optional Image input accepts that type. Evaluate reads Name through the
 * common Image4D base, so one line serves all four image types.
 */
using System;
using Mice;
using System.ComponentModel;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeImageNameToString : Node
    {
        #region Properties

        private Image4D.ImageType iType = Image4D.ImageType.Image;

        [DisplayName("Image Type"), Category("Image"), Browsable(true),
        Description("The type of image to get information from.")]
        public Image4D.ImageType IType
        {
            get { return iType; }
            // Setting the type both invalidates the node and rebuilds its ports through UpdateIOs.
            // Writing the field directly would do neither.
            set
            {
                iType = value;
                Invalidate();
                UpdateIOs();
            }
        }
        #endregion Properties

        public NodeImageNameToString()
        {
            Name = "Image Name";
            NodeVersion = "1.0";
            Description = "Name";
            NodeType = NodeTypes.Value;
            // Assigned through the property rather than the field, so UpdateIOs runs and the ports
            // exist as soon as the node is built.
            IType = Image4D.ImageType.Image;
        }

        private void UpdateIOs()
        {
            RemoveAllIO();
            switch (iType)
            {
                case Image4D.ImageType.Mask:
                    this.AddInputOptional<Image4DBool>("Image");
                    break;
                case Image4D.ImageType.Image:
                    this.AddInputOptional<Image4DFloat>("Image");
                    break;
                case Image4D.ImageType.Complex:
                    this.AddInputOptional<Image4DComplex>("Image");
                    break;
                case Image4D.ImageType.Vector:
                    this.AddInputOptional<Image4DVector3>("Image");
                    break;
            }
            // The string output is added after the switch, so it exists even for a type value
            // outside the four cases.
            this.AddOutput<string>("Value");
        }

        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Inputs["Image"].GetValue<Image4D>().Name);
            SetAllOutputsReady();
        }
    }
}
