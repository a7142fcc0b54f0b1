/*
 * Computes the centre position of a voxel in the connected image's coordinate system and outputs
 * it as X, Y and Z. The voxel is given by the PX, PY and PZ properties as zero-based indices, and
 * fractional values are allowed. Changing any of them invalidates the node. The position is
 * obtained from the image's GetCenterOfVoxel method.
 */
using System;
using Mice.Types;
using Mice.LinearAlgebra;

namespace Mice.Nodes
{
    class NodeGetVoxelPosition : Node
    {
        #region Properties
        [System.ComponentModel.DisplayName("Voxel Index X")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Zero indexed voxel index in the X direction, fractions of voxels are supported")]
        public double PX
        {
            get { return pX; }
            set
            {
                pX = value;
                Invalidate();
            }
        }
        private double pX;

        [System.ComponentModel.DisplayName("Voxel Index Y")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Zero indexed voxel index in the Y direction, fractions of voxels are supported")]
        public double PY
        {
            get { return pY; }
            set
            {
                pY = value;
                Invalidate();
            }
        }
        private double pY;


        [System.ComponentModel.DisplayName("Voxel Index Z")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Zero indexed voxel index in the Z direction, fractions of voxels are supported")]
        public double PZ
        {
            get { return pZ; }
            set
            {
                pZ = value;
                Invalidate();
            }
        }
        private double pZ;
        #endregion




        public NodeGetVoxelPosition()
        {
            Name = "Voxel Position";
            NodeVersion = "0.1";
            ToolTip = "Gets the X, Y and Z center position of the specified voxel index in the attached image coordinate system.";
            this.AddInput<Image4DFloat>("Image");
            this.AddOutput<double>("X");
            this.AddOutput<double>("Y");
            this.AddOutput<double>("Z");
        }
        public override void Evaluate()
        {
            // The indices stay doubles all the way, so a fractional index such as 1.5 reaches
            // GetCenterOfVoxel unchanged.
            Vector3 pos = Inputs["Image"].GetValue<Image4DFloat>().GetCenterOfVoxel(PX, PY, PZ);
            Outputs["X"].SetValue(pos[0]);
            Outputs["Y"].SetValue(pos[1]);
            Outputs["Z"].SetValue(pos[2]);
            this.SetAllOutputsReady();
        }
    }
}
