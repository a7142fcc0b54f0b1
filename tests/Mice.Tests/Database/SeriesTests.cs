using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Mice.Controls;
using Mice.Forms;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.QuickProcess;
using Xunit;
using static Mice.Tests.Kit;

namespace Mice.Tests.Database
{
	public class SeriesTests
	{
		/// <summary>The DATABASE panel on the given database, with the patient chosen in the search box.</summary>
		static DatabaseControl Browse(DataConnection connection, string patientId, out TreeList tree, MiceProcessControl canvas = null)
		{
			DbKit.UseConnections(connection);
			DatabaseControl panel = DbKit.Panel(canvas);
			SearchLookUpEdit search = Field<SearchLookUpEdit>(panel, "patientSearchLookUpEdit");
			search.EditValue = ((DataTable)search.Properties.DataSource).Rows.Cast<DataRow>().Single(r => r["ID"].ToString() == patientId)["PatientID"];
			tree = Field<TreeList>(panel, "treeList1");
			return panel;
		}

		static TreeListNode Row(TreeList tree, string name) => tree.NodesIterator.All.Single(n => n.GetDisplayText("name") == name && n.Tag is NodeReadDicomDB);

		// The patient's studies and series are listed; a series row reads into an image with its structures.
		[Fact]
		public void PatientSeriesAreListedAndReadIntoImages()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "t1"), "P1", "T1 axial", 4, number: 2);
				DbKit.WriteSeries(Path.Combine(dir, "in", "t2"), "P1", "T2 axial", 3, number: 1);
				DbKit.WriteStructureSet(Path.Combine(dir, "in", "rs"), "P1");
				DbKit.WriteSeries(Path.Combine(dir, "in", "other"), "P2", "Other");
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), Path.Combine(dir, "in"));

				MiceProcessControl canvas = Host(new MiceProcessControl());
				DatabaseControl panel = Browse(db, "P1", out TreeList tree, canvas);

				TreeListNode date = tree.Nodes.Single();
				Assert.Equal("20200102", date.GetDisplayText("name"));
				TreeListNode study = date.Nodes.Single();
				Assert.Equal("[10:15] Head study", study.GetDisplayText("name"));
				Assert.Equal(new[] { "T2 axial", "T1 axial" }, study.Nodes.Cast<TreeListNode>().Select(n => n.GetDisplayText("name")));
				Assert.Equal("Structures", Row(tree, "T1 axial").Nodes.Cast<TreeListNode>().Single().GetDisplayText("name"));

				NodeReadDicomDB reader = (NodeReadDicomDB)((Node)Row(tree, "T1 axial").Tag).Clone();
				reader.Evaluate();
				Image4DFloat image = reader.Outputs["Image"].GetValue<Image4DFloat>();
				Assert.Equal("T1 axial", image.Name);
				Assert.Equal(new[] { 8, 8, 4 }, new[] { image.SizeX, image.SizeY, image.SizeZ });
				Assert.Equal(321f, image[1, 2, 3, 0]);
				Assert.Equal("Body", reader.Outputs["Structures"].GetValue<RTStructCollection>().RTStructs.Single().ROIName);

				// Dragged onto the canvas, the series adds its reader to the process.
				tree.FocusedNode = Row(tree, "T1 axial");
				Call(panel, "treeListBeforeDragNode", tree, null);
				Call(canvas, "OnDragDrop", new DragEventArgs(new DataObject(Row(tree, "T1 axial")), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
				NodeReadDicomDB added = canvas.CurrentProcess.Nodes.OfType<NodeReadDicomDB>().Single();
				Assert.Equal(new object[] { db.Name, "T1 axial", Row(tree, "T1 axial").GetValue("seriesId") }, new object[] { added.Connection, added.MatchString, added.SeriesID.ToString() });
				Assert.NotSame(Row(tree, "T1 axial").Tag, added);

				// Dropped on a viewer window, the series replaces what it shows.
				VisualizationWindow viewer = Field<List<VisualizationWindow>>(Host(new VisualizationControl(new List<MiceProcessControl>(), panel)), "Windows")[0];
				viewer.GetType().GetProperty("Replace", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(viewer, true);
				Call(viewer, "OnDragDrop", new DragEventArgs(new DataObject(Row(tree, "T2 axial")), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
				Assert.Equal("T2 axial", viewer.MiceRenderer.RenderItems.Where(r => r != null).SelectMany(r => r.GetItems()).Single().OriginalImage.Name);

				// Popup › View Metadata Tags shows the series' DICOM tags.
				MetadataViewerControl tags = Field<MetadataViewerControl>(panel, "MetadataControl");
				tree.FocusedNode = Row(tree, "T2 axial");
				Call(panel, "ViewDicomInfo");
				Assert.Equal("T2 axial", Field<DevExpress.XtraTab.XtraTabControl>(tags, "xtraTabControl").TabPages.Cast<Control>().Single().Text);
			}
		}

		// Rename, delete and save a series from the series popup.
		[Fact]
		public void SeriesAreRenamedDeletedAndSaved()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				string[] t1 = DbKit.WriteSeries(Path.Combine(dir, "in", "t1"), "P1", "T1 axial", 2);
				DbKit.WriteSeries(Path.Combine(dir, "in", "t2"), "P1", "T2 axial", 3);
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), Path.Combine(dir, "in"));
				DatabaseControl panel = Browse(db, "P1", out TreeList tree);
				DataManager manager = panel.Manager;
				string t1Id = Row(tree, "T1 axial").GetValue("seriesId").ToString();

				tree.FocusedNode = Row(tree, "T1 axial");
				Modal.Next<GetStringForm>(f => { Field<TextEdit>(f, "textEdit").Text = "Baseline T1"; f.DialogResult = DialogResult.OK; });
				List<string> question = Modal.Answer(DialogResult.OK);
				panel.RenameSeries();
				Assert.Contains("rename 1 series to 'Baseline T1'", question.Single());
				Assert.Equal("Baseline T1", manager.GetSeriesName(int.Parse(t1Id)));
				Assert.Equal("Baseline T1", ((NodeReadDicomDB)Row(tree, "Baseline T1").Tag).MatchString);

				tree.FocusedNode = Row(tree, "T2 axial");
				Modal.Answer(DialogResult.OK);
				Call(panel, "deleteSeriesButtonItem_ItemClick", null, null);
				Assert.Equal(new[] { "Baseline T1" }, manager.GetSeries().Rows.Cast<DataRow>().Select(r => r["SeriesName"].ToString()));
				Assert.DoesNotContain(tree.NodesIterator.All, n => n.GetDisplayText("name") == "T2 axial");

				manager.ExportSeries(t1Id, Path.Combine(dir, "out"));
				Assert.Equal(t1.Select(Path.GetFileName).OrderBy(n => n), Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(n => n));
			}
		}

		// DATABASE › Import Series Names from Database File copies the names of matching series.
		[Fact]
		public void SeriesNamesAreCopiedFromAnotherDatabase()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "t1"), "P1", "T1 axial", 2);
				DbKit.WriteSeries(Path.Combine(dir, "in", "t2"), "P1", "T2 axial", 2);
				DataConnection named = DbKit.Database(Path.Combine(dir, "named.sqlite"), Path.Combine(dir, "in"));
				DataConnection plain = DbKit.Database(Path.Combine(dir, "plain.sqlite"), Path.Combine(dir, "in"));
				DataManagerMice m = new DataManagerMice(named);
				m.OpenConnection();
				foreach (DataRow r in m.GetSeries().Rows)
					m.RenameSeries(r["SeriesID"].ToString(), "Named " + r["SeriesDescription"]);
				m.CloseConnection();

				BatchRenameForm form = new BatchRenameForm(plain, named);
				form.Show();
				form.Close();

				Assert.Equal(new[] { "Named T1 axial", "Named T2 axial" }, plain.GetManager().GetSeries().Rows.Cast<DataRow>().Select(r => r["SeriesName"].ToString()).OrderBy(n => n));
			}
		}

		// Vacuum and Reindex gives the space of deleted series back.
		[Fact]
		public void VacuumShrinksTheFileAfterADelete()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "t1"), "P1", "T1 axial", 40);
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), Path.Combine(dir, "in"));
				DbKit.UseConnections(db);
				DatabaseControl panel = DbKit.Panel();
				panel.Manager.OpenConnection();
				Assert.True(panel.Manager.DeleteSeries("1"));
				panel.Manager.CloseConnection();
				long before = new FileInfo(db.Database).Length;

				Modal.Answer(DialogResult.OK);
				panel.VacuumDatabase();

				Assert.True(new FileInfo(db.Database).Length < before - 40 * 128);
				Assert.True(panel.Manager.TestConnection(out _));
			}
		}

		// The shipped quick process is offered for an image series and shows it.
		[Fact]
		public void QuickProcessShowsTheChosenSeries()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "t1"), "P1", "T1 axial", 2);
				DbKit.WriteStructureSet(Path.Combine(dir, "in", "rs"), "P1");
				DataConnection db = DbKit.Database(Path.Combine(dir, "db.sqlite"), Path.Combine(dir, "in"));
				DatabaseControl panel = Browse(db, "P1", out TreeList tree);
				NodeReadDicomDB row = (NodeReadDicomDB)Row(tree, "T1 axial").Tag;
				BarSubItem menu = Field<BarSubItem>(panel, "processMenuSubItem");

				QuickProcessManager.UpdateMenu(row, menu);
				BarItem item = menu.ItemLinks.Cast<BarItemLink>().Select(l => l.Item).Single(i => i.Caption == "View Image");
				Assert.True(item.Enabled);

				// QuickProcess.Run joins a clone of the row's reader to the "image" repeater and runs a clone.
				QuickProcess quick = (QuickProcess)item.Tag;
				MiceProcess process = (MiceProcess)quick.Process.Clone();
				Assert.True(quick.ConnectToRepeaters((NodeReadDicomDB)row.Clone(), process));
				process = (MiceProcess)process.Clone();
				Image4D shown = null;
				process.Nodes.OfType<NodeImageVisualize>().Single().NodeEvent += (s, e) => shown = (Image4D)e.Parameters[0];
				Flow.Evaluate(process);
				Assert.Equal("T1 axial", shown.Name);
				Assert.Equal(2, shown.SizeZ);

				// A structure set alone can't feed the image repeater.
				QuickProcessManager.UpdateMenu((NodeReadDicomDB)tree.NodesIterator.All.Single(n => n.GetDisplayText("name") == "Structures").Tag, menu);
				Assert.False(item.Enabled);
			}
		}
	}
}
