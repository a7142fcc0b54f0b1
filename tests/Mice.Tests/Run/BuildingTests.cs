using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Rows;
using Mice.Controls;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.Settings;
using Xunit;
using static Mice.Tests.Kit;
using static Mice.Tests.Rig;
using static Mice.Tests.Run.RunKit;

namespace Mice.Tests.Run
{
	/// <summary>Value displays and tag exports, node and process settings, groups and the group library.</summary>
	public class BuildingTests
	{
		[Fact]
		public void ValueDisplaysAreSplicedIntoConnectedOutputsAndPassTheValueOn()
		{
			NodeGenerateDouble a = new NodeGenerateDouble { V = 9 };
			NodeDoubleSqrt root = new NodeDoubleSqrt();
			NodeDoubleAdd add = new NodeDoubleAdd();
			NodeGenerateString text = new NodeGenerateString();
			NodeImageCreate image = new NodeImageCreate();
			MiceProcessControl panel = Panel(a, root, add, text, image);
			Connect(a.Outputs["Value"], root.Inputs["In"]);
			Connect(root.Outputs["Value"], add.Inputs["In"]);

			// Values › Add Value Display For Connected Values: unconnected, image and text outputs get none.
			panel.AddValueDisplaysFor(new List<Node> { a, root, text, image }, true);
			NodeDoubleDisplay[] displays = panel.CurrentProcess.Nodes.OfType<NodeDoubleDisplay>().ToArray();
			Assert.Equal(7, panel.CurrentProcess.Nodes.Count);
			NodeDoubleDisplay first = displays.Single(d => d.Inputs["In"].ConnectedNodes.Single() == a.Outputs["Value"]);
			NodeDoubleDisplay second = displays.Single(d => d.Inputs["In"].ConnectedNodes.Single() == root.Outputs["Value"]);
			Assert.Same(first.Outputs["Value"], root.Inputs["In"].ConnectedNodes.Single());
			Assert.Same(second.Outputs["Value"], add.Inputs["In"].ConnectedNodes.Single());

			Eval(a, first, root, second, add);
			Assert.Equal(3.0, second.Outputs["Value"].GetValue<double>());
			Assert.Equal(3.0, add.Outputs["Value"].GetValue<double>());

			// For All Values the unconnected text output gets its own display; nothing is added during a run.
			panel.AddValueDisplaysFor(text, false);
			Assert.Same(text.Outputs["Value"], panel.CurrentProcess.Nodes.OfType<NodeStringDisplay>().Single().Inputs["In"].ConnectedNodes.Single());
			panel.CurrentProcess.Evaluating = true;
			using (Quiet()) panel.AddValueDisplaysFor(add, false);
			Assert.Equal(8, panel.CurrentProcess.Nodes.Count);
		}

