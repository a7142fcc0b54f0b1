using System;
using Complex = System.Numerics.Complex;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Nodes.Filters;
using Mice.Types;
using Xunit;

namespace Mice.Tests.Nodes
{
	// Image arithmetic, complex/vector/FFT, creation and geometry.
	public class ImageNodeTests
	{
		[Fact]
		public void ImagesAreSubtractedComputedVoxelwiseAndTruncated()
		{
			var subtract = new NodeImageSubtract();
			Rig.Feed(subtract, "Image", Rig.Image(4, 3, 2, 1, (x, y, z, t) => x + 10 * y));
			Rig.Feed(subtract, "Subtract", Rig.Image(4, 3, 2, 1, (x, y, z, t) => 1));
			var two = new NodeGenerateDouble { V = 2 };
			var formula = new NodeImageExpression { NumNum = 1, Expression = "a * b + vix" };
			Rig.Link(subtract, "Out", formula, "a");
			Rig.Link(two, "Value", formula, "b");
			var truncate = new NodeImageTruncate { NewMin = 0, NewMax = 30 };
			Rig.Link(formula, "Result", truncate, "In");

			var result = Rig.Run<Image4DFloat>("Out", subtract, two, formula, truncate);

			Assert.Equal(0, result[0, 0, 0]);
			Assert.Equal(7, result[3, 0, 1]);
			Assert.Equal(21, result[1, 1, 0]);
			Assert.Equal(30, result[3, 2, 1]);
		}

		[Fact]
		public void ArithmeticRefusesMismatchedOrZeroDivisorsAndSelectsByBit()
		{
			var add = new NodeImageAdd();
			Rig.Feed(add, "Add", Rig.Image(2, 2, 1, 1, (x, y, z, t) => 1));
			Rig.Feed(add, "Add", Rig.Image(2, 2, 2, 1, (x, y, z, t) => 1));
			Assert.Equal("Matrix sizes not compatible.", Assert.ThrowsAny<Exception>(() => add.Evaluate()).Message);

			var divide = new NodeImageDivide();
			Rig.Feed(divide, "Image", Rig.Image(2, 2, 1, 1, (x, y, z, t) => 1));
			Rig.Feed(divide, "Divide Images", Rig.Image(2, 2, 1, 1, (x, y, z, t) => x));
			Assert.Equal("Division by zero.", Assert.ThrowsAny<Exception>(() => divide.Evaluate()).Message);

			var pick = new NodeImageSelectTwo();
			var one = Rig.Image(1, 1, 1, 1, (x, y, z, t) => 1);
			Rig.Feed(pick, "0", Rig.Image(1, 1, 1, 1, (x, y, z, t) => 0));
			Rig.Feed(pick, "1", one);
			Rig.Feed(pick, "Bit", true);
			var picked = Rig.Run<Image4DFloat>("Out", pick);
			Assert.Equal(1, picked[0]);
			Assert.NotSame(one, picked);

			var normalize = new NodeNormalize { NewMin = -1, NewMax = 1, SliceWise = true };
			Rig.Feed(normalize, "In", Rig.Image(3, 1, 2, 1, (x, y, z, t) => x * (z + 1)));
			var normalized = Rig.Run<Image4DFloat>("Out", normalize);
			Assert.Equal(new float[] { -1, 0, 1, -1, 0, 1 }, normalized.GetArray());
			// A flat slice has no range to stretch and goes to the new minimum.
			var flatSlice = new NodeNormalize { NewMin = -1, NewMax = 1, SliceWise = true };
			Rig.Feed(flatSlice, "In", Rig.Image(3, 1, 2, 1, (x, y, z, t) => x * z));
			Assert.Equal(new float[] { -1, -1, -1, -1, 0, 1 }, Rig.Run<Image4DFloat>("Out", flatSlice).GetArray());
		}

		[Fact]
		public void VoxelPositionsInAFormulaFollowEveryFrame()
		{
			var image = Image4DFloat.CreateEmpty("img", 2, 1, 1, 3, 2, 1, 1, new Vector3(10, 0, 0), Matrix3.Identity);
			var formula = new NodeImageExpression { Expression = "vpx + a" };
			Rig.Feed(formula, "a", image);
			var result = Rig.Run<Image4DFloat>("Result", formula);
			Assert.Equal(new float[] { 10, 12, 10, 12, 10, 12 }, result.GetArray());
		}

