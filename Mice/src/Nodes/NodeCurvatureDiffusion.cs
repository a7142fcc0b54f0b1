/*
 * Smooths each time frame of a 4D float image with ITK curvature anisotropic diffusion and returns
 * the result as a new 4D image. ITKFilter applies the conductance, scaling update interval, time
 * step and iteration count properties to one filter. It then filters the frames one by one on
 * worker threads. The calling thread polls every 20 ms to report progress and forward an abort.
 * Only a run that was not aborted copies the filtered frames back into the output.
 */
using itk.simple;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;


namespace Mice.Nodes

{
    class NodeCurvatureDiffusion : Node
    {

        /// <summary>
        /// The defaults for all four parameters live in these field initializers, because the
        /// constructor sets none of them.
        /// </summary>
        private double con = 3.0;
        [DisplayName("Conductance")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The conductance parameter controls the sensitivity of the conductance term in the basic anisotropic diffusion equation. " +
             "It affect the conductance term in different ways depending on the particular variation on the basic equation. " +
             "As a general rule, the lower the value, the more strongly the diffusion equation preserves image features (such as high gradients or curvature). " +
             "A high value for conductance will cause the filter to diffuse image features more readily. " +
             "Typical values range from 0.5 to 2.0 for data like the Visible Human color data, " +
             "but the correct value for your application is wholly dependent on the results you want from a specific data set and the number or iterations you perform.")]


        public double Conductance
        {
            get { return con; }
            set
            {
                con = value;
                Invalidate();
            }
        }

        private int sui = 1;
        [DisplayName("Scaling Update Interval")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the interval at which a new scaling for the conductance term is calculated.")]
        public int SUI
        {
            get { return sui; }
            set
            {
                // Intervals below 1 are rejected, but the node is still invalidated; keeping sui
                // at 1 or more lets the uint cast in ITKFilter keep its value.
                if (value >= 1)
                {
                    sui = value;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// 0.0625 is 1/2^(3+1), the bound the description gives for a 3D image with unit pixel
        /// spacing.
        /// </summary>
        private double ts = 0.0625;
        [DisplayName("Time Step")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Sets the time step to be used for each iteration (update). The time step is constrained at run-time to keep the solution stable. " +
            "In general, the time step should be at or below (PixelSpacing)/2^(N+1), where N is the dimensionality of the image.")]
        public double TS
        {
            get { return ts; }
            set
            {
                ts = value;
                Invalidate();
            }
        }

        private int it = 5;
        [DisplayName("Iterations")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the number of iterations.")]
        public int It
        {
            get { return it; }
            set
            {
                // Zero or negative counts are ignored without invalidating, so it stays positive
                // for the uint cast.
                if (value > 0)
                {
                    it = value;
                    Invalidate();
                }
            }
        }


        public NodeCurvatureDiffusion()
        {
            Name = "CAD";
            Description = "Curvature Anisotropic Diffusion";
            ToolTip = "This filter performs anisotropic diffusion on a scalar image using the modified curvature diffusion equation (MCDE).";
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

            CurvatureAnisotropicDiffusionImageFilter Filter = new CurvatureAnisotropicDiffusionImageFilter();
            Filter.SetConductanceParameter(Conductance);
            Filter.SetConductanceScalingUpdateInterval((uint)sui);
            Filter.SetTimeStep(ts);
            Filter.SetNumberOfIterations((uint)it);

            List<Image> inputImagesITK = new List<Image>();
            List<Image> resultImageITK = new List<Image>();

            bool aborted = false;

            // Process each frame.

            int imageCount = inputImage.SizeT;
            // Progress is split evenly by frame: with 2 frames step is 50, and the second frame at
            // filter progress 0.4 reports 0.4*50 + 1*50 = 70.
            double step = 100.0 / imageCount;
            int imageIndex = 0;

            string exceptionMessage = null;

            // All frames are converted to ITK images before any filtering starts.
            for (int i = 0; i < inputImage.SizeT; i++)
	        {
		        inputImagesITK.Add(inputImage.ToItkImage(i));
	        }

            // Each pass waits for its worker thread to end before the next one starts, so
            // resultImageITK grows in frame order and only one thread touches it at a time.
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
                        // The message is handed back to the loop, which rethrows it as a plain
                        // Exception once the thread has ended.
                        exceptionMessage = e.Message;
                    }
                });

                FilterThread.Start();

                while (FilterThread.IsAlive)
                {

                    Thread.Sleep(20); SetRunProgress(Filter.GetProgress() * step + imageIndex * step);

                    // The aborted flag keeps Abort to a single call per run; after the thread ends
                    // the loop breaks, leaving later frames unprocessed.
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

            // This checks Aborting itself, so an abort yields the empty Image4DFloat created
            // above.
            if (!Aborting)
            {
                outputImage = Image4D.CopyVoxels(inputImage, resultImageITK);
            }

            return outputImage;
        }


    }
}
