/*
 * Convolves every time point of a 4D float image with a kernel made of a single volume, using the
 * SimpleITK ConvolutionImageFilter. Evaluate passes both inputs to ITKFilter. ITKFilter splits the
 * input into one ITK image per volume and runs the filter on each one in a background thread.
 * Meanwhile the calling thread polls every 20 ms to report progress and pass on an abort request.
 * The results are then put back together with Image4D.CopyVoxels. The Normalize, BC and OR
 * properties configure the filter, and their setters call Invalidate.
 */
using Mice.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeImageConvolution : Node
    {
        bool normalize = false;
        /// <summary>
        /// These are the helper's own enum values; ConvertConvolution... turns them into SimpleITK
        /// enums when the filter is set up.
        /// </summary>
        Utility.ITK.ITKEnumHelper.BoundaryConditionType bc;
        Utility.ITK.ITKEnumHelper.OutputRegionModeType or;

        [DisplayName("Normalize")]
        [Category("Convolution")]
        [Browsable(true)]
        [Description("Normalize the output image by the sum of the kernel components.")]
        public bool Normalize
        {
            get
            {
                return normalize;
            }
            set
            {
                normalize = value;
                Invalidate();
            }
        }

        [DisplayName("Boundary Condition")]
        [Category("Convolution")]
        [Browsable(true)]
        [Description("Set the boundary condition.")]
        public Utility.ITK.ITKEnumHelper.BoundaryConditionType BC
        {
            get
            {
                return bc;
            }
            set
            {
                bc = value;
                Invalidate();
            }
        }

        [DisplayName("Output Region Mode")]
        [Category("Convolution")]
        [Browsable(true)]
        [Description("Sets the output region mode. If set to SAME, the output region will be the same as the input region, and regions of the image near the boundaries will contain contributions from outside the input image as determined by the boundary condition. If set to VALID, the output region consists of pixels computed only from pixels in the input image (no extrapolated contributions from the boundary condition are needed). The output is therefore smaller than the input region.")]
        public Utility.ITK.ITKEnumHelper.OutputRegionModeType OR
        {
            get
            {
                return or;
            }
            set
            {
                or = value;
                Invalidate();
            }
        }

        public NodeImageConvolution()
        {
            Name = "Convolution";
            NodeVersion = "0.1";
            ToolTip = "Convolve a given image with an arbitrary image kernel.";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            AddInput<Image4DFloat>("Kernel");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>(), Inputs["Kernel"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        Image4DFloat ITKFilter(Image4DFloat input, Image4DFloat kernelInput)
        {
            string exception = "";
            // The kernel must be a single volume, because the same ITK kernel is reused for every
            // input volume.
            if (kernelInput.SizeT > 1)
            {
                throw new Exception("4D Kernels not supported yet.");
            }
            itk.simple.Image kernel = kernelInput.ToItkImage();
            List<itk.simple.Image> image = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            Image4DFloat output = new Image4DFloat();
            // One filter object serves all volumes; the volumes run strictly one at a time, since
            // the loop waits for each thread to end before it starts the next.
            var Filter = new itk.simple.ConvolutionImageFilter();
            Filter.SetNormalize(normalize);
            Filter.SetBoundaryCondition(Utility.ITK.ITKEnumHelper.ConvertConvolutionBoundaryConditionEnum(BC));
            Filter.SetOutputRegionMode(Utility.ITK.ITKEnumHelper.ConvertConvolutionOutputRegionModeEnum(OR));
            bool isAborting = false;
            int finished = 0;

            for (int vol = 0; vol < input.SizeT; vol++)
            {
                image.Add(input.ToItkImage(vol));
            }

            // Each volume's share of the 0-100 progress range; for example, with 4 volumes each
            // share is 25, so halfway through the third volume the reported progress is 0.5*25 +
            // 2*25 = 62.5.
            double proc = 100.0 / (float)image.Count;

            foreach (itk.simple.Image img in image)
            {
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img, kernel));
                    }
                    catch (Exception ex)
                    {
                        // The message is captured because an exception thrown on the worker thread
                        // would not reach this method; it is thrown again here once the thread has
                        // ended.
                        exception = ex.Message;
                    }
                });
                thread.Start();

                while (thread.IsAlive)
                {
                    Thread.Sleep(20);

                    SetRunProgress(Filter.GetProgress() * proc + (finished * proc));


                    // isAborting makes sure Abort is sent only once, even though the polling loop
                    // keeps running until the thread ends.
                    if (Aborting && !isAborting)
                    {
                        isAborting = true;
                        Filter.Abort();
                    }
                }

                // Once aborted, the remaining volumes are skipped.
                if (isAborting)
                {
                    break;
                }

                if (exception.Length > 0)
                {
                    throw new Exception(exception);
                }
                finished++;
            }

            // When aborted, the method returns the empty Image4DFloat created earlier.
            if (!Aborting)
            {
                output = Image4D.CopyVoxels(input, resultImageITK);
            }

            return output;
        }
    }
}
