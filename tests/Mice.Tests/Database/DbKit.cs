using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dicom;
using Mice.Controls;
using Mice.Nodes;
using Mice.Utility.DataManagement;
using Mice.Utility.Settings;
using static Mice.Tests.Kit;

namespace Mice.Tests.Database
{
	/// <summary>DICOM series on disk, databases filled through the import form, and the texts its forms show.</summary>
	static class DbKit
	{
		static int uid;
		public static string Uid() => "1.2.826.0.1.3680043.2.1125.9." + Environment.TickCount.ToString(CultureInfo.InvariantCulture) + "." + (++uid).ToString(CultureInfo.InvariantCulture);

		// One study and one frame of reference per patient.
		static readonly Dictionary<string, string> studies = new Dictionary<string, string>();
		public static string Study(string patientId) => studies.TryGetValue(patientId, out string s) ? s : studies[patientId] = Uid();

		public static DicomDataset Header(string patientId, string modality, string series, string description)
		{
			DicomDataset ds = new DicomDataset();
			ds.Add(DicomTag.SOPClassUID, modality == "RTSTRUCT" ? DicomUID.RTStructureSetStorage.UID : DicomUID.MRImageStorage.UID);
			ds.Add(DicomTag.SOPInstanceUID, Uid());
			ds.Add(DicomTag.PatientID, patientId);
			ds.Add(DicomTag.PatientName, "Doe^" + patientId);
			ds.Add(DicomTag.PatientWeight, "72");
			ds.Add(DicomTag.StudyInstanceUID, Study(patientId));
			ds.Add(DicomTag.SeriesInstanceUID, series);
			ds.Add(DicomTag.StudyDate, "20200102");
			ds.Add(DicomTag.StudyTime, "101500");
			ds.Add(DicomTag.StudyDescription, "Head study");
			ds.Add(DicomTag.SeriesDescription, description);
			ds.Add(DicomTag.Modality, modality);
			return ds;
		}

		/// <summary>Writes an 8x8 series whose voxel (x, y, z) holds 100z + 10y + x; returns the files.</summary>
		public static string[] WriteSeries(string folder, string patientId, string description, int slices = 4, string modality = "MR", int number = 3, Action<DicomDataset> edit = null)
		{
			Directory.CreateDirectory(folder);
			string series = Uid();
			string[] files = new string[slices];
			for (int z = 0; z < slices; z++)
			{
				DicomDataset ds = Header(patientId, modality, series, description);
				ds.Add(DicomTag.FrameOfReferenceUID, Study(patientId) + ".1");
				ds.Add(DicomTag.SeriesNumber, number.ToString(CultureInfo.InvariantCulture));
				ds.Add(DicomTag.InstanceNumber, (z + 1).ToString(CultureInfo.InvariantCulture));
				ds.Add(DicomTag.ImagePositionPatient, "0", "0", (2.5 * z).ToString(CultureInfo.InvariantCulture));
				ds.Add(DicomTag.ImageOrientationPatient, "1", "0", "0", "0", "1", "0");
				ds.Add(DicomTag.PixelSpacing, "1.5", "1.5");
				ds.Add(DicomTag.SliceThickness, "2.5");
				Pixels(ds, 8, 8, 16);
				ushort[] pixels = Enumerable.Range(0, 64).Select(i => (ushort)(100 * z + 10 * (i / 8) + i % 8)).ToArray();
				byte[] bytes = new byte[128];
				Buffer.BlockCopy(pixels, 0, bytes, 0, 128);
				ds.Add(DicomTag.PixelData, bytes);
				edit?.Invoke(ds);
				files[z] = Path.Combine(folder, ds.Get<string>(DicomTag.SOPInstanceUID) + ".dcm");
				new DicomFile(ds).Save(files[z]);
			}
			return files;
		}

		/// <summary>Writes a structure set referring to the patient's frame of reference.</summary>
		public static void WriteStructureSet(string folder, string patientId)
		{
			Directory.CreateDirectory(folder);
			DicomDataset ds = Header(patientId, "RTSTRUCT", Uid(), "Structures");
			ds.Add(DicomTag.StructureSetLabel, "Contours");
			ds.Add(DicomTag.ReferencedFrameOfReferenceSequence, new DicomDataset().Add(DicomTag.FrameOfReferenceUID, Study(patientId) + ".1"));
			ds.Add(DicomTag.StructureSetROISequence, new DicomDataset().Add(DicomTag.ROINumber, "1").Add(DicomTag.ROIName, "Body"));
			ds.Add(DicomTag.RTROIObservationsSequence, new DicomDataset().Add(DicomTag.ReferencedROINumber, "1").Add(DicomTag.RTROIInterpretedType, "EXTERNAL"));
			DicomDataset contour = new DicomDataset().Add(DicomTag.ContourGeometricType, "CLOSED_PLANAR").Add(DicomTag.NumberOfContourPoints, "4")
				.Add(DicomTag.ContourData, "1.5", "1.5", "2.5", "6", "1.5", "2.5", "6", "6", "2.5", "1.5", "6", "2.5");
			ds.Add(DicomTag.ROIContourSequence, new DicomDataset().Add(DicomTag.ReferencedROINumber, "1").Add(DicomTag.ContourSequence, contour));
			new DicomFile(ds).Save(Path.Combine(folder, "rs.dcm"));
		}

