using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Xunit;

namespace Mice.Tests.Nodes
{
	// Rules the nodes rest on: registry and menu, ports, invalidation, voxel layout and the ITK hand-over.
	public class RuleTests
	{
		static readonly string[] Groups =
		{
			"NodeDoubleAdd NodeDoubleCos NodeDoubleDisplay NodeDoubleDivide NodeDoubleExpression NodeDoubleLog NodeDoubleLogTen NodeDoubleMultiply NodeDoubleRaiseToPower NodeDoubleSin NodeDoubleSqrt NodeDoubleSubtract NodeDoubleTan NodeGenerateBool NodeGenerateDicomUid NodeGenerateDouble NodeGenerateDoublePi NodeGenerateGuid NodeGenerateString",
			"NodeBoolAnd NodeBoolDisplay NodeBoolNot NodeBoolOr NodeBoolToDataElement NodeBoolXor NodeDicomTagToDouble NodeDicomTagToString NodeDoubleToBool NodeDoubleToDataElement NodeDoubleToString NodeExtractSubstring NodeImageNameToString NodeMetadataToString NodeSetImageName NodeStringConcatenate NodeStringDisplay NodeStringToBool NodeStringToDataElement",
			"NodeCurveExpression NodeCurveToDouble NodeDataExpression NodeDataGenerateDataElements NodeDataToCurve NodeDataToDouble NodeDataToString NodeExtractData NodeGenerateDataCurves NodeMergeCurves NodeMergeData NodeSortData NodeTransposeData",
			"NodeImageAbs NodeImageAdd NodeImageCeiling NodeImageDivide NodeImageExpression NodeImageFloor NodeImageMultiply NodeImageRaiseToPower NodeImageRound NodeImageSelectFour NodeImageSelectTwo NodeImageSquareRoot NodeImageSubtract NodeImageTruncate NodeNormalize",
			"NodeComplexGenerateImages NodeComplexGeneratePMImages NodeComplexToImage NodeComplexToPMImage NodeFlexibleForwardFFT NodeFlexibleInverseFFT NodeForwardFFTShift NodeInverseFFTShift NodeVectorAdd NodeVectorCeiling NodeVectorCrossProduct NodeVectorDivide NodeVectorDotProduct NodeVectorFloor NodeVectorGenerateImages NodeVectorInvertDisplacement NodeVectorJacobian NodeVectorMultiply NodeVectorNormalize NodeVectorPCA NodeVectorRound NodeVectorSubtract NodeVectorToImage",
			"NodeExtractFrames NodeExtractSlices NodeGetVoxelIndex NodeGetVoxelPosition NodeImageCreate NodeImageCreateStack NodeImageCreateTimeSeries NodeImageFlip NodeImageGenerateText NodeImageOrientation NodeImagePad NodeImagePaste NodeImagePosition NodeImageToGrid NodeImageTranslate NodeImageVoxelSize NodeMandelBox NodePermuteAxes NodeProjectionParallel NodeResampleImageFilter NodeResampleImageResolution NodeResampleMatrix NodeTimeMean",
			"NodeAdaptiveHistogramEqualization NodeBoxMeanFilter NodeCannyFilter NodeCurvatureDiffusion NodeDeadVoxelCorrection NodeGradientMagnitude NodeGradientMagnitudeRecursiveGaussian NodeImageBilateralFilter NodeImageConvolution NodeImageCurvatureFlowFilter NodeImageFFTConvolution NodeImageLandweberDeconvolution NodeImageLaplacianSharpening NodeImageMedianFilter NodeImageMinMaxCurvatureFlowFilter NodeImageProjectedLandweberDeconvolution NodeImageUnsharpMask NodeNoiseImageFilter NodePatchBasedDenoising NodeSigmoidFilter NodeSimpleGaussian NodeSobelFilter",
			"NodeImageBetaNoise NodeImageChiNoise NodeImageGammaNoise NodeImageLaplaceNoise NodeImageLogNormalNoise NodeImageNormalNoise NodeImagePoissonNoise NodeImageRicianNoise",
			"NodeImageClosing NodeImageClosingByReconstruction NodeImageDilate NodeImageErode NodeImageFillHole NodeImageOpening NodeImageOpeningByReconstruction",
			"NodeMaskAnd NodeMaskApply NodeMaskBounds NodeMaskClosing NodeMaskClosingByReconstruction NodeMaskContour NodeMaskCropToBounds NodeMaskCustom NodeMaskDilate NodeMaskErode NodeMaskFillHole NodeMaskInterpolate NodeMaskMaurerDistance NodeMaskNot NodeMaskOpening NodeMaskOpeningByReconstruction NodeMaskOr NodeMaskPad NodeMaskPointCloud NodeMaskROIDefinition NodeMaskSeedReconstruction NodeMaskStaple NodeMaskThinning NodeMaskToImage NodeMaskToRegionImage NodeMaskToSurfaceEstimation NodeMaskVoting NodeMaskXor NodeRegionShapeKeep",
			"NodeChanVeseSegmentation NodeFastMarching NodeImageAdaptiveThreshold NodeImageConfidenceThreshold NodeImageConnectedThreshold NodeImageGeodesicSegmentation NodeImageToMask NodeImageWatershedSegmentation NodeKMeansFilter NodeOtsuMulti NodeOtsuThreshold",
			"NodeAreaUnderCurve NodeImageHistogram NodeImageLineProfile NodeImagePCA NodeImageStatistics NodeImageToDouble NodeMaskHausdorff NodeMaskOverlapMeasures NodeMaskShapeStatistics NodeMaskToDouble NodeTimeImageStatistics NodeTimeStatisticsRegion",
		};