		[Fact]
		public void ForwardFFTCentresTheMeanAndTheInverseGivesTheImageBack()
		{
			var image = Rig.Image(4, 3, 2, 1, (x, y, z, t) => x * 1.5f + y * y - z + 0.25f);
			var forward = new NodeFlexibleForwardFFT();
			Rig.Feed(forward, "Image", image);
			var parts = new NodeComplexToPMImage();
			Rig.Link(forward, "Output", parts, "Image");
			var inverse = new NodeFlexibleInverseFFT { Input = AbstractNodeFlexibleFFT.IOType.Complex, Output = AbstractNodeFlexibleFFT.IOType.Real };
			Rig.Link(forward, "Output", inverse, "Image");

			var magnitude = Rig.Run<Image4DFloat>("Magnitude", forward, parts);
			var back = Rig.Run<Image4DFloat>("Output", inverse);

			// Centred and orthonormal: the zero frequency sits at n/2 and holds sum / sqrt(N).
			Assert.Equal(image.Sum() / Math.Sqrt(24), magnitude[2, 1, 1], 4);
			for (int i = 0; i < image.Count; i++)
				Assert.Equal(image[i], back[i], 4);
		}

		[Fact]
		public void FFTSignConventionAndOddShiftsRoundTrip()
		{
			var forward = new NodeFlexibleForwardFFT { Centered = false, Normalization = AbstractNodeFlexibleFFT.NormalizationType.None };
			Rig.Feed(forward, "Image", Rig.Image(4, 1, 1, 1, (x, y, z, t) => x == 1 ? 1 : 0));
			var k = Rig.Run<Image4DComplex>("Output", forward);
			// exp(-2 pi i k / 4) for an impulse at x = 1.
			Complex[] expected = { 1, -Complex.ImaginaryOne, -1, Complex.ImaginaryOne };
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(expected[i].Real, k[i].Real, 10);
				Assert.Equal(expected[i].Imaginary, k[i].Imaginary, 10);
			}

			var shift = new NodeForwardFFTShift();
			Rig.Feed(shift, "Image", Rig.Image(5, 1, 1, 1, (x, y, z, t) => x));
			var unshift = new NodeInverseFFTShift();
			Rig.Link(shift, "Output", unshift, "Image");
			Assert.Equal(new float[] { 3, 4, 0, 1, 2 }, Rig.Run<Image4DFloat>("Output", shift).GetArray());
			Assert.Equal(new float[] { 0, 1, 2, 3, 4 }, Rig.Run<Image4DFloat>("Output", unshift).GetArray());
		}

		[Fact]
		public void VectorFieldsAreBuiltCrossedAndMeasured()
		{
			var field = new NodeVectorGenerateImages();
			Rig.Feed(field, "X", Rig.Image(2, 1, 1, 1, (x, y, z, t) => 3));
			Rig.Feed(field, "Y", Rig.Image(2, 1, 1, 1, (x, y, z, t) => 4 * x));
			Rig.Feed(field, "Z", Rig.Image(2, 1, 1, 1, (x, y, z, t) => 0));
			var cross = new NodeVectorCrossProduct { ScalarX = 0, ScalarY = 0, ScalarZ = 1 };
			Rig.Link(field, "Vector Field", cross, "v1");
			var length = new NodeVectorToImage();
			Rig.Link(field, "Vector Field", length, "v");

			var crossed = Rig.Run<Image4DVector3>("Out", field, cross);
			var norm = Rig.Run<Image4DFloat>("Image", length);

			Assert.Equal(new float[] { 3, 5 }, norm.GetArray());
			// (3, 4, 0) x (0, 0, 1) = (4, -3, 0)
			Assert.Equal(4, crossed[1][0], 10);
			Assert.Equal(-3, crossed[1][1], 10);
			Assert.Equal(0, crossed[1][2], 10);

			// A displacement u = (0.5 x, 4 x, 0) stretches x by 1.5: det(I + grad u) = 1.5.
			var stretch = Image4DVector3.CreateEmpty("u", 3, 1, 1, 1, 1, 1, 1, new Vector3(0, 0, 0), Matrix3.Identity);
			for (int x = 0; x < 3; x++)
				stretch[x] = new Vector3(0.5 * x, 4 * x, 0);
			var jacobian = new NodeVectorJacobian();
			Rig.Feed(jacobian, "In", stretch);
			Assert.Equal(1.5, Rig.Run<Image4DFloat>("Out", jacobian)[1], 5);
		}

