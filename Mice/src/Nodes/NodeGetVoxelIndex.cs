/*
 * Converts a position in the connected image's coordinate system into a voxel index and outputs
 * the three components as X, Y and Z. The position comes from the PX, PY and PZ properties, not
 * from inputs. Changing any of them invalidates the node so it is evaluated again. The conversion
 * itself is done by the image's GetHitVoxel method.
 */
using System;
using Mice.Types;
using Mice.LinearAlgebra;

namespace Mice.Nodes
{
    class NodeGetVoxelIndex : Node
    {
        #region Properties
        [System.ComponentModel.DisplayName("Position X")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("X coordinate of the voxel.")]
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

        [System.ComponentModel.DisplayName("Position Y")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Y coordinate of the voxel.")]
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


        [System.ComponentModel.DisplayName("Position Z")]
        [System.ComponentModel.Category("Position")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Z coordinate of the voxel.")]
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




        public NodeGetVoxelIndex()
        {
            Name = "Voxel Index";
            NodeVersion = "0.1";
            ToolTip = "Gets the voxel index of the voxel at the specified position in the connected image coordinate system.";
            this.AddInput<Image4DFloat>("Image");
            this.AddOutput<double>("X");
            this.AddOutput<double>("Y");
            this.AddOutput<double>("Z");
        }
        public override void Evaluate()
        {
            // The position is passed as one Vector3, and components 0, 1 and 2 of the returned
            // index go to the X, Y and Z outputs.
            Vector3 idx = Inputs["Image"].GetValue<Image4DFloat>().GetHitVoxel(new Vector3(PX, PY, PZ));
            Outputs["X"].SetValue(idx[0]);
            Outputs["Y"].SetValue(idx[1]);
            Outputs["Z"].SetValue(idx[2]);
            this.SetAllOutputsReady();
        }
    }
}
