/*
 * Turns each time frame of a boolean mask into a float image by running an ITK anti-alias filter
 * with the node's RMS error and iteration settings. Evaluate reads the "Mask" input and passes it
 * to ITKFilter. ITKFilter splits the mask into per-frame ITK images and runs the filter on each
 * frame in a worker thread. Meanwhile the calling thread polls progress every 20 ms and forwards
 * an abort request to the filter. Frames share one filter object and one result list, and when no
 * abort occurs the results are copied into a float image built from the input with CloneEmpty.
 */
using System;
using System.Collections.Generic;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Smooths a binary mask into a float level-set image with AntiAliasBinaryImageFilter, one time
    /// frame at a time.
    /// </summary>
    class NodeMaskToSurfaceEstimation : Node
    {
        /// <summary>
        /// Backing field for MErr; its setter stores only positive values, and ITKFilter passes it
        /// to SetMaximumRMSError.
        /// </summary>
        private double mErr;
        /// <summary>
        /// Backing field for It, the iteration limit handed to the filter.
        /// </summary>
        private int it;

        [System.ComponentModel.DisplayName("Maximum RMS Error")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Used to determine when the solution has converged. A lower value will result in a tighter-fitting "
            + "solution, but will require more computations. Too low a value could put the solver into an infinite loop. Values should always be less than 1.0. A value of "
            + "0.07 is a good starting estimate.")]
        public double MErr
        {
            get { return mErr; }
            set
            {
                // Zero and negative values are ignored, so the filter always gets a positive RMS
                // threshold.
                if (value > 0)
                {
                    mErr = value; Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Iterations")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of iterations.")]
        public int It
        {
            get { return it; }
            set {
                // Zero and negative counts are ignored, so the (uint) cast in ITKFilter never sees
                // a negative value.
                if (value > 0)
                {
                    it = value;
                    Invalidate();
                }
            }
        }

        public NodeMaskToSurfaceEstimation()
        {
            Name = "Surface Estimation";
            ToolTip = "This filter implements a surface-fitting method for estimation of a surface from a binary volume. This process can be used to reduce aliasing artifacts "
                + "which result in visualization of binary partitioned surfaces. This implementation uses a sparse field level set solver instead of the narrow band implementation "
                + "described in the reference below, which may introduce some differences in how fast and how accurately (in terms of RMS error) the solution converges.";
            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DBool>("Mask");
                        
            // Set through the properties rather than the fields, so both defaults go through the
            // same checks as later edits.
            MErr = 0.07;
            It = 1000;

            References.Add("Whitaker, Ross. \"Reducing Aliasing Artifacts In Iso - Surfaces of Binary Volumes\" IEEE Volume Visualization and Graphics Symposium, October 2000, pp.23-32.");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Mask"].GetValue<Image4DBool>()));
            SetAllOutputsReady();
        }
        
        private Image4DFloat ITKFilter(Image4DBool inputImage)
        {
            itk.simple.AntiAliasBinaryImageFilter itkFilter = new itk.simple.AntiAliasBinaryImageFilter();
            itkFilter.SetMaximumRMSError(MErr);
            itkFilter.SetNumberOfIterations((uint)It);
            
            List<itk.simple.Image> inputImages = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();

            bool aborted = false;

            int iterationNumber = 0;
            string exceptionMessage = null;

            // If the run aborts, this image is returned as is, without the filtered frames copied
            // in.
            Image4DFloat resultImage = Image4DFloat.CloneEmpty(inputImage);
            for (int t = 0; t < inputImage.SizeT; t++)
                inputImages.Add(inputImage.ToItkImage(t));

            int numInputs = inputImages.Count;
            // Each frame gets an equal share of 0-100 progress, e.g. 4 frames give 25 each; the
            // filter's 0-1 progress is scaled inside that share.
            double increment = 100.0 / numInputs;

            // execute the method on a time slice and add it to the result image
            foreach (itk.simple.Image image in inputImages)
            {
                // Each frame gets a new thread, and that thread is polled until it ends before the
                // next frame starts, so results are appended in frame order.
                System.Threading.Thread resamplingThread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add((itk.simple.Image)itkFilter.Execute(image));
                    }
                    catch (Exception e) { exceptionMessage = e.Message; /* for abort */ }
                });
                resamplingThread.Start();

                while (resamplingThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    // Worked example: with 4 frames, the third frame (iterationNumber 2) at half
                    // progress gives 0.5 * 25 + 2 * 25 = 62.5.
                    SetRunProgress((itkFilter.GetProgress() * increment) + (iterationNumber * increment));
                    // The aborted flag makes sure Abort is sent to the filter only once, even
                    // though polling continues until the thread exits.
                    if (Aborting && !aborted)
                    {
                        aborted = true;
                        itkFilter.Abort();
                    }
                }

                // Remaining frames are skipped once an abort was sent.
                if (aborted)
                {
                    break;
                }

                // Checked after the abort test, so an exception raised by an aborted Execute is
                // not rethrown; any other worker exception surfaces here on the calling thread.
                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);
  

                // Counts finished frames, which sets the base offset for the next frame's
                // progress.
                iterationNumber++;
            }
            // don't bother making the image back into a graph if we aborted and break loop
            if (!Aborting)
                resultImage = Image4D.CopyVoxelsAsDouble(resultImage, resultImageITK);
            
            // Holds one float frame per input frame when the loop completed, otherwise the image
            // from CloneEmpty.
            return resultImage;
        }
    }
}
