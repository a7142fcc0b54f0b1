using System;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// MR contrast simulated from parameter maps (and fitted back by the relaxometry maps), CT to susceptibility,
	// the field a susceptible sphere induces, B0 distortion, and the BrainWeb phantom and MRI emulator on the
	// build's synthetic BrainWeb subjects.
	public class SimulationTests
	{
		static Image4DFloat Map(Func<int, double> f) => Image(4, 3, 2, 1, (x, y, z, t) => (float)f(x));

		[Fact]
		public void SimulatedContrastFitsBackToItsMapsAndFieldsFollowSusceptibility()
		{
			// Maps in seconds: T1 = 0.8 + 0.1x, T2 = 0.05 + 0.01x; the fits report milliseconds.
			Image4DFloat pd = Map(x => 1000), t1 = Map(x => 0.8 + 0.1 * x), t2 = Map(x => 0.05 + 0.01 * x);
			NodeT1VFA vfa = new NodeT1VFA();
			foreach (double fa in new double[] { 3, 10, 20 })
			{
				NodeGradientEchoContrast ge = new NodeGradientEchoContrast() { TR = 15, TE = 2, FA = fa };
				Feed(ge, "PD", pd);
				Feed(ge, "T1", t1);
				Feed(ge, "T2*", t2);
				ge.Evaluate();
				Link(ge, "Signal", vfa, "Dataset");
			}
			vfa.Evaluate();
			Assert.Equal(1000, Out<Image4DFloat>(vfa, "T1")[2, 1, 1], 0);
			NodeT2Map t2map = new NodeT2Map();
			foreach (double te in new double[] { 10, 30, 60 })
			{
				NodeSpinEchoContrast se = new NodeSpinEchoContrast() { TR = 5000, TE = te };
				Feed(se, "PD", pd);
				Feed(se, "T1", t1);
				Feed(se, "T2", t2);
				se.Evaluate();
				Link(se, "Signal", t2map, "Echo Series");
			}
			t2map.Evaluate();
			Assert.Equal(80, Out<Image4DFloat>(t2map, "T2")[3, 0, 0], 0);

			// A water sphere (0 HU, r = 4 mm) in air: its susceptibility and the field it induces at 3 T.
			Image4DFloat ct = Image(24, 24, 24, 1, (x, y, z, t) => (x - 12) * (x - 12) + (y - 12) * (y - 12) + (z - 12) * (z - 12) <= 16 ? 0 : -1024);
			NodeSusceptibility susceptibility = new NodeSusceptibility();
			Feed(susceptibility, "CT Image", ct);
			susceptibility.Evaluate();
			Image4DFloat chi = Out<Image4DFloat>(susceptibility, "Susceptibility");
			Assert.Equal(-7.79e-6 - 120 / 220.0 * 1.26e-6, chi[12, 12, 12], 9);
			Assert.Equal(3.6e-7, chi[0, 0, 0], 9);
			NodeInducedSusceptibilityEffect ise = new NodeInducedSusceptibilityEffect() { BZero = 3 };
			Feed(ise, "Image", ct);
			Link(susceptibility, "Susceptibility", ise, "Susceptibility");
			Feed(ise, "Mask", Mask(ct, (x, y, z) => true));
			ise.Evaluate();
			Image4DFloat field = Out<Image4DFloat>(ise, "Local B0");
			// Outside a sphere the field is a dipole: 2/3 B0 dchi (a/r)^3 along B0 (z), -1/3 of it across.
			double dipole = 3 * (chi[12, 12, 12] - chi[0, 0, 0]) * Math.Pow(4.0 / 8, 3) / 3;
			Assert.InRange(field[12, 12, 20] / (2 * dipole), 0.9, 1.1);
			Assert.InRange(field[20, 12, 12] / -dipole, 0.9, 1.1);
			Assert.InRange(Math.Abs(field[12, 12, 12]), 0, Math.Abs(dipole) / 4);

			// B0 distortion: 200 Hz off-resonance over y >= 4 at 100 Hz/voxel shifts two voxels; minus the mean, +-1.
			Image4DFloat ramp = Image(6, 8, 4, 1, (x, y, z, t) => 10 * y);
			NodeB0Distortion distortion = new NodeB0Distortion();
			Feed(distortion, "Image", ramp);
			Feed(distortion, "B0", Image(6, 8, 4, 1, (x, y, z, t) => y >= 4 ? (float)(200 / 42.57e6) : 0));
			Feed(distortion, "Mask", Mask(ramp, (x, y, z) => true));
			distortion.Evaluate();
			Assert.Equal(2, Out<Image4DVector3>(distortion, "Distortion Field")[2, 5, 1][1], 5);
			Assert.Equal(200 / 1400.0, Out<Image4DVector3>(distortion, "Distortion Field")[2, 5, 1][2], 5);
			Assert.Equal(-1, Out<Image4DVector3>(distortion, "Distortion Field Shifted")[2, 1, 1][1], 5);
			Image4DFloat distorted = Out<Image4DFloat>(distortion, "Distorted Image");
			Assert.Equal(70, distorted[2, 6, 1], 1);
			Assert.Equal(10, distorted[2, 2, 1], 1);
		}

		[Fact]
		public void SimulationSettingsAndMasksChangeTheFieldsAsTheirPhysicsSays()
		{
			// Without the Lorentz correction the inside of a sphere sees 2/3 B0 dchi; the mask makes everything else air.
			Image4DFloat ct = Image(16, 16, 16, 1, (x, y, z, t) => 0);
			NodeSusceptibility susceptibility = new NodeSusceptibility();
			Feed(susceptibility, "CT Image", ct);
			Feed(susceptibility, "Mask", Mask(ct, (x, y, z) => (x - 8) * (x - 8) + (y - 8) * (y - 8) + (z - 8) * (z - 8) <= 9));
			susceptibility.Evaluate();
			Image4DFloat chi = Out<Image4DFloat>(susceptibility, "Susceptibility");
			Assert.Equal(3.6e-7, chi[0, 8, 8], 9);
			NodeInducedSusceptibilityEffect ise = new NodeInducedSusceptibilityEffect() { BZero = 1.5, LRZ = false };
			Feed(ise, "Image", ct);
			Link(susceptibility, "Susceptibility", ise, "Susceptibility");
			Feed(ise, "Mask", Mask(ct, (x, y, z) => true));
			ise.Evaluate();
			Assert.InRange(Out<Image4DFloat>(ise, "Local B0")[8, 8, 8] / (1.5 * (chi[8, 8, 8] - chi[0, 0, 0]) * 2 / 3), 0.85, 1.15);

			// A reversed gradient reverses the shift; the maps must share one size.
			NodeB0Distortion distortion = new NodeB0Distortion() { PBY = false };
			Image4DFloat image = Image(4, 4, 2, 1, (x, y, z, t) => 1);
			Feed(distortion, "Image", image);
			Feed(distortion, "B0", Image(4, 4, 2, 1, (x, y, z, t) => (float)(100 / 42.57e6)));
			Feed(distortion, "Mask", Mask(image, (x, y, z) => x == 0));
			distortion.Evaluate();
			Assert.Equal(-1, Out<Image4DVector3>(distortion, "Distortion Field")[0, 2, 1][1], 5);
			Assert.Equal(0, Out<Image4DVector3>(distortion, "Distortion Field")[1, 2, 1][1]);
			NodeGradientEchoContrast ge = new NodeGradientEchoContrast();
			Feed(ge, "PD", image);
			Feed(ge, "T1", image);
			Feed(ge, "T2*", Image(4, 4, 3, 1, (x, y, z, t) => 1));
			Assert.Contains("same size", Assert.Throws<Exception>(() => ge.Evaluate()).Message);
			NodeSpinEchoContrast ir = new NodeSpinEchoContrast() { Contrast = NodeSpinEchoContrast.SpinEchoContrastType.InversionRecovery, TR = 10000, TE = 0, TI = 693.147 };
			Feed(ir, "PD", image);
			Feed(ir, "T1", image);
			Feed(ir, "T2", image);
			ir.Evaluate();
			Assert.Equal(0, Out<Image4DFloat>(ir, "Signal")[3, 3, 1], 3);
			Assert.Equal(693.147, Out<Image4DFloat>(ir, "Signal").Metadata.GetValue<double>("InversionTime"), 3);
		}

		// Each node reads one subject's twelve tissue volumes (362 x 434 x 362), so each runs once, on a coarse grid.
		[Fact]
		public void TheBrainwebPhantomAndTheMriEmulatorGiveMapsAndImagesFromBothSubjects()
		{
			// Subject 04 on a 4 mm grid: air around the head, white matter inside it, with the table's PD and T1 (s).
			NodePhantomBrainwebMR phantom = new NodePhantomBrainwebMR() { Subject = NodePhantomBrainwebMR.BSubject.Subject04, MapPD = true, MapT1 = true, MapTWM = true, MapBAK = true,
				EditFOV = true, MatrixX = 46, MatrixY = 55, MatrixZ = 46, DX = 4, DY = 4, DZ = 4 };
			phantom.Evaluate();
			Image4DFloat pd = Out<Image4DFloat>(phantom, "PD"), t1 = Out<Image4DFloat>(phantom, "T1");
			Assert.Equal(new[] { 46, 55, 46 }, pd.Size);
			Assert.Equal(1, Out<Image4DFloat>(phantom, "Background")[0, 27, 23]);
			Assert.Equal(0, pd[0, 27, 23]);
			Assert.Equal(1, Out<Image4DFloat>(phantom, "White Matter")[12, 27, 23], 3);
			Assert.Equal(0.7, pd[12, 27, 23], 3);
			Assert.Equal(0.656, t1[12, 27, 23], 3);

			// Subject 05 through a noiseless spin echo (TR 5000 ms, TE 100 ms): nothing outside the head, white matter,
			// and at the centre the ventricles' CSF.
			NodeMRIEmulator emulator = new NodeMRIEmulator() { Subject = NodeMRIEmulator.BSubject.Subject05, Coil = NodeMRIEmulator.CoilSelection.IdealCoil,
				MatrixX = 64, MatrixY = 64, MatrixZ = 16, DX = 4, DY = 4, DZ = 10 };
			emulator.Evaluate();
			Image4DFloat image = Out<Image4DFloat>(emulator, "MR Image");
			float[] row = new float[64];
			for (int x = 0; x < 64; x++)
				row[x] = image[x, 32, 8];
			Assert.Equal(0, row[0]);
			Assert.Equal(0, row[63]);
			Assert.Contains(row, v => Math.Abs(v - 0.7 * (1 - Math.Exp(-5000 / 656.0)) * Math.Exp(-100 / 70.0)) < 1e-3);
			Assert.Equal((1 - Math.Exp(-5000 / 4070.0)) * Math.Exp(-100 / 329.0), image[32, 32, 8], 1e-3);

			// A spoiled gradient echo whose TR (8 ms) holds less than one slice's TE plus readout still gives an image
			// and its imaging time: 32 phase steps of one slice each, 4 slices, 8 ms per TR.
			emulator.Sequence = NodeMRIEmulator.SequenceName.SPGR;
			emulator.TE = 5;
			emulator.TR = 8;
			emulator.MatrixX = 32;
			emulator.MatrixY = 32;
			emulator.MatrixZ = 4;
			emulator.DX = 8;
			emulator.DY = 8;
			emulator.Evaluate();
			Assert.Equal(4, Out<Image4DFloat>(emulator, "MR Image").SizeZ);
			Assert.Equal("00h:00m:01s:024ms", Out<string>(emulator, "Imaging time"));
		}
	}
}
