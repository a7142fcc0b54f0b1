/*
 * Estimates T2 or T2* per voxel from a series of echoes by fitting S = S0*exp(-TE/T2). Calculate
 * splits every connected image into frames, so each frame is one echo with its own EchoTime
 * metadata. It checks that the frames match in size, then fits each voxel in parallel. A
 * log-linear least squares fit always runs first; with the NonLinear method its result seeds a
 * bounded fit of T2Curve, which gives the fitter the model value and its derivatives. Only the T2
 * map is output, and voxels that are skipped or fail keep the value from CloneEmpty3D.
 */
using Mice;
using Mice.Types;
using System.ComponentModel;
using Extreme.Mathematics;
using Extreme.Mathematics.Curves;
using System;
using System.Collections.Generic;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Statistics;
using System.Threading.Tasks;


namespace Mice.Nodes
{


	internal class NodeT2Map : Node
	{
		/// <summary>
		/// Linear uses only the log-linear fit; NonLinear refines that result with a curve fit.
		/// </summary>
		public enum T2Method { Linear, NonLinear };
		T2Method method;

		[DisplayName("Method")]
		[Category("Node")]
		[Browsable(true)]
		[Description("Selects the method to use.")]
		public T2Method Method
		{
			get
			{
				return method;
			}
			set
			{
				method = value;
				Invalidate();
			}
		}

		public NodeT2Map()
		{
			Name = "T2/T2* Map";
			NodeVersion = "0.1";
			ToolTip = "Calculates a T2 or T2* map from spin echo or gradient echo data with multiple echo times. " +
				"At least two images are required, " +
				"however, more images are advised if a larger range of T2/T2* values are expected. Echo times (TE) are detected automatically " +
				"and it is required that other parameters affecting the contrast must be the same for all images. An optional mask can also be " +
				"provided to limit the calculations to a region." +
				"<br><br>Produces a T2 / T2 * map[ms], and S0 which contains all weighting that is independent of T2/T2*. " +
				"The parameter values are obtained by fitting the data to the signal equation" +
				"<br><br>S = S0*exp(-TE/T2)<br><br>in which T2 also can be T2*. Two algorithms can be applied. Either a nonlinear " +
				"algorithm that performs a nonlinear least squares fit to the data, or a linear least squares fit which fits the linear model that " +
				"results from taking the logarithm of the equation above.";

			//Inputs/outputs
			AddInputMulti<Image4DFloat>("Echo Series");
			AddInputOptional<Image4DBool>("Mask");
			AddOutput<Image4DFloat>("T2");

			//Credit references
			References.Add("P. A. Boulby and F. Rugg-Gunn, “T2: the Transverse Relaxation Time,” in Quantitative MRI of the brain: Measuring changes caused by disease, P. S. Tofts, Ed. Wiley, 2003, pp. 143–201.");
		}

		public override void Evaluate()
		{
			Calculate(Inputs["Echo Series"].GetValues<Image4DFloat>());
			SetAllOutputsReady();
		}

