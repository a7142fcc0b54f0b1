/*
 * Applies an ITK median filter to a 4D float image, one time frame at a time, with a per-axis
 * kernel radius. ITKFilter first rejects radii larger than the image on any spatial axis. It then
 * filters each frame on a worker thread while the calling thread polls progress, forwards an abort
 * and rethrows any worker error. Finally it reassembles the frames into an image shaped like the
 * input, or returns an empty image when aborting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using itk.simple;
using System.Threading;

namespace Mice.Nodes
{
    class NodeImageMedianFilter : Node
    {
        /// <summary>
        /// The radii are stored as int but sent to ITK as uint, so each setter only accepts
        /// non-negative values.
        /// </summary>
        private int radiusX;
        private int radiusY;
        private int radiusZ;

        [DisplayName("Radius X")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Radius in the X-direction of the kernel in voxels.")]
        public int RadiusX
        {
            get { return radiusX; }
            set
            {
                // A radius of 0 is accepted and leaves that axis unfiltered, since the window on
                // that axis is one voxel wide.
                if (value  >= 0)
                {
                    radiusX = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Radius Y")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Radius in the Y-direction of the kernel in voxels.")]
        public int RadiusY
        {
            get { return radiusY; }
            set
            {
                if (value >= 0)
                {
                    radiusY = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Radius Z")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Radius in the Z-direction of the kernel in voxels.")]
        public int RadiusZ
        {
            get { return radiusZ; }
            set
            {
                if (value >= 0)
                {
                    radiusZ = value;
                    Invalidate();
                }
            }
        }

        public NodeImageMedianFilter()
        {
            Name = "Median";
            ToolTip = "Applies a median filter to an image.<br><br>" +
                "Computes an image where a given pixel is the median value of the " +
                "the pixels in a neighborhood about the corresponding input pixel. A median filter is one of the family of nonlinear filters." +
                " It is used to smooth an image without being biased by outliers or shot noise.";
            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            // The defaults go through the setters, giving a 3×3×3 window in ITK's radius
            // convention.
            RadiusX = 1;
            RadiusY = 1;
            RadiusZ = 1;
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat input)
        {
            MedianImageFilter Filter = new MedianImageFilter();
            // The radius is compared with the axis length, not with the full window width. With
            // SizeX 3, a radius of 3 passes and a radius of 4 throws.
            if (input.SizeX < RadiusX)
                throw new Exception("The kernel size is larger than X length of image");

            if (input.SizeY < RadiusY)
                throw new Exception("The kernel size is larger than Y length of image");

            if (input.SizeZ < RadiusZ)
                throw new Exception("The kernel size is larger than Z length of image");

            // The casts are well-defined because the setters reject negative radii.
            Filter.SetRadius(new VectorUInt32(new uint[] { (uint)RadiusX, (uint)RadiusY, (uint)RadiusZ }));
            List<Image> listToProcess = new List<Image>();
            List<Image> resultImageITK = new List<Image>();
            bool processAbortedITK = false;
            int j = 0;
            string exception = "";

            for (int i = 0; i < input.SizeT; i++)
                listToProcess.Add(input.ToItkImage(i));
            

            Image4DFloat outputImage = new Image4DFloat();
            // Each frame gets 100/SizeT percent of the progress range. The current frame's ITK
            // progress fills its share on top of the j completed frames.
            double num1 = 100d / listToProcess.Count;
            
            foreach (var image in listToProcess)
            {
                Thread proc = new Thread(() =>
                {
                    try { resultImageITK.Add(Filter.Execute(image)); }
                    catch (Exception ex) { exception = ex.Message; }

                });

                proc.Start();

                while (proc.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * num1 + j * num1);
                    if (Aborting && !processAbortedITK)
                    {
                        processAbortedITK = true;
                        Filter.Abort();
                    }

                }

                // On abort, the loop stops before the error check, and the output stays empty
                // because Aborting is still set.
                if (processAbortedITK)
                {
                    break;
                }

                if (exception.Length > 0)
                    throw new Exception(exception);

                j++;
            }

            // The filtered frames are copied into an image with the input's layout, in the order
            // they were processed.
            if (!Aborting)
                outputImage = Image4D.CopyVoxels(input, resultImageITK);

            return outputImage;
        }
    }
}