		[Fact]
		public void TagExportWritesTheValueToTheDatabaseSeriesOfTheReferenceImage()
		{
			string file = TempFile(".sqlite");
			DataConnection connection = new DataConnection("tags " + Guid.NewGuid().ToString("N"), "", file);
			// As DATABASE › Create Local Database makes one.
			Assert.True(new DataManagerMice(connection).CreateDB());
			DataManager manager = connection.GetManager();
			Image4DFloat image = Image(8, 8, 2, 1, (x, y, z, t) => x, "CT");
			image.Metadata.AddOrUpdateValue("PatientID", "P1");
			image.Metadata.AddOrUpdateValue("SeriesInstanceUID", "1.2.826.0.1.3680043.2.1");
			image.Metadata.AddOrUpdateValue("StudyDate", "20240102");
			manager.OpenConnection();
			Assert.Equal(DataManager.ProcessResult.OK, manager.ImportImage4D(image, out int series));
			manager.CloseConnection();
			// The database reader marks its images with where they came from.
			MetaNode info = new MetaNode("MICEDatabaseInfo");
			info.Add("DatabaseName", connection.Name);
			info.Add("SeriesID", (double)series);
			image.Metadata.AddAll(info);
			ConnectionSettings.ConnectionManager.AddConnection(connection);
			try
			{
				NodeImageToDouble numbers = new NodeImageToDouble { MVV = true };
				MiceProcessControl panel = Panel(numbers);
				NodeImageCreate reader = Source(image, panel);
				Connect(reader.Outputs["Out"], numbers.Inputs["Image"]);
				Eval(numbers);

				// Values › Add Tag Export For All Values + Reference.
				panel.AddTagExportFor(new List<Node> { numbers }, true);
				NodeExportTagDB export = panel.CurrentProcess.Nodes.OfType<NodeExportTagDB>().Single();
				Assert.Equal("Mean", export.TagName);
				Assert.Equal(NodeExportTagDB.MiceValueType.Number, export.TagType);
				Assert.Same(reader.Outputs["Out"], export.Inputs["Reference"].ConnectedNodes.Single());
				Assert.Same(numbers.Outputs["Mean"], export.Inputs["Value"].ConnectedNodes.Single());

				export.Parent = panel.CurrentProcess;
				export.Evaluate();
				manager.OpenConnection();
				DataRow tag = manager.GetSeriesTags(series).Rows.Cast<DataRow>().Single();
				manager.CloseConnection();
				Assert.Equal("Mean", tag["TagName"]);
				Assert.Equal(3.5, Convert.ToDouble(tag["NumericValue"]));

				// A second export of the same tag is refused unless Update is set.
				Assert.Throws<Exception>(() => export.Evaluate());
				export.TagName = " ";
				Assert.Equal("Tag Name can't be empty.", Assert.Throws<Exception>(() => export.Evaluate()).Message);
			}
			finally
			{
				ConnectionSettings.ConnectionManager.Connections.Remove(connection.Name);
				File.Delete(file);
			}
		}

		static BaseRow Focus(PropertyGridControl grid, string caption)
		{
			// A click on the row's caption focuses it, as in the Settings panel.
			for (int y = 1; y < grid.Height; y += 4)
				if (grid.CalcHitInfo(new System.Drawing.Point(5, y)).Row?.Properties.Caption == caption)
				{
					Call(grid, "OnMouseDown", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 5, y, 0));
					return grid.FocusedRow;
				}
			throw new Exception("No row " + caption);
		}

		[Fact]
		public void SettingsPanelEditsANodeAndTurnsASettingIntoAnInput()
		{
			NodeSettingsControl settings = new NodeSettingsControl();
			using (Host(settings, 400, 700).FindForm())
			{
				PropertyGridControl grid = Field<PropertyGridControl>(settings, "nodePropertyGrid");
				int changes = 0;
				settings.AfterValueChange += (s, e) => changes++;
				NodeImageCreate create = new NodeImageCreate();
				create.Evaluate();
				settings.SelectedObject = create;

				// The editor commits text; the grid converts it to the property's type and the node drops its result.
				grid.SetCellValue(grid.GetRowByCaption("Matrix Size X"), 0, "12");
				Assert.Equal(12, create.MatrixX);
				Assert.True(create.Outputs["Out"].IsNullValue());
				Assert.Equal(1, changes);

				// The set-as-input button makes the focused setting a port of the node, and a second press takes it back.
				BaseRow row = Focus(grid, "Matrix Size X");
				EditorButton setInput = Field<EditorButton>(settings, "setAsInputButton");
				Assert.True(setInput.Enabled);
				Call(settings, "ValueEditorButtonClick", null, new ButtonPressedEventArgs(setInput));
				Assert.Equal(typeof(double), create.Inputs["Matrix Size X"].ValueType);
				Assert.Equal(System.Drawing.Color.Crimson, grid.GetRowByCaption("Matrix Size X").Appearance.ForeColor);
				Focus(grid, "Matrix Size X");
				Call(settings, "ValueEditorButtonClick", null, new ButtonPressedEventArgs(setInput));
				Assert.False(create.Inputs.ContainsKey("Matrix Size X"));

				// A value node has no such inputs; a plugin node shows its own settings.
				settings.SelectedObject = new NodeGenerateDouble();
				Assert.False(setInput.Enabled);
				NodeMpPca plugin = new NodeMpPca();
				settings.SelectedObject = plugin;
				Assert.Equal(new[] { "Kernel Size" }, grid.Rows.Select(r => r.Properties.Caption));
				grid.SetCellValue(grid.GetRowByCaption("Kernel Size"), 0, "7");
				Assert.Equal("7", plugin.GetSetting<PythonDouble>("Kernel Size").ToString());

				// With nothing selected the panel edits the process.
				MiceProcess process = new MiceProcess();
				settings.SelectedObject = process;
				Assert.Equal("Process Settings", Field<DevExpress.XtraEditors.LabelControl>(settings, "settingsNodeTitleLabel").Text);
				grid.SetCellValue(grid.GetRowByCaption("Name"), 0, "Perfusion");
				grid.SetCellValue(grid.GetRowByCaption("Version"), 0, " 2.1 ");
				grid.SetCellValue(grid.GetRowByCaption("Description"), 0, "Maps");
				Assert.Equal("Perfusion", process.Name);
				Assert.Equal("2.1", process.Version);
				Assert.Equal("Maps", (string)process.Description);
			}
		}

