using Mice.Types;
using System.Threading.Tasks;
using System.ComponentModel;
using System;


namespace Mice.Nodes {

    /// <summary>
    /// Micro node that maps each true mask voxel to HighVal and each false voxel to LowVal.
    /// </summary>
    class NodeMaskToImage : Node {

        private float highVal;
        [DisplayName("True Value")]
        [Category("Mask To Image")]
        [Browsable(true)]
        [Description("Set the output intensity of all TRUE values in the mask.")]
        //Get the high intensity value of the converted Mask
        public float HighVal {
            get {
                return highVal;
            }

            set {
                highVal = value;
                Invalidate();
            }
        }

        private float lowVal;
        [DisplayName("False Value")]
        [Category("Mask To Image")]
        [Browsable(true)]
        [Description("Set the output intensity of all FALSE values in the mask.")]
        //Get the low intensity value of the converted mask
        public float LowVal {
            get {
                return lowVal;
            }
            set {
                lowVal = value;
                Invalidate();
            }
        }

        public NodeMaskToImage() {
            Name = "Mask To Image";
            NodeVersion = "0.1";
            ToolTip = "Converts a mask to an image.";
            AddOutput<Image4DFloat>("Image");
            AddInput<Image4DBool>("Mask");

            //Set default values

            //True value value
            HighVal = 1;

            //False value
            LowVal = 0;

            //This node is a micronode
            NodeType = NodeTypes.Micro;
            MicroIcon = "microRightArrowBitmap";
        }

        public override void Evaluate() {
            //Get the input variables
            Image4DBool sourceImage = Inputs["Mask"].GetValue<Image4DBool>();

            //Allocate a floating point image
            Image4DFloat result = Image4DFloat.CloneEmpty(sourceImage);

            //Box the progress
            SetRunProgress(100);

            //Loop through the array and convert all boolean values to float values
            Parallel.For(0, sourceImage.Count, (int i, ParallelLoopState state) => {
                // Break stops later iterations, but ones already running still finish; the partly
                // filled image is output anyway.
                if (Aborting) {
                    state.Break();
                }
                if (sourceImage[i]) {
                    // Reads the property on every voxel, so a value changed during evaluation
                    // could mix in.
                    result[i] = HighVal;
                } else {
                    result[i] = LowVal;
                }
            });

            Outputs["Image"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
