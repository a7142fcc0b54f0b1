/*
 * Thresholds a float image into a boolean mask of the same shape. Each voxel becomes true when it
 * compares to DivVal as DivType requires, and false otherwise. Voxels are processed in parallel by
 * linear index, and the mask is named after the source image with " Mask" appended.
 */
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeImageToMask : Node
    {
        /// <summary>
        /// Each member is a comparison of the voxel against DivVal: greater or equal, greater, less
        /// or equal, less, or exactly equal.
        /// </summary>
        public enum Dividetype { HigherOrEqual, Higher, LowerOrEqual, Lower, Equals };
        float divVal;
        Dividetype divType;

        [System.ComponentModel.DisplayName("Division Level")]
        [System.ComponentModel.Category("Mask To Image")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("This value is used to divide the image into two bins.")]
        public float DivVal
        {
            get { return divVal; }
            set
            {
                divVal = value;
                this.Invalidate();
            }
        }


        [System.ComponentModel.DisplayName("Division Type")]
        [System.ComponentModel.Category("Mask To Image")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The type of criteria used to set the resulting mask voxel to 1.")]
        public Dividetype DivType
        {
            get { return divType; }
            set
            {
                divType = value;
                this.Invalidate();
            }
        }

        public NodeImageToMask()
            : base()
        {
            Name = "Threshold";
            NodeVersion = "0.1";
            ToolTip = "Converts an image to a binary Mask using thresholding.";
            AddInput<Image4DFloat>("Image");
            AddOutput<Image4DBool>("Mask");
            // The defaults make the mask true for every voxel above 0.
            DivVal = 0;
            DivType = Dividetype.Higher;
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Image4DFloat sourceImage = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DBool result = Image4DBool.CloneEmpty(sourceImage, sourceImage.Name + " Mask");
            this.SetRunProgress(100);
            System.Threading.Tasks.Parallel.For(0, sourceImage.Count, (i, state) =>
            {
                // Break stops iterations with higher indices from starting, but this iteration
                // still runs to its end, so its voxel is still written.
                if (Aborting)
                {
                    state.Break();
                }
                // Only the clause matching divType can be true. With Higher and 0, a voxel of 0
                // gives false and 0.1 gives true. Equals compares floats exactly.
                result[i] = divType == Dividetype.HigherOrEqual && sourceImage[i] >= divVal ||
                            divType == Dividetype.Higher && sourceImage[i] > divVal ||
                            divType == Dividetype.Lower && sourceImage[i] < divVal ||
                            divType == Dividetype.LowerOrEqual && sourceImage[i] <= divVal ||
                            divType == Dividetype.Equals && (sourceImage[i] == divVal);
            });
            Outputs["Mask"].SetValue(result);
            this.SetAllOutputsReady();
        }
    }
}
