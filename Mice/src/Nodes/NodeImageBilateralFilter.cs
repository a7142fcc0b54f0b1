using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Mice.Types;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
	/// <summary>
	/// Edge-preserving and noise reducing smoothing filter for 3D images.
	/// </summary>
	internal class NodeImageBilateralFilter : Node
	{
        [DisplayName("Domain Sigma")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The standard deviation of the gaussian blurring kernel in mm.")]
        public double DomainSigma
	    {
	        get => domainSigma;
	        set
	        {
	            domainSigma = value;
	            Invalidate();
	        }
	    }

	    private double domainSigma = 4;

        [DisplayName("Range Sigma")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The standard deviation of the gaussian blurring kernel in the image range in intensity units.")]
        public double RangeSigma
        {
            get => rangeSigma;
            set
            {
                rangeSigma = value;
                Invalidate();
            }
        }

        private double rangeSigma = 50;

        [DisplayName("Number of Gaussian Samples")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The number of samples in the approximation of the Gaussian used for the range smoothing.")]
        public uint GaussianSamples
	    {
	        get => gaussianSamples;
	        set
	        {
	            gaussianSamples = value;
	            Invalidate();
	        }
	    }

	    private uint gaussianSamples = 100;

        public NodeImageBilateralFilter()
		{
			Name = "Denoising";
			Description = "Bilateral Filter for Denoising";
			ToolTip = "The bilateral filter blurs an image while preserving edges.";
			NodeVersion = "0.1";
			AddOutput<Image4DFloat>("Output");
		    AddInput<Image4DFloat>("Image");
			References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
		}

		public override void Evaluate()
		{
		    var inputArrayImage4D = Inputs["Image"].GetValue<Image4DFloat>();
			Outputs["Output"].SetValue(BilateralFilter(inputArrayImage4D));
        	SetAllOutputsReady();
		}

		/// <summary>
		/// Computes the filter for the given image.
		/// </summary>
		/// <param name="inputImage"></param>
		/// <returns></returns>
        private Image4DFloat BilateralFilter(Image4DFloat inputImage)
	    {
            // Create the filter
	        var Filter = new itk.simple.BilateralImageFilter();
            // ITK may use all logical cores for each volume. Volumes are still filtered one after
            // another.
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);

	        // Set standard deviation of the gaussian kernel for the spatial filter of the image.
	        Filter.SetDomainSigma(DomainSigma);
	        // Set standard deviation of the gaussian kernel for the additional filter of the image's range.
	        Filter.SetRangeSigma(RangeSigma);
	        // Set number of samples in the approximation of the Gaussian used for smoothing the image's range.
	        Filter.SetNumberOfRangeGaussianSamples(GaussianSamples);

            // Load image
            var itkImages = inputImage.ToItkImageList();
	        var resultImageITK = new List<itk.simple.Image>();
            var aborted = false;
            int total = itkImages.Count;
            // Each volume gets an equal share of 100%. For example, 4 volumes give 25% each, and
            // the filter's own 0..1 progress scales within that share.
            double percentage = 100d / total;
            int n = 0;

            string exceptionMessage = null;

            foreach (var image in itkImages)
            {
                // The run is executed inside a thread to allow the node to be aborted while the filter executes.
                Thread run = new Thread(() =>
                {
                    try
                    {
                        // Execute filter
                        resultImageITK.Add(Filter.Execute(image));
                    }
                    catch (Exception e)
                    {
                        exceptionMessage = e.Message;
                    }
                });

                run.Start();
                // Polls every 20 ms so progress keeps updating and an abort request reaches
                // Filter.Abort while the native call runs.
                while (run.IsAlive)
                {
                    Thread.Sleep(20);

                    SetRunProgress(Filter.GetProgress() * percentage + n * percentage);
                    // Abort is sent only once, and no later volume is started after it.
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

                // Errors from the worker thread are stored and thrown again here, on the node's
                // thread.
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                n++;}

            var resultImageFinal = new Image4DFloat();

            // After an abort an empty image is returned in place of a partial result.
            if (!Aborting)
            {
                resultImageFinal = Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            return resultImageFinal;
        }
	}
}
