/*
 * Wraps ITK's scalar Chan and Vese dense level-set filter as a node that segments a 4D float image
 * one time point at a time. The parameter properties store their values and call Invalidate.
 * Evaluate passes the "Image" and "Initial Level Set" inputs to ITKFilter and publishes the
 * result. ITKFilter configures a single filter object, then runs it on each volume in turn on a
 * worker thread, while the calling thread polls every 20 ms to report progress and forward an
 * abort. Worker failures come back as a new Exception that carries only the original message.
 */
using Mice.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Runs the Chan and Vese dense level-set segmentation on each time point, starting every time
    /// from the same initial level set.
    /// </summary>
    class NodeChanVeseSegmentation : Node
    {
        /// <summary>
        /// These defaults are the same values the constructor assigns again, except that the
        /// constructor sets mErr and it to non-zero values.
        /// </summary>
        double aWeight = 0;
        double cWeight = 1;
        double epsilon = 1;
        double l1 = 1;
        double l2 = 1;
        double rsw = 0;
        double volume = 0;
        double vmw = 0;
        double mErr = 0;
        /// <summary>
        /// Set to 1000 in the constructor; the It setter ignores zero and negative values.
        /// </summary>
        int it = 0;
        /// <summary>
        /// The constructor does not reassign this field, so image spacing is used unless the
        /// property is changed.
        /// </summary>
        bool uIS = true;

        #region Params
        /// <summary>
        /// Every setter in this region stores its value and calls Invalidate without checking the
        /// range. The one exception is It, which rejects values of zero or below.
        /// </summary>
        [DisplayName("Area Weight")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Area regularization values.")]
        public double AWeight
        {
            get
            {
                return aWeight;
            }
            set
            {
                aWeight = value;
                Invalidate();
            }
        }

        [DisplayName("Curvature Weight")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Scales all curvature weight values.")]
        public double CWeight
        {
            get
            {
                return cWeight;
            }
            set
            {
                cWeight = value;
                Invalidate();
            }
        }

        [DisplayName("Epsilon")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Width of regularization of Heaviside function.")]
        public double Epsilon
        {
            get
            {
                return epsilon;
            }
            set
            {
                epsilon = value;
                Invalidate();
            }
        }

        [DisplayName("Lambda 1")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Internal intensity difference weight.")]
        public double L1
        {
            get
            {
                return l1;
            }
            set
            {
                l1 = value;
                Invalidate();
            }
        }

        [DisplayName("Lambda 2")]
        [Category("Node")]
        [Browsable(true)]
        [Description("External intensity difference weight.")]
        public double L2
        {
            get
            {
                return l2;
            }
            set
            {
                l2 = value;
                Invalidate();
            }
        }

        [DisplayName("Reinitialization Smoothing Weight")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Weight of the laplacian smoothing term.")]
        public double RSW
        {
            get
            {
                return rsw;
            }
            set
            {
                rsw = value;
                Invalidate();
            }
        }

        [DisplayName("Volume")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Volume.")]
        public double Volume
        {
            get
            {
                return volume;
            }
            set
            {
                volume = value;
                Invalidate();
            }
        }

        [DisplayName("Volume Matching Weight")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Volume matching weight.")]
        public double VMW
        {
            get
            {
                return vmw;
            }
            set
            {
                vmw = value;
                Invalidate();
            }
        }

        [DisplayName("Use Image Spacing")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set whether or not the filter will use the spacing of the input image in its calculations.")]
        public bool UIS
        {
            get
            {
                return uIS;
            }
            set
            {
                uIS = value;
                Invalidate();
            }
        }

        [DisplayName("Maximum RMS Error")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Value of RMS change below which the filter should stop. This is a convergence criterion.")]
        public double MErr
        {
            get
            {
                return mErr;
            }
            set
            {
                mErr = value;
                Invalidate();
            }
        }

        [DisplayName("Iterations")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the number of iterations.")]
        public int It
        {
            get
            {
                return it;
            }
            set
            {
                // Values of zero or below are ignored and leave the old count, so the cast to uint
                // during evaluation never sees a negative number.
                if (value > 0)
                {
                    it = value;
                    Invalidate();
                }
            }
        }
        #endregion

        /// <summary>
        /// The constructor only registers the node's metadata, its ports, its defaults and its
        /// references. No filtering happens until Evaluate runs.
        /// </summary>
        public NodeChanVeseSegmentation()
        {
            Name = "Chan & Vese";
            Description = "Active Contour Level Set";
            ToolTip = "Dense implementation of the Chan and Vese multiphase level set image filter.";
            NodeVersion = "1.0";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            AddInput<Image4DFloat>("Initial Level Set");
            // The node does not appear in the node menu.
            AllowInMenu = false;

            aWeight = 0;
            cWeight = 1;
            epsilon = 1;
            l1 = 1;
            l2 = 1;
            // Assigned through the properties, which also call Invalidate, unlike the field
            // assignments around them.
            MErr = 0.02;
            It = 1000;
            rsw = 0;
            volume = 0;
            vmw = 0;
            References.Add("\"An active contour model without edges\" T.Chan and L.Vese.In Scale - Space Theories in Computer Vision, pages 141 - 151, 1999.");
            References.Add("\"Cell Tracking using Coupled Active Surfaces for Nuclei and Membranes\" http://www.insight-journal.org/browse/publication/642 https://hdl.handle.net/10380/3055");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            // Both inputs are read on every evaluation, and the output is set before
            // SetAllOutputsReady marks it available.
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>(), Inputs["Initial Level Set"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        /// <summary>
        /// The parameters are copied into the filter once, before any volume is processed, and
        /// every time point reuses that one configured filter.
        /// </summary>
        Image4DFloat ITKFilter(Image4DFloat inputImage, Image4DFloat initialLevelSet)
        {
            var Filter = new itk.simple.ScalarChanAndVeseDenseLevelSetImageFilter();
            Filter.SetAreaWeight(AWeight);
            Filter.SetCurvatureWeight(CWeight);
            Filter.SetEpsilon(epsilon);
            Filter.SetLambda1(l1);
            Filter.SetLambda2(l2);
            Filter.SetReinitializationSmoothingWeight(rsw);
            Filter.SetVolume(volume);
            Filter.SetVolumeMatchingWeight(vmw);
            Filter.SetMaximumRMSError(MErr);
            // It is always positive because of its setter, so this cast cannot wrap.
            Filter.SetNumberOfIterations((uint)It);
            Filter.SetUseImageSpacing(UIS);

            // All time points are converted to ITK images before filtering starts, so every volume
            // is held in memory at the same time.
            List<itk.simple.Image> image = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            bool isAborting = false;
            int imagesCount;
            double proc;
            int finished = 0;
            string exceptionMessage = null;
            Image4DFloat output;

            for (int vol = 0; vol < inputImage.SizeT; vol++)
            {
                // ToItkImage(vol) extracts time point vol as its own ITK image, so list index i
                // corresponds to time point i.
                image.Add(inputImage.ToItkImage(vol));
            }

            imagesCount = image.Count;
            // Each volume gets an equal share of 100 percent progress.
            proc = 100.0 / imagesCount;

            // The initial level set is converted once as a whole image and reused unchanged for
            // every time point.
            itk.simple.Image levelSet = initialLevelSet.ToItkImage();

            foreach (itk.simple.Image img in image)
            {
                // Each foreach iteration has its own img variable in C#, so the lambda captures
                // the current volume and not the last one.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        // The level set comes first and the intensity image second in this Execute
                        // call.
                        resultImageITK.Add(Filter.Execute(levelSet, img));
                    }
                    catch (Exception ex)
                    {
                        // Only the message crosses back, and it is rethrown after the worker ends.
                        exceptionMessage = ex.Message;
                    }
                });
                // The calling thread stays in the polling loop until this worker ends, so volumes
                // run one after another and results are appended in time-point order.
                thread.Start();

                while (thread.IsAlive)
                {
                    Thread.Sleep(20);

                    // GetProgress is a fraction from 0 to 1. For example, with proc 25, finished 1
                    // and a progress of 0.4, the reported value is 0.4 × 25 + 25 = 35.
                    SetRunProgress(Filter.GetProgress() * proc + (finished * proc));

                    // Abort is sent only once per run.
                    if (Aborting && !isAborting)
                    {
                        isAborting = true;
                        Filter.Abort();
                    }
                }

                // The exception check comes before the abort check, so a failure on the worker
                // still throws even when the run is being aborted.
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                // The count rises even for a volume that was interrupted by an abort, but the loop
                // exits right after, so the larger value is never used for progress.
                finished++;
                // Aborting is checked again after each worker ends. An abort requested between
                // polls therefore stops the run before the next volume starts.
                if (Aborting)
                {
                    break;
                }
            }

            // This default-constructed image is what the caller receives after an abort.
            output = new Image4DFloat();

            // After an abort, an empty image is returned instead of a partial list of results.
            if (!Aborting)
            {
                // The results are passed in time-point order together with inputImage, so each
                // result is written back to the time point it came from.
                output = Image4D.CopyVoxels(inputImage, resultImageITK);
            }

            return output;
        }
    }
}
