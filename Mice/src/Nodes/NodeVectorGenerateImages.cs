/*
 * Combines three scalar float images into one vector image, with voxel i becoming (X[i], Y[i],
 * Z[i]); for example, X = 1, Y = 2, Z = 3 gives (1, 2, 3). Y and Z are each compared with X, and
 * the output is cloned from X, so X fixes the layout and the voxel count.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeVectorGenerateImages : Node
    {
        #region Properties
        #endregion Properties

        public NodeVectorGenerateImages()
        {
            Name = "Images To Vector";
            NodeVersion = "0.1";
            
            this.AddOutput<Image4DVector3>("Vector Field");
            this.AddInput<Image4DFloat>("X");
            this.AddInput<Image4DFloat>("Y");
            this.AddInput<Image4DFloat>("Z");
            
        }

        public override void Evaluate()
        {
            Image4DFloat imgX = Inputs["X"].GetValue<Image4DFloat>();
            Image4DFloat imgY = Inputs["Y"].GetValue<Image4DFloat>();
            Image4DFloat imgZ = Inputs["Z"].GetValue<Image4DFloat>();

            if (!imgX.IsSizeCompatible4D(imgY) || !imgX.IsSizeCompatible4D(imgZ))
            {
                throw new Exception("Image dimensions needs to be the same.");
            }
            Image4DVector3 resultImage = Image4DVector3.CloneEmpty(imgX, "Vector Field");

            // The maximum step count equals the voxel count, matching the single ProgressStep per
            // pass of the loop.
            SetMaxProgressSteps(resultImage.Count);
            for (int i = 0; i < resultImage.Count; i++)
            {
                resultImage[i] = new Vector3(imgX [i], imgY[i], imgZ[i]);
                this.ProgressStep();
            }

            Outputs["Vector Field"].SetValue(resultImage);
            SetAllOutputsReady();
        }
    }
}
