/*
 * Convolves a 4D float image with a kernel image using ITK's FFT convolution. Both inputs are
 * converted to ITK as whole images, not frame by frame. The filter runs once on a worker thread
 * while the calling thread polls progress and forwards an abort. Any worker error message is
 * rethrown, and the result is copied back unless the node is aborting.
 */
using System;
using Mice.Types;
using itk.simple;
using System.Threading;

namespace Mice.Nodes
{
    class NodeImageFFTConvolution : Node
    {
        public NodeImageFFTConvolution()
        {
            Name = "FFT Convolution";
            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            AddInput<Image4DFloat>("Kernel");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>(),Inputs["Kernel"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();

        }

        private Image4DFloat ITKFilter(Image4DFloat input, Image4DFloat kernelInput)
        {
            string exception = "";
            // The parameterless conversion hands ITK the whole image in one call, so progress
            // comes from a single filter run.
            Image image = input.ToItkImage();
            Image kernel = kernelInput.ToItkImage();
            Image4DFloat outputImage = new Image4DFloat();

            FFTConvolutionImageFilter Filter = new FFTConvolutionImageFilter();

            Image resultImage = new Image();
            bool processAbortedITK = false;

            Thread proc = new Thread(() =>
            {
                try { resultImage = Filter.Execute(image, kernel); }
                catch (Exception ex) { exception = ex.Message; }

            });

            proc.Start();

            while (proc.IsAlive)
            {
                Thread.Sleep(20);
                // ITK progress runs from 0 to 1 and is scaled straight to a percentage.
                SetRunProgress(Filter.GetProgress() * 100);

                if (Aborting && !processAbortedITK)
                {
                    processAbortedITK = true;
                    Filter.Abort();
                }
            }

            // Errors are checked before the abort test, so a failure is reported even if an abort
            // was also requested.
            if (exception.Length > 0)
                throw new Exception(exception);


            // When aborting, the empty image created earlier is returned instead of the result.
            if (!Aborting)
                outputImage = Image4D.CopyVoxels(input, resultImage);

            return outputImage;
        }
    }
}
