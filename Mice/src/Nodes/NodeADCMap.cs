/*
 * Fits, for each voxel of a diffusion series, the decay S = S0·exp(−b·ADC), taking one b-value per
 * frame from the "BValue" metadata entry, and writes ADC times 10^6 and S0 into two single-volume
 * outputs. Evaluate hands the series to Calculate, which reads the b-values once and then fits
 * voxels in a parallel loop. Each voxel first gets a log-linear least-squares fit. In Linear mode
 * that fit is the result; in NonLinear mode it only seeds a bounded ADCCurve fit. An optional mask
 * and a minimum-signal test decide which voxels are fitted at all.
 */
using Extreme.Mathematics;
using Extreme.Mathematics.Curves;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Statistics;
using Mice.Types;
using System;
using System.ComponentModel;
using System.Linq;

namespace Mice.Nodes
{
    class NodeADCMap : Node
    {
        public enum ADCMethod { Linear, NonLinear }
        /// <summary>
        /// Defaults to Linear, the enum's first member, until the Method property is set.
        /// </summary>
        ADCMethod method;

        [DisplayName("Method")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Use a linearized or a nonlinear fitting model. When selecting a nonlinear model, equation (1) is fit directly with a square loss term. In the linearized case the data is transformed using a logarithm to yield a linear system of equations")]
        public ADCMethod Method
        {
            get { return method; }
            set
            {
                method = value;
                Invalidate();
            }
        }
        public NodeADCMap()
        {
            Name = "ADC Map";
            NodeVersion = "0.1";

            ToolTip = "Calculates an ADC map based on diffusion weighted images. At least 2 images are required and b-values are automatically extracted from the images. An optional mask can also be provided to limit the calculations to a region." +
            "<br><br>" +
            "Two methods can be used in the calculation of the ADC map; a linear(fast) method and a nonlinear(slower) method." +
            "Typically both methods give good results but the linear method involves taking the logarithm of a signal before fitting parameters and will therefore not treat noise optimally. Consequently, for lower SNR data the nonlinear method is to be preferred." +
            "<br><br>" +
            "Produces a ADC map in units [mm^2/s] and a signal map.";

            References.Add("M. A. Bernstein, K. F. King, and X. J. Zhou, Handbook of MRI Pulse Sequences. Amsterdam: Elsevier Academic Press, pp. 830 - 53, 2004.");

            AddInput<Image4DFloat>("B-Value Series");
            AddInputOptional<Image4DBool>("Mask");
            AddOutput<Image4DFloat>("ADC");
            AddOutput<Image4DFloat>("Signal");
        }

        public override void Evaluate()
        {
            Calculate(Inputs["B-Value Series"].GetValue<Image4DFloat>());

            SetAllOutputsReady();
        }

        void Calculate(Image4DFloat input)
        {
            Image4DFloat resultAdc = input.CloneEmpty3D("ADC Map"); //[10^-6 mm^2/s]
            Image4DFloat resultSignal = input.CloneEmpty3D("ADC Signal");
            Image4DBool mask = new Image4DBool();

            // A single frame gives one equation for the two unknowns log(S0) and ADC, so the voxel
            // fit cannot be solved.
            if (input.SizeT < 2)
                throw new Exception("Need at least two frames of b-value data."); ;

            bool useMask = Inputs["Mask"].HasConnectedNodes();
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!mask.IsSizeCompatible4D(resultAdc))
                    throw new Exception("Mask size not compatible with image data.");
                useMask = true;
            }

            // b-values are kept in frame order, so entry f lines up with frame f of every voxel's
            // signal vector and with row f of the design matrix.
            Vector<double> bValues = Vector.Create<double>(input.SizeT);
            for (int b = 0; b < input.SizeT; b++)
                bValues[b] = input.Metadata.GetValue<double>("BValue", b);
            // Bounds apply only in NonLinear mode; the all-zero lower bound keeps the fitted ADC
            // and S0 from going negative, and the upper bound leaves them unlimited.
            Vector<double> UpperBound = Vector.Create(new double[] { Double.PositiveInfinity, Double.PositiveInfinity, Double.PositiveInfinity, Double.PositiveInfinity });
            Vector<double> LowerBound = Vector.Create(new double[4]);

