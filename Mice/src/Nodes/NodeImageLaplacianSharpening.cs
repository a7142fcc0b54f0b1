/*
 * Sharpens each time frame of a 4D float image with SimpleITK's Laplacian sharpening filter,
 * optionally taking the image spacing into account. ITKFilter splits the input into per-frame ITK
 * images and runs the filter on one worker thread per frame. The calling thread polls every 20 ms
 * to update progress and forward an abort, then reassembles the results into an image shaped like
 * the input. A worker exception is rethrown with its message only, and an abort produces an empty
 * image.
 */
using itk.simple;
using Kitware.VTK;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Mice.Nodes
{
    class NodeImageLaplacianSharpening : Node
    {
        #region Private fields
        private bool uIS;
        #endregion

        #region Public properties
        [DisplayName("Use Image Spacing"), Category("Node"), Browsable(true), Description("Set whether or not the filter will use the spacing of the input image in its calculations.")]
        public bool UIS { get => uIS; set { uIS = value; Invalidate(); } }
        #endregion

        #region Constructor and initialization
        public NodeImageLaplacianSharpening() : base()
        {
            Name = "Sharpen";
            Description = "Laplacian Sharpening";

            ToolTip = "This filter sharpens an image using a Laplacian that highlights regions of rapid intensity change and therefore highlights or enhances the edges. The result is an image that appears more in focus.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }
        #endregion

        #region ITK
        public override void Evaluate()
        {
            //Set outputs
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            itk.simple.LaplacianSharpeningImageFilter Filter = new itk.simple.LaplacianSharpeningImageFilter();
            // The setting is read here at evaluation time, so changing UIS only matters for the
            // next run.
            Filter.SetUseImageSpacing(UIS);

            List<Image> itkimageList = inputImage.ToItkImageList();
            List<Image> resultImageITK = new List<Image>();
            bool aborting = false;
            // The frame count comes from the converted list, so progress steps match the number of
            // Execute calls. For example, 5 frames give 20 percent per frame.
            int images = itkimageList.Count;
            double stepSizePrecent = 100d / images;
            var count = 0;
            string exceptionMessage = null;

            foreach (itk.simple.Image img in itkimageList)
            {
                // The loop waits for each worker before starting the next, so resultImageITK
                // receives results in frame order, which CopyVoxels relies on.
                Thread runThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img));
                    }
                    catch (Exception ex)
                    {
                        exceptionMessage = ex.Message;
                    }
                }
                );
                runThread.Start();
                while (runThread.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * stepSizePrecent + count * stepSizePrecent);
                    // The local flag limits Filter.Abort to one call per run while the node's
                    // Aborting stays set.
                    if (Aborting & !aborting)
                    {
                        aborting = true;
                        Filter.Abort();
                    }
                }

                if (aborting)
                {
                    break;
                }

                // Checked only after a non-aborted frame, so the first failing frame stops the run
                // and later frames are not attempted.
                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);
                count++;
            }

            Image4DFloat result = new Image4DFloat();
            // An abort leaves a freshly constructed Image4DFloat as the output instead of partial
            // results.
            if (!Aborting)
            {
                result = Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            return result;
        }
        #endregion
    }
}
