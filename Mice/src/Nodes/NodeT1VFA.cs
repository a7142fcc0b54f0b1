/*
 * Fits a T1 map and an S0 map voxel by voxel from two or more images taken at different flip
 * angles with one repetition time. CalcMP checks the optional mask and B1 map against the first
 * image, requires RepetitionTime and FlipAngle metadata on every input and an equal TR across
 * them, then runs a parallel loop over the flat voxel index. Each voxel's intensities are
 * linearized with the sine and tangent of the flip angles, optionally scaled by B1, and passed to
 * a simple linear regression whose slope gives exp(-TR/T1). Evaluate marks outputs ready only
 * after CalcMP has set both.
 */
using Extreme.Mathematics;
using Mice;
using Mice.Types;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mice.Nodes
{
	internal class NodeT1VFA : Node
	{
		public NodeT1VFA()
		{
			Name = "T1 VFA";
			NodeVersion = "0.1";
			ToolTip = "Calculates a T1 map using the variable flip angle (VFA) method. Atleast two images are required, " +
				"however, more images are advised if a larger range of T1 values are expected. Flip angle (FA) and repetition time (TR) are detected automatically " +
				"and it is required that the TR is the same in all images." +
				"<br><br>In addition to the images " +
				"with varying flip angle, a B1 map can also be provided to improve the accuracy, in particular at high field strengths." +
				"The B1 map represents a scaling of FA, hence value 1 indicates that the nominal FA is achieved." +
				"An optional mask can also be provided to limit the calculations to a region." +
				"<br><br>Produces a T1 map[ms], and S0 which is a proton and T2*weighted image." +
				"The parameter values are obtained by fitting the data to a linearized version of the spoiled gradient echo equation:" +
				"<br><br>S = S0*(1-exp(-TR/T1))/(1-cos(FA*B1)*exp(-TR/T1))*sin(FA*B1).";

			//Credit references
			References.Add("S. C. L. Deoni, T. M. Peters, and B. K. Rutt, “High-resolution T1 andT2 mapping of the brain in a clinically acceptable time with DESPOT1 and DESPOT2,” Magn. Reson. Med., vol. 53, no. 1, pp. 237–241, Jan. 2005.");

			//Inputs/outputs
			AddOutput<Image4DFloat>("T1");
			AddOutput<Image4DFloat>("S0");
			// At least two dataset images must be connected; each one contributes one flip angle.
			AddInputMulti<Image4DFloat>("Dataset", 2);
			AddInputOptional<Image4DBool>("Mask");
			AddInputOptional<Image4DFloat>("B1 Correction");
		}

		public override void Evaluate()
		{
			List<Image4DFloat> inputImages = Inputs["Dataset"].GetValues<Image4DFloat>();
			CalcMP(inputImages);

			SetAllOutputsReady();
		}

		private void CalcMP(List<Image4DFloat> inputs)
		{
			Image4DBool mask = new Image4DBool();
			Image4DFloat corr = new Image4DFloat();

			bool useMask = Inputs["Mask"].HasConnectedNodes();
			bool useCorrection = Inputs["B1 Correction"].HasConnectedNodes();

			if (useMask)
			{
				mask = Inputs["Mask"].GetValue<Image4DBool>();
				// Only the first input is checked here; every input is read with the same flat
				// voxel index below.
				if (!mask.IsSizeCompatible4D(inputs[0]))
					throw new System.Exception("Mask size not compatible with image data.");
			}

			if (useCorrection)
			{
				corr = Inputs["B1 Correction"].GetValue<Image4DFloat>();
				if (!corr.IsSizeCompatible4D(inputs[0]))
					throw new System.Exception("B1 correction map size not compatible with image data.");
			}

			//Check metadata
			foreach (Image4DFloat i in inputs)
			{
				if (!i.Metadata.Contains("RepetitionTime"))
					throw new System.Exception("Repetition time missing for image: " + i.Name);

				if (!i.Metadata.Contains("FlipAngle"))
					throw new System.Exception("Flip angle missing for image: " + i.Name);
			}

			Image4DFloat resultT1 = inputs[0].CloneEmpty("T1");
			Image4DFloat resultS0 = inputs[0].CloneEmpty("S0");

			//Extract parameters
			int nS = inputs.Count;
			Vector<double> flipAngle = Vector.Create<double>(nS);
			for (int i = 0; i < nS; i++)
				flipAngle[i] = (float)inputs[i].Metadata.GetValue<double>("FlipAngle");

			double TR = inputs[0].Metadata.GetValue<double>("RepetitionTime");
			foreach (Image4DFloat i in inputs)
			{
				if (i.Metadata.GetValue<double>("RepetitionTime") != TR)
					throw new System.Exception("Repetition time mismatch between: " + i.Name + " and " + inputs[0].Name);
			}

			int xS = inputs[0].SizeX;
			int yS = inputs[0].SizeY;
			int zS = inputs[0].SizeZ;
			// Flip angles in the metadata are in degrees; for example 15 becomes about 0.2618 rad.
			Vector<double> alphaVector = flipAngle / 180 * System.Math.PI;


			
			SetMaxProgressSteps(inputs[0].Count);
			Parallel.For(0, inputs[0].Count, (i, state) =>
			{
				Vector<double> thisVector = Vector.Create<double>(nS);
				bool nonZero = false;
				for (int j = 0; j < nS; j++)
				{
					// A voxel is fitted only if at least one input is nonzero there and, when a
					// mask is connected, its mask value is set.
					thisVector[j] = inputs[j][i];
					if (!nonZero && thisVector[j] != 0)
						nonZero = true;
				}

				if (useMask && !mask[i])
					nonZero = false;

				if (nonZero)
				{
					Vector<double> sineAlpha;
					Vector<double> tanAlpha;

					if (!useCorrection)
					{
						sineAlpha = Vector.Sin(alphaVector);
						tanAlpha = Vector.Tan(alphaVector);
					}
					else
					{
						// The B1 value scales every nominal angle for this voxel, so a value of 1
						// leaves them unchanged.
						sineAlpha = Vector.Sin(alphaVector * corr[i]);
						tanAlpha = Vector.Tan(alphaVector * corr[i]);
					}
					Vector<double> Y = Vector.ElementwiseDivide(thisVector, tanAlpha);
					Vector<double> X = Vector.ElementwiseDivide(thisVector, sineAlpha);

					Extreme.Statistics.SimpleRegressionModel regModel = new Extreme.Statistics.SimpleRegressionModel(Y, X);
					regModel.Compute();
					// Parameters[1] is read as the slope E = exp(-TR/T1), and Parameters[0] as the
					// intercept S0*(1-E).
					double exp = regModel.Parameters[1].Value;

					// Example: TR 15 and slope 0.985 give ln = -0.01511 and T1 of about 993. Abs
					// also turns a slope above 1 into a positive value. A slope of 0 gives T1 = 0
					// and a negative slope gives NaN, and the check below rejects both.
					var T1 = (float)System.Math.Abs(-TR / System.Math.Log(exp));
					// Voxels outside 0 < T1 < 10000 keep the value from CloneEmpty in both
					// outputs.
					if (T1 < 10000.0f && T1 > 0 && !float.IsNaN(T1))
					{

						resultT1[i] = T1;
						resultS0[i] = (float)(regModel.Parameters[0].Value / (1.0 - exp));
					}
				}

				// On abort, Break stops new iterations; the results computed so far are still
				// written to the outputs after the loop.
				if (Aborting)
					state.Break();

				ProgressStep();
			}
			);
			Outputs["T1"].SetValue(resultT1);
			Outputs["S0"].SetValue(resultS0);
		}
	}
}
