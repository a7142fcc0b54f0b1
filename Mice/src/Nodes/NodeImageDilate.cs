/*
 * Grayscale dilation node: the input 4D float image is split into ITK images, each is run through
 * the ITK grayscale dilate filter on a worker thread, and the filtered images are copied back into
 * a 4D image for the Out output. The Kernel and Radius properties set the structuring element and
 * call Invalidate when changed. While a worker runs, the calling thread polls every 20 ms to
 * report progress and pass an abort request to the filter. Worker failures come back as a message
 * that is rethrown.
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
    internal class NodeImageDilate : Node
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
            set
            {
                // A negative radius is silently ignored, keeping the old value and skipping
                // Invalidate, so the radii never drop below zero and the later uint casts stay
                // valid.
                if (value >= 0) { radiusX = value; Invalidate(); }
            }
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

        public NodeImageDilate()
        {
            Name = "Dilate";
            NodeVersion = "0.1";
            ToolTip = "Dilate an image using grayscale morphology. Dilate takes the maximum of all the pixels identified by the structuring element (kernel) defined in the options.";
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
            // All radii are non-negative, so a zero sum means every radius is zero; radii 0,0,2
            // pass, but 0,0,0 throws.
            if (RadiusX + RadiusY + RadiusZ == 0)
            {
                throw new Exception("The kernel needs to be at least one voxel in one direction.");
            }

            GrayscaleDilateImageFilter filter = new GrayscaleDilateImageFilter();
            filter.SetKernelRadius(new VectorUInt32(new uint[] { (uint)RadiusX, (uint)RadiusY, (uint)RadiusZ }));
            filter.SetKernelType(ITKEnumHelper.ConvertKernelEnum(kernel));

            List<Image> LabelImageList = input.ToItkImageList();
            List<Image> resultImageITK = new List<Image>();

            Image4DFloat resultImage = new Image4DFloat();
            // Each ITK image gets an equal share of 100; with 4 images the share is 25, so the
            // third image (step 2) at filter progress 0.5 reports 0.5*25 + 2*25 = 62.5.
            double processPercentage = 100 / (double)LabelImageList.Count;
            int currentImageStep = 0;
            bool Aborted = false;
            string errorMessage = null;

            foreach (Image labelImageITK in LabelImageList)
            {
                // Execute runs on its own thread so that this thread can keep polling. The catch
                // stops an exception from escaping the worker and stores its message instead.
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

                // The next image only starts once this worker has ended, so results are appended
                // in input order and the list is never written by two threads at once.
                while (t.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress((filter.GetProgress() * processPercentage) + (currentImageStep * processPercentage));

                    // The Aborted flag ensures filter.Abort is called only once while the worker
                    // winds down.
                    if (Aborting && !Aborted)
                    {
                        Aborted = true;
                        filter.Abort();
                    }
                }

                // Abort is checked before the error, so a cancelled run returns the empty
                // Image4DFloat created above instead of throwing.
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
