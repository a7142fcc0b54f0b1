/*
 * Builds a population-average arterial input function and shifts it in time to match bolus arrival
 * in a dynamic series. The function is two Gaussian peaks plus a sigmoid-gated exponential tail,
 * scaled by 1/(1−Hct). Evaluate averages the series over the mask, or the whole image, then sets
 * the first frame to zero and scales the peak to 1. EstimateBAT resamples that curve on a grid of
 * dt seconds and tries every delay on the grid, fitting a linear Kety model against the delayed
 * AIF each time. It keeps the delay with the smallest normalized residual norm. The AIF and search
 * settings live in p and pBAT, exposed through properties that call Invalidate.
 */
using Extreme.Mathematics;
using Extreme.Mathematics.Curves;
using Mice.Types;
using Mice.Utility.Application;
using System;
using System.ComponentModel;
using System.Linq;

namespace Mice.Nodes
{
    internal class NodeParkerStandardAIF : Node
    {
        #region Parameters 

        // Setup parameter object
        AIFParameters p = new AIFParameters();
        /// <summary>
        /// Search settings read by EstimateBAT: grid step, fit window and the Kety model used for
        /// each trial fit.
        /// </summary>
        BATParameters pBAT = new BATParameters();


        /// <summary>
        /// In Cb, A1 is divided by Sigma1·√(2π), so it sets the area under the main peak rather
        /// than its height.
        /// </summary>
        [DisplayName("Peak amplitude, A1, [mM]")]
        [Category("AIF parameters")]
        [Description("The amplitude of the main peak")]
        [Browsable(true)]
        public double A1
        {
            get { return p.A1; }
            set { p.A1 = value; Invalidate(); }
        }

        [DisplayName("Peak width, Sigma1, [min]")]
        [Category("AIF parameters")]
        [Description("The width (standard deviation) of the main peak")]
        [Browsable(true)]

        public double Sigma1
        {
            get { return p.Sigma1; }
            set { p.Sigma1 = value; Invalidate(); }
        }

        [DisplayName("Peak time, T1, [min]")]
        [Category("AIF parameters")]
        [Description("The time at the center of the main peak")]
        [Browsable(true)]
        public double T1
        {
            get { return p.T1; }
            set { p.T1 = value; Invalidate(); }
        }

        [DisplayName("Recirculation peak amplitude, A2, [mM]")]
        [Category("AIF parameters")]
        [Description("The amplitude of the recirculation peak")]
        [Browsable(true)]
        public double A2
        {
            get { return p.A2; }
            set { p.A2 = value; Invalidate(); }
        }

        [DisplayName("Recirculation peak width, Sigma2, [mM]")]
        [Category("AIF parameters")]
        [Description("The width (standard deviation) of the recirculation peak")]
        [Browsable(true)]
        public double Sigma2
        {
            get { return p.Sigma2; }
            set { p.Sigma2 = value; Invalidate(); }
        }

        [DisplayName("Reciruclation peak time, T2, [min]")]
        [Category("AIF parameters")]
        [Description("The time at the center of the recirculation peak")]
        [Browsable(true)]
        public double T2
        {
            get { return p.T2; }
            set { p.T2 = value; Invalidate(); }
        }

        /// <summary>
        /// Alpha scales the tail term Alpha·exp(−Beta·t)/(1+exp(−s·(t−Tau))) in Cb.
        /// </summary>
        [DisplayName("Tail amplitude, Alpha, [mM]")]
        [Category("AIF parameters")]
        [Description("The amplitude of the concentration in the tail.")]
        [Browsable(true)]
        public double Alpha
        {
            get { return p.Alpha; }
            set { p.Alpha = value; Invalidate(); }
        }


        [DisplayName("Tail drop-off, Beta, [min⁻¹]")]
        [Category("AIF parameters")]
        [Description("The rate with which the tail concentration drops of.")]
        [Browsable(true)]
        public double Beta
        {
            get { return p.Beta; }
            set { p.Beta = value; Invalidate(); }
        }

