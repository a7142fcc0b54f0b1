/*
 * Computes the gradient magnitude of each time frame of a 4D float image with ITK's recursive
 * Gaussian filter, smoothing at the Sigma scale. ITKFilter converts every frame to an ITK image
 * and then filters the frames one after another on worker threads. Meanwhile the calling thread
 * reports progress every 20 ms and forwards an abort. Unless the node is aborting, the filtered
 * frames are copied into a new 4D image, which Evaluate puts on the output.
 */
using itk.simple;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Mice.Nodes

{
    class NodeGradientMagnitudeRecursiveGaussian : Node
    {
        /// <summary>
        /// Any value is accepted, and the 1 from this initializer is the default because the
        /// constructor does not set it.
        /// </summary>
        private double sigma = 1;
        [DisplayName("Sigma")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set Sigma value. Sigma is measured in the units of image spacing.")]
        public double Sigma
        {
            get { return sigma; }
            set
            {
                sigma = value;
                Invalidate();
            }
        }

        public NodeGradientMagnitudeRecursiveGaussian()
        {
            Name = "Gradient Magnitude";
            Description = "Recursive Gaussian";
            ToolTip = @"Computes the gradient magnitude of an image region at each pixel. ";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            this.References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }


        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            GradientMagnitudeRecursiveGaussianImageFilter Filter = new GradientMagnitudeRecursiveGaussianImageFilter();
            Filter.SetSigma(sigma);

            List<Image> inputImagesITK = new List<Image>();
            List<Image> resultImageITK = new List<Image>();

            bool aborted = false;

            // Process each frame.

            int imageCount = inputImage.SizeT;
            // With 3 frames step is about 33.3, so frame 1 at filter progress 0.5 reports about
            // 0.5*33.3 + 33.3 = 50.
            double step = 100.0 / imageCount;
            int imageIndex = 0;

            string exceptionMessage = null;

            for (int i = 0; i < inputImage.SizeT; i++)
	        {
		        inputImagesITK.Add(inputImage.ToItkImage(i, true));
	        }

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
                        // Only the message survives; it is rethrown as a plain Exception after the
                        // thread ends, and the frames filtered so far are dropped.
                        exceptionMessage = e.Message;
                    }
                });

                FilterThread.Start();

                while (FilterThread.IsAlive)
                {

                    Thread.Sleep(20); SetRunProgress(Filter.GetProgress() * step + imageIndex * step);

                    // Abort is forwarded once, and the loop then waits for the worker to exit
                    // before breaking out of the frame loop.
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


            Image4DFloat outputImage = new Image4DFloat();

            // An abort returns the empty image created above.
            if (!Aborting)
            {
                outputImage = Image4D.CopyVoxels(inputImage, resultImageITK);
            }

            return outputImage;
        }


    }
}
