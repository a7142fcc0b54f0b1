using System;
using System.Linq;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.Application;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// DCE kinetics, from signal to concentration, a population AIF fitted to the bolus arrival, and Kety maps.
	public class KineticsTests
	{
		// Parker's population AIF (plasma, mM), t in minutes.
		static double Cp(double t)
		{
			double g(double a, double s, double m) => a / (s * Math.Sqrt(2 * Math.PI)) * Math.Exp(-(t - m) * (t - m) / (2 * s * s));
			return (g(0.809, 0.0563, 0.17046) + g(0.33, 0.132, 0.365) + 1.05 * Math.Exp(-0.1685 * t) / (1 + Math.Exp(-38.078 * (t - 0.483)))) / 0.58;
		}

		// Extended Kety tissue curve for an AIF arriving `delay` minutes late.
		static double Ct(double t, double ktrans, double ve, double vp, double delay)
		{
			double sum = 0, h = 0.001;
			for (double s = h / 2; s < t; s += h)
				sum += Cp(s - delay) * Math.Exp(-ktrans / ve * (t - s)) * h;
			return vp * Cp(t - delay) + ktrans * sum;
		}

		static Image4DFloat Series(int frames, double seconds, Func<int, int, double, float> f)
		{
			TimeSpan[] times = Enumerable.Range(0, frames).Select(i => TimeSpan.FromSeconds(i * seconds)).ToArray();
			Image4DFloat image = Image4DFloat.CreateEmpty("dyn", 2, 2, 1, frames, 1, 1, 1, Vector3.Zero, Matrix3.Identity, null, times);
			for (int t = 0; t < frames; t++)
				for (int y = 0; y < 2; y++)
					for (int x = 0; x < 2; x++)
						image[x, y, 0, t] = f(x, y, times[t].TotalMinutes);
			return image;
		}

		[Fact]
		public void SignalGoesToConcentrationAndKetyMapsThroughTheFittedAIF()
		{
			// Spoiled gradient echo signal of a tissue with T10 = 1000 ms, concentration from the Kety model (Ktrans 0.25/min, ve 0.4, vp 0.05) behind a bolus 0.5 min late.
			double[] conc = Enumerable.Range(0, 240).Select(i => Ct(i / 60.0, 0.25, 0.4, 0.05, 0.5)).ToArray();
			double spgr(double r1) { double e = Math.Exp(-5 * r1), a = 15 / 180.0 * Math.PI; return 1000 * Math.Sin(a) * (1 - e) / (1 - Math.Cos(a) * e); }
			Image4DFloat baseline = Image(2, 2, 1, 1, (x, y, z, t) => (float)spgr(1 / 1000.0));
			baseline.Metadata.Add("FlipAngle", 15.0);
			baseline.Metadata.Add("RepetitionTime", 5.0);
			baseline.Metadata.Add("EchoTime", 2.0);
			Image4DFloat dynamic = Series(240, 1, (x, y, t) => (float)spgr(1 / 1000.0 + 4.3 / 1000 * conc[(int)Math.Round(t * 60)]));

			NodeCAQuantifier quantifier = new NodeCAQuantifier() { CAModel = NodeCAQuantifier.Model.SPGR };
			Feed(quantifier, "T1", Image(2, 2, 1, 1, (x, y, z, t) => 1000));
			Feed(quantifier, "Baseline", baseline);
			Feed(quantifier, "Dynamic Series", dynamic);
			quantifier.Evaluate();
			Image4DFloat ca = Out<Image4DFloat>(quantifier, "CA");
			Assert.Equal(conc[40], ca[1, 1, 0, 40], 3);
			Assert.Equal(conc[200], ca[0, 1, 0, 200], 3);

			NodeParkerStandardAIF aif = new NodeParkerStandardAIF();
			Link(quantifier, "CA", aif, "Dynamic Series");
			aif.Evaluate();
			CurveCollection curves = Out<CurveCollection>(aif, "AIF");
			Curve cp = curves.Curves.First(c => c.Title == "AIF");
			Assert.Equal(240, cp.Points.Count);
			Assert.Equal(Cp(1.5 - 0.5), cp.Points[90].Y, 1);
			Assert.InRange(Out<double>(aif, "Start Time"), 0.4, 0.5);

			NodeLinearKetyEstimator kety = new NodeLinearKetyEstimator() { Model = KetyModel.Extended };
			Link(quantifier, "CA", kety, "CA");
			Link(aif, "AIF", kety, "AIF");
			Feed(kety, "Mask", Mask(ca, (x, y, z) => x == 0));
			kety.Evaluate();
			Assert.Equal(0.25, Out<Image4DFloat>(kety, "Ktrans")[0, 1, 0], 2);
			Assert.Equal(0.4, Out<Image4DFloat>(kety, "ve")[0, 1, 0], 1);
			Assert.Equal(0.05, Out<Image4DFloat>(kety, "vp")[0, 1, 0], 2);
			Assert.Equal(0, Out<Image4DFloat>(kety, "Ktrans")[1, 1, 0]);

			// Area under the concentration curve over the first minute.
			NodeAreaUnderCurve auc = new NodeAreaUnderCurve() { Seconds = 60 };
			Link(quantifier, "CA", auc, "Time Series");
			auc.Evaluate();
			Assert.Equal(Enumerable.Range(0, 60).Sum(i => (conc[i] + conc[i + 1]) / 2), Out<Image4DFloat>(auc, "Out")[1, 0, 0], 3);
		}

		[Fact]
		public void BrixFitsTheRelativeEnhancement()
		{
			// S/S0 = 1 + A kep/(kel - kep) (exp(-kep t) - exp(-kel t)), t in minutes.
			Image4DFloat signal = Series(60, 10, (x, y, t) => (float)(200 * (1 + 1.5 * 3 / (0.2 - 3) * (Math.Exp(-3 * t) - Math.Exp(-0.2 * t)))));
			NodeBrix brix = new NodeBrix();
			Feed(brix, "Signal", signal);
			Feed(brix, "Baseline", Image(2, 2, 1, 1, (x, y, z, t) => 200));
			brix.Evaluate();
			Assert.Equal(1.5, Out<Image4DFloat>(brix, "A")[1, 0, 0], 2);
			Assert.Equal(0.2, Out<Image4DFloat>(brix, "Kel")[1, 0, 0], 2);
			Assert.Equal(3, Out<Image4DFloat>(brix, "Kep")[1, 0, 0], 1);
		}

		[Fact]
		public void SaturationRecoveryAIFFromDataAndTheRefusals()
		{
			// Saturation recovery: S = S0 (1 - exp(-TI R1)); an impossible ratio gives the undefined value.
			Image4DFloat baseline = Image(2, 2, 1, 1, (x, y, z, t) => (float)(800 * (1 - Math.Exp(-300 / 1000.0))));
			baseline.Metadata.Add("InversionTime", 300.0);
			Image4DFloat dynamic = Series(3, 1, (x, y, t) => x == 1 && y == 1 ? 900 : (float)(800 * (1 - Math.Exp(-300 * (1 / 1000.0 + 4.3 / 1000 * 2 * t * 60)))));
			NodeCAQuantifier sr = new NodeCAQuantifier() { CAModel = NodeCAQuantifier.Model.SaturationRecovery, UnNum = -1 };
			Feed(sr, "T1", Image(2, 2, 1, 1, (x, y, z, t) => 1000));
			Feed(sr, "Baseline", baseline);
			Feed(sr, "Dynamic Series", dynamic);
			sr.Evaluate();
			Assert.Equal(4, Out<Image4DFloat>(sr, "CA")[0, 1, 0, 2], 3);
			Assert.Equal(-1, Out<Image4DFloat>(sr, "CA")[1, 1, 0, 2]);
			NodeCAQuantifier spgr = new NodeCAQuantifier();
			Feed(spgr, "T1", Image(2, 2, 1, 1, (x, y, z, t) => 1000));
			Feed(spgr, "Baseline", baseline);
			Feed(spgr, "Dynamic Series", dynamic);
			Assert.Contains("no flip angle", Assert.Throws<Exception>(() => spgr.Evaluate()).Message);

			// AIF from data: one curve per label of the mask, mean or max of its voxels, times in minutes.
			NodeAIFFromData fromData = new NodeAIFFromData() { DataFrom = NodeAIFFromData.AIFType.Max };
			Image4DFloat series = Series(4, 30, (x, y, t) => (float)(t * (1 + x + 2 * y)));
			Feed(fromData, "Dynamic Series", series);
			Feed(fromData, "Mask", Mask(series, (x, y, z) => y == 0));
			fromData.Evaluate();
			Curve curve = Out<CurveCollection>(fromData, "AIF").Curves.Single();
			Assert.Equal(new[] { 0, 0.5, 1, 1.5 }, curve.GetXVals());
			Assert.Equal(3, curve.Points[3].Y, 5);
			fromData.DataFrom = NodeAIFFromData.AIFType.Mean;
			fromData.Evaluate();
			Assert.Equal(2.25, Out<CurveCollection>(fromData, "AIF").Curves[0].Points[3].Y, 5);

			// The plain Kety model fits Ktrans and ve; the AIF must be titled "AIF" and match the frames.
			double[] conc = Enumerable.Range(0, 120).Select(i => Ct(i / 30.0, 0.3, 0.5, 0, 0)).ToArray();
			Image4DFloat ca = Series(120, 2, (x, y, t) => (float)conc[(int)Math.Round(t * 30)]);
			NodeLinearKetyEstimator kety = new NodeLinearKetyEstimator() { Model = KetyModel.Normal };
			Feed(kety, "CA", ca);
			CurveCollection aif = new CurveCollection("AIF", "t", "c");
			aif.Curves.Add(new Curve("Other"));
			aif.Curves.Add(new Curve("AIF", Enumerable.Range(0, 120).Select(i => i / 30.0).ToArray(), Enumerable.Range(0, 120).Select(i => Cp(i / 30.0)).ToArray()));
			Feed(kety, "AIF", aif);
			kety.Evaluate();
			Assert.Equal(0.3, Out<Image4DFloat>(kety, "Ktrans")[1, 1, 0], 1);
			Assert.Equal(0.5, Out<Image4DFloat>(kety, "ve")[1, 1, 0], 1);
			aif.Curves[1].Title = "Blood";
			Assert.Contains("labelled AIF", Assert.Throws<Exception>(() => kety.Evaluate()).Message);
			aif.Curves[0] = new Curve("AIF", new double[] { 0, 1, 2 }, new double[] { 0, 1, 2 });
			Assert.Contains("same number", Assert.Throws<Exception>(() => kety.Evaluate()).Message);

			// The area under the curve needs two frames within the timespan.
			NodeAreaUnderCurve auc = new NodeAreaUnderCurve() { Seconds = 20 };
			Feed(auc, "Time Series", series);
			Assert.Contains("Increase timespan", Assert.Throws<Exception>(() => auc.Evaluate()).Message);
			// A timespan past the last frame (90 s) integrates every frame: 30 s * (0.5 + 1.5 + 2.5).
			auc.Seconds = 120;
			auc.Evaluate();
			Assert.Equal(135, Out<Image4DFloat>(auc, "Out")[1, 0, 0], 3);
		}
	}
}
