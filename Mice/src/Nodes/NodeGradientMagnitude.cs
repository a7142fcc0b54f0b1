/*
 * Computes the ITK gradient magnitude of a 4D float image, one time frame at a time. Each frame
 * runs on a worker thread while the calling thread polls progress, forwards an abort and rethrows
 * any worker error message. The filtered frames are then copied back into an image shaped like the
 * input, or an empty image is returned when aborting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using itk.simple;
using System.Threading;

namespace Mice.Nodes
{
    class NodeGradientMagnitude : Node
    {
        private bool uIS = true;

        [DisplayName("Use Image Spacing")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set whether or not the filter will use the spacing of the input image in its calculations.")]
        public bool UIS
        {
            get { return uIS; }
            set { uIS = value; Invalidate(); }
        }

        public NodeGradientMagnitude()
        {
            Name = "Gradient Magnitude";
            ToolTip = "Computes the gradient magnitude of an image region at each pixel. ";
            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            //Filter for ITK
            GradientMagnitudeImageFilter Filter = new GradientMagnitudeImageFilter();
            // When UIS is true, ITK scales derivatives by the image's voxel spacing instead of
            // treating voxels as unit-sized.
            Filter.SetUseImageSpacing(uIS);

            //Define lists to communicate to and from ITK
            List<Image> listToProcess = new List<Image>();
            List<Image> resultImageITK = new List<Image>();

            bool processAbortedITK = false;

            int j = 0;

            // Null means no error. Any message set by the worker is rethrown after that frame's
            // thread ends.
            string exceptionMessage = null;


            //Convert to ITK images
            for (int i = 0; i < inputImage.SizeT; i++)
            {
                listToProcess.Add(inputImage.ToItkImage(i, true));
            }

            int count = listToProcess.Count;
            // With 5 frames the share is 20, so frame 3 at filter progress 0.5 reports 70. If
            // there are no frames the loop never runs, so the resulting infinity is unused.
            double num1 = 100d / count;

            Image4DFloat outputImage = new Image4DFloat();

            foreach (var image in listToProcess)
            {
                Thread proc = new Thread(() =>
                {
                    try { resultImageITK.Add(Filter.Execute(image)); }
                    catch (Exception ex) { exceptionMessage = ex.Message; }

                });

                // This worker is not marked as a background thread, so a frame still being
                // filtered keeps running until ITK returns.
                proc.Start();

                while (proc.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * num1 + j * num1);

                    if (Aborting && !processAbortedITK)
                    {
                        processAbortedITK = true;
                        Filter.Abort();
                    }

                }

                // After an abort the loop stops at once, leaving frames unprocessed.
                if (processAbortedITK)
                {
                    break;
                }

                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);

                j++;
            }

            // The input supplies the dimensions, and resultImageITK supplies one filtered ITK
            // image per frame, in processing order.
            if (!Aborting)
                outputImage = Image4D.CopyVoxels(inputImage, resultImageITK);

            return outputImage;
        }
    }
}
