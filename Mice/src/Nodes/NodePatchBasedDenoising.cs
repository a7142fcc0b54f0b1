/*
 * Wraps SimpleITK's PatchBasedDenoisingImageFilter as a graph node that denoises every 3D volume
 * of a 4D float image. Property setters store the filter settings and invalidate the node.
 * ITKFilter copies all of them onto one filter instance, splits the input with ToItkImageList, and
 * runs the filter on each volume in a worker thread while the calling thread polls every 20 ms for
 * progress and abort requests. Results are collected in order and copied back into a 4D image
 * shaped like the input, or an empty image is returned when aborting. Evaluate routes that image
 * to "Output".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using itk.simple;
using Mice.Types;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
    class NodePatchBasedDenoising : Node
    {
        /// <summary>
        /// Noise model handed to the filter after ITKEnumHelper converts it to the SimpleITK enum;
        /// it defaults to Gaussian.
        /// </summary>
        private ITKEnumHelper.NoiseModelType nm;
        [System.ComponentModel.DisplayName("Model")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Select model.")]
        public ITKEnumHelper.NoiseModelType NM
        {
            get { return nm; }
            set { nm = value; Invalidate(); }
        }

        /// <summary>
        /// Unlike the integer settings, the double settings here have no range check and reach the
        /// filter as entered.
        /// </summary>
        private double nsigma;
        [System.ComponentModel.DisplayName("Noise Sigma")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Noise std. dev.")]
        public double NSigma
        {
            get { return nsigma; }
            set { nsigma = value; Invalidate(); }
        }

        private double fw;
        [System.ComponentModel.DisplayName("Fidelity Weight")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the fidelity weight. This weight prevents large deviations of the denoised image from the noisy data.")]
        public double FW
        {
            get { return fw; }
            set { fw = value; Invalidate(); }
        }

        private bool useKBWE;
        [System.ComponentModel.DisplayName("Use Estimation")]
        [System.ComponentModel.Category("Kernel Bandwidth Estimation")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If TRUE, the kernal bandwith will be estimated automatically.")]
        public bool UseKBWE
        {
            get { return useKBWE; }
            set { useKBWE = value; Invalidate(); }
        }

        private double fpKBWE;
        [System.ComponentModel.DisplayName("Fraction Pixels")]
        [System.ComponentModel.Category("Kernel Bandwidth Estimation")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the fraction of voxels in the image that will be used for kernel bandwidth sigma estimation. To reduce the computational burden for computing sigma, a small random fraction of the image pixels can be used.")]
        public double FpKBWE
        {
            get { return fpKBWE; }
            set { fpKBWE = value; Invalidate(); }
        }

        private double mfKBWE;
        [System.ComponentModel.DisplayName("Multiplication Factor")]
        [System.ComponentModel.Category("Kernel Bandwidth Estimation")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the kernel bandwidth sigma multiplication factor used to modify the automatically-estimated kernel bandwidth sigma. At times, it may be desirable to modify the value of the automatically-estimated sigma. Typically, this number isn't very far from 1. _Note: This is used only when Use Estimation is TRUE._")]
        public double MfKBWE
        {
            get { return mfKBWE; }
            set { mfKBWE = value; Invalidate(); }
        }

        private double sigmaKBWE;
        [System.ComponentModel.DisplayName("Kernel Sigma")]
        [System.ComponentModel.Category("Kernel Bandwidth Estimation")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set initial kernel bandwidth estimate. _Note: This is changed when Use Estimation is TRUE._")]
        public double SigmaKBWE
        {
            get { return sigmaKBWE; }
            set { sigmaKBWE = value; Invalidate(); }
        }

        /// <summary>
        /// The positivity guard on this and the other integer settings keeps the (uint) casts in
        /// ITKFilter from turning a negative value into a huge count.
        /// </summary>
        private int ufKBWE;
        [System.ComponentModel.DisplayName("Update Frequencey")]
        [System.ComponentModel.Category("Kernel Bandwidth Estimation")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the update frequency. An optimal bandwidth will be re-estimated based on the denoised image after every 'n' iterations. Defaults to 3, i.e. bandwidth updated after every 3 denoising iteration.")]
        public int UfKBWE
        {
            get { return ufKBWE; }
            set { if (value > 0){ ufKBWE = value; Invalidate(); } }
        }

        private int ni;
        [System.ComponentModel.DisplayName("Number Of Iterations")]
        [System.ComponentModel.Category("Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of denoising iterations to perform. Defaults to 3.")]
        public int NI
        {
            get { return ni; }
            set { if (value > 0){ ni = value; Invalidate(); } }
        }

        private int np;
        [System.ComponentModel.DisplayName("Number Of Sample Patches")]
        [System.ComponentModel.Category("Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of patches to sample for each pixel.")]
        public int NP
        {
            get { return np; }
            set { if (value > 0){ np = value; Invalidate(); } }
        }

        private int pr;
        [System.ComponentModel.DisplayName("Patch Radius")]
        [System.ComponentModel.Category("Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the patch radius specified in physical coordinates. Patch radius is preferably set to an even number. Currently, only isotropic patches in physical space are allowed; patches can be anisotropic in voxel space.")]
        public int PR
        {
            get { return pr; }
            set { if (value > 0){ pr = value; Invalidate(); } }
        }

        private double sv;
        [System.ComponentModel.DisplayName("Sample Varience")]
        [System.ComponentModel.Category("Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the variance of the domain where patches are sampled.")]
        public double SV
        {
            get { return sv; }
            set { sv = value; Invalidate(); }
        }

        public NodePatchBasedDenoising()
        {
            Name = "Denoising";
            ToolTip = "Implements a denoising filter that uses iterative non-local, or semi-local, weighted averaging of image patches for image denoising. The intensity at each pixel 'p' gets updated as a weighted average of intensities of a chosen subset of pixels from the image.";
            Description = "Patch Based Denoising";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");

            AddInput<Image4DFloat>("Image");

            // Defaults go through the setters, so the integer ones pass the same positivity guards
            // as user edits.
            NM = ITKEnumHelper.NoiseModelType.Gaussian;
            NSigma = 0;
            FW = 0;
            UseKBWE = false;
            FpKBWE = 0.2;
            MfKBWE = 1;
            SigmaKBWE = 400;
            UfKBWE = 3;
            NI = 3;
            NP = 200;
            PR = 4;
            SV = 400;

            References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));

            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat input)
        {
            // A single filter instance is configured once and reused for every volume, so all
            // volumes get identical settings, and GetProgress and Abort act on whichever volume is
            // running.
            itk.simple.PatchBasedDenoisingImageFilter Filter = new itk.simple.PatchBasedDenoisingImageFilter();
            Filter.SetNoiseModel(ITKEnumHelper.ConvertNoiseModelEnum(NM));
            Filter.SetNoiseSigma(NSigma);
            Filter.SetNoiseModelFidelityWeight(FW);
            Filter.SetKernelBandwidthEstimation(UseKBWE);
            Filter.SetKernelBandwidthFractionPixelsForEstimation(FpKBWE);
            Filter.SetKernelBandwidthMultiplicationFactor(MfKBWE);
            Filter.SetKernelBandwidthSigma(SigmaKBWE);
            Filter.SetKernelBandwidthUpdateFrequency((uint)UfKBWE);
            Filter.SetNumberOfIterations((uint)NI);
            Filter.SetNumberOfSamplePatches((uint)NP);
            Filter.SetPatchRadius((uint)PR);
            Filter.SetSampleVariance(SV);

            // One ITK image per time point. The output list is filled in the same order, so
            // CopyVoxels can pair the volumes back up.
            List<itk.simple.Image> l = input.ToItkImageList();
            var resultImageITK = new List<itk.simple.Image>();

            bool abortted = false;
            int total = l.Count;
            // Each volume owns an equal share of 0 to 100. Example: 4 volumes give totalStep 25,
            // and halfway through the third (stepN 2, progress 0.5) the node reports 0.5*25 + 2*25
            // = 62.5.
            double totalStep = 100.0 / total;
            int stepN = 0;
            // Set by the worker thread on failure and read by this thread after the worker ends.
            string exceptionMessage = null;

            foreach (var image in l)
            {
                // Running Execute on a separate thread lets this thread keep reporting progress
                // and forwarding aborts while the filter blocks. Only one worker runs at a time,
                // because the loop waits for each to finish before starting the next.
                var thread = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(image));
                    }
                    catch (Exception e)
                    {
                        // Only the message is kept; the original exception type and stack are
                        // replaced when it is rethrown below.
                        exceptionMessage = e.Message;
                    }
                });
                thread.Start();
                while (thread.IsAlive)
                {
                    Thread.Sleep(20);

                    SetRunProgress(Filter.GetProgress() * totalStep + stepN * totalStep);

                    if (Aborting)
                    {
                        if (!abortted)
                        {
                            // The flag makes Filter.Abort run once, even though Aborting stays
                            // true on later polls.
                            abortted = true;
                            Filter.Abort();
                        }
                    }
                }
                // Checked after the worker has ended, so a failure on any volume stops the loop
                // and propagates out of Evaluate before later volumes run.
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                stepN++;
                // After an abort the remaining volumes are skipped, and the partial results are
                // discarded below.
                if (Aborting)
                {
                    break;
                }
            }
            var result = new Image4DFloat();

            // On abort the caller gets a fresh, empty Image4DFloat instead of a partially filtered
            // one.
            if (!Aborting)
            {
                result = Image4D.CopyVoxels(input, resultImageITK);
            }

            return result;
        }
    }
}
