/*
 * Morphological opening node: the input 4D float image is split into ITK images, the ITK grayscale
 * morphological opening filter is applied to each on a worker thread, and the results are copied
 * back into a 4D image on the Out output. The Kernel and Radius properties define the structuring
 * element and call Invalidate when they change. A polling loop on the calling thread updates
 * progress every 20 ms, passes an abort to the filter, and rethrows any error the worker recorded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using Mice.Types;
using Mice.Utility.ITK;

using itk.simple;

namespace Mice.Nodes
{
    internal class NodeImageOpening : Node
    {
        private ITKEnumHelper.KernelType kernel;
        private int radiusX;
        private int radiusY;
        private int radiusZ;

        [DisplayName("Kernel")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The shape of the structuring element.")]
        public ITKEnumHelper.KernelType Kernel
        {
            get { return kernel; }
            set { kernel = value; Invalidate(); }
        }

        [DisplayName("Radius X")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The radius of the kernel in the X direction, specified in voxels.")]
        public int RadiusX
        {
            get { return radiusX; }
            // A negative value leaves the radius unchanged and skips Invalidate, so the radius
            // stays valid for the uint cast.
            set { if (value >= 0) { radiusX = value; Invalidate(); } }
        }

        [DisplayName("Radius Y")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The radius of the kernel in the Y direction, specified in voxels.")]
        public int RadiusY
        {
            get { return radiusY; }
            set { if (value >= 0) { radiusY = value; Invalidate(); } }
        }

        [DisplayName("Radius Z")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The radius of the kernel in the Z direction, specified in voxels.")]
        public int RadiusZ
        {
            get { return radiusZ; }
            set { if (value >= 0) { radiusZ = value; Invalidate(); } }
        }

        public NodeImageOpening()
        {
            Name = "Opening";
            NodeVersion = "0.1";
            ToolTip = "Removes small (i.e., smaller than the structuring element) structures in the interior or at the boundaries of the image.<br><br>The morphological opening of an image \"f\" is defined as: Opening(f) = Dilatation(Erosion(f)).";
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");

            // Defaults
            RadiusX = 1;
            RadiusY = 1;
            RadiusZ = 1;
            Kernel = ITKEnumHelper.KernelType.Ball;

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Out"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat input)
        {
            // Because no radius can be negative, a zero sum means all three are zero; 0,3,0 is
            // allowed.
            if (RadiusX + RadiusY + RadiusZ == 0)
            {
                throw new Exception("The kernel needs to be at least one voxel in one direction.");
            }

            GrayscaleMorphologicalOpeningImageFilter filter = new GrayscaleMorphologicalOpeningImageFilter();
            filter.SetKernelRadius(new VectorUInt32(new uint[] { (uint)RadiusX, (uint)RadiusY, (uint)RadiusZ }));
            filter.SetKernelType(ITKEnumHelper.ConvertKernelEnum(kernel));

            List<Image> LabelImageList = input.ToItkImageList();
            List<Image> resultImageITK = new List<Image>();

            Image4DFloat resultImage = new Image4DFloat();
            // With 10 images each one gets 10 percent, so the sixth image (step 5) at filter
            // progress 0.8 shows 0.8*10 + 5*10 = 58.
            double processPercentage = 100 / (double)LabelImageList.Count;
            int currentImageStep = 0;
            bool Aborted = false;
            string errorMessage = null;

            foreach (Image labelImageITK in LabelImageList)
            {
                // Execute runs off the calling thread so that the loop below can poll it. The
                // catch turns any exception into a stored message instead of an unhandled
                // exception on the worker.
                Thread t = new Thread(
                delegate ()
                {
                    try
                    {
                        resultImageITK.Add(filter.Execute(labelImageITK));
                    }
                    catch (Exception e)
                    {
                        errorMessage = e.Message;
                        return;
                    }
                });

                t.Start();

                // The next image is only started after this worker ends, so resultImageITK fills
                // in input order and is never appended to by two threads at once.
                while (t.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress((filter.GetProgress() * processPercentage) + (currentImageStep * processPercentage));

                    // Aborted makes sure filter.Abort is issued only once, however many polls
                    // happen before the thread exits.
                    if (Aborting && !Aborted)
                    {
                        Aborted = true;
                        filter.Abort();
                    }
                }

                // When aborted, the loop exits before the error check, so the method returns the
                // empty Image4DFloat and never calls CopyVoxels.
                if (Aborted)
                {
                    break;
                }

                if (errorMessage != null)
                {
                    throw new Exception(errorMessage);
                }

                currentImageStep++;
            }

            if (!Aborted)
                resultImage = Image4D.CopyVoxels(input, resultImageITK);
            return resultImage;
        }
    }
}
