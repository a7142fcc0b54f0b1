/*
 * Applies a binary closing-by-reconstruction filter from SimpleITK to a 4D boolean mask, one time
 * frame at a time. Evaluate reads the "Mask" input, passes it to ITKFilter and publishes the
 * result on "Out". ITKFilter configures a single filter object from the kernel shape and the
 * per-axis radii and converts every frame to an ITK image up front. It then runs each frame on its
 * own worker thread while the calling thread polls progress and forwards an abort request. Frames
 * run strictly one after another, so results collect in frame order before being copied back into
 * a mask shaped like the input.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using Mice.Types;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
    internal class NodeMaskClosingByReconstruction : Node
    {
        /// <summary>
        /// Each setter below stores the new value and calls Invalidate; the radius setters also
        /// drop negative values.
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
                // A negative radius is ignored without error, so the previous radius stays; zero
                // is allowed on any single axis.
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

        public NodeMaskClosingByReconstruction()
        {
            Name = "Reconstruction";
            Description = "Closing by Reconstruction";
            ToolTip = "This filter is similar to the morphological closing, but " +
                "contrary to the morphological closing, the closing by reconstruction " +
                "preserves the shape of the components. The closing by reconstruction of " +
                "an image \"f\" is defined as:" + "<br><br>" + 
                "ClosingByReconstruction(f) = ErosionByReconstruction(f, Dilation(f)).";
            NodeVersion = "0.1";

            AddOutput<Image4DBool>("Out");
            AddInput<Image4DBool>("Mask");

            // Radius 1 on every axis gives a ball kernel spanning 2·1+1 = 3 voxels per axis.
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

        private Image4DBool ITKFilter(Image4DBool inputImage)
        {
            // Only the sum is checked: radii (0, 0, 2) pass, while (0, 0, 0) throws before any
            // filter is built.
            if (RadiusX + RadiusY + RadiusZ == 0)
            {
                throw new Exception("The kernel needs to be at least one voxel in one direction.");
            }

            itk.simple.BinaryClosingByReconstructionImageFilter Filter = new itk.simple.BinaryClosingByReconstructionImageFilter();
            // The setters keep every radius non-negative, so the casts to uint cannot wrap.
            Filter.SetKernelRadius(new itk.simple.VectorUInt32(new uint[] { (uint) RadiusX, (uint) RadiusY, (uint) RadiusZ }));
            Filter.SetKernelType(ITKEnumHelper.ConvertKernelEnum(kernel));
            Filter.SetForegroundValue(1);

            List<itk.simple.Image> imageList = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            bool abortIssued = false;

            // Each frame gets an equal share of the 100 progress points; with SizeT = 4 each frame
            // covers 25.
            int TotalSteps = inputImage.SizeT;
            double increment = 100.0 / TotalSteps;
            int counter = 0;
            string exceptionMessage = null;
            for (int tid = 0; tid < inputImage.SizeT; tid++)
            {
                imageList.Add(inputImage.ToItkImage(tid));
            }
            foreach (var image in imageList)
            {
                // The worker thread only runs Execute; an exception there is kept as a message
                // because it would not otherwise reach this thread.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(image));
                    }
                    catch (Exception ex)
                    {
                        exceptionMessage = ex.Message;
                    }
                });
                t.Start();

                // Polls every 20 ms. Progress is this frame's fraction scaled into its share plus
                // all finished frames: with 4 frames, counter 2 and filter progress 0.5, that is
                // 0.5·25 + 2·25 = 62.5. Abort is sent to the filter only once.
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

                // After an abort the remaining frames are not started.
                if (abortIssued)
                {
                    break;
                }

                // The worker's error is rethrown on the calling thread as a plain Exception
                // carrying only the message.
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                // counter advances only after a frame finishes, so it counts completed frames for
                // the progress formula.
                counter++;
            }

            Image4DBool resImage = new Image4DBool();
            // While aborting, an empty Image4DBool is returned and partial results are dropped;
            // otherwise CopyVoxels pairs the input's geometry with the per-frame results in order.
            if (!Aborting)
            {
                resImage = Image4DBool.CopyVoxels(inputImage, resultImageITK);
            }

            return resImage;
        }
    }
}
