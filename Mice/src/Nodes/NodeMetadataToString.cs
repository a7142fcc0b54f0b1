/*
 * Reads one metadata value from an input image and outputs it as a string. The Tag Name property
 * selects the tag and is also shown as the node's description. With Use Frame Prefix set, the tag
 * name starts with a one-based frame number before its first dot, which Evaluate strips off and
 * turns into a zero-based frame index for the lookup. Changing the image type rebuilds the ports,
 * here with a required rather than optional input.
 */
using System;
using System.Linq;
using Mice;
using System.ComponentModel;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeMetadataToString:Node
    {
        #region Properties

        private Image4D.ImageType iType = Image4D.ImageType.Image;

        [DisplayName("Image Type"), Category("Image"), Browsable(true),
            Description("The type of image to get information from.")]
        public Image4D.ImageType IType
        {
            get { return iType; }
            set
            {
                iType = value;
                Invalidate();
                UpdateIOs();
            }
        }

        private string tagName="";

        [DisplayName("Tag Name"), Category("Metadata"), Browsable(true),
            Description("Name of the metadata tag.")]
        public string TagName
        {
            get { return tagName; }

            set 
            {
                // Surrounding whitespace is removed before storing, and the trimmed text also
                // becomes the node's description.
                tagName = value.Trim();
                this.Description = tagName;
                Invalidate();
            }
                
        }

        private bool ufp = false;
        [DisplayName("Use Frame Prefix"), Category("Metadata"), Browsable(true),
        Description("If TRUE, the tag name needs to be preceded by a frame index. To extract the SOPInstanceUID from the second frame, write:")]
        public bool UFP
        {
            get { return ufp; }
            set
            {
                ufp = value;
                Invalidate();
            }
        }
        #endregion Properties

        public NodeMetadataToString()
        {
            Name = "Metadata";
            NodeVersion = "1.0";
            Description = "";
            NodeType = NodeTypes.Value;
            // Set through the property so that the ports are created at construction.
            IType = Image4D.ImageType.Image;
        }

        private void UpdateIOs()
        {
            RemoveAllIO();
            switch (iType)
            {
                case Image4D.ImageType.Mask:
                    this.AddInput<Image4DBool>("Image");
                    break;
                case Image4D.ImageType.Image:
                    this.AddInput<Image4DFloat>("Image");
                    break;
                case Image4D.ImageType.Complex:
                    this.AddInput<Image4DComplex>("Image");
                    break;
                case Image4D.ImageType.Vector:
                    this.AddInput<Image4DVector3>("Image");
                    break;
            }
            this.AddOutput<string>("Value");
        }

        public override void Evaluate()
        {
            var metadata = Inputs["Image"].GetValue<Image4D>().Metadata;
            string tagNameLocal = tagName;
            if (!UFP)
            {
                Outputs["Value"].SetValue(metadata.GetValue<string>(tagNameLocal));
            }
            else
            {
                // The part before the first dot is parsed as an integer and shifted to zero-based,
                // so "2.Foo.Bar" gives t = 1. A prefix that is not an integer makes Int32.Parse
                // throw a FormatException.
                int t = Int32.Parse( tagNameLocal.Split('.')[0]) - 1;
                if (t <= -1) throw new Exception("Frame index too low, the first frame is indicated as 1.");
                // Rejoins every part after the first and keeps the inner dots, so "2.Foo.Bar"
                // becomes "Foo.Bar". A name with no dot leaves an empty tag.
                tagNameLocal = String.Join(".", tagNameLocal.Split('.'), 1, tagNameLocal.Split('.').Length-1);
                Outputs["Value"].SetValue(metadata.GetValue<string>(tagNameLocal, t));
            }
            SetAllOutputsReady();
        }
    }
}