        /// <summary>
        /// Larger s sharpens the sigmoid rise at Tau; with the default 38.078, at t = Tau + 0.1 the
        /// gate factor is 1/(1+e^−3.81) ≈ 0.98.
        /// </summary>
        [DisplayName("Tail raise, s, [min⁻¹]")]
        [Category("AIF parameters")]
        [Description("The speed with which the tails raises at the arrival of the bolus.")]
        [Browsable(true)]
        public double s
        {
            get { return p.s; }
            set { p.s = value; Invalidate(); }
        }

        [DisplayName("Tail delay time, tau, [min]")]
        [Category("AIF parameters")]
        [Description("The tail raise delay.")]
        [Browsable(true)]
        public double Tau
        {
            get { return p.Tau; }
            set { p.Tau = value; Invalidate(); }
        }

        /// <summary>
        /// Cp divides by 1 − Hct, so the default 0.42 multiplies blood concentration by about 1.72;
        /// Hct must stay below 1 for a finite positive factor.
        /// </summary>
        [DisplayName("Large vessel Hematocrit, Hct")]
        [Category("AIF parameters")]
        [Description("The Hematocrit.")]
        [Browsable(true)]
        public double Hct
        {
            get { return p.Hct; }
            set { p.Hct = value; Invalidate(); }
        }

        // BAT data estimation

        [DisplayName("Search timestep [s]")]
        [Category("BAT parameters")]
        [Description("The BAT search time step.")]
        [Browsable(true)]
        public double dt
        {
            // Stored in seconds; EstimateBAT divides it by 60 wherever it is combined with
            // minute-based times.
            get { return pBAT.dt; }
            set { pBAT.dt = value; Invalidate(); }
        }

        [DisplayName("Duration of fit [min]")]
        [Category("BAT parameters")]
        [Description("The duration (after bolus arrival) during which the fit should be performed.")]
        [Browsable(true)]
        public double fitDuration
        {
            // In minutes; EstimateBAT turns it into 60·fitDuration/dt samples, so 2 min at a 2 s
            // step is 60 samples.
            get { return pBAT.fitDuration; }
            set { pBAT.fitDuration = value; Invalidate(); }
        }

        [DisplayName("Fitting model")]
        [Category("BAT parameters")]
        [Description("The model used in the fitting.")]
        [Browsable(true)]
        public KetyModel fittingModel
        {
            // Model passed to LinearKetyModelEstimator in every trial fit of the delay search.
            get { return pBAT.model; }
            set { pBAT.model = value; Invalidate(); }
        }

        #endregion

        #region Results 
        /// <summary>
        /// Result of EstimateBAT. BAT is the chosen AIF delay in minutes, and DynamicStartTime is
        /// the grid time just before the delayed AIF first exceeds 0.1% of its peak. Cp is the
        /// delayed AIF sampled at the frame times.
        /// </summary>
        private class BolusArrivalTimeEstimate
        {
            public double BAT;
            public double DynamicStartTime;
            public Vector<double> Cp;
        }


        #endregion


        public NodeParkerStandardAIF() : base()
        {
            Name = "AIF";
            Description = "Parker Standard AIF";
            NodeVersion = "0.1";

            ToolTip = "A population based standard AIF. The bolus arrival of the AIF is adjusted to the data labeled as 'Dynamic Series'. The adjustment is made based on an average curve from the ''Dynamic Series''. The region in which the curve is averaged is:<br><br> - The supplied mask or<br> - The entire image if no mask is supplied.<br><br>To find the best bolus arrival time (BAT) an extensive search is performed with a time step given in the UI of the node. The merit function on which the best arrival time is based on is a fit to the Kety/Extended Kety model. The fit is performed for amaximum duration after the bolus arrival as indicated in the UI." +
                "<br><br>The node produces an AIF [mM] that is matched to the bolus arrival of the dynamic data. In addition, bolus arrival time and frame number are also accessible as outputs. These are useful when defining the baseline signal of a DCE-MRI scan.";

            References.Add("Parker GJ, Roberts C, Macdonald A, et al. Experimentally-derived functional form for a population-averaged high-temporal-resolution arterial input function for dynamic contrast-enhanced MRI. Magn Reson Med 2006;56:993–1000.");
            References.Add("Murase K. Efficient method for calculating kinetic parameters using T1-weighted dynamic contrast-enhanced magnetic resonance imaging. Magn Reson Med 2004;51:858–862");

            AddInput<Image4DFloat>("Dynamic Series");
            AddInputOptional<Image4DBool>("Mask");

            AddOutput<CurveCollection>("AIF");
            AddOutput<double>("Start Time");
            AddOutput<double>("Start Frame");
        }

