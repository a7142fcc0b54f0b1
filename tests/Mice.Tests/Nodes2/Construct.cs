using System;
using System.Collections.Generic;
using System.Linq;
using Mice.Nodes;
using Xunit;

namespace Mice.Tests.Nodes2
{
	public class ConstructTests
	{
		const string Classes = @"
			NodeRegistrationDemons NodeRegistrationPreDefined NodeImageDeformVectorField NodeGenerateTransform NodeTransformixProcessor NodeDeformationAnalysis NodeStructApplyTransform NodeReadTFX NodeExportTFX NodeElastixProcessor
			NodeStructProcessor NodeStructToMask NodeMaskToStruct NodeImageIsoToStruct NodeDataToStruct NodeStructToData NodeStructDecimator NodeStructFilter NodeStructMerge NodeStructReduce NodeStructRenamer NodeStructReslice NodeStructCleaner
			NodeDoseVolumeHistogram NodeDoseGammaIndex NodeEquivalentUniformDose NodePETSUV
			NodeADCMap NodeADCPerfusion NodeT1IR NodeT1Schuff NodeT1VFA NodeT2Map NodeBOneCorrection
			NodeCAQuantifier NodeAIFFromData NodeParkerStandardAIF NodeLinearKetyEstimator NodeBrix NodeAreaUnderCurve
			NodeMRIEmulator NodePhantomBrainwebMR NodeGradientEchoContrast NodeSpinEchoContrast NodeB0Distortion NodeInducedSusceptibilityEffect NodeSusceptibility NodeFieldSimulation NodeSimulation NodeSynCTDixonWF
			NodeTextureGLCM NodeTextureAnalyzeGLCM NodeTextureAnalysisMVGLCM NodeTextureLBP
			NodeTensorFlowModel NodeONNXModel NodeSQLiteExport NodeMachineLearning NodeMLDBReader NodeMLDense NodeMLConvolution2D NodeMLReLU NodeMLBatchNormalization NodeMLMaxPooling2D NodeMLTrainer NodeMLBinaryCrossEntropy NodeMLCategoricalCrossEntropy NodeMLLossSquaredError
			NodeReadDicomDB NodeReadDicomFile NodeReadDicomFolder NodeReadImage NodeReadMHD NodeReadNifti NodeReadNrrd NodeReadOmeTiff NodeReadOpenSlide NodeReadORA NodeReadROI NodeReadCSV NodeReadXPS
			NodeExportBitmap NodeExportCSV NodeExportImageCSV NodeExportExcel NodeExportMATBool NodeExportMATComplex NodeExportMATFloat NodeExportMATVector3 NodeExportMHDBool NodeExportMHDComplex NodeExportMHDVector3 NodeExportMHDFloat NodeExportNIfTI NodeExportPDF NodeExportDICOM NodeExportRTSTRUCT NodeExportStructSTL NodeExportStructImages NodeExportDB NodeExportDBData NodeExportTagDB NodeExportDatabase
			NodeIORepeater NodeGroup NodeImageSelectTwo NodeImageSelectFour NodeImageVisualize NodeImageVisualizeRGB NodeImageColorMap NodeDummy NodeAssertImage4DFloat";

		[Fact]
		public void EveryNodeOfGroupsK13ToK25Constructs()
		{
			Dictionary<string, Type> types = typeof(Node).Assembly.GetTypes().Where(t => typeof(Node).IsAssignableFrom(t)).ToDictionary(t => t.Name);
			List<string> failed = new List<string>();
			foreach (string name in Classes.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				try
				{
					Activator.CreateInstance(types[name]);
				}
				catch (Exception x)
				{
					failed.Add(name + ": " + (x.InnerException ?? x).ToString().Split('\n').Take(4).Aggregate((a, b) => a + b));
				}
			}
			Assert.True(failed.Count == 0, string.Join(Environment.NewLine, failed));
		}
	}
}
