/*
 * Rounds every component of every voxel of a vector image up to the next integer. The result is
 * written into an empty image cloned from the input's layout, so (1.2, -1.2, 3) becomes (2, -1,
 * 3). Progress is reported as complete before the loop starts.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeVectorCeiling : Node
    {
        #region Properties
        #endregion Properties

        public NodeVectorCeiling()
        {
            Name = "Ceiling";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;

            this.AddOutput<Image4DVector3>("Out");
            this.AddInput<Image4DVector3>("Image");

            MicroIcon = "microCeilBitmap";
        }

        public override void Evaluate()
        {
            Image4DVector3 img = Inputs["Image"].GetValue<Image4DVector3>();
            Image4DVector3 resultImag = img.CloneEmpty();

            SetRunProgress(100);
            for (int i = 0; i < img.Count; i++)
            {
                resultImag[i] = new Vector3(Math.Ceiling(img[i][0]), Math.Ceiling(img[i][1]), Math.Ceiling(img[i][2]));
            }
            Outputs["Out"].SetValue(resultImag);
            SetAllOutputsReady();
        }
    }
}
