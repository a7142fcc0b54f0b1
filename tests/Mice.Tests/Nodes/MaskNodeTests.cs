using System;
using System.Linq;
using Mice.Nodes;
using Mice.Types;
using Xunit;

namespace Mice.Tests.Nodes
{
	// Masks, segmentation, measurement.
	public class MaskNodeTests
	{
		[Fact]
		public void MasksAreCombinedGrownInvertedAndApplied()
		{
			var and = new NodeMaskAnd();
			Rig.Feed(and, "In", Rig.Mask(6, 6, 1, 1, (x, y, z, t) => x < 3));
			Rig.Feed(and, "In", Rig.Mask(6, 6, 1, 1, (x, y, z, t) => y < 3));
			var grow = new NodeMaskDilate { RadiusX = 1, RadiusY = 1, RadiusZ = 0 };
			Rig.Link(and, "Out", grow, "Mask");
			var outside = new NodeMaskNot();
			Rig.Link(grow, "Out", outside, "In");
			var apply = new NodeMaskApply { VV = -1 };
			Rig.Feed(apply, "Image", Rig.Image(6, 6, 1, 1, (x, y, z, t) => x + 10 * y));
			Rig.Link(outside, "Out", apply, "Mask");

			var grown = Rig.Run<Image4DBool>("Out", and, grow);
			var kept = Rig.Run<Image4DFloat>("Result", outside, apply);

			Assert.Equal("####../####../####../####../....../......", Rig.Rows(grown));
			Assert.Equal(-1, kept[0, 0]);
			Assert.Equal(-1, kept[3, 3]);
			Assert.Equal(34, kept[4, 3]);
			Assert.Equal(36 - 16, kept.GetArray().Count(v => v != -1));

			// Slice by slice, an enclosed hole is filled and a notch open at the right edge is kept.
			var fill = new NodeMaskFillHole();
			Rig.Feed(fill, "Mask", Rig.Mask(6, 6, 2, 1, (x, y, z, t) => !(x == 2 && y == 2) && !(x == 5 && y > 0 && y < 5)));
			var filled = Rig.Run<Image4DBool>("Out", fill);
			Assert.Equal("######/#####./#####./#####./#####./######", Rig.Rows(filled, 1));
		}

		// The default kernel, ITK's ball of radius 1, is the 3x3x3 cube less its 8 corners.
		[Fact]
		public void DilateWithTheDefaultBallGrowsOneVoxelToNineteen()
		{
			var dilate = new NodeMaskDilate();
			Rig.Feed(dilate, "Mask", Rig.Mask(5, 5, 5, 1, (x, y, z, t) => x == 2 && y == 2 && z == 2));
			var grown = Rig.Run<Image4DBool>("Out", dilate);
			Assert.Equal(19, grown.GetArray().Count(v => v));
			Assert.True(grown[1, 1, 2]);
			Assert.False(grown[1, 1, 1]);
		}

		[Fact]
		public void AMaskAppliesToEveryFrameOrToAsManyAndCropsToItsBounds()
		{
			var image = Rig.Image(4, 4, 1, 3, (x, y, z, t) => 1 + x + 4 * y + 100 * t);
			var apply = new NodeMaskApply { CI = true };
			Rig.Feed(apply, "Image", image);
			Rig.Feed(apply, "Mask", Rig.Mask(4, 4, 1, 1, (x, y, z, t) => x >= 1 && x <= 2 && y == 2));
			var cropped = Rig.Run<Image4DFloat>("Result", apply);
			Assert.Equal(new[] { 2, 1, 1 }, cropped.Size);
			Assert.Equal(new float[] { 10, 11, 110, 111, 210, 211 }, cropped.GetArray());
			Assert.Equal(1, cropped.Position[0]);
			Assert.Equal(2, cropped.Position[1]);

			var mismatch = new NodeMaskApply();
			Rig.Feed(mismatch, "Image", image);
			Rig.Feed(mismatch, "Mask", Rig.Mask(4, 4, 1, 2, (x, y, z, t) => true));
			Assert.ThrowsAny<Exception>(() => mismatch.Evaluate());

			var and = new NodeMaskAnd();
			Rig.Feed(and, "In", Rig.Mask(4, 4, 1, 1, (x, y, z, t) => true));
			Rig.Feed(and, "In", Rig.Mask(4, 4, 2, 1, (x, y, z, t) => true));
			Assert.Equal("Matrix sizes not compatible.", Assert.ThrowsAny<Exception>(() => and.Evaluate()).Message);
		}

