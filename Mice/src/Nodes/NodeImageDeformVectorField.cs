/*
 * Warps every time frame of a 4D float image with a 3D displacement field using the ITK warp
 * filter and outputs the warped frames as a new 4D image. Each frame becomes a separate ITK image,
 * and the vector field is resampled onto that frame's grid before the warp. The warp for each
 * frame runs on a worker thread while the calling thread polls progress and the abort flag every
 * 20 ms. Frames are processed strictly one after another, so results are appended in frame order.
 */
using itk.simple;
using Mice.Types;
using Mice.Utility.ITK;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Transform an image using a specified vector field using ITK functionality.
    /// </summary>
    class NodeImageDeformVectorField : Node
    {
        /// <summary>
        /// The interpolator used for the resampling.
        /// </summary>
        private ITKEnumHelper.ResampleInterpolatorType interpolator;

        #region Properties
        [DisplayName("Interpolator"), Category("Node"), Browsable(true),
                    Description("Specifies which interpolation method should be used for the resampling. Default is BSpline interpolation.")]
        public ITKEnumHelper.ResampleInterpolatorType Interpolator
        {
            get { return this.interpolator; }
            // Changing the interpolator invalidates the node so the output is recomputed with the
            // new method.
            set { this.interpolator = value; this.Invalidate(); }
        }
        #endregion

        public NodeImageDeformVectorField()
        {
            Name = "Deform";
            this.NodeVersion = "0.1";
            this.ToolTip = "Deform an image using a supplied vector field. Transformation is performed at a given point by adding the displacement at that point to the input point.";

            this.AddOutput<Image4DFloat>("Output");
            this.AddInput<Image4DFloat>("Image");
            this.AddInput<Image4DVector3>("Vector");

            this.interpolator = ITKEnumHelper.ResampleInterpolatorType.BSpline;

            this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            this.SetMaxProgressSteps(2);
            var image = this.Inputs["Image"].GetValue<Image4DFloat>();
            var vectorField = this.Inputs["Vector"].GetValue<Image4DVector3>();
            this.ProgressStep();

            var inputImagesITK = new System.Collections.Generic.List<Image>();
            var resultImageITK = new System.Collections.Generic.List<Image>();
            bool aborted = false;

            //Declaring progress variables
            var numberOfFrames = image.SizeT;
            // Each frame gets an equal share of the 0 to 100 progress range; for example, 4 frames
            // give 25 per frame.
            var numberOfFramesFactor = 100.0 / numberOfFrames;
            var count = 0;
            string exceptionMessage = null;

            //Splitting the 4D image into a list of 3D itk images
            for (int t = 0; t < image.SizeT; t++)
            {
                inputImagesITK.Add(image.ToItkImage(t));
            }

            var Filter = new WarpImageFilter();
            // Output size, spacing, origin and direction come from the first frame, so every frame
            // is warped onto that frame's grid.
            Filter.SetOutputParameteresFromImage(inputImagesITK[0]);
            Filter.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));

            foreach (Image inputImageITK in inputImagesITK)
            {
                System.Threading.Thread workerThread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        // Only one worker runs at a time because the loop below waits for it to
                        // finish, so appending to the shared result list keeps frame order.
                        resultImageITK.Add(Filter.Execute(inputImageITK, SimpleITK.Resample(vectorField.ToItkImage(), inputImageITK)));
                    }
                    catch (Exception e)
                    {
                        exceptionMessage = e.Message;
                    }
                });
                workerThread.Start();
                while (workerThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    // Progress is the finished frames plus the filter's fraction of the current
                    // one. For example, the second of 4 frames (count 1) at fraction 0.5 gives
                    // 0.5*25 + 1*25 = 37.5.
                    this.SetRunProgress(Filter.GetProgress() * numberOfFramesFactor + count * numberOfFramesFactor);
                    // The flag makes sure Abort is sent to the filter only once, even though the
                    // polling loop keeps running until the worker exits.
                    if (this.Aborting && !aborted)
                    {
                        aborted = true;
                        Filter.Abort();
                    }
                }

                // After an abort, the remaining frames are skipped.
                if (aborted)
                {
                    break;
                }

                // The worker can only pass back the message, so the failure is rethrown on this
                // thread as a plain Exception that carries just that text.
                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);

                count++;
            }

            // When aborting, no output value is set, but the outputs are still marked ready.
            if (!this.Aborting)
                this.Outputs["Output"].SetValue(Image4D.CopyVoxels(image, resultImageITK));
            this.SetAllOutputsReady();
        }
    }
}
