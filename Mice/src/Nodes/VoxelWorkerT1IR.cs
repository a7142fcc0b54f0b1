/*
 * Fits one voxel's inversion recovery signal for S0 and T1 by minimizing the sum of squared
 * residuals with a Nelder-Mead search. The constructor stores the intensities, inversion times,
 * inversion angle and TR, builds a start guess from the data and picks the real or the magnitude
 * error function. Run must then be called to perform the search and fill T1, S1, Residual and
 * status.
 */
using Mice;
using Mice.Types;
using Extreme.Numerics;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using System;
using System.Collections.Generic;
using Extreme.Statistics;

namespace Mice.Nodes
{
	internal class VoxelWorkerT1IR
	{
		private Extreme.Mathematics.Optimization.NelderMeadOptimizer nm = new Extreme.Mathematics.Optimization.NelderMeadOptimizer();
		private double ThetaCos, TR;
		private Vector<double> TI, I;
		public double T1, S1;
		public Vector<double> Residual;
		public int nValues;
		public AlgorithmStatus status;

		public VoxelWorkerT1IR(Vector<double> Intensities, Vector<double> InversionTimes, double InvAngle, double RepTime, NodeT1IR.SignalModel model)
		{
			I = Intensities.Clone();
			TI = InversionTimes;
			nValues = TI.Length;
			// Stores 1 - cos(angle); an angle of 180 degrees gives 2, the full inversion factor
			// used in Model.
			ThetaCos = 1 - Math.Cos(InvAngle / 180.0 * Math.PI);
			TR = RepTime;

			nm.SolutionTest.AbsoluteTolerance = 1e-5;
			nm.InitialGuess = IrseStartGuess(model);

			if (model == NodeT1IR.SignalModel.Real)
				nm.ObjectiveFunction = RealErrorAssumeAngle;
			else
				nm.ObjectiveFunction = MagnitudeErrorAssumeAngle;
		}
		public void Run()
		{
			nm.FindExtremum();
			status = nm.SolutionReport.Status;
			T1 = nm.Extremum[1];
			// Residual is the signed model minus the data, without the Abs that the magnitude
			// error applies.
			Residual = (Model(nm.Extremum[0], nm.Extremum[1])) - I;



			S1 = nm.Extremum[0];
		}

		private double RealErrorAssumeAngle(Vector<double> x)
		{
			Vector<double> v;
			v = Model(x[0], x[1]);
			v = v - I;

			for (int i = 0; i < nValues; i++)
				v[i] = v[i] * v[i];

			return Vector.Sum(v);
		}

		/// <summary>
		/// Compares the absolute model with the data, since magnitude images lose the sign before
		/// the null point.
		/// </summary>
		private double MagnitudeErrorAssumeAngle(Vector<double> x)
		{
			Vector<double> v;
			v = Vector.Abs(Model(x[0], x[1]));
			v = v - I;

			for (int i = 0; i < nValues; i++)
				v[i] = v[i] * v[i];

			return Vector.Sum(v);
		}

		private Vector<double> Model(double s0, double t1)
		{
			Vector<double> v = Vector.Create<double>(nValues);
			for (int i = 0; i < nValues; i++)
				v[i] = s0 * (1 - ThetaCos * Math.Exp(-TI[i] / t1) + Math.Exp(-TR / t1));

			return v;
		}

		private Vector<double> IrseStartGuess(NodeT1IR.SignalModel model)
		{
			Vector<double> g = Vector.Create<double>(2);
			Vector<double> v = I.Clone();

			// Tnull is the TI of the smallest absolute intensity, taken as the signal null.
			int Imax = v.AbsoluteMaxIndex();
			double Tnull = TI[v.AbsoluteMinIndex()];

			// For magnitude data, samples at or before the null are negated to restore the sign of
			// the recovery curve.
			if (model == NodeT1IR.SignalModel.Magnitude)
				for (int i = 0; i < nValues; i++)
					if (TI[i] <= Tnull)
						v[i] = -v[i];

			g[0] = 1.1 * Vector.AbsoluteMax(v);
			List<double> temp = new List<double>(); ;
			for (int i = 0; i < nValues; i++)
				if (i != Imax)
					temp.Add(0.5 * (1 - v[i] / g[0]));
				else
					temp.Add(1);

			v = temp.ToArray();
			v = Vector.Log(v);
			v = Vector.ElementwiseDivide(v, TI);
			// The T1 guess is the magnitude of the reciprocal of the mean of ln(term)/TI.
			g[1] = Math.Abs(1 / Stats.Mean(v));

			return g;
		}
	}
}