		[Fact]
		public void FramesArePaddedStackedInTimeAndAveraged()
		{
			var first = Image4DFloat.CreateEmpty("f", 3, 2, 2, 1, 2, 1, 3, new Vector3(10, 20, 30), Matrix3.Identity);
			for (int i = 0; i < first.Count; i++)
				first[i] = i;
			var second = first.Clone();
			for (int i = 0; i < second.Count; i++)
				second[i] = 3 * i;
			var series = new NodeImageCreateTimeSeries { NumFrames = 2, SecondsPerFrame = 5 };
			Rig.Feed(series, "Frame 1", first);
			Rig.Feed(series, "Frame 2", second);
			var pad = new NodeImagePad { LXBound = 1, LYBound = 0, LZBound = 0, UXBound = 0, UYBound = 0, UZBound = 0, PVal = -1 };
			Rig.Link(series, "Time Series", pad, "In");
			var time = new NodeTimeMean();
			Rig.Link(pad, "Out", time, "Time Series");
			var corner = new NodeGetVoxelPosition { PZ = 1 };
			var last = new NodeExtractFrames { Start = 2, End = 2 };
			Rig.Link(pad, "Out", last, "Time Series");

			var padded = Rig.Run<Image4DFloat>("Out", series, pad);
			var mean = Rig.Run<Image4DFloat>("Mean", time);
			var mip = time.Outputs["MIP"].GetValue<Image4DFloat>();
			var frame2 = Rig.Run<Image4DFloat>("Out", last);
			Rig.Feed(corner, "Image", padded);

			Assert.Equal(new[] { 4, 2, 2 }, padded.Size);
			// Stacked along z instead, with the slice thickness taken from a field input beside the slices.
			var stack = new NodeImageCreateStack { NumImages = 2, UFC = false };
			stack.ToggleFieldToInput("Slice Thickness");
			Rig.Feed(stack, "Slice 1", first);
			Rig.Feed(stack, "Slice 2", second);
			Rig.Feed(stack, "Slice Thickness", 3.0);
			Assert.Equal(new[] { 3, 2, 4 }, Rig.Run<Image4DFloat>("Stack", stack).Size);
			// A later input with more time points than the first is stacked on the first's time points.
			var onFirstFrames = new NodeImageCreateStack { NumImages = 2 };
			Rig.Feed(onFirstFrames, "Slice 1", first);
			Rig.Feed(onFirstFrames, "Slice 2", series.Outputs["Time Series"].GetValue<Image4DFloat>());
			Image4DFloat longer = Rig.Run<Image4DFloat>("Stack", onFirstFrames);
			Assert.Equal(new float[] { 1, 7 }, new[] { longer.SizeT, longer[1, 0, 3, 0] });
			// Pasted into one grid instead: a series cannot be resampled onto it, and the resampler's reason is what stops the run.
			var paste = new NodeImagePaste();
			Rig.Feed(paste, "Paste", padded);
			Rig.Feed(paste, "Paste", padded);
			Assert.Equal("Resampling takes 2-D or 3-D images.", Assert.ThrowsAny<Exception>(() => paste.Evaluate()).Message);
			// A turned first input lays the pasted grid along its own axes, so both inputs land on it whole.
			var turned = Image4D.CosinesToMatrix(new double[] { 0, 1, 0, -1, 0, 0 });
			var near = Image4DFloat.CreateEmpty("near", 3, 2, 1, 1, 1, 1, 1, new Vector3(0, 0, 0), turned);
			var far = Image4DFloat.CreateEmpty("far", 3, 2, 1, 1, 1, 1, 1, new Vector3(0, 3, 0), turned);
			for (int i = 0; i < near.Count; i++)
			{
				near[i] = 1;
				far[i] = 2;
			}
			var join = new NodeImagePaste();
			Rig.Feed(join, "Paste", near);
			Rig.Feed(join, "Paste", far);
			var joined = Rig.Run<Image4DFloat>("Out", join);
			Assert.Equal(new[] { 6, 2, 1 }, joined.Size);
			Assert.Equal(new float[] { 1, 1, 1, 2, 2, 2, 1, 1, 1, 2, 2, 2 }, joined.GetArray());
			Assert.Equal(2, padded.SizeT);
			Assert.Equal(TimeSpan.FromSeconds(5), padded.TimeOffset[1]);
			Assert.Equal(-1, padded[0, 1, 1, 1]);
			Assert.Equal(18, mean[1, 1, 1]);
			Assert.Equal(27, mip[1, 1, 1]);
			Assert.Equal(1, frame2.SizeT);
			Assert.Equal(27, frame2[1, 1, 1]);
			Assert.Equal(8, Rig.Run<double>("X", corner));
			Assert.Equal(33, corner.Outputs["Z"].GetValue<double>());
		}
	}
}
