/*
 * Applies a binary opening-by-reconstruction filter from SimpleITK to a 4D boolean mask, frame by
 * frame. Evaluate sends the "Mask" input through ITKFilter and publishes the result on "Out".
 * ITKFilter sets one filter's kernel shape, radii, background and foreground values, then converts
 * every frame to an ITK image before any filtering. Each frame then runs on its own worker thread
 * while the calling thread sleeps, reports progress and passes on an abort. The next frame starts
 * only after the previous worker ends, so results are gathered in frame order and merged into a
 * mask with the input's geometry.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using Mice.Types;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
    internal class NodeMaskOpeningByReconstruction : Node
    {
        /// <summary>
        /// Each setter below stores the value and calls Invalidate; the radius setters drop
        /// negative values and keep the old one.
        /// </summary>
        private ITKEnumHelper.KernelType kernel;
        private int radiusX, radiusY, radiusZ;

        [DisplayName("Kernel"),
        Category("Node"),
        Browsable(true),
        Description("The shape of the structuring element.")]
        public ITKEnumHelper.KernelType Kernel
        {
            get => kernel;
            set
            {
                kernel = value;
                Invalidate();
            }
        }

        [DisplayName("Radius X"),
        Category("Node"),
        Browsable(true),
        Description("The radius of the kernel in the X direction, specified in voxels.")]
        public int RadiusX
        {
            get => radiusX;
            set
            {
                // Zero is allowed on any single axis; ITKFilter throws only when all three radii
                // are zero.
                if (value >= 0)
                {
                    radiusX = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Radius Y"),
        Category("Node"),
        Browsable(true),
        Description("The radius of the kernel in the Y direction, specified in voxels.")]
        public int RadiusY
        {
            get => radiusY;
            set
            {
                if (value >= 0)
                {
                    radiusY = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Radius Z"),
        Category("Node"),
        Browsable(true),
        Description("The radius of the kernel in the Z direction, specified in voxels.")]
        public int RadiusZ
        {
            get => radiusZ;
            set
            {
                if (value >= 0)
                {
                    radiusZ = value;
                    Invalidate();
                }
            }
        }

        public NodeMaskOpeningByReconstruction()
        {
            Name = "Reconstruction";
            Description = "Opening by Reconstruction";
            NodeVersion = "0.1";
            ToolTip = "This filter preserves regions, in the foreground, that can " +
                "completely contain the structuring element. At the same time, this filter " +
                "eliminates all other regions of foreground pixels. Contrary to the " +
                "morphological opening, the opening by reconstruction preserves the shape " +
                "of the components that are not removed by erosion. The opening by " +
                "reconstruction of an image \"f\" is defined as:" + "<br><br>" + 
                "OpeningByReconstruction(f) = DilationByRecontruction(f, Erosion(f)).";

            AddOutput<Image4DBool>("Out");
            AddInput<Image4DBool>("Mask");

            // Radius 1 per axis gives a ball kernel spanning 2·1+1 = 3 voxels on each axis.
            RadiusX = 1;
            RadiusY = 1;
            RadiusZ = 1;
            Kernel = ITKEnumHelper.KernelType.Ball;

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Out"].SetValue(ITKFilter(Inputs["Mask"].GetValue<Image4DBool>()));
            SetAllOutputsReady();
        }

        private Image4DBool ITKFilter(Image4DBool input)
        {
            // Only the sum is tested: radii (1, 0, 0) pass, while (0, 0, 0) throws before the
            // filter is created.
            if (RadiusX + RadiusY + RadiusZ == 0)
            {
                throw new Exception("The kernel needs to be at least one voxel in one direction.");
            }

            itk.simple.BinaryOpeningByReconstructionImageFilter Filter = new itk.simple.BinaryOpeningByReconstructionImageFilter();
            // The setters never store a negative radius, so the casts to uint keep their values.
            Filter.SetKernelRadius(new itk.simple.VectorUInt32(new uint[] { (uint) RadiusX, (uint) RadiusY, (uint) RadiusZ }));
            Filter.SetKernelType(ITKEnumHelper.ConvertKernelEnum(kernel));
            // Voxels equal to 1 count as foreground for the filter, and 0 is used as the
            // background value.
            Filter.SetBackgroundValue(0);
            Filter.SetForegroundValue(1);

            // The result starts as an empty image, so an abort returns it without any voxel data.
            Image4DBool resImage = new Image4DBool();
            List<itk.simple.Image> imageList = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            bool abortIssued = false;

            int TotalSteps = input.SizeT;
            // Each frame owns an equal slice of the 0–100 progress range; 5 frames give 20 points
            // each.
            double increment = 100.0 / TotalSteps;
            int counter = 0;
            string exceptionMessage = null;
            for (int tid = 0; tid < input.SizeT; tid++)
            {
                imageList.Add(input.ToItkImage(tid));
            }
            foreach (var image in imageList)
            {
                // The lambda captures the shared Filter and result list; only one worker runs at a
                // time, because the loop below waits for it to finish.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(image));
                    }
                    catch (Exception ex)
                    {
                        // A failure inside Execute is stored as text so the calling thread can
                        // rethrow it after the worker ends.
                        exceptionMessage = ex.Message;
                    }
                });
                t.Start();

                // Checks every 20 ms. Progress is filter fraction × increment plus completed
                // frames × increment: with 5 frames, counter 3 and fraction 0.4, that is 0.4·20 +
                // 3·20 = 68. abortIssued keeps Abort from being sent twice.
                while (t.IsAlive == true)
                {
                    Thread.Sleep(20);
                    this.SetRunProgress(Filter.GetProgress() * increment + (counter * increment));
                    if (Aborting && !abortIssued)
                    {
                        abortIssued = true;
                        Filter.Abort();
                    }
                }

                // Once the filter has been told to abort, no further frames are started.
                if (abortIssued)
                {
                    break;
                }

                if (exceptionMessage != null)
                {
                    // Rethrows the worker's failure with its message only, which stops the node.
                    throw new Exception(exceptionMessage);
                }
                // Counts finished frames; it feeds the progress offset for the next frame.
                counter++;
            }

            // Partial results are copied only when no abort is pending; CopyVoxels takes its
            // geometry from the input and its voxels from the per-frame results in order.
            if (!Aborting)
            {
                resImage = Image4DBool.CopyVoxels(input, resultImageITK);
            }

            return resImage;
        }
    }
}
