using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Mice.Controls;
using Mice.Forms;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.IO.Nifti;
using Xunit;
using static Mice.Tests.Kit;

namespace Mice.Tests.Database
{
	public class BatchTests
	{
		/// <summary>A batch document on the process and connection, as DATABASE › Create Batch… opens it.</summary>
		static BatchControl Batch(MiceProcess process, DataConnection connection, string output)
		{
			BatchControl batch = Host(new BatchControl(new MetadataViewerControl()));
			Assert.True(batch.ValidateProcess(process, out List<string> errors));
			batch.SetDocument(new BaseDocument(), (MiceProcess)process.Clone(), connection);
			Field<TextEdit>(batch, "pathEdit").Text = output;
			Field<TextEdit>(batch, "batchNameTextbox").Text = "run";
			return batch;
		}

		static MiceProcess ReadAndExport(string matchString, string connection)
		{
			MiceProcess process = new MiceProcess { Name = "Export" };
			NodeReadDicomDB reader = new NodeReadDicomDB { MatchString = matchString, MiceType = "Image4DFloat", Connection = connection };
			NodeExportNIfTI export = new NodeExportNIfTI();
			process.Nodes.Add(reader);
			process.Nodes.Add(export);
			reader.Outputs["Image"].ConnectTo(export.Inputs["In"]);
			return process;
		}

