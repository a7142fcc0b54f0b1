using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dicom;
using DevExpress.XtraEditors;
using Mice.Controls;
using Mice.Forms;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.IO.Dicom;
using Xunit;
using static Mice.Tests.Kit;

namespace Mice.Tests.Database
{
	public class ToolsTests
	{
		// The test flow made for a series learns its checksums and then holds the series to them.
		[Fact]
		public void ImageTestFlowLearnsASeriesAndAssertsIt()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "a"), "P1", "T1 axial", 2);
				DbKit.WriteSeries(Path.Combine(dir, "in", "b"), "P1", "Blank", 2, edit: ds => ds.AddOrUpdate(DicomTag.PixelData, new byte[128]));
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), Path.Combine(dir, "in"));
				DbKit.UseConnections(db);
				Dictionary<string, int> ids = db.GetManager().GetSeries().Rows.Cast<DataRow>().ToDictionary(r => r["SeriesName"].ToString(), r => int.Parse(r["SeriesID"].ToString()));

				// As DEVELOPER › Generate Image Tests builds it for each image series.
				MiceProcess test = new MiceProcess { Name = "Image Test [db][" + ids["T1 axial"] + "]" };
				NodeReadDicomDB reader = new NodeReadDicomDB { SeriesID = ids["T1 axial"], Connection = db.Name };
				NodeAssertImage4DFloat assert = new NodeAssertImage4DFloat();
				test.Nodes.Add(reader);
				test.Nodes.Add(assert);
				reader.Outputs["Image"].ConnectTo(assert.Inputs["Image"]);
				Flow.Evaluate(test);
				string file = Path.Combine(dir, test.Name + ".ice");
				test.Save(file);

				MiceProcess run = MiceProcess.Load(file);
				NodeAssertImage4DFloat learned = run.Nodes.OfType<NodeAssertImage4DFloat>().Single();
				Assert.False(learned.Learn);
				Assert.NotEqual("", learned.ImageChecksum);
				Flow.Evaluate(run);

				run = MiceProcess.Load(file);
				run.Nodes.OfType<NodeReadDicomDB>().Single().SeriesID = ids["Blank"];
				Exception failed = Assert.Throws<Exception>(() => Flow.Evaluate(run));
				Assert.Equal("Assert failed. Image OK: False, Geometry OK: True", failed.Message);
			}
		}

		// Running process files needs the MiceConvert feature, which the licence refuses.
		[Fact]
		public void ProcessFilesAreNotRunWithoutTheLicence()
		{
			using (new DbScope())
			{
				string file = Path.Combine(TempFolder(), "job.ice");
				new MiceProcess { Name = "job" }.Save(file);
				RunProcessFilesControl control = Host(new RunProcessFilesControl());
				control.SetDocument(new DevExpress.XtraBars.Docking2010.Views.BaseDocument());
				DataTable jobs = Field<DataTable>(control, "jobsDataTable");
				jobs.Rows.Add(file, "IDLE", "0.0%");
				byte[] before = File.ReadAllBytes(file);

				List<string> message = Modal.Answer(DialogResult.OK);
				Call(control, "startButton_Click", null, EventArgs.Empty);
				Assert.Contains("not allowed to run process files", message.Single());
				message = Modal.Answer(DialogResult.OK);
				Call(control, "reSaveButton_ItemClick", null, null);
				Assert.Contains("not allowed to run process files", message.Single());

				Assert.Equal("IDLE", jobs.Rows[0]["status"]);
				Assert.Equal(before, File.ReadAllBytes(file));
			}
		}

		// Every file under the source is de-identified into <new patient ID>\<series UID>\<modality>.<SOP UID>.dcm.
		[Fact]
		public void FilesAreDeidentifiedPerPatientAndSeries()
		{
			string dir = TempFolder();
			DicomTag siemensB = new DicomTag(0x0019, 0x100C), otherPrivate = new DicomTag(0x0029, 0x1010);
			DicomTag siemensCreator = new DicomTag(0x0019, 0x0010), otherCreator = new DicomTag(0x0029, 0x0010);
			Action<DicomDataset> diffusion = ds => ds.Add(siemensCreator, "SIEMENS MR HEADER").Add(siemensB, "1000").Add(otherCreator, "OTHER")
				.Add(otherPrivate, "secret").Add(DicomTag.InstitutionName, "General Hospital");
			string[] p1 = DbKit.WriteSeries(Path.Combine(dir, "in", "p1a"), "P1", "T1 axial", 2, edit: diffusion)
				.Concat(DbKit.WriteSeries(Path.Combine(dir, "in", "p1b"), "P1", "DWI", 2, edit: diffusion)).ToArray();
			DbKit.WriteSeries(Path.Combine(dir, "in", "p2"), "P2", "Chest", 1, "CT", edit: diffusion);
			File.WriteAllText(Path.Combine(dir, "in", "readme.txt"), "not DICOM");
			AnonymizerForm form = new AnonymizerForm();
			form.Show();
			Field<TextEdit>(form, "sourceEdit").Text = Path.Combine(dir, "in");
			Field<TextEdit>(form, "destEdit").Text = Path.Combine(dir, "out");
			Field<CheckEdit>(form, "keepSDEdit").Checked = true;
			Field<CheckEdit>(form, "keepBValEdit").Checked = true;

			Call(form, "simpleButton3_Click", null, EventArgs.Empty);

			Assert.Equal("Processed: 6", DbKit.Text(form, "processedLabel"));
			Assert.Equal("Failed: 1", DbKit.Text(form, "failedLabel"));
			Dictionary<string, string[]> keys = Field<DicomAnonymizer>(form, "anonymizer").KeysPatientID;
			Assert.Equal(new[] { "P1", "P2" }, keys.Keys.OrderBy(k => k));
			string[] outFiles = Directory.GetFiles(Path.Combine(dir, "out"), "*.dcm", SearchOption.AllDirectories);
			Assert.Equal(5, outFiles.Length);
			foreach (string f in outFiles)
			{
				DicomDataset ds = DicomFile.Open(f).Dataset;
				string patient = ds.Get<string>(DicomTag.PatientID);
				string[] parts = f.Substring(Path.Combine(dir, "out").Length + 1).Split('/');
				Assert.Equal(new[] { patient, ds.Get<string>(DicomTag.SeriesInstanceUID), ds.Get<string>(DicomTag.Modality) + "." + ds.Get<string>(DicomTag.SOPInstanceUID) + ".dcm" }, parts);
				string original = keys.Single(k => k.Value[0] == patient).Key;
				Assert.Equal(keys[original][1], ds.Get<string>(DicomTag.PatientName));
				Assert.Equal(11, patient.Length);
				Assert.False(ds.Contains(DicomTag.PatientWeight));
				Assert.False(ds.Contains(otherPrivate) || ds.Contains(otherCreator));
				Assert.False(ds.Contains(DicomTag.InstitutionName));
				Assert.Equal("1000", ds.Get<string>(siemensB));
				Assert.Equal("SIEMENS MR HEADER", ds.Get<string>(siemensCreator));
				Assert.Contains(ds.Get<string>(DicomTag.SeriesDescription), new[] { "T1 axial", "DWI", "Chest" });
				Assert.DoesNotContain(p1, p => Path.GetFileNameWithoutExtension(p) == ds.Get<string>(DicomTag.SOPInstanceUID));
			}
			Assert.Equal(2, Directory.GetDirectories(Path.Combine(dir, "out", keys["P1"][0])).Length);
			form.Close();
		}
	}
}
