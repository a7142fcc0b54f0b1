/*
 * Corrects slow intensity nonuniformity in an image with SimpleITK's N4 bias field filter and
 * outputs both the corrected image and a multiplicative field. Evaluate supplies the given mask or
 * builds an all-TRUE one. ITKFilter then shrinks image and mask and runs N4 on a worker thread
 * while the calling thread polls progress and abort requests. It derives a field as the ratio of
 * corrected to uncorrected shrunken voxels, resamples that field onto the full-resolution grid
 * with the chosen interpolator, and multiplies the original image by it. Exceptions on the worker
 * threads are carried back as messages and rethrown on the calling thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using itk.simple;
using Mice.Types;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
    internal class NodeN4BiasFieldCorrection : Node
    {
        /// <summary>
        /// Backing fields for the properties below; the constructor sets most defaults directly, so
        /// those values bypass the setters' range checks and Invalidate calls.
        /// </summary>
        private double convergence;
        private double fieldW;
        private int numOfCp;
        private int numOfbin;
        private int splnOrder;
        private double wFNoise;
        private bool ds;
        private uint sFact;
        private ITKEnumHelper.ResampleInterpolatorType interpolator;

        [DisplayName("Convergence Threshold")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the convergence threshold. Convergence is determined by the coefficient of variation of the difference image between the current bias field estimate and the previous estimate. If this value is less than the specified threshold, the algorithm proceeds to the next fitting level or terminates if it is at the last level.")]
        public double Convergence
        {
            get { return convergence; }
            set
            {
                convergence = value;
                Invalidate();
            }
        }

        [DisplayName("Field Width at Half Maximum")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the full width at half maximum parameter characterizing the width of the Gaussian deconvolution. Default = 0.15.")]
        public double FieldW
        {
            get { return fieldW; }
            set
            {
                // Non-positive values are ignored and the previous width is kept, yet Invalidate
                // still runs.
                if (value > 0)
                {
                    fieldW = value;
                }
                Invalidate();
            }
        }

        [DisplayName("Number of Control Points")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the control point grid size defining the B-spline estimate of the scalar bias field. In each dimension, the B-spline mesh size is equal to the number of control points in that dimension minus the spline order. Default = 4 control points in each dimension for a mesh size of 1 in each dimension.")]
        public int NumOfCp
        {
            get { return numOfCp; }
            set
            {
                // The same pattern applies: values below 1 are ignored and the earlier count
                // stays.
                if (value >= 1)
                {
                    numOfCp = value;
                }
                Invalidate();
            }
        }

        [DisplayName("Number of Histogram Bins")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set number of bins defining the log input intensity histogram. Default = 200.")]
        public int NumOfbin
        {
            get { return numOfbin; }
            set
            {
                if (value >= 1)
                {
                    numOfbin = value;
                }
                Invalidate();
            }
        }

        [DisplayName("Spline Order")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the spline order defining the bias field estimate. Default = 3.")]
        public int SplnOrder
        {
            get { return splnOrder; }
            set
            {
                if (value >= 1)
                {
                    splnOrder = value;
                }
                Invalidate();
            }
        }

        [DisplayName("Wiener Filter Noise")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the noise estimate defining the Wiener filter. Default = 0.01.")]
        public double WFNoise
        {
            get { return wFNoise; }
            set
            {
                if (value > 0)
                {
                    wFNoise = value;
                }
                Invalidate();
            }
        }

        [DisplayName("Downsample")]
        [Category("Node")]
        [Browsable(true)]
        [Description("If set the filter will downsample the image before calculating the bias field, this is recommended.")]
        public bool DS
        {
            get { return ds; }
            set
            {
                ds = value;
                Invalidate();
            }
        }

        [DisplayName("Shrink Factor")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The shrink factor for the downsample.")]
        public uint SFact
        {
            get { return sFact; }
            set
            {
                // A zero factor is ignored. The factor is used only when DS is true; otherwise
                // ITKFilter shrinks by 1.
                if (value > 0)
                {
                    sFact = value;
                }
                Invalidate();
            }
        }

        [DisplayName("Upsample Interpolator")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The interpolator to use when upsampling the resulting bias field before applying it to the original image.")]
        public ITKEnumHelper.ResampleInterpolatorType Interpolator
        {
            get { return interpolator; }
            set
            {
                interpolator = value;
                Invalidate();
            }
        }

        public NodeN4BiasFieldCorrection()
        {
            Name = "Bias Field Correction";
            NodeVersion = "0.1";

            ToolTip = "The nonparametric nonuniform intensity normalization (N3) algorithm, as introduced by Sled et al. in 1998 is a method for correcting nonuniformity associated with MR images. The algorithm assumes a simple parametric model (Gaussian) for the bias field and does not require tissue class segmentation. In addition, there are only a couple of parameters to tune with the default values performing quite well." +
                      "<br><br>The N4 algorithm is a variation of the original N3 algorithm with the additional benefits of an improved B-spline fitting routine which allows for multiple resolutions to be used during the correction process."+
                      "";

            References.Add("Tustison N., Gee J. N4ITK: Nick's N3 ITK Implementation For MRI Bias Field Correction. 2010 Dec.");
            References.Add("J.G. Sled, A.P. Zijdenbos and A.C. Evans. 'A Nonparametric Method for Automatic Correction of Intensity Nonuniformity in Data' IEEE Transactions on Medical Imaging, Vol 17, No 1. Feb 1998.");
            References.Add("N.J. Tustison, B.B. Avants, P.A. Cook, Y. Zheng, A. Egan, P.A. Yushkevich, and J.C. Gee. 'N4ITK: Improved N3 Bias Correction' IEEE Transactions on Medical Imaging, 29(6):1310-1320, June 2010.");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

            AddOutput<Image4DFloat>("Output");
            AddOutput<Image4DFloat>("Bias Field");
            AddInput<Image4DFloat>("Image");
            AddInputOptional<Image4DBool>("Mask");

            numOfCp = 4;
            numOfbin = 200;
            splnOrder = 3;
            wFNoise = 0.01;
            fieldW = 0.15;
            sFact = 2;
            convergence = 0.004;
            ds = true;
            Interpolator = ITKEnumHelper.ResampleInterpolatorType.Gaussian;
        }

        public override void Evaluate()
        {
            if (Inputs["Mask"].HasConnectedNodes())
            {
                ITKFilter(Inputs["Image"].GetValue<Image4DFloat>(), Inputs["Mask"].GetValue<Image4DBool>());
            }
            else
            {
                // Without a connected mask, an all-TRUE mask with the image's geometry is built so
                // the filter considers every voxel.
                Image4DBool mask = Image4DBool.CloneEmpty(Inputs["Image"].GetValue<Image4DFloat>(), "Mask");
                for (int i = 0; i < mask.Count; i++)
                {
                    mask[i] = true;
                }
                ITKFilter(Inputs["Image"].GetValue<Image4DFloat>(), mask);
            }
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat input1, Image4DBool mask)
        {
            string exceptionMessage = null;
            // inputImage is reused later to hold the N4 result, so after the first worker thread
            // it no longer holds the original image.
            itk.simple.Image inputImage = input1.ToItkImage();
            itk.simple.Image maskImage = mask.ToItkImage();
            itk.simple.N4BiasFieldCorrectionImageFilter Filter = new itk.simple.N4BiasFieldCorrectionImageFilter();
            itk.simple.ShrinkImageFilter downSample = new ShrinkImageFilter();
            itk.simple.ShrinkImageFilter downSampleMask = new ShrinkImageFilter();

            // Image and mask are shrunk by the same factor so their grids stay aligned for the
            // filter.
            if (ds == true)
            {
                downSample.SetShrinkFactor(sFact);
                downSampleMask.SetShrinkFactor(sFact);
            }
            else
            {
                //set shrink factor to 1, i.e. no shrinking
                downSample.SetShrinkFactor(1);
                downSampleMask.SetShrinkFactor(1);
            }

            // N4 runs on these shrunken images, and the field is brought back to full resolution
            // later by resampling.
            itk.simple.Image smallImage = downSample.Execute(inputImage);
            itk.simple.Image smallmaskImage = downSampleMask.Execute(maskImage);

            // Ensures Abort is requested only once, across both polling loops.
            bool normalAbort = false;


            Filter.SetConvergenceThreshold(convergence);
            Filter.SetNumberOfControlPoints((uint)numOfCp);
            Filter.SetNumberOfHistogramBins((uint)numOfbin);
            Filter.SetSplineOrder((uint)splnOrder);
            Filter.SetWienerFilterNoise(wFNoise);
            Filter.SetBiasFieldFullWidthAtHalfMaximum(fieldW);

            // Execute blocks, so it runs on its own thread; the exception message is captured
            // because an exception thrown on this thread would not propagate to Evaluate.
            Thread t = new Thread(() =>
            {
                try
                {
                    inputImage = Filter.Execute(smallImage, smallmaskImage);
                }
                catch (Exception e)
                {
                    exceptionMessage = e.Message;
                }
            });
            t.Start();
            // Polls every 20 ms; GetProgress reports a fraction from 0 to 1, which is scaled to
            // percent.
            while (t.IsAlive)
            {
                Thread.Sleep(20);
                SetRunProgress(Filter.GetProgress() * 100);
                if (Aborting && !normalAbort)
                {
                    normalAbort = true;
                    Filter.Abort();
                }
            }

            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }

            // The shrunken input and N4's output share one grid, so index i refers to the same
            // voxel in both.
            Image4DFloat inputVoxels = Image4DFloat.CopyVoxels(input1, smallImage);
            Image4DFloat outputVoxels = Image4DFloat.CopyVoxels(input1, inputImage);
            Image4DFloat smallBiasField = outputVoxels.CloneEmpty();

            // The field is the per-voxel factor corrected/uncorrected, set to 1 where the input is
            // zero so no division by zero occurs; for example, 100 corrected to 80 gives 0.8.
            for (int i = 0; i < smallBiasField.Count; i++)
            {
                smallBiasField[i] = 1;
                if (inputVoxels[i] != 0)
                {
                    smallBiasField[i] = outputVoxels[i] / inputVoxels[i];
                }
            }

            // The original image is the resampling reference, so the resampled field takes its
            // full-resolution size, spacing and orientation.
            itk.simple.Image referenceImage = input1.ToItkImage();
            itk.simple.ResampleImageFilter resFilter = new itk.simple.ResampleImageFilter();
            resFilter.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(Interpolator));
            resFilter.SetReferenceImage(referenceImage);
            resFilter.SetNumberOfThreads((uint)Environment.ProcessorCount);
            itk.simple.Image bFitk = new itk.simple.Image();

            // Resampling also runs on a worker thread so it can be aborted, but no progress is
            // reported during this step.
            t = new Thread(() =>
            {
                try
                {
                    bFitk = resFilter.Execute(smallBiasField.ToItkImage());
                }
                catch (Exception e)
                {
                    exceptionMessage = e.Message;
                }
            });
            t.Start();
            while (t.IsAlive)
            {
                Thread.Sleep(20);
                if (Aborting && !normalAbort)
                {
                    normalAbort = true;
                    resFilter.Abort();
                }
            }

            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }
            // biasField now has one factor per original voxel and is applied by multiplication.
            Image4DFloat biasField = Image4DFloat.CopyVoxels(input1, bFitk);
            Image4DFloat correctedImage = input1.CloneEmpty();

            for (int i = 0; i < correctedImage.Count; i++)
            {
                // For example, a voxel of 120 with an interpolated factor of 0.8 becomes 96.
                correctedImage[i] = input1[i] * biasField[i];
            }

            // Both outputs are set here, and the returned image is the same object published as
            // Output.
            Outputs["Output"].SetValue(correctedImage);
            Outputs["Bias Field"].SetValue(biasField);
            return correctedImage;
        }
    }
}
