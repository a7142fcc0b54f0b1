/*
 * Checks an input float image against stored voxel and geometry checksums and throws when either
 * differs. While Learn is set, which it is by default, the next evaluation first records the
 * image's checksums and clears Learn. That run therefore passes, and later runs are compared
 * against that snapshot.
 */
using System;
using System.ComponentModel;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// This node asserts that the input image matches the stored voxel and geometry checksums.
    /// </summary>
    class NodeAssertImage4DFloat : Node
    {
        [DisplayName("Image Checksum")]
        [Category("Assert")]
        [Browsable(true)]
        [Description("*Missing description.*")]
        public string ImageChecksum
        {
            get { return imageChecksum; }
            set
            {
                imageChecksum = value;
                Invalidate();
            }
        }
        string imageChecksum = "";

        [DisplayName("Geometry Checksum")]
        [Category("Assert")]
        [Browsable(true)]
        [Description("*Missing description.*")]
        public string GeometryChecksum
        {
            get { return geometryChecksum; }
            set
            {
                geometryChecksum = value;
                Invalidate();
            }
        }
        string geometryChecksum = "";

        [DisplayName("Learn")]
        [Category("Assert")]
        [Browsable(true)]
        [Description("*Missing description.*")]
        public bool Learn
        {
            get { return learn; }
            set
            {
                learn = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Starts true, so a fresh node learns from the first image it sees.
        /// </summary>
        private bool learn = true;

        public NodeAssertImage4DFloat() : base()
        {
            Name = "Assert Image4DFloat";
            NodeVersion = "1.0";

            AddInput<Image4DFloat>("Image");

            AllowInMenu = false;
        }


        public override void Evaluate()
        {
            string imageChecksum = Inputs["Image"].GetValue<Mice.Types.Image4DFloat>().GetVoxelChecksum();
            string geoChecksum = Inputs["Image"].GetValue<Mice.Types.Image4DFloat>().GetGeometryChecksum();

            if (Learn == true)
            {
                // Fields are written directly, bypassing the setters and their Invalidate calls;
                // clearing learn makes this capture happen only once.
                this.imageChecksum = imageChecksum;
                this.geometryChecksum = geoChecksum;
                this.learn = false;
            }

            // Plain string equality, so any difference in case or spacing of a stored checksum
            // counts as a mismatch.
            bool voxelOk = ImageChecksum == imageChecksum;
            bool geomOk = GeometryChecksum == geoChecksum;

            if (!voxelOk || !geomOk)
            {
                // The message reports both results so voxel and geometry failures can be told
                // apart.
                throw new Exception("Assert failed. Image OK: " + voxelOk + ", Geometry OK: " + geomOk);
            }

            SetAllOutputsReady();
        }
    }
}
