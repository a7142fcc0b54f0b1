using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Dicom;
using Kitware.VTK;
using Mice.Controls;
using Mice.Controls.Visualization;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.DataManagement;
using Xunit;
using static Mice.Tests.Kit;
using static Mice.Tests.Rig;
using static Mice.Tests.Run.RunKit;

namespace Mice.Tests.Run
{
	/// <summary>Output panels, visualizer, regions of interest, DICOM tags.</summary>
	public class ViewerTests : IDisposable
	{
		readonly List<DatabaseControl> databases = new List<DatabaseControl>();

		/// <summary>The database panel listens to a static event for the program's whole life; those made here stop listening.</summary>
		public void Dispose()
		{
			foreach (DatabaseControl d in databases)
				Forget(typeof(DataManager), "DBChanged", d, "DataManager_DBChanged");
		}

		static void MouseAt(Control control, int x, int y)
		{
			Call(control, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
		}

		static int Number(string label) { return int.Parse(label.Split(' ').Last()); }

		[Fact]
		public void ImageOutputsShowTheSelectedNodesSlicesWithWindowAndReadout()
		{
			MetadataViewerControl metadata = new MetadataViewerControl();
			ImageOutputsControl outputs = new ImageOutputsControl(metadata) { Panel = new DockPanel() };
			using (Host(outputs, 420, 520).FindForm())
			{
				NodeImageCreate source = Source(Image(8, 8, 3, 1, (x, y, z, t) => x + 10 * z, "Ramp"));
				outputs.SetNode(source);
				RenderWindowControl view = Field<RenderWindowControl>(outputs, "windowControl");
				DevExpress.XtraEditors.VScrollBar slices = Field<DevExpress.XtraEditors.VScrollBar>(outputs, "outputVScrollBar");
				Assert.Equal("Out", Field<ComboBoxEdit>(outputs, "imageOutputsComboBox").SelectedItem.ToString());
				Assert.Equal(2, slices.Maximum);

				// The first slice is shown with the window spanning its own values (x + 10 z, x of 0..7).
				Assert.Equal(new[] { 0.0, 7.0 }, new[] { outputs.WindowMin, outputs.WindowMax });

				// Unlocked, each slice gets its own window; locked, the window stays.
				slices.Value = 2;
				Assert.Equal(new[] { 20.0, 27.0 }, new[] { outputs.WindowMin, outputs.WindowMax });
				Field<CheckButton>(outputs, "lockButton").Checked = true;
				slices.Value = 0;
				Assert.Equal(new[] { 20.0, 27.0 }, new[] { outputs.WindowMin, outputs.WindowMax });

				// Moving the mouse over the image reads the voxel under it (indices shown from 1).
				MouseAt(view, view.Width / 3, view.Height / 2);
				string Text(string label) => Field<LabelControl>(outputs, label).Text;
				Assert.Equal("Z: 1", Text("outputZLabel"));
				Assert.Equal("V: " + (Number(Text("outputXLabel")) - 1), Text("outputVLabel"));

				// "metadata" opens the image's metadata as a page of the viewer.
				Call(outputs, "ViewMetadataLabel_Click", null, EventArgs.Empty);
				Assert.Equal("Ramp", Field<XtraTabControl>(metadata, "xtraTabControl").TabPages.Cast<TabPage>().Single().Text);

				// A node without images leaves the panel empty.
				outputs.SetNode(new NodeGenerateDouble());
				Assert.Null(Field<ComboBoxEdit>(outputs, "imageOutputsComboBox").SelectedItem);

				// An image with no time points is listed with the time bar disabled.
				outputs.SetNode(Source(Image(4, 4, 2, 0, (x, y, z, t) => 0, "NoFrames")));
				Assert.False(Field<DevExpress.XtraEditors.HScrollBar>(outputs, "outputHScrollBar").Enabled);
			}
		}

		[Fact]
		public void PlotAndDataOutputsShowTheCurvesAndTablesOfTheSelectedNode()
		{
			NodeImageHistogram histogram = new NodeImageHistogram();
			NodeGenerateDataCurves table = new NodeGenerateDataCurves();
			NodeImageCreate source = Source(Image(8, 8, 2, 1, (x, y, z, t) => x, "Ramp"));
			Connect(source.Outputs["Out"], histogram.Inputs["Images"]);
			Connect(histogram.Outputs["Out"], table.Inputs["Curves"]);
			Eval(histogram, table);
			PlotOutputsControl plots = new PlotOutputsControl { Panel = new DockPanel() };
			DataOutputsControl data = new DataOutputsControl { Panel = new DockPanel() };
			using (Host(plots).FindForm())
			using (Host(data).FindForm())
			{
				plots.SetNode(histogram);
				DevExpress.XtraCharts.Series series = Field<DevExpress.XtraCharts.ChartControl>(plots, "plotChartControl").Series.Cast<DevExpress.XtraCharts.Series>().Single();
				Assert.Equal(histogram.Outputs["Out"].GetValue<CurveCollection>().Curves[0].Points.Count, series.Points.Count);

				data.SetNode(table);
				DataTable shown = (DataTable)Field<DevExpress.XtraGrid.GridControl>(data, "dataGridControl").DataSource;
				Assert.Equal(series.Points.Count, shown.Rows.Count);
				Assert.Equal(2, shown.Columns.Count);

				// A new result reaches the open panel.
				table.Invalidate();
				Eval(table);
				Assert.NotSame(shown, Field<DevExpress.XtraGrid.GridControl>(data, "dataGridControl").DataSource);

				// Once another node is shown, none of the first node's outputs, its image included, is listened to.
				NodeOtsuMulti otsu = new NodeOtsuMulti();
				data.SetNode(otsu);
				data.SetNode(table);
				Assert.All(otsu.Outputs.Values, io => Assert.Null(Field<Delegate>(io, "AfterValueChange")));
			}
		}

		[Fact]
		public void StructureOutputsListTheStructuresDrawThemAndAddAProcessorForOne()
		{
			Image4DBool ball = Mask(16, 16, 8, 1, (x, y, z, t) => (x - 8) * (x - 8) + (y - 8) * (y - 8) + 4 * (z - 4) * (z - 4) < 30, "Ball");
			NodeMaskToStruct structures = new NodeMaskToStruct();
			Connect(Source(ball).Outputs["Out"], structures.Inputs["Mask"]);
			Eval(structures);
			StructureOutputsControl outputs = new StructureOutputsControl { Panel = new DockPanel() };
			using (Host(outputs).FindForm())
			{
				Node added = null;
				outputs.AddToProcessRequested += (s, n) => added = n;
				outputs.SetNode(structures);
				RTStruct shown = structures.Outputs["Out"].GetValue<RTStructCollection>().RTStructs.Single();
				Assert.Equal(shown.ROIName, Field<LabelControl>(outputs, "nameLabel").Text);
				Assert.StartsWith((shown.Volume / 1000d).ToString("0.00") + " cm³", Field<LabelControl>(outputs, "volumeLabel").Text);

				// The structure's contours are computed and put on the view.
				Assert.True(shown.Contours.GetNumberOfPoints() > 0);
				Assert.NotNull(Field<vtkActor>(outputs, "contourActor"));

				Call(outputs, "addToProcessButton_Click", null, EventArgs.Empty);
				NodeStructProcessor processor = Assert.IsType<NodeStructProcessor>(added);
				Assert.Equal(shown.ROIName, processor.StructName);
				Assert.Same(structures.Outputs["Out"], processor.Inputs["Structures"].ConnectedNodes.Single());
			}
		}

		VisualizationControl Visualizer(MetadataViewerControl metadata)
		{
			List<MiceProcessControl> panels = new List<MiceProcessControl> { new MiceProcessControl() };
			databases.Add(new DatabaseControl(panels, panels[0], metadata));
			return new VisualizationControl(panels, databases.Last()) { DataViewer = metadata };
		}

		[Fact]
		public void VisualizerShowsTheImageInAViewportAndStepsThroughItsSlicesAndViews()
		{
			VisualizationControl visualizer = Visualizer(new MetadataViewerControl());
			using (Host(visualizer, 1000, 700).FindForm())
			{
				// IMAGE OUTPUTS › visualize puts the image on layer 1 of viewport 1.
				visualizer.AddImage(Image(8, 8, 4, 1, (x, y, z, t) => 100 * z, "Steps"), 1, 1);
				VisualizationWindow window = Field<List<VisualizationWindow>>(visualizer, "Windows")[0];
				Mice.Visualization.MiceRenderer view = window.MiceRenderer;
				Func<double[]> focus = () => view.Camera.GetFocalPoint();
				Assert.Equal(1, view.NumberOfItems);
				Assert.Equal(3, view.MaxSlice);

				// The axial view starts in the middle (z = 2 of 0..3, slices counted from the top), the camera's focal point on it; up and down step through z.
				Assert.Equal(Image4D.ImagePlane.XY, view.DataPlane);
				Assert.Equal(1, view.CurrentSlice);
				Assert.Equal(2, focus()[2], 6);
				window.SliceUp();
				Assert.Equal(3, focus()[2], 6);
				window.SliceDown();
				window.SliceDown();
				Assert.Equal(1, focus()[2], 6);

				// Sagittal: slices step along x from the middle, z runs up the viewport.
				window.SetViewMode(Mice.Visualization.MiceRenderer.ViewportViewMode.SAG);
				Assert.Equal(Image4D.ImagePlane.YZ, view.DataPlane);
				Assert.Equal(7, view.MaxSlice);
				Assert.Equal(4, focus()[0], 6);
				Assert.Equal(1, view.Camera.GetViewUp()[2], 6);

				// The item's delete button empties the viewport.
				Call(visualizer, "Edit_ButtonClick", null, new ButtonPressedEventArgs(new EditorButton { Tag = "delete" }));
				Assert.Equal(0, view.NumberOfItems);

				// Complex images are not shown.
				using (Quiet()) visualizer.AddImage(Image4DComplex.CreateEmpty("Complex", 4, 4), 1, 1);
				Assert.Equal(0, view.NumberOfItems);

				// A viewport put in 3D before it shows anything takes an image with no error.
				VisualizationWindow second = Field<List<VisualizationWindow>>(visualizer, "Windows")[1];
				second.SetViewMode(Mice.Visualization.MiceRenderer.ViewportViewMode.XYZ);
				Assert.Empty(Modals.While(() => visualizer.AddImage(Image(8, 8, 4, 1, (x, y, z, t) => 100 * z, "Volume"), 2, 1)));
				Assert.Equal(1, second.MiceRenderer.NumberOfItems);

				// An image dragged into a process gives a Visualize node set to the frame on view, counted from 1 as the node counts.
				visualizer.AddImage(Image(8, 8, 4, 3, (x, y, z, t) => t, "Frames"), 2, 2);
				Select(visualizer, second.MiceRenderer.RenderItems.Single(i => i.Item != null && i.Item.Image4DName == "Frames"));
				Field<TrackBarControl>(visualizer, "frameTrackBar").Value = 1;
				Call(visualizer, "viewportItemsTreeList_BeforeDragNode", null, new BeforeDragNodeEventArgs(null));
				Assert.Equal(2, Assert.IsType<NodeImageVisualize>(Field<List<MiceProcessControl>>(visualizer, "MicePanels")[0].DragNodes.Single()).Frame);
			}
		}

		/// <summary>A click on the item's row in the Viewport Items list.</summary>
		static void Select(VisualizationControl visualizer, RenderItem item)
		{
			TreeList items = Field<TreeList>(visualizer, "viewportItemsTreeList");
			items.FocusedNode = items.Nodes.Cast<TreeListNode>().Single(n => n.Tag == item);
			Assert.Same(item, visualizer.SelectedItem);
		}

		[Fact]
		public void RegionsPaintedOnTheImageAreExportedAsMasksAndMeasured()
		{
			MetadataViewerControl metadata = new MetadataViewerControl();
			VisualizationControl visualizer = Visualizer(metadata);
			visualizer.ROIStatPanel = new DockPanel();
			using (Host(visualizer, 1000, 700).FindForm())
			{
				visualizer.AddImage(Image(8, 8, 4, 1, (x, y, z, t) => x >= 2 && x <= 5 && y >= 2 && y <= 5 && z >= 1 && z <= 2 ? 100 : 0, "Block"), 1, 1);
				VisualizationWindow window = Field<List<VisualizationWindow>>(visualizer, "Windows")[0];
				RenderItem image = visualizer.SelectedItem;
				List<NodeMaskROIDefinition> exported = new List<NodeMaskROIDefinition>();
				visualizer.ExportRoiEvt += n => exported.Add(n);
				Func<Image4DBool> export = () =>
				{
					Call(visualizer, "exportRoiButton_ItemClick", null, null);
					NodeMaskROIDefinition node = exported.Last();
					node.BuildROI();
					node.Evaluate();
					return node.Outputs.Values.Single().GetValue<Image4DBool>();
				};
				Func<Image4DBool, int> count = m => Enumerable.Range(0, m.Count).Count(i => m[i]);

				// The region-grow fill at the voxel under the viewport's centre takes the connected voxels of the brush's range.
				RenderWindowControl view = Field<RenderWindowControl>(window, "WindowControl");
				Assert.True(image.PickCords(new[] { view.Width / 2, view.Height / 2 }, Field<vtkRenderer>(window, "Renderer")));
				Assert.Equal(100, image.PickValue().Single());
				window.SetCircularBrush(image, 1.0);
				Call(window, "RegionGrow", image.PickedCords);
				Assert.True(visualizer.SelectedItem.IsRoi);
				Image4DBool grown = export();
				Assert.Equal("ROI 1", grown.Name);
				Assert.Equal(32, count(grown));
				Assert.True(grown[2, 5, 1] && !grown[1, 5, 1] && !grown[2, 5, 3]);

				// The ROI statistics table measures every image under the mask.
				Call(visualizer, "roiStatisticsButton_ItemClick", null, null);
				GridEditControl table = (GridEditControl)Field<XtraTabControl>(metadata, "xtraTabControl").TabPages.Cast<TabPage>().Last().Controls[0];
				DataRow stats = ((DataTable)Field<DevExpress.XtraGrid.GridControl>(table, "dataGridControl").DataSource).Rows[0];
				Assert.Equal("100", stats["Mean"]);
				Assert.Equal("0.032", stats["Volume cc"]);

				// The brush paints a round footprint into a new blank ROI ("edit" on the image).
				Select(visualizer, image);
				Call(visualizer, "Edit_ButtonClick", null, new ButtonPressedEventArgs(new EditorButton { Tag = "edit" }));
				window.SetCircularBrush(visualizer.SelectedItem, 1.0);
				Call(window, "DrawBrush", new[] { 6, 6, 2 }, (byte)1);
				Image4DBool brushed = export();
				Assert.Equal(5, count(brushed));
				Assert.True(brushed[6, 6, 2] && brushed[7, 6, 2] && brushed[6, 5, 2] && !brushed[7, 7, 2]);

				// Convert to ROI takes the voxels inside the window range (lower bound exclusive).
				Select(visualizer, image);
				Call(visualizer, "convertToRoiButton_ItemClick", null, null);
				Assert.Equal(32, count(export()));

				// ... and up to the window's top: on levels 100, 200 and 300 (x of 0-2, 3-5, 6-7), the top handle dragged
				// a quarter of the way down takes only the 200s.
				visualizer.AddImage(Image(8, 8, 4, 1, (x, y, z, t) => 100 * (1 + x / 3), "Levels"), 1, 1);
				Mice.Visualization.WindowEdit windowEdit = Field<Mice.Visualization.WindowEdit>(visualizer, "windowEdit");
				Mice.Visualization.PlotEditPoint top = Field<Mice.Visualization.PlotEditPoint>(windowEdit, "maxHandle");
				System.Drawing.Point at = top.RealPosition;
				MouseAt(windowEdit, at.X, at.Y);
				Call(windowEdit, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
				Call(windowEdit, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, at.X - (int)(0.25f / top.ScaleX), at.Y, 0));
				Call(windowEdit, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
				Assert.InRange(visualizer.SelectedItem.WindowHigh, 240, 260);
				RenderItem levels = visualizer.SelectedItem;
				Call(visualizer, "convertToRoiButton_ItemClick", null, null);
				Assert.Equal(96, count(export()));

				// Locked, the window typed in the boxes is the one taken: 250 to 350 takes only the 300s.
				Select(visualizer, levels);
				Field<CheckButton>(visualizer, "lockButton").Checked = true;
				Field<TextEdit>(visualizer, "maxWindowEdit").EditValue = "350";
				Field<TextEdit>(visualizer, "minWindowEdit").EditValue = "250";
				Call(visualizer, "convertToRoiButton_ItemClick", null, null);
				Assert.Equal(64, count(export()));
			}
		}

		/// <summary>Shows the image, tagged as a patient's series, in viewport 1 and paints a new ROI with a brush of radius 2 at the two voxels.</summary>
		static RenderItem PaintRoi(VisualizationControl visualizer, Image4DFloat image, int[] first, int[] second)
		{
			image.Metadata.AddOrUpdateValue("PatientID", "P1");
			image.Metadata.AddOrUpdateValue("StudyDate", "20240102");
			image.Metadata.AddOrUpdateValue("SeriesInstanceUID", "1.2.3.1");
			image.Metadata.AddOrUpdateValue("FrameOfReferenceUID", "1.2.3.2");
			visualizer.AddImage(image, 1, 1);
			VisualizationWindow window = Field<List<VisualizationWindow>>(visualizer, "Windows")[0];
			RenderItem roi = visualizer.AddRoi();
			window.SetCircularBrush(roi, 2.0);
			Call(window, "DrawBrush", first, (byte)1);
			Call(window, "DrawBrush", second, (byte)1);
			return roi;
		}

		/// <summary>Quick Export › To Database as › … into a new database, selected as the database panel selects it; returns the one series stored.</summary>
		DataRow ExportToDatabase(VisualizationControl visualizer, string button, out DataManager manager)
		{
			DataConnection connection = new DataConnection("roi", "", TempFile(".sqlite"));
			Assert.True(new DataManagerMice(connection).CreateDB());
			Field<DataConnectionManager>(visualizer, "dataConnectionManager").SelectedConnection = connection;
			databases.Last().Manager = connection.GetManager();
			Call(visualizer, button, null, null);
			manager = connection.GetManager();
			manager.OpenConnection();
			DataRow series = manager.GetSeries().Rows.Cast<DataRow>().Single();
			manager.CloseConnection();
			return series;
		}

		[Fact]
		public void InterpolateFillsTheSlicesBetweenPaintedOnesAndTheRoiGoesToTheDatabase()
		{
			VisualizationControl visualizer = Visualizer(new MetadataViewerControl());
			using (Host(visualizer, 1000, 700).FindForm())
			using (Host(databases.Last()).FindForm())
			{
				RenderItem roi = PaintRoi(visualizer, Image(8, 8, 5, 1, (x, y, z, t) => x, "Patient"), new[] { 4, 4, 1 }, new[] { 4, 4, 3 });

				// Interpolate adds a new ROI whose slice between the painted ones is filled too.
				Call(visualizer, "interpolateButton_Click", null, EventArgs.Empty);
				RenderItem filled = visualizer.SelectedItem;
				Assert.NotSame(roi, filled);
				Func<int, int> painted = z => Enumerable.Range(0, 64).Count(i => filled.GetVoxelBool(i % 8, i / 8, z));
				Assert.Equal(new[] { 0, 13, 13, 13, 0 }, Enumerable.Range(0, 5).Select(painted));

				// Quick Export › To Database as › Mask stores it as a mask series.
				DataRow series = ExportToDatabase(visualizer, "qExportDBCTButton_ItemClick", out _);
				Assert.Equal(filled.Item.Image4DName, series["SeriesName"]);
				Assert.Equal("Image4DBool", series["MiceType"]);

				// A ROI the database refuses (its image names no patient) is told and the progress window closed.
				visualizer.AddImage(Image(8, 8, 5, 1, (x, y, z, t) => x, "Anonymous"), 1, 1);
				visualizer.AddRoi();
				Assert.Contains("Export Error", Modals.While(() => Call(visualizer, "qExportDBCTButton_ItemClick", null, null), "OK").Single());
				Assert.Empty(Application.OpenForms.OfType<Mice.Forms.ProgressForm>());
			}
		}

		[Fact]
		public void QuickExportWritesTheRoiAsAStructureSetToAFolderOrTheDatabaseThatReadsBackAsDrawn()
		{
			string folder = TempFolder();
			VisualizationControl visualizer = Visualizer(new MetadataViewerControl());
			using (Host(visualizer, 1000, 700).FindForm())
			using (Host(databases.Last()).FindForm())
			{
				Image4DFloat image = Image(12, 12, 4, 1, (x, y, z, t) => x, "Patient");
				RenderItem roi = PaintRoi(visualizer, image, new[] { 4, 4, 1 }, new[] { 6, 7, 2 });
				Func<int, bool> drawn = i => roi.GetVoxelBool(i % 12, i / 12 % 12, i / 144);
				Assert.Equal(26, Enumerable.Range(0, image.Count).Count(drawn));

				// Read DICOM File reads the structure set, which rendered on the image gives the voxels drawn.
				Action<string> readsBackAsDrawn = rs =>
				{
					NodeReadDicomFile reader = new NodeReadDicomFile { File = rs, FileType = typeof(RTStructCollection) };
					reader.Evaluate();
					Assert.Equal(roi.Item.Image4DName, Out<RTStructCollection>(reader, "File").RTStructs.Single().ROIName);
					NodeStructProcessor render = new NodeStructProcessor { StructName = roi.Item.Image4DName };
					Connect(reader.Outputs["File"], render.Inputs["Structures"]);
					Connect(Source(image).Outputs["Out"], render.Inputs["Image"]);
					render.Evaluate();
					Image4DBool mask = Out<Image4DBool>(render, "Mask");
					Assert.All(Enumerable.Range(0, image.Count), i => Assert.Equal(drawn(i), mask[i]));
				};

				// Quick Export › To File as › RT-STRUCT writes one file into the folder chosen.
				Modals.While(() => Call(visualizer, "qExportFileRTSButton_ItemClick", null, null), folder);
				readsBackAsDrawn(Directory.GetFiles(folder).Single());

				// Quick Export › To Database as › RT-STRUCT stores it as an RTSTRUCT series.
				DataRow series = ExportToDatabase(visualizer, "qExportDBRTSButton_ItemClick", out DataManager manager);
				Assert.Equal(roi.Item.Image4DName, series["SeriesName"]);
				Assert.Equal("RTSTRUCT", series["Modality"]);
				string stored = Path.Combine(folder, "stored.dcm");
				File.WriteAllBytes(stored, manager.GetSeriesFiles(series["SeriesID"].ToString()).Single().Data);
				readsBackAsDrawn(stored);

				// With nothing painted, both tell so and close their progress window.
				visualizer.AddRoi();
				string error = "Export Error: Could not extract any polygons.";
				Assert.Contains(error, Modals.While(() => Call(visualizer, "qExportFileRTSButton_ItemClick", null, null), folder, "OK"));
				Assert.Contains(error, Modals.While(() => Call(visualizer, "qExportDBRTSButton_ItemClick", null, null), "OK"));
				Assert.Empty(Application.OpenForms.OfType<Mice.Forms.ProgressForm>());
			}
			Directory.Delete(folder, true);
		}

		[Fact]
		public void DicomTagsOfAFileAreListedWithTheirSequences()
		{
			DicomDataset data = new DicomDataset();
			data.Add(DicomTag.SOPClassUID, DicomUID.CTImageStorage);
			data.Add(DicomTag.SOPInstanceUID, "1.2.3.4.5");
			data.Add(DicomTag.PatientName, "Doe^Jane");
			DicomDataset item = new DicomDataset();
			item.Add(DicomTag.CodeValue, "C1");
			data.Add(new DicomSequence(DicomTag.ConceptNameCodeSequence, item));
			DicomFile file = new DicomFile(data);
			file.FileMetaInfo.MediaStorageSOPClassUID = DicomUID.CTImageStorage;
			file.FileMetaInfo.MediaStorageSOPInstanceUID = DicomUID.Parse("1.2.3.4.5");
			file.FileMetaInfo.TransferSyntax = DicomTransferSyntax.ExplicitVRLittleEndian;
			string path = TempFile(".dcm"), text = TempFile(".txt");
			file.Save(path);
			File.WriteAllText(text, "not DICOM");
			MetadataViewerControl viewer = new MetadataViewerControl();
			using (Host(viewer).FindForm())
			{
				// TOOLS › View Dicom Tags of File…: one page per file, file meta information first.
				viewer.AddPage(path);
				using (Quiet()) viewer.AddPage(text);
				XtraTabControl tabs = Field<XtraTabControl>(viewer, "xtraTabControl");
				TabPage page = tabs.TabPages.Cast<TabPage>().Single();
				Assert.Equal(Path.GetFileName(path), page.Text);
				TreeList tree = (TreeList)page.Controls[0];
				List<TreeListNode> rows = tree.Nodes.Cast<TreeListNode>().ToList();
				Assert.StartsWith("(0002,", (string)rows[0].GetValue("Tag"));
				TreeListNode name = rows.Single(r => ((string)r.GetValue("Tag")).EndsWith("Patient Name"));
				Assert.Equal("Doe^Jane", name.GetValue("Value"));
				Assert.Equal("PN", name.GetValue("Code"));
				Assert.Equal("1.2.840.10008.5.1.4.1.1.2 (CT Image Storage)", rows.Single(r => ((string)r.GetValue("Tag")).EndsWith(" SOP Class UID") && ((string)r.GetValue("Tag")).StartsWith("(0008")).GetValue("Value"));
				TreeListNode sequence = rows.Last();
				Assert.Equal("Item 1", sequence.Nodes[0].GetValue("Tag"));
				Assert.Equal("C1", sequence.Nodes[0].Nodes[0].GetValue("Value"));
			}
			File.Delete(path);
			File.Delete(text);
		}
	}
}
