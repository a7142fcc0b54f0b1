/*
 * Sharpens every frame of a 4D float image with the SimpleITK unsharp-mask filter. Evaluate passes
 * the input to UnsharpMasking, which sets the filter from Amount, Radius and Threshold, converts
 * each frame to an ITK image, and filters the frames one at a time on a worker thread while the
 * calling thread reports progress and watches for an abort. The filtered frames are copied back
 * into an image laid out like the input, or an empty image is returned if the run was aborted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
    internal class NodeImageUnsharpMask : Node
    {
        double threshold = 0f;

        [DisplayName("Amount")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The weight of the subtracted smoothed image.")]
        public double Amount
        {
            get { return amount; }
            set
            {
                amount = value;
                Invalidate();
            }
        }
        double amount = 1.0;

        [DisplayName("Radius")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The radius affects the size of the edges to be enhanced.")]
        public double Radius
        {
            get { return radius; }
            set
            {
                radius = value;
                Invalidate();
            }
        }
        double radius = 0.5;

        [DisplayName("Threshold")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Controls the minimum brightness change that will be sharpened.")]
        public double Threshold
        {
            get { return threshold; }
            set
            {
                threshold = value;
                Invalidate();
            }
        }

        public NodeImageUnsharpMask()
        {
            Name = "Sharpen";
            Description = "Unsharp Masking for Sharpening";
            ToolTip = "This filter subtracts a smoothed version of the input image from itself, which achieves the edge enhancing effect. The formula used is Sharpened = Original + [ abs(Original - Blurred) - Threshold] * Amount";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(UnsharpMasking(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        Image4DFloat UnsharpMasking(Image4DFloat inputImage)
        {
            itk.simple.UnsharpMaskImageFilter Filter = new itk.simple.UnsharpMaskImageFilter();
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);
            Filter.SetAmount(Amount);
            // A single value passed to SetSigmas sets the same Gaussian sigma for every axis.
            Filter.SetSigmas(Radius);
            Filter.SetThreshold(Threshold);

            List<itk.simple.Image> imagesToFilter = new List<itk.simple.Image>();
            for (int f = 0; f < inputImage.SizeT; f++)
            {
                // All frames are converted before filtering starts, so the loop below only runs
                // the filter.
                imagesToFilter.Add(inputImage.ToItkImage(f, true));
            }

            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            bool aborted = false;
            int numImages = imagesToFilter.Count;
            // An input with zero frames makes inc infinite, but the loop body then never runs, so
            // it is never used.
            double inc = 100.0 / numImages;
            int cnt = 0;

            // Null means no failure; the worker sets it to the message of any exception thrown by
            // Execute, and it is rethrown after the worker ends.
            string exceptionMessage = null;
            foreach (itk.simple.Image sitkImage in imagesToFilter)
            {
                // Execute runs on a worker thread so this thread stays free to report progress and
                // request an abort while a frame is filtered.
                System.Threading.Thread Thread = new System.Threading.Thread(delegate ()
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(sitkImage));
                    }
                    catch (Exception e)
                    {
                        exceptionMessage = e.Message;
                    }
                });

                Thread.Start();

                while (Thread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    // Progress is the finished frames plus the fraction of the current one; with 2
                    // frames and the filter at 0.4 on frame index 1 this gives 0.4*50 + 50 = 70.
                    SetRunProgress(Filter.GetProgress() * inc + cnt * inc);
                    if (Aborting && !aborted)
                    {
                        aborted = true;
                        Filter.Abort();                        
                    }
                }

                if (aborted)
                {
                    // Breaking leaves later frames unfiltered; the Aborting check below then
                    // discards the partial list.
                    break;
                }

                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }

                cnt++;
            }

            Image4DFloat outputImage = new Image4DFloat();
            if (!Aborting)
            {
                // CopyVoxels receives the frames in input order, because each frame is added only
                // after the previous worker has ended.
                outputImage = Image4D.CopyVoxels(inputImage, resultImageITK);
            }

            return outputImage;
        }
    }
}
