using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mice.Controls;
using Mice.Forms;
using Mice.Nodes;
using Mice.Nodes.MachineLearning;
using Mice.Nodes.MachineLearning.DeepLearning.Layers.Core;
using Mice.Nodes.MachineLearning.DeepLearning.Losses;
using Mice.Nodes.MachineLearning.DeepLearning.Trainers;
using Mice.Types;
using Mice.Utility.Nodes;
using Mice.Utility.Plugin;
using Mice.Utility.UI;
using Xunit;
using static Mice.Tests.Kit;

namespace Mice.Tests.Scripting
{
	public class DesignerTests
	{
		[Fact]
		public void PluginMadeInTheDesignerRunsAsANode()
		{
			using (var rig = new PythonRig())
			using (var form = new Form())
			{
				// PLUGIN › Create New Plugin › Python opens the designer as a document.
				var designer = new PluginDesginerControl(PluginDefinition.PluginType.Python);
				form.Controls.Add(designer);
				form.Show();
				int saves = 0;
				designer.AfterSave += (s, e) => saves++;

				Find<Control>(designer, "nameTextEdit").Text = "Doubler";
				var tabs = Find<TabControl>(designer, "settingsTabs");
				tabs.SelectedIndex = 1;
				Find<Button>(Find<Control>(designer, "inputsSettingsPage"), "addButton").PerformClick();
				tabs.SelectedIndex = 2;
				Find<Button>(Find<Control>(designer, "outputsSettingsPage"), "addButton").PerformClick();
				Find<Button>(Find<Control>(designer, "outputsSettingsPage"), "addButton").PerformClick();
				designer.SetMainEditorText("Outputs.output_1 = Inputs.input_1 * 2\nOutputs.output_2 = Inputs.input_1 + 1\n");
				tabs.SelectedIndex = 0;
				Assert.True(Find<Control>(designer, "savePluginButton").Enabled);
				Find<Button>(designer, "savePluginButton").PerformClick();

				Assert.Equal(1, saves);
				Assert.False(Find<Control>(designer, "savePluginButton").Enabled);
				string id = designer.GetPluginID();
				Assert.True(File.Exists(Path.Combine(PluginManager.PluginPath, id + ".plg")));

				// Edit Plugin… opens the saved plugin again; an edit saved keeps the plugin's ID.
				var editor = new PluginDesginerControl(PluginDefinition.PluginType.Python);
				form.Controls.Add(editor);
				editor.SetDefiniton(PluginManager.PluginLibrary[id]);
				Assert.Equal(id, editor.GetPluginID());
				Find<Control>(editor, "nameTextEdit").Text = "Doubler 2";
				Find<Button>(editor, "savePluginButton").PerformClick();
				PluginManager.LoadLibrary();
				PluginDefinition saved = PluginManager.PluginLibrary.Values.Single();
				Assert.Equal("Doubler 2", saved.Name);

				var node = new NodePlugin();
				node.Setup(saved);
				Assert.Equal(new[] { "Input 1" }, node.Inputs.Keys);
				Assert.Equal(new[] { "Output 1", "Output 2" }, node.Outputs.Keys);
				node.DoConnection(PythonRig.Ramp(3, 2, 1, 1).Outputs["Out"], node.Inputs["Input 1"]);
				node.Evaluate();
				Assert.Equal(10, node.Outputs["Output 1"].GetValue<Image4DFloat>()[5]);
				Assert.Equal(6, node.Outputs["Output 2"].GetValue<Image4DFloat>()[5]);

				// Loading other scripts replaces the extra ones, and a MATLAB main script keeps its name.
				var documents = Field<DocumentCodeEditor>(editor, "documentEditor");
				documents.SetDocuments(new Dictionary<string, string> { { "main.py", "" }, { "util.py", "" } });
				documents.SetDocuments(new Dictionary<string, string> { { "main.m", "x = 1;" } });
				Assert.Equal(new[] { "main.m" }, documents.GetDocuments().Keys);
				// A new script named like the main script is refused.
				var addScript = Field<DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView>(documents, "tabbedView").DocumentGroupProperties.CustomHeaderButtons[0];
				using (Quiet())
					Modals.While(() => Call(documents, "tabbedView_CustomHeaderButtonClick", null, new DevExpress.XtraBars.Docking2010.Views.CustomHeaderButtonEventArgs(addScript)),
						(Action<Form>)(f => { Find<Control>(f, "textEdit").Text = "main.m"; f.DialogResult = DialogResult.OK; }));
				Assert.Equal(new[] { "main.m" }, documents.GetDocuments().Keys);
			}
		}

		[Fact]
		public void MachineLearningDesignerWritesKerasCode()
		{
			// An ML container's process, as built in its [ML] tab: data, a dense layer, a loss and a trainer.
			var container = new NodeMachineLearning();
			var reader = new NodeMLDBReader() { OutputNames = SettingString.ToString(new List<string> { "image", "target" }) };
			reader.OutputShape = SettingString.ToString(new Dictionary<string, int[]> { { "image", new[] { 16, 16, 1, 1, 1 } }, { "target", new[] { 16, 16, 1, 1, 1 } } });
			var dense = new NodeMLDense() { NumUnits = 8 };
			var loss = new NodeMLLossSquaredError();
			var trainer = new NodeMLTrainer();
			foreach (Node n in new Node[] { reader, dense, loss, trainer }) container.MLrocess.Nodes.Add(n);
			reader.Outputs["image"].ConnectTo(dense.Inputs["Input"]);
			dense.Outputs["Output"].ConnectTo(loss.Inputs["Outputs"]);
			reader.Outputs["target"].ConnectTo(loss.Inputs["Targets"]);
			var control = new MiceMLProcessControl(container.MLbackend) { CurrentProcess = container.MLrocess };

			// Without a trainer the graph is no model: nothing is shown.
			using (Quiet())
				control.GenerateCode();
			Assert.Empty(Application.OpenForms.OfType<PythonEditorForm>());

			loss.Outputs["Training"].ConnectTo(trainer.Inputs["Losses"]);
			control.GenerateCode();
			var editor = Application.OpenForms.OfType<PythonEditorForm>().Single();
			string[] code = Find<CodeEditorControl>(editor, "codeEditor").Text.Split('\n');
			editor.Close();

			Assert.Contains("import keras.layers", code);
			Assert.Contains("dense_1 = keras.layers.Dense(8, activation=None, use_bias=True)", code);
			Assert.Contains("input_1_out_0 = keras.layers.Input(shape=(16, 16, 1, 1))", code);
			Assert.Contains("dense_1_out_0 = dense_1(input_1_out_0)", code);
			Assert.Equal("model_1 = keras.models.Model(inputs=[input_1_out_0, input_1_out_1], outputs=[dense_1_out_0])", code.Last());
		}
	}
}
