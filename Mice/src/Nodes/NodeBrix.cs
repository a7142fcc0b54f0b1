/*
 * Fits a modified Brix pharmacokinetic model to each voxel's dynamic signal and writes per-voxel
 * maps of A, Kel, Kep and the residual norm. Evaluate checks that the signal, the single-frame
 * baseline and the optional mask agree in 3D size, and converts frame time offsets to minutes. It
 * then creates a VoxelWorkerBrix, in parallel, for each voxel that passes the mask and is not all
 * zero. The worker turns the signal into relative enhancement against the baseline, can derive a
 * starting A from the first three points, and minimises the squared residual with a Nelder-Mead
 * search. Its results are copied into the output images.
 */
using Mice.Types;
using System;
using System.Linq;
using System.Threading.Tasks;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Mathematics.Optimization;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeBrix : Node
    {
        /// <summary>
        /// When true, each voxel's starting A comes from a least-squares slope through its first
        /// three points instead of AGuess; A is a fitted parameter either way.
        /// </summary>
        private bool useGuess;
        /// <summary>
        /// Starting values for the Nelder-Mead search; Kel and Kep are in 1/min because the time
        /// axis is converted to minutes before fitting.
        /// </summary>
        private double aGuess;
        private double kelGuess;
        private double kepGuess;

        [DisplayName("Guess A per voxel")]
        [Category("Initial Guess")]
        [Browsable(true)]
        [Description("Allow A to be a fitting parameter per voxel (TRUE) or assume a sptially constant A (FALSE).")]
        public bool UseGuess
        {
            get { return useGuess; }
            set 
            { 
                useGuess = value;
                Invalidate();
            }
        }

        [DisplayName("A")]
        [Category("Initial Guess")]
        [Browsable(true)]
        [Description("Amplitude parameter.")]
        public double AGuess
        {
            get { return aGuess; }
            set 
            { 
                aGuess = value;
                Invalidate();
            }
        }

        [DisplayName("Kel (min\u00AF\u00B9)")]
        [Category("Initial Guess")]
        [Browsable(true)]
        [Description("Contrast elimination rate.")]
        public double KelGuess
        {
            get { return kelGuess; }
            set
            {
                kelGuess = value;
                Invalidate();
            }
        }

        [DisplayName("Kep (min\u00AF\u00B9)")]
        [Category("Initial Guess")]
        [Browsable(true)]
        [Description("Contrast extraction rate.")]
        public double KepGuess
        {
            get { return kepGuess; }
            set
            {
                kepGuess = value;
                Invalidate();
            }
        }

        public NodeBrix()
        {
            Name = "Brix";
            NodeVersion = "0.1";

            AddInput<Image4DFloat>("Signal");
            AddInput<Image4DFloat>("Baseline");
            AddInputOptional<Image4DBool>("Mask");

            AddOutput<Image4DFloat>("A");
            AddOutput<Image4DFloat>("Kel");
            AddOutput<Image4DFloat>("Kep");
            AddOutput<Image4DFloat>("Residual Norm");

            References.Add("H. T. Ma, J. F. Griffith, D. K. Yeung, and P. C. Leung, “Modified brix model analysis of bone perfusion in subjects of varying bone mineral density,” J. Magn. Reson. Imaging, vol. 31, no. 5, pp. 1169–1175, May 2010");
            ToolTip = "Calculates pharmacokinetic maps using a modified Brix model with the assumption that signal enhancement is linearly dependent on contrast agent (CA) concentration. The model is given by"
                    +"<br><br>S(t)/S(0) = 1+A*kep/(kel-kep)*(exp(-kep*t)-exp(-kel*t))"
                    +"<br><br>in which S(t) is the dynamic signal and S(0) is the baseline signal."
                    +"<br><br>Two imputs are required: A baseline signal and a dynamic signal.These must correspond to data acquisition sequences with identical settings(except number of frames). An optional mask can also be provided to limit the calculations to a region."
                    +"<br><br>Produces a pharmacokinetic maps A[arb.unit], kel[min - 1] and kep[min - 1]." +
                    "";

            //Setting default initial guess
            AGuess = 1;
            KelGuess = 0.1;
            KepGuess = 2.5;
            UseGuess = true;
        }

        public override void Evaluate()
        {
            Image4DFloat signal = Inputs["Signal"].GetValue<Image4DFloat>();
            Image4DFloat baseline = Inputs["Baseline"].GetValue<Image4DFloat>();

            Image4DFloat outputA = signal.CloneEmpty3D("A");
            Image4DFloat outputKel = signal.CloneEmpty3D("Kel");
            Image4DFloat outputKep = signal.CloneEmpty3D("Kep");
            Image4DFloat outputResidual = signal.CloneEmpty3D("Residual");
            Image4DBool mask = null;

            if (!signal.IsSizeCompatible3D(baseline))
            {
                throw new Exception("Signal matrix size not compatible with baseline data.");
            }

            if (baseline.SizeT>1)
            {
                throw new Exception("Baseline data can't be a dynamic series.");
            }

            // Holds each frame's time offset in minutes, so the fitted rates come out per minute.
            double[] time = new double[signal.TimeOffset.Length];

            bool useMask = Inputs["Mask"].HasConnectedNodes();

            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!mask.IsSizeCompatible3D(signal))
                {
                    throw new Exception("Mask size not compatible with image data.");
                }
            }

            //Convert time offset to minutes
            for (int t = 0; t < signal.TimeOffset.Length; t++)
            {
                time[t] = signal.TimeOffset[t].TotalMinutes;
            }

            SetMaxProgressSteps(outputA.Count);

            Parallel.For(0, outputA.Count, (i, state) =>
            {
                // Indices run over one 3D frame's voxel count, and GetVoxelTimeVector gathers
                // voxel i's values across time.
                Vector<double> voxel = (Vector<double>)signal.GetVoxelTimeVector(i);
                if (!useMask || mask[i])
                {
                    // Voxels whose values are all zero are skipped, as are voxels outside the
                    // mask; both keep the empty value of the output images.
                    if (voxel.Max() != 0 || voxel.Min() != 0)
                    {
                        // A new initial-guess vector is created per voxel because the worker may
                        // overwrite its first element with that voxel's own estimate.
                        VoxelWorkerBrix worker = new VoxelWorkerBrix(time, baseline[i], voxel,
                                                                     Vector.Create(AGuess, KelGuess, KepGuess),
                                                                     UseGuess);
                        worker.Run();
                        outputA[i] = (float)worker.A;
                        outputKel[i] = (float)worker.Kel;
                        outputKep[i] = (float)worker.Kep;
                        // The worker stores a sum of squares, so its square root is written as the
                        // residual norm.
                        outputResidual[i] = (float)Math.Sqrt(worker.Residual);
                    }
                }

                // Break lets iterations already running and lower-indexed ones complete, so part
                // of the maps may still be filled after an abort.
                if (Aborting)
                {
                    state.Break();
                }
                ProgressStep();
            });

            Outputs["A"].SetValue(outputA);
            Outputs["Kel"].SetValue(outputKel);
            Outputs["Kep"].SetValue(outputKep);
            Outputs["Residual Norm"].SetValue(outputResidual);

            SetAllOutputsReady();
        }
    }

    /// <summary>
    /// Fits one voxel. The constructor prepares the normalised signal and the optimiser, and Run
    /// performs the search and copies a converged solution into A, Kel, Kep and Error.
    /// </summary>
    class VoxelWorkerBrix
    {
        private Vector<double> time;
        private Vector<double> Signal;               //The signal vector
        private Vector<double> Result;
        /// <summary>
        /// Baseline value the signal was normalised by.
        /// </summary>
        private double C0;
        private NelderMeadOptimizer nm;

        public double A;
        public double Kel;
        public double Kep;
        /// <summary>
        /// Error is the optimiser's estimated error. Residual is overwritten by every Cost call, so
        /// it holds the sum of squares of the last guess evaluated.
        /// </summary>
        public double Error;
        public double Residual;

        public VoxelWorkerBrix(double[] timeVector, double InitialConc, Vector<double> signal, Vector<double> initialGuess, bool useGuess)
        {
            //Result vars
            A = 0; Kel = 0; Kep = 0;

            //Convert timeVector to a dynamic vector
            C0 = InitialConc;
            time = timeVector;
            // Normalisation below works on the Clone result rather than on the vector passed in.
            Signal = signal.Clone();
            Result = Vector.Create(Signal.Length);
            // Converts to relative enhancement (S - S0)/S0, matching S(t)/S(0) - 1 in the model;
            // for example, a baseline of 200 and a signal of 300 give 0.5. A zero baseline makes
            // every element non-finite.
            for (int i = 0; i < Signal.Length; i++)
            {
                Signal[i] = (Signal[i] - InitialConc) / InitialConc;
            }

            // Needs at least three time points. The three-row, one-column system t*a = signal has
            // no intercept, so its solution is the slope through the origin, which becomes the
            // starting A.
            if (useGuess)
            {
                //Solve AP model for the first 3 datapoints to create a better initial guess
                Vector<double> APsignal = new double[] { Signal[0], Signal[1], Signal[2] };    //Create a signal vector where all elements behind the number of datapoints are removed
                Matrix<double> temp = Matrix.Create(APsignal.Length, 1);
                temp[Range.All, 0] = Vector.Create(timeVector[0], timeVector[1], timeVector[2]);       //Create an array from the time vector only using the three first points
                LeastSquaresSolver<double> solver = new LeastSquaresSolver<double>(temp, APsignal);
                lock (solver)       //To prevent errors when using parallel processing
                {
                    solver.Solve();
                }
                initialGuess[0] = solver.Solution[0];
            }

            nm = new NelderMeadOptimizer();
            nm.SolutionTest.AbsoluteTolerance = 0.00001;
            nm.ObjectiveFunction = Cost;
            nm.ExtremumType = ExtremumType.Minimum;
            nm.InitialGuess = initialGuess;
            // Three dimensions match the parameter order A, Kel, Kep used by Cost and Run.
            nm.Dimensions = 3;
        }

        public void Run()
        {
            Vector<double> result = nm.FindExtremum();

            // Without reported convergence, A, Kel and Kep stay at the zeros set in the
            // constructor and Error keeps its default.
            if (nm.Status == AlgorithmStatus.Converged)
            {
                A = result[0];
                Kel = result[1];
                Kep = result[2];

                Error = nm.EstimatedError;
            }
        }

        private double Cost(Vector<double> guess)
        {
            //Constants
            double A = guess[0];
            double Kel = guess[1];
            double Kep = guess[2];

            // With the default guess A=1, Kel=0.1, Kep=2.5, F = 2.5/(0.1-2.5) ≈ -1.042; at t=1 the
            // bracket is 0.082-0.905 = -0.823, so the model predicts about 0.857. When Kel equals
            // Kep the divisor is zero and F is not finite.
            double F = (A * Kep) / (Kel - Kep);

            double residual = 0;  //The cumulative squared residual
            double r = 0;

            // Assumes time has at least as many entries as Signal; both come from the same frames.
            for (int i = 0; i < Signal.Length; i++)
            {
                r = Signal[i] - F * (Math.Exp(-Kep * time[i]) - Math.Exp(-Kel * time[i]));
                residual += r * r;
            }

            Residual = residual;

            return residual;
        }
    }
}