        public override void Evaluate()
        {

            var DynImage = Inputs["Dynamic Series"].GetValue<Image4DFloat>();
            Image4DBool Mask = null;
            var useMask = Inputs["Mask"].HasConnectedNodes();

            // Fewer than three frames are rejected before any averaging or fitting.
            if (DynImage.SizeT < 3)
            {
                throw new Exception("The dynamic series must contain atleast 3 time points.");
            }

            if (useMask)
            {
                Mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!Mask.IsSizeCompatible3D(DynImage))
                {
                    throw new Exception("The mask and the dynamic data is not spatially compatible.");
                }
                // GetCtROIAverage walks the mask by flat index up to ROI.Count, which equals the
                // voxel count only for a single-volume mask.
                if (Mask.SizeT > 1)
                {
                    throw new Exception("The mask must not be a time series.");
                }
            }


            // Frame offsets copied once and used both for the fit and for the output curve
            // abscissa.
            TimeSpan[] timestamps = (TimeSpan[])DynImage.TimeOffset.Clone();
            Vector<double> CtROI = GetCtROIAverage(DynImage, Mask);

            // Shifts the first frame to zero and scales the maximum to 1, e.g. [2, 3, 6] becomes
            // [0, 1, 4] and then [0, 0.25, 1]; a flat average has maximum 0 and yields NaN values.
            CtROI -= CtROI[0];
            CtROI /= CtROI.Max();

            // Estimate BAT
            var bat_and_start = EstimateBAT(timestamps, CtROI, pBAT.dt, pBAT.fitDuration);

            // Create outputs
            var outAIF = new CurveCollection("AIF", "Time [min]", "Cp [mM]");

            // The whole output assembly counts as a single progress step.
            SetMaxProgressSteps(1);

            // Populate outdata with final b_start
            var cAIF = new Curve("AIF");
            var cCt  = new Curve("Ct average");
            // Cp holds one value per frame, because it is generated from logData, so Cp, CtROI and
            // timestamps line up index by index.
            for (int i = 0; i < bat_and_start.Cp.Length; i++)
            {
                cAIF.AddPoint(timestamps[i].TotalMinutes, bat_and_start.Cp[i]);
                cCt.AddPoint(timestamps[i].TotalMinutes, CtROI[i]);
            }

            outAIF.Curves.Add(cAIF);
            outAIF.Curves.Add(cCt);

            Outputs["AIF"].SetValue(outAIF);
            Outputs["Start Time"].SetValue(bat_and_start.DynamicStartTime);
            // First frame strictly after the start time, useful as the end of a baseline.
            Outputs["Start Frame"].SetValue(GetStartFrame(bat_and_start.DynamicStartTime, timestamps));

            ProgressStep();
            SetAllOutputsReady();
        }


        /// <summary>
        /// Returns the index of the first frame whose offset in minutes is strictly greater than
        /// startTime, or the frame count when none is. With frames at 0, 0.5 and 1.0 min and
        /// startTime 0.5, the result is 2.
        /// </summary>
        private double GetStartFrame(double startTime, TimeSpan[] timeStamps)
        {
            for (int i = 0; i < timeStamps.Length; i++)
            {
                if (timeStamps[i].TotalMinutes > startTime) { return i; }
            }
            return timeStamps.Length;
        }