		[Fact]
		public void SelectedNodesBecomeAGroupWhosePortsAreTheDescribedRepeatersAndItLoadsFromTheLibrary()
		{
			NodeGenerateDouble a = new NodeGenerateDouble { V = 16 };
			NodeIORepeater side = new NodeIORepeater(typeof(double)) { Desc = "Side" };
			NodeDoubleSqrt root = new NodeDoubleSqrt();
			NodeIORepeater result = new NodeIORepeater(typeof(double)) { Desc = "Root" };
			NodeDoubleDisplay shown = new NodeDoubleDisplay();
			MiceProcessControl panel = Panel(a, side, root, result, shown);
			Connect(a.Outputs["Value"], side.Inputs["In"]);
			Connect(side.Outputs["Out"], root.Inputs["In"]);
			Connect(root.Outputs["Value"], result.Inputs["In"]);
			Connect(result.Outputs["Out"], shown.Inputs["In"]);

			// GROUP › Create Group (Ctrl+G) on the repeaters and what lies between them.
			panel.SelectedNodes = new List<Node> { side, root, result };
			panel.GroupSelected();
			NodeGroup group = panel.CurrentProcess.Nodes.OfType<NodeGroup>().Single();
			Assert.Equal(3, panel.CurrentProcess.Nodes.Count);
			Assert.Equal(new[] { "Side" }, group.Inputs.Keys);
			Assert.Equal(new[] { "Root" }, group.Outputs.Keys);
			Assert.Equal(typeof(double), group.Outputs["Root"].ValueType);
			Assert.Equal(new[] { typeof(NodeIORepeater), typeof(NodeDoubleSqrt), typeof(NodeIORepeater) }, group.GroupProcess.Nodes.Select(n => n.GetType()));

			// Edit Group opens the inner process in a panel of its own, which refuses to run it.
			MiceProcessControl editor = new MiceProcessControl { AttachedToGroup = true, AttachedGroup = group, CurrentProcess = group.GroupProcess };
			using (Quiet()) editor.Evaluate();
			Assert.All(group.GroupProcess.Nodes, n => Assert.False(n.RunError));

			// Add To Library saves a process holding a copy of the group; a library menu item loads it back.
			string file = TempFile(".ice");
			MiceProcess library = new MiceProcess { Name = group.Name };
			library.Nodes.Add(group.Clone());
			library.Save(file);
			NodeGroup loaded = (NodeGroup)MiceProcess.Load(file).Nodes.OfType<NodeGroup>().Single().Clone();
			File.Delete(file);
			panel.Add(loaded);
			Assert.Equal(new[] { "Side" }, loaded.Inputs.Keys);
			Assert.Equal(new[] { "Root" }, loaded.Outputs.Keys);
			Assert.Equal(3, loaded.GroupProcess.Nodes.Count);

			// The group runs its inner process on its inputs: there the licence refuses the nodes, and their messages come out.
			Connect(a.Outputs["Value"], loaded.Inputs["Side"]);
			Eval(a);
			Exception error = Assert.Throws<Exception>(() => loaded.Evaluate());
			Assert.Equal("Error when executing group process.", error.Message);
			Assert.Contains(error.Data.Values.Cast<string>(), m => m.StartsWith("The current license is missing the following features"));
		}