		private void Calculate(List<Image4DFloat> input)
		{
			List<Image4DFloat> frames = new List<Image4DFloat>();
			foreach (Image4DFloat i in input)
				frames.AddRange(i.ToFrameList());

			if(!Image4D.IsAllSizeCompatible4D(frames))
				throw new System.Exception("One ore more images are not size compatible.");


			// The output takes the first frame's 3D geometry; the flat index i below addresses
			// both it and every frame.
			Image4DFloat resultT2 = frames[0].CloneEmpty3D("T2 Map");


			Image4DBool mask = new Image4DBool();
			// Counts frames, not connected inputs, so a single multi-frame series can meet this
			// requirement.
			if (frames.Count < 2)
				throw new Exception("Need at least two images of echo times.");

			bool useMask = Inputs["Mask"].HasConnectedNodes();

			if (useMask)
			{
				mask = Inputs["Mask"].GetValue<Image4DBool>();
				if (!mask.IsSizeCompatible4D(resultT2))
					throw new Exception("Mask size not compatible with image data.");

				useMask = true;
			}

			Vector<double> echoValues = Vector.Create<double>(frames.Count);
			for (int i = 0; i < frames.Count; i++)
			{
				echoValues[i] = frames[i].Metadata.GetValue<double>("EchoTime");
			}


			Vector<double> UpperBound = Vector.Create<double>(new double[] { double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity });
			Vector<double> LowerBound = Vector.Create<double>(new double[] { 0.0, 0.0, 0.0, 0.0 });

			SetMaxProgressSteps(resultT2.Count);
			Parallel.For(0, resultT2.Count, (i, state) =>
			{
				ProgressStep();

				bool nonZero = true;
				if (!useMask || mask[i])
				{
					Vector<double> thisVector = Vector.Create<double>(frames.Count);
					Matrix<double> Amatrix = Matrix.Create<double>(frames.Count, 2, MatrixElementOrder.ColumnMajor);

					// Rows of the design matrix are [1, -TE], so solving against ln S gives
					// Solution[0] = ln S0 and Solution[1] = 1/T2.
					Amatrix.SetValue(1.0);
					Amatrix[Range.All, 1] = -echoValues[Range.All];

					for (int j = 0; j < frames.Count; j++)
					{
						// Any sample at or below zero skips the voxel, because its logarithm is
						// undefined.
						if (frames[j][i] <= 0)
						{
							nonZero = false;
							break;
						}
						thisVector[j] = (double)frames[j][i];
					}

					if (nonZero)
					{
						LeastSquaresSolver<double> LLSQ = new LeastSquaresSolver<double>(Amatrix, Vector.Log(thisVector));
						LLSQ.Solve();

						// Example: TE 10 and 20 with S 100 and 60.65 give ln S of 4.605 and 4.105,
						// Solution[1] = 0.05 and T2 = 20.
						double t2 = 1 / LLSQ.Solution[1];


						if (method == T2Method.NonLinear)
						{
							// Only linear estimates in 0 < T2 < 500 are refined; any other voxel
							// is left empty.
							if (t2 > 0 && t2 < 500.0)
							{
								NonlinearCurveFitter fitter = new NonlinearCurveFitter();
								// The curve starts from the linear T2 and the linear intercept
								// Solution[0].
								fitter.Curve = new T2Curve(t2, LLSQ.Solution[0]);
								fitter.XValues = echoValues;
								fitter.YValues = thisVector;
								fitter.WeightVector = null;

								fitter.Optimizer.UpperBounds = UpperBound;
								fitter.Optimizer.LowerBounds = LowerBound;

								// A failed fit throws, and the empty catch leaves the voxel at its
								// initial value instead of storing an unconverged result.
								fitter.Optimizer.ThrowExceptionOnFailure = true;
								try
								{
									fitter.Fit();
									resultT2[i] = (float)fitter.BestFitParameters[0];
								}
								catch { }
							}
						}
						else
						{
							if (t2 > 0 && t2 < 500.0)
								resultT2[i] = (float)t2;
						}
					}
				}

				if (Aborting)
					state.Break();

			}
			);

			Outputs["T2"].SetValue(resultT2);
		}
	}

	/// <summary>
	/// Two-parameter model S0*exp(-x/T2) with Parameters[0] = T2 and Parameters[1] = S0, where x is
	/// the echo time.
	/// </summary>
	internal class T2Curve : NonlinearCurve
	{
		public T2Curve(double T2, double s0) : base(2)
		{
			Parameters[0] = T2;
			Parameters[1] = s0;
		}

		public override double ValueAt(double x)
		{
			return Parameters[1] * Math.Exp(-x / Parameters[0]);
		}

		/// <summary>
		/// Derivative with respect to x, the echo time, not with respect to the parameters.
		/// </summary>
		public override double SlopeAt(double x)
		{
			return -(Parameters[1] * Math.Exp(-x / Parameters[0])) / Parameters[0];
		}

		public override void FillPartialDerivatives(double x, DenseVector<double> f)
		{
			// Both partial derivatives share this exponential; f[1], the derivative with respect
			// to S0, is this factor alone.
			double e = Math.Exp(-x / Parameters[0]);
			// d/dT2 of S0*exp(-x/T2) = S0*x*exp(-x/T2)/T2^2.
			f[0] = x * Parameters[1] * e / Math.Pow(Parameters[0], 2);
			f[1] = e;
		}
	}
}