		// One job per patient with a matching series, each reading that patient's series and exporting into its own folder.
		[Fact]
		public void BatchMakesOneJobPerPatientThatExportsItsSeries()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "a"), "P1", "T1 axial", 4);
				DbKit.WriteSeries(Path.Combine(dir, "in", "b"), "P2", "T1 axial", 3);
				DbKit.WriteSeries(Path.Combine(dir, "in", "c"), "P2", "T2 axial", 2);
				DbKit.WriteSeries(Path.Combine(dir, "in", "d"), "P3", "T2 axial", 2);
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), Path.Combine(dir, "in"));
				DbKit.UseConnections(db);
				BatchControl batch = Batch(ReadAndExport("T1 axial", db.Name), db, Path.Combine(dir, "out"));

				TreeList list = Field<TreeList>(batch, "batchList");
				Assert.Equal(new[] { "P1 Doe P1", "P2 Doe P2" }, list.Nodes.Cast<TreeListNode>().Select(n => n.GetDisplayText("name")).OrderBy(n => n));
				Call(batch, "generateJobsButton_Click", null, EventArgs.Empty);

				string[] jobFiles = Directory.GetFiles(Path.Combine(dir, "out", "Mice Batch"), "MICEjob*.ice", SearchOption.AllDirectories);
				Assert.Equal(2, jobFiles.Length);
				DataManager manager = db.GetManager();
				Dictionary<string, string> patientOf = manager.GetPatients().Rows.Cast<DataRow>().ToDictionary(r => r["PatientID"].ToString(), r => r["ID"].ToString());
				Dictionary<string, string> seriesOf = manager.GetSeries().Rows.Cast<DataRow>().Where(r => r["SeriesName"].ToString() == "T1 axial").ToDictionary(r => r["SeriesID"].ToString(), r => patientOf[r["PatientID"].ToString()]);
				foreach (string jobFile in jobFiles)
				{
					string folder = Path.GetDirectoryName(jobFile);
					string patient = Path.GetFileName(Path.GetDirectoryName(folder)).Split(' ')[0];
					Assert.Equal(Path.Combine(dir, "out", "Mice Batch", DateTime.Today.ToString("yyyyMMdd"), "#run", patient + " Doe " + patient, "20200102"), folder);
					MiceProcess job = MiceProcess.Load(jobFile);
					NodeReadDicomDB reader = job.Nodes.OfType<NodeReadDicomDB>().Single();
					Assert.Equal(patient, seriesOf[reader.SeriesID.ToString()]);
					// The job path is built with backslashes, which MONO_IOMAP maps.
					Assert.Equal(folder, ((string)job.Nodes.OfType<NodeExportNIfTI>().Single().OutPath).Replace('\\', '/'));

					Flow.Evaluate(job);
					Image4D exported = NiftiIO.Read(Directory.GetFiles(folder, "*.nii").Single());
					Assert.Equal(patient == "P1" ? 4 : 3, exported.SizeZ);
				}
			}
		}

		[Fact]
		public void ProcessesThatCantBeBatchedAreRefused()
		{
			MiceProcess twins = ReadAndExport("T1 axial", "db");
			twins.Nodes.Add(new NodeReadDicomDB { MatchString = "T1 axial", MiceType = "Image4DFloat" });
			MiceProcess unnamed = ReadAndExport(" ", "db");
			MiceProcess nothing = new MiceProcess();
			nothing.Nodes.Add(new NodeGenerateDouble());
			MiceProcess variables = new MiceProcess();
			variables.Nodes.Add(new NodeGenerateDouble { IsBatchVariable = true, VariableName = "dose" });
			variables.Nodes.Add(new NodeGenerateDouble { IsBatchVariable = true, VariableName = "dose" });
			BatchControl batch = new BatchControl(new MetadataViewerControl());

			Assert.False(batch.ValidateProcess(twins, out List<string> errors));
			Assert.Equal("There are ambiguous batch settings for two or more import nodes.", errors.Single());
			Assert.False(batch.ValidateProcess(unnamed, out errors));
			Assert.Equal("The match string is empty for one or more import nodes.", errors.Single());
			Assert.False(batch.ValidateProcess(nothing, out errors));
			Assert.Equal(new[] { "There are no database import nodes or batch variables.", "There are no export nodes." }, errors);
			Assert.False(batch.ValidateProcess(variables, out errors));
			Assert.Contains("duplicate names: dose", errors.Last());
			Assert.True(batch.ValidateProcess(ReadAndExport("T1 axial", "db"), out errors));
		}

		// Without Premium a batch keeps five patients and makes five jobs.
		[Fact]
		public void WithoutPremiumABatchStopsAtFivePatientsAndFiveJobs()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				for (int p = 1; p <= 6; p++)
					DbKit.WriteSeries(Path.Combine(dir, "in", "p" + p), "P" + p, "T1 axial", 1);
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), Path.Combine(dir, "in"));
				DbKit.UseConnections(db);
				List<string> notices = new List<string>();
				Modal.Next<LicenseNoticeForm>(f => { notices.Add(DbKit.Text(f, "messageLabel")); f.Close(); });
				BatchControl patients = Batch(ReadAndExport("T1 axial", db.Name), db, Path.Combine(dir, "out"));
				Assert.Contains("more than 5 patients", notices.Single());
				Assert.Equal(5, Field<TreeList>(patients, "batchList").Nodes.Count);

				// A batch variable with six values gives one job per value, but only five are made.
				MiceProcess process = new MiceProcess();
				process.Nodes.Add(new NodeGenerateDouble { IsBatchVariable = true, VariableName = "dose" });
				process.Nodes.Add(new NodeExportNIfTI());
				BatchControl values = Batch(process, db, Path.Combine(dir, "out"));
				BatchControl.BatchVariable variable = Field<Dictionary<string, BatchControl.BatchVariable>>(values, "Variables")["dose"];
				variable.ClearValues();
				for (int i = 1; i <= 6; i++)
					variable.AddValue(i * 1.5);
				Modal.Next<LicenseNoticeForm>(f => { notices.Add(DbKit.Text(f, "messageLabel")); f.Close(); });
				Call(values, "generateJobsButton_Click", null, EventArgs.Empty);
				Assert.Contains("more than 5 batch jobs", notices.Last());
				Assert.Equal(new[] { 1.5, 3, 4.5, 6, 7.5 }, values.Jobs.Values.Select(j => j.Process.Nodes.OfType<NodeGenerateDouble>().Single().V));

				// A batch variable left with no values (say a CSV column with no number in it) keeps its node's own value in every job.
				MiceProcess two = new MiceProcess();
				two.Nodes.Add(new NodeGenerateDouble { IsBatchVariable = true, VariableName = "dose" });
				two.Nodes.Add(new NodeGenerateDouble { IsBatchVariable = true, VariableName = "gain", V = 2 });
				two.Nodes.Add(new NodeExportNIfTI());
				BatchControl both = Batch(two, db, Path.Combine(dir, "out2"));
				Dictionary<string, BatchControl.BatchVariable> variables = Field<Dictionary<string, BatchControl.BatchVariable>>(both, "Variables");
				variables["dose"].ClearValues();
				variables["dose"].AddValue(1.5);
				variables["dose"].AddValue(3.0);
				variables["gain"].ClearValues();
				Call(both, "generateJobsButton_Click", null, EventArgs.Empty);
				Assert.Equal(new[] { 1.5, 3 }, both.Jobs.Values.Select(j => j.Process.Nodes.OfType<NodeGenerateDouble>().Single(n => n.VariableName == "dose").V));
				Assert.All(both.Jobs.Values, j => Assert.Equal(2, j.Process.Nodes.OfType<NodeGenerateDouble>().Single(n => n.VariableName == "gain").V));
			}
		}
	}
}