		[Fact]
		public void EveryNodeOfTheGroupsIsRegisteredBuiltAndOfferedUnlessHidden()
		{
			string menuFile = Path.Combine(Path.GetDirectoryName(typeof(Node).Assembly.Location), "MenuDefinition.xml");
			var menu = XDocument.Load(menuFile).Descendants("Button").Select(e => e.Attributes().First().Value).ToList();
			foreach (string name in Groups.SelectMany(g => g.Split(' ')))
			{
				Assert.True(TypeDictionary.NodeDictionary.ContainsKey(name), name + " is not registered");
				var node = (Node)Activator.CreateInstance(TypeDictionary.NodeDictionary[name]);
				Assert.True(node.Outputs.Count > 0 || node.Inputs.Count > 0, name + " has no ports");
				Assert.True(node.AllowInMenu == menu.Contains(name), name + (node.AllowInMenu ? " is missing from the menu" : " is hidden but in the menu"));
			}
		}

		[Fact]
		public void PortsCheckTypesAndCopiesAndASettingChangeClearsDownstream()
		{
			var number = new NodeGenerateDouble { V = 2 };
			var root = new NodeDoubleSqrt();
			Assert.Equal("IO value type mismatch", Assert.ThrowsAny<Exception>(() => new NodeGenerateString().Outputs["Value"].ConnectTo(root.Inputs["In"])).Message);
			Rig.Link(number, "Value", root, "In");
			Assert.Equal(Math.Sqrt(2), Rig.Run<double>("Value", number, root));
			Assert.True(root.Outputs["Value"].IsReady);

			number.V = 9;
			Assert.False(root.Outputs["Value"].IsReady);
			Assert.True(root.Outputs["Value"].IsNullValue());
			Assert.Equal(3, Rig.Run<double>("Value", number, root));

			// An output may not hand on the instance its input holds.
			var image = Rig.Image(1, 1, 1, 1, (x, y, z, t) => 1);
			var pass = new NodeImageAbs();
			Rig.Feed(pass, "Image", image);
			Assert.ThrowsAny<Exception>(() => pass.Outputs["Out"].SetValue(image));
		}

		[Fact]
		public void VoxelsRunXFastestAndSitWhereTheItkImageSaysTheyDo()
		{
			var rotation = Image4D.CosinesToMatrix(new double[] { 0, 1, 0, -1, 0, 0 });
			var image = Image4DFloat.CreateEmpty("img", 4, 3, 2, 2, 2, 1, 3, new Vector3(10, 20, 30), rotation);
			Assert.Equal(1 + 2 * 4 + 1 * 12 + 1 * 24, image.GetVoxelIndex(1, 2, 1, 1));
			Assert.Equal(new[] { 1, 2, 1, 1 }, image.GetVoxelIndex(45));
			image[1, 2, 1, 1] = 5;
			Assert.Equal(5, image[45]);

			// The row cosine (0, 1, 0) carries x: voxel (1, 2, 1) lies at 10 - 2, 20 + 2, 30 + 3.
			var world = image.GetCenterOfVoxel(1, 2, 1);
			Assert.Equal(new[] { 8.0, 22, 33 }, world.ToArray().Select(v => Math.Round(v, 9)));
			var itk = image.ToItkImage(1);
			var point = itk.TransformContinuousIndexToPhysicalPoint(new itk.simple.VectorDouble(new double[] { 1, 2, 1 }));
			Assert.Equal(world.ToArray().Select(v => Math.Round(v, 9)), point.Select(v => Math.Round(v, 9)));

			var back = Image4D.CopyVoxels(image, new System.Collections.Generic.List<itk.simple.Image> { image.ToItkImage(0), itk });
			Assert.Equal(5, back[1, 2, 1, 1]);
			Assert.True(back.IsGeometricallyEqual(image));
		}
	}
}
