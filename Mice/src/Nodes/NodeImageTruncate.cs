/*
 * Clamps every voxel of the input into the range NewMin to NewMax and writes the result to Out.
 * Truncate does the work and, being public, can be called on any image directly. The range is
 * validated when Truncate runs, not when the properties are set.
 */
using Mice.Types;
using System;

namespace Mice.Nodes
{
    class NodeImageTruncate : Node
    {
        private float newMin;

        [System.ComponentModel.DisplayName("Min Level")]
        [System.ComponentModel.Category("Truncate")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("All voxel values below this value will be set to this value.")]
        public float NewMin
        {
            get { return newMin; }
            set
            {
                newMin = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Together with newMin's default of 0, the starting range is 0 to 100.
        /// </summary>
        private float newMax = 100;
        [System.ComponentModel.DisplayName("Max Level")]
        [System.ComponentModel.Category("Truncate")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("All voxel values above this value will be set to this value.")]
        public float NewMax
        {
            get { return newMax; }
            set
            {
                newMax = value;
                this.Invalidate();
            }
        }

        public NodeImageTruncate()
            : base()
        {
            Name = "Truncate";
            ToolTip = "Truncates the intensity range of the input to a specified range, i.e. all values larger than the specified max value will be set to the max value, and conversely for the set min value.";
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("In");
            NodeVersion = "0.1";
        }

        public override void Evaluate()
        {
            Outputs["Out"].SetValue(Truncate(Inputs["In"].GetValue<Image4DFloat>()));
            this.SetAllOutputsReady();
        }

        public Image4DFloat Truncate(Image4DFloat image)
        {
            // Equal bounds are allowed and set every voxel to that single value.
            if ( NewMax < NewMin)
            {
                throw new Exception("New maximum value cant be lower than the new minimum value.");
            }

            Image4DFloat outputImage = image.CloneEmpty();
            this.SetRunProgress(100);
            for (int i = 0; i < image.Count; i++)
            {
                // With the range 0 to 100, 150 becomes 100, -5 becomes 0 and 40 stays 40. A NaN
                // voxel matches none of the three comparisons, so its output voxel is not written.
                if (image[i] > newMax)
                {
                    outputImage[i] = newMax;
                }
                else if (image[i] < newMin)
                {
                    outputImage[i] = newMin;
                }
                else if (image[i] >= newMin && image[i] <= newMax)
                {
                    outputImage[i] = (image[i]);
                }
            }
            return outputImage;
        }
    }
}
