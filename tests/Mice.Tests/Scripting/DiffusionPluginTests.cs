using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Complex = System.Numerics.Complex;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.Settings;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Scripting
{
	// The nodes of the md-dmri menu run their bundled Python plugins with the interpreter in the program's own
	// place (beside it), whatever interpreter the Python settings name. Units as md-dmri's: b in s/m², D in m²/s.
	public class DiffusionPluginTests : IDisposable
	{
		readonly PythonRig rig = new PythonRig();

		public DiffusionPluginTests()
		{
			PythonSettings.PythonInterpreter = "/nonexistent/python";
		}

		public void Dispose() => rig.Dispose();

		// The b-tensor b/3 ((1 - bDelta) I + 3 bDelta u u').
		static double[,] Tensor(double b, double bDelta, double[] u)
		{
			var tensor = new double[3, 3];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					tensor[i, j] = b / 3 * ((1 - bDelta) * (i == j ? 1 : 0) + 3 * bDelta * u[i] * u[j]);
			return tensor;
		}

		static double Contract(double[,] a, double[,] b)
		{
			double sum = 0;
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					sum += a[i, j] * b[i, j];
			return sum;
		}

		// An XPS table as the xps nodes give it: b, b_delta, u and bt = [xx, yy, zz, √2xy, √2xz, √2yz].
		static DataCollection Xps(List<(double b, double bDelta, double[] u)> rows)
		{
			var table = new DataCollection();
			table.NewDataTable("Data", new List<string> { "b", "b_delta", "u_x", "u_y", "u_z", "bt_x", "bt_y", "bt_z", "bt_xy", "bt_xz", "bt_yz" });
			double r = Math.Sqrt(2);
			foreach (var (b, bDelta, u) in rows)
			{
				double[,] t = Tensor(b, bDelta, u);
				table.AddRow(new[] { b, bDelta, u[0], u[1], u[2], t[0, 0], t[1, 1], t[2, 2], r * t[0, 1], r * t[0, 2], r * t[1, 2] }
					.Select(v => v.ToString("R", CultureInfo.InvariantCulture)).ToArray());
			}
			return table;
		}

		// n directions spread over a half sphere along a Fibonacci spiral.
		static double[][] Directions(int n)
		{
			return Enumerable.Range(0, n).Select(i =>
			{
				double z = 1 - (i + 0.5) / n, r = Math.Sqrt(1 - z * z), phi = Math.PI * (1 + Math.Sqrt(5)) * (i + 0.5);
				return new[] { r * Math.Cos(phi), r * Math.Sin(phi), z };
			}).ToArray();
		}

		static double[] Column(DataCollection table, string column)
		{
			return Enumerable.Range(0, table.Data.Rows.Count).Select(row => double.Parse(Cell(table, row, column), CultureInfo.InvariantCulture)).ToArray();
		}

		static float[] Frames(Image4DFloat image, int x)
		{
			return Enumerable.Range(0, image.SizeT).Select(t => image[x, 0, 0, t]).ToArray();
		}

		static NodeXPSBval FromFiles(string bval, string bvec, string bDelta)
		{
			var node = new NodeXPSBval();
			node.Settings.SetFromString("bval File", bval);
			node.Settings.SetFromString("bvec File", bvec);
			node.Settings.SetFromString("b-Delta", bDelta);
			return node;
		}

		[Fact]
		public void XpsNodesBuildRotateSelectSortWriteAndReadTheXps()
		{
			// FSL files of three volumes, b = 0, 1000 and 2000 s/mm² along x, y (not normalised) and z; one XPS of
			// linear b-tensors, one of spherical, merged.
			string bval = Path.Combine(rig.Folder, "dwi.bval"), bvec = Path.Combine(rig.Folder, "dwi.bvec");
			File.WriteAllText(bval, "0 1000 2000\n");
			File.WriteAllText(bvec, "1 0 0\n0 2 0\n0 0 1\n");
			NodeXPSBval linear = FromFiles(bval, bvec, "1"), spherical = FromFiles(bval, bvec, "0");
			var merge = new NodeXPSMerge();
			Link(linear, "XPS", merge, "XPS");
			Link(spherical, "XPS", merge, "XPS");
			// Into the axes of an image whose x axis lies along the scanner's y and its y axis along -x.
			var rotate = new NodeXPSRotateBT();
			Link(merge, "XPS", rotate, "XPS");
			Feed(rotate, "Image", Image4DFloat.CreateEmpty("dwi", 1, 1, 1, 6, 1, 1, 1, new Vector3(0, 0, 0), new Matrix3(0, 1, 0, -1, 0, 0, 0, 0, 1)));

			var rotated = Run<DataCollection>("XPS", linear, spherical, merge, rotate);
			Assert.Equal(new double[] { 0, 1e9, 2e9, 0, 1e9, 2e9 }, Column(rotated, "b"));
			Assert.Equal(new double[] { 1, 1, 1, 0, 0, 0 }, Column(rotated, "b_delta"));
			Assert.Equal(new double[] { 0, -1, 0 }, new[] { "u_x", "u_y", "u_z" }.Select(c => Column(rotated, c)[0]));
			Assert.Equal(new double[] { 1, 0, 0 }, new[] { "u_x", "u_y", "u_z" }.Select(c => Column(rotated, c)[1]));
			Assert.Equal(new double[] { 1e9, 0, 0, 0, 0, 0 }, new[] { "bt_x", "bt_y", "bt_z", "bt_xy", "bt_xz", "bt_yz" }.Select(c => Column(rotated, c)[1]));
			Assert.Equal(2e9, Column(rotated, "bt_z")[2]);
			foreach (string c in new[] { "bt_x", "bt_y", "bt_z" })
				Assert.Equal(1e9 / 3, Column(rotated, c)[4], 1.0);

			// The volumes carry their number as signal; those of b from 1000 s/mm² are kept, then sorted by b-Delta
			// and b.
			var subset = new NodeExtractBTensor();
			Feed(subset, "Signal", Image(1, 1, 1, 6, (x, y, z, t) => t));
			Link(rotate, "XPS", subset, "XPS");
			subset.Settings.SetFromString("b Min", "1e9");
			var sort = new NodeSortMDD();
			Link(subset, "Signal", sort, "Signal");
			Link(subset, "XPS", sort, "XPS");
			Assert.Equal(new float[] { 4, 5, 1, 2 }, Frames(Run<Image4DFloat>("Signal", subset, sort), 0));
			var sorted = Out<DataCollection>(sort, "XPS");
			Assert.Equal(new double[] { 1e9, 2e9, 1e9, 2e9 }, Column(sorted, "b"));
			Assert.Equal(new double[] { 0, 0, 1, 1 }, Column(sorted, "b_delta"));

			// Written to a .mat file and read back, the XPS is the same; the program's own XPS import reads the file.
			string mat = Path.Combine(rig.Folder, "xps.mat");
			var export = new NodeXPSExport();
			export.Settings.SetFromString("File", mat);
			Link(sort, "XPS", export, "XPS");
			var reader = new NodeXPSReader();
			reader.Settings.SetFromString("File", mat);
			var read = Run<DataCollection>("XPS", export, reader);
			Assert.Equal(sorted.GenerateCSV(";"), read.GenerateCSV(";"));
			var imported = Run<DataCollection>("Data", new NodeReadXPS() { File = (FileString)mat });
			Assert.Equal(Column(sorted, "bt_x"), Column(imported, "bt_x"), (a, b) => Math.Abs(a - b) < 1);
			Assert.Equal(Column(sorted, "u_y"), Column(imported, "u_y"));
		}

		[Fact]
		public void DenoisingNodesLowerTheRingingAndTheNoise()
		{
			// A box from x = 8.3 to 23.3 seen through the 31 lowest k-space lines of 32 rings next to its edges.
			double a = 8.3, b = 23.3;
			Func<int, double> ringing = x => (b - a) / 32 + Enumerable.Range(1, 15).Sum(k => (Math.Sin(2 * Math.PI * k * (x - a) / 32) - Math.Sin(2 * Math.PI * k * (x - b) / 32)) / (Math.PI * k));
			var gibbs = new NodeGibbs();
			Feed(gibbs, "Image", Image(32, 4, 1, 1, (x, y, z, t) => (float)ringing(x)));
			var unrung = Run<Image4DFloat>("Image", gibbs);
			// The largest departure from the box, two voxels or more from its edges, falls to a third or less.
			var far = Enumerable.Range(0, 32).Where(x => Math.Min(Math.Abs(x - a), Math.Abs(x - b)) >= 2).ToList();
			double before = far.Max(x => Math.Abs(ringing(x) - (x > a && x < b ? 1 : 0)));
			double after = far.Max(x => Math.Abs(unrung[x, 2, 0] - (x > a && x < b ? 1 : 0)));
			Assert.True(after < before / 3, after + " after, " + before + " before");

			// A complex series of rank two (two decays with their own phase turns) plus noise of 0.05 in the real and
			// in the imaginary part, so 0.05 √2 in all.
			var random = new Random(1);
			Func<double> normal = () => Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
			var clean = Image4DComplex.CreateEmpty("dwi", 6, 6, 4, 12, 1, 1, 1, new Vector3(0, 0, 0), Matrix3.Identity);
			var noisy = Image4DComplex.CreateEmpty("dwi", 6, 6, 4, 12, 1, 1, 1, new Vector3(0, 0, 0), Matrix3.Identity);
			for (int i = 0; i < clean.Count; i++)
			{
				int t = i / (6 * 6 * 4), x = i % 6, y = i / 6 % 6;
				clean[i] = (1 + 0.05 * x) * Complex.Exp(new Complex(-0.1, 0.2) * t) + (0.5 + 0.03 * y) * Complex.Exp(new Complex(-0.3, -0.1) * t);
				noisy[i] = clean[i] + 0.05 * new Complex(normal(), normal());
			}
			var mppca = new NodeMpPca();
			Feed(mppca, "Image", noisy);
			var denoised = Run<Image4DComplex>("Image", mppca);
			Func<Image4DComplex, double> error = image => Math.Sqrt(Enumerable.Range(0, clean.Count).Average(i => Math.Pow((image[i] - clean[i]).Magnitude, 2)));
			Assert.True(error(denoised) < error(noisy) / 2, error(denoised) + " after, " + error(noisy) + " before");
			var noise = Out<Image4DFloat>(mppca, "Noise");
			Assert.Equal(1, noise.SizeT);
			Assert.Equal(0.05 * Math.Sqrt(2), Enumerable.Range(0, noise.Count).Average(i => noise[i]), 0.005);
		}

		[Fact]
		public void TensorNodesGiveTheTensorsTheSignalsWereMadeWith()
		{
			// b = 0, then at 0.5 and 1 ms/µm²: linear b-tensors along 15 directions, planar ones about 6, one spherical.
			var rows = new List<(double b, double bDelta, double[] u)> { (0, 1, new double[] { 1, 0, 0 }) };
			foreach (double b in new[] { 0.5e9, 1e9 })
			{
				rows.AddRange(Directions(15).Select(u => (b, 1.0, u)));
				rows.AddRange(Directions(6).Select(u => (b, -0.5, u)));
				rows.Add((b, 0, new double[] { 1, 0, 0 }));
			}
			// Voxel 0: one tensor, eigenvalues 1.7, 0.3 and 0.3 µm²/ms with its axis 30° from x in the x-y plane (MD
			// 0.7667, FA 0.7990 by hand); voxel 1: two isotropic parts of 0.8 and 1.2 µm²/ms (MD 1, C_MD 0.04);
			// voxel 2 lies outside the mask. S0 = 100.
			double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
			var tensor = new double[3, 3];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					tensor[i, j] = 0.3e-9 * (i == j ? 1 : 0) + 1.4e-9 * new[] { c, s, 0 }[i] * new[] { c, s, 0 }[j];
			Func<int, int, float> signal = (x, t) =>
			{
				double[,] bt = Tensor(rows[t].b, rows[t].bDelta, rows[t].u);
				return (float)(x == 0 ? 100 * Math.Exp(-Contract(bt, tensor)) : 50 * Math.Exp(-rows[t].b * 0.8e-9) + 50 * Math.Exp(-rows[t].b * 1.2e-9));
			};
			Image4DFloat dwi = Image(3, 1, 1, rows.Count, (x, y, z, t) => signal(x, t));
			Image4DBool mask = Mask(dwi, (x, y, z) => x < 2);
			double fa = Math.Sqrt(1.5 * (Math.Pow(1.7 - 0.7667, 2) + 2 * Math.Pow(0.3 - 0.7667, 2)) / (1.7 * 1.7 + 2 * 0.3 * 0.3));

			var dti = new NodeDTIEstimator();
			Feed(dti, "Signal", dwi);
			Feed(dti, "XPS", Xps(rows));
			Feed(dti, "Mask", mask);
			var md = Run<Image4DFloat>("MD", dti);
			Assert.Equal(0.7667e-9, md[0, 0, 0], 1e-13);
			Assert.Equal(fa, Out<Image4DFloat>(dti, "FA")[0, 0, 0], 4);
			Assert.Equal(0, Out<Image4DFloat>(dti, "FA")[1, 0, 0], 4);
			Assert.Equal(new[] { 1.7e-9, 0.3e-9, 0.3e-9 }, Frames(Out<Image4DFloat>(dti, "Eigenvalues"), 0).Select(v => (double)v), (a, b) => Math.Abs(a - b) < 1e-13);
			Assert.Equal(100, Out<Image4DFloat>(dti, "S0")[0, 0, 0], 3);
			Assert.Equal(new float[6], new[] { "MD", "FA", "S0" }.Select(o => Out<Image4DFloat>(dti, o)[2, 0, 0]).Concat(Frames(Out<Image4DFloat>(dti, "Eigenvalues"), 2)));
			// The model gives back the signal it was fitted to.
			var forward = new NodeDTIForwardModel();
			Link(dti, "Model", forward, "Model");
			Feed(forward, "XPS", Xps(rows));
			Assert.Equal(Frames(dwi, 0), Frames(Run<Image4DFloat>("Signal", forward), 0), (a, b) => Math.Abs(a - b) < 1e-3);

			// QTI: the single tensor has uFA = FA and no variance of sizes; the isotropic mix has its C_MD (to the
			// second cumulant, 0.038) and no anisotropy.
			var qti = new NodeQTIEstimator();
			Feed(qti, "Signal", dwi);
			Feed(qti, "XPS", Xps(rows));
			Feed(qti, "Mask", mask);
			var qmd = Run<Image4DFloat>("MD", qti);
			Image4DFloat qfa = Out<Image4DFloat>(qti, "FA"), ufa = Out<Image4DFloat>(qti, "uFA"), cmd = Out<Image4DFloat>(qti, "C_MD");
			Assert.Equal(0.7667e-9, qmd[0, 0, 0], 1e-13);
			Assert.Equal(fa, qfa[0, 0, 0], 4);
			Assert.Equal(fa, ufa[0, 0, 0], 4);
			Assert.Equal(0, cmd[0, 0, 0], 4);
			Assert.Equal(1e-9, qmd[1, 0, 0], 1e-11);
			Assert.Equal(0, qfa[1, 0, 0], 3);
			Assert.Equal(0, ufa[1, 0, 0], 2);
			Assert.Equal(0.04, cmd[1, 0, 0], 0.004);
			Assert.Equal(new float[] { 0, 0, 0, 0 }, new[] { qmd, qfa, ufa, cmd }.Select(map => map[2, 0, 0]));
		}

		[Fact]
		public void DistributionNodesGiveTheSignalAndTheStatisticsOfADistribution()
		{
			// b = 0, then at 0.5, 1, 2 and 3 ms/µm²: linear b-tensors along 15 directions and one spherical.
			var rows = new List<(double b, double bDelta, double[] u)> { (0, 1, new double[] { 1, 0, 0 }) };
			foreach (double b in new[] { 0.5e9, 1e9, 2e9, 3e9 })
			{
				rows.AddRange(Directions(15).Select(u => (b, 1.0, u)));
				rows.Add((b, 0, new double[] { 1, 0, 0 }));
			}
			// Voxel 0 holds two tensors: weight 60 of D∥ = 2, D⊥ = 0.5 µm²/ms along x (θ = 90°, φ = 0; D_iso 1,
			// D_Δ 0.5) and weight 40 of an isotropic 3 µm²/ms; voxel 1 none.
			float[] model = { 2, 2e-9f, 0.5e-9f, (float)(Math.PI / 2), 0, 60, 3e-9f, 3e-9f, 0, 0, 40 };
			Image4DFloat distribution = Image(2, 1, 1, 11, (x, y, z, t) => x == 0 ? model[t] : 0);

			// Its signal, by hand: 60 exp(-b (D⊥ + (D∥ - D⊥) (B:xx)/b)) + 40 exp(-3 b), B:xx the b-tensor's xx.
			var generation = new NodeDTDSignalGeneration();
			Feed(generation, "Model", distribution);
			Feed(generation, "XPS", Xps(rows));
			Image4DFloat dwi = Run<Image4DFloat>("Signal", generation);
			var expected = rows.Select(r => 60 * Math.Exp(-r.b * 0.5e-9 - Tensor(r.b, r.bDelta, r.u)[0, 0] * 1.5e-9) + 40 * Math.Exp(-r.b * 3e-9));
			Assert.Equal(expected, Frames(dwi, 0).Select(v => (double)v), (a, b) => Math.Abs(a - b) < 1e-4);
			Assert.All(Frames(dwi, 1), v => Assert.Equal(0, v));

			// E[D_iso] = 1.8, E[D_Δ²] = 0.15, Var[D_iso] = 0.96, Var[D_Δ²] = 0.015, Cov = -0.12 (µm²/ms as powers).
			var descriptors = new NodeDTDStatisticalDescriptors();
			Feed(descriptors, "Model", distribution);
			Assert.Equal(new[] { 1.8e-9, 0.15, 0.96e-18, 0.015, -0.12e-9 }, Frames(Run<Image4DFloat>("Descriptors", descriptors), 0).Select(v => (double)v),
				(a, b) => Math.Abs(a - b) <= 1e-6 * Math.Abs(a));

			// Fractions and mean D_iso in bins: of D_iso (edge 2 µm²/ms), D_Δ (-0.1, 0.1), D_Δ² (0.1, 0.4), D∥/D⊥ (0.5, 3).
			var fractions = new NodeDTDFractionMap();
			Feed(fractions, "Model", distribution);
			Assert.Equal(new float[] { 0.6f, 0.4f }, Frames(Run<Image4DFloat>("Fractions", fractions), 0));
			foreach (var (node, f, d) in new (Node, float[], float[])[] {
				(new NodeCTD2(), new float[] { 0, 0.4f, 0.6f }, new float[] { 0, 3e-9f, 1e-9f }),
				(new NodeCTD1(), new float[] { 0.4f, 0.6f, 0 }, new float[] { 3e-9f, 1e-9f, 0 }),
				(new NodeCTD3(), new float[] { 0, 0.4f, 0.6f }, new float[] { 0, 3e-9f, 1e-9f }) })
			{
				Feed(node, "Model", distribution);
				Assert.Equal(f, Frames(Run<Image4DFloat>("Fractions", node), 0));
				Assert.Equal(d, Frames(Out<Image4DFloat>(node, "Mean D_iso"), 0), (a, b) => Math.Abs(a - b) < 1e-15);
				Assert.All(Frames(Out<Image4DFloat>(node, "Fractions"), 1), v => Assert.Equal(0, v));
			}

			// DTD Analysis of that signal: a distribution with the same mean D_iso (within 5%) that gives the signal back
			// (within 1% of S0).
			var analysis = new NodeDTDAnalysis();
			Link(generation, "Signal", analysis, "Signal");
			Feed(analysis, "XPS", Xps(rows));
			var again = new NodeDTDStatisticalDescriptors();
			Link(analysis, "Model", again, "Model");
			Assert.Equal(1.8e-9, Run<Image4DFloat>("Descriptors", analysis, again)[0, 0, 0, 0], 0.09e-9);
			var regeneration = new NodeDTDSignalGeneration();
			Link(analysis, "Model", regeneration, "Model");
			Feed(regeneration, "XPS", Xps(rows));
			Assert.Equal(Frames(dwi, 0), Frames(Run<Image4DFloat>("Signal", regeneration), 0), (a, b) => Math.Abs(a - b) < 1);
			Assert.Equal(0, Out<Image4DFloat>(analysis, "Model")[1, 0, 0, 0]);
		}
	}
}
