/*
 * Deconvolves each time frame of a 4D float image with the ITK projected Landweber filter, using
 * the "Kernel" input as the known kernel. Evaluate calls ITKFilter, which configures a single
 * filter from the property values and splits the input into one ITK image per frame. It runs the
 * frames one at a time on worker threads while the calling thread reports progress and forwards
 * aborts. The results are passed with the input to CopyVoxels, and the image it returns becomes
 * the "Output" value before all outputs are marked ready.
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
    /// <summary>
    /// Landweber deconvolution that clamps negative values at each iteration, applied per frame
    /// with one shared kernel.
    /// </summary>
    class NodeImageProjectedLandweberDeconvolution : Node
    {
        #region Public properties
        [DisplayName("Boundary Condition"), Category("Node"), Browsable(true), Description("Sets the method to use around the boundaries.")]
        public ITKEnumHelper.BoundaryConditionType BC
        {
            get => bc;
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

        /// <summary>
        /// Values of zero or less are ignored without calling Invalidate, so It keeps its last
        /// accepted value; e.g. setting -3 after construction leaves 1.
        /// </summary>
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
        public NodeImageProjectedLandweberDeconvolution() : base()
        {
            Name = "Deconvolution";
            Description = "Projected Landweber Deconvolution";

            ToolTip = "Deconvolve an image using the Landweber deconvolution algorithm as defined in Bertero M and Boccacci P, \"Introduction to Inverse Problems in Imaging\", 1998. The algorithm assumes that the input image has been formed by a linear shift-invariant system with a known kernel and is best suited for images that have zero-mean Gaussian white noise.<br><br>At each iteration, negative pixels in the intermediate result are projected (set) to zero. This is useful if the solution is assumed to always be non-negative, which is the case when dealing with images formed by counting photons, for example.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            AddInput<Image4DFloat>("Kernel");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

            // These defaults go through the property setters, so each one calls Invalidate during
            // construction.
            Alpha = 0.1;
            BC = ITKEnumHelper.BoundaryConditionType.ZeroFluxNeumannPad;
            OR = ITKEnumHelper.OutputRegionModeType.Same;
            Norm = false;
            // Set through the field, which skips the Invalidate the property setter would raise.
            it = 1;
        }
        #endregion

        #region ITK
        /// <summary>
        /// If ITKFilter rethrows a frame error, neither the output value nor the ready state is
        /// set.
        /// </summary>
        public override void Evaluate()
        {
            //Set outputs
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            // One filter instance is configured once and reused for every frame, so all frames run
            // with identical settings.
            itk.simple.ProjectedLandweberDeconvolutionImageFilter Filter = new itk.simple.ProjectedLandweberDeconvolutionImageFilter();
            // This filter takes its own enum conversions, separate from those of the plain
            // Landweber node.
            Filter.SetBoundaryCondition(ITKEnumHelper.ConvertBoundaryConditionEnumProjected(BC));
            Filter.SetAlpha(Alpha);
            Filter.SetNormalize(Norm);
            Filter.SetOutputRegionMode(ITKEnumHelper.ConvertOutputRegionModeEnumProjected(OR));
            Filter.SetNumberOfIterations(It);

            List<Image> itkimageList = new List<Image>();
            // Filled by the worker threads one frame at a time, so its order matches the frame
            // order of the input.
            List<Image> resultImageITK = new List<Image>();
            bool aborting = false;
            int images = inputImage.SizeT;
            // Per-frame progress share; e.g. 10 frames give 10 each, so frame 3 at 50% reports 35.
            double stepSizePrecent = 100d / images;
            var count = 0;
            string exceptionMessage = null;

            // The kernel is converted once and shared by every frame's execution.
            var kernelImage = Inputs["Kernel"].GetValue<Image4DFloat>().ToItkImage();

            // All frames are converted before any filtering starts, one ITK image per index from 0
            // to SizeT - 1.
            for (int i = 0; i < inputImage.SizeT; i++)
                itkimageList.Add(inputImage.ToItkImage(i));

            foreach (itk.simple.Image img in itkimageList)
            {
                // The worker thread keeps this thread polling; frames are still handled one after
                // another, keeping results in order.
                Thread runThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img, kernelImage));
                    }
                    catch (Exception ex)
                    {
                        exceptionMessage = ex.Message;
                    }
                }
                );
                runThread.Start();
                // Polls every 20 ms until the worker exits; progress is the filter's own fraction
                // scaled into this frame's share, offset by the shares of the frames already
                // finished.
                while (runThread.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * stepSizePrecent + count * stepSizePrecent);
                    // Abort reaches the filter only once per run.
                    if (Aborting & !aborting)
                    {
                        aborting = true;
                        Filter.Abort();
                    }
                }

                // After an abort the loop stops before exceptionMessage is checked, so an error
                // raised by the aborted frame is never rethrown.
                if (aborting)
                {
                    break;
                }

                // A worker failure is rethrown here with only its message, ending the loop.
                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);
                // count advances only after a frame succeeds, so it always equals the number of
                // finished frames used as the progress offset.
                count++;
            }

            Image4DFloat result = new Image4DFloat();
            // An aborted run yields an empty image.
            if (!Aborting)
            {
                result = Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            return result;
        }
        #endregion
    }
}
