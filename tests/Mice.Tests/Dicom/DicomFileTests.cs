using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dicom;
using Mice.Nodes;
using Mice.Types;
using Xunit;

namespace Mice.Tests.DicomRead
{
	public class DicomFileTests
	{
		[Fact]
		public void JpegLosslessMultiFrameFileIsReadFrameBySlice()
		{
			// IMPORT › DICOM file on an 8-bit XA cine of 4 frames, 8x8, compressed by dcmtk to JPEG Lossless SV1;
			// pixel (x, y) of frame f holds 50f + 5y + x.
			string folder = Kit.TempFolder();
			try
			{
				DicomDataset ds = new DicomDataset();
				ds.Add(DicomTag.SOPClassUID, DicomUID.XRayAngiographicImageStorage.UID);
				ds.Add(DicomTag.SOPInstanceUID, "1.2.826.0.1.3680043.2.1125.7.1");
				ds.Add(DicomTag.SeriesInstanceUID, "1.2.826.0.1.3680043.2.1125.7.2");
				ds.Add(DicomTag.StudyDate, "20200102");
				ds.Add(DicomTag.StudyTime, "101500");
				ds.Add(DicomTag.SeriesDescription, "Cine");
				ds.Add(DicomTag.Modality, "XA");
				ds.Add(DicomTag.NumberOfFrames, "4");
				Kit.Pixels(ds, 8, 8, 8);
				ds.Add(DicomTag.PixelData, Enumerable.Range(0, 256).Select(i => (byte)(50 * (i / 64) + 5 * (i % 64 / 8) + i % 8)).ToArray());
				string plain = Path.Combine(folder, "plain.dcm"), jpeg = Path.Combine(folder, "jpeg.dcm");
				new DicomFile(ds).Save(plain);
				using (Process p = Process.Start(new ProcessStartInfo("dcmcjpeg", "+e1 \"" + plain + "\" \"" + jpeg + "\"") { UseShellExecute = false }))
					p.WaitForExit();
				Assert.Equal(DicomTransferSyntax.JPEGProcess14SV1, DicomFile.Open(jpeg).FileMetaInfo.TransferSyntax);

				NodeReadDicomFile node = new NodeReadDicomFile { File = jpeg };
				node.Evaluate();
				Image4DFloat image = node.Outputs["File"].GetValue<Image4DFloat>();
				Assert.Equal(new[] { 8, 8, 4, 1 }, new[] { image.SizeX, image.SizeY, image.SizeZ, image.SizeT });
				Assert.Equal(new[] { 0f, 67f, 103f, 192f }, new[] { image[0, 0, 0, 0], image[2, 3, 1, 0], image[3, 0, 2, 0], image[7, 7, 3, 0] });
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void NuclearMedicineMultiFrameFileIsReadFrameBySlice()
		{
			// IMPORT › DICOM file on an 8-bit NM file of 3 frames, 4x4, 4 mm apart; pixel (x, y) of frame f holds 50f + 4y + x.
			string file = Kit.TempFile(".dcm");
			try
			{
				DicomDataset ds = new DicomDataset();
				ds.Add(DicomTag.SOPClassUID, DicomUID.NuclearMedicineImageStorage.UID);
				ds.Add(DicomTag.SOPInstanceUID, "1.2.826.0.1.3680043.2.1125.8.1");
				ds.Add(DicomTag.SeriesInstanceUID, "1.2.826.0.1.3680043.2.1125.8.2");
				ds.Add(DicomTag.StudyDate, "20200102");
				ds.Add(DicomTag.StudyTime, "101500");
				ds.Add(DicomTag.Modality, "NM");
				ds.Add(DicomTag.NumberOfFrames, "3");
				ds.Add(DicomTag.PixelSpacing, 4.0, 4.0);
				ds.Add(DicomTag.SpacingBetweenSlices, 4.0);
				ds.Add(new DicomSequence(DicomTag.DetectorInformationSequence, new DicomDataset().Add(DicomTag.ImagePositionPatient, -8.0, -8.0, 20.0)));
				Kit.Pixels(ds, 4, 4, 8);
				ds.Add(DicomTag.PixelData, Enumerable.Range(0, 48).Select(i => (byte)(50 * (i / 16) + i % 16)).ToArray());
				new DicomFile(ds).Save(file);

				NodeReadDicomFile node = new NodeReadDicomFile { File = file };
				node.Evaluate();
				Image4DFloat image = node.Outputs["File"].GetValue<Image4DFloat>();
				Assert.Equal(new[] { 4, 4, 3, 1 }, new[] { image.SizeX, image.SizeY, image.SizeZ, image.SizeT });
				Assert.Equal(new[] { 0f, 59f, 115f }, new[] { image[0, 0, 0, 0], image[1, 2, 1, 0], image[3, 3, 2, 0] });
			}
			finally
			{
				Directory.Delete(Path.GetDirectoryName(file), true);
			}
		}
	}
}
