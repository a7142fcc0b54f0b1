/*
 * Reads a single Image4DBool mask and publishes a user-chosen subset of scalar measurements as
 * double outputs: center, mass center, matrix sizes, physical extents, position, voxel sizes and
 * voxel counts. Each bool property is a switch whose setter stores the flag, calls BuildOutputs to
 * recreate the whole pad list from all flags, then calls Invalidate. Evaluate scans the mask only
 * when a mass center or count flag is set. One pass counts true and false voxels, and a second
 * pass averages the centers of the true voxels for the mass center. Results go only to pads whose
 * flags are set, found by the same string labels BuildOutputs used, so those labels and the flag
 * tests in both methods must stay matched.
 */
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Node to analyze and manipulate image data.
    /// </summary>
    internal class NodeMaskToDouble : Node
    {
        // List of private parameters.
        private bool pX;
        private bool pY;
        private bool pZ;
        private bool cpX;
        private bool cpY;
        private bool cpZ;
        /// <summary>
        /// Mass center flags; setting any of them makes Evaluate run both the counting pass and the
        /// mass center pass.
        /// </summary>
        private bool mcpX;
        private bool mcpY;
        private bool mcpZ;
        private bool sX;
        private bool sY;
        private bool sZ;
        private bool sT;
        private bool sXr;
        private bool sYr;
        private bool sZr;
        private bool sTr;
        private bool vsX;
        private bool vsY;
        private bool vsZ;
        /// <summary>
        /// Voxel count flags; VCT is answered from im.Count, while VCTT and VCTF come from the
        /// counting pass in Evaluate.
        /// </summary>
        private bool vcT;
        private bool vcTT;
        private bool vcTF;

        // Public property fields.
        [DisplayName("Position X")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The x position of the mask.")]
        public bool PX { get { return this.pX; } set { this.pX = value; this.BuildOutputs(); this.Invalidate(); } }
        /// <summary>
        /// Every property below uses the same setter pattern as PX: store the flag, call
        /// BuildOutputs, then Invalidate. BuildOutputs calls DisconnectOutputs and clears the whole
        /// list, so flipping any one flag rebuilds every pad, not only the one being added or
        /// removed.
        /// </summary>
        [DisplayName("Position Y")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The y position of the mask.")]
        public bool PY { get { return this.pY; } set { this.pY = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Position Z")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The z position of the mask.")]
        public bool PZ { get { return this.pZ; } set { this.pZ = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Center Position X")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The x position of the center of the mask.")]
        public bool CPX { get { return this.cpX; } set { this.cpX = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Center Position Y")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The y position of the center of the mask.")]
        public bool CPY { get { return this.cpY; } set { this.cpY = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Center Position Z")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The z position of the center of the mask.")]
        public bool CPZ { get { return this.cpZ; } set { this.cpZ = value; this.BuildOutputs(); this.Invalidate(); } }
        /// <summary>
        /// The mass center is the plain average of true-voxel centers, so while any of the three
        /// mass center flags is set, a mask with no true voxel makes Evaluate throw.
        /// </summary>
        [DisplayName("Mass Center X")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The x position of the mass center of the mask.")]
        public bool MCPX { get { return this.mcpX; } set { this.mcpX = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Mass Center Y")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The y position of the mass center of the mask.")]
        public bool MCPY { get { return this.mcpY; } set { this.mcpY = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Mass Center Z")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The z position of the mass center of the mask.")]
        public bool MCPZ { get { return this.mcpZ; } set { this.mcpZ = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size X")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The number of voxels in the x direction.")]
        public bool SX { get { return this.sX; } set { this.sX = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size Y")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The number of voxels in the y direction.")]
        public bool SY { get { return this.sY; } set { this.sY = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size Z")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The number of voxels in the z direction.")]
        public bool SZ { get { return this.sZ; } set { this.sZ = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size T")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The number of voxels in the t direction.")]
        public bool ST { get { return this.sT; } set { this.sT = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size X (mm)")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The physical size of the mask in the x direction.")]
        public bool SXr { get { return this.sXr; } set { this.sXr = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size Y (mm)")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The physical size of the mask in the y direction.")]
        public bool SYr { get { return this.sYr; } set { this.sYr = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size Z (mm)")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The physical size of the mask in the z direction.")]
        public bool SZr { get { return this.sZr; } set { this.sZr = value; this.BuildOutputs(); this.Invalidate(); } }
        /// <summary>
        /// Derived in Evaluate from the last frame's TimeOffset entry rather than read from a
        /// stored extent.
        /// </summary>
        [DisplayName("Matrix Size T (s)")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The physical size of the mask in the t direction.")]
        public bool STr { get { return this.sTr; } set { this.sTr = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Voxel Size X")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The voxel size in the x direction.")]
        public bool VSX { get { return this.vsX; } set { this.vsX = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Voxel Size Y")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The voxel size in the y direction.")]
        public bool VSY { get { return this.vsY; } set { this.vsY = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Voxel Size Z")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The voxel size in the z direction.")]
        public bool VSZ { get { return this.vsZ; } set { this.vsZ = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Voxel Count Total")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The total number of voxels in the mask.")]
        public bool VCT { get { return this.vcT; } set { this.vcT = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Voxel Count True")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The number of TRUE voxels in the mask.")]
        public bool VCTT { get { return this.vcTT; } set { this.vcTT = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Voxel Count False")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The number of FALSE voxels in the mask.")]
        public bool VCTF { get { return this.vcTF; } set { this.vcTF = value; this.BuildOutputs(); this.Invalidate(); } }

        // The outputs needs to be changed dynamically, based upon the nodes parameters
        private void BuildOutputs()
        {
            // Connections are dropped while the old pads are still in Outputs; only then is the
            // list emptied, so every enabled pad is re-added from scratch below.
            this.DisconnectOutputs();
            // Pads are re-added in a fixed order (center, matrix and physical sizes, mass center,
            // position, voxel size, voxel counts) that differs from the order the properties are
            // declared in; with PX and MCPX both set, for instance, Mass Center X is added before
            // Position X.
            this.Outputs.Clear();

            // Center position
            if (this.CPX)
                this.AddOutput<double>("Center Position X");
            if (this.CPY)
                this.AddOutput<double>("Center Position Y");
            if (this.CPZ)
                this.AddOutput<double>("Center Position Z");

            // Size
            if (this.SX)
                this.AddOutput<double>("Matrix Size X");
            if (this.SY)
                this.AddOutput<double>("Matrix Size Y");
            if (this.SZ)
                this.AddOutput<double>("Matrix Size Z");
            if (this.ST)
                this.AddOutput<double>("Matrix Size T");
            if (this.SXr)
                this.AddOutput<double>("Matrix Size X (mm)");
            if (this.SYr)
                this.AddOutput<double>("Matrix Size Y (mm)");
            if (this.SZr)
                this.AddOutput<double>("Matrix Size Z (mm)");
            if (this.STr)
                this.AddOutput<double>("Matrix Size T (s)");

            // Mass center position
            if (this.MCPX)
                this.AddOutput<double>("Mass Center X");
            if (this.MCPY)
                this.AddOutput<double>("Mass Center Y");
            if (this.MCPZ)
                this.AddOutput<double>("Mass Center Z");

            // Position and Voxel size
            if (this.PX)
                this.AddOutput<double>("Position X");
            if (this.PY)
                this.AddOutput<double>("Position Y");
            if (this.PZ)
                this.AddOutput<double>("Position Z");
            if (this.VSX)
                this.AddOutput<double>("Voxel Size X");
            if (this.VSY)
                this.AddOutput<double>("Voxel Size Y");
            if (this.VSZ)
                this.AddOutput<double>("Voxel Size Z");

            // Voxel count
            if (this.VCT)
                this.AddOutput<double>("Voxel Count Total");
            if (this.VCTT)
                this.AddOutput<double>("Voxel Count True");
            if (this.VCTF)
                this.AddOutput<double>("Voxel Count False");

            // Redraw is called once, after every enabled pad has been added, so the node is shown
            // with its final pad set.
            this.Redraw();
        }

        /// <summary>
        /// Constructor, sets the default input and output pads. 
        /// </summary>
        public NodeMaskToDouble() : base()
        {
            // This text will be displayed when hovering over the node in the editor.
            this.Name = "Numbers";

            // Node version.
            this.NodeVersion = "0.1";

            // Should the parameters of the node be available as input? Default = true.
            this.AllowParameterInputs = false;

            // Inputs
            this.AddInput<Image4DBool>("Image");
        }

        /// <summary>
        /// The core of this node. When all inputs are available, this method will be called.
        /// When you change an input or parameter, all outputs will be marked dirty.
        /// </summary>
        public override void Evaluate()
        {
            // Get the inputs. Type casting is handled for you.
            Image4DBool im = this.Inputs["Image"].GetValue<Image4DBool>();

            // Center position
            LinearAlgebra.Vector3 Cp = im.Center;

            // Mass Center position
            LinearAlgebra.Vector3 Mcp = LinearAlgebra.Vector3.Zero;

            // Get totals
            int nTrueVox = 0; int nFalseVox = 0;
            // This is the counting pass. It runs if any mass center or count flag is set, because
            // the mass center needs the number of true voxels as its divisor, and afterwards
            // nTrueVox + nFalseVox equals im.Count. When it is skipped both counts stay 0, but
            // then no output that reads them is written.
            if (this.MCPX || this.MCPY || this.MCPZ || this.VCT || this.VCTF || this.VCTT)
            {
                // The mask is read through a single linear index from 0 to im.Count - 1, visiting
                // each voxel once.
                for (int i = 0; i < im.Count; i++)
                {
                    if (im[i])
                        nTrueVox++;
                    else
                        nFalseVox++;
                }
            }
            // This is the mass center pass. Mcp starts at Vector3.Zero, gains the center of each
            // true voxel from GetCenterOfVoxel, and is then divided by the true count, giving an
            // unweighted mean. For two true voxels centered at (0, 0, 0) and (2, 4, 6), the sum is
            // (2, 4, 6) and the result (1, 2, 3).
            if (this.MCPX || this.MCPY || this.MCPZ)
            {
                for (int i = 0; i < im.Count; i++)
                {
                    if (im[i])
                        Mcp += im.GetCenterOfVoxel(i, true);
                }

                // Check nTrueVox!
                if (nTrueVox == 0)
                    throw new Exception("Can't calculate center of mass when the image is empty.");
                // The zero check just above guards this division. Because it throws before any
                // SetValue call, no output receives a value from this evaluation and
                // SetAllOutputsReady is not reached.
                Mcp /= (double)nTrueVox;
            }
            // Cp comes from im.Center and does not depend on which voxels are true, unlike Mcp;
            // both use indices 0, 1 and 2 for X, Y and Z.
            if (this.CPX)
                this.Outputs["Center Position X"].SetValue(Cp[0]);
            if (this.CPY)
                this.Outputs["Center Position Y"].SetValue(Cp[1]);
            if (this.CPZ)
                this.Outputs["Center Position Z"].SetValue(Cp[2]);
            // When no mass center flag is set, Mcp is still Vector3.Zero, but then these three
            // writes are skipped as well.
            if (this.MCPX)
                this.Outputs["Mass Center X"].SetValue(Mcp[0]);
            if (this.MCPY)
                this.Outputs["Mass Center Y"].SetValue(Mcp[1]);
            if (this.MCPZ)
                this.Outputs["Mass Center Z"].SetValue(Mcp[2]);

            // Size
            if (this.SX)
                this.Outputs["Matrix Size X"].SetValue((double)im.SizeX);
            if (this.SY)
                this.Outputs["Matrix Size Y"].SetValue((double)im.SizeY);
            if (this.SZ)
                this.Outputs["Matrix Size Z"].SetValue((double)im.SizeZ);
            if (this.ST)
                this.Outputs["Matrix Size T"].SetValue((double)im.SizeT);
            // The physical extents are taken directly from Width, Height and Depth; this node does
            // not multiply matrix sizes by voxel sizes itself.
            if (this.SXr)
                this.Outputs["Matrix Size X (mm)"].SetValue((double)im.Width);
            if (this.SYr)
                this.Outputs["Matrix Size Y (mm)"].SetValue((double)im.Height);
            if (this.SZr)
                this.Outputs["Matrix Size Z (mm)"].SetValue((double)im.Depth);
            // The time extent is the TotalSeconds of the TimeOffset entry at index SizeT - 1, so
            // it needs SizeT to be at least 1. It is the last frame's offset, not that offset plus
            // a frame duration: with offsets of 0, 2 and 4 seconds and SizeT = 3, the output is 4.
            if (this.STr)
                this.Outputs["Matrix Size T (s)"].SetValue(im.TimeOffset[im.SizeT - 1].TotalSeconds);

            // Position and Voxel Size
            if (this.PX)
                this.Outputs["Position X"].SetValue(im.Position[0]);
            // Position indices 0, 1 and 2 map to the X, Y and Z outputs, the same convention as
            // the centers above.
            if (this.PY)
                this.Outputs["Position Y"].SetValue(im.Position[1]);
            if (this.PZ)
                this.Outputs["Position Z"].SetValue(im.Position[2]);
            if (this.VSX)
                this.Outputs["Voxel Size X"].SetValue(im.VoxelSizeX);
            if (this.VSY)
                this.Outputs["Voxel Size Y"].SetValue(im.VoxelSizeY);
            if (this.VSZ)
                this.Outputs["Voxel Size Z"].SetValue(im.VoxelSizeZ);

            // Statistics
            if (this.VCT)
                this.Outputs["Voxel Count Total"].SetValue((double)im.Count);
            // The total is taken from im.Count, not from the scan. When the counting pass has run,
            // Voxel Count True plus Voxel Count False equals this value, for example 6 true and 94
            // false in a 100-voxel mask.
            if (this.VCTT)
                this.Outputs["Voxel Count True"].SetValue((double)nTrueVox);
            if (this.VCTF)
                this.Outputs["Voxel Count False"].SetValue((double)nFalseVox);

            // We have set the output, and (if the node is not destroyed) it will propagate this value downstream.
            this.SetAllOutputsReady();
        }
    }
}
