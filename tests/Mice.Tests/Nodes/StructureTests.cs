using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.StringUtils;
using Mice.Utility.VTK;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// Structures made from masks and images, rendered back, written as RTSTRUCT and STL, and re-sliced.
	public class StructureTests
	{
		// A CT as the program holds it after reading DICOM: exported by the DICOM node and read back from its folder.
		static Image4DFloat ReadBackCT(string dir)
		{
			Image4DFloat image = Image4DFloat.CreateEmpty("CT", 16, 16, 6, 1, 1, 1, 2, new Vector3(-8, -8, 10), Matrix3.Identity);
			for (int i = 0; i < image.Count; i++)
				image[i] = Math.Abs(image.GetVoxelIndex(i)[0] - 7.5) < 4 && Math.Abs(image.GetVoxelIndex(i)[1] - 7.5) < 5 ? 100 : 0;
			NodeExportDICOM export = new NodeExportDICOM() { OutPath = dir, OR = true, ORPatientID = "P1", ORPatientName = "Phantom" };
			Feed(export, "In", image);
			export.Evaluate();
			NodeReadDicomFolder read = new NodeReadDicomFolder() { Folder = Path.Combine(dir, "CT") };
			read.Evaluate();
			return Out<Image4DFloat>(read, "File");
		}

		static RTStructCollection BoxStructure(Image4DFloat ct, out Image4DBool box, out NodeMaskToStruct node)
		{
			box = Mask(ct, (x, y, z) => x >= 4 && x < 12 && y >= 5 && y < 11 && z >= 1 && z < 5);
			node = new NodeMaskToStruct() { SName = "Box" };
			Feed(node, "Mask", box);
			node.Evaluate();
			return Out<RTStructCollection>(node, "Out");
		}

		// The z of every vertex of the STL the node writes for one structure, in a folder of its own.
		static double[] StlZ(RTStruct structure, string dir)
		{
			RTStructCollection set = new RTStructCollection();
			set.RTStructs.Add(structure);
			NodeExportStructSTL stl = new NodeExportStructSTL() { OutPath = Path.Combine(dir, structure.ROIName) };
			Feed(stl, "Structures", set);
			stl.Evaluate();
			return File.ReadAllLines(Directory.GetFiles(stl.OutPath).Single()).Where(l => l.Trim().StartsWith("vertex"))
				.Select(l => double.Parse(l.Trim().Split(' ').Last(), CultureInfo.InvariantCulture)).ToArray();
		}

		static double[] SliceZ(RTStruct s) => s.ContourSeqs.Values.SelectMany(c => c.Polygons).Select(p => Math.Round(p.Vertecies[0][2], 3)).OrderBy(z => z).ToArray();

		[Fact]
		public void MaskBecomesAStructureThatRendersBackAndTravelsThroughRtstructAndStl()
		{
			string dir = Kit.TempFolder();
			try
			{
				Image4DFloat ct = ReadBackCT(dir);
				Assert.Equal(new Vector3(-8, -8, 10), ct.Position);
				Assert.NotEqual("", ct.Metadata.FrameOfReferenceUID);

				RTStructCollection structs = BoxStructure(ct, out Image4DBool box, out NodeMaskToStruct toStruct);
				RTStruct made = structs.RTStructs.Single();
				Assert.Equal(new double[] { 12, 14, 16, 18 }, SliceZ(made));

				// Rendered on the CT, the structure gives the mask it came from.
				NodeStructProcessor render = new NodeStructProcessor() { StructName = "box" };
				Link(toStruct, "Out", render, "Structures");
				Feed(render, "Image", ct);
				render.Evaluate();
				Image4DBool back = Out<Image4DBool>(render, "Mask");
				Assert.True(Enumerable.Range(0, box.Count).All(i => back[i] == box[i]));
				Assert.Equal("0.384", Out<DataCollection>(render, "Statistics").Data.Rows[0]["Mask Volume cm³"].ToString());

				// RTSTRUCT written against the CT and read back.
				NodeExportRTSTRUCT rtstruct = new NodeExportRTSTRUCT() { OutPath = Path.Combine(dir, "RS") };
				Feed(rtstruct, "Reference Image", ct);
				Link(toStruct, "Out", rtstruct, "Structures");
				rtstruct.Evaluate();
				NodeReadDicomFile reader = new NodeReadDicomFile() { File = Directory.GetFiles(Path.Combine(dir, "RS")).Single(), FileType = typeof(RTStructCollection) };
				reader.Evaluate();
				RTStruct read = Out<RTStructCollection>(reader, "File").RTStructs.Single();
				Assert.Equal("Box", read.ROIName);
				Assert.Equal(ROIInterpretedType.AVOIDANCE, read.InterpretedType);
				Assert.Equal(made.Volume, read.Volume, 6);
				Assert.Equal(made.GetAllPoints().Count, read.GetAllPoints().Count);

				// Re-sliced on the CT grid (through its surface mesh) the read structure keeps every slice and area.
				NodeStructReslice reslice = new NodeStructReslice();
				Link(reader, "File", reslice, "Structure");
				Feed(reslice, "Reference", ct);
				reslice.Evaluate();
				RTStruct resliced = Out<RTStructCollection>(reslice, "Out").RTStructs.Single();
				Assert.Equal(new double[] { 12, 14, 16, 18 }, SliceZ(resliced));
				Assert.InRange(resliced.Volume / read.Volume, 0.98, 1.02);

				// STL of the structure, written into a folder it makes, spans its slices.
				NodeExportStructSTL stl = new NodeExportStructSTL() { OutPath = Path.Combine(dir, "STL") };
				Link(reader, "File", stl, "Structures");
				stl.Evaluate();
				double[] z = File.ReadAllLines(Path.Combine(dir, "STL", "Struct Box.stl")).Where(l => l.Trim().StartsWith("vertex"))
					.Select(l => double.Parse(l.Trim().Split(' ').Last(), CultureInfo.InvariantCulture)).ToArray();
				Assert.InRange(z.Min(), 11, 12);
				Assert.InRange(z.Max(), 18, 19);
				// So does one held as a contour sequence per slice, as point data gives.
				RTStruct layers = new RTStruct("Layers", 3, ROIInterpretedType.ORGAN);
				for (int s = 0; s < 3; s++)
					layers.AddContour(new RTStructPolygon(new double[] { 0, 0, 12 + 2 * s, 4, 0, 12 + 2 * s, 4, 4, 12 + 2 * s, 0, 4, 12 + 2 * s }), s + 1);
				z = StlZ(layers, dir);
				Assert.InRange(z.Min(), 11, 12);
				Assert.InRange(z.Max(), 16, 17);
				// Two outlines on the last slice share its layer and leave the spacing as it is; a lone outline stays at its own z.
				RTStruct pair = new RTStruct("Pair", 4, ROIInterpretedType.ORGAN);
				foreach (double[] xz in new[] { new double[] { 0, 4, 12 }, new double[] { 0, 4, 14 }, new double[] { 0, 1, 16 }, new double[] { 3, 4, 16 } })
					pair.AddContour(new RTStructPolygon(new double[] { xz[0], 0, xz[2], xz[1], 0, xz[2], xz[1], 4, xz[2], xz[0], 4, xz[2] }), 1);
				z = StlZ(pair, dir);
				Assert.InRange(z.Min(), 11, 12);
				Assert.InRange(z.Max(), 16, 17);
				RTStruct lone = new RTStruct("Lone", 5, ROIInterpretedType.ORGAN);
				lone.AddContour(new RTStructPolygon(new double[] { 0, 0, 30, 4, 0, 30, 4, 4, 30, 0, 4, 30 }), 1);
				Assert.All(StlZ(lone, dir), v => Assert.Equal(30, v, 3));

				// An iso surface of the CT (100 inside 8 x 10 voxels on every slice) becomes a structure on all six slices (corners cut by half a voxel).
				NodeImageIsoToStruct iso = new NodeImageIsoToStruct() { ISO = 50, SName = "Iso" };
				Feed(iso, "Image", ct);
				iso.Evaluate();
				RTStruct isoStruct = Out<RTStructCollection>(iso, "Structure").RTStructs.Single();
				Assert.Subset(new HashSet<double>(SliceZ(isoStruct)), new HashSet<double> { 10, 12, 14, 16, 18, 20 });
				Assert.All(isoStruct.ContourSeqs.Values.SelectMany(c => c.Polygons), p => Assert.Equal(79.5, p.Area, 1));
				// Outlines asked for on several threads at the same moment (as nodes run side by side) are all made, in turn.
				using (Barrier together = new Barrier(8))
					Assert.True(Task.WaitAll(Enumerable.Range(0, 8).Select(_ => Task.Factory.StartNew(() =>
					{
						for (int k = 0; k < 50; k++)
						{
							together.SignalAndWait();
							Assert.NotNull(VTKProcessor.StructToContours(read));
						}
					}, TaskCreationOptions.LongRunning)).ToArray(), TimeSpan.FromMinutes(1)));

				// Both structures rendered at once: one frame each.
				NodeStructMerge merge = new NodeStructMerge();
				Link(reader, "File", merge, "In");
				Link(iso, "Structure", merge, "In");
				merge.Evaluate();
				NodeStructToMask all = new NodeStructToMask() { SType = NodeStructToMask.SelectionType.Any, MIter = 1 };
				Link(merge, "Out", all, "Structures");
				Feed(all, "Image", ct);
				all.Evaluate();
				Image4DBool masks = Out<Image4DBool>(all, "Mask");
				Assert.Equal(2, masks.SizeT);
				Assert.True(masks[5, 7, 2, 0] && !masks[5, 3, 2, 0] && masks[5, 3, 2, 1] && !masks[5, 2, 2, 1]);
				Assert.Equal(2, Out<DataCollection>(all, "Statistics").Data.Rows.Count);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void StructureToolsSelectRenameCleanAndRefuseWhatTheyCannotPlace()
		{
			Image4DFloat grid = Image4DFloat.CreateEmpty("CT", 16, 16, 6, 1, 1, 1, 2, new Vector3(-8, -8, 10), Matrix3.Identity);
			RTStructCollection box = BoxStructure(grid, out _, out NodeMaskToStruct toStruct);
			NodeMaskToStruct small = new NodeMaskToStruct() { SName = "Seed" };
			Feed(small, "Mask", Mask(grid, (x, y, z) => x >= 1 && x < 3 && y >= 1 && y < 3 && z == 2));
			NodeStructMerge merge = new NodeStructMerge();
			Link(toStruct, "Out", merge, "In");
			Link(small, "Out", merge, "In");
			small.Evaluate();
			merge.Evaluate();
			Assert.Equal(new[] { 1, 2 }, Out<RTStructCollection>(merge, "Out").RTStructs.Select(s => s.ROINumber));

			// Filter keeps or discards by name.
			NodeStructFilter filter = new NodeStructFilter() { StructName = "bo", Cond = ComparatorCondition.Contains, Action = NodeStructFilter.StructFilterAction.Keep };
			Link(merge, "Out", filter, "In");
			filter.Evaluate();
			Assert.Equal("Box", Out<RTStructCollection>(filter, "Out").RTStructs.Single().ROIName);
			filter.Action = NodeStructFilter.StructFilterAction.Discard;
			filter.Evaluate();
			Assert.Equal("Seed", Out<RTStructCollection>(filter, "Out").RTStructs.Single().ROIName);

			// Renaming rules from the editor's table; unmatched names take the default, or stop the run.
			DataTable rules = new DataTable();
			foreach (string column in new[] { "condition", "pattern", "newname", "casesensitive" })
				rules.Columns.Add(column);
			rules.Rows.Add("Equals", "box", "PTV_$c", "False");
			NodeStructRenamer renamer = new NodeStructRenamer() { Rules = new StringMappingTable(rules), DA = NodeStructRenamer.NameMapperAction.Rename, DName = "X_$n" };
			Link(merge, "Out", renamer, "In");
			renamer.Evaluate();
			Assert.Equal(new[] { "PTV_1", "X_Seed" }, Out<RTStructCollection>(renamer, "Out").RTStructs.Select(s => s.ROIName));
			renamer.DA = NodeStructRenamer.NameMapperAction.Stop;
			Assert.Contains("'Seed' did not match", Assert.Throws<Exception>(() => renamer.Evaluate()).Message);

			// The rules editor without naming conventions offers the free-text name; a convention line with more fields keeps them in its description.
			using (Kit.Quiet())
			using (var rulesEditor = new Forms.StructNameMapperEditorForm(null, renamer))
			{
				rulesEditor.Show();
				Assert.True(Kit.Field<DevExpress.XtraEditors.TextEdit>(rulesEditor, "freeTextDialog").Visible);
				Kit.Call(rulesEditor, "SaveAndExitButton_Click", null, EventArgs.Empty);
			}
			string conventions = Path.Combine(Path.GetDirectoryName(typeof(NodeStructRenamer).Assembly.Location), "External", "Structure Naming Conventions");
			Directory.CreateDirectory(conventions);
			File.WriteAllText(Path.Combine(conventions, "Organs.txt"), "Heart;Cardiac;muscle\n");
			try
			{
				using (Kit.Quiet())
				using (var rulesEditor = new Forms.StructNameMapperEditorForm(null, renamer))
				{
					Assert.Equal("Organs", Kit.Field<DevExpress.XtraEditors.ComboBoxEdit>(rulesEditor, "dictComboBox").SelectedItem);
					Assert.Equal("Cardiac;muscle", Kit.Field<Dictionary<string, DataTable>>(rulesEditor, "Dictionaries")["Organs"].Rows[0]["Description"]);
					Kit.Call(rulesEditor, "SaveAndExitButton_Click", null, EventArgs.Empty);
				}
			}
			finally
			{
				Directory.Delete(conventions, true);
			}

			// Point data and back keep every vertex.
			NodeStructToData toData = new NodeStructToData();
			Link(merge, "Out", toData, "Structure");
			toData.Evaluate();
			NodeDataToStruct fromData = new NodeDataToStruct();
			Link(toData, "Points", fromData, "Points");
			fromData.Evaluate();
			RTStructCollection again = Out<RTStructCollection>(fromData, "Structure");
			Assert.Equal(new[] { "Box", "Seed" }, again.RTStructs.Select(s => s.ROIName));
			Assert.Equal(box.RTStructs[0].Volume, again.RTStructs[0].Volume, 6);

			// The cleaner drops contours below the area; reduce thins the points of a polygon with collinear ones.
			NodeStructCleaner cleaner = new NodeStructCleaner() { PArea = 5 };
			Link(merge, "Out", cleaner, "In");
			cleaner.Evaluate();
			Assert.Empty(Out<RTStructCollection>(cleaner, "Out").RTStructs[1].GetAllPoints());
			Assert.Equal(20, Out<RTStructCollection>(cleaner, "Out").RTStructs[0].GetAllPoints().Count);
			RTStruct square = new RTStruct("Square", 1, ROIInterpretedType.ORGAN);
			square.AddContour(new RTStructPolygon(new double[] { 0, 0, 12, 1, 0, 12, 2, 0, 12, 2, 1, 12, 2, 2, 12, 0, 2, 12 }), 1);
			square.Initialize();
			RTStructCollection squares = new RTStructCollection();
			squares.RTStructs.Add(square);
			NodeStructReduce reduce = new NodeStructReduce();
			Feed(reduce, "Structure", squares);
			reduce.Evaluate();
			Assert.Equal(new[] { new Vector3(0, 0, 12), new Vector3(2, 0, 12), new Vector3(2, 2, 12), new Vector3(0, 2, 12) }, Out<RTStructCollection>(reduce, "Out").RTStructs[0].GetAllPoints());
			Assert.Equal(6, square.GetAllPoints().Count);

			// The processor names what it could not find; the RTSTRUCT writer refuses contours that cross the image slices.
			NodeStructProcessor processor = new NodeStructProcessor() { StructName = "Lung, Heart" };
			Feed(processor, "Image", grid);
			Link(merge, "Out", processor, "Structures");
			Assert.Contains("available structs are : [ Box ][ Seed ]", Assert.Throws<Exception>(() => processor.Evaluate()).Message);
			RTStruct tilted = new RTStruct("Tilted", 1, ROIInterpretedType.ORGAN);
			tilted.AddContour(new RTStructPolygon(new double[] { 0, 0, 12, 2, 0, 12, 2, 2, 15, 0, 2, 15 }), 1);
			RTStructCollection tiltedSet = new RTStructCollection();
			tiltedSet.RTStructs.Add(tilted);
			NodeExportRTSTRUCT rtstruct = new NodeExportRTSTRUCT() { OutPath = Path.GetTempPath() };
			Feed(rtstruct, "Reference Image", grid);
			Feed(rtstruct, "Structures", tiltedSet);
			Assert.Contains("Mismatch between structure polygons", Assert.Throws<Exception>(() => rtstruct.Evaluate()).Message);

			// One drawing per contour.
			string drawings = Kit.TempFolder();
			NodeExportStructImages images = new NodeExportStructImages() { OutPath = drawings };
			Link(merge, "Out", images, "Structures");
			images.Evaluate();
			Assert.Equal(new[] { "Box1Ap1.png", "Box1Ap2.png", "Box1Ap3.png", "Box1Ap4.png", "Seed2Ap1.png" }, Directory.GetFiles(drawings).Select(Path.GetFileName).OrderBy(f => f));
			Directory.Delete(drawings, true);
			// A structure held as several contour sequences (as point data gives, one per slice) still gets a drawing per polygon.
			RTStruct layers = new RTStruct("Layers", 3, ROIInterpretedType.ORGAN);
			layers.AddContour(new RTStructPolygon(new double[] { 0, 0, 12, 2, 0, 12, 2, 2, 12, 0, 2, 12 }), 1);
			layers.AddContour(new RTStructPolygon(new double[] { 0, 0, 14, 2, 0, 14, 2, 2, 14, 0, 2, 14 }), 2);
			RTStructCollection layerSet = new RTStructCollection();
			layerSet.RTStructs.Add(layers);
			string layerDrawings = Kit.TempFolder();
			NodeExportStructImages perPolygon = new NodeExportStructImages() { OutPath = layerDrawings };
			Feed(perPolygon, "Structures", layerSet);
			perPolygon.Evaluate();
			Assert.Equal(new[] { "Layers3Ap1.png", "Layers3Ap2.png" }, Directory.GetFiles(layerDrawings).Select(Path.GetFileName).OrderBy(f => f));
			Directory.Delete(layerDrawings, true);

			// A DVH can render the structures itself (volume error column added).
			Image4DFloat dose = grid.Clone();
			for (int i = 0; i < dose.Count; i++)
				dose[i] = 20;
			NodeDoseVolumeHistogram dvh = new NodeDoseVolumeHistogram() { RStructs = true, MIter = 1 };
			Feed(dvh, "Dose", dose);
			Link(toStruct, "Out", dvh, "Structures");
			dvh.Evaluate();
			DataTable table = Out<DataCollection>(dvh, "DVH Data").Data;
			Assert.Equal("Box", table.Rows[0]["Volume Image"]);
			Assert.Equal("20", table.Rows[0]["DMean"]);
			Assert.True(table.Columns.Contains("Volume Error(%)"));
		}
	}
}
