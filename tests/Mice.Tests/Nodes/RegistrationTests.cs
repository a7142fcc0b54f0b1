using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dicom;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.ITK;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// The in-process registration nodes (a DICOM REG matrix, a displacement field, transformix parameter chains),
	// and the nodes that start elastix and transformix (Debian's, where the built program looks for them).
	public class RegistrationTests
	{
		static Image4DFloat Spot(string frameOfReference)
		{
			Image4DFloat image = Image(10, 6, 4, 1, (x, y, z, t) => x == 5 && y == 2 && z == 1 ? 100 : 0);
			if (frameOfReference != null)
				image.Metadata.Add("FrameOfReferenceUID", frameOfReference);
			return image;
		}

		[Fact]
		public void MovingImagesFollowARegistrationMatrixAndADisplacementField()
		{
			string dir = Kit.TempFolder();
			try
			{
				// A spatial registration file (moving FoR 1.2.3 is its own, fixed 1.2.4 registered): fixed point + (2, 0, 0) is the moving point.
				DicomDataset reg = new DicomDataset();
				reg.Add(DicomTag.SOPClassUID, DicomUID.SpatialRegistrationStorage);
				reg.Add(DicomTag.SOPInstanceUID, "1.2.9");
				reg.Add(DicomTag.Modality, "REG");
				reg.Add(DicomTag.FrameOfReferenceUID, "1.2.3");
				reg.Add(new DicomSequence(DicomTag.RegistrationSequence, new DicomDataset()
					.Add(DicomTag.FrameOfReferenceUID, "1.2.4")
					.Add(new DicomSequence(DicomTag.MatrixRegistrationSequence, new DicomDataset()
						.Add(new DicomSequence(DicomTag.RegistrationTypeCodeSequence, new DicomDataset().Add(DicomTag.CodeValue, "125024")))
						.Add(new DicomSequence(DicomTag.MatrixSequence, new DicomDataset()
							.Add(DicomTag.FrameOfReferenceTransformationMatrixType, "RIGID")
							.Add(DicomTag.FrameOfReferenceTransformationMatrix, 1.0, 0, 0, 2, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)))))));
				string file = Path.Combine(dir, "reg.dcm");
				new DicomFile(reg).Save(file);
				NodeReadDicomFile reader = new NodeReadDicomFile() { File = file, FileType = typeof(RegistrationCollection) };
				reader.Evaluate();

				NodeRegistrationPreDefined apply = new NodeRegistrationPreDefined() { Interpolator = ITKEnumHelper.ResampleInterpolatorType.NearestNeighbour };
				Feed(apply, "Fixed Image", Image(10, 6, 4, 1, (x, y, z, t) => 0).Also(i => i.Metadata.Add("FrameOfReferenceUID", "1.2.4")));
				Feed(apply, "Moving Image", Spot("1.2.3"));
				Link(reader, "File", apply, "Registration");
				apply.Evaluate();
				Image4DFloat registered = Out<Image4DFloat>(apply, "Out");
				Assert.Equal(100, registered[3, 2, 1]);
				Assert.Equal(100, registered.Sum());
				Assert.Equal("1.2.4", registered.Metadata.FrameOfReferenceUID);

				// Registered the other way the inverse matrix applies.
				NodeRegistrationPreDefined back = new NodeRegistrationPreDefined() { Interpolator = ITKEnumHelper.ResampleInterpolatorType.NearestNeighbour };
				Feed(back, "Fixed Image", Spot("1.2.3"));
				Feed(back, "Moving Image", Spot("1.2.4"));
				Link(reader, "File", back, "Registration");
				back.Evaluate();
				Assert.Equal(100, Out<Image4DFloat>(back, "Out")[7, 2, 1]);

				// A displacement field of (2, 0, 0) mm warps the same way.
				Image4DVector3 field = Image4DVector3.CloneEmpty(Spot(null), "field");
				for (int i = 0; i < field.Count; i++)
					field[i] = new Vector3(2, 0, 0);
				NodeImageDeformVectorField deform = new NodeImageDeformVectorField() { Interpolator = ITKEnumHelper.ResampleInterpolatorType.Linear };
				Feed(deform, "Image", Spot(null));
				Feed(deform, "Vector", field);
				deform.Evaluate();
				Assert.Equal(100, Out<Image4DFloat>(deform, "Output")[3, 2, 1], 3);

				// A transformix chain (a transform with an initial transform) read, written and read again.
				File.WriteAllLines(Path.Combine(dir, "TransformParameters.1.txt"), new[] { "// elastix", "(Transform \"BSplineTransform\")", "(NumberOfParameters 2)", "(TransformParameters 0.5 -1.25)", "(InitialTransformParametersFileName \"TransformParameters.0.txt\")" });
				File.WriteAllLines(Path.Combine(dir, "TransformParameters.0.txt"), new[] { "(Transform \"TranslationTransform\")", "(TransformParameters 2 0 0)", "(InitialTransformParametersFileName \"NoInitialTransform\")" });
				NodeReadTFX readTfx = new NodeReadTFX() { FilePath = Path.Combine(dir, "TransformParameters.1.txt") };
				readTfx.Evaluate();
				TransformixParameter chain = Out<TransformixParameter>(readTfx, "TFX");
				Assert.Equal(1, chain.Depth());
				Assert.Equal(new[] { "2", "0", "0" }, chain.InitialTransform.TransformParameters[0]["TransformParameters"]);
				NodeExportTFX exportTfx = new NodeExportTFX() { OutPath = Path.Combine(dir, "out") };
				Link(readTfx, "TFX", exportTfx, "In");
				exportTfx.Evaluate();
				NodeReadTFX again = new NodeReadTFX() { FilePath = Path.Combine(dir, "out", "transformix_0.txt") };
				again.Evaluate();
				TransformixParameter read = Out<TransformixParameter>(again, "TFX");
				Assert.Equal(new[] { "0.5", "-1.25" }, read.TransformParameters[0]["TransformParameters"]);
				Assert.Equal(new[] { "\"TranslationTransform\"" }, read.InitialTransform.TransformParameters[0]["Transform"]);
				Assert.Null(read.InitialTransform.InitialTransform);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		// Evaluates the node afresh and stops it once transformix has started; true if it then returned within a minute.
		static bool StoppedWhileTransformixRuns(Node node)
		{
			string log = Path.Combine(Kit.Field<string>(node, "workDirectory"), "transformix.log");
			node.Invalidate();
			Task.Run(() => { SpinWait.SpinUntil(() => File.Exists(log), TimeSpan.FromMinutes(1)); node.Abort(); });
			return Task.Run(() => node.Evaluate()).Wait(TimeSpan.FromMinutes(1));
		}

		// A Gaussian blob centred on voxel (16 + offset, 16, 8 + dz).
		static Image4DFloat Blob(int offset, int dz = 0)
		{
			return Image(32, 32, 16, 1, (x, y, z, t) => (float)(100 * Math.Exp(-((x - 16 - offset) * (x - 16 - offset) + (y - 16) * (y - 16) + (z - 8 - dz) * (z - 8 - dz)) / 20.0)));
		}

		[Fact]
		public void ElastixFindsTheOffsetThatTransformixAndDeformationAnalysisThenApply()
		{
			// The moving blob lies 3 mm further along x; the node's default rigid registration brings its peak (64 there
			// before) onto the fixed one's.
			NodeElastixProcessor elastix = new NodeElastixProcessor();
			Feed(elastix, "Fixed", Blob(0));
			Feed(elastix, "Moving", Blob(3));
			Image4DFloat registered = Run<Image4DFloat>("Out", elastix);
			Assert.Equal(100, registered[16, 16, 8], 0);

			// Another image of the moving space, a box at x 13..15, comes back 3 voxels to x 10..12.
			NodeTransformixProcessor transformix = new NodeTransformixProcessor();
			Link(elastix, "Transformix", transformix, "Transformix 1");
			Feed(transformix, "Image 1", Image(32, 32, 16, 1, (x, y, z, t) => x >= 13 && x <= 15 && y >= 10 && y <= 12 && z >= 6 && z <= 8 ? 1 : 0));
			Image4DFloat box = Run<Image4DFloat>("Out 1", transformix);
			Assert.Equal(new[] { 0.0, 1, 1, 1, 0 }, new[] { 9, 10, 11, 12, 13 }.Select(x => Math.Round(box[x, 11, 7])));

			// The fixed image's centre maps to the moving image's 3 mm along x.
			NodeDeformationAnalysis analysis = new NodeDeformationAnalysis();
			Link(elastix, "Transformix", analysis, "Transformix");
			Feed(analysis, "Image Reference", Blob(0));
			Vector3 shift = Run<Image4DVector3>("Deformation", analysis)[16, 16, 8];
			Assert.Equal(3, shift[0], 1);
			Assert.Equal(0, shift[1], 1);
			Assert.Equal(0, shift[2], 1);
			// Stopped while transformix runs, it returns without a result.
			Assert.True(StoppedWhileTransformixRuns(analysis));
			Assert.False(analysis.Outputs["Deformation"].IsReady);
		}

		[Fact]
		public void DeformationAnalysisFollowsEveryLevelOfATwoStageRegistration()
		{
			// The moving blob lies (4, 0, 6) mm from the fixed one; the second registration starts from the first's transform.
			NodeElastixProcessor first = new NodeElastixProcessor(), second = new NodeElastixProcessor();
			foreach (NodeElastixProcessor elastix in new[] { first, second })
			{
				Feed(elastix, "Fixed", Blob(-2, -3));
				Feed(elastix, "Moving", Blob(2, 3));
			}
			Link(first, "Transformix", second, "Initial Transform");
			NodeDeformationAnalysis analysis = new NodeDeformationAnalysis();
			Link(second, "Transformix", analysis, "Transformix");
			Feed(analysis, "Image Reference", Blob(0));
			Vector3 shift = Run<Image4DVector3>("Deformation", first, second, analysis)[14, 16, 5];
			Assert.Equal(new[] { 4.0, 0, 6 }, new[] { shift[0], shift[1], shift[2] }.Select(v => Math.Round(v, 1)));
			// Ignoring the initial transform leaves the second stage's small correction alone.
			analysis.IgnoreIT = true;
			Assert.True(Run<Image4DVector3>("Deformation", analysis)[14, 16, 5].Norm() < 1);
		}

		[Fact]
		public void StructApplyTransformBringsAStructureBackThroughATranslationRegistration()
		{
			// Registered with a translation transform (the moving blob 3 mm further along x), a square round the moving
			// blob's centre comes, moving to fixed, 3 mm back along x.
			NodeElastixProcessor elastix = new NodeElastixProcessor();
			elastix.Parameters = Convert.ToBase64String(Encoding.UTF8.GetBytes(elastix.Parameters.ConvertFromBase64().Replace("EulerTransform", "TranslationTransform")));
			Feed(elastix, "Fixed", Blob(0));
			Feed(elastix, "Moving", Blob(3));
			RTStruct square = new RTStruct("Square", 1, ROIInterpretedType.ORGAN);
			square.AddContour(new RTStructPolygon(new double[] { 17, 14, 8, 21, 14, 8, 21, 18, 8, 17, 18, 8 }), 1);
			RTStructCollection structs = new RTStructCollection();
			structs.RTStructs.Add(square);
			NodeStructApplyTransform apply = new NodeStructApplyTransform();
			Link(elastix, "Transformix", apply, "Transform");
			Feed(apply, "Structure", structs);
			Assert.Equal(new[] { 14.0, 18, 18, 14 }, Run<RTStructCollection>("Structure", elastix, apply).RTStructs[0].GetAllPoints().Select(p => Math.Round(p[0], 1)));
			// Inverted on a thread with a comma decimal culture, the translation is still read and written with dots.
			TransformixParameter inverse = Out<TransformixParameter>(elastix, "Transformix").Clone();
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			try
			{
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				inverse.Invert();
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			Assert.Equal(-3, double.Parse(inverse.TransformParameters[0]["TransformParameters"][0], System.Globalization.CultureInfo.InvariantCulture), 0);
			// Stopped while transformix runs, it returns without a result.
			Assert.True(StoppedWhileTransformixRuns(apply));
			Assert.False(apply.Outputs["Structure"].IsReady);
		}

		[Fact]
		public void RegistrationNeedsFramesOfReferenceAMatchingMatrixAndEveryChainFile()
		{
			RegistrationCollection registrations = new RegistrationCollection();
			registrations.Registrations.Add(new Registration("1.2.3", "1.2.4", Matrix4.Identity, "", Registration.RegistrationMatrixType.RIGID, Registration.RegistrationTypeCode.Visual));
			NodeRegistrationPreDefined apply = new NodeRegistrationPreDefined();
			Feed(apply, "Fixed Image", Spot(null));
			Feed(apply, "Moving Image", Spot("1.2.3"));
			Feed(apply, "Registration", registrations);
			Assert.Contains("Missing FrameOfReferenceUID for fixed", Assert.Throws<Exception>(() => apply.Evaluate()).Message);
			apply = new NodeRegistrationPreDefined();
			Feed(apply, "Fixed Image", Spot("1.2.4"));
			Feed(apply, "Moving Image", Spot("1.2.3"));
			Feed(apply, "Registration", registrations);
			Assert.Contains("1.2.3 -> 1.2.4 Type: Visual", Assert.Throws<Exception>(() => apply.Evaluate()).Message);
			apply.MatrixTypeCode = Registration.RegistrationTypeCode.Visual;
			apply.Evaluate();
			Assert.Equal(100, Out<Image4DFloat>(apply, "Out")[5, 2, 1], 3);

			string file = Kit.TempFile(".txt");
			File.WriteAllLines(file, new[] { "(Transform \"TranslationTransform\")", "(InitialTransformParametersFileName \"missing.txt\")" });
			try
			{
				NodeReadTFX read = new NodeReadTFX() { FilePath = file };
				Assert.Contains("missing.txt does not exist", Assert.Throws<Exception>(() => read.Evaluate()).Message);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
