/*
 * Opening-by-reconstruction node: one ITK image is built per index up to SizeT of the input 4D
 * float image, each is run through the ITK opening-by-reconstruction filter on a worker thread,
 * and the results are copied back into a 4D image on Out. The Kernel and Radius properties define
 * the structuring element and call Invalidate when changed. The filter is also given one thread
 * per processor. The calling thread polls every 20 ms for progress and abort, and rethrows any
 * error message left by the worker.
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
    internal class NodeImageOpeningByReconstruction : Node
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
            // Negative radii are ignored with no error and no Invalidate, so each radius stays at
            // zero or above and the uint casts cannot wrap.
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

        public NodeImageOpeningByReconstruction()
        {
            Name = "Reconstruction";
            Description = "Opening by Reconstruction";
            ToolTip = "This filter preserves regions, in the foreground, that can completely contain the structuring element. At the same " +
                "time, this filter eliminates all other regions of foreground pixels. Contrary to the morphological opening," +
                " the opening by reconstruction preserves the shape of the components that are not removed by erosion. The opening" +
                " by reconstruction of an image \"f\" is defined as:<br><br>OpeningByReconstruction(f) = DilationByRecontruction(f, Erosion(f)).<br><br>" +
                "Opening by reconstruction not only removes structures destroyed by the erosion, but also levels down the contrast " +
                "of the brightest regions. If PreserveIntensities is on, a subsequent reconstruction by dilation using a marker " +
                "image that is the original image for all unaffected pixels.<br><br>" +
                "Opening by reconstruction is described in Chapter 6.3.9 of Pierre Soille's book \"Morphological Image Analysis: Principles" +
                " and Applications\", Second Edition, Springer, 2003.";
            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");

            // Defaults
            RadiusX = 1;
            RadiusY = 1;
            RadiusZ = 1;
            // The defaults go through the property setters, so each one also calls Invalidate
            // while the node is constructed.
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
            // With negatives rejected by the setters, only 0,0,0 yields a zero sum; radii of 2,2,0
            // pass.
            if (RadiusX + RadiusY + RadiusZ == 0)
            {
                throw new Exception("The kernel needs to be at least one voxel in one direction.");
            }

            OpeningByReconstructionImageFilter filter = new OpeningByReconstructionImageFilter();
            filter.SetKernelRadius(new VectorUInt32(new uint[] { (uint)RadiusX, (uint)RadiusY, (uint)RadiusZ }));
            filter.SetKernelType(ITKEnumHelper.ConvertKernelEnum(kernel));
            // The thread count is the processor count of the machine, and the setting applies to
            // each Execute call on this reused filter.
            filter.SetNumberOfThreads((uint)System.Environment.ProcessorCount);

            string errorMessage = null;

            List<Image> imagesITK = new List<Image>();

            // The list is built one ToItkImage(t) call at a time for t from 0 to SizeT - 1, so it
            // holds SizeT images in index order; SizeT of 3 gives images 0, 1 and 2.
            for (int t = 0; t < input.SizeT; t++)
            {
                imagesITK.Add(input.ToItkImage(t));
            }

            List<Image> resultImageITK = new List<Image>();

            Image4DFloat resultImage = new Image4DFloat();

            // Each image gets an equal share of 100: with SizeT 3 the share is 100/3, so the
            // second image (step 1) at filter progress 0.5 reports about 16.7 + 33.3 = 50.
            double processPercentage = 100 / (double)imagesITK.Count;
            int currentImageStep = 0;
            bool Aborted = false;

            foreach (Image labelImageITK in imagesITK)
            {
                // The worker thread runs Execute while this thread polls. The catch keeps the
                // exception on the worker from going unhandled by saving only its message.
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

                // No new worker starts until this one has ended, which keeps resultImageITK in the
                // same index order as imagesITK and free of concurrent writes.
                while (t.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress((filter.GetProgress() * processPercentage) + (currentImageStep * processPercentage));

                    // Setting Aborted ensures filter.Abort is called once, not on every poll while
                    // the thread finishes.
                    if (Aborting && !Aborted)
                    {
                        Aborted = true;
                        filter.Abort();
                    }
                }

                // Abort is tested before the stored error, so a cancelled run breaks out quietly
                // and returns the empty Image4DFloat.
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

            // CopyVoxels receives the input and the filtered ITK images only when every image has
            // finished without an abort.
            if (!Aborted)
                resultImage = Image4D.CopyVoxels(input, resultImageITK);
            return resultImage;
        }
    }
}
