/*
 * Turns each time frame of a float image into a binary mask with ITK's Otsu threshold filter,
 * which picks an intensity cut for each frame. ITKFilter runs the filter frame by frame on a
 * worker thread, polling progress every 20 ms and passing on aborts. It copies the results into an
 * empty boolean clone named after the input plus " Mask". An aborted run returns that clone with
 * no voxels copied.
 */
using Mice.Types;
using System;
using System.Threading;
using System.Collections.Generic;
using DC = System.ComponentModel;
using itk.simple;

namespace Mice.Nodes {

    /// <summary>
    /// This class is used for image processing via the ITK.NET libraries 
    /// </summary>
    class NodeOtsuThreshold : Node {

        #region Constructor

        public NodeOtsuThreshold() {
            Name = "Otsu";
            NodeVersion = "1.0";
            ToolTip = "Converts an image to a binary Mask using otsu thresholding.";

            AddInput<Image4DFloat>("Image");

            AddOutput<Image4DBool>("Mask");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        #endregion

        #region Functions

        public override void Evaluate() {
            Outputs["Mask"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DBool ITKFilter(Image4DFloat inputImage) {
            var Filter = new OtsuThresholdImageFilter();
            // Swaps the ITK default values, so voxels above the computed threshold are marked 1
            // and those at or below it 0.
            Filter.SetOutsideValue(1);
            Filter.SetInsideValue(0);          

            List<Image> inputImageITK = new System.Collections.Generic.List<Image>();
            List<Image> resultImageITK = new System.Collections.Generic.List<Image>();

            bool ITKAborted = false;

            int totalTimeCount = inputImage.SizeT;
            // Each frame owns an equal share of the progress range; 2 frames give 50 each.
            double percentPerTimeStep = 100.0 / totalTimeCount;
            int currentTimeCount = 0;

            string exceptionMessage = null;

            for (int i = 0; i < inputImage.SizeT; i++) {
                inputImageITK.Add(inputImage.ToItkImage(i));
            }

            foreach (var imageITK in inputImageITK) {
                // One worker per frame. The caller waits for it to finish, so results are added in
                // frame order and each frame gets its own threshold.
                var threadFilterRun = new Thread(() => {
                    try {
                        resultImageITK.Add(Filter.Execute(imageITK));
                    } catch (Exception e) {
                        // Only the message is kept, then rethrown on the calling thread as a plain
                        // Exception.
                        exceptionMessage = e.Message;
                    }
                });
                threadFilterRun.Start();
                while (threadFilterRun.IsAlive) {
                    Thread.Sleep(20);
                    SetRunProgress((Filter.GetProgress() * percentPerTimeStep) + (currentTimeCount * percentPerTimeStep));
                    if (Aborting) {
                        if (!ITKAborted) {
                            ITKAborted = true;
                            Filter.Abort();
                        }
                    }
                }

                if (ITKAborted) {
                    break;
                }

                if (exceptionMessage != null) { throw new Exception(exceptionMessage); }

                currentTimeCount++;
            }

            Image4DBool outputImage = Image4DBool.CloneEmpty(inputImage, inputImage.Name + " Mask");

            // Aborting is read again, so an abort requested after the last frame still returns the
            // empty mask.
            if(!Aborting) {
                outputImage = Image4DBool.CopyVoxels(outputImage, resultImageITK);
            }
            
            return outputImage;
        }

        #endregion

    }

}
