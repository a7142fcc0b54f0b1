using System;
using Mice.Nodes;
using Mice.Types;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// Relaxometry and diffusion maps fitted per voxel from images whose metadata carries the sequence times.
	public class RelaxometryTests
	{
		static Image4DFloat Frame(Func<int, int, int, float> f, string tag, double value)
		{
			Image4DFloat image = Image(4, 3, 2, 1, (x, y, z, t) => f(x, y, z));
			image.Metadata.Add(tag, value);
			return image;
		}

		[Fact]
		public void MapsRecoverTheParametersTheSignalsWereMadeWith()
		{
			// ADC: one series, b-values per frame; D = (500 + 100x) 10^-6 mm2/s, x = 3 outside the mask.
			double[] b = { 0, 400, 800 };
			Image4DFloat dwi = Image(4, 3, 2, 3, (x, y, z, t) => (float)(1000 * Math.Exp(-b[t] * (500 + 100 * x) * 1e-6)));
			for (int t = 0; t < 3; t++)
				dwi.Metadata.Add("BValue", b[t], t);
			foreach (NodeADCMap.ADCMethod method in new[] { NodeADCMap.ADCMethod.Linear, NodeADCMap.ADCMethod.NonLinear })
			{
				NodeADCMap adc = new NodeADCMap() { Method = method };
				Feed(adc, "B-Value Series", dwi);
				Feed(adc, "Mask", Mask(dwi, (x, y, z) => x < 3));
				adc.Evaluate();
				Image4DFloat map = Out<Image4DFloat>(adc, "ADC"), s0 = Out<Image4DFloat>(adc, "Signal");
				Assert.Equal(1, map.SizeT);
				Assert.Equal(700, map[2, 1, 1], 0);
				Assert.Equal(1000, s0[1, 2, 0], 0);
				Assert.Equal(0, map[3, 0, 0]);
			}

			// IVIM (hidden node): perfusion and its fraction, with ADC and S0 held at the maps ADC Map gives
			// (10^-6 mm2/s) for the tissue's own signal, D = 0.001 mm2/s.
			double[] bi = { 0, 10, 20, 50, 100, 200, 400, 800 };
			Image4DFloat ivim = Image(4, 3, 2, 8, (x, y, z, t) => (float)(1000 * (0.1 * Math.Exp(-bi[t] * 0.011) + 0.9 * Math.Exp(-bi[t] * 0.001))));
			Image4DFloat tissue = Image(4, 3, 2, 8, (x, y, z, t) => (float)(1000 * Math.Exp(-bi[t] * 0.001)));
			for (int t = 0; t < 8; t++)
			{
				ivim.Metadata.Add("BValue", bi[t], t);
				tissue.Metadata.Add("BValue", bi[t], t);
			}
			NodeADCMap tissueAdc = new NodeADCMap();
			Feed(tissueAdc, "B-Value Series", tissue);
			NodeADCPerfusion perfusion = new NodeADCPerfusion();
			Link(tissueAdc, "ADC", perfusion, "ADC Map");
			Link(tissueAdc, "Signal", perfusion, "Signal");
			Feed(perfusion, "B-Value Series", ivim);
			tissueAdc.Evaluate();
			perfusion.Evaluate();
			Assert.Equal(0.01, Out<Image4DFloat>(perfusion, "Perfusion")[1, 1, 1], 4);
			Assert.Equal(0.1, Out<Image4DFloat>(perfusion, "Perfusion Fraction")[1, 1, 1], 4);

			// T2: three echo images on one multi input; T2 = 40 + 10x ms.
			double[] te = { 10, 30, 60 };
			foreach (NodeT2Map.T2Method method in new[] { NodeT2Map.T2Method.Linear, NodeT2Map.T2Method.NonLinear })
			{
				NodeT2Map t2 = new NodeT2Map() { Method = method };
				foreach (double echo in te)
					Feed(t2, "Echo Series", Frame((x, y, z) => (float)(800 * Math.Exp(-echo / (40 + 10 * x))), "EchoTime", echo));
				t2.Evaluate();
				Assert.Equal(60, Out<Image4DFloat>(t2, "T2")[2, 0, 1], 1);
			}

			// T1 from inversion recovery (Nelder-Mead), T1 = 800 + 100x ms.
			NodeT1IR ir = new NodeT1IR() { Model = NodeT1IR.SignalModel.Real };
			foreach (double ti in new double[] { 100, 400, 1000, 2500 })
			{
				Image4DFloat image = Frame((x, y, z) => (float)(500 * (1 - 2 * Math.Exp(-ti / (800 + 100 * x)) + Math.Exp(-10000.0 / (800 + 100 * x)))), "InversionTime", ti);
				image.Metadata.Add("RepetitionTime", 10000.0);
				image.Metadata.Add("FlipAngle", 180.0);
				Feed(ir, "Dataset", image);
			}
			ir.Evaluate();
			Assert.Equal(1100, Out<Image4DFloat>(ir, "T1")[3, 1, 0], 0);
			Assert.Equal(500, Out<Image4DFloat>(ir, "S0")[3, 1, 0], 0);

			// T1 from variable flip angles (spoiled gradient echo), TR 15 ms; with a B1 map of 1.1.
			foreach (bool b1 in new[] { false, true })
			{
				NodeT1VFA vfa = new NodeT1VFA();
				foreach (double fa in new double[] { 3, 10, 20 })
				{
					double a = fa / 180 * Math.PI * (b1 ? 1.1 : 1);
					Image4DFloat image = Frame((x, y, z) =>
					{
						double e1 = Math.Exp(-15 / (800.0 + 100 * x));
						return (float)(2000 * Math.Sin(a) * (1 - e1) / (1 - Math.Cos(a) * e1));
					}, "FlipAngle", fa);
					image.Metadata.Add("RepetitionTime", 15.0);
					Feed(vfa, "Dataset", image);
				}
				if (b1)
					Feed(vfa, "B1 Correction", Image(4, 3, 2, 1, (x, y, z, t) => 1.1f));
				vfa.Evaluate();
				Assert.Equal(1000, Out<Image4DFloat>(vfa, "T1")[2, 2, 1], 0);
				Assert.Equal(2000, Out<Image4DFloat>(vfa, "S0")[2, 2, 1], 0);
			}

			// T1 from a spin echo and two (magnitude) inversion recovery images.
			NodeT1Schuff schuff = new NodeT1Schuff();
			Feed(schuff, "SE", Image(4, 3, 2, 1, (x, y, z, t) => 900));
			Feed(schuff, "IR", Frame((x, y, z) => (float)(900 * (1 - 2 * Math.Exp(-2000 / (800.0 + 100 * x)))), "InversionTime", 2000));
			Feed(schuff, "IR", Frame((x, y, z) => (float)(900 * (2 * Math.Exp(-200 / (800.0 + 100 * x)) - 1)), "InversionTime", 200));
			schuff.Evaluate();
			Assert.Equal(900, Out<Image4DFloat>(schuff, "T1 Map")[1, 0, 0], 0);

			// B1 by the double angle method: the second image at twice the flip angle.
			NodeBOneCorrection b1map = new NodeBOneCorrection();
			Feed(b1map, "Angle 1", Frame((x, y, z) => (float)(300 * Math.Sin(0.9 * Math.PI / 3 * (1 + 0.05 * x))), "FlipAngle", 60));
			Feed(b1map, "Angle 2", Frame((x, y, z) => (float)(300 * Math.Sin(0.9 * 2 * Math.PI / 3 * (1 + 0.05 * x))), "FlipAngle", 120));
			b1map.Evaluate();
			Assert.Equal(0.99, Out<Image4DFloat>(b1map, "B1 Map")[2, 1, 1], 3);
		}

		[Fact]
		public void MapsRefuseDataTheirModelCannotFitAndSkipDarkVoxels()
		{
			// ADC: one b-value is too few; a voxel below 30 in any frame is left at zero.
			NodeADCMap adc = new NodeADCMap();
			Feed(adc, "B-Value Series", Frame((x, y, z) => 100, "BValue", 0));
			Assert.Contains("two frames", Assert.Throws<Exception>(() => adc.Evaluate()).Message);
			adc = new NodeADCMap();
			Image4DFloat dwi = Image(4, 3, 2, 2, (x, y, z, t) => x == 0 && t == 1 ? 20 : 1000 - 500 * t);
			dwi.Metadata.Add("BValue", 0.0, 0);
			dwi.Metadata.Add("BValue", 1000.0, 1);
			Feed(adc, "B-Value Series", dwi);
			adc.Evaluate();
			Assert.Equal(0, Out<Image4DFloat>(adc, "ADC")[0, 1, 1]);
			Assert.Equal(693, Out<Image4DFloat>(adc, "ADC")[1, 1, 1], 0);

			// A mask of another size is refused.
			NodeT2Map t2 = new NodeT2Map();
			Feed(t2, "Echo Series", Frame((x, y, z) => 100, "EchoTime", 10));
			Feed(t2, "Echo Series", Frame((x, y, z) => 50, "EchoTime", 20));
			Feed(t2, "Mask", Mask(Image(2, 2, 2, 1, (x, y, z, t) => 0), (x, y, z) => true));
			Assert.Contains("Mask size", Assert.Throws<Exception>(() => t2.Evaluate()).Message);

			// Inversion recovery needs TI, TR and flip angle on every image, and one TR for all.
			NodeT1IR ir = new NodeT1IR();
			Image4DFloat first = Frame((x, y, z) => 100, "InversionTime", 100);
			first.Metadata.Add("RepetitionTime", 5000.0);
			first.Metadata.Add("FlipAngle", 180.0);
			Image4DFloat second = Frame((x, y, z) => 300, "InversionTime", 1000);
			second.Metadata.Add("FlipAngle", 180.0);
			Feed(ir, "Dataset", first);
			Feed(ir, "Dataset", second);
			Assert.Contains("Repetition time missing", Assert.Throws<Exception>(() => ir.Evaluate()).Message);
			second.Metadata.Add("RepetitionTime", 6000.0);
			Assert.Contains("not the same", Assert.Throws<Exception>(() => ir.Evaluate()).Message);

			// Schuff's method takes exactly two IR images; the double angle method a non-zero angle.
			NodeT1Schuff schuff = new NodeT1Schuff();
			Feed(schuff, "SE", Image(4, 3, 2, 1, (x, y, z, t) => 900));
			Feed(schuff, "IR", first);
			Assert.Contains("Two IR-images", Assert.Throws<Exception>(() => schuff.Evaluate()).Message);
			NodeBOneCorrection b1 = new NodeBOneCorrection();
			Feed(b1, "Angle 1", Frame((x, y, z) => 100, "FlipAngle", 0));
			Feed(b1, "Angle 2", Frame((x, y, z) => 100, "FlipAngle", 0));
			Assert.Contains("Flip angle", Assert.Throws<Exception>(() => b1.Evaluate()).Message);
		}
	}
}
