/*
 * Filters a 4D float image with an ITK box mean filter, one time frame at a time. Evaluate reads
 * the "Image" input and passes it to ITKFilter. ITKFilter converts each frame to an ITK image and
 * runs the filter on a worker thread, while the calling thread polls progress and the abort flag.
 * It then copies the filtered frames back into a new 4D image. Changing any of the three radius
 * properties updates the kernel radius and invalidates the node.
 */
using itk.simple;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Threading;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeBoxMeanFilter : Node
    {
        private int radiusX = 0;
        [DisplayName("Radius X")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Radius in the X-direction of the kernel in voxels.")]
        public int RadiusX
        {
            get
            {
                return radiusX;
            }
            set
            {
                // Negative radii are ignored without invalidating, so the radius stays nonnegative
                // and the later cast to uint keeps its value.
                if (value >= 0)
                {
                    radiusX = value;
                    Invalidate();
                }
            }
        }

        private int radiusY = 0;
        [DisplayName("Radius Y")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Radius in the Y-direction of the kernel in voxels.")]
        public int RadiusY
        {
            get
            {
                return radiusY;
            }
            set
            {
                if (value >= 0)
                {
                    radiusY = value;
                    Invalidate();
                }
            }
        }

        private int radiusZ = 0;
        [DisplayName("Radius Z")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Radius in the Z-direction of the kernel in voxels.")]
        public int RadiusZ
        {
            get
            {
                return radiusZ;
            }
            set
            {
                if (value >= 0)
                {
                    radiusZ = value;
                    Invalidate();
                }
            }
        }

        public NodeBoxMeanFilter()
        {
            Name = "Box Mean";
            ToolTip = "Applies a box mean filter to an image." +
                "<br><br>Computes an image where a given pixel is the mean value of the the " +
                "pixels in a neighborhood about the corresponding input pixel.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            // These assignments go through the properties, so each one also calls Invalidate; with
            // radius 1 on every axis the kernel spans 3x3x3 voxels.
            RadiusX = 1;
            RadiusY = 1;
            RadiusZ = 1;
            this.References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }


        private Image4DFloat ITKFilter(Image4DFloat input)
        {          
            List<Image> inputImagesITK = new List<Image>();
            List<Image> resultImageITK = new List<Image>();

            for (int i = 0; i < input.SizeT; i++)
            {
                inputImagesITK.Add(input.ToItkImage(i));
            }


            Image4DFloat output = new Image4DFloat();

            // Each frame gets an equal share of the 0 to 100 progress range; with 4 frames step is
            // 25, and frame 2 at filter progress 0.5 reports 0.5*25 + 2*25 = 62.5. With no frames
            // the loop never runs, so the quotient is never used.
            double step = 100.0 / inputImagesITK.Count;
            int imageIndex = 0;

            BoxMeanImageFilter Filter = new BoxMeanImageFilter();
            Filter.SetRadius(new VectorUInt32(new uint[] { (uint)RadiusX, (uint)RadiusY, (uint)RadiusZ }));

            bool aborted = false;

            string exception = "";

            foreach (Image inputImageITK in inputImagesITK)
            {

                // Each frame runs on its own thread, but the polling loop below waits for it to
                // finish before the next one starts, so results are appended to resultImageITK in
                // frame order.
                Thread FilterThread = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(inputImageITK));
                    }
                    catch (Exception ex)
                    {
                        // Only the message crosses back to the calling thread; it is rethrown
                        // below as a plain Exception, without the original type or stack trace.
                        exception = ex.Message;

                    }
                });

                FilterThread.Start();

                while (FilterThread.IsAlive)
                {

                    Thread.Sleep(20); SetRunProgress(Filter.GetProgress() * step + imageIndex * step);

                    // Aborting stays set while the thread winds down, so the aborted flag makes
                    // Abort reach the filter only once.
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

                if (exception.Length > 0) { throw new Exception(exception); }

                imageIndex++;
            }

            // This tests Aborting, not the local flag; after an abort the empty Image4DFloat
            // created above is returned.
            if (!Aborting)
            {
                output = Image4D.CopyVoxels(input, resultImageITK);
            }

            return output;
        }


    }
}
