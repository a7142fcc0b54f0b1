/*
 * Computes the Sobel gradient magnitude of each time point of a 4D float image with the SimpleITK
 * SobelEdgeDetectionImageFilter. ITKFilter splits the input into one ITK image per volume. It runs
 * the shared filter on each volume in a background thread, polling every 20 ms to report progress
 * and pass on an abort request. It then rebuilds a 4D image with Image4D.CopyVoxels.
 */
using Mice.Properties;
using System;
using System.Collections.Generic;
using System.Threading;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeSobelFilter : Node
    {
        public NodeSobelFilter()
        {
            Name = "Sobel";
            ToolTip = "Edge detection using the Sobel operator. This filter uses the Sobel operator to calculate the image gradient and then finds the magnitude of this gradient vector. The Sobel gradient magnitude (square-root sum of squares) is an indication of edge strength.";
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

        Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            var Filter = new itk.simple.SobelEdgeDetectionImageFilter();

            List<itk.simple.Image> image = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            bool isAborting = false;
            int imagesCount;
            double proc;
            int finished = 0;
            string exceptionMessage = null;
            Image4DFloat output;

            for (int vol = 0; vol < inputImage.SizeT; vol++)
            {
                image.Add(inputImage.ToItkImage(vol));
            }

            imagesCount = image.Count;
            // Each volume's share of the 0-100 progress range; with 2 volumes, for example,
            // halfway through the second one reports 0.5*50 + 1*50 = 75.
            proc = 100.0 / imagesCount;

            foreach (itk.simple.Image img in image)
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img));
                    }
                    catch (Exception ex)
                    {
                        // The worker thread stores the message so that it can be thrown on the
                        // calling thread after the thread ends.
                        exceptionMessage = ex.Message;
                    }
                });
                thread.Start();

                while (thread.IsAlive)
                {
                    Thread.Sleep(20);

                    SetRunProgress(Filter.GetProgress() * proc + (finished * proc));

                    // Abort is sent only once, while the loop keeps waiting for the thread to end.
                    if (Aborting && !isAborting)
                    {
                        isAborting = true;
                        Filter.Abort();
                    }
                }

                if (isAborting)
                {
                    break;
                }

                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                finished++;
            }

            output = new Image4DFloat();

            // When aborted, the empty Image4DFloat created above is returned instead.
            if (!Aborting)
            {
                output = Image4D.CopyVoxels(inputImage, resultImageITK);
            }

            return output;
        }
    }
}