        /// <summary>
        /// Resamples ct on a uniform grid of dt seconds starting at the first frame. For each delay
        /// i·dt it fits the measured curve against an AIF delayed by that amount, and keeps the
        /// delay with the lowest normalized residual norm.
        /// </summary>
        private BolusArrivalTimeEstimate EstimateBAT(TimeSpan[] timeStamps, Vector<double> ct, double dt, double fitDuration)
        {
            // Frame times in minutes, then made relative to the first frame so the grid starts at
            // zero.
            var logData = Vector.Create<double>(timeStamps.Length);
            for (int i = 0; i < logData.Length; i++)
            {
                logData[i] = timeStamps[i].TotalMinutes;
            }
            logData -= logData[0];  // Adjust baseline to zero

            // Generate AIF time vector with dt resolution in minutes
            Vector<double> AIFtimeVector = Vector.Create<double>((int)(logData[logData.Length - 1] / (dt / 60.0)));
            // Grid length is the last frame time divided by dt/60, truncated. For a last frame at
            // 5 min with dt 2 s this is 150 points, from 0 to 4.967 min, so the last frame time
            // itself is not on the grid.
            for (int i = 0; i < AIFtimeVector.Length; i++)
            {
                AIFtimeVector[i] = dt * i / 60.0;
            }
            // Interpolate the measured curve
            var curve = new PiecewiseLinearCurve(logData, ct);

            // Map the measured curve to time vector
            var AIFvalues = Vector.Create<double>(AIFtimeVector.Length);
            // Measured curve linearly interpolated onto each grid time.
            for (int i = 0; i < AIFtimeVector.Length; i++)
            {
                AIFvalues[i] = curve.ValueAt(AIFtimeVector[i]);
            }

            // Optimize
            double minRes = double.PositiveInfinity;
            // bestBAT and startTime stay 0 when no trial beats the initial infinity, e.g. a grid
            // with at most one point or NaN residuals.
            double bestBAT = 0;
            double startTime = 0;

            // Fit window in grid samples, capped at the grid length.
            var fitDataLength = (int)(60.0 * fitDuration / dt);
            if (fitDataLength > AIFtimeVector.Length)
            {
                fitDataLength = AIFtimeVector.Length;
            }

            // Save normalized residual norms for visualization
            var NormalizedResidualNorms = Vector.Create<double>(AIFtimeVector.Length - 1);

            // Trial i delays the model AIF by i grid steps, since GenerateAIF evaluates Cp(t −
            // i·dt/60); delays run up to length − 2 steps.
            for (int i = 0; i < AIFtimeVector.Length - 1; i++)
            {
                // The time window which should be used when estimating the kinetics
                var fitDataLengthCurrent = fitDataLength + i;
                // The window grows with the delay so it still spans fitDuration after the delayed
                // bolus; e.g. 60 samples at i = 10 gives 70, capped at length − 1.
                if (fitDataLengthCurrent > AIFtimeVector.Length - 1)
                {
                    fitDataLengthCurrent = AIFtimeVector.Length - 1;
                }

                // Generate data chunk
                var CurrentData = AIFvalues.GetSlice(new Range(0, fitDataLengthCurrent));
                var CurrentTimeVector = AIFtimeVector.GetSlice(new Range(0, fitDataLengthCurrent));

                // Generate AIF to fit CurrentData too
                var AIF = GenerateAIF(CurrentTimeVector, -(i * dt / 60.0));

                // Find start time
                var tAIF_bolus = FindFirstBeforeLargerThan(AIF, AIF.Max() * 0.001);
                // tAIF_bolus is the grid index just before the delayed AIF first exceeds 0.1% of
                // its maximum; when it never does, the search treats it as 0.
                if (tAIF_bolus == -1)
                {
                    tAIF_bolus = 0;
                }
                // Grid index converted to minutes from the start of the grid.
                var bolusArrivalTime = tAIF_bolus * dt / 60.0;

                // Set baseline to 0
                var baseline = CurrentData.GetSlice(new Range(0, tAIF_bolus)).Sum() / (tAIF_bolus + 1);
                // The measured samples before the AIF arrival are averaged and subtracted, so the
                // fitted tissue curve starts near zero for this delay.
                CurrentData -= baseline;

                // Fit 1,2 or 3 parameter model
                var Estimator = new LinearKetyModelEstimator(pBAT.model, CurrentTimeVector, AIF, 0);
                // Undefined value 0 is used, and only the estimator's NormalizedResidualNorm is
                // used to compare delays.
                var EstResult = Estimator.Estimate(CurrentData);

                // Save normalized residual norm for vis.
                NormalizedResidualNorms[i] = EstResult.NormalizedResidualNorm;

                // Strict less-than keeps the earliest delay when two trials tie.
                if (EstResult.NormalizedResidualNorm < minRes)
                {
                    minRes = EstResult.NormalizedResidualNorm;
                    bestBAT = i * dt / 60.0;
                    startTime = bolusArrivalTime;
                }
            }

            // Produce the best AIF
            return new BolusArrivalTimeEstimate()
            {
                BAT = bestBAT,
                DynamicStartTime = startTime,
                Cp = GenerateAIF(logData, -bestBAT)
            };
        }

