using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dicom;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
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
	public class ImportTests
	{
		/// <summary>Picks field, condition, action and value in the filter box and presses Add Filter.</summary>
		static void AddFilter(ImportDicomForm form, string action, string field, string condition, object value)
		{
			Field<ComboBoxEdit>(form, "fieldComboBox").EditValue = field;
			Field<ComboBoxEdit>(form, "conditionComboBox").EditValue = condition;
			Field<ComboBoxEdit>(form, "actionComboBox").EditValue = action;
			string editor = value is DateTime ? "dateEdit" : value is string ? "valueTextEdit" : "numberEdit";
			Field<BaseEdit>(form, editor).EditValue = value is DateTime || value is string ? value : value.ToString();
			Assert.True(Field<SimpleButton>(form, "addFilterButton").Enabled);
			Call(form, "addFilterButton_Click", null, EventArgs.Empty);
		}

		static string[] Names(DataConnection db) => db.GetManager().GetSeries().Rows.Cast<DataRow>().Select(r => r["SeriesName"].ToString()).OrderBy(n => n).ToArray();

		// A folder is imported, series named after their folders; bad files are reported, a second run finds duplicates.
		[Fact]
		public void FolderIsImportedAndProblemsAreReported()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				string input = Path.Combine(dir, "in");
				DbKit.WriteSeries(Path.Combine(input, "Brain T1"), "P1", "T1 axial", 3);
				DbKit.WriteSeries(Path.Combine(input, "Brain T1", "Perfusion"), "P1", "DSC", 2);
				DbKit.WriteSeries(Path.Combine(input, "Undated"), "P1", "Scout", 1, edit: ds => ds.Remove(DicomTag.StudyDate));
				File.WriteAllText(Path.Combine(input, "notes.txt"), "not DICOM");
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), null);
				ImportDicomForm form = new ImportDicomForm(db, input);
				List<string> log = new List<string>();
				Modal.Next<TextViewerForm>(f => { log.Add(Field<MemoEdit>(f, "memoEdit1").Text); f.Close(); });

				string counts = DbKit.Import(form, f => Field<ComboBoxEdit>(f, "nameTypeBox").SelectedItem = "ContainingFolder");

				Assert.Equal("Imported: 5 Duplicates: 0 Failed: 2 Filtered: 0", counts);
				Assert.Contains("Study Date", log.Single());
				Assert.Contains("notes.txt", log.Single());
				Assert.Equal(new[] { "Brain T1", "Perfusion" }, Names(db));
				DataRow patient = db.GetManager().GetPatients().Rows.Cast<DataRow>().Single();
				Assert.Equal(new[] { "P1", "Doe P1" }, new[] { patient["ID"], patient["Name"] });

				Modal.Next<TextViewerForm>(f => f.Close());
				Assert.Equal("Imported: 0 Duplicates: 5 Failed: 2 Filtered: 0", DbKit.Import(new ImportDicomForm(db, input)));
			}
		}

		// Include rules admit a file when any matches; an exclude rule wins, also over a file that lacks its tag; unchecked rules are left out.
		[Fact]
		public void FiltersDecideWhichFilesAreImported()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				string input = Path.Combine(dir, "in");
				DbKit.WriteSeries(Path.Combine(input, "a"), "P1", "T1 axial", 4, edit: ds => ds.Add(DicomTag.ImageType, "ORIGINAL", "PRIMARY", "AXIAL").Add(DicomTag.PatientAge, "030Y"));
				DbKit.WriteSeries(Path.Combine(input, "e"), "P3", "T1 axial", 1, edit: ds => ds.Add(DicomTag.ImageType, "ORIGINAL", "PRIMARY", "AXIAL"));
				DbKit.WriteSeries(Path.Combine(input, "b"), "P1", "T2 axial", 2, edit: ds => ds.AddOrUpdate(DicomTag.StudyDate, "20210505"));
				DbKit.WriteSeries(Path.Combine(input, "c"), "P2", "Chest", 3, "CT", edit: ds => ds.Add(DicomTag.PatientAge, "045Y"));
				DbKit.WriteSeries(Path.Combine(input, "d"), "P2", "Localizer", 1, "CT", edit: ds => ds.Add(DicomTag.PatientAge, "012Y"));
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), null);
				ImportDicomForm form = new ImportDicomForm(db, input);
				form.Show();

				AddFilter(form, "Include", "Image Type", "Contains", "primary");
				AddFilter(form, "Include", "Modality", "Equals", "ct");
				AddFilter(form, "Include", "Series Description", "Equals", "T2 AXIAL");
				AddFilter(form, "Exclude", "Study Date", "After", new DateTime(2021, 1, 1));
				AddFilter(form, "Exclude", "Patient Age", "Smaller than", 18);
				AddFilter(form, "Exclude", "Rows", "Equals", 8);
				CheckedListBoxControl list = Field<CheckedListBoxControl>(form, "filtersListBox");
				Assert.Equal("Exclude: Rows Equals 8", list.Items[5].ToString());
				((CheckedListBoxItem)list.Items[5]).CheckState = CheckState.Unchecked;

				Assert.Equal("Imported: 7 Duplicates: 0 Failed: 0 Filtered: 4", DbKit.Import(form));
				Assert.Equal(new[] { "Chest", "T1 axial" }, Names(db));
				Assert.Equal(new[] { "P1", "P2" }, db.GetManager().GetPatients().Rows.Cast<DataRow>().Select(r => r["ID"].ToString()).OrderBy(i => i));
			}
		}

		// Fast import drops the indexes of an empty database for the run and builds them again; a filled database refuses it.
		[Fact]
		public void FastImportNeedsAnEmptyDatabaseAndRestoresItsIndexes()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "a"), "P1", "T1 axial", 3);
				DbKit.WriteSeries(Path.Combine(dir, "in", "b"), "P2", "T2 axial", 2);
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), null);
				DataManagerMice manager = new DataManagerMice(db);
				Func<int> indexes = () => int.Parse(manager.Query("SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND name LIKE 'Index%'").Rows[0][0].ToString());

				manager.BeginFastImport();
				Assert.Equal(0, indexes());
				manager.EndFastImport();
				Assert.Equal(4, indexes());

				Action<ImportDicomForm> fast = f => Field<CheckEdit>(f, "quickImportEdit").Checked = true;
				Assert.Equal("Imported: 5 Duplicates: 0 Failed: 0 Filtered: 0", DbKit.Import(new ImportDicomForm(db, Path.Combine(dir, "in")), fast));
				Assert.Equal(4, indexes());
				Assert.Equal(new[] { "T1 axial", "T2 axial" }, Names(db));

				List<string> message = Modal.Answer(DialogResult.OK);
				Assert.Equal("Imported: 0 Duplicates: 0 Failed: 0 Filtered: 0", DbKit.Import(new ImportDicomForm(db, Path.Combine(dir, "in")), fast));
				Assert.Contains("Fast import can't be used", message.Single());
			}
		}

		// Series are copied from another database file, de-identified and named by modality.
		[Fact]
		public void SeriesAreImportedFromAnotherDatabase()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "a"), "P1", "T1 axial", 2);
				DbKit.WriteSeries(Path.Combine(dir, "in", "b"), "P2", "Chest", 3, "CT");
				DataConnection source = DbKit.Database(Path.Combine(dir, "source.sqlite"), Path.Combine(dir, "in"));
				DataConnection target = DbKit.Database(Path.Combine(dir, "target.sqlite"), null);

				List<string> message = Modal.Answer(DialogResult.OK);
				Assert.Equal("Imported: 0 Duplicates: 0 Failed: 0 Filtered: 0", DbKit.Import(new ImportDicomForm(target, source), f => Field<ComboBoxEdit>(f, "nameTypeBox").SelectedItem = "ContainingFolder"));
				Assert.Contains("no containing folder", message.Single());

				string counts = DbKit.Import(new ImportDicomForm(target, source), f =>
				{
					Field<ComboBoxEdit>(f, "nameTypeBox").SelectedItem = "Modality";
					Field<CheckEdit>(f, "anonCheckEdit").Checked = true;
					Field<CheckEdit>(f, "keepSDEdit").Checked = true;
				});

				Assert.Equal("Imported: 5 Duplicates: 0 Failed: 0 Filtered: 0", counts);
				Assert.Equal(new[] { "CT", "MR" }, Names(target));
				DataTable patients = target.GetManager().GetPatients();
				Assert.Equal(2, patients.Rows.Count);
				Assert.DoesNotContain(patients.Rows.Cast<DataRow>(), r => r["ID"].ToString().StartsWith("P") || r["Name"].ToString().Contains("Doe"));
				DataTable series = target.GetManager().GetSeries();
				Assert.Equal(new[] { "Chest", "T1 axial" }, series.Rows.Cast<DataRow>().Select(r => r["SeriesDescription"].ToString()).OrderBy(d => d));
				Assert.DoesNotContain(series.Rows.Cast<DataRow>(), r => source.GetManager().GetSeries().Rows.Cast<DataRow>().Any(s => s["SeriesInstanceUID"].Equals(r["SeriesInstanceUID"])));
			}
		}

		// NIfTI files are imported with metadata from their path and read back as images.
		[Fact]
		public void NiftiFilesAreImportedAndReadBack()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				Image4DFloat volume = Image4DFloat.CreateEmpty("volume", 6, 5, 4);
				for (int z = 0; z < 4; z++)
					for (int y = 0; y < 5; y++)
						for (int x = 0; x < 6; x++)
							volume[x, y, z, 0] = 100 * z + 10 * y + x;
				Directory.CreateDirectory(Path.Combine(dir, "in", "Pat7", "T1"));
				Directory.CreateDirectory(Path.Combine(dir, "in", "Pat7", "T2"));
				NiftiIO.Write(Path.Combine(dir, "in", "Pat7", "T1", "scan"), volume, false, false);
				NiftiIO.Write(Path.Combine(dir, "in", "Pat7", "T2", "scan"), volume, true, false);
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), null);
				DbKit.UseConnections(db);

				ImportNiftiForm form = new ImportNiftiForm(db, Path.Combine(dir, "in"));
				form.Show();
				ImportNiftiControl import = form.Controls.OfType<ImportNiftiControl>().Single();
				ImportNiftiMetadataControl seriesName = Field<List<ImportNiftiMetadataControl>>(import, "metadataControls").Single(c => c.TagName == "SeriesName");
				ComboBoxEdit preview = Field<ComboBoxEdit>(import, "filePreviewComboBox");
				preview.EditValue = preview.Properties.Items.Cast<string>().Single(f => f.Contains("T1"));
				Field<ComboBoxEdit>(seriesName, "pathLevelCombobox").SelectedIndex = 1;
				Assert.Equal("T1", DbKit.Text(seriesName, "valueLabel"));
				Call(import, "importButton_Click", null, EventArgs.Empty);
				Assert.Equal(new[] { "T1", "T2" }, Names(db));
				// A second IMPORT click imports the folder again.
				Call(import, "importButton_Click", null, EventArgs.Empty);
				form.Close();

				DataTable series = db.GetManager().GetSeries();
				Assert.Equal(new[] { "T1", "T1", "T2", "T2" }, Names(db));
				Assert.Equal("Pat7", db.GetManager().GetPatients().Rows[0]["ID"]);
				foreach (DataRow row in series.Rows)
				{
					NodeReadDicomDB reader = new NodeReadDicomDB { Connection = db.Name, SeriesID = int.Parse(row["SeriesID"].ToString()), MiceType = row["MiceType"].ToString() };
					reader.Evaluate();
					Image4DFloat image = reader.Outputs["Image"].GetValue<Image4DFloat>();
					Assert.Equal(row["SeriesName"], image.Name);
					Assert.Equal(321f, image[1, 2, 3, 0]);
					Assert.Equal("Pat7", image.Metadata.GetString("PatientID"));
				}

				// STOP, clicked while the first file is imported, ends the import after that file.
				form = new ImportNiftiForm(db, Path.Combine(dir, "in"));
				form.Show();
				import = form.Controls.OfType<ImportNiftiControl>().Single();
				SimpleButton button = Field<SimpleButton>(import, "importButton");
				LabelControl status = Field<LabelControl>(import, "statusLabel");
				EventHandler stop = null;
				stop = (s, e) => { status.TextChanged -= stop; button.PerformClick(); };
				status.TextChanged += stop;
				Call(import, "importButton_Click", null, EventArgs.Empty);
				Assert.Equal(5, Names(db).Length);
				// A file that fails to import ends the import with its error, and IMPORT works again afterwards.
				File.WriteAllText(Path.Combine(dir, "in", "Pat7", "T1", "scan.json"), "{");
				File.WriteAllText(Path.Combine(dir, "in", "Pat7", "T2", "scan.json"), "{");
				Assert.ThrowsAny<Exception>(() => Call(import, "importButton_Click", null, EventArgs.Empty));
				File.Delete(Path.Combine(dir, "in", "Pat7", "T1", "scan.json"));
				File.Delete(Path.Combine(dir, "in", "Pat7", "T2", "scan.json"));
				Assert.True(Field<ComboBoxEdit>(import, "filePreviewComboBox").Enabled);
				Call(import, "importButton_Click", null, EventArgs.Empty);
				Assert.Equal(7, Names(db).Length);
				form.Close();
			}
		}
	}
}
