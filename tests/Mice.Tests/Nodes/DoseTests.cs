using System;
using System.Data;
using System.IO;
using System.Linq;
using Dicom;
using Dicom.Imaging;
using Dicom.IO.Buffer;
using Mice.Nodes;
using Mice.Types;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// Dose volume histograms, gamma index, EUD and PET SUV.
	public class DoseTests
	{
		[Fact]
		public void DoseIsSummarisedPerVolumeAndPetBecomesSuv()
		{
			// Dose 10x Gy in a 4x4x4 grid of 2 mm voxels; the volume is the half y < 2 (32 voxels, 0.256 cc).
			Image4DFloat dose = Image(4, 4, 4, 1, (x, y, z, t) => 10 * x, "Dose").Also(i => i.SetVoxelSize(2, 2, 2));
			Image4DFloat volume = Image(4, 4, 4, 1, (x, y, z, t) => y < 2 ? 1 : 0, "PTV").Also(i => i.SetVoxelSize(2, 2, 2));
			NodeDoseVolumeHistogram dvh = new NodeDoseVolumeHistogram() { MaxDose = 40, Bins = 4, PreDose = 40, DLevels = "50", VLevels = "50", RVLevels = "15" };
			Feed(dvh, "Dose", dose);
			Feed(dvh, "Volume(s)", volume);
			dvh.Evaluate();
			Curve curve = Out<CurveCollection>(dvh, "DVH Plot").Curves.Single();
			Assert.Equal(new double[] { 0, 10, 20, 30, 40 }, curve.GetXVals());
			Assert.Equal(new double[] { 100, 75, 50, 25, 0 }, curve.GetYVals());
			DataCollection table = Out<DataCollection>(dvh, "DVH Data");
			Assert.Equal("0.256", Cell(table, 0, "Volume(cm3)"));
			Assert.Equal("15", Cell(table, 0, "DMean"));
			Assert.Equal("30", Cell(table, 0, "DMax"));
			Assert.Equal("20", Cell(table, 0, "D50"));
			Assert.Equal("50", Cell(table, 0, "V50 % (20 Gy)"));
			Assert.Equal("62.5", Cell(table, 0, "V15 Gy"));
			Assert.Equal("75", Cell(Out<DataCollection>(dvh, "DVH Plot Data"), 1, "PTV"));

			// Gamma 3 %/3 mm of 10 Gy: 0.2 Gy off passes (0.67), 0.6 Gy off over 4 mm fails, zero reference is not evaluated.
			Image4DFloat reference = Image(8, 8, 8, 1, (x, y, z, t) => x == 0 ? 0 : 10, "Ref").Also(i => i.SetVoxelSize(2, 2, 2));
			Image4DFloat evaluated = Image(8, 8, 8, 1, (x, y, z, t) => x < 4 ? 10.2f : 10.6f, "Eval").Also(i => i.SetVoxelSize(2, 2, 2));
			NodeDoseGammaIndex gamma = new NodeDoseGammaIndex() { PreDose = 10, SSize = 1 };
			Feed(gamma, "Reference Dose", reference);
			Feed(gamma, "Evaluated Dose", evaluated);
			gamma.Evaluate();
			Image4DFloat map = Out<Image4DFloat>(gamma, "Map");
			Image4DBool fail = Out<Image4DBool>(gamma, "Fail Map");
			Assert.Equal(0.667, map[2, 4, 4], 3);
			Assert.False(fail[2, 4, 4]);
			Assert.True(map[7, 4, 4] > 1 && fail[7, 4, 4]);
			Assert.Equal(-1, map[0, 3, 3]);
			Assert.False(Out<Image4DBool>(gamma, "Evaluated Map")[0, 3, 3]);
			DataCollection rate = Out<DataCollection>(gamma, "Gamma Index");
			Assert.Equal("448", Cell(rate, 0, "Evaluated Voxels"));
			Assert.Equal(double.Parse(Cell(rate, 0, "Passed Voxels")) / 448, double.Parse(Cell(rate, 0, "Gamma Pass Rate")), 6);

			// At the border only the neighbours inside the grid are interpolated: 11 Gy against 10 Gy fails everywhere, globally and locally.
			foreach (bool local in new[] { false, true })
			{
				NodeDoseGammaIndex flat = new NodeDoseGammaIndex() { UseLocal = local, PreDose = 10 };
				Feed(flat, "Reference Dose", Image(8, 8, 4, 1, (x, y, z, t) => 10).Also(i => i.SetVoxelSize(2, 2, 2)));
				Feed(flat, "Evaluated Dose", Image(8, 8, 4, 1, (x, y, z, t) => 11).Also(i => i.SetVoxelSize(2, 2, 2)));
				flat.Evaluate();
				Assert.Equal("0", Cell(Out<DataCollection>(flat, "Gamma Index"), 0, "Passed Voxels"));
			}

			// EUD = (mean of D^a)^(1/a): doses 10 and 20 Gy with a = 2 give sqrt(250).
			NodeEquivalentUniformDose eud = new NodeEquivalentUniformDose() { A = 2, TD50 = 15, Y50 = 3, TCD50 = 1000 };
			Feed(eud, "Dose", dose);
			Feed(eud, "Volume(s)", Mask(dose, (x, y, z) => x == 1 || x == 2));
			eud.Evaluate();
			DataCollection eudTable = Out<DataCollection>(eud, "EUD");
			double value = double.Parse(Cell(eudTable, 0, "EUD"));
			Assert.Equal(Math.Sqrt(250), value, 5);
			Assert.Equal(1 / (1 + Math.Pow(15 / value, 12)), double.Parse(Cell(eudTable, 0, "NTCP")), 5);

			// SUV from a PET slice read from DICOM: 5000 Bq/ml, 70 kg, 370 MBq given one half life (6586 s) before.
			string file = Kit.TempFile(".dcm");
			try
			{
				DicomDataset ds = new DicomDataset();
				ds.Add(DicomTag.SOPClassUID, DicomUID.PositronEmissionTomographyImageStorage);
				ds.Add(DicomTag.SOPInstanceUID, "1.2.3.4.5");
				ds.Add(DicomTag.SeriesInstanceUID, "1.2.3.4");
				ds.Add(DicomTag.Modality, "PT");
				ds.Add(DicomTag.Units, "BQML");
				ds.Add(DicomTag.PatientWeight, "70");
				ds.Add(DicomTag.AcquisitionDate, "20200101");
				ds.Add(DicomTag.AcquisitionTime, "104946");
				ds.Add(DicomTag.ImagePositionPatient, 0.0, 0.0, 0.0);
				ds.Add(DicomTag.ImageOrientationPatient, 1.0, 0.0, 0.0, 0.0, 1.0, 0.0);
				ds.Add(DicomTag.PixelSpacing, 2.0, 2.0);
				ds.Add(DicomTag.SliceThickness, 2.0);
				ds.Add(DicomTag.RescaleSlope, 10.0);
				ds.Add(DicomTag.RescaleIntercept, 0.0);
				ds.Add(new DicomSequence(DicomTag.RadiopharmaceuticalInformationSequence, new DicomDataset()
					.Add(DicomTag.RadionuclideHalfLife, "6586")
					.Add(DicomTag.RadionuclideTotalDose, "370000000")
					.Add(DicomTag.RadiopharmaceuticalStartDateTime, "20200101090000")));
				Kit.Pixels(ds, 2, 2, 16);
				DicomPixelData.Create(ds, true).AddFrame(new MemoryByteBuffer(new ushort[] { 500, 0, 250, 1000 }.SelectMany(BitConverter.GetBytes).ToArray()));
				new DicomFile(ds).Save(file);

				NodeReadDicomFile reader = new NodeReadDicomFile() { File = file };
				reader.Evaluate();
				NodePETSUV suv = new NodePETSUV();
				Link(reader, "File", suv, "PET Image");
				suv.Evaluate();
				Image4DFloat result = Out<Image4DFloat>(suv, "Result");
				Assert.Equal(5000 / (185e6 / 70000), result[0, 0], 3);
				Assert.Equal(10000 / (185e6 / 70000), result[1, 1], 3);
				// The weight can be set instead of read.
				suv.SPW = true;
				suv.PW = 35;
				suv.Evaluate();
				Assert.Equal(5000 / (185e6 / 35000), Out<Image4DFloat>(suv, "Result")[0, 0], 3);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void GammaWithAStepFinerThanTheVoxelFailsAnOffsetRamp()
		{
			// 2 mm voxels, a ramp of 0.5 Gy/mm, evaluated 1 Gy higher, 3 %/1.5 mm of 10 Gy: gamma is above 1 (1.24 on a continuous ramp), all fail.
			NodeDoseGammaIndex gamma = new NodeDoseGammaIndex() { PreDose = 10, DistCrit = 1.5 };
			Feed(gamma, "Reference Dose", Image(8, 8, 4, 1, (x, y, z, t) => 10 + x).Also(i => i.SetVoxelSize(2, 2, 2)));
			Feed(gamma, "Evaluated Dose", Image(8, 8, 4, 1, (x, y, z, t) => 11 + x).Also(i => i.SetVoxelSize(2, 2, 2)));
			gamma.Evaluate();
			Assert.True(Out<Image4DFloat>(gamma, "Map")[4, 4, 2] > 1);
			Assert.Equal("0", Cell(Out<DataCollection>(gamma, "Gamma Index"), 0, "Passed Voxels"));
		}

		[Fact]
		public void DoseNodesRefuseMismatchedGridsAndPetWithoutItsTags()
		{
			Image4DFloat dose = Image(4, 4, 2, 1, (x, y, z, t) => 10);
			NodeDoseVolumeHistogram dvh = new NodeDoseVolumeHistogram();
			Feed(dvh, "Dose", dose);
			Feed(dvh, "Volume(s)", Image(4, 4, 3, 1, (x, y, z, t) => 1));
			Assert.Contains("not of compatible size", Assert.Throws<Exception>(() => dvh.Evaluate()).Message);
			NodeEquivalentUniformDose eud = new NodeEquivalentUniformDose();
			Feed(eud, "Dose", dose);
			Feed(eud, "Volume(s)", Mask(Image(4, 4, 3, 1, (x, y, z, t) => 0), (x, y, z) => true));
			Assert.Contains("not size compatible", Assert.Throws<Exception>(() => eud.Evaluate()).Message);

			// Local gamma scales the tolerance with the voxel's own dose: 0.2 Gy off 5 Gy is 4 %.
			Image4DFloat reference = Image(5, 5, 5, 1, (x, y, z, t) => 5);
			NodeDoseGammaIndex gamma = new NodeDoseGammaIndex() { UseLocal = true, PreDose = 100, SSize = 1 };
			Feed(gamma, "Reference Dose", reference);
			Feed(gamma, "Evaluated Dose", Image(5, 5, 5, 1, (x, y, z, t) => 5.2f));
			gamma.Evaluate();
			Assert.Equal(0.2 / 0.15, Out<Image4DFloat>(gamma, "Map")[2, 2, 2], 3);
			Assert.True(Out<Image4DBool>(gamma, "Fail Map")[2, 2, 2]);

			// SUV needs BQML units, a weight and a start time before the acquisition.
			Image4DFloat pet = Image(2, 2, 1, 1, (x, y, z, t) => 1000);
			NodePETSUV suv = new NodePETSUV();
			Feed(suv, "PET Image", pet);
			pet.Metadata.Add("Units", "CNTS");
			Assert.Contains("BQML", Assert.Throws<Exception>(() => suv.Evaluate()).Message);
			pet.Metadata.SetValue("Units", "BQML");
			Assert.Contains("patient weight", Assert.Throws<Exception>(() => suv.Evaluate()).Message);
			pet.Metadata.Add("AcquisitionDate", "20200101");
			pet.Metadata.Add("AcquisitionTime", "100000");
			suv = new NodePETSUV() { SPW = true, PW = 70, SHL = true, HL = 6586, STD = true, TD = 370, SAT = true, ADT = new DateTime(2020, 1, 1, 11, 0, 0) };
			Feed(suv, "PET Image", pet);
			Assert.Contains("later than series time", Assert.Throws<Exception>(() => suv.Evaluate()).Message);
			suv.ADT = new DateTime(2020, 1, 1, 10, 0, 0);
			suv.Evaluate();
			Assert.Equal(1000 / (370e6 / 70000), Out<Image4DFloat>(suv, "Result")[1, 0], 5);
		}
	}
}
