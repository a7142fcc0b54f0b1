using System;
using System.Linq;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Xunit;

namespace Mice.Tests.Nodes
{
	// Filters and deconvolution, noise, grayscale morphology.
	public class FilterNodeTests
	{
		[Fact]
		public void MedianRemovesASpikeThatTheBoxMeanSpreads()
		{
			var image = Rig.Image(5, 5, 3, 1, (x, y, z, t) => x == 2 && y == 2 && z == 1 ? 37 : 10);
			var median = new NodeImageMedianFilter();
			Rig.Feed(median, "Image", image);
			var box = new NodeBoxMeanFilter { RadiusX = 1, RadiusY = 1, RadiusZ = 1 };
			Rig.Feed(box, "Image", image);

			var smooth = Rig.Run<Image4DFloat>("Output", median);
			var mean = Rig.Run<Image4DFloat>("Output", box);

			Assert.All(smooth.GetArray(), v => Assert.Equal(10, v));
			Assert.Equal(11, mean[2, 2, 1], 4);
			Assert.Equal(11, mean[1, 1, 0], 4);
			Assert.Equal(10, mean[0, 0, 0], 4);
		}

		[Fact]
		public void ItkFiltersRunFrameByFrameAndKeepTheGeometry()
		{
			var rotation = Image4D.CosinesToMatrix(new double[] { 0, 1, 0, -1, 0, 0 });
			var image = Image4DFloat.CreateEmpty("scan", 5, 5, 3, 2, 2, 1, 3, new Vector3(10, 20, 30), rotation, null, new[] { TimeSpan.Zero, TimeSpan.FromSeconds(7) });
			for (int i = 0; i < image.Count; i++)
				image[i] = 10;
			image[2, 2, 1, 1] = 37;
			var box = new NodeBoxMeanFilter { RadiusX = 1, RadiusY = 1, RadiusZ = 1 };
			Rig.Feed(box, "Image", image);

			var result = Rig.Run<Image4DFloat>("Output", box);

			Assert.Equal(10, result[2, 2, 1, 0], 4);
			Assert.Equal(11, result[2, 2, 1, 1], 4);
			Assert.Equal("scan", result.Name);
			Assert.True(result.IsGeometricallyEqual(image));
			Assert.Equal(image.Orientation.ToString(), result.Orientation.ToString());
			Assert.Equal(TimeSpan.FromSeconds(7), result.TimeOffset[1]);
		}

		[Fact]
		public void LandweberDeconvolutionSharpensABlurredImpulse()
		{
			var blurred = Rig.Image(7, 1, 1, 1, (x, y, z, t) => x == 3 ? 0.5f : x == 2 || x == 4 ? 0.25f : 0);
			var kernel = Rig.Image(3, 1, 1, 1, (x, y, z, t) => x == 1 ? 2 : 1);
			var plain = new NodeImageLandweberDeconvolution { Alpha = 1, It = 10, Norm = true };
			Rig.Feed(plain, "Image", blurred);
			Rig.Feed(plain, "Kernel", kernel);
			var projected = new NodeImageProjectedLandweberDeconvolution { Alpha = 1, It = 200, Norm = true };
			Rig.Feed(projected, "Image", blurred);
			Rig.Feed(projected, "Kernel", kernel);

			var sharper = Rig.Run<Image4DFloat>("Output", plain);
			var sharp = Rig.Run<Image4DFloat>("Output", projected);

			Assert.True(sharper[3] > 0.65, "centre " + sharper[3]);
			Assert.True(sharper[1] < 0, "the plain form may go negative");
			Assert.Equal(1, sharp[3], 2);
			Assert.All(sharp.GetArray(), v => Assert.True(v >= 0));
		}

		[Fact]
		public void NoiseNodesDrawFromTheirDistributions()
		{
			var blank = Rig.Image(16, 16, 8, 1, (x, y, z, t) => 0);
			var normal = new NodeImageNormalNoise { TY = NodeImageNormalNoise.NoiseMethod.Replace, Mean = 5, SD = 2 };
			Rig.Feed(normal, "Image", blank);
			var counts = new NodeImagePoissonNoise { TY = NodeImagePoissonNoise.NoiseMethod.Replace, UseM = true };
			Rig.Feed(counts, "Image", Rig.Image(16, 16, 8, 1, (x, y, z, t) => 4));

			var n = Rig.Run<Image4DFloat>("Output", normal);
			var p = Rig.Run<Image4DFloat>("Output", counts);

			Assert.InRange(n.Mean(), 4.75, 5.25);
			Assert.InRange(n.SD(), 1.8, 2.2);
			Assert.InRange(p.Mean(), 3.7, 4.3);
			Assert.All(p.GetArray(), v => Assert.True(v >= 0 && v == Math.Floor(v)));

			// A zero voxel is no valid Poisson mean.
			var refused = new NodeImagePoissonNoise { UseM = true };
			Rig.Feed(refused, "Image", blank);
			Assert.ThrowsAny<Exception>(() => refused.Evaluate());
		}

		[Fact]
		public void GrayscaleMorphologyFillsPitsAndOpensThinRidges()
		{
			var pit = Rig.Image(5, 5, 1, 1, (x, y, z, t) => x == 0 || y == 0 || x == 4 || y == 4 ? 2 : x == 2 && y == 2 ? 1 : 5);
			var fill = new NodeImageFillHole();
			Rig.Feed(fill, "Image", pit);
			var ridge = Rig.Image(5, 5, 1, 1, (x, y, z, t) => x == 1 ? 4 : 1);
			var open = new NodeImageOpening { RadiusZ = 0 };
			Rig.Feed(open, "Image", ridge);
			var dilate = new NodeImageDilate { RadiusX = 1, RadiusY = 0, RadiusZ = 0 };
			Rig.Feed(dilate, "Image", ridge);

			Assert.Equal(5, Rig.Run<Image4DFloat>("Out", fill)[2, 2]);
			Assert.All(Rig.Run<Image4DFloat>("Out", open).GetArray(), v => Assert.Equal(1, v));
			var wide = Rig.Run<Image4DFloat>("Out", dilate);
			Assert.Equal(new float[] { 4, 4, 4, 1, 1 }, Enumerable.Range(0, 5).Select(x => wide[x, 3]).ToArray());
		}
	}
}
