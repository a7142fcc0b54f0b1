/*
 * Applies SimpleITK's SigmoidImageFilter to each 3D volume of a 4D float image, mapping
 * intensities smoothly into the range set by Output Minimum and Output Maximum. ITKFilter
 * configures one filter from the four properties and converts every time point with ToItkImage. It
 * executes each volume in a worker thread while polling every 20 ms for progress and abort.
 * Results are copied back into a 4D image on "Output", and an empty image is returned on abort.
 */
using System;
using System.Collections.Generic;
using itk.simple;
using Mice.Types;
using System.Threading;

namespace Mice.Nodes
{
    class NodeSigmoidFilter : Node
    {
        /// <summary>
        /// Alpha defaults to 1 and the output range to 0 to 255, while Beta and the minimum start
        /// at 0.
        /// </summary>
        private double alpha = 1;
        [System.ComponentModel.DisplayName("Alpha")]
        [System.ComponentModel.Category("Sigmoid")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Alpha parameter. Low values cancel noise, but makes signal thicker. Negative values inverts image.")]
        public double Alpha
        {
            get { return alpha; }
            set { alpha = value; Invalidate(); }
        }

        private double beta;
        [System.ComponentModel.DisplayName("Beta")]
        [System.ComponentModel.Category("Sigmoid")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Beta parameter. Set to ~the pixel value you want to isolate.")]
        public double Beta
        {
            get { return beta; }
            set { beta = value; Invalidate(); }
        }

        private double om = 255;
        [System.ComponentModel.DisplayName("Output Maximum")]
        [System.ComponentModel.Category("Sigmoid")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Output max value.")]
        public double OM
        {
            get { return om; }
            set { om = value; Invalidate(); }
        }

        private double omi;
        [System.ComponentModel.DisplayName("Output Minimum")]
        [System.ComponentModel.Category("Sigmoid")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Output min value.")]
        public double OMI
        {
            get { return omi; }
            set { omi = value; Invalidate(); }
        }

        public NodeSigmoidFilter()
        {
            Name = "Sigmoid";
            ToolTip = "Computes the sigmoid function pixel-wise. A linear transformation is applied first on the argument of the sigmoid function. The resulting total transform is given by<br><br> f(x) = (Max-Min) * 1/(1+e^( -(x - beta)  / alpha )) + Min <br><br>Every output pixel is equal to f(x). Where x is the intensity of the homologous input pixel, and alpha and beta are user-provided constants.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");

            AddInput<Image4DFloat>("Image");

            References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));

            SetAllOutputsReady();
        }

        /// <summary>
        /// Example with Beta 100, Alpha 10 and a range of 0 to 255: an input of 100 maps to 127.5,
        /// the midpoint, and inputs far above 100 approach 255.
        /// </summary>
        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            itk.simple.SigmoidImageFilter Filter = new itk.simple.SigmoidImageFilter();
            Filter.SetAlpha(alpha);
            Filter.SetBeta(beta);
            Filter.SetOutputMaximum(OM);
            Filter.SetOutputMinimum(OMI);

            List<Image> l = new List<Image>();
            var resultImageITK = new List<itk.simple.Image>();

            bool abortted = false;
            int total = inputImage.SizeT;
            // Progress share per time point: with 5 time points, each covers 20 of the 100 units.
            double totalStep = 100.0 / total;
            int stepN = 0;
            string exceptionMessage = null;

            for (int t = 0; t < inputImage.SizeT; t++)
            {
                l.Add(inputImage.ToItkImage(t));
            }

            foreach (var image in l)
            {
                // The worker adds its result to the list. The main thread waits on IsAlive before
                // starting the next volume, so the additions never overlap.
                var thread = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(image));
                    }
                    catch (Exception e)
                    {
                        exceptionMessage = e.Message;
                    }
                });
                thread.Start();
                while (thread.IsAlive)
                {
                    Thread.Sleep(20);

                    SetRunProgress(Filter.GetProgress() * totalStep + stepN * totalStep);

                    if (Aborting)
                    {
                        if (!abortted)
                        {
                            abortted = true;
                            Filter.Abort();
                        }
                    }
                }

                // Leaving the loop on abort skips the remaining time points, and Aborting then
                // makes the method return an empty image.
                if (abortted)
                {
                    break;
                }

                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                stepN++;
            }
            var result = new Image4DFloat();

            if (!Aborting)
            {
                result = Image4D.CopyVoxels(inputImage, resultImageITK);
            }

            return result;
        }
    }
}
