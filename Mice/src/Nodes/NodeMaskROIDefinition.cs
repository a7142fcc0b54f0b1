/*
 * Keeps a region of interest as a compressed string and outputs it as a boolean mask. BuildROI
 * reads the first frame of the attached visualization item and maps each nonzero byte to true. It
 * compresses the result into roi and then releases the item. Evaluate decompresses ROI and
 * publishes it on the output named after ROIName.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Mice.Types;
using Mice.Visualization;

namespace Mice.Nodes
{
    internal class NodeMaskROIDefinition : Node
    {
        private string roi = "";
        private string roiname;
        /// <summary>
        /// ROI's setter accepts only its first assignment; later sets are ignored, and BuildROI
        /// writes the field directly.
        /// </summary>
        private bool allowSet = true;
        public VisualizationItem VItem;

        [DisplayName("Name"),
        Category("Node"),
        Browsable(true),
        Description("Name of the ROI.")]
        public string ROIName
        {
            get => roiname;
            set
            {
                roiname = value;
                // Renaming replaces every output with one named after the new name, which is the
                // key Evaluate writes to.
                RemoveOutputs();
                AddOutput<Image4DBool>(roiname);
                Redraw();
                Invalidate();
            }
        }

        [DisplayName("ROI Definition"),
        Category("Node"),
        Browsable(false),
        Description("Binary string representation of the ROI.")]
        public string ROI
        {
            get => roi;
            set
            {
                if (allowSet)
                {
                    roi = value;
                    allowSet = false;
                }
            }
        }

        public NodeMaskROIDefinition()
        {
            Name = "ROI";
            NodeVersion = "0.1";
            AllowParameterInputs = false;
            AllowInMenu = false;
            ROIName = "Mask";
        }

        public void BuildROI()
        {
            // Nothing happens without a visualization item, or once roi already holds data, so
            // existing content is kept.
            if (VItem == null || roi.Length > 0) { return; }
            else
            {
                Image4DBool mask = Image4DBool.CreateEmpty(
                    VItem.Image4DName,
                    VItem.Geometry.SizeX,
                    VItem.Geometry.SizeY,
                    VItem.Geometry.SizeZ,
                    1,
                    VItem.Geometry.VoxelSizeX,
                    VItem.Geometry.VoxelSizeY,
                    VItem.Geometry.VoxelSizeZ,
                    VItem.Geometry.Position,
                    VItem.Geometry.Orientation);
                // Copies mask.Count bytes from frame 0's scalar buffer, one per voxel in the
                // mask's flat index order.
                System.IntPtr intptr = VItem.FrameData[0].GetScalarPointer();
                byte[] t = new byte[mask.Count];
                Marshal.Copy(intptr, t, 0, mask.Count);
                for (int i = 0; i < mask.Count; i++)
                {
                    mask[i] = (byte) t[i] > 0;
                }
                roi = Core.Types.ImageCompressor.Compress(mask);
                VItem = null;
            }
        }

        public override void Evaluate()
        {
            Image4DBool mask = Core.Types.ImageCompressor.Deompress(ROI);
            // A blank name leaves the decompressed mask's own name; the output key still uses the
            // untrimmed roiname.
            if (roiname.Trim().Length > 0)
            {
                mask.Name = roiname.Trim();
            }
            Outputs[roiname].SetValue(mask);
            SetAllOutputsReady();
        }
    }
}