		[Fact]
		public void RegionsAreLabelledKeptBySizeAndReconstructedFromSeeds()
		{
			// A 3x3 blob on the left and a 2x3 blob on the right.
			var blobs = Rig.Mask(7, 5, 1, 1, (x, y, z, t) => (x < 3 || x > 4) && y > 0 && y < 4);
			var labels = new NodeMaskToRegionImage();
			Rig.Feed(labels, "Mask", blobs);
			var largest = new NodeRegionShapeKeep { Keep = 1, Property = NodeRegionShapeKeep.ShapeProperty.NumberOfPixels };
			Rig.Link(labels, "Image", largest, "Label Map");
			var fromSeed = new NodeMaskSeedReconstruction();
			Rig.Feed(fromSeed, "Mask", blobs);
			Rig.Feed(fromSeed, "Seed", Rig.Mask(7, 5, 1, 1, (x, y, z, t) => x == 6 && y == 3));

			var map = Rig.Run<Image4DFloat>("Image", labels);
			var kept = Rig.Run<Image4DBool>("Mask", largest);
			var seeded = Rig.Run<Image4DBool>("Out", fromSeed);

			Assert.Equal(new float[] { 0, 1, 2 }, map.GetArray().Distinct().OrderBy(v => v).ToArray());
			Assert.NotEqual(map[0, 1], map[6, 1]);
			Assert.Equal("......./###..../###..../###..../.......", Rig.Rows(kept));
			Assert.Equal("......./.....##/.....##/.....##/.......", Rig.Rows(seeded));
		}

		[Fact]
		public void ThresholdsSplitABimodalImageAndGrowFromASeed()
		{
			var image = Rig.Image(6, 4, 1, 1, (x, y, z, t) => x < 2 ? 10 + y % 2 : x == 2 ? 0 : 50 + y % 3);
			var otsu = new NodeOtsuThreshold();
			Rig.Feed(otsu, "Image", image);
			var level = new NodeImageToMask { DivVal = 5, DivType = NodeImageToMask.Dividetype.Higher };
			Rig.Feed(level, "Image", image);
			var grow = new NodeImageConnectedThreshold { IX = 0, IY = 0, IZ = 0, LB = 5, UB = 100 };
			Rig.Feed(grow, "Image", image);
			var classes = new NodeOtsuMulti { NumOfTh = 1 };
			Rig.Feed(classes, "Image", image);

			Assert.Equal("...###/...###/...###/...###", Rig.Rows(Rig.Run<Image4DBool>("Mask", otsu)));
			Assert.Equal("##.###/##.###/##.###/##.###", Rig.Rows(Rig.Run<Image4DBool>("Mask", level)));
			Assert.Equal("##..../##..../##..../##....", Rig.Rows(Rig.Run<Image4DBool>("Out", grow)));
			var labelled = Rig.Run<Image4DFloat>("Output", classes);
			Assert.Equal(labelled[0, 0], labelled[2, 0]);
			Assert.NotEqual(labelled[0, 0], labelled[5, 0]);
			double threshold = double.Parse(Rig.Cell(classes.Outputs["Thresholds"].GetValue<DataCollection>(), 0, "Threshold 1"), System.Globalization.CultureInfo.InvariantCulture);
			Assert.InRange(threshold, 11, 50);
		}