        /// <summary>
        /// Sums every voxel time curve inside the ROI, or every voxel when ROI is null, and divides
        /// by the count. An ROI with no true voxels gives N = 0 and non-finite values.
        /// </summary>
        private Vector<double> GetCtROIAverage(Image4DFloat dynamicImage, Image4DBool ROI)
        {
            var CtAvg = Vector.Create<double>(dynamicImage.SizeT);
            double N = 0;

            if (ROI == null)
            {
                for (int i = 0; i < dynamicImage.CountVolume; i++)
                {
                    CtAvg.AddInPlace((Vector<double>)dynamicImage.GetVoxelTimeVector(i));
                    N++;
                }
            }
            else
            {
                // ROI.Count equals the voxel count here, because Evaluate requires a
                // single-volume, 3D-compatible mask.
                for (int i = 0; i < ROI.Count; i++)
                {
                    if (ROI[i])
                    {
                        CtAvg.AddInPlace((Vector<double>)dynamicImage.GetVoxelTimeVector(i));
                        N++;
                    }
                }
            }
            return CtAvg /= N;
        }

        /// <summary>
        /// Evaluates Cp at each time plus Offset; a negative Offset of −d delays the curve so the
        /// value at t is Cp(t − d).
        /// </summary>
        private Vector<double> GenerateAIF(Vector<double> frameTimeOffset, double Offset)
        {
            var AIF = Vector.Create<double>(frameTimeOffset.Length);
            for (int i = 0; i < AIF.Length; i++)
            {
                AIF[i] = Cp(frameTimeOffset[i] + Offset);
            }
            return AIF;
        }

        /// <summary>
        /// Converts the whole-blood model to plasma concentration using the hematocrit.
        /// </summary>
        private double Cp(double t)
        {
            return Cb(t) / (1.0 - p.Hct);
        }

        /// <summary>
        /// Sum of two area-normalized Gaussians and a gated exponential tail. At t = T1 with
        /// defaults, the first term alone is 0.809/(0.0563·2.507) ≈ 5.73.
        /// </summary>
        private double Cb(double t)
        {
            double f1 = Math.Sqrt(2.0 * Math.PI);
            return p.A1 / (p.Sigma1 * f1) * Math.Exp(-Math.Pow(t - p.T1, 2) / (2.0 * Math.Pow(p.Sigma1, 2))) +
                   p.Alpha * Math.Exp(-p.Beta * t) / (1.0 + Math.Exp(-p.s * (t - p.Tau))) +
                   p.A2 / (p.Sigma2 * f1) * Math.Exp(-Math.Pow(t - p.T2, 2) / (2.0 * Math.Pow(p.Sigma2, 2)));
        }
        /// <summary>
        /// Returns the index just before the first element strictly above the threshold, 0 when the
        /// very first element is already above it, and −1 when none is. For [0, 0, 0.5] with
        /// threshold 0.1 it returns 1.
        /// </summary>
        private int FindFirstBeforeLargerThan(Vector<double> x, double treshold)
        {

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] > treshold)
                {
                    if (i == 0)
                    {
                        return 0;
                    }
                    return i - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Default AIF parameters; times are in minutes and amplitudes in mM, matching the property
        /// display names.
        /// </summary>
        private class AIFParameters
        {
            public double Delay = 0;
            public double A1 = 0.809;
            public double A2 = 0.33;
            public double T1 = 0.17046;
            public double T2 = 0.365;
            public double Sigma1 = 0.0563;
            public double Sigma2 = 0.132;
            public double Alpha = 1.05;
            public double Beta = 0.1685;
            public double s = 38.078;
            public double Tau = 0.483;
            public double Hct = 0.42;
        }

        /// <summary>
        /// Default search settings: dt in seconds, fitDuration in minutes.
        /// </summary>
        private class BATParameters
        {
            public double dt = 2;
            public double fitDuration = 2;
            public KetyModel model = KetyModel.Extended;
    }
    }
}