		/// <summary>A new database filled from the folder by ImportDicomForm, as DATABASE › Import DICOM from Folder does.</summary>
		public static DataConnection Database(string file, string folder)
		{
			DataConnection connection = new DataConnection(Path.GetFileNameWithoutExtension(file), "", file);
			new DataManagerMice(connection).CreateDB();
			if (folder != null)
				Import(new Mice.Forms.ImportDicomForm(connection, folder));
			return connection;
		}

		/// <summary>Presses START on the import form and returns its counters.</summary>
		public static string Import(Mice.Forms.ImportDicomForm form, Action<Mice.Forms.ImportDicomForm> setup = null)
		{
			form.Show();
			setup?.Invoke(form);
			Call(form, "simpleButton1_Click", null, EventArgs.Empty);
			string counts = string.Join(" ", new[] { "importedLabel", "duplicatesLabel", "failedLabel", "filteredLabel" }.Select(n => Field<Control>(form, n).Text));
			form.Close();
			return counts;
		}

		/// <summary>The DATABASE panel, beside the canvas if one is given.</summary>
		public static DatabaseControl Panel(MiceProcessControl canvas = null) => Host(new DatabaseControl(canvas == null ? new List<MiceProcessControl>() : new List<MiceProcessControl> { canvas }, canvas, new MetadataViewerControl()));

		/// <summary>A fresh connection list holding the connection, selected.</summary>
		public static void UseConnections(DataConnection connection)
		{
			ConnectionSettings.ConnectionManager = new DataConnectionManager();
			ConnectionSettings.ConnectionManager.AddConnection(connection);
			ConnectionSettings.ConnectionManager.SelectedConnection = connection;
		}

		public static string Text(object o, string name) => Field<Control>(o, name).Text;
	}

	static class Modal
	{
		/// <summary>Acts once on the next form of type T shown (a modal dialog the code under test opens).</summary>
		public static void Next<T>(Action<T> act) where T : Form
		{
			Timer timer = new Timer { Interval = 20 };
			timer.Tick += (s, e) =>
			{
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
				if (form == null) return;
				timer.Stop();
				timer.Dispose();
				act(form);
			};
			timer.Start();
		}

		/// <summary>Answers the next DialogForm (a message or a question) and keeps its text.</summary>
		public static List<string> Answer(DialogResult result)
		{
			List<string> text = new List<string>();
			Next<Mice.Forms.DialogForm>(f => { text.Add(DbKit.Text(f, "messageLabel")); f.DialogResult = result; });
			return text;
		}
	}

	static class Flow
	{
		/// <summary>Evaluates each node once its inputs are ready, in the scheduler's order (behind the licence, so Evaluate is called directly).</summary>
		public static void Evaluate(MiceProcess process)
		{
			List<Node> left = process.Nodes.ToList();
			while (left.Count > 0)
			{
				Node next = left.FirstOrDefault(n => n.IsInputsReady()) ?? throw new InvalidOperationException("No node is ready.");
				next.Evaluate();
				left.Remove(next);
			}
		}
	}

	/// <summary>Keeps the user's stored connections and the program's connection list as they were, and cleans up after the test.</summary>
	sealed class DbScope : IDisposable
	{
		readonly DataConnectionManager manager = ConnectionSettings.ConnectionManager;
		public readonly string File = (string)typeof(ConnectionSettings).GetProperty("fileName", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		readonly byte[] stored;

		public DbScope()
		{
			stored = System.IO.File.ReadAllBytes(File);
		}

		public void Dispose()
		{
			// Closes the hosts and forgets the DatabaseControls listening to the static DataManager.DBChanged.
			typeof(DataManager).GetField("DBChanged", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				f.Close();
			System.IO.File.WriteAllBytes(File, stored);
			ConnectionSettings.ConnectionManager = manager;
		}
	}
}
