/*
 * Applies a binary morphological opening to every time frame of a 4D boolean mask with SimpleITK.
 * The kernel shape and per-axis radii come from editable properties, and each setter calls
 * Invalidate. Evaluate passes the Mask input to ITKFilter. ITKFilter converts each frame to an ITK
 * image and runs one configured filter on the frames one at a time, each on a worker thread that
 * it polls to report progress and forward abort requests. The filtered frames are copied back into
 * a mask shaped like the input, which becomes the Out output.
 */
using itk.simple;
using Mice.Types;
using Mice.Utility.ITK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static Mice.Utility.ITK.ITKEnumHelper;

namespace Mice.Nodes
{
    class NodeMaskOpening : Node 
    {
        /// <summary>
        /// Filter settings read by ITKFilter; the property setters keep the radii non-negative.
        /// </summary>
        private ITKEnumHelper.KernelType kernel;
        private int radiusX;
		private int radiusY;
		private int radiusZ;

        public NodeMaskOpening() :  base()
        {
            Name = "Opening";
            NodeVersion = "0.1";
            ToolTip = "This filter removes small (i.e., smaller than the structuring element) structures in the interior or at the boundaries of the image.<br><br>The morphological opening of an image \"f\" is defined as: Opening(f) = Dilatation(Erosion(f)).";
            AddOutput<Image4DBool>("Out");
            AddInput<Image4DBool>("Mask");
            // The defaults give a ball of radius 1 voxel on each axis.
            RadiusX = 1;
            RadiusY = 1;
            RadiusZ = 1;
            Kernel = KernelType.Ball;
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        [DisplayName("Kernel"), Category("Node"), Browsable(true), Description("The shape of the structuring element.")]
        public KernelType Kernel
        {
            set
            {
                kernel = value;
                Invalidate();
            }
            get
            {
                return kernel;
            }
        }

        [DisplayName("Radius X"), Category("Node"), Browsable(true), Description("The radius of the kernel in the X direction, specified in voxels.")]
        public int RadiusX
        {
            set
            {
                // A negative radius is ignored, and the previous radius stays in place.
                if (value >= 0)
                {
                    radiusX = value;
                    Invalidate();
                }
            }
            get
            {
                return radiusX;
            }
        }

        [DisplayName("Radius Y"), Category("Node"), Browsable(true), Description("The radius of the kernel in the Y direction, specified in voxels.")]
        public int RadiusY
        {
            set
            {
                if (value >= 0)
                {
                    radiusY = value;
                    Invalidate();
                }
            }
            get
            {
                return radiusY;
            }
        }

        [DisplayName("Radius Z"), Category("Node"), Browsable(true), Description("The radius of the kernel in the Z direction, specified in voxels.")]
        public int RadiusZ
        {
            set
            {
                if (value >= 0)
                {
                    radiusZ = value;
                    Invalidate();
                }
            }
            get
            {
                return radiusZ;
            }
        }

        public override void Evaluate()
        {
            Outputs["Out"].SetValue(ITKFilter(Inputs["Mask"].GetValue<Image4DBool>()));
            SetAllOutputsReady();
        }

        private Image4DBool ITKFilter(Image4DBool input)
		{
            // Because the setters reject negatives, the sum is zero only when all three radii are
            // zero, which is rejected here.
            if (RadiusX + RadiusY + RadiusZ == 0)
            {
                throw new Exception("The kernel needs to be at least one voxel in one direction.");
            }
            BinaryMorphologicalOpeningImageFilter filter = new BinaryMorphologicalOpeningImageFilter();
            // The radii are cast to uint in X, Y, Z order, and this one filter object is reused
            // for every frame.
            filter.SetKernelRadius(new VectorUInt32(new uint[] { (uint)RadiusX, (uint)RadiusY, (uint)RadiusZ }));
            filter.SetKernelType(ConvertKernelEnum(kernel));
            filter.SetBackgroundValue(0);
            filter.SetForegroundValue(1);

            Image4DBool ret = new Image4DBool();
            List<Image> imageList = new List<Image>();
            List<Image> resultImageITK = new List<Image>();
          
            bool aborted = false;
            int sizeT = input.SizeT;
            // Each frame is worth an equal share of the 100 percent progress.
            double TProgress = 100.0 / sizeT;
            int TCount = 0;
            string exceptionMessage = null;

            for (int i = 0; i < input.SizeT; i++)
            {
                imageList.Add(input.ToItkImage(i));
            }
            foreach (Image vol in imageList.ToArray())
            {
                // One thread per frame, each waited for by the polling loop before the next
                // starts, so results are added to resultImageITK in frame order. Exceptions are
                // caught inside the thread, and only their message is kept.
                System.Threading.Thread workerThread = new System.Threading.Thread(
                    delegate ()
                    {
                        try
                        {
                            // Try to perform the ITK processing.
                            resultImageITK.Add(filter.Execute(vol));
                        }catch(Exception exception)
                        {
                            // Store the possible exception message.
                            exceptionMessage = exception.Message;
                        }
                    });

                workerThread.Start();

                while (workerThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    // Progress is completed frames plus the current filter's fraction: with 4
                    // frames TProgress is 25, so in the third frame (TCount 2) at filter progress
                    // 0.5 this reports 0.5*25 + 2*25 = 62.5.
                    SetRunProgress((filter.GetProgress() * TProgress) + (TCount * TProgress));
                    if (Aborting)
                    {
                        // The aborted flag sends Abort to the filter only once, while the loop
                        // keeps waiting for the thread to exit.
                        if (!aborted)
                        {
                            aborted = true;
                            filter.Abort();
                        }
                    }
                }

                // After an abort the remaining frames are skipped, and since Aborting still holds
                // below, the empty Image4DBool created earlier is returned.
                if (aborted)
                {
                    break;
                }

                // If an exception happened during the ITK processing, throw the exception.
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                TCount++;
            }
            if (!Aborting)
            {
                ret = Image4D.CopyVoxels(input, resultImageITK);
            }
            return ret;
		}

    }
}