		[Fact]
		public void StatisticsOfAMaskedImageReachANumber()
		{
			var image = Rig.Image(4, 4, 2, 2, (x, y, z, t) => x + 4 * y + 16 * z + 100 * t);
			var stats = new NodeImageStatistics();
			Rig.Feed(stats, "Input", image);
			Rig.Feed(stats, "Masks", Rig.Mask(4, 4, 2, 2, (x, y, z, t) => x < 2 && y < 2, "corner"));
			var mean = new NodeDataToDouble { CName = "mean" };
			Rig.Link(stats, "Output", mean, "Data");
			var size = new NodeMaskToDouble { VCTT = true };
			Rig.Feed(size, "Image", Rig.Mask(4, 4, 2, 2, (x, y, z, t) => x < 2 && y < 2, "corner"));

			Assert.Equal(60.5, Rig.Run<double>("Value", stats, mean), 6);
			var table = stats.Outputs["Output"].GetValue<DataCollection>();
			Assert.Equal("corner", Rig.Cell(table, 0, "Mask Name"));
			Assert.Equal("121", Rig.Cell(table, 0, "Max"));
			Assert.Equal(16, Rig.Run<double>("Voxel Count True", size));

			// Frame by frame, each row's volume is that frame's 2 x 2 x 2 voxels of 1 mm³.
			stats.CalcFramewise = true;
			stats.CVol = true;
			table = Rig.Run<DataCollection>("Output", stats);
			Assert.Equal("2", Rig.Cell(table, 1, "Time Frame"));
			Assert.Equal("0.008", Rig.Cell(table, 1, "Volume cc"));

			// The adjusted Fisher-Pearson skewness is sqrt(n(n - 1)) / (n - 2) times the plain one: sqrt(12) / 2 for 4 voxels.
			var skew = new NodeImageStatistics { CSkewness = true };
			Rig.Feed(skew, "Input", Rig.Image(4, 1, 1, 1, (x, y, z, t) => x == 3 ? 4 : 0));
			Rig.Feed(skew, "Masks", Rig.Mask(4, 1, 1, 1, (x, y, z, t) => true, "all"));
			var skewTable = Rig.Run<DataCollection>("Output", skew);
			double plain = double.Parse(Rig.Cell(skewTable, 0, "Skewness (Fisher-Pearson)"), System.Globalization.CultureInfo.InvariantCulture);
			double adjusted = double.Parse(Rig.Cell(skewTable, 0, "Skewness (Adjusted Fisher-Pearson)"), System.Globalization.CultureInfo.InvariantCulture);
			Assert.True(plain > 0);
			Assert.Equal(Math.Sqrt(12) / 2, adjusted / plain, 5);
		}

		[Fact]
		public void OverlapAndDistanceRowsLineUpWithTheirHeaders()
		{
			var three = Rig.Mask(6, 6, 1, 1, (x, y, z, t) => x < 3, "three");
			var four = Rig.Mask(6, 6, 1, 1, (x, y, z, t) => x < 4, "four");
			var overlap = new NodeMaskOverlapMeasures();
			Rig.Feed(overlap, "Masks", three);
			Rig.Feed(overlap, "Masks", four);
			var distance = new NodeMaskHausdorff();
			Rig.Feed(distance, "Masks", three);
			Rig.Feed(distance, "Masks", four);

			var o = Rig.Run<DataCollection>("Measures", overlap);
			var d = Rig.Run<DataCollection>("Distances", distance);

			Assert.Equal("three", Rig.Cell(o, 0, "Mask 1"));
			Assert.Equal(2 * 18.0 / 42, double.Parse(Rig.Cell(o, 0, "Dice Coefficient"), System.Globalization.CultureInfo.InvariantCulture), 10);
			Assert.Equal("0.75", Rig.Cell(o, 0, "Jaccard Coefficient"));
			Assert.Equal("0.25", Rig.Cell(o, 0, "False Negative Error"));
			Assert.Equal("1", Rig.Cell(d, 0, "Hausdorff Distance"));
			Assert.Equal("0.125", Rig.Cell(d, 0, "Average Hausdorff Distance"));

			// Over two frames and slice by slice, each row carries its frame (and slice) under the matching header.
			var sliced = new NodeMaskOverlapMeasures { Sw = true };
			Rig.Feed(sliced, "Masks", Rig.Mask(3, 3, 2, 2, (x, y, z, t) => x <= z + t, "a"));
			Rig.Feed(sliced, "Masks", Rig.Mask(3, 3, 2, 2, (x, y, z, t) => x <= z + t, "b"));
			var s = Rig.Run<DataCollection>("Measures", sliced);
			Assert.Equal(4, s.Data.Rows.Count);
			Assert.Equal(new[] { "1", "2", "1", "2" }, Enumerable.Range(0, 4).Select(i => Rig.Cell(s, i, "Slice")));
			Assert.Equal(new[] { "0", "0", "1", "1" }, Enumerable.Range(0, 4).Select(i => Rig.Cell(s, i, "Time frame")));
			Assert.All(Enumerable.Range(0, 4), i => Assert.Equal("1", Rig.Cell(s, i, "Dice Coefficient")));
		}
	}
}
