/*
 * Fits a two-compartment diffusion model per voxel, holding each voxel's ADC and S0 fixed at the
 * values from the ADC Map node's ADC and Signal outputs. Only a perfusion coefficient and its
 * fraction are fitted. Evaluate passes the three inputs to Calculate, which checks their 3D sizes,
 * reads one b-value per frame from metadata and fits IVIMCurve for each voxel in a parallel loop.
 * It writes perfusion, fraction and the residual norm into three single-volume maps, and an
 * optional mask restricts which voxels are fitted.
 */
using Extreme.Mathematics;
using Extreme.Mathematics.Curves;
using Extreme.Mathematics.LinearAlgebra;
using Mice.Types;
using System;
using System.Threading.Tasks;

namespace Mice.Nodes
{
    class NodeADCPerfusion : Node
    {
        /// <summary>
        /// Set at the start of each Calculate call and only read inside its parallel loop.
        /// </summary>
        bool useMask;

        public NodeADCPerfusion()
        {
            Name = "ADC Perfusion";
            NodeVersion = "0.1";
            AllowInMenu = false;

            AddInput<Image4DFloat>("ADC Map");
            AddInput<Image4DFloat>("B-Value Series");
            AddInput<Image4DFloat>("Signal");
            AddInputOptional<Image4DBool>("Mask");
            AddOutput<Image4DFloat>("Perfusion");
            AddOutput<Image4DFloat>("Perfusion Fraction");
            AddOutput<Image4DFloat>("Residuals");
        }

        public override void Evaluate()
        {
            Calculate(Inputs["ADC Map"].GetValue<Image4DFloat>(), Inputs["B-Value Series"].GetValue<Image4DFloat>(), Inputs["Signal"].GetValue<Image4DFloat>());

            SetAllOutputsReady();
        }

        void Calculate(Image4DFloat adcMap, Image4DFloat bValsMap, Image4DFloat signalMap)
        {
            // Only the 3D extents are compared, since the b-value series has many frames while the
            // ADC and Signal maps are single volumes.
            if (!adcMap.IsSizeCompatible3D(bValsMap) || !adcMap.IsSizeCompatible3D(signalMap))
                throw new Exception("Matrix size not compatible.");

            Image4DFloat resultPer = adcMap.CloneEmpty3D("Perfusion Map");
            Image4DFloat resultPerFrac = adcMap.CloneEmpty3D("Perfusion Fraction Map");
            Image4DFloat residual = adcMap.CloneEmpty3D("Residuals");
            Image4DBool mask = new Image4DBool();

            useMask = Inputs["Mask"].HasConnectedNodes();
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!mask.IsSizeCompatible3D(adcMap))
                    throw new Exception("Mask size not compatible with image data.");
            }

            Vector<double> bValues = Vector.Create<double>(bValsMap.SizeT);
            for (int b = 0; b < bValsMap.SizeT; b++)
                bValues[b] = bValsMap.Metadata.GetValue<double>("BValue", b);

            // Both fitted parameters, perfusion in mm^2/s and fraction, are held in the range 0 to
            // 1.
            Vector<double> UpperBound = Vector.Create(new double[] { 1, 1 });
            Vector<double> LowerBound = Vector.Create(new double[2]);

            SetMaxProgressSteps(adcMap.Count);
            int[] frameIndexes = bValsMap.GetStartIndexAllFrames();
            // i indexes one volume's voxels; frameIndexes[f] + i reaches the same voxel in frame f
            // of the b-value series.
            System.Threading.Tasks.Parallel.For(0, adcMap.Count, (i, state) =>
            {
                ProgressStep();

                bool ok = true;
                if (!useMask || mask[i])
                {
                    // Every frame's raw signal is used, with no minimum-signal test before
                    // fitting.
                    Vector<double> bSignal = Vector.Create<double>(bValsMap.SizeT);
                    for (int f = 0; f < bValsMap.SizeT; f++)
                    {
                        bSignal[f] = bValsMap[frameIndexes[f] + i];
                    }
                    if (ok)
                    {
                        NonlinearCurveFitter fitter = new NonlinearCurveFitter();
                        // The ADC map is in 10^-6 mm^2/s, as ADC Map writes it. The starting
                        // perfusion is a tenth of the voxel's ADC and the starting fraction is 0;
                        // for example, an ADC of 1000 (0.001 mm^2/s) starts the perfusion at 0.0001.
                        fitter.Curve = new IVIMCurve(adcMap[i] * 1e-6, adcMap[i] * 1e-6 * 0.1, 0, signalMap[i]); //[units: mm^2/s, mm^2/s, a.u., a.u.]
                        fitter.XValues = bValues;
                        fitter.YValues = bSignal; //original data
                        fitter.WeightVector = null;
                        fitter.Optimizer.UpperBounds = UpperBound;
                        fitter.Optimizer.LowerBounds = LowerBound;
                        fitter.Fit();

                        // Perfusion is stored in mm^2/s without rescaling, whereas the input ADC
                        // map is in 10^-6 mm^2/s.
                        resultPer[i] = (float)fitter.BestFitParameters[0];
                        resultPerFrac[i] = (float)fitter.BestFitParameters[1];
                        // The residual map holds the norm of the fitter's residual vector for this
                        // voxel.
                        residual[i] = (float)fitter.Residuals.Norm();
                    }
                }
                if (Aborting) state.Break();
            });
            Outputs["Perfusion"].SetValue(resultPer);
            Outputs["Perfusion Fraction"].SetValue(resultPerFrac);
            Outputs["Residuals"].SetValue(residual);
        }
    }
    /// <summary>
    /// Model S0·[f·exp(−b·(D*+ADC)) + (1−f)·exp(−b·ADC)], with Parameters[0] = D* (perfusion) and
    /// Parameters[1] = f (fraction); ADC and S0 are plain fields the fitter leaves unchanged.
    /// </summary>
    class IVIMCurve : NonlinearCurve
    {
        public double ADC;
        public double S0;
        public IVIMCurve(double adc, double perfusion, double perfusionFraction, double s0) : base(2)
        {
            ADC = adc;
            S0 = s0;
            Parameters[0] = perfusion;
            Parameters[1] = perfusionFraction;
        }

        public override double ValueAt(double x)
        {
            return S0 * (Parameters[1] * Math.Exp(-(x * (Parameters[0] + ADC))) + ((1 - Parameters[1]) * Math.Exp(-(x * (ADC)))));
        }

        public override double SlopeAt(double x)
        {
            return S0 * (-(ADC + Parameters[0]) * Parameters[1] * Math.Exp(-x * (ADC + Parameters[0])) - (1 - Parameters[1]) * ADC * Math.Exp(-x * ADC));
        }

        /// <summary>
        /// Only the two fitted parameters get partial derivatives: ∂/∂D* = −S0·f·x·exp(−x(ADC+D*))
        /// and ∂/∂f = S0·(exp(−x(ADC+D*)) − exp(−x·ADC)).
        /// </summary>
        public override void FillPartialDerivatives(double x, DenseVector<double> f)
        {
            f[0] = S0 * (-Parameters[1] * x * Math.Exp(-x * (ADC + Parameters[0])));
            f[1] = S0 * (Math.Exp(-x * (ADC + Parameters[0])) - Math.Exp(-x * ADC));
        }
    }
}
