/*
 * Rounds every component of every voxel of a vector image down to the next integer. The result is
 * written into an empty image cloned from the input's layout, so (1.2, -1.2, 3) becomes (1, -2,
 * 3). Progress is reported as complete before the loop starts.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeVectorFloor : Node
    {
        #region Properties
        #endregion Properties

        public NodeVectorFloor()
        {
            Name = "Floor";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;

            this.AddOutput<Image4DVector3>("Result");
            this.AddInput<Image4DVector3>("Image");

            MicroIcon = "microFloorBitmap";
        }

        public override void Evaluate()
        {
            Image4DVector3 img = Inputs["Image"].GetValue<Image4DVector3>();
            Image4DVector3 resultImag = img.CloneEmpty();

            SetRunProgress(100);
            for (int i = 0; i < img.Count; i++)
            {
                resultImag[i] = new Vector3(Math.Floor(img[i][0]), Math.Floor(img[i][1]), Math.Floor(img[i][2]));
            }

            Outputs["Result"].SetValue(resultImag);
            SetAllOutputsReady();
        }
    }
}