		[Fact]
		public void GroupCreationNamesWhatIsMissing()
		{
			Assert.Equal(new[] { "There are no nodes to create a group from." }, MiceProcess.CheckGroupCreation(new List<Node>()));

			NodeImageCreate outside = new NodeImageCreate();
			NodeIORepeater unnamed = new NodeIORepeater(typeof(Image4DFloat));
			NodeIORepeater twin = new NodeIORepeater(typeof(Image4DFloat)) { Desc = "A" }, twin2 = new NodeIORepeater(typeof(Image4DFloat)) { Desc = "A" };
			NodeImageHistogram loose = new NodeImageHistogram(), inner = new NodeImageHistogram();
			NodeGenerateDataCurves after = new NodeGenerateDataCurves();
			MiceProcessControl panel = Panel(outside, unnamed, twin, twin2, inner, loose, after);
			Connect(unnamed.Outputs["Out"], loose.Inputs["Images"]);
			Connect(twin.Outputs["Out"], inner.Inputs["Images"]);
			Connect(twin2.Outputs["Out"], inner.Inputs["Images"]);
			Connect(outside.Outputs["Out"], inner.Inputs["Images"]);
			Connect(inner.Outputs["Out"], after.Inputs["Curves"]);

			List<string> problems = MiceProcess.CheckGroupCreation(new List<Node> { unnamed, twin, twin2, inner, loose });
			Assert.Contains("One or more input repeaters have no description.", problems);
			Assert.Contains("Duplicate input repeater name: A", problems);
			Assert.Contains("Normal nodes inside a group can't be connected to nodes outside the group.", problems);
			Assert.Contains("One or more normal nodes in the selection are not connected to anything.", problems);
			Assert.Contains("There are no output repeaters.", problems);
			Assert.DoesNotContain("There are no input repeaters.", problems);

			// Ctrl+G on such a selection only reports; the canvas keeps its nodes.
			panel.SelectedNodes = new List<Node> { inner, loose };
			using (Quiet()) panel.GroupSelected();
			Assert.Empty(panel.CurrentProcess.Nodes.OfType<NodeGroup>());
			Assert.Equal(7, panel.CurrentProcess.Nodes.Count);

			// Output repeaters need distinct descriptions too.
			NodeIORepeater input = new NodeIORepeater(typeof(Image4DFloat)) { Desc = "image" }, output = new NodeIORepeater(typeof(Image4DFloat)) { Desc = " " };
			NodeIORepeater second = new NodeIORepeater(typeof(Image4DFloat)) { Desc = "smoothed" };
			NodeSimpleGaussian smooth = new NodeSimpleGaussian();
			Connect(input.Outputs["Out"], smooth.Inputs["Image"]);
			Connect(smooth.Outputs["Output"], output.Inputs["In"]);
			List<Node> nodes = new List<Node> { input, smooth, output };
			Assert.Contains("One or more output repeaters have no description.", MiceProcess.CheckGroupCreation(nodes));
			output.Desc = "smoothed";
			Assert.Empty(MiceProcess.CheckGroupCreation(nodes));
			Connect(smooth.Outputs["Output"], second.Inputs["In"]);
			Assert.Contains("Duplicate output repeater name: smoothed", MiceProcess.CheckGroupCreation(new List<Node> { input, smooth, output, second }));
			Connect(smooth.Outputs["Output"], second.Inputs["In"]);

			// A group made under a name (as the library does for older files) keeps it and its inner links when saved.
			MiceProcess process = new MiceProcess();
			process.Nodes.Add(MiceProcess.CreateGroup("Smooth", "Smooths its input.", nodes));
			NodeGroup reopened = (NodeGroup)MiceProcess.Load(process.GenerateXML()).Nodes.Single();
			Assert.Equal("Smooth", reopened.GroupName);
			Assert.Equal(new[] { "image" }, reopened.Inputs.Keys);
			Assert.Equal(2, reopened.GroupProcess.Nodes.Sum(n => n.Inputs.Values.Sum(i => i.ConnectedNodes.Count)));
		}
	}
}
