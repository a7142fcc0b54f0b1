/*
 * Applies ITK adaptive histogram equalization to a 4D float image one time frame at a time.
 * ITKFilter converts every frame to an ITK image, then runs the same configured filter on each
 * frame in turn on a worker thread while the calling thread polls. The polling loop reports
 * overall progress, forwards an abort request to ITK and rethrows any worker error message.
 * Evaluate publishes the reassembled result. If the node is aborting, Evaluate publishes an empty
 * image instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using itk.simple;
using System.Threading;

namespace Mice.Nodes
{
    class NodeAdaptiveHistogramEqualization : Node
    {
        /// <summary>
        /// Alpha and Beta only accept values from 0 to 1 inclusive. A value outside that range
        /// leaves the stored field unchanged.
        /// </summary>
        private float alpha = 0.3f;
        private float beta = 0.3f;
        /// <summary>
        /// Radii are sent to ITK as one vector in X, Y, Z order. In ITK a radius r covers 2r+1
        /// voxels on that axis, so the default 5 gives an 11-voxel window.
        /// </summary>
        private uint radiusX = 5;
        private uint radiusY = 5;
        private uint radiusZ = 5;

        [DisplayName("Alpha")]
        [Category("Adaptive Histogram Equalization")]
        [Browsable(true)]
        [Description("Controls how much the filter acts like the classical histogram equalization method (alpha=0) to how much the filter acts like an unsharp mask (alpha=1).")]
        public float Alpha
        {
            get { return alpha; }
            set {if (value >=0 && value<=1) alpha = value; Invalidate(); }
        }

        [DisplayName("Beta")]
        [Category("Adaptive Histogram Equalization")]
        [Browsable(true)]
        [Description("Controls how much the filter acts like an unsharp mask (beta=0) to much the filter acts like pass through (beta=1, with alpha=1).")]
        public float Beta
        {
            get { return beta; }
            set { if (value >= 0 && value <= 1) beta = value; Invalidate(); }
        }

        [DisplayName("Radius X")]
        [Category("Region")]
        [Browsable(true)]
        [Description("Size of the region over which local statistics are calculated in the X direction, specified in voxels.")]
        public uint RadiusX
        {
            get { return radiusX; }
            set { if (value >= 0) radiusX = value; Invalidate();  }
        }

        [DisplayName("Radius Y")]
        [Category("Region")]
        [Browsable(true)]
        [Description("Size of the region over which local statistics are calculated in the Y direction, specified in voxels.")]
        public uint RadiusY
        {
            get { return radiusY; }
            set { if (value >= 0) radiusY = value; Invalidate(); }
        }

        [DisplayName("Radius Z")]
        [Category("Region")]
        [Browsable(true)]
        [Description("Size of the region over which local statistics are calculated in the Z direction, specified in voxels.")]
        public uint RadiusZ
        {
            get { return radiusZ; }
            set { if (value >= 0) radiusZ = value; Invalidate(); }
        }

        public NodeAdaptiveHistogramEqualization()
        {
            Name = "AHE";
            Description ="Adaptive Histogram Equalization";
            NodeVersion = "0.1";
            ToolTip = "Histogram equalization modifies the contrast in an image. By modifying parameters (alpha, beta, and radius), the filter can produce an adaptively equalized histogram or a version of unsharp mask (local mean subtraction). Instead of applying a strict histogram equalization in a window about a pixel, this filter prescribes a mapping function (power law) controlled by the parameters alpha and beta.";
            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

        }

        public override void Evaluate()
        {
            // The output is set even after an abort, so downstream nodes receive the empty image
            // that ITKFilter returns in that case.
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat input)
        {
            AdaptiveHistogramEqualizationImageFilter Filter = new AdaptiveHistogramEqualizationImageFilter();
            // This is a static ITK switch, so it silences warnings for every ITK process object in
            // the process, not only this filter.
            ProcessObject.SetGlobalWarningDisplay(false);

            Filter.SetAlpha(Alpha);
            Filter.SetBeta(Beta);
            Filter.SetRadius(new VectorUInt32(new uint[] { RadiusX, RadiusY, RadiusZ }));

            List<Image> listToProcess = new List<Image>();
            List<Image> resultImageITK = new List<Image>();
            Image4DFloat outputImage = new Image4DFloat();
            int j = 0;
            bool processAbortedITK = false;
            string exception = "";


            for (int i = 0; i < input.SizeT; i++)
            {
                listToProcess.Add(input.ToItkImage(i));
            }

            // Each frame gets an equal share of the 0–100 progress range. With 4 frames the share
            // is 25, so frame j=2 at filter progress 0.5 reports 0.5*25 + 2*25 = 62.5.
            double num1 = 100d / listToProcess.Count;

            foreach (var image in listToProcess)
            {
                // The worker captures the exception message rather than letting the exception
                // escape the thread. Only the message text reaches the caller.
                Thread proc = new Thread(() =>
                {
                    try { resultImageITK.Add(Filter.Execute(image)); }
                    catch (Exception ex) { exception = ex.Message; }

                });
                // As a background thread it cannot keep the process alive if the application exits
                // during a long frame.
                proc.IsBackground = true;
                proc.Start();

                // The worker is polled every 20 ms, and each poll reports progress and checks for
                // an abort.
                while (proc.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * num1 + j * num1);

                    // The flag makes Abort reach ITK only once, even though Aborting stays true
                    // for the remaining polls.
                    if (Aborting && !processAbortedITK)
                    {
                        processAbortedITK = true;
                        Filter.Abort();
                    }
                }

                // After an abort, the remaining frames are skipped.
                if (processAbortedITK)
                {
                    break;
                }

                // The error is rethrown on the calling thread only after the worker has finished,
                // so no frame is left running.
                if (exception.Length > 0)
                    throw new Exception(exception);

                j++;

            }

            // The output is built only when not aborting, so a partial result list is never copied
            // into an image.
            if (!Aborting)
                outputImage = Image4D.CopyVoxels(input, resultImageITK);

            return outputImage;
        }
    }
}
