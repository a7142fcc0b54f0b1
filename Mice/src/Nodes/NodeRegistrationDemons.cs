/*
 * Runs ITK's demons deformable registration once per time point of a 4D moving image against a 4D
 * fixed image, and outputs the resulting displacement fields as a 4D three-component vector image.
 * The browsable properties only store settings. Evaluate copies all of them onto one
 * DemonsRegistrationFilter before the loop, so every time point is registered with the same
 * settings. Each time point runs on a worker thread while the calling thread polls every 200 ms to
 * report progress and pass on an abort request. The next time point starts only after that thread
 * has ended. A single fixed time point is reused for every moving time point; otherwise the two
 * images are paired by index.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Management;
using Sys = System.Math;
using itk.simple;
using Mice;
using Kitware.VTK;
using System.Threading;
using MathNet.Numerics;

namespace Mice.Nodes
{
    class NodeRegistrationDemons : Node
    {

        /// <summary>
        /// Backing fields for the properties below. Evaluate reads each of them once, when it
        /// configures the filter, so a change made during a run does not reach that run.
        /// </summary>
        bool smUF = false;
        double idt = 0.001;
        double maxErr = 0.1;
        double maxRErr = 0.02;
        int maxKW = 30;
        bool umig = false;

        /// <summary>
        /// Displacement-field smoothing deviations, in pixel units. Evaluate passes them in X, Y, Z
        /// order as one VectorDouble to SetStandardDeviations.
        /// </summary>
        double sdx = 1;
        double sdy = 1;
        double sdz = 1;
        /// <summary>
        /// Update-field smoothing deviations, passed in X, Y, Z order to
        /// SetUpdateFieldStandardDeviations.
        /// </summary>
        double usdx = 1;
        double usdy = 1;
        double usdz = 1;

        bool uis = true;
        bool smDF = true;
        /// <summary>
        /// Upper bound on demons iterations for each time point; Evaluate casts it to uint before
        /// passing it to the filter.
        /// </summary>
        int numI = 10;

 /* 
 * UPSTREAM REGISTRATION PARAMETERS
 */

        [System.ComponentModel.DisplayName("Intensity Difference Threshold"),
        System.ComponentModel.Category("Node"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the threshold below which the absolute difference of intensity yields a match." +
        " When the intensities match between a moving and fixed image pixel, the update vector (for that iteration) will be the zero vector.")]
        public double IDT
        {

            get
            {

                return idt;
            }
            set
            {
                idt = value;
                // Every setter in this class stores the value and then calls Invalidate; the
                // setters do no range checks.
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Maximum Error"),
      System.ComponentModel.Category("Node"),
      System.ComponentModel.Browsable(true),
      System.ComponentModel.Description("Set the desired maximum error of the Guassian kernel approximate.")]
        public double MaxErr
        {

            get
            {

                return maxErr;
            }
            set
            {

                maxErr = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Maximum RMS Error"),
        System.ComponentModel.Category("Node"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("The Root Mean Square of the levelset upon termination.")]
        public double MaxRErr
        {

            get
            {

                return maxRErr;
            }
            set
            {
                maxRErr = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Maximum Kernel Width"),
        System.ComponentModel.Category("Node"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the desired limits of the Gaussian kernel width.")]
        public int MaxKW
        {

            // The setter accepts any int. Evaluate converts the value with an unchecked (uint)
            // cast, so a negative value does not arrive at the filter as written.
            get
            {

                return maxKW;
            }
            set
            {

                maxKW = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Standard Deviation X"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the Gaussian smoothing standard deviation in X-direction for the displacement field." +
        " The values are set with respect to pixel coordinates.")]
        public double SDX
        {

            get
            {
                return sdx;
            }
            set
            {
                sdx = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Standard Deviation Y"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the Gaussian smoothing standard deviation in Y-direction for the displacement field." +
        " The values are set with respect to pixel coordinates.")]
        public double SDY
        {

            get
            {
                return sdy;
            }
            set
            {
                sdy = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Standard Deviation Z"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the Gaussian smoothing standard deviation in Z-direction for the displacement field." +
        " The values are set with respect to pixel coordinates.")]
        public double SDZ
        {

            get
            {

                return sdz;
            }
            set
            {
                sdz = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Update Field Standard Deviation X"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the Gaussian smoothing standard deviation in X-direction for the update field." +
        " The values are set with respect to pixel coordinates.")]
        public double USDX
        {

            get
            {

                return usdx;
            }
            set
            {
                usdx = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Update Field Standard Deviation Y"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the Gaussian smoothing standard deviation in Y-direction for the update field." +
        " The values are set with respect to pixel coordinates.")]
        public double USDY
        {

            get
            {
                return usdy;
            }
            set
            {
                usdy = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Update Field Standard Deviation Z"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the Gaussian smoothing standard deviation in Z-direction for the update field." +
        " The values are set with respect to pixel coordinates.")]
        public double USDZ
        {

            get
            {

                return usdz;
            }
            set
            {
                usdz = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Use Image Spacing"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the value of UseImageSpacing to true or false respectfully.")]
        public bool UIS
        {

            get
            {

                return uis;
            }
            set
            {

                uis = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Use Moving Image Gradient"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Switch between using the fixed image and moving image gradient for computing the displacement field updates.")]
        public bool UMIG
        {

            get
            {
                return umig;
            }
            set
            {
                umig = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Smooth Displacement Field"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set whether the displacement field is smoothed (regularized)." +
       " Smoothing the displacement yields a solution elastic in nature." +
       " If Smooth Displacement Field is on, then the displacement field is smoothed with a Gaussian whose standard deviations are specified with Standard Deviation X, Y, Z")]
        public bool SmDF
        {
            get
            {

                return smDF;
            }
            set
            {
                smDF = value;
                Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("Smooth Update Field"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set whether the update field is smoothed (regularized). Smoothing the update field yields a solution viscous in nature." +
        " If Smooth Update Field is on, then the update field is smoothed with a Gaussian whose standard deviations are specified with Update Field Standard Deviation X, Y, Z.")]
        public bool SmUF
        {
            get
            {

                return smUF;

            }
            set
            {
                smUF = value;
                Invalidate();

            }
        }

        [System.ComponentModel.DisplayName("Number of Iterations"),
        System.ComponentModel.Category("Node"), System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Number of iterations run.")]
        public int NumI
        {
            get
            {

                return numI;
            }
            set
            {
                numI = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Declares the port names "Fixed", "Moving" and "Out"; Evaluate looks the ports up by
        /// these exact strings.
        /// </summary>
        public NodeRegistrationDemons()
                : base()
        {
            Name = "Demons Registration";
            NodeVersion = "0.1";
            ToolTip = "Deformably register two images using the demons algorithm that register two images" +
            " by computing the displacement field which will map a moving image onto a fixed image.";

            AddInput<Image4DFloat>("Fixed");
            AddInput<Image4DFloat>("Moving");
            AddOutput<Image4DVector3>("Out");
            this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }



        /// <summary>
        /// Converts both inputs to per-time-point ITK images, registers each moving time point in
        /// order, and collects the displacement fields in resultImageITK in the same order. Those
        /// fields are then copied into a vector image shaped like the moving input.
        /// </summary>
        public override void Evaluate()
        {

            // cancel ensures Abort is sent to the filter only once, and it stops the time-point
            // loop. exceptionMessage carries a failure out of the worker thread.
            bool cancel = false;
            string exceptionMessage = null;

            Image4DFloat movingImage = Inputs["Moving"].GetValue<Image4DFloat>();
            Image4DFloat fixedImage = Inputs["Fixed"].GetValue<Image4DFloat>();

            List<Image> t_MovingImageList = new List<Image>();
            List<Image> t_FixedImageList = new List<Image>();

            List<Image> resultImageITK = new List<Image>();

            // Each time index t becomes its own ITK image, so each registration is a 3D problem.
            for (Int32 t = 0; t < movingImage.SizeT; t++)
                t_MovingImageList.Add(movingImage.ToItkImage(t));

            for (Int32 t = 0; t < fixedImage.SizeT; t++)
                t_FixedImageList.Add(fixedImage.ToItkImage(t));

            // The run count follows the moving image only. Each time point gets an equal share of
            // the 0–100 progress range; for example, 4 time points give a stepSize of 25.
            int noRuns = t_MovingImageList.Count;
            double stepSize = 100.0 / noRuns;
            int currentRun = 0;
            //ITK Registration:


            DemonsRegistrationFilter demonsFilter = new DemonsRegistrationFilter();

            // Set the register filter settings
            demonsFilter.SetIntensityDifferenceThreshold(idt);
            // Properties and fields are interchangeable here, because each getter just returns its
            // field.
            demonsFilter.SetMaximumError(MaxErr);
            demonsFilter.SetMaximumKernelWidth((uint)MaxKW);
            demonsFilter.SetMaximumRMSError(MaxRErr);
            demonsFilter.SetNumberOfIterations((uint)NumI);
            demonsFilter.SetSmoothDisplacementField(SmDF);
            demonsFilter.SetSmoothUpdateField(SmUF);
            demonsFilter.SetStandardDeviations(new VectorDouble(new double[] { SDX, SDY, SDZ }));
            demonsFilter.SetUpdateFieldStandardDeviations(new VectorDouble(new double[] { USDX, USDY, USDZ }));
            demonsFilter.SetUseImageSpacing(UIS);
            demonsFilter.SetUseMovingImageGradient(UMIG);

            // Fix is declared outside the loop and captured by the thread lambda. This works
            // because the loop waits for the thread to end before it reassigns Fix.
            Image Fix = new Image();
            int imageIndex = 0;
            foreach (Image image in t_MovingImageList)
            {
                // A fixed image with exactly one time point is the target for every moving time
                // point; otherwise moving time point i is registered to fixed time point i.
                if (t_FixedImageList.Count == 1)
                    Fix = t_FixedImageList[0];
                else
                    Fix = t_FixedImageList[imageIndex];


                // Execute runs off the calling thread so that the loop below can keep reporting
                // progress and react to Aborting while ITK works.
                Thread thr = new Thread(() =>
                {
                    {
                        try
                        {
                            resultImageITK.Add(demonsFilter.Execute(Fix, image));
                        }
                        catch (Exception e)
                        {
                            // Only the message is kept; the polling thread rethrows it as a new
                            // Exception once the worker has ended.
                            exceptionMessage = e.Message;
                        }
                    }
                });
                thr.Start();
                // Polls until the worker finishes, including the case where it finishes early
                // because of Abort.
                while (thr.IsAlive)
                {
                    Thread.Sleep(200);
                    // Progress is the share of completed runs plus the fraction of the current
                    // run. With stepSize 25, currentRun 2 and a filter progress of 0.5, it reports
                    // 0.5*25 + 2*25 = 62.5.
                    SetRunProgress((demonsFilter.GetProgress() * stepSize) + (currentRun * stepSize));
                    // Abort is requested at most once per evaluation. The loop keeps waiting until
                    // the filter actually returns.
                    if (Aborting && !cancel)
                    {
                        cancel = true;
                        demonsFilter.Abort();
                    }

                }

                // After an abort the remaining time points are not run and no output is built.
                if (exceptionMessage != null) throw new Exception(exceptionMessage);
                if (cancel) break;

                // imageIndex selects the paired fixed time point; currentRun feeds the progress
                // offset. Both advance only after a run succeeds.
                imageIndex++;
                currentRun++;


            }
            // An aborted evaluation leaves the output unset and does not call SetAllOutputsReady.
            if (cancel) return;
            // CloneEmpty takes the geometry from the moving image, and the per-time-point fields
            // are copied in as 64-bit vectors in time order.
            Image4DVector3 movingImageResult = Image4D.CopyVoxelsAsVector64(Image4DVector3.CloneEmpty(movingImage), resultImageITK);

            Outputs["Out"].SetValue(movingImageResult);
            SetAllOutputsReady();
        }
    }
}
