using System;
using System.Data;
using Mice.Nodes;
using Mice.Types;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// Co-occurrence matrices, Haralick features, moving-window maps and local binary patterns.
	public class TextureTests
	{
		[Fact]
		public void StripesGiveTheirCoOccurrenceFeaturesAndPatterns()
		{
			// Vertical stripes 0/1: horizontal neighbours always differ (levels 0 and 3 of 4), vertical ones never.
			Image4DFloat stripes = Image(6, 6, 2, 1, (x, y, z, t) => x % 2);
			NodeTextureGLCM glcm = new NodeTextureGLCM() { NumBins = 4 };
			Feed(glcm, "Input", stripes);
			glcm.Evaluate();
			Image4DFloat horizontal = Out<Image4DFloat>(glcm, "Horizontal"), vertical = Out<Image4DFloat>(glcm, "Vertical");
			Assert.Equal(0.5, horizontal[0, 3], 6);
			Assert.Equal(0.5, horizontal[3, 0], 6);
			Assert.Equal(0.5, vertical[3, 3], 6);
			Assert.Equal(3, Out<Image4DFloat>(glcm, "Quantized Image")[1, 4, 1]);

			NodeTextureAnalyzeGLCM haralick = new NodeTextureAnalyzeGLCM();
			Link(glcm, "Horizontal", haralick, "GLCM Inputs");
			Link(glcm, "Vertical", haralick, "GLCM Inputs");
			haralick.Evaluate();
			DataTable table = Out<DataCollection>(haralick, "Result").Data;
			Assert.Equal("Horizontal", table.Rows[0]["Direction"]);
			Assert.Equal("4", table.Rows[0]["Bins"]);
			Assert.Equal(9, double.Parse((string)table.Rows[0]["Contrast"]), 5);
			Assert.Equal(0, double.Parse((string)table.Rows[1]["Contrast"]), 5);
			Assert.Equal(Math.Log(2), double.Parse((string)table.Rows[0]["Entropy"]), 5);
			Assert.Equal(0.5, double.Parse((string)table.Rows[1]["Energy"]), 5);

			// The moving window (hidden) maps the same contrast per voxel, inside its border.
			NodeTextureAnalysisMVGLCM moving = new NodeTextureAnalysisMVGLCM() { MSize = 3, NumBins = 4, Param = TextureProcessor.Parameter.Contrast };
			Feed(moving, "Input", stripes);
			moving.Evaluate();
			Assert.Equal(9, Out<Image4DFloat>(moving, "Horizontal")[2, 3, 1], 5);
			Assert.Equal(0, Out<Image4DFloat>(moving, "Vertical")[2, 3, 1], 5);
			Assert.Equal(0, Out<Image4DFloat>(moving, "Horizontal")[0, 3, 1]);
			// A flat window (here all 10s, above the bin count) puts every voxel in one bin: no contrast.
			NodeTextureAnalysisMVGLCM flat = new NodeTextureAnalysisMVGLCM() { MSize = 3, NumBins = 4, Param = TextureProcessor.Parameter.Contrast };
			Feed(flat, "Input", Image(6, 6, 1, 1, (x, y, z, t) => 10));
			flat.Evaluate();
			Assert.Equal(0, Out<Image4DFloat>(flat, "Horizontal")[2, 3], 5);

			// LBP: one brighter neighbour (above the centre) is bit 2; rotation invariance turns it into 1.
			Image4DFloat spot = Image(3, 3, 1, 1, (x, y, z, t) => x == 1 && y == 1 ? 5 : x == 1 && y == 0 ? 9 : 1);
			NodeTextureLBP lbp = new NodeTextureLBP() { RotInvar = false };
			Feed(lbp, "Input", spot);
			lbp.Evaluate();
			Assert.Equal(4, Out<Image4DFloat>(lbp, "LBP Image")[1, 1]);
			lbp.RotInvar = true;
			lbp.Evaluate();
			Assert.Equal(1, Out<Image4DFloat>(lbp, "LBP Image")[1, 1]);
			lbp.Method = NodeTextureLBP.LBPMethod.MoreIsMore;
			lbp.Evaluate();
			Assert.Equal(127, Out<Image4DFloat>(lbp, "LBP Image")[1, 1]);
		}

		[Fact]
		public void WindowsAndMasksDecideWhichPairsCountAndFeaturesNeedANormalisedMatrix()
		{
			// Values 0, 1 and 5 across x; a fixed window 0..2 that ignores outside voxels leaves only 0-1 pairs.
			Image4DFloat image = Image(6, 4, 1, 1, (x, y, z, t) => x % 3 == 2 ? 5 : x % 3);
			NodeTextureGLCM glcm = new NodeTextureGLCM() { NumBins = 4, FixedWin = true, WinMin = 0, WinMax = 2, IgnoreVoxWin = true };
			Feed(glcm, "Input", image);
			glcm.Evaluate();
			Image4DFloat horizontal = Out<Image4DFloat>(glcm, "Horizontal");
			Assert.Equal(0.5, horizontal[0, 2], 6);
			Assert.Equal(1, horizontal.Sum(), 5);
			// Kept inside the window instead, the 5s are clamped to the top level and pair too.
			glcm.IgnoreVoxWin = false;
			glcm.Evaluate();
			Assert.True(Out<Image4DFloat>(glcm, "Horizontal")[2, 3] > 0);
			// A mask keeps only pairs with both voxels inside.
			glcm.FixedWin = false;
			Feed(glcm, "Mask", Mask(image, (x, y, z) => x < 2));
			glcm.Evaluate();
			Assert.Equal(0.5, Out<Image4DFloat>(glcm, "Horizontal")[0, 3], 6);
			Assert.Equal(0, Out<Image4DFloat>(glcm, "Vertical")[0, 3], 6);
			glcm.WinMax = -1;
			Assert.Contains("Maximum window value", Assert.Throws<Exception>(() => glcm.Evaluate()).Message);

			// Haralick features want a matrix summing to 1 and at least one feature; the invariant form renames the columns.
			NodeTextureAnalyzeGLCM haralick = new NodeTextureAnalyzeGLCM() { Inv = true };
			Image4DFloat counts = Image(4, 4, 1, 1, (x, y, z, t) => x == y ? 1 : 0);
			Feed(haralick, "GLCM Inputs", counts);
			Assert.Contains("forget to divide", Assert.Throws<Exception>(() => haralick.Evaluate()).Message);
			for (int i = 0; i < counts.Count; i++)
				counts[i] /= 4;
			haralick.Evaluate();
			DataTable table = Out<DataCollection>(haralick, "Result").Data;
			Assert.Equal("Unknown", table.Rows[0]["Direction"]);
			Assert.Equal(0, double.Parse((string)table.Rows[0]["Invariant Contrast"]), 6);
			foreach (string feature in new[] { "Cont", "IDiff", "Ene", "Ent", "MaxP", "Corr", "SosVar", "Homog", "Dissim", "SumAvg", "SumVar", "SumEnt", "DiffVar", "DiffEnt", "IMC1", "IMC2", "AC", "CS", "CProm", "DiffA" })
				typeof(NodeTextureAnalyzeGLCM).GetProperty(feature).SetValue(haralick, false);
			Assert.Contains("at least one parameter", Assert.Throws<Exception>(() => haralick.Evaluate()).Message);
		}
	}
}
