/*
 * Reads a single Image4DFloat input and publishes a user-chosen subset of scalar measurements
 * about it as double outputs: center, matrix sizes, physical extents, position, voxel sizes and
 * whole-image statistics. Each bool property is one switch, and its setter stores the flag, calls
 * BuildOutputs to recreate the pad list from all flags, then calls Invalidate. Evaluate reads the
 * image and writes only to the pads whose flags are set. It looks each pad up by the same string
 * label that BuildOutputs gave it, so the two methods must test the same flags and use identical
 * labels. All flags start false and the constructor adds no outputs, so a new node exposes only
 * its input until a property is switched on.
 */
using Mice.Types;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Node to analyze and manipulate image data.
    /// </summary>
    internal class NodeImageToDouble : Node
    {
        // List of private parameters.
        private bool pX;
        /// <summary>
        /// Each private flag backs the public property with the same letters; being plain bools,
        /// all of them default to false.
        /// </summary>
        private bool pY;
        private bool pZ;
        private bool cpX;
        private bool cpY;
        private bool cpZ;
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
        /// The five statistics flags; when one is set, Evaluate calls the matching whole-image
        /// method on the input (Mean, Min, Max, Sum or SD).
        /// </summary>
        private bool mVV;
        private bool mIVV;
        private bool mAVV;
        private bool vVSUM;
        private bool vVSD;

        // Public property fields.
        [DisplayName("Position X")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The x position of the image.")]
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
        [Description("The y position of the image.")]
        public bool PY { get { return this.pY; } set { this.pY = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Position Z")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The z position of the image.")]
        public bool PZ { get { return this.pZ; } set { this.pZ = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Center Position X")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The x position of the center of the image.")]
        public bool CPX { get { return this.cpX; } set { this.cpX = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Center Position Y")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The y position of the center of the image.")]
        public bool CPY { get { return this.cpY; } set { this.cpY = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Center Position Z")]
        [Category("Position")]
        [Browsable(true)]
        [Description("The z position of the center of the image.")]
        public bool CPZ { get { return this.cpZ; } set { this.cpZ = value; this.BuildOutputs(); this.Invalidate(); } }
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
        /// <summary>
        /// Counts frames along t, as opposed to STr, which yields a time in seconds.
        /// </summary>
        [DisplayName("Matrix Size T")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The number of voxels in the t direction.")]
        public bool ST { get { return this.sT; } set { this.sT = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size X (mm)")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The physical size of the image in the x direction.")]
        public bool SXr { get { return this.sXr; } set { this.sXr = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size Y (mm)")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The physical size of the image in the y direction.")]
        public bool SYr { get { return this.sYr; } set { this.sYr = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Matrix Size Z (mm)")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The physical size of the image in the z direction.")]
        public bool SZr { get { return this.sZr; } set { this.sZr = value; this.BuildOutputs(); this.Invalidate(); } }
        /// <summary>
        /// Unlike the other extents, this one is not read from a stored size; Evaluate derives it
        /// from the time offset of the last frame.
        /// </summary>
        [DisplayName("Matrix Size T (s)")]
        [Category("Size")]
        [Browsable(true)]
        [Description("The physical size of the image in the t direction.")]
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
        [DisplayName("Mean")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The mean value of the image.")]
        public bool MVV { get { return this.mVV; } set { this.mVV = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Min")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The minimum value of the image.")]
        public bool MIVV { get { return this.mIVV; } set { this.mIVV = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Max")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The maximum value of the image.")]
        public bool MAVV { get { return this.mAVV; } set { this.mAVV = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Sum")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The sum of all voxel values.")]
        public bool VVSUM { get { return this.vVSUM; } set { this.vVSUM = value; this.BuildOutputs(); this.Invalidate(); } }
        [DisplayName("Standard Deviation")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The standard deviation of the image.")]
        public bool VVSD { get { return this.vVSD; } set { this.vVSD = value; this.BuildOutputs(); this.Invalidate(); } }

        // The outputs needs to be changed dynamically, based upon the nodes parameters
        private void BuildOutputs()
        {
            // Connections are dropped while the old pads are still in Outputs; only then is the
            // list emptied, so every enabled pad is re-added from scratch below.
            this.DisconnectOutputs();
            // Pads are re-added in a fixed order (center, matrix and physical sizes, position,
            // voxel size, statistics) that differs from the order the properties are declared in;
            // with PX and CPX both set, for instance, Center Position X is added first and
            // Position X second.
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

            // Statistics
            if (this.MVV)
                this.AddOutput<double>("Mean");
            if (this.MIVV)
                this.AddOutput<double>("Min");
            if (this.MAVV)
                this.AddOutput<double>("Max");
            if (this.VVSUM)
                this.AddOutput<double>("Sum");
            if (this.VVSD)
                this.AddOutput<double>("Standard Deviation");

            // Redraw is called once, after every enabled pad has been added, so the node is shown
            // with its final pad set.
            this.Redraw();
        }

        /// <summary>
        /// Constructor, sets the default input and output pads. 
        /// </summary>
        public NodeImageToDouble() : base()
        {
            // This text will be displayed when hovering over the node in the editor.
            this.Name = "Numbers";

            // Node version.
            this.NodeVersion = "0.1";

            // Should the parameters of the node be available as input? Default = true.
            this.AllowParameterInputs = false;

            // Inputs
            this.AddInput<Image4DFloat>("Image");
        }

        /// <summary>
        /// The core of this node. When all inputs are available, this method will be called.
        /// When you change an input or parameter, all outputs will be marked dirty.
        /// </summary>
        public override void Evaluate()
        {
            // Get the inputs. Type casting is handled for you.
            Image4DFloat im = this.Inputs["Image"].GetValue<Image4DFloat>();

            // Center position
            LinearAlgebra.Vector3 Cp = im.Center;
            // Cp is read from im.Center once, whether or not any center flag is set; its indices
            // 0, 1 and 2 feed the X, Y and Z outputs.
            if(this.CPX)
                this.Outputs["Center Position X"].SetValue(Cp[0]);
            if(this.CPY)
                this.Outputs["Center Position Y"].SetValue(Cp[1]);
            if (this.CPZ)
                this.Outputs["Center Position Z"].SetValue(Cp[2]);

            // Size
            if (this.SX)
                this.Outputs["Matrix Size X"].SetValue((double)im.SizeX);
            // Matrix sizes are voxel counts per axis, converted to double because every output pad
            // of this node is declared as double in BuildOutputs.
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
            // the center above.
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
            if (this.MVV || this.MIVV || this.MAVV || this.VVSD || this.VVSUM)
            {
                // The outer test only groups the five statistics. Inside it, each statistic is a
                // separate call on im, made only when its own flag is set, so an unrequested
                // statistic is never computed; each result is cast to double before it is stored.
                if(this.MVV)
                    this.Outputs["Mean"].SetValue((double)im.Mean());
                if (this.MIVV)
                    this.Outputs["Min"].SetValue((double)im.Min());
                if (this.MAVV)
                    this.Outputs["Max"].SetValue((double)im.Max());
                if (this.VVSUM)
                    this.Outputs["Sum"].SetValue((double)im.Sum());
                if (this.VVSD)
                    this.Outputs["Standard Deviation"].SetValue((double)im.SD());
            }

            // We have set the output, and (if the node is not destroyed) it will propagate this value downstream.
            this.SetAllOutputsReady();
        }
    }
}
