using System;
using itk.simple;
using Mice.Utility;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;

namespace Mice.Nodes {

    /// <summary>
    /// Gaussian blur applied frame by frame to a 4D image with either the recursive or the discrete
    /// ITK filter.
    /// </summary>
    class NodeSimpleGaussian : Node {

        //Node attributes
        GaussianAlgorithm algorithm;

        [DisplayName("Algorithm")]
        [Category("Gaussian Filter")]
        [Browsable(true)]
        [Description("Sets the algorithm to use for the filter.")]
        //Get algorithm to use for the Gaussian filter
        public GaussianAlgorithm Algorithm {
            get {
                return algorithm;
            }

            set {

                //setting this to smoothing recursive will not work if sigma is 0
                if (!(Sigma == 0.0 & value == GaussianAlgorithm.SmoothingRecursive)) {
                    algorithm = value;
                }
                Invalidate();
            }
        }

        double sigma;
        [DisplayName("Sigma")]
        [Category("Gaussian Filter")]
        [Browsable(true)]
        [Description("Set Sigma value. Sigma is measured in the units of image spacing.")]
        //Get the value of Sigma
        public double Sigma {
            get {
                return sigma;
            }
            set {
                //the zero sigma validity is only relevant for the smoothing recursive gaussian algorithm
                if (!(Algorithm == GaussianAlgorithm.SmoothingRecursive & value == 0.0)) {
                    sigma = value;
                }
                Invalidate();
            }
        }

        public NodeSimpleGaussian() {
            Name = "Gaussian Blur";
            ToolTip = "Computes the smoothing of an image by convolution with the Gaussian kernel.";
            NodeVersion = "0.1";

            AddOutput<Types.Image4DFloat>("Output");
            AddInput<Types.Image4DFloat>("Image");

            // Set through the property, so the zero-sigma rule applies even to the default of 1.0.
            Sigma = 1.0;
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public enum GaussianAlgorithm {
            SmoothingRecursive, Discrete
        }

        public override void Evaluate() {
            // The default case only fires if an enum value outside SmoothingRecursive and Discrete
            // is added or cast in.
            switch (Algorithm) {
                case GaussianAlgorithm.SmoothingRecursive:
                    Outputs["Output"].SetValue(GaussianSmoothing(Inputs["Image"].GetValue<Types.Image4DFloat>()));
                    break;
                case GaussianAlgorithm.Discrete:
                    Outputs["Output"].SetValue(GaussianDiscrete(Inputs["Image"].GetValue<Types.Image4DFloat>()));
                    break;
                default:
                    throw new Exception("Unknown algorithm: " + algorithm.ToString());
            }
            SetAllOutputsReady();
        }

        private Types.Image4DFloat GaussianSmoothing(Types.Image4DFloat inputImage) {
            //The ITK filter class
            SmoothingRecursiveGaussianImageFilter Filter = new SmoothingRecursiveGaussianImageFilter();

            //Convert input to ITK simple image
            List<Image> resultImageITK = new List<Image>();

            //Set variables relating to the Gaussian filter
            Filter.SetSigma(sigma);

            //Convert the image to a list containing all the frames
            List<Image> inputImages = inputImage.ToItkImageList();

            //Since this filter does not create a progress callback variable
            //to its process object, we have to let the image processing run
            //in its own thread.
            bool aborting = false;
            // With no frames, addPerImage becomes infinity, but the loop body never runs, so it is
            // never used.
            int imageCount = inputImages.Count;
            double addPerImage = 100.0 / imageCount;
            int imageIndex = 0;
            string exceptionMessage = null;

            //This is where we run the gaussian filter. Run it on each frame in the
            //in the image.
            foreach (Image im in inputImages) {

                //Process the image in its own thread
                Thread t = new Thread(() => {
                    try {
                        resultImageITK.Add(Filter.Execute(im));
                    } catch (Exception e) {
                        exceptionMessage = e.Message;
                    }
                });
                t.Start();

                // The filter's 0..1 progress is scaled to one frame's share; with 5 frames, frame
                // 1 at 40% reports 0.4*20 + 1*20 = 28.
                while (t.IsAlive) {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * addPerImage + imageIndex * addPerImage);

                    //Abort the process if we are in the process of aborting the node

                    if (Aborting & !aborting) {
                        aborting = true;
                        Filter.Abort();
                    }
                }

                if (aborting) {
                    break;
                }

                // Worker exceptions are captured as a message and rethrown here so the node fails
                // on its own thread, losing the original stack trace.
                if (exceptionMessage != null) {
                    throw new Exception(exceptionMessage);
                }
                imageIndex++;
            }

            //In case the processing got aborted we want to avoid copying flawed data
            //not that the user will ever see the output anyway
            Types.Image4DFloat resultImage = new Types.Image4DFloat();
            // An aborted run may have fewer result frames than input frames, so an empty image is
            // returned instead.
            if (!Aborting) {
                //Convert result ITK image back ot a MICE image
                resultImage = Types.Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            return resultImage;
        }

        /// <summary>
        /// Takes care of calling the ITK-simple discrete gaussian filter.
        /// </summary>
        /// <param name="inputImage"></param>
        /// <returns></returns>
        private Types.Image4DFloat GaussianDiscrete(Types.Image4DFloat inputImage) {
            //The ITK filter class
            DiscreteGaussianImageFilter Filter = new DiscreteGaussianImageFilter();

            //Set variables relating to the Gaussian filter
            Filter.SetVariance(sigma * sigma);

            //Convert input to ITK simple image
            List<Image> ITKinputImage = new List<Image>();
            List<Image> resultImageITK = new List<Image>();

            bool aborting = false;
            int imageCount = inputImage.SizeT;
            double addPerImage = 100.0 / imageCount;
            int imageIndex = 0;
            string exceptionMessage = null;

            //Convert all frames to ITK images to get the full 4d representation
            for (int t = 0; t < inputImage.SizeT; t++) {
                ITKinputImage.Add(inputImage.ToItkImage(t));
            }

            foreach (Image im in ITKinputImage) {
                // Same join-before-next-frame pattern as the recursive path, so frames are
                // appended in order.
                Thread t = new Thread(() => {
                    try {
                        resultImageITK.Add(Filter.Execute(im));
                    } catch (Exception e) {
                        exceptionMessage = e.Message;
                    }
                });
                t.Start();
                while (t.IsAlive) {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * addPerImage + imageIndex * addPerImage);

                    //Abort the process if we are in the process of aborting the node
                    if (Aborting & !aborting) {
                        aborting = true;
                        Filter.Abort();
                    }
                }

                if (aborting) {
                    break;
                }

                if (exceptionMessage != null) {
                    throw new Exception(exceptionMessage);
                }

                imageIndex++;
            }

            //In case the processing got aborted we want to avoid copying flawed data
            //not that the user will ever see the output anyway
            Types.Image4DFloat resultImage = new Types.Image4DFloat();
            // An aborted run returns an empty image rather than a partial set of frames.
            if (!Aborting) {
                //Convert result ITK image back ot a MICE image
                resultImage = Types.Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            return resultImage;
        }
    }
}
