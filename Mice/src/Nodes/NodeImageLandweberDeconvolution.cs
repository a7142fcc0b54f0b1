/*
 * Deconvolves every time frame of a 4D float image with a kernel image using SimpleITK's Landweber
 * filter, configured from the node's properties. Evaluate passes the "Image" input to ITKFilter.
 * ITKFilter converts each frame to an ITK image and runs the filter on one worker thread per
 * frame, while the calling thread polls every 20 ms to report progress and pass on an abort
 * request. The results are then copied back into a new image laid out like the input. The kernel
 * is converted once and shared by all frames; an abort yields an empty image instead of partial
 * output.
 */
using itk.simple;
using Kitware.VTK;
using Mice.Types;
using Mice.Utility.ITK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Mice.Nodes
{
    class NodeImageLandweberDeconvolution : Node
    {
        #region Public properties
        [DisplayName("Boundary Condition"), Category("Node"), Browsable(true), Description("Sets the method to use when calculating voxels close to the bounds of the image.")]
        public ITKEnumHelper.BoundaryConditionType BC
        {
            get => bc;
            // The properties are read only when ITKFilter builds the filter, so a changed value
            // takes effect on the next evaluation.
            set { bc = value; Invalidate(); }
        }

        [DisplayName("Output Region Mode"), Category("Node"), Browsable(true), Description("Sets the output region mode.")]
        public ITKEnumHelper.OutputRegionModeType OR
        {
            get => or;
            set { or = value; Invalidate(); }
        }

        [DisplayName("Alpha"), Category("Node"), Browsable(true), Description("Relaxation factor.")]
        public double Alpha { get => alpha; set { alpha = value; Invalidate(); } }

        [DisplayName("Normalize"), Category("Node"), Browsable(true), Description("Normalize the output image by the sum of the kernel components.")]
        public bool Norm { get => norm; set { norm = value; Invalidate(); } }

        [DisplayName("Iterations"), Category("Node"), Browsable(true), Description("Set the number of iterations.")]
        public int It { get => it; set { if (value > 0) { it = value; Invalidate(); } } }
        #endregion

        #region Private fields
        ITKEnumHelper.BoundaryConditionType bc;
        ITKEnumHelper.OutputRegionModeType or;
        double alpha;
        bool norm;
        int it;
        #endregion

        #region Constructor and initialization
        public NodeImageLandweberDeconvolution() : base()
        {
            Name = "Deconvolution";
            Description = "Landweber Deconvolution";

            ToolTip = "Deconvolve an image using the Landweber deconvolution algorithm as defined in Bertero M and Boccacci P, \"Introduction to Inverse Problems in Imaging\", 1998. The algorithm assumes that the input image has been formed by a linear shift-invariant system with a known kernel and is best suited for images that have zero-mean Gaussian white noise.<br><br>This is the base implementation of the Landweber algorithm. It may produce results with negative values. For a version of this algorithm that enforces a positivity constraint on each intermediate solution, use Projected Landweber Deconvolution.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            AddInput<Image4DFloat>("Kernel");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

            Alpha = 0.1;
            BC = ITKEnumHelper.BoundaryConditionType.ZeroFluxNeumannPad;
            OR = ITKEnumHelper.OutputRegionModeType.Same;
            Norm = false;
            // Assigned through the field rather than It, so this default does not trigger the
            // setter's Invalidate call.
            it = 1;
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
            // A single filter instance is reused for every frame, so GetProgress and Abort below
            // always refer to the frame currently running.
            itk.simple.LandweberDeconvolutionImageFilter Filter = new itk.simple.LandweberDeconvolutionImageFilter();
            Filter.SetBoundaryCondition(ITKEnumHelper.ConvertBoundaryConditionEnum(BC));
            Filter.SetAlpha(Alpha);
            Filter.SetNormalize(Norm);
            Filter.SetOutputRegionMode(ITKEnumHelper.ConvertOutputRegionModeEnum(OR));
            Filter.SetNumberOfIterations(It);

            List<Image> itkimageList = new List<Image>();
            List<Image> resultImageITK = new List<Image>();
            bool aborting = false;
            int images = inputImage.SizeT;
            // Each frame owns an equal share of the 0–100 progress range. With 4 frames the share
            // is 25, so on frame index 2 at filter progress 0.5 the report is 0.5*25 + 2*25 =
            // 62.5. With zero frames the division gives infinity, but the loop never runs.
            double stepSizePrecent = 100d / images;
            var count = 0;
            string exceptionMessage = null;

            // The kernel is converted without a frame index and passed unchanged to every Execute
            // call.
            var kernelImage = Inputs["Kernel"].GetValue<Image4DFloat>().ToItkImage();

            for (int i = 0; i < inputImage.SizeT; i++)
                itkimageList.Add(inputImage.ToItkImage(i));

            foreach (itk.simple.Image img in itkimageList)
            {
                // The filter runs off the calling thread so the loop below can keep polling. The
                // loop waits until the worker ends, so only one frame is processed at a time and
                // results are added in frame order.
                Thread runThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img, kernelImage));
                    }
                    catch (Exception ex)
                    {
                        // Only the message is kept. It is rethrown on the calling thread as a
                        // plain Exception once the worker has finished.
                        exceptionMessage = ex.Message;
                    }
                }
                );
                runThread.Start();
                while (runThread.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * stepSizePrecent + count * stepSizePrecent);
                    // The local flag makes sure Filter.Abort is called once, even though the
                    // node's Aborting stays true on later polls.
                    if (Aborting & !aborting)
                    {
                        aborting = true;
                        Filter.Abort();
                    }
                }

                if (aborting)
                {
                    // Remaining frames are skipped, and the check below discards the frames
                    // already processed.
                    break;
                }

                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);
                count++;
            }

            Image4DFloat result = new Image4DFloat();
            // This tests the node's Aborting rather than the local flag, so an abort requested
            // after the last frame finished still returns the empty image.
            if (!Aborting)
            {
                result = Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            return result;
        }
        #endregion
    }
}
