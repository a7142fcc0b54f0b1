/*
 * Denoises each time frame of a 4D float image with ITK min/max curvature flow and returns the
 * result as a new 4D image. The time step, iteration count and stencil radius properties configure
 * one filter. ITKFilter applies it frame by frame on worker threads, while the calling thread
 * reports progress and forwards abort requests. Each frame must finish before the next starts, and
 * any failure or abort ends the run early.
 */
using itk.simple;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Mice.Nodes

{
    class NodeImageMinMaxCurvatureFlowFilter : Node
    {
        private double ts = 0.0;
        [DisplayName("Time Step")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the timestep parameter.")]
        public double TS
        {
            get { return ts; }
            set
            {
                // Non-positive steps are ignored and do not invalidate, so once set the time step
                // stays above zero.
                if (value > 0)
                {
                    ts = value;
                    Invalidate();
                }
            }
        }

        private int it = 0;
        [DisplayName("Iterations")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the number of iterations.")]
        public int It
        {
            get { return it; }
            set
            {
                // Zero or negative counts are ignored, which keeps it positive for the uint cast
                // in ITKFilter.
                if (value > 0)
                {
                    it = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// sr starts at 0, and only the constructor's SR = 2 gives it a usable value; the setter
        /// accepts only positive radii.
        /// </summary>
        private int sr;
        [DisplayName("Stencil Radius")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The scale of the noise to be removed.")]
        public int SR
        {
            get { return sr; }
            set
            {
                if (value > 0)
                {
                    sr = value;
                    Invalidate();
                }
            }
        }

        public NodeImageMinMaxCurvatureFlowFilter()
        {
            Name = "Curvature Flow";
            Description = "Min Max Curvature Flow";
            ToolTip = "Curvature driven image denoising algorithm. Iso-brightness contours in the grayscale input image are viewed as a level set. The level set is then evolved using a curvature-based speed function." +
                "<br><br>In min/max curvature flow, movement is turned on or off depending on the scale of the noise one wants to remove. Switching depends on the average image value of a region, the stencil radius, governs the scale of the noise to be removed.";

            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            // TS and SR go through their setters, which invalidate the node; it is set on the
            // field directly and skips that call.
            TS = 0.05;
            it = 5;
            SR = 2;

            this.References.Add("\"Level Set Methods and Fast Marching Methods\", J.A.Sethian, Cambridge Press, Chapter 16, Second edition, 1999.");
            this.References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }


        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }


        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {

            MinMaxCurvatureFlowImageFilter Filter = new MinMaxCurvatureFlowImageFilter();
            Filter.SetTimeStep(TS);
            Filter.SetNumberOfIterations((uint)It);
            Filter.SetStencilRadius(SR);


            List<Image> inputImagesITK = new List<Image>();
            List<Image> resultImageITK = new List<Image>();

            bool aborted = false;

            // Process each frame.

            int imageCount = inputImage.SizeT;
            // Progress is shared out per frame: with 10 frames step is 10, and frame 7 at filter
            // progress 0.3 reports 0.3*10 + 7*10 = 73.
            double step = 100.0 / imageCount;
            int imageIndex = 0;

            string exceptionMessage = null;

            for (int i = 0; i < inputImage.SizeT; i++)
            {
                inputImagesITK.Add(inputImage.ToItkImage(i));
            }

            // Each frame is filtered on a new thread, but the polling loop holds the calling
            // thread until that thread ends, so resultImageITK is filled in frame order by one
            // thread at a time.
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
                        // The message is rethrown below as a plain Exception; the original
                        // exception type and stack trace do not cross back.
                        exceptionMessage = e.Message;
                    }
                });

                FilterThread.Start();

                while (FilterThread.IsAlive)
                {

                    Thread.Sleep(20); SetRunProgress(Filter.GetProgress() * step + imageIndex * step);

                    // Aborting stays set while the worker winds down, so the aborted flag keeps
                    // Abort from being called on every 20 ms poll.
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

            // This tests Aborting itself; when it is set, the empty image created above is
            // returned instead of partial frames.
            if (!Aborting)
            {
                outputImage = Image4D.CopyVoxels(inputImage, resultImageITK);
            }

            return outputImage;
        }

    }
}
