/*
 * Runs ITK Canny edge detection on every time frame of a 4D float image and returns the edge
 * images as a new 4D image. ITKFilter builds the filter from the four threshold and smoothing
 * properties. Each frame from ToItkImageList is then filtered on a worker thread, while the
 * calling thread reports progress and forwards abort requests. Frames are processed strictly one
 * after another, and an abort stops the loop and yields an empty image.
 */
using itk.simple;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;


namespace Mice.Nodes
{
    class NodeCannyFilter : Node
    {
        private double lowerTH = 0;
        [DisplayName("Lower Threshold")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Define the lower threshold for detection edges.")]
        public double LowerTH
        {
            get { return lowerTH; }
            set
            {
                lowerTH = value;
                Invalidate();
            }
        }

        private double upperTH = 0;
        [DisplayName("Upper Threshold")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Define the upper threshold for detection edges.")]
        public double UpperTH
        {
            get { return upperTH; }
            set
            {
                upperTH = value;
                Invalidate();
            }
        }

        private double variance = 0;
        [DisplayName("Variance")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the variance of the Gaussian smoothing filter.")]
        public double Variance
        {
            get { return variance; }
            set
            {
                // Values of zero or below leave the variance unchanged, yet the node is still
                // invalidated.
                if (value > 0)
                {
                    variance = value;
                }
                Invalidate();
            }
        }

        private double maxError = 0;
        [DisplayName("Maximum Error")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the MaximumError parameter used by the Gaussian smoothing filter in this algorithm.")]
        public double MaxError
        {
            get { return maxError; }
            set
            {
                // Same rule as Variance: non-positive values are dropped, but Invalidate still
                // runs.
                if (value > 0)
                {
                    maxError = value;
                }
                Invalidate();
            }
        }

        public NodeCannyFilter()
        {
            Name = "Edge Detection";
            ToolTip = "Based on John Canny's paper \"A Computational Approach to Edge Detection\"(IEEE Transactions on Pattern Analysis and Machine Intelligence, Vol. PAMI-8, No.6, November 1986), there are four major steps used in the edge-detection scheme: (1) Smooth the input image with Gaussian filter. (2) Calculate the second directional derivatives of the smoothed image. (3) Non-Maximum Suppression: the zero-crossings of 2nd derivative are found, and the sign of third derivative is used to find the correct extrema. (4) The hysteresis thresholding is applied to the gradient magnitude (multiplied with zero-crossings) of the smoothed image to find and link edges.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            // The fields are assigned directly, so these defaults skip the setters' checks and
            // Invalidate calls; the lower threshold of 25 stays below the upper one of 30.
            lowerTH = 25.0;
            upperTH = 30.0;
            maxError = 0.01;
            variance = 1.0;
            this.References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat input)
        {

            // All parameters are set before any frame runs, so every frame is filtered with the
            // same settings.
            CannyEdgeDetectionImageFilter Filter = new CannyEdgeDetectionImageFilter();
            Filter.SetVariance(variance);
            Filter.SetMaximumError(maxError);
            Filter.SetLowerThreshold(lowerTH);
            Filter.SetUpperThreshold(upperTH);

            List<Image> inputImagesITK = input.ToItkImageList();
            List<Image> resultImageITK = new List<Image>();

            Image4DFloat output = new Image4DFloat();

            // Process each frame.

            int imageCount = inputImagesITK.Count;
            // Progress is split evenly by frame: with 5 frames step is 20, and frame 3 at filter
            // progress 0.25 reports 0.25*20 + 3*20 = 65.
            double step = 100.0 / imageCount;
            int imageIndex = 0;

            bool aborted = false;

            string exceptionMessage = null;

            foreach (Image inputImageITK in inputImagesITK)
            {
                // Run in new thread.
                Thread FilterThread = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(inputImageITK));

                    }
                    catch (Exception e)
                    {
                        // Only the message is kept; the check after the thread ends turns it into
                        // a new Exception, which leaves the loop and discards the frames already
                        // filtered.
                        exceptionMessage = e.Message;
                    }
                });

                FilterThread.Start();

                while (FilterThread.IsAlive)
                {

                    Thread.Sleep(20); SetRunProgress(Filter.GetProgress() * step + imageIndex * step);

                    // Abort is sent once, and the loop keeps polling until the worker thread exits
                    // before breaking out.
                    if (Aborting && !aborted)
                    {
                        aborted = true;
                        Filter.Abort();
                    }
                }

                if (aborted)
                {
                    break;
                }

                if (exceptionMessage != null)
                {
                    throw new System.Exception(exceptionMessage);
                }

                imageIndex++;

            }


            // When aborting, the empty Image4DFloat from above is returned instead of partial
            // results.
            if (!Aborting)
            {
                output = Image4D.CopyVoxels(input, resultImageITK);
            }

            return output;
        }


    }
}
