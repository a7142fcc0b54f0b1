/*
 * Imports an OME-TIFF file as one Image4DFloat output for each channel of each image it contains.
 * Setting File reads the header and builds the outputs from it. Evaluate reopens the header, reads
 * all images, and sends each one to the output whose name equals that image's Name.
 */
using Mice.Types;
using Mice.Utility.Nrrd;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace Mice.Nodes
{
    class NodeReadOmeTiff : Node
    {
        [CategoryAttribute("OME-TIFF Reader ")]
        [Browsable(true)]
        [ReadOnly(false)]
        public FileString File
        {
            get
            {
                var c = new FileString();
                c = file;
                return c;

            }
            set
            {
                file = value;
                // The header is read as soon as the path changes, so the output ports match the
                // chosen file before any evaluation.
                var f = OmeTiff.OpenHeader(file);
                SetOutputType(f);
                Redraw();
                Invalidate();
            }
        }
        string file;

        public NodeReadOmeTiff()
        {
            Name = "OME-TIFF";
            AllowInMenu = false;
            NodeVersion = "0.1";
            NodeType = NodeTypes.Import;
            FillColor = Color.FromArgb(78, 94, 53);
            Redraw();
        }
        public void SetOutputType(OmeTiff file)
        {
            RemoveOutputs();
            foreach (var image in file.Images)
            {
                foreach (var chan in image.Channels)
                {
                    // Each name is the channel ID, a space, then the image name. Evaluate finds
                    // outputs by image Name, so the images returned by Read must carry names in
                    // this form.
                    AddOutput<Image4DFloat>(chan.ID + " " + image.Name);
                }
            }
        }
        public override void Evaluate()
        {
            var om = OmeTiff.OpenHeader(file);
            var ims = om.Read(this);

            foreach (var im in ims)
            {
                Outputs[im.Name].SetValue(im);
            }
            
            SetAllOutputsReady();
        }

        
    }
}
