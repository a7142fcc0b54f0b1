using Mice.Types;
using System.Threading.Tasks;
using System;

namespace Mice.Nodes {

    //Normalize the incoming image to the new min and max.
    class NodeNormalize : Node {

        private double newMin;
        private double newMax = 1;
        [System.ComponentModel.DisplayName("New Min")]
        [System.ComponentModel.Category("Normalize")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("New minimum intensity value.")]
        //Get new image minimum
        public double NewMin {
            get {
                return newMin;
            }
            set {
                newMin = value;
                Invalidate();
            }
        }


        [System.ComponentModel.DisplayName("New Max")]
        [System.ComponentModel.Category("Normalize")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("New maximum intensity value.")]
        //Get new image maximum
        public double NewMax {
            get {
                return newMax;
            }
            set {
                newMax = value;
                Invalidate();
            }
        }

        private bool sliceWise;
        [System.ComponentModel.DisplayName("Silcewise")]
        [System.ComponentModel.Category("Normalize")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Perform the normalization on a slice-by-slice basis.")]
        //get slicewise
        public bool SliceWise {
            get {
                return sliceWise;
            }
            set {
                sliceWise = value;
                Invalidate();
            }
        }

        public NodeNormalize() {
            Name = "Normalize";
            ToolTip = "Normalizes an image to a specified intensity range.";
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("In");

            NodeVersion = "0.1";
        }

        public override void Evaluate() {

            Outputs["Out"].SetValue(Normalize(Inputs["In"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        public Image4DFloat Normalize(Image4DFloat image) {
            // Rejecting equal bounds keeps newRange positive, so the mapping never collapses or
            // inverts.
            if (newMax <= newMin) {
                throw new Exception("New max value can't be lower or equal to the new min value.");
            }

            //Create new image to store result
            Image4DFloat result = image.CloneEmpty();
            // Global mode maps the whole 4D image's min..max onto newMin..newMax.
            if (!sliceWise) {

                //Get the value range of the normalized image
                double newRange = (newMax - newMin);

                //Get the value range of the incoming image
                double max = image.Max();
                double min = image.Min();
                double oldRange = max - min;

                //Get the factor needed to normalize the value range
                double factor = oldRange != 0 ? newRange / oldRange : 0;

                SetRunProgress(100);

                //Run through the image and convert to the new values.
                Parallel.For(0, image.Count, new Action<int, ParallelLoopState>((int i, ParallelLoopState state) => {
                    //Convert to the new value
                    result[i] = (float)(((image[i] - min) * factor) + newMin);
                }));
            } else {

                double newRange = newMax - newMin;

                //Run through the image on a slice-by-slice basis
                for (int t = 0; t < result.SizeT; t++) {
                    for (int z = 0; z < result.SizeZ; z++) {
                        //Get the linear index to the first pixel of the slice
                        int idx = result.GetFirstIndexFrame(t) + result.GetFirstIndexSlice(z);

                        //Start out with finding the max and min values in the image
                        double max = Double.MinValue;
                        double min = Double.MaxValue;
                        for (int i = idx; i < (idx + result.CountXY); i++) {
                            if (image[i] > max)
                                max = image[i];
                            if (image[i] < min)
                                min = image[i];
                        }

                        //Calculate the normalization factor
                        double oldRange = max - min;
                        double factor = oldRange != 0 ? newRange / oldRange : 0;

                        //Convert the voxel value to the new target range
                        for (int i = idx; i < (idx + result.CountXY); i++) {
                            //Convert to the new value
                            result[i] = (float)(((image[i] - min) * factor) + newMin);
                        }
                    }
                }
            }
            return result;
        }
    }
}