            SetMaxProgressSteps(resultAdc.Count);
            // frameIndexes[f] + i addresses voxel i inside frame f, so one volume-sized index i
            // reaches the voxel in every frame.
            int[] frameIndexes = input.GetStartIndexAllFrames();
            // i runs over the voxels of one volume, and each iteration writes only resultAdc[i]
            // and resultSignal[i], so iterations never write the same element.
            System.Threading.Tasks.Parallel.For(0, resultAdc.Count, (i, state) =>
            {
                ProgressStep();

                // A new fitter in each iteration keeps parallel voxels from sharing fitter state.
                NonlinearCurveFitter fitter = new NonlinearCurveFitter();

                bool ok = true;
                if (!useMask || mask[i])
                {
                    Vector<double> b = Vector.Create<double>(input.SizeT);
                    // Rows model log(S_f) = 1·log(S0) − b_f·ADC: column 0 is all ones and column 1
                    // holds −b. For b = 0 and 1000 with signals 1000 and 368, the logs are 6.908
                    // and 5.908, giving Solution[1] = 0.001 and a stored ADC of 1000.
                    Matrix<double> A = Matrix.Create<double>(input.SizeT, 2, MatrixElementOrder.ColumnMajor);
                    A.SetValue(1.0);
                    A[Range.All, 1] = -bValues[Range.All];

                    for (int f = 0; f < input.SizeT; f++)
                    {
                        // Any frame below 30 drops the whole voxel, leaving its outputs as
                        // CloneEmpty3D made them; it also keeps Vector.Log away from zero and
                        // negative signals.
                        if (input[frameIndexes[f] + i] < 30)
                        {
                            ok = false;
                            break;
                        }
                        b[f] = input[frameIndexes[f] + i];
                    }
                    if (ok)
                    {
                        var ls = new LeastSquaresSolver<double>(A, Vector.Log(b));// transform[data] = transform[-b D + log(S)]
                        ls.SolutionMethod = LeastSquaresSolutionMethod.SingularValueDecomposition;
                        ls.Solve();

                        if (method == ADCMethod.NonLinear)
                        {
                            // A negative linear slope is clamped to 0 so the starting ADC lies
                            // within the zero lower bound.
                            double ADCinit = (ls.Solution[1] > 0) ? ls.Solution[1] : 0;
                            fitter.Curve = new ADCCurve(ADCinit, Math.Exp(ls.Solution[0]));
                            fitter.XValues = bValues;
                            fitter.YValues = b; //original data
                            fitter.WeightVector = null;
                            fitter.Optimizer.UpperBounds = UpperBound;
                            fitter.Optimizer.LowerBounds = LowerBound;
                            // A failed fit does not throw; the voxel keeps the best parameters
                            // found, so the rest of the evaluation continues.
                            fitter.Optimizer.ThrowExceptionOnFailure = false;
                            fitter.Fit();

                            // Parameters[0] is ADC and Parameters[1] is S0, in the order ADCCurve
                            // sets them.
                            resultAdc[i] = (float)(fitter.BestFitParameters[0] * 1000000); //[10^-6 mm2/s]
                            resultSignal[i] = (float)fitter.BestFitParameters[1];
                        }
                        else
                        {
                            // In Linear mode a slope of zero or less leaves the voxel unwritten
                            // rather than storing a non-positive ADC.
                            if (ls.Solution[1] > 0)
                            {
                                resultAdc[i] = (float)(ls.Solution[1] * 1000000); //[10^-6 mm2/s]
                                resultSignal[i] = (float)Math.Exp(ls.Solution[0]);
                            }
                        }
                    }
                }
                // Break stops new higher-index voxels from starting while running ones finish, so
                // on abort the outputs below are still published with whatever voxels were done.
                if (Aborting) state.Break();
            });
            Outputs["ADC"].SetValue(resultAdc);
            Outputs["Signal"].SetValue(resultSignal);
        }
    }
    /// <summary>
    /// Model S0·exp(−x·ADC) with x the b-value, Parameters[0] = ADC and Parameters[1] = S0; the
    /// fitter moves both parameters.
    /// </summary>
    class ADCCurve : NonlinearCurve
    {
        public ADCCurve(double adc, double s0)
          : base(2)
        {
            Parameters[0] = adc;
            Parameters[1] = s0;
        }

        public override double ValueAt(double x)
        {
            return Parameters[1] * Math.Exp(-x * Parameters[0]);
        }

        /// <summary>
        /// Derivative with respect to the b-value x, −ADC·S0·exp(−x·ADC).
        /// </summary>
        public override double SlopeAt(double x)
        {
            return -Parameters[0] * (Parameters[1] * Math.Exp(-x * Parameters[0]));
        }

        /// <summary>
        /// Gradient with respect to the parameters that the fitter uses: ∂/∂ADC = −x·S0·e and ∂/∂S0
        /// = e, where e = exp(−x·ADC).
        /// </summary>
        public override void FillPartialDerivatives(double x, DenseVector<double> derivatives)
        {
            var e = Math.Exp(-x * Parameters[0]);
            derivatives[0] = -x * e * Parameters[1];
            derivatives[1] = e;
        }
    }
}
